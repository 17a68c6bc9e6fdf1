using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SelriVia.Properties;
using SolraZo;
using Xunit;

namespace SelriVia.Tests
{
    // The program as Program.Main sets it going, on a company folder. Mono's Windows Forms ties the
    // background worker's callbacks to the first thread that ran a form, so every start runs on one STA thread.
    class App : IDisposable
    {
        public readonly string Company;
        public readonly MainForm Form;
        readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        /// <summary>
        /// Run in turn on the one STA thread; a start ends only when Main returns, so each App
        /// waits for the previous program to end.
        /// </summary>
        static readonly BlockingCollection<Action> starts = new BlockingCollection<Action>();

        static App()
        {
            // MainForm.getServerAddress: this file in the working directory chooses https://localhost/.
            File.WriteAllText("cymevel.localhost", "");
            Thread thread = new Thread(() =>
            {
                foreach (Action start in starts.GetConsumingEnumerable())
                {
                    start();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive.
            thread.IsBackground = true;
            thread.Start();
        }

        public App(string company = null, bool connect = true)
        {
            Company = company ?? Seed.Company();
            // Cleared so the wait below sees this start's form, not the last one.
            MainForm.instance = null;
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            starts.Add(() =>
            {
                main.Invoke(null, new object[] { new[] { Company, Path.GetDirectoryName(Company) } });
                ended.Set();
            });
            // Form.Invoke needs a created handle, so an instance alone is not enough.
            WaitFor(() => MainForm.instance != null && MainForm.instance.IsHandleCreated);
            Form = MainForm.instance;
            // With connect false, the Visma message is not waited for.
            WaitFor(() => !connect || Messages.Contains("Ansluten till Visma"));
        }

        // Starts with no saved login.
        public static App Fresh()
        {
            // Save keeps the empty login for the next program start.
            Settings.Default.Username = "";
            Settings.Default.Password = "";
            Settings.Default.Save();
            return new App();
        }

        public static void WaitFor(Func<bool> condition, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "Timed out waiting.");
                Thread.Sleep(50);
            }
        }

        public T On<T>(Func<T> read)
        {
            // Runs on the form's thread and blocks until it returns.
            return (T)Form.Invoke(read);
        }

        public void On(Action act)
        {
            Form.Invoke(act);
        }

        public T Control<T>(string name)
        {
            // Any instance field by name, public or not; a name not found throws
            // NullReferenceException.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Form);
        }

        public void Click(string name)
        {
            On(() => Control<Button>(name).PerformClick());
        }

        public void Menu(string name)
        {
            On(() => Control<ToolStripMenuItem>(name).PerformClick());
        }

        public string Messages
        {
            get { return On(() => Form.MessageTextBox.Text); }
        }

        public void WaitForMessage(string text)
        {
            WaitFor(() => Messages.Contains(text));
        }

        public void LogIn(string username = "anna", string password = "Sommar2026")
        {
            On(() =>
            {
                Control<TextBox>("UsernameTextBox").Text = username;
                Control<TextBox>("PasswordTextBox").Text = password;
            });
            Click("LoginButton");
        }

        // Sets the period and the checkboxes and presses the button.
        public void Start(string button, bool customerInvoices = true, bool vendorInvoices = true, bool sendPayments = false,
            bool markPrinted = false, bool cancel = false)
        {
            WaitFor(() => Enabled(button));
            On(() =>
            {
                // The period is always November 2026.
                Form.toDateTimePicker.Value = new DateTime(2026, 11, 30);
                Form.fromDateTimePicker.Value = new DateTime(2026, 11, 1);
                Form.customerInvoiceCheckbox.Checked = customerInvoices;
                Form.vendorInvoiceCheckbox.Checked = vendorInvoices;
                Form.sendPaymentsCheckbox.Checked = sendPayments;
                Form.markInvoicesAsPrinted.Checked = markPrinted;
                Control<Button>(button).PerformClick();
                // Cancel is pressed in the same call on the UI thread, right after the start.
                if (cancel)
                {
                    Control<Button>("exportCancelBtn").PerformClick();
                }
            });
        }

        // Waits for the transfer to end; returns the status it ended with.
        public string Finish()
        {
            string status = null;
            WaitFor(() => (status = On(() => Control<Label>("progressLabel").Text)).StartsWith("Överföring ") && !Enabled("exportCancelBtn"));
            // Reset so the next Finish does not return this status at once.
            On(() => Control<Label>("progressLabel").Text = "Överföringsstatus");
            return status;
        }

        public string Transfer(string button, bool customerInvoices = true, bool vendorInvoices = true, bool sendPayments = false,
            bool markPrinted = false, bool cancel = false)
        {
            Start(button, customerInvoices, vendorInvoices, sendPayments, markPrinted, cancel);
            return Finish();
        }

        public bool Enabled(string name)
        {
            return On(() => Control<Control>(name).Enabled);
        }

        // The text of the message box with this caption, once it shows; the box is then closed.
        public static string MessageBoxText(string caption)
        {
            Form box = null;
            // The open forms are copied before searching; MessageBoxForm and msgbox_text are names
            // inside Mono's Windows Forms.
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == caption && f.GetType().Name == "MessageBoxForm")) != null);
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            // Closed on the box's own thread.
            box.Invoke((Action)box.Close);
            return text;
        }

        public void Dispose()
        {
            if (!ended.IsSet)
            {
                // Closing the form lets Main return and set ended; the wait is 30 seconds at most.
                On(() => Form.Close());
            }
            Assert.True(ended.Wait(30000));
        }
    }
}
