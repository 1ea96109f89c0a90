using DevExpress.Mvvm.UI;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SecurityAssessmentTool.Common.Services
{
    /// <summary>
    /// Service for inserting the <see cref="SecurityAssessmentTool.Controls.FooterControl"/> AdditionalData content into the main <see cref="SecurityAssessmentTool.Controls.FooterControl"/>
    /// </summary>
    public class FooterControlService : ViewServiceBase, IFooterControlService
    {
        /// <summary>
        /// Does nothing until a view template is set or while the footer slot is absent, and runs
        /// again on every Loaded event of the associated element, so reloading the view re-fills
        /// the footer slot.
        /// </summary>
        public void Create()
        {
            if (ViewTemplate == null) return;
            ContentControl container = GetContainer();
            if (container == null) return;

            container.ContentTemplate = ViewTemplate;
            // Content and DataContext both take the view's DataContext so the template binds to
            // the same view model as the view.
            container.Content = this.AssociatedObject.DataContext;
            container.DataContext = this.AssociatedObject.DataContext;
        }

        public void Unload()
        {
            // The footer slot may be absent, so this checks for null as Create does.
            ContentControl container = GetContainer();
            if (container != null)
            {
                container.ContentTemplate = null;
                container.Content = null;
                container.DataContext = null;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        protected override void OnDetaching()
        {
            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            base.OnDetaching();
        }

        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            Create();
        }

        private ContentControl GetContainer()
        {
            // Looks up the slot by its fixed name among FooterControl.Instance's visual children;
            // renaming it in XAML breaks both Create and Unload.
            return LayoutTreeHelper.GetVisualChildren(Controls.FooterControl.Instance).OfType<ContentControl>().FirstOrDefault(x => x.Name == "SAT_FooterAdditionalData");
        }
    }
}
