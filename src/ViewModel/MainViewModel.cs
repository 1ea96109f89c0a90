/*
 * Root view model with no state. Create builds its DevExpress POCO subclass, and ToString returns
 * the executing assembly's name followed by .MainViewModel.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Reflection;

namespace SecurityAssessmentTool.ViewModel
{
    [POCOViewModel]
    public class MainViewModel
    {
        protected MainViewModel() { }

        public static MainViewModel Create()
        {
            return ViewModelSource.Create(() => new MainViewModel());
        }
        
        public override string ToString()
        {
            return Assembly.GetExecutingAssembly().GetName().Name + ".MainViewModel";
        }
    }
}
