using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using OpenHtmlToPdf;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Outputting;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.ReportSummary;
using SecurityAssessmentTool.ResultsStore;
using Solbetec.PSSecurityIndicatorResult;

namespace SecurityAssessmentTool.Common.Utils
{
    /// <summary>
    /// Names, files and renders of the report. The report folder holds &lt;name&gt;.html, report.js and one
    /// &lt;indicator UUID&gt;.js per indicator; the workbook &lt;name&gt;.xlsx sits beside the folder.
    /// </summary>
    public class ReportWriterHelper : IReportWriterHelper
    {
        private const int MaxExcelSheetNameLength = 31;
        private static readonly string GeneralFolder = Path.Combine("Output", "General");
        private static string excelReportName;
        private RazorEngineServiceWrapper engine;

        #region Static

        /// <summary>
        /// Text of the embedded resource whose name ends with resourceName (exactly one must).
        /// </summary>
        public static string ReadResourceContent(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var assemblyResourceName = assembly.GetManifestResourceNames().SingleOrDefault(r => r.EndsWith(resourceName, StringComparison.CurrentCultureIgnoreCase));

            using (Stream stream = assembly.GetManifestResourceStream(assemblyResourceName))
            using (StreamReader reader = new StreamReader(stream, Encoding.Default))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The workbook beside the report folder: ...\Report_A gives ...\Report_A.xlsx.
        /// </summary>
        public static string ConvertToExcelName(string reportHtmlFilePath)
        {
            return reportHtmlFilePath + ".xlsx";
        }

        /// <summary>
        /// File name of the workbook of the last report model built.
        /// </summary>
        public static string GetExcelReportName()
        {
            return excelReportName;
        }

        /// <summary>
        /// A name longer than Excel's 31 characters becomes its start, '~' and a hash of the whole name, so it is the same
        /// on every call and two long names stay apart. Null stays null.
        /// </summary>
        public static string GetMaxLengthExcelSheetName(string name)
        {
            if (name == null || name.Length <= MaxExcelSheetNameLength)
            {
                return name;
            }
            var hash = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(name)), 0, 4);
            return name.Substring(0, MaxExcelSheetNameLength - hash.Length - 1) + "~" + hash;
        }

        /// <summary>
        /// The indicator's ShortName with anything but letters, digits, '-', '_' and spaces replaced, so it is a valid
        /// sheet name, hyperlink target and file name.
        /// </summary>
        public static string GetIndicatorResultsWorksheetName(ResIndicator indicator)
        {
            return Regex.Replace(indicator.ShortName, @"[^\w\- ]", "_");
        }

        public static string GetIndicatorResultsExcelSheetName(ResIndicator indicator)
        {
            return GetMaxLengthExcelSheetName(GetIndicatorResultsWorksheetName(indicator));
        }

        public static string GetIndicatorStatusText(ResIndicator indicator)
        {
            if (!indicator.Selected)
            {
                return "Not selected";
            }
            if (indicator.IsPassed)
            {
                return "Passed";
            }
            if (indicator.IsFailed)
            {
                return "IOE found";
            }
            if (indicator.IsFailedToRun)
            {
                return "Failed to run";
            }
            if (indicator.IsAborted)
            {
                return "Canceled";
            }
            return indicator.ExecutionResult?.Status == ScriptStatus.NotRelevant ? "Not relevant" : "Not run";
        }

        /// <summary>
        /// Null when the indicator has no result.
        /// </summary>
        public static int? GetIndicatorScore(ResIndicator indicator)
        {
            return indicator.ExecutionResult?.Score;
        }

        #endregion

        public ReportModel InitReportModel(List<ReportData> reportDataList, IndicatorsConfiguration generalConfig, Settings settings,
                                           string partnerImageFileName, Edition edition, string reportFullFileName, DateTime? attackWindowStartDateTime,
                                           DateTime? attackWindowEndDateTime, string packageVersion, Dictionary<ResCategory, List<ResIndicator>> totalReportCategories)
        {
            excelReportName = Path.GetFileName(ConvertToExcelName(reportFullFileName));
            // The partner image, when there is one, is <partnerImageFileName>.<any extension> in the PDF image folder.
            var partnerImage = Directory.GetFiles(GetFullFolderPath(GeneralFolder, true), partnerImageFileName + ".*").FirstOrDefault();
            return new ReportModel(reportFullFileName, generalConfig, settings, edition, reportDataList, totalReportCategories)
            {
                Edition = edition,
                AttackWindowStartDateTime = attackWindowStartDateTime,
                AttackWindowEndDateTime = attackWindowEndDateTime,
                AppVersion = packageVersion,
                Username = $"{Environment.UserDomainName}\\{Environment.UserName}",
                EncodedPartnerLogo = partnerImage == null ? null : GetEncodedImage(partnerImage),
                ShortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern
            };
        }

