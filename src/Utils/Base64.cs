/*
 * Encodes a string's UTF-8 bytes as Base64 text, e.g. "hi" gives "aGk=".
 */
using System;
using System.Text;
namespace SolraZo.Utils
{
    public class Base64
    {
        public static string Encode64String(string toEncode)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            return System.Convert.ToBase64String(bytes);
        }
    }
}
