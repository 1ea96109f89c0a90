/*
 * Builds inline-styled HTML fragments for a report page from shared CSS pieces. A header opens the
 * body, an outer table, a logo row and a content cell. FooterHtmlFormat closes that cell and the
 * table, so a page is built as header, then content, then footer.
 */
using SecurityAssessmentTool.Common.Utils;
namespace SecurityAssessmentTool.Common.Outputting
{
    public class HTMLTextHelper
    {
        private static string _widthFull = "width: 100%; ";
        private static string _cellPadding = "padding-top: 4px; padding-right: 30px; padding-bottom: 4px; padding-left: 20px; ";
        private static string _fontFamily = "font-size: 14px; font-family: Calibri,Candara,Segoe,Segoe UI, Optima, Arial, sans-serif; ";
        /// <summary>
        /// Static fields initialize in textual order, so the background strings below capture these
        /// colors once. Reassigning either color later does not change them.
        /// </summary>
        public static string ColorTblHeaderBg = "#F0EFEF";
        public static string ColorWrapBg = "#000000";
        private static string _headerBgColor = "background-color: " + ColorTblHeaderBg + "; ";
        private static string _solbetecBgColor = "background-color: " + ColorWrapBg + "; " + "bgcolor: " + ColorWrapBg + "; ";

        public static string HeaderHtmlFormat
        {
            get
            {
                // {0} and {1} are composite-format placeholders for the two logo image sources,
                // and the style pieces contain no other braces.
                return "<body><table style=\"" + _widthFull + "\"><tr><td style=\"" + _widthFull + " " + _cellPadding + " " + _solbetecBgColor + "\"><img alt=\"Solbetec\" src=\"{0}\" /></td><td style=\"" + _widthFull + " " + _cellPadding + " " + _solbetecBgColor + "\"><img alt=\"Partner Logo\" src=\"{1}\" width=\"50\" height=\"50\" /></td></tr><tr><td style=\"padding-top: 20px; " + _fontFamily + "\">";
            }
        }

        public static string SolbetecLogoHeaderHtmlFormat
        {
            get
            {
                // Uses the same layout as HeaderHtmlFormat, but the second logo cell is left
                // empty, so only {0} is used.
                return "<body><table style=\"" + _widthFull + "\"><tr><td style=\"" + _widthFull + " " + _cellPadding + " " + _solbetecBgColor + "\"><img alt=\"Solbetec\" src=\"{0}\" /></td><td style=\"" + _widthFull + " " + _cellPadding + " " + _solbetecBgColor + "\"></td></tr><tr><td style=\"padding-top: 20px; " + _fontFamily + "\">";
            }
        }

        public static string FooterHtmlFormat
        {
            get
            {
                // The version text is fetched again from SATCommonMethods.GetVersion each time
                // this property is read.
                return "</td></tr><tr><td height=\"30\" style=\"height: 30px; color: #FFFFFF; " + _fontFamily + " " + _cellPadding + " " + _solbetecBgColor + "\">SAT Version: " + SATCommonMethods.GetVersion() + "</td><td style=\"" + _widthFull + " " + _cellPadding + " " + _solbetecBgColor + "\"></td></tr></table></body></html>";
            }
        }

        /// <summary>
        /// Only opens a table, so the caller must add the rows and the closing tag.
        /// </summary>
        public static string _commonTable = "<table style=\"border-bottom: 1px solid #ccc; border-collapse: collapse;\">";
        public static string _commonSpacer = "<table style=\"border: 0px transparent none; height: 20px;\"><tbody><tr style=\"height: 20px;\"><td style=\"height: 20px;\">&nbsp;</td></tr></tbody></table>";

    }
}
