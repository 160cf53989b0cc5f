// The iLink entry points of IeInvoicing, the fields and helpers the XML generators share, and
// the small types they use (Iva, AgrupaIva, OutImpSemIva, StringExt).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;

namespace CyveVel
{
    /// <summary>Event source interface of eInvoicing (it raises no events).</summary>
    [Guid("3C0F7B52-6E43-4C55-9A0C-1D6A2B9E4F11")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface eInvoicing_Events
    {
    }

    public partial class eInvoicing
    {
        /// <summary>The company database is a back-office one (name starting "verba"): getSQLStatement reads its columns.</summary>
        private bool isVerba = false;

        /// <summary>Decimal places of amounts, rates and quantities in the XML.</summary>
        private int numcasasdec = 2;

        /// <summary>Other taxes not subject to VAT of the line being written.</summary>
        private List<OutImpSemIva> lista_outImpsemIva = new List<OutImpSemIva>();

        public string Processa_Invoice_iLink(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string authToken, string entityKey, string sslpwd, bool assinaxml)
        {
            return Processa_iLink(1, server, db, uid, pwd, pdffilename, tipo, numero, ano, xmlfilename, sendWS, endPointAddress, authToken, entityKey, sslpwd, assinaxml);
        }

        public string Processa_DebitNote_iLink(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string authToken, string entityKey, string sslpwd, bool assinaxml)
        {
            return Processa_iLink(2, server, db, uid, pwd, pdffilename, tipo, numero, ano, xmlfilename, sendWS, endPointAddress, authToken, entityKey, sslpwd, assinaxml);
        }

        public string Processa_CreditNote_iLink(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string authToken, string entityKey, string sslpwd, bool assinaxml)
        {
            return Processa_iLink(3, server, db, uid, pwd, pdffilename, tipo, numero, ano, xmlfilename, sendWS, endPointAddress, authToken, entityKey, sslpwd, assinaxml);
        }

        /// <summary>
        /// The eSPap flow for iLink (kind 1 invoice, 2 debit note, 3 credit note): generates with
        /// isIlink true, signs if asked, and sends through cILink.
        /// </summary>
        private string Processa_iLink(int kind, string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, bool sendWS, string endPointAddress, string authToken, string entityKey, string sslpwd, bool assinaxml)
        {
            string RetVal = "";
            isVerba = db.ToLower().Trim().StartsWith("verba");
            conn = new SqlConnection();
            conn.ConnectionString = MainMod.ConnStrManual(server, db, uid, pwd);
            try
            {
                conn.Open();

                int iTipoMoradaNotaCredito = 3;
                SqlCommand cmd = new SqlCommand("Select TipoMoradaNotaCredito from eInv_Config ", conn);
                if (kind == 3)
                {
                    try
                    {
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.Read()) { iTipoMoradaNotaCredito = MainMod.drint(dr["TipoMoradaNotaCredito"]); }
                        }
                    }
                    catch (Exception ex) { }
                }

                DataTable moDt = new DataTable();
                cmd = new SqlCommand(getSQLStatement(iTipoMoradaNotaCredito), conn);
                cmd.Parameters.Add("@tipo", SqlDbType.VarChar, 3).Value = tipo;
                cmd.Parameters.Add("@numero", SqlDbType.VarChar, 8).Value = numero;
                cmd.Parameters.Add("@ano", SqlDbType.VarChar, 4).Value = ano;
                new SqlDataAdapter(cmd).Fill(moDt);

                if (moDt.Rows.Count > 0)
                {
                    if (kind == 1) { doInvoice_eSPap(moDt, pdffilename, xmlfilename, true); }
                    else if (kind == 2) { doDebitNote_eSPap(moDt, pdffilename, xmlfilename, true); }
                    else { doCreditNote_eSPap(moDt, pdffilename, xmlfilename, true); }

                    if (assinaxml)
                    {
                        cSign s = new cSign();
                        s.Init(server, db, uid, pwd, sslpwd);
                        s.SignFile(xmlfilename, true);
                    }

                    if (sendWS)
                    {
                        // Success returns the id the service issued; its errors come back as exp_ text.
                        ILink_Documento r = cILink.SendDocument(endPointAddress, authToken, entityKey, xmlfilename);
                        if (!r.success)
                        { throw new Exception(string.Join("<@>", r.response.errors ?? new string[0])); }
                        RetVal = r.response.id;
                    }
                }
                else
                {
                    RetVal = string.Format("exp_Não existem registos!");
                }
            }
            catch (Exception ex)
            {
                RetVal = string.Format("exp_{0}", ex.Message);
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }
            return RetVal;
        }

        /// <summary>An amount as the XML writes it: invariant culture, casas decimal places.</summary>
        private string ValorToXML(object valor, int casas)
        {
            return Math.Round(MainMod.drdouble(valor), casas, MidpointRounding.AwayFromZero).ToString("F" + casas, CultureInfo.InvariantCulture);
        }

