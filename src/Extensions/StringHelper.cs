using System;
using System.Text;

namespace jalneLin.Filing.CommonLayer.Core.Extensions
{
    /// <summary>
    /// Extension methods for strings
    /// </summary>
    public static class StringHelper
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        /// <summary>
        /// The UTF-8 bytes of the string as Base64
        /// </summary>
        public static string Base64Encode(this string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }
    }

    /// <summary>
    /// Extension methods for flags enumerations
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Sets the bits of the flag
        /// </summary>
        public static T AddFlag<T>(this T source, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(source) | Convert.ToInt64(flag));
        }

        /// <summary>
        /// Clears the bits of the flag
        /// </summary>
        public static T RemoveFlag<T>(this T source, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(source) & ~Convert.ToInt64(flag));
        }
    }
}
