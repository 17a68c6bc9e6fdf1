/*
 * Drives the program's transfer buttons against a newly started server and a fresh company copy,
 * then checks the results in two places: the company tables, read back through the Visma helpers,
 * and the server's state, read through Server.Company. Each case opens its Server before its App,
 * so the nested using blocks dispose the App first and then stop the server. Paid reduces an
 * invoice in the server state to one "flag:date" string, so a set of invoices can be compared in
 * one assertion. The last case runs in a child process through Isolated.Run because it ends the
 * program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SelriVia.Tests
{
    public class FetchBranchTests
    {
        /// <summary>
        /// First throws if no invoice has this number. A missing paid or paidDate element casts to
        /// null and concatenates as nothing, so an invoice with neither yields ":" and one with
        /// only the flag yields "1:".
        /// </summary>
        static string Paid(Server server, string number)
        {
            XElement invoice = server.Company.Elements("invoice").First(i => (string)i.Element("number") == number);
            return (string)invoice.Element("paid") + ":" + (string)invoice.Element("paidDate");
        }

        [Fact]
        public void FetchingPaymentsAddsACustomerPaymentForEachInvoicePaidInThePeriodOnce()
        {
            using (new Server())
            using (App app = App.Fresh())
            {
                app.LogIn();
                Assert.Equal("Överföring klar!", app.Transfer("syncPaymentsButton"));
                Assert.Contains("Kundinbetalning inlagd för kundfaktura 1001 (10000 kr)", app.Messages);
                Assert.Contains("Kundinbetalning inlagd för kundfaktura 1002 (10000 kr)", app.Messages);
                Assert.Contains("Kundinbetalning inlagd för kundfaktura 1003 (-1250 kr)", app.Messages);
                // Each record of table 103 is reduced to fields 1, 2, 7 and 11 joined by spaces,
                // so both the order of the records and the field values must match; the negative
                // amount is stored like the positive ones.
                Assert.Equal(new[] { "1001 2026-11-20 10000 BG", "1002 2026-11-25 10000 BG", "1003 2026-11-26 -1250 BG" },
                    Visma.Table(Visma.Load(app.Company), 103).Select(r => string.Join(" ", new[] { 1, 2, 7, 11 }.Select(f => Visma.Field(r, f)))));
                // A second run over the same period must find every payment already present and
                // leave table 103 at three records.
                app.Transfer("syncPaymentsButton");
                Assert.Contains("Kundinbetalning finns redan för kundfaktura 1001", app.Messages);
                Assert.Equal(3, Visma.Table(Visma.Load(app.Company), 103).Count);
            }
        }

        [Fact]
        public void SendingPaymentsReportsTheInvoicesThatVismasLedgerShowsPaid()
        {
            using (Server server = new Server())
            using (App app = App.Fresh())
            {
                app.LogIn();
                app.Transfer("SyncButton", customerInvoices: false, vendorInvoices: false, sendPayments: true);
                // Read through Paid: 1001 has the flag and a date, 1002 has neither, and 1003 has
                // the flag without a date.
                Assert.Equal(new[] { "1:2026-10-28", ":", "1:" }, new[] { "1001", "1002", "1003" }.Select(n => Paid(server, n)));
            }
        }

        [Fact]
        public void SendingPaymentsWithPartPaymentsReportsThePartPaymentsOfTheUnpaidInvoices()
        {
            // The setting is switched by a plain text replace on the server data before start; if
            // the exact text is absent, the replace changes nothing and the server keeps the seed
            // value.
            using (Server server = new Server(data => data.Replace("<key>vismaExportPartPayments</key><value>0</value>", "<key>vismaExportPartPayments</key><value>1</value>")))
            using (App app = App.Fresh())
            {
                app.LogIn();
                app.Transfer("SyncButton", customerInvoices: false, vendorInvoices: false, sendPayments: true);
                // With part payments on, only 1002 is reported, dated, and the other two come back
                // empty.
                Assert.Equal(new[] { ":", "1:2026-11-20", ":" }, new[] { "1001", "1002", "1003" }.Select(n => Paid(server, n)));
            }
        }

        [Fact]
        public void SupplierInvoicesAreAddedInTheOrderOfTheirCreationWhenTheCompanySortsSo()
        {
            using (new Server(data => data.Replace("<key>vismaVendorinvoiceSortByCtime</key><value>0</value>", "<key>vismaVendorinvoiceSortByCtime</key><value>1</value>")))
            using (App app = App.Fresh())
            {
                app.LogIn();
                app.Transfer("SyncButton", customerInvoices: false);
                XElement visma = Visma.Load(app.Company);
                // Each record is found in table 8 by the supplier's invoice number in field 6, and
                // its field 0 must follow the listed order 7, 8, 9.
                Assert.Equal(new[] { "7", "8", "9" }, new[] { "B-2101", "PT-778", "PT-EU-9" }.Select(n => Visma.Field(Visma.Record(visma, 8, 6, n), 0)));
            }
        }

        [Fact]
        public void CancellingStopsTheTransfer()
        {
            using (new Server())
            using (App app = App.Fresh())
            {
                app.LogIn();
                Assert.Equal("Överföring avbruten!", app.Transfer("SyncButton", cancel: true));
                // The cancel must take effect before invoice 1005 reaches table 100.
                Assert.Null(Visma.Record(Visma.Load(app.Company), 100, 0, "1005"));
            }
        }

        // Closing the dialog ends the program through Application.Exit on the transfer's thread, after which
        // Mono's Windows Forms can't start the program again in the same process: each case runs in its own.
        [Theory]
        [InlineData("SyncButton")]
        [InlineData("syncPaymentsButton")]
        public void ANewVersionOnTheServerOpensTheUpdateDialogWhoseClosingEndsTheProgram(string button)
        {
            Dictionary<string, string> result = Isolated.Run("new-version", button);
            // A key "error" holds the child's exception message, which is shown as the assertion
            // message when present.
            Assert.False(result.ContainsKey("error"), result.ContainsKey("error") ? result["error"] : null);
            Assert.Equal("Tillgänglig version: 1.24    Installerad version: 1.23", result["versions"]);
            Assert.Equal("True", result["closed"]);
            // The child's last AdkFirst call returns ADK_E_NOT_OPEN, which shows the company
            // connection was closed when the program ended.
            Assert.Equal(AdkNet4Wrapper.ADKErrors.ADK_E_NOT_OPEN.ToString(), result["adk"]);
            XElement visma = Visma.Load(result["company"]);
            // Table 103 stays empty and customer K5 is never added, so the update dialog stopped
            // the transfer before any data was written.
            Assert.Empty(Visma.Table(visma, 103));
            Assert.Null(Visma.Record(visma, 0, 0, "K5"));
        }
    }
}
