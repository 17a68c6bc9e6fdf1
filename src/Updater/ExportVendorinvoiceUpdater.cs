/*
 * Sends unpaid supplier invoices from the accounting database to a remote server as form posts,
 * and marks each accepted invoice in its note field so that it is not sent again.
 * ExportVendorInvoices runs listInvoices on a BackgroundWorker and logs any exception.
 * listInvoices scans the invoice headers twice with the same filters: the first pass only counts
 * matching invoices to size the progress percentage, and the second builds and posts each invoice
 * with its lines. The date range comes from the main form's pickers, and the get helpers wrap the
 * Adk read calls with error checks.
 */
using System;
using System.Text;
using AdkNet4Wrapper;
using System.Windows.Forms;
using System.ComponentModel;
using SolraZo.Utils;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using SolraZo.Struct;
using System.Xml;

namespace SolraZo.Updater
{
    class ExportVendorinvoiceUpdater : Updater
    {
        /// <summary>
        /// Note text written into a sent invoice; both passes skip any header whose note already
        /// equals it.
        /// </summary>
        public const string IMPORTED_TO_CYMEVEL = "Inläst till Cymevel";

        /// <summary>
        /// Adk identifiers for the supplier invoice header table, its header fields and the fields
        /// of its line records.
        /// </summary>
        private const int ADK_DB_SUP_INV_HEAD = 8;

        private const int ADK_SUP_INV_HEAD_VOUCHERNR = 0;
        private const int ADK_SUP_INV_HEAD_SUPPLIER_NUMBER = 1;
        private const int ADK_SUP_INV_HEAD_NAME1 = 2;
        private const int ADK_SUP_INV_HEAD_SUPPLIER_POST_GIRO = 3;
        private const int ADK_SUP_INV_HEAD_REFERENCENR = 4;
        private const int ADK_SUP_INV_HEAD_SUPPLIER_BANK_GIRO = 5;
        private const int ADK_SUP_INV_HEAD_INVOICE_NUMBER = 6;
        private const int ADK_SUP_INV_HEAD_INVOICE_DATE = 8;
        private const int ADK_SUP_INV_HEAD_DUE_DATE = 9;
        private const int ADK_SUP_INV_HEAD_IS_CREDITED = 12;
        private const int ADK_SUP_INV_HEAD_AMOUNT_SIG = 13;
        private const int ADK_SUP_INV_HEAD_VAT_AMOUNT_SIG = 16;
        private const int ADK_SUP_INV_HEAD_FULLY_PAID = 20;
        private const int ADK_SUP_INV_HEAD_NOTE2_NOTE_TEXT = 24;
        private const int ADK_SUP_INV_HEAD_ROWS = 36;
        private const int ADK_SUP_INV_HEAD_NROWS = 37;

        private const int ADK_SUP_INV_LINE_COST_PER_PIECE = 10;
        private const int ADK_SUP_INV_LINE_ACCOUNT = 11;
        private const int ADK_SUP_INV_LINE_PROJNO = 13;
        private const int ADK_SUP_INV_LINE_TEXT_LINE_1 = 14;

        /// <summary>
        /// Sort orders cast from raw numbers: by date for the scans in listInvoices, and by voucher
        /// number for the lookup in markVendorinvoiceAsTransferred.
        /// </summary>
        private const Api.ADK_SORT_ORDER SORT_ORDER_BY_DATE = (Api.ADK_SORT_ORDER)220;
        private const Api.ADK_SORT_ORDER SORT_ORDER_BY_NUMBER = (Api.ADK_SORT_ORDER)14;

        private static ExportVendorinvoiceUpdater _Instance;
        /// <summary>
        /// Creates the instance on first access and returns the same one on later calls.
        /// </summary>
        public static ExportVendorinvoiceUpdater Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ExportVendorinvoiceUpdater();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Runs on the worker thread. An exception from either pass, a web call or the response
        /// parsing ends the export and is logged instead of thrown, and the success message is then
        /// not written.
        /// </summary>
        public void ExportVendorInvoices(BackgroundWorker worker, DoWorkEventArgs e)
        {
            try
            {
                listInvoices(false, worker, e);
                MainForm.log("\nLeverantörsfakturor exporterade till Cymevel!");
            }
            catch (Exception ex)
            {
                MainForm.log("Fel i hämtning: " + ex.Message);
                MainForm.log(ex);
            }
        }

