/*
 * Fixed English texts for user dialogs. Some hold <br/> breaks, so they need a display that
 * renders HTML.
 */
namespace SecurityAssessmentTool.Resources
{
    public static class UserMessages
    {
        public static string ContactSolbetecSupport => "Please contact support.";
        public static string IOErrorPDFFileErrorMessage => "The PDF file could not be written. If it is open in another program, close it and try again.";
        /// <summary>
        /// {0}: the indicators completed, {1}: the indicators selected.
        /// </summary>
        public static string AbortTestsRunConfirmationMessage => "{0} of {1} security indicators have completed.<br/>Do you want to abort the run?";
        /// <summary>
        /// Has no placeholders, unlike AbortTestsRunConfirmationMessage, so it is shown as it is
        /// when closing is attempted during a run.
        /// </summary>
        public static string AvoidWindowCloseDuringScriptsExecution => "Security indicators are still running.<br/>Do you want to abort them and close the application?";
        public static string ExitWithOkButtonInstruction => "Press OK to exit the application.";
        public static string SingleInstanceErrorMessage => "The application is already running.";
    }
}
