using DevExpress.Mvvm.UI;
using SecurityAssessmentTool.Controls;
using SecurityAssessmentTool.Controls.MessageBoxCommon;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;

namespace SecurityAssessmentTool.Common.Services
{
    /// <summary>
    /// A service which provides basic popup message box functionality using the built-in <see cref="SecurityAssessmentTool.Controls.S_MessageBox"/>.
    /// </summary>
    public class MessageBoxServiceCustom : ServiceBase, IMessageBoxServiceCustom
    {
        public event EventHandler MessageBoxClosed;
        public event EventHandler MessageBoxButtonClicked;

        /// <summary>
        /// Holds only the modeless box opened by Show. ShowDialog boxes are local and never stored
        /// here.
        /// </summary>
        public S_MessageBox MessageBox;

        /// <summary>
        /// Displays a message box that has a specific text and caption.
        /// </summary>
        /// <param name="messageBoxText">A string that specifies the text to be displayed.</param>
        /// <param name="caption">The title of the MessageBox.</param>
        /// <param name="type">The description of the type and icon visuals for a MessageBox.</param>
        public void Show(string messageBoxText, string caption, MessageBoxType type)
        {
            // Shows an OK button only.
            Show(messageBoxText, caption, Buttons.OK, type);
        }

        /// <summary>
        /// Displays a message box that has a specific text, caption, buttons, and icon.
        /// </summary>
        /// <param name="messageBoxText">A string that specifies the text to be displayed.</param>
        /// <param name="caption">The title of the MessageBox.</param>
        /// <param name="buttons">The buttons to be displayed on the MessageBox.</param>
        /// <param name="type">The description of the type and icon visuals for a MessageBox.</param>
        public virtual void Show(string messageBoxText, string caption, Buttons buttons, MessageBoxType type)
        {
            MessageBoxData data = InitMessageBoxData(messageBoxText, caption, buttons, null, type);
            MessageBox = new S_MessageBox(data);
            // Show does not block, so the flag and handlers are attached right after the box
            // appears.
            MessageBox.Show();

            MessageBox.CloseButtonOnCLick = false;
            // The Closed handler clears MessageBox, which is how UpdateShow and GetShowResult know
            // no box is open.
            MessageBox.Closed += MessageBox_Closed;
            MessageBox.ButtonClicked += MessageBox_ButtonClicked;

        }

        /// <summary>
        /// Replaces the content of the open modeless box instead of stacking a second one. If none
        /// is open, it opens a new one.
        /// </summary>
        public void UpdateShow(string messageBoxText, string caption, Buttons buttons, MessageBoxType type)
        {
            if (MessageBox == null)
            {
                Show(messageBoxText, caption, buttons, type);
                return;
            }

            MessageBoxData data = InitMessageBoxData(messageBoxText, caption, buttons, null, type);
            MessageBox.S_MessageBoxUpdate(data);
        }


        /// <summary>
        /// Displays a message box that has a specific text and caption.
        /// </summary>
        /// <param name="messageBoxText">A string that specifies the text to be displayed.</param>
        /// <param name="caption">The title of the MessageBox.</param>
        /// <param name="type">The description of the type and icon visuals for a MessageBox.</param>
        public virtual CustomMessageResult ShowDialog(string messageBoxText, string caption, MessageBoxType type)
        {
            return ShowDialog(messageBoxText, caption, Buttons.OK, type);
        }

        public virtual CustomMessageResult ShowConfirm(string messageBoxText, string caption, MessageBoxType type)
        {
            // Shows Yes and No buttons.
            return ShowDialog(messageBoxText, caption, Buttons.Yes_No, type);
        }

        /// <summary>
        /// Displays a message box that has a specific text, caption, buttons, and icon.
        /// </summary>
        /// <param name="messageBoxText">A string that specifies the text to be displayed.</param>
        /// <param name="caption">The title of the MessageBox.</param>
        /// <param name="buttons">The buttons to be displayed on the MessageBox.</param>
        /// <param name="type">The description of the type and icon visuals for a MessageBox.</param>
        /// <param name="messageBoxInnerText">Inner text</param>
        /// <returns></returns>
        public virtual CustomMessageResult ShowDialog(string messageBoxText, string caption, Buttons buttons, MessageBoxType type, string messageBoxInnerText = null)
        {
            List<CustomMessageBoxButton> buttonsList = CustomMessageBoxButton.InitButtons(buttons);
            return ShowDialog(messageBoxText, caption, buttonsList, buttons, type, messageBoxInnerText);
        }

