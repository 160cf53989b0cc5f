// Stand-in for the back-office COM library VerbaService: items, their pictures and equivalents (see Store.cs).
using System;
using System.IO;
using System.Linq;

namespace VerbaService
{
    public class Produtos
    {
        public cItem Items_Create(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref cItem item)
        {
            cItem it = item;
            string id = (it.Id ?? "").Trim();
            if (id.Length == 0) { return Store.Fail(new cItem(), "O código do produto é obrigatório."); }
            if ((it.ProductName ?? "").Trim().Length == 0) { return Store.Fail(new cItem(), "A descrição do produto é obrigatória."); }
            if (it.UnitPrice < 0) { return Store.Fail(new cItem(), "O preço não pode ser negativo."); }
            return Store.Use(DbPath, true, d =>
            {
                if (d.Items.Any(x => Store.Same(x.Id, id))) { return Store.Fail(new cItem(), "Já existe o produto " + id + "."); }
                cItem n = Store.Copy(it);
                n.Id = id;
                n.Tax = ResolveTax(d, n.Tax);
                n.int_Error = false; n.int_ErrorDesc = "";
                d.Items.Add(n);
                return Store.Copy(n);
            });
        }

        public cItem Items_Update(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref cItem item)
        {
            cItem it = item;
            if (it.UnitPrice < 0) { return Store.Fail(new cItem(), "O preço não pode ser negativo."); }
            return Store.Use(DbPath, true, d =>
            {
                cItem o = d.Items.FirstOrDefault(x => Store.Same(x.Id, it.Id));
                if (o == null) { return Store.Fail(new cItem(), "Produto " + it.Id + " não existe."); }
                if ((it.ProductName ?? "").Trim().Length > 0) { o.ProductName = it.ProductName; }
                if ((it.ProductDescription ?? "").Trim().Length > 0) { o.ProductDescription = it.ProductDescription; }
                if ((it.Unit ?? "").Trim().Length > 0) { o.Unit = it.Unit; }
                // The service sends 0 for a number the request left out: 0 keeps the stored value.
                if (it.UnitPrice != 0) { o.UnitPrice = it.UnitPrice; }
                if (it.Weight != 0) { o.Weight = it.Weight; }
                if (it.Tax != null && ((it.Tax.Id ?? "").Trim().Length > 0 || (it.Tax.TaxName ?? "").Trim().Length > 0)) { o.Tax = ResolveTax(d, it.Tax); }
                return Store.Copy(o);
            });
        }

        public cItem Items_getItemByID(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id, bool Extended)
        {
            string key = id;
            return Store.Use(DbPath, false, d =>
            {
                cItem o = d.Items.FirstOrDefault(x => Store.Same(x.Id, key));
                if (o == null) { return Store.Fail(new cItem(), "Produto " + key + " não existe."); }
                cItem r = Store.Copy(o);
                if (Extended) { Describe(d, r); }
                return r;
            });
        }

        /// <summary>"ok", or the status ("401"/"422") and the reason.</summary>
        public string Items_Delete(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id)
        {
            string key = id, db = DbPath;
            return Store.Use(DbPath, true, d =>
            {
                cItem o = d.Items.FirstOrDefault(x => Store.Same(x.Id, key));
                if (o == null) { return "422 Produto " + key + " não existe."; }
                if (d.Docs.Any(doc => doc.Items.Any(l => Store.Same(l.Id, key)))) { return "422 O produto " + key + " tem movimentos e não pode ser eliminado."; }
                d.Items.Remove(o);
                d.Equivalencias.RemoveAll(e => Store.Same(e.Base, key) || Store.Same(e.Equivalente, key));
                string pic = PicFile(db, key);
                if (File.Exists(pic)) { File.Delete(pic); }
                return "ok";
            });
        }

        /// <summary>Items for the lists: filters by group/family/subfamily, stock, active, sale, one product, a client's past buys.</summary>
        public Array Items_ListAll(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string group, ref string family, ref string subfamily,
            ref bool stockedOnly, ref bool activeOnly, ref string client, ref bool previousBuysOnly, ref string productId, ref bool saleOnly)
        {
            string g = group ?? "", f = family ?? "", s = subfamily ?? "", cli = client ?? "", pid = productId ?? "";
            bool st = stockedOnly, ac = activeOnly, pb = previousBuysOnly, so = saleOnly;
            return Store.Use(DbPath, false, d =>
            {
                var bought = d.Docs.Where(x => Store.Same(x.Client.Code, cli)).SelectMany(x => x.Items).Select(l => l.Id.ToUpperInvariant()).ToList();
                return d.Items.Where(x => (g.Trim().Length == 0 || Store.Same(x.Grupo, g)) && (f.Trim().Length == 0 || Store.Same(x.Familia, f))
                        && (s.Trim().Length == 0 || Store.Same(x.SubFamilia, s)) && (!st || x.CurrentStock > 0) && (!ac || x.Activo)
                        && (pid.Trim().Length == 0 || Store.Same(x.Id, pid)) && (!so || (x.Pro_Promotion ?? "").Trim().Length > 0)
                        && (!pb || bought.Contains(x.Id.ToUpperInvariant())))
                    .Select(x => { cItem r = Store.Copy(x); Describe(d, r); return r; }).ToArray();
            });
        }

