using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace SelriVia.Tests
{
    // Reads a company that the Visma ADK stand-in keeps: tables of records with numbered fields.
    static class Visma
    {
        public static XElement Load(string company)
        {
            return XElement.Load(Path.Combine(company, "company.xml"));
        }

        public static List<XElement> Table(XElement company, int table)
        {
            // First throws if the company has no such table; Record and Field return null only for
            // a missing record or field.
            return company.Elements("table").First(t => (int)t.Attribute("id") == table).Elements("r").ToList();
        }

        public static string Field(XElement record, int field)
        {
            // Every child element must carry an "n" attribute; casting a missing one to int
            // throws.
            XElement value = record.Elements().FirstOrDefault(f => (int)f.Attribute("n") == field);
            return value == null ? null : value.Value;
        }

        public static XElement Record(XElement company, int table, int field, string value)
        {
            return Table(company, table).FirstOrDefault(r => Field(r, field) == value);
        }

        // The rows of a record, each as "field=value" for the fields asked.
        public static List<string> Rows(XElement record, int rowsField, params int[] fields)
        {
            // First throws if the record has no rows under that field number.
            return record.Elements("rows").First(f => (int)f.Attribute("n") == rowsField).Elements("r")
                .Select(r => string.Join(" ", fields.Select(f => f + "=" + Field(r, f)))).ToList();
        }

        // How many data structures on this table the program has created in the ADK and not deleted.
        public static int Open(int table)
        {
            // Reads the wrapper's private static "handles" and "sync" fields, and locks on the
            // same object the wrapper uses. Renaming either field breaks every Open call.
            IDictionary handles = (IDictionary)typeof(AdkNet4Wrapper.Api).GetField("handles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            lock (typeof(AdkNet4Wrapper.Api).GetField("sync", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))
            {
                // Only entries whose type is named "Buffer" and that belong to this table are
                // counted.
                return handles.Values.Cast<object>().Count(h => h.GetType().Name == "Buffer" && (int)h.GetType().GetField("table").GetValue(h) == table);
            }
        }
    }
}
