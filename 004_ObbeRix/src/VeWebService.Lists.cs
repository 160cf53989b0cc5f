/*
 * Read-only operations of the web service. Every public method first resolves api_key with
 * MainMod.getConfig into four settings and answers 401 when ExeVersion comes back empty. It then
 * calls a back-office object (Clientes, Docs, Produtos, Iva or Tabelas), passing the settings by
 * ref, and maps each returned object into the service's contract types. When the back office sets
 * int_Error, the method throws a 404 fault whose body comes from BuildErrors. Any paging happens
 * in memory, after the back office has returned the whole list.
 */
using System;
using System.Linq;
using System.Xml;
using System.ServiceModel.Web;
using System.Net;

using VerbaService;
using ObbeRixCom;

namespace ObbeRix
{
    /// <summary>
    /// The other half of VeWebService: the list operations, the client statement and invoices, the
    /// related documents, the code tables, and the converters from the back-office documents and
    /// equivalent items. MonoWebHttp (on taxes_list_all, set up for the whole endpoint) makes the web
    /// programming model behave under Mono as in .NET.
    /// </summary>
    public partial class VeWebService
    {
        #region Clients

        /// <summary>
        /// Documents of a client, filtered by status, type and archived (each a list of accepted
        /// values; an empty list accepts all), one page of them.
        /// </summary>
        public client_invoices clients_list_invoices(String api_key, String client_id, filter filt, int page, int per_page)
        {
            // The four settings start empty and only getConfig fills them. An empty ExeVersion
            // after that call is what marks the key as not accepted.
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            client_id = MainMod.checkString(client_id, true);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            // page 0 together with per_page 0 selects the whole list. Otherwise a zero in either
            // one takes a default: page 0 with per_page 5 gives page 1 of 5, and page 3 with
            // per_page 0 gives page 3 of 10.
            bool FullList = page == 0 && per_page == 0;
            if (page == 0) { page = 1; }
            if (per_page == 0) { per_page = 10; }
            // A null filter becomes an empty one, so Accepts sees null option lists and lets every
            // document through.
            if (filt == null) { filt = new filter(); }

            Clientes clientes = new Clientes();
            bool p = false;
            // The client lookup only serves to stop with 404 when the client is unknown; nothing
            // else from cli is used.
            cClient cli = clientes.getClientByID(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref client_id, ref p);
            if (cli.int_Error)
            {
                throw new WebFaultException<XmlElement>(BuildErrors(cli.int_ErrorDesc), HttpStatusCode.NotFound);
            }

            // One empty string and one zero are passed by ref to every filter slot ahead of the
            // last one. That leaves client_id as the only filter the back office applies; the slot
            // order is the same as in invoice_listall.
            string empty = "";
            decimal zero = 0;
            Docs vbDoc = new Docs();
            Array docs = vbDoc.Doc_ListAll(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref empty, ref empty, ref empty, ref empty, ref empty, ref empty, ref empty,
                                           ref zero, ref zero, ref empty, ref empty, ref client_id);
            // Status, type and archived are filtered here, in memory, and a document is kept only
            // when all three filters accept it.
            var chosen = docs.Cast<cInvoice>().Where(d => Accepts(filt.status, d.Status) && Accepts(filt.by_type, d.typee) && Accepts(filt.archieved, d.archived)).ToList();

            client_invoices result = new client_invoices();
            result.results.total_entries = chosen.Count;
            result.results.per_page = FullList ? chosen.Count : per_page;
            result.results.current_page = FullList ? 1 : page;
            // This is ceiling division: 23 documents at 10 per page gives (23+9)/10 = 3 pages. In
            // full-list mode the count is reported as one page whose size is the whole count, so 0
            // documents gives per_page 0 and 1 page.
            result.results.total_pages = FullList ? 1 : (chosen.Count + per_page - 1) / per_page;
            // Page 3 of 10 over 23 documents skips 20 and takes the last 3. A page past the end
            // yields no invoices, while the totals are still filled in.
            foreach (cInvoice d in FullList ? chosen : chosen.Skip((page - 1) * per_page).Take(per_page))
            {
                result.invoice.Add(ToInvoice(d, api_key));
            }
            // entries counts only the invoices on this page; total_entries counts every document
            // that passed the filters.
            result.results.entries = result.invoice.Count;
            return result;
        }

