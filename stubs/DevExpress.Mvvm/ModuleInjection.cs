// Stand-in for DevExpress MVVM (module injection): written from this project's callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace DevExpress.Mvvm.ModuleInjection
{
    /// <summary>
    /// A view model factory under a key. ViewType (may be null) is the view a UIRegion shows for it.
    /// </summary>
    public class Module
    {
        public Module(string key, Func<object> viewModelFactory, Type viewType)
        {
            Key = key;
            ViewModelFactory = viewModelFactory;
            ViewType = viewType;
        }

        public string Key { get; }

        public Func<object> ViewModelFactory { get; }

        public Type ViewType { get; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object oldViewModel, object newViewModel, string newViewModelKey)
        {
            OldViewModel = oldViewModel;
            NewViewModel = newViewModel;
            NewViewModelKey = newViewModelKey;
        }

        public object OldViewModel { get; }

        public object NewViewModel { get; }

        public string NewViewModelKey { get; }
    }

    public class ViewModelEvents
    {
        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationEventArgs> NavigatedAway;

        internal void Raise(bool navigated, NavigationEventArgs e)
        {
            (navigated ? Navigated : NavigatedAway)?.Invoke(this, e);
        }
    }

    /// <summary>
    /// The registered modules of one region, its injected view models (in order) and the selected one.
    /// </summary>
    public class Region
    {
        internal readonly Dictionary<string, Module> Modules = new Dictionary<string, Module>();
        internal readonly Dictionary<string, object> ViewModelsByKey = new Dictionary<string, object>();
        internal readonly ObservableCollection<object> ViewModels = new ObservableCollection<object>();

        public string SelectedKey { get; private set; }

        public object SelectedViewModel { get; private set; }

        public event EventHandler<NavigationEventArgs> Navigation;

        internal NavigationEventArgs Select(string key)
        {
            var e = new NavigationEventArgs(SelectedViewModel, ViewModelsByKey[key], key);
            SelectedKey = key;
            SelectedViewModel = e.NewViewModel;
            return e;
        }

        internal void RaiseNavigation(NavigationEventArgs e)
        {
            Navigation?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Regions by name. Navigate raises NavigatedAway on the old view model, Navigated on the new one,
    /// then the region's Navigation.
    /// </summary>
    public class ModuleManager
    {
        private readonly ConcurrentDictionary<string, Region> regions = new ConcurrentDictionary<string, Region>();
        private readonly ConditionalWeakTable<object, ViewModelEvents> events = new ConditionalWeakTable<object, ViewModelEvents>();

        public static ModuleManager DefaultManager { get; } = new ModuleManager();

        public Region GetRegion(string regionName) => regions.GetOrAdd(regionName, name => new Region());

        public Region GetEvents(string regionName) => GetRegion(regionName);

        public ViewModelEvents GetEvents(object viewModel) => events.GetValue(viewModel, vm => new ViewModelEvents());

        public void Register(string regionName, Module module)
        {
            GetRegion(regionName).Modules[module.Key] = module;
        }

        /// <summary>
        /// Creates the module's view model and adds it to the region, once per key.
        /// </summary>
        public void Inject(string regionName, string key)
        {
            Region region = GetRegion(regionName);
            if (region.ViewModelsByKey.ContainsKey(key))
                return;
            object viewModel = region.Modules[key].ViewModelFactory();
            region.ViewModelsByKey[key] = viewModel;
            region.ViewModels.Add(viewModel);
        }

        /// <summary>
        /// Selects an injected view model; a key that is not injected or already selected does nothing.
        /// </summary>
        public void Navigate(string regionName, string key)
        {
            Region region = GetRegion(regionName);
            if (!region.ViewModelsByKey.ContainsKey(key) || key == region.SelectedKey)
                return;
            NavigationEventArgs e = region.Select(key);
            if (e.OldViewModel != null)
                GetEvents(e.OldViewModel).Raise(false, e);
            GetEvents(e.NewViewModel).Raise(true, e);
            region.RaiseNavigation(e);
        }

        public void InjectOrNavigate(string regionName, string key)
        {
            Inject(regionName, key);
            Navigate(regionName, key);
        }
    }
}
