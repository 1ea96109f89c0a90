namespace SecurityAssessmentTool.Common
{
    public static class SATConsts
    {
        /// <summary>
        /// Folder beside the executable that holds AzureCredentials.xml.
        /// </summary>
        public const string HeaderFolderName = "Configuration";

        public const int MaxExcelRowsLength = 1048576;
        public const int MaxExcelCellStringLength = 32767;
    }
}