        /// <summary>
        /// Reads a text field into a 500-space buffer that is passed to AdkGetStr with its length,
        /// reports any error through checkError, and returns the buffer content after a UTF-8
        /// encode and decode round trip.
        /// </summary>
        private String getString(int pData, int key)
        {
            String s = new String(' ', 500);
            Api.ADKERROR error;
            error = Api.AdkGetStr(pData, key, ref s, s.Length);
            VismaUtil.checkError(error, "key=" + key, "");

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
            String str = System.Text.Encoding.UTF8.GetString(bytes);
            
            return str;
        }

        /// <summary>
        /// value starts at 0, so a read that leaves it unchanged yields 0.
        /// </summary>
        private double getDouble(int pData, int key)
        {
            double value = 0;
            Api.ADKERROR error;
            error = Api.AdkGetDouble(pData, key, ref value);
            VismaUtil.checkError(error, "key=" + key, "");
            return value;
        }

        /// <summary>
        /// The boolean comes back as an int; callers compare it with 1.
        /// </summary>
        private int getBool(int pData, int key)
        {
            int value = 0;
            Api.ADKERROR error;
            error = Api.AdkGetBool(pData, key, ref value);
            VismaUtil.checkError(error, "key=" + key, "");
            return value;
        }

        /// <summary>
        /// Reads the date as an integer, converts it to an 11-character date string with
        /// AdkLongToDate, and parses that string with DateUtil.getDateTime.
        /// </summary>
        private DateTime getDateTime(int pData, int key)
        {
            int julian = 0;
            Api.ADKERROR error;
            error = Api.AdkGetDate(pData, key, ref julian);
            VismaUtil.checkError(error, "key=" + key + ", julian", "" + julian);
            
            string date = new String(' ', 11);
            Api.AdkLongToDate(julian, ref date, 11);

            return DateUtil.getDateTime(date);
        }

