using SolraZo.Utils;
using System.Xml;

namespace SolraZo.Struct
{
    public class Projectext
    {
        private Project project;

        public string id;
        public string key;
        public string value;        

        public Projectext(Project project)
        {
            this.project = project;
        }

        public void readXml(XmlNode xml)
        {
            foreach (XmlNode c in xml.ChildNodes)
            {
                switch (c.Name)
                {
                    case "id": id = c.InnerText; break;
                    case "key": key = c.InnerText; break;
                    case "value": value = c.InnerText; break;
                }
            }
        }
    }
}
