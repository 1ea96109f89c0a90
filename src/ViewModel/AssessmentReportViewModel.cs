/*
 * Backs the assessment report page. Each navigation runs Initialize, which reads configuration and
 * edition settings, resets the report lists, turns the main window background white, and builds
 * per-AD-type ReportData from the results stores into tab groups. When UpdateAfterLoadedCommand
 * runs, it writes the HTML report, plus an Excel workbook with a CSV fallback when the edition
 * asks for one. It then records the HTML path that turns on viewing, releases the results store
 * and forces a garbage collection. Commands save the report as PDF or CSV, open the HTML report,
 * or start a new scan. The lists and totalReportCategories filled during Initialize are what
 * report generation reads later.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.Controls;
using MessageBoxCommon = SecurityAssessmentTool.Controls.MessageBoxCommon;
using SecurityAssessmentTool.Helpers;
using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.ReportSummary;
using SecurityAssessmentTool.ReportSummary.Excel;
using SecurityAssessmentTool.Resources;
using SecurityAssessmentTool.ResultsStore;
using Solbetec;

namespace SecurityAssessmentTool.ViewModel
{
    /// <summary>
    /// DevExpress builds a runtime subclass of this POCO view model: virtual auto-properties raise
    /// change notifications, and public methods become commands, with matching CanX methods as
    /// their can-execute checks.
    /// </summary>
    [POCOViewModel]
    public class AssessmentReportViewModel : PageViewModel
    {
        #region Properties

        public virtual bool CustomIndicatorFlag
        {
            get;
            set;
        }

        public virtual string SATDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by SetReportHTMLFilePath after the HTML report is written successfully;
        /// SaveAsPDF and OpenHttpLink both read it, and it is null until then.
        /// </summary>
        public virtual string ReportHTMLFilePath
        {
            get;
            set;
        }

        public virtual ReportResult FinalResult
        {
            get;
            set;
        }

        /// <summary>
        /// Set by GetCategoryListSource to true when there are more than five categories, because
        /// that list shows only the first five.
        /// </summary>
        public virtual bool ShowViewMoreCategories
        {
            get;
            set;
        }

        /// <summary>
        /// Initialize sets this to false, and GenerateReports runs only while it is false;
        /// SetReportHTMLFilePath sets it to true after a successful HTML write, so reports are
        /// produced once per Initialize.
        /// </summary>
        public virtual bool ReportViewEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Copied from the edition in Initialize and returned by CanSaveAsCSV, so it decides
        /// whether the CSV command can run.
        /// </summary>
        public virtual bool MultiSaveOptionAllowed
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the ReportData built with a false flag for each AD type whose first indicator
        /// query returns more entries than its second query.
        /// </summary>
        public virtual List<ReportData> ReportDataList
        {
            get;
            set;
        }

        /// <summary>
        /// Null unless the edition shows the attack window; both bounds go to the HTML report
        /// writer unchanged.
        /// </summary>
        public virtual DateTime? AttackWindowStartDateTime
        {
            get;
            set;
        }

        public virtual DateTime? AttackWindowEndDateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the ReportData built with a true flag for each AD type whose second indicator
        /// query returns any entries.
        /// </summary>
        public virtual List<ReportData> CustomReportDataList
        {
            get;
            set;
        }

        private string scoringMethod;
        /// <summary>
        /// Captured just before the window is whitened for this page, and restored by NewScan.
        /// </summary>
        private Brush appOriginalBackground = null;

        /// <summary>
        /// Holds up to two groups, in this order: ReportDataList, then CustomReportDataList. Each
        /// group is added only when it is non-empty.
        /// </summary>
        public virtual List<List<ReportData>> TabDataList
        {
            get;
            set;
        }

        /// <summary>
        /// Category-to-indicator map merged across every reported AD type, and passed whole to the
        /// HTML report writer.
        /// </summary>
        private Dictionary<ResCategory, List<ResIndicator>> totalReportCategories;
        public DelegateCommand<string> UpdateAfterLoadedCommand { get; private set; }

        protected AssessmentReportViewModel()
            : base(PageType.AssessmentReport)
        {
            // OnUpdateAfterLoaded runs when the view executes this command; its string argument is
            // ignored.
            UpdateAfterLoadedCommand = new DelegateCommand<string>(OnUpdateAfterLoaded);
        }

        public static AssessmentReportViewModel Create()
        {
            // The constructor is protected, so instances come from ViewModelSource, which creates
            // the notifying subclass.
            return ViewModelSource.Create(() => new AssessmentReportViewModel());
        }

        #endregion

        #region Commands

        public void SaveAsPDF()
        {

            try
            {
                // The PDF name is the last segment of the HTML path with every "html" replaced by
                // "pdf", so "report.html" becomes "report.pdf". A null path throws here and ends
                // in the error dialog below.
                string[] filePathArr = ReportHTMLFilePath.Split(Path.DirectorySeparatorChar);
                string fileName = filePathArr[filePathArr.Length - 1].Replace("html", "pdf");
                SaveFileDialogService.DefaultFileName = fileName;
                SaveFileDialogService.DefaultExt = "pdf";
                SaveFileDialogService.Filter = "Pdf Files|*.pdf|All Files(*.*)| *.*";
                SaveFileDialogService.InitialDirectory = HTMLCreationService.ReportHtmlDirectory;
                bool? dialogResult = SaveFileDialogServiceExtensions.ShowDialog(SaveFileDialogService);
                if (dialogResult == true)
                {
                    string saveFileName = SaveFileDialogService.File.GetFullName();
                    string errMess;
                    // Expected failures come back as an error code and message; exceptions fall to
                    // the catch below, and both paths show the same kind of dialog.
                    ReturnCode saveAsResult = HTMLCreationService.SaveAsPdf(saveFileName, out errMess);
                    if (saveAsResult == ReturnCode.Error)
                    {
                        MessageBoxService.ShowDialog(errMess, "Error", MessageBoxCommon.Buttons.OK, MessageBoxCommon.MessageBoxType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError("SaveAsPDF failed: ", ex);
                string errMess = string.Format("Failed to save the assessment report - {0}.", ex.Message);
                MessageBoxService.ShowDialog(errMess, "Error", MessageBoxCommon.Buttons.OK, MessageBoxCommon.MessageBoxType.Error);
            }
        }

        public bool CanSaveAsPDF()
        {
            // PDF saving is not gated here; SetReportHTMLFilePath raises a can-execute change once
            // a report path exists.
            return true;
        }

        public void SaveAsCSV()
        {
            string errorMessage = string.Empty;
            try
            {
                // The folder dialog starts in the parent directory of the report path, which is
                // where the report output lives.
                string outPath = Path.GetDirectoryName(HTMLCreationService.ReportHtmlFilePath);
                SaveToFolderDialogService.StartPath = outPath;
                Logger.TraceInfo("SaveAsCSV " + SaveToFolderDialogService.StartPath + "?");
                bool? showSaveFolderDiaRes = SaveToFolderDialogService.ShowDialog();
                if (showSaveFolderDiaRes == true)
                {
                    outPath = SaveToFolderDialogService.ResultPath;
                    var workbook = new Workbook();
                    // The file-name prefix is the last path segment without its extension, and
                    // each CSV file name begins with it.
                    var prefixName = Path.GetFileNameWithoutExtension(Path.GetFileName(HTMLCreationService.ReportHtmlFilePath));

                    // The worksheets come from the report model held by the HTML creation service,
                    // so the CSV files mirror the report that was written.
                    workbook.CreateWorksheets(HTMLCreationService.Model);
                    var csvFilesReport = new CsvFilesReport(prefixName, outPath);
                    var res = csvFilesReport.Generate(workbook);
                    if (res != ReturnCode.Success)
                    {
                        errorMessage = "Failed to save security assessment report spreadsheet.\nInternal Error.\n" + UserMessages.ContactSolbetecSupport;
                    }
                    else
                    {
                        // The confirmation runs on the UI dispatcher. Answering Yes opens the
                        // output folder through the shell.
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            var msgShowResult = MessageBoxService.ShowConfirm("Saved successfully. Would you like to open output folder?", "Information", MessageBoxCommon.MessageBoxType.Information);
                            if (msgShowResult == MessageBoxCommon.CustomMessageResult.Yes)
                            {
                                Process.Start(new ProcessStartInfo(outPath) { UseShellExecute = true });
                            }
                        });

                    }
                }
                else
                {
                    Logger.TraceInfo("SaveAsCSV was canceled, no operartion was performed");
                }
            }
            catch (Exception ex)
            {
                Logger.TraceError("SaveAsCSV failed: ", ex);
                errorMessage = string.Format("Failed to save the assessment report - {0}.", ex.Message);
            }

            // SaveAs CSV failed
            if (!string.IsNullOrEmpty(errorMessage))
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    MessageBoxService.ShowDialog(errorMessage, "Error", MessageBoxCommon.Buttons.OK, MessageBoxCommon.MessageBoxType.Error);
                });
            }
        }

        public bool CanSaveAsCSV()
        {
            return MultiSaveOptionAllowed;
        }

        public void NewScan()
        {
            string confirmationMsg = "When you start a new scan, the current Report Summary will no longer be available. However, the full report that contains the results of the current scan is available in the PurpleKnight\\Output folder.";
            var msgRes = MessageBoxService.ShowDialog(confirmationMsg, "New Scan", MessageBoxCommon.Buttons.Yes_No, MessageBoxCommon.MessageBoxType.Information);
            if (msgRes == MessageBoxCommon.CustomMessageResult.Yes)
            {
                Logger.TraceInfo("Starting a new scan");
                // The page background is restored before Rescan leaves this page, so the next page
                // does not stay white.
                Application.Current.MainWindow.Background = appOriginalBackground;
                Rescan();
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// This method appends to lists that Initialize creates fresh. If it is called before
        /// Initialize, the null lists throw, and the exception is logged and rethrown.
        /// </summary>
        public void GetResultsAndSaveReportData()
        {
            try
            {
                // Hybrid results are first added to the AAD store, so the AAD report also carries
                // them. All and Hybrid are skipped in the loop below, so nothing is reported
                // twice.
                AdjustResultStores();
                foreach (IndicatorsADType adType in Enum.GetValues(typeof(IndicatorsADType)))
                {
                    if (adType != IndicatorsADType.All && adType != IndicatorsADType.Hybrid)
                    {
                        var storeByAdType = ResultsService.GetStoreByAdType(adType);
                        // Three indicator queries with different flags feed the decisions below;
                        // categories are keyed by ID for the merge helper.
                        var categoryIndicators = storeByAdType.GetResultIndicators(true, false, false);

                        var allUnSuccessCategoryIndicators = storeByAdType.GetResultIndicators(true, true, false);
                        
                        var catsDictionary = storeByAdType.GetResultCategories(false, false, false).ToDictionary(x => x.ID, x => x);
                        
                        var indicators = storeByAdType.GetResultIndicators(false, false, false);

                        var reportGenerationHelper = new ReportGenerationHelper();

                        // Every non-skipped type's categories are merged into the running total,
                        // even when no ReportData is built for that type.
                        var catResultIndicatorsSingle = reportGenerationHelper.CreateCategoryIndicatorsDictionary(catsDictionary, indicators);

                        totalReportCategories = reportGenerationHelper.MergeCategoryIndicatorsDictionary(totalReportCategories, catResultIndicatorsSingle);
                        
                        // A type with no entries in the first query produces no report. Otherwise
                        // the store starts a new RiskAssessment before any ReportData reads it.
                        if (categoryIndicators.Count > 0)
                        {
                            Logger.TraceDebug(string.Format("Creating indicators report for {0}", adType));
                            storeByAdType.StartAssessment(new RiskAssessment());
                            if (allUnSuccessCategoryIndicators.Count > 0)
                            {
                                var adTypeReportData = new ReportData(adType, storeByAdType, true)
                                {
                                    SelectedDomains = (adType == IndicatorsADType.AAD) ? null : ConnectionService.GetSelectedDomains(),
                                    ForestName = (adType == IndicatorsADType.AAD) ? null : ConnectionService.GetSelectedForestName(),
                                    TenantName = (adType == IndicatorsADType.AAD) ? ConnectionService.GetTenantName() : null,
                                    TenantApplicationId = (adType == IndicatorsADType.AAD) ? ConnectionService.GetTenantAppId() : null,
                                    Username = Environment.UserDomainName + "\\" + Environment.UserName
                                };
                                adTypeReportData.Initialize();
                                CustomReportDataList.Add(adTypeReportData);
                            }
                            // With 10 entries in the first query and 4 in the second, both lists
                            // get a report; with 4 and 4, only the custom list does; with 10 and
                            // 0, only ReportDataList does.
                            if (((categoryIndicators.Count) > (allUnSuccessCategoryIndicators.Count)))
                            {
                                var adTypeReportData = new ReportData(adType, storeByAdType, false)
                                {
                                    SelectedDomains = (adType == IndicatorsADType.AAD) ? null : ConnectionService.GetSelectedDomains(),
                                    ForestName = (adType == IndicatorsADType.AAD) ? null : ConnectionService.GetSelectedForestName(),
                                    TenantName = (adType == IndicatorsADType.AAD) ? ConnectionService.GetTenantName() : null,
                                    TenantApplicationId = (adType == IndicatorsADType.AAD) ? ConnectionService.GetTenantAppId() : null,
                                    Username = Environment.UserDomainName + "\\" + Environment.UserName
                                };
                                adTypeReportData.Initialize();
                                ReportDataList.Add(adTypeReportData);
                            }
                        }
                    }
                }

                //build sets of reports
                if (ReportDataList.Count > 0)
                {
                    // Tab order is fixed: the standard list first, then the custom list. An empty
                    // list gets no tab.
                    TabDataList.Add(ReportDataList);
                }
                if (CustomReportDataList.Count > 0)
                {
                    TabDataList.Add(CustomReportDataList);
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown, so Initialize shows the error to the user.
                Logger.TraceError("Failed to initialize summary screen: ", ex);
                // Rethrowing lets Initialize's catch show the message to the user.
                throw;
            }
        }

        public bool CanGenerateHTMLReportAndUrl()
        {
            return true;
        }

        public void GenerateHTMLReportAndUrl()
        {
            // The generated HTML file is opened with the shell's default handler; nothing is
            // regenerated here.
            OpenHttpLink();
        }

        #endregion

        #region Overrides

        protected override void OnNavigated(object sender, DevExpress.Mvvm.ModuleInjection.NavigationEventArgs e)
        {
            // Each navigation to the page reruns Initialize, which rebuilds every list and re-arms
            // report generation.
            Initialize();
        }

        protected override void Initialize()
        {
            Logger.TraceInfo("Initialize Assessment Report view");
            try
            {
                CustomIndicatorFlag = ConfigurationService.IsCustomIndicatorsFeatureIncluded;
                // Resetting this to false lets GenerateReports run again for this visit.
                ReportViewEnabled = false;
                IndicatorsStore.IndicatorsConfiguration indConfig = ConfigurationService.GetConfiguration();
                SATDescription = indConfig.SATDescription;
                scoringMethod = indConfig.ScoringMethod;
                var adResultsStore = ResultsService.GetStoreByAdType(IndicatorsADType.AD);
                // The total result shown comes from the AD store only.
                FinalResult = adResultsStore.GetTotalResult();
                MultiSaveOptionAllowed = EditionService.Edition.IsMultiSaveOptionAllowed;
                // Fresh collections for each visit; GetResultsAndSaveReportData appends to them
                // and would throw on null.
                ReportDataList = new List<ReportData>();
                CustomReportDataList = new List<ReportData>();
                TabDataList = new List<List<ReportData>>();
                totalReportCategories = new Dictionary<ResCategory, List<ResIndicator>>();
                //AttackWindow: Show the attacks window only in extended editions
                AttackWindowStartDateTime = EditionService.Edition.ShowAttackWindow ? AttackWindowService.GetStartDate() : null;
                AttackWindowEndDateTime = EditionService.Edition.ShowAttackWindow ? AttackWindowService.GetEndDate() : null;
                // The background is saved before it is whitened, so NewScan can restore it.
                SetCustomBackgroundForAssesment();
                //Get results and save report data
                GetResultsAndSaveReportData();
                // A new list, so that a view kept from an earlier scan shows the tabs filled above.
                TabDataList = TabDataList.ToList();

                Logger.TraceDebug("Initialization completed");
            }
            catch (Exception ex)
            {
                Logger.TraceError("Failed to initialize Summary: ", ex);
                // Any failure, including the one rethrown from GetResultsAndSaveReportData, ends
                // here as a dialog, and the page stays with whatever was filled.
                MessageBoxService.ShowDialog(ex.Message, "Error", MessageBoxCommon.Buttons.OK, MessageBoxCommon.MessageBoxType.Error);
            }
        }

        private static void ReleaseMemory()
        {
            Logger.TraceDebug(string.Format("Total managed allocated memory before GC collect: {0}", GC.GetTotalMemory(false)));
            // Memory figures are logged before and after the collection, so the debug trace shows
            // what the release freed.
            Logger.TraceDebug(string.Format("Process working set before GC collect: {0}", Process.GetCurrentProcess().WorkingSet64));

            // enforce the collection
            GC.Collect();
            // Waiting for finalizers after the collection lets objects with finalizers finish
            // before the "after" figures are logged.
            GC.WaitForPendingFinalizers();

            Logger.TraceDebug(string.Format("Total managed allocated memory after GC collect: {0}", GC.GetTotalMemory(false)));
            Logger.TraceDebug(string.Format("Process working set after GC collect: {0}", Process.GetCurrentProcess().WorkingSet64));
        }

        void OnUpdateAfterLoaded(string str)
        {
            Logger.TraceDebug("After loaded started..");
            // Reports are generated before the store is released, because generation reads each
            // report's ResultsStore.
            GenerateReports();
            ResultsService.ReleaseStore();

            ReleaseMemory();
        }

        void GenerateReports()
        {
            string errorMessage = string.Empty;
            try
            {
                // After a successful HTML write this flag is true, so repeated after-loaded calls
                // do nothing.
                if (!ReportViewEnabled)
                {
                    Logger.TraceDebug("Start reports generation");
                    // Standard reports come before custom ones in the report writer's input.
                    var tmpList = ReportDataList.Concat(CustomReportDataList).ToList();
                    // The timestamp comes from the first report's GeneratedOn, formatted as
                    // month_day_year_hour_minute_second with underscores. With both lists empty,
                    // FirstOrDefault returns null, and the outer catch reports a save failure.
                    ReturnCode saveReportRes = HTMLCreationService.WriteReport(tmpList,
                        string.Format("{0:MM_dd_yyyy_HH_mm_ss}", tmpList.FirstOrDefault().ResultsStore.GetTotalResult().GeneratedOn),
                        ConfigurationService.GetConfiguration(), ConfigurationService.GetSettings(), EditionService.Edition,
                        AttackWindowStartDateTime, AttackWindowEndDateTime, ConfigurationService.GetPackageVersion(), totalReportCategories);

                    // Each step's outcome is recorded by action, so the checks below can tell
                    // which step failed.
                    Dictionary<ReportAction, ReturnCode> status = new Dictionary<ReportAction, ReturnCode>();
                    status.Add(ReportAction.HtmlCreation, saveReportRes);
                    if (status[ReportAction.HtmlCreation] == ReturnCode.Success &&
                        EditionService.Edition.CreateExcelReport)
                    {
                        var workbook = new Workbook();
                        try
                        {
                            workbook.CreateWorksheets(HTMLCreationService.Model);
                        }
                        catch (Exception ex)
                        {
                            Logger.TraceError(ex);
                            // A worksheet failure marks both Excel and CSV as failed, so the later
                            // lookups find both keys.
                            status.Add(ReportAction.ExcelCreation, ReturnCode.Error);
                            status.Add(ReportAction.CsvCreation, ReturnCode.Error);
                        }

                        // Without worksheets neither file is written.
                        if (!status.ContainsKey(ReportAction.ExcelCreation))
                        {
                            // The Excel file name is derived from the HTML report path.
                            var excelReport = new ExcelReport(ReportWriterHelper.ConvertToExcelName(HTMLCreationService.ReportHtmlFilePath));
                            saveReportRes = excelReport.Generate(workbook);
                            status.Add(ReportAction.ExcelCreation, saveReportRes);
                            // When the Excel write fails, one CSV file per sheet is written into
                            // the report's parent directory, and the Excel output is then deleted.
                            if (status[ReportAction.ExcelCreation] != ReturnCode.Success)
                            {
                                var prefixName = Path.GetFileNameWithoutExtension(Path.GetFileName(HTMLCreationService.ReportHtmlFilePath));

                                var csvFilesReport = new CsvFilesReport(prefixName, Path.GetDirectoryName(HTMLCreationService.ReportHtmlFilePath));
                                saveReportRes = csvFilesReport.Generate(workbook);
                                status.Add(ReportAction.CsvCreation, saveReportRes);
                                excelReport.Delete();
                            }
                        }
                    }
                    if (status[ReportAction.HtmlCreation] == ReturnCode.Success)
                    {
                        // When the edition creates Excel files and HTML succeeded, the Excel key
                        // is always present. The CSV key exists whenever Excel failed, so these
                        // lookups do not miss.
                        if (EditionService.Edition.CreateExcelReport && status[ReportAction.ExcelCreation] != ReturnCode.Success)
                        {
                            if (status[ReportAction.CsvCreation] == ReturnCode.Success)
                            {
                                errorMessage = "Failed to create Excel document.\n A .csv file for each Excel sheet was created and are available in the Output folder under the PurpleKnight directory.";
                            }
                            else
                            {
                                errorMessage = "Failed to save security assessment report spreadsheet.\nInternal Error.\n" + UserMessages.ContactSolbetecSupport;
                            }
                        }

                        // The report path, and with it the report view, is published only when the
                        // HTML write succeeded, even if the spreadsheet step failed.
                        SetReportHTMLFilePath();
                    }
                    else
                    {
                        errorMessage = "Failed to save security assessment report.\nInternal Error.\n" + UserMessages.ContactSolbetecSupport;
                    }

                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        Application.Current.Dispatcher.Invoke(delegate
                        {
                            MessageBoxService.ShowDialog(errorMessage, "Error", MessageBoxCommon.Buttons.OK, MessageBoxCommon.MessageBoxType.Error);
                        });
                    }
                    // Raised on success and on failure, so the view re-reads the flag either way.
                    this.RaisePropertyChanged(d => d.ReportViewEnabled);
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Failed to save security assessment report.\nInternal Error.\n" + UserMessages.ContactSolbetecSupport;
                Logger.TraceError("Failed to initialize Summary: ", ex);
                // Errors from any step above, including a null first report, end in one generic
                // dialog shown on the UI thread.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    MessageBoxService.ShowDialog(errorMessage, "Error", MessageBoxCommon.Buttons.OK, MessageBoxCommon.MessageBoxType.Error);
                });
            }
        }

        void OpenHttpLink()
        {
            try
            {
                // The report opens in the shell's default program. A missing path or a failed
                // launch is only logged, and the user sees nothing.
                System.Diagnostics.Process.Start(new ProcessStartInfo(ReportHTMLFilePath) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.TraceError($"Failed to navigate to url {ReportHTMLFilePath} ", ex);
            }
        }

        /// <summary>
        /// Handle category indicators to merge. Merge Hybrid ResultsStore to AAD ResultsStore indicators.
        /// </summary>
        private void AdjustResultStores()
        {
            this.AddHybridIndicatorsResultStoreToAADIndicatorsResultStore();
        }

        /// <summary>
        /// Merge Hybrid ResultsStore indicators to AAD ResultsStore indicators.
        /// </summary>
        private void AddHybridIndicatorsResultStoreToAADIndicatorsResultStore()
        {
            // The merge happens only when the Hybrid store has entries in the first indicator
            // query; otherwise the AAD store is left as it is.
            var hybridIndicatorsResultStore = ResultsService.GetStoreByAdType(IndicatorsADType.Hybrid);
            if (hybridIndicatorsResultStore.GetResultIndicators(true, false, false).Count > 0)
            {
                //Get the AAD indicators ResultsStore
                var aadIndicatorsResultStore = ResultsService.GetStoreByAdType(IndicatorsADType.AAD);
                // merge hybrid to AAD indicators
                aadIndicatorsResultStore.AddResultStore(hybridIndicatorsResultStore);
            }
        }

        private void SetCustomBackgroundForAssesment()
        {
            // The current background is captured before the page forces white, and NewScan
            // restores it.
            appOriginalBackground = Application.Current.MainWindow.Background;
            Application.Current.MainWindow.Background = Brushes.White;
        }

        private void SetReportHTMLFilePath()
        {
            // The report path is treated as a folder, and the HTML file inside it takes the
            // folder's name: "C:\Out\Report_A" gives "C:\Out\Report_A\Report_A.html".
            string[] filePathArr = HTMLCreationService.ReportHtmlFilePath.Split(Path.DirectorySeparatorChar);
            string htmlFilePath = Path.Combine(HTMLCreationService.ReportHtmlFilePath, filePathArr[filePathArr.Length - 1] + ".html");
            // The property updates and the can-execute refresh run on the UI dispatcher. Setting
            // ReportViewEnabled here also stops GenerateReports from running again.
            Application.Current.Dispatcher.Invoke(delegate
            {
                ReportHTMLFilePath = htmlFilePath;
                this.RaiseCanExecuteChanged(d => d.SaveAsPDF());
                this.ReportViewEnabled = true;
            });
        }

        ObservableCollection<ReportCategory> GetCategoryListSource(IndicatorsADType indicatorsADType)
        {
            var catsResult = ResultsService.GetStoreByAdType(indicatorsADType).GetResultCategories(true, false, false);
            // Starts from every configured category, then copies score, grade and calculation
            // inclusion from the matching result category by ID.
            var res = ConfigurationService.GetStore().GetCategories(false).Select(x => new ReportCategory { ID = x.ID, Name = x.Name, Selected = x.Selected }).ToList();

            foreach (var resCategory in catsResult)
            {
                var cat = res.Where(c => c.ID == resCategory.ID).FirstOrDefault();
                cat.Score = resCategory.Score;
                cat.Grade = resCategory.Grade;
                cat.IncludeInCalc = resCategory.IncludeInCalculation;
            }

            // With seven categories, five are returned and the "view more" flag is set; with five
            // or fewer, all are returned and the flag is cleared.
            ShowViewMoreCategories = res.Count > 5;
            return new ObservableCollection<ReportCategory>(res.Take(5));
        }
        #endregion

    }
}
