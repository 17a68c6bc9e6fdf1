/*
 * Holds one contact person of a customer. readXml fills it from XML child elements, and export
 * writes it through the Adk API. export builds a new record from the fields and the owning
 * customer's number. It then searches for an existing record by the signature alone. On a match it
 * copies that record's key into the new data and updates; otherwise it adds a record.
 */
using System;
using SolraZo.Utils;
using System.Xml;
using AdkNet4Wrapper;

namespace SolraZo.Struct {
    public class Customercontact {
		/// <summary>
		/// Owning customer. export reads its number, so it must be non-null before export is
		/// called.
		/// </summary>
		Customer customer;
		public Customercontact(Customer customer) {
			this.customer = customer;
		}
		
		public string id;
		public short number;
		public string firstName;
		public string lastName;
		public string socialSecurityNumber;
		public string address0;
		public string address1;
		public string address2;
		public string zip;
		public string city;
		public string phone0;
		public string phone1;
		public string email;
		public string note;
		/// <summary>
		/// Each child element whose name matches a field overwrites that field with its text.
		/// Unknown elements are ignored, absent ones leave the field unchanged, and number is not
		/// read here.
		/// </summary>
		public void readXml(XmlNode xml) {
			foreach (XmlNode node in xml.ChildNodes) {
				switch (node.Name) {
					case "id": 
						id = node.InnerText;
						break;
					case "firstName":
						firstName = node.InnerText;
						break;
					case "lastName":
						lastName = node.InnerText;
						break;
					case "socialSecurityNumber":
						socialSecurityNumber = node.InnerText;
						break;
					case "address0":
						address0 = node.InnerText;
						break;
					case "address1":
						address1 = node.InnerText;
						break;
					case "address2":
						address2 = node.InnerText;
						break;
					case "zip":
						zip = node.InnerText;
						break;
					case "city":
						city = node.InnerText;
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
					case "note":
						note = node.InnerText;
						break;
				}
			}
		}
		
		private bool validate() {
			return true;
		}
		
		/// <summary>
		/// Builds initials from the first letter of each name part that is non-null and non-empty.
		/// For example, "Alpha" and "Beta" give "AB", and no names give an empty string.
		/// </summary>
		private string getSignature() {
			string sign = "";
			if (firstName != null && firstName.Length > 0) { sign += firstName.Substring(0,1); }
			if (lastName != null && lastName.Length > 0) { sign += lastName.Substring(0,1); }
			return sign;
		}
		
		public void export() {
			if (validate()) {
				Api.ADKERROR c;
				int pData = AdkNet4Wrapper.Api.AdkCreateData(69);
				
				string sign = getSignature();
				c = Api.AdkSetStr(pData, 1, ref sign); 
				VismaUtil.checkError(c, "sign", sign);
					
				// Null name parts concatenate as empty, so a missing first name gives a leading
				// space, e.g. " Beta".
				string name = ""+firstName+" "+lastName;
				c = Api.AdkSetStr(pData, 2, ref name); 
				VismaUtil.checkError(c, "name", name);
				
				c = Api.AdkSetStr(pData, 3, ref this.customer.number);
				VismaUtil.checkError(c, "customer.number", this.customer.number);
				
				c = Api.AdkSetStr(pData, 8, ref phone0);
				// The ?? only keeps the logged value non-null; the field itself is passed
				// unchanged.
				VismaUtil.checkError(c, "phone0", phone0 ?? "");
				c = Api.AdkSetStr(pData, 6, ref phone1);
				VismaUtil.checkError(c, "phone1", phone1 ?? "");
				c = Api.AdkSetStr(pData, 9, ref email);
				VismaUtil.checkError(c, "email", email ?? "");

				c = Api.AdkSetStr(pData, 11, ref address0);
				VismaUtil.checkError(c, "address0", address0 ?? "");
				// Second address line is the trimmed address1 plus ", address2" when address2 is
				// non-empty. For example, " Box 1 " and "Floor 2" give "Box 1, Floor 2".
				string a2 = (address1 ?? "").Trim();
				if (address2 != null && address2.Length > 0) {
					a2 += ", "+address2;
				}
				c = Api.AdkSetStr(pData, 12, ref a2);
				VismaUtil.checkError(c, "a2", a2 ?? "");
				c = Api.AdkSetStr(pData, 14, ref zip);
				VismaUtil.checkError(c, "zip", zip ?? "");
				c = Api.AdkSetStr(pData, 15, ref city);
				VismaUtil.checkError(c, "city", city ?? "");
				c = Api.AdkSetStr(pData, 18, ref note);
				VismaUtil.checkError(c, "note", note ?? "");

				//Check if customer contact exist	
				int oldPData = Api.AdkCreateData(69);
				// A second handle carrying only the signature serves as the search key, so the
				// lookup matches on initials alone.
				c = Api.AdkSetStr(oldPData, 1, ref sign);
				VismaUtil.checkError(c, "Failed to set 'sign' to oldPData", sign ?? "");
				c = Api.AdkFind2(oldPData, 0);
				VismaUtil.checkError(c, "AdkFind2", ""+oldPData);
				
				// A nonzero return code from the search is taken as no existing contact, so a new
				// record is added.
				if (c.lRc != 0) {
					c = Api.AdkAdd(pData);
					if (VismaUtil.checkError(c, "Lägga till kontakt", ""+this)) {
						MainForm.log("Kontakt inlagd: "+this.number+" - "+name);
					}
				}
				else {
					// The found record's key field is copied into the new data so the update
					// replaces that record instead of creating another.
					double oldId = 0;
					Api.AdkGetDouble(oldPData, 0, ref oldId);
					c = Api.AdkSetDouble(pData, 0, oldId);
					VismaUtil.checkError(c, "oldId", ""+oldId);
					c = Api.AdkUpdate(pData);
					if (VismaUtil.checkError(c, "Uppdatera kontakt", ""+this)) {
						MainForm.log("Kontakt uppdaterad: "+this.number+" - "+name);
					}
				}
				
				//Remove old pData
				c = Api.AdkDeleteStruct(oldPData);
				// Both handles are released after either branch, the search handle first.
				VismaUtil.checkError(c, "Failed to remove oldPData", ""+oldPData);
				
				//Remove pData
				c = Api.AdkDeleteStruct(pData);
				VismaUtil.checkError(c, "Failed to remove pData", ""+pData);
			}		
		}
		
	}
}
