/*
 * Finds the id of the tax deduction type matching an invoice row's work type. getHouseworkId turns
 * the row's rotWorkType code and rot flag into a type letter, a subtype letter and a name.
 * findTaxDeductionType walks the Adk records from the first onward and returns the id of the first
 * record whose three fields equal them. When no record matches, or the code has no case, the
 * result is null.
 */
using System;
using SolraZo.Struct;
using SolraZo.Utils;
using AdkNet4Wrapper;

namespace SolraZo.Utils
{
    public class HouseworkUtil
    {
        public const int UNIT_HOUR_WORK_ID = 2;

        /// <summary>
        /// Work-type codes as carried in Invoicerow.rotWorkType. In getHouseworkId, codes 1 to 7
        /// map to type "R", 8 maps to "O", and 9 to 19 map to "H".
        /// </summary>
        public const int ROT_WORK_TYPE_NONE = 0;
        public const int ROT_WORK_TYPE_BYGG = 1;
        public const int ROT_WORK_TYPE_EL = 2;
        public const int ROT_WORK_TYPE_GLASPLATARBETE = 3;
        public const int ROT_WORK_TYPE_MARKDRANERING = 4;
        public const int ROT_WORK_TYPE_MURNING = 5;
        public const int ROT_WORK_TYPE_MALNINGTAPETSERING = 6;
        public const int ROT_WORK_TYPE_VVS = 7;
        public const int ROT_WORK_TYPE_OVRIGT = 8;
        public const int ROT_WORK_TYPE_ANNANOMSORG = 9;
        public const int ROT_WORK_TYPE_BARNPASSNING = 10;
        public const int ROT_WORK_TYPE_HEMTEXTILOCHKLADVARD = 11;
        public const int ROT_WORK_TYPE_LAXHJALP = 12;
        public const int ROT_WORK_TYPE_MATLAGNING = 13;
        public const int ROT_WORK_TYPE_SNOSKOTTNING = 14;
        public const int ROT_WORK_TYPE_STADNING = 15;
        public const int ROT_WORK_TYPE_TRADGARDSARBETE = 16;
        public const int ROT_WORK_TYPE_FLYTTJANSTER = 17;
        public const int ROT_WORK_TYPE_ITTJANSTER = 18;
        public const int ROT_WORK_TYPE_REPARATION_AV_VITVAROR = 19;

