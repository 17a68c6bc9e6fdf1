/*
 * Static string helpers: truncation to a length, extraction of an integer from mixed text, and
 * UTF-8 Base64 encoding.
 */
using System;
using System.Text;

namespace SolraZo.Utils
{
    class StringUtil
    {
        public static string limit(string s, int c)
        {
            // s must not be null. A string of c characters or fewer is returned unchanged.
            if(s.Length > c) {
                s = s.Substring(0, c);
            }
            return s;
        }

        public static int getIntFromDirtyString(string s)
        {
            String res = null;
            if (s != null)
            {
                res = "";
                for (int i = 0; i < s.Length; i++)
                {
                    // Only digits are kept, so "ab-12c3" becomes 123 and a minus sign is lost.
                    // Null or digit-free text gives 0, and digits beyond int range throw.
                    if (Char.IsDigit(s[i]))
                    {
                        res += s[i];
                    }
                }
            }
            if (res == null || res.Length == 0)
            {
                res = "0";
            }
            return int.Parse(res);
        }

        public static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes
                  = System.Text.Encoding.UTF8.GetBytes(toEncode);
            // UTF-8 bytes to Base64: "abc" gives "YWJj".
            return System.Convert.ToBase64String(toEncodeAsBytes);
        }
    }
}
