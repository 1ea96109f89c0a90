// Stand-in for DevExpress MVVM (view services, layout tree helper, EventToCommand): written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DevExpress.Mvvm.UI.Interactivity;
using Microsoft.Win32;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI.ModuleInjection")]

namespace DevExpress.Mvvm.UI
{
    /// <summary>
    /// The only door to WPF from the classes that must also run where WPF is absent.
    /// </summary>
    internal static class WpfRuntime
    {
        internal static readonly bool Available = Type.GetType("System.Windows.Input.CommandManager, PresentationCore", false) != null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Requery(EventHandler handler, bool add)
        {
            if (add)
                CommandManager.RequerySuggested += handler;
            else
                CommandManager.RequerySuggested -= handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsInDesignMode() => DesignerProperties.GetIsInDesignMode(new DependencyObject());
    }

    /// <summary>
    /// A service: a plain object, registered in code into ServiceContainer.Default, or placed in a view's
    /// Interaction.Behaviors, where it registers itself into the view model that is the view's DataContext.
    /// </summary>
    public abstract class ServiceBase
    {
        internal object Element;

        internal void Attach(object element)
        {
            Element = element;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            Element = null;
        }

        protected virtual void OnAttached() => ViewServiceRegistration.Register(this);

        protected virtual void OnDetaching() => ViewServiceRegistration.Unregister(this);
    }

    internal static class ViewServiceRegistration
    {
        internal static void Register(ServiceBase service)
        {
            var element = (FrameworkElement)service.Element;
            Add(service, element.DataContext);
            element.DataContextChanged += (sender, e) =>
            {
                if (service.Element == sender)
                {
                    (e.OldValue as ISupportServices)?.ServiceContainer.UnregisterService(service);
                    Add(service, e.NewValue);
                }
            };
        }

        internal static void Unregister(ServiceBase service)
        {
            (((FrameworkElement)service.Element).DataContext as ISupportServices)?.ServiceContainer.UnregisterService(service);
        }

        private static void Add(ServiceBase service, object viewModel)
        {
            (viewModel as ISupportServices)?.ServiceContainer.RegisterService(service);
        }
    }

    public abstract class ViewServiceBase : ServiceBase
    {
        public DataTemplate ViewTemplate { get; set; }

        protected FrameworkElement AssociatedObject => (FrameworkElement)Element;
    }

    public class SaveFileDialogService : ServiceBase, ISaveFileDialogService
    {
        public string DefaultExt { get; set; }

        public string DefaultFileName { get; set; }

        public string Filter { get; set; }

        public string InitialDirectory { get; set; }

        public IFileInfo File { get; private set; }

        public bool ShowDialog()
        {
            var dialog = new SaveFileDialog { DefaultExt = DefaultExt, FileName = DefaultFileName, Filter = Filter, InitialDirectory = InitialDirectory };
            if (dialog.ShowDialog() != true)
                return false;
            File = new FileInfoWrapper(dialog.FileName);
            return true;
        }

        private class FileInfoWrapper : IFileInfo
        {
            public FileInfoWrapper(string path)
            {
                DirectoryName = Path.GetDirectoryName(path);
                Name = Path.GetFileName(path);
            }

            public string DirectoryName { get; }

            public string Name { get; }
        }
    }

    public class FolderBrowserDialogService : ServiceBase, IFolderBrowserDialogService
    {
        public string StartPath { get; set; }

        public string ResultPath { get; private set; }

        public bool ShowDialog()
        {
            var dialog = new OpenFolderDialog { InitialDirectory = StartPath };
            if (dialog.ShowDialog() != true)
                return false;
            ResultPath = dialog.FolderName;
            return true;
        }
    }

    public static class LayoutTreeHelper
    {
        /// <summary>
        /// All visual descendants, depth first, without parent itself.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (DependencyObject descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// Ancestors, nearest first: the visual parent, or the logical one where there is no visual parent.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child)
        {
            for (DependencyObject parent = Parent(child); parent != null; parent = Parent(parent))
                yield return parent;
        }

        private static DependencyObject Parent(DependencyObject element)
        {
            return (element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        }
    }

    /// <summary>
    /// Executes Command when the associated element raises the event named EventName.
    /// </summary>
    public class EventToCommand : Behavior<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommand));
        private Delegate handler;

        public string EventName { get; set; }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void OnAttached()
        {
            // EventName has no default in this stub, so it must be set: a null name makes GetEvent
            // throw and an unknown one leaves info null, so OnAttached fails, whereas DevExpress's
            // EventToCommand handles Loaded when EventName is not set.
            EventInfo info = AssociatedObject.GetType().GetEvent(EventName);
            handler = Delegate.CreateDelegate(info.EventHandlerType, this, typeof(EventToCommand).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            info.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.GetType().GetEvent(EventName).RemoveEventHandler(AssociatedObject, handler);
        }

        private void OnEvent(object sender, EventArgs e)
        {
            // The command is always checked and run with a null parameter here, while DevExpress's
            // EventToCommand passes its CommandParameter, or the event args when
            // PassEventArgsToCommand is set.
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }
}
