/*
 * Defines indicator run states, each tagged with a pack URI icon and a display name through the
 * DevExpress and DataAnnotations attributes. The Display Order differs from the numeric values.
 * Lists sorted by it show Passed, IOE Found, Failed To Run, Running, Pending, then Not Relevant,
 * while Pending is 0 and so is the default value.
 */
using DevExpress.Mvvm.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace SecurityAssessmentTool.Common
{
    public enum IndicatorProgressStatus
    {
        [Image("pack://application:,,,/Images/pending_icon.png")]
        [Display(Name = "Pending", Order = 4)]
        Pending = 0,

        [Image("pack://application:,,,/Images/running_icon.png")]
        [Display(Name = "Running", Order = 3)]
        Running = 1,

        [Image("pack://application:,,,/Images/ioe18.png")]
        [Display(Name = "IOE Found", Order = 1)]
        Failed = 2,

        [Image("pack://application:,,,/Images/failed_to_run_icon.png")]
        [Display(Name = "Failed To Run", Order = 2)]
        FailedToRun = 3,

        [Image("pack://application:,,,/Images/success_icon.png")]
        [Display(Name = "Passed", Order = 0)]
        Success = 4,

        [Image("pack://application:,,,/Images/info-circle.png")]
        [Display(Name = "Not Relevant", Order = 5)]
        NotRelevant = 5,
    }
}
