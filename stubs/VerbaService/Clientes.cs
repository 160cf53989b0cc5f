// Stand-in for the back-office COM library VerbaService: clients (see Store.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace VerbaService
{
    public class Clientes
    {
        /// <summary>The service marks a field the request left out with 100 "X": the stored value stays.</summary>
        static readonly string Omitted = new string('X', 100);

        public cClient Clients_Create(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref cClient cl)
        {
            cClient c = cl;
            if ((c.ClientName ?? "").Trim().Length == 0) { return Store.Fail(new cClient(), "O nome do cliente é obrigatório."); }
            return Store.Use(DbPath, true, d =>
            {
                string code = (c.Code ?? "").Trim();
                if (code.Length > 0 && d.Clients.Any(x => Store.Same(x.Code, code))) { return Store.Fail(new cClient(), "Já existe um cliente com o código " + code + "."); }
                if (code.Length == 0)
                {
                    do { d.LastClient++; code = d.LastClient.ToString(); } while (d.Clients.Any(x => Store.Same(x.Code, code)));
                }
                cClient n = Store.Copy(c);
                n.Code = code;
                n.Password = "";
                n.Activo = true;
                n.int_Error = false; n.int_ErrorDesc = "";
                d.Clients.Add(n);
                return Store.Copy(n);
            });
        }

        public cClient getClientByID(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id, ref bool p)
        {
            string key = id;
            return Store.Use(DbPath, false, d =>
            {
                cClient c = d.Clients.FirstOrDefault(x => Store.Same(x.Code, key));
                return c == null ? Store.Fail(new cClient(), "Cliente " + key + " não existe.") : Store.Copy(c);
            });
        }

        /// <summary>The client of that name, or else the first whose name holds it.</summary>
        public cClient getClientByName(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string name, ref bool p)
        {
            string key = (name ?? "").Trim();
            return Store.Use(DbPath, false, d =>
            {
                cClient c = key.Length == 0 ? null : d.Clients.FirstOrDefault(x => Store.Same(x.ClientName, key)) ?? d.Clients.FirstOrDefault(x => Store.Like(x.ClientName, key));
                return c == null ? Store.Fail(new cClient(), "Não existe cliente com o nome " + key + ".") : Store.Copy(c);
            });
        }

        public Array Clients_ListAll(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref bool p, ref string group, ref string family, ref string subfamily,
            ref bool activeOnly, ref string nameLike, ref string country, ref string fiscalIdLike)
        {
            string g = group, f = family, s = subfamily, n = nameLike, co = country, fi = fiscalIdLike;
            bool a = activeOnly;
            return Store.Use(DbPath, false, d => d.Clients
                .Where(x => (g.Trim().Length == 0 || Store.Same(x.Grupo, g)) && (f.Trim().Length == 0 || Store.Same(x.Familia, f))
                    && (s.Trim().Length == 0 || Store.Same(x.SubFamilia, s)) && (!a || x.Activo) && Store.Like(x.ClientName, n)
                    && (co.Trim().Length == 0 || Store.Same(x.Country, co)) && Store.Like(x.FiscalID, fi))
                .Select(Store.Copy).ToArray());
        }

        public cClient Clients_Update(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref cClient cl)
        {
            cClient c = cl;
            return Store.Use(DbPath, true, d =>
            {
                cClient o = d.Clients.FirstOrDefault(x => Store.Same(x.Code, c.Code));
                if (o == null) { return Store.Fail(new cClient(), "Cliente " + c.Code + " não existe."); }
                o.Address = Keep(o.Address, c.Address); o.City = Keep(o.City, c.City); o.Country = KeepIfEmpty(o.Country, c.Country);
                o.Email = Keep(o.Email, c.Email); o.Fax = Keep(o.Fax, c.Fax); o.FiscalID = Keep(o.FiscalID, c.FiscalID);
                o.Language = KeepIfEmpty(o.Language, c.Language); o.Observations = Keep(o.Observations, c.Observations); o.Phone = Keep(o.Phone, c.Phone);
                o.Postal_Code = Keep(o.Postal_Code, c.Postal_Code); o.WebSite = Keep(o.WebSite, c.WebSite); o.SendOptions = KeepIfEmpty(o.SendOptions, c.SendOptions);
                o.pref_Email = KeepIfEmpty(o.pref_Email, c.pref_Email); o.pref_Name = KeepIfEmpty(o.pref_Name, c.pref_Name); o.pref_Phone = KeepIfEmpty(o.pref_Phone, c.pref_Phone);
                if ((c.ClientName ?? "").Trim().Length > 0) { o.ClientName = c.ClientName; }
                if ((c.Login ?? "").Trim().Length > 0) { o.Login = c.Login; }
                return Store.Copy(o);
            });
        }

        static string Keep(string stored, string sent)
        {
            return sent == null || sent == Omitted ? stored : sent;
        }

        /// <summary>Fields the service cannot mark as left out: an empty one keeps the stored value.</summary>
        static string KeepIfEmpty(string stored, string sent)
        {
            return (sent ?? "").Trim().Length == 0 || sent == Omitted ? stored : sent;
        }

        /// <summary>Open balance: invoices and debit notes less credit notes and receipts, final ones only.</summary>
        public cSaldoCliente getSaldoCliente(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id)
        {
            string key = id;
            return Store.Use(DbPath, false, d =>
            {
                cClient c = d.Clients.FirstOrDefault(x => Store.Same(x.Code, key));
                if (c == null) { return Store.Fail(new cSaldoCliente(), "Cliente " + key + " não existe."); }
                return new cSaldoCliente { Codigo = c.Code, Descricao = c.ClientName, DataSaldo = Store.Today(), Saldo = Docs.Movements(d, c.Code).Sum(m => m.Item2) };
            });
        }

        /// <summary>Movements of a client between two dates ("yyyy-mm-dd", empty = open), with running balance.</summary>
        public cExtracto getExtractoCliente(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id, ref string dateFrom, ref string dateTo)
        {
            string key = id, from = (dateFrom ?? "").Trim(), to = (dateTo ?? "").Trim();
            return Store.Use(DbPath, false, d =>
            {
                cClient c = d.Clients.FirstOrDefault(x => Store.Same(x.Code, key));
                if (c == null) { return Store.Fail(new cExtracto(), "Cliente " + key + " não existe."); }
                cExtracto e = new cExtracto { Codigo = c.Code, Descricao = c.ClientName, DataSaldo = to.Length > 0 ? to : Store.Today() };
                decimal saldo = 0;
                foreach (Tuple<cInvoice, decimal> m in Docs.Movements(d, c.Code))
                {
                    if (from.Length > 0 && string.CompareOrdinal(m.Item1.IDate, from) < 0) { saldo += m.Item2; e.SaldoInicial = saldo; continue; }
                    if (to.Length > 0 && string.CompareOrdinal(m.Item1.IDate, to) > 0) { continue; }
                    saldo += m.Item2;
                    e.Linhas.Add(new cExtractoLinha
                    {
                        Data = m.Item1.IDate, Tipo = m.Item1.typee, TipoDesc = Docs.TypeName(m.Item1.typee), Numero = m.Item1.sequence_number, DocId = m.Item1.Id,
                        Total = Math.Abs(m.Item2), Natureza = m.Item2 >= 0 ? "D" : "C", Saldo = saldo
                    });
                }
                e.SaldoFinal = saldo;
                return e;
            });
        }

        /// <summary>The client whose login and password these are.</summary>
        public cClient ValidaPassword(string StoreId, string DbPath, string MasterLogo, string ExeVersion, string login, string password)
        {
            return Store.Use(DbPath, false, d =>
            {
                cClient c = d.Clients.FirstOrDefault(x => (login ?? "").Trim().Length > 0 && Store.Same(x.Login, login));
                if (c == null || (c.Password ?? "").Length == 0 || c.Password != (password ?? "")) { return Store.Fail(new cClient(), "Login ou password inválidos."); }
                return Store.Copy(c);
            });
        }

        public cTable MudaPassword(string StoreId, string DbPath, string MasterLogo, string ExeVersion, string clientId, string oldPassword, string newPassword)
        {
            return Store.Use(DbPath, true, d =>
            {
                cClient c = d.Clients.FirstOrDefault(x => Store.Same(x.Code, clientId));
                if (c == null) { return Store.Fail(new cTable(), "Cliente " + clientId + " não existe."); }
                if ((c.Password ?? "") != (oldPassword ?? "")) { return Store.Fail(new cTable(), "A password atual não está correta."); }
                if ((newPassword ?? "").Trim().Length == 0) { return Store.Fail(new cTable(), "A nova password não pode ser vazia."); }
                c.Password = newPassword;
                return new cTable { Code = c.Code, Description = c.ClientName };
            });
        }
    }
}
