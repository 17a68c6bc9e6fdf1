/*
 * Shows the available and installed versions and, when the user clicks the button, downloads the
 * setup program for the installed accounting-system version into the temp folder and runs it. The
 * click handler disables the button and calls DownloadSetupFile, which starts an asynchronous
 * download. Its progress and completion events do the rest: success launches the installer and
 * ends the application, and failure shows a message and re-enables the button. Closing the window
 * also ends the application through closeApp.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using AdkNet4Wrapper;
using SelriVia.Utils;
using SolraZo;

namespace SelriVia
{
    public partial class Update : Form
    {
        String serverVersion;
        String installedVersion;
        public Update(String serverVersion, String installedVersion)
        {
            this.serverVersion = serverVersion;
            this.installedVersion = installedVersion;
            InitializeComponent();
            // Must run after InitializeComponent, because versionInfo is created there.
            this.versionInfo.Text = "Tillgänglig version: "+serverVersion+"    Installerad version: "+installedVersion;
        }

        String DownloadSetupFile()
        {
            // The file name carries the installed accounting-system version, so each installed
            // version downloads its own build.
            String fileName = "SelriVia_Visma_" + Program.INSTALLED_VISMA_VERSION + "_setup.exe";
            String sourceUrl = "https://downloads.example/";
            String url = sourceUrl + fileName;

            // get windows tmp directory Ex.: C:\Windows\Temp\
            String tmpDir = Path.GetTempPath();
            // The tick suffix gives each attempt its own file, so a retry does not collide with an
            // earlier file in the temp folder, e.g. name_setup.exe.<ticks>.exe.
            String targetFile = tmpDir + fileName + "." + DateTime.Now.Ticks + ".exe";

            // ServicePointManager settings are process-wide, so this enables TLS 1.0 to 1.2 for
            // every later connection, not just this download.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            try
            {
                // The timeout is applied to each request through WebDownload.GetWebRequest.
                WebDownload client = new WebDownload(10000); // wait max 10 seconds
                client.DownloadProgressChanged += (s, e) =>
                {
                    // WebClient raises its async events through the context of the thread that
                    // started the download, here the UI thread, so the bar can be set directly.
                    this.progressBar.Value = e.ProgressPercentage;
                };
                client.DownloadFileCompleted += (s, e) =>
                {
                    if (e.Error == null)
                    {
                        try
                        {
                            // The application is closed below whether or not the installer could
                            // be started.
                            Process.Start(targetFile);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Uppdatering av SelriVia™ kunde inte installeras.", "Felmeddelande");
                        }
                        closeApp();
                    }
                    else
                    {
                        WebException webExc = (WebException)e.Error;


                        // ProtocolError covers HTTP error responses, such as a server with no
                        // build for this version; every other status gets the general message.
                        switch (webExc.Status)
                        {
                            case WebExceptionStatus.ProtocolError:
                                MessageBox.Show("SelriVia™ finns inte tillgänglig för Visma Administration version " + Program.INSTALLED_VISMA_VERSION + ".\n\nKontakta Cymevels support, 000-00 00 00.", "Meddelande");
                                break;
                            default:
                                // This overload shows a Help button whose help path is the
                                // download folder URL, which gives the user a manual way to
                                // download.
                                MessageBox.Show(
                                    "Felmeddelande: \""+webExc.Message+"\""
                                    +"\n\nDet gick inte att ladda ner uppdateringen av SelriVia™ för Visma Administration version " + Program.INSTALLED_VISMA_VERSION +
                                    "\n\nSe till att du har internetanslutning och försök igen. Om du har internetanslutning och det fortfarande inte fungerar, kontakta Cymevels support, 000-00 00 00." +
                                    "\n\nAlternativt försök ladda ner den nya versionen manuellt genom att trycka på 'Hjälp' ",
                                    "caption", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2, default(MessageBoxOptions), sourceUrl, "");

                                break;
                        }
                        
                        // The button is re-enabled only on failure, so the user can retry. On
                        // success the application is already closing.
                        okButton.Enabled = true;
                    }
                };
                // Returns at once; the outcome arrives only through the two handlers above.
                client.DownloadFileAsync(new Uri(url), targetFile);
            }
            catch (WebException e2)
            {
                // Only errors raised while starting the request land here. Download errors go to
                // the completion handler.
                MessageBox.Show(e2.Message, "Felmeddelande");
            }
            if (File.Exists(targetFile))
            {
                return targetFile;
            }
            return null;
        }

        private void Update_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this window, by the user or by Application.Exit, ends the whole application.
            closeApp();
        }

        private void closeApp()
        {
            try
            {
                // The ADK session is closed before the message loop ends.
                Api.AdkClose();
                Application.Exit();
            }
            catch (Exception)
            {
                // ignore
            }
            
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Disabling first prevents a second click from starting a parallel download. The
            // returned path is ignored because the download finishes later.
            okButton.Enabled = false;
            DownloadSetupFile();
        }
    }
}
