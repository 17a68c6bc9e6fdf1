/*
 * Starts the desktop integration. It reads the version of the installed ADK .NET wrapper and stops
 * unless it equals the expected version. It then picks the company data path from the command
 * line, installs a process-wide TLS certificate check and runs MainForm until that window closes,
 * after which the ADK session is closed. Any exception on this path is written to the text log and
 * shown in a message box instead of propagating.
 */
using SolraZo.Utils;
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SolraZo
{
    internal static class Program
    {
        /// <summary>
        /// Exact string that the installed wrapper version must equal; Main stops when
        /// getVismaAdkVersion returns anything else.
        /// </summary>
        public static string VISMA_ADK_VERSION = "15.2";
        public static string DEMO_COMPANY_PATH = @"C:\ProgramData\SPCS\SPCS Administration\Företag\FTG1";
        /// <summary>
        /// Set once in Main from getVismaAdkVersion, then sent to the server as a query parameter
        /// by the invoice payment updater.
        /// </summary>
        public static string INSTALLED_VISMA_VERSION;
        private static string VISMA_ADK_PATH = VismaUtil.GetCommonFiles() + "\\Adk.dll";
        private static string VISMA_ADK_NET_WRAPPER_PATH = VismaUtil.GetAdkDll() + "\\AdkNet4Wrapper.dll";

        public static bool isProjectEnabled = false;
        public static bool DEBUG_LOG = false;

        private static bool isDevMode()
        {
            return (Environment.MachineName == "DEV-PC-1" || Environment.MachineName == "DEV-PC-2" || Environment.MachineName == "DEV-PC-3") && LocalHostInfo.useLocalhostServer();
        }

        public static string getVismaAdkVersion()
        {            
            // The wrapper assembly is loaded from its path only to read its assembly version; a
            // missing file throws, and Main's catch turns that into an error dialog.
            System.Reflection.Assembly adkWrapper = System.Reflection.Assembly.LoadFrom(VISMA_ADK_NET_WRAPPER_PATH);
            Version version = adkWrapper.GetName().Version;

            string versionString = version.Major + "." + version.Minor;
            if (version.Build > 0)
            {
                versionString = versionString + version.Build;
            }

            return versionString;
        }

        public static string getProgramVersion()
        {
            // Major.Minor of this executable; the invoice payment updater compares the same form
            // against the server's version element.
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major + "." + version.Minor;
        }


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {                
                TextLog.log("Startar integrationsprogrammet...");

                INSTALLED_VISMA_VERSION = getVismaAdkVersion();                

                // Plain string comparison, so "15.2" and "15.20" differ. Either mismatch stops the
                // program here, before any form is created.
                if (VISMA_ADK_VERSION != INSTALLED_VISMA_VERSION)
                {
                    MessageBox.Show("Installera den senaste versionen Visma Administration. Du har version " + INSTALLED_VISMA_VERSION, "SelriVia");                    
                    return;
                }

                TextLog.log("Installed Visma adk version: " + INSTALLED_VISMA_VERSION);

                string datapath = null;
                // Only an argument count of exactly two selects the first argument as the company
                // path; zero, one or three arguments all fall back to the demo company.
                if (args.Length == 2)
                {
                    datapath = args[0];
                }
                else
                {
                    datapath = DEMO_COMPANY_PATH;
                }

                TextLog.log("Sökväg till företag: " + datapath);

                // The callback is global for the process. Every later HTTPS request, including
                // XmlDocument.Load of server URLs, accepts a certificate only when the platform
                // reports no policy errors.
                ServicePointManager.ServerCertificateValidationCallback = delegate(object s,
                    X509Certificate certificate,
                    X509Chain chain, SslPolicyErrors sslPolicyErrors)
                {
                    return sslPolicyErrors == SslPolicyErrors.None;
                };


                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                MainForm mf = new MainForm(datapath, VismaUtil.GetCommonFiles());
                // Application.Run blocks until this form closes, so closeAdk below runs only after
                // the user has closed the main window.
                Application.Run(mf);

                // Skipped when an exception escapes earlier in the try block, since control jumps
                // straight to the catch.
                closeAdk();
            }
            catch (Exception e)
            {
                TextLog.log(e.Message + "\n\n" + e.ToString() + "\n\n" + e.StackTrace);
                MessageBox.Show(e.Message + "\n\n" + e.ToString() + "\n\n" + e.StackTrace, "Felmeddelande");
            }
        }

        private static void verifyMenu()
        {
            string CommonFiles = VismaUtil.GetCommonFiles();
            string path = CommonFiles + "\\DynamicMenu.xml";

            if (!File.Exists(path))
            {                
                File.Copy("DynamicMenu.xml", path, true);
            }

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(path);

            for (int i = xmlDoc.DocumentElement.ChildNodes.Count - 1; i >= 0; i--)
            {
                XmlNode menuItem = xmlDoc.DocumentElement.ChildNodes[i];
                XmlAttribute menuPath = menuItem.Attributes["Path"];
                if (menuPath != null)
                {
                    string p = menuPath.InnerText;
                    if (p.ToLower().Contains("cymevel"))
                    {
                        menuItem.ParentNode.RemoveChild(menuItem);
                    }
                }
            }

            XmlNode newMenuItem = xmlDoc.CreateNode(XmlNodeType.Element, "MenuItem", null);
            XmlAttribute pathAttribute = xmlDoc.CreateAttribute("", "Path", null);
            pathAttribute.Value = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu) + "\\Programs\\Cymevel AB\\SelriVia - Setup.appref-ms";
            newMenuItem.Attributes.Append(pathAttribute);

            XmlAttribute parametersAttribute = xmlDoc.CreateAttribute("", "Parameters", null);
            parametersAttribute.Value = "%F %G";
            newMenuItem.Attributes.Append(parametersAttribute);

            XmlAttribute descriptionAttribute = xmlDoc.CreateAttribute("", "Description", null);
            descriptionAttribute.Value = "SelriVia";
            newMenuItem.Attributes.Append(descriptionAttribute);

            newMenuItem.InnerText = "SelriVia";
            xmlDoc.DocumentElement.AppendChild(newMenuItem);
            xmlDoc.Save(VismaUtil.GetCommonFiles() + "\\DynamicMenu.xml");
        }

        private static void closeAdk()
        {            
            // Ends the ADK session for the whole process; called once after the main window has
            // closed.
            AdkNet4Wrapper.Api.AdkClose();
        }
    }
}
