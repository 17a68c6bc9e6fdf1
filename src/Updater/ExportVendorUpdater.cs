/*
 * Exports suppliers from the local accounting database to the server when the server does not
 * already list one with the same bankgiro or plusgiro. Sync downloads the active vendor list with
 * only the id, plusgiro and bankgiro columns and keeps each entry that has at least one giro
 * number. synchVendors then walks the local supplier records through the Api find/next cursor and
 * skips inactive suppliers and those without any giro. It posts every unmatched supplier as a
 * VendorJson. Flow, error handling and helpers mirror the customer export, but matching here is on
 * payment numbers instead of a reference.
 */
using SelriVia.Struct;
using AdkNet4Wrapper;
using SolraZo.Struct;
using SolraZo.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Net;
using System.IO;
using System.Text;

namespace SolraZo.Updater
{
    class ExportVendorUpdater : Updater
    {
        /// <summary>
        /// The download, the parsing and the export in synchVendors share the single catch, so one
        /// failed send ends the run and is only logged, with the cert parameter masked in the
        /// logged URL.
        /// </summary>
        public void Sync() 
        {
            string url = MainForm.instance.getServerAddress() + "api/business/vendor/list?";
            url += "flash=1";
            url += "&uid=" + MainForm.instance.user.idExternal;
            url += "&cert=" + MainForm.instance.user.password.Substring(0, 7);
            url += "&company=" + MainForm.instance.company.id;
            url += "&parameterMap={\"status\":\"active\",\"vendorListSortField\":\"name\",\"newMethod\":true,\"columns\":{\"vendorList\":[\"id\",\"plusgiro\",\"bankgiro\"]}}";

            try 
            {
                MainForm.log("\nLaddar leverantörer från Cymevel.");

                WebClient wc = new WebClient();
                string result = wc.DownloadString(url);

                List<Vendor> alreadyExportedVendors = new List<Vendor>();

                DataContractJsonSerializer vendorSerializer = new DataContractJsonSerializer(typeof(SelriVia.Struct.VendorListJson));
                // The text goes in as UTF-16 bytes, which the JSON reader detects on its own.
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(result)))
                {
                    SelriVia.Struct.VendorListJson vendorList = (SelriVia.Struct.VendorListJson)vendorSerializer.ReadObject(ms);

                    foreach (VendorList vendorJson in vendorList.vendorList)
                    {
                        string bankgiro = vendorJson.bankgiro;
                        string plusgiro = vendorJson.plusgiro;
                        // Server entries with neither number are dropped, since a local supplier
                        // can only match a non-empty giro.
                        if ((bankgiro != null && bankgiro != "") || (plusgiro != null && plusgiro != ""))
                        {
                            Vendor v = new Vendor();
                            v.bankgiro = bankgiro;
                            v.plusgiro = plusgiro;
                            alreadyExportedVendors.Add(v);
                        }
                    }
                }

                synchVendors(alreadyExportedVendors);