        /// <summary>Throws naming the required fields of the header row (or, with linha, of a line) that are empty.</summary>
        private void ValidaCamposObrigatorios(DataRow row, bool linha = false)
        {
            string[] campos = linha
                ? new[] { "MP_Descricao", "MP_IvaTab" }
                : new[] { "ID", "Issue_Date", "DocumentCurrencyCode", "AccountingSupplierParty_ID", "AccountingSupplierParty_Name", "AccountingSupplierParty_Country", "AccountingCustomerParty_ID", "AccountingCustomerParty_Name", "AccountingCustomerParty_Country" };
            List<string> falta = new List<string>();
            foreach (string c in campos)
            {
                if (row[c].ToString().Trim().Length == 0) { falta.Add(c); }
            }
            if (falta.Count > 0)
            {
                throw new Exception(string.Format("Campos obrigatórios por preencher{0}: {1}", linha ? " na linha " + row["MP_Codigo"] : "", string.Join(", ", falta)));
            }
        }

        /// <summary>The number of the certified program in NotaCertificacao ("... n.º 1234/AT"), or "".</summary>
        private string CertNumber(object notaCertificacao)
        {
            Match m = Regex.Match(notaCertificacao.ToString(), @"(\d+)\s*/\s*AT");
            return m.Success ? m.Groups[1].Value : "";
        }

        /// <summary>A file name of plain characters (letters, digits, . _ -) of at most 50, extension kept.</summary>
        private string EstrangulaFilenames(string filename)
        {
            string plain = Regex.Replace(filename.Normalize(NormalizationForm.FormD), @"\p{Mn}", "");
            plain = Regex.Replace(plain, @"[^A-Za-z0-9._-]", "_");
            string ext = Path.GetExtension(plain);
            string name = Path.GetFileNameWithoutExtension(plain);
            return name.Substring(0, Math.Min(name.Length, 50 - ext.Length)) + ext;
        }

        /// <summary>Whether another process holds the file open; false when it does not exist.</summary>
        private bool IsFileLocked(FileInfo file)
        {
            if (!file.Exists) { return false; }
            try
            {
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
            catch (IOException)
            {
                return true;
            }
            return false;
        }

        /// <summary>Rewrites the file without a leading UTF-8 byte order mark.</summary>
        private void RemoveFileUTF8_BOM(string filename)
        {
            byte[] b = File.ReadAllBytes(filename);
            if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
            {
                File.WriteAllBytes(filename, b.Skip(3).ToArray());
            }
        }

        /// <summary>SAF-T's "not subject" tax code NS is written as the e-invoice's NA, in every *Saft_TaxCode column.</summary>
        private void Martelar_Registos_Saft_TaxCode_NS_NA(ref DataTable dt)
        {
            foreach (DataColumn c in dt.Columns)
            {
                if (!c.ColumnName.EndsWith("Saft_TaxCode")) { continue; }
                c.ReadOnly = false;
                foreach (DataRow r in dt.Rows)
                {
                    if (r[c].ToString().Trim() == "NS") { r[c] = "NA"; }
                }
            }
        }
    }

    /// <summary>One VAT slot of a document.</summary>
    public class Iva
    {
        public string cod, desc, saft_taxcode, motiseivaofi, motiseivaofimen;
        public double incidencia, val, taxa;

        public Iva(string cod, double incidencia, double val, double taxa, string desc, string saft_taxcode, string motiseivaofi, string motiseivaofimen)
        {
            this.cod = cod; this.incidencia = incidencia; this.val = val; this.taxa = taxa; this.desc = desc;
            this.saft_taxcode = saft_taxcode; this.motiseivaofi = motiseivaofi; this.motiseivaofimen = motiseivaofimen;
        }
    }

    /// <summary>VAT slots grouped by tax category (SAF-T code, rate, exemption reason): their bases and amounts are summed.</summary>
    public class AgrupaIva
    {
        private readonly List<Iva> lista = new List<Iva>();

        public int Count { get { return lista.Count; } }

        public Iva this[int i] { get { return lista[i]; } }

        public void Add(Iva iva)
        {
            Iva igual = lista.Find(x => x.saft_taxcode == iva.saft_taxcode && x.taxa == iva.taxa && x.motiseivaofi == iva.motiseivaofi);
            if (igual == null) { lista.Add(iva); return; }
            igual.incidencia += iva.incidencia;
            igual.val += iva.val;
        }
    }

    /// <summary>Another tax of a line that is not subject to VAT.</summary>
    public class OutImpSemIva
    {
    }

    public static class StringExt
    {
        /// <summary>At most max characters of s.</summary>
        public static string Max(this string s, int max)
        {
            if (s == null) { return ""; }
            return s.Length > max ? s.Substring(0, max) : s;
        }

        /// <summary>Runs of blanks and control characters squeezed to one space, trimmed, at most max characters.</summary>
        public static string EspremeChrEsp(this string s, int max)
        {
            return Regex.Replace(s ?? "", @"[\s\p{Cc}]+", " ").Trim().Max(max);
        }
    }
}
