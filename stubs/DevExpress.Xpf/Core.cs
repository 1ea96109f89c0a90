// Stand-in for the DevExpress WPF core controls: written from this project's callers.
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class SimpleButton : Button
    {
    }
}
