/*
 * Helpers for string slicing, character search and enum parsing that cSession and fBridge use to
 * read command-line arguments and split native replies into lines. Mid never throws: any Substring
 * failure gives "". Right builds on Mid.
 */
using System;

namespace LORLANIX.Bridge3M
{
    static class cVBMethods
    {
        /// <summary>
        /// A length of 0 means "from startIndex to the end", so Mid("abc", 1, 0) gives "bc". A null
        /// string or an out-of-range start or length lands in the catch and gives "".
        /// </summary>
        public static string Mid(string inString, int startIndex, int length)
        {
            try
            {
                if(length == 0)
                {
                    return inString.Substring(startIndex);
                }

                if (startIndex == 0 && length > inString.Length)
                {
                    return inString;
                }

                return inString.Substring(startIndex, length);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the index of the first Target at or after Position. It returns 0 both when
        /// nothing is found and when the match sits at index 0, and ReceiveMessage reads 0 as "not
        /// found".
        /// </summary>
        public static int InStr(int Position, string Buffer, char Target)
        {
            int i = Position;
            bool found = false;
            for(; i < Buffer.Length; i++)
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

            return 0;
        }

        /// <summary>
        /// Right("a.inw3", 5) starts at 6 - 5 = 1 and gives ".inw3". A string shorter than length
        /// comes back whole.
        /// </summary>
        public static string Right(string value, int length)
        {
            if (value.Length < length)
            {
                return value;
            }

            int startIndex = value.Length - length;
            return Mid(value, startIndex, length);
        }

        /// <summary>
        /// Member names and the numbers of defined members match, so "1" and "Running" both yield 1.
        /// </summary>
        public static int ParseEnum(Type enumType, string value, int defaultValue)
        {
            int returnValue = 0;

            if (DoParseEnum(enumType, value, out returnValue) == false)
            {
                DoParseEnum(enumType, defaultValue.ToString(), out returnValue);
            }

            return returnValue;
        }

        /// <summary>
        /// A member name is tried first, then a number that is a defined value. "Running" and "1"
        /// both give 1, while "7" leaves result at 0, which is Close.
        /// </summary>
        private static bool DoParseEnum(Type enumType, string value, out int returnValue)
        {
            int result = 0;

            if (Enum.IsDefined(enumType, value) == true)
            {
                result = (int)Enum.Parse(enumType, value);
            }
            else if (int.TryParse(value, out int number) && Enum.IsDefined(enumType, number))
            {
                result = number;
            }

            if (result >= 0)
            {
                returnValue = result;
                return true;
            }

            returnValue = 0;
            return false;
        }
    }
}
