/*
 * Starts the program as a separate mono process with a company folder argument and checks that it
 * connects, and separately checks the error shown for a folder with no company data. The first
 * case gives the child its own HOME, a Swedish locale and MONO_IOMAP, then waits up to 60 seconds
 * for the connection line on standard output before killing the process.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace SelriVia.Tests
{
    public class StartTest
    {
        [Fact]
        public async Task TheProgramStartedAsVismaStartsItConnectsToTheCompany()
        {
            string company = Seed.Company();
            ProcessStartInfo start = new ProcessStartInfo("mono")
            {
                Arguments = "\"" + typeof(SolraZo.MainForm).Assembly.Location + "\" \"" + company + "\" \"" + Path.GetDirectoryName(company) + "\"",
                WorkingDirectory = Path.GetDirectoryName(company),
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["HOME"] = Path.GetDirectoryName(company);
            start.EnvironmentVariables["LANG"] = "sv_SE.UTF-8";
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start))
            {
                // Reads the child's output on a pool thread until the connection line appears
                // (true) or output ends (false).
                Task<bool> connected = Task.Run(() =>
                {
                    string line;
                    while ((line = program.StandardOutput.ReadLine()) != null)
                    {
                        if (line.Contains("Ansluten till Visma och företaget Byggservice Demo AB (556677-8899)"))
                        {
                            return true;
                        }
                    }
                    return false;
                });
                // WhenAny returns whichever task finishes first; if the 60-second delay wins,
                // answered is false and the && below never awaits connected.
                bool answered = await Task.WhenAny(connected, Task.Delay(60000)) == connected;
                program.Kill();
                Assert.True(answered && await connected);
            }
        }

        [Fact]
        public void ACompanyFolderWithoutVismaDataShowsVismasErrorAndStaysUnconnected()
        {
            // A new empty folder has no company.xml, so opening the company must fail.
            using (App app = new App(Seed.NewFolder(), connect: false))
            {
                Assert.StartsWith("Företaget kunde inte öppnas", App.MessageBoxText(SolraZo.MainForm.MSG_ERROR));
                Assert.False(app.Form.hasVismaConnection);
            }
        }
    }
}
