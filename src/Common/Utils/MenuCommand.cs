namespace SecurityAssessmentTool.Common.Utils
{
    /// <summary>
    /// Values are the Win32 system-command codes and must keep these exact numbers. Members are not
    /// in numeric order, so never rely on their declared order.
    /// </summary>
    public enum MenuCommand : uint
    {
        /// <summary>
        /// Sent when the user chooses the Close command from the System menu. Applications must close by calling DestroyWindow on the target window.
        /// </summary>
        SC_CLOSE = 0xF060,

        /// <summary>
        /// Sent when the user chooses the Minimize command from the System menu, or when the user mouse-clicks the Minimize button. Applications must minimize by showing target window using the SW_MINIMIZE flag in the ShowWindow function.
        /// </summary>
        SC_MINIMIZE = 0xF020,

        /// <summary>
        /// Sent when the user chooses the Maximize command from the System menu, or when the user mouse-clicks the Maximize button. Applications must maximize by showing target window using the SW_MAXIMIZE flag in the ShowWindow function.
        /// </summary>
        SC_MAXIMIZE = 0xF030
    }
}
