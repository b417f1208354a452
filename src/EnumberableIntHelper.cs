/*
 * Adds an integer Max that returns 0 for an empty sequence instead of throwing.
 */
using System.Collections.Generic;
using System.Linq;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class EnumberableIntHelper
    {
        public static int MaxOrDefault(this IEnumerable<int> source)
        {
            // Any and Max each enumerate the source, so a lazy source is evaluated twice.
            if (source.Any())
            {
                return source.Max();
            }
            else
            {
                return 0;
            }
        }
    }

}
