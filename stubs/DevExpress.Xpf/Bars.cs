// Stand-in for the DevExpress WPF bars (menus): written from this project's callers.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Bars
{
    /// <summary>
    /// A menu item: ItemClick is its Click, its caption the Header.
    /// </summary>
    public class BarButtonItem : MenuItem
    {
        public event RoutedEventHandler ItemClick
        {
            add => Click += value;
            remove => Click -= value;
        }
    }

    public class PopupMenu : ContextMenu
    {
    }

    /// <summary>
    /// DXContextMenu: the element's context menu.
    /// </summary>
    public static class BarManager
    {
        public static readonly DependencyProperty DXContextMenuProperty = DependencyProperty.RegisterAttached("DXContextMenu", typeof(PopupMenu), typeof(BarManager),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ContextMenu = (ContextMenu)e.NewValue));

        public static PopupMenu GetDXContextMenu(DependencyObject element) => (PopupMenu)element.GetValue(DXContextMenuProperty);

        public static void SetDXContextMenu(DependencyObject element, PopupMenu value) => element.SetValue(DXContextMenuProperty, value);
    }
}
