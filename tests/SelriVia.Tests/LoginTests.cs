/*
 * Checks login, logout and the saved login through the main form's controls against a fresh
 * server. Each case logs in through App and then waits for a control to become enabled or for a
 * message to appear, because the outcome arrives asynchronously; the assertions on the controls
 * hold only after that wait. Control properties are read through app.On, and server data is
 * changed before start by text replacement to make a user or a setting differ.
 */
using System.Windows.Forms;
using SelriVia.Properties;
using Xunit;

namespace SelriVia.Tests
{
    public class LoginTests
    {
        static string LoginButtonText(App app)
        {
            // Read through app.On; the text switches between "Logga in" and "Logga ut" with the
            // login state.
            return app.On(() => app.Control<Button>("LoginButton").Text);
        }

        // A password with characters that a URL gives a meaning to, and a user without an email address.
        [Fact]
        public void LoggingInEnablesTheTransferControlsThatTheCompanySettingsShow()
        {
            // The data file is XML, so the password is written with &amp; and loads as the same
            // string that is typed at the login below.
            using (new Server(data => data.Replace("<password>Sommar2026</password>", "<password>Sol &amp; hav+#26</password>")
                .Replace("<email>anna@byggservice.example</email>", "<email></email>")))
            using (App app = App.Fresh())
            {
                app.LogIn("anna", "Sol & hav+#26");
                app.WaitForMessage("Anna Åkesson är inloggad i Cymevel.");
                App.WaitFor(() => app.Enabled("SyncButton"));
                Assert.Equal("Logga ut", LoginButtonText(app));
                Assert.True(app.Enabled("fromDateTimePicker") && app.Enabled("customerInvoiceCheckbox") && app.Enabled("syncPaymentsButton"));
                Assert.True(app.On(() => app.Control<Button>("syncPaymentsButton").Visible && app.Control<Button>("exportVendorinvoices").Visible));
            }
        }

        [Fact]
        public void CompanySettingsThatAreOffHideTheirButtons()
        {
            // Every "<value>1</value>" in the data is replaced, which turns off each setting with
            // that value, not only the two that govern these buttons.
            using (new Server(data => data.Replace("<value>1</value>", "<value>0</value>")))
            using (App app = App.Fresh())
            {
                app.LogIn();
                App.WaitFor(() => app.Enabled("SyncButton"));
                Assert.False(app.On(() => app.Control<Button>("syncPaymentsButton").Visible || app.Control<Button>("exportVendorinvoices").Visible));
            }
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndEnablesNothing()
        {
            using (new Server())
            using (App app = App.Fresh())
            {
                app.LogIn("anna", "Vinter2026");
                // The error title constant selects which message box's text is read.
                Assert.StartsWith("Det gick inte att logga in i Cymevel.", App.MessageBoxText(SolraZo.MainForm.MSG_ERROR));
                App.WaitFor(() => app.Enabled("LoginButton"));
                Assert.Equal("Logga in", LoginButtonText(app));
                Assert.False(app.Enabled("SyncButton"));
            }
        }

        [Fact]
        public void ACompanyThatCymevelDoesNotKnowIsReportedAndKeepsTheTransfersDisabled()
        {
            using (new Server())
            using (App app = App.Fresh())
            {
                app.LogIn("björn", "Blåbär99");
                app.WaitForMessage("Björn Öberg är inloggad i Cymevel.");
                app.WaitForMessage("Företaget 'Byggservice Demo AB' (556677-8899) finns inte registrerat i Cymevel.");
                Assert.False(app.Enabled("SyncButton"));
            }
        }

        [Fact]
        public void LoggingOutDisablesTheTransferControlsAgain()
        {
            using (new Server())
            using (App app = App.Fresh())
            {
                app.LogIn();
                App.WaitFor(() => app.Enabled("SyncButton"));
                app.Click("LoginButton");
                app.WaitForMessage("Anna Åkesson har nu loggats ut från Cymevel.");
                // The button text changes only after logout completes, so the check on the
                // transfer controls waits for it.
                App.WaitFor(() => LoginButtonText(app) == "Logga in");
                Assert.False(app.Enabled("SyncButton") || app.Enabled("syncPaymentsButton"));
            }
        }

        [Fact]
        public void TheNextStartLogsInWithTheSavedLoginUntilItIsCleared()
        {
            using (new Server())
            {
                using (App app = App.Fresh())
                {
                    app.LogIn();
                    app.WaitForMessage("Anna Åkesson är inloggad i Cymevel.");
                }
                // Reload reads the settings saved by the disposed App rather than the values
                // cached in this process; the saved password must not contain the typed text.
                Settings.Default.Reload();
                Assert.DoesNotContain("Sommar2026", Settings.Default.Password);
                // Constructed without Fresh, so this start runs on the saved settings and must log
                // in without a LogIn call.
                using (App app = new App())
                {
                    app.WaitForMessage("Anna Åkesson är inloggad i Cymevel.");
                    App.WaitFor(() => app.Enabled("SyncButton"));
                    // Clearing the personal data makes the third start come up logged out, with an
                    // empty user name.
                    app.Menu("rensaPersonligDataToolStripMenuItem");
                }
                Settings.Default.Reload();
                using (App app = new App())
                {
                    App.WaitFor(() => app.Enabled("LoginButton"));
                    Assert.Equal("", app.On(() => app.Control<TextBox>("UsernameTextBox").Text));
                    Assert.Equal("Logga in", LoginButtonText(app));
                }
            }
        }
    }
}
