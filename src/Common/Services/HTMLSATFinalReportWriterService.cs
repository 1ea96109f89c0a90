/*
 * Produces the final assessment report. WriteReport picks a report name, sets the output paths,
 * builds the ReportModel through the helper, then writes per-indicator JSON, a report.js and an
 * index page into the report folder. SaveAsPdf later renders the overview template from that
 * Model, adds the embedded stylesheet and converts the result to PDF. Model and the two path
 * properties are shared state, set by WriteReport and read by the later calls, so WriteReport must
 * run first. Failures are logged and returned as ReturnCode.Error; the PDF path also returns an
 * error message.
 */
using DevExpress.Mvvm.UI;
using Newtonsoft.Json;
using OpenHtmlToPdf;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.Controls.MessageBoxCommon;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ReportSummary;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.Resources;
using Solbetec;
using Solbetec.Extensions;
using Solbetec.PSSecurityIndicatorResult;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Reflection;
using System.Text;
using System.Windows;

namespace SecurityAssessmentTool.Common.Services
{
    public class HTMLSATFinalReportWriterService : ServiceBase, IHTMLSATFinalReportWriterService
    {
        public string ReportHtmlFilePath { get; private set; }
        public string ReportHtmlDirectory { get; private set; }

        public ReportModel Model { get; private set; }

        private string parsedHtmlTemplate;
        private IReportWriterHelper reportWriterHelper;

        public HTMLSATFinalReportWriterService()
            : this(new ReportWriterHelper())
        {
        }

        /// <summary>
        /// The helper does all file, folder, template and PDF work, so it can be replaced through
        /// this constructor.
        /// </summary>
        public HTMLSATFinalReportWriterService(IReportWriterHelper helper)
        {
            reportWriterHelper = helper;
        }

        public void PreInit()
        {
            try
            {
                // Both objects are only constructed and discarded, and any exception is logged as
                // a warning and not rethrown.
                var s = new SecurityIndicatorResult();
                var o = new PSObject();
            }
            catch (Exception ex) 
            {
                Logger.TraceWarning("Failed to compile Razor template:", ex);
            }
        }

        public ReturnCode WriteReport(List<ReportData> reportDataList, string reportFolder, IndicatorsConfiguration generalConfig, Settings settings, Edition edition, DateTime? attackWindowStartDateTime, DateTime? attackWindowEndDateTime, string packageVersion, Dictionary<ResCategory, List<ResIndicator>> totalReportCategories)
        {
            Logger.TraceInfo("Start Report generation");
            try
            {
                // The name comes from the first AD entry's forest name. If there is none, it is
                // the first entry's tenant name, or that entry's application ID when the tenant
                // name is null. An empty list throws here and ends in ReturnCode.Error.
                var reportTenant = reportDataList.Where(r => r.ADType == IndicatorsADType.AD).Select(r => r.ForestName).FirstOrDefault();
                if (string.IsNullOrEmpty(reportTenant))
                {
                    reportTenant = reportDataList.FirstOrDefault().TenantName != null ? reportDataList.FirstOrDefault().TenantName : reportDataList.FirstOrDefault().TenantApplicationId;
                }
                // The timestamp in the name is taken only from the first entry's total result.
                var reportName = reportWriterHelper.GenerateReportFolderName(reportTenant, reportDataList.FirstOrDefault().ResultsStore.GetTotalResult().GeneratedOn);
                // This has to run before InitReportModel, which receives ReportHtmlFilePath.
                SetReportPath(reportFolder, reportName);
                Model = reportWriterHelper.InitReportModel(reportDataList, generalConfig, settings, "logo", edition, ReportHtmlFilePath, attackWindowStartDateTime, attackWindowEndDateTime, packageVersion, totalReportCategories);

                // A JSON failure is rethrown and caught below, so no index page is written and the
                // result is Error.
                CreateAndSaveJsonReport(ReportHtmlFilePath, settings);
                return SaveHtmlReport(edition, reportName);
            }
            catch (Exception ex)
            {
                Logger.TraceError(ex.ToLogFormat());
                return ReturnCode.Error;
            }
        }

        public ReturnCode SaveAsPdf(string filePath, out string errorMsg)
        {
            // Parses from the current Model, so WriteReport must have run first. A template that
            // cannot be parsed is an internal error.
            try
            {
                // The parsed template is also kept in a field, replacing any earlier one.
                parsedHtmlTemplate = GetParsedTemplate();
            }
            catch (Exception)
            {
                errorMsg = ErrorMessages.InternalError;
                return ReturnCode.Error;
            }
            return SaveAsPdf(filePath, parsedHtmlTemplate, out errorMsg);
        }

