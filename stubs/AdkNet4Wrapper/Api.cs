// Stand-in for Visma Administration's ADK .NET wrapper (AdkNet4Wrapper.dll), which can't be had here.
// It is a plain record store of the open company, written from SelriVia's calls and holding only what
// they use. The company is one data file, company.xml, in the company folder: tables of records whose
// fields are numbered and typed (<s> text, <d> number, <b> bool, <t> date, <rows> child records).
// A table declares its key field (key, numbered="1" when the company numbers it), fields that must be
// unique together (unique), the date field stamped on each add or update (timestamp), the only fields
// it holds (fields) and values that an add fills in when left unset (defaults). Every change is
// written back to the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AdkNet4Wrapper
{
    public enum ADK_DATATYPE { ADK_SUP_INV = 8, ADK_SUP_INV_ROW = 9 }

    public enum ADK_SUP_INV
    {
        ADK_SUP_INV_HEAD_INVOICE_NO = 0, ADK_SUP_INV_HEAD_SUPNO = 1, ADK_SUP_INV_HEAD_SUPNAME = 2,
        ADK_SUP_INV_HEAD_PG = 3, ADK_SUP_INV_HEAD_OCR = 4, ADK_SUP_INV_HEAD_BG = 5,
        ADK_SUP_INV_HEAD_SUPINVOICE_NO = 6, ADK_SUP_INV_HEAD_INVOICEDATE = 8, ADK_SUP_INV_HEAD_DUEDATE = 9,
        ADK_SUP_INV_HEAD_CURRENCYCODE = 10, ADK_SUP_INV_HEAD_EXCHANGERATE = 11, ADK_SUP_INV_HEAD_INVOICETYPE = 12,
        ADK_SUP_INV_HEAD_AMOUNTTOACC = 13, ADK_SUP_INV_HEAD_YOURVATINVOICEAMOUNT = 16,
        ADK_SUP_INV_HEAD_CERTUSERSTRING = 26, ADK_SUP_INV_HEAD_CERTIFIED = 27, ADK_SUP_INV_EXT_IN_CONTENT_ID = 40
    }

    public enum ADK_SUP_INV_KEY { ADK_SUP_INV_KEY_INVOICE_NO = 0, ADK_SUP_INV_KEY_REF_NO = 8 }

    public enum ADK_SUP_INV_ROW
    {
        ADK_SUP_INV_ROW_AMOUNT = 10, ADK_SUP_INV_ROW_ACCOUNT_NO = 11, ADK_SUP_INV_ROW_DEPARTMENT = 12,
        ADK_SUP_INV_ROW_PROJECT = 13, ADK_SUP_INV_ROW_TEXT = 14, ADK_SUP_INV_ROW_INVENTORY_VALUE = 20
    }

    public enum ADK_SUP_INV_HEAD_TABLE { ADK_SUP_INV_AKTUELLARAD = 36, ADK_SUP_INV_RADER = 37 }

    public enum ImportExportStructures
    {
        ADK_OOI_PIECE_INFO = 100, ADK_OOI_PIECE_ROWS = 101, ADK_OLIDI_PIECE_INFO = 102, ADK_OLOFI_PIECE_INFO = 103
    }

    public enum ImportExportFields
    {
        ADK_OOI_HEAD_PIECE_NUMBER = 0, ADK_OOI_HEAD_PIECE_DATE = 1, ADK_OOI_HEAD_DUE_DATE = 2,
        ADK_OOI_HEAD_CODE_TYPE = 3, ADK_OOI_HEAD_CUST_NBR = 4, ADK_OOI_HEAD_INVOICE_NAME = 5,
        ADK_OOI_HEAD_INVOICE_ADDRESS1 = 6, ADK_OOI_HEAD_INVOICE_ZIPCODE = 7, ADK_OOI_HEAD_INVOICE_CITY = 8,
        ADK_OOI_HEAD_INVOICE_CONTACT = 9, ADK_OOI_HEAD_YOUR_REFERENCE = 10, ADK_OOI_HEAD_HEADING_TEXT = 11,
        ADK_OOI_HEAD_INVOICE_VATIDENT = 12, ADK_OOI_HEAD_MODUL11_PROJCODE = 13,
        ADK_OOI_HEAD_TAX_REDUCTION_INCLUDED = 14, ADK_OOI_HEAD_TAX_REDUCTION_MANUALLY = 15,
        ADK_OOI_HEAD_TAX_REDUCTION_BUILDING_WORK = 16,
        ADK_OOI_HEAD_TAX_REDUCTION_HOUSING_ASSOCIATION_ORGANIZATION_NUMBER = 17,
        ADK_OOI_HEAD_TAX_REDUCTION_PRPERTY_DESIGNATION = 18, ADK_OOI_HEAD_INVOICE_ROWS = 19,
        ADK_OOI_HEAD_ROW_COUNT = 20, ADK_OOI_HEAD_CANCELLED_DOCUMENT = 21, ADK_OOI_HEAD_DOCUMENT_PRINTED = 22,
        ADK_OOI_ROW_NAME = 100, ADK_OOI_ROW_QUANTITY = 101, ADK_OOI_ROW_QUANTITY2 = 102, ADK_OOI_ROW_APRICE = 103,
        ADK_OOI_ROW_DISCOUNT = 104, ADK_OOI_ROW_APPLY_HOUSEHOLD_REDUCTION = 105,
        ADK_OOI_ROW_HOUSEWORK_USED_TIME = 106, ADK_OOI_ROW_UNIT = 107, ADK_OOI_ROW_AMOUNT_DISCOUNT_FLAG = 108,
        ADK_OOI_ROW_AMOUNT = 109, ADK_OOI_ROW_VAT_CODE = 110, ADK_OOI_ROW_FINANCING_ACCOUNT = 111,
        ADK_OOI_ROW_DIMENSION = 112, ADK_OOI_ROW_OBJECT = 113, ADK_OOI_ROW_TAX_DEDUCTION_ID = 114
    }

    public enum ImportExportStructureLenghts
    {
        ADK_OLIDI_SIZE_CONTACTSOCIALSECURITYNUMBER = 13, ADK_OLIDI_SIZE_CONTACTSTRING = 50
    }

    public static class ADKErrors
    {
        public const int ADK_R_OK = 0;
        public const int ADK_E_OPEN = 1001;
        public const int ADK_E_NOT_OPEN = 1002;
        public const int ADK_E_HANDLE = 1003;
        public const int ADK_E_DATE = 1004;
        public const int ADK_E_TABLE = 1005;
        public const int ADK_E_NOT_FOUND = 1010;
        public const int ADK_E_NOT_UNIQUE = 1014;
        public const int ADK_WARN_OBJ_NOT_FOUND = 5002;
    }

    public class Api
    {
        public struct ADKERROR
        {
            public int lRc;
        }

        public enum ADK_SORT_ORDER { ADK_SORT8 = 8, ADK_OLD_BY_COUNTER_DEBIT_TYPE_NR = 61 }

        public const int RC_OK = 0;
        public const int ADK_CA = 11;
        public const int ADK_CA_ACNO = 1;
        public const int ADK_CA_DESC = 2;
        public const int ADK_CA_INACTIVE = 5;

        public const string DATA_FILE = "company.xml";

        private class Table
        {
            public XElement declaration;
            public int key = -1, timestamp = -1;
            public bool numbered;
            public int[] unique, fields;
            public Dictionary<int, object> defaults = new Dictionary<int, object>();
            public List<Dictionary<int, object>> records = new List<Dictionary<int, object>>();
        }

        private class Buffer
        {
            public int table;
            public Dictionary<int, object> data = new Dictionary<int, object>();
            public HashSet<int> set = new HashSet<int>();
            public Dictionary<int, object> placed;
        }

        private class RowSet
        {
            public List<int> rows = new List<int>();
        }

        private static readonly object sync = new object();
        private static readonly CultureInfo inv = CultureInfo.InvariantCulture;
        private static readonly DateTime day2451545 = new DateTime(2000, 1, 1);
        private static string file;
        private static Dictionary<int, Table> tables;
        private static readonly Dictionary<int, object> handles = new Dictionary<int, object>();
        private static int nextHandle = 1;

        private static ADKERROR rc(int code)
        {
            return new ADKERROR { lRc = code };
        }

        private static int[] numbers(XAttribute a)
        {
            return a == null ? null : a.Value.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        }

        private static object readValue(XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "d": return double.Parse(e.Value, inv);
                case "b": return e.Value == "1";
                case "t": return dateToDay(e.Value);
                case "rows": return e.Elements("r").Select(readRecord).ToList();
                default: return e.Value;
            }
        }

        private static Dictionary<int, object> readRecord(XElement r)
        {
            return r.Elements().ToDictionary(e => int.Parse(e.Attribute("n").Value), readValue);
        }

        private static XElement writeRecord(Dictionary<int, object> record)
        {
            return new XElement("r", record.OrderBy(f => f.Key).Select(f =>
            {
                object v = f.Value;
                if (v is double) return new XElement("d", new XAttribute("n", f.Key), ((double)v).ToString("R", inv));
                if (v is bool) return new XElement("b", new XAttribute("n", f.Key), (bool)v ? "1" : "0");
                if (v is int) return new XElement("t", new XAttribute("n", f.Key), dayToDate((int)v));
                if (v is List<Dictionary<int, object>>)
                    return new XElement("rows", new XAttribute("n", f.Key), ((List<Dictionary<int, object>>)v).Select(writeRecord));
                return new XElement("s", new XAttribute("n", f.Key), v);
            }));
        }

        private static void save()
        {
            XElement root = new XElement("company", tables.Values.Select(t =>
            {
                XElement e = new XElement(t.declaration);
                e.Add(t.records.Select(writeRecord));
                return e;
            }));
            root.Save(file);
        }

        // Day numbers are counted as the Julian day number: 2000-01-01 is day 2451545.
        private static int dayOf(DateTime d)
        {
            return 2451545 + (int)(d.Date - day2451545).TotalDays;
        }

        private static int dateToDay(string s)
        {
            s = (s ?? "").Trim();
            return dayOf(DateTime.ParseExact(s.Length > 10 ? s.Substring(0, 10) : s, "yyyy-MM-dd", inv));
        }

        private static string dayToDate(int day)
        {
            return day <= 0 ? "" : day2451545.AddDays(day - 2451545).ToString("yyyy-MM-dd", inv);
        }

        private static string cut(string s, int length)
        {
            return s.Length > length ? s.Substring(0, Math.Max(length, 0)) : s;
        }

        private static bool same(object a, object b)
        {
            if (a is double && b is double) return (double)a == (double)b;
            return Convert.ToString(a, inv) == Convert.ToString(b, inv);
        }

        private static int add(object o)
        {
            handles[nextHandle] = o;
            return nextHandle++;
        }

        // Runs an ADK call on an open company and a valid buffer.
        private static ADKERROR call(int pData, Func<Buffer, Table, int> body)
        {
            lock (sync)
            {
                if (tables == null) return rc(ADKErrors.ADK_E_NOT_OPEN);
                object o;
                if (!handles.TryGetValue(pData, out o) || !(o is Buffer)) return rc(ADKErrors.ADK_E_HANDLE);
                Buffer b = (Buffer)o;
                Table t;
                tables.TryGetValue(b.table, out t);
                return rc(body(b, t));
            }
        }

        private static ADKERROR setValue(int pData, int field, object value)
        {
            return call(pData, (b, t) =>
            {
                if (t != null && t.fields != null && !t.fields.Contains(field)) return ADKErrors.ADK_WARN_OBJ_NOT_FOUND;
                b.data[field] = value;
                b.set.Add(field);
                return ADKErrors.ADK_R_OK;
            });
        }

        private static object getValue(int pData, int field, ref ADKERROR error)
        {
            object value = null;
            error = call(pData, (b, t) =>
            {
                b.data.TryGetValue(field, out value);
                return ADKErrors.ADK_R_OK;
            });
            return value;
        }

        private static void place(Buffer b, Dictionary<int, object> record)
        {
            b.placed = record;
            b.data = new Dictionary<int, object>(record);
            b.set.Clear();
        }

        private static void stamp(Table t, Dictionary<int, object> record)
        {
            if (t.timestamp >= 0) record[t.timestamp] = dayOf(DateTime.Today);
        }

        /// <summary>
        /// This stub ignores sysPath and loads only company.xml from the company folder. ADK's
        /// AdkOpen also uses the system path of the Visma Administration installation.
        /// </summary>
        public static ADKERROR AdkOpen(ref string sysPath, ref string ftgPath)
        {
            lock (sync)
            {
                try
                {
                    string path = Path.Combine(ftgPath, DATA_FILE);
                    Dictionary<int, Table> loaded = new Dictionary<int, Table>();
                    foreach (XElement e in XElement.Load(path).Elements("table"))
                    {
                        Table t = new Table { declaration = new XElement(e.Name, e.Attributes()) };
                        t.key = e.Attribute("key") == null ? -1 : int.Parse(e.Attribute("key").Value);
                        t.numbered = (string)e.Attribute("numbered") == "1";
                        t.timestamp = e.Attribute("timestamp") == null ? -1 : int.Parse(e.Attribute("timestamp").Value);
                        t.unique = numbers(e.Attribute("unique"));
                        t.fields = numbers(e.Attribute("fields"));
                        foreach (string d in ((string)e.Attribute("defaults") ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                            t.defaults[int.Parse(d.Split(':')[0])] = double.Parse(d.Split(':')[1], inv);
                        t.records = e.Elements("r").Select(readRecord).ToList();
                        loaded[int.Parse(e.Attribute("id").Value)] = t;
                    }
                    file = path;
                    tables = loaded;
                    return rc(ADKErrors.ADK_R_OK);
                }
                catch (Exception)
                {
                    return rc(ADKErrors.ADK_E_OPEN);
                }
            }
        }

        public static ADKERROR AdkClose()
        {
            lock (sync)
            {
                tables = null;
                file = null;
                handles.Clear();
                return rc(ADKErrors.ADK_R_OK);
            }
        }

        public static ADKERROR AdkGetErrorText(ref ADKERROR error, int errorType, ref string text, int length)
        {
            string s;
            switch (error.lRc)
            {
                case ADKErrors.ADK_R_OK: s = "Inget fel."; break;
                case ADKErrors.ADK_E_OPEN: s = "Företaget kunde inte öppnas: företagsmappen saknar läsbar datafil (" + DATA_FILE + ")."; break;
                case ADKErrors.ADK_E_NOT_OPEN: s = "Inget företag är öppnat."; break;
                case ADKErrors.ADK_E_HANDLE: s = "Ogiltig datapekare."; break;
                case ADKErrors.ADK_E_DATE: s = "Ogiltigt datum."; break;
                case ADKErrors.ADK_E_TABLE: s = "Tabellen finns inte i företaget."; break;
                case ADKErrors.ADK_E_NOT_FOUND: s = "Posten hittades inte."; break;
                case ADKErrors.ADK_E_NOT_UNIQUE: s = "Posten finns redan, värdet måste vara unikt."; break;
                case ADKErrors.ADK_WARN_OBJ_NOT_FOUND: s = "Fältet finns inte i tabellen."; break;
                default: s = "Okänt fel (felkod " + error.lRc + ")."; break;
            }
            text = cut(s, length);
            return rc(ADKErrors.ADK_R_OK);
        }

        public static int AdkCreateData(int structType)
        {
            lock (sync)
            {
                return add(new Buffer { table = structType });
            }
        }

        public static int AdkCreateDataRow(int structType, int rows)
        {
            lock (sync)
            {
                RowSet set = new RowSet();
                for (int i = 0; i < rows; i++) set.rows.Add(add(new Buffer { table = structType }));
                return add(set);
            }
        }

        public static int AdkGetDataRow(int pRows, int index)
        {
            lock (sync)
            {
                object o;
                RowSet set = handles.TryGetValue(pRows, out o) ? o as RowSet : null;
                return set != null && index >= 0 && index < set.rows.Count ? set.rows[index] : 0;
            }
        }

        public static ADKERROR AdkSetData(int pData, int field, int pRows)
        {
            lock (sync)
            {
                object o;
                RowSet set = handles.TryGetValue(pRows, out o) ? o as RowSet : null;
                if (set == null) return rc(ADKErrors.ADK_E_HANDLE);
                return setValue(pData, field, set.rows.Select(r => new Dictionary<int, object>(((Buffer)handles[r]).data)).ToList());
            }
        }

        public static ADKERROR AdkGetData(int pData, int field, int index, ref int pRow)
        {
            int row = 0;
            ADKERROR error = call(pData, (b, t) =>
            {
                object rows;
                b.data.TryGetValue(field, out rows);
                List<Dictionary<int, object>> list = rows as List<Dictionary<int, object>>;
                if (list == null || index < 0 || index >= list.Count) return ADKErrors.ADK_E_NOT_FOUND;
                row = add(new Buffer { table = -1, data = new Dictionary<int, object>(list[index]) });
                return ADKErrors.ADK_R_OK;
            });
            pRow = row;
            return error;
        }

        public static ADKERROR AdkDeleteStruct(int pData)
        {
            lock (sync)
            {
                object o;
                if (!handles.TryGetValue(pData, out o)) return rc(ADKErrors.ADK_E_HANDLE);
                if (o is RowSet) ((RowSet)o).rows.ForEach(r => handles.Remove(r));
                handles.Remove(pData);
                return rc(ADKErrors.ADK_R_OK);
            }
        }

        public static ADKERROR AdkSetStr(int pData, int field, ref string value)
        {
            return setValue(pData, field, value ?? "");
        }

        public static ADKERROR AdkGetStr(int pData, int field, ref string value, int length)
        {
            ADKERROR error = new ADKERROR();
            object v = getValue(pData, field, ref error);
            if (error.lRc == ADKErrors.ADK_R_OK)
                value = cut(v is int ? dayToDate((int)v) : v is bool ? ((bool)v ? "1" : "0") : Convert.ToString(v, inv) ?? "", length);
            return error;
        }

        public static ADKERROR AdkSetDouble(int pData, int field, double value)
        {
            return setValue(pData, field, value);
        }

        public static ADKERROR AdkGetDouble(int pData, int field, ref double value)
        {
            ADKERROR error = new ADKERROR();
            object v = getValue(pData, field, ref error);
            if (error.lRc == ADKErrors.ADK_R_OK)
            {
                double d;
                value = v is double ? (double)v : v is bool ? ((bool)v ? 1 : 0) : v is int ? (int)v
                    : v is string && double.TryParse((string)v, NumberStyles.Float, inv, out d) ? d : 0;
            }
            return error;
        }

        public static ADKERROR AdkSetBool(int pData, int field, int value)
        {
            return setValue(pData, field, value != 0);
        }

        public static ADKERROR AdkGetBool(int pData, int field, ref int value)
        {
            ADKERROR error = new ADKERROR();
            object v = getValue(pData, field, ref error);
            if (error.lRc == ADKErrors.ADK_R_OK)
                value = (v is bool && (bool)v) || (v is double && (double)v != 0) || (v is string && (string)v == "1") ? 1 : 0;
            return error;
        }

        public static ADKERROR AdkSetDate(int pData, int field, int value)
        {
            return setValue(pData, field, value);
        }

        public static ADKERROR AdkGetDate(int pData, int field, ref int value)
        {
            ADKERROR error = new ADKERROR();
            object v = getValue(pData, field, ref error);
            if (error.lRc == ADKErrors.ADK_R_OK) value = v is int ? (int)v : 0;
            return error;
        }

        public static ADKERROR AdkFirst(int pData)
        {
            return call(pData, (b, t) =>
            {
                if (t == null) return ADKErrors.ADK_E_TABLE;
                if (t.records.Count == 0) return ADKErrors.ADK_E_NOT_FOUND;
                place(b, t.records[0]);
                return ADKErrors.ADK_R_OK;
            });
        }

        public static ADKERROR AdkNext(int pData)
        {
            return call(pData, (b, t) =>
            {
                if (t == null) return ADKErrors.ADK_E_TABLE;
                int i = b.placed == null ? -1 : t.records.IndexOf(b.placed);
                if (i < 0 || i + 1 >= t.records.Count) return ADKErrors.ADK_E_NOT_FOUND;
                place(b, t.records[i + 1]);
                return ADKErrors.ADK_R_OK;
            });
        }

        // Places the buffer on the first record that holds every field set on the buffer
        // (a date set on the buffer matches that day or later).
        public static ADKERROR AdkFind(int pData)
        {
            return call(pData, (b, t) =>
            {
                if (t == null) return ADKErrors.ADK_E_TABLE;
                foreach (Dictionary<int, object> record in t.records)
                {
                    bool match = b.set.All(f =>
                    {
                        object v;
                        record.TryGetValue(f, out v);
                        return b.data[f] is int ? v is int && (int)v >= (int)b.data[f] : same(v ?? "", b.data[f]);
                    });
                    if (match)
                    {
                        place(b, record);
                        return ADKErrors.ADK_R_OK;
                    }
                }
                return ADKErrors.ADK_E_NOT_FOUND;
            });
        }

        public static ADKERROR AdkFind2(int pData, int key)
        {
            return AdkFind(pData);
        }

        public static ADKERROR AdkAdd(int pData)
        {
            return call(pData, (b, t) =>
            {
                if (t == null) return ADKErrors.ADK_E_TABLE;
                Dictionary<int, object> record = new Dictionary<int, object>(b.data);
                foreach (KeyValuePair<int, object> d in t.defaults)
                    if (!record.ContainsKey(d.Key)) record[d.Key] = d.Value;
                if (t.key >= 0)
                {
                    object k;
                    record.TryGetValue(t.key, out k);
                    if (t.numbered && (k == null || same(k, 0.0) || same(k, "")))
                        record[t.key] = t.records.Select(r => r.ContainsKey(t.key) && r[t.key] is double ? (double)r[t.key] : 0).DefaultIfEmpty(0).Max() + 1;
                    else if (t.records.Any(r => r.ContainsKey(t.key) && same(r[t.key], k ?? "")))
                        return ADKErrors.ADK_E_NOT_UNIQUE;
                }
                if (t.unique != null && t.unique.All(record.ContainsKey)
                    && t.records.Any(r => t.unique.All(f => r.ContainsKey(f) && same(r[f], record[f]))))
                    return ADKErrors.ADK_E_NOT_UNIQUE;
                stamp(t, record);
                t.records.Add(record);
                save();
                place(b, record);
                return ADKErrors.ADK_R_OK;
            });
        }

        // Writes the buffer's set fields into the record it is placed on, else into the record with the same key.
        public static ADKERROR AdkUpdate(int pData)
        {
            return call(pData, (b, t) =>
            {
                if (t == null) return ADKErrors.ADK_E_TABLE;
                Dictionary<int, object> record = b.placed != null && t.records.Contains(b.placed) ? b.placed
                    : t.key >= 0 && b.data.ContainsKey(t.key) ? t.records.FirstOrDefault(r => r.ContainsKey(t.key) && same(r[t.key], b.data[t.key])) : null;
                if (record == null) return ADKErrors.ADK_E_NOT_FOUND;
                foreach (int f in b.set) record[f] = b.data[f];
                stamp(t, record);
                save();
                place(b, record);
                return ADKErrors.ADK_R_OK;
            });
        }

        /// <summary>
        /// This stub ignores the sort order, so AdkFirst, AdkNext and AdkFind always walk records
        /// in the order they sit in the data file. In ADK, AdkSetSortOrder changes the order these
        /// calls use.
        /// </summary>
        public static ADKERROR AdkSetSortOrder(int pData, ADK_SORT_ORDER sortOrder)
        {
            return call(pData, (b, t) => ADKErrors.ADK_R_OK);
        }

        public static ADKERROR AdkGetTimestampField(int pData, ref int field)
        {
            int f = -1;
            ADKERROR error = call(pData, (b, t) =>
            {
                if (t == null || t.timestamp < 0) return ADKErrors.ADK_WARN_OBJ_NOT_FOUND;
                f = t.timestamp;
                return ADKErrors.ADK_R_OK;
            });
            if (error.lRc == ADKErrors.ADK_R_OK) field = f;
            return error;
        }

        public static ADKERROR AdkDateToLong(ref string date, ref int value)
        {
            try
            {
                value = dateToDay(date);
                return rc(ADKErrors.ADK_R_OK);
            }
            catch (FormatException)
            {
                return rc(ADKErrors.ADK_E_DATE);
            }
        }

        public static ADKERROR AdkDateTimeToLong(ref string dateTime, ref int value)
        {
            return AdkDateToLong(ref dateTime, ref value);
        }

        public static ADKERROR AdkLongToDate(int value, ref string date, int length)
        {
            date = cut(dayToDate(value), length);
            return rc(ADKErrors.ADK_R_OK);
        }
    }
}
