/*
 * Gives nullable bool, int, long and DateTime values short tests and defaults that treat null as a
 * definite case. The Is, IsTrue and IsFalse tests are false on null, while the IsNullOr tests are
 * true on null. Each GetValueOrDefault overload returns the held value, otherwise the given
 * default, or zero or default(DateTime) when no default is passed.
 */
using System;
using System.Collections.Generic;

namespace jalneLin.Filing.CommonLayer.Core
{
    public static class NullableUtils
    {
        /// <summary>
        /// True only for a non-null true; IsFalse is not its negation, because both return false on
        /// null.
        /// </summary>
        public static bool IsTrue(this bool? nullableBool)
        {
            return (nullableBool.HasValue && nullableBool.Value == true);
        }

        public static bool IsFalse(this bool? nullableBool)
        {
            return (nullableBool.HasValue && nullableBool.Value == false);
        }

        /// <summary>
        /// Null and false count the same here.
        /// </summary>
        public static bool IsNullOrFalse(this bool? nullableBool)
        {
            return (!nullableBool.HasValue || nullableBool.Value == false);
        }

        public static bool Is(this int? nullableInt, int value)
        {
            // Null never matches, so ((int?)null).Is(0) is false while IsNullOr(0) is true.
            return (nullableInt.HasValue && nullableInt.Value == value);
        }

        public static bool IsNullOr(this int? nullableInt, int value)
        {
            return (!nullableInt.HasValue || nullableInt.Value == value);
        }

        public static int GetValueOrDefault(this int? nullableInt)
        {
            // Instance methods win over extension methods, so this calls Nullable's own
            // GetValueOrDefault(int), which also returns 0 for null.
            return nullableInt.GetValueOrDefault(0);
        }
        public static int GetValueOrDefault(this int? nullableInt, int defaultValue)
        {
            if (nullableInt.HasValue)
            {
                return nullableInt.Value;
            }
            return defaultValue;
        }

        public static bool Is(this long? nullableLong, int value)
        {
            // The int argument widens to long, so ((long?)5).Is(5) is true.
            return (nullableLong.HasValue && nullableLong.Value == value);
        }

        public static bool IsNullOr(this long? nullableLong, long value)
        {
            return (!nullableLong.HasValue || nullableLong.Value == value);
        }

        public static long GetValueOrDefault(this long? nullableLong)
        {
            return nullableLong.GetValueOrDefault(0);
        }
        public static long GetValueOrDefault(this long? nullableLong, long defaultValue)
        {
            if (nullableLong.HasValue)
            {
                return nullableLong.Value;
            }
            return defaultValue;
        }

        public static DateTime GetValueOrDefault(this DateTime? nullableDateTime)
        {
            // new DateTime() equals DateTime.MinValue.
            return nullableDateTime.GetValueOrDefault(new DateTime());
        }
        public static DateTime GetValueOrDefault(this DateTime? nullableDateTime, DateTime defaultValue)
        {
            if (nullableDateTime.HasValue)
            {
                return nullableDateTime.Value;
            }
            return defaultValue;
        }
    }
}
