/*
 * String and enum helpers that return fallback values instead of throwing. Right is built on Mid,
 * and Session's argument parser uses Mid, Right and ToEnum.
 */
using System;

namespace LORLANIX.Bridge3M
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Numeric text also parses, so "1" gives the member with value 1. Null, empty or unknown
        /// names give defaultValue.
        /// </summary>
        public static TEnum ToEnum<TEnum>(this string value, TEnum defaultValue) where TEnum : struct
        {
            if (!Enum.TryParse<TEnum>(value, out TEnum result))
                result = defaultValue;

            return result;
        }

        public static string Mid(this string inString, int startIndex, int length)
        {
            try
            {
                // A length of 0 means the rest of the string, not an empty result. Out-of-range
                // indexes are caught and give "". For example, "abcdef".Mid(2, 0) is "cdef" and
                // "abcdef".Mid(4, 5) is "".
                if (length == 0) return inString.Substring(startIndex);
                if (startIndex == 0 && length > inString.Length) return inString;

                return inString.Substring(startIndex, length);
            }
            catch
            {
                return "";
            }
        }

        public static int InStr(this string Buffer, int Position, char Target)
        {
            int i = 0;
            bool found = false;

            for (i = Position; i < Buffer.Length; i++)
            {
                if (Buffer[i] == Target)
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                return i;
            }
            else
            {
                // Indexes are 0-based, and an absent Target also gives 0.
                return 0;
            }
        }

        public static string Right(this string value, int length)
        {
            if (value.Length < length)
            {
                return value;
            }

            int start = value.Length - length;
            return value.Mid(start, length);
        }
    }
}
