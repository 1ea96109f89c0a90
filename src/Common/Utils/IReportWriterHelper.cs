/*
 * Declares the helper operations behind report output. They build a ReportModel, parse and compile
 * named templates, and save text or binary files. They also name report files and folders from a
 * forest name and generation date, encode images, and produce PDF header, footer and body URLs and
 * content. Finally they write JSON output for the whole report and per indicator.
 */
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.ReportSummary;
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.ResultsStore;

namespace SecurityAssessmentTool.Common.Utils {
    public interface IReportWriterHelper {
        /// <summary>
        /// Both attack window bounds are nullable, so either end may be left unset.
        /// partnerImageFileName and reportFullFileName are passed in alongside the data.
        /// </summary>
        ReportModel InitReportModel(List<ReportData> reportDataList, IndicatorsConfiguration generalConfig, Settings settings,
                                    string partnerImageFileName, Edition edition, string reportFullFileName, DateTime? attackWindowStartDateTime
                                    , DateTime? attackWindowEndDateTime, string packageVersion, Dictionary<ResCategory, List<ResIndicator>> totalReportCategories);
        /// <summary>
        /// model defaults to null, so a template can be parsed without supplying a model.
        /// </summary>
        string ParseHtml(string templateName, object model = null);
        void CompileTemplate(string templateKey);
        void SaveFile(string filePath, string content);
        /// <summary>
        /// Overload of SaveFile for binary content, such as the byte array returned by
        /// GetPdfContent.
        /// </summary>
        void SaveFile(string filePath, byte[] content);
        string GenerateReportFileName(string forestName, DateTime generationDate);
        /// <summary>
        /// extenstion is optional and defaults to null.
        /// </summary>
        string GetEncodedImage(string imageFilePath, string extenstion = null);
        string ImageToBase64(string imageAddress);
        string GetPdfHeaderUrl(string folderPath);
        string GetPdfFooterUrl(string folderPath);
        string GetPdfHtmlUrl(string filePath, string templateName);
        /// <summary>
        /// Takes already parsed template text plus a folder for temporary files, and returns the
        /// PDF as bytes.
        /// </summary>
        byte[] GetPdfContent(string parsedTemplate, string tempFilesPath);
        string AddStyleToTemplate(string parsedTemplate, string styleContent);
        /// <summary>
        /// createIfNotExists defaults to false, so callers pass true to ask for the folder to be
        /// created.
        /// </summary>
        string GetFullFolderPath(string folderName, bool createIfNotExists = false);
        string GenerateReportFolderName(string forestName, DateTime generationDate);
        string CreateJsonReport(string reportName, Settings settings, ReportModel model, List<string> filesList);
        /// <summary>
        /// Takes the model and a file path and returns a list of strings.
        /// </summary>
        List<string> CreateAndSaveJsonPerIndicator(ReportModel model, string filePath);
    }
}
