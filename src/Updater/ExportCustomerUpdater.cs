/*
 * Exports customers from the local accounting database to the server when the server does not
 * already hold them. Sync downloads the server's active customer list and collects every non-empty
 * reference. synchCustomers then walks each local customer record through the Api find/next cursor
 * and skips inactive records and those whose trimmed customer number is already in that list. Each
 * remaining record is copied field by field into a CustomerJson, given a random eight-letter
 * insight code and posted on its own to the update endpoint. Every request carries the same uid,
 * cert and company query parameters, built from MainForm.instance.
 */
using AdkNet4Wrapper;
using SelriVia.Struct;
using SolraZo.Struct;
using SolraZo.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.IO;

namespace SolraZo.Updater
{
    class ExportCustomerUpdater : Updater
    {

        /// <summary>
        /// The parameterMap asks for active customers sorted by name, with only the id and
        /// reference columns returned. The download, the parsing and the whole export inside
        /// synchCustomers share the one catch below. A failure on any single customer therefore
        /// stops the rest of the run and is only logged.
        /// </summary>
        public void Sync() 
        {
            string url = MainForm.instance.getServerAddress() + "api/business/customer/list?";
            url += "flash=1";
            url += "&uid=" + MainForm.instance.user.idExternal;
            url += "&cert=" + MainForm.instance.user.password.Substring(0, 7);
            url += "&company=" + MainForm.instance.company.id;
            url += "&parameterMap={\"status\":\"active\",\"customerListSortField\":\"name\",\"newMethod\":true,\"type\":\"all\",\"columns\":{\"customerList\":[\"id\", \"reference\"]}}";

            try 
            {
                MainForm.log("\nLaddar kunder från Cymevel.");

                WebClient wc = new WebClient();
                string result = wc.DownloadString(url);

                List<string> alreadyExportedCustomers = new List<string>();

                DataContractJsonSerializer customerSerializer = new DataContractJsonSerializer(typeof(SelriVia.Struct.CustomerListJson));
                // The response text is turned into UTF-16 bytes, and the JSON reader detects that
                // encoding from the bytes, so it parses the same text that was downloaded.
                using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(result)))
                {
                    SelriVia.Struct.CustomerListJson customerList = (SelriVia.Struct.CustomerListJson)customerSerializer.ReadObject(ms);

                    foreach (CustomerList customerJson in customerList.customerList)
                    {
                        string reference = customerJson.reference;
                        // Server customers with a null or empty reference are left out, so a local
                        // customer can only match one that has a reference set.
                        if (reference != null && reference != "")
                        {
                            alreadyExportedCustomers.Add(reference);
                        }
                    }
                }

                synchCustomers(alreadyExportedCustomers);