        /// <summary>
        /// Returns the matching deduction id or null. Codes with no case, such as 0 or 20, return
        /// null without touching the Adk data. Example: rot true and code 2 search for ("R", "A",
        /// "El").
        /// </summary>
        public static string getHouseworkId(Invoicerow ir) {
            string houseworkId = null;
            // Subtype is "A" when the row is flagged rot, otherwise "M".
            string subType = ir.rot?"A":"M";
            switch (ir.rotWorkType) {
                case ROT_WORK_TYPE_BYGG:
                    houseworkId = findTaxDeductionType("R", subType, "Bygg");
                    break;
                case ROT_WORK_TYPE_EL:
                    houseworkId = findTaxDeductionType("R", subType, "El");
                    break;
                case ROT_WORK_TYPE_GLASPLATARBETE:
                    houseworkId = findTaxDeductionType("R", subType, "GlasPlatarbete");
                    break;
                case ROT_WORK_TYPE_MARKDRANERING:
                    houseworkId = findTaxDeductionType("R", subType, "MarkDraneringarbete");
                    break;
                case ROT_WORK_TYPE_MURNING:
                    houseworkId = findTaxDeductionType("R", subType, "Murning");
                    break;
                case ROT_WORK_TYPE_MALNINGTAPETSERING:
                    houseworkId = findTaxDeductionType("R", subType, "MalningTapetsering");
                    break;
                case ROT_WORK_TYPE_VVS:
                    houseworkId = findTaxDeductionType("R", subType, "Vvs");
                    break;
                case ROT_WORK_TYPE_OVRIGT:
                    // Code 8 ignores the rot flag and always searches with "O" as both type and
                    // subtype.
                    houseworkId = findTaxDeductionType("O", "O", "Ovrigkostnad");
                    break;
                case ROT_WORK_TYPE_ANNANOMSORG:
                    houseworkId = findTaxDeductionType("H", subType, "Personligomsorg");
                    break;
                case ROT_WORK_TYPE_BARNPASSNING:
                    houseworkId = findTaxDeductionType("H", subType, "Barnpassning");
                    break;
                case ROT_WORK_TYPE_HEMTEXTILOCHKLADVARD:
                    houseworkId = findTaxDeductionType("H", subType, "KladOchTextilvard");
                    break;
                case ROT_WORK_TYPE_LAXHJALP:
                    houseworkId = findTaxDeductionType("H", subType, "Laxhjalp");
                    break;
                case ROT_WORK_TYPE_MATLAGNING:
                    houseworkId = findTaxDeductionType("H", subType, "Matlagning");
                    break;
                case ROT_WORK_TYPE_SNOSKOTTNING:
                    houseworkId = findTaxDeductionType("H", subType, "Snoskottning");
                    break;
                case ROT_WORK_TYPE_STADNING:
                    houseworkId = findTaxDeductionType("H", subType, "Stadning");
                    break;
                case ROT_WORK_TYPE_TRADGARDSARBETE:
                    houseworkId = findTaxDeductionType("H", subType, "Tradgardsarbete");
                    break;
                case ROT_WORK_TYPE_FLYTTJANSTER:
                    houseworkId = findTaxDeductionType("H", subType, "Flyttjanster");
                    break;
                case ROT_WORK_TYPE_ITTJANSTER:
                    houseworkId = findTaxDeductionType("H", subType, "ItTjanster");
                    break;
                case ROT_WORK_TYPE_REPARATION_AV_VITVAROR:
                    houseworkId = findTaxDeductionType("H", subType, "ReparationAvVitvaror");
                    break;
            }
            return houseworkId;
        }

        /// <summary>
        /// Linear scan over the records of the data handle; each iteration reads three string
        /// fields and compares them with the arguments.
        /// </summary>
        private static string findTaxDeductionType(string type, string subtype, String taxname) {
            Api.ADKERROR error;
            int pIndataPtr = Api.AdkCreateData(83);
            // If positioning on the first record fails, the loop is skipped and the method logs
            // and returns null.
            error = Api.AdkFirst(pIndataPtr);
            if (VismaUtil.checkError(error, "Kunde inte hämta första rottypen", "")) {
                do {
                    {
                        // Each buffer's length sets how many characters are read: one for type,
                        // one for subtype and sixty for the name below.
                        string stype = new string(' ', 1);
                        Api.AdkGetStr(pIndataPtr, 2, ref stype, stype.Length);
                        VismaUtil.checkError(error, "type", stype);

                        string ssubType = new string(' ', 1);
                        Api.AdkGetStr(pIndataPtr, 3, ref ssubType, ssubType.Length);

                        string staxname = new string(' ', 60);
                        Api.AdkGetStr(pIndataPtr, 5, ref staxname, staxname.Length);

                        // Uses plain string equality with no trimming here, so the values read
                        // back must equal the arguments exactly, including length.
                        if (type == stype && subtype == ssubType && taxname == staxname) {
                            // The id is read into a four-character buffer and returned as read.
                            string id = new string(' ', 4);
                            Api.AdkGetStr(pIndataPtr, 0, ref id, id.Length);
                            VismaUtil.checkError(error, "id", id);

                            // The handle is freed here because the early return skips the cleanup
                            // after the loop.
                            Api.AdkDeleteStruct(pIndataPtr);
                            return id;
                        }
                    }

                    // Advances to the next record; any nonzero return code ends the loop.
                    error = Api.AdkNext(pIndataPtr);
                } while (error.lRc == 0);
            }
            // Reached only when nothing matched; it frees the handle and logs the three search
            // keys.
            Api.AdkDeleteStruct(pIndataPtr);
            MainForm.log("Failed findTaxDeductionType. type = " + type + ", subtype = " + subtype + ", taxname = " + taxname);
            return null;
        }
    }
}
