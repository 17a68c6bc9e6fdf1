/*
 * Holds one contact's amount from an invoice's distribution. readXml fills it from XML child
 * elements and ignores unknown element names.
 */
using SolraZo.Utils;
using System.Xml;

namespace SolraZo.Struct {
    public class Invoicerotdistribution : Struct {
		
		public string id; //integer
		public int price;
		public string contactString;
		public string contactSocialSecurityNumber;
		
		/// <summary>
		/// Message text made of the contact string, social security number and amount.
		/// </summary>
		public override string ToString() {
			return contactString+" - "+contactSocialSecurityNumber+", belopp: "+price;
		}

        public void readXml(XmlNode xml) {
			foreach (XmlNode node in xml.ChildNodes) {
				switch (node.Name) {
					case "id": 
						id = node.InnerText;
						break;
					case "price":
						// The price text is converted to an int by the inherited ParseInt32.
						price = ParseInt32(node.InnerText);
						break;
					case "contactString":
						contactString = node.InnerText;
						break;
					case "contactSocialSecurityNumber":
						contactSocialSecurityNumber = node.InnerText;
						break;
				}
			}
		}
	}
}
