/*
 * Describes a message box button as a styling mode, caption and result, and builds the button list
 * for a given Buttons value. InitButtons returns a new list on each call, with buttons in the
 * order they are added. A Buttons value with no case, such as None, yields an empty list, so the
 * dialog shows no buttons.
 */
using System.Collections.Generic;

namespace SecurityAssessmentTool.Controls.MessageBoxCommon
{
    public class CustomMessageBoxButton
    {
        public StylingMode Mode { get; set; }
        public string Caption { get; set; }
        public CustomMessageResult Result { get; set; }

        /// <summary>
        /// Result is the value that a click on that button stands for; captions are shown exactly
        /// as written, so some are capitalised and some are not.
        /// </summary>
        public static List<CustomMessageBoxButton> InitButtons(Buttons buttons)
        {
            List<CustomMessageBoxButton> buttonsList = new List<CustomMessageBoxButton>();
            switch (buttons)
            {
                case Buttons.Yes_No:
                    // In two-button sets the affirming choice takes the Confirmation style and the
                    // other the Default style.
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "Yes", Result = CustomMessageResult.Yes });
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Default, Caption = "No", Result = CustomMessageResult.No });
                    break;

                case Buttons.OK:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "OK", Result = CustomMessageResult.OK });
                    break;

                case Buttons.Cancel:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Default, Caption = "Cancel", Result = CustomMessageResult.Cancel });
                    break;

                // ExitTool alone gives one Exit button whose caption differs in case from the EXIT
                // button of Exit_Continue, though both carry the same result.
                case Buttons.ExitTool:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "Exit", Result = CustomMessageResult.ExitTool });
                    break;

                case Buttons.OK_Cancel:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "OK", Result = CustomMessageResult.OK });
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Default, Caption = "Cancel", Result = CustomMessageResult.Cancel });
                    break;

                // TRY AGAIN carries its own result value so a caller can tell a retry apart from
                // OK.
                case Buttons.OK_TryAgain:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "OK", Result = CustomMessageResult.OK });
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Default, Caption = "TRY AGAIN", Result = CustomMessageResult.TryAgain });
                    break;

                // Unlike the other pairs, CONTINUE comes first here but keeps the Default style,
                // while EXIT is the Confirmation button.
                case Buttons.Exit_Continue:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Default, Caption = "CONTINUE", Result = CustomMessageResult.Continue });
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "EXIT", Result = CustomMessageResult.ExitTool });
                    break;

                case Buttons.Continue:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "CONTINUE", Result = CustomMessageResult.Continue });
                    break;

                case Buttons.View:
                    buttonsList.Add(new CustomMessageBoxButton { Mode = StylingMode.Confirmation, Caption = "VIEW", Result = CustomMessageResult.View });
                    break;
            }

            return buttonsList;
        }
    }
}
