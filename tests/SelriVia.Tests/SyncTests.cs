/*
 * Exercises the three sync menu items, each of which sends data from the company file to the
 * server, and checks the server's state afterwards. Each case logs in, waits for SyncButton, runs
 * the menu item and waits for its completion message. It then reads what the server added and uses
 * Visma.Open to check that no data structures on the table used were left open. Running an item a
 * second time must add nothing.
 */
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace SelriVia.Tests
{
    // Arkiv's "Synkronisera kontoplan", "Synkronisera kunder" and "Synkronisera leverantörer".
    public class SyncTests
    {
        static string Line(XElement e, params string[] fields)
        {
            // Missing elements cast to null and join as empty, so an absent field leaves two
            // spaces in a row, as some expected strings show.
            return string.Join(" ", fields.Select(f => (string)e.Element(f)));
        }

        // The menu item waits for a login and for a running transfer; a failed transfer is shown and frees the buttons.
        [Fact]
        public void TheActiveAccountsOfVismasChartReachCymevel()
        {
            using (App app = App.Fresh())
            {
                ToolStripMenuItem menu = app.Control<ToolStripMenuItem>("synkroniseraKontoplanToolStripMenuItem");
                // Before any login the menu item must be disabled.
                App.WaitFor(() => !app.On(() => menu.Enabled));
                using (Server server = new Server())
                {
                    app.LogIn();
                    App.WaitFor(() => app.Enabled("SyncButton"));
                    // The click and the read of Enabled run in one app.On call, so Enabled is read
                    // straight after the click and must show the item disabled while its transfer
                    // runs.
                    Assert.False(app.On(() => { menu.PerformClick(); return menu.Enabled; }));
                    Assert.Equal("Överföring klar!", app.Finish());
                    Assert.Contains("Kontoplan synkroniserad!", app.Messages);
                    XElement accounts = server.Company.Element("accountList");
                    Assert.Equal(12, accounts.Elements("account").Count());
                    Assert.Equal("1510 Kundfordringar", Line(accounts.Elements("account").First(), "number", "name"));
                    // Exactly 12 accounts reach the server, starting with 1510, and 1999 is not
                    // among them.
                    Assert.DoesNotContain(accounts.Elements("account"), a => (string)a.Element("number") == "1999");
                    Assert.Equal(0, Visma.Open(11));
                }
                // The server is disposed by now, so this run fails; the messages name
                // AccountUpdater.Sync, and SyncButton must be enabled again.
                app.Menu("synkroniseraKontoplanToolStripMenuItem");
                Assert.Equal("Överföring misslyckades!", app.Finish());
                Assert.Contains("AccountUpdater.Sync", app.Messages);
                Assert.True(app.Enabled("SyncButton"));
            }
        }

        [Fact]
        public void ActiveCustomersThatCymevelLacksAreSentOnce()
        {
            using (Server server = new Server())
            using (App app = App.Fresh())
            {
                app.LogIn();
                App.WaitFor(() => app.Enabled("SyncButton"));
                app.Menu("synkaKunderToolStripMenuItem");
                app.WaitForMessage("Kunder synkroniserade med Cymevel.");
                // Skip(2) passes over the two customers the server already held, leaving only the
                // ones this sync added.
                XElement[] sent = server.Company.Elements("customer").Skip(2).ToArray();
                Assert.Equal(new[] { "3 K2 Brf Lönnen 769600-1234 10000 Lönngatan 9 41101 Göteborg NO", "4 K3 Eva Ek 750101-1234 10001 Björkstigen 1 75220 Uppsala " },
                    sent.Select(c => Line(c, "id", "reference", "name", "registrationNumber", "type", "address", "zip", "city", "countryCode")));
                Assert.Equal(0, Visma.Open(0));
                Assert.Equal("Lars af Lind", Line(sent[0].Element("contactList").Element("customercontact"), "firstName", "lastName"));
                Assert.Empty(sent[1].Element("contactList").Elements());
                app.Menu("synkaKunderToolStripMenuItem");
                app.WaitForMessage("Kunder synkroniserade med Cymevel.");
                // The second sync adds none, so the count stays at the two held plus the two sent.
                Assert.Equal(4, server.Company.Elements("customer").Count());
            }
        }

        [Fact]
        public void ActiveSuppliersWithAGiroThatCymevelLacksAreSentOnce()
        {
            using (Server server = new Server())
            using (App app = App.Fresh())
            {
                app.LogIn();
                App.WaitFor(() => app.Enabled("SyncButton"));
                app.Menu("synkroniseraLeverantörerToolStripMenuItem");
                app.WaitForMessage("Leverantörer synkroniserade med Cymevel.");
                Assert.Equal(0, Visma.Open(12));
                // Only one supplier is sent, and its empty bankgiro field shows up as the double
                // space.
                Assert.Equal(new[] { "3 L2 Elgrossisten AB  12345-6 556444-5555 Kabelvägen 2 72130 Västerås 0" },
                    server.Company.Elements("vendor").Skip(2).Select(v => Line(v, "id", "number", "name", "bankgiro", "plusgiro", "registrationNumber", "address", "zip", "city", "country")));
                app.Menu("synkroniseraLeverantörerToolStripMenuItem");
                app.WaitForMessage("Leverantörer synkroniserade med Cymevel.");
                // Two held plus the one sent stays three after the repeated sync.
                Assert.Equal(3, server.Company.Elements("vendor").Count());
            }
        }
    }
}
