using System;
using System.IO;
using AdkNet4Wrapper;

namespace SolraZo.Utils
{
    public class VismaUtil
    {
        public const int ADK_DB_COMPANY = 27;
        private const int ADK_COMPANY_VARIANT = 40;

        // The folder of the program, where AdkNet4Wrapper.dll is installed beside it.
        public static String GetAdkDll()
        {
            return Path.GetDirectoryName(typeof(VismaUtil).Assembly.Location);
        }

        // Visma's common files, which the program's folder holds.
        public static String GetCommonFiles()
        {
            return GetAdkDll();
        }

        public static bool checkError(Api.ADKERROR error, String what, String value)
        {
            return checkError(error, what, value, null);
        }

        public static bool checkError(Api.ADKERROR error, String what, String value, String number)
        {
            // True only on RC_OK; any other code is logged with the Visma error text and gives
            // false.
            if (error.lRc == Api.RC_OK)
            {
                return true;
            }

            // A 200-character buffer, passed with that length; Trim drops the padding before
            // logging.
            String text = new String(' ', 200);
            Api.AdkGetErrorText(ref error, 0, ref text, 200);
            MainForm.log("Fel från Visma (felkod " + error.lRc + "): " + text.Trim() + " " + what + ": " + value +
                (number != null ? " (nummer " + number + ")" : ""));
            return false;
        }

        public static double getDouble(int pData, int key)
        {
            double value = 0;
            // A failed read is logged, not thrown.
            Api.ADKERROR error = Api.AdkGetDouble(pData, key, ref value);
            checkError(error, "key=" + key, "");
            return value;
        }

        public int getVismaVariant()
        {
            double variant = 0;
            int pData = Api.AdkCreateData(ADK_DB_COMPANY);
            if (checkError(Api.AdkFirst(pData), "Företagsuppgifter", ""))
            {
                Api.AdkGetDouble(pData, ADK_COMPANY_VARIANT, ref variant);
            }
            // Deleted whether or not AdkFirst succeeded; the variant is then truncated to int.
            Api.AdkDeleteStruct(pData);
            return (int)variant;
        }
    }
}
