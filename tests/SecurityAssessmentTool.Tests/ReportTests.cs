/*
 * Tests report writing. Write groups a results store's indicators by category, wraps the store in
 * an AD ReportData, and calls HTMLSATFinalReportWriterService.WriteReport; tests then read the
 * service's Model and output folder. Shipped runs the shipped AD indicators once, and Report
 * builds six hand-made indicators whose outcomes Run sets directly. The checks cover the HTML
 * folder with report.js and one data script per indicator, the xlsx workbook and its CSV fallback,
 * the PDF export, the model's lists and appendices, and edition-dependent sheet columns. Script
 * pulls the JSON object out of a generated JavaScript file, and Numbers turns indicator GUIDs into
 * their short numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using Newtonsoft.Json.Linq;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Editions;
using SecurityAssessmentTool.Common.Services;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.Helpers;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ReportSummary;
using SecurityAssessmentTool.ReportSummary.Excel;
using SecurityAssessmentTool.Resources;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using Solbetec.PSSecurityIndicatorResult;
using Xunit;

namespace SecurityAssessmentTool.Tests
{
    public class ReportTests
    {
        /// <summary>
        /// The attack window runs five and a half days; Result also uses Start as every event's
        /// timestamp.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 6, 9), End = new DateTime(2024, 6, 14, 12, 0, 0);

        // The shipped AD indicators run against the stand-in, once for the tests that read their report.
        private static readonly Lazy<HTMLSATFinalReportWriterService> Shipped = new Lazy<HTMLSATFinalReportWriterService>(() =>
        {
            ConfigurationManager manager = ConfigManagerTests.Load();
            // Errors from custom scripts are not checked here.
            manager.LoadIndicators(out string errorMsg);
            ResultsStore.ResultsStore results = StoresTests.Results(manager.GetConfiguration(), IndicatorsADType.AD);
            PSHandlerSecurityIndicator handler = new PSHandlerSecurityIndicator();
            // Opt-in is true, so the run follows the same path as a user who agreed.
            handler.Initialize(PSHandlerTests.ADParameters, results, manager.GetSettings(), true);
            handler.RunIndicators();
            return Write(results, manager.GetConfiguration(), manager.GetSettings(), new CommunityEdition());
        });

        // The report of one AD results store, joined as AssessmentReportViewModel.GetResultsAndSaveReportData and GenerateReports join it.
        private static HTMLSATFinalReportWriterService Write(IResultsStore store, IndicatorsConfiguration config, Settings settings, Edition edition)
        {
            // Category results are keyed by their ID so the helper can attach each indicator to
            // its category.
            Dictionary<ResCategory, List<ResIndicator>> categories = new ReportGenerationHelper().CreateCategoryIndicatorsDictionary(
                store.GetResultCategories(false, false, false).ToDictionary(c => c.ID), store.GetResultIndicators(false, false, false));
            store.StartAssessment(new RiskAssessment());
            ReportData data = new ReportData(IndicatorsADType.AD, store, false) { ForestName = "corp.example", SelectedDomains = new List<string> { "corp.example", "emea.corp.example" } };
            data.Initialize();
            HTMLSATFinalReportWriterService service = new HTMLSATFinalReportWriterService();
            Assert.Equal(ReturnCode.Success, service.WriteReport(new List<ReportData> { data }, Guid.NewGuid().ToString(), config, settings, edition,
                edition.ShowAttackWindow ? Start : null, edition.ShowAttackWindow ? End : null, "1.2.3.4", categories));
            // The service is returned, not just the code, because tests read its Model and
            // ReportHtmlFilePath.
            return service;
        }

        // Two categories of AD indicators, run by hand: 1 critical IOE (3 results, one in the attack window), 2 warning IOE,
        // 3 passed, 4 failed to run, 5 ended in error, 6 not selected; ANSSI tags on 1, 2 (two levels), 3 and 6.
        private static HTMLSATFinalReportWriterService Report(Edition edition)
        {
            IndicatorsConfiguration config = new IndicatorsConfiguration
            {
                Categories = { new Category { ID = 1, Name = "Accounts", Weight = 1 }, new Category { ID = 2, Name = "Groups", Weight = 1 } },
                ANSSILevels = new List<ANSSILevel> { new ANSSILevel { Level = 1, Description = "Weak" } }
            };
            // Tags are listed by indicator, in order; the "vuln1" and "vuln2" prefixes put a tag
            // under ANSSI level 1 or 2.
            string[][] tags = { new[] { "vuln1_a" }, new[] { "vuln1_b", "vuln2_b" }, new[] { "vuln2_c" }, new string[0], new string[0], new[] { "vuln1_f" } };
            Severity[] severities = { Severity.Critical, Severity.Warning, Severity.Informational, Severity.Critical, Severity.Warning, Severity.Critical };
            // Each UUID's first int field is n, which Numbers reads back. Indicators 1 to 3 go in
            // category 1 and 4 to 6 in category 2; only 6 is unselected and only 2 is custom.
            for (int n = 1; n <= 6; n++)
            {
                config.Indicators.Add(new Indicator
                {
                    UUID = new Guid(n, 0, 0, new byte[8]), Name = "Indicator " + n, ShortName = "Ind" + n, CategoryID = n < 4 ? 1 : 2, Severity = severities[n - 1], Weight = 1,
                    Selected = n < 6, Targets = new List<IndicatorsADType> { IndicatorsADType.AD }, CustomIndicator = n == 2,
                    SecurityFrameworks = new List<SecurityFramework> { new SecurityFramework { Name = "ANSSI", Tags = tags[n - 1].ToList() } }
                });
            }
            ResultsStore.ResultsStore store = StoresTests.Results(config, IndicatorsADType.AD);
            // The indexes below follow the order the indicators were added, so indicators[0] is
            // indicator 1.
            List<ResIndicator> indicators = store.GetResultIndicators(false);
            // Three results, only the first inside the attack window.
            Run(indicators[0], ExecutionState.Completed, ScriptStatus.Failed, Result("a", true), Result("b", false), Result("c", false));
            // This result has no InAttackWindow field, so indicator 2 yields no IOC.
            Run(indicators[1], ExecutionState.Completed, ScriptStatus.Failed, PSObject.AsPSObject(new { Name = "d" }));
            Run(indicators[2], ExecutionState.Completed, ScriptStatus.Pass);
            Run(indicators[3], ExecutionState.Failed, ScriptStatus.Unknown);
            Run(indicators[4], ExecutionState.Completed, ScriptStatus.Error);
            // With a limit of 2 results, indicator 1's three go to an appendix ("3 results: see
            // appendix 4"), while indicator 2's single result stays inline.
            return Write(store, config, new Settings { MaxNumScriptResultsInReport = 2 }, edition);
        }

        private static PSObject Result(string name, bool inWindow) => PSObject.AsPSObject(new { Name = name, EventTimestamp = Start, InAttackWindow = inWindow });

        private static void Run(ResIndicator indicator, ExecutionState state, ScriptStatus status, params PSObject[] objects)
        {
            indicator.State = ExecutionState.InProgress;
            indicator.ExecutionResult = new SecurityIndicatorResult { Status = status, ResultMessage = "Message " + status, Remediation = "Fix", ResultObjects = objects };
            indicator.State = state;
        }

        /// <summary>
        /// The pattern takes everything from "= " up to the "};" that ends the file; Singleline
        /// lets the dot cross newlines, and group 1 is the object literal, parsed as JSON.
        /// </summary>
        private static JObject Script(string file) => JObject.Parse(Regex.Match(File.ReadAllText(file), @"= (\{.*\});$", RegexOptions.Singleline).Groups[1].Value);

        /// <summary>
        /// The first byte of ToByteArray is the low byte of the GUID's int field, so Guid(4, ...)
        /// and Guid(5, ...) give "4,5". A null list stays null, which keeps "no list" apart from an
        /// empty one ("").
        /// </summary>
        private static string Numbers(IEnumerable<Guid> ids) => ids == null ? null : string.Join(",", ids.Select(id => id.ToByteArray()[0]));

        [Fact]
        public void ShippedADRunIsWrittenAsAFolderWithThePageTheReportAndEachIndicatorsData()
        {
            HTMLSATFinalReportWriterService service = Shipped.Value;
            ReportData data = service.Model.ReportDataList.Single();
            string name = Path.GetFileName(service.ReportHtmlFilePath);

            // The two shipped AD indicators are both selected and both IOEs, so nothing passes,
            // the score is 0 and the grade is F.
            Assert.Equal((2, 2, 0, 0, Grade.F), (data.TotalSelectedCount, data.IOEsCount, data.PassedIndicatorsCount, data.TotalScore, data.TotalGrade));
            Assert.Equal(new[] { "Account Security", "Privileged Access" }, data.ReportCategories.Keys.Select(c => c.Name));
            // The report name is the forest name with dots replaced by underscores, then a
            // timestamp; ReportHtmlFilePath is a folder of that name.
            Assert.Matches(@"^Security_Assessment_Report_corp_example_\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d$", name);
            // The page is the embedded index.html, unchanged; all report data lives in the scripts
            // beside it.
            Assert.Equal(ReportWriterHelper.ReadResourceContent("index.html"), File.ReadAllText(Path.Combine(service.ReportHtmlFilePath, name + ".html")));
            JObject report = Script(Path.Combine(service.ReportHtmlFilePath, "report.js"));
            // Files lists one data script per indicator, so there are two here.
            Assert.Equal((name, "Community Edition", 2, 2), ((string)report["ReportName"], (string)report["Edition"], (int)report["Targets"][0]["IOEsCount"], report["Files"].Count()));
            Assert.Equal(new[] { "Account Security", "Privileged Access" }, report["Categories"].Select(c => (string)c["Name"]));
            // The Community edition leaves the IOC lists null.
            Assert.Equal(JTokenType.Null, report["CriticalIOCIndicators"].Type);
            JObject indicator = Script(Path.Combine(service.ReportHtmlFilePath, (string)report["Files"][0]));
            Assert.Equal(("PasswordNeverExpires", "IOE found", 70), ((string)indicator["ShortName"], (string)indicator["Status"], (int)indicator["Score"]));
            // The results keep the order the AD module returned the accounts in.
            Assert.Equal(new[] { "Administrator", "svc-backup", "mmuller" }, indicator["Results"].Select(o => (string)o["SamAccountName"]));
            Assert.StartsWith("Clear \"Password never expires\"", (string)indicator["Remediation"]);
        }

        [Fact]
        public void WorkbookIsWrittenAsXlsxWithLinkedResultSheetsOrAsOneCsvFilePerSheet()
        {
            HTMLSATFinalReportWriterService service = Shipped.Value;
            Workbook workbook = new Workbook();
            workbook.CreateWorksheets(service.Model);
            // The xlsx path is derived from the report folder's name.
            string xlsx = ReportWriterHelper.ConvertToExcelName(service.ReportHtmlFilePath);

            Assert.Equal(ReturnCode.Success, new ExcelReport(xlsx).Generate(workbook));
            using (XLWorkbook book = new XLWorkbook(xlsx))
            {
                // Summary and results sheets come first, then one sheet per indicator with
                // results, named by ShortName.
                Assert.Equal(new[] { "Assessment summary", "Indicators results", "PasswordNeverExpires", "PrivilegedAccountsChanged" }, book.Worksheets.Select(w => w.Name));
                IXLWorksheet summary = book.Worksheet(1), results = book.Worksheet(2);
                // Row 1 holds the headers and row 2 the values; the second domain's column comes
                // after the forest, the domain count and the first domain.
                Assert.Equal(("ForestName", "corp.example", "Domain name #2", "emea.corp.example"), (summary.Cell(1, 1).GetString(), summary.Cell(2, 1).GetString(), summary.Cell(1, 4).GetString(), summary.Cell(2, 4).GetString()));
                Assert.Equal(new[] { "ShortName", "Name", "Target", "Status" }, results.Row(1).Cells(1, 4).Select(c => c.GetString()));
                Assert.Equal(new[] { "PasswordNeverExpires", "Enabled users with passwords that never expire", "AD", "IOE found" }, results.Row(2).Cells(1, 4).Select(c => c.GetString()));
                // Exactly one cell in the row links to the indicator's own sheet, and the sheet
                // name is quoted in the address.
                IXLCell link = results.Row(2).Cells().Single(c => c.HasHyperlink);
                Assert.Equal(("PasswordNeverExpires", "'PasswordNeverExpires'!A1"), (link.GetString(), link.GetHyperlink().InternalAddress));
                Assert.Equal(new[] { "Domain", "SamAccountName" }, book.Worksheet(3).Row(1).Cells(1, 2).Select(c => c.GetString()));
                // One header row plus the three results that the AD module returned.
                Assert.Equal(4, book.Worksheet(3).LastRowUsed().RowNumber());
            }

            // The view model's fallback when the workbook cannot be written: one CSV file per sheet beside the report folder.
            ExcelReport failing = new ExcelReport(Path.Combine(service.ReportHtmlFilePath, "missing", "report.xlsx"));
            Assert.Equal(ReturnCode.Error, failing.Generate(workbook));
            // The CSV files are prefixed with the report name and placed in the report folder's
            // parent.
            string prefix = Path.GetFileNameWithoutExtension(service.ReportHtmlFilePath), folder = Path.GetDirectoryName(service.ReportHtmlFilePath);
            Assert.Equal(ReturnCode.Success, new CsvFilesReport(prefix, folder).Generate(workbook));
            // Each worksheet gives exactly one file named prefix_sheet.csv.
            Assert.Equal(workbook.ReportSummaryWorksheets.Select(w => $"{prefix}_{w.Name}.csv").OrderBy(f => f), Directory.GetFiles(folder, "*.csv").Select(Path.GetFileName).OrderBy(f => f));
            // The header row, then one row per result, with commas and CRLF line ends.
            Assert.StartsWith("Domain,SamAccountName,UserPrincipalName,PasswordLastSet\r\ncorp.example,Administrator,", File.ReadAllText(Path.Combine(folder, prefix + "_PasswordNeverExpires.csv")));
        }

        [Fact]
        public void SaveAsPdfWritesAPdfHoldingTheReportsText()
        {
            // The Post-Breach edition adds the IOC sections and the attack window to the PDF.
            HTMLSATFinalReportWriterService service = Report(new PostBreachEdition());
            string pdf = service.ReportHtmlFilePath + ".pdf";

            Assert.Equal(ReturnCode.Success, service.SaveAsPdf(pdf, out string errorMsg));
            // Latin1 maps each byte to one character, so the raw PDF can be searched for its
            // uncompressed text.
            string text = Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-1.4", text);
            Assert.EndsWith("%%EOF\n", text);
            // Parentheses are escaped because PDF string literals escape them with a backslash. "3
            // results" exceeds the limit of 2 set in Report, hence the appendix.
            foreach (string expected in new[] { "Post-Breach Edition 1.2.3.4", "Critical IOCs found \\(1\\)", "Indicators that failed to run \\(2\\)", "Accounts: score 50, grade F",
                "Status: Failed to run.", "3 results: see appendix 4.", "Appendix 3: ANSSI", "Appendix 4: Indicator 1 result", "Saved to Ind1 tab in" })
            {
                Assert.Contains(expected, text);
            }

            // With no report written there is no model for the template: an internal error, not an exception.
            Assert.Equal((ReturnCode.Error, ErrorMessages.InternalError), (new HTMLSATFinalReportWriterService().SaveAsPdf(pdf, out errorMsg), errorMsg));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ModelListsIOEsIOCsFailuresToRunAndAppendices(bool postBreach)
        {
            ReportModel model = Report(postBreach ? new PostBreachEdition() : new CommunityEdition()).Model;

            // 1 is a critical IOE and 2 a warning IOE; 4 is critical but is listed only under
            // failed to run, together with 5.
            Assert.Equal(("1", "2", "4,5"), (Numbers(model.CriticalFailedIndicators), Numbers(model.AdditionalIOEIndicators), Numbers(model.FailedToRunIndicators)));
            // Post-Breach shows indicator 1 as a critical IOC, from its one result inside the
            // window, and an empty list of additional IOCs; Community leaves both lists null.
            Assert.Equal(postBreach ? ("1", "") : (null, null), (Numbers(model.CriticalIOCIndicators), Numbers(model.AdditionalIOCIndicators)));
            // Only indicators with result objects are counted: 1 with three and 2 with one.
            Assert.Equal(new Dictionary<Guid, int> { [new Guid(1, 0, 0, new byte[8])] = 3, [new Guid(2, 0, 0, new byte[8])] = 1 }, model.ResultsCountPerIndicator);

            AppendixModel appendix = model.Appendices.Single();
            // The first result appendix is number 4, after the three fixed appendices that end
            // with ANSSI in the PDF.
            Assert.Equal((4, "Indicator 1 result"), (appendix.Index, appendix.Title));
            Assert.Matches(@"^Saved to Ind1 tab in Security_Assessment_Report_corp_example_[\d_-]+\.xlsx$", appendix.SavedLocationMsg);
            Assert.Equal(new[] { "Name", "EventTimestamp", "InAttackWindow" }, appendix.File.Content[0]);
            // A header row from the result property names plus three data rows.
            Assert.Equal(4, appendix.File.Content.Count);

            // Level 1 counts the unselected indicator 6 (sorted first); indicator 2 is under both of its levels, before the passed 3.
            Assert.Equal(new[] { (1, "Weak", "6,1,2", 3, 1, 2), (2, "", "2,3", 2, 0, 1) }, model.ANSSIAppendix.Select(l =>
                (l.Level, l.Description, Numbers(l.Indicators), l.TotalCount, l.NotSelectedCount, l.IOECount)));
            // At level 2, indicator 3 passed, and indicators 2 and 3 both count as evaluated.
            Assert.Equal((1, 2), (model.ANSSIAppendix[1].PassedCount, model.ANSSIAppendix[1].EvaluatedCount));
        }

        [Theory]
        [InlineData(false, "Requested by,AD Score", "Target,Status", "Result,Remediation")]
        [InlineData(true, "Requested by,Attack window Start,Attack window End,Attack window Duration (Days),AD Score", "Target,Built-In,Status", "Result,Results in Window,Remediation")]
        public void SheetColumnsFollowTheEdition(bool postBreach, string summaryColumns, string targetColumns, string resultColumns)
        {
            ReportModel model = Report(postBreach ? new PostBreachEdition() : new CommunityEdition()).Model;
            AssessmentSummary summary = new AssessmentSummary(model);
            IndicatorsResults results = new IndicatorsResults(model);
            // Row 0 of the summary sheet holds the headers and row 1 the values.
            string header = string.Join(",", summary.Data[0].Select(c => c.Value)), values = string.Join(",", summary.Data[1].Select(c => c.Value));
            string resultsHeader = string.Join(",", results.Data[0].Select(c => c.Value));

            Assert.Contains(summaryColumns + ",Total number of indicators,Evaluated,IOEs found,Passed,Failed to run,Canceled,Not selected,Accounts category score,Groups category score", header);
            // Read against the headers, this is an AD score of 50, then 5 total, 4 evaluated, 1
            // IOE, 1 passed, 2 failed to run, 0 canceled, 1 not selected, and category scores of
            // 50 and 0.
            Assert.EndsWith(",50,5,4,1,1,2,0,1,50,0", values);
            // Post-Breach writes the window ends in general format with a duration of 5.5 days;
            // Community writes a requester ending in backslash and the current user name.
            Assert.Contains(postBreach ? $",{Start:g},{End:g},5.5,50," : $"\\{Environment.UserName},50,", values);
            Assert.StartsWith("ShortName,Name," + targetColumns + ",Runtime,Score,Severity,Weight,Category,ANSSI_1,ANSSI_2,Description,Likelihood of compromise,Result message,Number of results," + resultColumns, resultsHeader);
            // One row per indicator, the unselected one included.
            Assert.Equal(6, results.Data.Count - 1);
            List<string> first = results.Data[1].Select(c => c.Value).ToList();
            // Post-Breach adds a Built-In column after Target, which shifts every later column by
            // one.
            int offset = postBreach ? 1 : 0;
            // The results read in order: Status, ANSSI_1 and ANSSI_2 (indicator 1 has only a level
            // 1 tag), the result message, the result count, and the cell that links to sheet Ind1.
            Assert.Equal(("IOE found", "vuln1_a", "", "Message Failed", "3", "Ind1"), (first[3 + offset], first[9 + offset], first[10 + offset], first[13 + offset], first[14 + offset], results.Data[1][15 + offset].HyperlinkToSheet));
            if (postBreach)
            {
                // Built-In is "Yes" for indicator 1 and "No" for the custom indicator 2; column 17
                // is Results in Window.
                Assert.Equal(("Yes", "No", "No"), (first[3], results.Data[2][3].Value, first[17]));
            }
        }

        // The report's list can start with the Azure AD entry (its standard list before AD's custom one): the domains are still AD's.
        [Fact]
        public void SummaryTakesTheDomainsFromTheADEntryWhereverItIsInTheList()
        {
            ReportModel model = Report(new CommunityEdition()).Model;
            // The AAD entry shares the same store and goes in first, so the summary cannot assume
            // the AD entry is at index 0.
            ReportData aad = new ReportData(IndicatorsADType.AAD, model.ReportDataList[0].ResultsStore, false) { TenantName = "contoso" };
            aad.Initialize();
            model.ReportDataList.Insert(0, aad);
            AssessmentSummary summary = new AssessmentSummary(model);

            // The forest, the domain count, then one column per domain, then the tenant name.
            Assert.Equal(new[] { "ForestName", "Number of domains", "Domain name #1", "Domain name #2", "AAD Tenant Name" }, summary.Data[0].Take(5).Select(c => c.Value));
            Assert.Equal(new[] { "corp.example", "2", "corp.example", "emea.corp.example", "contoso" }, summary.Data[1].Take(5).Select(c => c.Value));
        }
    }
}