        /// <summary>
        /// Displays a message box that has a specific text, caption, buttons, and icon.
        /// </summary>
        /// <param name="messageBoxText">A string that specifies the text to be displayed.</param>
        /// <param name="caption">The title of the MessageBox.</param>
        /// <param name="customButtons">customizable buttons for msg box</param>
        /// <param name="buttons">The buttons to be displayed on the MessageBox.</param>
        /// <param name="type">The description of the type and icon visuals for a MessageBox.</param>
        /// <param name="messageBoxInnerText">declaration of inner text</param>
        /// <returns></returns>
        public virtual CustomMessageResult ShowDialog(string messageBoxText, string caption, List<CustomMessageBoxButton> customButtons, Buttons buttons, MessageBoxType type, string messageBoxInnerText = null)
        {
            MessageBoxData data = InitMessageBoxData(messageBoxText, caption, buttons, customButtons, type, messageBoxInnerText);

            // The modal box stays on top and out of the taskbar. ShowDialog blocks until it
            // closes, and then the result is read.
            var messagebox = new S_MessageBox(data)
            {
                ShowInTaskbar = false,
                Topmost = true
            };

            messagebox.ShowDialog();

            return messagebox.Result;
        }

        public virtual MessageBoxData InitMessageBoxData(string messageBoxText, string caption, Buttons buttons, List<CustomMessageBoxButton> customButtons, MessageBoxType type, string messageBoxInnerText = null)
        {
            // A null or empty custom list falls back to the standard buttons for the given Buttons
            // value.
            if (customButtons == null || customButtons.Count == 0)
            {
                customButtons = CustomMessageBoxButton.InitButtons(buttons);
            }

            // The text is shown as HTML. Newlines become <br/> and each tab becomes eight &nbsp;,
            // so "A\n\tB" is "A<br/>" then eight &nbsp; then "B". A null messageBoxText throws,
            // while a null inner text becomes empty.
            string message = Regex.Replace(messageBoxText, "\\n", "<br/>");
            message = Regex.Replace(message, "\\t", "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");

            string innerMessage = string.Empty;
            if (messageBoxInnerText != null)
            {
                innerMessage = Regex.Replace(messageBoxInnerText, "\\n", "<br/>");
                innerMessage = Regex.Replace(innerMessage, "\\t", "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
            }

            return new MessageBoxData
            {
                Type = type,
                Caption = caption,
                Message = message,
                ButtonsType = buttons,
                ButtonsList = customButtons,
                InnerMessage = innerMessage
            };
        }

        public void CloseDialog()
        {
            // Closes every open S_MessageBox, modal or modeless. For the modeless one, the Closed
            // handler clears MessageBox.
            foreach (Window win in Application.Current.Windows)
            {
                if (win is S_MessageBox)
                {
                    win.Close();
                }
            }
        }

        /// <summary>
        /// Get Result after WindowMessageBox was closed
        /// </summary>
        /// <returns></returns>
        public CustomMessageResult GetShowResult()
        {
            // Because the Closed handler clears MessageBox, this returns None once the modeless
            // box has closed. Read the result from a MessageBoxButtonClicked handler instead.
            if (MessageBox == null)
            {
                return CustomMessageResult.None;
            }
            else
            {
                return MessageBox.Result;
            }
        }

        protected virtual void NotifyOnMessageBoxClosed(EventArgs e)
        {
            MessageBoxClosed?.Invoke(this, e);
        }

        private void MessageBox_Closed(object sender, EventArgs e)
        {
            // The closed box's handlers are detached, and the field cleared when it holds that
            // box, before notifying. That way a MessageBoxClosed subscriber can call Show and get
            // a fresh box, and a newer box that is still open keeps its events.
            S_MessageBox closedBox = (S_MessageBox)sender;
            closedBox.Closed -= MessageBox_Closed;
            closedBox.ButtonClicked -= MessageBox_ButtonClicked;
            if (MessageBox == closedBox)
            {
                MessageBox = null;
            }
            NotifyOnMessageBoxClosed(e);
        }

        private void MessageBox_ButtonClicked(object sender, EventArgs e)
        {
            NotifyOnButtonClicked(e);
        }

        private void NotifyOnButtonClicked(EventArgs e)
        {
            MessageBoxButtonClicked?.Invoke(this, e);
        }
    }
}
