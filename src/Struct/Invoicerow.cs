using System.Xml;

namespace SolraZo.Struct
{
    /// <summary>
    /// Invoice row read from XML. Unknown child elements are ignored, and missing ones keep their
    /// default values.
    /// </summary>
    public class Invoicerow : Struct
    {
        public string id;
        public string invoice;

        public string name;
        public double quantity;
        public double aprice;
        public double discount;
        public double price;
        public double vat;
        public bool rot;
        public int rotWorkType;

        public Account accountObj;
        public ProfitCenter profitCenterObj;
        public Unit unitObj;
        public Project projectObj;

        public void readXml(XmlNode xml)
        {
            foreach (XmlNode c in xml.ChildNodes)
            {
                switch (c.Name)
                {
                    case "id": id = c.InnerText; break;
                    case "invoice": invoice = c.InnerText; break;
                    case "name": name = c.InnerText; break;
                    // quantity and aprice keep full precision. discount, price and vat go through
                    // ParseDouble and are rounded to two decimals.
                    case "quantity": quantity = ParseDoubleNonRounded(c.InnerText); break;
                    case "aprice": aprice = ParseDoubleNonRounded(c.InnerText); break;
                    case "discount": discount = ParseDouble(c.InnerText); break;
                    case "price": price = ParseDouble(c.InnerText); break;
                    case "vat": vat = ParseDouble(c.InnerText); break;
                    // Only the exact text "1" gives true. Any other text, including an empty one,
                    // gives false.
                    case "rot": rot = c.InnerText.Equals("1"); break;
                    case "rotWorkType": rotWorkType = ParseInt32(c.InnerText); break;
                    case "accountObj": accountObj = new Account(); accountObj.readXml(c); break;
                    // The element is named costcentreObj, but it fills profitCenterObj.
                    case "costcentreObj": profitCenterObj = new ProfitCenter(); profitCenterObj.readXml(c); break;
                    case "unitObj": unitObj = new Unit(); unitObj.readXml(c); break;
                    case "projectObj": projectObj = new Project(); projectObj.readXml(c); break;
                }
            }
        }
    }
}
