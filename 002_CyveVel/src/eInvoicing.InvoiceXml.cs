/*
 * Builds a UBL Invoice XML document from a DataTable of invoice rows and writes it to disk,
 * declaring compliance with EN 16931 and the CIUS-PT customization. Header, party, delivery,
 * payment and total values are read from one row. Invoice lines come either from runs of
 * consecutive rows that share MP_identifica or, when MC_Modulo is CL, from the six Iva slots or
 * from interest rows loaded from SQL Server. Many elements are appended without an emptiness check
 * because a final pass strips every element with empty text. The isIlink flag changes length caps
 * and drops some optional elements; numcasasdec, isVerba, lista_outImpsemIva and conn are shared
 * class fields.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Drawing;
using System.IO.Compression;
using System.Windows.Forms;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CyveVel
{
    public partial class eInvoicing : IeInvoicing
    {

        /// <summary>
        /// dt must contain at least one row, since the header is read from dt.Rows[0].
        /// lista_filenames is a semicolon-separated list of file paths embedded as PDF attachments,
        /// and the first entry becomes the invoice representation. xmlfilename is deleted and
        /// rewritten unless IsFileLocked reports it as locked, in which case an exception is thrown
        /// and nothing is written. isIlink lowers several text limits and leaves out Region,
        /// District, tax category names and line-level exemption reasons.
        /// </summary>
        private void doInvoice_eSPap(DataTable dt, string lista_filenames, string xmlfilename, bool isIlink)
        {

            // Set once from MC_Modulo on the first row. It then decides which of the two
            // invoice-line sections runs near the end of the method.
            Boolean isLancamentoJuroMovimentoVerbaNovo = false;

            // The document is assembled in memory as a DOM tree. At the end it is serialized,
            // re-parsed to strip empty elements, reloaded and only then saved.
            XmlDocument XMLDoc = new XmlDocument();


            // Runs before any field of dt is read, so every value used below reflects its changes.
            // Because dt is passed by ref, the method may also replace the table instance itself.
            Martelar_Registos_Saft_TaxCode_NS_NA(ref dt);

            // These URIs are declared on the root as the default namespace and as the cbc and cac
            // prefixes. Every child element below is created with the matching prefix and URI, so
            // the prefix and namespace must stay paired if either is changed.
            string xmlns = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
            string cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
            string cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

            XmlElement myInvoice;
            // The root is created with a local name only, and its namespace declarations are added
            // as ordinary attributes on the next lines.
            myInvoice = XMLDoc.CreateElement("Invoice");

            myInvoice.SetAttribute("xmlns", xmlns);
            myInvoice.SetAttribute("xmlns:cbc", cbc);
            myInvoice.SetAttribute("xmlns:cac", cac);

            // These scratch variables are reused for every block. nRoot usually holds the
            // aggregate currently being built. Each element must be appended to its parent before
            // the variable is reassigned, otherwise the previous element is lost from the tree.
            XmlElement nRoot, nSub, nSub2, nSub3, nSub4, xrow, xOut;

            DataRow row;

            // Until the first grouping loop, row is the first data row. After that loop, row
            // points at the first row of the last MP_identifica group, and TaxTotal,
            // LegalMonetaryTotal and the CL line section read their values from that row. If dt
            // has no rows, this indexer throws IndexOutOfRangeException.
            row = dt.Rows[0];

            // The header check is called with false. The line section later calls the same method
            // with true for the first row of each group.
            ValidaCamposObrigatorios(row, false);


            // This is an exact, case-sensitive comparison. Any value other than "CL", including an
            // empty cell, selects the product-line section.
            isLancamentoJuroMovimentoVerbaNovo = row["MC_Modulo"].ToString().Equals("CL");

            // The CustomizationID is a fixed text declaring the invoice as EN 16931 compliant
            // under the CIUS-PT 2.1.1 specification. It is not taken from the data.
            nSub = XMLDoc.CreateElement("cbc", "CustomizationID", cbc);
            nSub.InnerText = "urn:cen.eu:en16931:2017#compliant#urn:feap.gov.pt:CIUS-PT:2.1.1";
            myInvoice.AppendChild(nSub);


            //<cbc:ID>BO_384082</cbc:ID>
            nSub = XMLDoc.CreateElement("cbc", "ID", cbc);
            nSub.InnerText = row["ID"].ToString();
            myInvoice.AppendChild(nSub);

            //<cbc:IssueDate>2019-05-10</cbc:IssueDate>
            nSub = XMLDoc.CreateElement("cbc", "IssueDate", cbc);
            nSub.InnerText = row["Issue_Date"].ToString();
            myInvoice.AppendChild(nSub);

            //<cbc:DueDate>2019-05-10</cbc:DueDate>
            nSub = XMLDoc.CreateElement("cbc", "DueDate", cbc);
            nSub.InnerText = row["DueDate"].ToString();
            myInvoice.AppendChild(nSub);


            nSub = XMLDoc.CreateElement("cbc", "InvoiceTypeCode", cbc);
            // Only the exact text "1" marks a prepayment. Any other value, including an empty one,
            // lets TipoMovClassifica be copied unchanged as the invoice type code.
            if (row["Adiantamento"].ToString().Equals("1"))
            {
                nSub.InnerText = "386"; //Prepayment invoice


            }
            else
            {
                nSub.InnerText = row["TipoMovClassifica"].ToString();

            }

            myInvoice.AppendChild(nSub);


            //<cbc:Note>#SOURCECURRENCYCODE#USD#</cbc:Note>
            //<cbc:Note>#CALCULATIONRATE#1.200000#</cbc:Note>
            if (!row["ISO4217"].ToString().Equals("EUR"))
            {
                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                // Runs only when the currency is not exactly "EUR". Only the first three
                // characters of ISO4217 are kept, so a value shorter than three characters,
                // including an empty cell, makes Substring throw ArgumentOutOfRangeException.
                nSub.InnerText = string.Format("#SOURCECURRENCYCODE#{0}#", row["ISO4217"].ToString().Substring(0, 3));
                myInvoice.AppendChild(nSub);

                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);

                // When FormulaCalcCambioB is 0, the stored rate is inverted before it is written.
                // For example, ValCambio 0.8 is written as 1/0.8 = 1.25. Any other formula value
                // writes ValCambio as stored. Both paths format the rate with 4 decimals through
                // ValorToXML.
                if (MainMod.drint(row["FormulaCalcCambioB"]) == 0)
                {
                    nSub.InnerText = string.Format("#CALCULATIONRATE#{0}#", ValorToXML(1 / MainMod.drdouble(row["ValCambio"]), 4));
                }
                else
                {
                    nSub.InnerText = string.Format("#CALCULATIONRATE#{0}#", ValorToXML(row["ValCambio"], 4));
                }


                myInvoice.AppendChild(nSub);
            }


            if (!isVazio(row["Observa"]))
            {

                // The note length limit passed to Max depends on isIlink: 400 when it is true, 500
                // otherwise. The same choice is repeated for ObsFixaFAC below.
                int size = 0;

                if (isIlink)
                {
                    size = 400;
                }
                else
                {
                    size = 500;
                }

                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                // Carriage returns and line feeds are each replaced by a space before Max is
                // applied, so "a\r\nb" becomes "a  b" with two spaces. The note therefore always
                // stays on a single line.
                nSub.InnerText = (string.Format("{0}", row["Observa"].ToString().Replace("\r", " ").Replace("\n", " "))).Max(size);
                myInvoice.AppendChild(nSub);
            }

            //ValoresFixosEmpresa ObsFixaFAC   
            if (!isVazio(row["ObsFixaFAC"]))
            {

                int size = 0;

                if (isIlink)
                {
                    size = 400;
                }
                else
                {
                    size = 500;
                }

                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                // This applies the same single-line conversion and isIlink-dependent limit as the
                // Observa note, but to ObsFixaFAC.
                nSub.InnerText = (string.Format("{0}", row["ObsFixaFAC"].ToString().Replace("\r", " ").Replace("\n", " "))).Max(size);
                myInvoice.AppendChild(nSub);
            }

            //OBS: Se a fatura correspond a um períod de serviços deve ser informado no produto DESCRIPTION@INVOICEPERIOD


            if (!isVazio(row["PeriodoFactura"]))
            {
                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                // The period text is placed verbatim between the #DESCRIPTION@INVOICEPERIOD#
                // markers, with no formatting or length limit.
                nSub.InnerText = string.Format("#DESCRIPTION@INVOICEPERIOD#{0}#", row["PeriodoFactura"]);
                myInvoice.AppendChild(nSub);
            }



            // The three certification notes are written in a fixed order: NUMBER, HASHCODE, then
            // DESCRIPTION. Each one is tested for emptiness separately, so any subset may appear.
            // CertNumber is evaluated once for the test and again for the text.
            if (!isVazio(CertNumber(row["NotaCertificacao"])))
            {
                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#NUMBER@ATCERTIFIEDPROGRAM#{0}#", CertNumber(row["NotaCertificacao"]));
                myInvoice.AppendChild(nSub);
            }

            // The HASHCODE note carries at most the first four characters of NotaCertificacao.
            // Math.Min keeps Substring inside the string, so "abcdef" gives "abcd" and "ab" gives
            // "ab". A DBNull cell converts to an empty string, and the note is skipped.
            if (!isVazio(row["NotaCertificacao"].ToString().Substring(0, Math.Min(4, row["NotaCertificacao"].ToString().Length))))
            {
                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#HASHCODE@ATCERTIFIEDPROGRAM#{0}#", row["NotaCertificacao"].ToString().Substring(0, Math.Min(4, row["NotaCertificacao"].ToString().Length)));
                myInvoice.AppendChild(nSub);
            }

            if (!isVazio(row["NotaCertificacao"]))
            {
                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#DESCRIPTION@ATCERTIFIEDPROGRAM#{0}#", row["NotaCertificacao"].ToString());
                myInvoice.AppendChild(nSub);
            }


            // A withholding type produces three notes sharing the fixed group key
            // WITHHOLDINGTAX-001. They hold a Portuguese description built from TipoRetencao, the
            // ValorIRS amount formatted with numcasasdec decimals, and the constant type IRF. The
            // three are written together or not at all.
            if (!isVazio(row["TipoRetencao"]))
            {

                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#WITHHOLDINGTAXDESCRIPTION@WITHHOLDINGTAX-001#{0}#", string.Format("Retenção na fonte de {0}", row["TipoRetencao"]));
                myInvoice.AppendChild(nSub);


                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#WITHHOLDINGTAXAMOUNT@WITHHOLDINGTAX-001#{0}#", ValorToXML(row["ValorIRS"], numcasasdec));
                myInvoice.AppendChild(nSub);

                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#WITHHOLDINGTAXTYPE@WITHHOLDINGTAX-001#IRF#");
                myInvoice.AppendChild(nSub);


            }



            // The budget-allocation and requisition references each become an ADDITIONALPROPERTY
            // note under a fixed label. Each is written only when its own column is not empty.
            if (!isVazio(row["AllocationProposalReference"]))
            {
                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#ADDITIONALPROPERTY#CABIMENTO#{0}#", row["AllocationProposalReference"]);
                myInvoice.AppendChild(nSub);
            }

            if (!isVazio(row["RequisitionReference"]))
            {
                nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                nSub.InnerText = string.Format("#ADDITIONALPROPERTY#REQUISIÇÃO#{0}#", row["RequisitionReference"]);
                myInvoice.AppendChild(nSub);
            }



            // Each of the four free-form properties needs both its description and its value. When
            // only one of the pair is filled, that slot produces no note.
            if (!isVazio(row["InfoAdicional_Descricao1"]))
            {

                if (!isVazio(row["InfoAdicional_Valor1"]))
                {
                    nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                    nSub.InnerText = string.Format("#ADDITIONALPROPERTY#{0}#{1}#", row["InfoAdicional_Descricao1"].ToString(), row["InfoAdicional_Valor1"]);
                    myInvoice.AppendChild(nSub);
                }
            }


            if (!isVazio(row["InfoAdicional_Descricao2"]))
            {

                if (!isVazio(row["InfoAdicional_Valor2"]))
                {
                    nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                    nSub.InnerText = string.Format("#ADDITIONALPROPERTY#{0}#{1}#", row["InfoAdicional_Descricao2"].ToString(), row["InfoAdicional_Valor2"]);
                    myInvoice.AppendChild(nSub);
                }
            }

            if (!isVazio(row["InfoAdicional_Descricao3"]))
            {

                if (!isVazio(row["InfoAdicional_Valor3"]))
                {
                    nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                    nSub.InnerText = string.Format("#ADDITIONALPROPERTY#{0}#{1}#", row["InfoAdicional_Descricao3"].ToString(), row["InfoAdicional_Valor3"]);
                    myInvoice.AppendChild(nSub);
                }
            }


            if (!isVazio(row["InfoAdicional_Descricao4"]))
            {

                if (!isVazio(row["InfoAdicional_Valor4"]))
                {
                    nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                    nSub.InnerText = string.Format("#ADDITIONALPROPERTY#{0}#{1}#", row["InfoAdicional_Descricao4"].ToString(), row["InfoAdicional_Valor4"]);
                    myInvoice.AppendChild(nSub);
                }
            }


            // The customer-number note is always written. With an empty CodigoCliente the text is
            // still "#ADDITIONALPROPERTY#NUM CLIENTE##", which is not empty, so it survives the
            // final pruning pass.
            nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
            nSub.InnerText = string.Format("#ADDITIONALPROPERTY#NUM CLIENTE#{0}#", row["CodigoCliente"]);
            myInvoice.AppendChild(nSub);


            //<cbc:TaxPointDate>2019-05-10</cbc:TaxPointDate>
            nSub = XMLDoc.CreateElement("cbc", "TaxPointDate", cbc);
            // Unlike the other header fields, the tax point date is computed from the whole table
            // rather than from the first row.
            nSub.InnerText = GetDataDisposicaoMaisAntiga(dt);
            myInvoice.AppendChild(nSub);


            //<cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>
            nSub = XMLDoc.CreateElement("cbc", "DocumentCurrencyCode", cbc);
            nSub.InnerText = row["DocumentCurrencyCode"].ToString();
            myInvoice.AppendChild(nSub);

            //<cbc:TaxCurrencyCode>EUR</cbc:TaxCurrencyCode>
            nSub = XMLDoc.CreateElement("cbc", "TaxCurrencyCode", cbc);
            // TaxCurrencyCode is read from the same DocumentCurrencyCode column, so both codes are
            // always written with the same value.
            nSub.InnerText = row["DocumentCurrencyCode"].ToString();
            myInvoice.AppendChild(nSub);


            if (!isVazio(row["CommitmentReference"]))
            {
                nSub = XMLDoc.CreateElement("cbc", "AccountingCost", cbc);
                nSub.InnerText = row["CommitmentReference"].ToString();
                myInvoice.AppendChild(nSub);
            }


            if (!isVazio(row["CodigoComprador"]))
            {
                nSub = XMLDoc.CreateElement("cbc", "BuyerReference", cbc);
                nSub.InnerText = row["CodigoComprador"].ToString();
                myInvoice.AppendChild(nSub);
            }


            //<cac:OrderReference>
            if (row["OrderReference"].ToString().Length > 0)
            {
                // The order reference ID goes through Max(20). SalesOrderID is nested inside
                // OrderReference, so Ref_OrdemVenda is dropped entirely whenever OrderReference is
                // empty.
                nSub = XMLDoc.CreateElement("cac", "OrderReference", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = row["OrderReference"].ToString().Max(20);
                nSub.AppendChild(nSub2);

                if (row["Ref_OrdemVenda"].ToString().Length > 0)
                {
                    nSub2 = XMLDoc.CreateElement("cbc", "SalesOrderID", cbc);
                    nSub2.InnerText = row["Ref_OrdemVenda"].ToString();
                    nSub.AppendChild(nSub2);
                }

                myInvoice.AppendChild(nSub);
            }

            //<cac:BillingReference> 
            string[] listaRefs = (row["InvoiceDocumentReference"].ToString()).Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // RemoveEmptyEntries drops only zero-length pieces, so the Trim check also skips
            // entries made of blanks. For example, "FT 1;  ;FT 2" yields two BillingReference
            // elements, each ID passed through Max(50).
            foreach (string refFac in listaRefs)
            {
                if (refFac.Trim().Length > 0)
                {
                    nSub = XMLDoc.CreateElement("cac", "BillingReference", cac);
                    nSub2 = XMLDoc.CreateElement("cac", "InvoiceDocumentReference", cac);
                    nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
                    nSub3.InnerText = (refFac.Trim()).Max(50);
                    nSub2.AppendChild(nSub3);

                    nSub.AppendChild(nSub2);
                    myInvoice.AppendChild(nSub);
                }
            }


            //<cac:DespatchDocumentReference>                     
            if (row["RefAvisoEnvio"].ToString().Length > 0)
            {
                // The despatch and receipt references are copied without any length limit. Each is
                // added only when its column is not empty.
                nSub = XMLDoc.CreateElement("cac", "DespatchDocumentReference", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = row["RefAvisoEnvio"].ToString();
                nSub.AppendChild(nSub2);
                myInvoice.AppendChild(nSub);
            }

            if (row["NumAvisoRecRef"].ToString().Length > 0)
            {
                nSub = XMLDoc.CreateElement("cac", "ReceiptDocumentReference", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = row["NumAvisoRecRef"].ToString();
                nSub.AppendChild(nSub2);
                myInvoice.AppendChild(nSub);
            }


            if (row["FrameworkAgreementReference"].ToString().Length > 0)
            {
                // FrameworkAgreementReference is written as an OriginatorDocumentReference, with
                // its ID passed through Max(20).
                nSub = XMLDoc.CreateElement("cac", "OriginatorDocumentReference", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = row["FrameworkAgreementReference"].ToString().Max(20);
                nSub.AppendChild(nSub2);
                myInvoice.AppendChild(nSub);
            }



            if (row["ContractDocumentReference"].ToString().Length > 0)
            {
                nSub = XMLDoc.CreateElement("cac", "ContractDocumentReference", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = row["ContractDocumentReference"].ToString().Max(20);
                nSub.AppendChild(nSub2);
                myInvoice.AppendChild(nSub);
            }

            //ATCUD
            if (row["QRCODE"].ToString().Length > 0)
            {
                // The QR reference is added only when QRCODE has text. Its ID is the ATCUD value
                // when present; otherwise "0-" is prefixed to Numero, so Numero 123 gives "0-123".
                nSub = XMLDoc.CreateElement("cac", "AdditionalDocumentReference", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);

                nSub2.SetAttribute("schemeID", "ANG");
                if (row["ATCUD"].ToString().Length > 0)
                {
                    nSub2.InnerText = row["ATCUD"].ToString();
                }
                else
                {

                    nSub2.InnerText = string.Format("0-{0}", row["Numero"]);
                }


                nSub.AppendChild(nSub2);

                nSub2 = XMLDoc.CreateElement("cbc", "DocumentDescription", cbc);
                nSub2.InnerText = "QR_CODE";
                nSub.AppendChild(nSub2);

                nSub2 = XMLDoc.CreateElement("cac", "Attachment", cac);

                nSub3 = XMLDoc.CreateElement("cbc", "EmbeddedDocumentBinaryObject", cbc);

                nSub3.SetAttribute("mimeCode", "text/plain");
                nSub3.SetAttribute("filename", "$%()*");

                // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on
                // .NET Core and later. The bytes that are Base64-encoded here, and so the decoded
                // QR text, therefore depend on the runtime.
                byte[] bytes_QRCODE = Encoding.Default.GetBytes(row["QRCODE"].ToString());

                nSub3.InnerText = Convert.ToBase64String(bytes_QRCODE);

                nSub2.AppendChild(nSub3);
                nSub.AppendChild(nSub2);
                myInvoice.AppendChild(nSub);
            }




            // Each path in the list becomes one embedded attachment. An empty list adds none and
            // leaves the QR reference, if any, as the only AdditionalDocumentReference.
            string[] files = lista_filenames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            int it = 1;

            // The counter starts at 1 and is independent of the QR reference above. The first file
            // is labelled INVOICE_REPRESENTATION and every later file is labelled ATTACHMENT. All
            // of them are given the PDF mime code whatever their content.
            foreach (string file in files)
            {


                nSub = XMLDoc.CreateElement("cac", "AdditionalDocumentReference", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = it.ToString();
                nSub.AppendChild(nSub2);

                nSub2 = XMLDoc.CreateElement("cbc", "DocumentTypeCode", cbc);
                nSub2.InnerText = "130"; //Invoice information;
                nSub.AppendChild(nSub2);


                nSub2 = XMLDoc.CreateElement("cbc", "DocumentDescription", cbc);
                if (it == 1)
                {
                    nSub2.InnerText = "INVOICE_REPRESENTATION";
                }
                else
                {
                    nSub2.InnerText = "ATTACHMENT"; //ficheiro(s) anexo(s) ao documento Principal
                }
                nSub.AppendChild(nSub2);

                nSub2 = XMLDoc.CreateElement("cac", "Attachment", cac);

                nSub3 = XMLDoc.CreateElement("cbc", "EmbeddedDocumentBinaryObject", cbc);


                nSub3.SetAttribute("mimeCode", "application/pdf");
                // Path.GetFileName removes the directory part, so only the bare file name is
                // passed through EstrangulaFilenames into the filename attribute.
                nSub3.SetAttribute("filename", EstrangulaFilenames(Path.GetFileName(file)));



                // The whole file content is embedded as Base64 text, so each listed path must
                // point to a readable file at this point.
                nSub3.InnerText = MainMod.File2Base64(file);



                nSub2.AppendChild(nSub3);
                nSub.AppendChild(nSub2);
                myInvoice.AppendChild(nSub);

                it++;
            }

            // The supplier block is always written. Its name, address, tax scheme and legal entity
            // come from the AccountingSupplierParty_ columns, and a Contact element is added only
            // when a telephone or e-mail exists.
            nRoot = XMLDoc.CreateElement("cac", "AccountingSupplierParty", cac);

            nSub = XMLDoc.CreateElement("cac", "Party", cac);


            nSub2 = XMLDoc.CreateElement("cac", "PartyName", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
            nSub3.InnerText = row["AccountingSupplierParty_DesignaComercialEmpresa"].ToString();
            nSub2.AppendChild(nSub3);
            nSub.AppendChild(nSub2);


            nSub2 = XMLDoc.CreateElement("cac", "PostalAddress", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "StreetName", cbc);
            nSub3.InnerText = row["AccountingSupplierParty_StreetName"].ToString();
            nSub2.AppendChild(nSub3);
            nSub3 = XMLDoc.CreateElement("cbc", "CityName", cbc);
            // CityName is filled from the AccountingSupplierParty_Region column, not from a city
            // column.
            nSub3.InnerText = row["AccountingSupplierParty_Region"].ToString();
            nSub2.AppendChild(nSub3);
            nSub3 = XMLDoc.CreateElement("cbc", "PostalZone", cbc);
            nSub3.InnerText = row["AccountingSupplierParty_PostalZone"].ToString();
            nSub2.AppendChild(nSub3);
            xrow = XMLDoc.CreateElement("cac", "Country", cac);
            xOut = XMLDoc.CreateElement("cbc", "IdentificationCode", cbc);
            xOut.InnerText = row["AccountingSupplierParty_Country"].ToString();
            xrow.AppendChild(xOut);
            nSub2.AppendChild(xrow);
            nSub.AppendChild(nSub2);


            nSub2 = XMLDoc.CreateElement("cac", "PartyTaxScheme", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "CompanyID", cbc);


            // The VAT identifier is the country code followed directly by the ID, so "PT" and
            // "123456789" give "PT123456789". The customer block builds its CompanyID the same
            // way.
            nSub3.InnerText = string.Format("{0}{1}", row["AccountingSupplierParty_Country"], row["AccountingSupplierParty_ID"]);

            nSub2.AppendChild(nSub3);
            nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);
            xOut = XMLDoc.CreateElement("cbc", "ID", cbc);

            // The schemeID and schemeAgencyID attributes are set on the party, subtotal and line
            // TaxScheme IDs. They are not set on the tax representative or on the document-level
            // NA categories.
            xOut.SetAttribute("schemeID", "UN/ECE 5153");
            xOut.SetAttribute("schemeAgencyID", "6");
            xOut.InnerText = "VAT";

            nSub3.AppendChild(xOut);
            nSub2.AppendChild(nSub3);
            nSub.AppendChild(nSub2);

            nSub2 = XMLDoc.CreateElement("cac", "PartyLegalEntity", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "RegistrationName", cbc);
            nSub3.InnerText = row["AccountingSupplierParty_Name"].ToString();
            nSub2.AppendChild(nSub3);
            string registoComercial = row["RegistoComercial"].ToString().Trim();
            if (registoComercial.Length > 0)
            {
                nSub3 = XMLDoc.CreateElement("cbc", "CompanyID", cbc);
                nSub3.SetAttribute("schemeID", "0001");
                nSub3.InnerText = registoComercial;
                nSub2.AppendChild(nSub3);
            }

            nSub3 = XMLDoc.CreateElement("cbc", "CompanyLegalForm", cbc);
            // The share capital is formatted with numcasasdec decimals and followed by " EUR". The
            // element is always created, but the final pass removes it only if this text is empty,
            // which cannot happen here.
            nSub3.InnerText = string.Format("{0} EUR", ValorToXML(row["AccountingSupplierParty_CapitalSocial"], numcasasdec));
            nSub2.AppendChild(nSub3);
            nSub.AppendChild(nSub2);

            // resp tracks whether the Contact element holds a telephone or an e-mail. If both are
            // present, the second AppendChild only moves the same node to the end of Party, so
            // Contact appears once.
            xrow = XMLDoc.CreateElement("cac", "Contact", cac);
            bool resp = false;

            if (row["AccountingSupplierParty_Telefone"].ToString().Length > 0)
            {
                xOut = XMLDoc.CreateElement("cbc", "Telephone", cbc);
                xOut.InnerText = row["AccountingSupplierParty_Telefone"].ToString();
                xrow.AppendChild(xOut);
                resp = true;
            }


            if (resp)
                nSub.AppendChild(xrow);


            if (row["AccountingSupplierParty_EmailEmpresa"].ToString().Length > 0)
            {
                xOut = XMLDoc.CreateElement("cbc", "ElectronicMail", cbc);
                xOut.InnerText = row["AccountingSupplierParty_EmailEmpresa"].ToString();
                xrow.AppendChild(xOut);
                resp = true;
            }


            if (resp)
                nSub.AppendChild(xrow);



            nRoot.AppendChild(nSub);

            myInvoice.AppendChild(nRoot);

            nRoot = XMLDoc.CreateElement("cac", "AccountingCustomerParty", cac);

            nSub = XMLDoc.CreateElement("cac", "Party", cac);

            // The e-mail serves as the electronic endpoint with schemeID EMAIL, limited through
            // Max(50). The same address is also written, without that limit, as ElectronicMail in
            // the customer Contact.
            if (row["AccountingCustomerParty_Email"].ToString().Length > 0)
            {
                nSub2 = XMLDoc.CreateElement("cbc", "EndpointID", cbc);
                nSub2.InnerText = string.Format("{0}", row["AccountingCustomerParty_Email"]).Max(50);
                nSub2.SetAttribute("schemeID", "EMAIL");
                nSub.AppendChild(nSub2);
            }

            nSub2 = XMLDoc.CreateElement("cac", "PartyName", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
            nSub3.InnerText = row["AccountingCustomerParty_Name"].ToString();
            nSub2.AppendChild(nSub3);
            nSub.AppendChild(nSub2);

            nSub2 = XMLDoc.CreateElement("cac", "PostalAddress", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "StreetName", cbc);
            nSub3.InnerText = row["AccountingCustomerParty_StreetName"].ToString();

            // StreetName and PostalZone are created in every case but attached only when their
            // text is not empty. Country is always attached and falls to the final pruning pass
            // when it is empty.
            if (row["AccountingCustomerParty_StreetName"].ToString().Length > 0)
            {
                nSub2.AppendChild(nSub3);
            }

            nSub3 = XMLDoc.CreateElement("cbc", "PostalZone", cbc);
            nSub3.InnerText = row["AccountingCustomerParty_PostalZone"].ToString();

            if (row["AccountingCustomerParty_PostalZone"].ToString().Length > 0)
            {
                nSub2.AppendChild(nSub3);
            }

            // Region is left out entirely for isIlink. Otherwise it is attached unconditionally
            // and removed at the end if empty.
            if (!isIlink)
            {

                nSub3 = XMLDoc.CreateElement("cbc", "Region", cbc);
                nSub3.InnerText = row["AccountingCustomerParty_Region"].ToString();
                nSub2.AppendChild(nSub3);
            }




            xrow = XMLDoc.CreateElement("cac", "Country", cac);
            xOut = XMLDoc.CreateElement("cbc", "IdentificationCode", cbc);
            xOut.InnerText = row["AccountingCustomerParty_Country"].ToString();
            xrow.AppendChild(xOut);
            nSub2.AppendChild(xrow);
            nSub.AppendChild(nSub2);

            nSub2 = XMLDoc.CreateElement("cac", "PartyTaxScheme", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "CompanyID", cbc);

            nSub3.InnerText = string.Format("{0}{1}", row["AccountingCustomerParty_Country"], row["AccountingCustomerParty_ID"]);

            nSub2.AppendChild(nSub3);
            nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);
            xOut = XMLDoc.CreateElement("cbc", "ID", cbc);


            xOut.SetAttribute("schemeID", "UN/ECE 5153");
            xOut.SetAttribute("schemeAgencyID", "6");
            xOut.InnerText = "VAT";

            nSub3.AppendChild(xOut);
            nSub2.AppendChild(nSub3);
            nSub.AppendChild(nSub2);

            nSub2 = XMLDoc.CreateElement("cac", "PartyLegalEntity", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "RegistrationName", cbc);
            nSub3.InnerText = row["AccountingCustomerParty_Name"].ToString();
            xOut = XMLDoc.CreateElement("cbc", "CompanyID", cbc);
            // The legal-entity CompanyID repeats the country-prefixed VAT identifier built for
            // PartyTaxScheme above.
            xOut.InnerText = string.Format("{0}{1}", row["AccountingCustomerParty_Country"], row["AccountingCustomerParty_ID"]);
            nSub2.AppendChild(nSub3);
            nSub2.AppendChild(xOut);
            nSub.AppendChild(nSub2);


            // The customer Contact follows the same resp rule as the supplier's. Name, Telephone
            // and ElectronicMail are each added only when filled, and Contact only when at least
            // one of them is.
            xrow = XMLDoc.CreateElement("cac", "Contact", cac);
            resp = false;

            if (row["AccountingCustomerParty_Contacto"].ToString().Length > 0)
            {
                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                nSub3.InnerText = row["AccountingCustomerParty_Contacto"].ToString();
                xrow.AppendChild(nSub3);
                resp = true;
            }
            if (row["AccountingCustomerParty_Telefone"].ToString().Length > 0)
            {
                nSub3 = XMLDoc.CreateElement("cbc", "Telephone", cbc);
                nSub3.InnerText = row["AccountingCustomerParty_Telefone"].ToString();
                xrow.AppendChild(nSub3);
                resp = true;
            }
            if (row["AccountingCustomerParty_Email"].ToString().Length > 0)
            {
                nSub3 = XMLDoc.CreateElement("cbc", "ElectronicMail", cbc);
                nSub3.InnerText = row["AccountingCustomerParty_Email"].ToString();
                xrow.AppendChild(nSub3);
                resp = true;
            }

            if (resp)
                nSub.AppendChild(xrow);

            nRoot.AppendChild(nSub);

            myInvoice.AppendChild(nRoot);

            resp = false;



            nRoot = XMLDoc.CreateElement("cac", "PayeeParty", cac);

            // Each payee part is built first and attached only when its source column is filled.
            // resp records whether any part was attached, so the whole PayeeParty is omitted when
            // all three columns are empty.
            nSub2 = XMLDoc.CreateElement("cac", "PartyIdentification", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
            nSub3.SetAttribute("schemeID", "0001");
            nSub3.InnerText = row["Recebe_Id"].ToString().Max(50);
            nSub2.AppendChild(nSub3);
            if (row["Recebe_Id"].ToString().Length > 0)
            {
                resp = true;
                nRoot.AppendChild(nSub2);
            }


            nSub2 = XMLDoc.CreateElement("cac", "PartyName", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
            nSub3.InnerText = row["Recebe_Nome"].ToString();
            nSub2.AppendChild(nSub3);
            if (row["Recebe_Nome"].ToString().Length > 0)
            {
                resp = true;
                nRoot.AppendChild(nSub2);
            }

            nSub2 = XMLDoc.CreateElement("cac", "PartyLegalEntity", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "CompanyID", cbc);

            // The registration text is limited through Max with 49 for isIlink and 50 otherwise.
            // The same split is used for the direct-debit mandate and account below.
            if (isIlink)
            {
                nSub3.InnerText = row["Recebe_RegConserv"].ToString().Max(49);
            }
            else
            {
                nSub3.InnerText = row["Recebe_RegConserv"].ToString().Max(50);
            }


            nSub2.AppendChild(nSub3);

            if (row["Recebe_RegConserv"].ToString().Length > 0)
            {
                resp = true;
                nRoot.AppendChild(nSub2);
            }

            if (resp)
            {
                myInvoice.AppendChild(nRoot);
            }

            resp = false;


            // Name, address and tax scheme parts are each added only when filled (resp, temMorada,
            // temContrib), and the party only when any part is.
            nRoot = XMLDoc.CreateElement("cac", "TaxRepresentativeParty", cac);

            nSub2 = XMLDoc.CreateElement("cac", "PartyName", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
            nSub3.InnerText = row["RepLegFor_Nome"].ToString();
            nSub2.AppendChild(nSub3);
            if (row["RepLegFor_Nome"].ToString().Length > 0)
            {
                resp = true;
                nRoot.AppendChild(nSub2);
            }

            bool temMorada = false;

            nSub2 = XMLDoc.CreateElement("cac", "PostalAddress", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "StreetName", cbc);
            nSub3.InnerText = row["RepLegFor_Morada1"].ToString();
            if (row["RepLegFor_Morada1"].ToString().Length > 0)
            {
                temMorada = true;
                nSub2.AppendChild(nSub3);
            }
            nSub3 = XMLDoc.CreateElement("cbc", "AdditionalStreetName", cbc);
            nSub3.InnerText = row["RepLegFor_Morada2"].ToString();
            if (row["RepLegFor_Morada2"].ToString().Length > 0)
            {
                temMorada = true;
                nSub2.AppendChild(nSub3);
            }
            nSub3 = XMLDoc.CreateElement("cbc", "CityName", cbc);
            nSub3.InnerText = row["RepLegFor_Morada3"].ToString();
            if (row["RepLegFor_Morada3"].ToString().Length > 0)
            {
                temMorada = true;
                nSub2.AppendChild(nSub3);
            }
            nSub3 = XMLDoc.CreateElement("cbc", "PostalZone", cbc);
            nSub3.InnerText = row["RepLegFor_CodPost"].ToString();
            if (row["RepLegFor_CodPost"].ToString().Length > 0)
            {
                temMorada = true;
                nSub2.AppendChild(nSub3);
            }
            nSub3 = XMLDoc.CreateElement("cbc", "CountrySubentity", cbc);
            nSub3.InnerText = row["RepLegFor_Distrito"].ToString();
            if (row["RepLegFor_Distrito"].ToString().Length > 0)
            {
                temMorada = true;
                nSub2.AppendChild(nSub3);
            }
            // The country is added to the representative's address only when RepLegFor_Pais is
            // filled, and like the other address parts it sets temMorada.
            xrow = XMLDoc.CreateElement("cac", "Country", cac);
            xOut = XMLDoc.CreateElement("cbc", "IdentificationCode", cbc);
            xOut.InnerText = row["RepLegFor_Pais"].ToString();
            xrow.AppendChild(xOut);
            if (row["RepLegFor_Pais"].ToString().Length > 0)
            {
                temMorada = true;
                nSub2.AppendChild(xrow);
            }

            if (temMorada)
            {
                nRoot.AppendChild(nSub2);
            }

            bool temContrib = false;

            nSub2 = XMLDoc.CreateElement("cac", "PartyTaxScheme", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "CompanyID", cbc);
            nSub3.InnerText = row["RepLegFor_Contrib"].ToString();
            if (row["RepLegFor_Contrib"].ToString().Length > 0)
            {
                temContrib = true;
                nSub2.AppendChild(nSub3);
            }

            // The TaxScheme is always placed inside PartyTaxScheme, but that element reaches the
            // party only when RepLegFor_Contrib is filled. Without a number, the VAT scheme alone
            // is never written.
            nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);
            xOut = XMLDoc.CreateElement("cbc", "ID", cbc);
            xOut.InnerText = "VAT";
            nSub3.AppendChild(xOut);
            nSub2.AppendChild(nSub3);

            if (temContrib)
            {
                nRoot.AppendChild(nSub2);
            }

            if (resp || temMorada || temContrib)
            {
                myInvoice.AppendChild(nRoot);
            }




            // Delivery is always appended to the invoice. If every value in it turns out empty,
            // the final pass removes it.
            nRoot = XMLDoc.CreateElement("cac", "Delivery", cac);

            //<cbc:ActualDeliveryDate>2017-05-26</cbc:ActualDeliveryDate>
            if (row["ActualDeliveryDate"].ToString().Length > 0)
            {
                nSub = XMLDoc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                nSub.InnerText = row["ActualDeliveryDate"].ToString();
                nRoot.AppendChild(nSub);
            }
            else
            {

                // Without an actual delivery date, the date falls back first to the estimated end
                // date, then to the estimated start date, and finally to Issue_Date.
                // ActualDeliveryDate is therefore written whenever any of these columns has text.
                if (row["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
                {
                    nSub = XMLDoc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                    nSub.InnerText = row["EstimatedDeliveryPeriod_EndDate"].ToString();
                    nRoot.AppendChild(nSub);
                }
                else
                {
                    if (row["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
                    {
                        nSub = XMLDoc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                        nSub.InnerText = row["EstimatedDeliveryPeriod_EndDate"].ToString();
                        nRoot.AppendChild(nSub);
                    }
                    else
                    {
                        if (row["EstimatedDeliveryPeriod_StartDate"].ToString().Length > 0)
                        {
                            nSub = XMLDoc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                            nSub.InnerText = row["EstimatedDeliveryPeriod_StartDate"].ToString();
                            nRoot.AppendChild(nSub);
                        }
                        else
                        {
                            nSub = XMLDoc.CreateElement("cbc", "ActualDeliveryDate", cbc);
                            nSub.InnerText = row["Issue_Date"].ToString();
                            nRoot.AppendChild(nSub);
                        }
                    }
                }

            }


            if (row["ActualDeliveryTime"].ToString().Length > 0)
            {
                nSub = XMLDoc.CreateElement("cbc", "ActualDeliveryTime", cbc);
                // Seconds are appended to the stored time, so "14:30" becomes "14:30:00". The
                // stored value is therefore expected in hours and minutes only.
                nSub.InnerText = string.Format("{0}:00", row["ActualDeliveryTime"]);
                nRoot.AppendChild(nSub);
            }




            // The address parts are appended without emptiness checks. Empty ones are removed by
            // the final pass, and DeliveryAddress itself disappears when all of its text,
            // including the country, is empty.
            nSub = XMLDoc.CreateElement("cac", "DeliveryAddress", cac);
            nSub2 = XMLDoc.CreateElement("cbc", "StreetName", cbc);
            nSub2.InnerText = row["DeliveryAddress_StreetName"].ToString();
            nSub.AppendChild(nSub2);

            nSub2 = XMLDoc.CreateElement("cbc", "CityName", cbc);
            nSub2.InnerText = row["DeliveryAddress_CityName"].ToString();
            nSub.AppendChild(nSub2);

            nSub2 = XMLDoc.CreateElement("cbc", "PostalZone", cbc);
            nSub2.InnerText = row["DeliveryAddress_PostalZone"].ToString();
            nSub.AppendChild(nSub2);

            if (!isIlink)
            {
                nSub2 = XMLDoc.CreateElement("cbc", "District", cbc);
                nSub2.InnerText = row["DeliveryAddress_District"].ToString();
                nSub.AppendChild(nSub2);
            }


            nSub2 = XMLDoc.CreateElement("cac", "Country", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "IdentificationCode", cbc);
            nSub3.InnerText = row["DeliveryAddress_CountryCode"].ToString();
            nSub2.AppendChild(nSub3);
            nSub.AppendChild(nSub2);

            nRoot.AppendChild(nSub);

            // DeliveryLocation repeats the same delivery address and adds the location ID only
            // when LocalEntregaGLN is filled. District again appears only when not isIlink.
            nSub = XMLDoc.CreateElement("cac", "DeliveryLocation", cac);


            if (row["LocalEntregaGLN"].ToString().Length > 0)
            {
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = row["LocalEntregaGLN"].ToString();
                nSub.AppendChild(nSub2);
            }


            nSub2 = XMLDoc.CreateElement("cac", "Address", cac);
            nSub3 = XMLDoc.CreateElement("cbc", "StreetName", cbc);
            nSub3.InnerText = row["DeliveryAddress_StreetName"].ToString();
            nSub2.AppendChild(nSub3);

            nSub3 = XMLDoc.CreateElement("cbc", "CityName", cbc);
            nSub3.InnerText = row["DeliveryAddress_CityName"].ToString();
            nSub2.AppendChild(nSub3);

            nSub3 = XMLDoc.CreateElement("cbc", "PostalZone", cbc);
            nSub3.InnerText = row["DeliveryAddress_PostalZone"].ToString();
            nSub2.AppendChild(nSub3);

            if (!isIlink)
            {
                nSub3 = XMLDoc.CreateElement("cbc", "District", cbc);
                nSub3.InnerText = row["DeliveryAddress_District"].ToString();
                nSub2.AppendChild(nSub3);
            }

            xrow = XMLDoc.CreateElement("cac", "Country", cac);
            xOut = XMLDoc.CreateElement("cbc", "IdentificationCode", cbc);
            xOut.InnerText = row["DeliveryAddress_CountryCode"].ToString();
            xrow.AppendChild(xOut);
            nSub2.AppendChild(xrow);

            nSub.AppendChild(nSub2);
            nRoot.AppendChild(nSub);

            if (row["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
            {
                // The estimated period is written only when it has an end date, even though the
                // start date may have been used above as a delivery-date fallback. The end time
                // gets the same ":00" suffix as ActualDeliveryTime.
                nSub = XMLDoc.CreateElement("cac", "EstimatedDeliveryPeriod", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "EndDate", cbc);
                nSub2.InnerText = row["EstimatedDeliveryPeriod_EndDate"].ToString();
                nSub.AppendChild(nSub2);

                if (row["EstimatedDeliveryPeriod_EndTime"].ToString().Length > 0)
                {
                    nSub2 = XMLDoc.CreateElement("cbc", "EndTime", cbc);
                    nSub2.InnerText = string.Format("{0}:00", row["EstimatedDeliveryPeriod_EndTime"]);
                    nSub.AppendChild(nSub2);
                }

                nRoot.AppendChild(nSub);
            }


            if (row["AccountingCustomerParty_Name"].ToString().Length > 0)
            {
                // The delivery party name is taken from the customer's name rather than from a
                // separate delivery column.
                nSub = XMLDoc.CreateElement("cac", "DeliveryParty", cac);
                nSub2 = XMLDoc.CreateElement("cac", "PartyName", cac);
                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                nSub3.InnerText = row["AccountingCustomerParty_Name"].ToString();
                nSub2.AppendChild(nSub3);
                nSub.AppendChild(nSub2);

                nRoot.AppendChild(nSub);
            }

            myInvoice.AppendChild(nRoot);


            bool pagamentodefinido = false;



            // Each branch compares TipoPaga with a different literal, so at most one PaymentMeans
            // is produced. pagamentodefinido records whether one was, for the fallback below.
            if (row["TipoPaga"].ToString().Equals("ATM"))
            {

                pagamentodefinido = true;

                nRoot = XMLDoc.CreateElement("cac", "PaymentMeans", cac);
                nSub = XMLDoc.CreateElement("cbc", "PaymentMeansCode", cbc);



                // When Referencia_MB is filled, the entity and reference come from Entidade_MB and
                // Referencia_MB; otherwise they come from the Sibs columns. The entity text is
                // written both as the name attribute and as the content of PaymentMeansCode.
                if (row["Referencia_MB"].ToString().Length > 0)
                {
                    nSub.SetAttribute("name", string.Format("#ENTITY@ATMPAYMENT#{0}#", row["Entidade_MB"]));
                    nSub.InnerText = string.Format("#ENTITY@ATMPAYMENT#{0}#", row["Entidade_MB"]);
                    nRoot.AppendChild(nSub);

                    nSub = XMLDoc.CreateElement("cbc", "PaymentID", cbc);
                    nSub.InnerText = string.Format("#REFERENCE@ATMPAYMENT#{0}#", row["Referencia_MB"]);
                    nRoot.AppendChild(nSub);
                }
                else
                {
                    nSub.SetAttribute("name", string.Format("#ENTITY@ATMPAYMENT#{0}#", row["SibsEntidade"]));
                    nSub.InnerText = string.Format("#ENTITY@ATMPAYMENT#{0}#", row["SibsEntidade"]);
                    nRoot.AppendChild(nSub);

                    nSub = XMLDoc.CreateElement("cbc", "PaymentID", cbc);
                    nSub.InnerText = string.Format("#REFERENCE@ATMPAYMENT#{0}#", row["SibsReferenciaMB"]);
                    nRoot.AppendChild(nSub);

                }
                myInvoice.AppendChild(nRoot);
            }

            if (row["TipoPaga"].ToString().Equals("IBAN"))
            {
                //<cac:PaymentMeans>

                pagamentodefinido = true;

                nRoot = XMLDoc.CreateElement("cac", "PaymentMeans", cac);
                nSub = XMLDoc.CreateElement("cbc", "PaymentMeansCode", cbc);
                // Both the IBAN branch and the direct-debit branch use the code "TB". They differ
                // only in whether PayeeFinancialAccount or PaymentMandate follows it.
                nSub.InnerText = "TB";
                nRoot.AppendChild(nSub);


                //<cac:PayeeFinancialAccount>
                nSub = XMLDoc.CreateElement("cac", "PayeeFinancialAccount", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub2.InnerText = row["TipoPaga_IBAN"].ToString();
                nSub.AppendChild(nSub2);

                // The account name is optional. The SWIFT branch element is always created and
                // disappears in the final pass if TipoPaga_SWIFT is empty.
                if (!isVazio(row["TipoPaga_IDConta"]))
                {
                    nSub2 = XMLDoc.CreateElement("cbc", "Name", cbc);
                    nSub2.InnerText = row["TipoPaga_IDConta"].ToString();
                    nSub.AppendChild(nSub2);
                }

                //<cac:FinancialInstitutionBranch>
                nSub2 = XMLDoc.CreateElement("cac", "FinancialInstitutionBranch", cac);
                nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
                nSub3.InnerText = row["TipoPaga_SWIFT"].ToString();
                nSub2.AppendChild(nSub3);
                nSub.AppendChild(nSub2);

                nRoot.AppendChild(nSub);
                myInvoice.AppendChild(nRoot);
            }


            //CARTAO
            if (row["TipoPaga"].ToString().Equals("CC"))
            {

                pagamentodefinido = true;

                // The card branch copies the account number, network and holder name as stored,
                // with no masking or length limit.
                nRoot = XMLDoc.CreateElement("cac", "PaymentMeans", cac);
                nSub = XMLDoc.CreateElement("cbc", "PaymentMeansCode", cbc);
                nSub.InnerText = "CC";
                nRoot.AppendChild(nSub);

                nSub = XMLDoc.CreateElement("cac", "CardAccount", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "PrimaryAccountNumberID", cbc);
                nSub2.InnerText = row["TipoPaga_ContaPrinc"].ToString();
                nSub.AppendChild(nSub2);
                nSub2 = XMLDoc.CreateElement("cbc", "NetworkID", cbc);
                nSub2.InnerText = row["TipoPaga_TipoCartao"].ToString();
                nSub.AppendChild(nSub2);
                nSub2 = XMLDoc.CreateElement("cbc", "HolderName", cbc);
                nSub2.InnerText = row["TipoPaga_NomeTitCart"].ToString();
                nSub.AppendChild(nSub2);
                nRoot.AppendChild(nSub);
                myInvoice.AppendChild(nRoot);
            }

            if (row["TipoPaga"].ToString().Equals("DD"))
            {

                pagamentodefinido = true;

                nRoot = XMLDoc.CreateElement("cac", "PaymentMeans", cac);
                nSub = XMLDoc.CreateElement("cbc", "PaymentMeansCode", cbc);
                nSub.InnerText = "TB";
                nRoot.AppendChild(nSub);

                nSub = XMLDoc.CreateElement("cac", "PaymentMandate", cac);
                nSub2 = XMLDoc.CreateElement("cbc", "ID", cbc);


                // The mandate and payer account numbers are limited through Max with 49 for
                // isIlink and 50 otherwise, matching the payee registration above.
                if (isIlink)
                {

                    nSub2.InnerText = row["TipoPaga_NumMandato"].ToString().Max(49);
                }
                else
                {
                    nSub2.InnerText = row["TipoPaga_NumMandato"].ToString().Max(50);
                }


                nSub.AppendChild(nSub2);

                nSub2 = XMLDoc.CreateElement("cac", "PayerFinancialAccount", cac);
                nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);

                if (isIlink)
                {
                    nSub3.InnerText = row["TipoPaga_ContaDebitar"].ToString().Max(49);
                }
                else
                {
                    nSub3.InnerText = row["TipoPaga_ContaDebitar"].ToString().Max(50);
                }



                nSub2.AppendChild(nSub3);
                nSub.AppendChild(nSub2);

                nRoot.AppendChild(nSub);
                myInvoice.AppendChild(nRoot);
            }




            // When no TipoPaga branch matched, FS and FR documents still get a PaymentMeans, with
            // the code taken from PagaComo_ClassificaSaft. Other document types get no
            // PaymentMeans at all.
            if (!pagamentodefinido)
            {
                if ((row["TipoMovClassifica"].ToString().Equals("FS")) ||
                    (row["TipoMovClassifica"].ToString().Equals("FR")))
                {
                    nRoot = XMLDoc.CreateElement("cac", "PaymentMeans", cac);
                    nSub = XMLDoc.CreateElement("cbc", "PaymentMeansCode", cbc);
                    nSub.InnerText = row["PagaComo_ClassificaSaft"].ToString();

                    nRoot.AppendChild(nSub);
                    myInvoice.AppendChild(nRoot);
                }

            }


            nRoot = XMLDoc.CreateElement("cac", "PaymentTerms", cac);
            nSub = XMLDoc.CreateElement("cbc", "Note", cbc);

            // A non-empty PaymentTermNote is used as is, limited through Max(200). Otherwise
            // CondPag is limited through Max(200) and followed by " Dias", so "30" becomes "30
            // Dias".
            if (row["PaymentTermNote"].ToString().Length != 0)
            {
                nSub.InnerText = row["PaymentTermNote"].ToString().Max(200);
            }
            else
            {
                nSub.InnerText = string.Format("{0} Dias", row["CondPag"].ToString().Max(200));
            }





            nRoot.AppendChild(nSub);
            myInvoice.AppendChild(nRoot);


            // The financial discount is a document-level allowance with ChargeIndicator false and
            // a fixed NA category at 0.00 percent. The same DescontoFinanceiro amount is
            // subtracted again in LegalMonetaryTotal.
            if (MainMod.drdouble(row["DescontoFinanceiro"]) > 0)
            {
                nRoot = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);
                nSub = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                nSub.InnerText = "false";
                nRoot.AppendChild(nSub);

                nSub = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                nSub.InnerText = string.Format("Desconto Financeiro");
                nRoot.AppendChild(nSub);

                nSub = XMLDoc.CreateElement("cbc", "Amount", cbc);
                nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                nSub.InnerText = ValorToXML(row["DescontoFinanceiro"], numcasasdec);
                nRoot.AppendChild(nSub);

                // nRoot is already in the document at this point, and the TaxCategory attached
                // right after still ends up inside it because the DOM nodes are live references.
                myInvoice.AppendChild(nRoot);

                //<cac:TaxCategory>
                nSub = XMLDoc.CreateElement("cac", "TaxCategory", cac);
                nRoot.AppendChild(nSub);

                xrow = XMLDoc.CreateElement("cbc", "ID", cbc);
                xrow.InnerText = "NA";
                nSub.AppendChild(xrow);

                xrow = XMLDoc.CreateElement("cbc", "Percent", cbc);
                xrow.InnerText = "0.00";
                nSub.AppendChild(xrow);

                //<cac:TaxScheme>
                xrow = XMLDoc.CreateElement("cac", "TaxScheme", cac);
                nSub.AppendChild(xrow);

                //<cbc:ID>VAT</cbc:ID>
                xOut = XMLDoc.CreateElement("cbc", "ID", cbc);
                xOut.InnerText = "VAT";
                xrow.AppendChild(xOut);
            }




            // i is the row count shared by both passes over the table. k is the cursor, k0 saves
            // the start of the current group, and kSeguinte holds the index of the next group.
            int i = dt.Rows.Count;
            int k = 0;
            int kSeguinte = 0;
            int iteradoc = 0;

            // This first pass walks runs of consecutive rows with equal MP_identifica. For rows A,
            // A, B it handles rows 0–1, then row 2, then stops with k = 3. Rows with the same
            // value that are not adjacent form separate groups.
            while (k < i)
            {
                iteradoc++;

                row = dt.Rows[k];
                string identifica = row["MP_identifica"].ToString();

                int nivelimposto = 0;

                int k0 = k;
                lista_outImpsemIva = new List<OutImpSemIva>();


                // string.Equals(object) matches only a string with the same text, so MP_identifica
                // must be text. Otherwise even a group's own first row fails the check and k would
                // never advance.
                while (identifica.Equals(row["MP_identifica"]))
                {


                    if (MainMod.drdouble(row["OutImp_ValImposto"]) > 0)
                    {
                        nivelimposto++;

                        // Only taxes without an OutImp_TabIva become document-level charges here.
                        // Taxes that carry a VAT table are written as line-level charges in the
                        // product-line section.
                        if (row["OutImp_TabIva"].ToString().Length == 0)
                        {

                            nRoot = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                            nSub = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                            nSub.InnerText = "true";
                            nRoot.AppendChild(nSub);

                            nSub = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                            nSub.InnerText = row["OutImp_Descricao"].ToString();
                            nRoot.AppendChild(nSub);

                            nSub = XMLDoc.CreateElement("cbc", "Amount", cbc);
                            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                            // The charge amount always uses 2 decimals, unlike the totals, which
                            // use numcasasdec.
                            nSub.InnerText = ValorToXML(row["OutImp_ValImposto"], 2);
                            nRoot.AppendChild(nSub);

                            nSub = XMLDoc.CreateElement("cac", "TaxCategory", cac);
                            nRoot.AppendChild(nSub);

                            xrow = XMLDoc.CreateElement("cbc", "ID", cbc);
                            xrow.InnerText = "NA";
                            nSub.AppendChild(xrow);

                            xrow = XMLDoc.CreateElement("cbc", "Percent", cbc);
                            xrow.InnerText = "0.00";
                            nSub.AppendChild(xrow);

                            xrow = XMLDoc.CreateElement("cac", "TaxScheme", cac);
                            nSub.AppendChild(xrow);

                            xOut = XMLDoc.CreateElement("cbc", "ID", cbc);
                            xOut.InnerText = "VAT";
                            xrow.AppendChild(xOut);

                            myInvoice.AppendChild(nRoot);
                        }

                    }


                    // Moving past the last row breaks out and leaves row on the last examined row.
                    // The reset below restores it.
                    k = k + 1;
                    if (!(k < i))
                        break;

                    row = dt.Rows[k];
                }

                kSeguinte = k;

                k = k0;

                // row is restored to the first row of the group just scanned, and k then jumps to
                // the next group. When the loop ends, row is the first row of the last group, and
                // the totals below read from that row.
                row = dt.Rows[k];

                k = kSeguinte;
            }




            nRoot = XMLDoc.CreateElement("cac", "TaxTotal", cac);

            // The overall tax amount is Total_Iva from the current row, regardless of the
            // subtotals listed under it.
            nSub = XMLDoc.CreateElement("cbc", "TaxAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
            nSub.InnerText = ValorToXML(row["Total_Iva"], numcasasdec);
            nRoot.AppendChild(nSub);




            bool haiva = false;

            AgrupaIva agrpIva = new AgrupaIva();

            //OBTER DETALHE DO IVA
            for (int j = 1; j <= 6; j++)
            {
                // Up to six VAT slots are read by building the column names Iva1_… through Iva6_…
                // and the matching MotIseIvaOfi/MotIseIvaMen names. A slot counts only when its
                // code is non-empty after trimming.
                string nome_cod = string.Format("Iva{0}_Cod", j);
                string nome_incidencia = string.Format("Iva{0}_Incidencia", j);
                string nome_val = string.Format("Iva{0}_Val", j);
                string nome_taxa = string.Format("Iva{0}_Taxa", j);
                string nome_desc = string.Format("Iva{0}_Desc", j);
                string nome_saft_TaxCode = string.Format("Iva{0}_Saft_TaxCode", j);
                string nome_mot_ofi = string.Format("MotIseIvaOfi{0}", j);
                string nome_mencao = string.Format("MotIseIvaMen{0}", j);


                if (row[nome_cod].ToString().Trim().Length > 0)
                {
                    haiva = true;
                    agrpIva.Add(
                            new Iva(
                            row[nome_cod].ToString(),
                            MainMod.drdouble(row[nome_incidencia]),
                            MainMod.drdouble(row[nome_val]),
                            MainMod.drdouble(row[nome_taxa]),
                            row[nome_desc].ToString(),
                            row[nome_saft_TaxCode].ToString(),
                            row[nome_mot_ofi].ToString(),
                            row[nome_mencao].ToString()

                        )
                    );

                }

            }


            // One TaxSubtotal is written per entry held by agrpIva, in its index order. The code
            // check repeats the one used when entries were added.
            for (int j = 0; j < agrpIva.Count; j++)
            {


                Iva iva = agrpIva[j];

                if (iva.cod.Trim().Length > 0)
                {

                    haiva = true;

                    nSub = XMLDoc.CreateElement("cac", "TaxSubtotal", cac);

                    nSub2 = XMLDoc.CreateElement("cbc", "TaxableAmount", cbc);
                    nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                    nSub2.InnerText = ValorToXML(iva.incidencia, numcasasdec);
                    nSub.AppendChild(nSub2);

                    nSub2 = XMLDoc.CreateElement("cbc", "TaxAmount", cbc);
                    nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                    nSub2.InnerText = ValorToXML(iva.val, numcasasdec);
                    nSub.AppendChild(nSub2);


                    nSub2 = XMLDoc.CreateElement("cac", "TaxCategory", cac);

                    nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
                    // The category ID is the slot's SAF-T tax code, and the percent uses
                    // numcasasdec decimals.
                    nSub3.InnerText = iva.saft_taxcode;
                    nSub2.AppendChild(nSub3);

                    nSub3 = XMLDoc.CreateElement("cbc", "Percent", cbc);
                    nSub3.InnerText = ValorToXML(iva.taxa, numcasasdec);
                    nSub2.AppendChild(nSub3);

                    // Exemption code and reason are written only when the rate is exactly 0. A
                    // non-zero rate carries no exemption elements even if the MotIseIva columns
                    // are filled.
                    if (iva.taxa == 0)
                    {


                        nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                        nSub3.InnerText = iva.motiseivaofi;
                        nSub2.AppendChild(nSub3);

                        nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReason", cbc);
                        nSub3.InnerText = iva.motiseivaofimen;
                        nSub2.AppendChild(nSub3);



                    }


                    nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);

                    xOut = XMLDoc.CreateElement("cbc", "ID", cbc);
                    xOut.SetAttribute("schemeID", "UN/ECE 5153");
                    xOut.SetAttribute("schemeAgencyID", "6");
                    xOut.InnerText = "VAT";
                    nSub3.AppendChild(xOut);

                    nSub2.AppendChild(nSub3);

                    nSub.AppendChild(nSub2);
                    nRoot.AppendChild(nSub);

                }


            }



            // When no slot was filled, a single zero-tax subtotal is written instead. Its taxable
            // amount is Total_Valor minus Total_Desconto, so 100 and 10 give 90, and the exemption
            // data comes from slot 1.
            if (!haiva)
            {

                nSub = XMLDoc.CreateElement("cac", "TaxSubtotal", cac);

                nSub2 = XMLDoc.CreateElement("cbc", "TaxableAmount", cbc);
                nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                double incidencia = MainMod.drdouble(row["Total_Valor"]) - MainMod.drdouble(row["Total_Desconto"]);
                nSub2.InnerText = ValorToXML(incidencia, numcasasdec);
                nSub.AppendChild(nSub2);

                nSub2 = XMLDoc.CreateElement("cbc", "TaxAmount", cbc);
                nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                nSub2.InnerText = ValorToXML(0, numcasasdec);
                nSub.AppendChild(nSub2);


                nSub2 = XMLDoc.CreateElement("cac", "TaxCategory", cac);

                nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);

                string motiseivaofi = row[string.Format("MotIseIvaOfi{0}", 1)].ToString();

                string sujnaosujise = "";

                // An empty code or "M99" gives the category NA; any other code gives ISE. The
                // synthetic CL lines below use the same rule.
                if (motiseivaofi.Equals("M99") || motiseivaofi.Length == 0)
                {
                    sujnaosujise = "NA";
                }
                else
                {
                    sujnaosujise = "ISE";
                }

                nSub3.InnerText = sujnaosujise;
                nSub2.AppendChild(nSub3);

                nSub3 = XMLDoc.CreateElement("cbc", "Percent", cbc);
                nSub3.InnerText = ValorToXML(0, numcasasdec);
                nSub2.AppendChild(nSub3);

                nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", 1)].ToString();
                nSub2.AppendChild(nSub3);

                nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReason", cbc);
                nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", 1)].ToString();
                nSub2.AppendChild(nSub3);

                nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);

                xOut = XMLDoc.CreateElement("cbc", "ID", cbc);
                xOut.SetAttribute("schemeID", "UN/ECE 5153");
                xOut.SetAttribute("schemeAgencyID", "6");
                xOut.InnerText = "VAT";
                nSub3.AppendChild(xOut);
                nSub2.AppendChild(nSub3);

                nSub.AppendChild(nSub2);
                nRoot.AppendChild(nSub);
            }

            myInvoice.AppendChild(nRoot);


            nRoot = XMLDoc.CreateElement("cac", "LegalMonetaryTotal", cac);


            nSub = XMLDoc.CreateElement("cbc", "LineExtensionAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

            double totalLinhas = 0;

            double Estabelecimento_ImpostoNaoSujeitoIva = 0;
            double Estabelecimento_ImpostoNaoSujeitoIva_dav = 0;

            Estabelecimento_ImpostoNaoSujeitoIva_dav = MainMod.drdouble(row["OutImp_NaoSujIva"]);


            // All monetary totals come from header columns of the current row, not from the lines
            // written below. For example, MC_LineExtensionAmount 100, DescontoFinanceiro 5 and
            // OutImp_NaoSujIva 2 give TaxExclusiveAmount 97.
            totalLinhas = MainMod.drdouble(row["MC_LineExtensionAmount"]);
            nSub.InnerText = ValorToXML(totalLinhas, numcasasdec);
            nRoot.AppendChild(nSub);


            nSub = XMLDoc.CreateElement("cbc", "TaxExclusiveAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

            double liquido = totalLinhas - MainMod.drdouble(row["DescontoFinanceiro"]);
            nSub.InnerText = ValorToXML(liquido + Estabelecimento_ImpostoNaoSujeitoIva_dav, numcasasdec);
            nRoot.AppendChild(nSub);


            nSub = XMLDoc.CreateElement("cbc", "TaxInclusiveAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());



            // Continuing that example with Total_Iva 21.85: the net of 95 plus VAT plus the 2 of
            // non-VAT tax gives TaxInclusiveAmount 118.85.
            double liquidoComIva = liquido + MainMod.drdouble(row["Total_Iva"]);
            nSub.InnerText = ValorToXML(liquidoComIva + Estabelecimento_ImpostoNaoSujeitoIva_dav, numcasasdec);
            nRoot.AppendChild(nSub);

            nSub = XMLDoc.CreateElement("cbc", "AllowanceTotalAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
            double montante = MainMod.drdouble(row["DescontoFinanceiro"]);
            nSub.InnerText = ValorToXML(montante, numcasasdec);
            nRoot.AppendChild(nSub);


            nSub = XMLDoc.CreateElement("cbc", "ChargeTotalAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

            // The charge total is the same OutImp_NaoSujIva value that was already added into both
            // the tax-exclusive and tax-inclusive amounts.
            Estabelecimento_ImpostoNaoSujeitoIva = MainMod.drdouble(row["OutImp_NaoSujIva"]);

            nSub.InnerText = ValorToXML(Estabelecimento_ImpostoNaoSujeitoIva, numcasasdec);
            nRoot.AppendChild(nSub);


            nSub = XMLDoc.CreateElement("cbc", "PrepaidAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
            nSub.InnerText = ValorToXML(row["MontantePrePago"], numcasasdec);
            nRoot.AppendChild(nSub);



            nSub = XMLDoc.CreateElement("cbc", "PayableAmount", cbc);
            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

            // The payable amount is TotalDoc plus ValorIRS minus MontantePrePago. For example,
            // 118.85 + 0 − 20 gives 98.85.
            montante = MainMod.drdouble(row["TotalDoc"]) + MainMod.drdouble(row["ValorIRS"]) - MainMod.drdouble(row["MontantePrePago"]);
            nSub.InnerText = ValorToXML(montante, numcasasdec);
            nRoot.AppendChild(nSub);


            //<cac:LegalMonetaryTotal>
            //       <cbc:LineExtensionAmount currencyID="EUR">100.00</cbc:LineExtensionAmount>
            //       <cbc:TaxExclusiveAmount currencyID="EUR">100.00</cbc:TaxExclusiveAmount>
            //       <cbc:TaxInclusiveAmount currencyID="EUR">123.00</cbc:TaxInclusiveAmount>
            //       <cbc:AllowanceTotalAmount currencyID="EUR">0.00</cbc:AllowanceTotalAmount>
            //       <cbc:ChargeTotalAmount currencyID="EUR">0.00</cbc:ChargeTotalAmount>
            //       <cbc:PayableAmount currencyID="EUR">123.00</cbc:PayableAmount>
            //   </cac:LegalMonetaryTotal>

            myInvoice.AppendChild(nRoot);

            double valor = 0;

            // Non-CL documents get one product line per MP_identifica group. CL documents instead
            // get synthetic lines built from the VAT slots or from interest rows.
            if (!isLancamentoJuroMovimentoVerbaNovo)
            {

                k = 0;
                iteradoc = 0;




                // This second pass uses the same grouping as the first. Each group produces
                // exactly one InvoiceLine, numbered from 1 by iteradoc.
                while (k < i)
                {
                    iteradoc++;

                    row = dt.Rows[k];

                    // Validation runs for the first row of each group only, since k points to the
                    // group start here.
                    ValidaCamposObrigatorios(row, true);

                    string identifica = row["MP_identifica"].ToString();

                    nRoot = XMLDoc.CreateElement("cac", "InvoiceLine", cac);

                    nSub = XMLDoc.CreateElement("cbc", "ID", cbc);
                    nSub.InnerText = iteradoc.ToString();
                    nRoot.AppendChild(nSub);



                    if (row["MP_ObsLinha"].ToString().Length > 0)
                    {
                        nSub = XMLDoc.CreateElement("cbc", "Note", cbc);
                        // The line note gets the same line-break replacement, then Max(200) and
                        // EspremeChrEsp(200). The identical text is reused as the Item Description
                        // below.
                        nSub.InnerText = (row["MP_ObsLinha"].ToString().Replace("\r", " ").Replace("\n", " ")).Max(200).EspremeChrEsp(200);
                        nRoot.AppendChild(nSub);
                    }


                    //<cbc:InvoicedQuantity unitCode="cs">640.0</cbc:InvoicedQuantity>
                    nSub = XMLDoc.CreateElement("cbc", "InvoicedQuantity", cbc);
                    nSub.SetAttribute("unitCode", row["MP_Unidade"].ToString());
                    // The quantity uses 3 decimals and takes its unit from MP_Unidade. The same
                    // unit is repeated on BaseQuantity in Price.
                    nSub.InnerText = ValorToXML(row["QuantNormal"], 3);
                    nRoot.AppendChild(nSub);



                    //<cbc:LineExtensionAmount currencyID="EUR">4352.00</cbc:LineExtensionAmount>
                    nSub = XMLDoc.CreateElement("cbc", "LineExtensionAmount", cbc);
                    nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                    double exampt_vi = 0;


                    if (isIlink)
                    {
                        exampt_vi = 0;
                    }

                    // The line amount is ValorIliq minus MP_TotalDesconto plus the VAT-liable tax
                    // OutImp_SujIva, with exampt_vi at 0 in both branches. For example, 200 − 30 +
                    // 5 = 175.
                    valor = MainMod.drdouble(row["ValorIliq"]) - MainMod.drdouble(row["MP_TotalDesconto"]) + MainMod.drdouble(row["OutImp_SujIva"]) + exampt_vi;
                    nSub.InnerText = ValorToXML(valor, numcasasdec);
                    nRoot.AppendChild(nSub);

                    int totalDesconto = 0;

                    // Discounts cascade: each base is ValorIliq minus the earlier discounts. With
                    // ValorIliq 200, Desconto1 20 and Desconto2 18, the bases are 200 for the
                    // first and 180 for the second. Each discount is written only when its amount
                    // is above zero.
                    if (MainMod.drdouble(row["MP_ValDesconto1"]) > 0)
                    {
                        totalDesconto = totalDesconto + 1;

                        nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                        nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                        nSub2.InnerText = "false";
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        nSub2.InnerText = "Desconto 1";
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                        valor = MainMod.drdouble(row["MP_DescontoPer1"]);
                        nSub2.InnerText = ValorToXML(valor, numcasasdec);
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        // Amounts and bases are written with 2 decimals, while the percentage uses
                        // numcasasdec.
                        nSub2.InnerText = ValorToXML(row["MP_ValDesconto1"], 2);
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        nSub2.InnerText = ValorToXML(row["ValorIliq"], 2);
                        nSub.AppendChild(nSub2);

                        nRoot.AppendChild(nSub);
                    }

                    if (MainMod.drdouble(row["MP_ValDesconto2"]) > 0)
                    {
                        totalDesconto = totalDesconto + 1;

                        nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                        nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                        nSub2.InnerText = "false";
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        nSub2.InnerText = "Desconto 2";
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);

                        valor = MainMod.drdouble(row["MP_DescontoPer2"]);
                        nSub2.InnerText = ValorToXML(valor, numcasasdec);
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        nSub2.InnerText = ValorToXML(row["MP_ValDesconto2"], 2);
                        nSub.AppendChild(nSub2);


                        nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        valor = MainMod.drdouble(row["ValorIliq"]) - MainMod.drdouble(row["MP_ValDesconto1"]);
                        nSub2.InnerText = ValorToXML(valor, 2);
                        nSub.AppendChild(nSub2);

                        nRoot.AppendChild(nSub);
                    }

                    if (MainMod.drdouble(row["MP_ValDesconto3"]) > 0)
                    {
                        totalDesconto = totalDesconto + 1;

                        nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                        nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                        nSub2.InnerText = "false";
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        nSub2.InnerText = "Desconto 3";
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);

                        valor = MainMod.drdouble(row["MP_DescontoPer3"]);

                        nSub2.InnerText = ValorToXML(valor, numcasasdec);
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        nSub2.InnerText = ValorToXML(row["MP_ValDesconto3"], 2);
                        nSub.AppendChild(nSub2);


                        nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        // The third base subtracts both earlier discounts. With the same figures
                        // it is 200 − 20 − 18 = 162.
                        valor = MainMod.drdouble(row["ValorIliq"]) - MainMod.drdouble(row["MP_ValDesconto1"]) - MainMod.drdouble(row["MP_ValDesconto2"]);
                        nSub2.InnerText = ValorToXML(valor, 2);
                        nSub.AppendChild(nSub2);

                        nRoot.AppendChild(nSub);
                    }



                    if (MainMod.drdouble(row["MP_ValDescontoGeral"]) > 0)
                    {
                        totalDesconto = totalDesconto + 1;

                        nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                        nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                        nSub2.InnerText = "false";
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                        nSub2.InnerText = "Desconto Geral";
                        nSub.AppendChild(nSub2);





                        nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);

                        valor = MainMod.drdouble(row["MP_DescontoPerGeral"]);

                        // When no general percentage is stored, it is derived from the amount over
                        // the base left after the three discounts. For example, 16.20 / 162 × 100
                        // = 10. A zero base divides by zero and yields Infinity or NaN.
                        if (valor == 0)
                        {
                            valor = MainMod.drdouble(row["MP_ValDescontoGeral"]) / (MainMod.drdouble(row["ValorIliq"]) - MainMod.drdouble(row["MP_ValDesconto1"]) - MainMod.drdouble(row["MP_ValDesconto2"]) - MainMod.drdouble(row["MP_ValDesconto3"]));
                            valor = valor * 100.0;
                        }

                        nSub2.InnerText = ValorToXML(valor, numcasasdec);
                        nSub.AppendChild(nSub2);


                        nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        nSub2.InnerText = ValorToXML(row["MP_ValDescontoGeral"], 2);
                        nSub.AppendChild(nSub2);


                        nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        valor = MainMod.drdouble(row["ValorIliq"]) - MainMod.drdouble(row["MP_ValDesconto1"]) - MainMod.drdouble(row["MP_ValDesconto2"]) - MainMod.drdouble(row["MP_ValDesconto3"]);
                        nSub2.InnerText = ValorToXML(valor, 2);
                        nSub.AppendChild(nSub2);

                        nRoot.AppendChild(nSub);
                    }


                    int nivelimposto = 0;

                    int k0 = k;
                    lista_outImpsemIva = new List<OutImpSemIva>();

                    // This pass over the same group adds a line-level charge for each row whose
                    // other tax carries a VAT table. Rows whose OutImp_ValImposto is zero or below
                    // add no charge.
                    while (identifica.Equals(row["MP_identifica"]))
                    {
                        if (MainMod.drdouble(row["OutImp_ValImposto"]) > 0)
                        {
                            nivelimposto++;

                            // Under isIlink the charge carries no TaxCategory and no TaxTotal. The
                            // non-iLink branch adds both.
                            if (isIlink)
                            {

                                if (row["OutImp_TabIva"].ToString().Length > 0)
                                {
                                    nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                                    nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                                    nSub2.InnerText = "true";
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                                    nSub2.InnerText = row["OutImp_Descricao"].ToString();
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                                    // The factor is fixed at 100.00 and the base equals the
                                    // amount, so each charge reads as 100 percent of itself.
                                    nSub2.InnerText = "100.00";
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                                    nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                                    nSub2.InnerText = ValorToXML(row["OutImp_ValImposto"], 2);
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                                    nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                                    nSub2.InnerText = ValorToXML(row["OutImp_ValImposto"], 2);
                                    nSub.AppendChild(nSub2);

                                }

                            }
                            else
                            {

                                if (row["OutImp_TabIva"].ToString().Length > 0)
                                {

                                    string row_outImp_Codigo = row["OutImp_Codigo"].ToString();

                                    nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                                    nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                                    nSub2.InnerText = "true";
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                                    nSub2.InnerText = row["OutImp_Descricao"].ToString();
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);
                                    nSub2.InnerText = "100.00";
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                                    nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                                    nSub2.InnerText = ValorToXML(row["OutImp_ValImposto"], 2);
                                    nSub.AppendChild(nSub2);

                                    nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                                    nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                                    nSub2.InnerText = ValorToXML(row["OutImp_ValImposto"], 2);
                                    nSub.AppendChild(nSub2);


                                    if (row["OutImp_TabIva"].ToString().Length > 0)
                                    {

                                        nSub2 = XMLDoc.CreateElement("cac", "TaxCategory", cac);

                                        nSub3 = XMLDoc.CreateElement("cbc", "Percent", cbc);
                                        valor = MainMod.drdouble(row["MP_IvaTaxa"]);
                                        nSub3.InnerText = ValorToXML(valor, numcasasdec);
                                        nSub2.AppendChild(nSub3);


                                        // For a zero-rate line, the exemption code and reason come
                                        // from the first Iva slot whose code equals OutImp_TabIva.
                                        // If no slot matches, no exemption elements are written.
                                        if (MainMod.drdouble(row["MP_IvaTaxa"]) == 0)
                                        {
                                            string row_iva_tab_code = row["OutImp_TabIva"].ToString();

                                            for (int w = 1; w <= 6; w++)
                                            {
                                                string nome_codw = string.Format("Iva{0}_Cod", w);

                                                if (row[nome_codw].Equals(row_iva_tab_code))
                                                {
                                                    nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                                    nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", w)].ToString();
                                                    nSub2.AppendChild(nSub3);


                                                    nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                                    nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", w)].ToString();
                                                    nSub2.AppendChild(nSub3);
                                                    break;
                                                }
                                            }
                                        }


                                        nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);

                                        xOut = XMLDoc.CreateElement("cbc", "ID", cbc);
                                        xOut.SetAttribute("schemeID", "UN/ECE 5153");
                                        xOut.SetAttribute("schemeAgencyID", "6");
                                        xOut.InnerText = "VAT";

                                        nSub3.AppendChild(xOut);
                                        nSub2.AppendChild(nSub3);

                                        nSub.AppendChild(nSub2);

                                    }


                                    nSub2 = XMLDoc.CreateElement("cac", "TaxTotal", cac);

                                    nSub3 = XMLDoc.CreateElement("cbc", "TaxAmount", cbc);
                                    nSub3.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                                    // The charge's own TaxTotal holds OutImp_ValIva formatted with
                                    // numcasasdec decimals.
                                    nSub3.InnerText = ValorToXML(row["OutImp_ValIva"], numcasasdec);
                                    nSub2.AppendChild(nSub3);


                                    nSub.AppendChild(nSub2);
                                }
                            }

                            nRoot.AppendChild(nSub);
                        }



                        k = k + 1;
                        if (!(k < i))
                            break;

                        row = dt.Rows[k];
                    }


                    // After the charges, k and row return to the group's first row. The Item and
                    // Price therefore describe that row, and k jumps to kSeguinte at the end of
                    // the line.
                    kSeguinte = k;

                    k = k0;

                    row = dt.Rows[k];


                    //<cac:Item>

                    nSub = XMLDoc.CreateElement("cac", "Item", cac);

                    if (row["MP_ObsLinha"].ToString().Length > 0)
                    {
                        nSub2 = XMLDoc.CreateElement("cbc", "Description", cbc);
                        nSub2.InnerText = (row["MP_ObsLinha"].ToString().Replace("\r", " ").Replace("\n", " ")).Max(200).EspremeChrEsp(200);
                        nSub.AppendChild(nSub2);
                    }

                    nSub2 = XMLDoc.CreateElement("cbc", "Name", cbc);
                    nSub2.InnerText = row["MP_Descricao"].ToString();
                    nSub.AppendChild(nSub2);


                    //<cac:BuyersItemIdentification>
                    nSub2 = XMLDoc.CreateElement("cac", "BuyersItemIdentification", cac);
                    nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
                    nSub3.InnerText = row["MP_Codigo"].ToString();
                    nSub2.AppendChild(nSub3);
                    nSub.AppendChild(nSub2);

                    // The EAN is given the fixed schemeID 0160 and is added only when Saft_EAN is
                    // filled.
                    if (row["Saft_EAN"].ToString().Length > 0)
                    {
                        nSub2 = XMLDoc.CreateElement("cac", "StandardItemIdentification", cac);
                        nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);

                        nSub3.SetAttribute("schemeID", "0160");
                        nSub3.InnerText = row["Saft_EAN"].ToString();

                        nSub2.AppendChild(nSub3);
                        nSub.AppendChild(nSub2);
                    }

                    nSub2 = XMLDoc.CreateElement("cac", "ClassifiedTaxCategory", cac);
                    nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
                    // The line's tax category ID comes from MP_Saft_TaxCode. The category Name is
                    // added only when not isIlink.
                    nSub3.InnerText = row["MP_Saft_TaxCode"].ToString();
                    nSub2.AppendChild(nSub3);




                    if (!isIlink)
                    {
                        nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                        nSub3.InnerText = row["MP_IvaTab_Desc"].ToString();
                        nSub2.AppendChild(nSub3);
                    }



                    nSub3 = XMLDoc.CreateElement("cbc", "Percent", cbc);
                    valor = MainMod.drdouble(row["MP_IvaTaxa"]);
                    nSub3.InnerText = ValorToXML(valor, numcasasdec);
                    nSub2.AppendChild(nSub3);


                    // For a zero rate, the exemption is looked up by matching MP_IvaTab against
                    // Iva1_Cod…Iva6_Cod. For example, MP_IvaTab "04" and Iva3_Cod "04" select
                    // MotIseIvaOfi3 and MotIseIvaMen3. Under isIlink the loop still stops at the
                    // match but writes nothing.
                    if (MainMod.drdouble(row["MP_IvaTaxa"]) == 0)
                    {
                        string row_iva_tab_code = row["MP_IvaTab"].ToString();

                        for (int w = 1; w <= 6; w++)
                        {
                            string nome_codw = string.Format("Iva{0}_Cod", w);

                            if (row[nome_codw].Equals(row_iva_tab_code))
                            {

                                if (!isIlink)
                                {

                                    nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                    nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", w)].ToString();
                                    nSub2.AppendChild(nSub3);



                                    nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                    nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", w)].ToString();
                                    nSub2.AppendChild(nSub3);
                                }
                                break;
                            }

                        }

                    }

                    nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);

                    nSub4 = XMLDoc.CreateElement("cbc", "ID", cbc);
                    nSub4.SetAttribute("schemeID", "UN/ECE 5153");
                    nSub4.SetAttribute("schemeAgencyID", "6");
                    nSub4.InnerText = "VAT";


                    nSub3.AppendChild(nSub4);

                    nSub2.AppendChild(nSub3);
                    nSub.AppendChild(nSub2);

                    if (row["Saft_SerialNumber"].ToString().Length > 0)
                    {
                        string[] sep1 = { ";" };
                        // Serial numbers are split on ";" and trimmed, and blank pieces are
                        // skipped. "A1; ;B2" gives two SERIALNUM properties, A1 and B2.
                        string[] seriais = row["Saft_SerialNumber"].ToString().Split(sep1, StringSplitOptions.RemoveEmptyEntries);
                        foreach (string serial in seriais)
                        {
                            string serial_work = serial.Trim();

                            if (serial_work.Length > 0)
                            {


                                nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                nSub3.InnerText = "SERIALNUM";

                                nSub2.AppendChild(nSub3);
                                nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                nSub3.InnerText = serial_work;

                                nSub2.AppendChild(nSub3);
                                nSub.AppendChild(nSub2);
                            }


                        }
                    }

                    // isVerba is a class field and selects how lot data is read. In that mode,
                    // Ref1 replaces Ref0 when both LoteRef flags equal 1.
                    if (isVerba)
                    {
                        string s_VerbaLote = "";

                        if (MainMod.drint(row["LoteRef0"]) == 1)
                        {
                            s_VerbaLote = row["Ref0"].ToString().Trim();
                        }

                        if (MainMod.drint(row["LoteRef1"]) == 1)
                        {
                            s_VerbaLote = row["Ref1"].ToString().Trim();
                        }

                        if (s_VerbaLote.Length > 0)
                        {
                            // The LOTE property is skipped when the trimmed lot text equals
                            // Saft_SerialNumber. The lot validity date is still added in that
                            // case.
                            if (!s_VerbaLote.Equals(row["Saft_SerialNumber"]))
                            {
                                nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                nSub3.InnerText = "LOTE";

                                nSub2.AppendChild(nSub3);
                                nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                nSub3.InnerText = s_VerbaLote;

                                nSub2.AppendChild(nSub3);
                                nSub.AppendChild(nSub2);
                            }




                            string s_VerbaLote_DtVal = row["RefDtValidade"].ToString();

                            if (s_VerbaLote_DtVal.Length > 0)
                            {
                                nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                nSub3.InnerText = "VALIDADE LOTE";

                                nSub2.AppendChild(nSub3);
                                nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                nSub3.InnerText = s_VerbaLote_DtVal;

                                nSub2.AppendChild(nSub3);
                                nSub.AppendChild(nSub2);
                            }

                        }

                    }
                    else
                    {
                        if (row["Lote_Codigo"].ToString().Length > 0)
                        {
                            if (!row["Lote_Codigo"].ToString().Equals(row["Saft_SerialNumber"]))
                            {
                                nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                nSub3.InnerText = "LOTE";

                                nSub2.AppendChild(nSub3);
                                nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                nSub3.InnerText = row["Lote_Codigo"].ToString();

                                nSub2.AppendChild(nSub3);
                                nSub.AppendChild(nSub2);
                            }




                            // A value of 1 in ControlaDataValidade_Fabrico makes the line carry
                            // the manufacturing date under the label FABRICO LOTE. Any other value
                            // uses the validity date under VALIDADE LOTE.
                            int campodatalote = MainMod.drint(row["ControlaDataValidade_Fabrico"]);

                            string x_campodatalote = "";

                            string dataval_label = "";

                            if (campodatalote == 1)
                            {
                                x_campodatalote = row["Lote_DataFabrico"].ToString();
                                dataval_label = "FABRICO LOTE";
                            }
                            else
                            {
                                x_campodatalote = row["Lote_DataValidade"].ToString();
                                dataval_label = "VALIDADE LOTE";
                            }

                            if (x_campodatalote.Length > 0)
                            {
                                nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                nSub3.InnerText = dataval_label;

                                nSub2.AppendChild(nSub3);
                                nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                nSub3.InnerText = x_campodatalote;

                                nSub2.AppendChild(nSub3);
                                nSub.AppendChild(nSub2);
                            }
                        }
                    }



                    // The exemption code and reason are also written as AdditionalItemProperty
                    // pairs. Unlike the ClassifiedTaxCategory elements, they are written under
                    // isIlink too, using the same first-match slot lookup.
                    if (MainMod.drdouble(row["MP_IvaTaxa"]) == 0)
                    {

                        string row_iva_tab_code = row["MP_IvaTab"].ToString();

                        for (int w = 1; w <= 6; w++)
                        {
                            string nome_codw = string.Format("Iva{0}_Cod", w);

                            if (row[nome_codw].Equals(row_iva_tab_code))
                            {

                                nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                nSub3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                                nSub2.AppendChild(nSub3);
                                nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", w)].ToString();
                                nSub2.AppendChild(nSub3);
                                nSub.AppendChild(nSub2);


                                nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                nSub3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                                nSub2.AppendChild(nSub3);
                                nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", w)].ToString();
                                nSub2.AppendChild(nSub3);
                                nSub.AppendChild(nSub2);




                                break;
                            }


                        }


                    }


                    nRoot.AppendChild(nSub);

                    //<cac:Price>
                    nSub = XMLDoc.CreateElement("cac", "Price", cac);

                    nSub2 = XMLDoc.CreateElement("cbc", "PriceAmount", cbc);
                    nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                    // The unit price uses 4 decimals, and BaseQuantity is always 1 in the line's
                    // unit.
                    nSub2.InnerText = ValorToXML(row["MP_Preco"], 4);
                    nSub.AppendChild(nSub2);

                    nSub2 = XMLDoc.CreateElement("cbc", "BaseQuantity", cbc);
                    nSub2.SetAttribute("unitCode", row["MP_Unidade"].ToString());
                    nSub2.InnerText = ValorToXML(1, numcasasdec);
                    nSub.AppendChild(nSub2);

                    nRoot.AppendChild(nSub);

                    //</cac:Price>

                    myInvoice.AppendChild(nRoot);

                    k = kSeguinte;
                }
            }
            else
            {

                // In the CL case, iteradoc restarts at 0 and the lines are built from the current
                // row, which is the first row of the last group.
                iteradoc = 0; //reset ao contador de documentos

                bool ha = false;

                for (int j = 1; j <= 6; j++)
                {
                    string nome_cod = string.Format("Iva{0}_Cod", j);
                    string nome_incidencia = string.Format("Iva{0}_Incidencia", j);
                    string nome_val = string.Format("Iva{0}_Val", j);
                    string nome_taxa = string.Format("Iva{0}_Taxa", j);
                    string nome_desc = string.Format("Iva{0}_Desc", j);
                    string nome_descto = string.Format("Desconto{0}", j);
                    string nome_saft_TaxCode = string.Format("Iva{0}_Saft_TaxCode", j);

                    // Each non-empty VAT slot becomes one line with quantity 1 in unit C62. Its
                    // amount is the slot's taxable amount.
                    if (row[nome_cod].ToString().Trim().Length > 0)
                    {
                        ha = true;

                        iteradoc++;

                        //A InvoiceLine de um Documento NÃO pode estar sem a linha de produto.

                        nRoot = XMLDoc.CreateElement("cac", "InvoiceLine", cac);

                        nSub = XMLDoc.CreateElement("cbc", "ID", cbc);
                        nSub.InnerText = iteradoc.ToString();
                        nRoot.AppendChild(nSub);

                        nSub = XMLDoc.CreateElement("cbc", "InvoicedQuantity", cbc);
                        nSub.InnerText = ValorToXML(1, numcasasdec);
                        nSub.SetAttribute("unitCode", "C62");
                        nRoot.AppendChild(nSub);


                        nSub = XMLDoc.CreateElement("cbc", "LineExtensionAmount", cbc);
                        nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());


                        valor = MainMod.drdouble(row[nome_incidencia]);
                        nSub.InnerText = ValorToXML(valor, numcasasdec);
                        nRoot.AppendChild(nSub);



                        if (MainMod.drdouble(row[nome_descto]) > 0)
                        {
                            nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                            nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                            nSub2.InnerText = "false";
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                            nSub2.InnerText = string.Format("DESCONTO", j);
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);

                            // The discount percentage is the slot discount over the taxable amount
                            // plus that discount. With incidence 90 and discount 10, it is 10 /
                            // 100 × 100 = 10, with a base of 100. The price below is also 100.
                            valor = (MainMod.drdouble(row[nome_descto]) / (MainMod.drdouble(row[nome_incidencia]) + MainMod.drdouble(row[nome_descto])) * 100);
                            nSub2.InnerText = ValorToXML(valor, numcasasdec);
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                            nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                            nSub2.InnerText = ValorToXML(row[nome_descto], 2);
                            nSub.AppendChild(nSub2);


                            nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                            nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                            valor = (MainMod.drdouble(row[nome_incidencia]) + MainMod.drdouble(row[nome_descto]));
                            nSub2.InnerText = ValorToXML(valor, 2);
                            nSub.AppendChild(nSub2);

                            nRoot.AppendChild(nSub);
                        }


                        nSub = XMLDoc.CreateElement("cac", "Item", cac);


                        nSub2 = XMLDoc.CreateElement("cbc", "Name", cbc);
                        // Every synthetic line is named from DescricaoProdutoVaziaEmpresa, because
                        // there is no product row behind it.
                        nSub2.InnerText = row["DescricaoProdutoVaziaEmpresa"].ToString();
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cac", "ClassifiedTaxCategory", cac);
                        nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
                        nSub3.InnerText = row[nome_saft_TaxCode].ToString();
                        nSub2.AppendChild(nSub3);

                        if (!isIlink)
                        {
                            nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                            nSub3.InnerText = row[nome_desc].ToString();
                            nSub2.AppendChild(nSub3);
                        }


                        nSub3 = XMLDoc.CreateElement("cbc", "Percent", cbc);
                        valor = MainMod.drdouble(row[nome_taxa]);
                        nSub3.InnerText = ValorToXML(valor, numcasasdec);
                        nSub2.AppendChild(nSub3);



                        if (MainMod.drdouble(row[nome_taxa]) == 0)
                        {
                            string row_iva_tab_code = row[nome_cod].ToString();

                            for (int w = 1; w <= 6; w++)
                            {
                                string nome_codw = string.Format("Iva{0}_Cod", w);

                                if (row[nome_codw].Equals(row_iva_tab_code))
                                {

                                    if (!isIlink)
                                    {

                                        nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                        nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", w)].ToString();
                                        nSub2.AppendChild(nSub3);



                                        nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                        nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", w)].ToString();
                                        nSub2.AppendChild(nSub3);
                                    }
                                    break;
                                }
                            }


                        }


                        nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);

                        nSub4 = XMLDoc.CreateElement("cbc", "ID", cbc);
                        nSub4.SetAttribute("schemeID", "UN/ECE 5153");
                        nSub4.SetAttribute("schemeAgencyID", "6");
                        nSub4.InnerText = "VAT";
                        nSub3.AppendChild(nSub4);


                        nSub2.AppendChild(nSub3);

                        nSub.AppendChild(nSub2);

                        // The exemption properties are written for zero-rate slots even under
                        // isIlink, where the category-level reason elements are left out.
                        if (MainMod.drdouble(row[nome_taxa]) == 0)
                        {


                            string row_iva_tab_code = row[nome_cod].ToString();

                            for (int w = 1; w <= 6; w++)
                            {
                                string nome_codw = string.Format("Iva{0}_Cod", w);

                                if (row[nome_codw].Equals(row_iva_tab_code))
                                {

                                    nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                    nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                    nSub3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                                    nSub2.AppendChild(nSub3);
                                    nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                    nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", w)].ToString();
                                    nSub2.AppendChild(nSub3);
                                    nSub.AppendChild(nSub2);


                                    nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                                    nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                                    nSub3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                                    nSub2.AppendChild(nSub3);
                                    nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                                    nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", w)].ToString();
                                    nSub2.AppendChild(nSub3);
                                    nSub.AppendChild(nSub2);


                                    break;
                                }



                            }

                        }

                        nRoot.AppendChild(nSub);

                        //<cac:Price>
                        nSub = XMLDoc.CreateElement("cac", "Price", cac);

                        nSub2 = XMLDoc.CreateElement("cbc", "PriceAmount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                        valor = MainMod.drdouble(row[nome_incidencia]) + MainMod.drdouble(row[nome_descto]);
                        nSub2.InnerText = ValorToXML(valor, 4);
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cbc", "BaseQuantity", cbc);
                        nSub2.SetAttribute("unitCode", "C62");
                        nSub2.InnerText = ValorToXML(1, numcasasdec);
                        nSub.AppendChild(nSub2);

                        nRoot.AppendChild(nSub);



                        myInvoice.AppendChild(nRoot);

                    }
                }

                if (!ha)
                {


                    // When no VAT slot exists and ImpSelo is above zero, one line is built per
                    // interest row linked to this document. Otherwise a single summary line is
                    // built.
                    if (MainMod.drdouble(row["ImpSelo"]) > 0)
                    {
                        System.Data.DataTable jurTaxaSaft_dt = new DataTable();

                        SqlCommand jurTaxaSaft_cmd = new SqlCommand();
                        jurTaxaSaft_cmd.Connection = conn;


                        StringBuilder csSql2 = new StringBuilder();
                        // The query joins MovJuros_Taxas to MovCliente by type, number and year.
                        // It keeps the rows whose TipoJur, NumJur and AnoJur match this document,
                        // with NumDocAT defaulting to an empty string.
                        csSql2.AppendLine(@" Select isnull(MovCliente.NumDocAT,'') as NumDocAT, MovJuros_Taxas.* ");
                        csSql2.AppendLine(@" From MovJuros_Taxas ");
                        csSql2.AppendLine(@" Inner Join MovCliente on MovCliente.Tipo=MovJuros_Taxas.Tipo and MovCliente.Numero=MovJuros_Taxas.Num and MovCliente.Ano=MovJuros_Taxas.Ano ");
                        csSql2.AppendLine(@" Where TipoJur=@tipo and NumJur=@num and AnoJur=@ano");

                        jurTaxaSaft_cmd.CommandText = csSql2.ToString();
                        jurTaxaSaft_cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = row["Tipo"].ToString();
                        jurTaxaSaft_cmd.Parameters.Add("@num", SqlDbType.VarChar, 8).Value = row["Numero"].ToString();
                        jurTaxaSaft_cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = row["Ano"].ToString();

                        SqlDataAdapter jurTaxas_da = new SqlDataAdapter(jurTaxaSaft_cmd);
                        // SqlDataAdapter.Fill opens conn itself when it is closed and restores the
                        // closed state afterwards. A query with no rows adds no InvoiceLine.
                        jurTaxas_da.Fill(jurTaxaSaft_dt);

                        foreach (DataRow jurtaxarow in jurTaxaSaft_dt.Rows)
                        {

                            iteradoc++;

                            //A InvoiceLine de um Documento NÃO pode estar sem a linha de produto.

                            nRoot = XMLDoc.CreateElement("cac", "InvoiceLine", cac);

                            nSub = XMLDoc.CreateElement("cbc", "ID", cbc);
                            nSub.InnerText = iteradoc.ToString();
                            nRoot.AppendChild(nSub);

                            nSub = XMLDoc.CreateElement("cbc", "InvoicedQuantity", cbc);
                            nSub.InnerText = ValorToXML(1, numcasasdec);
                            nSub.SetAttribute("unitCode", "C62");
                            nRoot.AppendChild(nSub);


                            nSub = XMLDoc.CreateElement("cbc", "LineExtensionAmount", cbc);
                            nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());


                            // The line amount is the interest plus the stamp tax, so ValorJuro 50
                            // and ValorIS 2 give 52. The Price below is the interest alone, 50,
                            // with 2 decimals and no BaseQuantity.
                            valor = MainMod.drdouble(jurtaxarow["ValorJuro"]) + MainMod.drdouble(jurtaxarow["ValorIS"]);
                            nSub.InnerText = ValorToXML(valor, numcasasdec);
                            nRoot.AppendChild(nSub);

                            nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                            nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                            nSub2.InnerText = "true";
                            nSub.AppendChild(nSub2);

                            // The stamp tax is a charge with reason code "ST". Its factor is
                            // TaxaIS, its amount ValorIS and its base IncidenciaIS.
                            nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReasonCode", cbc);
                            nSub2.InnerText = "ST";
                            nSub.AppendChild(nSub2);


                            nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                            nSub2.InnerText = string.Format("{0} {1}", jurtaxarow["VerbaCodigo"], jurtaxarow["VerbaDescricao"]);
                            nSub.AppendChild(nSub2);


                            nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);

                            valor = MainMod.drdouble(jurtaxarow["TaxaIS"]);

                            nSub2.InnerText = ValorToXML(valor, numcasasdec);
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                            nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                            nSub2.InnerText = ValorToXML(jurtaxarow["ValorIS"], 2);
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                            nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                            nSub2.InnerText = ValorToXML(jurtaxarow["IncidenciaIS"], 2);
                            nSub.AppendChild(nSub2);

                            nRoot.AppendChild(nSub);


                            nSub = XMLDoc.CreateElement("cac", "Item", cac);

                            int i_taxCode = 0;

                            if (isIlink)
                            {
                                i_taxCode = 196;
                            }
                            else
                            {
                                i_taxCode = 200;
                            }

                            string motiseivaofi = row[string.Format("MotIseIvaOfi{0}", 1)].ToString();
                            string motiseivamen = row[string.Format("MotIseIvaMen{0}", 1)].ToString();



                            nSub2 = XMLDoc.CreateElement("cbc", "Description", cbc);
                            nSub2.InnerText = string.Format("Ref.: {0}", jurtaxarow["NumDocAT"]);
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "Name", cbc);
                            nSub2.InnerText = row["DescricaoProdutoVaziaEmpresa"].ToString();
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cac", "ClassifiedTaxCategory", cac);
                            nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);
                            // The category is ISE only when slot 1 has an exemption code other
                            // than M99. An empty code or M99 gives NA.
                            nSub3.InnerText = (motiseivaofi.Length > 0 && !motiseivaofi.Equals("M99")) ? "ISE" : "NA";
                            nSub2.AppendChild(nSub3);

                            nSub3 = XMLDoc.CreateElement("cbc", "Percent", cbc);
                            valor = MainMod.drdouble(0);
                            nSub3.InnerText = ValorToXML(valor, numcasasdec);
                            nSub2.AppendChild(nSub3);


                            if (!isIlink)
                            {
                                nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                                nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", 1)].ToString();
                                nSub2.AppendChild(nSub3);




                                nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReason", cbc);
                                nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", 1)].ToString();
                                nSub2.AppendChild(nSub3);
                            }



                            nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);
                            nSub4 = XMLDoc.CreateElement("cbc", "ID", cbc);
                            nSub4.SetAttribute("schemeID", "UN/ECE 5153");
                            nSub4.SetAttribute("schemeAgencyID", "6");
                            nSub4.InnerText = "VAT";
                            nSub3.AppendChild(nSub4);

                            nSub2.AppendChild(nSub3);

                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                            nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                            nSub3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                            nSub2.AppendChild(nSub3);
                            nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                            // With no exemption code on slot 1, the properties fall back to M99
                            // and a fixed Portuguese reason text, so both are always filled on
                            // interest lines.
                            nSub3.InnerText = (motiseivaofi.Length > 0) ? motiseivaofi : "M99";
                            nSub2.AppendChild(nSub3);
                            nSub.AppendChild(nSub2);


                            nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                            nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                            nSub3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                            nSub2.AppendChild(nSub3);
                            nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                            nSub3.InnerText = (motiseivaofi.Length > 0) ? motiseivamen : "Não sujeito; não tributado (ou similar)";
                            nSub2.AppendChild(nSub3);
                            nSub.AppendChild(nSub2);

                            nRoot.AppendChild(nSub);


                            //<cac:Price>
                            nSub = XMLDoc.CreateElement("cac", "Price", cac);

                            nSub2 = XMLDoc.CreateElement("cbc", "PriceAmount", cbc);
                            nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                            valor = MainMod.drdouble(jurtaxarow["ValorJuro"]);
                            nSub2.InnerText = ValorToXML(valor, 2);
                            nSub.AppendChild(nSub2);

                            nRoot.AppendChild(nSub);


                            myInvoice.AppendChild(nRoot);

                        }

                    }
                    else
                    {

                        iteradoc++;

                        //A InvoiceLine de um Documento NÃO pode estar sem a linha de produto.

                        nRoot = XMLDoc.CreateElement("cac", "InvoiceLine", cac);

                        nSub = XMLDoc.CreateElement("cbc", "ID", cbc);
                        nSub.InnerText = iteradoc.ToString();
                        nRoot.AppendChild(nSub);

                        nSub = XMLDoc.CreateElement("cbc", "InvoicedQuantity", cbc);
                        nSub.InnerText = ValorToXML(1, numcasasdec);
                        nSub.SetAttribute("unitCode", "C62");
                        nRoot.AppendChild(nSub);


                        nSub = XMLDoc.CreateElement("cbc", "LineExtensionAmount", cbc);
                        nSub.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());

                        // The single summary line carries Total_Valor minus Total_Desconto. A
                        // discount is added only when Total_Desconto is above zero.
                        valor = MainMod.drdouble(row["Total_Valor"]) - MainMod.drdouble(row["Total_Desconto"]);
                        nSub.InnerText = ValorToXML(valor, numcasasdec);
                        nRoot.AppendChild(nSub);

                        if (MainMod.drdouble(row["Total_Desconto"]) > 0)
                        {
                            nSub = XMLDoc.CreateElement("cac", "AllowanceCharge", cac);

                            nSub2 = XMLDoc.CreateElement("cbc", "ChargeIndicator", cbc);
                            nSub2.InnerText = "false";
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "AllowanceChargeReason", cbc);
                            nSub2.InnerText = string.Format("DESCONTO");
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "MultiplierFactorNumeric", cbc);

                            // The discount percentage here is taken over the gross value.
                            // Total_Desconto 10 on Total_Valor 100 gives 10, with a base of 100
                            // and a price of 100 at 4 decimals.
                            valor = (MainMod.drdouble(row["Total_Desconto"]) / MainMod.drdouble(row["Total_Valor"])) * 100;

                            nSub2.InnerText = ValorToXML(valor, numcasasdec);
                            nSub.AppendChild(nSub2);

                            nSub2 = XMLDoc.CreateElement("cbc", "Amount", cbc);
                            nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());


                            nSub2.InnerText = ValorToXML(row["Total_Desconto"], 2);
                            nSub.AppendChild(nSub2);


                            nSub2 = XMLDoc.CreateElement("cbc", "BaseAmount", cbc);
                            nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                            nSub2.InnerText = ValorToXML(row["Total_Valor"], 2);
                            nSub.AppendChild(nSub2);

                            nRoot.AppendChild(nSub);
                        }


                        nSub = XMLDoc.CreateElement("cac", "Item", cac);

                        int i_taxCode = 0;

                        if (isIlink)
                        {
                            i_taxCode = 196;
                        }
                        else
                        {
                            i_taxCode = 200;
                        }


                        nSub2 = XMLDoc.CreateElement("cbc", "Name", cbc);
                        nSub2.InnerText = row["DescricaoProdutoVaziaEmpresa"].ToString();
                        nSub.AppendChild(nSub2);

                        nSub2 = XMLDoc.CreateElement("cac", "ClassifiedTaxCategory", cac);
                        nSub3 = XMLDoc.CreateElement("cbc", "ID", cbc);

                        string motiseivaofi = row[string.Format("MotIseIvaOfi{0}", 1)].ToString();

                        string sujnaosujise = "";

                        if (motiseivaofi.Equals("M99") || motiseivaofi.Length == 0)
                        {
                            sujnaosujise = "NA";
                        }
                        else
                        {
                            sujnaosujise = "ISE";
                        }

                        nSub3.InnerText = sujnaosujise;
                        nSub2.AppendChild(nSub3);


                        nSub3 = XMLDoc.CreateElement("cbc", "Percent", cbc);
                        valor = MainMod.drdouble(0);
                        nSub3.InnerText = ValorToXML(valor, numcasasdec);
                        nSub2.AppendChild(nSub3);



                        if (!isIlink)
                        {
                            nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReasonCode", cbc);
                            nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", 1)].ToString();
                            nSub2.AppendChild(nSub3);



                            nSub3 = XMLDoc.CreateElement("cbc", "TaxExemptionReason", cbc);
                            nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", 1)].ToString();
                            nSub2.AppendChild(nSub3);
                        }



                        nSub3 = XMLDoc.CreateElement("cac", "TaxScheme", cac);

                        nSub4 = XMLDoc.CreateElement("cbc", "ID", cbc);
                        nSub4.SetAttribute("schemeID", "UN/ECE 5153");
                        nSub4.SetAttribute("schemeAgencyID", "6");
                        nSub4.InnerText = "VAT";
                        nSub3.AppendChild(nSub4);


                        nSub2.AppendChild(nSub3);

                        nSub.AppendChild(nSub2);


                        nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                        nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                        nSub3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                        nSub2.AppendChild(nSub3);
                        nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                        // These properties copy slot 1's exemption code and reason as stored,
                        // without the M99 fallback used on interest lines.
                        nSub3.InnerText = row[string.Format("MotIseIvaOfi{0}", 1)].ToString();
                        nSub2.AppendChild(nSub3);
                        nSub.AppendChild(nSub2);


                        nSub2 = XMLDoc.CreateElement("cac", "AdditionalItemProperty", cac);
                        nSub3 = XMLDoc.CreateElement("cbc", "Name", cbc);
                        nSub3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                        nSub2.AppendChild(nSub3);
                        nSub3 = XMLDoc.CreateElement("cbc", "Value", cbc);
                        nSub3.InnerText = row[string.Format("MotIseIvaMen{0}", 1)].ToString();
                        nSub2.AppendChild(nSub3);
                        nSub.AppendChild(nSub2);

                        nRoot.AppendChild(nSub);

                        //<cac:Price>
                        nSub = XMLDoc.CreateElement("cac", "Price", cac);

                        nSub2 = XMLDoc.CreateElement("cbc", "PriceAmount", cbc);
                        nSub2.SetAttribute("currencyID", row["DocumentCurrencyCode"].ToString());
                        valor = MainMod.drdouble(row["Total_Valor"]);
                        nSub2.InnerText = ValorToXML(valor, 4);
                        nSub.AppendChild(nSub2);

                        nRoot.AppendChild(nSub);


                        myInvoice.AppendChild(nRoot);


                    }
                }

            }






            // The root is attached only after every child has been added, making it the document
            // element.
            XMLDoc.AppendChild(myInvoice);




            // LINQ to XML Value joins all descendant text. Every element with no text, including
            // one holding only attributes, is removed along with its subtree. A PostalAddress
            // whose parts are all empty therefore disappears whole. The root itself is never
            // removed.
            XElement xdox = System.Xml.Linq.XElement.Parse(XMLDoc.OuterXml);
            xdox.Descendants().Where(e => string.IsNullOrEmpty(e.Value)).Remove();

            // The pruned tree replaces the document content, and the declaration is added only
            // after this reload.
            XMLDoc.LoadXml(xdox.ToString());

            XmlDeclaration xmldecl;
            xmldecl = XMLDoc.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "UTF-8";
            // The XML declaration with version 1.0 and UTF-8 encoding is placed before the root so
            // that Save writes it first.
            XMLDoc.InsertBefore(xmldecl, XMLDoc.FirstChild);

            // File.Delete does nothing when the file does not exist. If IsFileLocked reports the
            // file in use, an exception naming the path is thrown and the previous file stays
            // untouched.
            if (!IsFileLocked(new FileInfo(xmlfilename)))
            {
                File.Delete(xmlfilename);
                XMLDoc.Save(xmlfilename);
            }
            else
            {
                throw new Exception(string.Format("Ficheiro em uso! {0}. ", xmlfilename));
            }
        }

    }
}
