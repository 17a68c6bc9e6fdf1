/*
 * Holds one supplier invoice read from XML and writes it into the accounting system through the
 * ADK API. readXml fills the public fields from child elements, and CompareTo orders invoices.
 * export builds a native supplier-invoice record: it sets the header fields, writes one row per
 * Vendorinvoicerow, adds balancing VAT rows for reverse-charge or EU purchases, and then adds the
 * record. When the add reports a duplicate, export searches for the stored invoice with the same
 * supplier and invoice number and adopts its running number. vendorObj must be set before ToString
 * or export, because both dereference it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AdkNet4Wrapper;
using SolraZo.Utils;
using System.Diagnostics;
using SolraZo.Updater;

namespace SolraZo.Struct
{
    public class Vendorinvoice : Struct, IComparable<Vendorinvoice>
    {
        /// <summary>
        /// These are the values of type as read from XML. export distinguishes only
        /// TYPE_CREDIT_NOTE and writes every other value as an ordinary invoice.
        /// </summary>
        public const long TYPE_UNKNOWN = 0;
        public const long TYPE_INVOICE = 10000;
        public const long TYPE_CREDIT_NOTE = 10001;

        public String id, vendor;
        public long type, cTime;
        public String invoiceNumber, yourReference;
        /// <summary>
        /// Both are rounded to two decimals on read. price is also the base for the 25% VAT rows in
        /// export.
        /// </summary>
        public double price, vatPrice;
        public long invoiceDate, dueDate;
        public String contentInvoice, ocrNumber;
        public String iban;
        /// <summary>
        /// Holds the system's running invoice number. When it is positive, export uses it to locate
        /// an existing record. Afterwards it is overwritten with the number the system assigned or
        /// already held.
        /// </summary>
        public double bookkeepingId;
        public String orderNumber;
        public String attestUserString, contentIdExternal;
        /// <summary>
        /// Each flag adds a pair of balancing VAT rows in export. The XML value "1" means true, and
        /// anything else means false.
        /// </summary>
        public bool reversedVat, foreignPayment;
        public String currencyCode;
        /// <summary>
        /// Passed to the system only when positive.
        /// </summary>
        public double exchangeRate;

        public List<Vendorinvoicerow> rowList;
        public Vendor vendorObj;


        public Vendorinvoice()
        {
            // Created here so validate and export can iterate without null checks, even when no
            // rows were added.
            this.rowList = new List<Vendorinvoicerow>();
        }


        public override String ToString()
        {
            return this.vendorObj.name + " -  Bokförings-ID: " + this.bookkeepingId + ", Belopp inkl. moms: " + this.price;
        }
        public void readXml(XmlNode xml)
        {
            // Elements are matched by exact name, and unknown ones are ignored. A repeated element
            // overwrites the earlier value, and fields with no element keep their defaults.
            foreach (XmlNode n in xml.ChildNodes)
            {
                switch (n.Name)
                {
                    case "id": this.id = n.InnerText; break;
                    case "vendor": this.vendor = n.InnerText; break;
                    // The Struct parsers turn "3.00" into 3, but a non-zero fraction or an empty
                    // value makes the read throw.
                    case "type": this.type = ParseInt64(n.InnerText); break;
                    case "cTime": this.cTime = ParseInt64(n.InnerText); break;
                    case "invoiceNumber": this.invoiceNumber = n.InnerText; break;
                    case "yourReference": this.yourReference = n.InnerText; break;
                    case "price": this.price = ParseDouble(n.InnerText); break;
                    case "vatPrice": this.vatPrice = ParseDouble(n.InnerText); break;
                    case "invoiceDate": this.invoiceDate = ParseInt64(n.InnerText); break;
                    case "dueDate": this.dueDate = ParseInt64(n.InnerText); break;
                    case "contentInvoice": this.contentInvoice = n.InnerText; break;
                    case "ocrNumber": this.ocrNumber = n.InnerText; break;
                    case "iban": this.iban = n.InnerText; break;
                    // Parsed as a 32-bit integer and widened to double. An empty element gives 0,
                    // which export treats as having no running number.
                    case "bookkeepingId": this.bookkeepingId = ParseInt32(n.InnerText); break;
                    case "orderNumber": this.orderNumber = n.InnerText; break;
                    case "attestUserString": this.attestUserString = n.InnerText; break;
                    case "contentIdExternal": this.contentIdExternal = n.InnerText; break;
                    case "reversedVat": this.reversedVat = n.InnerText.Equals("1"); break;
                    case "foreignPayment": this.foreignPayment = n.InnerText.Equals("1"); break;
                    case "currencyCode": this.currencyCode = n.InnerText; break;
                    // Unlike price, the exchange rate keeps all of its decimals.
                    case "exchangeRate": this.exchangeRate = ParseDoubleNonRounded(n.InnerText); break;
                }
            }
        }

        public int CompareTo(Vendorinvoice compareVendorinvoice)
        {
            int result = 0;
            try
            {
                // The company setting is read at each comparison and chooses creation time or
                // invoice date as the key. The vendor name breaks ties, so with equal dates "Alfa"
                // sorts before "Beta".
                if (MainForm.instance.company.isVendorinvoiceSortByCtime())
                {
                    result = this.cTime.CompareTo(compareVendorinvoice.cTime);
                }
                else
                {
                    result = this.invoiceDate.CompareTo(compareVendorinvoice.invoiceDate);
                }
                if (result == 0)
                {
                    result = this.vendorObj.name.CompareTo(compareVendorinvoice.vendorObj.name);
                }
            }
            catch (Exception) {
                // Any exception leaves result at 0, so the pair counts as equal.
                MainForm.log("Failed to compare vendor invoice.");
                MainForm.log("a.cTime" + cTime + ", a.invoiceDate" + invoiceDate + ", a.vendorObj.name" + vendorObj.name);
                MainForm.log("b.cTime" + compareVendorinvoice.cTime + ", b.invoiceDate" + compareVendorinvoice.invoiceDate + ", b.vendorObj.name" + compareVendorinvoice.vendorObj.name);
            }
            return result;
        }

        public bool validate()
        {
            bool result = true;
            // The profit center of each row that has one is checked. result is never set to false,
            // so validate returns true whenever it returns.
            foreach (Vendorinvoicerow vir in this.rowList)
            {
                if (vir.profitCenterObj != null)
                {
                    vir.profitCenterObj.verifyThatExists();
                }
            }
            return result;
        }

        public bool export()
        {
            bool result = false;
            if (this.validate()) {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                Api.ADKERROR aRc;
                // pData is a handle to a native record. It is released with AdkDeleteStruct on the
                // row-failure return and again at the end.
                int pData = Api.AdkCreateData((int)ADK_DATATYPE.ADK_SUP_INV);
                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPNO, ref this.vendorObj.number);
                VismaUtil.checkError(aRc, "Failed to set vendorObj.number to pData", this.vendorObj.number ?? "");

                // A positive running number positions the record on the existing invoice by that
                // key. Otherwise the supplier number and the supplier's own invoice number
                // identify it.
                if (this.bookkeepingId > 0)
                {
                    aRc = Api.AdkSetDouble(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_INVOICE_NO, this.bookkeepingId);
                    VismaUtil.checkError(aRc, "Failed to set bookkeepingId to pData", "" + this.bookkeepingId);
                    aRc = Api.AdkFind2(pData, (int)ADK_SUP_INV_KEY.ADK_SUP_INV_KEY_INVOICE_NO);
                }
                else
                {
                    aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPNO, ref this.vendorObj.number);
                    VismaUtil.checkError(aRc, "number", this.vendorObj.number ?? "");
                    aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPINVOICE_NO, ref this.invoiceNumber);
                    VismaUtil.checkError(aRc, "invoiceNumber", this.invoiceNumber ?? "");
                }

                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPNAME, ref this.vendorObj.name);
                VismaUtil.checkError(aRc, "name", this.vendorObj.name);
                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_PG, ref this.vendorObj.plusgiro);
                VismaUtil.checkError(aRc, "plusgiro", this.vendorObj.plusgiro ?? "");
                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_OCR, ref this.ocrNumber);
                VismaUtil.checkError(aRc, "ocrNumber", this.ocrNumber);
                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_BG, ref this.vendorObj.bankgiro);
                VismaUtil.checkError(aRc, "bankgiro", this.vendorObj.bankgiro ?? "");
                // Dates are held as Unix values and converted to the Julian form AdkSetDate takes.
                // Convert.ToInt32 throws if the result exceeds int range.
                long invoiceDateJulian = DateUtil.ConvertFromUnixToJulian(invoiceDate);
                aRc = Api.AdkSetDate(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_INVOICEDATE, Convert.ToInt32(invoiceDateJulian));
                VismaUtil.checkError(aRc, "invoiceDateJulian", "" + invoiceDateJulian);
                long dueDateJulian = DateUtil.ConvertFromUnixToJulian(dueDate);
                aRc = Api.AdkSetDate(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_DUEDATE, Convert.ToInt32(dueDateJulian));
                VismaUtil.checkError(aRc, "dueDateJulian", "" + dueDateJulian);
                // "K" marks a credit note and "F" marks any other type.
                String typeStr = (this.type == Vendorinvoice.TYPE_CREDIT_NOTE ? "K" : "F");
                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_INVOICETYPE, ref typeStr);
                VismaUtil.checkError(aRc, "typeStr", typeStr ?? "");

                aRc = Api.AdkSetDouble(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_AMOUNTTOACC, this.price);
                VismaUtil.checkError(aRc, "price", "" + this.price);
                aRc = Api.AdkSetDouble(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_YOURVATINVOICEAMOUNT, this.vatPrice);
                VismaUtil.checkError(aRc, "vatPrice", "" + this.vatPrice);

                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_CURRENCYCODE, ref this.currencyCode);
                // A not-found warning is accepted as well as OK. Any other code goes through
                // checkError.
                if (aRc.lRc != ADKErrors.ADK_WARN_OBJ_NOT_FOUND && aRc.lRc != ADKErrors.ADK_R_OK)
                {
                    VismaUtil.checkError(aRc, "currencyCode", this.currencyCode ?? "");
                }
                if (exchangeRate > 0)
                {
                    aRc = Api.AdkSetDouble(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_EXCHANGERATE, this.exchangeRate);
                    if (aRc.lRc != ADKErrors.ADK_WARN_OBJ_NOT_FOUND && aRc.lRc != ADKErrors.ADK_R_OK)
                    {
                        VismaUtil.checkError(aRc, "exchangeRate", "" + this.exchangeRate);
                    }
                }

                // workaround for bug in adk...
                if (this.attestUserString != null && this.attestUserString.Length > 20) {
                    // Keeps only the first 20 characters. The field itself is shortened, so the
                    // cut value remains after export.
                    this.attestUserString = this.attestUserString.Substring(0, 20);
                }
                aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_CERTUSERSTRING, ref this.attestUserString);
                VismaUtil.checkError(aRc, "attestUserString", this.attestUserString ?? "");

                // Every exported invoice is marked as certified.
                aRc = Api.AdkSetBool(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_CERTIFIED, 1);
                VismaUtil.checkError(aRc, "ADK_SUP_INV_HEAD_CERTIFIED", "" + 1);

                if (this.contentIdExternal != null && this.contentIdExternal.Length > 0)
                {
                    // Stores a link to the server's content endpoint, built from the configured
                    // server address and the external id. The link is skipped when the id is null
                    // or empty.
                    String content = MainForm.instance.getServerAddress() + "GetContent2?save=1&idExternal=" + this.contentIdExternal;
                    aRc = Api.AdkSetStr(pData, (int)ADK_SUP_INV.ADK_SUP_INV_EXT_IN_CONTENT_ID, ref content);
                    VismaUtil.checkError(aRc, "contentIdExternal", this.contentIdExternal ?? "");
                }

                // The row buffer is sized once, before any row is written: one slot per invoice
                // row plus two for a balancing VAT pair.
                int numberOfRows = rowList.Count;
                if (reversedVat || foreignPayment)
                {
                    numberOfRows += 2;
                }

                int pRows = Api.AdkCreateDataRow((int)ADK_DATATYPE.ADK_SUP_INV_ROW, numberOfRows);

                int rowCounter = 0;

                int pRow;
                foreach (Vendorinvoicerow vir in this.rowList)
                {
                    try
                    {
                        // Rows fill buffer slots in list order. rowCounter advances in finally, so
                        // the slot index stays in step with the list.
                        pRow = Api.AdkGetDataRow(pRows, rowCounter);

                        // Om ingen benämning angivits ta konto namn som benämning
                        String name = vir.name;
                        // An empty or null row text falls back to the account name, but only when
                        // the row has an account.
                        if (vir.accountObj != null)
                        {
                            if (name == null || name.Length == 0)
                            {
                                name = vir.accountObj.name;
                            }
                        }

                        String accountNumber = null;
                        if(vir.accountObj != null)
                        {
                            accountNumber = vir.accountObj.number;
                        }

                        String profitCenterNumber = null;
                        if (vir.profitCenterObj != null)
                        {
                            profitCenterNumber = vir.profitCenterObj.number;
                        }
                        
                        this.addRow(pRow, name, accountNumber, profitCenterNumber, vir.price, vir.projectObj);
                    }
                    catch (Exception e)
                    {
                        // A failure on any row abandons the whole invoice: the header record is
                        // deleted and export returns false without adding anything.
                        MainForm.log(e);
                        Api.AdkDeleteStruct(pData);
                        return false;
                    }
                    finally
                    {
                        rowCounter++;
                    }
                }

                if (reversedVat)
                {
                    // 25% of price, rounded to two decimals: 123.45 gives 30.8625, then 3086.25,
                    // which rounds to 3086, giving 30.86. That amount is posted negative on the
                    // output VAT account and positive on the input account, so the pair nets to
                    // zero.
                    Double vatAmount = Math.Round((price * 0.25) * 100) / 100;
                    String name = "Utg moms omv skattskyldighet varor och tjänster i Sverige";
                    pRow = Api.AdkGetDataRow(pRows, rowCounter++);
                    this.addRow(pRow, name, InvoiceUpdater.outputVatAccount, -vatAmount, null);

                    name = "Ing moms omv skattskyldighet varor och tjänster i Sverige";
                    pRow = Api.AdkGetDataRow(pRows, rowCounter++);
                    this.addRow(pRow, name, InvoiceUpdater.inputVatAccount, vatAmount, null);
                }

                if (foreignPayment)
                {
                    // The same 25% calculation for purchases from another EU country, posted to
                    // the foreign-payment output and input accounts.
                    Double vatAmount = Math.Round((price * 0.25) * 100) / 100;
                    String name = "Ber utg moms på varuförvärv från annat EU-land 25%";
                    pRow = Api.AdkGetDataRow(pRows, rowCounter++);
                    this.addRow(pRow, name, InvoiceUpdater.outputForeignPaymentAccount, -vatAmount, null);

                    name = "Beräknad ingående moms på förvärv från utlandet";
                    pRow = Api.AdkGetDataRow(pRows, rowCounter++);
                    this.addRow(pRow, name, InvoiceUpdater.inputForeignPaymentAccount, vatAmount, null);

                }



                // The filled row buffer and its slot count are attached to the header before
                // AdkAdd. The count equals the number of slots reserved above.
                aRc = Api.AdkSetData(pData, (int)ADK_SUP_INV_HEAD_TABLE.ADK_SUP_INV_AKTUELLARAD, pRows);
                VismaUtil.checkError(aRc, "pRows", "" + pRows);
                aRc = Api.AdkSetDouble(pData, (int)ADK_SUP_INV_HEAD_TABLE.ADK_SUP_INV_RADER, numberOfRows);
                VismaUtil.checkError(aRc, "numberOfRows", "" + numberOfRows);
                aRc = Api.AdkAdd(pData);
                // A uniqueness error does not count as failure. export looks up the stored invoice
                // instead, and if it is found, returns true with that invoice's running number.
                if (aRc.lRc == ADKErrors.ADK_E_NOT_UNIQUE)
                {
                    // the same invoice has probably already been added.
                    // we need to find the bookkeepingId though.

                    // find the bookkeepingId
                    int oldPData = Api.AdkCreateData((int)ADK_DATATYPE.ADK_SUP_INV);
                    // set sort order to invoicenumber
                    aRc = Api.AdkSetSortOrder(oldPData, (Api.ADK_SORT_ORDER)ADK_SUP_INV_KEY.ADK_SUP_INV_KEY_REF_NO);
                    VismaUtil.checkError(aRc, "Sort order", "" + Api.ADK_SORT_ORDER.ADK_SORT8);

                    aRc = Api.AdkSetStr(oldPData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPNO, ref this.vendorObj.number);
                    VismaUtil.checkError(aRc, "Failed to set vendorObj.number to oldPData", this.vendorObj.number ?? "");

                    aRc = Api.AdkSetStr(oldPData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPINVOICE_NO, ref this.invoiceNumber);
                    VismaUtil.checkError(aRc, "invoiceNumber", this.invoiceNumber ?? "");

                    aRc = Api.AdkFind2(oldPData, (int)ADK_SUP_INV_KEY.ADK_SUP_INV_KEY_INVOICE_NO);
                    // Walks records from the found position while they belong to this supplier.
                    // The loop stops at the first record with another supplier number, at the
                    // first exact invoice-number match, or when the lookup stops returning OK.
                    while(aRc.lRc == ADKErrors.ADK_R_OK){
                        //GetStrLength is not available in old version...
                        String vendorNumberIter = new String(' ', 16);
                        // Reads at most 16 characters into a buffer that must already have that
                        // length.
                        aRc = Api.AdkGetStr(oldPData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPNO, ref vendorNumberIter, 16);
                        VismaUtil.checkError(aRc, "vendorNumber", vendorNumberIter ?? "");

                        if(vendorNumberIter != this.vendorObj.number) {
                            break;
                        }

                        String invoiceNumberIter = new String(' ', 25);
                        aRc = Api.AdkGetStr(oldPData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_SUPINVOICE_NO, ref invoiceNumberIter, 25);
                        VismaUtil.checkError(aRc, "invoiceNumberIter", invoiceNumberIter ?? "");

                        if (invoiceNumberIter == this.invoiceNumber)
                        {
                            // The stored running number replaces this.bookkeepingId, so the caller
                            // reports the existing record.
                            Api.AdkGetDouble(oldPData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_INVOICE_NO, ref this.bookkeepingId);
                            MainForm.log("Leverantörsfaktura "+ this.invoiceNumber + " från " + vendorNumberIter + " - " + this.vendorObj.name + " är redan inlagd (Löpnr: " + this.bookkeepingId + "). Återrapporterar detta till Cymevel.");

                            result = true;
                            break;
                        }

                        aRc = Api.AdkNext(oldPData);
                    }
                    // The search record is released whether or not a match was found.
                    aRc = Api.AdkDeleteStruct(oldPData);
                    VismaUtil.checkError(aRc, "Failed to remove oldPData", ""+oldPData);
                }
                else
                {
                    // For any other code, success means exactly ADK_R_OK. On success the
                    // system-assigned running number is read back into bookkeepingId.
                    VismaUtil.checkError(aRc, "Lägga till leverantörsfaktura", this.ToString());
                    result = (aRc.lRc == ADKErrors.ADK_R_OK);
                    if (result)
                    {
                        Api.AdkGetDouble(pData, (int)ADK_SUP_INV.ADK_SUP_INV_HEAD_INVOICE_NO, ref this.bookkeepingId);
                        MainForm.log("Leverantörsfaktura inlagd: " + this.bookkeepingId + " - " + vendorObj.name);
                    }
                }

                // Runs on both the new-record path and the duplicate path.
                aRc = Api.AdkDeleteStruct(pData);
                VismaUtil.checkError(aRc, "Failed to remove pData", "" + pData);

                watch.Stop();
                if (Program.DEBUG_LOG) {
                    MainForm.log("Vendor invoice " + this.invoiceNumber + " (" + this.vendorObj.name + ") export elapsed time=" + watch.Elapsed);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one row: the text is always set, the account and department only when given, and
        /// then the amount and the project.
        /// </summary>
        private void addRow(int pRow, String name, String accountNumber, String profitCenterNumber, double price, Project projectObj)
        {
            Api.ADKERROR aRc;
            aRc = Api.AdkSetStr(pRow, (int)ADK_SUP_INV_ROW.ADK_SUP_INV_ROW_TEXT, ref name);
            VismaUtil.checkError(aRc, "vir.accountObj.name", name);

            if (accountNumber != null)
            {
                aRc = Api.AdkSetStr(pRow, (int)ADK_SUP_INV_ROW.ADK_SUP_INV_ROW_ACCOUNT_NO, ref accountNumber);
                VismaUtil.checkError(aRc, "vir.accountObj.number", accountNumber ?? "");
            }

            if (profitCenterNumber != null) {
                aRc = Api.AdkSetStr(pRow, (int)ADK_SUP_INV_ROW.ADK_SUP_INV_ROW_DEPARTMENT, ref profitCenterNumber);
                VismaUtil.checkError(aRc, "vir.profitCenterObj.number", profitCenterNumber ?? "");
            }

            // The amount goes to the inventory-value field first. If that field reports not found,
            // the plain amount field is used instead.
            aRc = Api.AdkSetDouble(pRow, (int)ADK_SUP_INV_ROW.ADK_SUP_INV_ROW_INVENTORY_VALUE, price);
            if (aRc.lRc == ADKErrors.ADK_WARN_OBJ_NOT_FOUND)
            {
                aRc = Api.AdkSetDouble(pRow, (int)ADK_SUP_INV_ROW.ADK_SUP_INV_ROW_AMOUNT, price);
                VismaUtil.checkError(aRc, "vir.price", "" + price);
            }
            // A project is written only when the program has projects enabled and the row has one.
            if (Program.isProjectEnabled && projectObj != null)
            {
                // Pad number with zeros and remove whitespace. E.g. "100" becomes "0000100" (if max length is set to 7 in Visma).
                String projectNumber = Project.getFixedNumber(projectObj.number);
                aRc = Api.AdkSetStr(pRow, (int)ADK_SUP_INV_ROW.ADK_SUP_INV_ROW_PROJECT, ref projectNumber);

                VismaUtil.checkError(aRc, "projectObj.number", projectNumber ?? "");
            }
        }

        /// <summary>
        /// Overload for rows without a profit center, used by the VAT rows.
        /// </summary>
        private void addRow(int pRow, String name, String accountNumber, double price, Project projectObj)
        {
            this.addRow(pRow, name, accountNumber, null, price, projectObj);
        }

    }
}