        /// <summary>
        /// When no option holds non-blank text (null list, empty list, or only blank or null
        /// entries), every value is accepted. Otherwise the value must match some option, compared
        /// after checkString and ignoring case: options {"FT", ""} accept "ft" and reject "NC".
        /// </summary>
        private static bool Accepts(opts options, string value)
        {
            if (options == null || options.Count(o => o != null && MainMod.checkString(o.option, true).Length > 0) == 0) { return true; }
            return options.Any(o => o != null && MainMod.checkString(o.option, true).Equals(MainMod.checkString(value, true), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Account statement of a client between two dates ("dd/mm/yyyy"; empty leaves that end open).
        /// </summary>
        public account_statement clients_getstatement(String api_key, String client_id, String start_date, String end_date)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            client_id = MainMod.checkString(client_id, true);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            // Both ends go through checkString and then date_toVBdate before they are passed by
            // ref to the back office.
            string dateFrom = date_toVBdate(MainMod.checkString(start_date, true));
            string dateTo = date_toVBdate(MainMod.checkString(end_date, true));

            Clientes clientes = new Clientes();
            // The statement comes back as one object with a header and its Linhas. If int_Error is
            // set, the call stops with 404 before anything is mapped.
            cExtracto ext = clientes.getExtractoCliente(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref client_id, ref dateFrom, ref dateTo);
            if (ext.int_Error)
            {
                throw new WebFaultException<XmlElement>(BuildErrors(ext.int_ErrorDesc), HttpStatusCode.NotFound);
            }

            account_statement statement = new account_statement();
            statement.ClientID = ext.Codigo;
            statement.ClientName = ext.Descricao;
            statement.OpeningBalance = ext.SaldoInicial;
            statement.ClosingBalance = ext.SaldoFinal;
            // Dates read back from the back office go through ConvertFromVBDate, the reverse
            // direction of date_toVBdate.
            statement.BalanceDate = MainMod.ConvertFromVBDate(ext.DataSaldo);
            // Every statement line is copied in the back office's order, with no paging or
            // filtering.
            foreach (cExtractoLinha l in ext.Linhas)
            {
                statement_item line = new statement_item();
                line.DocDate = MainMod.ConvertFromVBDate(l.Data);
                line.DocType = l.Tipo;
                line.DocTypeDescription = l.TipoDesc;
                line.DocNumber = l.Numero;
                line.DocID = l.DocId;
                line.DocTotal = l.Total;
                line.DocNature = l.Natureza;
                line.DocBalance = l.Saldo;
                statement.balanceDetail.Add(line);
            }
            return statement;
        }

        #endregion

        #region Items

        /// <summary>
        /// The three item listings share ListItems and differ only in the filters they pass and the
        /// converter they apply to each item. This one passes no filters: empty strings and false
        /// flags.
        /// </summary>
        public items_pro items_list_all(String api_key)
        {
            items_pro l = new items_pro();
            foreach (cItem i in ListItems(api_key, "", "", "", false, false, "", false, "", false))
            {
                l.Add(convertFromVBItemPro(i));
            }
            return l;
        }

        public items_ex items_list_all_ex(String api_key, string product_group, string product_family, string product_subfamily, Boolean stocked_items_only, Boolean active_items_only)
        {
            items_ex l = new items_ex();
            foreach (cItem i in ListItems(api_key, product_group, product_family, product_subfamily, stocked_items_only, active_items_only, "", false, "", false))
            {
                l.Add(convertFromVBItemEx(i));
            }
            return l;
        }

        public items_client items_list_all_client(String api_key, string product_group, string product_family, string product_subfamily, Boolean stocked_items_only, Boolean active_items_only,
                                                  string client_id, Boolean previous_buys_only, string product_id, Boolean sale_items_only)
        {
            items_client l = new items_client();
            foreach (cItem i in ListItems(api_key, product_group, product_family, product_subfamily, stocked_items_only, active_items_only, client_id, previous_buys_only, product_id, sale_items_only))
            {
                l.Add(convertFromVBItemClient(i));
            }
            return l;
        }

        /// <summary>
        /// Validates the key, passes every text filter through checkString, and hands all filters
        /// by ref to Items_ListAll. The bool parameters are this method's own copies, so whatever
        /// the back office writes to them never reaches the caller.
        /// </summary>
        private cItem[] ListItems(String api_key, string product_group, string product_family, string product_subfamily, bool stocked_items_only, bool active_items_only,
                                  string client_id, bool previous_buys_only, string product_id, bool sale_items_only)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            product_group = MainMod.checkString(product_group, true);
            product_family = MainMod.checkString(product_family, true);
            product_subfamily = MainMod.checkString(product_subfamily, true);
            client_id = MainMod.checkString(client_id, true);
            product_id = MainMod.checkString(product_id, true);

            Produtos vbProdutos = new Produtos();
            Array items = vbProdutos.Items_ListAll(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref product_group, ref product_family, ref product_subfamily,
                                                   ref stocked_items_only, ref active_items_only, ref client_id, ref previous_buys_only, ref product_id, ref sale_items_only);
            // Cast requires every element of the returned Array to be a cItem, and ToArray copies
            // the result into a typed array for the three callers.
            return items.Cast<cItem>().ToArray();
        }

        #endregion

        #region Taxes

        [MonoWcf.MonoWebHttp]
        public taxes taxes_list_all(String api_key)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            taxes l = new taxes();
            Iva vbIva = new Iva();
            // Each entry Tax_ListAll returns becomes one tax, in the order returned. This
            // operation has no filters and no paging.
            foreach (cTax t in vbIva.Tax_ListAll(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion))
            {
                l.Add(ConvertFromVBTax(t));
            }
            return l;
        }

