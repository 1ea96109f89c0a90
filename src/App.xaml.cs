using System.Windows;

namespace SecurityAssessmentTool
{
    public partial class App : Application
    {
    }
}
