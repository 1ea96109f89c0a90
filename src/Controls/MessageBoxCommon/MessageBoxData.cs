/*
 * Holds what a message box shows: its type, button set, texts and the built button list.
 * OnlineHelpFilePath and BottomMessage have no setters and return the same fixed text for every
 * instance.
 */
using System.Collections.Generic;

namespace SecurityAssessmentTool.Controls.MessageBoxCommon
{
    public class MessageBoxData
    {

        #region Public values
        public MessageBoxType Type { get; set; }
        public Buttons ButtonsType { get; set; }
        public string Message { get; set; }
        public string Caption { get; set; }
        public string OnlineHelpFilePath { get => "www.assessment-tool.example"; }
        public string InnerMessage { get; set; }
        #endregion
        public List<CustomMessageBoxButton> ButtonsList { get; set; }
        public string BottomMessage { get => "Click Continue to run PK without these indicators or \nExit to quit."; }
    }
}
