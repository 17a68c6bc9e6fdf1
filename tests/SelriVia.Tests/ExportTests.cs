using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SelriVia.Tests
{
    // "Exportera leverantörsfakturor" for November 2026, twice.
    public class ExportTests : IClassFixture<ExportTests.Exported>
    {
        /// <summary>
        /// Runs both exports once for the whole class; every test reads these results.
        /// </summary>
        public class Exported
        {
            public readonly string Status, Messages, MessagesAgain;
            public readonly XElement Visma, Cymevel, CymevelAgain;
            public readonly int Open;

            public Exported()
            {
                // The app is disposed first, so the server outlives the program.
                using (Server server = new Server())
                using (App app = App.Fresh())
                {
                    app.LogIn();
                    Status = app.Transfer("exportVendorinvoices");
                    Messages = app.Messages;
                    Visma = SelriVia.Tests.Visma.Load(app.Company);
                    Cymevel = server.Company;
                    // Read between the exports, so it shows the state after the first only.
                    Open = SelriVia.Tests.Visma.Open(8);
                    // The second run's status is not kept; only its messages and the server state
                    // are.
                    app.Transfer("exportVendorinvoices");
                    MessagesAgain = app.Messages;
                    CymevelAgain = server.Company;
                }
            }
        }

        readonly Exported exported;

        public ExportTests(Exported exported)
        {
            this.exported = exported;
        }

        static List<string> Received(XElement cymevel)
        {
            return cymevel.Elements("vismaVendorinvoice").Select(v => (string)v.Element("bookkeepingId")).ToList();
        }

        [Fact]
        public void TheExportSendsTheSupplierInvoicesOnCymevelsProjectsAndMarksThemInVisma()
        {
            Assert.Equal("Överföring klar!", exported.Status);
            Assert.Contains("Leverantörsfaktura 1 överförd till Cymevel.", exported.Messages);
            XElement invoice = exported.Cymevel.Elements("vismaVendorinvoice").Single();
            // 6250 less 1250 VAT is 5000, the one row's price.
            Assert.Equal(new[] { "L1", "B-2001", "2026-11-05", "2026-12-05", "6250", "1250", "7766554433", "0" },
                new[] { "vendorNumber", "invoiceNumber", "invoiceDate", "dueDate", "price", "vatPrice", "ocrNumber", "credit" }.Select(f => (string)invoice.Element(f)));
            // Row fields in the order the server stores them: account, project, name, price.
            Assert.Equal(new[] { "4010 0000100 Takpannor 5000" }, invoice.Elements("row").Select(r => string.Join(" ", r.Elements().Select(e => e.Value))));
            Assert.Equal("Inläst till Cymevel", Visma.Field(Visma.Record(exported.Visma, 8, 0, "1"), 24));
            Assert.Equal(0, exported.Open);
        }

        // Without Cymevel the export stops at the first invoice to send, says so and releases what it read in Visma.
        [Fact]
        public void AnExportThatCannotReachCymevelIsNotReportedAsDone()
        {
            using (App app = App.Fresh())
            {
                // The server stops after login, so the transfer finds no Cymevel.
                using (new Server())
                {
                    app.LogIn();
                    App.WaitFor(() => app.Enabled("exportVendorinvoices"));
                }
                app.Transfer("exportVendorinvoices");
                Assert.Contains("Fel i hämtning: ", app.Messages);
                Assert.DoesNotContain("Leverantörsfakturor exporterade till Cymevel!", app.Messages);
                Assert.Equal(0, Visma.Open(8));
            }
        }

        [Fact]
        public void OnlyUnpaidUnmarkedInvoicesOfThePeriodWithARowOnAProjectFromCymevelAreSent()
        {
            Assert.Equal(new[] { "1" }, Received(exported.Cymevel));
            foreach (string notSent in new[] { "2", "3", "4", "5" })
            {
                Assert.DoesNotContain("Leverantörsfaktura " + notSent + " ", exported.Messages);
            }
        }

        [Fact]
        public void AnInvoiceCymevelRefusesIsLoggedAndStaysUnmarked()
        {
            Assert.Contains("FEL: Leverantörsfaktura 6 gick inte att föra över till Cymevel.", exported.Messages);
            // Refused invoices stay unmarked, so the second export tries invoice 6 again.
            Assert.Null(Visma.Field(Visma.Record(exported.Visma, 8, 0, "6"), 24));
        }

        [Fact]
        public void TheNextExportDoesNotSendTheMarkedInvoicesAgain()
        {
            // Still one invoice: the marked invoice 1 was not sent again.
            Assert.Equal(new[] { "1" }, Received(exported.CymevelAgain));
            Assert.DoesNotContain("Leverantörsfaktura 1 överförd", exported.MessagesAgain);
            Assert.Contains("FEL: Leverantörsfaktura 6 gick inte att föra över till Cymevel.", exported.MessagesAgain);
        }
    }
}
