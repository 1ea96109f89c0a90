/*
 * Item for the top bar. Create builds the DevExpress POCO subclass, so Caption and Selected raise
 * change notifications, and starts the item with the given caption and unselected.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

namespace SecurityAssessmentTool.ViewModel
{
    [POCOViewModel]
    public class TopBarViewModel
    {
        public TopBarViewModel()
        {
        }

        public virtual string Caption { get; set; }

        public virtual bool Selected { get; set; }

        public static TopBarViewModel Create(string header)
        {
            var item = ViewModelSource.Create(() => new TopBarViewModel());
            item.Caption = header;
            item.Selected = false;
            return item;
        }
    }
}
