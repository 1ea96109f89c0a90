// Stand-in for the DevExpress WPF layout control: written from this project's callers.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutControl : StackPanel
    {
    }

    /// <summary>
    /// Its content with the Label on the left (Themes/Generic.xaml).
    /// </summary>
    public class LayoutItem : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(object), typeof(LayoutItem));

        static LayoutItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LayoutItem), new FrameworkPropertyMetadata(typeof(LayoutItem)));
        }

        public object Label
        {
            get => GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
