/*
 * Vendorinvoicerow holds one row of a vendor invoice read from server XML: its price, plus
 * account, profit centre and project objects built from nested elements.
 */
using System.Xml;
using SelriVia.Struct;


namespace SolraZo.Struct
{
    public class Vendorinvoicerow : Struct
    {
        public string id;
        public string vendorinvoice;

        public string name;
        public double price;

        public Account accountObj;
        public ProfitCenter profitCenterObj;
        public Project projectObj;

        public void readXml(XmlNode xml)
        {
            foreach (XmlNode c in xml.ChildNodes)
            {
                switch (c.Name)
                {
                    case "id": id = c.InnerText; break;
                    case "vendorinvoice": vendorinvoice = c.InnerText; break;
                    case "name": name = c.InnerText; break;
                    case "price": price = ParseDouble(c.InnerText); break;
                    case "accountObj": accountObj = new Account(); accountObj.readXml(c); break;
                    // The XML element named costcentreObj fills profitCenterObj; child elements
                    // with names not listed here are ignored.
                    case "costcentreObj": profitCenterObj = new ProfitCenter(); profitCenterObj.readXml(c); break;
                    case "projectObj": projectObj = new Project(); projectObj.readXml(c); break;                        
                }
            }
        }
    }
}
