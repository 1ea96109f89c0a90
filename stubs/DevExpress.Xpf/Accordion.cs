// Stand-in for the DevExpress WPF accordion: written from this project's callers.
using System.Linq;
using System.Windows.Controls;

namespace DevExpress.Xpf.Accordion
{
    /// <summary>
    /// A list of AccordionItems, each expanding on its own.
    /// </summary>
    public class AccordionControl : ItemsControl
    {
        public void CollapseAll() => SetExpanded(false);

        public void ExpandAll() => SetExpanded(true);

        private void SetExpanded(bool expanded)
        {
            foreach (var item in Items.OfType<AccordionItem>())
            {
                item.IsExpanded = expanded;
            }
        }
    }

    public class AccordionItem : Expander
    {
    }
}
