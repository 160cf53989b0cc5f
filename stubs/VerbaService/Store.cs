// Stand-in for the back-office COM library VerbaService (outside code; the real one is a COM server
// over the company's SQL Server database). This one keeps each company's data in one XML file,
// VerbaStore.xml, in the company folder the service passes as DbPath (MainMod.getConfig makes it
// <config>/ObbeRix/Verba<Codigo>), with item pictures under Pics/, and e-mails dropped as .eml
// files under Mail/. Errors come back through int_Error/int_ErrorDesc, as the COM library does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace VerbaService
{
    public class StoreData
    {
        public int LastClient, LastDoc, LastTax;
        public List<cClient> Clients = new List<cClient>();
        public List<cItem> Items = new List<cItem>();
        public List<cTax> Taxes = new List<cTax>();
        public List<cInvoice> Docs = new List<cInvoice>();
        public List<cTable> Tables = new List<cTable>();
        public List<cEquivalencia> Equivalencias = new List<cEquivalencia>();
    }

    internal static class Store
    {
        static readonly object sync = new object();
        static readonly XmlSerializer ser = new XmlSerializer(typeof(StoreData));
        internal static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static string FileOf(string DbPath)
        {
            if (string.IsNullOrEmpty(DbPath)) { throw new InvalidOperationException("Empresa sem base de dados."); }
            Directory.CreateDirectory(DbPath);
            return Path.Combine(DbPath, "VerbaStore.xml");
        }

        /// <summary>Runs work on the company's data and saves it when save is true.</summary>
        internal static T Use<T>(string DbPath, bool save, Func<StoreData, T> work)
        {
            lock (sync)
            {
                string file = FileOf(DbPath);
                StoreData data;
                if (File.Exists(file))
                {
                    using (FileStream fs = File.OpenRead(file)) { data = (StoreData)ser.Deserialize(fs); }
                }
                else
                {
                    data = NewCompany();
                    save = true;
                }
                T result = work(data);
                if (save)
                {
                    string tmp = file + ".tmp";
                    using (FileStream fs = File.Create(tmp)) { ser.Serialize(fs, data); }
                    if (File.Exists(file)) { File.Delete(file); }
                    File.Move(tmp, file);
                }
                return result;
            }
        }

        /// <summary>A new company database comes with the standard taxes and code tables.</summary>
        static StoreData NewCompany()
        {
            StoreData d = new StoreData();
            d.Taxes.Add(new cTax { Id = "1", TaxName = "Taxa Normal", TaxValue = 23, TaxRegion = "PT", TaxDefault = "1" });
            d.Taxes.Add(new cTax { Id = "2", TaxName = "Taxa Intermédia", TaxValue = 13, TaxRegion = "PT", TaxDefault = "0" });
            d.Taxes.Add(new cTax { Id = "3", TaxName = "Taxa Reduzida", TaxValue = 6, TaxRegion = "PT", TaxDefault = "0" });
            d.Taxes.Add(new cTax { Id = "4", TaxName = "Isento", TaxValue = 0, TaxRegion = "PT", TaxDefault = "0" });
            d.LastTax = 4;
            string[][] rows =
            {
                new[] { "Paises", "PT", "Portugal", "" }, new[] { "Paises", "ES", "Espanha", "" }, new[] { "Paises", "FR", "França", "" },
                new[] { "Paises", "DE", "Alemanha", "" }, new[] { "Paises", "GB", "Reino Unido", "" }, new[] { "Paises", "US", "Estados Unidos", "" },
                new[] { "PagaComo", "NU", "Numerário", "NU" }, new[] { "PagaComo", "MB", "Multibanco", "MB" }, new[] { "PagaComo", "TB", "Transferência bancária", "TB" },
                new[] { "PagaComo", "CC", "Cartão de crédito", "CC" }, new[] { "PagaComo", "CD", "Cartão de débito", "CD" }, new[] { "PagaComo", "CH", "Cheque", "CH" },
                new[] { "MotivosIsencao", "M01", "Artigo 16.º, n.º 6 do CIVA", "" }, new[] { "MotivosIsencao", "M07", "Artigo 9.º do CIVA", "" },
                new[] { "MotivosIsencao", "M16", "Artigo 14.º do RITI", "" },
                new[] { "GruposProduto", "GER", "Geral", "" }, new[] { "FamiliasProduto", "GER", "Geral", "" }, new[] { "SubFamiliasProduto", "GER", "Geral", "" },
                new[] { "GruposCliente", "GER", "Geral", "" }, new[] { "FamiliasCliente", "GER", "Geral", "" }, new[] { "SubFamiliasCliente", "GER", "Geral", "" },
            };
            foreach (string[] r in rows) { d.Tables.Add(new cTable { Tabela = r[0], Code = r[1], Description = r[2], SaftCode = r[3] }); }
            return d;
        }

        internal static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>"Like" filter of the back office: empty matches all, % is a wildcard, else contains.</summary>
        internal static bool Like(string value, string pattern)
        {
            pattern = (pattern ?? "").Replace("%", "").Replace("*", "").Trim();
            return pattern.Length == 0 || (value ?? "").IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        internal static string Today() { return DateTime.Today.ToString("yyyy-MM-dd", Inv); }

        internal static T Fail<T>(T obj, string message) where T : class
        {
            typeof(T).GetField("int_Error").SetValue(obj, true);
            typeof(T).GetField("int_ErrorDesc").SetValue(obj, message);
            return obj;
        }

        static readonly Dictionary<Type, XmlSerializer> copiers = new Dictionary<Type, XmlSerializer>();

        /// <summary>A deep copy, so what the caller changes never reaches the store.</summary>
        internal static T Copy<T>(T obj)
        {
            XmlSerializer s;
            lock (copiers)
            {
                if (!copiers.TryGetValue(typeof(T), out s)) { s = new XmlSerializer(typeof(T)); copiers[typeof(T)] = s; }
            }
            using (MemoryStream ms = new MemoryStream())
            {
                s.Serialize(ms, obj);
                ms.Position = 0;
                return (T)s.Deserialize(ms);
            }
        }
    }
}
