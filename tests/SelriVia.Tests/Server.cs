/*
 * Starts the server under dotnet on a per-test copy of its data and blocks until it prints a line
 * containing "listening". The optional changeData function edits the data text before it is
 * written, which is how tests switch settings or users. StateFile is where the running server
 * keeps its state; Company reloads that file on every read, so each read shows the state at that
 * moment. Dispose kills the process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SelriVia.Tests
{
    // The Cymevel server stand-in, started on a copy of its data (changed by the test where it asks).
    class Server : IDisposable
    {
        public readonly string StateFile;
        readonly Process process;

        public Server(Func<string, string> changeData = null)
        {
            string folder = Seed.NewFolder();
            string data = Path.Combine(folder, "data.xml");
            string text = File.ReadAllText(Path.Combine(Seed.Root, "stubs", "CymevelServer", "data.xml"));
            File.WriteAllText(data, changeData == null ? text : changeData(text));
            StateFile = Path.Combine(folder, "state.xml");
            // Takes the first CymevelServer.dll found in any folder under bin.
            string dll = Directory.GetFiles(Path.Combine(Seed.Root, "stubs", "CymevelServer", "bin"), "CymevelServer.dll", SearchOption.AllDirectories).First();
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" --data \"" + data + "\" --state \"" + StateFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            string line;
            // Lines are read until one contains "listening"; if output ends first, line is null
            // and the server's standard error becomes the exception message.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException("The Cymevel server stand-in did not start: " + process.StandardError.ReadToEnd());
            }
        }

        // The company of the seed's user, as the server holds it now.
        public XElement Company
        {
            get { return XElement.Load(StateFile).Elements("company").First(); }
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
