/*
 * Holds one customer record read from an XML element and writes it into the accounting data
 * through the Adk API. readXml fills the public fields and builds the contact list, and validate
 * checks that a customer number is present. export runs validate, copies the fields onto a new Adk
 * data handle, then looks the number up on a second handle to choose between adding and updating.
 * ToString and getAddressFormatted build the text used in log messages and in the add and update
 * error reports, and export releases both Adk handles when it finishes.
 */
using System.Collections.Generic;
using System.Xml;

using AdkNet4Wrapper;

using SolraZo.Utils;
using System;

namespace SolraZo.Struct
{
    public class Customer
    {
        public string id;
        /// <summary>
        /// Customer number, filled from the "reference" element; export writes it and also uses it
        /// as the search key for an existing customer, and validate rejects an empty value.
        /// </summary>
        public string number;
        public string name;
        public string registrationNumber;
        public string address;
        public string zip;
        public string city;
        public string country;
        public string countryCode;
        public string phone0;
        public string phone1;
        public string email;
        public string vatNumber;
        public string note;
        /// <summary>
        /// Parsed with short.Parse, so non-numeric text or a value outside -32768..32767 throws out
        /// of readXml; stays 0 when the element is absent.
        /// </summary>
        public int paymentTerms = 0;
        /// <summary>
        /// Sent to the Adk as the integer 1 for true and 0 for false.
        /// </summary>
        public bool reversedVat = false;

        /// <summary>
        /// Created in the constructor so readXml can append contacts without a null check.
        /// </summary>
        public List<Customercontact> contactList;

        public Customer() {
            
            contactList = new List<Customercontact>();
        }

        public override string ToString()
        {
            // Null fields concatenate as empty text, so a customer with only a number and a name
            // still prints every label.
            return number + "  " + name + " - Orgnr: " + registrationNumber +
                ", Adress: " + getAddressFormatted() + ", Mobil: " + phone0 + ", Telefon: " +
                phone1 + ", E-mail: " + email + ", Moms.reg.nr: " + vatNumber +
                ", Anteckning: " + note;
        }

        /// <summary>
        /// For example, address "Storgatan 1", zip "11122" and city "Stockholm" give "Storgatan 1,
        /// 11122 Stockholm".
        /// </summary>
        public string getAddressFormatted()
        {
            return address + ", " + zip + " " + city;
        }

        public void readXml(XmlNode xml)
        {
            // Only direct children are matched by element name. Unknown names are skipped, a
            // repeated name keeps its last value, and a field with no matching element keeps
            // whatever it held before.
            foreach (XmlNode node in xml.ChildNodes)
            {
                switch (node.Name)
                {
                    case "id":
                        id = node.InnerText;
                        break;
                    case "reference":
                        number = node.InnerText;
                        break;
                    case "name":
                        name = node.InnerText;
                        break;
                    case "registrationNumber":
                        registrationNumber = node.InnerText;
                        break;
                    case "address":
                        address = node.InnerText;
                        break;
                    case "zip":
                        zip = node.InnerText;
                        break;
                    case "city":
                        city = node.InnerText;
                        break;
                    case "country":
                        country = node.InnerText;
                        break;
                    case "countryCode":
                        countryCode = node.InnerText;
                        break;
                    case "phone0":
                        phone0 = node.InnerText;
                        break;
                    case "phone1":
                        phone1 = node.InnerText;
                        break;
                    case "email":
                        email = node.InnerText;
                        break;
                    case "vatNumber":
                        vatNumber = node.InnerText;
                        break;
                    case "note":
                        note = node.InnerText;
                        break;
                    case "paymentTerms":
                        paymentTerms = short.Parse(node.InnerText);
                        break;

                    case "contactList":
                        // Each child element becomes one Customercontact that receives this
                        // customer as its owner; contacts are appended, so reading into the same
                        // object twice keeps the earlier contacts.
                        foreach (XmlNode childNode in node.ChildNodes)
                        {
                            Customercontact contact = new Customercontact(this);
                            contact.readXml(childNode);
                            contactList.Add(contact);
                        }

                        break;
                }
            }
        }

        public bool validate()
        {
            return validate(true);
        }

        /// <summary>
        /// With print set to false, callers can test a customer without writing to the log.
        /// </summary>
        public bool validate(bool print)
        {
            bool validated = true;

            // An empty number makes the customer invalid. The message names the customer when a
            // name is present, and otherwise warns that the customer and its invoices cannot be
            // synchronized.
            if (validated && number.Length == 0)
            {
                string message;
                if (name.Length > 0)
                {
                    message = "Kundnummer saknas på kunden " + name + ".";
                }
                else
                {
                    message = "Kundnummer och namn saknas på en kund. Det går inte att synkronisera denna kund eller tillhörande fakturor utan kundnummer.";
                }

                if (print) {
                    MainForm.log(message);
                }
                
                validated = false;
            }

            return validated;
        }

