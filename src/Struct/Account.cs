/*
 * Mirrors an account record read from XML and makes sure an account with the same number exists in
 * the accounting database through the Adk API. readXml must run first so that number and name are
 * filled. verifyThatExists then looks the number up and adds a new account only when the lookup
 * fails, so an existing account is left untouched.
 */
using System;
using System.Xml;
using AdkNet4Wrapper;
using SolraZo.Utils;
using System.Windows.Forms;

namespace SolraZo.Struct
{
    public class Account
    {
        /// <summary>
        /// Table and field identifiers passed to the Adk calls to select the account table and its
        /// number and name fields.
        /// </summary>
        private const int ADK_DB_ACCOUNT = 11;
        private const int ADK_ACCOUNT_NR = 1;
        private const int ADK_ACCOUNT_NAME = 2;

        public String id;
        public String number;
        public String name;

        /// <summary>
        /// Copies the text of the id, number and name child elements. Other elements are ignored, a
        /// missing one leaves its field unchanged, and a repeated one keeps the last value.
        /// </summary>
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
                }
            }
        }

        public void verifyThatExists()
        {
            Api.ADKERROR error;
            int pData = Api.AdkCreateData(ADK_DB_ACCOUNT);

            error = Api.AdkSetStr(pData, ADK_ACCOUNT_NR, ref number);
            VismaUtil.checkError(error, "Failed to set account number to oldPData", number);

            // Any nonzero lRc from the lookup, whatever its cause, is treated as a missing account
            // and sends control into the add branch.
            error = Api.AdkFind2(pData, 0);
            if (error.lRc != 0)
            {
                // Account does not exists in Visma 
                int pDataNew = Api.AdkCreateData(ADK_DB_ACCOUNT);

                error = Api.AdkSetStr(pDataNew, ADK_ACCOUNT_NR, ref number);
                VismaUtil.checkError(error, "Failed to set account number to oldPData", number);

                error = Api.AdkSetStr(pDataNew, ADK_ACCOUNT_NAME, ref name);
                VismaUtil.checkError(error, "Failed to set account name to oldPData", number);

                error = Api.AdkAdd(pDataNew);
                // The success line is logged only when checkError returns true for the add.
                if (VismaUtil.checkError(error, "Lägga till konto", ToString()))
                {
                    MainForm.log("Konto inlagt: " + number + " - " + name);
                }

                error = Api.AdkDeleteStruct(pDataNew);
                VismaUtil.checkError(error, "Failed to remove pData", pDataNew + "");
            }

            // The lookup struct is released on both paths, after the optional new struct, so each
            // created struct is freed once.
            error = Api.AdkDeleteStruct(pData);
            VismaUtil.checkError(error, "Failed to remove oldPData", pData + "");
        }
    }
}