        public cEquivalentItemsCOL Items_GetEquivalentItemsBase(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string baseId,
            ref string name, ref string description, ref string group, ref string family, ref string subfamily)
        {
            string b = baseId ?? "", n = name ?? "", de = description ?? "", g = group ?? "", f = family ?? "", s = subfamily ?? "";
            return Store.Use(DbPath, false, d =>
            {
                cEquivalentItemsCOL col = new cEquivalentItemsCOL();
                if (b.Trim().Length > 0 && !d.Items.Any(x => Store.Same(x.Id, b))) { return Store.Fail(col, "Produto " + b + " não existe."); }
                foreach (cItem x in d.Items)
                {
                    if (b.Trim().Length > 0 && !Store.Same(x.Id, b)) { continue; }
                    if (!(Store.Like(x.ProductName, n) || Store.Like(x.ProductDescription, de))) { continue; }
                    if ((g.Trim().Length > 0 && !Store.Same(x.Grupo, g)) || (f.Trim().Length > 0 && !Store.Same(x.Familia, f)) || (s.Trim().Length > 0 && !Store.Same(x.SubFamilia, s))) { continue; }
                    cEquivalentItemBase eb = new cEquivalentItemBase { Id = x.Id, ProductName = x.ProductName, ProductDescription = x.ProductDescription, CurrentStock = x.CurrentStock };
                    foreach (cEquivalencia e in d.Equivalencias.Where(e => Store.Same(e.Base, x.Id)).OrderBy(e => e.Ordem))
                    {
                        cItem q = d.Items.FirstOrDefault(y => Store.Same(y.Id, e.Equivalente));
                        if (q != null) { eb.Equivalents.Add(new cEquivalentItem { Id = q.Id, ProductName = q.ProductName, ProductDescription = q.ProductDescription, CurrentStock = q.CurrentStock, Order = e.Ordem }); }
                    }
                    eb.Interact = eb.Equivalents.Count;
                    if (b.Trim().Length > 0 || eb.Equivalents.Count > 0) { col.Items.Add(eb); }
                }
                return col;
            });
        }

        /// <summary>Keeps the picture at path as the item's picture; "ok" or the reason.</summary>
        public string Items_UpdatePic(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id, ref string path)
        {
            string key = id, src = path, db = DbPath;
            return Store.Use(DbPath, false, d =>
            {
                if (!d.Items.Any(x => Store.Same(x.Id, key))) { return "Produto " + key + " não existe."; }
                if (!File.Exists(src)) { return "Imagem não encontrada."; }
                File.Copy(src, PicFile(db, key), true);
                return "ok";
            });
        }

        /// <summary>A temporary copy of the item's picture (the caller deletes it), or "" when it has none.</summary>
        public string Items_GetPic(ref string StoreId, ref string DbPath, ref string MasterLogo, ref string ExeVersion, ref string id)
        {
            string pic = PicFile(DbPath, id);
            if (!File.Exists(pic)) { return ""; }
            string tmp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.Copy(pic, tmp);
            return tmp;
        }

        static string PicFile(string DbPath, string id)
        {
            string dir = Path.Combine(DbPath, "Pics");
            Directory.CreateDirectory(dir);
            foreach (char c in Path.GetInvalidFileNameChars()) { id = (id ?? "").Replace(c, '_'); }
            return Path.Combine(dir, id.ToUpperInvariant() + ".jpg");
        }

        static void Describe(StoreData d, cItem r)
        {
            r.GrupoDesc = TableDesc(d, "GruposProduto", r.Grupo);
            r.FamiliaDesc = TableDesc(d, "FamiliasProduto", r.Familia);
            r.SubFamiliaDesc = TableDesc(d, "SubFamiliasProduto", r.SubFamilia);
        }

        static string TableDesc(StoreData d, string table, string code)
        {
            cTable t = d.Tables.FirstOrDefault(x => Store.Same(x.Tabela, table) && Store.Same(x.Code, code));
            return t == null ? "" : t.Description;
        }

        /// <summary>The stored tax a line or item names by id or name; else the value sent; else the default tax.</summary>
        internal static cTax ResolveTax(StoreData d, cTax t)
        {
            t = t ?? new cTax();
            cTax s = d.Taxes.FirstOrDefault(x => (t.Id ?? "").Trim().Length > 0 && Store.Same(x.Id, t.Id))
                  ?? d.Taxes.FirstOrDefault(x => (t.TaxName ?? "").Trim().Length > 0 && Store.Same(x.TaxName, t.TaxName));
            if (s != null) { return Store.Copy(s); }
            if (t.TaxValue > 0) { return Store.Copy(t); }
            s = d.Taxes.FirstOrDefault(Iva.IsDefault);
            return s != null ? Store.Copy(s) : Store.Copy(t);
        }
    }
}
