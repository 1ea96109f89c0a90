/*
 * Fixed English error texts for the user, each a read-only property that returns a constant
 * string.
 */
namespace SecurityAssessmentTool.Resources
{
    public static class ErrorMessages
    {
        public static string EndDateBeforeStartDate => "The end date is before the start date.";
        public static string ValueOutOfRange => "The value is out of the allowed range.";
        public static string InternalError => "Internal error. Please contact support.";
    }
}
