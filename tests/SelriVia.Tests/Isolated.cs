/*
 * Lets a test run a scenario in a new mono process started from this same assembly, and collects
 * what that process prints. Run starts the child with the scenario and its argument, reads
 * standard output to the end, and keeps only lines beginning with "result:" as key/value pairs. In
 * the child, Main dispatches on the scenario name, turns an exception into an "error" result and
 * ends with Environment.Exit(0). NewVersion is the only scenario handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SelriVia.Tests
{
    // Runs a scenario in a process of its own, this assembly started as a program:
    // `mono SelriVia.Tests.exe <scenario> <argument>`, which writes its findings as "result:key=value" lines.
    static class Isolated
    {
        public static Dictionary<string, string> Run(string scenario, string argument)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(Isolated).Assembly.Location + "\" " + scenario + " " + argument)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            using (Process process = Process.Start(start))
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    if (line.StartsWith("result:"))
                    {
                        // The key runs from after "result:" (seven characters) up to the first
                        // "=", and the value is the rest, so a value may contain "=" but a key may
                        // not. A repeated key overwrites the earlier value.
                        result[line.Substring(7, line.IndexOf('=') - 7)] = line.Substring(line.IndexOf('=') + 1);
                    }
                }
                // Output is read to its end before waiting, so the wait cannot block on a full
                // output pipe.
                process.WaitForExit();
                return result;
            }
        }

        static void Report(string key, object value)
        {
            Console.WriteLine("result:" + key + "=" + value);
        }

        static void Main(string[] args)
        {
            try
            {
                if (args[0] == "new-version")
                {
                    NewVersion(args[1]);
                }
            }
            catch (Exception e)
            {
                // Newlines are replaced so the message stays on one line and the parent reads it
                // as a single result.
                Report("error", e.Message.Replace("\n", " "));
            }
            // Exit ends the process even if foreground threads are still running, so the parent's
            // read reaches the end of output.
            Environment.Exit(0);
        }

        // Presses the button while the server expects another version, reads the update dialog and closes it.
        static void NewVersion(string button)
        {
            using (new Server(data => data.Replace("<version>1.23</version>", "<version>1.24</version>")))
            {
                App app = App.Fresh();
                // The company folder is reported before anything else, so the parent can inspect
                // it even if a later step throws.
                Report("company", app.Company);
                app.LogIn();
                app.Start(button);
                Form update = null;
                // OpenForms is copied with ToArray before the search, so FirstOrDefault runs over
                // a fixed snapshot.
                App.WaitFor(() => (update = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(f => f.Text == "Ny uppdatering")) != null);
                // versionInfo is a private field read through reflection; its Text is then read
                // through Invoke on the form's own thread.
                Label versionInfo = (Label)update.GetType().GetField("versionInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(update);
                Report("versions", update.Invoke((Func<string>)(() => versionInfo.Text)));
                update.Invoke((Action)update.Close);
                App.WaitFor(() => app.Form.IsDisposed);
                Report("closed", true);
                Report("adk", AdkNet4Wrapper.Api.AdkFirst(AdkNet4Wrapper.Api.AdkCreateData(27)).lRc);
            }
        }
    }
}
