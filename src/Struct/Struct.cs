/*
 * Base class that gives record types number parsers for text values, plus integer FALSE/TRUE
 * constants.
 */
using System;
using System.Text.RegularExpressions;

namespace SolraZo.Struct
{
    public class Struct
    {
        public const int FALSE = 0, TRUE = 1;

        protected int ParseInt32(String s) {
            if (s.Length == 0) {
                s = "0";
            }
            // A trailing dot and zeros are stripped: "12.00" gives 12, "" gives 0, "12.50" throws.
            return int.Parse(Regex.Replace(s, @"\.0+$", ""));
        }

        protected long ParseInt64(String s)
        {
            return Int64.Parse(Regex.Replace(s, @"\.0+$", ""));
        }
        protected double ParseDouble(String s)
        {
            // Dots become commas, so parsing assumes a comma-decimal culture; "19.999" rounds to
            // 20.
            double d = Double.Parse(s.Replace(".", ","));
            return Math.Round(d * 100) / 100;
        }
        protected double ParseDoubleNonRounded(String s)
        {
            return Double.Parse(s.Replace(".", ","));
        }
    }
}
