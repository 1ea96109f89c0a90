/*
 * Code-behind for a WPF user control that builds its markup, drops keyboard focus when the control
 * is clicked, and fills an unbound tree-list column with each row's own tree node.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using SecurityAssessmentTool.Model;
using SecurityAssessmentTool.Common;
using SecurityAssessmentTool.IndicatorsStore;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.PoSh;
using SecurityAssessmentTool.ConfigManager;
using SecurityAssessmentTool.ViewModel;

using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

using Solbetec.PSSecurityIndicatorResult;
using System.Xml.Serialization;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;

using System.Management.Automation.Runspaces;
using System.Management.Automation;

using DevExpress.Xpf.Bars;
using System.Net.Http;
using static System.Net.Mime.MediaTypeNames;
using System.Windows.Threading;
using DevExpress.Data;
using DevExpress.Xpf.Grid.TreeList;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Media.Effects;

namespace SecurityAssessmentTool.View
{
    /// <summary>
    /// Interaction logic for TopologyView.xaml
    /// </summary>
    public partial class TopologyView : UserControl
    {
        public TopologyView()
        {
            // Builds the elements declared in the markup, so it must run before any named element
            // of the control is used.
            InitializeComponent();
        }


        public void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Takes keyboard focus away from whichever element holds it, so a click ends editing
            // in a focused control.
            Keyboard.ClearFocus();
        }

        private void View_CustomUnboundColumnData(object sender, TreeListUnboundColumnDataEventArgs e)
        {
            // Sets the cell value to the tree node object itself rather than to a data field.
            e.Value = e.Node;
        }
    }
}
