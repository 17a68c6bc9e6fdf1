/*
 * Singletons that move data between the server and the ADK from a background worker.
 * InvoicePaymentsUpdater downloads an XML document of invoices for the form's date range, checks
 * the server's program version, and exports each invoice's payments while reporting progress.
 * AccountUpdater walks the chart of accounts, joins the active accounts into one delimited string
 * and posts it to the server. Both read the server address, user and company number from
 * MainForm.instance, so the form must exist before either runs.
 */
using System;
using System.Web;
using System.Windows.Forms;
using SelriVia;
using System.Text;
using System.IO;
using System.Collections;
using System.Xml;
using System.Net;
using System.ComponentModel;
using SolraZo.Struct;
using SolraZo.Utils;
using SelriVia.Struct;
using System.Reflection;
using AdkNet4Wrapper;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SolraZo.Updater
{
    class Updater
    {
        public Updater()
        {}

    }

    class InvoicePaymentsUpdater : Updater
    {
        private static InvoicePaymentsUpdater _Instance;
        /// <summary>
        /// Created on first access and reused by every later call.
        /// </summary>
        public static InvoicePaymentsUpdater Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new InvoicePaymentsUpdater();
                }
                return _Instance;
            }
        }

        public void SyncPayments(BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                MainForm.log("Laddar kundinbetalningar från Cymevel med fakturadatum " + MainForm.instance.getFromDate() + " t.o.m. " + MainForm.instance.getToDate() + ".");

                XmlDocument doc = new XmlDocument();
                // The s parameter carries the current tick count, which makes each URL differ. The
                // date range and the message box text go along with it, the text escaped for the
                // query string.
                string url = MainForm.instance.getServerAddress() + "business/GetVismaExportInvoicepayments?" + "s=" + DateTime.Now.Ticks + "&uid=" + MainForm.instance.user.idExternal + "&cert=" + MainForm.instance.user.password.Substring(0, 7) +
                    "&registrationNumber=" + MainForm.instance.companyRegistrationNumber + "&fromDate=" + MainForm.instance.getFromDate() + "&toDate=" + MainForm.instance.getToDate() +
                    "&uncomp=1" + "&vismaVersion=" + Program.INSTALLED_VISMA_VERSION + "&programVersion=" + Program.getProgramVersion() + "&logText=" + Uri.EscapeDataString(MainForm.instance.MessageTextBox.Text);

                doc.Load(url);

                XmlElement root = doc.DocumentElement;
                XmlNodeList nl = root.ChildNodes;

                System.Collections.Hashtable invoiceIdHashtable = new System.Collections.Hashtable();
                foreach (XmlNode n in nl)
                {
                    switch (n.Name)
                    {
                        case "version":
                            string server_version = n.InnerText;
                            Version clientVersion = Assembly.GetExecutingAssembly().GetName().Version;
                            string client_version = clientVersion.Major + "." + clientVersion.Minor;

                            // A version element that differs from this build's Major.Minor opens
                            // the update dialog modally while the list is still being read.
                            if (server_version != client_version)
                            {
                                SelriVia.Update update = new SelriVia.Update(server_version, client_version);
                                update.ShowDialog();
                            }
                            break;

                        case "invoice":
                            SolraZo.Struct.Invoice i = new SolraZo.Struct.Invoice();
                            i.readXml(n);
                            // Invoices are keyed by id, so a repeated id makes Add throw. The
                            // whole sync then ends in the catch block with nothing exported.
                            invoiceIdHashtable.Add(i.id, i);
                            break;
                    }
                }

                int antal = invoiceIdHashtable.Values.Count;
                int resultat = 0;

                foreach (SolraZo.Struct.Invoice i in invoiceIdHashtable.Values)
                {
                    // After cancellation the loop still visits the remaining invoices but exports
                    // none of them; it only marks the event as cancelled.
                    if (!worker.CancellationPending)
                    {
                        i.exportPayments();

                        resultat++;
                        // Integer arithmetic: with 3 of 8 invoices done, 300 / 8 = 37, then 3700 /
                        // 100 = 37 percent. antal cannot be zero here because the loop body runs
                        // only when invoices exist.
                        int status = resultat * 100 / antal * 100 / 100;
                        worker.ReportProgress(status);
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }

                MainForm.log("\n");
                MainForm.log("Alla kundinbetalningar än nu hämtade från Cymevel!");
            }
            catch (Exception ex)
            {
                MainForm.log("Fel i hämtning: " + ex.Message);
                MainForm.log(ex);
            }
        }
    }

    class AccountUpdater : Updater
    {

        private static AccountUpdater _Instance;
        public static AccountUpdater Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new AccountUpdater();
                }
                return _Instance;
            }
        }

        private void appendPostData(int pData, ref string postData, ref int i)
        {
            // Space-filled buffers of 6 and 59 characters give AdkGetStr room to write the account
            // number and description.
            String strAccno = new string(' ', 6);
            Api.AdkGetStr(pData, (int)Api.ADK_CA_ACNO, ref strAccno, 6);

            String strDescription = new string(' ', 59);
            Api.AdkGetStr(pData, (int)Api.ADK_CA_DESC, ref strDescription, 59);

            int inactive = 0;
            Api.AdkGetBool(pData, (int)Api.ADK_CA_INACTIVE, ref inactive);
            // Inactive accounts are skipped. i counts only appended accounts, so ";;;" precedes
            // the second and later entries and ":::" separates number from description, as in
            // "A:::descA;;;B:::descB".
            if (inactive == 0)
            {
                if (i++ > 0)
                {
                    postData += ";;;";
                }
                postData += strAccno + ":::" + strDescription;
            }
        }

        public void Sync()
        {
            MainForm.log("Synkroniserar kontoplan...");

            // Select all accounts
            Api.ADKERROR adkError;

            int pData = Api.AdkCreateData(Api.ADK_CA);

            string postData = "";

            int i = 0;

            adkError = Api.AdkFirst(pData);
            // The loop runs only when checkError accepts the result of AdkFirst. It then continues
            // until AdkNext stops returning RC_OK.
            if (VismaUtil.checkError(adkError, "Kunde inte hämta första kontot", ""))
            {
                do
                {
                    appendPostData(pData, ref postData, ref i);
                    adkError = Api.AdkNext(pData);

                } while (adkError.lRc == Api.RC_OK);
            }
            // The cursor handle is released before the network call, so no ADK handle is held
            // while the post is sent.
            Api.AdkDeleteStruct(pData);

            string url = MainForm.instance.getServerAddress() + "business/UpdateVismaAccounts?" + "s=" + DateTime.Now.Ticks + "&uid=" + MainForm.instance.user.idExternal + "&cert=" + MainForm.instance.user.password.Substring(0, 7) +
                    "&registrationNumber=" + MainForm.instance.companyRegistrationNumber + "&uncomp=1";

            // The joined string is sent as the UTF-8 body of a POST. Its byte length, not its
            // character count, sets ContentLength.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "text/xml;charset=utf-8";

            byte[] byteArray = Encoding.UTF8.GetBytes(postData);

            request.ContentLength = byteArray.Length;
            using (Stream dataStream = request.GetRequestStream())
            {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            // The response body is read to the end and discarded. An error status makes
            // GetResponse throw, and Sync has no catch of its own.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default))
            {
                reader.ReadToEnd();
            }

            MainForm.log("Kontoplan synkroniserad!");
        }

    }


}
