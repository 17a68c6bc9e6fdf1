/*
 * Mirrors a supplier read from XML and writes it to the accounting database through the Adk API,
 * adding it when its number is not found and updating it otherwise. readXml fills the five fields.
 * export then copies number, name, bankgiro and plusgiro into one data struct and uses a second
 * struct that holds only the number for the lookup. export reports whether the add or update
 * returned lRc 0, and ToString supplies the text attached to its error reports.
 */
using System;
using SolraZo.Utils;
using System.Xml;
using AdkNet4Wrapper;
using SolraZo.Updater;
using System.Windows.Forms;

namespace SolraZo.Struct
{
    public class Vendor : Struct
    {
        /// <summary>
        /// Adk identifiers for the supplier table and for its number, name, bankgiro and postgiro
        /// fields.
        /// </summary>
        public const int ADK_DB_SUPPLIER = 12;
        public const int ADK_SUPPLIER_NUMBER = 0;
        public const int ADK_SUPPLIER_NAME = 1;
        public const int ADK_SUPPLIER_BANK_GIRO = 17;
        public const int ADK_SUPPLIER_POST_GIRO = 18;

        public String id;
        public String number;
        public String name;
        public String bankgiro;
        public String plusgiro;

        public Vendor()
        {
        }

        /// <summary>
        /// Example: name "Nord", number "12" and null giros give "Nord, nummer: 12, bankgiro: ,
        /// plusgiro: ".
        /// </summary>
        public override string ToString()
        {
            return name + ", nummer: " + number + ", bankgiro: " + bankgiro + ", plusgiro: " + plusgiro;
        }

        public void readXml(XmlNode xml)
        {
            foreach (XmlNode child in xml.ChildNodes)
            {
                switch (child.Name)
                {
                    case "id":
                        id = child.InnerText;
                        break;
                    case "number":
                        number = child.InnerText;
                        break;
                    case "name":
                        name = child.InnerText;
                        break;
                    case "bankgiro":
                        bankgiro = child.InnerText;
                        break;
                    case "plusgiro":
                        plusgiro = child.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns true unconditionally, so export always goes on to write.
        /// </summary>
        public bool validate()
        {
            return true;
        }

        public bool export()
        {
            bool ok = false;
            if (validate())
            {
                Api.ADKERROR error;

                int pData = Api.AdkCreateData(ADK_DB_SUPPLIER);
                error = Api.AdkSetStr(pData, ADK_SUPPLIER_NUMBER, ref number);
                // Only the text sent with the error report replaces a null number with ""; the
                // field value is passed to AdkSetStr unchanged.
                VismaUtil.checkError(error, "number", number != null ? number : "");

                error = Api.AdkSetStr(pData, ADK_SUPPLIER_NAME, ref name);
                VismaUtil.checkError(error, "name", name);

                error = Api.AdkSetStr(pData, ADK_SUPPLIER_BANK_GIRO, ref bankgiro);
                VismaUtil.checkError(error, "bankgiro", bankgiro);

                error = Api.AdkSetStr(pData, ADK_SUPPLIER_POST_GIRO, ref plusgiro);
                VismaUtil.checkError(error, "postgiro", plusgiro);

                // A separate struct carries the number into the lookup, so pData, which already
                // holds all four fields, can be passed straight to AdkAdd or AdkUpdate.
                int pDataFind = Api.AdkCreateData(ADK_DB_SUPPLIER);

                error = Api.AdkSetStr(pDataFind, ADK_SUPPLIER_NUMBER, ref number);
                VismaUtil.checkError(error, "Failed to set vendor number to oldPData", number);

                error = Api.AdkFind2(pDataFind, 0);

                // Any nonzero lookup result counts as not found and leads to an add; otherwise the
                // existing supplier is updated from pData.
                if (error.lRc != 0)
                {
                    error = Api.AdkAdd(pData);
                    VismaUtil.checkError(error, "Lägga till leverantör", ToString());

                    ok = error.lRc == 0;
                    if (ok)
                    {
                        MainForm.log("Leverantör inlagd: " + number + " - " + name);
                    }
                }
                else
                {
                    error = Api.AdkUpdate(pData);
                    VismaUtil.checkError(error, "Uppdatera leverantör", ToString());

                    ok = error.lRc == 0;
                    if (ok)
                    {
                        MainForm.log("Leverantör uppdaterad: " + number + " - " + name);
                    }
                }

                // Both structs are released whichever branch ran. ok stays false if validate fails
                // or the write returned a nonzero lRc.
                error = Api.AdkDeleteStruct(pDataFind);
                VismaUtil.checkError(error, "Failed to remove oldPData", pDataFind + "");       

                error = Api.AdkDeleteStruct(pData);
                VismaUtil.checkError(error, "Failed to remove pData", pData + "");       

            }

            return ok;
        }
    }
}
