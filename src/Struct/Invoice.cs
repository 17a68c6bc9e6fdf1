/*
 * Holds one customer invoice read from XML and writes it, its payment and its tax-reduction
 * distribution into the accounting data through the Adk API. readXml fills most fields from child
 * elements, but it leaves customerObj and rowList untouched, and export reads both, so they have
 * to be set before export runs. export checks the customer and the invoice, then builds a head
 * structure and one row structure per entry in rowList. It adds the invoice, and only after a
 * successful add does it write the ROT distribution and the optional cancelled and printed flags.
 * exportPayments is separate: it adds one customer payment for the invoice number unless a
 * matching payment record is already found.
 */
using AdkNet4Wrapper;
using SolraZo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace SolraZo.Struct {
    public class Invoice : Struct {
        /// <summary>
        /// The status value that makes export set the cancelled-document flag after a successful
        /// add.
        /// </summary>
        public const int STATUS_CANCELLED_ID = 10003;
        /// <summary>
        /// Compared to the type field, so a credit invoice's payment amount is negated in
        /// exportPayments.
        /// </summary>
        public const String CREDIT_INVOICE = "10002";

        public String id;
        public String type;
        public String typeShortName;
        /// <summary>
        /// Parsed with int.Parse, so a non-numeric status element makes readXml throw.
        /// </summary>
        public int status;
        /// <summary>
        /// readXml strips every "F" before parsing, so "F123" becomes 123 and a bare "F" becomes 0.
        /// validate rejects any value of 0 or below.
        /// </summary>
        public Int64 number;
        public Boolean bookkeep;
        /// <summary>
        /// Along with dueDate and paymentDate, these Unix values are converted to Julian day
        /// numbers and then narrowed to int before the date setters get them.
        /// </summary>
        public Int64 invoiceDate; //unix
        public Int64 paymentTerms;
        public Int64 dueDate; //unix
        public Int64 paymentDate; //unix
        public String paymentDateString;
        public String customer;
        public String customercontact;
        public String ourReferenceString;
        public String referenceString;
        public double price;
        public double priceInclVat;
        /// <summary>
        /// Any value above zero turns on the tax-reduction head fields in export, as long as a
        /// project is attached. exportPayments also subtracts it, scaled by 1.25, from
        /// priceInclVat.
        /// </summary>
        public double rotPrice;
        public String note;
        public bool reversedVat;
        /// <summary>
        /// When set, this supplies the project code, the RUT/ROT choice and the property data on
        /// export. It also supplies the fallback object number for rows that have no project of
        /// their own.
        /// </summary>
        public Project projectObj;
        /// <summary>
        /// readXml does not set this, but export, validate and getCustomercontactName all read it
        /// without a null check.
        /// </summary>
        public Customer customerObj;
        /// <summary>
        /// readXml does not add to this list. export writes one accounting row for each entry, in
        /// list order.
        /// </summary>
        public List<Invoicerow> rowList = new List<Invoicerow>();
        /// <summary>
        /// Each call to readXml appends to this list, so reading the same XML twice leaves
        /// duplicate entries.
        /// </summary>
        public List<Invoicerotdistribution> rotdistributionList = new List<Invoicerotdistribution>();
        private const int INCREMENT_ADDITION = 0;

        public override String ToString() {
            // Also passed as the detail text when an add or update error is reported, so it should
            // stay free of side effects.
            String str = number + " -  Pris: " + price + " - ROT-avdrag: " + rotPrice + ", Anteckning: " + note;
            if (customerObj != null) {
                str += ", Kund: " + customerObj.ToString();
            }
            return str;
        }

        /// <summary>
        /// Walks the direct children of the invoice element and matches each by name. Unknown
        /// elements are skipped, and a missing element leaves its field at whatever value it had
        /// before.
        /// </summary>
        public void readXml(XmlNode xml) {
            foreach (XmlNode node in xml.ChildNodes) {
                switch (node.Name) {
                    case "id":
                        id = node.InnerText;
                        break;
                    case "type":
                        type = node.InnerText;
                        break;
                    case "typeShortName":
                        typeShortName = node.InnerText;
                        break;
                    case "status":
                        status = int.Parse(node.InnerText);
                        break;
                    case "number":
                        var numberString = node.InnerText.Replace("F", "");
                        if (numberString.Length == 0)
                            numberString = "0";
                        number = Int64.Parse(numberString);
                        break;
                    case "bookkeep":
                        bookkeep = node.InnerText.Equals("1");
                        break;
                    case "invoiceDate":
                        invoiceDate = Int64.Parse(node.InnerText);
                        break;
                    case "dueDate":
                        dueDate = Int64.Parse(node.InnerText);
                        break;
                    case "paymentTerms":
                        paymentTerms = Int64.Parse(node.InnerText);
                        break;
                    case "paymentDate":
                        paymentDate = Int64.Parse(node.InnerText);
                        break;
                    case "customer":
                        customer = node.InnerText;
                        break;
                    case "customercontact":
                        customercontact = node.InnerText;
                        break;
                    case "ourReferenceString":
                        ourReferenceString = node.InnerText;
                        break;
                    case "referenceString":
                        referenceString = node.InnerText;
                        break;
                    case "price":
                        // Dots are swapped for commas before Double.Parse runs, so reading
                        // "1234.50" as 1234.5 depends on the current culture using a comma as its
                        // decimal separator.
                        price = Double.Parse(node.InnerText.Replace(".", ","));
                        break;
                    case "priceInclVat":
                        priceInclVat = Double.Parse(node.InnerText.Replace(".", ","));
                        break;
                    case "rotPrice":
                        rotPrice = Double.Parse(node.InnerText.Replace(".", ","));
                        break;
                    case "note":
                        note = node.InnerText;
                        break;
                    case "reversedVat":
                        reversedVat = node.InnerText.Equals("1");
                        break;
                    case "projectObj":
                        // An empty projectObj element leaves projectObj as it was; otherwise only
                        // its first child is handed to Project.readXml.
                        if (node.FirstChild != null) {
                            projectObj = new Project();
                            projectObj.readXml(node.FirstChild);
                        }
                        break;
                    case "rotdistributionList":
                        foreach (XmlNode rotDist in node.ChildNodes) {
                            var newRotdist = new Invoicerotdistribution();
                            newRotdist.readXml(rotDist);
                            rotdistributionList.Add(newRotdist);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Falls back to the customer's name when customercontact is the literal text "null" or
        /// when no contact id matches. customercontact itself must not be null, because Equals is
        /// called on it. If several contacts share the id, the last one in contactList wins. The
        /// first and last names are joined and trimmed, so a contact with only a last name gives
        /// just that name.
        /// </summary>
        private String getCustomercontactName() {
            String customercontactString = customerObj.name;
            if (!customercontact.Equals("null")) {
                foreach (Customercontact customercontactObj in customerObj.contactList) {
                    if (customercontactObj.id == customercontact) {
                        customercontactString = (customercontactObj.firstName + " " + customercontactObj.lastName).Trim();
                    }
                }
            }
            return customercontactString;
        }

        private Boolean isRut() {
            return projectObj != null && projectObj.isRut();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure. A number of 0 is logged with
        /// the customer's name and rejected; a negative number is rejected without a log. Only when
        /// both pass does it call verifyThatExists on each row's account, profit center and unit,
        /// and a unit is checked only when its abbreviation is non-empty.
        /// </summary>
        private Boolean validate() {
            bool valid = true;
            if (valid && number == 0) {
                MainForm.log("En faktura saknar fakturanummer. Kund: " + customerObj.name);
                valid = false;
            }
            if (valid && number <= 0) {
                valid = false;
            }
            if (valid) {
                foreach (Invoicerow invoiceRow in rowList) {
                    if (invoiceRow.accountObj != null)
                        invoiceRow.accountObj.verifyThatExists();
                    if (invoiceRow.profitCenterObj != null)
                        invoiceRow.profitCenterObj.verifyThatExists();
                    if (invoiceRow.unitObj != null && invoiceRow.unitObj.abbreviation != null && invoiceRow.unitObj.abbreviation != "")
                        invoiceRow.unitObj.verifyThatExists();
                }
            }
            return valid;
        }

        /// <summary>
        /// Gives the same count as rowList.Count. The result sizes the row block and fills the
        /// head's row-count field, so the two stay equal.
        /// </summary>
        private int GetNumberOfRows() {
            int nrRows = 0;
            foreach (var row in rowList) {
                nrRows++;
            }
            return nrRows;
        }

        /// <summary>
        /// Returns false at once if the customer fails its own validate(false), and also returns
        /// false without any API call when validate() fails. If a row throws, the error is logged,
        /// the head structure is deleted and false is returned before anything is added. A
        /// duplicate invoice counts as success, so the caller sees true. Otherwise the result is
        /// whether AdkAdd returned 0.
        /// </summary>
        public Boolean export() {
            bool response = false;

            if (!customerObj.validate(false)) {
                return false;
            }

            if (validate()) {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                Api.ADKERROR err;

                // The head structure made here is the one added, updated and finally deleted at
                // the end of the method, so every later step writes to this same handle.
                var pData = Api.AdkCreateData((int)ImportExportStructures.ADK_OOI_PIECE_INFO);
                err = Api.AdkSetDouble(pData, (int)ImportExportFields.ADK_OOI_HEAD_PIECE_NUMBER, number);
                VismaUtil.checkError(err, "number", number + "");

                Int64 invoiceDateJulian = DateUtil.ConvertFromUnixToJulian(invoiceDate);
                err = Api.AdkSetDate(pData, (int)ImportExportFields.ADK_OOI_HEAD_PIECE_DATE, Convert.ToInt32(invoiceDateJulian));
                VismaUtil.checkError(err, "invoiceDate", invoiceDate + "");

                // Payment terms go into field 46 as text. Any exception here is logged, and the
                // export goes on without that field.
                try {
                    var paymentTermsStr = paymentTerms + "";
                    err = Api.AdkSetStr(pData, 46, ref paymentTermsStr);
                    VismaUtil.checkError(err, "paymentTermsStr", paymentTermsStr);
                } catch (Exception) {
                    MainForm.log("Unable to set payment terms. value=" + paymentTerms);
                }

                Int64 dueDateJulian = DateUtil.ConvertFromUnixToJulian(dueDate);
                err = Api.AdkSetDate(pData, (int)ImportExportFields.ADK_OOI_HEAD_DUE_DATE, Convert.ToInt32(dueDateJulian));
                VismaUtil.checkError(err, "dueDate", dueDate + "");

                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_CODE_TYPE, ref typeShortName);
                VismaUtil.checkError(err, "typeShortName", typeShortName);
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_CUST_NBR, ref customerObj.number);
                VismaUtil.checkError(err, "customerObj.number", customerObj.number);
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_INVOICE_NAME, ref customerObj.name);
                VismaUtil.checkError(err, "customerObj.name", customerObj.name);
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_INVOICE_ADDRESS1, ref customerObj.address);
                VismaUtil.checkError(err, "customerObj.address0", customerObj.address);
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_INVOICE_ZIPCODE, ref customerObj.zip);
                VismaUtil.checkError(err, "customerObj.zip", customerObj.zip);
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_INVOICE_CITY, ref customerObj.city);
                VismaUtil.checkError(err, "customerObj.city", customerObj.city);

                // Resolved just before it is sent, because it needs both customercontact and
                // customerObj's contact list.
                String customerContactName = getCustomercontactName();
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_INVOICE_CONTACT, ref customerContactName);
                VismaUtil.checkError(err, "customerContactName", customerContactName);
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_YOUR_REFERENCE, ref ourReferenceString);
                VismaUtil.checkError(err, "ourReferenceString", ourReferenceString);
                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_HEADING_TEXT, ref referenceString);
                VismaUtil.checkError(err, "referenceString", referenceString);

                err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_INVOICE_VATIDENT, ref customerObj.vatNumber);
                VismaUtil.checkError(err, "customerObj.vatNumber", customerObj.vatNumber);

                String projectNumberAndName;
                String propertyDesignation;
                if (projectObj != null) {
                    projectNumberAndName = projectObj.number + " - " + projectObj.name;
                    // Keeps only the first 120 characters of "number - name". For example, a
                    // project "P7" with a 130-character name is cut to "P7 - " plus the first 115
                    // characters of the name.
                    if (projectNumberAndName.Length > 120) {
                        projectNumberAndName = projectNumberAndName.Substring(0, 120);
                    }
                    err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_MODUL11_PROJCODE, ref projectNumberAndName);
                    VismaUtil.checkError(err, "projectNumberAndName", projectNumberAndName);

                    // Tax-reduction head fields are written only when a project exists and
                    // rotPrice is above zero. Invoices without a project never get them, whatever
                    // rotPrice is.
                    if (rotPrice > 0) {
                        err = Api.AdkSetBool(pData, (int)ImportExportFields.ADK_OOI_HEAD_TAX_REDUCTION_INCLUDED, (rotPrice > 0 ? 1 : 0));
                        VismaUtil.checkError(err, "rotPrice - ADK_OOI_HEAD_TAX_REDUCTION_INCLUDED", rotPrice + "");
                        err = Api.AdkSetBool(pData, (int)ImportExportFields.ADK_OOI_HEAD_TAX_REDUCTION_MANUALLY, 1);
                        VismaUtil.checkError(err, "ADK_OOI_HEAD_TAX_REDUCTION_MANUALLY", "1");
                        // For a non-RUT project the building-work flag is set, along with the
                        // housing association number and a property designation. When the
                        // designation is null or blank, the apartment number is sent in its place.
                        // For a RUT project the building-work flag is cleared instead.
                        if (!isRut()) {
                            err = Api.AdkSetBool(pData, (int)ImportExportFields.ADK_OOI_HEAD_TAX_REDUCTION_BUILDING_WORK, (rotPrice > 0 ? 1 : 0));
                            VismaUtil.checkError(err, "rotPrice - ADK_OOI_HEAD_TAX_REDUCTION_BUILDING_WORK", rotPrice + "");
                            err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_TAX_REDUCTION_HOUSING_ASSOCIATION_ORGANIZATION_NUMBER, ref projectObj.tenantownersAssociationRegNr);
                            VismaUtil.checkError(err, "BRF org.nr ska anges enl. XXXXXXXX-XXXX", projectObj.tenantownersAssociationRegNr);
                            propertyDesignation = projectObj.propertyDesignation;
                            if (propertyDesignation == null || propertyDesignation.Trim().Length == 0) {
                                propertyDesignation = projectObj.apartmentNumber;
                            }
                            err = Api.AdkSetStr(pData, (int)ImportExportFields.ADK_OOI_HEAD_TAX_REDUCTION_PRPERTY_DESIGNATION, ref propertyDesignation);
                            VismaUtil.checkError(err, "projectObj.propertyDesignation", projectObj.propertyDesignation);
                        } else {
                            err = Api.AdkSetBool(pData, (int)ImportExportFields.ADK_OOI_HEAD_TAX_REDUCTION_BUILDING_WORK, 0);
                            VismaUtil.checkError(err, "rotPrice - ADK_OOI_HEAD_TAX_REDUCTION_BUILDING_WORK", rotPrice + "");
                        }
                    }
                }

                var numberOfRows = GetNumberOfRows();
                // Allocates all numberOfRows row slots up front. Each slot is then fetched by its
                // index, currentVismaRow, which has to advance once per rowList entry to stay in
                // step.
                var pRows = Api.AdkCreateDataRow((int)ImportExportStructures.ADK_OOI_PIECE_ROWS, numberOfRows);
                var currentVismaRow = 0;
                foreach (var invoiceRow in rowList) {
                    try {
                        var row = Api.AdkGetDataRow(pRows, currentVismaRow);
                        // Names are limited to 60 characters before they are sent.
                        var nameString = StringUtil.limit(invoiceRow.name, 60);
                        err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_NAME, ref nameString);
                        VismaUtil.checkError(err, "name", nameString == null ? "" : nameString);

                        // Quantity, unit price and discount are written only when quantity and
                        // unit price are both non-zero and the unit price's magnitude is below
                        // 1,000,000. In every other case the row carries just its amount, set
                        // further down.
                        if (invoiceRow.quantity != 0 && invoiceRow.aprice != 0 && Math.Abs(invoiceRow.aprice) < 1000000) {
                            var vismaUtil = new VismaUtil();
                            // If either quantity or unit price has more than two decimals, the row
                            // is sent as quantity 1 at the row's total price with no discount. For
                            // example, 3 × 33.333 becomes 1 × price, which keeps the row total at
                            // the stored price.
                            if (!isGreaterThanTwoDecimals(invoiceRow.quantity) && !isGreaterThanTwoDecimals(invoiceRow.aprice)) {
                                err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_QUANTITY, invoiceRow.quantity);
                                VismaUtil.checkError(err, "ir.quantity", invoiceRow.quantity + "");
                                // The second quantity field is filled only for variants 1 and 2
                                // reported by getVismaVariant.
                                if (vismaUtil.getVismaVariant() == 1 || vismaUtil.getVismaVariant() == 2) {
                                    err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_QUANTITY2, invoiceRow.quantity);
                                    VismaUtil.checkError(err, "ir.quantity2", invoiceRow.quantity + "");
                                }
                                err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_APRICE, invoiceRow.aprice);
                                VismaUtil.checkError(err, "ir.aprice", invoiceRow.aprice + "");
                                err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_DISCOUNT, invoiceRow.discount);
                                VismaUtil.checkError(err, "ir.discount", invoiceRow.discount + "");
                            } else {
                                err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_QUANTITY, 1);
                                VismaUtil.checkError(err, "ir.quantity", "1");
                                if (vismaUtil.getVismaVariant() == 1 || vismaUtil.getVismaVariant() == 2) {
                                    err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_QUANTITY2, 1);
                                    VismaUtil.checkError(err, "ir.quantity2", invoiceRow.quantity + "");
                                }
                                err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_APRICE, invoiceRow.price);
                                VismaUtil.checkError(err, "ir.aprice", invoiceRow.price + "");
                                err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_DISCOUNT, 0);
                                VismaUtil.checkError(err, "ir.discount", invoiceRow.discount + "");
                            }
                        }


                        // For ROT rows in the hour-work unit, the worked time is the quantity
                        // rounded away from zero, so 2.5 hours becomes 3. If the unit id is not
                        // numeric, int.Parse throws; that is logged and the row is still exported
                        // without the time.
                        if (invoiceRow.rot) {
                            err = Api.AdkSetBool(row, (int)ImportExportFields.ADK_OOI_ROW_APPLY_HOUSEHOLD_REDUCTION, invoiceRow.rot ? 1 : 0);
                            VismaUtil.checkError(err, "ir.rot", invoiceRow.rot + "");

                            try {
                                if (invoiceRow.unitObj != null && invoiceRow.unitObj.id != null && int.Parse(invoiceRow.unitObj.id) == Unit.HOUR_WORK_ID) {
                                    var roundedQuantity = Math.Round(invoiceRow.quantity, 0, MidpointRounding.AwayFromZero);
                                    err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_HOUSEWORK_USED_TIME, roundedQuantity);
                                    VismaUtil.checkError(err, "ir.quantity", invoiceRow.quantity + "");
                                }
                            } catch (Exception e) {
                                MainForm.log("Kunde inte sätta antal timmar arbetade på fakturarad.");
                                MainForm.log(e);
                            }
                        }

                        if (invoiceRow.unitObj != null && invoiceRow.unitObj.abbreviation != null && invoiceRow.unitObj.abbreviation != "") {
                            err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_UNIT, ref invoiceRow.unitObj.abbreviation);
                            VismaUtil.checkError(err, "ir.unit", (invoiceRow.unitObj.abbreviation == null ? "" : invoiceRow.unitObj.abbreviation));
                        }
                        // The amount-discount flag is always cleared, and the row amount is the
                        // stored row price, whichever quantity branch ran above.
                        err = Api.AdkSetBool(row, (int)ImportExportFields.ADK_OOI_ROW_AMOUNT_DISCOUNT_FLAG, (0));
                        VismaUtil.checkError(err, "ADK_OOI_ROW_AMOUNT_DISCOUNT_FLAG", "");
                        err = Api.AdkSetDouble(row, (int)ImportExportFields.ADK_OOI_ROW_AMOUNT, invoiceRow.price);
                        VismaUtil.checkError(err, "ir.price", invoiceRow.price + "");
                        String vatCode = GetVatCode(invoiceRow.vat);
                        err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_VAT_CODE, ref vatCode);
                        VismaUtil.checkError(err, "ir.vatCode2", vatCode == null ? "" : vatCode);
                        if (invoiceRow.accountObj != null) {
                            err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_FINANCING_ACCOUNT, ref invoiceRow.accountObj.number);
                            VismaUtil.checkError(err, "ir.accountObj.number", invoiceRow.accountObj.number == null ? "" : invoiceRow.accountObj.number);
                        }
                        if (invoiceRow.profitCenterObj != null) {
                            err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_DIMENSION, ref invoiceRow.profitCenterObj.number);
                            VismaUtil.checkError(err, "ir.profitCenterObj.number", invoiceRow.profitCenterObj.number == null ? "" : invoiceRow.profitCenterObj.number);
                        }

                        // When projects are enabled, a row's own project number takes priority. If
                        // the row has none, the invoice project's number is used instead. With
                        // projects disabled, no object is written.
                        if (Program.isProjectEnabled && projectObj != null) {
                            if (invoiceRow.projectObj != null && invoiceRow.projectObj.number != null) {
                                err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_OBJECT, ref invoiceRow.projectObj.number);
                                VismaUtil.checkError(err, "projectObj.number", invoiceRow.projectObj.number == null ? "" : invoiceRow.projectObj.number);
                            } else {
                                err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_OBJECT, ref projectObj.number);
                                VismaUtil.checkError(err, "projectObj.number", projectObj.number == null ? "" : projectObj.number);
                            }
                        } else if (Program.isProjectEnabled && projectObj == null && invoiceRow.projectObj != null && invoiceRow.projectObj.number != null) {
                            err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_OBJECT, ref invoiceRow.projectObj.number);
                            VismaUtil.checkError(err, "projectObj.number", invoiceRow.projectObj.number == null ? "" : invoiceRow.projectObj.number);
                        }

                        // The housework id is written only when HouseworkUtil returns a non-null
                        // value for the row.
                        var taxDeductionId = HouseworkUtil.getHouseworkId(invoiceRow);
                        if (taxDeductionId != null) {
                            err = Api.AdkSetStr(row, (int)ImportExportFields.ADK_OOI_ROW_TAX_DEDUCTION_ID, ref taxDeductionId);
                            VismaUtil.checkError(err, "taxDeductionId", taxDeductionId);
                        }
                    } catch (Exception e) {
                        MainForm.log(e);
                        Api.AdkDeleteStruct(pData);
                        return false;
                    } finally {
                        currentVismaRow++;
                    }
                }
                // The filled row block is attached to the head along with its count, and AdkAdd
                // then adds head and rows together.
                err = Api.AdkSetData(pData, (int)ImportExportFields.ADK_OOI_HEAD_INVOICE_ROWS, pRows);
                VismaUtil.checkError(err, "pRows", pRows + "");
                err = Api.AdkSetDouble(pData, (int)ImportExportFields.ADK_OOI_HEAD_ROW_COUNT, numberOfRows);
                VismaUtil.checkError(err, "rowCount", numberOfRows + "");
                err = Api.AdkAdd(pData);


                // A not-unique result means the invoice number already exists. It is logged and
                // reported as success, and the ROT, cancelled and printed steps are skipped.
                if (err.lRc == ADKErrors.ADK_E_NOT_UNIQUE) {
                    MainForm.log("Kundfaktura " + number + " är redan inlagd. Återrapporterar detta till Cymevel.");
                    response = true;
                } else {
                    VismaUtil.checkError(err, "Lägga till Kundfaktura", this.ToString());
                    response = err.lRc == 0;

                    if (response) {
                        // ROT distribution rows are written only after the invoice has been added,
                        // since they are keyed by the same invoice number.
                        UpdateRotDistribution();

                        MainForm.log("Kundfaktura inlagd: " + number + " - " + customerObj.name);
                        var cancelled = status == STATUS_CANCELLED_ID ? 1 : 0;
                        // The cancelled flag can only be set on an invoice that already exists, so
                        // it is applied through AdkUpdate on the head that was just added.
                        if (cancelled == 1) {
                            err = Api.AdkSetBool(pData, (int)ImportExportFields.ADK_OOI_HEAD_CANCELLED_DOCUMENT, cancelled); //Cancelled
                            VismaUtil.checkError(err, "cancelled", cancelled + "");
                            err = Api.AdkUpdate(pData);
                            VismaUtil.checkError(err, "Uppdatera makulerad kundfaktura", this.ToString());
                        }
                    }
                    // When the mark-as-printed checkbox on the main form is checked, a
                    // successfully added invoice gets a second update setting the printed flag.
                    if (MainForm.instance.markInvoicesAsPrinted.Checked) {
                        if (response) {
                            err = Api.AdkSetBool(pData, (int)ImportExportFields.ADK_OOI_HEAD_DOCUMENT_PRINTED, 1);
                            VismaUtil.checkError(err, "ADK_OOI_HEAD_DOCUMENT_PRINTED", "1");
                            err = Api.AdkUpdate(pData);
                            VismaUtil.checkError(err, "Uppdatera utskriven kundfaktura", this.ToString());
                        }
                    }
                }

                // Deletes the head structure on every path that reached the API, including the
                // duplicate path.
                err = Api.AdkDeleteStruct(pData);
                VismaUtil.checkError(err, "Failed to remove pData", pData + "");

                watch.Stop();

                if (Program.DEBUG_LOG) {
                    MainForm.log("Invoice " + number + " export elapsed time=" + watch.Elapsed);
                }

            }

            return response;
        }

        /// <summary>
        /// True when the round-trip text form of the value has more than two characters after the
        /// decimal separator. For example, 1.25 gives false and 1.255 gives true.
        /// </summary>
        private bool isGreaterThanTwoDecimals(double value) {
            int decimals = CountDigitsAfterDecimal(value);
            if (decimals > 2)
                return true;
            return false;
        }

        /// <summary>
        /// Finds the smallest number of decimals i for which rounding leaves the value unchanged.
        /// For example, 2.5 gives 1 and 3.0 gives 0.
        /// </summary>
        private static int getDecimalCount(double val) {
            var i = 0;
            for (; Math.Round(val, i) != val; ++i) ;
            return i;
        }

        /// <summary>
        /// Formats with "R" so the string keeps the digits needed to round-trip the double, and it
        /// accepts either '.' or ',' as the separator to handle both culture styles. It counts
        /// every character after the separator, so "12,345" gives 3. A value with no separator in
        /// its text gives 0.
        /// </summary>
        private int CountDigitsAfterDecimal(double value) {
            var separatorFound = false;
            var digitCount = 0;
            var strValue = value.ToString("R");
            for (var i = 0; i < strValue.Length; i++) {
                var character = strValue[i];
                if (character == '.' || character == ',') {
                    separatorFound = true;
                } else if (separatorFound) {
                    digitCount++;
                }
            }
            return digitCount;
        }

        /// <summary>
        /// Returns validate()'s result unchanged when a payment is already found, so an existing
        /// payment counts as success. When a payment is added, the result is whether AdkAdd
        /// returned 0. Nothing is sent at all when validation fails.
        /// </summary>
        public Boolean exportPayments() {
            var response = validate();

            if (response) {
                Api.ADKERROR err;
                var startrow = Api.AdkCreateData((int)ImportExportStructures.ADK_OLOFI_PIECE_INFO);
                err = Api.AdkSetDouble(startrow, 1, number); //Fakturanummer
                VismaUtil.checkError(err, "number", number + "");
                Int64 paymentDateJulian = DateUtil.ConvertFromUnixToJulian(paymentDate);
                err = Api.AdkSetDate(startrow, 2, Convert.ToInt32(paymentDateJulian));
                VismaUtil.checkError(err, "paymentDate", paymentDate + "");
                var paymentMethod = "BG";
                err = Api.AdkSetStr(startrow, 11, ref paymentMethod);
                VismaUtil.checkError(err, "paymentMethod", paymentMethod);
                // The amount is priceInclVat minus 1.25 × rotPrice, rounded to a whole number. For
                // example, 10000 − 1.25 × 2000 = 7500; for a credit invoice the same figure
                // becomes −7500.
                var amount = priceInclVat - (rotPrice * 1.25);
                amount = Math.Round(amount, 0, MidpointRounding.AwayFromZero); //Upp/ned till heltal för att matcha exakta summan i pengar exkl moms osv istället för 0.00001
                if (type == CREDIT_INVOICE)
                    amount = -amount;
                err = Api.AdkSetDouble(startrow, 7, amount);
                VismaUtil.checkError(err, "priceExclRot", amount + "");

                var rowtype = "H";
                err = Api.AdkSetStr(startrow, 37, ref rowtype);
                VismaUtil.checkError(err, "rowType", rowtype);

                // This second structure serves only as a search key, built from the invoice number
                // and row 1. The payment structure is used only for the add.
                var oldPData = Api.AdkCreateData((int)ImportExportStructures.ADK_OLOFI_PIECE_INFO);
                err = Api.AdkSetDouble(oldPData, 1, number);
                VismaUtil.checkError(err, "Failed to set customer number to oldPData", number + "");
                err = Api.AdkSetDouble(oldPData, 25, 1); //Row
                VismaUtil.checkError(err, "Failed to set row number to oldPData", "1");

                //Check if exists
                err = Api.AdkFind2(oldPData, 0);
                // A non-zero find result means no matching payment was found, so the new payment
                // is added. Otherwise the existing one is left as it is.
                if (err.lRc != 0) {
                    err = Api.AdkAdd(startrow);
                    VismaUtil.checkError(err, "Kundinbetalning", this.ToString());
                    response = err.lRc == 0;

                    if (response) {
                        MainForm.log("Kundinbetalning inlagd för kundfaktura " + number + " (" + amount + " kr)");
                    }
                } else {
                    MainForm.log("Kundinbetalning finns redan för kundfaktura " + number);
                }

                // Both structures are deleted whether or not the add ran.
                err = Api.AdkDeleteStruct(oldPData);
                VismaUtil.checkError(err, "Failed to remove oldPData", oldPData + "");
                err = Api.AdkDeleteStruct(startrow);
                VismaUtil.checkError(err, "Failed to remove pData", startrow + "");
            }

            return response;
        }


        /// <summary>
        /// Compares the rate exactly. Reversed VAT or a rate of 0 gives code "0", 12 gives "2", 6
        /// gives "3", and any other rate, such as 25 or 12.5, falls through to "1".
        /// </summary>
        private String GetVatCode(Double vat) {
            String vatCode = "1";
            if (vat == 0 || reversedVat) {
                vatCode = "0"; //Momsfri
            } else if (vat == 12) {
                vatCode = "2"; //12%
            } else if (vat == 6) {
                vatCode = "3"; //6%	
            }
            return vatCode;
        }

        /// <summary>
        /// Updates the ROT-distribution.
        /// Updates the existing ROT-distribution rows and adds the missing ones.
        /// </summary>
        private void UpdateRotDistribution() {
            Api.ADKERROR err;
            var oldPData = Api.AdkCreateData((int)ImportExportStructures.ADK_OLIDI_PIECE_INFO);
            err = Api.AdkSetDouble(oldPData, 0, number); //Invoice number
            VismaUtil.checkError(err, "UpdateRotDistribution - Failed to set invoice number to oldPData", number + "");

            // The find is keyed on the invoice number. AdkNext can move on to records of other
            // invoices, so each record's own invoice number is checked before it is changed.
            err = Api.AdkFind2(oldPData, 0);
            if (err.lRc == 0) { //if exists, update
                int i = 0;
                do {
                    //Loop thru rows
                    var ssn =
                        new String(' ',
                            (int)ImportExportStructureLenghts
                                .ADK_OLIDI_SIZE_CONTACTSOCIALSECURITYNUMBER); // Initialize text string
                    // Fixed-length buffers are filled with spaces to the field sizes before
                    // AdkGetStr writes into them.
                    Api.AdkGetStr(oldPData, 1, ref ssn,
                        (int)
                        ImportExportStructureLenghts
                            .ADK_OLIDI_SIZE_CONTACTSOCIALSECURITYNUMBER);
                    var customername =
                        new String(' ',
                            (int)
                            ImportExportStructureLenghts.ADK_OLIDI_SIZE_CONTACTSTRING); // Initialize text string
                    Api.AdkGetStr(oldPData, 2, ref customername,
                        (int)ImportExportStructureLenghts.ADK_OLIDI_SIZE_CONTACTSTRING); // Retrieve name of customer
                    customername = customername.Trim();

                    double invoiceNumberOld = 0;
                    Api.AdkGetDouble(oldPData, 0, ref invoiceNumberOld);
                    foreach (var invoicerotdistribution in rotdistributionList) {
                        // A list entry matches a stored record when its social security number
                        // with hyphens removed equals the stored one, or when the contact names
                        // are equal. Only the first matching entry updates the record, because of
                        // the break below.
                        if (invoicerotdistribution.contactSocialSecurityNumber.Replace("-", "") == ssn ||
                            invoicerotdistribution.contactString == customername) {
                            if (invoiceNumberOld == number) {

                                err = Api.AdkSetDouble(oldPData, 0, number);
                                VismaUtil.checkError(err, "UpdateRotDistribution.number", number + "");
                                err = Api.AdkSetStr(oldPData, 1, ref invoicerotdistribution.contactSocialSecurityNumber);
                                VismaUtil.checkError(err, "ird.contactSocialSecurityNumber",
                                    invoicerotdistribution.contactSocialSecurityNumber == null
                                        ? ""
                                        : invoicerotdistribution.contactSocialSecurityNumber);
                                err = Api.AdkSetStr(oldPData, 2, ref invoicerotdistribution.contactString);
                                VismaUtil.checkError(err, "ird.contactString",
                                    invoicerotdistribution.contactString == null
                                        ? ""
                                        : invoicerotdistribution.contactString);
                                err = Api.AdkSetDouble(oldPData, 3, invoicerotdistribution.price);
                                VismaUtil.checkError(err, "ird.price", invoicerotdistribution.price + "");
                                err = Api.AdkUpdate(oldPData);
                                VismaUtil.checkError(err, "Uppdatera till ROT-information",
                                    invoicerotdistribution.ToString());
                                break;
                            }
                        }
                    }
                    // The loop ends when AdkNext fails or after 10001 records, whichever comes
                    // first.
                    err = Api.AdkNext(oldPData);
                    if (err.lRc != 0) {
                        break;
                    }
                    i++;
                } while (i <= 10000);
            }
            // The first pass's search structure is released before the insert pass creates its own
            // structures for each entry.
            Api.AdkDeleteStruct(oldPData);

            // Each entry runs inside its own try, so a failure is logged and the remaining entries
            // are still processed.
            foreach (var invoicerotdistribution in rotdistributionList) {
                try {
                    var startrow = Api.AdkCreateData((int)ImportExportStructures.ADK_OLIDI_PIECE_INFO);
                    err = Api.AdkSetDouble(startrow, 0, number); //Invoice number
                    VismaUtil.checkError(err, "UpdateRotDistribution.number", number + "");
                    err = Api.AdkSetStr(startrow, 1, ref invoicerotdistribution.contactSocialSecurityNumber);
                    VismaUtil.checkError(err, "ird.contactSocialSecurityNumber",
                        (invoicerotdistribution.contactSocialSecurityNumber == null
                            ? ""
                            : invoicerotdistribution.contactSocialSecurityNumber));
                    var contactString = invoicerotdistribution.contactString;
                    err = Api.AdkSetStr(startrow, 2, ref contactString);
                    VismaUtil.checkError(err, "ird.contactString", contactString);
                    err = Api.AdkSetDouble(startrow, 3, invoicerotdistribution.price);
                    VismaUtil.checkError(err, "ird.price", invoicerotdistribution.price + "");

                    var customerExists = false;
                    var oldPData2 = Api.AdkCreateData((int)ImportExportStructures.ADK_OLIDI_PIECE_INFO);
                    err = Api.AdkSetDouble(oldPData2, 0, number);
                    VismaUtil.checkError(err, "UpdateRotDistribution - Failed to set invoice number to oldPData", number + "");

                    err = Api.AdkFind2(oldPData2, 0);
                    // Scans this invoice's records for a stored social security number equal to
                    // the entry's hyphen-free number. Only that number counts here, not the name.
                    // The entry is added only when no such record turns up.
                    if (err.lRc == 0) { //if exists, ignore
                        do {
                            //Loop thru rows
                            var ssn =
                                new String(' ',
                                    (int)
                                    ImportExportStructureLenghts
                                        .ADK_OLIDI_SIZE_CONTACTSOCIALSECURITYNUMBER); // Initialize text string
                            Api.AdkGetStr(oldPData2, 1, ref ssn,
                                (int)
                                ImportExportStructureLenghts
                                    .ADK_OLIDI_SIZE_CONTACTSOCIALSECURITYNUMBER);
                            double invoiceNumberOld = 0;
                            Api.AdkGetDouble(oldPData2, 0, ref invoiceNumberOld);

                            if (invoiceNumberOld == number && invoicerotdistribution.contactSocialSecurityNumber.Replace("-", "") == ssn) {
                                customerExists = true;
                                break;
                            }
                            err = Api.AdkNext(oldPData2);
                        } while (err.lRc == 0);
                    }

                    if (!customerExists) {
                        err = Api.AdkAdd(startrow);
                        VismaUtil.checkError(err, "Lägga till ROT-information", invoicerotdistribution.ToString());
                    }
                    // Both structures for this entry are deleted only when no exception was
                    // thrown, since the catch only logs.
                    Api.AdkDeleteStruct(oldPData2);
                    Api.AdkDeleteStruct(startrow);
                } catch (Exception e) {
                    MainForm.log(e);
                }
            }
        }
    }
}
