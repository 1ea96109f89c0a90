/*
 * Lets a plain WPF ItemsControl act as a DevExpress module-injection items host. Each property
 * forwards to Target, so Target must be set first.
 */
using DevExpress.Mvvm.UI.ModuleInjection;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace SecurityAssessmentTool.Common
{
    public class TopBarControlWrapper : IItemsControlWrapper<ItemsControl>
    {
        public ItemsControl Target { get; set; }
        /// <summary>
        /// A non-null value that is not IEnumerable fails the cast with InvalidCastException.
        /// </summary>
        public object ItemsSource { get { return Target.ItemsSource; } set { Target.ItemsSource = (IEnumerable)value; } }
        public virtual DataTemplate ItemTemplate { get { return Target.ItemTemplate; } set { Target.ItemTemplate = value; } }
        public virtual DataTemplateSelector ItemTemplateSelector { get { return Target.ItemTemplateSelector; } set { Target.ItemTemplateSelector = value; } }
    }
}
