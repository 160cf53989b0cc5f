// Stand-in for the back-office COM library VerbaService: taxes and code tables (see Store.cs).
using System;
using System.Linq;

namespace VerbaService
{
    public class Iva
    {
        public cTax Tax_Create(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, string Options, ref cTax tax)
        {
            cTax t = tax;
            if ((t.TaxName ?? "").Trim().Length == 0) { return Store.Fail(new cTax(), "O nome do imposto é obrigatório."); }
            if (t.TaxValue < 0 || t.TaxValue > 100) { return Store.Fail(new cTax(), "A taxa tem de estar entre 0 e 100."); }
            return Store.Use(DbPath, true, d =>
            {
                string id = (t.Id ?? "").Trim();
                if (id.Length > 0 && d.Taxes.Any(x => Store.Same(x.Id, id))) { return Store.Fail(new cTax(), "Já existe o imposto " + id + "."); }
                if (id.Length == 0)
                {
                    do { d.LastTax++; id = d.LastTax.ToString(); } while (d.Taxes.Any(x => Store.Same(x.Id, id)));
                }
                cTax n = Store.Copy(t);
                n.Id = id;
                n.int_Error = false; n.int_ErrorDesc = "";
                if (IsDefault(n)) { foreach (cTax o in d.Taxes) { o.TaxDefault = "0"; } }
                d.Taxes.Add(n);
                return Store.Copy(n);
            });
        }

        public cTax getTaxByCodigo(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id)
        {
            string key = id;
            return Store.Use(DbPath, false, d =>
            {
                cTax t = d.Taxes.FirstOrDefault(x => Store.Same(x.Id, key));
                return t == null ? Store.Fail(new cTax(), "Imposto " + key + " não existe.") : Store.Copy(t);
            });
        }

        public Array Tax_ListAll(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion)
        {
            return Store.Use(DbPath, false, d => d.Taxes.Select(Store.Copy).ToArray());
        }

        internal static bool IsDefault(cTax t)
        {
            string v = (t.TaxDefault ?? "").Trim().ToLowerInvariant();
            return v == "1" || v == "true" || v == "yes" || v == "sim";
        }
    }

    /// <summary>The back office's code tables: MotivosIsencao, PagaComo, Paises, Grupos/Familias/SubFamilias Produto/Cliente.</summary>
    public class Tabelas
    {
        public Array getTabela(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string tabela)
        {
            string name = tabela;
            return Store.Use(DbPath, false, d => d.Tables.Where(x => Store.Same(x.Tabela, name)).Select(Store.Copy).ToArray());
        }
    }
}
