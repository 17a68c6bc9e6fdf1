// Stand-in for the Cymevel web service, which can't be had here. It serves the calls SelriVia makes,
// answering from one data file (data.xml: users, their companies with the company settings, and each
// company's Cymevel data in the elements SelriVia reads). It works on that data in memory and after each
// change writes the whole state to a file outside the tracked tree.
//   dotnet CymevelServer.dll [--data <file>] [--state <file>] [--certs <folder>]
// It listens on https://localhost/ (port 443) with the certificate scripts/setup.sh makes in /etc/selrivia.
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
string dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.xml");
string stateFile = builder.Configuration["state"] ?? Path.Combine(Path.GetTempPath(), "cymevel-state.xml");
string certs = builder.Configuration["certs"] ?? "/etc/selrivia";
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(443, listen => listen.UseHttps(
    X509Certificate2.CreateFromPemFile(Path.Combine(certs, "localhost.crt"), Path.Combine(certs, "localhost.key")))));
var app = builder.Build();

XElement db = XElement.Load(dataFile);
object sync = new object();
// MainForm.getReplacedCred sends å, ä, ö, Å, Ä, Ö in user names and passwords as these tokens.
var letters = new Dictionary<string, string>
{
    ["aaCTGM74xNTCpbBuDNuFY7k4fbb4MdQ929"] = "å", ["aeEzqyDuNWMvIbsWDD4revBIxvkLKlq675"] = "ä",
    ["oe4f3kGBZXaPUEC6jJJglkGT6m9jkP5375"] = "ö", ["AARaf2c4rnbk6N6eCbXtWb9QSbqg7y3507"] = "Å",
    ["AEYG4UtpFn4FjOdZaJxKDRW6fSKE6Ea855"] = "Ä", ["OEt6ziFEsw85VOK3rXM42u3QNnIvZLY727"] = "Ö",
};

string Letters(string value) => letters.Aggregate(value ?? "", (v, l) => v.Replace(l.Key, l.Value));
string Hash(XElement user) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes((string)user.Element("password")))).ToLowerInvariant();
XElement Copy(XElement e, params string[] names) => new XElement(e.Name, names.Select(n => e.Element(n)).Where(c => c != null));
void Save() => db.Save(stateFile);
string[] dateNames = { "invoiceDate", "dueDate", "paymentDate", "cTime" };
string[] marks = { "exported", "paid", "paidDate", "restAmount" };
// An element as SelriVia reads it: without the server's marks, dates as Unix time in milliseconds (noon UTC).
XElement Out(XElement e)
{
    XElement copy = new XElement(e);
    copy.Elements().Where(c => marks.Contains(c.Name.LocalName)).Remove();
    foreach (XElement date in copy.Descendants().Where(c => dateNames.Contains(c.Name.LocalName) && c.Value.Length == 10))
        date.Value = DateTimeOffset.ParseExact(date.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).AddHours(12).ToUnixTimeMilliseconds().ToString();
    return copy;
}
bool Marked(XElement e, string mark) => (string)e.Element(mark) == "1";
string[] List(string value, char separator) => (value ?? "").Split(separator, StringSplitOptions.RemoveEmptyEntries);
XElement FromJson(string name, JsonNode json, params string[] fields) => new XElement(name, fields.Select(f => new XElement(f, json?[f]?.ToString() ?? "")));
// The country ids of ExportCustomerUpdater.getCountryId; the others are left to Visma's default, SE.
var countryCodes = new Dictionary<string, string> { ["1045"] = "DK", ["1046"] = "FI", ["1047"] = "NO", ["1049"] = "DE" };