        public string ParseHtml(string templateName, object model = null)
        {
            return GetEngine().RunCompileEngine(templateName, model);
        }

        public void CompileTemplate(string templateKey)
        {
            GetEngine().CompileEngine(templateKey);
        }

        public void SaveFile(string filePath, string content)
        {
            File.WriteAllText(filePath, content);
        }

        public void SaveFile(string filePath, byte[] content)
        {
            File.WriteAllBytes(filePath, content);
        }

        /// <summary>
        /// Security_Assessment_Report_&lt;forest&gt;_&lt;yyyy-MM-dd_HH-mm-ss&gt;, with anything but letters, digits, '-'
        /// and '_' replaced by '_' (dots too, so no extension is read into it).
        /// </summary>
        public string GenerateReportFolderName(string forestName, DateTime generationDate)
        {
            return Regex.Replace($"Security_Assessment_Report_{forestName}_{generationDate:yyyy-MM-dd_HH-mm-ss}", @"[^\w\-]", "_");
        }

        public string GenerateReportFileName(string forestName, DateTime generationDate)
        {
            return GenerateReportFolderName(forestName, generationDate) + ".html";
        }

        /// <summary>
        /// A data URI; the extension gives the image type, by default the file's own.
        /// </summary>
        public string GetEncodedImage(string imageFilePath, string extenstion = null)
        {
            return $"data:image/{extenstion ?? Path.GetExtension(imageFilePath).TrimStart('.')};base64,{ImageToBase64(imageFilePath)}";
        }

        public string ImageToBase64(string imageAddress)
        {
            return Convert.ToBase64String(File.ReadAllBytes(imageAddress));
        }

