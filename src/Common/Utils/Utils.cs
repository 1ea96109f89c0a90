/*
 * Shared helpers for the application's views: page navigation keys, assembly version lookup, link
 * opening, tree list search and filter visibility, indicator progress and selection trees, native
 * system menu edits and tri-state checkbox values. Navigation steps through PageType as integers
 * and turns the result into a member name. The search helper works in two stages: InitNodesList
 * gathers matching nodes once, and IsParentNodeVisible checks each parent against that list, while
 * IsChildNodeVisible reads a flag in the parent node's Tag. The selection helper builds category
 * objects with indicator children, and its query methods walk that same tree to read back checked
 * state.
 */
using DevExpress.Xpf.Grid;
using SecurityAssessmentTool.Common.Behaviors;
using DevExpress.Mvvm;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Solbetec.PSSecurityIndicatorResult;
using SecurityAssessmentTool.IndicatorsStore;
using System.Text;
using SecurityAssessmentTool.Common.Converters;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;
using System.Runtime.InteropServices;
using System.ComponentModel;
using SecurityAssessmentTool.Common.Editions;
using static SecurityAssessmentTool.ViewModel.IndicatorsProgressViewModel;
using static SecurityAssessmentTool.ViewModel.IndicatorsSelectionViewModel;
using Solbetec;
using SecurityAssessmentTool.ConfigManager;

namespace SecurityAssessmentTool.Common.Utils
{
    /// <summary>
    /// A numeric value paired with a color given as a string.
    /// </summary>
    public class Segment
    {
        public Segment(double value, string color)
        {
            Value = value;
            Color = color;
        }

        public double Value { get; set; }
        public string Color { get; set; }
    }

    public class PageTypeNavigationUtil
    {
        /// <summary>
        /// Returns the key of the page after type. The edition is optional, and without one the
        /// attack window counts as hidden.
        /// </summary>
        public string GetNextModuleKey(PageType type, bool hasCustomIndicators, Edition edition = null)
        {
            PageType moduleName;

            bool showAttackWindow = edition != null && edition.ShowAttackWindow;
            // && binds tighter than ||, so this reads (Topology and no attack window) or
            // (EULA and no custom indicators); either case skips exactly one page.
            if ((type == PageType.Topology && !showAttackWindow) || type == PageType.EULA && !hasCustomIndicators)
            {
                // PageType values are stepped as integers, so page order is the enum's numeric
                // order. A step that lands on no defined value makes GetModuleKey throw.
                moduleName = type + 2;
            }
            else
            {
                moduleName = type + 1;
            }

            return GetModuleKey(moduleName);
        }

        public string GetPrevModuleKey(PageType type, bool hasCustomIndicators, Edition edition = null)
        {
            PageType moduleName;

            bool showAttackWindow = edition != null && edition.ShowAttackWindow;
            // Going back skips one page from IndicatorsSelection when the attack window is hidden,
            // and from Topology when there are no custom indicators, as going forward does.
            if ((type == PageType.IndicatorsSelection && !showAttackWindow) || (type == PageType.Topology && !hasCustomIndicators))
            {
                moduleName = type - 2;
            }
            else
            {
                moduleName = type - 1;
            }

            return GetModuleKey(moduleName);
        }
        
        /// <summary>
        /// Turns a computed PageType into its member name, which is used as the module key. A value
        /// outside the enum, such as one step past the last member, throws
        /// InvalidOperationException after a debug trace.
        /// </summary>
        private string GetModuleKey(PageType moduleName)
        {            
            if (Enum.IsDefined(typeof(PageType), moduleName))
            {
                return moduleName.ToString();
            }
            else
            {
                Logger.TraceDebug("Module name can't be recognized");
                throw new InvalidOperationException("Module name can't be recognized");
            }
        }
    }

    public static class SATCommonMethods
    {
       
        public static string GetVersion() => GetVersionVersion().ToString();
        public static Version GetVersionVersion()
        {
            try
            {                
                return typeof(SATCommonMethods).Assembly.GetName().Version;
            }
            catch (Exception exc)
            {
                Logger.TraceError(exc);
                return new Version("1.0.0.0");
            }
        }

