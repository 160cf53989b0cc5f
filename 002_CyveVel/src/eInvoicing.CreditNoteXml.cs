/*
 * Builds a UBL CreditNote XML document from a DataTable that describes one credit note, then
 * writes it to a file, replacing any file already there. doCreditNote_eSPap reads header columns
 * from the current row and appends header elements in the order that UBL's schema sequence
 * requires. It then adds document-level charges, tax totals and monetary totals, followed by the
 * lines: one per group of rows sharing MP_identifica, or, for CL documents, one per VAT slot or
 * per interest row. The isIlink flag lowers some length limits and leaves out a few elements.
 * Empty elements are pruned before the file is saved, and a locked target file raises an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace CyveVel
{


    public partial class eInvoicing : IeInvoicing
    {

        /// <summary>
        /// Builds and saves one credit note. dt holds the document's rows, lista_filenames is a
        /// semicolon-separated list of files to embed, and xmlfilename is the output path. Each
        /// element is created and appended in document order, so the position of a block in this
        /// method is its position in the XML. Header columns are read from whichever row dr holds
        /// at that moment, including after the line loops have moved dr, so those columns must
        /// carry the same value on every row of dt.
        /// </summary>
        private void doCreditNote_eSPap(DataTable dt, string lista_filenames, string xmlfilename, bool isIlink)
        {
            // Decides which line-building branch runs near the end: grouped product lines for
            // ordinary documents, or VAT-slot, interest or single summary lines for CL documents.
            bool isConsignacao = false;


            XmlDocument xml = new XmlDocument();
            // Runs before any row is read, and takes dt by ref, so every later read, including
            // dt.Rows[0] below, sees whatever table it leaves in dt.
            Martelar_Registos_Saft_TaxCode_NS_NA(ref dt);

            // The default namespace and the cbc and cac prefixes are declared once on the root.
            // Every child below is created with the URI that matches its prefix, so the serialized
            // output needs no further declarations.
            string xmlns = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";
            string xmlns_cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
            string xmlns_cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

            XmlElement fatura = xml.CreateElement("CreditNote");
            fatura.SetAttribute("xmlns", xmlns);
            fatura.SetAttribute("xmlns:cbc", xmlns_cbc);
            fatura.SetAttribute("xmlns:cac", xmlns_cac);

            // childN holds the element N levels below the block being built. The variables are
            // reassigned constantly, so each element has to be appended to its parent before its
            // variable is reused. The DOM holds references, which is why children can still be
            // added to an element after it has been appended.
            XmlElement child, child1, child2, child3, child4, child5;
            // Header values come from the first row. An empty table makes Rows[0] throw before any
            // XML is built.
            System.Data.DataRow dr = dt.Rows[0];
            ValidaCamposObrigatorios(dr);

            // Only the exact module code "CL" switches to the consignment line layout. Any other
            // value, including an empty one, takes the grouped product-line path.
            isConsignacao = (dr["MC_Modulo"].ToString().Equals("CL"));


            // A fixed customization identifier written as the first child. Every generated
            // document declares the same value, regardless of isIlink.
            child = xml.CreateElement("cbc", "CustomizationID", xmlns_cbc);
            child.InnerText = "urn:cen.eu:en16931:2017#compliant#urn:feap.gov.pt:CIUS-PT:2.1.1";
            fatura.AppendChild(child);

            child = xml.CreateElement("cbc", "ID", xmlns_cbc);
            child.InnerText = dr["ID"].ToString();
            fatura.AppendChild(child);

            child = xml.CreateElement("cbc", "IssueDate", xmlns_cbc);
            child.InnerText = dr["Issue_Date"].ToString();
            fatura.AppendChild(child);


            // The same TipoMovClassifica column is tested again in the payment section, where "FS"
            // or "FR" documents without a TipoPaga block get a PaymentMeans taken from
            // PagaComo_ClassificaSaft.
            child = xml.CreateElement("cbc", "CreditNoteTypeCode", xmlns_cbc);
            child.InnerText = dr["TipoMovClassifica"].ToString();
            fatura.AppendChild(child);

            // Foreign-currency documents carry two extra notes: the source currency code, and the
            // exchange rate. A document whose ISO4217 column holds "EUR" gets neither note.
            if (dr["ISO4217"].ToString() != "EUR")
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                // Only the first three characters of ISO4217 are used. The column must hold at
                // least three characters, or Substring throws.
                child.InnerText = "#SOURCECURRENCYCODE#" + dr["ISO4217"].ToString().Substring(0, 3) + "#";
                fatura.AppendChild(child);

                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                // When FormulaCalcCambioB is 0 the stored rate is inverted before writing. For
                // example, ValCambio 0.8 gives 1 / 0.8 = 1.25, which is passed to ValorToXML with
                // 4 places. Any other formula value writes ValCambio as stored.
                if (MainMod.drint(dr["FormulaCalcCambioB"]) == 0)
                {
                    child.InnerText = "#CALCULATIONRATE#" + ValorToXML(1 / MainMod.drdouble(dr["ValCambio"]), 4) + "#";
                }
                else
                {
                    child.InnerText = "#CALCULATIONRATE#" + ValorToXML(dr["ValCambio"], 4) + "#";
                }
                fatura.AppendChild(child);
            }

            // Free-text observations become one Note. Carriage returns and line feeds are each
            // replaced by a space, so "a\r\nb" becomes "a  b" with two spaces. The limit handed to
            // StringExt.Max is 400 for iLink output and 500 otherwise.
            if (!isVazio(dr["Observa"]))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                int linhasfixas;
                if (isIlink) { linhasfixas = 400; }
                else { linhasfixas = 500; };

                child.InnerText = StringExt.Max(String.Format("{0}", dr["Observa"].ToString().Replace("\n", " ").Replace("\r", " ")), linhasfixas);
                fatura.AppendChild(child);
            }
            // The fixed credit-note text follows the same rules as the observations note: line
            // breaks become spaces, and the limit is 400 for iLink and 500 otherwise. It is
            // written as a separate Note placed after the observations.
            if (!isVazio(dr["ObsFixaNC"]))
            {
                int linhasfixas;
                if (isIlink) { linhasfixas = 400; }
                else { linhasfixas = 500; };
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = StringExt.Max(String.Format("{0}", dr["ObsFixaNC"].ToString().Replace("\r", " ").Replace("\n", " ")), linhasfixas);
                fatura.AppendChild(child);
            }
            // The billing period is wrapped in the "#DESCRIPTION@INVOICEPERIOD#...#" marker form
            // that the other tagged notes use.
            if (!isVazio(dr["PeriodoFactura"]))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#DESCRIPTION@INVOICEPERIOD#" + dr["PeriodoFactura"] + "#";
                fatura.AppendChild(child);
            }

            // CertNumber is called twice on the same column: once to test for emptiness and once
            // for the text. The note is skipped when the first call yields an empty value.
            if (!isVazio(CertNumber(dr["NotaCertificacao"])))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#NUMBER@ATCERTIFIEDPROGRAM#" + CertNumber(dr["NotaCertificacao"]) + "#";
                fatura.AppendChild(child);
            }

            // The hash note carries the first four characters of NotaCertificacao (fewer when it
            // is shorter); an empty value writes no note.
            if (!isVazio(dr["NotaCertificacao"].ToString().Substring(0, Math.Min(4, dr["NotaCertificacao"].ToString().Length))))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#HASHCODE@ATCERTIFIEDPROGRAM#" + dr["NotaCertificacao"].ToString().Substring(0, Math.Min(4, dr["NotaCertificacao"].ToString().Length)) + "#";
                fatura.AppendChild(child);
            }
            // The full NotaCertificacao text goes into its own description note, after the number
            // note and the four-character hash note built from the same column.
            if (!isVazio(dr["NotaCertificacao"]))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#DESCRIPTION@ATCERTIFIEDPROGRAM#" + dr["NotaCertificacao"].ToString() + "#";
                fatura.AppendChild(child);
            }

            // A non-empty TipoRetencao produces three notes that share the WITHHOLDINGTAX-001 key:
            // a description, the ValorIRS amount, and a fixed "IRF" type. The ValorIRS column is
            // also added back when PayableAmount is computed further down.
            if (!isVazio(dr["TipoRetencao"]))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#WITHHOLDINGTAXDESCRIPTION@WITHHOLDINGTAX-001#" + String.Format("Retenção na fonte de {0}", dr["TipoRetencao"]) + "#";
                fatura.AppendChild(child);

                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#WITHHOLDINGTAXAMOUNT@WITHHOLDINGTAX-001#" + ValorToXML(dr["ValorIRS"], numcasasdec) + "#";
                fatura.AppendChild(child);

                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = String.Format("#WITHHOLDINGTAXTYPE@WITHHOLDINGTAX-001#IRF#");
                fatura.AppendChild(child);
            }

            // The allocation and requisition references are written as tagged additional-property
            // notes, each only when its column is not empty.
            if (!isVazio(dr["AllocationProposalReference"]))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#ADDITIONALPROPERTY#CABIMENTO#" + dr["AllocationProposalReference"] + "#";
                fatura.AppendChild(child);
            }

            if (!isVazio(dr["RequisitionReference"]))
            {
                child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                child.InnerText = "#ADDITIONALPROPERTY#REQUISIÇÃO#" + dr["RequisitionReference"] + "#";
                fatura.AppendChild(child);
            }

            // Each of the four free additional properties needs both its description and its
            // value. If either one is empty, that pair is skipped and the other pairs are
            // unaffected.
            if (!isVazio(dr["InfoAdicional_Descricao1"]))
            {
                if (!isVazio(dr["InfoAdicional_Valor1"]))
                {
                    child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                    child.InnerText = "#ADDITIONALPROPERTY#" + dr["InfoAdicional_Descricao1"].ToString() + "#" + dr["InfoAdicional_Valor1"] + "#";
                    fatura.AppendChild(child);
                }
            }
            if (!isVazio(dr["InfoAdicional_Descricao2"]))
            {
                if (!isVazio(dr["InfoAdicional_Valor2"]))
                {
                    child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                    child.InnerText = "#ADDITIONALPROPERTY#" + dr["InfoAdicional_Descricao2"].ToString() + "#" + dr["InfoAdicional_Valor2"] + "#";
                    fatura.AppendChild(child);
                }
            }
            if (!isVazio(dr["InfoAdicional_Descricao3"]))
            {
                if (!isVazio(dr["InfoAdicional_Valor3"]))
                {
                    child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                    child.InnerText = "#ADDITIONALPROPERTY#" + dr["InfoAdicional_Descricao3"].ToString() + "#" + dr["InfoAdicional_Valor3"] + "#";
                    fatura.AppendChild(child);
                }
            }
            if (!isVazio(dr["InfoAdicional_Descricao4"]))
            {
                if (!isVazio(dr["InfoAdicional_Valor4"]))
                {
                    child = xml.CreateElement("cbc", "Note", xmlns_cbc);
                    child.InnerText = "#ADDITIONALPROPERTY#" + dr["InfoAdicional_Descricao4"].ToString() + "#" + dr["InfoAdicional_Valor4"] + "#";
                    fatura.AppendChild(child);
                }
            }
            // The customer-number note is always written. Because its marker text is never empty,
            // the final pruning of empty elements keeps it even when CodigoCliente is empty.
            child = xml.CreateElement("cbc", "Note", xmlns_cbc);
            child.InnerText = "#ADDITIONALPROPERTY#NUM CLIENTE#" + dr["CodigoCliente"] + "#";
            fatura.AppendChild(child);



            child = xml.CreateElement("cbc", "DocumentCurrencyCode", xmlns_cbc);
            child.InnerText = dr["DocumentCurrencyCode"].ToString();
            fatura.AppendChild(child);



            // The tax currency repeats the document currency column, so both elements always carry
            // the same code.
            child = xml.CreateElement("cbc", "TaxCurrencyCode", xmlns_cbc);
            child.InnerText = dr["DocumentCurrencyCode"].ToString();
            fatura.AppendChild(child);

            if (!isVazio(dr["CommitmentReference"]))
            {
                child = xml.CreateElement("cbc", "AccountingCost", xmlns_cbc);
                child.InnerText = dr["CommitmentReference"].ToString();
                fatura.AppendChild(child);
            }

            if (!isVazio(dr["CodigoComprador"]))
            {
                child = xml.CreateElement("cbc", "BuyerReference", xmlns_cbc);
                child.InnerText = dr["CodigoComprador"].ToString();
                fatura.AppendChild(child);
            }


            // An order reference is capped at 20 characters through StringExt.Max. A sales order
            // ID is written only inside an existing OrderReference, so Ref_OrdemVenda alone
            // produces nothing.
            if (dr["OrderReference"].ToString().Length > 0)
            {
                child = xml.CreateElement("cac", "OrderReference", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child1.InnerText = StringExt.Max(dr["OrderReference"].ToString(), 20);
                child.AppendChild(child1);
                if (dr["Ref_OrdemVenda"].ToString().Length > 0)
                {
                    child1 = xml.CreateElement("cbc", "SalesOrderID", xmlns_cbc);
                    child1.InnerText = dr["Ref_OrdemVenda"].ToString();
                    child.AppendChild(child1);
                }
                fatura.AppendChild(child);
            }

            String InvoiceDocumentReference = dr["InvoiceDocumentReference"].ToString();

            // Several invoice references can share one column, separated by semicolons. For
            // example, "FT 1; FT 2" yields two BillingReference elements with IDs "FT 1" and "FT
            // 2", each trimmed and capped at 20.
            string[] listaInvoiceDocumentReference = InvoiceDocumentReference.Split(new String[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string invoiceReference in listaInvoiceDocumentReference)
            {
                // RemoveEmptyEntries drops only zero-length pieces. A whitespace-only piece such
                // as " " between two semicolons survives the split and is filtered out here by the
                // trimmed length test.
                if (invoiceReference.Trim().Length > 0)
                {
                    child = xml.CreateElement("cac", "BillingReference", xmlns_cac);
                    child1 = xml.CreateElement("cac", "InvoiceDocumentReference", xmlns_cac);
                    child2 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                    child2.InnerText = StringExt.Max(invoiceReference.Trim(), 20);
                    child1.AppendChild(child2);
                    child.AppendChild(child1);
                    fatura.AppendChild(child);
                }
            }

            // Dispatch, receipt and contract references each become a single-ID reference element,
            // and only when their column is not empty. Of the three, only the contract ID is
            // capped at 20 characters.
            if (dr["RefAvisoEnvio"].ToString().Length > 0)
            {
                child = xml.CreateElement("cac", "DespatchDocumentReference", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child1.InnerText = dr["RefAvisoEnvio"].ToString();
                child.AppendChild(child1);
                fatura.AppendChild(child);
            }

            if (dr["NumAvisoRecRef"].ToString().Length > 0)
            {
                child = xml.CreateElement("cac", "ReceiptDocumentReference", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child1.InnerText = dr["NumAvisoRecRef"].ToString();
                child.AppendChild(child1);
                fatura.AppendChild(child);
            }

            if (dr["ContractDocumentReference"].ToString().Length > 0)
            {
                child = xml.CreateElement("cac", "ContractDocumentReference", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child1.InnerText = StringExt.Max(dr["ContractDocumentReference"].ToString(), 20);
                child.AppendChild(child1);
                fatura.AppendChild(child);
            }

            // A QR code is embedded only when the QRCODE column has text. Its ID is ATCUD when
            // present, and otherwise "0-" followed by the document number, so Numero 15 gives
            // "0-15".
            if (dr["QRCODE"].ToString().Length > 0)
            {
                child = xml.CreateElement("cac", "AdditionalDocumentReference", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child1.SetAttribute("schemeID", "ANG");
                if (dr["ATCUD"].ToString().Length > 0)
                {
                    child1.InnerText = dr["ATCUD"].ToString();
                }
                else
                {
                    child1.InnerText = String.Format("0-{0}", dr["Numero"]);
                }
                child.AppendChild(child1);

                child1 = xml.CreateElement("cbc", "DocumentDescription", xmlns_cbc);
                child1.InnerText = "QR_CODE";
                child.AppendChild(child1);

                child1 = xml.CreateElement("cac", "Attachment", xmlns_cac);
                child2 = xml.CreateElement("cbc", "EmbeddedDocumentBinaryObject", xmlns_cbc);
                child2.SetAttribute("mimeCode", "text/plain");
                child2.SetAttribute("filename", "$%()*");
                // The QR text is converted to bytes with Encoding.Default before Base64, so the
                // bytes depend on the runtime's default encoding. That is the ANSI code page on
                // .NET Framework and UTF-8 on .NET Core.
                byte[] bytes3 = System.Text.Encoding.Default.GetBytes(dr["QRCODE"].ToString());
                child2.InnerText = System.Convert.ToBase64String(bytes3);
                child1.AppendChild(child2);
                child.AppendChild(child1);

                fatura.AppendChild(child);
            }

            // Each file in lista_filenames becomes an AdditionalDocumentReference numbered from 1
            // in list order, with empty entries dropped. For "a.pdf;b.pdf", ID 1 is marked as the
            // credit-note representation and ID 2 as an ordinary attachment.
            string[] lista_ficheirosanexos = lista_filenames.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            int contaficheiros = 1;
            foreach (string s in lista_ficheirosanexos)
            {
                child = xml.CreateElement("cac", "AdditionalDocumentReference", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child1.InnerText = contaficheiros.ToString();
                child.AppendChild(child1);

                child1 = xml.CreateElement("cbc", "DocumentTypeCode", xmlns_cbc);
                child1.InnerText = "130";
                child.AppendChild(child1);

                child1 = xml.CreateElement("cbc", "DocumentDescription", xmlns_cbc);
                // Only the first file in the list is labelled as the document's representation.
                // This means the order of lista_filenames decides which file plays that role.
                if (contaficheiros == 1)
                {
                    child1.InnerText = "CREDITNOTE_REPRESENTATION";
                }
                else
                {
                    child1.InnerText = "ATTACHMENT";
                }

                child.AppendChild(child1);



                child1 = xml.CreateElement("cac", "Attachment", xmlns_cac);
                child2 = xml.CreateElement("cbc", "EmbeddedDocumentBinaryObject", xmlns_cbc);

                // Every attachment is declared as application/pdf whatever its actual content. The
                // stored file name is the path's final component passed through
                // EstrangulaFilenames, and the content comes from MainMod.File2Base64 reading the
                // full path.
                child2.SetAttribute("mimeCode", "application/pdf");
                child2.SetAttribute("filename", EstrangulaFilenames(System.IO.Path.GetFileName(s)));
                child2.InnerText = MainMod.File2Base64(s);
                child1.AppendChild(child2);
                child.AppendChild(child1);

                fatura.AppendChild(child);
                contaficheiros++;
            }

            // A framework agreement reference is capped at 20 characters, the same as the order
            // and contract references.
            if (dr["FrameworkAgreementReference"].ToString().Length > 0)
            {
                child = xml.CreateElement("cac", "OriginatorDocumentReference", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child1.InnerText = StringExt.Max(dr["FrameworkAgreementReference"].ToString(), 20);
                child.AppendChild(child1);
                fatura.AppendChild(child);
            }



            // The supplier party is always written, with name, postal address, VAT scheme, legal
            // entity and, when available, a contact. Its CityName element is filled from the
            // AccountingSupplierParty_Region column.
            child = xml.CreateElement("cac", "AccountingSupplierParty", xmlns_cac);

            child1 = xml.CreateElement("cac", "Party", xmlns_cac);
            child2 = xml.CreateElement("cac", "PartyName", xmlns_cac);
            child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
            child3.InnerText = dr["AccountingSupplierParty_DesignaComercialEmpresa"].ToString();
            child2.AppendChild(child3);
            child1.AppendChild(child2);

            child2 = xml.CreateElement("cac", "PostalAddress", xmlns_cac);
            child3 = xml.CreateElement("cbc", "StreetName", xmlns_cbc);
            child3.InnerText = dr["AccountingSupplierParty_StreetName"].ToString();
            child2.AppendChild(child3);

            child3 = xml.CreateElement("cbc", "CityName", xmlns_cbc);
            child3.InnerText = dr["AccountingSupplierParty_Region"].ToString();
            child2.AppendChild(child3);

            child3 = xml.CreateElement("cbc", "PostalZone", xmlns_cbc);
            child3.InnerText = dr["AccountingSupplierParty_PostalZone"].ToString();
            child2.AppendChild(child3);

            child3 = xml.CreateElement("cac", "Country", xmlns_cac);
            child4 = xml.CreateElement("cbc", "IdentificationCode", xmlns_cbc);
            child4.InnerText = dr["AccountingSupplierParty_Country"].ToString();
            child3.AppendChild(child4);
            child2.AppendChild(child3);

            child1.AppendChild(child2);

            child2 = xml.CreateElement("cac", "PartyTaxScheme", xmlns_cac);
            child3 = xml.CreateElement("cbc", "CompanyID", xmlns_cbc);
            // The VAT company ID joins the country code and the identifier with no separator. For
            // example, country "PT" and ID "123" give "PT123".
            child3.InnerText = String.Format("{0}{1}", dr["AccountingSupplierParty_Country"], dr["AccountingSupplierParty_ID"]);
            child2.AppendChild(child3);

            child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
            child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
            child4.SetAttribute("schemeID", "UN/ECE 5153");
            child4.SetAttribute("schemeAgencyID", "6");
            child4.InnerText = "VAT";
            child3.AppendChild(child4);
            child2.AppendChild(child3);

            child1.AppendChild(child2);

            child2 = xml.CreateElement("cac", "PartyLegalEntity", xmlns_cac);
            child3 = xml.CreateElement("cbc", "RegistrationName", xmlns_cbc);
            child3.InnerText = dr["AccountingSupplierParty_Name"].ToString();
            child2.AppendChild(child3);

            // The commercial registration is trimmed before its length is tested. A value of only
            // spaces therefore adds no CompanyID with schemeID "0001".
            string RegComercial = dr["RegistoComercial"].ToString().Trim();
            if (RegComercial.Length > 0)
            {
                child3 = xml.CreateElement("cbc", "CompanyID", xmlns_cbc);
                child3.SetAttribute("schemeID", "0001");
                child3.InnerText = RegComercial;
                child2.AppendChild(child3);
            }

            child3 = xml.CreateElement("cbc", "CompanyLegalForm", xmlns_cbc);
            // The legal-form text is the share capital value from ValorToXML followed by " EUR",
            // whatever the document currency.
            child3.InnerText = String.Format("{0} EUR", ValorToXML(dr["AccountingSupplierParty_CapitalSocial"], numcasasdec));
            child2.AppendChild(child3);
            child1.AppendChild(child2);

            // The supplier Contact element ends up attached to the party only when at least one of
            // telephone or e-mail is present. Without either, it never reaches the document.
            child2 = xml.CreateElement("cac", "Contact", xmlns_cac);
            bool bContacto = false;

            if (dr["AccountingSupplierParty_Telefone"].ToString().Length > 0)
            {
                child3 = xml.CreateElement("cbc", "Telephone", xmlns_cbc);
                child3.InnerText = dr["AccountingSupplierParty_Telefone"].ToString();
                child2.AppendChild(child3);
                bContacto = true;
            }

            if (bContacto) child1.AppendChild(child2);

            if (dr["AccountingSupplierParty_EmailEmpresa"].ToString().Length > 0)
            {
                child3 = xml.CreateElement("cbc", "ElectronicMail", xmlns_cbc);
                child3.InnerText = dr["AccountingSupplierParty_EmailEmpresa"].ToString();
                child2.AppendChild(child3);
                bContacto = true;
            }

            if (bContacto) child1.AppendChild(child2);

            child.AppendChild(child1);

            fatura.AppendChild(child);


            child = xml.CreateElement("cac", "AccountingCustomerParty", xmlns_cac);
            child1 = xml.CreateElement("cac", "Party", xmlns_cac);

            // The customer e-mail serves as an EndpointID with scheme EMAIL, capped at 50
            // characters. The same e-mail also appears, uncapped, as ElectronicMail in the
            // customer contact further down.
            if (dr["AccountingCustomerParty_Email"].ToString().Length > 0)
            {
                child3 = xml.CreateElement("cbc", "EndpointID", xmlns_cbc);
                child3.InnerText = StringExt.Max(String.Format("{0}", dr["AccountingCustomerParty_Email"]), 50);
                child3.SetAttribute("schemeID", "EMAIL");
                child1.AppendChild(child3);
            }




            child2 = xml.CreateElement("cac", "PartyName", xmlns_cac);
            child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
            child3.InnerText = dr["AccountingCustomerParty_Name"].ToString();
            child2.AppendChild(child3);

            child1.AppendChild(child2);

            child2 = xml.CreateElement("cac", "PostalAddress", xmlns_cac);
            child3 = xml.CreateElement("cbc", "StreetName", xmlns_cbc);
            child3.InnerText = dr["AccountingCustomerParty_StreetName"].ToString();
            // The customer street and postal zone are created in every case but appended only when
            // their columns have text.
            if (dr["AccountingCustomerParty_StreetName"].ToString().Length > 0)
            {
                child2.AppendChild(child3);
            }

            child3 = xml.CreateElement("cbc", "PostalZone", xmlns_cbc);
            child3.InnerText = dr["AccountingCustomerParty_PostalZone"].ToString();
            if (dr["AccountingCustomerParty_PostalZone"].ToString().Length > 0)
            {
                child2.AppendChild(child3);
            }

            // For iLink output the customer Region element is left out completely. Otherwise it is
            // always added, and an empty one is later removed by the pruning step.
            if (!isIlink)
            {
                child3 = xml.CreateElement("cbc", "Region", xmlns_cbc);
                child3.InnerText = dr["AccountingCustomerParty_Region"].ToString();
                child2.AppendChild(child3);
            }

            child3 = xml.CreateElement("cac", "Country", xmlns_cac);
            child4 = xml.CreateElement("cbc", "IdentificationCode", xmlns_cbc);
            child4.InnerText = dr["AccountingCustomerParty_Country"].ToString();
            child3.AppendChild(child4);
            child2.AppendChild(child3);

            child1.AppendChild(child2);

            child2 = xml.CreateElement("cac", "PartyTaxScheme", xmlns_cac);
            child3 = xml.CreateElement("cbc", "CompanyID", xmlns_cbc);
            // The customer VAT ID is built the same way as the supplier's, country plus
            // identifier, and is repeated as the legal entity CompanyID below.
            child3.InnerText = String.Format("{0}{1}", dr["AccountingCustomerParty_Country"], dr["AccountingCustomerParty_ID"]);
            child2.AppendChild(child3);

            child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
            child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
            child4.SetAttribute("schemeID", "UN/ECE 5153");
            child4.SetAttribute("schemeAgencyID", "6");
            child4.InnerText = "VAT";
            child3.AppendChild(child4);
            child2.AppendChild(child3);

            child1.AppendChild(child2);

            child2 = xml.CreateElement("cac", "PartyLegalEntity", xmlns_cac);
            child3 = xml.CreateElement("cbc", "RegistrationName", xmlns_cbc);
            child3.InnerText = dr["AccountingCustomerParty_Name"].ToString();
            child4 = xml.CreateElement("cbc", "CompanyID", xmlns_cbc);
            child4.InnerText = String.Format("{0}{1}", dr["AccountingCustomerParty_Country"], dr["AccountingCustomerParty_ID"]);
            child2.AppendChild(child3);
            child2.AppendChild(child4);
            child1.AppendChild(child2);

            // Contact name, telephone and e-mail are each optional. bContacto records whether any
            // of them was added, and the Contact element is attached only in that case.
            child2 = xml.CreateElement("cac", "Contact", xmlns_cac);
            bContacto = false;
            if (dr["AccountingCustomerParty_Contacto"].ToString().Length > 0)
            {
                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                child3.InnerText = dr["AccountingCustomerParty_Contacto"].ToString();
                child2.AppendChild(child3);
                bContacto = true;
            }

            if (dr["AccountingCustomerParty_Telefone"].ToString().Length > 0)
            {
                child3 = xml.CreateElement("cbc", "Telephone", xmlns_cbc);
                child3.InnerText = dr["AccountingCustomerParty_Telefone"].ToString();
                child2.AppendChild(child3);
                bContacto = true;
            }

            if (dr["AccountingCustomerParty_Email"].ToString().Length > 0)
            {
                child3 = xml.CreateElement("cbc", "ElectronicMail", xmlns_cbc);
                child3.InnerText = dr["AccountingCustomerParty_Email"].ToString();
                child2.AppendChild(child3);
                bContacto = true;
            }

            if (bContacto) child1.AppendChild(child2);

            child.AppendChild(child1);

            fatura.AppendChild(child);

            // The payee party is assembled piece by piece: identification, name and registration
            // are each attached only when their source column is not empty. The party reaches the
            // document only if at least one of them was attached, which bRecebe tracks.
            bool bRecebe = false;
            child = xml.CreateElement("cac", "PayeeParty", xmlns_cac);
            child1 = xml.CreateElement("cac", "PartyIdentification", xmlns_cac);
            child2 = xml.CreateElement("cbc", "ID", xmlns_cbc);
            child2.SetAttribute("schemeID", "0001");
            child2.InnerText = StringExt.Max(dr["Recebe_Id"].ToString(), 50);
            child1.AppendChild(child2);
            if (dr["Recebe_Id"].ToString().Length > 0)
            {
                bRecebe = true;
                child.AppendChild(child1);
            }
            child1 = xml.CreateElement("cac", "PartyName", xmlns_cac);
            child2 = xml.CreateElement("cbc", "Name", xmlns_cbc);
            child2.InnerText = dr["Recebe_Nome"].ToString();
            child1.AppendChild(child2);
            if (dr["Recebe_Nome"].ToString().Length > 0)
            {
                bRecebe = true;
                child.AppendChild(child1);
            }
            child1 = xml.CreateElement("cac", "PartyLegalEntity", xmlns_cac);
            child2 = xml.CreateElement("cbc", "CompanyID", xmlns_cbc);
            // The registration value is capped at 49 characters for iLink output and at 50
            // otherwise.
            if (isIlink) { child2.InnerText = StringExt.Max(dr["Recebe_RegConserv"].ToString(), 49); }
            else { child2.InnerText = StringExt.Max(dr["Recebe_RegConserv"].ToString(), 50); };
            child1.AppendChild(child2);

            if (dr["Recebe_RegConserv"].ToString().Length > 0)
            {
                bRecebe = true;
                child.AppendChild(child1);
            }

            if (bRecebe)
            {
                fatura.AppendChild(child);
            }




            // The tax representative follows the same pattern as the payee: its name, address
            // block and tax scheme are optional. The party is appended only when one of
            // bRepLegFor, bMorada or bSchemeTax is set.
            bool bRepLegFor = false;
            child = xml.CreateElement("cac", "TaxRepresentativeParty", xmlns_cac);
            child1 = xml.CreateElement("cac", "PartyName", xmlns_cac);
            child2 = xml.CreateElement("cbc", "Name", xmlns_cbc);
            child2.InnerText = dr["RepLegFor_Nome"].ToString();
            child1.AppendChild(child2);
            if (dr["RepLegFor_Nome"].ToString().Length > 0)
            {
                bRepLegFor = true;
                child.AppendChild(child1);
            }

            // bMorada turns true as soon as any address field, country included, has text. The
            // PostalAddress element is attached only in that case.
            bool bMorada = false;

            child1 = xml.CreateElement("cac", "PostalAddress", xmlns_cac);
            child2 = xml.CreateElement("cbc", "StreetName", xmlns_cbc);
            child2.InnerText = dr["RepLegFor_Morada1"].ToString();
            if (dr["RepLegFor_Morada1"].ToString().Length > 0)
            {
                bMorada = true;
                child1.AppendChild(child2);
            }

            child2 = xml.CreateElement("cbc", "AdditionalStreetName", xmlns_cbc);
            child2.InnerText = dr["RepLegFor_Morada2"].ToString();
            if (dr["RepLegFor_Morada2"].ToString().Length > 0)
            {
                bMorada = true;
                child1.AppendChild(child2);
            }

            child2 = xml.CreateElement("cbc", "CityName", xmlns_cbc);
            child2.InnerText = dr["RepLegFor_Morada3"].ToString();
            if (dr["RepLegFor_Morada3"].ToString().Length > 0)
            {
                bMorada = true;
                child1.AppendChild(child2);
            }

            child2 = xml.CreateElement("cbc", "PostalZone", xmlns_cbc);
            child2.InnerText = dr["RepLegFor_CodPost"].ToString();
            if (dr["RepLegFor_CodPost"].ToString().Length > 0)
            {
                bMorada = true;
                child1.AppendChild(child2);
            }

            child2 = xml.CreateElement("cbc", "CountrySubentity", xmlns_cbc);
            child2.InnerText = dr["RepLegFor_Distrito"].ToString();
            if (dr["RepLegFor_Distrito"].ToString().Length > 0)
            {
                bMorada = true;
                child1.AppendChild(child2);
            }

            child2 = xml.CreateElement("cac", "Country", xmlns_cac);
            child3 = xml.CreateElement("cbc", "IdentificationCode", xmlns_cbc);
            child3.InnerText = dr["RepLegFor_Pais"].ToString();
            child2.AppendChild(child3);
            if (dr["RepLegFor_Pais"].ToString().Length > 0)
            {
                bMorada = true;
                child1.AppendChild(child2);
            }

            if (bMorada)
            {
                child.AppendChild(child1);
            }

            // The tax scheme element is always built, but the PartyTaxScheme holding it is
            // attached only when RepLegFor_Contrib is not empty.
            bool bSchemeTax = false;

            child1 = xml.CreateElement("cac", "PartyTaxScheme", xmlns_cac);
            child2 = xml.CreateElement("cbc", "CompanyID", xmlns_cbc);
            child2.InnerText = dr["RepLegFor_Contrib"].ToString();
            if (dr["RepLegFor_Contrib"].ToString().Length > 0)
            {
                bSchemeTax = true;
                child1.AppendChild(child2);
            }

            child2 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
            child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
            child3.InnerText = "VAT";
            child2.AppendChild(child3);
            child1.AppendChild(child2);
            if (bSchemeTax)
            {
                child.AppendChild(child1);
            }

            if (bRepLegFor || bMorada || bSchemeTax)
            {
                fatura.AppendChild(child);
            }



            // A Delivery block is always written, because every document gets an
            // ActualDeliveryDate.
            child = xml.CreateElement("cac", "Delivery", xmlns_cac);

            // The delivery date is chosen by fallback: the actual delivery date, then the
            // estimated period end, then its start, then the issue date. With only
            // EstimatedDeliveryPeriod_StartDate filled, that start date becomes
            // ActualDeliveryDate.
            if (dr["ActualDeliveryDate"].ToString().Length > 0)
            {
                child1 = xml.CreateElement("cbc", "ActualDeliveryDate", xmlns_cbc);
                child1.InnerText = dr["ActualDeliveryDate"].ToString();
                child.AppendChild(child1);
            }
            else if (dr["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
            {

                child1 = xml.CreateElement("cbc", "ActualDeliveryDate", xmlns_cbc);
                child1.InnerText = dr["EstimatedDeliveryPeriod_EndDate"].ToString();
                child.AppendChild(child1);
            }
            else if (dr["EstimatedDeliveryPeriod_StartDate"].ToString().Length > 0)
            {
                child1 = xml.CreateElement("cbc", "ActualDeliveryDate", xmlns_cbc);
                child1.InnerText = dr["EstimatedDeliveryPeriod_StartDate"].ToString();
                child.AppendChild(child1);
            }
            else
            {
                child1 = xml.CreateElement("cbc", "ActualDeliveryDate", xmlns_cbc);
                child1.InnerText = dr["Issue_Date"].ToString();
                child.AppendChild(child1);
            }

            // Seconds are appended to the stored time, so "14:30" is written as "14:30:00". The
            // same conversion is applied to EstimatedDeliveryPeriod_EndTime below.
            if (dr["ActualDeliveryTime"].ToString().Length > 0)
            {
                child1 = xml.CreateElement("cbc", "ActualDeliveryTime", xmlns_cbc);
                child1.InnerText = String.Format("{0}:00", dr["ActualDeliveryTime"]);
                child.AppendChild(child1);
            }

            // The same delivery address columns fill both DeliveryAddress and
            // DeliveryLocation/Address. District is added to both only when the output is not
            // iLink.
            child1 = xml.CreateElement("cac", "DeliveryAddress", xmlns_cac);
            child2 = xml.CreateElement("cbc", "StreetName", xmlns_cbc);
            child2.InnerText = dr["DeliveryAddress_StreetName"].ToString();
            child1.AppendChild(child2);
            child2 = xml.CreateElement("cbc", "CityName", xmlns_cbc);
            child2.InnerText = dr["DeliveryAddress_CityName"].ToString();
            child1.AppendChild(child2);
            child2 = xml.CreateElement("cbc", "PostalZone", xmlns_cbc);
            child2.InnerText = dr["DeliveryAddress_PostalZone"].ToString();
            child1.AppendChild(child2);

            if (!isIlink)
            {
                child2 = xml.CreateElement("cbc", "District", xmlns_cbc);
                child2.InnerText = dr["DeliveryAddress_District"].ToString();
                child1.AppendChild(child2);
            }

            child2 = xml.CreateElement("cac", "Country", xmlns_cac);
            child3 = xml.CreateElement("cbc", "IdentificationCode", xmlns_cbc);
            child3.InnerText = dr["DeliveryAddress_CountryCode"].ToString();
            child2.AppendChild(child3);
            child1.AppendChild(child2);
            child.AppendChild(child1);

            child1 = xml.CreateElement("cac", "DeliveryLocation", xmlns_cac);
            child2 = xml.CreateElement("cac", "Address", xmlns_cac);
            child3 = xml.CreateElement("cbc", "StreetName", xmlns_cbc);
            child3.InnerText = dr["DeliveryAddress_StreetName"].ToString();
            child2.AppendChild(child3);
            child3 = xml.CreateElement("cbc", "CityName", xmlns_cbc);
            child3.InnerText = dr["DeliveryAddress_CityName"].ToString();
            child2.AppendChild(child3);
            child3 = xml.CreateElement("cbc", "PostalZone", xmlns_cbc);
            child3.InnerText = dr["DeliveryAddress_PostalZone"].ToString();
            child2.AppendChild(child3);

            if (!isIlink)
            {
                child3 = xml.CreateElement("cbc", "District", xmlns_cbc);
                child3.InnerText = dr["DeliveryAddress_District"].ToString();
                child2.AppendChild(child3);
            }

            child3 = xml.CreateElement("cac", "Country", xmlns_cac);
            child4 = xml.CreateElement("cbc", "IdentificationCode", xmlns_cbc);
            child4.InnerText = dr["DeliveryAddress_CountryCode"].ToString();
            child3.AppendChild(child4);
            child2.AppendChild(child3);
            child1.AppendChild(child2);
            child.AppendChild(child1);

            // An estimated period is written only when it has an end date. The end time is
            // optional within it.
            if (dr["EstimatedDeliveryPeriod_EndDate"].ToString().Length > 0)
            {
                child1 = xml.CreateElement("cac", "EstimatedDeliveryPeriod", xmlns_cac);
                child2 = xml.CreateElement("cbc", "EndDate", xmlns_cbc);
                child2.InnerText = dr["EstimatedDeliveryPeriod_EndDate"].ToString();
                child1.AppendChild(child2);
                if (dr["EstimatedDeliveryPeriod_EndTime"].ToString().Length > 0)
                {
                    child2 = xml.CreateElement("cbc", "EndTime", xmlns_cbc);
                    child2.InnerText = String.Format("{0}:00", dr["EstimatedDeliveryPeriod_EndTime"]);
                    child1.AppendChild(child2);
                }

                child.AppendChild(child1);
            }

            // The delivery party is named with the supplier's trade name, the same column used for
            // the supplier PartyName.
            if (dr["AccountingSupplierParty_DesignaComercialEmpresa"].ToString().Length > 0)
            {
                child1 = xml.CreateElement("cac", "DeliveryParty", xmlns_cac);
                child2 = xml.CreateElement("cac", "PartyName", xmlns_cac);
                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                child3.InnerText = dr["AccountingSupplierParty_DesignaComercialEmpresa"].ToString();
                child2.AppendChild(child3);
                child1.AppendChild(child2);
                child.AppendChild(child1);
            }

            fatura.AppendChild(child);

            // At most one of the four TipoPaga blocks below can run, since each tests a different
            // exact value. bPagamento records whether one did.
            bool bPagamento = false;

            // ATM payment writes code "MB", with the entity in a tagged name attribute and the
            // reference in a tagged PaymentID.
            if (dr["TipoPaga"].ToString().Equals("ATM"))
            {
                bPagamento = true;

                child = xml.CreateElement("cac", "PaymentMeans", xmlns_cac);
                child1 = xml.CreateElement("cbc", "PaymentMeansCode", xmlns_cbc);
                child1.SetAttribute("name", String.Format("#ENTITY@ATMPAYMENT#{0}#", dr["SibsEntidade"]));
                child1.InnerText = "MB";
                child.AppendChild(child1);

                child1 = xml.CreateElement("cbc", "PaymentID", xmlns_cbc);
                child1.InnerText = String.Format("#REFERENCE@ATMPAYMENT#{0}#", dr["SibsReferenciaMB"]);
                child.AppendChild(child1);

                fatura.AppendChild(child);
            }

            // IBAN payment writes code "TB" with the IBAN as account ID, an optional account name,
            // and the SWIFT code as branch ID.
            if (dr["TipoPaga"].ToString().Equals("IBAN"))
            {
                bPagamento = true;

                child = xml.CreateElement("cac", "PaymentMeans", xmlns_cac);
                child1 = xml.CreateElement("cbc", "PaymentMeansCode", xmlns_cbc);
                child1.InnerText = "TB";
                child.AppendChild(child1);

                child1 = xml.CreateElement("cac", "PayeeFinancialAccount", xmlns_cac);
                child2 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child2.InnerText = dr["TipoPaga_IBAN"].ToString();
                child1.AppendChild(child2);

                if (!isVazio(dr["TipoPaga_IDConta"]))
                {
                    child2 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                    child2.InnerText = dr["TipoPaga_IDConta"].ToString();
                    child1.AppendChild(child2);
                }

                child2 = xml.CreateElement("cac", "FinancialInstitutionBranch", xmlns_cac);
                child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child3.InnerText = dr["TipoPaga_SWIFT"].ToString();
                child2.AppendChild(child3);
                child1.AppendChild(child2);

                child.AppendChild(child1);

                fatura.AppendChild(child);
            }

            // Card payment writes the card account number, network and holder name. Empty values
            // among these are removed later by the pruning step.
            if (dr["TipoPaga"].ToString().Equals("CC"))
            {
                bPagamento = true;

                child = xml.CreateElement("cac", "PaymentMeans", xmlns_cac);

                child1 = xml.CreateElement("cbc", "PaymentMeansCode", xmlns_cbc);
                child1.InnerText = "CC";
                child.AppendChild(child1);

                child1 = xml.CreateElement("cac", "CardAccount", xmlns_cac);
                child2 = xml.CreateElement("cbc", "PrimaryAccountNumberID", xmlns_cbc);
                child2.InnerText = dr["TipoPaga_ContaPrinc"].ToString();
                child1.AppendChild(child2);
                child2 = xml.CreateElement("cbc", "NetworkID", xmlns_cbc);
                child2.InnerText = dr["TipoPaga_TipoCartao"].ToString();
                child1.AppendChild(child2);
                child2 = xml.CreateElement("cbc", "HolderName", xmlns_cbc);
                child2.InnerText = dr["TipoPaga_NomeTitCart"].ToString();
                child1.AppendChild(child2);

                child.AppendChild(child1);

                fatura.AppendChild(child);
            }

            // Direct debit also writes code "TB", but with a payment mandate. The mandate number
            // and the account to debit are each capped at 49 characters for iLink output and at 50
            // otherwise.
            if (dr["TipoPaga"].ToString().Equals("DD"))
            {
                bPagamento = true;

                child = xml.CreateElement("cac", "PaymentMeans", xmlns_cac);

                child1 = xml.CreateElement("cbc", "PaymentMeansCode", xmlns_cbc);
                child1.InnerText = "TB";
                child.AppendChild(child1);

                child1 = xml.CreateElement("cac", "PaymentMandate", xmlns_cac);
                child2 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                if (isIlink) { child2.InnerText = StringExt.Max(dr["TipoPaga_NumMandato"].ToString(), 49); }
                else { child2.InnerText = StringExt.Max(dr["TipoPaga_NumMandato"].ToString(), 50); }
                child1.AppendChild(child2);
                child2 = xml.CreateElement("cac", "PayerFinancialAccount", xmlns_cac);
                child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                if (isIlink) { child3.InnerText = StringExt.Max(dr["TipoPaga_ContaDebitar"].ToString(), 49); }
                else { child3.InnerText = StringExt.Max(dr["TipoPaga_ContaDebitar"].ToString(), 50); }
                child2.AppendChild(child3);
                child1.AppendChild(child2);

                child.AppendChild(child1);

                fatura.AppendChild(child);
            }

            // When no TipoPaga block ran, only "FS" and "FR" documents get a PaymentMeans, whose
            // code is taken from PagaComo_ClassificaSaft. Other types get none.
            if (!bPagamento)
            {
                if (dr["TipoMovClassifica"].ToString().Equals("FS") || dr["TipoMovClassifica"].ToString().Equals("FR"))
                {
                    child = xml.CreateElement("cac", "PaymentMeans", xmlns_cac);

                    child1 = xml.CreateElement("cbc", "PaymentMeansCode", xmlns_cbc);
                    child1.InnerText = dr["PagaComo_ClassificaSaft"].ToString();
                    child.AppendChild(child1);

                    fatura.AppendChild(child);
                }
            }

            // Payment terms are always written. An explicit PaymentTermNote, capped at 200, wins;
            // otherwise CondPag followed by " Dias" is used, so "30" becomes "30 Dias".
            child = xml.CreateElement("cac", "PaymentTerms", xmlns_cac);
            child1 = xml.CreateElement("cbc", "Note", xmlns_cbc);
            if (dr["PaymentTermNote"].ToString().Length != 0)
                child1.InnerText = StringExt.Max(dr["PaymentTermNote"].ToString(), 200);
            else
                child1.InnerText = String.Format("{0} Dias", StringExt.Max(dr["CondPag"].ToString(), 200));
            child.AppendChild(child1);

            fatura.AppendChild(child);


            // A positive financial discount becomes a document-level allowance (ChargeIndicator
            // false) with tax category NA at 0.00. The same value is later subtracted in
            // TaxExclusiveAmount and reported as AllowanceTotalAmount.
            if (MainMod.drdouble(dr["DescontoFinanceiro"]) > 0)
            {
                child = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);
                child1 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                child1.InnerText = "false";
                child.AppendChild(child1);

                child1 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                child1.InnerText = String.Format("Desconto Financeiro");
                child.AppendChild(child1);

                child1 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                child1.InnerText = ValorToXML(dr["DescontoFinanceiro"], numcasasdec);
                child.AppendChild(child1);
                // The allowance is appended to the root before its TaxCategory is added. This
                // works because the DOM node is a live reference, so children added afterwards
                // still appear in the output.
                fatura.AppendChild(child);

                child1 = xml.CreateElement("cac", "TaxCategory", xmlns_cac);
                child.AppendChild(child1);
                child2 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child2.InnerText = "NA";
                child1.AppendChild(child2);
                child2 = xml.CreateElement("cbc", "Percent", xmlns_cbc);
                child2.InnerText = "0.00";
                child1.AppendChild(child2);
                child2 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                child1.AppendChild(child2);
                child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child3.InnerText = "VAT";
                child2.AppendChild(child3);
            }




            // The first pass over the rows emits document-level charges. It adds one charge for
            // each row whose other-tax amount is positive and which has no VAT table
            // (OutImp_TabIva empty). Rows that do have a VAT table are handled per line in the
            // second pass.
            int iTotLinhas = dt.Rows.Count;
            int iLinha = 0;
            int iNumLinha = 0;

            while (iLinha < iTotLinhas)
            {
                iNumLinha++;
                dr = dt.Rows[iLinha];

                String sIdentifica = dr["MP_identifica"].ToString();
                int iNumImpsNaoSujeito = 0;
                int iLinhaBck = iLinha;
                this.lista_outImpsemIva = new List<OutImpSemIva>();

                // Consecutive rows whose MP_identifica equals the first row's value form one
                // group. The scan stops at the first row with a different value or at the end of
                // the table.
                while (sIdentifica.Equals(dr["MP_identifica"]))
                {
                    if (MainMod.drdouble(dr["OutImp_ValImposto"]) > 0)
                    {
                        iNumImpsNaoSujeito++;

                        // A positive other tax without a VAT table becomes a document-level charge
                        // (ChargeIndicator true) with category NA at 0.00. Its amount is passed to
                        // ValorToXML with 2 places.
                        if (dr["OutImp_TabIva"].ToString().Length == 0)
                        {
                            child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);

                            child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                            child2.InnerText = "true";
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                            child2.InnerText = dr["OutImp_Descricao"].ToString();
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            child2.InnerText = ValorToXML(dr["OutImp_ValImposto"], 2);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cac", "TaxCategory", xmlns_cac);
                            child1.AppendChild(child2);
                            child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                            child3.InnerText = "NA";
                            child2.AppendChild(child3);
                            child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);
                            child3.InnerText = "0.00";
                            child2.AppendChild(child3);
                            child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                            child2.AppendChild(child3);
                            child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                            child4.InnerText = "VAT";
                            child3.AppendChild(child4);
                            fatura.AppendChild(child1);
                        }
                    }
                    iLinha++;
                    // Reaching the end of the table ends the group. dr then still holds the last
                    // row, which the restore step below replaces.
                    if (iLinha >= iTotLinhas) break;
                    dr = dt.Rows[iLinha];
                }

                // After each group, dr goes back to the group's first row and iLinha moves on to
                // the next group. When the loop finishes, dr holds the first row of the last
                // group, and the totals below read their header columns from that row.
                int iLinhaIva = iLinha;

                iLinha = iLinhaBck;
                dr = dt.Rows[iLinha];
                iLinha = iLinhaIva;
            }

            // The document TaxAmount is Total_Iva, read from the row that dr holds after the first
            // pass.
            child = xml.CreateElement("cac", "TaxTotal", xmlns_cac);
            child1 = xml.CreateElement("cbc", "TaxAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
            child1.InnerText = ValorToXML(dr["Total_Iva"], numcasasdec);
            child.AppendChild(child1);

            bool bTemIVA = false;

            AgrupaIva agrupaIva = new AgrupaIva();

            // Up to six VAT slots, Iva1 to Iva6, are read from the row. A slot takes part only
            // when its code, once trimmed, is not empty. bTemIVA records whether any slot was
            // used.
            for (int i = 1; i <= 6; i++)
            {
                string ficheirocod = String.Format("Iva{0}_Cod", i);
                string ficheiroinci = String.Format("Iva{0}_Incidencia", i);
                string ficheiroval = String.Format("Iva{0}_Val", i);
                string ficheirotaxa = String.Format("Iva{0}_Taxa", i);
                string ficheirodesc = String.Format("Iva{0}_Desc", i);
                string ficheirosaft_taxcode = String.Format("Iva{0}_Saft_TaxCode", i);
                string motiseivaof = String.Format("MotIseIvaOfi{0}", i);
                string motiseivamen = String.Format("MotIseIvaMen{0}", i);
                if ((dr[ficheirocod].ToString().Trim().Length > 0))
                {
                    bTemIVA = true;
                    agrupaIva.Add(new Iva(dr[ficheirocod].ToString(), MainMod.drdouble(dr[ficheiroinci]), MainMod.drdouble(dr[ficheiroval]), MainMod.drdouble(dr[ficheirotaxa]), dr[ficheirodesc].ToString(), dr[ficheirosaft_taxcode].ToString(), dr[motiseivaof].ToString(), dr[motiseivamen].ToString()));
                }
            }

            // One TaxSubtotal is written for each entry agrupaIva holds whose code is not empty.
            // It carries the taxable base, tax amount, category code from the slot's Saft tax
            // code, and rate.
            for (int i = 0; i < agrupaIva.Count; i++)
            {
                Iva iva = agrupaIva[i];
                if (iva.cod.Trim().Length > 0)
                {
                    bTemIVA = true;

                    child1 = xml.CreateElement("cac", "TaxSubtotal", xmlns_cac);

                    child2 = xml.CreateElement("cbc", "TaxableAmount", xmlns_cbc);
                    child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                    child2.InnerText = ValorToXML(iva.incidencia, numcasasdec);
                    child1.AppendChild(child2);

                    child2 = xml.CreateElement("cbc", "TaxAmount", xmlns_cbc);
                    child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                    child2.InnerText = ValorToXML(iva.val, numcasasdec);
                    child1.AppendChild(child2);


                    child2 = xml.CreateElement("cac", "TaxCategory", xmlns_cac);
                    child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                    child3.InnerText = iva.saft_taxcode;
                    child2.AppendChild(child3);

                    child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);
                    child3.InnerText = ValorToXML(iva.taxa, numcasasdec);
                    child2.AppendChild(child3);

                    // A slot whose rate is exactly 0 also carries its official exemption code and
                    // text. Slots with any other rate carry neither.
                    if (iva.taxa == 0)
                    {
                        child3 = xml.CreateElement("cbc", "TaxExemptionReasonCode", xmlns_cbc);
                        child3.InnerText = iva.motiseivaofi;
                        child2.AppendChild(child3);

                        child3 = xml.CreateElement("cbc", "TaxExemptionReason", xmlns_cbc);
                        child3.InnerText = iva.motiseivaofimen;
                        child2.AppendChild(child3);
                    }

                    child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                    child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                    child4.SetAttribute("schemeID", "UN/ECE 5153");
                    child4.SetAttribute("schemeAgencyID", "6");
                    child4.InnerText = "VAT";
                    child3.AppendChild(child4);
                    child2.AppendChild(child3);

                    child1.AppendChild(child2);
                    child.AppendChild(child1);
                }
            }

            // With no VAT slot at all, a single zero-tax subtotal is written. Its base is
            // Total_Valor minus Total_Desconto, so 100 and 10 give 90.
            if (!bTemIVA)
            {

                child1 = xml.CreateElement("cac", "TaxSubtotal", xmlns_cac);
                child2 = xml.CreateElement("cbc", "TaxableAmount", xmlns_cbc);
                child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                double lTaxableAmount = MainMod.drdouble(dr["Total_Valor"]) - MainMod.drdouble(dr["Total_Desconto"]);
                child2.InnerText = ValorToXML(lTaxableAmount, numcasasdec);
                child1.AppendChild(child2);
                child2 = xml.CreateElement("cbc", "TaxAmount", xmlns_cbc);
                child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                child2.InnerText = ValorToXML(0, numcasasdec);
                child1.AppendChild(child2);

                child2 = xml.CreateElement("cac", "TaxCategory", xmlns_cac);
                child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);

                String ISE_motivoisentructura = dr[String.Format("MotIseIvaOfi{0}", 1)].ToString();

                String ISE_iva;

                // The category is NA when the first exemption code is "M99" or empty, and ISE
                // otherwise. The exemption code and text from slot 1 are written in either case,
                // and the pruning step removes them when they are empty.
                if (ISE_motivoisentructura.Equals("M99") || (ISE_motivoisentructura.Length == 0))
                {
                    ISE_iva = "NA";
                }
                else
                {
                    ISE_iva = "ISE";
                }

                child3.InnerText = ISE_iva;
                child2.AppendChild(child3);
                child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);
                child3.InnerText = ValorToXML(0, numcasasdec);
                child2.AppendChild(child3);
                child3 = xml.CreateElement("cbc", "TaxExemptionReasonCode", xmlns_cbc);
                child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", 1)].ToString();

                child2.AppendChild(child3);
                child3 = xml.CreateElement("cbc", "TaxExemptionReason", xmlns_cbc);
                child3.InnerText = dr[String.Format("MotIseIvaMen{0}", 1)].ToString();

                child2.AppendChild(child3);
                child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                child4.SetAttribute("schemeID", "UN/ECE 5153");
                child4.SetAttribute("schemeAgencyID", "6");
                child4.InnerText = "VAT";
                child3.AppendChild(child4);
                child2.AppendChild(child3);
                child1.AppendChild(child2);
                child.AppendChild(child1);
            }

            fatura.AppendChild(child);
            // The monetary totals combine several columns. For example, MC_LineExtensionAmount
            // 100, DescontoFinanceiro 5, OutImp_NaoSujIva 2 and Total_Iva 21 give
            // LineExtensionAmount 100, TaxExclusiveAmount 97, TaxInclusiveAmount 118,
            // AllowanceTotalAmount 5 and ChargeTotalAmount 2.
            child = xml.CreateElement("cac", "LegalMonetaryTotal", xmlns_cac);
            child1 = xml.CreateElement("cbc", "LineExtensionAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());

            double iTotBase = 0;
            double outImpNaoSujIva;

            iTotBase = MainMod.drdouble(dr["MC_LineExtensionAmount"]);
            outImpNaoSujIva = MainMod.drdouble(dr["OutImp_NaoSujIva"]);


            child1.InnerText = ValorToXML(iTotBase, numcasasdec);
            child.AppendChild(child1);

            child1 = xml.CreateElement("cbc", "TaxExclusiveAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
            double liquido, liquidoComIva;
            // liquido is the line total minus the financial discount. The other taxes not subject
            // to VAT are added only when writing the exclusive and inclusive amounts, not into
            // liquido itself.
            liquido = iTotBase - MainMod.drdouble(dr["DescontoFinanceiro"]);
            child1.InnerText = ValorToXML(liquido + outImpNaoSujIva, numcasasdec);
            child.AppendChild(child1);

            child1 = xml.CreateElement("cbc", "TaxInclusiveAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
            liquidoComIva = liquido + MainMod.drdouble(dr["Total_Iva"]);
            child1.InnerText = ValorToXML(liquidoComIva + outImpNaoSujIva, numcasasdec);
            child.AppendChild(child1);

            child1 = xml.CreateElement("cbc", "AllowanceTotalAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
            // iTotBase is reused as a scratch variable: it now holds the financial discount, and
            // in the next step the non-VAT other taxes.
            iTotBase = MainMod.drdouble(dr["DescontoFinanceiro"]);
            child1.InnerText = ValorToXML(iTotBase, numcasasdec);
            child.AppendChild(child1);

            child1 = xml.CreateElement("cbc", "ChargeTotalAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
            iTotBase = MainMod.drdouble(dr["OutImp_NaoSujIva"]);
            child1.InnerText = ValorToXML(iTotBase, numcasasdec);
            child.AppendChild(child1);

            child1 = xml.CreateElement("cbc", "PrepaidAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
            child1.InnerText = ValorToXML(dr["MontantePrePago"], numcasasdec);
            child.AppendChild(child1);
            child1 = xml.CreateElement("cbc", "PayableAmount", xmlns_cbc);
            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
            // PayableAmount is TotalDoc plus ValorIRS minus the prepaid amount. TotalDoc 118,
            // ValorIRS 0 and MontantePrePago 18 give 100.
            iTotBase = MainMod.drdouble(dr["TotalDoc"]) + MainMod.drdouble(dr["ValorIRS"]) - MainMod.drdouble(dr["MontantePrePago"]);
            child1.InnerText = ValorToXML(iTotBase, numcasasdec);
            child.AppendChild(child1);

            fatura.AppendChild(child);

            // Non-CL documents get one CreditNoteLine per group of rows sharing MP_identifica,
            // numbered 1, 2, 3 in table order, whatever the row count of each group.
            if (!isConsignacao)
            {
                iTotLinhas = dt.Rows.Count;
                iLinha = 0;
                iNumLinha = 0;

                while (iLinha < iTotLinhas)
                {

                    iNumLinha++;
                    dr = dt.Rows[iLinha];

                    string sIdentifica = dr["MP_identifica"].ToString();

                    child = xml.CreateElement("cac", "CreditNoteLine", xmlns_cac);
                    child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                    child1.InnerText = iNumLinha.ToString();
                    child.AppendChild(child1);

                    // A line observation is capped at 200 characters with its line breaks turned
                    // into spaces, then passed through StringExt.EspremeChrEsp with the same
                    // limit. The identical text is reused as the Item Description further down.
                    if (dr["MP_ObsLinha"].ToString().Length > 0)
                    {
                        child1 = xml.CreateElement("cbc", "Note", xmlns_cbc);

                        child1.InnerText = StringExt.EspremeChrEsp(StringExt.Max(dr["MP_ObsLinha"].ToString().Replace("\r", " ").Replace("\n", " "), 200), 200);
                        child.AppendChild(child1);
                    }

                    // Each line's first row is checked with the line flag set, after the Note and
                    // before its quantity and amounts are read.
                    ValidaCamposObrigatorios(dr, true);

                    child1 = xml.CreateElement("cbc", "CreditedQuantity", xmlns_cbc);
                    child1.SetAttribute("unitCode", dr["MP_Unidade"].ToString());
                    child1.InnerText = ValorToXML(dr["QuantNormal"], 3);
                    child.AppendChild(child1);

                    child1 = xml.CreateElement("cbc", "LineExtensionAmount", xmlns_cbc);
                    child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());

                    double Valor_InvoiceLine;
                    if (isIlink) { Valor_InvoiceLine = 0; }
                    else
                    {
                        Valor_InvoiceLine = 0;
                    };
                    // The line amount is the net value minus the line discounts plus the other
                    // taxes subject to VAT. For example, ValorIliq 100, MP_TotalDesconto 10 and
                    // OutImp_SujIva 5 give 95. Valor_InvoiceLine is 0 in both branches.
                    iTotBase = MainMod.drdouble(dr["ValorIliq"]) - MainMod.drdouble(dr["MP_TotalDesconto"]) + MainMod.drdouble(dr["OutImp_SujIva"]) + Valor_InvoiceLine;
                    child1.InnerText = ValorToXML(iTotBase, numcasasdec);
                    child.AppendChild(child1);

                    child1 = xml.CreateElement("cbc", "TaxPointDate", xmlns_cbc);
                    String DataDisposicao = dr["MP_DataDisposicao"].ToString();
                    // The tax point date falls back to the issue date when the line's date is
                    // blank or only spaces.
                    if (DataDisposicao.Trim().Length == 0) DataDisposicao = dr["Issue_Date"].ToString();
                    child1.InnerText = DataDisposicao;
                    child.AppendChild(child1);

                    int iNumDescontosLin = 0;

                    // Discounts cascade, with each base reduced by the discounts before it. With
                    // ValorIliq 100, Desconto 1 of 10 and Desconto 2 of 9, the second allowance
                    // has base 90. Each discount is written only when its amount is positive.
                    if (MainMod.drdouble(dr["MP_ValDesconto1"]) > 0)
                    {
                        iNumDescontosLin++;

                        child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);
                        child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                        child2.InnerText = "false";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                        child2.InnerText = "Desconto 1";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                        iTotBase = MainMod.drdouble(dr["MP_DescontoPer1"]);
                        child2.InnerText = ValorToXML(iTotBase, numcasasdec);

                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        child2.InnerText = ValorToXML(dr["MP_ValDesconto1"], 2);
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        child2.InnerText = ValorToXML(dr["ValorIliq"], 2);
                        child1.AppendChild(child2);
                        child.AppendChild(child1);
                    }
                    if (MainMod.drdouble(dr["MP_ValDesconto2"]) > 0)
                    {
                        iNumDescontosLin++;

                        child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);
                        child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                        child2.InnerText = "false";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                        child2.InnerText = "Desconto 2";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                        iTotBase = MainMod.drdouble(dr["MP_DescontoPer2"]);
                        child2.InnerText = ValorToXML(iTotBase, numcasasdec);

                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        child2.InnerText = ValorToXML(dr["MP_ValDesconto2"], 2);
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        iTotBase = MainMod.drdouble(dr["ValorIliq"]) - MainMod.drdouble(dr["MP_ValDesconto1"]);
                        child2.InnerText = ValorToXML(iTotBase, 2);
                        child1.AppendChild(child2);
                        child.AppendChild(child1);
                    }
                    // The third discount's base removes the first two amounts. ValorIliq 100,
                    // discounts 10 and 9, then 8.1 give a base of 81.
                    if (MainMod.drdouble(dr["MP_ValDesconto3"]) > 0)
                    {
                        iNumDescontosLin++;

                        child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);
                        child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                        child2.InnerText = "false";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                        child2.InnerText = "Desconto 3";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                        iTotBase = MainMod.drdouble(dr["MP_DescontoPer3"]);
                        child2.InnerText = ValorToXML(iTotBase, numcasasdec);
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        child2.InnerText = ValorToXML(dr["MP_ValDesconto3"], 2);
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        iTotBase = MainMod.drdouble(dr["ValorIliq"]) - MainMod.drdouble(dr["MP_ValDesconto1"]) - MainMod.drdouble(dr["MP_ValDesconto2"]);
                        child2.InnerText = ValorToXML(iTotBase, 2);
                        child1.AppendChild(child2);
                        child.AppendChild(child1);
                    }
                    // The general discount's base removes all three earlier discounts from
                    // ValorIliq.
                    if (MainMod.drdouble(dr["MP_ValDescontoGeral"]) > 0)
                    {
                        iNumDescontosLin++;

                        child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);
                        child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                        child2.InnerText = "false";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                        child2.InnerText = "Desconto Geral";
                        child1.AppendChild(child2);
                        child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                        iTotBase = MainMod.drdouble(dr["MP_DescontoPerGeral"]);
                        // A missing general percentage is derived from the amount and base. With
                        // ValorIliq 100, the first three discounts 10, 0 and 0, and a general
                        // discount of 9, the result is 9 / 90 * 100 = 10.
                        if (iTotBase == 0d)
                        {
                            iTotBase = MainMod.drdouble(dr["MP_ValDescontoGeral"]) / (MainMod.drdouble(dr["ValorIliq"]) - MainMod.drdouble(dr["MP_ValDesconto1"]) - MainMod.drdouble(dr["MP_ValDesconto2"]) - MainMod.drdouble(dr["MP_ValDesconto3"]));
                            iTotBase = iTotBase * 100;
                        }
                        child2.InnerText = ValorToXML(iTotBase, numcasasdec);

                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        child2.InnerText = ValorToXML(dr["MP_ValDescontoGeral"], 2);
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        iTotBase = MainMod.drdouble(dr["ValorIliq"]) - MainMod.drdouble(dr["MP_ValDesconto1"]) - MainMod.drdouble(dr["MP_ValDesconto2"]) - MainMod.drdouble(dr["MP_ValDesconto3"]);
                        child2.InnerText = ValorToXML(iTotBase, 2);
                        child1.AppendChild(child2);
                        child.AppendChild(child1);
                    }

                    // The group is scanned again, this time for other taxes tied to a VAT table.
                    // Each such tax becomes a line-level charge with factor 100.00, where both
                    // Amount and BaseAmount equal OutImp_ValImposto.
                    sIdentifica = dr["MP_identifica"].ToString();

                    int iNumImpsNaoSujeito = 0;
                    int iLinhaBck = iLinha;
                    this.lista_outImpsemIva = new List<OutImpSemIva>();

                    while (sIdentifica.Equals(dr["MP_identifica"]))
                    {

                        if (MainMod.drdouble(dr["OutImp_ValImposto"]) > 0)
                        {
                            iNumImpsNaoSujeito++;
                            // For iLink output the line charge has no TaxCategory or TaxTotal. For
                            // other output, both are added below.
                            if (isIlink)
                            {
                                if (dr["OutImp_TabIva"].ToString().Length > 0)
                                {
                                    child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);

                                    child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                                    child2.InnerText = "true";
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                                    child2.InnerText = dr["OutImp_Descricao"].ToString();
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                                    child2.InnerText = "100.00";
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                                    child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                                    child2.InnerText = ValorToXML(dr["OutImp_ValImposto"], 2);
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                                    child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                                    child2.InnerText = ValorToXML(dr["OutImp_ValImposto"], 2);
                                    child1.AppendChild(child2);
                                }

                            }
                            else
                            {
                                if (dr["OutImp_TabIva"].ToString().Length > 0)
                                {
                                    child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);

                                    child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                                    child2.InnerText = "true";
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                                    child2.InnerText = dr["OutImp_Descricao"].ToString();
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                                    child2.InnerText = "100.00";
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                                    child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                                    child2.InnerText = ValorToXML(dr["OutImp_ValImposto"], 2);
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                                    child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                                    child2.InnerText = ValorToXML(dr["OutImp_ValImposto"], 2);
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cac", "TaxCategory", xmlns_cac);
                                    child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);

                                    // The charge's rate is the line's MP_IvaTaxa, not the rate of
                                    // the table named in OutImp_TabIva. That table is used only to
                                    // look up the exemption reason.
                                    iTotBase = MainMod.drdouble(dr["MP_IvaTaxa"]);
                                    child3.InnerText = ValorToXML(iTotBase, numcasasdec);
                                    child2.AppendChild(child3);

                                    // With a zero rate, the exemption reason comes from the first
                                    // VAT slot, in order 1 to 6, whose code equals OutImp_TabIva.
                                    // If no slot matches, no reason is written.
                                    if (MainMod.drdouble(dr["MP_IvaTaxa"]) == 0d)
                                    {
                                        String MP_Iva1TaxTab = dr["OutImp_TabIva"].ToString();
                                        for (int i = 1; i <= 6; i++)
                                        {
                                            string ficheirocod = String.Format("Iva{0}_Cod", i);

                                            if (dr[ficheirocod].Equals(MP_Iva1TaxTab))
                                            {
                                                child3 = xml.CreateElement("cbc", "TaxExemptionReasonCode", xmlns_cbc);
                                                child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", i)].ToString();
                                                child2.AppendChild(child3);

                                                child3 = xml.CreateElement("cbc", "TaxExemptionReason", xmlns_cbc);
                                                child3.InnerText = dr[String.Format("MotIseIvaMen{0}", i)].ToString();
                                                child2.AppendChild(child3);
                                                break;
                                            }
                                        }
                                    }

                                    child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                                    child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                                    child4.SetAttribute("schemeID", "UN/ECE 5153");
                                    child4.SetAttribute("schemeAgencyID", "6");
                                    child4.InnerText = "VAT";
                                    child3.AppendChild(child4);
                                    child2.AppendChild(child3);
                                    child1.AppendChild(child2);

                                    // The charge carries its own tax total, taken from
                                    // OutImp_ValIva.
                                    child2 = xml.CreateElement("cac", "TaxTotal", xmlns_cac);
                                    child3 = xml.CreateElement("cbc", "TaxAmount", xmlns_cbc);
                                    child3.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());

                                    child3.InnerText = ValorToXML(dr["OutImp_ValIva"], numcasasdec);
                                    child2.AppendChild(child3);

                                    child1.AppendChild(child2);
                                }
                            }

                            child.AppendChild(child1);
                        }
                        iLinha++;
                        if (iLinha >= iTotLinhas) break;
                        dr = dt.Rows[iLinha];
                    }

                    // iLinhaIva holds the start of the next group. dr returns to the group's first
                    // row so that the Item, Price and exemption data come from that row.
                    int iLinhaIva = iLinha;

                    iLinha = iLinhaBck;
                    dr = dt.Rows[iLinha];

                    child1 = xml.CreateElement("cac", "Item", xmlns_cac);

                    if (dr["MP_ObsLinha"].ToString().Length > 0)
                    {
                        child2 = xml.CreateElement("cbc", "Description", xmlns_cbc);

                        child2.InnerText = StringExt.EspremeChrEsp(StringExt.Max(dr["MP_ObsLinha"].ToString().Replace("\r", " ").Replace("\n", " "), 200), 200);
                        child1.AppendChild(child2);
                    }
                    child2 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                    child2.InnerText = dr["MP_Descricao"].ToString();
                    child1.AppendChild(child2);

                    child2 = xml.CreateElement("cac", "BuyersItemIdentification", xmlns_cac);
                    child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                    child3.InnerText = dr["MP_Codigo"].ToString();
                    child2.AppendChild(child3);
                    child1.AppendChild(child2);

                    // A non-empty Saft_EAN becomes a standard item identification with schemeID
                    // "0160".
                    if (dr["Saft_EAN"].ToString().Length > 0)
                    {
                        child2 = xml.CreateElement("cac", "StandardItemIdentification", xmlns_cac);
                        child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                        child3.SetAttribute("schemeID", "0160");
                        child3.InnerText = dr["Saft_EAN"].ToString();
                        child2.AppendChild(child3);
                        child1.AppendChild(child2);
                    }

                    child2 = xml.CreateElement("cac", "ClassifiedTaxCategory", xmlns_cac);
                    child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                    child3.InnerText = dr["MP_Saft_TaxCode"].ToString();
                    child2.AppendChild(child3);

                    // The category name is written only when the output is not iLink. The Saft tax
                    // code and the rate are written either way.
                    if (!isIlink)
                    {
                        child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                        child3.InnerText = dr["MP_IvaTab_Desc"].ToString();
                        child2.AppendChild(child3);
                    }

                    child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);

                    iTotBase = MainMod.drdouble(dr["MP_IvaTaxa"]);
                    child3.InnerText = ValorToXML(iTotBase, numcasasdec);
                    child2.AppendChild(child3);

                    // With a zero line rate, the first VAT slot whose code equals MP_IvaTab
                    // supplies the exemption code and text. For iLink output the loop still stops
                    // at the match but writes nothing here. Those values are still written later
                    // as AdditionalItemProperty entries.
                    if (MainMod.drdouble(dr["MP_IvaTaxa"]) == 0d)
                    {
                        String MP_Iva1TaxTab = dr["MP_IvaTab"].ToString();
                        for (int i = 1; i <= 6; i++)
                        {
                            string ficheirocod = String.Format("Iva{0}_Cod", i);

                            if (dr[ficheirocod].Equals(MP_Iva1TaxTab))
                            {
                                if (!isIlink)
                                {
                                    child3 = xml.CreateElement("cbc", "TaxExemptionReasonCode", xmlns_cbc);
                                    child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", i)].ToString();
                                    child2.AppendChild(child3);

                                    child3 = xml.CreateElement("cbc", "TaxExemptionReason", xmlns_cbc);
                                    child3.InnerText = dr[String.Format("MotIseIvaMen{0}", i)].ToString();
                                    child2.AppendChild(child3);
                                }

                                break;
                            }
                        }
                    }

                    child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                    child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                    child4.SetAttribute("schemeID", "UN/ECE 5153");
                    child4.SetAttribute("schemeAgencyID", "6");
                    child4.InnerText = "VAT";
                    child3.AppendChild(child4);
                    child2.AppendChild(child3);

                    child1.AppendChild(child2);

                    // Several serial numbers can share the column, separated by semicolons. "A1;
                    // B2;" gives two SERIALNUM properties, "A1" and "B2", after trimming and
                    // dropping empty pieces.
                    if (dr["Saft_SerialNumber"].ToString().Length > 0)
                    {
                        string[] serials = dr["Saft_SerialNumber"].ToString().Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string ser in serials)
                        {
                            string trimmedser = ser.Trim();
                            if (trimmedser.Length > 0)
                            {
                                child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                child3.InnerText = "SERIALNUM";
                                child2.AppendChild(child3);
                                child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                child3.InnerText = trimmedser;
                                child2.AppendChild(child3);
                                child1.AppendChild(child2);
                            }

                        }
                    }

                    // When isVerba is set, the lot comes from Ref0 or Ref1, chosen by their
                    // LoteRef flags. Ref1 is checked second, so it wins when both flags are 1.
                    if (this.isVerba)
                    {
                        string refprod = "";

                        if (MainMod.drint(dr["LoteRef0"]) == 1)
                        {
                            refprod = dr["Ref0"].ToString().Trim();
                        }

                        if (MainMod.drint(dr["LoteRef1"]) == 1)
                        {
                            refprod = dr["Ref1"].ToString().Trim();
                        }

                        if (refprod.Length > 0)
                        {
                            // The LOTE property is skipped when the lot equals the whole
                            // Saft_SerialNumber text, but the validity date is still written
                            // whenever RefDtValidade has text.
                            if (!refprod.Equals(dr["Saft_SerialNumber"]))
                            {

                                child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                child3.InnerText = "LOTE";
                                child2.AppendChild(child3);
                                child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                child3.InnerText = refprod;
                                child2.AppendChild(child3);
                                child1.AppendChild(child2);
                            }

                            string dataval = dr["RefDtValidade"].ToString();
                            if (dataval.Length > 0)
                            {
                                child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                child3.InnerText = "VALIDADE LOTE";
                                child2.AppendChild(child3);
                                child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                child3.InnerText = dataval;
                                child2.AppendChild(child3);
                                child1.AppendChild(child2);
                            }

                        }


                    }
                    else
                    {
                        // Without isVerba, the lot comes from Lote_Codigo, with the same rule for
                        // skipping a lot equal to the serial number.
                        if (dr["Lote_Codigo"].ToString().Length > 0)
                        {
                            if (!dr["Lote_Codigo"].ToString().Equals(dr["Saft_SerialNumber"]))
                            {

                                child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                child3.InnerText = "LOTE";
                                child2.AppendChild(child3);
                                child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                child3.InnerText = dr["Lote_Codigo"].ToString();
                                child2.AppendChild(child3);
                                child1.AppendChild(child2);
                            }
                            int iControlaFabrico = MainMod.drint(dr["ControlaDataValidade_Fabrico"]);

                            string dataval = "";
                            string dataval_label = "";

                            // When ControlaDataValidade_Fabrico is 1, the manufacture date is
                            // labelled "FABRICO LOTE". Any other value uses the validity date with
                            // the label "VALIDADE LOTE". The property is written only when the
                            // chosen date has text.
                            if (iControlaFabrico == 1)
                            {
                                dataval = dr["Lote_DataFabrico"].ToString();
                                dataval_label = "FABRICO LOTE";

                            }
                            else
                            {
                                dataval = dr["Lote_DataValidade"].ToString();
                                dataval_label = "VALIDADE LOTE";

                            }
                            if (dataval.Length > 0)
                            {
                                child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                child3.InnerText = dataval_label;
                                child2.AppendChild(child3);
                                child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                child3.InnerText = dataval;
                                child2.AppendChild(child3);
                                child1.AppendChild(child2);
                            }


                        }
                    }


                    // The exemption code and text for a zero rate are repeated as tagged
                    // AdditionalItemProperty entries, whatever the value of isIlink. The same
                    // first-matching-slot lookup as above is used.
                    if (MainMod.drdouble(dr["MP_IvaTaxa"]) == 0d)
                    {
                        String MP_Iva1TaxTab = dr["MP_IvaTab"].ToString();
                        for (int i = 1; i <= 6; i++)
                        {
                            string ficheirocod = String.Format("Iva{0}_Cod", i);

                            if (dr[ficheirocod].Equals(MP_Iva1TaxTab))
                            {
                                child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                child3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                                child2.AppendChild(child3);
                                child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", i)].ToString();
                                child2.AppendChild(child3);
                                child1.AppendChild(child2);

                                child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                child3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                                child2.AppendChild(child3);
                                child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                child3.InnerText = dr[String.Format("MotIseIvaMen{0}", i)].ToString();
                                child2.AppendChild(child3);
                                child1.AppendChild(child2);
                                break;
                            }
                        }
                    }

                    child.AppendChild(child1);

                    // The unit price is MP_Preco, passed to ValorToXML with 4 places. BaseQuantity
                    // is always 1 in the line's unit.
                    child1 = xml.CreateElement("cac", "Price", xmlns_cac);
                    child2 = xml.CreateElement("cbc", "PriceAmount", xmlns_cbc);
                    child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                    child2.InnerText = ValorToXML(dr["MP_Preco"], 4);
                    child1.AppendChild(child2);
                    child2 = xml.CreateElement("cbc", "BaseQuantity", xmlns_cbc);
                    child2.SetAttribute("unitCode", dr["MP_Unidade"].ToString());
                    child2.InnerText = ValorToXML(1, numcasasdec);
                    child1.AppendChild(child2);

                    child.AppendChild(child1);

                    fatura.AppendChild(child);

                    // The loop moves on to the next group. Once the table is exhausted it ends
                    // here without re-reading a row.
                    iLinha = iLinhaIva;
                    if (iLinha >= iTotLinhas) break;
                    dr = dt.Rows[iLinha];

                }
            }
            else
            {
                // CL documents build their lines from the VAT slots of the row in dr, not from the
                // product rows. Each slot with a code gets one line of quantity 1 (C62), whose
                // amount is that slot's taxable base.
                iNumLinha = 0;

                bool bExisteIva = false;

                for (int i = 1; i <= 6; i++)
                {
                    string ficheirocod = String.Format("Iva{0}_Cod", i);
                    string ficheiroinci = String.Format("Iva{0}_Incidencia", i);
                    string ficheiroval = String.Format("Iva{0}_Val", i);
                    string ficheirotaxa = String.Format("Iva{0}_Taxa", i);
                    string ficheirodesc = String.Format("Iva{0}_Desc", i);
                    string ficheirodesconto = String.Format("Desconto{0}", i);
                    string ficheirosaft_taxcode = String.Format("Iva{0}_Saft_TaxCode", i);
                    if (dr[ficheirocod].ToString().Trim().Length > 0)
                    {
                        bExisteIva = true;

                        iNumLinha++;

                        child = xml.CreateElement("cac", "CreditNoteLine", xmlns_cac);
                        child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                        child1.InnerText = iNumLinha.ToString();
                        child.AppendChild(child1);


                        child1 = xml.CreateElement("cbc", "CreditedQuantity", xmlns_cbc);
                        child1.InnerText = ValorToXML(1, numcasasdec);
                        child1.SetAttribute("unitCode", "C62");
                        child.AppendChild(child1);

                        child1 = xml.CreateElement("cbc", "LineExtensionAmount", xmlns_cbc);

                        child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());

                        iTotBase = MainMod.drdouble(dr[ficheiroinci]);

                        child1.InnerText = ValorToXML(iTotBase, numcasasdec);
                        child.AppendChild(child1);

                        child1 = xml.CreateElement("cbc", "TaxPointDate", xmlns_cbc);
                        // Each CL line takes its tax point date from GetDataDisposicaoMaisAntiga
                        // over the whole table, so all such lines share one date.
                        child1.InnerText = GetDataDisposicaoMaisAntiga(dt);
                        child.AppendChild(child1);

                        // A slot discount is shown against the gross amount. Incidence 90 and
                        // discount 10 give a factor of 10 / (90 + 10) * 100 = 10 and a BaseAmount
                        // of 100.
                        if (MainMod.drdouble(dr[ficheirodesconto]) > 0)
                        {
                            child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);
                            child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                            child2.InnerText = "false";
                            child1.AppendChild(child2);



                            child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                            child2.InnerText = String.Format("DESCONTO",i);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                            iTotBase = MainMod.drdouble(dr[ficheirodesconto])/(MainMod.drdouble(dr[ficheiroinci])+MainMod.drdouble(dr[ficheirodesconto]))*100;
                            child2.InnerText = ValorToXML(iTotBase, numcasasdec);

                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            child2.InnerText = ValorToXML(dr[ficheirodesconto], 2);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            child2.InnerText = ValorToXML(MainMod.drdouble(dr[ficheiroinci]) + MainMod.drdouble(dr[ficheirodesconto]), 2);
                            child1.AppendChild(child2);
                            child.AppendChild(child1);
                        }

                        child1 = xml.CreateElement("cac", "Item", xmlns_cac);

                        child2 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                        child2.InnerText = dr["DescricaoProdutoVaziaEmpresa"].ToString();
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cac", "ClassifiedTaxCategory", xmlns_cac);
                        child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                        child3.InnerText = dr[ficheirosaft_taxcode].ToString();
                        child2.AppendChild(child3);

                        if (!isIlink)
                        {
                            child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                            child3.InnerText = dr[ficheirodesc].ToString();
                            child2.AppendChild(child3);
                        }

                        child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);

                        iTotBase = MainMod.drdouble(dr[ficheirotaxa]);
                        child3.InnerText = ValorToXML(iTotBase, numcasasdec);
                        child2.AppendChild(child3);

                        if (MainMod.drdouble(dr[ficheirotaxa]) == 0d)
                        {
                            // The exemption lookup compares this slot's code with slots 1 to 6 and
                            // stops at the first match. If an earlier slot has the same code, that
                            // slot's reasons are used.
                            String MP_Iva1TaxTab = dr[ficheirocod].ToString();
                            for (int j = 1; j <= 6; j++)
                            {
                                string ficheirocod2 = String.Format("Iva{0}_Cod", j);

                                if (dr[ficheirocod2].Equals(MP_Iva1TaxTab))
                                {
                                    if (!isIlink)
                                    {
                                        child3 = xml.CreateElement("cbc", "TaxExemptionReasonCode", xmlns_cbc);
                                        child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", j)].ToString();
                                        child2.AppendChild(child3);

                                        child3 = xml.CreateElement("cbc", "TaxExemptionReason", xmlns_cbc);
                                        child3.InnerText = dr[String.Format("MotIseIvaMen{0}", j)].ToString();
                                        child2.AppendChild(child3);
                                    }

                                    break;
                                }
                            }
                        }

                        child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                        child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                        child4.SetAttribute("schemeID", "UN/ECE 5153");
                        child4.SetAttribute("schemeAgencyID", "6");
                        child4.InnerText = "VAT";
                        child3.AppendChild(child4);
                        child2.AppendChild(child3);

                        child1.AppendChild(child2);

                        if (MainMod.drdouble(dr[ficheirotaxa]) == 0d)
                        {
                            String MP_Iva1TaxTab = dr[ficheirocod].ToString();
                            for (int j = 1; j <= 6; j++)
                            {
                                string ficheirocod2 = String.Format("Iva{0}_Cod", j);
                                if (dr[ficheirocod2].Equals(MP_Iva1TaxTab))
                                {
                                    child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                    child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                    child3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                                    child2.AppendChild(child3);
                                    child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                    child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", j)].ToString();
                                    child2.AppendChild(child3);
                                    child1.AppendChild(child2);

                                    child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                                    child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                                    child3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                                    child2.AppendChild(child3);
                                    child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                                    child3.InnerText = dr[String.Format("MotIseIvaMen{0}", j)].ToString();
                                    child2.AppendChild(child3);
                                    child1.AppendChild(child2);

                                    break;
                                }
                            }
                        }

                        child.AppendChild(child1);

                        child1 = xml.CreateElement("cac", "Price", xmlns_cac);
                        child2 = xml.CreateElement("cbc", "PriceAmount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        // The unit price is the gross slot amount, incidence plus discount. With
                        // 90 and 10 the price is 100, while the line amount stays at 90.
                        child2.InnerText = ValorToXML(MainMod.drdouble(dr[ficheiroinci])+ MainMod.drdouble(dr[ficheirodesconto]), 4);
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cbc", "BaseQuantity", xmlns_cbc);
                        child2.SetAttribute("unitCode", "C62".ToString());
                        child2.InnerText = ValorToXML(1, numcasasdec);
                        child1.AppendChild(child2);

                        child.AppendChild(child1);

                        fatura.AppendChild(child);
                    }
                }

                // With no VAT slot at all, a CL document writes interest lines when ImpSelo is
                // positive, and otherwise a single summary line.
                if (!bExisteIva)
                {

                    if (MainMod.drdouble(dr["ImpSelo"]) > 0)
                    {
                        DataTable dtJurosTaxas = new DataTable();

                        // The query pulls the interest and stamp-duty rows linked to this document
                        // by its Tipo, Numero and Ano. It joins each row to its source MovCliente
                        // entry to get that entry's NumDocAT, with NULL turned into an empty
                        // string.
                        SqlCommand cmd = new SqlCommand();
                        cmd.Connection = conn;
                        StringBuilder sqlJuros = new StringBuilder();
                        sqlJuros.AppendLine(" Select isnull(MovCliente.NumDocAT,'') as NumDocAT, MovJuros_Taxas.* ");
                        sqlJuros.AppendLine(" From MovJuros_Taxas ");
                        sqlJuros.AppendLine(" Inner Join MovCliente on MovCliente.Tipo=MovJuros_Taxas.Tipo and MovCliente.Numero=MovJuros_Taxas.Num and MovCliente.Ano=MovJuros_Taxas.Ano ");
                        sqlJuros.AppendLine(" Where TipoJur=@tipo and NumJur=@num and AnoJur=@ano");
                        cmd.CommandText = sqlJuros.ToString();
                        cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = dr["Tipo"].ToString();
                        cmd.Parameters.Add("@num", SqlDbType.VarChar, 8).Value = dr["Numero"].ToString();
                        cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = dr["Ano"].ToString();
                        SqlDataAdapter da = new SqlDataAdapter(cmd);
                        // Fill opens the shared conn if it is closed and closes it again
                        // afterwards. An already open connection is left open. If no rows come
                        // back, no CreditNoteLine is written.
                        da.Fill(dtJurosTaxas);

                        foreach (DataRow dr1 in dtJurosTaxas.Rows)
                        {
                            iNumLinha++;

                            child = xml.CreateElement("cac", "CreditNoteLine", xmlns_cac);
                            child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                            child1.InnerText = iNumLinha.ToString();
                            child.AppendChild(child1);

                            child1 = xml.CreateElement("cbc", "CreditedQuantity", xmlns_cbc);
                            child1.InnerText = ValorToXML(1, numcasasdec);
                            child1.SetAttribute("unitCode", "C62");
                            child.AppendChild(child1);

                            child1 = xml.CreateElement("cbc", "LineExtensionAmount", xmlns_cbc);

                            child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());

                            // Each interest row becomes one line whose amount is the interest plus
                            // its stamp duty. ValorJuro 10 and ValorIS 0.40 give 10.40.
                            iTotBase = MainMod.drdouble(dr1["ValorJuro"]) + MainMod.drdouble(dr1["ValorIS"]);

                            child1.InnerText = ValorToXML(iTotBase, numcasasdec);
                            child.AppendChild(child1);

                            child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);

                            child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                            child2.InnerText = "true";
                            child1.AppendChild(child2);

                            // The stamp duty is a charge with reason code "ST". Its factor is
                            // TaxaIS, its amount ValorIS and its base IncidenciaIS.
                            child2 = xml.CreateElement("cbc", "AllowanceChargeReasonCode", xmlns_cbc);
                            child2.InnerText = "ST";
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                            child2.InnerText = String.Format("{0} {1}", dr1["VerbaCodigo"], dr1["VerbaDescricao"]);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                            iTotBase = MainMod.drdouble(dr1["TaxaIS"]);
                            child2.InnerText = ValorToXML(iTotBase, numcasasdec);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            child2.InnerText = ValorToXML(dr1["ValorIS"], 2);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            child2.InnerText = ValorToXML(dr1["IncidenciaIS"], 2);
                            child1.AppendChild(child2);
                            child.AppendChild(child1);


                            child1 = xml.CreateElement("cac", "Item", xmlns_cac);

                            String MotIseIvaOfi1 = dr[String.Format("MotIseIvaOfi{0}", 1)].ToString();
                            String MotIseIvaMen1 = dr[String.Format("MotIseIvaMen{0}", 1)].ToString();

                            child2 = xml.CreateElement("cbc", "Description", xmlns_cbc);

                            // The item description points back to the source document by its
                            // NumDocAT. An empty one leaves just "Ref.: ".
                            child2.InnerText = String.Format("Ref.: {0}", dr1["NumDocAT"]);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                            child2.InnerText = dr["DescricaoProdutoVaziaEmpresa"].ToString();
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cac", "ClassifiedTaxCategory", xmlns_cac);
                            child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                            String ISE_iva = "";

                            // The category is ISE only when the first exemption code is present
                            // and is not "M99". Otherwise it is NA, the same rule as the header's
                            // zero-tax subtotal.
                            if (MotIseIvaOfi1.Length != 0 && !MotIseIvaOfi1.Equals("M99"))
                            {
                                ISE_iva = "ISE";
                            }
                            else
                            {
                                ISE_iva = "NA";
                            }

                            child3.InnerText = ISE_iva;
                            child2.AppendChild(child3);

                            child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);

                            iTotBase = MainMod.drdouble(0);
                            child3.InnerText = ValorToXML(iTotBase, numcasasdec);
                            child2.AppendChild(child3);

                            if (!isIlink)
                            {

                                child3 = xml.CreateElement("cbc", "TaxExemptionReasonCode", xmlns_cbc);
                                child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", 1)].ToString();
                                child2.AppendChild(child3);

                                child3 = xml.CreateElement("cbc", "TaxExemptionReason", xmlns_cbc);
                                child3.InnerText = dr[String.Format("MotIseIvaMen{0}", 1)].ToString();
                                child2.AppendChild(child3);

                            }

                            child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                            child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                            child4.SetAttribute("schemeID", "UN/ECE 5153");
                            child4.SetAttribute("schemeAgencyID", "6");
                            child4.InnerText = "VAT";
                            child3.AppendChild(child4);
                            child2.AppendChild(child3);

                            child1.AppendChild(child2);



                            child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                            child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                            child3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                            child2.AppendChild(child3);
                            child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                            // When the first exemption code is empty, the tagged properties fall
                            // back to "M99" and a fixed not-subject text, so these two properties
                            // are never empty.
                            child3.InnerText = MotIseIvaOfi1.Length > 0 ? MotIseIvaOfi1 : "M99";
                            child2.AppendChild(child3);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                            child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                            child3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                            child2.AppendChild(child3);
                            child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                            child3.InnerText = MotIseIvaOfi1.Length > 0 ? MotIseIvaMen1 : "Não sujeito; não tributado (ou similar)";
                            child2.AppendChild(child3);
                            child1.AppendChild(child2);

                            child.AppendChild(child1);

                            child1 = xml.CreateElement("cac", "Price", xmlns_cac);
                            child2 = xml.CreateElement("cbc", "PriceAmount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            // The price is the interest alone, passed with 2 places, while the
                            // line amount also includes the stamp duty.
                            child2.InnerText = ValorToXML(MainMod.drdouble(dr1["ValorJuro"]), 2);
                            child1.AppendChild(child2);

                            child.AppendChild(child1);

                            fatura.AppendChild(child);
                        }
                    }
                    else
                    {
                        // The summary line covers the whole document. Its amount is Total_Valor
                        // minus Total_Desconto, and its price is Total_Valor with 4 places.
                        iNumLinha++;

                        child = xml.CreateElement("cac", "CreditNoteLine", xmlns_cac);
                        child1 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                        child1.InnerText = iNumLinha.ToString();
                        child.AppendChild(child1);

                        child1 = xml.CreateElement("cbc", "CreditedQuantity", xmlns_cbc);
                        child1.InnerText = ValorToXML(1, numcasasdec);
                        child1.SetAttribute("unitCode", "C62");
                        child.AppendChild(child1);

                        child1 = xml.CreateElement("cbc", "LineExtensionAmount", xmlns_cbc);

                        child1.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());

                        iTotBase = MainMod.drdouble(dr["Total_Valor"]) - MainMod.drdouble(dr["Total_Desconto"]);

                        child1.InnerText = ValorToXML(iTotBase, numcasasdec);
                        child.AppendChild(child1);

                        if (MainMod.drdouble(dr["Total_Desconto"]) > 0)
                        {
                            child1 = xml.CreateElement("cac", "AllowanceCharge", xmlns_cac);
                            child2 = xml.CreateElement("cbc", "ChargeIndicator", xmlns_cbc);
                            child2.InnerText = "false";
                            child1.AppendChild(child2);



                            child2 = xml.CreateElement("cbc", "AllowanceChargeReason", xmlns_cbc);
                            child2.InnerText = String.Format("DESCONTO", 1);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "MultiplierFactorNumeric", xmlns_cbc);
                            // The summary discount factor is Total_Desconto over Total_Valor as a
                            // percentage. 10 over 100 gives 10, and the base is Total_Valor.
                            iTotBase = MainMod.drdouble(dr["Total_Desconto"]) / MainMod.drdouble(dr["Total_Valor"])*100;
                            child2.InnerText = ValorToXML(iTotBase, numcasasdec);

                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "Amount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            child2.InnerText = ValorToXML(dr["Total_Desconto"], 2);
                            child1.AppendChild(child2);

                            child2 = xml.CreateElement("cbc", "BaseAmount", xmlns_cbc);
                            child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                            child2.InnerText = ValorToXML(dr["Total_Valor"], 2);
                            child1.AppendChild(child2);
                            child.AppendChild(child1);
                        }

                        child1 = xml.CreateElement("cac", "Item", xmlns_cac);

                        child2 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                        child2.InnerText = dr["DescricaoProdutoVaziaEmpresa"].ToString();
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cac", "ClassifiedTaxCategory", xmlns_cac);
                        child3 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                        String MotIseIvaOfi1 = dr[String.Format("MotIseIvaOfi{0}", 1)].ToString();
                        String ISE_iva2 = "";

                        // The category rule is the same as for the interest lines, but here the
                        // exemption properties are copied as stored, with no "M99" fallback.
                        if (MotIseIvaOfi1.Equals("M99") || MotIseIvaOfi1.Length == 0)
                        {
                            ISE_iva2 = "NA";
                        }
                        else
                        {
                            ISE_iva2 = "ISE";
                        }

                        child3.InnerText = ISE_iva2;
                        child2.AppendChild(child3);
                        child3 = xml.CreateElement("cbc", "Percent", xmlns_cbc);

                        iTotBase = MainMod.drdouble(0);
                        child3.InnerText = ValorToXML(iTotBase, numcasasdec);
                        child2.AppendChild(child3);

                        if (!isIlink)
                        {

                            child3 = xml.CreateElement("cbc", "TaxExemptionReasonCode", xmlns_cbc);
                            child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", 1)].ToString();
                            child2.AppendChild(child3);

                            child3 = xml.CreateElement("cbc", "TaxExemptionReason", xmlns_cbc);
                            child3.InnerText = dr[String.Format("MotIseIvaMen{0}", 1)].ToString();
                            child2.AppendChild(child3);

                        }

                        child3 = xml.CreateElement("cac", "TaxScheme", xmlns_cac);
                        child4 = xml.CreateElement("cbc", "ID", xmlns_cbc);
                        child4.SetAttribute("schemeID", "UN/ECE 5153");
                        child4.SetAttribute("schemeAgencyID", "6");
                        child4.InnerText = "VAT";
                        child3.AppendChild(child4);
                        child2.AppendChild(child3);

                        child1.AppendChild(child2);



                        child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                        child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                        child3.InnerText = "#TAXEXEMPTIONREASONCODE@CLASSIFIEDTAXCATEGORY#";
                        child2.AppendChild(child3);
                        child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                        child3.InnerText = dr[String.Format("MotIseIvaOfi{0}", 1)].ToString();
                        child2.AppendChild(child3);
                        child1.AppendChild(child2);

                        child2 = xml.CreateElement("cac", "AdditionalItemProperty", xmlns_cac);
                        child3 = xml.CreateElement("cbc", "Name", xmlns_cbc);
                        child3.InnerText = "#TAXEXEMPTIONREASON@CLASSIFIEDTAXCATEGORY#";
                        child2.AppendChild(child3);
                        child3 = xml.CreateElement("cbc", "Value", xmlns_cbc);
                        child3.InnerText = dr[String.Format("MotIseIvaMen{0}", 1)].ToString();
                        child2.AppendChild(child3);
                        child1.AppendChild(child2);

                        child.AppendChild(child1);

                        child1 = xml.CreateElement("cac", "Price", xmlns_cac);
                        child2 = xml.CreateElement("cbc", "PriceAmount", xmlns_cbc);
                        child2.SetAttribute("currencyID", dr["DocumentCurrencyCode"].ToString());
                        child2.InnerText = ValorToXML(MainMod.drdouble(dr["Total_Valor"]), 4);
                        child1.AppendChild(child2);

                        child.AppendChild(child1);

                        fatura.AppendChild(child);
                    }
                }

            }

            // The root is attached only after every block is complete, so nothing above depended
            // on the document having a root element.
            xml.AppendChild(fatura);

            // The document is round-tripped through LINQ to XML to prune empty elements. Any
            // descendant whose combined text is empty is removed, together with its subtree. This
            // includes containers such as an address whose fields are all empty, and elements that
            // carry only attributes. The root itself is never removed.
            XElement xml1 = XElement.Parse(xml.OuterXml);
            // Remove on the Descendants sequence copies the matches into a list before removing
            // them, so removing parents and their children in one pass does not disturb the
            // enumeration.
            xml1.Descendants().Where(e => string.IsNullOrEmpty(e.Value)).Remove();

            // The pruned text replaces the DOM contents, which drops the earlier nodes. The
            // declaration must therefore be inserted after this reload.
            xml.LoadXml(xml1.ToString());

            XmlDeclaration xmldecl;
            // XmlDocument.Save writes with the encoding named in the declaration, so setting
            // "UTF-8" here decides the byte encoding of the saved file.
            xmldecl = xml.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "UTF-8";
            xml.InsertBefore(xmldecl, xml.FirstChild);

            // The existing file is deleted and rewritten only when IsFileLocked reports it free.
            // Otherwise an exception naming the path is thrown and nothing is written.
            if (!IsFileLocked(new FileInfo(xmlfilename)))
            {
                File.Delete(xmlfilename);
                xml.Save(xmlfilename);
            }
            else
            {
                throw new Exception(String.Format("Ficheiro em uso! {0}. ", xmlfilename));
            }


        }
    }
}
