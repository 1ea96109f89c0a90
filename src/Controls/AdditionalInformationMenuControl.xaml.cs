using System;
using System.Windows;
using System.Windows.Controls;

namespace SecurityAssessmentTool.Controls
{
    /// <summary>
    /// Interaction logic for AdditionalInformationMenuControl.xaml
    /// </summary>
    public partial class AdditionalInformationMenuControl : UserControl
    {
        public AdditionalInformationMenuControl()
        {
            InitializeComponent();
        }

        private void MoreInfoMenu_Closed(object sender, EventArgs e)
        {
            //revert style to greyscale "unfocued" style
            moreInfoButton.Style = Resources["MoreInfoButtonStyle"] as System.Windows.Style;
        }

        /// <summary>
        /// Opened and Closed must stay paired so the focused style applies only while the menu is
        /// open. A missing resource key yields null and clears the style.
        /// </summary>
        private void MoreInfoMenu_Opened(object sender, EventArgs e)
        {
            //change button style to be the Mint colored "focued" style
            moreInfoButton.Style = Resources["FocusOnMoreInfoButtonStyle"] as System.Windows.Style;
        }
    }
}