                MainForm.log("\nLeverantörer synkroniserade med Cymevel.");
            }
            catch (Exception ex)
            {
                MainForm.log("Fel i hämtning: " + ex.Message);
                MainForm.log("URL: " + url.Replace("&cert=" + MainForm.instance.user.password.Substring(0, 7), "&cert=***"));
                MainForm.log(ex);
            }
        }

        /// <summary>
        /// Fills a 500-character buffer through AdkGetStr, checks the return code with checkError
        /// and returns the text untrimmed.
        /// </summary>
        private string getString(int pData, int key) 
        {
            string buf = new string(' ', 500);

            Api.ADKERROR rc = Api.AdkGetStr(pData, key, ref buf, buf.Length);
            VismaUtil.checkError(rc, "key=" + key, "");

            byte[] bytes = Encoding.UTF8.GetBytes(buf);
            string value = Encoding.UTF8.GetString(bytes);
            return value;
        }
        /// <summary>
        /// The flag comes back as an int, and callers test it against 1.
        /// </summary>
        private int getBool(int pData, int key)
        {
            int buf = 0;

            Api.ADKERROR rc = Api.AdkGetBool(pData, key, ref buf);
            VismaUtil.checkError(rc, "key=" + key, "");

            return buf;
        }

        /// <summary>
        /// Opens the supplier data set and visits each record with AdkFind and AdkNext until lRc is
        /// nonzero. The finally block frees the handle even when a send throws. Both giro numbers
        /// are trimmed before any test, so a field holding only spaces counts as empty.
        /// </summary>
        private void synchVendors(List<Vendor> vendors)
        {
            Api.ADKERROR rc;
            int pData = Api.AdkCreateData(Vendor.ADK_DB_SUPPLIER);
            try
            {
                rc = Api.AdkFind(pData);
                while (rc.lRc == 0)
                {
                    string bankgiro = getString(pData, Vendor.ADK_SUPPLIER_BANK_GIRO);
                    bankgiro = bankgiro.Trim();

                    string plusgiro = getString(pData, Vendor.ADK_SUPPLIER_POST_GIRO);
                    plusgiro = plusgiro.Trim();

                    // A value of 1 at key 57 makes the supplier be skipped. The value is read for
                    // every record but is only tested once a giro number is present.
                    int inactive = getBool(pData, 57);

                    if ((bankgiro != null && bankgiro != "") || (plusgiro != null && plusgiro != ""))
                    {
                        //and not inactive
                        if (inactive != 1)
                        {
                            bool alreadyExported = false;
                            //kolla om finns i vendorlistan
                            foreach (Vendor v in vendors)
                            {
                                // A supplier counts as exported when its non-empty bankgiro or its
                                // non-empty plusgiro equals the same field of any server entry.
                                // The comparison is exact, so "123-4567" and "1234567" do not
                                // match.
                                if ((bankgiro != null && bankgiro != "" && v.bankgiro == bankgiro) || (plusgiro != null && plusgiro != "" && v.plusgiro == plusgiro))
                                {
                                    alreadyExported = true;
                                    break;
                                }
                            }

                            //if not in list => export to Cymevel
                            if (alreadyExported == false)
                            {
                                SelriVia.Struct.VendorJson vendor = new SelriVia.Struct.VendorJson();
                                vendor.id = 0;
                                vendor.company = int.Parse(MainForm.instance.company.id);
                                // Name, number and the other text fields are sent as read, without
                                // trimming; only the giro numbers were trimmed.
                                vendor.name = getString(pData, Vendor.ADK_SUPPLIER_NAME);
                                vendor.number = getString(pData, Vendor.ADK_SUPPLIER_NUMBER);
                                vendor.registrationNumber = getString(pData, 14);
                                vendor.bankgiro = bankgiro;
                                vendor.plusgiro = plusgiro;

                                vendor.address = getString(pData, 3);
                                string zipCode = getString(pData, 6);
                                int zip = 0;
                                if (zipCode != null) {
                                    zipCode = zipCode.Replace(" ", "");
                                    // The postal code is sent as an int: "123 45" becomes 12345,
                                    // while text that does not parse leaves vendor.zip as it was.
                                    if (Int32.TryParse(zipCode, out zip)) {
                                        vendor.zip = zip;
                                    }
                                }
                                vendor.city = getString(pData, 7);

                                string countryCode = getString(pData, 8);
                                // Country codes outside the four mapped ones give 0.
                                vendor.country = getCountryId(countryCode);
                            
                                vendor.phone0 = getString(pData, 9);
                                vendor.phone1 = getString(pData, 10);
                                vendor.email = getString(pData, 43);
                                vendor.note = getString(pData, 50);
                                // Payment terms and the active flag are fixed values and are not
                                // read from the record.
                                vendor.paymentTerms = 30;

                                vendor.active = true;

                                MainForm.log("Skickar leverantör till Cymevel: " + vendor.name + ", " + vendor.bankgiro + ", " + vendor.plusgiro);

                                // Each supplier is posted as soon as it is found, so suppliers
                                // sent before an error remain on the server.
                                sendVendorToCymevel(vendor);
                            }

                        }
                    }
                    rc = Api.AdkNext(pData);
                }
            }
            finally
            {
                Api.AdkDeleteStruct(pData);
            }
        }

        /// <summary>
        /// Serializes the supplier to a memory stream and rewinds it before reading the text back.
        /// The text is copied into the request body, and the response is then read and discarded.
        /// An error status throws out of GetResponse.
        /// </summary>
        private void sendVendorToCymevel(SelriVia.Struct.VendorJson v)
        {
            string url = MainForm.instance.getServerAddress() + "api/business/vendor/update?";
            url += "flash=1";
            url += "&uid=" + MainForm.instance.user.idExternal;
            url += "&cert=" + MainForm.instance.user.password.Substring(0, 7);
            url += "&company=" + MainForm.instance.company.id;

            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "POST";

            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                var memStream = new System.IO.MemoryStream();
                DataContractJsonSerializer vendorSerializer = new DataContractJsonSerializer(typeof(SelriVia.Struct.VendorJson));
                vendorSerializer.WriteObject(memStream, v);

                memStream.Position = 0;

                var sr = new System.IO.StreamReader(memStream);
                var json = sr.ReadToEnd();

                streamWriter.Write(json);
                streamWriter.Flush();
                streamWriter.Close();
            }

            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Unmatched or null codes fall through the switch and give 0.
        /// </summary>
        private int getCountryId(string countryCode)
        {
            //1045 = Danmark
            //1046 = Finland
            //1047 = Norge
            //1049 = Tyskland

            int countryId = 0;

            switch (countryCode)
            {
                case "DK": countryId = 1045; break;
                case "DE": countryId = 1049; break;
                case "NO": countryId = 1047; break;
                case "FI": countryId = 1046; break;
            }

            return countryId;
        }
    }
}
