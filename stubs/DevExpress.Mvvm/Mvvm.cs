// Stand-in for DevExpress MVVM (services, commands, messenger, dialog contracts): written from this project's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm.UI;

namespace DevExpress.Mvvm
{
    public enum ServiceSearchMode
    {
        PreferLocal,
        LocalOnly,
        PreferParents
    }

    public interface ISupportServices
    {
        ServiceContainer ServiceContainer { get; }
    }

    public interface ISupportParentViewModel
    {
        object ParentViewModel { get; set; }
    }

    public interface ISupportState<T>
    {
        T SaveState();

        void RestoreState(T state);
    }

    /// <summary>
    /// Services of one view model. A search that leaves the view model goes on through
    /// ISupportParentViewModel.ParentViewModel and ends at Default.
    /// </summary>
    public class ServiceContainer
    {
        private readonly object owner;
        private readonly List<object> services = new List<object>();

        public ServiceContainer(object owner)
        {
            this.owner = owner;
        }

        public static ServiceContainer Default { get; } = new ServiceContainer(null);

        public void RegisterService(object service)
        {
            lock (services)
            {
                services.Remove(service);
                services.Add(service);
            }
        }

        public void UnregisterService(object service)
        {
            lock (services)
                services.Remove(service);
        }

        /// <summary>
        /// The last registered service of type T wins. Returns null when none is found.
        /// </summary>
        public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
        {
            T local;
            lock (services)
                local = services.OfType<T>().LastOrDefault();
            if (searchMode == ServiceSearchMode.LocalOnly || (local != null && searchMode == ServiceSearchMode.PreferLocal))
                return local;
            ServiceContainer parent = this == Default ? null : ((owner as ISupportParentViewModel)?.ParentViewModel as ISupportServices)?.ServiceContainer ?? Default;
            return parent?.GetService<T>(searchMode) ?? local;
        }
    }

    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;
        private EventHandler canExecuteChanged;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Where WPF runs, handlers are also given to CommandManager, which re-queries them as it does
        /// WPF's own commands.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                canExecuteChanged += value;
                if (WpfRuntime.Available)
                    WpfRuntime.Requery(value, true);
            }
            remove
            {
                canExecuteChanged -= value;
                if (WpfRuntime.Available)
                    WpfRuntime.Requery(value, false);
            }
        }

        public virtual bool CanExecute(T parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public virtual void Execute(T parameter)
        {
            if (CanExecute(parameter))
                execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            canExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) => CanExecute((T)parameter);

        void ICommand.Execute(object parameter) => Execute((T)parameter);
    }

    /// <summary>
    /// Runs a task-returning method; it cannot execute again until the task has finished.
    /// </summary>
    public class AsyncCommand : DelegateCommand<object>
    {
        private readonly Func<object, Task> execute;
        private bool executing;

        public AsyncCommand(Func<object, Task> execute, Func<object, bool> canExecute = null) : base(null, canExecute)
        {
            this.execute = execute;
        }

        public override bool CanExecute(object parameter)
        {
            return !executing && base.CanExecute(parameter);
        }

        public override async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            executing = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute(parameter);
            }
            finally
            {
                executing = false;
                RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Delivers each message, on the sender's thread, to every action registered for its type.
    /// Registrations last as long as the messenger.
    /// </summary>
    public class Messenger
    {
        private readonly List<Delegate> actions = new List<Delegate>();

        public static Messenger Default { get; } = new Messenger();

        /// <summary>
        /// The recipient is ignored in this stub and every action is held by a strong reference,
        /// with no way to unregister it; DevExpress's Messenger keeps each registration under its
        /// recipient so it can be unregistered, and by default holds the action weakly.
        /// </summary>
        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (actions)
                actions.Add(action);
        }

        public void Send<TMessage>(TMessage message)
        {
            Action<TMessage>[] receivers;
            lock (actions)
                receivers = actions.OfType<Action<TMessage>>().ToArray();
            foreach (Action<TMessage> receiver in receivers)
                receiver(message);
        }
    }

    public interface IFileInfo
    {
        string DirectoryName { get; }

        string Name { get; }
    }

    public static class FileInfoExtensions
    {
        public static string GetFullName(this IFileInfo fileInfo)
        {
            return Path.Combine(fileInfo.DirectoryName, fileInfo.Name);
        }
    }

    public interface ISaveFileDialogService
    {
        string DefaultExt { get; set; }

        string DefaultFileName { get; set; }

        string Filter { get; set; }

        string InitialDirectory { get; set; }

        /// <summary>
        /// The file chosen by the last dialog that returned true.
        /// </summary>
        IFileInfo File { get; }

        bool ShowDialog();
    }

    public static class SaveFileDialogServiceExtensions
    {
        public static bool ShowDialog(this ISaveFileDialogService service)
        {
            return service.ShowDialog();
        }
    }

    public interface IFolderBrowserDialogService
    {
        string StartPath { get; set; }

        string ResultPath { get; }

        bool ShowDialog();
    }
}
