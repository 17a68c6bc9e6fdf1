using System;
using System.Xml;
using AdkNet4Wrapper;
using SolraZo.Utils;

namespace SolraZo.Struct
{
    /// <summary>
    /// Profit centre read from XML. Visma holds it under its number.
    /// </summary>
    public class ProfitCenter
    {
        private const int ADK_DB_PROFIT_CENTRE = 25;
        private const int ADK_PROFIT_CENTRE_CODE = 0;
        private const int ADK_PROFIT_CENTRE_NAME = 1;

        public String id;
        public String number;
        public String name;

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

        /// <summary>
        /// Looks up the centre by number and adds it with number and name if the lookup fails.
        /// pData is freed on both paths; pDataNew only exists on the add path and is freed there.
        /// </summary>
        public void verifyThatExists()
        {
            Api.ADKERROR error;
            int pData = Api.AdkCreateData(ADK_DB_PROFIT_CENTRE);

            error = Api.AdkSetStr(pData, ADK_PROFIT_CENTRE_CODE, ref number);
            VismaUtil.checkError(error, "Failed to set profit centre code to oldPData", number);

            // Any nonzero return code, not only a missing record, leads to the add attempt.
            error = Api.AdkFind2(pData, 0);
            if (error.lRc != 0)
            {
                // Profit centre does not exists in Visma
                int pDataNew = Api.AdkCreateData(ADK_DB_PROFIT_CENTRE);

                error = Api.AdkSetStr(pDataNew, ADK_PROFIT_CENTRE_CODE, ref number);
                VismaUtil.checkError(error, "Failed to set profit centre code to pData", number);

                error = Api.AdkSetStr(pDataNew, ADK_PROFIT_CENTRE_NAME, ref name);
                VismaUtil.checkError(error, "Failed to set profit centre name to pData", name);

                error = Api.AdkAdd(pDataNew);
                // The return value of checkError decides whether the add is logged as done.
                if (VismaUtil.checkError(error, "Lägga till resultatenhet", number + " - " + name))
                {
                    MainForm.log("Resultatenhet inlagd: " + number + " - " + name);
                }

                error = Api.AdkDeleteStruct(pDataNew);
                VismaUtil.checkError(error, "Failed to remove pData", pDataNew + "");
            }

            error = Api.AdkDeleteStruct(pData);
            VismaUtil.checkError(error, "Failed to remove oldPData", pData + "");
        }
    }
}
