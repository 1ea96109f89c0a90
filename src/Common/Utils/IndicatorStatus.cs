/*
 * Result states an indicator can end in, numbered 0 to 6; each Description holds the display text,
 * which differs from the member name for Failed ("IOE Found") and Aborted ("Canceled").
 */
using System.ComponentModel;

namespace SecurityAssessmentTool.Common.Utils
{
    public enum IndicatorStatus
    {
        [Description("Failed to Run")] Error,    // 0
        [Description("IOE Found")] Failed,       // 1
        [Description("Pass")] Pass,              // 2
        [Description("Canceled")] Aborted,       // 3
        [Description("Not Selected")] NotSelected,  // 4
        [Description("Not Relevant")] NotRelevant, // 5
        [Description("IOC Found")] IOCFound      // 6
    };
}
