// Stand-in for the DevExpress WPF editors: written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors.EditStrategy;
using DevExpress.Xpf.Editors.Popups;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Editors
{
    public class EditValueChangedEventArgs : EventArgs
    {
        public EditValueChangedEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; }
    }

    public class OpenPopupEventArgs : EventArgs
    {
    }

    public class ClosingPopupEventArgs : EventArgs
    {
    }

    public class EditStrategyBase
    {
    }

    public interface IPopupContentOwner
    {
        FrameworkElement Child { get; }
    }

    /// <summary>
    /// An editor of one value (EditValue, two-way by default).
    /// </summary>
    public class BaseEdit : Control
    {
        public static readonly DependencyProperty EditValueProperty = DependencyProperty.Register(nameof(EditValue), typeof(object), typeof(BaseEdit),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((BaseEdit)d).OnEditValueChanged(e.NewValue)));

        private EditStrategyBase strategy;

        public event EventHandler<EditValueChangedEventArgs> EditValueChanged;

        public object EditValue
        {
            get => GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        internal EditStrategyBase Strategy => strategy ?? (strategy = CreateEditStrategy());

        protected virtual EditStrategyBase CreateEditStrategy() => new EditStrategyBase();

        protected virtual void OnEditValueChanged(object newValue) => EditValueChanged?.Invoke(this, new EditValueChangedEventArgs(newValue));
    }

    /// <summary>
    /// A text box editing EditValue (Themes/Generic.xaml).
    /// </summary>
    public class TextEditBase : BaseEdit
    {
        static TextEditBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditBase), new FrameworkPropertyMetadata(typeof(TextEditBase)));
        }
    }

    /// <summary>
    /// AllowDefaultButton shows the drop-down button of the popup editors.
    /// </summary>
    public class ButtonEdit : TextEditBase
    {
        public static readonly DependencyProperty AllowDefaultButtonProperty = DependencyProperty.Register(nameof(AllowDefaultButton), typeof(bool), typeof(ButtonEdit), new PropertyMetadata(true));

        public bool AllowDefaultButton
        {
            get => (bool)GetValue(AllowDefaultButtonProperty);
            set => SetValue(AllowDefaultButtonProperty, value);
        }
    }

    /// <summary>
    /// A password box (PasswordBox is sealed, so the template hosts one) kept in step with EditValue.
    /// </summary>
    public class PasswordBoxEdit : TextEditBase
    {
        private PasswordBox passwordBox;

        static PasswordBoxEdit()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordBoxEdit), new FrameworkPropertyMetadata(typeof(PasswordBoxEdit)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            passwordBox = (PasswordBox)GetTemplateChild("PART_Password");
            passwordBox.Password = EditValue as string ?? string.Empty;
            passwordBox.PasswordChanged += (s, e) => EditValue = passwordBox.Password;
        }

        protected override void OnEditValueChanged(object newValue)
        {
            base.OnEditValueChanged(newValue);
            if (passwordBox != null && passwordBox.Password != (newValue as string ?? string.Empty)) passwordBox.Password = newValue as string ?? string.Empty;
        }
    }

    /// <summary>
    /// A text of EditValue, read-only unless the editor makes it editable, with a button that opens a popup of the content the editor creates.
    /// </summary>
    public abstract class PopupBaseEdit : ButtonEdit, IPopupContentOwner
    {
        static PopupBaseEdit()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBaseEdit), new FrameworkPropertyMetadata(typeof(PopupBaseEdit)));
        }

        protected PopupBaseEdit()
        {
            EditorPopup.PlacementTarget = this;
            EditorPopup.Opened += (s, e) => PopupOpened?.Invoke(this, new RoutedEventArgs());
            EditorPopup.Closed += (s, e) => PopupClosing?.Invoke(this, new ClosingPopupEventArgs());
        }

        public event EventHandler<OpenPopupEventArgs> PopupOpening;
        public event RoutedEventHandler PopupOpened;
        public event EventHandler<ClosingPopupEventArgs> PopupClosing;

        internal EditorPopupBase EditorPopup { get; } = new EditorPopupBase { StaysOpen = false };

        /// <summary>
        /// The root of the popup's visual tree: a border around Child.
        /// </summary>
        public FrameworkElement PopupRoot => (FrameworkElement)(EditorPopup.Child ?? (EditorPopup.Child = new Border
        {
            Child = CreatePopupContent(),
            Background = SystemColors.WindowBrush,
            BorderBrush = SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1)
        }));

        public FrameworkElement Child => (FrameworkElement)((Border)PopupRoot).Child;

        protected abstract FrameworkElement CreatePopupContent();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ((ButtonBase)GetTemplateChild("PART_Button")).Click += (s, e) =>
            {
                PopupOpening?.Invoke(this, new OpenPopupEventArgs());
                // Reading PopupRoot creates the content on the first opening.
                EditorPopup.IsOpen = PopupRoot != null;
            };
        }
    }

    /// <summary>
    /// Picks EditValue from ItemsSource in a list or takes it as typed; Left and Right go through the edit strategy.
    /// </summary>
    public class ComboBoxEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(ComboBoxEdit));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        protected override EditStrategyBase CreateEditStrategy() => new ComboBoxEditStrategy(this);

        protected override FrameworkElement CreatePopupContent()
        {
            var list = new ListBox { MinWidth = ActualWidth, MaxHeight = 300 };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(ItemsSource)) { Source = this });
            // A picked item becomes EditValue and the pick is cleared, so that the same item can be picked again after typing.
            list.SelectionChanged += (s, e) =>
            {
                if (list.SelectedItem == null) return;
                EditValue = list.SelectedItem;
                list.SelectedItem = null;
                EditorPopup.IsOpen = false;
            };
            return list;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The text is editable here, so a typed value becomes EditValue too.
            ((TextBox)GetTemplateChild("PART_Text")).IsReadOnly = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right) ((ComboBoxEditStrategy)Strategy).ProcessAutoCompleteNavKey(e);
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>
    /// Picks the date (EditValue) in a DateNavigator, limited to MinValue and MaxValue.
    /// </summary>
    public class DateEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(nameof(MinValue), typeof(DateTime?), typeof(DateEdit));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(nameof(MaxValue), typeof(DateTime?), typeof(DateEdit));

        public DateTime? MinValue
        {
            get => (DateTime?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public DateTime? MaxValue
        {
            get => (DateTime?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        protected override FrameworkElement CreatePopupContent()
        {
            var navigator = new DateNavigator.DateNavigator();
            navigator.SetBinding(Calendar.SelectedDateProperty, new Binding(nameof(EditValue)) { Source = this, Mode = BindingMode.TwoWay });
            navigator.SetBinding(Calendar.DisplayDateStartProperty, new Binding(nameof(MinValue)) { Source = this });
            navigator.SetBinding(Calendar.DisplayDateEndProperty, new Binding(nameof(MaxValue)) { Source = this });
            navigator.SelectedDatesChanged += (s, e) => EditorPopup.IsOpen = false;
            return navigator;
        }
    }

    public class CheckEdit : CheckBox
    {
    }

    /// <summary>
    /// Shows DisplayText as a hyperlink.
    /// </summary>
    public class HyperlinkEdit : TextBlock
    {
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register(nameof(DisplayText), typeof(string), typeof(HyperlinkEdit),
            new PropertyMetadata(null, (d, e) =>
            {
                var edit = (HyperlinkEdit)d;
                edit.Inlines.Clear();
                edit.Inlines.Add(new Hyperlink(new Run((string)e.NewValue)));
            }));

        public string DisplayText
        {
            get => (string)GetValue(DisplayTextProperty);
            set => SetValue(DisplayTextProperty, value);
        }
    }

    /// <summary>
    /// A search box. Bound as a TreeListView's SearchControl, its text becomes the view's SearchString, and
    /// FilterCriteria matches the text against the view's bound columns.
    /// </summary>
    public class SearchControl : TextBox
    {
        public CriteriaOperator FilterCriteria => Criteria(Text, View?.SearchFields);

        internal TreeListView View { get; set; }

        /// <summary>
        /// Contains(field, text) for each field, any one enough; null with no text or no field.
        /// </summary>
        internal static CriteriaOperator Criteria(string text, IEnumerable<string> fields)
        {
            var group = new GroupOperator(GroupOperatorType.Or);
            foreach (var field in fields ?? Enumerable.Empty<string>())
            {
                group.Operands.Add(new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty(field), new OperandValue(text)));
            }
            return string.IsNullOrEmpty(text) || group.Operands.Count == 0 ? null : group;
        }
    }
}

namespace DevExpress.Xpf.Editors.EditStrategy
{
    public class ComboBoxEditStrategy : EditStrategyBase
    {
        private readonly ComboBoxEdit editor;

        public ComboBoxEditStrategy(ComboBoxEdit editor)
        {
            this.editor = editor;
        }

        /// <summary>
        /// Left and Right step to the previous or next item.
        /// </summary>
        public virtual void ProcessAutoCompleteNavKey(KeyEventArgs e)
        {
            var items = editor.ItemsSource?.Cast<object>().ToList();
            if (items == null || items.Count == 0) return;
            var index = items.IndexOf(editor.EditValue) + (e.Key == Key.Left ? -1 : 1);
            editor.EditValue = items[Math.Max(0, Math.Min(items.Count - 1, index))];
            e.Handled = true;
        }
    }
}

namespace DevExpress.Xpf.Editors.Popups
{
    public class EditorPopupBase : Popup
    {
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class PopupBaseEditHelper
    {
        public static EditorPopupBase GetPopup(PopupBaseEdit editor) => editor.EditorPopup;
    }
}

namespace DevExpress.Xpf.Editors.DateNavigator
{
    public class DateNavigator : Calendar
    {
    }
}