        private void listInvoices(bool export, BackgroundWorker worker, DoWorkEventArgs e)
        {
            // pData is declared outside the try so that the finally block can release whichever
            // header struct is current, including the one from the second pass.
            int pData = 0;
            try
            {
                Api.ADKERROR error;

                pData = Api.AdkCreateData(ADK_DB_SUP_INV_HEAD);

                // Scans in date order; the from date written into the timestamp field gives
                // AdkFind its starting key.
                error = Api.AdkSetSortOrder(pData, SORT_ORDER_BY_DATE);
                VismaUtil.checkError(error, "Sort order", SORT_ORDER_BY_DATE + "");

                int timestampKey = 0;
                Api.AdkGetTimestampField(pData, ref timestampKey);

                // Both bounds are zeroed with DateUtil.zeroDateTime, and each invoice date is then
                // checked against them inclusively.
                DateTime fromDateTime = DateUtil.zeroDateTime(MainForm.instance.fromDateTimePicker.Value);
                DateTime toDateTime = DateUtil.zeroDateTime(MainForm.instance.toDateTimePicker.Value);

                int fromDateJulian = 0;
                String fromDateString = DateUtil.formatTime(fromDateTime);
                error = Api.AdkDateTimeToLong(ref fromDateString, ref fromDateJulian);
                error = Api.AdkSetDate(pData, timestampKey, fromDateJulian);
                VismaUtil.checkError(error, "fromDateJulian", fromDateJulian + "");

                // rows counts the invoices that pass every filter in this first pass; it later
                // becomes the divisor of the progress percentage.
                int rows = 0;

                error = Api.AdkFind(pData);
                while (error.lRc == 0)
                {
                    string noteText2 = getString(pData, ADK_SUP_INV_HEAD_NOTE2_NOTE_TEXT);

                    // Filters, in order: not already marked as sent, not fully paid, invoice date
                    // inside the chosen range, and at least one line whose project number
                    // Project.isFromCymevel accepts.
                    if(noteText2 != IMPORTED_TO_CYMEVEL)
                    {
                        if(getBool(pData, ADK_SUP_INV_HEAD_FULLY_PAID) != 1)
                        {
                            DateTime invoiceDate = getDateTime(pData, ADK_SUP_INV_HEAD_INVOICE_DATE);
                            if(invoiceDate >= fromDateTime && invoiceDate <= toDateTime)
                            {
                                bool usedForProject = false;
                                // The line count comes back as a double, and the loop compares its
                                // int index against it.
                                double nrInvoiceLines = getDouble(pData, ADK_SUP_INV_HEAD_NROWS);

                                for (int j = 0; j < nrInvoiceLines; j++)
                                {
                                    int pDataRow = 0;
                                    error = Api.AdkGetData(pData, ADK_SUP_INV_HEAD_ROWS, j, ref pDataRow);
                                    VismaUtil.checkError(error, "pDataRow", "");

                                    String name = getString(pDataRow, ADK_SUP_INV_LINE_TEXT_LINE_1);
                                    // Lines whose first text is "Total" or "Moms" are not examined
                                    // for a project number.
                                    if (name != "Total" && name != "Moms")
                                    {
                                        String projectNumber = getString(pDataRow, ADK_SUP_INV_LINE_PROJNO);
                                        if (projectNumber != null && projectNumber.Length > 0 && Struct.Project.isFromCymevel(projectNumber))
                                        {
                                            usedForProject = true;
                                        }
                                    }
                                }

                                if (usedForProject)
                                {
                                    rows++;
                                }
                            }
                        }
                    }

                    error = Api.AdkNext(pData);
                }

                // The counting struct is freed and a fresh one is set up the same way, so the
                // second scan starts from the same key with the same filters.
                error = Api.AdkDeleteStruct(pData);
                VismaUtil.checkError(error, "Failed to remove pData", pData + "");

                pData = Api.AdkCreateData(ADK_DB_SUP_INV_HEAD);

                error = Api.AdkSetSortOrder(pData, SORT_ORDER_BY_DATE);
                VismaUtil.checkError(error, "Sort order", SORT_ORDER_BY_DATE + "");

                timestampKey = 0;
                Api.AdkGetTimestampField(pData, ref timestampKey);

                fromDateTime = DateUtil.zeroDateTime(MainForm.instance.fromDateTimePicker.Value);
                toDateTime = DateUtil.zeroDateTime(MainForm.instance.toDateTimePicker.Value);

                fromDateJulian = 0;
                fromDateString = DateUtil.formatTime(fromDateTime);
                error = Api.AdkDateTimeToLong(ref fromDateString, ref fromDateJulian);
                error = Api.AdkSetDate(pData, timestampKey, fromDateJulian);
                VismaUtil.checkError(error, "fromDateJulian", fromDateJulian + "");

                int rowsFinal = 0;

                error = Api.AdkFind(pData);
                while (error.lRc == 0)
                {
                    // Once cancellation is requested, e.Cancel is set and the loop still advances
                    // record by record to the end of the scan without doing further work.
                    if(!worker.CancellationPending)
                    {
                        string noteText2 = getString(pData, ADK_SUP_INV_HEAD_NOTE2_NOTE_TEXT);

                        if(noteText2 != IMPORTED_TO_CYMEVEL)
                        {
                            if(getBool(pData, ADK_SUP_INV_HEAD_FULLY_PAID) != 1)
                            {
                                DateTime invoiceDate = getDateTime(pData, ADK_SUP_INV_HEAD_INVOICE_DATE);
                                if(invoiceDate >= fromDateTime && invoiceDate <= toDateTime)
                                {
                                    bool usedForProject = false;

                                    // These header values are read for every invoice in range,
                                    // before it is known whether any of its lines belongs to a
                                    // project.
                                    String vendorNr = getString(pData, ADK_SUP_INV_HEAD_SUPPLIER_NUMBER);
                                    String vendorName = getString(pData, ADK_SUP_INV_HEAD_NAME1);
                                    String vendorBankgiro = getString(pData, ADK_SUP_INV_HEAD_SUPPLIER_BANK_GIRO);
                                    String vendorPlusgiro = getString(pData, ADK_SUP_INV_HEAD_SUPPLIER_POST_GIRO);
                                    String credit = getString(pData, ADK_SUP_INV_HEAD_IS_CREDITED);
                                    DateTime dueDate = getDateTime(pData, ADK_SUP_INV_HEAD_DUE_DATE);
                                    String invoiceNumber = getString(pData, ADK_SUP_INV_HEAD_INVOICE_NUMBER);
                                    double vatPrice = getDouble(pData, ADK_SUP_INV_HEAD_VAT_AMOUNT_SIG);
                                    double price = getDouble(pData, ADK_SUP_INV_HEAD_AMOUNT_SIG);
                                    String ocrNumber = getString(pData, ADK_SUP_INV_HEAD_REFERENCENR);
                                    double bookkeepingId = getDouble(pData, ADK_SUP_INV_HEAD_VOUCHERNR);
                                    double nrInvoiceLines = getDouble(pData, ADK_SUP_INV_HEAD_NROWS);

                                    // Each kept line appends fields prefixed with "&row" plus a
                                    // counter that advances only for kept lines, so the indices
                                    // stay contiguous. Example: lines "Pipe", "Moms" and "Valve"
                                    // give "&row0AccountNumber=…" for Pipe and "&row1…" for Valve,
                                    // and Moms is skipped.
                                    String invoiceLineData = "";
                                    int row = 0;

                                    for (int j = 0; j < nrInvoiceLines; j++)
                                    {
                                        String rowPrefix = "&row" + row;

                                        int pDataRow = 0;
                                        error = Api.AdkGetData(pData, ADK_SUP_INV_HEAD_ROWS, j, ref pDataRow);
                                        VismaUtil.checkError(error, "pDataRow", "");

                                        String name = getString(pDataRow, ADK_SUP_INV_LINE_TEXT_LINE_1);
                                        if (name != "Total" && name != "Moms")
                                        {
                                            String projectNumber = getString(pDataRow, ADK_SUP_INV_LINE_PROJNO);
                                            if (projectNumber != null && projectNumber.Length > 0 && Struct.Project.isFromCymevel(projectNumber))
                                            {
                                                usedForProject = true;
                                            }

                                            invoiceLineData += rowPrefix + "AccountNumber=" + Uri.EscapeDataString(getString(pDataRow, ADK_SUP_INV_LINE_ACCOUNT));
                                            invoiceLineData += rowPrefix + "ProjectNumber=" + Uri.EscapeDataString(projectNumber);
                                            invoiceLineData += rowPrefix + "Name=" + Uri.EscapeDataString(name);
                                            // The price is appended as VismaUtil.getDouble returns
                                            // it, without escaping.
                                            invoiceLineData += rowPrefix + "Price=" + VismaUtil.getDouble(pDataRow, ADK_SUP_INV_LINE_COST_PER_PIECE);

                                            row++;
                                        }
                                    }

                                    // Only invoices with at least one project line are posted; the
                                    // rest are passed over without a log line.
                                    if (usedForProject)
                                    {
                                        // The query string carries a ticks value, the user's
                                        // external id, the first seven characters of the password,
                                        // the company registration number, the date range and two
                                        // version numbers, with commas in the installed version
                                        // replaced by dots.
                                        String url = MainForm.instance.getServerAddress() + "business/UpdateVismaVendorinvoice" +
                                                "?s=" + DateTime.Now.Ticks + 
                                                "&uid=" + MainForm.instance.user.idExternal + 
                                                "&cert=" + MainForm.instance.user.password.Substring(0, 7) + 
                                                "&registrationNumber=" + MainForm.instance.companyRegistrationNumber + 
                                                "&fromDate=" + MainForm.instance.getFromDate() + 
                                                "&toDate=" + MainForm.instance.getToDate() + 
                                                "&uncomp=1&vismaVersion=" + Program.INSTALLED_VISMA_VERSION.Replace(",", ".") +
                                                "&programVersion=" + Program.getProgramVersion();

                                        String vendorinvoiceData = "";
                                        vendorinvoiceData += "vendorNumber=" + Uri.EscapeDataString(vendorNr);
                                        vendorinvoiceData += "&vendorName=" + Uri.EscapeDataString(vendorName);
                                        vendorinvoiceData += "&vendorBankgiro=" + Uri.EscapeDataString(vendorBankgiro);
                                        vendorinvoiceData += "&vendorPlusgiro=" + Uri.EscapeDataString(vendorPlusgiro);
                                        // The credit flag is 1 when the credited field is "K" or
                                        // "k", and 0 otherwise.
                                        vendorinvoiceData += "&credit=" + (credit == "K" || credit == "k" ? 1 : 0);
                                        vendorinvoiceData += "&invoiceNumber=" + Uri.EscapeDataString(invoiceNumber);
                                        vendorinvoiceData += "&invoiceDate=" + DateUtil.formatDate(invoiceDate);
                                        vendorinvoiceData += "&dueDate=" + DateUtil.formatDate(dueDate);
                                        vendorinvoiceData += "&vatPrice=" + vatPrice;
                                        vendorinvoiceData += "&price=" + price;
                                        vendorinvoiceData += "&ocrNumber=" + Uri.EscapeDataString(ocrNumber);
                                        vendorinvoiceData += "&bookkeepingId=" + bookkeepingId;
                                        vendorinvoiceData += invoiceLineData;

                                        // The body is UTF-8 form data, so ContentLength is set
                                        // from the encoded byte count rather than from the string
                                        // length.
                                        byte[] postBytes = Encoding.UTF8.GetBytes(vendorinvoiceData);
                                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                                        request.Method = "POST";
                                        request.ContentType = "application/x-www-form-urlencoded";
                                        request.ContentLength = postBytes.Length;

                                        System.IO.Stream requestStream = request.GetRequestStream();
                                        try
                                        {
                                            requestStream.Write(postBytes, 0, postBytes.Length);
                                        }
                                        finally
                                        {
                                            requestStream.Close();
                                        }

                                        HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                                        System.IO.Stream theResponseStream = response.GetResponseStream();
                                        System.IO.StreamReader streamReader = new System.IO.StreamReader(theResponseStream);

                                        XmlDocument xmlDoc = new XmlDocument();
                                        // Setting XmlResolver to null stops the parser from
                                        // fetching external resources that the response refers to.
                                        xmlDoc.XmlResolver = null;
                                        try
                                        {
                                            xmlDoc.Load(streamReader);
                                        }
                                        finally
                                        {
                                            streamReader.Close();
                                            theResponseStream.Close();
                                            response.Close();
                                        }

                                        // The text of the response element must parse as an
                                        // integer, and only 1 counts as success; non-numeric text
                                        // throws out to ExportVendorInvoices.
                                        bool responseOk = int.Parse(xmlDoc.SelectSingleNode("//response/text()").InnerText) == 1;

                                        if (responseOk)
                                        {
                                            // Marking the invoice is what keeps later runs from
                                            // sending it again, through the note text check.
                                            markVendorinvoiceAsTransferred(bookkeepingId);
                                        }
                                        else
                                        {
                                            MainForm.log("FEL: Leverantörsfaktura " + bookkeepingId + " gick inte att föra över till Cymevel.");
                                        }

                                        // rowsFinal counts every posted invoice, accepted or not.
                                        // Example: with rows = 3, the first post gives ((1 * 100)
                                        // / 3) * 100 / 100 = 33 in integer arithmetic.
                                        rowsFinal++;
                                        int percent = ((rowsFinal * 100) / rows) * 100 / 100;
                                        worker.ReportProgress(percent);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        e.Cancel = true;
                    }

                    error = Api.AdkNext(pData);
                }
            }
            finally
            {
                // Releases the header struct of whichever pass was active when the method left,
                // whether it ended normally or through an exception.
                VismaUtil.checkError(Api.AdkDeleteStruct(pData), "Failed to remove pData", pData + "");
            }
        }

        /// <summary>
        /// Looks up the header whose voucher number equals bookkeepingId, writes
        /// IMPORTED_TO_CYMEVEL into its note field and saves it. The loop body always ends in a
        /// break, so at most the first record found is changed, and the success line is logged only
        /// when AdkUpdate returns lRc 0.
        /// </summary>
        private void markVendorinvoiceAsTransferred(double bookkeepingId)
        {
            Api.ADKERROR error;
            int pData = Api.AdkCreateData(ADK_DB_SUP_INV_HEAD);

            error = Api.AdkSetSortOrder(pData, SORT_ORDER_BY_NUMBER);
            VismaUtil.checkError(error, "Sort order", SORT_ORDER_BY_NUMBER + "");

            error = Api.AdkSetDouble(pData, ADK_SUP_INV_HEAD_VOUCHERNR, bookkeepingId);
            VismaUtil.checkError(error, "Failed to set bookkeepingId to oldPData", bookkeepingId + "");

            error = Api.AdkFind(pData);
            while (error.lRc == 0)
            {
                String noteText2 = IMPORTED_TO_CYMEVEL;
                error = Api.AdkSetStr(pData, ADK_SUP_INV_HEAD_NOTE2_NOTE_TEXT, ref noteText2);
                VismaUtil.checkError(error, "ADK_SUP_INV_HEAD_NOTE2", "");

                error = Api.AdkUpdate(pData);
                VismaUtil.checkError(error, "Uppdatera Leverantörsfaktura", ToString());
                if (error.lRc != 0)
                {
                    break;
                }

                MainForm.log("Leverantörsfaktura " + bookkeepingId + " överförd till Cymevel.");
                break;
            }
            Api.AdkDeleteStruct(pData);
        }
    }
}