        public ReturnCode SaveAsPdf(string filePath, string parsedTemplate, out string errorMsg)
        {
            errorMsg = string.Empty;
            try
            {
                // Images for the PDF are taken from the Output/General folder.
                string imageFolderPath = reportWriterHelper.GetFullFolderPath($"Output{Path.DirectorySeparatorChar}General", true);

                byte[] fileContent = reportWriterHelper.GetPdfContent(parsedTemplate, imageFolderPath);

                reportWriterHelper.SaveFile(filePath, fileContent);

                return ReturnCode.Success;
            }
            catch (IOException)
            {
                errorMsg = UserMessages.IOErrorPDFFileErrorMessage;
                return ReturnCode.Error;
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc.ToLogFormat());
                errorMsg = ErrorMessages.InternalError;
                return ReturnCode.Error;
            }
        }

        protected virtual string GetStylesContent()
        {
            string styleFolder = reportWriterHelper.GetFullFolderPath($"Output{Path.DirectorySeparatorChar}Content", true);
            var assembly = Assembly.GetExecutingAssembly();

            // SingleOrDefault throws if more than one resource name ends with style.css. With no
            // match the name is null, and GetManifestResourceStream throws ArgumentNullException.
            var assemblyResourceName = assembly.GetManifestResourceNames().SingleOrDefault(r => r.EndsWith("style.css", StringComparison.CurrentCultureIgnoreCase));

            using (Stream stream = assembly.GetManifestResourceStream(assemblyResourceName))
            using (StreamReader reader = new StreamReader(stream, Encoding.Default))
            {
                return reader.ReadToEnd();
            }
        }

        protected virtual void SetReportPath(string reportFolder, string fileName)
        {
            var folderPath = GetReportOutputFolder(reportFolder);

            var path = reportWriterHelper.GetFullFolderPath(folderPath, true);
            // ReportHtmlFilePath is the folder named after the report, which later steps write
            // files into. For example, reportFolder "Q1" and name "N" give the resolved Output/Q1
            // folder plus "N".
            ReportHtmlFilePath = Path.Combine(path, fileName);
            ReportHtmlDirectory = path;
        }

        protected virtual ReturnCode SaveHtmlReport(Edition edition, string reportFileName, string content = null)
        {
            try
            {
                // Since HTML will not contain any data except for opening index.html to the relevant path
                var indexHtml = ReportWriterHelper.ReadResourceContent("index.html");
                // The page lands inside the report folder under the report's own name, e.g.
                // .../N/N.html.
                var defaultDataTablePath = Path.Combine(ReportHtmlFilePath, reportFileName + ".html");
                reportWriterHelper.SaveFile(defaultDataTablePath, indexHtml);
            }
            catch (Exception e)
            {
                Logger.TraceError($"Failed to save report in {ReportHtmlFilePath}, error {e.ToLogFormat()}");
                return ReturnCode.Error;
            }

            return ReturnCode.Success;
        }

        protected virtual string GetReportOutputFolder(string reportFolder)
        {
            string folder;
            // A null folder gives "Output", and "Q1" gives "Output" joined with "Q1".
            if (reportFolder != null)
                folder = Path.Combine("Output", reportFolder);
            else
                folder = "Output";
            return folder;
        }

        protected virtual string GetParsedTemplate()
        {
            try
            {
                var styleContent = GetStylesContent();

                var htmlTemplate = reportWriterHelper.ParseHtml("Templates.Overview", Model);
                return reportWriterHelper.AddStyleToTemplate(htmlTemplate, styleContent);
            }
            catch (Exception e)
            {
                Logger.TraceError($"HTML template report not found, error {e}");
                // The exception is rethrown after logging, so SaveAsPdf turns it into an internal
                // error.
                throw;
            }
        }

        protected virtual void CreateAndSaveJsonReport(string reportPath, Settings settings)
        {
            try
            {
                var folderPath = reportWriterHelper.GetFullFolderPath(reportPath, true);
                var splitFolderPath = reportPath.Split(Path.DirectorySeparatorChar);
                // The last path segment is the report folder's own name, e.g. "N" for
                // ".../Output/N". A trailing separator would make it empty.
                var reportOutputFolder = splitFolderPath[splitFolderPath.Length - 1];
                var filePath = Path.Combine(reportPath, "report.js");
                // Per-indicator files are written first, because the names they return are listed
                // in report.js.
                var fileListNames = reportWriterHelper.CreateAndSaveJsonPerIndicator(Model, reportPath);

                var json = reportWriterHelper.CreateJsonReport(reportOutputFolder, settings, Model, fileListNames);

                reportWriterHelper.SaveFile(filePath, json);
            }
            catch (Exception e)
            {
                Logger.TraceError($"Failed to save json report, error {e}");
                throw;
            }
        }
    }
}