        public static void HyperlinkNavigate(Uri uri)
        {
            try
            {
                // UseShellExecute hands the URI to the shell, which opens it with the program
                // registered for its scheme. Failures are logged and not rethrown.
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.TraceError("Failed to navigate to " + uri.AbsoluteUri + ", error: ", ex);
            }
        }       
    }    

    public class SearchFilterBehaviorHelper : ISearchFilterBehaviorHelper
    {
        /// <summary>
        /// Collects every node the iterator yields that matches. The search may match any node, the
        /// filter only leaves, and a node counts if either one does. The list is the input that
        /// IsParentNodeVisible expects.
        /// </summary>
        public List<TreeListNode> InitNodesList(TreeListNodeCollection treeNodes, SearchFilterEvaluator evaluator)
        {
            List<TreeListNode> nodesList = new List<TreeListNode>();

            bool match = false;

            foreach (TreeListNode child in new TreeListNodeIterator(treeNodes))
            {
                match = false;
                if (evaluator.IsSearchDefined)
                {
                    match = MatchExpression(child.Content, evaluator.Search);
                }
                if (evaluator.IsFilterDefined && !child.HasChildren)
                {
                    // The || keeps a search hit even when the filter would reject the leaf.
                    match = match || MatchExpression(child.Content, evaluator.Filter);
                }

                if (match)
                {
                    nodesList.Add(child);
                }
            }

            return nodesList;
        }

        /// <summary>
        /// Decides whether a parent row stays visible by looking for its descendants in nodesList,
        /// as built by InitNodesList.
        /// </summary>
        public bool IsParentNodeVisible(TreeListNode node, SearchFilterEvaluator evaluator, List<TreeListNode> nodesList)
        {
            bool match = false;

            List<TreeListNode> foundDescendants = nodesList.Where(n => n.IsDescendantOf(node)).ToList();

            bool isMatchedParentNode = evaluator.IsSearchDefined && MatchExpression(node.Content, evaluator.Search);
            bool hasMatchedChild = foundDescendants.Count > 0;

            // With both search and filter, a parent shows if some leaf below it fits the combined
            // expression, or if the parent itself fits the search and any of its descendants was
            // listed.
            if (evaluator.IsFilterDefined && evaluator.IsSearchDefined)
            {
                // Check whether the matched child satisfies both Search and Filter together
                bool hasCompletelyMatchedChild = foundDescendants.Any(n => !n.HasChildren && MatchExpression(n.Content, evaluator.Combined));
                match = hasCompletelyMatchedChild || (hasMatchedChild && isMatchedParentNode);
            }
            else if (evaluator.IsSearchDefined)
            {
                // Search only: the parent's own match or any listed descendant is enough.
                match = isMatchedParentNode || hasMatchedChild;                
            }
            else
            {                
                // Filter only, or neither: only listed descendants count. With neither defined,
                // InitNodesList returns an empty list, so the parent is hidden.
                match = hasMatchedChild;
            }

            return match;
        }

        /// <summary>
        /// Decides whether a child row stays visible. A parent flagged true in its Tag widens what
        /// its children may show.
        /// </summary>
        public bool IsChildNodeVisible(TreeListNode node, SearchFilterEvaluator evaluator)
        {
            bool match = true;

            // show children of parent node if it was found by search criteria
            bool isNodeParentFound = node.ParentNode != null && node.ParentNode.Tag is bool && (bool)node.ParentNode.Tag;

            if (evaluator.IsFilterDefined && evaluator.IsSearchDefined)
            {
                bool matchCombined = MatchExpression(node.Content, evaluator.Combined);
                bool matchFilter = MatchExpression(node.Content, evaluator.Filter);
                // Both defined: the child shows if it fits the combined expression, or if it fits
                // the filter alone under a flagged parent. So a parent found by the search still
                // hides those of its children that the filter rejects.
                match = matchCombined || (isNodeParentFound && matchFilter);
            }
            else if (evaluator.IsSearchDefined)
            {
                // Search only: every child of a flagged parent shows, whatever its own content.
                match = isNodeParentFound || MatchExpression(node.Content, evaluator.Search);
            }
            else
            {               
                match = MatchExpression(node.Content, evaluator.Filter);
            }

            return match;
        }

