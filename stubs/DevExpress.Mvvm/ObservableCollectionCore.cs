// Stand-in for DevExpress WPF core (ObservableCollectionCore): written from this project's callers.
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.Core
{
    public class ObservableCollectionCore<T> : ObservableCollection<T>
    {
    }
}
