/*
 * Razor template base whose Model property re-exposes the base Model, forwarding reads and writes.
 */
using RazorEngine.Templating;
using RazorEngine;

namespace SecurityAssessmentTool.ReportSummary
{
    public class MyCustomizedTemplate<T> : TemplateBase<T>
    {
        new public T Model { get { return base.Model; } set { base.Model = value; } }
    }
}
