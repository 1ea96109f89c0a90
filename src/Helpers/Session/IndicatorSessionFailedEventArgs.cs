/*
 * Event data that carries one error message as text.
 */
using System;

namespace SecurityAssessmentTool.Helpers.Session
{
    public class IndicatorSessionFailedEventArgs : EventArgs
    {
        public string Error { get; set; }
    }
}
