using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solbetec.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// The exception's type, message and stack trace, followed by those of each inner exception.
        /// </summary>
        public static string ToLogFormat(this Exception exception)
        {
            StringBuilder text = new StringBuilder();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current != exception)
                {
                    text.AppendLine("--- Inner exception ---");
                }
                text.AppendLine(string.Format("{0}: {1}", current.GetType().FullName, current.Message));
                if (current.StackTrace != null)
                {
                    text.AppendLine(current.StackTrace);
                }
            }
            return text.ToString().TrimEnd();
        }

        /// <summary>
        /// True when the collection is not null and holds at least one item.
        /// </summary>
        public static bool HasItems<T>(this IEnumerable<T> collection)
        {
            return collection != null && collection.Any();
        }
    }
}