        /// <summary>
        /// Every match in this class goes through this overridable call to the expression's Fit on
        /// the node content.
        /// </summary>
        public virtual bool MatchExpression(object value, DevExpress.Data.Filtering.Helpers.ExpressionEvaluator expression)
        {
            return expression.Fit(value);
        }
    }

    public class IndicatorProgressVmHelper
    {
        /// <summary>
        /// Counts the sub items whose State equals status; an empty list gives 0.
        /// </summary>
        public static int GetIndicatorsCountByStatus(List<IndicatorProgressSubItem> indicators, IndicatorProgressStatus status)
        {
            return indicators.Count(x => x.State == status);
        }

        public DevExpress.Xpf.Core.ObservableCollectionCore<IndicatorProgressItem> BuildDataItems(List<ResCategory> categories, List<ResIndicator> indicators)
        {
            // Null or empty inputs throw an ArgumentException with no message before anything is
            // built.
            if (categories == null || categories.Count == 0 || indicators == null || indicators.Count == 0)
            {
                throw new ArgumentException();
            }

            DevExpress.Xpf.Core.ObservableCollectionCore<IndicatorProgressItem> result = new DevExpress.Xpf.Core.ObservableCollectionCore<IndicatorProgressItem>();

            foreach (ResCategory category in categories)
            {
                // Items follow the order of categories, and each item's sub items follow the order
                // of indicators. Categories with no indicators are left out.
                List<ResIndicator> ind = indicators.FindAll(i => i.CategoryID == category.ID);

                if (ind?.Count == 0)
                {
                    continue;
                }

                // The counts come from the category, not from the indicator list. A Completed
                // indicator with no execution result takes ScriptStatus.Error and maps to
                // FailedToRun.
                result.Add(new IndicatorProgressItem()
                {
                    ID = category.ID,
                    Name = category.Name,
                    TotalCnt = category.TotalSelectedCount,
                    CompletedCnt = category.CompletedCount,
                    Indicators = new List<IndicatorProgressSubItem>(ind.Select(sb => new IndicatorProgressSubItem() { UUID = sb.UUID, Name = sb.Name, State = GetStatus(sb.State, sb.ExecutionResult?.Status ?? ScriptStatus.Error) }))
                });
            }

            return result;
        }

        /// <summary>
        /// Maps an execution state to a progress status. Only Completed consults scriptStatus, and
        /// a state not listed below stays Pending.
        /// </summary>
        public IndicatorProgressStatus GetStatus(ExecutionState exState, ScriptStatus scriptStatus = ScriptStatus.Error)
        {
            IndicatorProgressStatus status = IndicatorProgressStatus.Pending;

            switch (exState)
            {
                case ExecutionState.NotStarted:
                    status = IndicatorProgressStatus.Pending;
                    break;

                case ExecutionState.InProgress:
                    status = IndicatorProgressStatus.Running;
                    break;

                case ExecutionState.Completed:
                    // For example, Completed with Pass gives Success, and Completed with Error
                    // gives FailedToRun.
                    status = GetCompletedStatus(scriptStatus);
                    break;

                case ExecutionState.Failed:
                    status = IndicatorProgressStatus.FailedToRun;
                    break;
            }

            return status;
        }

        /// <summary>
        /// Any script status not listed below keeps Running, the starting value.
        /// </summary>
        public IndicatorProgressStatus GetCompletedStatus(ScriptStatus scriptStatus)
        {
            IndicatorProgressStatus status = IndicatorProgressStatus.Running;

            switch (scriptStatus)
            {
                case ScriptStatus.Failed:
                    status = IndicatorProgressStatus.Failed;
                    break;

                case ScriptStatus.Pass:
                    status = IndicatorProgressStatus.Success;
                    break;

                case ScriptStatus.Error:
                    status = IndicatorProgressStatus.FailedToRun;
                    break;

                case ScriptStatus.NotRelevant:
                    status = IndicatorProgressStatus.NotRelevant;
                    break;
            }

            return status;
        }
    }

