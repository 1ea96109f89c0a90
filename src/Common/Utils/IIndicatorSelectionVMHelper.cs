/*
 * Declares helpers that build an ObservableCollection tree of CategoryObject nodes from categories
 * and indicators. They then read the selection back out of that same tree.
 */
using System;
using System.Collections.Generic;
using SecurityAssessmentTool.IndicatorsStore;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using static SecurityAssessmentTool.ViewModel.IndicatorsSelectionViewModel;

namespace SecurityAssessmentTool.Common.Utils {
    public interface IIndicatorSelectionVMHelper {
        ObservableCollection<CategoryObject> BuildTestSelectionTree(List<Category> categories, List<Indicator> indicators);

        /// <summary>
        /// Selections are read back as indicator GUIDs, as permission strings, or as filtered GUID
        /// pairs.
        /// </summary>
        List<Guid> GetSelectedIndicatorUUIDs(ObservableCollection<CategoryObject> tree);

        List<string> GetSelectedIndicatorPermissions(ObservableCollection<CategoryObject> tree);

        /// <summary>
        /// The nullable bool in each tuple allows a third, unset state besides true and false.
        /// </summary>
        List<Tuple<Guid, bool?>> GetFilteredIndicatorsSelection(ObservableCollection<CategoryObject> tree);
    }
}
