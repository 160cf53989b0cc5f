/*
 * Builds a UBL Invoice document for a debit note from the rows of dt and writes it to xmlfilename,
 * using the CIUS-PT customization and #KEY#value# Note entries. Header data, parties, delivery,
 * payment means and totals come from table rows. Invoice lines come from product rows grouped into
 * consecutive runs of equal MP_identifica, or, when MC_Modulo is "CL", from the six Iva slots or
 * from rows fetched through conn. isIlink shortens some limits and drops several elements. Before
 * saving, every element with empty text is removed, so many fields are appended unconditionally
 * and vanish when blank.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Mail;
using System.Net.Mime;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Net.NetworkInformation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using static CyveVel.MainMod;
using static CyveVel.eInvoicing;

namespace CyveVel
{
    public partial class eInvoicing : IeInvoicing
    {

        /// <summary>
        /// Preconditions: dt must hold at least one row, and lista_filenames is a
        /// semicolon-separated list of file paths whose first entry is embedded as the debit note
        /// representation. The file at xmlfilename is replaced. isIlink selects the shorter limits,
        /// such as 400 instead of 500 for notes and 49 instead of 50 for some identifiers. It also
        /// leaves out the customer Region, delivery District, tax category names and the exemption
        /// reasons inside item categories.
        /// </summary>
        private void doDebitNote_eSPap(DataTable dt, string lista_filenames, string xmlfilename, bool isIlink)
        {
            bool modo_Clinica = false;

            XmlDocument doc = new XmlDocument();
            // This runs before dt is read at all. The table is passed by ref, so everything below,
            // including the first row taken next, works on whatever table this call leaves in dt.
            Martelar_Registos_Saft_TaxCode_NS_NA(ref dt);

            //root element
            string xmlns = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
            // The cbc and cac URIs are passed to every CreateElement below together with their
            // prefixes, so each child is created in the matching namespace. The xmlns attributes
            // on the root declare those prefixes when the document is serialized.
            string cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
            string cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
            // root is filled throughout the method and is only attached to doc at the end, right
            // before the empty-node cleanup and the save.
            XmlElement root = doc.CreateElement("Invoice");
            root.SetAttribute("xmlns", xmlns);
            root.SetAttribute("xmlns:cbc", cbc);
            root.SetAttribute("xmlns:cac", cac);

            //elementos
            XmlElement element1, element2, element3, element4, element5, element6;

            // An empty table makes this indexer throw before anything is built. first_row starts
            // as row 0, but the grouping loop further down reassigns it, so the totals section
            // reads a different row.
            DataRow first_row = dt.Rows[0];
            // The header is validated with false before any header field is read. The line loop
            // later repeats the call with true for the first row of every product run.
            ValidaCamposObrigatorios(first_row, false);
            // Clinic mode depends only on the first row's MC_Modulo being exactly "CL", compared
            // case-sensitively. It later decides whether lines come from product rows or from the
            // Iva slots.
            modo_Clinica = first_row["MC_Modulo"].ToString().Equals("CL");

            // A fixed CIUS-PT 2.1.1 customization identifier, appended first so it is the first
            // child of Invoice.
            element1 = doc.CreateElement("cbc", "CustomizationID", cbc);
            element1.InnerText = "urn:cen.eu:en16931:2017#compliant#urn:feap.gov.pt:CIUS-PT:2.1.1";
            root.AppendChild(element1);

            element1 = doc.CreateElement("cbc", "ID", cbc);
            element1.InnerText = first_row["ID"].ToString();
            root.AppendChild(element1);

            element1 = doc.CreateElement("cbc", "IssueDate", cbc);
            element1.InnerText = first_row["Issue_Date"].ToString();
            root.AppendChild(element1);

            element1 = doc.CreateElement("cbc", "DueDate", cbc);
            element1.InnerText = first_row["DueDate"].ToString();
            root.AppendChild(element1);

            // TipoMovClassifica becomes the type code. It is also compared later with FS and FR to
            // decide whether a fallback PaymentMeans is written.
            element1 = doc.CreateElement("cbc", "InvoiceTypeCode", cbc);
            element1.InnerText = first_row["TipoMovClassifica"].ToString();
            root.AppendChild(element1);

            // Foreign-currency documents get two Notes, one with the source currency and one with
            // the calculation rate. Substring(0, 3) needs ISO4217 to hold at least three
            // characters, and a shorter value throws ArgumentOutOfRangeException. The comparison
            // with "EUR" is exact, so a padded "EUR " also enters this block and yields "EUR" from
            // the substring.
            if (!first_row["ISO4217"].ToString().Equals("EUR"))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#SOURCECURRENCYCODE#{first_row["ISO4217"].ToString().Substring(0, 3)}#";
                root.AppendChild(element1);

                element1 = doc.CreateElement("cbc", "Note", cbc);
                // FormulaCalcCambioB picks the direction of the rate. With 0, ValCambio is
                // inverted, so ValCambio 0.8 gives 1 / 0.8 = 1.25 passed to ValorToXML with 4. Any
                // other value sends ValCambio as stored. In the 0 case a ValCambio of zero divides
                // in double arithmetic, which yields infinity rather than an exception.
                if (drint(first_row["FormulaCalcCambioB"]) == 0)
                {
                    element1.InnerText = $"#CALCULATIONRATE#{ValorToXML(1.0 / drdouble(first_row["ValCambio"]), 4)}#";
                }
                else
                {
                    element1.InnerText = $"#CALCULATIONRATE#{ValorToXML(first_row["ValCambio"], 4)}#";
                }
                root.AppendChild(element1);
            }

            // limite_notas is set in each free-text block: 400 when isIlink and 500 otherwise. It
            // is the limit handed to the Max extension for that note.
            int limite_notas = 0;
            if (!isVazio(first_row["Observa"]))
            {
                limite_notas = 0;
                if (isIlink)
                {
                    limite_notas = 400;
                }
                else
                {
                    limite_notas = 500;
                }

                element1 = doc.CreateElement("cbc", "Note", cbc);
                // Line breaks are replaced by spaces before Max, so a multi-line observation
                // becomes a single line. For example, "a\r\nb" becomes "a  b" with two spaces.
                element1.InnerText = $"{first_row["Observa"].ToString().Replace("\n", " ").Replace("\r", " ").Max(limite_notas)}";
                root.AppendChild(element1);
            }

            // ObsFixaND is a second, separate Note placed after Observa. The same isIlink limit
            // applies. The replacements run in the opposite order, but each one turns a single
            // character into a space, so the result is the same.
            if (!isVazio(first_row["ObsFixaND"]))
            {
                limite_notas = 0;
                if (isIlink)
                {
                    limite_notas = 400;
                }
                else
                {
                    limite_notas = 500;
                }

                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"{first_row["ObsFixaND"].ToString().Replace("\r", " ").Replace("\n", " ").Max(limite_notas)}";
                root.AppendChild(element1);
            }

            // The invoice period text is wrapped in the #DESCRIPTION@INVOICEPERIOD# key. Nothing
            // is added when isVazio reports PeriodoFactura as empty.
            if (!isVazio(first_row["PeriodoFactura"]))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#DESCRIPTION@INVOICEPERIOD#{first_row["PeriodoFactura"]}#";
                root.AppendChild(element1);
            }

            // CertNumber is called twice, once for the test and once for the value. The Note is
            // skipped when its result is empty according to isVazio.
            if (!isVazio(CertNumber(first_row["NotaCertificacao"])))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#NUMBER@ATCERTIFIEDPROGRAM#{CertNumber(first_row["NotaCertificacao"])}#";
                root.AppendChild(element1);
            }

            // Math.Min keeps Substring within bounds. A two-character value yields those two
            // characters, an empty value yields an empty string and no Note, and longer values
            // give their first four characters. The full NotaCertificacao text is emitted again
            // under its own key right after this.
            if (!isVazio(first_row["NotaCertificacao"].ToString().Substring(0, Math.Min(4, first_row["NotaCertificacao"].ToString().Length))))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#HASHCODE@ATCERTIFIEDPROGRAM#{first_row["NotaCertificacao"].ToString().Substring(0, Math.Min(4, first_row["NotaCertificacao"].ToString().Length))}#";
                root.AppendChild(element1);
            }


            if (!isVazio(first_row["NotaCertificacao"]))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#DESCRIPTION@ATCERTIFIEDPROGRAM#{first_row["NotaCertificacao"].ToString()}#";
                root.AppendChild(element1);
            }

            // A non-empty TipoRetencao emits three withholding Notes sharing the
            // WITHHOLDINGTAX-001 suffix: a Portuguese description built from TipoRetencao, the
            // ValorIRS amount and the fixed type IRF. The same ValorIRS is added back to TotalDoc
            // when PayableAmount is computed near the end.
            if (!isVazio(first_row["TipoRetencao"]))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#WITHHOLDINGTAXDESCRIPTION@WITHHOLDINGTAX-001#{$"Retenção na fonte de {first_row["TipoRetencao"]}"}#";
                root.AppendChild(element1);

                element1 = doc.CreateElement("cbc", "Note", cbc);
                // The withholding amount uses numcasasdec as ValorToXML's second argument, like
                // most document amounts here.
                element1.InnerText = $"#WITHHOLDINGTAXAMOUNT@WITHHOLDINGTAX-001#{ValorToXML(first_row["ValorIRS"], numcasasdec)}#";
                root.AppendChild(element1);

                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#WITHHOLDINGTAXTYPE@WITHHOLDINGTAX-001#IRF#";
                root.AppendChild(element1);
            }

            // Allocation and requisition references go out as ADDITIONALPROPERTY Notes with fixed
            // property names. Each is written only when its column is non-empty.
            if (!isVazio(first_row["AllocationProposalReference"]))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#ADDITIONALPROPERTY#CABIMENTO#{first_row["AllocationProposalReference"]}#";
                root.AppendChild(element1);
            }

            if (!isVazio(first_row["RequisitionReference"]))
            {
                element1 = doc.CreateElement("cbc", "Note", cbc);
                element1.InnerText = $"#ADDITIONALPROPERTY#REQUISIÇÃO#{first_row["RequisitionReference"]}#";
                root.AppendChild(element1);
            }


            // Up to four free description and value pairs are emitted in slot order 1 to 4. A pair
            // is skipped unless both its description and its value are non-empty, so a description
            // without a value never reaches the XML.
            if (!isVazio(first_row["InfoAdicional_Descricao1"]))
            {
                if (!isVazio(first_row["InfoAdicional_Valor1"]))
                {
                    element1 = doc.CreateElement("cbc", "Note", cbc);
                    element1.InnerText = $"#ADDITIONALPROPERTY#{first_row["InfoAdicional_Descricao1"].ToString()}#{first_row["InfoAdicional_Valor1"]}#";
                    root.AppendChild(element1);
                }
            }

            if (!isVazio(first_row["InfoAdicional_Descricao2"]))
            {
                if (!isVazio(first_row["InfoAdicional_Valor2"]))
                {
                    element1 = doc.CreateElement("cbc", "Note", cbc);
                    element1.InnerText = $"#ADDITIONALPROPERTY#{first_row["InfoAdicional_Descricao2"].ToString()}#{first_row["InfoAdicional_Valor2"]}#";
                    root.AppendChild(element1);
                }
            }

            if (!isVazio(first_row["InfoAdicional_Descricao3"]))
            {
                if (!isVazio(first_row["InfoAdicional_Valor3"]))
                {
                    element1 = doc.CreateElement("cbc", "Note", cbc);
                    element1.InnerText = $"#ADDITIONALPROPERTY#{first_row["InfoAdicional_Descricao3"].ToString()}#{first_row["InfoAdicional_Valor3"]}#";
                    root.AppendChild(element1);
                }
            }

            if (!isVazio(first_row["InfoAdicional_Descricao4"]))
            {
                if (!isVazio(first_row["InfoAdicional_Valor4"]))
                {
                    element1 = doc.CreateElement("cbc", "Note", cbc);
                    element1.InnerText = $"#ADDITIONALPROPERTY#{first_row["InfoAdicional_Descricao4"].ToString()}#{first_row["InfoAdicional_Valor4"]}#";
                    root.AppendChild(element1);
                }
            }

            // The customer number Note is emitted unconditionally. With an empty CodigoCliente it
            // still contains the key text, so the empty-node cleanup keeps it.
            element1 = doc.CreateElement("cbc", "Note", cbc);
            element1.InnerText = $"#ADDITIONALPROPERTY#NUM CLIENTE#{first_row["CodigoCliente"]}#";
            root.AppendChild(element1);

            // TaxPointDate comes from GetDataDisposicaoMaisAntiga, which receives the whole table
            // rather than a single row.
            element1 = doc.CreateElement("cbc", "TaxPointDate", cbc);
            element1.InnerText = GetDataDisposicaoMaisAntiga(dt);
            root.AppendChild(element1);

            element1 = doc.CreateElement("cbc", "DocumentCurrencyCode", cbc);
            element1.InnerText = first_row["DocumentCurrencyCode"].ToString();
            root.AppendChild(element1);

            // TaxCurrencyCode is filled from the same DocumentCurrencyCode column, so the two
            // codes always match in the output.
            element1 = doc.CreateElement("cbc", "TaxCurrencyCode", cbc);
            element1.InnerText = first_row["DocumentCurrencyCode"].ToString();
            root.AppendChild(element1);

            // AccountingCost and BuyerReference are each appended only when isVazio reports their
            // column as non-empty.
            if (!isVazio(first_row["CommitmentReference"]))
            {
                element1 = doc.CreateElement("cbc", "AccountingCost", cbc);
                element1.InnerText = first_row["CommitmentReference"].ToString();
                root.AppendChild(element1);
            }

            if (!isVazio(first_row["CodigoComprador"]))
            {
                element1 = doc.CreateElement("cbc", "BuyerReference", cbc);
                element1.InnerText = first_row["CodigoComprador"].ToString();
                root.AppendChild(element1);
            }

            // OrderReference is built only when an order number exists. SalesOrderID can appear
            // only inside it, so a sales order reference on its own is never emitted.
            if (first_row["OrderReference"].ToString().Length > 0)
            {

                element1 = doc.CreateElement("cac", "OrderReference", cac);

                element2 = doc.CreateElement("cbc", "ID", cbc);
                // The order ID is passed through Max(20), while the SalesOrderID below is written
                // as stored.
                element2.InnerText = first_row["OrderReference"].ToString().Max(20);
                element1.AppendChild(element2);

                if (first_row["Ref_OrdemVenda"].ToString().Length > 0)
                {
                    element2 = doc.CreateElement("cbc", "SalesOrderID", cbc);
                    element2.InnerText = first_row["Ref_OrdemVenda"].ToString();
                    element1.AppendChild(element2);
                }

                root.AppendChild(element1);
            }

            string InvoiceDocumentReference = first_row["InvoiceDocumentReference"].ToString();

            // Several invoice references may be separated by semicolons, and each becomes its own
            // BillingReference. For example, "FT 1; FT 2;;" gives two references, FT 1 and FT 2.
            // RemoveEmptyEntries drops empty pieces, and the Trim check inside the loop drops
            // pieces made only of whitespace.
            string[] InvoiceDocumentReference_Array = InvoiceDocumentReference.Split(new string[] { ";" },
                                                        StringSplitOptions.RemoveEmptyEntries);


            foreach (string ii_ref in InvoiceDocumentReference_Array)
            {
                if (ii_ref.Trim().Length > 0)
                {
                    element1 = doc.CreateElement("cac", "BillingReference", cac);

                    element2 = doc.CreateElement("cac", "InvoiceDocumentReference", cac);

                    element3 = doc.CreateElement("cbc", "ID", cbc);
                    // Each reference is trimmed and passed through Max(50) before being written as
                    // the InvoiceDocumentReference ID.
                    element3.InnerText = ii_ref.Trim().Max(50);
                    element2.AppendChild(element3);

                    element1.AppendChild(element2);

                    root.AppendChild(element1);
                }
            }



            // Despatch, receipt, framework agreement and contract references each become a single
            // wrapper holding an ID, written only when their column has text. Only the framework
            // and contract IDs pass through Max(20).
            if (first_row["RefAvisoEnvio"].ToString().Length > 0)
            {

                element1 = doc.CreateElement("cac", "DespatchDocumentReference", cac);

                element2 = doc.CreateElement("cbc", "ID", cbc);
                element2.InnerText = first_row["RefAvisoEnvio"].ToString();
                element1.AppendChild(element2);

                root.AppendChild(element1);
            }

            if (first_row["NumAvisoRecRef"].ToString().Length > 0)
            {

                element1 = doc.CreateElement("cac", "ReceiptDocumentReference", cac);

                element2 = doc.CreateElement("cbc", "ID", cbc);
                element2.InnerText = first_row["NumAvisoRecRef"].ToString();
                element1.AppendChild(element2);

                root.AppendChild(element1);
            }

            if (first_row["FrameworkAgreementReference"].ToString().Length > 0)
            {

                element1 = doc.CreateElement("cac", "OriginatorDocumentReference", cac);

                element2 = doc.CreateElement("cbc", "ID", cbc);
                element2.InnerText = first_row["FrameworkAgreementReference"].ToString().Max(20);
                element1.AppendChild(element2);

                root.AppendChild(element1);
            }

            if (first_row["ContractDocumentReference"].ToString().Length > 0)
            {

                element1 = doc.CreateElement("cac", "ContractDocumentReference", cac);

                element2 = doc.CreateElement("cbc", "ID", cbc);
                element2.InnerText = first_row["ContractDocumentReference"].ToString().Max(20);
                element1.AppendChild(element2);

                root.AppendChild(element1);
            }

            // The QR code block exists only when QRCODE has text. Its ID has schemeID ANG and uses
            // ATCUD when present, otherwise "0-" plus Numero; for example, Numero 123 gives 0-123.
            if (first_row["QRCODE"].ToString().Length > 0)
            {

                element1 = doc.CreateElement("cac", "AdditionalDocumentReference", cac);

                element2 = doc.CreateElement("cbc", "ID", cbc);
                element2.SetAttribute("schemeID", "ANG");
                if (first_row["ATCUD"].ToString().Length > 0)
                {
                    element2.InnerText = first_row["ATCUD"].ToString();
                }
                else
                {
                    element2.InnerText = $"0-{first_row["Numero"]}";
                }
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cbc", "DocumentDescription", cbc);
                element2.InnerText = $"QR_CODE";
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cac", "Attachment", cac);

                element3 = doc.CreateElement("cbc", "EmbeddedDocumentBinaryObject", cbc);
                element3.SetAttribute("mimeCode", "text/plain");
                element3.SetAttribute("filename", "$%()*");

                // The QR text is turned into bytes with Encoding.Default and then into Base64. On
                // .NET Framework that encoding is the machine's default code page, so text with
                // non-ASCII characters can give different bytes on differently configured
                // machines.
                byte[] qrbytes = System.Text.Encoding.Default.GetBytes(first_row["QRCODE"].ToString());
                element3.InnerText = Convert.ToBase64String(qrbytes);

                element2.AppendChild(element3);

                element1.AppendChild(element2);

                root.AppendChild(element1);
            }

            // Attachment IDs are numbered from 1 in list order. The first file is labelled
            // DEBITNOTE_REPRESENTATION and every later one ATTACHMENT, so the caller must put the
            // debit note PDF first. An empty list adds no attachments.
            string[] lista_filenames_array = lista_filenames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            int att_count = 1;
            foreach (string s in lista_filenames_array)
            {
                element1 = doc.CreateElement("cac", "AdditionalDocumentReference", cac);

                element2 = doc.CreateElement("cbc", "ID", cbc);
                element2.InnerText = att_count.ToString();
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cbc", "DocumentTypeCode", cbc);
                // Every attachment carries DocumentTypeCode 130, whether it is the representation
                // or an extra attachment.
                element2.InnerText = "130";
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cbc", "DocumentDescription", cbc);  //-->lista com repr de DEBITNOTE
                if (att_count == 1)
                {
                    element2.InnerText = "DEBITNOTE_REPRESENTATION";
                }
                else
                {
                    element2.InnerText = "ATTACHMENT";
                }
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cac", "Attachment", cac);

                element3 = doc.CreateElement("cbc", "EmbeddedDocumentBinaryObject", cbc);

                // Every attachment is declared as application/pdf, whatever its extension. The
                // filename attribute is the bare file name after EstrangulaFilenames, and the
                // content is File2Base64 of the full path s.
                element3.SetAttribute("mimeCode", "application/pdf");
                element3.SetAttribute("filename", EstrangulaFilenames(Path.GetFileName(s)));
                element3.InnerText = File2Base64(s);

                element2.AppendChild(element3);

                element1.AppendChild(element2);

                root.AppendChild(element1);

                att_count++;
            }

            // The supplier Party holds PartyName, PostalAddress, PartyTaxScheme, PartyLegalEntity
            // and Contact, appended in that order.
            element1 = doc.CreateElement("cac", "AccountingSupplierParty", cac);

            element2 = doc.CreateElement("cac", "Party", cac);

            element3 = doc.CreateElement("cac", "PartyName", cac);
            element4 = doc.CreateElement("cbc", "Name", cbc);
            element4.InnerText = first_row["AccountingSupplierParty_DesignaComercialEmpresa"].ToString();
            element3.AppendChild(element4);
            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "PostalAddress", cac);

            element4 = doc.CreateElement("cbc", "StreetName", cbc);
            element4.InnerText = first_row["AccountingSupplierParty_StreetName"].ToString();
            element3.AppendChild(element4);

            element4 = doc.CreateElement("cbc", "CityName", cbc);
            // CityName is filled from the AccountingSupplierParty_Region column.
            element4.InnerText = first_row["AccountingSupplierParty_Region"].ToString();
            element3.AppendChild(element4);

            element4 = doc.CreateElement("cbc", "PostalZone", cbc);
            element4.InnerText = first_row["AccountingSupplierParty_PostalZone"].ToString();
            element3.AppendChild(element4);

            element4 = doc.CreateElement("cac", "Country", cac);
            element5 = doc.CreateElement("cbc", "IdentificationCode", cbc);
            element5.InnerText = first_row["AccountingSupplierParty_Country"].ToString();
            element4.AppendChild(element5);
            element3.AppendChild(element4);

            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "PartyTaxScheme", cac);

            element4 = doc.CreateElement("cbc", "CompanyID", cbc);
            // CompanyID joins the country code and the tax id with no separator. For example,
            // country PT and id 123456789 give PT123456789. The customer party uses the same
            // format.
            element4.InnerText = $"{first_row["AccountingSupplierParty_Country"]}{first_row["AccountingSupplierParty_ID"]}";
            element3.AppendChild(element4);

            element4 = doc.CreateElement("cac", "TaxScheme", cac);
            element5 = doc.CreateElement("cbc", "ID", cbc);
            // The TaxScheme ID uses schemeID UN/ECE 5153, schemeAgencyID 6 and the value VAT. The
            // same three values are repeated for the customer, the tax subtotals and the item
            // categories.
            element5.SetAttribute("schemeID", "UN/ECE 5153");
            element5.SetAttribute("schemeAgencyID", "6");
            element5.InnerText = "VAT";
            element4.AppendChild(element5);
            element3.AppendChild(element4);

            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "PartyLegalEntity", cac);

            element4 = doc.CreateElement("cbc", "RegistrationName", cbc);
            element4.InnerText = first_row["AccountingSupplierParty_Name"].ToString();
            element3.AppendChild(element4);

            // The commercial registration is trimmed before the check, so a value made only of
            // whitespace adds no second CompanyID.
            string nReg = first_row["RegistoComercial"].ToString().Trim();

            if (nReg.Length > 0)
            {
                element4 = doc.CreateElement("cbc", "CompanyID", cbc);
                // The registration goes into a second CompanyID inside PartyLegalEntity, marked
                // with schemeID 0001.
                element4.SetAttribute("schemeID", "0001");
                element4.InnerText = nReg;
                element3.AppendChild(element4);
            }

            // CompanyLegalForm carries the share capital amount followed by " EUR". The suffix is
            // always euro, whatever DocumentCurrencyCode says.
            element4 = doc.CreateElement("cbc", "CompanyLegalForm", cbc);
            element4.InnerText = $"{ValorToXML(first_row["AccountingSupplierParty_CapitalSocial"], numcasasdec)} EUR";
            element3.AppendChild(element4);

            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "Contact", cac);

            // preenchido records whether the supplier Contact has any child. Contact is appended
            // after the phone check and again after the email check. AppendChild moves a node that
            // already has this parent instead of copying it, so Contact appears once, as the last
            // child of Party.
            bool preenchido = false;
            if (first_row["AccountingSupplierParty_Telefone"].ToString().Length > 0)
            {
                element4 = doc.CreateElement("cbc", "Telephone", cbc);
                element4.InnerText = first_row["AccountingSupplierParty_Telefone"].ToString();
                element3.AppendChild(element4);
                preenchido = true;
            }
            if (preenchido) element2.AppendChild(element3);


            if (first_row["AccountingSupplierParty_EmailEmpresa"].ToString().Length > 0)
            {
                element4 = doc.CreateElement("cbc", "ElectronicMail", cbc);
                element4.InnerText = first_row["AccountingSupplierParty_EmailEmpresa"].ToString();
                element3.AppendChild(element4);
                preenchido = true;
            }
            if (preenchido) element2.AppendChild(element3);

            element1.AppendChild(element2);

            root.AppendChild(element1);

            // In the customer Party, an e-mail, when present, also becomes the EndpointID with
            // schemeID EMAIL, placed before PartyName.
            element1 = doc.CreateElement("cac", "AccountingCustomerParty", cac);

            element2 = doc.CreateElement("cac", "Party", cac);

            if (first_row["AccountingCustomerParty_Email"].ToString().Length > 0)
            {
                element4 = doc.CreateElement("cbc", "EndpointID", cbc);
                // Here the e-mail passes through Max(50). The same e-mail in the customer Contact
                // further down is written unchanged.
                element4.InnerText = $"{first_row["AccountingCustomerParty_Email"]}".Max(50);
                element4.SetAttribute("schemeID", "EMAIL");
                element2.AppendChild(element4);
            }

            element3 = doc.CreateElement("cac", "PartyName", cac);
            element4 = doc.CreateElement("cbc", "Name", cbc);
            element4.InnerText = first_row["AccountingCustomerParty_Name"].ToString();
            element3.AppendChild(element4);
            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "PostalAddress", cac);

            element4 = doc.CreateElement("cbc", "StreetName", cbc);
            element4.InnerText = first_row["AccountingCustomerParty_StreetName"].ToString();
            // StreetName and PostalZone are created first and appended only when their column has
            // text. Region is appended for non-iLink output whatever its content, and is left to
            // the empty-node cleanup.
            if (first_row["AccountingCustomerParty_StreetName"].ToString().Length > 0)
            {
                element3.AppendChild(element4);
            }

            element4 = doc.CreateElement("cbc", "PostalZone", cbc);
            element4.InnerText = first_row["AccountingCustomerParty_PostalZone"].ToString();
            if (first_row["AccountingCustomerParty_PostalZone"].ToString().Length > 0)
            {
                element3.AppendChild(element4);
            }

            if (!isIlink)
            {
                element4 = doc.CreateElement("cbc", "Region", cbc);
                element4.InnerText = first_row["AccountingCustomerParty_Region"].ToString();
                element3.AppendChild(element4);
            }

            element4 = doc.CreateElement("cac", "Country", cac);
            element5 = doc.CreateElement("cbc", "IdentificationCode", cbc);
            element5.InnerText = first_row["AccountingCustomerParty_Country"].ToString();
            element4.AppendChild(element5);
            element3.AppendChild(element4);

            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "PartyTaxScheme", cac);

            element4 = doc.CreateElement("cbc", "CompanyID", cbc);
            // The customer tax id appears twice, in PartyTaxScheme and in PartyLegalEntity, both
            // times as country code plus id.
            element4.InnerText = $"{first_row["AccountingCustomerParty_Country"]}{first_row["AccountingCustomerParty_ID"]}";
            element3.AppendChild(element4);

            element4 = doc.CreateElement("cac", "TaxScheme", cac);
            element5 = doc.CreateElement("cbc", "ID", cbc);
            element5.SetAttribute("schemeID", "UN/ECE 5153"); //schemeAgencyID="6"
            element5.SetAttribute("schemeAgencyID", "6"); //schemeAgencyID="6"
            element5.InnerText = "VAT";
            element4.AppendChild(element5);
            element3.AppendChild(element4);

            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "PartyLegalEntity", cac);

            element4 = doc.CreateElement("cbc", "RegistrationName", cbc);
            element4.InnerText = first_row["AccountingCustomerParty_Name"].ToString();

            // The legal entity gets the same country-plus-id CompanyID, but without the schemeID
            // attribute that the supplier registration uses.
            element5 = doc.CreateElement("cbc", "CompanyID", cbc);
            element5.InnerText = $"{first_row["AccountingCustomerParty_Country"]}{first_row["AccountingCustomerParty_ID"]}";

            element3.AppendChild(element4);
            element3.AppendChild(element5);

            element2.AppendChild(element3);

            element3 = doc.CreateElement("cac", "Contact", cac);

            // preenchido is reset and reused for the customer Contact. Contact is appended once,
            // after all three checks, when name, phone or e-mail has text.
            preenchido = false;
            if (first_row["AccountingCustomerParty_Contacto"].ToString().Length > 0)
            {
                element4 = doc.CreateElement("cbc", "Name", cbc);
                element4.InnerText = first_row["AccountingCustomerParty_Contacto"].ToString();
                element3.AppendChild(element4);
                preenchido = true;
            }

            if (first_row["AccountingCustomerParty_Telefone"].ToString().Length > 0)
            {
                element4 = doc.CreateElement("cbc", "Telephone", cbc);
                element4.InnerText = first_row["AccountingCustomerParty_Telefone"].ToString();
                element3.AppendChild(element4);
                preenchido = true;
            }

            if (first_row["AccountingCustomerParty_Email"].ToString().Length > 0)
            {
                element4 = doc.CreateElement("cbc", "ElectronicMail", cbc);
                element4.InnerText = first_row["AccountingCustomerParty_Email"].ToString();
                element3.AppendChild(element4);
                preenchido = true;
            }

            if (preenchido) element2.AppendChild(element3);

            element1.AppendChild(element2);

            root.AppendChild(element1);


            // cf records whether PayeeParty got any child. Each of its three parts is created
            // eagerly but attached only when its source column is non-empty. PayeeParty itself is
            // added to root only when cf is true.
            bool cf = false;

            element1 = doc.CreateElement("cac", "PayeeParty", cac);

            element2 = doc.CreateElement("cac", "PartyIdentification", cac);

            element3 = doc.CreateElement("cbc", "ID", cbc);
            // The ID is built and passed through Max(50) before the length test on the raw column,
            // so an empty Recebe_Id yields no PartyIdentification.
            element3.SetAttribute("schemeID", "0001");
            element3.InnerText = first_row["Recebe_Id"].ToString().Max(50);
            element2.AppendChild(element3);

            if (first_row["Recebe_Id"].ToString().Length > 0)
            {
                cf = true;
                element1.AppendChild(element2);
            }

            element2 = doc.CreateElement("cac", "PartyName", cac);
            element3 = doc.CreateElement("cbc", "Name", cbc);
            element3.InnerText = first_row["Recebe_Nome"].ToString();
            element2.AppendChild(element3);
            if (first_row["Recebe_Nome"].ToString().Length > 0)
            {
                cf = true;
                element1.AppendChild(element2);
            }

            element2 = doc.CreateElement("cac", "PartyLegalEntity", cac);
            element3 = doc.CreateElement("cbc", "CompanyID", cbc);

            // Recebe_RegConserv is passed through Max(49) for iLink and Max(50) otherwise. The
            // emptiness test below uses the raw column value.
            if (isIlink)
            {
                element3.InnerText = first_row["Recebe_RegConserv"].ToString().Max(49);
            }
            else
            {
                element3.InnerText = first_row["Recebe_RegConserv"].ToString().Max(50);
            }
            element2.AppendChild(element3);
            if (first_row["Recebe_RegConserv"].ToString().Length > 0)
            {
                cf = true;
                element1.AppendChild(element2);
            }


            if (cf)
            {
                root.AppendChild(element1);
            }

            // cf is reset for the tax representative, which follows the same pattern. PartyName,
            // PostalAddress and PartyTaxScheme are each attached only when they have content, and
            // the representative is added to root only when any of them was attached.
            cf = false;

            element1 = doc.CreateElement("cac", "TaxRepresentativeParty", cac);

            element2 = doc.CreateElement("cac", "PartyName", cac);
            element3 = doc.CreateElement("cbc", "Name", cbc);
            element3.InnerText = first_row["RepLegFor_Nome"].ToString();
            element2.AppendChild(element3);
            if (first_row["RepLegFor_Nome"].ToString().Length > 0)
            {
                cf = true;
                element1.AppendChild(element2);
            }

            // morada_cf becomes true as soon as one address part has text. The PostalAddress then
            // holds only the non-empty parts, in the fixed order street, additional street, city,
            // postal zone, country subentity and country.
            bool morada_cf = false;

            element2 = doc.CreateElement("cac", "PostalAddress", cac);

            element3 = doc.CreateElement("cbc", "StreetName", cbc);
            element3.InnerText = first_row["RepLegFor_Morada1"].ToString();
            if (first_row["RepLegFor_Morada1"].ToString().Length > 0)
            {
                morada_cf = true;
                element2.AppendChild(element3);
            }


            element3 = doc.CreateElement("cbc", "AdditionalStreetName", cbc);
            element3.InnerText = first_row["RepLegFor_Morada2"].ToString();
            if (first_row["RepLegFor_Morada2"].ToString().Length > 0)
            {
                morada_cf = true;
                element2.AppendChild(element3);
            }

            element3 = doc.CreateElement("cbc", "CityName", cbc);
            element3.InnerText = first_row["RepLegFor_Morada3"].ToString();
            if (first_row["RepLegFor_Morada3"].ToString().Length > 0)
            {
                morada_cf = true;
                element2.AppendChild(element3);
            }

            element3 = doc.CreateElement("cbc", "PostalZone", cbc);
            element3.InnerText = first_row["RepLegFor_CodPost"].ToString();
            if (first_row["RepLegFor_CodPost"].ToString().Length > 0)
            {
                morada_cf = true;
                element2.AppendChild(element3);
            }

            element3 = doc.CreateElement("cbc", "CountrySubentity", cbc);
            element3.InnerText = first_row["RepLegFor_Distrito"].ToString();
            if (first_row["RepLegFor_Distrito"].ToString().Length > 0)
            {
                morada_cf = true;
                element2.AppendChild(element3);
            }

            element3 = doc.CreateElement("cac", "Country", cac);
            element4 = doc.CreateElement("cbc", "IdentificationCode", cbc);
            element4.InnerText = first_row["RepLegFor_Pais"].ToString();
            element3.AppendChild(element4);
            if (first_row["RepLegFor_Pais"].ToString().Length > 0)
            {
                morada_cf = true;
                element2.AppendChild(element3);
            }


            if (morada_cf)
            {
                cf = true;
                element1.AppendChild(element2);
            }

            // PartyTaxScheme is attached only when RepLegFor_Contrib has text. Its TaxScheme with
            // VAT is always built inside it, and here it carries no schemeID or schemeAgencyID
            // attributes.
            bool contrib_cf = false;

            element2 = doc.CreateElement("cac", "PartyTaxScheme", cac);
            element3 = doc.CreateElement("cbc", "CompanyID", cbc);
            element3.InnerText = first_row["RepLegFor_Contrib"].ToString();
            if (first_row["RepLegFor_Contrib"].ToString().Length > 0)
            {
                contrib_cf = true;
                element2.AppendChild(element3);
            }

            element3 = doc.CreateElement("cac", "TaxScheme", cac);
            element4 = doc.CreateElement("cbc", "ID", cbc);
            element4.InnerText = "VAT";
            element3.AppendChild(element4);
            element2.AppendChild(element3);

            if (contrib_cf)
            {
                cf = true;
                element1.AppendChild(element2);
            }


            if (cf)
            {
                root.AppendChild(element1);
            }




            // Delivery is always appended to root. Its ActualDeliveryDate is never empty because
            // the fallback chain ends at Issue_Date, so the cleanup cannot remove the whole block.
            element1 = doc.CreateElement("cac", "Delivery", cac);

            // ActualDeliveryDate takes the first non-empty value of ActualDeliveryDate,
            // EstimatedDeliveryPeriod_EndDate, EstimatedDeliveryPeriod_StartDate and finally
            // Issue_Date. For example, when only StartDate is set, that date is used.
            if (first_row["ActualDeliveryDate"].ToString().Length > 0)
            {
                element2 = doc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                element2.InnerText = first_row["ActualDeliveryDate"].ToString();
                element1.AppendChild(element2);
            }
            else
            {
                if (first_row["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
                {
                    element2 = doc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                    element2.InnerText = first_row["EstimatedDeliveryPeriod_EndDate"].ToString();
                    element1.AppendChild(element2);
                }
                else
                {
                    if (first_row["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
                    {
                        element2 = doc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                        element2.InnerText = first_row["EstimatedDeliveryPeriod_EndDate"].ToString();
                        element1.AppendChild(element2);
                    }
                    else
                    {
                        if (first_row["EstimatedDeliveryPeriod_StartDate"].ToString().Length > 0)
                        {
                            element2 = doc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                            element2.InnerText = first_row["EstimatedDeliveryPeriod_StartDate"].ToString();
                            element1.AppendChild(element2);
                        }
                        else
                        {
                            element2 = doc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                            element2.InnerText = first_row["Issue_Date"].ToString();
                            element1.AppendChild(element2);
                        }
                    }
                }
            }

            // Times are stored without seconds and get ":00" appended, so 14:30 becomes 14:30:00.
            // EstimatedDeliveryPeriod_EndTime below is handled the same way.
            if (first_row["ActualDeliveryTime"].ToString().Length > 0)
            {
                element2 = doc.CreateElement("cbc", "ActualDeliveryTime", cbc);
                element2.InnerText = $"{first_row["ActualDeliveryTime"]}:00";
                element1.AppendChild(element2);
            }

            // DeliveryAddress and DeliveryLocation/Address are filled from the same
            // DeliveryAddress_* columns. District is written only for non-iLink output, and the
            // final cleanup removes any empty fields.
            element2 = doc.CreateElement("cac", "DeliveryAddress", cac);

            element3 = doc.CreateElement("cbc", "StreetName", cbc);
            element3.InnerText = first_row["DeliveryAddress_StreetName"].ToString();
            element2.AppendChild(element3);

            element3 = doc.CreateElement("cbc", "CityName", cbc);
            element3.InnerText = first_row["DeliveryAddress_CityName"].ToString();
            element2.AppendChild(element3);

            element3 = doc.CreateElement("cbc", "PostalZone", cbc);
            element3.InnerText = first_row["DeliveryAddress_PostalZone"].ToString();
            element2.AppendChild(element3);

            if (!isIlink)
            {
                element3 = doc.CreateElement("cbc", "District", cbc);
                element3.InnerText = first_row["DeliveryAddress_District"].ToString();
                element2.AppendChild(element3);
            }

            element3 = doc.CreateElement("cac", "Country", cac);
            element4 = doc.CreateElement("cbc", "IdentificationCode", cbc);
            element4.InnerText = first_row["DeliveryAddress_CountryCode"].ToString();
            element3.AppendChild(element4);
            element2.AppendChild(element3);

            element1.AppendChild(element2);

            element2 = doc.CreateElement("cac", "DeliveryLocation", cac);

            // The GLN, when present, becomes the DeliveryLocation ID and is placed ahead of its
            // Address.
            if (first_row["LocalEntregaGLN"].ToString().Length > 0)
            {
                element4 = doc.CreateElement("cbc", "ID", cbc);
                element4.InnerText = first_row["LocalEntregaGLN"].ToString();
                element2.AppendChild(element4);
            }

            element3 = doc.CreateElement("cac", "Address", cac);

            element4 = doc.CreateElement("cbc", "StreetName", cbc);
            element4.InnerText = first_row["DeliveryAddress_StreetName"].ToString();
            element3.AppendChild(element4);

            element4 = doc.CreateElement("cbc", "CityName", cbc);
            element4.InnerText = first_row["DeliveryAddress_CityName"].ToString();
            element3.AppendChild(element4);

            element4 = doc.CreateElement("cbc", "PostalZone", cbc);
            element4.InnerText = first_row["DeliveryAddress_PostalZone"].ToString();
            element3.AppendChild(element4);

            if (!isIlink)
            {
                element4 = doc.CreateElement("cbc", "District", cbc);
                element4.InnerText = first_row["DeliveryAddress_District"].ToString();
                element3.AppendChild(element4);
            }

            element4 = doc.CreateElement("cac", "Country", cac);
            element5 = doc.CreateElement("cbc", "IdentificationCode", cbc);
            element5.InnerText = first_row["DeliveryAddress_CountryCode"].ToString();
            element4.AppendChild(element5);
            element3.AppendChild(element4);

            element2.AppendChild(element3);
            element1.AppendChild(element2);

            // EstimatedDeliveryPeriod exists only when an end date is set. Its EndTime is optional
            // and is written only inside that block.
            if (first_row["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
            {
                element2 = doc.CreateElement("cac", "EstimatedDeliveryPeriod", cac);
                element3 = doc.CreateElement("cbc", "EndDate", cbc);
                element3.InnerText = first_row["EstimatedDeliveryPeriod_EndDate"].ToString();
                element2.AppendChild(element3);

                if (first_row["EstimatedDeliveryPeriod_EndTime"].ToString().Length > 0)
                {
                    element3 = doc.CreateElement("cbc", "EndTime", cbc);
                    element3.InnerText = $"{first_row["EstimatedDeliveryPeriod_EndTime"]}:00";
                    element2.AppendChild(element3);
                }

                element1.AppendChild(element2);
            }


            // The DeliveryParty name reuses the customer name, so the DeliveryParty is left out
            // only when the customer has no name.
            if (first_row["AccountingCustomerParty_Name"].ToString().Length > 0)
            {

                element2 = doc.CreateElement("cac", "DeliveryParty", cac);
                element3 = doc.CreateElement("cac", "PartyName", cac);
                element4 = doc.CreateElement("cbc", "Name", cbc);
                element4.InnerText = first_row["AccountingCustomerParty_Name"].ToString();
                element3.AppendChild(element4);
                element2.AppendChild(element3);
                element1.AppendChild(element2);
            }

            root.AppendChild(element1);

            // TipoPaga is compared exactly with ATM, IBAN, CC and DD. Each matching block sets
            // flag_PaymentMeans and adds one PaymentMeans. TipoPaga holds a single value, so at
            // most one of these blocks runs.
            bool flag_PaymentMeans = false;

            if (first_row["TipoPaga"].ToString().Equals("ATM"))
            {
                flag_PaymentMeans = true;

                // Referencia_MB decides the ATM source. With it, Entidade_MB and Referencia_MB are
                // used; without it, the SibsEntidade and SibsReferenciaMB columns are used. The
                // entity is written both as the name attribute and as the text of
                // PaymentMeansCode.
                if (first_row["Referencia_MB"].ToString().Length > 0)
                {
                    element1 = doc.CreateElement("cac", "PaymentMeans", cac);

                    element2 = doc.CreateElement("cbc", "PaymentMeansCode", cbc);
                    element2.SetAttribute("name", $"#ENTITY@ATMPAYMENT#{first_row["Entidade_MB"]}#");
                    element2.InnerText = $"#ENTITY@ATMPAYMENT#{first_row["Entidade_MB"]}#";
                    element1.AppendChild(element2);

                    element2 = doc.CreateElement("cbc", "PaymentID", cbc);
                    element2.InnerText = $"#REFERENCE@ATMPAYMENT#{first_row["Referencia_MB"]}#";
                    element1.AppendChild(element2);

                    root.AppendChild(element1);
                }
                else
                {


                    element1 = doc.CreateElement("cac", "PaymentMeans", cac);

                    element2 = doc.CreateElement("cbc", "PaymentMeansCode", cbc);
                    element2.SetAttribute("name", $"#ENTITY@ATMPAYMENT#{first_row["SibsEntidade"]}#");
                    element2.InnerText = $"#ENTITY@ATMPAYMENT#{first_row["SibsEntidade"]}#";
                    element1.AppendChild(element2);

                    element2 = doc.CreateElement("cbc", "PaymentID", cbc);
                    element2.InnerText = $"#REFERENCE@ATMPAYMENT#{first_row["SibsReferenciaMB"]}#";
                    element1.AppendChild(element2);

                    root.AppendChild(element1);
                }
            }

            if (first_row["TipoPaga"].ToString().Equals("IBAN"))
            {
                flag_PaymentMeans = true;

                // A bank transfer uses code TB, with the IBAN as the account ID, an optional
                // account name from TipoPaga_IDConta, and the SWIFT code as the branch ID.
                element1 = doc.CreateElement("cac", "PaymentMeans", cac);

                element2 = doc.CreateElement("cbc", "PaymentMeansCode", cbc);
                element2.InnerText = "TB";
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cac", "PayeeFinancialAccount", cac);

                element3 = doc.CreateElement("cbc", "ID", cbc);
                element3.InnerText = first_row["TipoPaga_IBAN"].ToString();
                element2.AppendChild(element3);

                if (!isVazio(first_row["TipoPaga_IDConta"]))
                {
                    element3 = doc.CreateElement("cbc", "Name", cbc);
                    element3.InnerText = first_row["TipoPaga_IDConta"].ToString();
                    element2.AppendChild(element3);
                }

                element3 = doc.CreateElement("cac", "FinancialInstitutionBranch", cac);

                element4 = doc.CreateElement("cbc", "ID", cbc);
                element4.InnerText = first_row["TipoPaga_SWIFT"].ToString();
                element3.AppendChild(element4);

                element2.AppendChild(element3);

                element1.AppendChild(element2);

                root.AppendChild(element1);
            }


            // A card payment uses code CC, with a CardAccount holding the primary account number,
            // the card type as NetworkID and the holder name.
            if (first_row["TipoPaga"].ToString().Equals("CC"))
            {
                flag_PaymentMeans = true;

                element1 = doc.CreateElement("cac", "PaymentMeans", cac);

                element2 = doc.CreateElement("cbc", "PaymentMeansCode", cbc);
                element2.InnerText = "CC";
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cac", "CardAccount", cac);

                element3 = doc.CreateElement("cbc", "PrimaryAccountNumberID", cbc);
                element3.InnerText = first_row["TipoPaga_ContaPrinc"].ToString();
                element2.AppendChild(element3);

                element3 = doc.CreateElement("cbc", "NetworkID", cbc);
                element3.InnerText = first_row["TipoPaga_TipoCartao"].ToString();
                element2.AppendChild(element3);

                element3 = doc.CreateElement("cbc", "HolderName", cbc);
                element3.InnerText = first_row["TipoPaga_NomeTitCart"].ToString();
                element2.AppendChild(element3);

                element1.AppendChild(element2);

                root.AppendChild(element1);
            }

            if (first_row["TipoPaga"].ToString().Equals("DD"))
            {
                // A direct debit is also written with code TB. Instead of PayeeFinancialAccount it
                // carries a PaymentMandate with the mandate number and the account to debit. Both
                // values are passed through Max(49) for iLink and Max(50) otherwise.
                flag_PaymentMeans = true;

                element1 = doc.CreateElement("cac", "PaymentMeans", cac);

                element2 = doc.CreateElement("cbc", "PaymentMeansCode", cbc);
                element2.InnerText = "TB";
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cac", "PaymentMandate", cac);

                element3 = doc.CreateElement("cbc", "ID", cbc);
                if (isIlink)
                {
                    element3.InnerText = first_row["TipoPaga_NumMandato"].ToString().Max(49);
                }
                else
                {
                    element3.InnerText = first_row["TipoPaga_NumMandato"].ToString().Max(50);
                }
                element2.AppendChild(element3);

                element3 = doc.CreateElement("cac", "PayerFinancialAccount", cac);

                element4 = doc.CreateElement("cbc", "ID", cbc);
                if (isIlink)
                {
                    element4.InnerText = first_row["TipoPaga_ContaDebitar"].ToString().Max(49);
                }
                else
                {
                    element4.InnerText = first_row["TipoPaga_ContaDebitar"].ToString().Max(50);
                }
                element3.AppendChild(element4);

                element2.AppendChild(element3);

                element1.AppendChild(element2);

                root.AppendChild(element1);
            }

            // When TipoPaga matched none of the four kinds, only document types FS and FR get a
            // PaymentMeans, with its code taken from PagaComo_ClassificaSaft. Other types then
            // carry no PaymentMeans at all.
            if (!flag_PaymentMeans)
            {
                if (first_row["TipoMovClassifica"].ToString().Equals("FS") ||
                     first_row["TipoMovClassifica"].ToString().Equals("FR"))
                {
                    element1 = doc.CreateElement("cac", "PaymentMeans", cac);

                    element2 = doc.CreateElement("cbc", "PaymentMeansCode", cbc);
                    element2.InnerText = first_row["PagaComo_ClassificaSaft"].ToString();
                    element1.AppendChild(element2);

                    root.AppendChild(element1);
                }
            }

            // PaymentTerms is always written, with a single Note.
            element1 = doc.CreateElement("cac", "PaymentTerms", cac);
            element2 = doc.CreateElement("cbc", "Note", cbc);

            // PaymentTermNote is used when non-empty. Otherwise CondPag is treated as a number of
            // days, so CondPag 30 gives "30 Dias". Max(200) applies to CondPag before the suffix
            // is added.
            if (first_row["PaymentTermNote"].ToString().Length != 0)
            {
                element2.InnerText = first_row["PaymentTermNote"].ToString().Max(200);
            }
            else
            {
                element2.InnerText = $"{first_row["CondPag"].ToString().Max(200)} Dias";
            }

            element1.AppendChild(element2);
            root.AppendChild(element1);

            // A positive financial discount becomes a document-level AllowanceCharge with
            // ChargeIndicator false and tax category NA at 0.00. The same amount is subtracted in
            // TaxExclusiveAmount and reported as AllowanceTotalAmount in the totals.
            if (drdouble(first_row["DescontoFinanceiro"]) > 0)
            {
                element1 = doc.CreateElement("cac", "AllowanceCharge", cac);

                element2 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                element2.InnerText = "false";
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                element2.InnerText = $"Desconto Financeiro";
                element1.AppendChild(element2);

                element2 = doc.CreateElement("cbc", "Amount", cbc);
                element2.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                element2.InnerText = ValorToXML(first_row["DescontoFinanceiro"], numcasasdec);
                element1.AppendChild(element2);

                root.AppendChild(element1);

                // The TaxCategory is appended after element1 is already under root. The node is
                // held by reference, so the category still ends up inside this AllowanceCharge.
                element2 = doc.CreateElement("cac", "TaxCategory", cac);
                element1.AppendChild(element2);

                element3 = doc.CreateElement("cbc", "ID", cbc);
                element3.InnerText = "NA";
                element2.AppendChild(element3);

                element3 = doc.CreateElement("cbc", "Percent", cbc);
                element3.InnerText = "0.00";
                element2.AppendChild(element3);

                element3 = doc.CreateElement("cac", "TaxScheme", cac);
                element2.AppendChild(element3);

                element4 = doc.CreateElement("cbc", "ID", cbc);
                element4.InnerText = "VAT";
                element3.AppendChild(element4);
            }

            //  Linhas
            int linhasDoc = dt.Rows.Count;

            // This first pass over the rows only emits document-level charges. InvoiceLine
            // elements are built in a second pass after the totals.
            int p = 0;
            int noLinha = 0;

            // Rows are processed in consecutive runs that share MP_identifica, so the rows of one
            // product line must be adjacent in dt. At the end of each pass, p is left on the first
            // row of the next run.
            while (p < linhasDoc)
            {
                noLinha++;

                first_row = dt.Rows[p];

                string t_identifica = first_row["MP_identifica"].ToString();
                int OutImp_linha = 0;
                int key_inicial = p;

                lista_outImpsemIva = new List<OutImpSemIva>();

                // t_identifica.Equals receives the boxed column value. A run continues only while
                // the column returns a string with the same text as the run's first row.
                while (t_identifica.Equals(first_row["MP_identifica"]))
                {

                    // A row with a positive OutImp_ValImposto and no OutImp_TabIva is a charge
                    // outside VAT. It becomes a document-level AllowanceCharge with
                    // ChargeIndicator true, category NA and 0.00 percent. Rows that do have a VAT
                    // table are written on their InvoiceLine in the second pass instead. Zero or
                    // negative amounts are ignored here.
                    if (drdouble(first_row["OutImp_ValImposto"]) > 0.0)
                    {
                        OutImp_linha++;

                        if (first_row["OutImp_TabIva"].ToString().Length == 0)
                        {
                            element1 = doc.CreateElement("cac", "AllowanceCharge", cac);

                            element2 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                            element2.InnerText = "true";
                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);  //-->remessa ou outro
                            element2.InnerText = first_row["OutImp_Descricao"].ToString();
                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cbc", "Amount", cbc);
                            element2.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            // The charge amount is passed with 2 as ValorToXML's second argument,
                            // like the other AllowanceCharge amounts, rather than numcasasdec.
                            element2.InnerText = ValorToXML(first_row["OutImp_ValImposto"], 2);
                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cac", "TaxCategory", cac);
                            element1.AppendChild(element2);

                            element3 = doc.CreateElement("cbc", "ID", cbc);
                            element3.InnerText = "NA";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "Percent", cbc);
                            element3.InnerText = "0.00";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cac", "TaxScheme", cac);
                            element2.AppendChild(element3);

                            element4 = doc.CreateElement("cbc", "ID", cbc);
                            element4.InnerText = "VAT";
                            element3.AppendChild(element4);

                            root.AppendChild(element1);
                        }

                    }

                    // p advances inside the run, and the break stops the loop at the end of the
                    // table. Otherwise the loop exits at the first row whose MP_identifica
                    // differs, leaving p on that row.
                    p++;
                    if (!(p < linhasDoc))
                    {
                        break;
                    }
                    first_row = dt.Rows[p];
                }
                // first_row is reset to the run's first row while p keeps the start of the next
                // run. After the last run, first_row is the first row of the last run, and every
                // total below reads that row.
                int p2 = p;

                p = key_inicial;
                first_row = dt.Rows[p];

                p = p2;
            }


            element1 = doc.CreateElement("cac", "TaxTotal", cac);

            element2 = doc.CreateElement("cbc", "TaxAmount", cbc);
            // TaxTotal's TaxAmount is Total_Iva, read from first_row, which at this point is the
            // first row of the last run.
            element2.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
            element2.InnerText = ValorToXML(first_row["Total_Iva"], numcasasdec);
            element1.AppendChild(element2);

            bool preencheu_subtotal = false;

            // Each of the six Iva slots with a non-blank code is added to iva_agrupado. The
            // entries are then read back by index, and each becomes one TaxSubtotal.
            AgrupaIva iva_agrupado = new AgrupaIva();

            for (int i = 1; i <= 6; i++)
            {
                string ts_cod = $"Iva{i}_Cod";
                string ts_incidencia = $"Iva{i}_Incidencia";
                string ts_val = $"Iva{i}_Val";
                string ts_taxa = $"Iva{i}_Taxa";
                string ts_desc = $"Iva{i}_Desc";
                string ts_saft_taxcode = $"Iva{i}_Saft_TaxCode";
                string ts_motiseivaofi = $"MotIseIvaOfi{i}";
                string ts_motiseivamen = $"MotIseIvaMen{i}";

                // Slot codes are trimmed only for the blank test. The untrimmed code is what goes
                // into the Iva entry.
                if (first_row[ts_cod].ToString().Trim().Length > 0)
                {
                    preencheu_subtotal = true;

                    iva_agrupado.Add(new Iva(first_row[ts_cod].ToString(),
                                             drdouble(first_row[ts_incidencia]),
                                             drdouble(first_row[ts_val]),
                                             drdouble(first_row[ts_taxa]),
                                             first_row[ts_desc].ToString(),
                                             first_row[ts_saft_taxcode].ToString(),
                                             first_row[ts_motiseivaofi].ToString(),
                                             first_row[ts_motiseivamen].ToString()));
                }
            }

            for (int i = 0; i < iva_agrupado.Count; i++)
            {
                Iva iva = iva_agrupado[i];
                // The blank check is repeated on each entry read back from iva_agrupado before its
                // TaxSubtotal is written.
                if (iva.cod.Trim().Length > 0)
                {
                    preencheu_subtotal = true;
                    element2 = doc.CreateElement("cac", "TaxSubtotal", cac);

                    element3 = doc.CreateElement("cbc", "TaxableAmount", cbc);
                    element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                    element3.InnerText = ValorToXML(iva.incidencia, numcasasdec);
                    element2.AppendChild(element3);

                    element3 = doc.CreateElement("cbc", "TaxAmount", cbc);
                    element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                    element3.InnerText = ValorToXML(iva.val, numcasasdec);
                    element2.AppendChild(element3);

                    element3 = doc.CreateElement("cac", "TaxCategory", cac);

                    element4 = doc.CreateElement("cbc", "ID", cbc);
                    // The category ID is the slot's SAF-T tax code, and Percent is the slot rate
                    // passed with numcasasdec.
                    element4.InnerText = iva.saft_taxcode;
                    element3.AppendChild(element4);

                    element4 = doc.CreateElement("cbc", "Percent", cbc);
                    element4.InnerText = ValorToXML(iva.taxa, numcasasdec);
                    element3.AppendChild(element4);

                    // Only a zero rate adds the exemption reason code and text to the subtotal's
                    // category.
                    if (iva.taxa == 0.0)
                    {
                        element4 = doc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                        element4.InnerText = iva.motiseivaofi;
                        element3.AppendChild(element4);

                        element4 = doc.CreateElement("cbc", "TaxExemptionReason", cbc);
                        element4.InnerText = iva.motiseivaofimen;
                        element3.AppendChild(element4);
                    }

                    element4 = doc.CreateElement("cac", "TaxScheme", cac);

                    element5 = doc.CreateElement("cbc", "ID", cbc);
                    element5.SetAttribute("schemeID", "UN/ECE 5153");
                    element5.SetAttribute("schemeAgencyID", "6");
                    element5.InnerText = "VAT";
                    element4.AppendChild(element5);
                    element3.AppendChild(element4);

                    element2.AppendChild(element3);

                    element1.AppendChild(element2);
                }
            }

            //Despesas Financeiras como linha do documento com Iva a zero
            if (!preencheu_subtotal)
            {
                // With no Iva slot, a single zero-tax subtotal is written so that TaxTotal still
                // holds one TaxSubtotal. Its taxable amount is Total_Valor minus Total_Desconto,
                // for example 100 - 10 = 90.
                element2 = doc.CreateElement("cac", "TaxSubtotal", cac);

                element3 = doc.CreateElement("cbc", "TaxableAmount", cbc);
                element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                double incidencia = drdouble(first_row["Total_Valor"]) - drdouble(first_row["Total_Desconto"]);
                element3.InnerText = ValorToXML(incidencia, numcasasdec);
                element2.AppendChild(element3);

                element3 = doc.CreateElement("cbc", "TaxAmount", cbc);
                element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                element3.InnerText = ValorToXML(0, numcasasdec);
                element2.AppendChild(element3);

                element3 = doc.CreateElement("cac", "TaxCategory", cac);

                element4 = doc.CreateElement("cbc", "ID", cbc);
                string MotIseIvaOfi1 = first_row[$"MotIseIvaOfi{1}"].ToString();

                string tipoExemptionCode = "";

                // The category is NA when MotIseIvaOfi1 is empty or M99, and ISE for any other
                // reason code. Slot 1's reason code and text are written in both cases, and an
                // empty code is later dropped by the cleanup.
                if (MotIseIvaOfi1.Equals("M99") || MotIseIvaOfi1.Length == 0)
                {
                    tipoExemptionCode = "NA";
                }
                else
                {
                    tipoExemptionCode = "ISE";
                }

                element4.InnerText = tipoExemptionCode;
                element3.AppendChild(element4);

                element4 = doc.CreateElement("cbc", "Percent", cbc);
                element4.InnerText = ValorToXML(0, numcasasdec);
                element3.AppendChild(element4);

                element4 = doc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                element4.InnerText = first_row[$"MotIseIvaOfi{1}"].ToString();
                element3.AppendChild(element4);

                element4 = doc.CreateElement("cbc", "TaxExemptionReason", cbc);
                element4.InnerText = first_row[$"MotIseIvaMen{1}"].ToString();
                element3.AppendChild(element4);

                element4 = doc.CreateElement("cac", "TaxScheme", cac);

                element5 = doc.CreateElement("cbc", "ID", cbc);
                element5.SetAttribute("schemeID", "UN/ECE 5153");
                element5.SetAttribute("schemeAgencyID", "6");
                element5.InnerText = "VAT";
                element4.AppendChild(element5);
                element3.AppendChild(element4);

                element2.AppendChild(element3);

                element1.AppendChild(element2);
            }

            // TaxTotal is attached to root only after all of its subtotals are complete.
            root.AppendChild(element1);

            // LegalMonetaryTotal uses element5 for the container and element6 for its amounts.
            // With MC_LineExtensionAmount 100, DescontoFinanceiro 2, OutImp_NaoSujIva 5 and
            // Total_Iva 23: LineExtension is 100, TaxExclusive is 100 - 2 + 5 = 103, TaxInclusive
            // is 100 - 2 + 23 + 5 = 126, Allowance is 2 and Charge is 5.
            element5 = doc.CreateElement("cac", "LegalMonetaryTotal", cac);

            element6 = doc.CreateElement("cbc", "LineExtensionAmount", cbc);
            element6.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());

            double tot_antes_iva_excl_outimp_semiva = 0.0;
            double mtc_SemIva = 0.0;

            // tot_antes_iva_excl_outimp_semiva is reused below for unrelated amounts: the
            // financial discount, the charges outside VAT and the payable amount. Read each
            // assignment on its own.
            tot_antes_iva_excl_outimp_semiva = drdouble(first_row["MC_LineExtensionAmount"]);
            mtc_SemIva = drdouble(first_row["OutImp_NaoSujIva"]);

            element6.InnerText = ValorToXML(tot_antes_iva_excl_outimp_semiva, numcasasdec);
            element5.AppendChild(element6);

            element6 = doc.CreateElement("cbc", "TaxExclusiveAmount", cbc);
            element6.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
            double total_excl_antes_de_descontofin = tot_antes_iva_excl_outimp_semiva - drdouble(first_row["DescontoFinanceiro"]);
            element6.InnerText = ValorToXML(total_excl_antes_de_descontofin + mtc_SemIva, numcasasdec);
            element5.AppendChild(element6);

            element6 = doc.CreateElement("cbc", "TaxInclusiveAmount", cbc);
            element6.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
            // The inclusive total adds Total_Iva to the exclusive base after the financial
            // discount, and only then adds the charges outside VAT.
            double total_excl_ivagloinc = total_excl_antes_de_descontofin + drdouble(first_row["Total_Iva"]);
            element6.InnerText = ValorToXML(total_excl_ivagloinc + mtc_SemIva, numcasasdec);
            element5.AppendChild(element6);

            element6 = doc.CreateElement("cbc", "AllowanceTotalAmount", cbc);
            element6.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
            tot_antes_iva_excl_outimp_semiva = drdouble(first_row["DescontoFinanceiro"]);
            element6.InnerText = ValorToXML(tot_antes_iva_excl_outimp_semiva, numcasasdec);
            element5.AppendChild(element6);

            element6 = doc.CreateElement("cbc", "ChargeTotalAmount", cbc);
            element6.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
            tot_antes_iva_excl_outimp_semiva = drdouble(first_row["OutImp_NaoSujIva"]);
            element6.InnerText = ValorToXML(tot_antes_iva_excl_outimp_semiva, numcasasdec);
            element5.AppendChild(element6);

            element6 = doc.CreateElement("cbc", "PrepaidAmount", cbc);
            element6.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
            // PrepaidAmount is written as stored. The same value is subtracted from PayableAmount
            // below.
            element6.InnerText = ValorToXML(first_row["MontantePrePago"], numcasasdec);
            element5.AppendChild(element6);

            element6 = doc.CreateElement("cbc", "PayableAmount", cbc);
            element6.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
            // PayableAmount is TotalDoc plus the withheld ValorIRS minus the prepaid amount. For
            // example, TotalDoc 120, ValorIRS 5 and MontantePrePago 20 give 105.
            tot_antes_iva_excl_outimp_semiva = drdouble(first_row["TotalDoc"]) + drdouble(first_row["ValorIRS"]) - drdouble(first_row["MontantePrePago"]);
            element6.InnerText = ValorToXML(tot_antes_iva_excl_outimp_semiva, numcasasdec);

            element5.AppendChild(element6);

            root.AppendChild(element5);

            // Outside clinic mode, one InvoiceLine is written per run of rows with equal
            // MP_identifica, numbered from 1 by noLinha. The run's first row supplies the product
            // data, and every row of the run can add a charge that is subject to VAT.
            if (!modo_Clinica)
            {
                linhasDoc = dt.Rows.Count;

                p = 0;
                noLinha = 0;

                while (p < linhasDoc)
                {
                    noLinha++;

                    first_row = dt.Rows[p];
                    string t_identifica = first_row["MP_identifica"].ToString();

                    // Each run's first row is validated with true before its line is built. The
                    // other rows of the run are not passed to ValidaCamposObrigatorios.
                    ValidaCamposObrigatorios(first_row, true);

                    element1 = doc.CreateElement("cac", "InvoiceLine", cac);

                    element2 = doc.CreateElement("cbc", "ID", cbc);
                    element2.InnerText = noLinha.ToString();
                    element1.AppendChild(element2);

                    // MP_ObsLinha is written twice, as this line Note and as the Item Description
                    // below. Both copies are flattened to one line and passed through Max(200) and
                    // EspremeChrEsp(200).
                    if (first_row["MP_ObsLinha"].ToString().Length > 0)
                    {
                        element2 = doc.CreateElement("cbc", "Note", cbc);
                        element2.InnerText = first_row["MP_ObsLinha"].ToString().Replace("\r", " ").Replace("\n", " ").Max(200).EspremeChrEsp(200);
                        element1.AppendChild(element2);
                    }

                    element2 = doc.CreateElement("cbc", "InvoicedQuantity", cbc);
                    element2.SetAttribute("unitCode", first_row["MP_Unidade"].ToString());
                    // The quantity is passed with 3 and gets its unitCode from MP_Unidade.
                    // Price.BaseQuantity below uses the same unit.
                    element2.InnerText = ValorToXML(first_row["QuantNormal"], 3);
                    element1.AppendChild(element2);

                    element2 = doc.CreateElement("cbc", "LineExtensionAmount", cbc);
                    element2.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                    double outImp_SemIva_LineExtensionAmount = 0.0;
                    if (isIlink)
                    {
                        outImp_SemIva_LineExtensionAmount = 0.0;
                    }
                    // The line net amount is ValorIliq minus MP_TotalDesconto plus OutImp_SujIva,
                    // the charges subject to VAT. For example, 200 - 20 + 10 = 190.
                    double TotalLinhaSemIva = drdouble(first_row["ValorIliq"]) - drdouble(first_row["MP_TotalDesconto"]) + drdouble(first_row["OutImp_SujIva"]) + outImp_SemIva_LineExtensionAmount;
                    element2.InnerText = ValorToXML(TotalLinhaSemIva, numcasasdec);
                    element1.AppendChild(element2);

                    int countDesc = 0;

                    // Up to four line discounts are emitted in cascade, each with its own
                    // percentage and a base reduced by the earlier ones. With ValorIliq 100,
                    // Desconto1 10 and Desconto2 9, the bases are 100, 90 and 81 for Desconto3.
                    // The general discount's base is 81 minus any Desconto3.
                    if (drdouble(first_row["MP_ValDesconto1"]) > 0)
                    {
                        countDesc++;

                        element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                        element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                        element3.InnerText = "false";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        element3.InnerText = "Desconto 1";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                        double tx_desconto1 = drdouble(first_row["MP_DescontoPer1"]);
                        element3.InnerText = ValorToXML(tx_desconto1, numcasasdec);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "Amount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        // Discount amounts and bases are passed with 2, and the percentages with
                        // numcasasdec.
                        element3.InnerText = ValorToXML(first_row["MP_ValDesconto1"], 2);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        element3.InnerText = ValorToXML(first_row["ValorIliq"], 2);
                        element2.AppendChild(element3);

                        element1.AppendChild(element2);
                    }

                    if (drdouble(first_row["MP_ValDesconto2"]) > 0)
                    {
                        countDesc++;

                        element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                        element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                        element3.InnerText = "false";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        element3.InnerText = "Desconto 2";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                        double tx_desconto2 = drdouble(first_row["MP_DescontoPer2"]);
                        element3.InnerText = ValorToXML(tx_desconto2, numcasasdec);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "Amount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        element3.InnerText = ValorToXML(first_row["MP_ValDesconto2"], 2);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        // The second discount's base is the gross value minus the first discount.
                        double baseamount = drdouble(first_row["ValorIliq"]) - drdouble(first_row["MP_ValDesconto1"]);
                        element3.InnerText = ValorToXML(baseamount, 2);
                        element2.AppendChild(element3);

                        element1.AppendChild(element2);
                    }

                    if (drdouble(first_row["MP_ValDesconto3"]) > 0)
                    {
                        countDesc++;

                        element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                        element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                        element3.InnerText = "false";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        element3.InnerText = "Desconto 3";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                        double tx_desconto3 = drdouble(first_row["MP_DescontoPer3"]);
                        element3.InnerText = ValorToXML(tx_desconto3, numcasasdec);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "Amount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        element3.InnerText = ValorToXML(first_row["MP_ValDesconto3"], 2);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        // The third discount's base removes the first two discounts.
                        double baseamount = drdouble(first_row["ValorIliq"]) - drdouble(first_row["MP_ValDesconto1"]) - drdouble(first_row["MP_ValDesconto2"]);
                        element3.InnerText = ValorToXML(baseamount, 2);
                        element2.AppendChild(element3);

                        element1.AppendChild(element2);
                    }

                    if (drdouble(first_row["MP_ValDescontoGeral"]) > 0)
                    {
                        countDesc++;

                        element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                        element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                        element3.InnerText = "false";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        element3.InnerText = "Desconto Geral";
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                        double tx_desconto_geral = drdouble(first_row["MP_DescontoPerGeral"]);
                        // When no general percentage is stored, it is derived from the amount and
                        // the cascaded base. For example, MP_ValDescontoGeral 8.1 on a base of 81
                        // gives 8.1 / 81 * 100 = 10.
                        if (tx_desconto_geral == 0)
                        {
                            tx_desconto_geral = drdouble(first_row["MP_ValDescontoGeral"])
                                                /
                                                (
                                                drdouble(first_row["ValorIliq"])
                                                -
                                                drdouble(first_row["MP_ValDesconto1"])
                                                -
                                                drdouble(first_row["MP_ValDesconto2"])
                                                -
                                                drdouble(first_row["MP_ValDesconto3"])
                                                );
                            tx_desconto_geral *= 100;
                        }
                        element3.InnerText = ValorToXML(tx_desconto_geral, numcasasdec);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "Amount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        element3.InnerText = ValorToXML(first_row["MP_ValDescontoGeral"], 2);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        double baseamount = drdouble(first_row["ValorIliq"])
                                             - drdouble(first_row["MP_ValDesconto1"]) - drdouble(first_row["MP_ValDesconto2"]) -
                                             drdouble(first_row["MP_ValDesconto3"]);
                        element3.InnerText = ValorToXML(baseamount, 2);
                        element2.AppendChild(element3);

                        element1.AppendChild(element2);
                    }

                    // This is a second walk over the same run. Rows with a positive
                    // OutImp_ValImposto and an OutImp_TabIva become line-level charges. p and
                    // first_row advance as in the first pass and are restored to the run start
                    // afterwards.
                    int OutImp_linha = 0;
                    int key_inicial = p;

                    lista_outImpsemIva = new List<OutImpSemIva>();
                    while (t_identifica.Equals(first_row["MP_identifica"]))
                    {
                        if (drdouble(first_row["OutImp_ValImposto"]) > 0)
                        {
                            OutImp_linha++;
                            // The iLink charge has only the indicator, reason, a fixed factor,
                            // amount and base. The other branch also adds a TaxCategory and a
                            // nested TaxTotal.
                            if (isIlink)
                            {
                                if (first_row["OutImp_TabIva"].ToString().Length > 0)
                                {
                                    element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                                    element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                                    element3.InnerText = "true";
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);  //-->remessa ou outro
                                    element3.InnerText = first_row["OutImp_Descricao"].ToString();
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                                    // The factor is fixed at 100.00 and BaseAmount equals Amount,
                                    // so the factor and base always agree with the charge amount.
                                    element3.InnerText = "100.00";
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "Amount", cbc);
                                    element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                                    element3.InnerText = ValorToXML(first_row["OutImp_ValImposto"], 2);
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                                    element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                                    element3.InnerText = ValorToXML(first_row["OutImp_ValImposto"], 2);
                                    element2.AppendChild(element3);
                                }
                            }
                            else
                            {
                                if (first_row["OutImp_TabIva"].ToString().Length > 0)
                                {
                                    element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                                    element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                                    element3.InnerText = "true";
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);  //-->remessa ou outro
                                    element3.InnerText = first_row["OutImp_Descricao"].ToString();
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                                    element3.InnerText = "100.00";
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "Amount", cbc);
                                    element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                                    element3.InnerText = ValorToXML(first_row["OutImp_ValImposto"], 2);
                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                                    element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                                    element3.InnerText = ValorToXML(first_row["OutImp_ValImposto"], 2);
                                    element2.AppendChild(element3);

                                    if (first_row["OutImp_TabIva"].ToString().Length > 0)
                                    {
                                        element3 = doc.CreateElement("cac", "TaxCategory", cac);

                                        element4 = doc.CreateElement("cbc", "Percent", cbc);
                                        // The charge's rate is the product line's MP_IvaTaxa, read
                                        // from the current row, not a rate held separately for the
                                        // charge.
                                        double tx_outImpIvaTaxa = drdouble(first_row["MP_IvaTaxa"]);
                                        element4.InnerText = ValorToXML(tx_outImpIvaTaxa, numcasasdec);
                                        element3.AppendChild(element4);

                                        // For a zero rate, the exemption reasons come from the
                                        // first Iva slot whose code equals OutImp_TabIva.
                                        // row[cod].Equals(codIva) compares the boxed column value
                                        // with the string, so it matches only when that column
                                        // holds the same text. With no match, no reason is
                                        // written.
                                        if (drdouble(first_row["MP_IvaTaxa"]) == 0)
                                        {
                                            string codIva = first_row["OutImp_TabIva"].ToString();
                                            for (int iiva = 1; iiva <= 6; iiva++)
                                            {
                                                string cod = $"Iva{iiva}_Cod";
                                                if (first_row[cod].Equals(codIva))
                                                {
                                                    element4 = doc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                                    element4.InnerText = first_row[$"MotIseIvaOfi{iiva}"].ToString();
                                                    element3.AppendChild(element4);

                                                    element4 = doc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                                    element4.InnerText = first_row[$"MotIseIvaMen{iiva}"].ToString();
                                                    element3.AppendChild(element4);

                                                    break;
                                                }
                                            }
                                        }

                                        element4 = doc.CreateElement("cac", "TaxScheme", cac);

                                        element5 = doc.CreateElement("cbc", "ID", cbc);
                                        element5.SetAttribute("schemeID", "UN/ECE 5153");
                                        element5.SetAttribute("schemeAgencyID", "6");
                                        element5.InnerText = "VAT";
                                        element4.AppendChild(element5);
                                        element3.AppendChild(element4);

                                        element2.AppendChild(element3);
                                    }

                                    // The charge's own VAT amount, OutImp_ValIva, goes into a
                                    // TaxTotal nested inside the AllowanceCharge.
                                    element3 = doc.CreateElement("cac", "TaxTotal", cac);
                                    element4 = doc.CreateElement("cbc", "TaxAmount", cbc);
                                    element4.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                                    element4.InnerText = ValorToXML(first_row["OutImp_ValIva"], numcasasdec);
                                    element3.AppendChild(element4);
                                    element2.AppendChild(element3);
                                }
                            }

                            element1.AppendChild(element2);
                        }
                        p++;
                        if (!(p < linhasDoc))
                        {
                            break;
                        }
                        first_row = dt.Rows[p];
                    }
                    // p3 keeps the start of the next run while first_row goes back to the run's
                    // first row for the Item and Price data. p is set to p3 at the end of the
                    // line.
                    int p3 = p;

                    p = key_inicial;
                    first_row = dt.Rows[p];

                    element2 = doc.CreateElement("cac", "Item", cac);

                    if (first_row["MP_ObsLinha"].ToString().Length > 0)
                    {
                        element3 = doc.CreateElement("cbc", "Description", cbc);
                        element3.InnerText = first_row["MP_ObsLinha"].ToString().Replace("\r", " ").Replace("\n", " ").Max(200).EspremeChrEsp(200);
                        element2.AppendChild(element3);
                    }

                    // The item name is MP_Descricao and the buyer's item ID is MP_Codigo. Both are
                    // written unchanged and removed by the cleanup when empty.
                    element3 = doc.CreateElement("cbc", "Name", cbc);
                    element3.InnerText = first_row["MP_Descricao"].ToString();
                    element2.AppendChild(element3);

                    element3 = doc.CreateElement("cac", "BuyersItemIdentification", cac);

                    element4 = doc.CreateElement("cbc", "ID", cbc);
                    element4.InnerText = first_row["MP_Codigo"].ToString();
                    element3.AppendChild(element4);
                    element2.AppendChild(element3);

                    // The EAN becomes a StandardItemIdentification with schemeID 0160, written
                    // only when Saft_EAN has text.
                    if (first_row["Saft_EAN"].ToString().Length > 0)
                    {
                        element3 = doc.CreateElement("cac", "StandardItemIdentification", cac);

                        element4 = doc.CreateElement("cbc", "ID", cbc);
                        element4.SetAttribute("schemeID", "0160");
                        element4.InnerText = first_row["Saft_EAN"].ToString();
                        element3.AppendChild(element4);
                        element2.AppendChild(element3);
                    }

                    element3 = doc.CreateElement("cac", "ClassifiedTaxCategory", cac);

                    element4 = doc.CreateElement("cbc", "ID", cbc);
                    // The ClassifiedTaxCategory ID is the line's SAF-T tax code. The descriptive
                    // Name is left out for iLink.
                    element4.InnerText = first_row["MP_Saft_TaxCode"].ToString();
                    element3.AppendChild(element4);

                    if (!isIlink)
                    {
                        element4 = doc.CreateElement("cbc", "Name", cbc);
                        element4.InnerText = first_row["MP_IvaTab_Desc"].ToString();
                        element3.AppendChild(element4);
                    }

                    element4 = doc.CreateElement("cbc", "Percent", cbc);
                    double per = drdouble(first_row["MP_IvaTaxa"]);
                    element4.InnerText = ValorToXML(per, numcasasdec);
                    element3.AppendChild(element4);

                    // Zero-rate lines look up the first Iva slot whose code equals MP_IvaTab to
                    // find the exemption reasons. For iLink the slot is still searched, but
                    // nothing is written inside the category. The reasons then appear only as
                    // AdditionalItemProperty entries further down.
                    if (drdouble(first_row["MP_IvaTaxa"]) == 0)
                    {
                        string codIva = first_row["MP_IvaTab"].ToString();
                        for (int iiva = 1; iiva <= 6; iiva++)
                        {
                            string cod = $"Iva{iiva}_Cod";
                            if (first_row[cod].Equals(codIva))
                            {
                                if (!isIlink)
                                {
                                    element4 = doc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                    element4.InnerText = first_row[$"MotIseIvaOfi{iiva}"].ToString();
                                    element3.AppendChild(element4);

                                    element4 = doc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                    element4.InnerText = first_row[$"MotIseIvaMen{iiva}"].ToString();
                                    element3.AppendChild(element4);
                                }

                                break;
                            }
                        }
                    }

                    element4 = doc.CreateElement("cac", "TaxScheme", cac);

                    element5 = doc.CreateElement("cbc", "ID", cbc);
                    element5.SetAttribute("schemeID", "UN/ECE 5153");
                    element5.SetAttribute("schemeAgencyID", "6");
                    element5.InnerText = "VAT";
                    element4.AppendChild(element5);
                    element3.AppendChild(element4);

                    element2.AppendChild(element3);

                    // Serial numbers are separated by semicolons, and each non-blank trimmed entry
                    // becomes its own SERIALNUM property. For example, "A1; B2;" gives A1 and B2.
                    if (first_row["Saft_SerialNumber"].ToString().Length > 0)
                    {
                        string[] sep = new string[] { ";" };
                        string[] serieArray = first_row["Saft_SerialNumber"].ToString().Split(sep, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var serial in serieArray)
                        {
                            string serie = serial.Trim();
                            if (serie.Length > 0)
                            {
                                element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                element4 = doc.CreateElement("cbc", "Name", cbc);
                                element4.InnerText = "SERIALNUM";
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "Value", cbc);
                                element4.InnerText = serie;
                                element3.AppendChild(element4);

                                element2.AppendChild(element3);
                            }
                        }
                    }

                    // isVerba chooses the source of batch data: Ref0 and Ref1 flagged by LoteRef0
                    // and LoteRef1, or the Lote_* columns.
                    if (isVerba)
                    {
                        string nrlote = "";

                        // When both LoteRef0 and LoteRef1 are 1, Ref1 overwrites Ref0, so Ref1 is
                        // used.
                        if (drint(first_row["LoteRef0"]) == 1)
                        {
                            nrlote = first_row["Ref0"].ToString().Trim();
                        }

                        if (drint(first_row["LoteRef1"]) == 1)
                        {
                            nrlote = first_row["Ref1"].ToString().Trim();
                        }

                        if (nrlote.Length > 0)
                        {
                            // The LOTE property is skipped when the batch equals the whole
                            // Saft_SerialNumber text, so that value is not written a second time.
                            // The validity property below is added either way.
                            if (!nrlote.Equals(first_row["Saft_SerialNumber"]))
                            {
                                element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                element4 = doc.CreateElement("cbc", "Name", cbc);
                                element4.InnerText = "LOTE";
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "Value", cbc);
                                element4.InnerText = nrlote;
                                element3.AppendChild(element4);

                                element2.AppendChild(element3);
                            }

                            string validade_lot = first_row["RefDtValidade"].ToString();
                            if (validade_lot.Length > 0)
                            {
                                element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                element4 = doc.CreateElement("cbc", "Name", cbc);
                                element4.InnerText = "VALIDADE LOTE";
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "Value", cbc);
                                element4.InnerText = validade_lot;
                                element3.AppendChild(element4);

                                element2.AppendChild(element3);
                            }
                        }
                    }
                    else
                    {
                        if (first_row["Lote_Codigo"].ToString().Length > 0)
                        {
                            if (!first_row["Lote_Codigo"].ToString().Equals(first_row["Saft_SerialNumber"]))
                            {
                                element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                element4 = doc.CreateElement("cbc", "Name", cbc);
                                element4.InnerText = "LOTE";
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "Value", cbc);
                                element4.InnerText = first_row["Lote_Codigo"].ToString();
                                element3.AppendChild(element4);

                                element2.AppendChild(element3);
                            }

                            // ControlaDataValidade_Fabrico set to 1 writes Lote_DataFabrico as
                            // FABRICO LOTE. Any other value writes Lote_DataValidade as VALIDADE
                            // LOTE. No property is added when the chosen date is empty.
                            int lote_controfabrico = drint(first_row["ControlaDataValidade_Fabrico"]);
                            string lote_data = "";
                            string desig_dados_lote = "";

                            if (lote_controfabrico == 1)
                            {
                                lote_data = first_row["Lote_DataFabrico"].ToString();
                                desig_dados_lote = "FABRICO LOTE";
                            }
                            else
                            {
                                lote_data = first_row["Lote_DataValidade"].ToString();
                                desig_dados_lote = "VALIDADE LOTE";
                            }

                            if (lote_data.Length > 0)
                            {
                                element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                element4 = doc.CreateElement("cbc", "Name", cbc);
                                element4.InnerText = desig_dados_lote;
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "Value", cbc);
                                element4.InnerText = lote_data;
                                element3.AppendChild(element4);

                                element2.AppendChild(element3);
                            }
                        }
                    }

                    // Zero-rate lines also carry the exemption code and reason as two
                    // AdditionalItemProperty entries with fixed names, for iLink and non-iLink
                    // alike. They come from the first Iva slot whose code matches MP_IvaTab, and
                    // nothing is added when no slot matches.
                    if (drdouble(first_row["MP_IvaTaxa"]) == 0)
                    {
                        string codIva = first_row["MP_IvaTab"].ToString();
                        for (int iiva = 1; iiva <= 6; iiva++)
                        {
                            string cod = $"Iva{iiva}_Cod";
                            if (first_row[cod].Equals(codIva))
                            {
                                element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                element4 = doc.CreateElement("cbc", "Name", cbc);
                                element4.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "Value", cbc);
                                element4.InnerText = first_row[$"MotIseIvaOfi{iiva}"].ToString();
                                element3.AppendChild(element4);

                                element2.AppendChild(element3);

                                element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                element4 = doc.CreateElement("cbc", "Name", cbc);
                                element4.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "Value", cbc);
                                element4.InnerText = first_row[$"MotIseIvaMen{iiva}"].ToString();
                                element3.AppendChild(element4);

                                element2.AppendChild(element3);

                                break;
                            }
                        }
                    }

                    element1.AppendChild(element2);

                    element2 = doc.CreateElement("cac", "Price", cac);

                    element3 = doc.CreateElement("cbc", "PriceAmount", cbc);
                    element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                    // The unit price is passed with 4, against a BaseQuantity of 1 in MP_Unidade.
                    element3.InnerText = ValorToXML(first_row["MP_Preco"], 4);
                    element2.AppendChild(element3);

                    element3 = doc.CreateElement("cbc", "BaseQuantity", cbc);
                    element3.SetAttribute("unitCode", first_row["MP_Unidade"].ToString());
                    element3.InnerText = ValorToXML(1, numcasasdec);
                    element2.AppendChild(element3);

                    element1.AppendChild(element2);

                    root.AppendChild(element1);

                    // Setting p to p3 moves on to the next run.
                    p = p3;
                }

            }
            else
            {
                // Clinic mode ignores the product rows. It writes one InvoiceLine per Iva slot
                // with a code, read from first_row, which is the first row of the last run. Each
                // line has quantity 1 in unit C62 and the slot's taxable amount as its net amount.
                noLinha = 0;
                preencheu_subtotal = false;

                for (int i = 1; i <= 6; i++)
                {
                    string ts_cod = $"Iva{i}_Cod";
                    string ts_incidencia = $"Iva{i}_Incidencia";
                    string ts_val = $"Iva{i}_Val";
                    string ts_taxa = $"Iva{i}_Taxa";
                    string ts_desc = $"Iva{i}_Desc";
                    string ts_desconto = $"Desconto{i}";
                    string ts_saft_taxcode = $"Iva{i}_Saft_TaxCode";


                    // The slot code is trimmed for the blank test. noLinha counts only the slots
                    // actually written, so the line IDs stay consecutive even when a slot in the
                    // middle is empty.
                    if (first_row[ts_cod].ToString().Trim().Length > 0)
                    {
                        preencheu_subtotal = true;
                        noLinha++;

                        element1 = doc.CreateElement("cac", "InvoiceLine", cac);

                        element2 = doc.CreateElement("cbc", "ID", cbc);
                        element2.InnerText = noLinha.ToString();
                        element1.AppendChild(element2);

                        element2 = doc.CreateElement("cbc", "InvoicedQuantity", cbc);
                        element2.InnerText = ValorToXML(1, numcasasdec);
                        element2.SetAttribute("unitCode", "C62");
                        element1.AppendChild(element2);

                        element2 = doc.CreateElement("cbc", "LineExtensionAmount", cbc);
                        element2.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        double lx = drdouble(first_row[ts_incidencia]);
                        element2.InnerText = ValorToXML(lx, numcasasdec);
                        element1.AppendChild(element2);

                        // A positive slot discount becomes an AllowanceCharge whose base is
                        // incidence plus discount, with a percentage of discount over that base.
                        // For example, incidence 90 and discount 10 give a base of 100 and 10
                        // percent. Price below uses the same gross 100.
                        if (drdouble(first_row[ts_desconto]) > 0)
                        {
                            element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                            element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                            element3.InnerText = "false";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                            element3.InnerText = $"DESCONTO";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                            double perc = drdouble(first_row[ts_desconto]) / (drdouble(first_row[ts_incidencia]) + drdouble(first_row[ts_desconto])) * 100;
                            element3.InnerText = ValorToXML(perc, numcasasdec);
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "Amount", cbc);
                            element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            element3.InnerText = ValorToXML(first_row[ts_desconto], 2);
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                            element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            element3.InnerText = ValorToXML(drdouble(first_row[ts_incidencia]) + drdouble(first_row[ts_desconto]), 2);
                            element2.AppendChild(element3);

                            element1.AppendChild(element2);
                        }

                        element2 = doc.CreateElement("cac", "Item", cac);

                        element3 = doc.CreateElement("cbc", "Name", cbc);
                        // Every clinic line takes its item name from DescricaoProdutoVaziaEmpresa.
                        element3.InnerText = first_row["DescricaoProdutoVaziaEmpresa"].ToString();
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cac", "ClassifiedTaxCategory", cac);

                        element4 = doc.CreateElement("cbc", "ID", cbc);
                        element4.InnerText = first_row[ts_saft_taxcode].ToString();
                        element3.AppendChild(element4);

                        if (!isIlink)
                        {
                            element4 = doc.CreateElement("cbc", "Name", cbc);
                            element4.InnerText = first_row[ts_desc].ToString();
                            element3.AppendChild(element4);
                        }

                        element4 = doc.CreateElement("cbc", "Percent", cbc);
                        double per = drdouble(first_row[ts_taxa]);
                        element4.InnerText = ValorToXML(per, numcasasdec);
                        element3.AppendChild(element4);

                        // For a zero rate, the reasons come from the first slot with the same
                        // code. That is this slot unless an earlier slot repeats the code. iLink
                        // leaves them out of the category but keeps the two AdditionalItemProperty
                        // entries added below.
                        if (drdouble(first_row[ts_taxa]) == 0)
                        {
                            string codIva = first_row[ts_cod].ToString();
                            for (int iiva = 1; iiva <= 6; iiva++)
                            {
                                string cod = $"Iva{iiva}_Cod";
                                if (first_row[cod].Equals(codIva))
                                {
                                    if (!isIlink)
                                    {
                                        element4 = doc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                        element4.InnerText = first_row[$"MotIseIvaOfi{iiva}"].ToString();
                                        element3.AppendChild(element4);

                                        element4 = doc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                        element4.InnerText = first_row[$"MotIseIvaMen{iiva}"].ToString();
                                        element3.AppendChild(element4);
                                    }

                                    break;
                                }
                            }
                        }

                        element4 = doc.CreateElement("cac", "TaxScheme", cac);

                        element5 = doc.CreateElement("cbc", "ID", cbc);
                        element5.SetAttribute("schemeID", "UN/ECE 5153");
                        element5.SetAttribute("schemeAgencyID", "6");
                        element5.InnerText = "VAT";
                        element4.AppendChild(element5);
                        element3.AppendChild(element4);

                        element2.AppendChild(element3);

                        if (drdouble(first_row[ts_taxa]) == 0)
                        {
                            string codIva = first_row[ts_cod].ToString();
                            for (int iiva = 1; iiva <= 6; iiva++)
                            {
                                string cod = $"Iva{iiva}_Cod";
                                if (first_row[cod].Equals(codIva))
                                {
                                    element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                    element4 = doc.CreateElement("cbc", "Name", cbc);
                                    element4.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                                    element3.AppendChild(element4);

                                    element4 = doc.CreateElement("cbc", "Value", cbc);
                                    element4.InnerText = first_row[$"MotIseIvaOfi{iiva}"].ToString();
                                    element3.AppendChild(element4);

                                    element2.AppendChild(element3);

                                    element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                                    element4 = doc.CreateElement("cbc", "Name", cbc);
                                    element4.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                                    element3.AppendChild(element4);

                                    element4 = doc.CreateElement("cbc", "Value", cbc);
                                    element4.InnerText = first_row[$"MotIseIvaMen{iiva}"].ToString();
                                    element3.AppendChild(element4);

                                    element2.AppendChild(element3);

                                    break;
                                }
                            }
                        }

                        element1.AppendChild(element2);

                        element2 = doc.CreateElement("cac", "Price", cac);

                        element3 = doc.CreateElement("cbc", "PriceAmount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        // PriceAmount is the gross slot value before discount. Price times
                        // quantity 1, minus the allowance, therefore equals the
                        // LineExtensionAmount above.
                        lx = drdouble(first_row[ts_incidencia]) + drdouble(first_row[ts_desconto]);
                        element3.InnerText = ValorToXML(lx, 4);
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cbc", "BaseQuantity", cbc);
                        element3.SetAttribute("unitCode", "C62");
                        element3.InnerText = ValorToXML(1, numcasasdec);
                        element2.AppendChild(element3);

                        element1.AppendChild(element2);

                        root.AppendChild(element1);
                    }
                }

                // With no Iva slot, clinic lines come from MovJuros_Taxas records when ImpSelo is
                // positive. Otherwise a single line is built from the document totals.
                if (!preencheu_subtotal)    //Despesas Financeiras como linha do documento com Iva a zero
                {
                    if (drdouble(first_row["ImpSelo"]) > 0)
                    {
                        // The query fetches every MovJuros_Taxas row linked to this document
                        // through TipoJur, NumJur and AnoJur, joined to MovCliente to get
                        // NumDocAT, which isnull turns into an empty string. It runs on the shared
                        // conn, and SqlDataAdapter.Fill opens a closed connection and closes it
                        // again afterwards. The values are passed as parameters rather than placed
                        // in the SQL text.
                        DataTable dt2 = new DataTable();
                        SqlCommand cmd2 = new SqlCommand();
                        cmd2.Connection = conn;

                        StringBuilder comandoSQL = new StringBuilder();
                        comandoSQL.AppendLine(" Select isnull(MovCliente.NumDocAT,'') as NumDocAT, MovJuros_Taxas.* ");
                        comandoSQL.AppendLine(" From MovJuros_Taxas ");
                        comandoSQL.AppendLine(" Inner Join MovCliente on MovCliente.Tipo=MovJuros_Taxas.Tipo and MovCliente.Numero=MovJuros_Taxas.Num and MovCliente.Ano=MovJuros_Taxas.Ano ");
                        comandoSQL.AppendLine(" Where TipoJur=@tipo and NumJur=@num and AnoJur=@ano");
                        cmd2.CommandText = comandoSQL.ToString();
                        cmd2.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = first_row["Tipo"].ToString();
                        cmd2.Parameters.Add("@num", SqlDbType.VarChar, 8).Value = first_row["Numero"].ToString();
                        cmd2.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = first_row["Ano"].ToString();
                        SqlDataAdapter da2 = new SqlDataAdapter(cmd2);
                        da2.Fill(dt2);

                        // Each fetched row becomes its own InvoiceLine. noLinha continues from 0
                        // because no slot line was written, and an empty result produces no lines
                        // at all.
                        foreach (DataRow med_date in dt2.Rows)
                        {
                            noLinha++;

                            element1 = doc.CreateElement("cac", "InvoiceLine", cac);

                            element2 = doc.CreateElement("cbc", "ID", cbc);
                            element2.InnerText = noLinha.ToString();
                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cbc", "InvoicedQuantity", cbc);
                            element2.InnerText = ValorToXML(1, numcasasdec);
                            element2.SetAttribute("unitCode", "C62");
                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cbc", "LineExtensionAmount", cbc);
                            element2.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            // The line amount is ValorJuro plus ValorIS, for example 50 + 2 = 52,
                            // while PriceAmount below is ValorJuro alone. The ValorIS part appears
                            // as a charge with code ST, factor TaxaIS and base IncidenciaIS.
                            double lx = drdouble(med_date["ValorJuro"]) + drdouble(med_date["ValorIS"]);
                            element2.InnerText = ValorToXML(lx, numcasasdec);
                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                            element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                            element3.InnerText = "true";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "AllowanceChargeReasonCode", cbc);
                            element3.InnerText = $"ST";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                            // The charge reason joins the record's VerbaCodigo and VerbaDescricao
                            // with a space.
                            element3.InnerText = $"{med_date["VerbaCodigo"]} {med_date["VerbaDescricao"]}";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                            lx = drdouble(med_date["TaxaIS"]);
                            element3.InnerText = ValorToXML(lx, numcasasdec);
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "Amount", cbc);
                            element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            element3.InnerText = ValorToXML(med_date["ValorIS"], 2);
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                            element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            element3.InnerText = ValorToXML(med_date["IncidenciaIS"], 2);
                            element2.AppendChild(element3);

                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cac", "Item", cac);

                            int limiteChrDescLinha = 0;

                            if (isIlink)
                            {
                                limiteChrDescLinha = 196;
                            }
                            else
                            {
                                limiteChrDescLinha = 200;
                            }

                            // The reason code and text come from slot 1 of the document row, not
                            // from the fetched record.
                            string MotIseIvaOfi1 = first_row[$"MotIseIvaOfi{1}"].ToString();
                            string MotIseIvaMen1 = first_row[$"MotIseIvaMen{1}"].ToString();

                            element3 = doc.CreateElement("cbc", "Description", cbc);
                            // The description references the record's NumDocAT. With an empty
                            // NumDocAT the text is still "Ref.: ", so the cleanup keeps it.
                            element3.InnerText = $"Ref.: {med_date["NumDocAT"]}";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "Name", cbc);
                            element3.InnerText = first_row["DescricaoProdutoVaziaEmpresa"].ToString();
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cac", "ClassifiedTaxCategory", cac);

                            element4 = doc.CreateElement("cbc", "ID", cbc);
                            // The ID is ISE only for a non-empty code other than M99, and NA
                            // otherwise, the same rule as the fallback TaxSubtotal.
                            element4.InnerText = MotIseIvaOfi1.Length > 0 && MotIseIvaOfi1 != "M99" ? "ISE" : "NA";
                            element3.AppendChild(element4);
                            element4 = doc.CreateElement("cbc", "Percent", cbc);
                            double per = drdouble(0);
                            element4.InnerText = ValorToXML(per, numcasasdec);
                            element3.AppendChild(element4);

                            if (!isIlink)
                            {
                                element4 = doc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                element4.InnerText = first_row[$"MotIseIvaOfi{1}"].ToString();
                                element3.AppendChild(element4);

                                element4 = doc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                element4.InnerText = first_row[$"MotIseIvaMen{1}"].ToString();
                                element3.AppendChild(element4);
                            }

                            element4 = doc.CreateElement("cac", "TaxScheme", cac);

                            element5 = doc.CreateElement("cbc", "ID", cbc);
                            element5.SetAttribute("schemeID", "UN/ECE 5153");
                            element5.SetAttribute("schemeAgencyID", "6");
                            element5.InnerText = "VAT";
                            element4.AppendChild(element5);
                            element3.AppendChild(element4);

                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                            element4 = doc.CreateElement("cbc", "Name", cbc);
                            element4.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                            element3.AppendChild(element4);

                            element4 = doc.CreateElement("cbc", "Value", cbc);
                            // When MotIseIvaOfi1 is empty, the two properties fall back to M99 and
                            // a fixed Portuguese text, so their values are never empty. The
                            // category's own reason elements get no such fallback.
                            element4.InnerText = MotIseIvaOfi1.Length > 0 ? MotIseIvaOfi1 : "M99";
                            element3.AppendChild(element4);

                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                            element4 = doc.CreateElement("cbc", "Name", cbc);
                            element4.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                            element3.AppendChild(element4);

                            element4 = doc.CreateElement("cbc", "Value", cbc);
                            element4.InnerText = MotIseIvaOfi1.Length > 0 ? MotIseIvaMen1 : "Não sujeito; não tributado (ou similar)";
                            element3.AppendChild(element4);

                            element2.AppendChild(element3);

                            element1.AppendChild(element2);

                            element2 = doc.CreateElement("cac", "Price", cac);

                            element3 = doc.CreateElement("cbc", "PriceAmount", cbc);
                            element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            element3.InnerText = ValorToXML(drdouble(med_date["ValorJuro"]), 2);
                            element2.AppendChild(element3);

                            element1.AppendChild(element2);

                            root.AppendChild(element1);
                        }
                    }
                    else
                    {
                        // Without records, a single line summarises the document. Its amount is
                        // Total_Valor minus Total_Desconto, for example 100 - 10 = 90. When there
                        // is a discount, an allowance of 10 / 100 * 100 = 10 percent on a base of
                        // 100 is added. PriceAmount is the gross Total_Valor.
                        noLinha++;

                        element1 = doc.CreateElement("cac", "InvoiceLine", cac);

                        element2 = doc.CreateElement("cbc", "ID", cbc);
                        element2.InnerText = noLinha.ToString();
                        element1.AppendChild(element2);

                        element2 = doc.CreateElement("cbc", "InvoicedQuantity", cbc);
                        element2.InnerText = ValorToXML(1, numcasasdec);
                        element2.SetAttribute("unitCode", "C62");
                        element1.AppendChild(element2);

                        element2 = doc.CreateElement("cbc", "LineExtensionAmount", cbc);
                        element2.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        double lx = drdouble(first_row["Total_Valor"]) - drdouble(first_row["Total_Desconto"]);
                        element2.InnerText = ValorToXML(lx, numcasasdec);
                        element1.AppendChild(element2);

                        if (drdouble(first_row["Total_Desconto"]) > 0)
                        {
                            element2 = doc.CreateElement("cac", "AllowanceCharge", cac);

                            element3 = doc.CreateElement("cbc", "ChargeIndicator", cbc);
                            element3.InnerText = "false";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                            element3.InnerText = $"DESCONTO";
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                            double perc = drdouble(first_row["Total_Desconto"]) / drdouble(first_row["Total_Valor"]) * 100;
                            element3.InnerText = ValorToXML(perc, numcasasdec);
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "Amount", cbc);
                            element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            element3.InnerText = ValorToXML(first_row["Total_Desconto"], 2);
                            element2.AppendChild(element3);

                            element3 = doc.CreateElement("cbc", "BaseAmount", cbc);
                            element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                            element3.InnerText = ValorToXML(first_row["Total_Valor"], 2);
                            element2.AppendChild(element3);

                            element1.AppendChild(element2);
                        }

                        element2 = doc.CreateElement("cac", "Item", cac);

                        int limiteChrDescLinha = 0;

                        if (isIlink)
                        {
                            limiteChrDescLinha = 196;
                        }
                        else
                        {
                            limiteChrDescLinha = 200;
                        }

                        element3 = doc.CreateElement("cbc", "Name", cbc);
                        element3.InnerText = first_row["DescricaoProdutoVaziaEmpresa"].ToString();
                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cac", "ClassifiedTaxCategory", cac);

                        element4 = doc.CreateElement("cbc", "ID", cbc);

                        string MotIseIvaOfi1 = first_row[$"MotIseIvaOfi{1}"].ToString();
                        string tipoExemptionCode = "";
                        // The same NA or ISE rule applies, based on MotIseIvaOfi1. Here the
                        // property values have no fallback. An empty code loses its Value element
                        // in the cleanup, while the property keeps its Name, because that text is
                        // not empty.
                        if (MotIseIvaOfi1.Equals("M99") || MotIseIvaOfi1.Length == 0)
                        {
                            tipoExemptionCode = "NA";
                        }
                        else
                        {
                            tipoExemptionCode = "ISE";
                        }

                        element4.InnerText = tipoExemptionCode;

                        element3.AppendChild(element4);
                        element4 = doc.CreateElement("cbc", "Percent", cbc);
                        double per = drdouble(0);
                        element4.InnerText = ValorToXML(per, numcasasdec);
                        element3.AppendChild(element4);

                        if (!isIlink)
                        {
                            element4 = doc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                            element4.InnerText = first_row[$"MotIseIvaOfi{1}"].ToString();
                            element3.AppendChild(element4);

                            element4 = doc.CreateElement("cbc", "TaxExemptionReason", cbc);
                            element4.InnerText = first_row[$"MotIseIvaMen{1}"].ToString();
                            element3.AppendChild(element4);
                        }

                        element4 = doc.CreateElement("cac", "TaxScheme", cac);

                        element5 = doc.CreateElement("cbc", "ID", cbc);
                        element5.SetAttribute("schemeID", "UN/ECE 5153");
                        element5.SetAttribute("schemeAgencyID", "6");
                        element5.InnerText = "VAT";
                        element4.AppendChild(element5);
                        element3.AppendChild(element4);

                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                        element4 = doc.CreateElement("cbc", "Name", cbc);
                        element4.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                        element3.AppendChild(element4);

                        element4 = doc.CreateElement("cbc", "Value", cbc);
                        element4.InnerText = first_row[$"MotIseIvaOfi{1}"].ToString();
                        element3.AppendChild(element4);

                        element2.AppendChild(element3);

                        element3 = doc.CreateElement("cac", "AdditionalItemProperty", cac);

                        element4 = doc.CreateElement("cbc", "Name", cbc);
                        element4.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                        element3.AppendChild(element4);

                        element4 = doc.CreateElement("cbc", "Value", cbc);
                        element4.InnerText = first_row[$"MotIseIvaMen{1}"].ToString();
                        element3.AppendChild(element4);

                        element2.AppendChild(element3);

                        element1.AppendChild(element2);

                        element2 = doc.CreateElement("cac", "Price", cac);

                        element3 = doc.CreateElement("cbc", "PriceAmount", cbc);
                        element3.SetAttribute("currencyID", first_row["DocumentCurrencyCode"].ToString());
                        // The price is the gross Total_Valor passed with 4. A positive
                        // Total_Desconto in the allowance above accounts for the difference from
                        // LineExtensionAmount.
                        element3.InnerText = ValorToXML(drdouble(first_row["Total_Valor"]), 4);
                        element2.AppendChild(element3);

                        element1.AppendChild(element2);

                        root.AppendChild(element1);
                    }
                }
            }


            //Escrever para o xml

            doc.AppendChild(root);

            #region Apagar nós vazios

            // For the empty-node cleanup, the XmlDocument is serialized, parsed as an XElement,
            // and every descendant whose combined text is empty is removed, even when it has
            // attributes. The document is then reloaded from the result. An element with any
            // non-empty descendant stays, so a TaxScheme holding VAT survives while a Region with
            // empty text disappears.
            XElement FullDoc = XElement.Parse(doc.OuterXml);
            FullDoc.Descendants().Where(e => string.IsNullOrEmpty(e.Value)).Remove();
            doc.LoadXml(FullDoc.ToString());

            #endregion

            // The declaration is created after the reload because LoadXml replaces the whole
            // content of doc, so an earlier one would be lost. It declares UTF-8 and is placed
            // before the root.
            XmlDeclaration nodeDec = doc.CreateXmlDeclaration("1.0", null, null);
            nodeDec.Encoding = "UTF-8";
            doc.InsertBefore(nodeDec, doc.FirstChild);
            // IsFileLocked guards the overwrite. A file that is not locked is deleted and saved
            // again; File.Delete does nothing when the file does not exist. A locked file makes
            // the method throw an Exception naming it, and nothing is written.
            if (!IsFileLocked(new System.IO.FileInfo(xmlfilename)))
            {
                File.Delete(xmlfilename);
                doc.Save(xmlfilename);
            }
            else
            {
                throw new Exception($"Ficheiro em uso! {xmlfilename}. ");
            }
        }
    }

}