    public class IndicatorSelectionVMHelper : IIndicatorSelectionVMHelper
    {
        /// <summary>
        /// Builds one CategoryObject for each category that has indicators, in category order, with
        /// indicator children copied from the model. Null or empty inputs throw.
        /// </summary>
        public ObservableCollection<CategoryObject> BuildTestSelectionTree(List<Category> categories, List<Indicator> indicators)
        {
            ObservableCollection<CategoryObject> result = new ObservableCollection<CategoryObject>();

            if (categories == null || categories.Count == 0 || indicators == null || indicators.Count == 0)
            {
                throw new ArgumentException();
            }

            foreach (Category category in categories)
            {
                List<Indicator> ind = indicators.FindAll(i => i.CategoryID == category.ID);

                if (ind?.Count == 0)
                {
                    continue;
                }

                // Each indicator's TextForSearch joins its name, plain-text description, severity,
                // plain-text likelihood of compromise, and framework names with their tags,
                // separated by spaces. One search string thus covers all of these fields.
                var indicatorObjs = ind.Select(x => new IndicatorObject()
                {
                    Name = x.Name,
                    Description = x.Description,
                    UUID = x.UUID,
                    IsChecked = x.Selected,
                    IsCategory = false,
                    IsIndicator = true,
                    Weight = x.Weight,
                    Severity = x.Severity,
                    LikelihoodOfCompromise = x.LikelihoodOfCompromise,
                    SecurityFrameworks = x.SecurityFrameworks,
                    Targets = x.Targets,
                    Permissions = x.Permissions,
                    CustomIndicator = x.CustomIndicator,
                    TextForSearch =
                        string.Join(" ",
                            x.Name,
                            x.Description.HtmlToPlainText(),
                            x.Severity.ToString(),
                            x.LikelihoodOfCompromise.HtmlToPlainText(),
                            SecurityFrameworksToString(x.SecurityFrameworks))
                }).ToList();

                // Only IsChecked == true counts as selected, so null and false both stay out of
                // totalSelected. The category box then follows from the counts: 2 of 5 checked
                // gives null, 5 of 5 gives true, and 0 gives false.
                var totalSelected = indicatorObjs.Count(x => x.IsChecked == true);
                var indicatorsCount = indicatorObjs.Count();

                var newCategory = new CategoryObject()
                {
                    ID = category.ID,
                    Name = category.Name,
                    Description = category.Description,
                    Weight = category.Weight,
                    IsChecked = NestedCheckboxUtil.GetNestedCheckboxValue(totalSelected, indicatorsCount),
                    Indicators = new ObservableCollection<IndicatorObject>(indicatorObjs),
                    IsCategory = true,
                    IsIndicator = false,
                    TextForSearch = string.Join(" ", category.Name, category.Description.HtmlToPlainText())
                };
                // IndicatorsCount is set after construction, from the collection just assigned.
                newCategory.IndicatorsCount = newCategory.Indicators.Count();

                result.Add(newCategory);
            }

            return result;
        }

        /// <summary>
        /// Returns the UUIDs of indicators checked true, category by category. Null or empty trees
        /// throw. There is no Distinct here, so a UUID listed under two categories appears twice.
        /// </summary>
        public List<Guid> GetSelectedIndicatorUUIDs(ObservableCollection<CategoryObject> tree)
        {
            List<Guid> result = new List<Guid>();

            if (tree == null || tree.Count == 0)
            {
                throw new ArgumentException();
            }

            foreach (CategoryObject c in tree)
            {
                result.AddRange(c.Indicators.ToList().FindAll(i => i.IsChecked == true).Select(i => i.UUID));
            }

            return result;
        }

        /// <summary>
        /// Pairs every indicator's UUID with its raw IsChecked, keeping false and null, while
        /// GetSelectedIndicatorUUIDs keeps only true.
        /// </summary>
        public List<Tuple<Guid, bool?>> GetFilteredIndicatorsSelection(ObservableCollection<CategoryObject> tree)
        {
            List<Tuple<Guid, bool?>> result = new List<Tuple<Guid, bool?>>();

            if (tree == null || tree.Count == 0)
            {
                throw new ArgumentException();
            }

            foreach (CategoryObject c in tree)
            {
                result.AddRange(c.Indicators.ToList().Select(i => new Tuple<Guid, bool?>(i.UUID, i.IsChecked)));
            }

            return result;
        }

