namespace SecurityAssessmentTool.Common.Editions
{
    /// <summary>
    /// What an edition of the tool shows and writes. The licence file names the edition.
    /// </summary>
    public abstract class Edition
    {
        /// <summary>
        /// Shows the attack window page, and the indicators of compromise in the report.
        /// </summary>
        public abstract bool ShowAttackWindow { get; }

        public abstract bool IsGenerateANSSIAppendix { get; }

        /// <summary>
        /// Allows saving the report as CSV files to a chosen folder.
        /// </summary>
        public abstract bool IsMultiSaveOptionAllowed { get; }

        public abstract bool CreateExcelReport { get; }

        /// <summary>
        /// Edition name shown in the main window's title.
        /// </summary>
        public abstract string PartnerName { get; }
    }
}
