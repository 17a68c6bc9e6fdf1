// Stand-in for the Cymevel web service, which can't be had here. It serves the calls SelriVia makes,
// answering from one data file (data.xml: users, their companies with the company settings, and each
// company's Cymevel data in the elements SelriVia reads). It works on that data in memory and after each
// change writes the whole state to a file outside the tracked tree.
//   dotnet CymevelServer.dll [--data <file>] [--state <file>] [--certs <folder>]
// It listens on https://localhost/ (port 443) with the certificate scripts/setup.sh makes in /etc/selrivia.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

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
        answer = path switch
        {
            "Login" => db.Elements("user").Where(u => (string)u.Element("username") == Letters(Query("username")) && (string)u.Element("password") == Letters(Query("password")))
                .Select(u => new XElement("user", Copy(u, "id", "idExternal", "name", "email").Elements(), new XElement("password", Hash(u)))).FirstOrDefault() ?? new XElement("user"),
            _ when user == null => 403,
            "GetCompany" => company == null ? new XElement("company") : Copy(company, "id", "name", "registrationNumber", "companysettingList"),
            _ => 404,
        };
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