        #endregion

        #region Documents

        /// <summary>
        /// Documents matching the filters (dates "dd/mm/yyyy"). Page 0 with per_page 0 returns them
        /// all; otherwise one page, as clients_list_all counts them.
        /// </summary>
        public invoices invoice_listall(String api_key, String text, String type, String status, String date_from, String date_to, String due_date_from, String due_date_to,
                                        String total_before_taxes_from, String total_before_taxes_to, int page, int per_page, String client_country, String client_fiscalid_like)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            // The paging defaults match clients_list_invoices, but only the page of invoices is
            // returned, with no totals. Page 2 with per_page 0 skips 10 and takes 10.
            bool FullList = page == 0 && per_page == 0;
            if (page == 0) { page = 1; }
            if (per_page == 0) { per_page = 10; }

            text = MainMod.checkString(text, true);
            type = MainMod.checkString(type, true);
            status = MainMod.checkString(status, true);
            date_from = date_toVBdate(MainMod.checkString(date_from, true));
            date_to = date_toVBdate(MainMod.checkString(date_to, true));
            due_date_from = date_toVBdate(MainMod.checkString(due_date_from, true));
            due_date_to = date_toVBdate(MainMod.checkString(due_date_to, true));
            // The two total bounds arrive as text, are turned into decimals by
            // ProcessDecimalFromRequest, and are then passed by ref.
            decimal totalFrom = MainMod.ProcessDecimalFromRequest(total_before_taxes_from);
            decimal totalTo = MainMod.ProcessDecimalFromRequest(total_before_taxes_to);
            client_country = MainMod.checkString(client_country, true);
            client_fiscalid_like = MainMod.checkString(client_fiscalid_like, true);
            // The client slot stays empty, so this listing is not limited to one client;
            // clients_list_invoices puts client_id in this same slot.
            string client = "";

            Docs vbDoc = new Docs();
            Array docs = vbDoc.Doc_ListAll(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref text, ref type, ref status, ref date_from, ref date_to, ref due_date_from,
                                           ref due_date_to, ref totalFrom, ref totalTo, ref client_country, ref client_fiscalid_like, ref client);
            invoices l = new invoices();
            int skip = FullList ? 0 : (page - 1) * per_page;
            // In full-list mode the skip is 0 and the take is int.MaxValue, so every document is
            // returned.
            foreach (cInvoice d in docs.Cast<cInvoice>().Skip(skip).Take(FullList ? int.MaxValue : per_page))
            {
                l.Add(ToInvoice(d, api_key));
            }
            return l;
        }

