/*
 * Project mirrors a project record from the server XML and writes it into the ADK's project table.
 * readXml fills the fields plus a list of Projectext key/value pairs, and isRut reads one of those
 * pairs. export uses getFixedNumber to normalise the project code before creating or updating the
 * ADK record. Each ADK sequence works on a handle from AdkCreateData that is released with
 * AdkDeleteStruct when the sequence is done.
 */
using SolraZo.Utils;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using AdkNet4Wrapper;

namespace SolraZo.Struct
{
    public class Project : Struct, IComparable<Project>
    {
        /// <summary>
        /// Width to which getFixedNumber pads project codes with leading zeros.
        /// </summary>
        public const int NUMBER_LENGTH = 7;
        public const string PROJECTEXT_RUT = "rut";

        /// <summary>
        /// Table and field indexes passed to the ADK's create, set and get calls.
        /// </summary>
        private const int ADK_DB_PROJECT = 35;
        private const int ADK_PROJECT_CODE = 0;
        private const int ADK_PROJECT_NAME = 1;
        private const int ADK_PROJECT_CYMEVEL_ID = 2;

        public string id;
        public string number;
        public string name;
        public string tenantownersAssociationRegNr;
        public string propertyDesignation;
        public string apartmentNumber;
        public List<Projectext> projectextList = new List<Projectext>();

        public override string ToString()
        {
            return number + " - " + name;
        }

        public void readXml(XmlNode xml)
        {
            foreach (XmlNode c in xml.ChildNodes)
            {
                switch (c.Name)
                {
                    case "id": id = c.InnerText; break;
                    case "number": number = c.InnerText; break;
                    case "name": name = c.InnerText; break;
                    case "tenantownersAssociationRegNr": tenantownersAssociationRegNr = c.InnerText; break;
                    case "propertyDesignation": propertyDesignation = c.InnerText; break;
                    case "apartmentNumber": apartmentNumber = c.InnerText; break;
                    // Each child element of projectextList becomes one Projectext, whatever its
                    // element name. Repeated calls to readXml append to the existing list.
                    case "projectextList":
                        foreach (XmlNode e in c.ChildNodes)
                        {
                            Projectext projectext = new Projectext(this);
                            projectext.readXml(e);
                            projectextList.Add(projectext);
                        }
                        break;
                }
            }
        }

        public bool isRut()
        {
            // The first extension with key "rut" decides the result and later ones with that key
            // are ignored. With no such key the result is false.
            foreach (Projectext projectext in projectextList)
            {
                if (projectext.key == PROJECTEXT_RUT)
                {
                    return projectext.value == "1";
                }
            }
            return false;
        }

        public int CompareTo(Project compareProject)
        {
            // Ordinal comparison of padded codes sorts numerically for codes of up to seven
            // digits. For example, "45" and "123" become "0000045" and "0000123".
            return String.CompareOrdinal(getFixedNumber(number), getFixedNumber(compareProject.number));
        }

        // Pads the number with zeros and removes whitespace, as Visma holds project numbers.
        public static string getFixedNumber(string number)
        {
            if (number == null)
            {
                return null;
            }
            // Whitespace anywhere is removed before padding, so " 12 3" becomes "0000123". Codes
            // already longer than seven characters are kept as they are.
            return Regex.Replace(number, @"\s", "").PadLeft(NUMBER_LENGTH, '0');
        }

        // A project that Cymevel put in Visma carries its Cymevel id there.
        public static bool isFromCymevel(string projectNumber)
        {
            // Trim only removes surrounding spaces; unlike export, the code is not padded before
            // the lookup.
            string projectNumberTrimmed = projectNumber.Trim();
            string cymevelId = "";
            int pData = Api.AdkCreateData(ADK_DB_PROJECT);
            Api.ADKERROR error = Api.AdkSetStr(pData, ADK_PROJECT_CODE, ref projectNumberTrimmed);
            VismaUtil.checkError(error, "Failed to set project number to oldPData", projectNumberTrimmed);
            if (Api.AdkFind2(pData, 0).lRc == 0)
            {
                // A 20-space buffer gives AdkGetStr room to write the field. When no project is
                // found, the id stays empty and the method returns false.
                cymevelId = new string(' ', 20);
                Api.AdkGetStr(pData, ADK_PROJECT_CYMEVEL_ID, ref cymevelId, cymevelId.Length);
            }
            Api.AdkDeleteStruct(pData);
            return cymevelId.Trim().Length > 0;
        }

        public bool export()
        {
            bool ok = false;
            Api.ADKERROR error;
            // The padded code is used for both the written record and the lookup, so both refer to
            // the same code.
            string fixedNumber = getFixedNumber(number);

            int pData = Api.AdkCreateData(ADK_DB_PROJECT);
            error = Api.AdkSetStr(pData, ADK_PROJECT_CODE, ref fixedNumber);
            VismaUtil.checkError(error, "number", fixedNumber ?? "");
            error = Api.AdkSetStr(pData, ADK_PROJECT_NAME, ref name);
            VismaUtil.checkError(error, "name", name ?? "");
            error = Api.AdkSetStr(pData, ADK_PROJECT_CYMEVEL_ID, ref id);
            VismaUtil.checkError(error, "id", id ?? "");

            // A separate handle serves only the existence check, leaving pData holding just the
            // values set above.
            int pDataFind = Api.AdkCreateData(ADK_DB_PROJECT);
            error = Api.AdkSetStr(pDataFind, ADK_PROJECT_CODE, ref fixedNumber);
            VismaUtil.checkError(error, "Failed to set project number to oldPData", fixedNumber ?? "");

            error = Api.AdkFind2(pDataFind, 0);
            // A non-zero return code means no project with this code was found, so a new record is
            // added; otherwise the existing one is updated from pData.
            if (error.lRc != 0)
            {
                error = Api.AdkAdd(pData);
                VismaUtil.checkError(error, "Lägga till projekt", ToString());
                ok = error.lRc == 0;
                if (ok)
                {
                    // Only additions are logged to the form; updates report success through the
                    // return value alone.
                    MainForm.log("Projekt inlagt: " + fixedNumber + " - " + name);
                }
            }
            else
            {
                error = Api.AdkUpdate(pData);
                VismaUtil.checkError(error, "Uppdatera projekt", ToString());
                ok = error.lRc == 0;
            }

            // Both handles are released whatever the outcome of the add or update.
            error = Api.AdkDeleteStruct(pDataFind);
            VismaUtil.checkError(error, "Failed to remove oldPData", pDataFind + "");
            error = Api.AdkDeleteStruct(pData);
            VismaUtil.checkError(error, "Failed to remove pData", pData + "");

            return ok;
        }
    }

    /// <summary>
    /// Key/value extension attached to a project, read from one child of projectextList.
    /// </summary>
    public class Projectext
    {
        private Project project;

        public string id;
        public string key;
        public string value;        

        public Projectext(Project project)
        {
            this.project = project;
        }

        public void readXml(XmlNode xml)
        {
            foreach (XmlNode c in xml.ChildNodes)
            {
                switch (c.Name)
                {
                    case "id": id = c.InnerText; break;
                    case "key": key = c.InnerText; break;
                    case "value": value = c.InnerText; break;
                }
            }
        }
    }
}
