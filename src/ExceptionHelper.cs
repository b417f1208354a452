/*
 * Flattens an exception and its InnerException chain into text with the innermost cause first,
 * writing each message and, unless excluded, its stack trace.
 */
using jalneLin.Filing.CommonLayer.Core.Extensions;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Text;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class ExceptionHelper
    {
        public static string UnpackToString(this Exception source)
        {
            return source.UnpackToString(false);
        }

        public static string UnpackToString(this Exception source, bool excludeStackTraces)
        {
            // IncludeRelatives gives outer-to-inner order, starting from a one-item sequence;
            // Reverse then puts the deepest cause first.
            var exceptions = source.ToEnumerable().IncludeRelatives(exception => exception.InnerException);
            var stringBuilder = new StringBuilder();
            foreach (var exception in exceptions.Reverse())
            {
                stringBuilder.Append(exception.Message + Environment.NewLine);
                // An exception that was never thrown has a null StackTrace, which leaves just an
                // empty line.
                if (!excludeStackTraces)
                    stringBuilder.Append(exception.StackTrace + Environment.NewLine);
            }
            return stringBuilder.ToString();
        }
    }
}
