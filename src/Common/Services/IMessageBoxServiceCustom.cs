/*
 * Declares a custom message box service. Show and UpdateShow return void, while ShowDialog,
 * ShowConfirm and GetShowResult each return a CustomMessageResult. The MessageBoxClosed and
 * MessageBoxButtonClicked events let listeners react to the box.
 */
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.Controls.MessageBoxCommon;

namespace SecurityAssessmentTool.Common.Services {
    public interface IMessageBoxServiceCustom {
        event EventHandler MessageBoxClosed;
        event EventHandler MessageBoxButtonClicked;
        void Show(string messageBoxText, string caption, MessageBoxType type);
        void Show(string messageBoxText, string caption, Buttons buttons, MessageBoxType type);
        void UpdateShow(string messageBoxText, string caption, Buttons buttons, MessageBoxType type);
        CustomMessageResult ShowDialog(string messageBoxText, string caption, MessageBoxType type);
        CustomMessageResult ShowConfirm(string messageBoxText, string caption, MessageBoxType type);
        /// <summary>
        /// messageBoxInnerText defaults to null, so callers may leave out the secondary text.
        /// </summary>
        CustomMessageResult ShowDialog(string messageBoxText, string caption, Buttons buttons, MessageBoxType type, string messageBoxInnerText = null);
        /// <summary>
        /// This overload adds a list of CustomMessageBoxButton next to the standard Buttons value.
        /// </summary>
        CustomMessageResult ShowDialog(string messageBoxText, string caption, List<CustomMessageBoxButton> customButtons, Buttons buttons, MessageBoxType type, string messageBoxInnerText = null);
        /// <summary>
        /// Takes the same inputs as the custom-button ShowDialog overload, with the buttons
        /// arguments in a different order. It returns a MessageBoxData instead of a result.
        /// </summary>
        MessageBoxData InitMessageBoxData(string messageBoxText, string caption, Buttons buttons, List<CustomMessageBoxButton> customButtons, MessageBoxType type, string messageBoxInnerText = null);
        void CloseDialog();
        CustomMessageResult GetShowResult();
    }
}
