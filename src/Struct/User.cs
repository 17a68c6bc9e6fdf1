/*
 * Reads one user's fields from an XML document through absolute XPath queries under a user
 * element.
 */
using System.Xml;
using AdkNet4Wrapper;
using SolraZo;

namespace SolraZo.Struct {
    public class User {
		
		public string id;
		public string idExternal;
		public string name;
		public string email;
		public string password;
		
		public User() {		
		}

        public void readXml(XmlDocument xml) {
			//dessa brukar finnas med
			XmlNode userId = xml.SelectSingleNode("//user/id/text()");
            // The other fields are read only when an id text node exists, and a missing one then
            // becomes null. Without an id, every field keeps its value.
            if (userId != null) {				
				id = userId.InnerText;
				idExternal = xml.SelectSingleNode("//user/idExternal/text()")?.InnerText;
				name = xml.SelectSingleNode("//user/name/text()")?.InnerText;
				email = xml.SelectSingleNode("//user/email/text()")?.InnerText;
				password = xml.SelectSingleNode("//user/password/text()")?.InnerText;
			}
		}
	}
}