app.Run(async context =>
{
    var query = context.Request.Query;
    string Query(string key) => query[key].FirstOrDefault();
    string body = await new StreamReader(context.Request.Body).ReadToEndAsync();
    object answer;
    lock (sync)
    {
        XElement user = db.Elements("user").FirstOrDefault(u => (string)u.Element("idExternal") == Query("uid") && Hash(u)[..7] == Query("cert"));
        XElement company = user?.Parent.Elements("company").FirstOrDefault(c => (string)c.Attribute("user") == (string)user.Element("id")
            && (Query("company") != null ? (string)c.Element("id") == Query("company") : (string)c.Element("registrationNumber") == Query("registrationNumber")));
        string path = context.Request.Path.Value.Trim('/');
        Dictionary<string, Microsoft.Extensions.Primitives.StringValues> form = QueryHelpers.ParseQuery(body);
        string Form(string key) => form.TryGetValue(key, out var value) ? value.ToString() : null;
        bool InPeriod(XElement e, string date) => string.CompareOrdinal((string)e.Element(date) ?? "", Query("fromDate")) >= 0
            && string.CompareOrdinal((string)e.Element(date) ?? "", Query("toDate")) <= 0;
        // The company's documents of this kind in the period that are not yet exported, followed by their rows.
        IEnumerable<XElement> Documents(string kind)
        {
            var documents = company.Elements(kind).Where(d => !Marked(d, "exported") && InPeriod(d, "invoiceDate")).ToList();
            var ids = documents.Select(d => (string)d.Element("id")).ToHashSet();
            return documents.Concat(company.Elements(kind + "row").Where(r => ids.Contains((string)r.Element(kind)))).Select(Out);
        }
        XElement Document(string kind, string id) => company.Elements(kind).FirstOrDefault(d => (string)d.Element("id") == id);
        answer = path switch
        {
            "Login" => db.Elements("user").Where(u => (string)u.Element("username") == Letters(Form("username")) && (string)u.Element("password") == Letters(Form("password")))
                .Select(u => new XElement("user", Copy(u, "id", "idExternal", "name", "email").Elements(), new XElement("password", Hash(u)))).FirstOrDefault() ?? new XElement("user"),
            _ when user == null => 403,
            "GetCompany" => company == null ? new XElement("company") : Copy(company, "id", "name", "registrationNumber", "companysettingList"),
            _ when company == null => 403,
            "business/GetVismaExport" => new XElement("vismaExport", db.Element("version"),
                Copy(company, "inputVatAccount", "outputVatAccount", "inputForeignPaymentAccount", "outputForeignPaymentAccount").Elements(),
                company.Elements("customer").Select(Out), company.Elements("project").Select(Out),
                Query("exportCustomerInvoices") == "1" ? Documents("invoice") : null,
                Query("exportVendorInvoices") == "1" ? company.Elements("vendor").Select(Out).Concat(Documents("vendorinvoice")) : null,
                new XElement("unpaidInvoices", string.Join(";", company.Elements("invoice").Where(i => Marked(i, "exported") && !Marked(i, "paid")).Select(i => (string)i.Element("number"))))),
            "business/UpdateVismaExport" => UpdateVismaExport(),
            "business/GetVismaExportInvoicepayments" => new XElement("vismaExport", db.Element("version"),
                company.Elements("invoice").Where(i => InPeriod(i, "paymentDate")).Select(Out)),
            "business/UpdateVismaVendorinvoice" => UpdateVismaVendorinvoice(),
            "business/UpdateVismaAccounts" => UpdateVismaAccounts(),
            "api/business/customer/list" => JsonSerializer.Serialize(new { customerList = company.Elements("customer")
                .Select(c => new { id = (int)c.Element("id"), reference = (string)c.Element("reference") }) }),
            "api/business/customer/update" => Add("customer", AddCustomer(JsonNode.Parse(body))),
            "api/business/vendor/list" => JsonSerializer.Serialize(new { vendorList = company.Elements("vendor")
                .Select(v => new { id = (int)v.Element("id"), bankgiro = (string)v.Element("bankgiro"), plusgiro = (string)v.Element("plusgiro") }) }),
            "api/business/vendor/update" => Add("vendor", FromJson("vendor", JsonNode.Parse(body), "number", "name", "registrationNumber", "bankgiro", "plusgiro",
                "address", "zip", "city", "country", "phone0", "phone1", "email", "note", "paymentTerms")),
            _ => 404,
        };

        // Marks the invoices exported (supplier invoices with their voucher number), and paid where Visma shows them paid:
        // "number[:date]" items, or part payments "number:date:key:rest amount", paid when nothing rests.
        object UpdateVismaExport()
        {
            foreach (string id in List(Form("exportedInvoiceIds"), ';'))
                Document("invoice", id)?.SetElementValue("exported", "1");
            foreach (string[] pair in List(Form("exportedVendorinvoiceIds"), ';').Select(p => p.Split(':')))
            {
                XElement vendorinvoice = Document("vendorinvoice", pair[0]);
                vendorinvoice?.SetElementValue("exported", "1");
                vendorinvoice?.SetElementValue("bookkeepingId", pair[1]);
            }
            foreach (string[] payment in List(Form("paidInvoiceIds"), ';').Select(p => p.Split(':')))
            {
                XElement invoice = company.Elements("invoice").FirstOrDefault(i => (string)i.Element("number") == payment[0]);
                if (invoice == null) continue;
                if (payment.Length > 1) invoice.SetElementValue("paidDate", payment[1]);
                if (payment.Length > 3) invoice.SetElementValue("restAmount", payment[3]);
                if (payment.Length < 4 || double.Parse(payment[3].Replace(',', '.'), CultureInfo.InvariantCulture) == 0)
                    invoice.SetElementValue("paid", "1");
            }
            Save();
            return new XElement("response", 1);
        }

        // Stores a supplier invoice of Visma's for Cymevel's projects; refused when a row names a project Cymevel doesn't know.
        object UpdateVismaVendorinvoice()
        {
            var rows = Enumerable.Range(0, form.Count).TakeWhile(i => form.ContainsKey("row" + i + "Name")).Select(i => new XElement("row",
                new[] { "AccountNumber", "ProjectNumber", "Name", "Price" }.Select(f => new XElement(f, Form("row" + i + f))))).ToList();
            if (!rows.All(r => r.Element("ProjectNumber").Value == "" || company.Elements("project").Any(p => p.Element("number").Value.TrimStart('0') == r.Element("ProjectNumber").Value.TrimStart('0'))))
                return new XElement("response", 0);
            company.Add(new XElement("vismaVendorinvoice", new[] { "vendorNumber", "vendorName", "vendorBankgiro", "vendorPlusgiro", "credit", "invoiceNumber",
                "invoiceDate", "dueDate", "vatPrice", "price", "ocrNumber", "bookkeepingId" }.Select(f => new XElement(f, Form(f))), rows));
            Save();
            return new XElement("response", 1);
        }

        // The chart of accounts as "number:::name;;;number:::name".
        object UpdateVismaAccounts()
        {
            company.Element("accountList")?.Remove();
            company.Add(new XElement("accountList", body.Split(";;;", StringSplitOptions.RemoveEmptyEntries).Select(a => a.Split(":::"))
                .Select(a => new XElement("account", new XElement("number", a[0].Trim()), new XElement("name", a.Length > 1 ? a[1].Trim() : "")))));
            Save();
            return new XElement("response", 1);
        }

        XElement AddCustomer(JsonNode customer)
        {
            XElement address = FromJson("address", customer?["invoiceAddressObject"], "address", "zip", "city", "country");
            return new XElement("customer", FromJson("customer", customer, "reference", "name", "registrationNumber", "type").Elements(), address.Elements(),
                new XElement("countryCode", countryCodes.GetValueOrDefault(address.Element("country").Value, "")),
                FromJson("customer", customer, "phone0", "phone1", "email", "vatNumber", "note", "paymentTerms", "insightCode").Elements(),
                new XElement("contactList", (customer?["contactList"] as JsonArray ?? new JsonArray()).Select(c => FromJson("customercontact", c, "firstName", "lastName"))));
        }

        // Adds a customer or supplier with a new id.
        string Add(string kind, XElement added)
        {
            int id = company.Elements(kind).Select(e => (int)e.Element("id")).DefaultIfEmpty(0).Max() + 1;
            added.AddFirst(new XElement("id", id));
            company.Add(added);
            Save();
            return JsonSerializer.Serialize(new { id });
        }
    }
    if (answer is int status)
    {
        context.Response.StatusCode = status;
        return;
    }
    context.Response.ContentType = answer is XElement ? "text/xml; charset=utf-8" : "application/json; charset=utf-8";
    await context.Response.WriteAsync(answer is XElement xml ? "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + xml.ToString(SaveOptions.DisableFormatting) : answer.ToString());
});

Save();
await app.StartAsync();
Console.WriteLine("Cymevel server stand-in listening on https://localhost/ (state: " + stateFile + ")");
await app.WaitForShutdownAsync();
