/*
 * Turns an exception and its chain of causes into one text, indented four spaces per level.
 * GetDeepMessage starts a recursion at level 0; each level writes "Type: Message", then, if causes
 * exist, a "Caused by" line and each cause one level deeper. An AggregateException lists all of
 * its InnerExceptions, while other exceptions follow only InnerException.
 */
using System;
using System.Text;

namespace Zenlelio.Micro.Diagnostics
{
    public class ExceptionHelper
    {
        public static string GetDeepMessage(Exception e)
        {
            var builder = new StringBuilder();
            AppendMessage(builder, e, 0);

            return builder.ToString();
        }

        private static void AppendMessage(StringBuilder builder, Exception exception, int level)
        {
            const int maxLevels = 10;
            // Levels 0 to 10 are written, so at most 11 levels appear; deeper causes are dropped
            // without any marker.
            if (exception == null || level > maxLevels)
                return;

            for (int i = 0; i < level; i++)
                builder.Append("    ");

            builder.Append(exception.GetType().Name);
            builder.Append(": ");
            builder.Append(exception.Message);

            // For an AggregateException only the InnerExceptions count decides whether causes are
            // written.
            var aggregateException = exception as AggregateException;
            var hasInnerExceptions = aggregateException != null
                ? aggregateException.InnerExceptions.Count > 0
                : exception.InnerException != null;

            if (hasInnerExceptions) {
                builder.AppendLine();

                for (int i = 0; i < level; i++)
                    builder.Append("    ");

                builder.Append("Caused by");

                int subLevel = level + 1;

                if (aggregateException == null) {
                    builder.AppendLine();
                    AppendMessage(builder, exception.InnerException, subLevel);
                } else {
                    // Each inner exception becomes a sibling at the same sub-level and may recurse
                    // further.
                    foreach (Exception e in aggregateException.InnerExceptions) {
                        builder.AppendLine();
                        AppendMessage(builder, e, subLevel);
                    }
                }
            }
        }
    }
}
