/*
 * Runs one fetch that marks invoices printed and then a second plain fetch, both inside a shared
 * class fixture, so the test methods only inspect what the fixture captured. xUnit builds Fetched
 * once for the class, and the server and app exist only inside its constructor. The status texts,
 * messages, the company after each run, the server state and the open-handle counts are copied
 * into readonly fields before disposal. Invoice, SupplierInvoice and Mark look up records in those
 * copies by a key field, so no test can change what another test reads.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SelriVia.Tests
{
    // "Hämta" for November 2026 with customer and supplier invoices, marking invoices printed; then again.
    public class FetchTests : IClassFixture<FetchTests.Fetched>
    {
        public class Fetched
        {
            /// <summary>
            /// Status and Messages come from the first run and the Again fields from the second;
            /// Visma is loaded between the two runs, so nothing the second run writes appears in
            /// it.
            /// </summary>
            public readonly string Status, Messages, StatusAgain, MessagesAgain;
            public readonly XElement Visma, VismaAgain, Cymevel;
            public readonly int[] Open;

            public Fetched()
            {
                // Cymevel may send whole amounts with decimals.
                using (Server server = new Server(data => data.Replace("<price>1500</price><contactString>", "<price>1500.00</price><contactString>")))
                using (App app = App.Fresh())
                {
                    app.LogIn();
                    Status = app.Transfer("SyncButton", markPrinted: true);
                    Messages = app.Messages;
                    Visma = SelriVia.Tests.Visma.Load(app.Company);
                    Cymevel = server.Company;
                    // Taken right after the first run and before the second could create data
                    // structures of its own: the first value counts table 102 and the second table
                    // 83.
                    Open = new[] { SelriVia.Tests.Visma.Open(102), SelriVia.Tests.Visma.Open(83) };
                    // The second run does not mark printed; its results feed
                    // FetchingAgainExportsNothingTwice.
                    StatusAgain = app.Transfer("SyncButton");
                    MessagesAgain = app.Messages;
                    VismaAgain = SelriVia.Tests.Visma.Load(app.Company);
                }
            }
        }

        readonly Fetched fetched;

        public FetchTests(Fetched fetched)
        {
            this.fetched = fetched;
        }

        XElement Invoice(string number)
        {
            // Customer invoices are in table 100, keyed by field 0; the result is null when the
            // number is absent, as the test for 1008 relies on.
            return Visma.Record(fetched.Visma, 100, 0, number);
        }

        XElement SupplierInvoice(string supplierInvoiceNumber)
        {
            // Found by the supplier's own invoice number in field 6, not by the voucher number in
            // field 0.
            return Visma.Record(fetched.Visma, 8, 6, supplierInvoiceNumber);
        }

        string Mark(string kind, string id, string mark)
        {
            // First throws on an unknown id, while a missing mark element yields null, which the
            // tests read as "not marked".
            return (string)fetched.Cymevel.Elements(kind).First(e => (string)e.Element("id") == id).Element(mark);
        }

        [Fact]
        public void TheFetchBringsCymevelsCustomersProjectsSuppliersAndInvoicesIntoVisma()
        {
            Assert.Equal("Överföring klar!", fetched.Status);
            foreach (string message in new[] { "Kund inlagd: K5 - Maria Nilsson", "Projekt inlagt: 0000101 - Städning Storgatan 5",
                "Kundfaktura inlagd: 1005 - Fastighets AB Eken", "Kundfaktura inlagd: 1006 - Maria Nilsson", "Kundfaktura inlagd: 1007 - Fastighets AB Eken",
                "Leverantör inlagd: L5 - Plåt & Tak AB", "Leverantörsfaktura inlagd: 7 - Plåt & Tak AB", "Återrapportering till Cymevel klart!" })
            {
                Assert.Contains(message, fetched.Messages);
            }
            Assert.NotNull(Visma.Record(fetched.Visma, 0, 0, "K5"));
            Assert.Equal("502", Visma.Field(Visma.Record(fetched.Visma, 35, 0, "0000101"), 2));
            Assert.Equal("L5", Visma.Field(SupplierInvoice("PT-778"), 1));
            // Rows prints each row under rows field 36 as "field=value" pairs, so a one-element
            // list means the invoice got exactly one such row.
            Assert.Equal(new[] { "10=10000 11=4010 12=20 13=0000100" }, Visma.Rows(SupplierInvoice("PT-778"), 36, 10, 11, 12, 13));
            Assert.Null(Invoice("1008"));
        }

        [Fact]
        public void CymevelRecordsWhatWasExportedWithTheVoucherNumbersOfSupplierInvoices()
        {
            // Invoices 11 to 14 carry exported = 1 and 15 has no mark; the vendor invoices map to
            // bookkeeping ids, and vendor invoice 24 gets no export mark.
            Assert.True(new[] { "11", "12", "13", "14" }.All(id => Mark("invoice", id, "exported") == "1"));
            Assert.Null(Mark("invoice", "15", "exported"));
            Assert.Equal(new[] { "7", "8", "1", "9" }, new[] { "21", "22", "23", "25" }.Select(id => Mark("vendorinvoice", id, "bookkeepingId")));
            Assert.Null(Mark("vendorinvoice", "24", "exported"));
        }

        [Fact]
        public void InvoicesThatVismaAlreadyHoldsAreReportedBackAsExported()
        {
            Assert.Contains("Kundfaktura 1004 är redan inlagd. Återrapporterar detta till Cymevel.", fetched.Messages);
            Assert.Contains("Leverantörsfaktura B-2001 från L1 - Byggmaterial AB är redan inlagd (Löpnr: 1). Återrapporterar detta till Cymevel.", fetched.Messages);
            // Single fails if B-2001 occurs more than once in table 8, so reporting it back must
            // not add a duplicate.
            Assert.Single(Visma.Table(fetched.Visma, 8), r => Visma.Field(r, 6) == "B-2001");
        }

        [Fact]
        public void RotAndRutInvoicesCarryTheirTaxReductionAndHouseworkTypes()
        {
            XElement rot = Invoice("1005"), rut = Invoice("1006");
            Assert.Equal(new[] { "1", "1", "1", "769600-1234", "1102" }, new[] { 14, 15, 16, 17, 18 }.Select(f => Visma.Field(rot, f)));
            // A row field that is absent and one that is empty both print as "105=", because Field
            // returns null for an absent field and null concatenates as nothing.
            Assert.Equal(new[] { "105=1 106=10 114=R01A", "105= 106= 114=R01M" }, Visma.Rows(rot, 19, 105, 106, 114));
            Assert.Equal("0", Visma.Field(rut, 16));
            Assert.Null(Visma.Field(rut, 17));
            Assert.Equal(new[] { "114=H14A" }, Visma.Rows(rut, 19, 114));
            XElement distribution = Visma.Record(fetched.Visma, 102, 0, "1005");
            Assert.Equal(new[] { "19700101-1234", "Per Persson", "1500" }, new[] { 1, 2, 3 }.Select(f => Visma.Field(distribution, f)));
            // The ROT distributions and the tax reduction types they were looked up in are released in Visma.
            Assert.Equal(new[] { 0, 0 }, fetched.Open);
        }

        [Fact]
        public void InvoiceRowsGetTheirVatCodeAccountsCostCentresAndUnitsWhichVismaAddsWhereMissing()
        {
            // The two rows differ in fields 111, 112 and 107, and tables 11, 25 and 24 must then
            // hold account 3231, cost centre 20 and unit "tim".
            Assert.Equal(new[] { "110=1 111=3001 112=10 107=tim", "110=1 111=3231 112=20 107=st" }, Visma.Rows(Invoice("1005"), 19, 110, 111, 112, 107));
            Assert.Equal(new[] { "110=2" }, Visma.Rows(Invoice("1007"), 19, 110));
            Assert.NotNull(Visma.Record(fetched.Visma, 11, 1, "3231"));
            Assert.NotNull(Visma.Record(fetched.Visma, 25, 0, "20"));
            Assert.Equal("Timme", Visma.Field(Visma.Record(fetched.Visma, 24, 0, "tim"), 3));
        }

        [Fact]
        public void CancelledInvoicesAreStoredCancelledAndFetchedInvoicesPrinted()
        {
            // Field 21 is 1 only on 1007; field 22 is 1 on the three fetched invoices and absent
            // on 1004, which the company held before the fetch.
            Assert.Equal("1", Visma.Field(Invoice("1007"), 21));
            Assert.Null(Visma.Field(Invoice("1005"), 21));
            Assert.True(new[] { "1005", "1006", "1007" }.All(n => Visma.Field(Invoice(n), 22) == "1"));
            Assert.Null(Visma.Field(Invoice("1004"), 22));
        }

        [Fact]
        public void ReversedVatAndForeignPaymentSupplierInvoicesGetTheirVatRows()
        {
            // A reversed-VAT invoice gets three rows under field 36: the cost row, then a negative
            // and a positive VAT row of the same 2000, which cancel each other out.
            Assert.Equal(new[] { "10=8000 11=4425 14=Inköpta tjänster i Sverige, omvänd skattskyldighet", "10=-2000 11=2614 14=Utg moms omv skattskyldighet varor och tjänster i Sverige",
                "10=2000 11=2647 14=Ing moms omv skattskyldighet varor och tjänster i Sverige" }, Visma.Rows(SupplierInvoice("B-2101"), 36, 10, 11, 14));
            // The same pattern with 1000, and field 37 of this invoice is 3.
            Assert.Equal(new[] { "10=4000 11=4010", "10=-1000 11=2615", "10=1000 11=2645" }, Visma.Rows(SupplierInvoice("PT-EU-9"), 36, 10, 11));
            Assert.Equal("3", Visma.Field(SupplierInvoice("PT-EU-9"), 37));
        }

        [Fact]
        public void FetchingAgainExportsNothingTwice()
        {
            Assert.Equal("Överföring klar!", fetched.StatusAgain);
            Assert.Contains("Inga kundfakturor fanns att hämta.", fetched.MessagesAgain);
            Assert.Contains("Inga Leverantörsfakturor fanns att hämta.", fetched.MessagesAgain);
            // Record counts of tables 100 and 8 are compared between the snapshot after the first
            // run and the one after the second.
            Assert.Equal(Visma.Table(fetched.Visma, 100).Count, Visma.Table(fetched.VismaAgain, 100).Count);
            Assert.Equal(Visma.Table(fetched.Visma, 8).Count, Visma.Table(fetched.VismaAgain, 8).Count);
        }
    }
}
