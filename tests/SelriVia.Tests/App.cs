using System;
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
    // The program as Program.Main sets it going, on its own STA thread, on a company folder.
    class App : IDisposable
    {
        public readonly string Company;
        public readonly MainForm Form;
        readonly Thread thread;

        static App()
        {
            // MainForm.getServerAddress: this file in the working directory chooses https://localhost/.
            File.WriteAllText("cymevel.localhost", "");
        }

        public App(string company = null)
        {
            Company = company ?? Seed.Company();
            MainForm.instance = null;
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            thread = new Thread(() => main.Invoke(null, new object[] { new[] { Company, Path.GetDirectoryName(Company) } }));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            WaitFor(() => MainForm.instance != null && MainForm.instance.IsHandleCreated);
            Form = MainForm.instance;
            WaitFor(() => Messages.Contains("Ansluten till Visma"));
        }

        // Starts with no saved login and period.
        public static App Fresh(string company = null)
        {
            Settings.Default.Username = "";
            Settings.Default.Password = "";
            Settings.Default.Save();
            return new App(company);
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
            return (T)Form.Invoke(read);
        }

        public void On(Action act)
        {
            Form.Invoke(act);
        }

        public T Control<T>(string name)
        {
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

        public bool Enabled(string name)
        {
            return On(() => Control<Control>(name).Enabled);
        }

        // The text of the message box with this caption, once it shows; the box is then closed.
        public static string MessageBoxText(string caption)
        {
            Form box = null;
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == caption && f.GetType().Name == "MessageBoxForm")) != null);
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Invoke((Action)box.Close);
            return text;
        }

        public bool Running
        {
            get { return thread.IsAlive; }
        }

        public void Dispose()
        {
            if (thread.IsAlive)
            {
                try
                {
                    On(() => Form.Close());
                }
                catch (InvalidOperationException)
                {
                }
            }
            Assert.True(thread.Join(30000));
        }
    }
}
