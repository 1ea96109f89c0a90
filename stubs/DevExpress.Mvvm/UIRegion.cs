// Stand-in for DevExpress MVVM (module injection regions in views): written from this project's callers.
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Mvvm.ModuleInjection;

namespace DevExpress.Mvvm.UI.ModuleInjection
{
    public interface IItemsControlWrapper<T> where T : DependencyObject
    {
        T Target { get; set; }

        object ItemsSource { get; set; }

        DataTemplate ItemTemplate { get; set; }

        DataTemplateSelector ItemTemplateSelector { get; set; }
    }

    /// <summary>
    /// Shows a ModuleManager.DefaultManager region in a control: an ItemsControl lists the region's view
    /// models (and a Selector selects the current one); a ContentControl shows the view of the current
    /// one, created once from the module's view type with the view model as DataContext.
    /// </summary>
    public static class UIRegion
    {
        public static readonly DependencyProperty RegionProperty = DependencyProperty.RegisterAttached("Region", typeof(string), typeof(UIRegion), new PropertyMetadata(null, OnRegionChanged));
        private static readonly ConditionalWeakTable<object, object> views = new ConditionalWeakTable<object, object>();

        public static string GetRegion(DependencyObject target) => (string)target.GetValue(RegionProperty);

        public static void SetRegion(DependencyObject target, string value) => target.SetValue(RegionProperty, value);

        private static void OnRegionChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            Region region = ModuleManager.DefaultManager.GetRegion((string)e.NewValue);
            if (target is ItemsControl items)
                items.ItemsSource = region.ViewModels;
            Show(target, region);
            region.Navigation += (sender, args) => Show(target, region);
        }

        private static void Show(DependencyObject target, Region region)
        {
            object viewModel = region.SelectedViewModel;
            if (target is Selector selector)
                selector.SelectedItem = viewModel;
            else if (target is ContentControl content && viewModel != null)
                content.Content = views.GetValue(viewModel, vm => CreateView(region.Modules[region.SelectedKey].ViewType, vm, content.DataContext));
        }

        /// <summary>
        /// The view model's parent becomes the region control's DataContext.
        /// </summary>
        private static object CreateView(Type viewType, object viewModel, object parent)
        {
            if (viewModel is ISupportParentViewModel child && parent != null && parent != viewModel)
                child.ParentViewModel = parent;
            if (viewType == null)
                return viewModel;
            var view = (FrameworkElement)Activator.CreateInstance(viewType);
            view.DataContext = viewModel;
            return view;
        }
    }
}
