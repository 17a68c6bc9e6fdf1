/*
 * Fetches customer, invoice, vendor and project records from a web service for a chosen date
 * range, exports each record through its own export method, and then posts back which records were
 * exported and which outstanding invoices are now paid. GetVismaExport drives the run on a
 * BackgroundWorker. It builds the request from MainForm settings, parses the XML reply into
 * hashtables keyed by id, exports customers, projects, customer invoices, vendors and vendor
 * invoices in that order, and then calls sendResponse. When payments are to be sent, sendResponse
 * asks getPaidInvoicesParameter to scan local tables through the Adk Api for paid or part-paid
 * invoices that match the server's list of unpaid ones. The static account fields are shared state
 * filled from each reply, and rot only logs the housework ids produced for the work types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using SolraZo;
using System.Net;
using System.IO;
using System.Collections;
using AdkNet4Wrapper;
using SolraZo.Struct;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using SelriVia;
using SolraZo.Utils;

namespace SolraZo.Updater
{
    /// <summary>
    /// Single shared updater, reached through Instance.
    /// </summary>
    class InvoiceUpdater : Updater
    {
        /// <summary>
        /// Return code in ADKERROR.lRc that marks a successful call; each table walk below loops
        /// only while lRc equals it.
        /// </summary>
        private const int ADK_SUCCESS = 0;
        /// <summary>
        /// Table ids passed to Api.AdkCreateData; PART_PAYMENT_TABLE is read when part-payment
        /// export is enabled for the company, and OLD_TABLE is read otherwise.
        /// </summary>
        private const int PART_PAYMENT_TABLE = 62;
        private const int OLD_TABLE = 6;

        /// <summary>
        /// Created by Instance on first access and kept in this static field for the life of the
        /// process.
        /// </summary>
        private static InvoiceUpdater _Instance;
        /// <summary>
        /// These four values are copied from the matching elements of the GetVismaExport reply;
        /// each run that returns an element overwrites its value, and a reply without it leaves the
        /// previous value in place.
        /// </summary>
        public static string inputVatAccount;
        public static string outputVatAccount;
        public static string inputForeignPaymentAccount;
        public static string outputForeignPaymentAccount;

        public static InvoiceUpdater Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new InvoiceUpdater();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Diagnostic that logs, for each listed Rottype, the id HouseworkUtil.getHouseworkId
        /// returns with rot set to true and then with rot set to false. A fresh Invoicerow is made
        /// for every case, so no other field carries over from the previous one.
        /// </summary>
        public void rot()
        {
            MainForm.log("Synkroniserar rotttyper...");
            Invoicerow ir = new Invoicerow();

            ir.rot = true;
            ir.rotWorkType = (int)Rottype.FASADNATVERK_PUTSFASAD;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.FASADNATVERK_PUTSFASAD;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.FASADNATVERK_TEGELFASAD;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.FASADNATVERK_TEGELFASAD;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.FASADNATVERK_TRAFASAD;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.FASADNATVERK_TRAFASAD;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.FONSTER_KOMPLETTERING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.FONSTER_KOMPLETTERING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.FONSTER_TILLBYGGNADER;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.FONSTER_TILLBYGGNADER;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.TAKKONSTRUKTION_YTTERTAK;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.TAKKONSTRUKTION_YTTERTAK;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.MARKARBETEN;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.MARKARBETEN;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.VARDEPANNING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.VARDEPANNING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.BADRUM;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.BADRUM;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.KOK;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.KOK;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.RADONSANERING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.RADONSANERING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.KALLVATTENINSTALLATION;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.KALLVATTENINSTALLATION;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.SMA_TAKARBETEN;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.SMA_TAKARBETEN;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.UTVANDIG_INKLATNING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.UTVANDIG_INKLATNING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.INVANDIG_INKLATNING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.INVANDIG_INKLATNING;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.TRAPPOR_RAR_INRE;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.TRAPPOR_RAR_INRE;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.TRAPPOR_RAR_YTTRE;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.TRAPPOR_RAR_YTTRE;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = true;
            ir.rotWorkType = (int)Rottype.BALKONGER_TERASSER;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.BALKONGER_TERASSER;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            // ANNAT is the one type tried only with rot false.
            ir = new Invoicerow();
            ir.rot = false;
            ir.rotWorkType = (int)Rottype.ANNAT;
            MainForm.log(HouseworkUtil.getHouseworkId(ir));
            MainForm.log("Rottyper synkroniserad!");
        }

        /// <summary>
        /// Written as the DoWork body of a BackgroundWorker: progress goes through
        /// worker.ReportProgress, and cancellation is checked before each record. Any exception
        /// raised here, including network and parse errors, is caught at the end and logged with
        /// the URL masked.
        /// </summary>
        public void GetVismaExport(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Declared outside the try so the catch can log it; if building the URL throws, it is
            // still null, which the catch handles with ?? "".
            string url = null;
            try
            {
                MainForm.log(
                    "\nLaddar information från Cymevel fr.o.m. " + MainForm.instance.getFromDate() +
                    " t.o.m. " + MainForm.instance.getToDate() + ".");

                XmlDocument responseDoc = new XmlDocument();
                // The query carries the user id, the first seven characters of the stored password
                // as cert, the company registration number, the date range and version values. In
                // the installed version, commas are replaced by dots, and logText is the only
                // escaped value. Substring(0, 7) throws when the password is shorter than seven
                // characters, which ends in the catch.
                url = MainForm.instance.getServerAddress() + "business/GetVismaExport?s=" + DateTime.Now.Ticks + "&uid=" + 
                        MainForm.instance.user.idExternal + "&cert=" +
                        MainForm.instance.user.password.Substring(0, 7) +
                    "&registrationNumber=" + MainForm.instance.companyRegistrationNumber + "&fromDate=" +
                    MainForm.instance.getFromDate() + "&toDate=" + MainForm.instance.getToDate() + "&uncomp=1" +
                        "&vismaVersion="+Program.INSTALLED_VISMA_VERSION.Replace(",",".") +
                        "&programVersion=" + Program.getProgramVersion() +
                        "&logText=" + Uri.EscapeDataString(MainForm.instance.MessageTextBox.Text);
                    
                // Both export flags are always sent, as 1 or 0, taken from the two checkboxes.
                if (MainForm.instance.customerInvoiceCheckbox.Checked)
                {
                    url = url + "&exportCustomerInvoices=1";
                }
                else
                    url = url + "&exportCustomerInvoices=0";

                if (MainForm.instance.vendorInvoiceCheckbox.Checked)
                {
                    url = url + "&exportVendorInvoices=1";
                }
                else
                    url = url + "&exportVendorInvoices=0";

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                
                // XmlDocument.Load with a URL fetches the address and parses the body in one step;
                // a network or XML error jumps to the catch before anything is exported.
                responseDoc.Load(url);

                stopwatch.Stop();
                if (Program.DEBUG_LOG)
                {
                    MainForm.log("GetVismaExport call elapsed time=" + stopwatch.Elapsed);
                }

                XmlElement root = responseDoc.DocumentElement;
                XmlNodeList cn = root.ChildNodes;
                // Records are gathered by id first, so that rows can be attached to their parent
                // and invoices linked to customers before any export. Hashtable.Add throws on a
                // repeated id, which aborts the whole run through the catch.
                Hashtable hCustomer = new Hashtable();
                Hashtable hInvoice = new Hashtable();
                Hashtable hVendor = new Hashtable();
                Hashtable hVendorinvoice = new Hashtable();
                Hashtable hProject = new Hashtable();
                // Stays empty when the reply has no unpaidInvoices element;
                // getPaidInvoicesParameter then returns an empty string.
                string unpaidInvoicesStr="";

                // Child elements are handled in document order, and names not listed in the switch
                // are ignored.
                foreach (XmlNode child in cn)
                {
                    switch (child.Name)
                    {
                        // The reply's version is compared with this assembly's Major.Minor, e.g.
                        // "3.4" for 3.4.1.0. On any difference, the Update dialog is shown modally
                        // and the method returns without exporting or reporting back.
                        case "version":
                            string responseVersion = child.InnerText;
                            Version thisVersion = Assembly.GetExecutingAssembly().GetName().Version;
                            string currVersion = thisVersion.Major + "." + thisVersion.Minor;
                            if(responseVersion != currVersion)
                            {
                                Update update = new Update(responseVersion, currVersion);
                                update.ShowDialog();
                                return;
                            }
                            break;
                        case "inputVatAccount":
                            inputVatAccount = child.InnerText;
                            break;
                        case "outputVatAccount":
                            outputVatAccount = child.InnerText;
                            break;
                        case "inputForeignPaymentAccount":
                            inputForeignPaymentAccount = child.InnerText;
                            break;
                        case "outputForeignPaymentAccount":
                            outputForeignPaymentAccount = child.InnerText;
                            break;
                        case "customer":
                            Customer c = new Customer();
                            c.readXml(child);
                            hCustomer.Add(c.id, c);
                            break;
                        case "invoice":
                            Invoice i = new Invoice();
                            i.readXml(child);
                            hInvoice.Add(i.id, i);
                            break;
                        // A row is attached by looking up its parent in hInvoice, so the invoice
                        // element must come earlier in the reply. Otherwise the lookup gives null,
                        // the Add call throws and the catch ends the run.
                        case "invoicerow":
                            Invoicerow r = new Invoicerow();
                            r.readXml(child);
                            Invoice rowInvoice = (Invoice)hInvoice[r.invoice];
                            rowInvoice.rowList.Add(r);
                            break;
                        case "vendor":
                            Vendor v = new Vendor();
                            v.readXml(child);
                            hVendor.Add(v.id, v);
                            break;
                        case "vendorinvoice":
                            Vendorinvoice vi = new Vendorinvoice();
                            vi.readXml(child);
                            hVendorinvoice.Add(vi.id, vi);
                            break;
                        // Same ordering rule as invoice rows, checked against hVendorinvoice.
                        case "vendorinvoicerow":
                            Vendorinvoicerow vr = new Vendorinvoicerow();
                            vr.readXml(child);
                            Vendorinvoice rowVendorinvoice = (Vendorinvoice)hVendorinvoice[vr.vendorinvoice];
                            rowVendorinvoice.rowList.Add(vr);
                            break;
                        case "project":
                            Project p = new Project();
                            p.readXml(child);
                            hProject.Add(p.id, p);
                            break;
                        case "unpaidInvoices":
                            unpaidInvoicesStr = child.InnerText;
                            break;
                    }
                }

                // Denominator for every progress report. It counts each parsed record, including
                // invoices and vendor invoices that are later skipped, so the final percentage can
                // stay below 100.
                int total = hInvoice.Values.Count + hVendorinvoice.Values.Count + hCustomer.Values.Count + hVendor.Values.Count + hProject.Values.Count;
                int processed = 0;
                // Customers are exported before projects and invoices.
                foreach (Customer child in hCustomer.Values)
                {
                    // On cancellation the loop does not break: it sets e.Cancel and passes over
                    // the remaining items. The later phases and sendResponse still run, each
                    // skipping its work item by item.
                    if (!worker.CancellationPending)
                    {
                        // reversedVat is taken from the first invoice of this customer met while
                        // enumerating hInvoice; Hashtable order is not defined, so if a customer's
                        // invoices differ, either value may be used.
                        foreach (Invoice invoice in hInvoice.Values)
                        {
                            if (invoice.customer == child.id)
                            {
                                child.reversedVat = invoice.reversedVat;
                                break;
                            }
                        }
                        child.export();
                        processed++;
                    
                        // Integer percentage; e.g. processed 3 of total 8 gives 300 / 8 = 37, then
                        // 37 * 100 / 100 = 37. A loop body runs only when its table has a record,
                        // so total is at least 1 wherever this is computed.
                        int prog = processed * 100 / total*100/100;
                        worker.ReportProgress(prog);
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                // Projects are sorted with List.Sort, which uses Project's own comparison, before
                // export. isProjectEnabled is set to true here when any project arrives and is not
                // reset in this class.
                List<Project> plist = hProject.Values.Cast<Project>().ToList();
                if (plist.Count > 0)
                {
                    Program.isProjectEnabled = true;
                    plist.Sort();
                    foreach (Project child in plist)
                    {
                        if (!worker.CancellationPending)
                        {
                            child.export();
                            processed++;
                          
                            int prog = processed * 100 / total*100/100;
                            worker.ReportProgress(prog);
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                }
                
                // Semicolon-separated ids of records whose export returned true; sendResponse
                // posts them back.
                string exportedInvoiceIds = "";
                string exportedVendorinvoiceIds = "";

                // The "none to fetch" message appears only when customer invoices were requested;
                // with zero invoices and the box unchecked, the else branch runs with nothing to
                // loop over.
                if (hInvoice.Values.Count == 0 && MainForm.instance.customerInvoiceCheckbox.Checked)
                {
                    MainForm.log("Inga kundfakturor fanns att hämta.");
                }
                else
                {
                    Stopwatch invswatch = new Stopwatch();
                    invswatch.Start();
                    int InvCount = 0;
                    foreach (Invoice child in hInvoice.Values)
                    {
                        if (!worker.CancellationPending)
                        {

                            // An invoice whose customer id is not among the parsed customers is
                            // logged by number and skipped, so it is not reported as exported.
                            Customer customer = (Customer)hCustomer[child.customer];
                            if (customer != null)
                            {

                                try
                                {
                                    
                                    // The customer object is attached before export. An exception
                                    // from one invoice is logged with that invoice, and the loop
                                    // moves on to the next one without counting it toward
                                    // progress.
                                    child.customerObj = customer;
                                    if (child.export())
                                    {
                                        // The post-increment puts a separator before every id
                                        // except the first, e.g. ids 5 then 9 give "5;9".
                                        if (InvCount++ > 0)
                                        {
                                            exportedInvoiceIds += ";";
                                        }
                                        exportedInvoiceIds += child.id;
                                    }
                                    processed++;
                                
                                    int prog = processed * 100 / total*100/100;
                                    worker.ReportProgress(prog);
                                }
                                catch (Exception ex2)
                                {
                                    MainForm.log(ex2.Message + ". i=" + child.ToString());
                                    
                                }
                            }
                            else
                            {                                
                                MainForm.log("Kunde inte hitta någon kund till fakturan " + child.number);
                           }
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                    invswatch.Stop();
                    if(Program.DEBUG_LOG)
                    {
                        MainForm.log("Exporting invoices, total elapsed time=" + invswatch.Elapsed);
                    }
                }
                
                // Vendors are exported before vendor invoices, in the same way that customers
                // precede invoices.
                foreach (Vendor child in hVendor.Values)
                {
                    if (!worker.CancellationPending)
                    {
                        child.export();
                        processed++;
                   
                        int prog = processed * 100 / total*100/100;
                        worker.ReportProgress(prog);
                    }
                    else
                    {
                        e.Cancel = true;
                    }
                }
                if (hVendorinvoice.Values.Count == 0 && MainForm.instance.vendorInvoiceCheckbox.Checked)
                {
                    MainForm.log("Inga Leverantörsfakturor fanns att hämta.");
                }
                else
                {
                    // Every vendor invoice is linked to its vendor first. If any vendor is
                    // missing, each missing one is logged and no vendor invoice is exported at
                    // all.
                    List<Vendorinvoice> vilist = hVendorinvoice.Values.Cast<Vendorinvoice>().ToList();
                    bool isVendorInvoiceFound = true;
                    foreach (Vendorinvoice child in vilist)
                    {
                        Vendor v2 = (Vendor)hVendor[child.vendor];
                        if (v2 != null)
                        {
                            child.vendorObj = v2;
                        }
                        else
                        {
                            isVendorInvoiceFound = false;
                            MainForm.log("Kunde inte hitta någon leverantör till fakturanumret " + child.invoiceNumber);
                        }
                    }
                    if (isVendorInvoiceFound)
                    {
                        // Sorted with Vendorinvoice's own comparison before export.
                        vilist.Sort();
                        Stopwatch vinvwatch = new Stopwatch();
                        vinvwatch.Start();
                        int VInvCount = 0;
                        foreach (Vendorinvoice child in vilist)
                        {
                            if (!worker.CancellationPending)
                            {
                                if (child.export())
                                {
                                    if (VInvCount++ > 0)
                                    {
                                        exportedVendorinvoiceIds += ";";
                                    }
                                    // Each entry pairs the id with bookkeepingId, e.g. 12 and 340
                                    // give "12:340", and entries are joined with ";" as above.
                                    exportedVendorinvoiceIds += child.id + ":" + child.bookkeepingId;
                                }

                                processed++;
                          
                                int prog = processed * 100 / total*100/100;
                                worker.ReportProgress(prog);
                            }
                            else
                            {
                                e.Cancel = true;
                            }
                        }
                        vinvwatch.Stop();
                        if (Program.DEBUG_LOG)
                        {
                            MainForm.log("Exporting vendor invoices, total elapsed time=" + vinvwatch.Elapsed);
                        }

                    }
                }

                // Reporting back happens even when nothing was exported or the worker was
                // cancelled; the id strings are passed by ref, and sendResponse only reads them.
                if (sendResponse(ref exportedInvoiceIds, ref exportedVendorinvoiceIds
                    ,ref unpaidInvoicesStr, worker, e))
                {
                    MainForm.log("Återrapportering till Cymevel klart!");
                }
                else
                {
                    MainForm.log("Återrapportering till Cymevel misslyckades!");
                }
                
            }
            catch (Exception ex)
            {
                MainForm.log("Fel i hämtning: " + ex.Message);
                // The cert value, up to the next &, is masked before the URL is logged.
                MainForm.log("URL: " + Regex.Replace(url ?? "", "&cert=[^&]*", "&cert=*******"));
                MainForm.log(ex);
            }
        }

        /// <summary>
        /// Posts the outcome back as a form-urlencoded body and returns true only when the reply's
        /// response text parses to the integer 1. Errors while sending or reading the HTTP response
        /// are not caught here and reach the catch in GetVismaExport. A missing or non-numeric
        /// response value is caught, logged and turned into false.
        /// </summary>
        private bool sendResponse(ref string exportedInvoiceIds,ref string exportedVendorinvoiceIds
            ,ref string unpaidInvoicesStr, BackgroundWorker worker, DoWorkEventArgs e)
        {
            bool fSuccess = true;
            // Same identification parameters as the fetch, without the dates and export flags.
            string url = MainForm.instance.getServerAddress() +
                "business/UpdateVismaExport?s=" + DateTime.Now.Ticks + "&uid=" + MainForm.instance.user.idExternal + "&cert=" +
                         MainForm.instance.user.password.Substring(0, 7) +
                     "&registrationNumber=" + MainForm.instance.companyRegistrationNumber  + "&uncomp=1" +
                     "&vismaVersion=" + Program.INSTALLED_VISMA_VERSION.Replace(",", ".") +
                     "&programVersion=" + Program.getProgramVersion();

            // Only logText is escaped; it joins the message box text with the warnings collected
            // so far. The id lists go in as GetVismaExport built them, with ";" and ":" as
            // separators.
            string postData = "exportedInvoiceIds=" + exportedInvoiceIds +
                "&exportedVendorinvoiceIds=" + exportedVendorinvoiceIds +
                           "&logText=" + Uri.EscapeDataString(MainForm.instance.MessageTextBox.Text +  MainForm.instance.getWarnings()) ;
            // The paid-invoice scan runs only when the payments checkbox is set; it walks a local
            // table record by record.
            if(MainForm.instance.sendPaymentsCheckbox.Checked)
            {
                postData += "&paidInvoiceIds=" +  getPaidInvoicesParameter(unpaidInvoicesStr, worker, e);
            }
            
            // ContentLength is set from the UTF-8 byte count of the body rather than from the
            // string length.
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            WebRequest req = WebRequest.Create(url);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.ContentLength = byteArray.Length;

            // The request stream is closed in finally, so it is released even if Write throws.
            Stream stream = req.GetRequestStream();
            try
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }
            finally
            {
                stream.Close();
            }

            // Warnings collected so far are cleared once the body has been written.
            MainForm.instance.clearWarnings();

            // The reader, stream and response are closed in finally whether or not the XML parses.
            WebResponse response = req.GetResponse();
            stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            XmlDocument responseDoc = new XmlDocument();
            try
            {
                responseDoc.Load(reader);
            }
            finally
            {
                reader.Close();
                stream.Close();
                response.Close();
            }
            try
            {
                // The XPath takes the first text node under any response element; e.g.
                // <response>1</response> gives true and <response>0</response> gives false. A
                // missing node throws NullReferenceException and non-integer text throws
                // FormatException, and both are caught below.
                if (int.Parse(responseDoc.SelectSingleNode("//response/text()").InnerText) != 1)
                {
                    fSuccess = false;
                }
            }
            catch (Exception exception)
            {
                MainForm.log(exception);
                fSuccess = false;
            }

            return fSuccess;
        }

        /// <summary>
        /// Builds the paidInvoiceIds value from the semicolon-separated unpaid ids the server sent,
        /// using only local records dated after getTwoYearsAgo. With part-payment export enabled,
        /// it reads PART_PAYMENT_TABLE and emits ref:date:value:amount entries. Otherwise it reads
        /// OLD_TABLE, keeps zero-balance records and emits number or number:date. Any exception is
        /// logged and param is returned as it stands, which is empty when the failure came during a
        /// table scan.
        /// </summary>
        private string getPaidInvoicesParameter(string unpaidInvoicesStr, BackgroundWorker worker, DoWorkEventArgs e)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            Stopwatch progressUpdateStopWatch = new Stopwatch();
            progressUpdateStopWatch.Start();

            if (Program.DEBUG_LOG)
            {
                MainForm.log(unpaidInvoicesStr);
            }
            string param = "";
            try
            {
                // Keyed by the raw invoice number as a double; filled only in the non-part-payment
                // branch.
                var paidInvoices = new Dictionary<double, Invoice>();
                if (unpaidInvoicesStr != null && unpaidInvoicesStr.Trim().Length > 0)
                {
                    // Keys take the form netAmount_date_totalAmount, and values hold the double
                    // read into DueDateKey; filled only in the part-payment branch.
                    var partPayments = new Dictionary<string, double>();
                    // Adk integer date; only records with a later date are collected.
                    int twoYearsAgo = getTwoYearsAgo();
                    if (MainForm.instance.company.isExportPartPaymentEnabled())
                    {
                        // AdkCreateData returns a handle that AdkDeleteStruct releases in the
                        // finally below, even if reading throws.
                        int pData = Api.AdkCreateData(PART_PAYMENT_TABLE);
                        Api.AdkFirst(pData);
                        Api.ADKERROR pError = Api.AdkFind(pData);
                        int partPaymentWork = 0;
                        try
                        {
                            while (pError.lRc == ADK_SUCCESS)
                            {
                                if (!worker.CancellationPending)
                                {
                                    if (pError.lRc == ADK_SUCCESS)
                                    {
                                        int validFrom = 0;
                                        Api.AdkGetDate(pData, 2, ref validFrom);
                                        // Records dated on or before the cutoff are skipped
                                        // without a progress update.
                                        if (twoYearsAgo < validFrom)
                                        {
                                            double netAmount = -1;
                                            Api.AdkGetDouble(pData, 1, ref netAmount);
                                            double DueDateKey = -1;
                                            Api.AdkGetDouble(pData, 18, ref DueDateKey);
                                            // AdkLongToDate writes into a preallocated buffer, so
                                            // an 11-character string is created first; whatever it
                                            // holds after the call becomes part of the key.
                                            string validFromStr = new string(' ', 11);
                                            Api.AdkLongToDate(validFrom, ref validFromStr, 11);
                                            double totalAmount = -1;
                                            Api.AdkGetDouble(pData, 25, ref totalAmount);

                                            // E.g. netAmount 1001, date string D and totalAmount
                                            // 250 give the key "1001_D_250"; the part before the
                                            // first underscore is later compared with the unpaid
                                            // ids.
                                            string key = netAmount + "_" + validFromStr + "_" + totalAmount;
                                            // Dictionary.Add throws on a repeated key, which ends
                                            // the scan through the outer catch and leaves the
                                            // parameter empty.
                                            partPayments.Add(key, DueDateKey);
                                            partPaymentWork++;
                                            // The counter wraps at 10000 and is divided by 100, so
                                            // reported progress cycles from 0 to 99 as records
                                            // pass; e.g. the 2550th record reports 25 and the
                                            // 10050th reports 0.
                                            if (partPaymentWork == 10000)
                                            {
                                                partPaymentWork = 0;
                                            }
                                            int progperc = partPaymentWork / 100;


                                            worker.ReportProgress(progperc);
                                        }
                                    }
                                }
                                else
                                {
                                    // Cancellation sets e.Cancel, but the walk continues with
                                    // AdkNext and skips the work for each remaining record.
                                    e.Cancel = true;
                                }
                                pError = Api.AdkNext(pData);
                            }
                        }
                        finally
                        {
                            // Releases the table handle; the handle is passed to checkError for
                            // its message.
                            pError = Api.AdkDeleteStruct(pData);
                            VismaUtil.checkError(pError, "Failed to remove pData", "" + pData);
                        }

                        if (Program.DEBUG_LOG)
                        {
                            MainForm.log("Number of part payments found:" + partPayments.Count);
                        }
                    }
                    else
                    {
                        // This branch walks OLD_TABLE in the sort order set here; checkError
                        // reports a failure to set that order.
                        int oldPData = Api.AdkCreateData(OLD_TABLE);
                        Api.ADKERROR oldError = Api.AdkSetSortOrder(oldPData,
                            Api.ADK_SORT_ORDER.ADK_OLD_BY_COUNTER_DEBIT_TYPE_NR);
                        VismaUtil.checkError(oldError, "Sort order", "" + Api.ADK_SORT_ORDER.ADK_OLD_BY_COUNTER_DEBIT_TYPE_NR);
                        Api.AdkFirst(oldPData);

                        int Work = 0;
                        // The walk starts from the result of AdkFind2 and continues with AdkNext
                        // while the return code is ADK_SUCCESS.
                        oldError = Api.AdkFind2(oldPData, 0);
                        try
                        {
                            while (oldError.lRc == ADK_SUCCESS)
                            {
                                if (!worker.CancellationPending)
                                {
                                    int oldDebitDate = 0;
                                    Api.AdkGetDate(oldPData, 8, ref oldDebitDate);
                                    if (twoYearsAgo < oldDebitDate)
                                    {
                                        double oldBalance = -1;
                                        // oldBalance starts at -1, so a value that is still -1
                                        // afterwards is treated below as not retrieved.
                                        Api.AdkGetDouble(oldPData, 62, ref oldBalance);

                                        double invoiceRef = lookupInvoiceNumber(oldPData);
                                        // Only a balance of exactly 0 counts as paid. For example,
                                        // 0.004 is logged as small and -1 as unreadable; any other
                                        // balance is passed over without a message.
                                        if (oldBalance == 0)
                                        {
                                            int oldMaturity = 0;
                                            Api.AdkGetDate(oldPData, 120, ref oldMaturity);
                                            string oldMaturityStr = new string(' ', 11);
                                            Api.AdkLongToDate(oldMaturity, ref oldMaturityStr, 11);
                                            Invoice invoice = new Invoice();
                                            invoice.number = (long)invoiceRef; //Observera som det inte är något egentligt nr som tas in
                                            invoice.paymentDateString = oldMaturityStr;
                                            // Keyed by the double, so a repeated invoice number
                                            // throws and aborts the scan through the outer catch.
                                            paidInvoices.Add(
                                                invoiceRef,
                                                invoice
                                            );
                                        }

                                        else if (oldBalance == -1)
                                        {
                                            MainForm.instance.logWarning("Balance could not be retrieved for ignored invoice " +
                                                invoiceRef + ": " + oldBalance);
                                        }

                                        else if (oldBalance < 1.0 && oldBalance > -1)
                                        {
                                            MainForm.instance.logWarning("Balance is small for ignored invoice " +
                                                invoiceRef + ": " + oldBalance);
                                        }
                                        Work++;
                                        if (Work == 10000)
                                        {
                                            Work = 0;
                                        }
                                        int progPerc = Work / 100;
                                        worker.ReportProgress(progPerc);
                                    }
                                }
                                else
                                {
                                    e.Cancel = true;
                                }
                                oldError = Api.AdkNext(oldPData);
                            }
                        }
                        finally
                        {
                            oldError = Api.AdkDeleteStruct(oldPData);
                            VismaUtil.checkError(oldError, "Failed to remove oldPData", "" + oldPData);
                        }

                        if (Program.DEBUG_LOG)
                        {
                            MainForm.log("Number of customer invoices in Visma database: " + Work);
                            MainForm.log("Number of paid invoices found:" + paidInvoices.Count);
                        }
                    }

                    // Counts emitted entries, so that ";" appears only between them.
                    var invoiceCount = 0;
                    if (MainForm.instance.company.isExportPartPaymentEnabled())
                    {
                        // For each unpaid id, every part-payment key is scanned, so one id can
                        // yield several entries and an id with no match yields none.
                        foreach (string unpaidInvoiceStr in unpaidInvoicesStr.Split(';'))
                        {
                            foreach (KeyValuePair<string, double> entry in partPayments)
                            {
                                string key = entry.Key;
                                // refNo is the text before the first underscore, i.e. netAmount as
                                // it was turned into a string when the key was built; the match is
                                // an exact string comparison.
                                string refNo = key.Substring(0, key.IndexOf("_"));
                                if (refNo == unpaidInvoiceStr)
                                {
                                    if (invoiceCount++ > 0)
                                    {
                                        param += ";";
                                    }
                                    // Splitting the rest at its first underscore gives the date
                                    // and totalAmount; e.g. key "1001_D_250" with value 7 becomes
                                    // "1001:D:7:250".
                                    int posFirstUnderScore = key.IndexOf("_");
                                    string rest = key.Substring(posFirstUnderScore + 1, key.Length - posFirstUnderScore - 1);
                                    string paymentDateStr = rest.Substring(0, rest.IndexOf("_"));
                                    string restAmountStr = rest.Substring(rest.IndexOf("_") + 1, rest.Length - rest.IndexOf("_") - 1);


                                    param += (refNo + ":" + paymentDateStr + ":" + entry.Value + ":" + restAmountStr);
                                }
                            }
                        }
                    }
                    else
                    {
                        // This branch compares each unpaid id with the double key turned into a
                        // string; e.g. 1001.0 prints as "1001" and matches "1001".
                        foreach (string unpaidInvoiceStr in unpaidInvoicesStr.Split(';'))
                        {
                            foreach (KeyValuePair<double, Invoice> entry in paidInvoices)
                            {
                                if ("" + entry.Key == unpaidInvoiceStr)
                                {
                                    if (invoiceCount++ > 0)
                                    {
                                        param += ";";
                                    }


                                    // Appends the number alone when paymentDateString is blank
                                    // after trimming; otherwise it appends number:date with the
                                    // untrimmed date string.
                                    param += entry.Value.number + (entry.Value.paymentDateString.Trim() != "" ? ":" +
                                        entry.Value.paymentDateString : "");
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e3)
            {
                MainForm.log(e3);
            }
            stopwatch.Stop();
            if (Program.DEBUG_LOG)
            {
                MainForm.log("getPaidInvoicesParameter elapsed time=" + stopwatch.Elapsed);
            }
            return param;
        }

        /// <summary>
        /// Reads field 0 of the current record as the invoice number and warns when the value looks
        /// unusable. It starts at -1, so a result that still prints as "-1" is reported as not an
        /// invoice number. A fractional value such as 1001.5 prints differently from its long form
        /// "1001" and is warned about, because the paid list is keyed by the double but prints the
        /// truncated number. The raw double is returned unchanged.
        /// </summary>
        private double lookupInvoiceNumber(int pData)
        {
            double invoiceRef = -1;

            Api.AdkGetDouble(pData, 0, ref invoiceRef);
            string invoiceRefStrDouble = "" + invoiceRef;

            double initValue = -1;
            if (invoiceRefStrDouble == "" + initValue)
            {
                MainForm.instance.logWarning("Lookup of invoice number gave not invoice number");
            }

            string invoiceRefStrLong = "" + (long)invoiceRef;
            if (invoiceRefStrDouble != invoiceRefStrLong)
            {
                MainForm.instance.logWarning("invoiceNumber may be misplaced in Dictionary. invoiceNumber as a double: " +
                    invoiceRef + " invoiceNumber as a string obtained from long: " + invoiceRefStrLong +
                    " invoiceNumber as a string obtained from double: " + invoiceRefStrDouble);
            }
            return invoiceRef;
        }

        /// <summary>
        /// The cutoff is 730 days before now rather than two calendar years, so a leap day shifts
        /// it by one. It passes through DateUtil.formatDate and AdkDateToLong to become an Adk
        /// integer date, and callers compare it with &lt;, relying on later dates giving larger
        /// integers.
        /// </summary>
        private int getTwoYearsAgo()
        {
            DateTime twoYearsAgo = DateTime.Now.AddDays(-365*2);
            string dateStr = DateUtil.formatDate(twoYearsAgo);
            int julianDate = 0;
            Api.AdkDateToLong(ref dateStr, ref julianDate);
            return julianDate;
        }
    }                               
}
