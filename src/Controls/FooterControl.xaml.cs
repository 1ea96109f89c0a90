/*
 * Code-behind for the footer control; each construction stores the new control in the static
 * Instance, which then points to the footer created most recently unless set elsewhere.
 */
using System.Windows.Controls;
using SecurityAssessmentTool.Common;
using Solbetec;

namespace SecurityAssessmentTool.Controls
{
    /// <summary>
    /// Interaction logic for FooterControl.xaml
    /// </summary>
    public partial class FooterControl : UserControl
    {
        public FooterControl()
        {
            InitializeComponent();
            Instance = this;
        }

        public static FooterControl Instance { get; set; }
    }
}
