/*
 * Pairs a MessageAction with an untyped Args object as a plain data holder; the attributes only
 * silence one naming analysis rule.
 */
using System.Diagnostics.CodeAnalysis;

namespace SecurityAssessmentTool.Common
{
    public class Message
    {
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "System.UInt32.")]
        public MessageAction Action { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "System.UInt32.")]
        public object Args { get; set; }
    }
}