                MainForm.log("\nKunder synkroniserade med Cymevel.");
            }
            catch (Exception ex)
            {
                MainForm.log("Fel i hämtning: " + ex.Message);
                // The cert value is masked before the URL is logged; the search string is built
                // exactly as the parameter was, so the replace finds it.
                MainForm.log("URL: " + url.Replace("&cert=" + MainForm.instance.user.password.Substring(0, 7), "&cert=***"));
                MainForm.log(ex);
            }
        }

        /// <summary>
        /// Reads one string field of the current record into a 500-character buffer passed by
        /// reference and sends the return code to VismaUtil.checkError. The text is returned
        /// without trimming, so callers that compare the value trim it themselves.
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
        /// Reads a boolean field as an int, which is why callers test it against 1.
        /// </summary>
        private int getBool(int pData, int key)
        {
            int buf = 0;

            Api.ADKERROR rc = Api.AdkGetBool(pData, key, ref buf);
            VismaUtil.checkError(rc, "key=" + key, "");

            return buf;
        }

        /// <summary>
        /// Opens the data set with AdkCreateData(0). AdkFind positions on the first record and
        /// AdkNext moves on; the loop ends as soon as either returns a nonzero lRc. The finally
        /// block frees the data handle even when a send throws. For each record the customerNumbers
        /// list is scanned linearly with exact, case-sensitive string comparison.
        /// </summary>
        private void synchCustomers(List<string> customerNumbers)
        {
            Api.ADKERROR rc;
            int pData = Api.AdkCreateData(0);
            RandomNumberGenerator rnd = RandomNumberGenerator.Create();

            try
            {
                rc = Api.AdkFind(pData);
                while (rc.lRc == 0)
                {
                    string kundnummer = getString(pData, (int)CustomerAttributes.number);
                    // Trimming happens before the empty check and before the comparison with
                    // server references.
                    kundnummer = kundnummer.Trim();
                
                    // A value of 1 read from key 112 makes this record be skipped.
                    int inactive = getBool(pData, 112);

                    if (kundnummer != null && kundnummer != "" && inactive != 1) 
                    {
                        int type = 0;
                        string orgNr = getString(pData, (int)CustomerAttributes.registrationNumber);
                        // When the registration number has at least 12 characters and begins with
                        // 19 or 20, its first two characters are dropped and type becomes 10001;
                        // any other non-null value gives 10000. For example "191234567890" is sent
                        // as "1234567890" with type 10001, while "1234567890" stays unchanged with
                        // type 10000.
                        if (orgNr != null) {
                            if (orgNr.Length >= 12 && (orgNr.StartsWith("19") || orgNr.StartsWith("20"))) {
                                orgNr = orgNr.Substring(2);
                                type = 10001;
                            } else {
                                type = 10000;
                            }
                        }

                        //kolla om finns i kundlistan
                        bool alreadyExported = false;

                        // One exact hit among the server references is enough to skip this
                        // customer.
                        foreach (string customerNo in customerNumbers)
                        {
                            if (customerNo == kundnummer)
                            {
                                alreadyExported = true;
                                break;
                            }

                        }
                    
                        if (alreadyExported == false)
                        {
                            SelriVia.Struct.CustomerJson c = new SelriVia.Struct.CustomerJson();
                            c.id = 0;
                            // int.Parse throws on a company id that is not a number, and that
                            // exception ends the whole export through the catch in Sync.
                            c.company = int.Parse(MainForm.instance.company.id);
                            // The reference carries the local customer number, the value Sync
                            // reads back from the server on the next run to recognise this
                            // customer as already exported.
                            c.reference = kundnummer;
                            c.name = getString(pData, (int)CustomerAttributes.name);
                            c.registrationNumber = orgNr;
                        
                            var invoiceAddress = new SelriVia.Struct.AddressJson();
                        
                            invoiceAddress.address = getString(pData, (int)CustomerAttributes.address);
                            string zipCode = getString(pData, (int)CustomerAttributes.zip);
                            if (zipCode != null) {
                                // Spaces are removed from the postal code, so "123 45" is sent as
                                // "12345".
                                zipCode = zipCode.Replace(" ", "");
                            }
                            invoiceAddress.zip = zipCode;
                            invoiceAddress.city = getString(pData, (int)CustomerAttributes.city);
                            string countryCode = getString(pData, (int)CustomerAttributes.countryCodeUpper);
                            // A country code other than the four mapped ones gives 0.
                            invoiceAddress.country = getCountryId(countryCode);
                            c.invoiceAddressObject = invoiceAddress;

                            c.phone0 = getString(pData, (int)CustomerAttributes.phone0);
                            c.phone1 = getString(pData, (int)CustomerAttributes.phone1);
                            c.email = getString(pData, (int)CustomerAttributes.email);
                            c.vatNumber = getString(pData, (int)CustomerAttributes.vatNumber);
                            c.note = getString(pData, (int)CustomerAttributes.note);
                            // Payment terms, reversed VAT and the active flag are fixed values and
                            // are not read from the record.
                            c.paymentTerms = 30;
                            c.reversedVat = false;
                            c.active = true;
                            c.type = type;
                            // Each exported customer draws a fresh code from the generator created
                            // once per run.
                            c.insightCode = generateInsightCode(rnd);

                            // cont pers handled here
                            string contactPerson = getString(pData, 22);
                            if (contactPerson != null && contactPerson != "")
                            {
                                var customerContactList = new List<SelriVia.Struct.CustomercontactJson>();
                                char[] delimiters = new char[]{ ' ' };
                                // The contact text is split at its first space only, so "first
                                // second third" gives first name "first" and last name "second
                                // third". A single word yields no contact, and contactList is left
                                // unset.
                                string[] nameParts = contactPerson.Split(delimiters, 2);
                                if (nameParts.Length >= 2)
                                {
                                    var contact = new SelriVia.Struct.CustomercontactJson();
                                    contact.firstName = nameParts[0];
                                    contact.lastName = nameParts[1];
                                    customerContactList.Add(contact);

                                    c.contactList = customerContactList;
                                }
                            }

                            MainForm.log("Sending customer to Cymevel: " + c.name + ", " + orgNr);

                            // Each customer is posted as soon as it is found, so customers sent
                            // before an error stay on the server when the run stops.
                            sendCustomerToCymevel(c);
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
        /// Posts one customer as JSON to the update endpoint, using the same identifying query
        /// parameters as the list call. The object is serialized into a memory stream, rewound to
        /// position 0 so the reader starts at the beginning, and its text is written into the
        /// request body. GetResponse throws a WebException for an error status; otherwise the
        /// response body is read and discarded.
        /// </summary>
        private void sendCustomerToCymevel(SelriVia.Struct.CustomerJson c)
        {
            string url = MainForm.instance.getServerAddress() + "api/business/customer/update?";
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
                DataContractJsonSerializer customerSerializer = new DataContractJsonSerializer(typeof(SelriVia.Struct.CustomerJson));
                customerSerializer.WriteObject(memStream, c);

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
        /// Returns a value from min up to max - 1 by reading four random bytes as an unsigned int
        /// and reducing it modulo max - min. For example, min 65, max 91 and a drawn value of 7
        /// give 7 % 26 = 7, so 72 is returned. A max equal to min throws DivideByZeroException.
        /// </summary>
        private int nextInt(RandomNumberGenerator r, int min, int max)
        {
            byte[] bytes = new byte[4];
            r.GetBytes(bytes);
            uint value = BitConverter.ToUInt32(bytes, 0);
            return min + (int)(value % (uint)(max - min));
        }

        /// <summary>
        /// Builds an eight-letter code. For each letter, nextInt(r, 1, 3) yields 1 or 2 to choose
        /// the case. A second draw then picks a character code from 65–90 (A–Z) or 97–122 (a–z).
        /// For example, draws of 1 and then 72 append "H".
        /// </summary>
        private string generateInsightCode(RandomNumberGenerator r)
        {
            string insightCode = "";
            for (var i = 0; i < 8; i++)
            {
                int j = nextInt(r, 1, 3);
                if (j == 1)
                {
                    int next = nextInt(r, 65, 91);
                   insightCode += Convert.ToChar(next);
                }
                else
                {
                    int next = nextInt(r, 97, 123);
                    insightCode += Convert.ToChar(next);
                }
            }

            return insightCode;
        }


        /// <summary>
        /// Maps a two-letter country code to the server's numeric id. Any other value, including
        /// null, lower case or a code with surrounding spaces, falls through the switch and gives
        /// 0.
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
