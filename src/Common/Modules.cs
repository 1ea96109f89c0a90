/*
 * Supplies module names as strings: Main is the literal "Main", and each of the rest is the name
 * of a PageType member, so renaming one of those members changes its module name.
 */
using SecurityAssessmentTool.Common.ViewModels;

namespace SecurityAssessmentTool.Common
{
    public static class Modules
    {
        public static string Main => nameof(Main);

        public static string EULA => PageType.EULA.ToString();

        public static string OptIn => PageType.OptIn.ToString();

        public static string Topology => PageType.Topology.ToString();

        public static string AttackWindow => PageType.AttackWindow.ToString();

        /// <summary>
        /// TestsSelection and TestProgress take their text from differently named members,
        /// IndicatorsSelection and IndicatorsProgress.
        /// </summary>
        public static string TestsSelection => PageType.IndicatorsSelection.ToString();

        public static string TestProgress => PageType.IndicatorsProgress.ToString();
        public static string AssessmentReport => PageType.AssessmentReport.ToString();

    }
}
