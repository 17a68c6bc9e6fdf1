using System;
using System.Collections.Generic;
using System.Xml;

namespace SolraZo.Struct
{
    public class Company
    {
        public const String SETTING_PAYMENT_EXPORT = "vismaExportPayments";
        public const String SETTING_VENDORINVOICE_EXPORT = "vismaExportVendorinvoices";
        public const String SETTING_PART_PAYMENT_EXPORT = "vismaExportPartPayments";
        public const String SETTING_VENDORINVOICE_SORT_BY_CTIME = "vismaVendorinvoiceSortByCtime";

        public String id;
        public List<Companysetting> settingList = new List<Companysetting>();

        /// <summary>
        /// Settings are read only when a company id is present; otherwise id stays unset and the
        /// list is left as it was.
        /// </summary>
        public void readXml(XmlDocument xml)
        {
            XmlNode companyId = xml.SelectSingleNode("//company/id/text()");
            if (companyId != null)
            {
                id = companyId.InnerText;
                foreach (XmlNode child in xml.SelectNodes("//company/companysettingList/companysetting"))
                {
                    Companysetting setting = new Companysetting();
                    setting.readXml(child);
                    // Settings are appended, so reading twice duplicates them; isEnabled uses the
                    // first match.
                    settingList.Add(setting);
                }
            }
        }

        private bool isEnabled(String key)
        {
            foreach (Companysetting setting in settingList)
            {
                if (setting.key == key)
                {
                    // Only the exact string "1" counts as enabled; a missing key also gives false.
                    return setting.value == "1";
                }
            }
            return false;
        }

        public bool isPaymentExportEnabled()
        {
            return isEnabled(SETTING_PAYMENT_EXPORT);
        }

        public bool isVendorinvoiceExportEnabled()
        {
            return isEnabled(SETTING_VENDORINVOICE_EXPORT);
        }

        public bool isExportPartPaymentEnabled()
        {
            return isEnabled(SETTING_PART_PAYMENT_EXPORT);
        }

        public bool isVendorinvoiceSortByCtime()
        {
            return isEnabled(SETTING_VENDORINVOICE_SORT_BY_CTIME);
        }
    }
}
