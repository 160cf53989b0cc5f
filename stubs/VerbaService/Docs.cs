// Stand-in for the back-office COM library VerbaService: documents, their states, payments, PDF and
// e-mail (see Store.cs). Documents are created as drafts; "finalized" numbers them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace VerbaService
{
    public class Docs
    {
        static readonly Dictionary<string, string[]> Kinds = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "invoice", new[] { "FT", "Fatura", "D" } }, { "invoicereceipt", new[] { "FR", "Fatura-recibo", "" } },
            { "simplifiedinvoice", new[] { "FS", "Fatura simplificada", "" } }, { "creditnote", new[] { "NC", "Nota de crédito", "C" } },
            { "debitnote", new[] { "ND", "Nota de débito", "D" } }, { "transport", new[] { "GT", "Guia de transporte", "" } },
            { "shipping", new[] { "GR", "Guia de remessa", "" } }, { "devolution", new[] { "GD", "Guia de devolução", "" } },
            { "quote", new[] { "OR", "Orçamento", "" } }, { "proforma", new[] { "PF", "Fatura pró-forma", "" } },
            { "receipt", new[] { "RC", "Recibo", "C" } },
        };

        internal static string TypeName(string type)
        {
            string[] k;
            return Kinds.TryGetValue(type ?? "", out k) ? k[1] : type;
        }

        /// <summary>Signed movements of a client's account: final documents that are debits (+) or credits (-).</summary>
        internal static List<Tuple<cInvoice, decimal>> Movements(StoreData d, string client)
        {
            List<Tuple<cInvoice, decimal>> r = new List<Tuple<cInvoice, decimal>>();
            foreach (cInvoice x in d.Docs.Where(x => Store.Same(x.Client.Code, client) && (x.Status == "final" || x.Status == "settled")).OrderBy(x => x.IDate).ThenBy(x => int.Parse(x.Id)))
            {
                // Settled by a change of state, without receipts: paid outside, nothing open.
                if (x.Status == "settled" && !d.Docs.Any(r => r.typee == "receipt" && r.Related.Contains(x.Id))) { continue; }
                string nature = Kinds[x.typee][2];
                if (nature == "D") { r.Add(Tuple.Create(x, x.Total)); }
                else if (nature == "C") { r.Add(Tuple.Create(x, -x.Total)); }
            }
            return r;
        }

        /// <summary>Creates a document when serieOrId is empty, else updates the draft of that id.</summary>
        public cInvoice Doc_Create_Update(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string serieOrId, ref string type, ref cInvoice doc)
        {
            string id = (serieOrId ?? "").Trim(), kind = (type ?? "").Trim();
            cInvoice src = doc;
            if (id.Length == 0 && (!Kinds.ContainsKey(kind) || Store.Same(kind, "receipt"))) { return Store.Fail(new cInvoice(), "Tipo de documento inválido: " + kind + "."); }
            return Store.Use(DbPath, true, d =>
            {
                cInvoice o = null;
                if (id.Length > 0)
                {
                    o = d.Docs.FirstOrDefault(x => x.Id == id);
                    if (o == null) { return Store.Fail(new cInvoice(), "Documento " + id + " não existe."); }
                    if (o.Status != "draft") { return Store.Fail(new cInvoice(), "O documento " + o.sequence_number + " não é um rascunho e não pode ser alterado."); }
                }
                if (src.Items == null || src.Items.Count == 0) { return Store.Fail(new cInvoice(), "O documento não tem linhas."); }
                cInvoice n = Store.Copy(src);
                string error = Compute(d, n);
                if (error.Length == 0) { error = ResolveClient(d, n); }
                if (error.Length > 0) { return Store.Fail(new cInvoice(), error); }
                if (n.IDate.Length == 0) { n.IDate = o != null ? o.IDate : Store.Today(); }
                if (n.DueDate.Length == 0) { n.DueDate = o != null ? o.DueDate : n.IDate; }
                if (o == null)
                {
                    d.LastDoc++;
                    n.Id = d.LastDoc.ToString(CultureInfo.InvariantCulture);
                    n.typee = kind.ToLowerInvariant();
                    d.Docs.Add(n);
                }
                else
                {
                    n.Id = o.Id;
                    n.typee = o.typee;
                    n.Related = o.Related;
                    d.Docs[d.Docs.IndexOf(o)] = n;
                }
                n.Status = "draft";
                n.sequence_number = "";
                n.archived = "false";
                n.int_Error = false; n.int_ErrorDesc = "";
                return Store.Copy(n);
            });
        }

        /// <summary>Finds the client by code, else creates it from the document's client data.</summary>
        static string ResolveClient(StoreData d, cInvoice n)
        {
            cClient c = n.Client ?? new cClient();
            cClient s = (c.Code ?? "").Trim().Length > 0 ? d.Clients.FirstOrDefault(x => Store.Same(x.Code, c.Code)) : null;
            if (s == null)
            {
                if ((c.Code ?? "").Trim().Length > 0) { return "Cliente " + c.Code + " não existe."; }
                if ((c.ClientName ?? "").Trim().Length == 0) { return "O documento não tem cliente."; }
                s = d.Clients.FirstOrDefault(x => Store.Same(x.ClientName, c.ClientName) && Store.Same(x.FiscalID, c.FiscalID));
                if (s == null)
                {
                    s = Store.Copy(c);
                    do { d.LastClient++; s.Code = d.LastClient.ToString(CultureInfo.InvariantCulture); } while (d.Clients.Any(x => x != s && Store.Same(x.Code, s.Code)));
                    s.Password = ""; s.Activo = true;
                    d.Clients.Add(s);
                }
            }
            cClient snap = Store.Copy(s);
            foreach (var f in new[] { "ClientName", "FiscalID", "Country", "Address", "City", "Postal_Code" })
            {
                var fi = typeof(cClient).GetField(f);
                string v = (string)fi.GetValue(c);
                if ((v ?? "").Trim().Length > 0) { fi.SetValue(snap, v); }
            }
            snap.Password = "";
            n.Client = snap;
            return "";
        }

        /// <summary>Fills each line from the stored item and tax, and the line and document totals.</summary>
        static string Compute(StoreData d, cInvoice n)
        {
            decimal sum = 0, disc = 0, net = 0, tax = 0;
            foreach (cItem l in n.Items)
            {
                cItem s = (l.Id ?? "").Trim().Length > 0 ? d.Items.FirstOrDefault(x => Store.Same(x.Id, l.Id)) : null;
                if (s == null && (l.ProductName ?? "").Trim().Length == 0) { return "Produto " + l.Id + " não existe."; }
                if (s != null)
                {
                    if ((l.ProductName ?? "").Trim().Length == 0) { l.ProductName = s.ProductName; }
                    if ((l.ProductDescription ?? "").Trim().Length == 0) { l.ProductDescription = s.ProductDescription; }
                    if ((l.Unit ?? "").Trim().Length == 0) { l.Unit = s.Unit; }
                    if (l.UnitPrice == 0) { l.UnitPrice = s.UnitPrice; }
                    if (l.Tax == null || ((l.Tax.Id ?? "").Trim().Length == 0 && (l.Tax.TaxName ?? "").Trim().Length == 0 && l.Tax.TaxValue == 0)) { l.Tax = s.Tax; }
                    l.Weight = s.Weight;
                }
                if (l.Quantity <= 0) { return "A quantidade da linha " + l.ProductName + " tem de ser positiva."; }
                if (l.UnitPrice < 0) { return "O preço da linha " + l.ProductName + " não pode ser negativo."; }
                l.Tax = Produtos.ResolveTax(d, l.Tax);
                decimal gross = R(l.UnitPrice * l.Quantity);
                decimal left = gross * (1 - l.Discount / 100);
                if (l.Discount_Ex != null) { left = left * (1 - l.Discount_Ex.Desc1 / 100) * (1 - l.Discount_Ex.Desc2 / 100) * (1 - l.Discount_Ex.Desc3 / 100); }
                l.SubTotal = R(left);
                l.DiscountAmount = gross - l.SubTotal;
                l.TaxAmount = R(l.SubTotal * l.Tax.TaxValue / 100);
                l.Total = l.SubTotal + l.TaxAmount;
                sum += gross; disc += l.DiscountAmount; net += l.SubTotal; tax += l.TaxAmount;
            }
            n.sum_valorIliq = sum; n.Discount = disc; n.before_taxes = net; n.taxes = tax; n.Total = net + tax;
            return "";
        }

        /// <summary>Rounded to cents, always written with two decimals.</summary>
        static decimal R(decimal v) { return Math.Round(v, 2, MidpointRounding.AwayFromZero) + 0.00m; }

        public cInvoice Doc_Get(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id, string SerieID)
        {
            string key = (id ?? "").Trim();
            return Store.Use(DbPath, false, d =>
            {
                cInvoice o = d.Docs.FirstOrDefault(x => x.Id == key);
                return o == null ? Store.Fail(new cInvoice(), "Documento " + key + " não existe.") : Store.Copy(o);
            });
        }

        /// <summary>States: finalized, deleted (drafts), canceled, settled, unsettled.</summary>
        public cInvoice Doc_ChangeState(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string SerieID, ref string id, ref string state, ref string mechanism)
        {
            string key = (id ?? "").Trim(), st = (state ?? "").Trim().ToLowerInvariant(), mech = (mechanism ?? "").Trim();
            return Store.Use(DbPath, true, d =>
            {
                cInvoice o = d.Docs.FirstOrDefault(x => x.Id == key);
                if (o == null) { return Store.Fail(new cInvoice(), "Documento " + key + " não existe."); }
                switch (st)
                {
                    case "finalized":
                        if (o.Status != "draft") { return Store.Fail(new cInvoice(), "Só um rascunho pode ser finalizado."); }
                        string prefix = Kinds[o.typee][0], year = o.IDate.Length >= 4 ? o.IDate.Substring(0, 4) : DateTime.Today.Year.ToString();
                        int count = d.Docs.Count(x => x.typee == o.typee && x.sequence_number.StartsWith(prefix + " " + year + "/")) + 1;
                        o.sequence_number = string.Format("{0} {1}/{2}", prefix, year, count);
                        o.Status = Kinds[o.typee][2] == "D" ? "final" : (o.typee == "invoicereceipt" || o.typee == "simplifiedinvoice" ? "settled" : "final");
                        break;
                    case "deleted":
                        if (o.Status != "draft") { return Store.Fail(new cInvoice(), "Só um rascunho pode ser eliminado."); }
                        d.Docs.Remove(o);
                        o.Status = "deleted";
                        return Store.Copy(o);
                    case "canceled":
                        if (o.Status != "final" && o.Status != "settled") { return Store.Fail(new cInvoice(), "Só um documento finalizado pode ser anulado."); }
                        if (d.Docs.Any(x => x.typee == "receipt" && x.Status != "canceled" && x.Related.Contains(o.Id))) { return Store.Fail(new cInvoice(), "O documento tem pagamentos e não pode ser anulado."); }
                        o.Status = "canceled";
                        break;
                    case "settled":
                        if (o.Status != "final") { return Store.Fail(new cInvoice(), "Só um documento finalizado pode ser liquidado."); }
                        o.Status = "settled";
                        o.PaymentMechanism = mech;
                        break;
                    case "unsettled":
                        if (o.Status != "settled") { return Store.Fail(new cInvoice(), "O documento não está liquidado."); }
                        o.Status = "final";
                        break;
                    default:
                        return Store.Fail(new cInvoice(), "Estado inválido: " + st + ".");
                }
                return Store.Copy(o);
            });
        }

        /// <summary>Records a payment of a final invoice or debit note as a receipt; settles it when nothing is left open.</summary>
        public cInvoice Doc_Pay(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, string Operation, ref string docId, decimal amount, string mechanism, string note, string date)
        {
            string key = (docId ?? "").Trim();
            return Store.Use(DbPath, true, d =>
            {
                cInvoice o = d.Docs.FirstOrDefault(x => x.Id == key);
                if (o == null) { return Store.Fail(new cInvoice(), "Documento " + key + " não existe."); }
                if (Kinds[o.typee][2] != "D" || o.Status != "final") { return Store.Fail(new cInvoice(), "O documento " + key + " não está em aberto."); }
                decimal paid = d.Docs.Where(x => x.typee == "receipt" && x.Status != "canceled" && x.Related.Contains(o.Id)).Sum(x => x.Total);
                if (amount <= 0 || amount > o.Total - paid) { return Store.Fail(new cInvoice(), string.Format(CultureInfo.InvariantCulture, "O valor tem de estar entre 0 e {0:0.00}.", o.Total - paid)); }
                d.LastDoc++;
                string day = (date ?? "").Length == 10 ? date : Store.Today();
                int count = d.Docs.Count(x => x.typee == "receipt" && x.sequence_number.StartsWith("RC " + day.Substring(0, 4) + "/")) + 1;
                cInvoice r = new cInvoice
                {
                    Id = d.LastDoc.ToString(CultureInfo.InvariantCulture), typee = "receipt", Status = "final", archived = "false", IDate = day, DueDate = day,
                    sequence_number = string.Format("RC {0}/{1}", day.Substring(0, 4), count), Client = Store.Copy(o.Client), Observations = note ?? "",
                    PaymentMechanism = mechanism ?? "", sum_valorIliq = amount, before_taxes = amount, Total = amount, CambioCurrency = o.CambioCurrency
                };
                r.Related.Add(o.Id);
                o.Related.Add(r.Id);
                d.Docs.Add(r);
                if (paid + amount == o.Total) { o.Status = "settled"; }
                return Store.Copy(r);
            });
        }

        /// <summary>Documents matching the filters (dates "yyyy-mm-dd"; empty filters match all).</summary>
        public Array Doc_ListAll(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string text, ref string type, ref string status,
            ref string dateFrom, ref string dateTo, ref string dueFrom, ref string dueTo, ref decimal totalFrom, ref decimal totalTo, ref string country, ref string fiscalIdLike, ref string client)
        {
            string tx = text ?? "", ty = type ?? "", stt = status ?? "", df = dateFrom ?? "", dt = dateTo ?? "", uf = dueFrom ?? "", ut = dueTo ?? "", co = country ?? "", fi = fiscalIdLike ?? "", cl = client ?? "";
            decimal tf = totalFrom, tt = totalTo;
            return Store.Use(DbPath, false, d => d.Docs.Where(x =>
                    (ty.Trim().Length == 0 || Store.Same(x.typee, ty)) && (stt.Trim().Length == 0 || Store.Same(x.Status, stt))
                    && (tx.Trim().Length == 0 || Store.Like(x.Client.ClientName, tx) || Store.Like(x.sequence_number, tx) || Store.Like(x.Observations, tx) || Store.Like(x.Reference, tx))
                    && (df.Length == 0 || string.CompareOrdinal(x.IDate, df) >= 0) && (dt.Length == 0 || string.CompareOrdinal(x.IDate, dt) <= 0)
                    && (uf.Length == 0 || string.CompareOrdinal(x.DueDate, uf) >= 0) && (ut.Length == 0 || string.CompareOrdinal(x.DueDate, ut) <= 0)
                    && (tf == 0 || x.before_taxes >= tf) && (tt == 0 || x.before_taxes <= tt)
                    && (co.Trim().Length == 0 || Store.Same(x.Client.Country, co)) && Store.Like(x.Client.FiscalID, fi) && (cl.Trim().Length == 0 || Store.Same(x.Client.Code, cl)))
                .OrderBy(x => int.Parse(x.Id, CultureInfo.InvariantCulture)).Select(Store.Copy).ToArray());
        }

        /// <summary>The documents linked with this one: its receipts, or the documents a receipt pays (one entry with the error when it does not exist).</summary>
        public Array Doc_Related(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id)
        {
            string key = (id ?? "").Trim();
            return Store.Use(DbPath, false, d =>
            {
                cInvoice o = d.Docs.FirstOrDefault(x => x.Id == key);
                if (o == null) { return new[] { Store.Fail(new cInvoice(), "Documento " + key + " não existe.") }; }
                return d.Docs.Where(x => o.Related.Contains(x.Id)).Select(Store.Copy).ToArray();
            });
        }

        /// <summary>Writes the document as a PDF in the temporary folder and returns its path ("" when it does not exist).</summary>
        public string CreatePDF(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id, ref string SerieID, ref bool SecondCopy, ref string Printer)
        {
            string key = (id ?? "").Trim();
            bool copy = SecondCopy;
            cInvoice o = Store.Use(DbPath, false, d => d.Docs.FirstOrDefault(x => x.Id == key));
            if (o == null) { return ""; }
            List<string> lines = new List<string>();
            lines.Add(string.Format("{0} {1}{2}", TypeName(o.typee), o.Status == "draft" ? "(rascunho)" : o.sequence_number, copy ? " - 2.a via" : " - Original"));
            lines.Add("Data: " + o.IDate + "   Vencimento: " + o.DueDate + "   Estado: " + o.Status);
            lines.Add("Cliente: " + o.Client.Code + " " + o.Client.ClientName + "   NIF: " + o.Client.FiscalID);
            lines.Add(o.Client.Address + " " + o.Client.Postal_Code + " " + o.Client.City + " " + o.Client.Country);
            lines.Add("");
            foreach (cItem l in o.Items)
            {
                lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1}  {2:0.###} x {3:0.00}  IVA {4:0.##}%  {5:0.00}", l.Id, l.ProductName, l.Quantity, l.UnitPrice, l.Tax.TaxValue, l.Total));
            }
            lines.Add("");
            lines.Add(string.Format(CultureInfo.InvariantCulture, "Ilíquido {0:0.00}  Desconto {1:0.00}  Base {2:0.00}  IVA {3:0.00}  Total {4:0.00} {5}", o.sum_valorIliq, o.Discount, o.before_taxes, o.taxes, o.Total, o.CambioCurrency));
            if ((o.Observations ?? "").Length > 0) { lines.Add("Obs: " + o.Observations); }
            string path = Path.Combine(Path.GetTempPath(), "Doc" + o.Id + "_" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(path, Pdf.Write(lines));
            return path;
        }

        /// <summary>Sends the PDF: the message is dropped as an .eml file in the company's Mail folder.</summary>
        public string SendByEmail(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string pdf, ref string to, ref string cc, ref string bcc, ref string subject, ref string body)
        {
            if ((to ?? "").Trim().Length == 0) { throw new InvalidOperationException("O documento não tem destinatário."); }
            string drop = Path.Combine(DbPath, "Mail");
            Directory.CreateDirectory(drop);
            using (MailMessage m = new MailMessage("verba@localhost", to.Trim()))
            {
                foreach (string a in (cc ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)) { m.CC.Add(a.Trim()); }
                foreach (string a in (bcc ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)) { m.Bcc.Add(a.Trim()); }
                m.Subject = subject ?? "";
                m.Body = body ?? "";
                m.Attachments.Add(new Attachment(pdf, "application/pdf"));
                using (SmtpClient smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = drop })
                {
                    smtp.Send(m);
                }
            }
            return "ok";
        }
    }
}
