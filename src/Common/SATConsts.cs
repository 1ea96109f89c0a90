namespace SecurityAssessmentTool.Common
{
    public static class SATConsts
    {
        /// <summary>
        /// Folder beside the executable that holds AzureCredentials.xml.
        /// </summary>
        public const string HeaderFolderName = "Configuration";

        /// <summary>
        /// Folder beside the executable where the assemblies for template compilation are copied.
        /// </summary>
        public const string TemplatesTemp = "TemplatesTemp";

        public const int MaxExcelRowsLength = 1048576;
        public const int MaxExcelCellStringLength = 32767;
    }
}
