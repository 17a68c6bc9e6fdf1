/*
 * Holds one company setting as an id, key and value, filled by readXml from the matching child
 * elements of an XML node; elements with other names are skipped, and a repeated one keeps the
 * last value.
 */
using System;
using System.Xml;

namespace SolraZo.Struct
{
    public class Companysetting
    {
        public String id;
        public String key;
        public String value;

        public void readXml(XmlNode xml)
        {
            foreach (XmlNode child in xml.ChildNodes)
            {
                switch (child.Name)
                {
                    case "id":
                        id = child.InnerText;
                        break;
                    case "key":
                        key = child.InnerText;
                        break;
                    case "value":
                        value = child.InnerText;
                        break;
                }
            }
        }
    }
}