        /// <summary>
        /// Documents linked with one: the receipts of an invoice, or the documents a receipt pays.
        /// </summary>
        public invoices invoice_relateddocuments(String api_key, String invoice_id)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            invoice_id = MainMod.checkString(invoice_id, true);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            Docs vbDoc = new Docs();
            Array docs = vbDoc.Doc_Related(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref invoice_id);
            invoices l = new invoices();
            // The first related document with int_Error set aborts the whole call with 404, and
            // the invoices already converted are discarded.
            foreach (cInvoice d in docs)
            {
                if (d.int_Error)
                {
                    throw new WebFaultException<XmlElement>(BuildErrors(d.int_ErrorDesc), HttpStatusCode.NotFound);
                }
                l.Add(ToInvoice(d, api_key));
            }
            return l;
        }

        /// <summary>
        /// Every listing in this class builds its invoices here, so they all get a permalink. The
        /// last argument is true when the converted document has no lines.
        /// </summary>
        private invoice ToInvoice(cInvoice d, String api_key)
        {
            invoice inv = ConvertFromVBInvoice(d);
            inv.permalink = BuildPermalink(inv.type, inv.id, api_key, inv.items.Count == 0);
            return inv;
        }

        #endregion

        #region Tables

        /// <summary>
        /// These getters differ only in the table name handed to getTabela, and all of them map
        /// rows with ConvertFromVBTable.
        /// </summary>
        public tables get_ExemptionReasons(String api_key) { return GetTable(api_key, "MotivosIsencao"); }
        public tables get_Countries(String api_key) { return GetTable(api_key, "Paises"); }
        public tables get_ProductGroups(String api_key) { return GetTable(api_key, "GruposProduto"); }
        public tables get_ProductFamilies(String api_key) { return GetTable(api_key, "FamiliasProduto"); }
        public tables get_ProductSubFamilies(String api_key) { return GetTable(api_key, "SubFamiliasProduto"); }
        public tables get_ClientGroups(String api_key) { return GetTable(api_key, "GruposCliente"); }
        public tables get_ClientFamilies(String api_key) { return GetTable(api_key, "FamiliasCliente"); }
        public tables get_ClientSubFamilies(String api_key) { return GetTable(api_key, "SubFamiliasCliente"); }

        /// <summary>
        /// Payment mechanisms are read the same way as the other tables but converted with
        /// ConvertFromVBTableSaft into tablesaft.
        /// </summary>
        public tablesaft get_PaymentMechanisms(String api_key)
        {
            tablesaft l = new tablesaft();
            foreach (cTable t in ReadTable(api_key, "PagaComo"))
            {
                l.Add(ConvertFromVBTableSaft(t));
            }
            return l;
        }

        private tables GetTable(String api_key, String name)
        {
            tables l = new tables();
            foreach (cTable t in ReadTable(api_key, name))
            {
                l.Add(ConvertFromVBTable(t));
            }
            return l;
        }

        /// <summary>
        /// Returns the raw back-office Array. GetTable and get_PaymentMechanisms each cast its
        /// elements to cTable as they enumerate it.
        /// </summary>
        private Array ReadTable(String api_key, String name)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            Tabelas vbTabelas = new Tabelas();
            return vbTabelas.getTabela(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref name);
        }

        #endregion

        #region Conversões

        /// <summary>
        /// Back-office document to invoice: the inverse of ConvertToVBInvoice, dates to "dd/mm/yyyy".
        /// </summary>
        private invoice ConvertFromVBInvoice(VerbaService.cInvoice i)
        {
            invoice newInvoice = new invoice();
            newInvoice.id = i.Id;
            newInvoice.status = i.Status;
            newInvoice.archived = i.archived;
            newInvoice.type = i.typee;
            newInvoice.sequence_number = i.sequence_number;
            newInvoice.date = MainMod.ConvertFromVBDate(i.IDate);
            newInvoice.due_date = MainMod.ConvertFromVBDate(i.DueDate);
            newInvoice.reference = i.Reference;
            newInvoice.observations = i.Observations;
            // Retention is converted to double and formatted by FDNum with 2 decimals.
            newInvoice.retention = MainMod.FDNum((double)i.Retention, 2);
            newInvoice.sequence_id = i.SequenceID;
            newInvoice.manual_sequence_number = i.ManualSequenceNumber;
            newInvoice.client = convertFromVBClient(i.Client);
            newInvoice.currency = i.CambioCurrency;
            // Each line is first built by convertFromVBItem, then its price, quantity, weight,
            // note and discount are overwritten with the values held on the document line.
            foreach (VerbaService.cItem l in i.Items)
            {
                item line = convertFromVBItem(l);
                line.unit_price = l.UnitPrice;
                line.quantity = l.Quantity;
                line.unit_weight = l.Weight;
                line.line_note = l.LineNote;
                line.discount_ex = ConvertFromVBDiscount(l.Discount_Ex);
                newInvoice.items.Add(line);
            }
            newInvoice.tax_exemption = i.TaxExemption;
            // The document's sum is copied from sum_valorIliq; the remaining totals are copied one
            // to one.
            newInvoice.sum = i.sum_valorIliq;
            newInvoice.discount = i.Discount;
            newInvoice.before_taxes = i.before_taxes;
            newInvoice.taxes = i.taxes;
            newInvoice.total = i.Total;
            newInvoice.mb_reference = i.MB_Reference;
            newInvoice.message = i.Message;
            return newInvoice;
        }

        /// <summary>
        /// Builds two levels: each base item carries its equivalents in equivitems. Both levels
        /// keep the back office's order, and each equivalent's Order value is copied unchanged.
        /// </summary>
        private probase_col ConvertFromVBItemsEquiv(VerbaService.cEquivalentItemsCOL col)
        {
            probase_col l = new probase_col();
            foreach (VerbaService.cEquivalentItemBase b in col)
            {
                probase pb = new probase();
                pb.id = b.Id;
                pb.name = b.ProductName;
                pb.description = b.ProductDescription;
                pb.current_stock = b.CurrentStock;
                pb.interact = b.Interact;
                foreach (VerbaService.cEquivalentItem e in b.Equivalents)
                {
                    pro_equiv pe = new pro_equiv();
                    pe.id = e.Id;
                    pe.name = e.ProductName;
                    pe.description = e.ProductDescription;
                    pe.current_stock = e.CurrentStock;
                    pe.order = e.Order;
                    pb.equivitems.Add(pe);
                }
                l.Add(pb);
            }
            return l;
        }

        #endregion
    }
}