        /// <summary>
        /// Writes header.html (the logo bar, showing logo.png of the folder) into the folder and returns its URL.
        /// </summary>
        public string GetPdfHeaderUrl(string folderPath)
        {
            var path = Path.Combine(folderPath, "header.html");
            SaveFile(path, "<!DOCTYPE html><html>" + string.Format(HTMLTextHelper.SolbetecLogoHeaderHtmlFormat, "logo.png") + "</td></tr></table></body></html>");
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>
        /// Writes footer.html (the version bar) into the folder and returns its URL.
        /// </summary>
        public string GetPdfFooterUrl(string folderPath)
        {
            var path = Path.Combine(folderPath, "footer.html");
            SaveFile(path, "<!DOCTYPE html><html><body><table><tr><td>" + HTMLTextHelper.FooterHtmlFormat);
            return new Uri(path).AbsoluteUri;
        }

        /// <summary>
        /// Writes the template, parsed without a model, to filePath and returns its URL.
        /// </summary>
        public string GetPdfHtmlUrl(string filePath, string templateName)
        {
            SaveFile(filePath, ParseHtml(templateName));
            return new Uri(filePath).AbsoluteUri;
        }

        /// <summary>
        /// Relative image paths of the page resolve from tempFilesPath.
        /// </summary>
        public byte[] GetPdfContent(string parsedTemplate, string tempFilesPath)
        {
            var baseUrl = new Uri(Path.TrimEndingDirectorySeparator(tempFilesPath) + Path.DirectorySeparatorChar).AbsoluteUri;
            return Pdf.From(InsertIntoHead(parsedTemplate, $"<base href=\"{baseUrl}\" />")).Content();
        }

        /// <summary>
        /// styleContent is the CSS text itself, put in a style element of the page.
        /// </summary>
        public string AddStyleToTemplate(string parsedTemplate, string styleContent)
        {
            return InsertIntoHead(parsedTemplate, $"<style>{styleContent}</style>");
        }

        /// <summary>
        /// Under the application's folder; an absolute path stays as it is.
        /// </summary>
        public string GetFullFolderPath(string folderName, bool createIfNotExists = false)
        {
            return FileSystemHelper.GetFullFolderPath(folderName, createIfNotExists);
        }

        /// <summary>
        /// report.js: "var reportData = {...};" with the summary, the categories and the indicator lists of the model, and
        /// Files, the per-indicator scripts for the page to load (scripts rather than JSON files, since a page opened from
        /// disk may not read files).
        /// </summary>
        public string CreateJsonReport(string reportName, Settings settings, ReportModel model, List<string> filesList)
        {
            var totalResult = model.ReportDataList.First().ResultsStore.GetTotalResult();
            var report = new
            {
                ReportName = reportName,
                model.AppVersion,
                Edition = model.Edition.PartnerName,
                model.Username,
                totalResult.GeneratedOn,
                Duration = totalResult.TestExecutionTime,
                model.AttackWindowStartDateTime,
                model.AttackWindowEndDateTime,
                model.ShortDatePattern,
                model.EncodedPartnerLogo,
                settings.MaxNumScriptResultsInReport,
                Targets = model.ReportDataList.Select(d => new
                {
                    d.ADType, d.IsCustom, d.ForestName, d.SelectedDomains, d.TenantName, d.TenantApplicationId, d.TotalScore, d.TotalGrade,
                    d.TotalSelectedCount, d.PassedIndicatorsCount, d.IOEsCount, d.IOCsCount, d.NotRelevantCount
                }),
                Categories = model.TotalReportCategories.Select(c => new
                {
                    c.Key.ID, c.Key.Name, c.Key.Description, c.Key.Score, c.Key.Grade, Indicators = c.Value.Select(i => i.UUID)
                }),
                model.CriticalFailedIndicators,
                model.AdditionalIOEIndicators,
                model.FailedToRunIndicators,
                model.CriticalIOCIndicators,
                model.AdditionalIOCIndicators,
                model.ResultsCountPerIndicator,
                ANSSIAppendix = model.Edition.IsGenerateANSSIAppendix ? model.ANSSIAppendix : null,
                Files = filesList
            };
            return "var reportData = " + JsonConvert.SerializeObject(report, new StringEnumConverter()) + ";";
        }

        /// <summary>
        /// Writes &lt;UUID&gt;.js for each indicator of the model into filePath (a folder); each adds the indicator, its
        /// result and its result objects (property name to text) to indicatorsData. Returns the file names.
        /// </summary>
        public List<string> CreateAndSaveJsonPerIndicator(ReportModel model, string filePath)
        {
            var fileNames = new List<string>();
            foreach (var category in model.TotalReportCategories)
            {
                foreach (var indicator in category.Value)
                {
                    var result = indicator.ExecutionResult;
                    var data = new
                    {
                        indicator.UUID, indicator.Name, indicator.ShortName, Category = category.Key.Name, indicator.Selected, indicator.CustomIndicator,
                        indicator.Targets, indicator.Severity, indicator.Weight, indicator.SecurityFrameworks, indicator.Description,
                        indicator.LikelihoodOfCompromise, indicator.State, Status = GetIndicatorStatusText(indicator), Score = GetIndicatorScore(indicator),
                        Runtime = indicator.CompletionTime - indicator.StartTime, result?.ResultMessage, result?.Remediation,
                        Results = result?.ResultObjects?.Select(o => o.Properties.ToDictionary(p => p.Name, p => p.Value?.ToString()))
                    };
                    var fileName = indicator.UUID + ".js";
                    SaveFile(Path.Combine(filePath, fileName), $"var indicatorsData = indicatorsData || {{}};\nindicatorsData[\"{indicator.UUID}\"] = {JsonConvert.SerializeObject(data, new StringEnumConverter())};");
                    fileNames.Add(fileName);
                }
            }
            return fileNames;
        }

        private RazorEngineServiceWrapper GetEngine()
        {
            if (engine == null)
            {
                engine = new RazorEngineServiceWrapper();
                engine.CreateEngine();
            }
            return engine;
        }

        /// <summary>
        /// Puts element before &lt;/head&gt;, or first when the page has no head.
        /// </summary>
        private static string InsertIntoHead(string html, string element)
        {
            int index = html.IndexOf("</head>", StringComparison.OrdinalIgnoreCase);
            return index < 0 ? element + html : html.Insert(index, element);
        }
    }
}