        public bool export()
        {
            bool success = false;

            // When validation fails, export logs through validate() and returns false without
            // creating any Adk data.
            if(validate())
            {
                Api.ADKERROR adkError;

                // pData collects the values to store; it is released at the end of this block.
                int pData = Api.AdkCreateData(0);

                //number ← Kundnummer
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.number, ref number);
                VismaUtil.checkError(adkError, "number", number ?? "");

                //name ← Namn
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.name, ref name);
                VismaUtil.checkError(adkError, "name", name);

                //address ← Gatuadress
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.address, ref address);
                VismaUtil.checkError(adkError, "address", address, number);

                //zip ← Postnr
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.zip, ref zip);
                VismaUtil.checkError(adkError, "zip", zip ?? "");

                //city ← Ort
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.city, ref city);
                VismaUtil.checkError(adkError, "city", city ?? "");

                //countryCodeUpper ← Landskod (LandskodVersal), måste skrivas med versaler 
                try
                {
                    // An empty code defaults to "SE" and is written back to the field. Lowercase
                    // input is upper-cased, so "no" becomes "NO". Any exception in this block is
                    // logged, and export continues without the country code.
                    if (this.countryCode == "")
                    {
                        this.countryCode = "SE";
                    }

                    string countryCodeUpper = this.countryCode.ToUpper();

                    adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.countryCodeUpper, ref countryCodeUpper);
                    VismaUtil.checkError(adkError, "countryCodeUpper", countryCodeUpper);
                }
                catch (Exception)
                {
                    MainForm.log("Failed to add countryCodeUpper " + countryCode + ".");
                }

                //phone0 ← Telefon 1
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.phone0, ref phone0);
                VismaUtil.checkError(adkError, "phone0", phone0 ?? "");

                //phone1 ← Telefon 2
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.phone1, ref phone1);
                VismaUtil.checkError(adkError, "phone1", phone1 ?? "");

                //registrationNumber ← OrgNr / PersNr
                string registrationNumberTruncated = registrationNumber;
                // A value of 12 or more characters that starts with "19" or "20" loses its first
                // two characters. For example, "200012345678" is sent as "0012345678"; shorter
                // values are sent unchanged.
                if (registrationNumberTruncated != null && registrationNumberTruncated.Length >= 12)
                {
                    if (registrationNumberTruncated.StartsWith("19") || registrationNumberTruncated.StartsWith("20"))
                    {
                        registrationNumberTruncated = registrationNumberTruncated.Substring(2);
                    }
                }
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.registrationNumber, ref registrationNumberTruncated);
                VismaUtil.checkError(adkError, "registrationNumber", registrationNumberTruncated ?? "");

                //vatNumber ← Momsregnr
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.vatNumber, ref vatNumber);
                VismaUtil.checkError(adkError, "vatNumber", vatNumber ?? "");

                //email ← E-post
                adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.email, ref email);
                VismaUtil.checkError(adkError, "email", email ?? "");

                //reversedVat ← Omvänd_moms (0/1)
                adkError = Api.AdkSetBool(pData, (int)CustomerAttributes.reversedVat, reversedVat == true ? 1 : 0);
                VismaUtil.checkError(adkError, "reversedVat", reversedVat + "");

                // A separate handle holding only the number serves as the search key, so the
                // lookup leaves the values in pData untouched.
                int oldPData = Api.AdkCreateData(0);

                //customer number
                adkError = Api.AdkSetStr(oldPData, (int)CustomerAttributes.number, ref number);
                VismaUtil.checkError(adkError, "Failed to set customer number to oldPData", number);

                adkError = Api.AdkFind2(oldPData, 0);

                // Any nonzero return code from the lookup is treated as "customer not found" and
                // leads to an add; zero means a match exists, and pData is used to update it.
                if (adkError.lRc != 0)
                {
                    // The note is only set when adding a new customer

                    //Note ← Anteckning
                    adkError = Api.AdkSetStr(pData, (int)CustomerAttributes.note, ref note);
                    VismaUtil.checkError(adkError, "note", note ?? "");

                    // Run Add-function
                    adkError = Api.AdkAdd(pData);
                    VismaUtil.checkError(adkError, "Lägga till kund", this.ToString());
                    // Success is reported only when the Adk call returns code 0.
                    success = adkError.lRc == 0;

                    if (success)
                    {
                        MainForm.log("Kund inlagd: " + this.number + " - " + this.name);
                    }
                    
                }
                else
                {
                    // Run Update-function
                    adkError = Api.AdkUpdate(pData);
                    VismaUtil.checkError(adkError, "Uppdatera kund", this.ToString());
                    success = adkError.lRc == 0;
                }

                // Both handles are released whichever branch ran; the lookup handle is released
                // first.
                adkError = Api.AdkDeleteStruct(oldPData);
                VismaUtil.checkError(adkError, "Failed to remove oldPData", oldPData + "");

                adkError = Api.AdkDeleteStruct(pData);
                VismaUtil.checkError(adkError, "Failed to remove pData", pData + "");
            }

            return success;
        }
    }
}
