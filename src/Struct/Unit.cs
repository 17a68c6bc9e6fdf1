/*
 * Mirrors a unit record read from XML and adds it to the accounting database through the Adk API
 * when no unit with its abbreviation exists yet. readXml fills the fields. verifyThatExists then
 * searches by abbreviation and, when the lookup fails, creates a unit with the abbreviation as its
 * code and swedishName as its description.
 */
using System;
using System.Xml;
using AdkNet4Wrapper;
using SolraZo.Utils;
using System.Windows.Forms;

namespace SolraZo.Struct
{
    public class Unit
    {
        public const long HOUR_WORK_ID = 2;

        /// <summary>
        /// Adk table and field identifiers; the abbreviation goes into the field numbered 0 and the
        /// Swedish name into the description field.
        /// </summary>
        private const int ADK_DB_UNIT = 24;
        private const int ADK_UNIT_NAME = 0;
        private const int ADK_UNIT_DESCRIPTION = 3;

        public String id;
        public String abbreviation;
        public String swedishName;

        /// <summary>
        /// Unknown child elements are ignored, and a missing one leaves its field as it was, which
        /// is null by default.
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
                    case "abbreviation":
                        abbreviation = child.InnerText;
                        break;
                    case "swedishName":
                        swedishName = child.InnerText;
                        break;
                }
            }
        }

        public void verifyThatExists()
        {
            Api.ADKERROR error;
            int pData = Api.AdkCreateData(ADK_DB_UNIT);

            error = Api.AdkSetStr(pData, ADK_UNIT_NAME, ref abbreviation);
            VismaUtil.checkError(error, "Failed to set unit code to oldPData", abbreviation);

            // A nonzero lRc, whatever its cause, sends control into the add branch; an existing
            // unit is never modified here.
            error = Api.AdkFind2(pData, 0);
            if (error.lRc != 0)
            {
                // Unit does not exists in Visma 
                int pDataNew = Api.AdkCreateData(ADK_DB_UNIT);
                error = Api.AdkSetStr(pDataNew, ADK_UNIT_NAME, ref abbreviation);
                VismaUtil.checkError(error, "Failed to set unit code to oldPData", abbreviation);

                error = Api.AdkSetStr(pDataNew, ADK_UNIT_DESCRIPTION, ref swedishName);
                VismaUtil.checkError(error, "Failed to set unit name to oldPData", swedishName);

                error = Api.AdkAdd(pDataNew);
                // The new unit is logged only when checkError reports the add as successful.
                if (VismaUtil.checkError(error, "Enhet tillagd ", ToString()))
                {
                    MainForm.log("Enhet inlagd: " + swedishName);
                }

                error = Api.AdkDeleteStruct(pDataNew);
                VismaUtil.checkError(error, "Failed to remove pData", pDataNew + "");               
            }

            // The search struct is freed on both paths, after the optional new struct.
            error = Api.AdkDeleteStruct(pData);
            VismaUtil.checkError(error, "Failed to remove oldPData", pData + "");               
        }      
    }
}