        public List<string> GetSelectedIndicatorPermissions(ObservableCollection<CategoryObject> tree)
        {
            List<string> result = new List<string>();

            if (tree == null || tree.Count == 0)
            {
                throw new ArgumentException();
            }

            foreach (CategoryObject c in tree)
            {
                foreach (IndicatorObject i in c.Indicators.ToList().FindAll(i => i.IsChecked == true).Select(i => i))
                {
                    result.AddRange(i.Permissions);
                }
            }

            // Distinct drops repeats, so a permission shared by several checked indicators is
            // listed once.
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Writes each framework name and then its tags, each followed by a space. A framework A
        /// with tags x and y gives "A x y ", and a null list gives an empty string.
        /// </summary>
        private static string SecurityFrameworksToString(List<SecurityFramework> securityFrameworks)
        {
            StringBuilder sb=new StringBuilder();
            if (securityFrameworks != null  )
            {
                foreach (SecurityFramework securityFramework in securityFrameworks)
                {
                    sb.Append(securityFramework.Name +" ");
                    if (securityFramework.Tags!=null)
                    {
                        foreach(string tag in securityFramework.Tags)
                            sb.Append(tag +" ");
                    }
                }
            }
            return sb.ToString();
        }
    }

    public class WindowUtil
    {
        /// <summary>
        /// Zero is the MF_BYCOMMAND flag, which tells RemoveMenu that nPosition is a command
        /// identifier rather than a position.
        /// </summary>
        private const int MFBYCOMMAND = 0x00000000;

        [DllImport("user32", EntryPoint = "RemoveMenu", SetLastError = true)]
        private static extern uint RemoveMenu(IntPtr hMenu, uint nPosition, uint wFlags);

        [DllImport("user32", EntryPoint = "GetSystemMenu", SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        /// <summary>
        /// Depth-first search that checks a node before its children, looking for the first object
        /// whose runtime type is exactly type. Subclasses do not match, and a null start or no
        /// match gives null.
        /// </summary>
        public static DependencyObject FindInVisualTreeDown(DependencyObject obj, Type type)
        {
            if (obj != null)
            {
                if (obj.GetType() == type)
                {
                    return obj;
                }
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = FindInVisualTreeDown(VisualTreeHelper.GetChild(obj, i), type);
                    if (child != null)
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        public static void WithSystemMenu(Window win, Action<IntPtr> action)
        {
            // WindowInteropHelper.Handle is zero until the window has its native handle, so call
            // this only after that point.
            var windowHandle = new WindowInteropHelper(win);
            // With bRevert false, GetSystemMenu returns the window's own menu copy, so changes
            // made through the handle apply to this window.
            var hMenu = GetSystemMenu(windowHandle.Handle, bRevert: false);
            if (hMenu == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to get system menu");
            }
            action(hMenu);
        }

        /// <summary>
        /// Removes a MenuCommand item from the window system menu
        /// </summary>
        /// <param name="win">window object to modify</param>
        /// <param name="command">command to remove</param>
        /// <exception cref="Win32Exception">is thrown if api call fails</exception>
        public static void RemoveMenuItem(Window win, MenuCommand command)
        {
            WithSystemMenu(win, (hMenu) =>
            {
                // The MenuCommand value is passed as the command identifier. RemoveMenu returns
                // zero on failure, which becomes a Win32Exception carrying the last error.
                if (RemoveMenu(hMenu, (uint)command, MFBYCOMMAND) == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error(), "Failed to remove menu item");
                }
            });
        }
    }

    public static class NestedCheckboxUtil
    {
        /// <summary>
        /// Gives the tri-state value for a parent checkbox: false when none are selected, null
        /// (mixed) when some are or the count is unknown, and true when all are.
        /// </summary>
        public static bool? GetNestedCheckboxValue(int? selectedCount, int totalCount)
        {
            // handle edge case when unexpected value is passed
            if (selectedCount < 0)
            {
                selectedCount = 0;
            }

            // Zero wins even when totalCount is zero, so (0, 0) gives false. A null selectedCount
            // skips this test and the negative check, since comparisons with null are false.
            if (selectedCount == 0)
            {
                return false;
            }
            else if (selectedCount == null || selectedCount < totalCount)
            {
                return null;
            }
            else
            {
                // Reached when selectedCount is at least totalCount, so 5 of 5 gives true, and so
                // does 6 of 5.
                return true;
            }
        }
    }
}
