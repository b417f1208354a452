/*
 * Provides null-guarded delegate calls, single-object-to-sequence wrapping, runtime type
 * conversion, and text parsers for nullable numbers and dates. Each parser returns null for blank
 * or whitespace text and for text that fails to parse, so callers get either a value or null. s
 * must not be null, because Trim is called on it before any check.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class ObjectHelper
    {
        public static void WhenNotNull<TSource>(this TSource source, Action<TSource> action) where TSource : class
        {
            if (source != null)
            {
                action(source);
            }
        }

        /// <summary>
        /// TResult is limited to classes so null can be returned; WhenNotNullStruct handles value
        /// results by wrapping them in Nullable.
        /// </summary>
        public static TResult WhenNotNull<TSource, TResult>(this TSource source, Func<TSource, TResult> selector) where TSource : class where TResult : class
        {
            if (source != null)
            {
                return selector(source);
            }
            return null;
        }

        /// <summary>
        /// A non-null source gives the selector result as a Nullable with a value; a null source
        /// gives one without a value.
        /// </summary>
        public static Nullable<TResult> WhenNotNullStruct<TSource, TResult>(this TSource source, Func<TSource, TResult> selector) where TSource : class where TResult : struct
        {
            if (source != null)
            {
                return selector(source);
            }
            return null;
        }

        /// <summary>
        /// A null source is wrapped too, giving a one-element sequence that holds null; the
        /// exception flattener starts its chain from this.
        /// </summary>
        public static IEnumerable<TSource> ToEnumerable<TSource>(this TSource source)
        {
            return new List<TSource> { source };
        }

        public static object ConvertTo(this object source, Type type)
        {
            // Nullable targets convert to their underlying type, so "42" with typeof(int?) yields
            // a boxed int 42.
            return Convert.ChangeType(source, Nullable.GetUnderlyingType(type) ?? type);
        }

        public static long? GetLongValue(string s)
        {
            if (string.IsNullOrEmpty(s.Trim()))
            {
                return null;
            }

            long result = 0;
            // On failure TryParse leaves result at 0, and that 0 is replaced by null; parsing
            // follows the current culture.
            if (long.TryParse(s, out result))
            {
                return result;
            }
            return null;
        }

        public static int? GetIntValue(string s)
        {
            if (string.IsNullOrEmpty(s.Trim()))
            {
                return null;
            }

            int result = 0;
            if (int.TryParse(s, out result))
            {
                return result;
            }
            return null;
        }

        public static short? GetShortValue(string s)
        {
            if (string.IsNullOrEmpty(s.Trim()))
            {
                return null;
            }

            short result = 0;
            if (short.TryParse(s, out result))
            {
                return result;
            }
            return null;
        }

        public static decimal? GetDecimalValue(string s)
        {
            if (string.IsNullOrEmpty(s.Trim()))
            {
                return null;
            }

            decimal result = 0;
            // Decimal separators follow the current culture, so "1,5" and "1.5" parse differently
            // in different cultures.
            if (decimal.TryParse(s, out result))
            {
                return result;
            }
            return null;
        }

        public static double? GetDoubleValue(string s)
        {
            if (string.IsNullOrEmpty(s.Trim()))
            {
                return null;
            }

            double result = 0;
            if (double.TryParse(s, out result))
            {
                return result;
            }
            return null;
        }

        public static DateTime? GetDateTimeValue(string s)
        {
            if (string.IsNullOrEmpty(s.Trim()))
            {
                return null;
            }

            var result = DateTime.MinValue;
            // The order of day, month and year is read by the current culture's rules.
            if (DateTime.TryParse(s, out result))
            {
                return result;
            }
            return null;
        }
    }
}
