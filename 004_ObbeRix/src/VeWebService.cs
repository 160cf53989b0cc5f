/*
 * Exposes a WCF web service whose operations map HTTP calls for clients, taxes, items, fiscal
 * documents, payments, PDFs and item images onto the back-end classes Clientes, Iva, Produtos and
 * Docs. Most operations first pass api_key to MainMod.getConfig, which fills four strings
 * (StoreId, DbPath, MasterLogo, ExeVersion). The request is refused when ExeVersion comes back
 * blank, and otherwise the four strings are handed by ref to each back-end call. Several
 * operations ignore the deserialized body and re-parse the raw request message with the
 * processXFromRequest helpers. The convert helpers translate between the contract types and the
 * back-end cTypes in both directions. Back-end failures arrive as int_Error and int_ErrorDesc on
 * the returned object and become WebFaultExceptions carrying an errors/error XML body, while the
 * document-type endpoints set a type string and funnel into the shared invoice create, update, get
 * and change-state paths.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.ServiceModel.Web;
using System.ServiceModel;
using System.IO;
using System.Net;

using VerbaService;
using ObbeRixCom;
using System.ServiceModel.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;

namespace ObbeRix
{
    public partial class VeWebService : IVeWebService
    {
        /// <summary>
        /// The numeric HTTP 422 status, cast to HttpStatusCode. It is used when the back end
        /// rejects a create, update, delete, balance or state change, so clients can tell a
        /// validation failure from a missing key (401) or a missing record (404).
        /// </summary>
        private const HttpStatusCode UnprocessableEntity = (HttpStatusCode)422;

        //Informações do servidor

        #region Informações do Servidor

        /// <summary>
        /// Método chamado para inserir informação da versão do ficheiro.
        /// </summary>
        /// <returns></returns>
        public String ServiceVersion()
        {
            return "20230602";
        }
        public String MinParentVersion()
        {
            return "VRB:1.0.432|";
        }

        /// <summary>
        /// Método test
        /// </summary>
        /// <returns></returns>
        public String test()
        {
            return "Service Ok!";
        }
        /// <summary>
        /// Método para testar a escrita com parametro
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public String testid(String id)
        {
            // Echoes the id taken from the URL inside a fixed sentence. String concatenation turns
            // a null id into empty text, so this call cannot throw.
            return "The url input ID was " + id + "!";
        }

        public String post_id(String id, String v)
        {
            // Echoes both the URL id and the posted value v. Like testid, it never touches
            // configuration or the back end, so it can be called without an api_key.
            return "the post url input ID whas " + id + " and string v is " + v;
        }

        #endregion

        //Informações dos clientes

        #region Informações do clientes

        #region Create

        /// <summary>
        /// Criar novo cliente.
        /// </summary>
        /// <returns></returns>
        public client clients_create(String api_key, client client)
        {
            // The four configuration strings start empty and are filled by getConfig through ref.
            // The same quartet is then passed by ref to the back-end call, so any value the back
            // end writes into them stays visible afterwards in this method.
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            // A blank ExeVersion after getConfig is the condition this code uses to reject the
            // api_key. Trim means a value made only of spaces also counts as blank. The method
            // stops with 401 before the body is touched.
            if (ExeVersion.Trim().Length == 0)
            {
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }

            // CheckClient normalizes every string field of the posted client in place through
            // MainMod.checkString. convertToVBClient then runs checkString again on each field
            // while building the back-end cClient.
            client = CheckClient(client);
            cClient cl = convertToVBClient(client);
            Clientes clientes = new Clientes();

            // Clients_Create returns the stored client instead of throwing. Success or failure is
            // read from int_Error on the returned object, and the message from int_ErrorDesc.
            cl = clientes.Clients_Create(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref cl);

            if (cl.int_Error)
            {
                String errorMessage = cl.int_ErrorDesc;
                // A rejected create is answered with 422 and a body of the form
                // <errors><error>message</error></errors>, built by BuildErrors.
                throw new WebFaultException<XmlElement>(BuildErrors(errorMessage), UnprocessableEntity);
            }

            // The 201 Created status is set only after the error check passes. On failure the
            // thrown fault carries its own status instead.
            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = HttpStatusCode.Created; ;

            return convertFromVBClient(cl);
        }
        #endregion

        #region Read

        /// <summary>
        /// Método para ir buscar as informações todas do cliente.
        /// </summary>
        /// <param name="clientid"></param>
        /// <returns></returns>
        /// 
        public client clients_get(String api_key, String clientid)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }

            // The URL id is normalized before configuration is read. The flag true is passed here,
            // while clients_find_by_code calls checkString without it, even though both end in
            // getClientByID.
            clientid = MainMod.checkString(clientid, true);
            bool ip = false;
            Clientes clientes = new Clientes();
            // getClientByID takes every argument by ref, including the local flag ip, which starts
            // false. The same back-end lookup also serves clients_find_by_code.
            cClient cli = clientes.getClientByID(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref clientid, ref ip);
            if (cli.int_Error)
            {
                // Any back-end error on a single-client read is reported as 404, whatever the
                // error text says.
                throw new WebFaultException<XmlElement>(BuildErrors(cli.int_ErrorDesc), HttpStatusCode.NotFound);
            }
            else { return convertFromVBClient(cli); }
        }

        /// <summary>
        /// Método para ir buscar os clientes individualmente convertendo o clientService para Cliente.
        /// </summary>
        /// <param name="api_key"></param>
        /// <param name="page"></param>
        /// <param name="per_page"></param>
        /// <param name="client_group"></param>
        /// <param name="client_family"></param>
        /// <param name="client_subfamily"></param>
        /// <param name="active_clients_only"></param>
        /// <param name="client_name_like"></param>
        /// <param name="client_country"></param>
        /// <param name="client_fiscalid_like"></param>
        /// <returns></returns>
        public clients clients_list_all(String api_key, int page, int per_page, String client_group, String client_family, String client_subfamily, Boolean active_clients_only, String client_name_like, String client_country, String client_fiscalid_like)
        {
            // Builds one page of clients by filtering the full back-end list in memory. The filter
            // strings are normalized first and are passed by ref, so the back end may rewrite
            // them.
            clients l = new clients();
            client newClient;
            bool FullList = false;

            client_group = MainMod.checkString(client_group);
            client_family = MainMod.checkString(client_family);
            client_subfamily = MainMod.checkString(client_subfamily);
            client_name_like = MainMod.checkString(client_name_like);
            client_country = MainMod.checkString(client_country);
            client_fiscalid_like = MainMod.checkString(client_fiscalid_like);

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // page and per_page both at 0 means no paging: FullList makes every client be
            // returned. If only one of them is 0, paging still applies with the defaults set just
            // below.
            if (page == 0 && per_page == 0)
            {
                //Carregar em tudo no ficheiro
                FullList = true;
            }
            // Defaults apply after the FullList test, so page=0 with per_page=5 gives page 1 of 5
            // items, and page=3 with per_page=0 gives items 21 to 30.
            if (page == 0) { page = 1; }
            if (per_page == 0) { per_page = 10; }



            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }


            try
            {
                cClient cli = null;
                String errorMessage = "";
                Clientes clientes = new Clientes();
                bool p = false;

                // Clients_ListAll returns all matching clients at once as an untyped Array. Paging
                // is then done in this loop, not by the back end, so every match is fetched and
                // walked even when one page is asked for.
                Array clis = clientes.Clients_ListAll(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref p, ref client_group, ref client_family, ref client_subfamily, ref active_clients_only,
                                       ref client_name_like, ref client_country, ref client_fiscalid_like);
                // Trace with per_page=3 and page=2. Items 1 to 3 leave AtualPage at 1. At item 4
                // AtualItem is 4 and exceeds 3, so it resets to 1 and AtualPage becomes 2. Items 4
                // to 6 are kept, and item 7 moves to page 3. The loop does not stop after the
                // requested page.
                int AtualPage = 1, AtualItem = 1;
                foreach (Object cliA in clis)
                {

                    //Verificar se foi requisitada a página correta
                    if (!FullList)
                    {
                        if (AtualItem > per_page)
                        {
                            //Começar a próxima página
                            AtualItem = 1;
                            AtualPage++;
                        }
                        AtualItem++;
                    }
                    // Items outside the requested page are skipped before the cast and the error
                    // check. An element flagged int_Error is therefore reported only when it falls
                    // on the page being returned.
                    if (AtualPage != page && !FullList)
                    {
                        continue;
                    }

                    cli = (cClient)cliA;
                    // One failed element aborts the whole listing with 404, and nothing gathered
                    // so far is returned.
                    if (cli.int_Error)
                    {
                        errorMessage = cli.int_ErrorDesc;
                        throw new WebFaultException<XmlElement>(BuildErrors(errorMessage), HttpStatusCode.NotFound);
                    }
                    else
                    {
                        newClient = convertFromVBClient(cli);
                        // Entries whose converted id is null are left out of the result. They have
                        // already been counted toward the page position above, so a page can hold
                        // fewer than per_page clients.
                        if (newClient.id != null)
                        { l.Add(newClient); }
                    }


                }//foreach 

            }//try

            catch (Exception ex)
            {
                throw ex;
            }

            return l;
        }
        /// <summary>
        /// Procura por clientes pelo nome ou apartir de um nome.
        /// </summary>
        /// <param name="api_key"></param>
        /// <param name="client_name"></param>
        /// <returns></returns>
        public client clients_find_by_name(String api_key, String client_name)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // Normalizes the name before the key check. getClientByName receives it by ref
            // together with the flag p, which starts false.
            client_name = MainMod.checkString(client_name);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }

            Clientes clientes = new Clientes();
            bool p = false;
            cClient cli = clientes.getClientByName(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref client_name, ref p);


            // A found client is converted back to the contract type. Any back-end error, including
            // no match, becomes 404 with the error text in the errors body.
            if (!cli.int_Error)
            {
                return convertFromVBClient(cli);
            }
            else
            {

                throw new WebFaultException<XmlElement>(BuildErrors(cli.int_ErrorDesc), HttpStatusCode.NotFound);


            }

        }//clients_find_by_name

        /// <summary>
        /// Método do client para encontrar um cliente apartir do código.
        /// </summary>
        /// <param name="client_code"></param>
        /// <returns></returns>
        public client clients_find_by_code(String api_key, String client_code)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            client_code = MainMod.checkString(client_code);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                throw new WebFaultException(HttpStatusCode.Unauthorized);
            }


            Clientes clientes = new Clientes();
            bool p = false;
            // Looks the code up through getClientByID, the same call clients_get uses for ids.
            // invoice_create and invoice_update call this method to check whether a posted client
            // code already exists.
            cClient cli = clientes.getClientByID(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref client_code, ref p);
            if (!cli.int_Error)
            {
                return convertFromVBClient(cli);
            }
            else
            {

                throw new WebFaultException<XmlElement>(BuildErrors(cli.int_ErrorDesc), HttpStatusCode.NotFound);


            }
        }
        /// <summary>
        /// Get invoices from a client.
        /// </summary>
        /// <param name="api_key"></param>
        /// <param name="client_id"></param>
        /// <param name="page"></param>
        /// <param name="per_page"></param>
        /// <returns></returns>
        public client_invoices clients_list_allinvoices(String api_key, String client_id, int page, int per_page)
        {
            // Delegates to clients_list_invoices with an empty filter object, passing the paging
            // values through unchanged.
            return clients_list_invoices(api_key, client_id, new filter(), page, per_page);
        }

        /// <summary>
        /// Get the balance from a client
        /// </summary>
        /// <param name="api_key"></param>
        /// <param name="client_id"></param>
        /// <returns></returns>
        public client_balance clients_getbalance(String api_key, String client_id)
        {
            client_balance balance = new client_balance();

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // The client id is normalized with the flag true before the configuration is read.
            client_id = MainMod.checkString(client_id, true);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                // Unlike most operations here, a blank ExeVersion is answered with 404, not 401.
                throw new WebFaultException(HttpStatusCode.NotFound);
            }


            Clientes clientes = new Clientes();
            // getSaldoCliente returns a balance record. A back-end error becomes 422, not 404.
            cSaldoCliente saldo = clientes.getSaldoCliente(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref client_id);
            if (saldo.int_Error)
            {
                throw new WebFaultException<XmlElement>(BuildErrors(saldo.int_ErrorDesc), UnprocessableEntity);
            }
            else
            {
                // Copies the four balance fields from the back-end record: code, description,
                // balance and balance date. Other properties of client_balance keep the values its
                // constructor gives them.
                balance.ClientID = saldo.Codigo;
                balance.ClientName = saldo.Descricao;
                balance.Balance = saldo.Saldo;
                balance.BalanceDate = saldo.DataSaldo;
            }

            return balance;
        }

        public client clients_validatepassword(String api_key, String clientlogin, String clientpassword)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // Only the login is normalized; the password is handed to ValidaPassword exactly as
            // received. This back-end call takes its arguments by value, not by ref.
            clientlogin = MainMod.checkString(clientlogin);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                // A blank ExeVersion here gives 404, while a failed validation below gives 401, so
                // callers can tell a bad api_key from bad credentials.
                throw new WebFaultException(HttpStatusCode.NotFound);
            }


            Clientes clientes = new Clientes();
            cClient vbClient = clientes.ValidaPassword(StoreId, DbPath, MasterLogo, ExeVersion, clientlogin, clientpassword);
            if (vbClient.int_Error)
            { throw new WebFaultException<XmlElement>(BuildErrors(vbClient.int_ErrorDesc), HttpStatusCode.Unauthorized); }

            // On success the matching client record is returned, so one call both checks the
            // password and loads the client.
            return convertFromVBClient(vbClient);
        }

        #endregion

        #region Update

        /// <summary>
        /// Método para atualizar as informações do cliente. Envia as informações no body do Request doq client
        /// </summary>
        /// <param name="clientid"></param>
        /// <param name="cli"></param>
        public client clients_update(String api_key, String clientid, client cli)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            clientid = MainMod.checkString(clientid, true);
            // The id from the URL always wins over any id in the body, so a body cannot redirect
            // the update to another client.
            cli.id = clientid;

            // The raw request message is inspected to find out which optional fields the caller
            // actually sent. A deserialized null cannot tell an omitted field from an empty one.
            string m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();
            // VazioX is the marker string MainMod.Zerar builds from an empty string, the length
            // 100 and "X". Each omitted field listed below is set to it before Clients_Update.
            string VazioX = MainMod.Zerar("", 100, "X");
            // Presence is tested as a plain substring of the serialized message, not by parsing. A
            // tag that is sent empty still counts as present, and so does any tag whose name
            // begins with these letters. Fields not listed here, such as name or country, are
            // always sent as received.
            if (m_request.Contains("<email") == false) { cli.email = VazioX; }
            if (m_request.Contains("<address") == false) { cli.address = VazioX; }
            if (m_request.Contains("<city") == false) { cli.city = VazioX; }
            if (m_request.Contains("<postal_code") == false) { cli.postal_code = VazioX; }
            if (m_request.Contains("<fiscal_id") == false) { cli.fiscal_id = VazioX; }
            if (m_request.Contains("<website") == false) { cli.website = VazioX; }
            if (m_request.Contains("<phone") == false) { cli.phone = VazioX; }
            if (m_request.Contains("<fax") == false) { cli.fax = VazioX; }
            if (m_request.Contains("<observations") == false) { cli.observations = VazioX; }

            Clientes clientes = new Clientes();
            cClient vbCli = convertToVBClient(cli);

            // Clients_Update returns the stored client. Its errors map to 404, and success returns
            // the converted record.
            cClient vbClient = clientes.Clients_Update(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref vbCli);
            if (vbClient.int_Error)
            {
                String errorMessage = vbClient.int_ErrorDesc;
                throw new WebFaultException<XmlElement>(BuildErrors(errorMessage), HttpStatusCode.NotFound);
            }
            else { return convertFromVBClient(vbClient); }

        }

        public void clients_changepassword(String api_key, String clientid, String oldpassword, String newpassword)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // The id is normalized without the flag true, unlike clients_get and clients_update.
            clientid = MainMod.checkString(clientid);

            Clientes clientes = new Clientes();

            // Null passwords become empty strings so the by-value back-end call never receives
            // null.
            if (oldpassword == null)
            { oldpassword = ""; }
            if (newpassword == null)
            { newpassword = ""; }

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                // A blank ExeVersion gives 404, while a rejected password change gives 401 below.
                throw new WebFaultException(HttpStatusCode.NotFound);
            }


            // MudaPassword returns a cTable used only for its error flag. A successful change
            // returns no body.
            cTable vbclient = clientes.MudaPassword(StoreId, DbPath, MasterLogo, ExeVersion, clientid, oldpassword, newpassword);
            if (vbclient.int_Error)
            { throw new WebFaultException<XmlElement>(BuildErrors(vbclient.int_ErrorDesc), HttpStatusCode.Unauthorized); }
        }

        #endregion

        #endregion

        //checker

        /// <summary>
        /// Função para corrigir strings. Se a string tiver nula, substitui o valor por "".
        /// </summary>
        /// <param name="see"></param>
        /// <returns></returns>
        private client CheckClient(client see)
        {
            // Mutates the given client in place and returns the same instance. Every string field
            // goes through checkString with the flag true; preferred_contact, id and login are not
            // touched here.
            see.address = MainMod.checkString(see.address, true);
            see.city = MainMod.checkString(see.city, true);
            see.code = MainMod.checkString(see.code, true);
            see.country = MainMod.checkString(see.country, true);
            see.email = MainMod.checkString(see.email, true);
            see.fax = MainMod.checkString(see.fax, true);
            see.fiscal_id = MainMod.checkString(see.fiscal_id, true);
            see.language = MainMod.checkString(see.language, true);
            see.name = MainMod.checkString(see.name, true);
            see.observations = MainMod.checkString(see.observations, true);
            see.phone = MainMod.checkString(see.phone, true);
            see.postal_code = MainMod.checkString(see.postal_code, true);
            see.send_options = MainMod.checkString(see.send_options, true);
            see.website = MainMod.checkString(see.website, true);
            return see;
        }


        #region taxes
        /// <summary>
        /// Create a tax.
        /// </summary>
        /// <param name="api_key"></param>
        /// <param name="tax"></param>
        public tax taxes_create(String api_key, tax tax)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // The configuration is read before the raw body is parsed, but the key check comes
            // only after parsing. A malformed body therefore fails with an XML exception even when
            // the api_key is invalid.
            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            string m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();
            // The deserialized tax parameter is discarded and replaced by the one parsed from the
            // raw request, so only name, id, value, region and default_tax carry over.
            tax = processTaxFromRequest(m_request);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }


            tax retTax = new tax();
            cTax vbTax = ConvertToVBTax(tax);

            Iva vbimpostos = new Iva();
            // The empty string passed as the fifth argument is a by-value argument to Tax_Create.
            // The tax itself goes by ref, so the back end can rewrite vbTax.
            cTax vbinserted = vbimpostos.Tax_Create(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, "", ref vbTax);

            // The result is converted before its error flag is checked, so ConvertFromVBTax also
            // runs on a failed insert. It replaces null strings with "", which keeps this from
            // throwing.
            retTax = ConvertFromVBTax(vbinserted);
            if (vbinserted.int_Error)
            {
                throw new WebFaultException<XmlElement>(BuildErrors(vbinserted.int_ErrorDesc), UnprocessableEntity);

            }

            WebOperationContext ctx = WebOperationContext.Current;
            ctx.OutgoingResponse.StatusCode = HttpStatusCode.Created; ;

            return retTax;
        }
        /// <summary>
        /// Método para ir buscar informações do imposto.
        /// </summary>
        /// <param name="taxid"></param>
        /// <returns></returns>
        public tax taxes_get(String api_key, String taxid)
        {
            tax retTax = new tax();

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // The tax code is normalized with the flag true and then used as the lookup key for
            // getTaxByCodigo.
            taxid = MainMod.checkString(taxid, true);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            Iva vbimpostos = new Iva();
            cTax vbTax = vbimpostos.getTaxByCodigo(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref taxid);
            if (vbTax.int_Error)
            {
                // A missing tax or any other back-end error is reported as 404 with the back-end
                // text.
                throw new WebFaultException<XmlElement>(BuildErrors(vbTax.int_ErrorDesc), HttpStatusCode.NotFound);
            }
            else
            {
                retTax = ConvertFromVBTax(vbTax);
            }
            return retTax;
        }
        /// <summary>
        /// Método para atualizar as informações do imposto.
        /// </summary>
        /// <param name="taxid"></param>
        /// <param name="tx"></param>
        public tax taxes_update(String api_key, String taxid, tax tx)
        {
            // Rejects every request with 405 and a fixed message. The api_key is not checked, the
            // body is ignored and the back end is never called.
            throw new WebFaultException<XmlElement>(BuildErrors("Altere os impostos no Verba!"), HttpStatusCode.MethodNotAllowed);
        }

        #endregion

        #region items

        /// <summary>
        /// Método para corrigir valores nulos na Classe item.
        /// </summary>
        /// <param name="see"></param>
        /// <returns></returns>
        private item CheckItem(item see)
        {
            // Mutates and returns the same item: string fields go through checkString, and
            // unit_price goes through MainMod.drdecimal.
            see.description = MainMod.checkString(see.description, true);
            see.id = MainMod.checkString(see.id, true);
            see.name = MainMod.checkString(see.name, true);
            see.unit = MainMod.checkString(see.unit, true);
            see.unit_price = MainMod.drdecimal(see.unit_price);
            // A missing tax is replaced with a new tax so that convertToVBItem and ConvertToVBTax
            // always receive an object. A present tax is normalized by CheckTax.
            if (see.tax != null)
            {
                see.tax = CheckTax(see.tax);
            }
            else
            {
                see.tax = new tax();
            }

            return see;
        }
        /// <summary>
        /// Método para corrigir valores nulos na Classe Taxes.
        /// </summary>
        /// <param name="see"></param>
        /// <returns></returns>
        private tax CheckTax(tax see)
        {
            // default_tax is normalized with the flag true, while name and region use the
            // one-argument form of checkString. id and value are left as they are.
            see.default_tax = MainMod.checkString(see.default_tax, true);
            see.name = MainMod.checkString(see.name);
            see.region = MainMod.checkString(see.region);
            return see;
        }

        #region Create
        /// <summary>
        /// Método para criar um produto novo.
        /// </summary>
        /// <param name="it"></param>
        public item_pro items_create(String api_key, item it)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            // The posted item is rebuilt from the raw request body, which reads unit_weight and a
            // nested tax block, and CheckItem then fills the remaining gaps. The key check has
            // already run, unlike in taxes_create.
            string m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();
            it = processItemFromRequest(m_request);

            it = CheckItem(it);

            Produtos vbprodutos = new Produtos();


            cItem vbItem = convertToVBItem(it);

            // Items_Create receives the converted item by ref and returns the stored version. Its
            // error maps to 422, and success returns the reduced item_pro view.
            cItem vbInsertedItem = vbprodutos.Items_Create(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref vbItem);
            // No 201 status is set here, so a successful create answers with the default 200,
            // unlike clients_create and taxes_create.
            if (vbInsertedItem.int_Error) { throw new WebFaultException<XmlElement>(BuildErrors(vbInsertedItem.int_ErrorDesc), UnprocessableEntity); }
            else { return convertFromVBItemPro(vbInsertedItem); }

        }
        #endregion

        #region Read
        /// <summary>
        /// Método para ir buscar as informações do produto individual.
        /// </summary>
        /// <param name="itemid"></param>
        /// <returns></returns>
        public item_pro items_get(String api_key, String itemid)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            itemid = ObbeRixCom.MainMod.checkString(itemid);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            Produtos vbproduto = new Produtos();
            // The last argument false selects the plain lookup. items_get_ex passes true and
            // returns the wider item_ex with stock and group fields.
            cItem vbitem = vbproduto.Items_getItemByID(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref itemid, false);
            if (vbitem.int_Error)
            {
                throw new WebFaultException<XmlElement>(BuildErrors(vbitem.int_ErrorDesc), HttpStatusCode.NotFound);
            }

            return convertFromVBItemPro(vbitem);
        }
        /// <summary>
        /// WEBSERVICE METODO efetua a pesquisa todo dos produtos em stock no verba
        /// </summary>
        /// <param name="itemid"></param>
        /// <returns></returns>
        public item_ex items_get_ex(String api_key, String itemid)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            itemid = ObbeRixCom.MainMod.checkString(itemid);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            Produtos vbproduto = new Produtos();
            // Same lookup as items_get but with true as the last argument. The result goes through
            // convertFromVBItemEx, which adds current stock, tax duties and the group, family and
            // subfamily codes and descriptions.
            cItem vbitem = vbproduto.Items_getItemByID(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref itemid, true);
            if (vbitem.int_Error)
            {
                throw new WebFaultException<XmlElement>(BuildErrors(vbitem.int_ErrorDesc), HttpStatusCode.NotFound);
            }

            return convertFromVBItemEx(vbitem);


        }
        #endregion

        #region Update
        /// <summary>
        /// Método para atualizar informações do produto.
        /// </summary>
        /// <param name="itemid"></param>
        /// <param name="it"></param>
        public item_pro items_update(String api_key, String itemid, item it)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            itemid = ObbeRixCom.MainMod.checkString(itemid);



            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            string m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();
            // As in items_create, the body is re-parsed from the raw request and normalized, so
            // fields outside processItemFromRequest's list keep the values the item constructor
            // gives them.
            it = processItemFromRequest(m_request);

            it = CheckItem(it);

            // The URL id is applied after CheckItem, so it overrides any id parsed from the body.
            it.id = itemid;


            Produtos vbprodutos = new Produtos();


            cItem vbItem = convertToVBItem(it);
            cItem vbInsertedItem = vbprodutos.Items_Update(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref vbItem);
            // A back-end update error is reported as 405, not 422.
            if (vbInsertedItem.int_Error) { throw new WebFaultException<XmlElement>(BuildErrors(vbInsertedItem.int_ErrorDesc), HttpStatusCode.MethodNotAllowed); }

            return convertFromVBItemPro(vbInsertedItem);
        }
        #endregion

        #region ItemsEquivalents
        public probase_col items_listitemsequiv(String api_key, string product_group, string product_family, string product_subfamily, string base_item_id,
                                               string base_item_name_description)
        {
            probase_col lstItemsCol = new probase_col();

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            {
                // A blank ExeVersion gives 404 here.
                throw new WebFaultException(HttpStatusCode.NotFound);
            }

            // Nulls are turned into "" before checkString, so the strings passed by ref below are
            // never null.
            if (product_group == null) { product_group = ""; }
            if (product_family == null) { product_family = ""; }
            if (product_subfamily == null) { product_subfamily = ""; }
            if (base_item_id == null) { base_item_id = ""; }
            if (base_item_name_description == null) { base_item_name_description = ""; }

            product_group = MainMod.checkString(product_group, true);
            product_family = MainMod.checkString(product_family, true);
            product_subfamily = MainMod.checkString(product_subfamily, true);
            base_item_id = MainMod.checkString(base_item_id, true);
            base_item_name_description = MainMod.checkString(base_item_name_description, true);

            Produtos vbProdutos = new Produtos();

            // base_item_name_description is passed for two separate ref parameters, so one posted
            // text serves both. If the back end writes to either, both arguments refer to the same
            // variable.
            cEquivalentItemsCOL listItemsCol = vbProdutos.Items_GetEquivalentItemsBase(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref base_item_id,
                                                ref base_item_name_description, ref base_item_name_description, ref product_group, ref product_family, ref product_subfamily);

            if (listItemsCol.int_Error)
            {
                throw new WebFaultException<XmlElement>(BuildErrors(listItemsCol.int_ErrorDesc), HttpStatusCode.NotFound);
            }

            return ConvertFromVBItemsEquiv(listItemsCol);
        }
        #endregion

        #region Delete
        /// <summary>
        /// Método para eliminar um produto.
        /// Retorna HTTP 200 para operações com sucesso.
        /// Retorna HTTP 401 quando as credenciais não são válidas.
        /// Retorna HTTP 422 Unprocessable Entity quando acontece um erro de validação para a tentativa de criar/atualizar/eliminar um recurso.
        /// </summary>
        /// <param name="itemid"></param>
        /// <returns>HTTP 200|401|422</returns>
        /// 
        public void items_delete(String api_key, String itemid)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            itemid = MainMod.checkString(itemid);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            Produtos VBProdutos = new Produtos();
            // Items_Delete returns a status text rather than an object. It is trimmed once here,
            // and the comparisons below ignore case.
            string result = VBProdutos.Items_Delete(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref itemid).Trim();
            // Only the text "ok", in any case, counts as success and sets 200. Every other text
            // becomes a fault.
            if (result.ToLower().Equals("ok"))
            {
                WebOperationContext ctx = WebOperationContext.Current;
                ctx.OutgoingResponse.StatusCode = HttpStatusCode.OK;

            }
            else
            {
                // If the text starts with neither prefix, the fault is thrown with status 422.
                HttpStatusCode code = UnprocessableEntity;
                // A "401" prefix maps to 401. Replace removes every occurrence of the digits, not
                // only the prefix, so "401 denied" becomes " denied" before it goes into the
                // errors body.
                if (result.ToLower().StartsWith("401"))
                {
                    code = HttpStatusCode.Unauthorized;
                    result = result.Replace("401", "");
                }
                else if (result.ToLower().StartsWith("422"))
                {
                    code = UnprocessableEntity;
                    result = result.Replace("422", "");
                }
                throw new WebFaultException<XmlElement>(BuildErrors(result), code);
            }
        }

        #endregion

        #endregion

        //Docs

        #region Invoices

        #region Create
        /// <summary>
        /// Método para criar um documento.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <returns></returns>
        public invoice invoice_create(String api_key, invoice tempinvoice)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // Shared by every document type. The document-type create endpoints set
            // tempinvoice.type and call this method, so the steps below apply to all of them.
            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            //Obter o raw request para desirealizar os documentos.
            string m_request;
            // The raw request message is read once and parsed twice: first for the client block
            // and then, further down, for the item lines. Both parsers need the root's children to
            // be elements.
            m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();
            // The deserialized client is replaced outright by the client parsed from the request.
            // Only the tags processClientFromRequest knows survive.
            client tempClient = processClientFromRequest(m_request);

            //Verificar a existência do cliente
            tempinvoice.client = tempClient;
            // Stored clients are matched by code first. A lookup failure is swallowed, so an
            // unknown code simply falls through to the name match.
            if (tempClient.code.Length > 0)
            {
                client storedClient = null;
                try
                {
                    // clients_find_by_code re-reads the configuration for the same api_key and
                    // throws on any miss. The empty catch turns that into a null result.
                    storedClient = clients_find_by_code(api_key, tempClient.code);
                }
                catch { }
                // A client found by code replaces the posted one completely. The non-blank posted
                // fields are then copied back onto it below.
                if (storedClient != null)
                {
                    //Colocar as informações do cliente de volta caso já exista no servidor
                    tempinvoice.client = storedClient;
                }
                else
                {
                    //Verificar se o cliente existe pelo nome
                    if (tempClient.name.Length > 0)
                    {
                        try
                        {
                            storedClient = clients_find_by_name(api_key, tempClient.name);
                        }
                        catch
                        {
                        }

                        // A name match is accepted only when the stored client has an id.
                        // Otherwise the client parsed from the request stays on the document.
                        if (storedClient != null)
                        {
                            //Se não for nulo o valor, o utilizador pode não ter registado o cliente.
                            //Pode-se verificar atarvés de uma operação mais complexa se o cliente está ou não registado no documento.
                            if (storedClient.id != null)
                            {
                                tempinvoice.client = storedClient;
                            }
                        }
                    }
                }
            }

            // The posted name, fiscal_id, country, address, city and postal_code win over the
            // stored client's values when they are not blank. For example, a stored client with
            // city A posted with city B gets city B on this document.
            if (tempClient.name.Trim().Length != 0)
            {
                tempinvoice.client.name = tempClient.name;
            }

            if (tempClient.fiscal_id.Trim().Length != 0)
            {
                tempinvoice.client.fiscal_id = tempClient.fiscal_id;
            }

            if (tempClient.country.Trim().Length != 0)
            {
                tempinvoice.client.country = tempClient.country;
            }

            if (tempClient.address.Trim().Length != 0)
            {
                tempinvoice.client.address = tempClient.address;
            }

            if (tempClient.city.Trim().Length != 0)
            {
                tempinvoice.client.city = tempClient.city;
            }

            if (tempClient.postal_code.Trim().Length != 0)
            {
                tempinvoice.client.postal_code = tempClient.postal_code;
            }

            //Obter itens
            tempinvoice.items = processItemsFromRequest(m_request);




            invoice newInvoice = tempinvoice;
            // A null or empty type defaults to "invoice". The document-type wrappers always set
            // their own type before calling, so this default serves direct calls.
            if (tempinvoice.type == null) { tempinvoice.type = ""; } //Prevenir erres caso o type seja null

            if (tempinvoice.type.Equals("")) { tempinvoice.type = "invoice"; }




            VerbaService.Docs vbDoc = new Docs();
            VerbaService.cInvoice vbInvoice;




            // An empty SerieID passed to Doc_Create_Update selects creation. invoice_update passes
            // the document id in the same slot.
            string SerieID = "";
            string creationType = tempinvoice.type;
            VerbaService.cInvoice doc = ConvertToVBInvoice(tempinvoice);
            vbInvoice = vbDoc.Doc_Create_Update(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref SerieID, ref creationType, ref doc);
            if (vbInvoice.int_Error)
            {
                WebOperationContext ctx = WebOperationContext.Current;
                // The status is set to 422 on the context and again on the fault, so both carry
                // the same code.
                ctx.OutgoingResponse.StatusCode = UnprocessableEntity;

                throw new WebFaultException<XmlElement>(BuildErrors(vbInvoice.int_ErrorDesc), UnprocessableEntity);
            }
            else
            {
                newInvoice = ConvertFromVBInvoice(vbInvoice);
                bool DocCli = false;
                // A returned document with no item lines gets a permalink under "receipts"; any
                // other gets one under "documents".
                if (newInvoice.items.Count == 0)
                { DocCli = true; }
                newInvoice.permalink = BuildPermalink(tempinvoice.type, newInvoice.id, api_key, DocCli);
                return newInvoice;
            }
        }
        #endregion

        #region Read
        /// <summary>
        /// Cria a URL do documento. A função será usada para retornar o permalink no documento e também para retornar o pdf.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        /// <param name="apikey"></param>
        /// <returns></returns>
        private string BuildPermalink(string type, string id, String apikey, bool DocCli)
        {
            // Only DocCli and id shape the result; type and apikey do not affect it. With the base
            // path P, id "A1" and DocCli false, the result is "P/VeWebService/documents/A1.xml".
            string surface = "documents";
            if (DocCli)
            {
                surface = "receipts";
            }
            return String.Format("{0}/VeWebService/{1}/{2}.xml", MainMod.getServerHttpPath(), surface, id);
        }

        /// <summary>
        /// Método global para criar uma mensagem de erro.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private XmlElement BuildErrors(string errorMessage)
        {
            // Builds a fresh XmlDocument whose root is <errors> holding a single <error> with the
            // message as text. For "no stock" the body is <errors><error>no
            // stock</error></errors>. The root element is returned for the fault body.
            XmlDocument document = new XmlDocument();
            XmlElement errors = document.CreateElement("errors");
            document.AppendChild(errors);
            XmlElement error = document.CreateElement("error");
            error.InnerText = errorMessage;
            errors.AppendChild(error);
            return document.DocumentElement;
        }

        /// <summary>
        /// Método para retornar informações do documento.
        /// </summary>
        /// <param name="invoice_id"></param>
        /// <returns></returns>
        public invoice invoice_get(String api_key, String invoice_id)
        {
            // The one-argument form fixes the type to "invoice". The other document types call the
            // overload directly with their own type.
            return invoice_get(api_key, invoice_id, "invoice");
        }

        /// <summary>
        /// Chamado pelos outros tipos de documento para retornar as informações. Trait Fiscal Invoice Functions.
        /// </summary>
        /// <param name="api_key"></param>
        /// <param name="invoice_id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public invoice invoice_get(String api_key, String invoice_id, string type)
        {

            

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            // The document id is normalized before the key check and then passed by ref to
            // Doc_Get.
            invoice_id = ObbeRixCom.MainMod.checkString(invoice_id);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            String SerieID = "";

            VerbaService.Docs vbdoc = new VerbaService.Docs();
            // The empty SerieID is passed by value, so the lookup uses only the id.
            VerbaService.cInvoice vbinvoice = vbdoc.Doc_Get(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref invoice_id, SerieID);
            if (vbinvoice.int_Error)
            {
                // Any back-end error on reading a document is reported as 404.
                throw new WebFaultException<XmlElement>(BuildErrors(vbinvoice.int_ErrorDesc), HttpStatusCode.NotFound);
            }

            invoice newinvoice = ConvertFromVBInvoice(vbinvoice);

            bool DocCli = false;
            // Same rule as in invoice_create: a document without item lines is linked under
            // "receipts".
            if (newinvoice.items.Count == 0)
            { DocCli = true; }
            newinvoice.permalink = BuildPermalink(type, newinvoice.id, api_key, DocCli);


            return newinvoice;
        }
        #endregion

        #region Update
        /// <summary>
        /// Método para atualizar informações do documento.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="invoice_id"></param>
        public invoice invoice_update(String api_key, String invoice_id, invoice tempinvoice)
        {

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            //Verificar se tem os Type! Confirmar a operação
            if (tempinvoice.type == null) { tempinvoice.type = "invoice"; }

            string m_request;
            m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();

            // The whole raw-body merge is wrapped in a catch that swallows everything. If parsing
            // fails, the deserialized invoice is sent as it came, client and items included.
            try
            {
                client tempClient = processClientFromRequest(m_request);

                //Verificar a existência do cliente
                if (tempClient.code.Length > 0)
                {
                    client storedClient = null;
                    try
                    {
                        storedClient = clients_find_by_code(api_key, tempClient.code);
                    }
                    catch { }

                    // Unlike invoice_create, a client found by name is accepted without checking
                    // its id.
                    if (storedClient != null)
                    {
                        tempinvoice.client = storedClient;
                    }
                    else
                    {
                        //Verificar se o cliente existe pelo nome
                        if (tempClient.name.Length > 0)
                        {
                            try
                            {
                                storedClient = clients_find_by_name(api_key, tempClient.name);
                            }
                            catch { }

                            if (storedClient != null)
                            {
                                tempinvoice.client = storedClient;
                            }


                        }

                    }
                }

                // The parsed client is used only when nothing was matched and the deserialized
                // invoice had no client of its own.
                if (tempinvoice.client == null)
                {
                    tempinvoice.client = tempClient;
                }

                // The non-blank posted fields are copied over whichever client was chosen, the
                // same overlay as in invoice_create.
                if (tempClient.name.Trim().Length != 0)
                {
                    tempinvoice.client.name = tempClient.name;
                }

                if (tempClient.fiscal_id.Trim().Length != 0)
                {
                    tempinvoice.client.fiscal_id = tempClient.fiscal_id;
                }

                if (tempClient.country.Trim().Length != 0)
                {
                    tempinvoice.client.country = tempClient.country;
                }

                if (tempClient.address.Trim().Length != 0)
                {
                    tempinvoice.client.address = tempClient.address;
                }

                if (tempClient.city.Trim().Length != 0)
                {
                    tempinvoice.client.city = tempClient.city;
                }

                if (tempClient.postal_code.Trim().Length != 0)
                {
                    tempinvoice.client.postal_code = tempClient.postal_code;
                }

                //Obter itens
                tempinvoice.items = processItemsFromRequest(m_request);
            }
            catch (Exception)
            {

            }

            invoice newInvoice = tempinvoice;
            VerbaService.Docs vbDoc = new Docs();
            String creationType = tempinvoice.type;
            VerbaService.cInvoice doc = ConvertToVBInvoice(tempinvoice);

            // The URL document id fills the SerieID slot of Doc_Create_Update, which is what makes
            // this an update of that document rather than a new one.
            VerbaService.cInvoice vbInvoice = vbDoc.Doc_Create_Update(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref invoice_id, ref creationType, ref doc);
            if (vbInvoice.int_Error)
            {

                WebOperationContext ctx = WebOperationContext.Current;
                ctx.OutgoingResponse.StatusCode = UnprocessableEntity;
                // Builds the same errors/error body that BuildErrors produces, inline, and answers
                // 422.
                XmlDocument document = new XmlDocument();
                XmlElement errors = document.CreateElement("errors");
                document.AppendChild(errors);
                XmlElement error = document.CreateElement("error");
                error.InnerText = vbInvoice.int_ErrorDesc;
                errors.AppendChild(error);
                throw new WebFaultException<XmlElement>(document.DocumentElement, UnprocessableEntity);
            }
            else
            {
                newInvoice = ConvertFromVBInvoice(vbInvoice);
                bool DocCli = false;
                if (newInvoice.items.Count == 0)
                { DocCli = true; }
                newInvoice.permalink = BuildPermalink(tempinvoice.type, newInvoice.id, api_key, DocCli);
                return newInvoice;
            }
        }
        #endregion

        /// <summary>
        /// Method to change the state of a invoices.
        /// </summary>
        /// <param name="invoice_id"></param>
        /// <param name="inv"></param>
        public void invoice_changestate(String api_key, String invoice_id, invoice_changestate inv)
        {

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            // message, state and payment_mechanism are normalized before the call.
            inv.message = MainMod.checkString(inv.message);
            inv.state = MainMod.checkString(inv.state);
            inv.payment_mechanism = MainMod.checkString(inv.payment_mechanism);

            VerbaService.Docs vbDoc = new Docs();
            String SerieID = "";
            // state and payment_mechanism are passed by ref as fields of inv, so any value the
            // back end writes into them lands on the posted object. SerieID is empty.
            VerbaService.cInvoice vbInvoice = vbDoc.Doc_ChangeState(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref SerieID, ref invoice_id,
                                                                        ref inv.state, ref inv.payment_mechanism);

            if (vbInvoice.int_Error)
            {
                // Unlike the other faults here, a failed state change carries the plain error text
                // as a string body, not the errors XML.
                throw new WebFaultException<string>(vbInvoice.int_ErrorDesc, UnprocessableEntity);
            }
        }
        #endregion
        //Fiscal Document

        #region Invoice_Receipt
        #region Create
        /// <summary>
        /// Método para criar uma guia de faturação para envio.
        /// </summary>
        /// <param name="inv"></param>
        public invoice_receipt invoicereceipt_create(String api_key, invoice_receipt inv)
        {
            // The invoice_receipt is used as an invoice with its type set to "invoicereceipt".
            // invoice_create then re-reads client and items from the raw body and returns the
            // stored document.
            invoice tempinvoice = inv;
            tempinvoice.type = "invoicereceipt";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            // The generic invoice result is copied field by field into the invoice_receipt
            // contract type.
            return Invoice_To_InvoiceReceipt(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da guia de faturação.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="invoice_receipt_id"></param>
        public invoice_receipt invoicereceipt_update(String api_key, String invoice_receipt_id, invoice_receipt tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            newinvoice.type = "invoicereceipt";
            // Same flow as the create endpoint, but through invoice_update with the URL id, so the
            // type is forced to "invoicereceipt" whatever the body says.
            invoice retInv = invoice_update(api_key, invoice_receipt_id, newinvoice);
            return Invoice_To_InvoiceReceipt(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir retrair informações da guia de faturação.
        /// </summary>
        /// <param name="invoice_receipt_id"></param>
        /// <returns></returns>
        public invoice_receipt invoicereceipt_get(String api_key, String invoice_receipt_id)
        {
            // Reads through the shared invoice_get with type "invoicereceipt". BuildPermalink does
            // not use the type, so the link is the same as for any document.
            invoice inv = invoice_get(api_key, invoice_receipt_id, "invoicereceipt");
            return Invoice_To_InvoiceReceipt(inv);
        }

        /// <summary>
        /// Listagem dos InvoicingReceipt
        /// </summary>
        /// <returns></returns>
        public invoice_receipts invoicereceipt_listall(String api_key)
        {
            invoice_receipts invfull = new invoice_receipts();

            // Asks invoice_listall for the "invoicereceipt" type, with the other string filters
            // empty and both paging values 0, then converts each result.
            invoices invall = invoice_listall(api_key, "", "invoicereceipt", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_InvoiceReceipt(invall[i]));
            }
            return invfull;
        }
        /// <summary>
        /// Método para ir mudar o estado da guia de faturação.
        /// </summary>
        /// <param name="invoice_receipt_id"></param>
        /// <param name="inv"></param>
        public void invoicereceipt_changestate(String api_key, String invoice_receipt_id, invoice_receipt_changestate inv)
        {
            // State changes for every document type go through invoice_changestate, so the rules
            // and error mapping there apply unchanged.
            invoice_changestate(api_key, invoice_receipt_id, inv);
        }

        #endregion

        #region Simplified_Invoice
        #region Create
        /// <summary>
        /// Método para criar fatura simplificada.
        /// </summary>
        /// <param name="inv"></param>
        /// <returns></returns>
        public simplified_invoice simplifiedinvoice_create(String api_key, simplified_invoice inv)
        {
            invoice tempinvoice = inv;
            // Same create path as invoice receipts, with the type "simplifiedinvoice".
            tempinvoice.type = "simplifiedinvoice";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_SimplifiedInvoice(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da fatura simplificada.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="simplified_invoice_id"></param>
        public simplified_invoice simplifiedinvoice_update(String api_key, String simplified_invoice_id, simplified_invoice tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "simplifiedinvoice" before the shared update runs.
            newinvoice.type = "simplifiedinvoice";
            invoice retInv = invoice_update(api_key, simplified_invoice_id, newinvoice);
            return Invoice_To_SimplifiedInvoice(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir buscar informações da fatura simplificada.
        /// </summary>
        /// <param name="simplified_invoice_id"></param>
        /// <returns></returns>
        public simplified_invoice simplifiedinvoice_get(String api_key, String simplified_invoice_id)
        {
            invoice n_inv = invoice_get(api_key, simplified_invoice_id, "simplifiedinvoice");
            return Invoice_To_SimplifiedInvoice(n_inv);
        }

        /// <summary>
        /// Listagem dos Simplified Invoice.
        /// </summary>
        /// <returns></returns>
        public simplified_invoices simplifiedinvoice_listall(String api_key)
        {
            simplified_invoices invfull = new simplified_invoices();

            // Lists through invoice_listall with the "simplifiedinvoice" type and both paging
            // values 0.
            invoices invall = invoice_listall(api_key, "", "simplifiedinvoice", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_SimplifiedInvoice(invall[i]));
            }
            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado da fatura simplificada.
        /// </summary>
        /// <param name="simplified_invoice_id"></param>
        /// <param name="inv"></param>
        public void simplifiedinvoice_changestate(String api_key, String simplified_invoice_id, simplified_invoice_changestate inv)
        {
            invoice_changestate(api_key, simplified_invoice_id, inv);
        }

        #endregion

        #region Credit_Note
        #region Create
        /// <summary>
        /// Método para criar nota de crédito.
        /// </summary>
        /// <param name="inv"></param>
        public credit_note creditnote_create(String api_key, credit_note inv)
        {
            invoice tempinvoice = inv;
            // Credit notes use the shared create path with the type "creditnote". Totals and
            // numbering come from the back end's reply.
            tempinvoice.type = "creditnote";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_CreditNote(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da nota de crédito.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="credit_note_id"></param>
        public credit_note creditnote_update(String api_key, String credit_note_id, credit_note tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "creditnote" before invoice_update.
            newinvoice.type = "creditnote";
            invoice retInv = invoice_update(api_key, credit_note_id, newinvoice);
            return Invoice_To_CreditNote(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir buscar informações da nota de crédito.
        /// </summary>
        /// <param name="credit_note_id"></param>
        /// <returns></returns>
        public credit_note creditnote_get(String api_key, String credit_note_id)
        {
            invoice inv = invoice_get(api_key, credit_note_id, "creditnote");
            return Invoice_To_CreditNote(inv);
        }

        /// <summary>
        /// Listagem das Notas de Credito
        /// </summary>
        /// <returns></returns>
        public credit_notes creditnote_listall(String api_key)
        {
            credit_notes invfull = new credit_notes();

            // Lists through invoice_listall with the "creditnote" type.
            invoices invall = invoice_listall(api_key, "", "creditnote", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_CreditNote(invall[i]));
            }
            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado da nota de crédito.
        /// </summary>
        /// <param name="credit_note_id"></param>
        /// <param name="inv"></param>
        public void creditnote_changestate(String api_key, String credit_note_id, credit_note_changestate inv)
        {
            invoice_changestate(api_key, credit_note_id, inv);
        }

        #endregion

        #region Debit_Note
        #region Create
        /// <summary>
        /// Método para criar nota de débito.
        /// </summary>
        /// <param name="inv"></param>
        public debit_note debitnote_create(String api_key, debit_note inv)
        {
            invoice tempinvoice = inv;
            // Debit notes use the shared create path with the type "debitnote".
            tempinvoice.type = "debitnote";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_DebitNote(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da nota de débito.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="debit_note_id"></param>
        public debit_note debitnote_update(String api_key, String debit_note_id, debit_note tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "debitnote" before the shared update.
            newinvoice.type = "debitnote";
            invoice retInv = invoice_update(api_key, debit_note_id, newinvoice);
            return Invoice_To_DebitNote(retInv);
        }
        #endregion
        /// <summary>
        /// Método para retornar informações da nota de débito.
        /// </summary>
        /// <param name="debit_note_id"></param>
        /// <returns></returns>
        public debit_note debitnote_get(String api_key, String debit_note_id)
        {
            invoice inv = invoice_get(api_key, debit_note_id, "debitnote");
            return Invoice_To_DebitNote(inv);
        }

        /// <summary>
        /// Listagem das Notas de Debito
        /// </summary>
        /// <returns></returns>
        public debit_notes debitnote_listall(String api_key)
        {
            debit_notes invfull = new debit_notes();

            // Lists through invoice_listall with the "debitnote" type.
            invoices invall = invoice_listall(api_key, "", "debitnote", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_DebitNote(invall[i]));
            }
            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado da nota de débito.
        /// </summary>
        /// <param name="debit_note_id"></param>
        /// <param name="inv"></param>
        public void debitnote_changestate(String api_key, String debit_note_id, debit_note_changestate inv)
        {
            invoice_changestate(api_key, debit_note_id, inv);
        }

        #endregion

        #region Transport
        #region Create
        /// <summary>
        /// Método para criar uma guia de transporte.
        /// </summary>
        /// <param name="inv"></param>
        public transport transports_create(String api_key, transport inv)
        {
            invoice tempinvoice = inv;
            // Transport documents use the shared create path with the type "transport".
            tempinvoice.type = "transport";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_Transport(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da guia de transporte.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="transport_id"></param>
        public transport transports_update(String api_key, String transport_id, transport tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "transport" before the shared update.
            newinvoice.type = "transport";
            invoice retInv = invoice_update(api_key, transport_id, newinvoice);
            return Invoice_To_Transport(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir buscar informações da guia de transporte.
        /// </summary>
        /// <param name="transport_id"></param>
        /// <returns></returns>
        public transport transports_get(String api_key, String transport_id)
        {
            invoice inv = invoice_get(api_key, transport_id, "transport");
            return Invoice_To_Transport(inv);
        }

        /// <summary>
        /// Listagem das guia de Transporte
        /// </summary>
        /// <returns></returns>
        public transports transports_listall(String api_key)
        {
            transports invfull = new transports();

            // Lists through invoice_listall with the "transport" type.
            invoices invall = invoice_listall(api_key, "", "transport", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_Transport(invall[i]));
            }

            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado da guia de transporte.
        /// </summary>
        /// <param name="transport_id"></param>
        /// <param name="inv"></param>
        public void transports_changestate(String api_key, String transport_id, transport_changestate inv)
        {
            invoice_changestate(api_key, transport_id, inv);
        }

        #endregion

        #region Shipping

        #region Create
        /// <summary>
        /// Método para criar a guia de envio.
        /// </summary>
        /// <param name="inv"></param>
        public shipping shippings_create(String api_key, shipping inv)
        {
            invoice tempinvoice = inv;
            // Shipping documents use the shared create path with the type "shipping".
            tempinvoice.type = "shipping";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_Shipping(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da guia de envio.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="shipping_id"></param>
        public shipping shippings_update(String api_key, String shipping_id, shipping tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "shipping" before the shared update.
            newinvoice.type = "shipping";
            invoice retInv = invoice_update(api_key, shipping_id, newinvoice);
            return Invoice_To_Shipping(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir buscar informações da guia de envio.
        /// </summary>
        /// <param name="shipping_id"></param>
        /// <returns></returns>
        public shipping shippings_get(String api_key, String shipping_id)
        {
            invoice inv = invoice_get(api_key, shipping_id, "shipping");
            return Invoice_To_Shipping(inv);
        }

        /// <summary>
        /// Listagem das guias de envio
        /// </summary>
        /// <returns></returns>
        public shippings shippings_listall(String api_key)
        {
            shippings invfull = new shippings();

            // Lists through invoice_listall with the "shipping" type.
            invoices invall = invoice_listall(api_key, "", "shipping", "", "", "", "", "", "", "", 0, 0, "", "");

            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_Shipping(invall[i]));
            }
            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado da guia de envio.
        /// </summary>
        /// <param name="shipping_id"></param>
        /// <param name="inv"></param>
        public void shippings_changestate(String api_key, String shipping_id, shipping_changestate inv)
        {
            invoice_changestate(api_key, shipping_id, inv);
        }

        #endregion
        #region Devolution
        #region Create
        /// <summary>
        /// Método para criar a devolução.
        /// </summary>
        /// <param name="inv"></param>
        public devolution devolutions_create(String api_key, devolution inv)
        {
            invoice tempinvoice = inv;
            // Devolutions use the shared create path with the type "devolution".
            tempinvoice.type = "devolution";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_Devolution(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da devolução.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="devolution_id"></param>
        public devolution devolutions_update(String api_key, String devolution_id, devolution tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "devolution" before the shared update.
            newinvoice.type = "devolution";
            invoice retInv = invoice_update(api_key, devolution_id, newinvoice);
            return Invoice_To_Devolution(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir buscar informações da devolução.
        /// </summary>
        /// <param name="devolution_id"></param>
        /// <returns></returns>
        public devolution devolutions_get(String api_key, String devolution_id)
        {
            invoice inv = invoice_get(api_key, devolution_id, "devolution");
            return Invoice_To_Devolution(inv);
        }

        /// <summary>
        /// Listagem das devolução
        /// </summary>
        /// <returns></returns>
        public devolutions devolutions_listall(String api_key)
        {
            devolutions invfull = new devolutions();

            // Lists through invoice_listall with the "devolution" type.
            invoices invall = invoice_listall(api_key, "", "devolution", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_Devolution(invall[i]));
            }
            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado da devolução.
        /// </summary>
        /// <param name="devolution_id"></param>
        /// <param name="inv"></param>
        public void devolutions_changestate(String api_key, String devolution_id, devolution_changestate inv)
        {
            invoice_changestate(api_key, devolution_id, inv);
        }

        #endregion
        #region Quotes
        #region Create
        /// <summary>
        /// Método para criar o orçamento.
        /// </summary>
        /// <param name="inv"></param>
        public quote quotes_create(String api_key, quote inv)
        {
            invoice tempinvoice = inv;
            // Quotes use the shared create path with the type "quote".
            tempinvoice.type = "quote";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_Quote(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações do orçamento.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="quote_id"></param>
        public quote quotes_update(String api_key, String quote_id, quote tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "quote" before the shared update.
            newinvoice.type = "quote";
            invoice retInv = invoice_update(api_key, quote_id, newinvoice);
            return Invoice_To_Quote(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir buscar informações do orçamento.
        /// </summary>
        /// <param name="quote_id"></param>
        /// <returns></returns>
        public quote quotes_get(String api_key, String quote_id)
        {
            invoice inv = invoice_get(api_key, quote_id, "quote");
            return Invoice_To_Quote(inv);
        }

        /// <summary>
        /// Listagem das Orçamento
        /// </summary>
        /// <returns></returns>
        public quotes quotes_listall(String api_key)
        {
            quotes invfull = new quotes();

            // Lists through invoice_listall with the "quote" type.
            invoices invall = invoice_listall(api_key, "", "quote", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_Quote(invall[i]));
            }
            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado do orçamento.
        /// </summary>
        /// <param name="quote_id"></param>
        /// <param name="inv"></param>
        public void quotes_changestate(String api_key, String quote_id, quote_changestate inv)
        {
            invoice_changestate(api_key, quote_id, inv);
        }

        #endregion

        #region Proforma
        #region Create
        /// <summary>
        /// Método para criar uma nova fatura proforma.
        /// </summary>
        /// <param name="inv"></param>
        public proforma proformas_create(String api_key, proforma inv)
        {
            invoice tempinvoice = inv;
            // Proformas use the shared create path with the type "proforma".
            tempinvoice.type = "proforma";
            invoice retinvoice = invoice_create(api_key, tempinvoice);
            return Invoice_To_Proforma(retinvoice);
        }
        #endregion
        #region Update
        /// <summary>
        /// Método para atualizar informações da fatura proforma.
        /// </summary>
        /// <param name="tempinvoice"></param>
        /// <param name="proforma_id"></param>
        public proforma proformas_update(String api_key, String proforma_id, proforma tempinvoice)
        {
            invoice newinvoice = tempinvoice;
            // The type is forced to "proforma" before the shared update.
            newinvoice.type = "proforma";
            invoice retInv = invoice_update(api_key, proforma_id, newinvoice);
            return Invoice_To_Proforma(retInv);
        }
        #endregion
        /// <summary>
        /// Método para ir buscar informações da fatura proforma.
        /// </summary>
        /// <param name="proforma_id"></param>
        /// <returns></returns>
        public proforma proformas_get(String api_key, String proforma_id)
        {
            invoice inv = invoice_get(api_key, proforma_id, "proforma");
            return Invoice_To_Proforma(inv);
        }

        /// <summary>
        /// Listagem das faturas proforma
        /// </summary>
        /// <returns></returns>
        public proformas proformas_listall(String api_key)
        {
            proformas invfull = new proformas();

            // Lists through invoice_listall with the "proforma" type.
            invoices invall = invoice_listall(api_key, "", "proforma", "", "", "", "", "", "", "", 0, 0, "", "");
            for (int i = 0; i < invall.Count; i++)
            {
                invfull.Add(Invoice_To_Proforma(invall[i]));
            }

            return invfull;
        }
        /// <summary>
        /// Método para mudar o estado da fatura proforma.
        /// </summary>
        /// <param name="proforma_id"></param>
        /// <param name="inv"></param>
        public void proformas_changestate(String api_key, String proforma_id, proforma_changestate inv)
        {
            invoice_changestate(api_key, proforma_id, inv);
        }

        #endregion

        #region PDF_Functions
        /// <summary>
        /// Método para gerar PDF.
        /// </summary>
        /// <param name="invoice_id"></param>
        /// <param name="second_copy"></param>
        public void generate_pdf(String api_key, String invoice_id, bool second_copy)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";



            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

        }

        /// <summary>
        /// Retorna o documento em Stream.
        /// </summary>
        /// <param name="invoice_id"></param>
        /// <returns></returns>
        public Stream get_PDF(String api_key, String invoice_id, Boolean second_copy)
        {
            // The id is normalized before the configuration is read. The key check below still
            // runs before any PDF work.
            invoice_id = ObbeRixCom.MainMod.checkString(invoice_id);

            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);

            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            string pdfPath = "";
            // Any exception from CreatePDF is swallowed and leaves pdfPath empty, so a failed
            // generation ends in the 404 below instead of a 500.
            try
            {
                VerbaService.Docs vbdoc = new Docs();
                String SerieID = "";
                Boolean SecondCopy = second_copy;
                // The printer name comes from the service configuration and is passed by ref to
                // CreatePDF along with the second-copy flag.
                String PrinterName = ObbeRixCom.MainMod.getConfigPrinter();
                pdfPath = vbdoc.CreatePDF(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref invoice_id, ref SerieID, ref SecondCopy, ref PrinterName);

            }
            catch
            {

            }
            if (File.Exists(pdfPath))
            {
                WebOperationContext.Current.OutgoingResponse.ContentType = "application/pdf";
                FileStream fs = new FileStream(pdfPath, FileMode.Open);
                // The whole file is loaded into memory before replying. The length is taken as an
                // int and also set as the response's Content-Length.
                int length = (int)fs.Length;
                WebOperationContext.Current.OutgoingResponse.ContentLength = length;
                byte[] result = new byte[length];
                int count;
                // Read may return fewer bytes than asked for, so the loop keeps reading into the
                // remaining part of the buffer until Read returns 0. That happens once sum reaches
                // length or the file ends.
                for (int sum = 0; (count = fs.Read(result, sum, length - sum)) > 0; sum += count)
                    ;
                fs.Close();
                // The generated PDF is deleted once its bytes are in memory, so each request
                // regenerates it.
                File.Delete(pdfPath);
                return new MemoryStream(result);
            }
            else
            {
                throw new WebFaultException(HttpStatusCode.NotFound);
            }


        }

        #endregion

        //Metodos de envio por email
        #region maildruno
        /// <summary>
        /// Método para enviar documento invoice para o email.
        /// </summary>
        /// <param name="invoice_id"></param>
        /// <param name="msg"></param>
        public void invoice_sendEmail(String api_key, String invoice_id, message msg)
        {
            // Every document type's e-mail endpoint forwards to sendByEmail unchanged. The type in
            // the route does not change how the document is found or sent.
            sendByEmail(api_key, invoice_id, msg);
        }

        /// <summary>
        /// Método para enviar documento invoicereceipt para o email.
        /// </summary>
        /// <param name="invoice_receipt_id"></param>
        /// <param name="msg"></param>
        public void invoicereceipt_sendEmail(String api_key, String invoice_receipt_id, message msg)
        {
            sendByEmail(api_key, invoice_receipt_id, msg);
        }

        /// <summary>
        /// Método para enviar documento simplifiedinvoice para o email.
        /// </summary>
        /// <param name="simplified_invoice_id"></param>
        /// <param name="msg"></param>
        public void simplifiedinvoice_sendEmail(String api_key, String simplified_invoice_id, message msg)
        {
            sendByEmail(api_key, simplified_invoice_id, msg);
        }

        /// <summary>
        /// Método para enviar documento CreditNote para o email.
        /// </summary>
        /// <param name="credit_note_id"></param>
        /// <param name="msg"></param>
        public void creditnote_sendEmail(String api_key, String credit_note_id, message msg)
        {
            sendByEmail(api_key, credit_note_id, msg);
        }

        /// <summary>
        /// Método para enviar documento DebitNote para o email.
        /// </summary>
        /// <param name="debit_note_id"></param>
        /// <param name="msg"></param>
        public void debitnote_sendEmail(String api_key, String debit_note_id, message msg)
        {
            sendByEmail(api_key, debit_note_id, msg);
        }

        /// <summary>
        /// Método para enviar documento para o email.
        /// </summary>
        /// <param name="transport_id"></param>
        /// <param name="msg"></param>
        public void transports_sendEmail(String api_key, String transport_id, message msg)
        {
            sendByEmail(api_key, transport_id, msg);
        }
        /// <summary>
        /// Método para enviar Devolution para o email.
        /// </summary>
        /// <param name="devolution_id"></param>
        /// <param name="msg"></param>
        public void devolutions_sendEmail(String api_key, String devolution_id, message msg)
        {
            sendByEmail(api_key, devolution_id, msg);
        }

        /// <summary>
        /// Método para enviar Quote para o email.
        /// </summary>
        /// <param name="quote_id"></param>
        /// <param name="msg"></param>
        public void quotes_sendEmail(String api_key, String quote_id, message msg)
        {
            sendByEmail(api_key, quote_id, msg);
        }

        /// <summary>
        /// Método para enviar Proforma para o email.
        /// </summary>
        /// <param name="proforma_id"></param>
        /// <param name="msg"></param>
        public void proformas_sendEmail(String api_key, String proforma_id, message msg)
        {
            sendByEmail(api_key, proforma_id, msg);
        }

        /// <summary>
        /// Método para enviar documento por email.
        /// </summary>
        /// <param name="api_key"></param>
        /// <param name="invoice_id"></param>
        /// <param name="mail"></param>
        public void sendByEmail(String api_key, String invoice_id, message mail)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            invoice_id = ObbeRixCom.MainMod.checkString(invoice_id);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);


            // The raw request message supplies subject, body, cc, bcc and the client block. Values
            // in the deserialized message object stay only for tags missing from the raw body.
            string m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();
            XmlDocument xmlDoc = new XmlDocument();
            // With XmlResolver set to null, LoadXml does not fetch external DTDs or entities named
            // in the posted XML.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(m_request);

                XmlElement root = xmlDoc.DocumentElement;
                // Tag names are compared in lower case, so <Subject> and <subject> both match.
                // Parse or cast errors in this block are swallowed by the catch below.
                foreach (XmlElement child in root.ChildNodes)
                {
                    if (child.Name.ToLower().Equals("subject"))
                    {
                        mail.subject = child.InnerText;
                    }
                    else if (child.Name.ToLower().Equals("body"))
                    {
                        mail.body = child.InnerText;
                    }
                    else if (child.Name.ToLower().Equals("cc"))
                    {
                        mail.cc = child.InnerText;
                    }
                    else if (child.Name.ToLower().Equals("bcc"))
                    {
                        mail.bcc = child.InnerText;
                    }
                }


            }
            catch (Exception)
            {
            }


            // The recipient address used further down is the email inside the request's client
            // block. processClientFromRequest rethrows on malformed XML, so a bad body fails here
            // even though the first parse was forgiving.
            mail.client = processClientFromRequest(m_request);//Retirar o XML da string



            // The key check runs only after the body has been parsed.
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            String configPath = MainMod.getConfigPath("ObbeRix");
            
            Docs vbdoc = new Docs();
            Boolean SecondCopy = false;
            String PrinterName = ObbeRixCom.MainMod.getConfigPrinter();
            // The PDF is built as a first copy with the configured printer. The config path from
            // getConfigPath is passed in the ref slot that get_PDF fills with an empty SerieID.
            string pdfPath = vbdoc.CreatePDF(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref invoice_id, ref configPath, ref SecondCopy, ref PrinterName);
            if (File.Exists(pdfPath))
            {
                // SendByEmail receives the PDF path and the client's email, cc, bcc, subject and
                // body by ref.
                vbdoc.SendByEmail(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref pdfPath, ref mail.client.email, ref  mail.cc, ref mail.bcc, ref mail.subject, ref mail.body);
                // The PDF file is deleted after sending. If generation produced no file, the
                // method answers 404 instead.
                File.Delete(pdfPath);
            }
            else
            {
                throw new WebFaultException(HttpStatusCode.NotFound);
            }

        }

        #endregion

        #region Payments
        /// <summary>
        /// Método para criar um pagamento parcial.
        /// </summary>
        /// <param name="document_id"></param>
        /// <param name="payment"></param>
        /// <returns></returns>
        public receipt partial_payment(String api_key, String document_id, partial_payment payment)
        {
            receipt newReceipt = new receipt();
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            string m_request = OperationContext.Current.RequestContext.RequestMessage.ToString();
            // The body is re-parsed from the raw request, replacing the deserialized payment.
            // Unknown tags are ignored, and a malformed body throws from LoadXml.
            payment = processPartialPaymentFromRequest(m_request);

            // Reorders a 10-character date from day, month, year to year-month-day, so
            // "ab/cd/efgh" becomes "efgh-cd-ab". Any other length becomes "".
            payment.payment_date = date_toVBdate(payment.payment_date);

            Docs vbDoc = new Docs();
            // Doc_Pay takes the literal "payment", the document id by ref, and the amount,
            // mechanism, note and converted date by value. It returns the resulting document.
            VerbaService.cInvoice result = vbDoc.Doc_Pay(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, "payment", ref document_id, payment.amount, payment.payment_mechanism, payment.note, payment.payment_date);

            if (result.int_Error == false)
            {

                newReceipt.id = result.Id;
                newReceipt.status = result.Status;
                newReceipt.archived = false;
                newReceipt.type = result.typee;
                newReceipt.sequence_number = result.sequence_number;
                // The back-end dates go through MainMod.ConvertFromVBDate, and retention through
                // MainMod.FDNum with 2 as its second argument.
                newReceipt.date = MainMod.ConvertFromVBDate(result.IDate);
                newReceipt.due_date = MainMod.ConvertFromVBDate(result.DueDate);
                newReceipt.observations = result.Observations;
                newReceipt.retention = MainMod.FDNum((double)result.Retention, 2);
                // A receipt is always linked as a client document, so its permalink falls under
                // "receipts".
                newReceipt.permalink = BuildPermalink("document", newReceipt.id, api_key, true);

                newReceipt.sum = result.sum_valorIliq;
                newReceipt.discount = result.Discount;
                newReceipt.before_taxes = result.before_taxes;
                newReceipt.taxes = result.taxes;
                newReceipt.total = result.Total;
                newReceipt.currency = result.CambioCurrency;

                newReceipt.client = convertFromVBClient(result.Client);
                return newReceipt;
            }
            else
            {
                // A failed payment is reported as 404 with the back-end text.
                throw new WebFaultException<XmlElement>(BuildErrors(result.int_ErrorDesc), HttpStatusCode.NotFound);
            }
        }
        #endregion

        #region ItemImage
        /// <summary>
        /// Método para carregar imagem do produto
        /// </summary>
        /// <param name="item_id"></param>
        /// <param name="fileContents"></param>
        public void uploadItemImageStream(String api_key, String item_id, Stream fileContents)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            item_id = ObbeRixCom.MainMod.checkString(item_id);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            // The upload is written to a GUID-named .jpg file inside the configuration path for
            // this api_key, so concurrent uploads do not share a file name.
            string nPath = Path.Combine(MainMod.getConfigPath(api_key), Guid.NewGuid().ToString() + ".jpg");

            try
            {
                // The stream is decoded as a Bitmap. PNG uploads are saved as JPEG, and any other
                // format is saved in its own format under the .jpg name.
                using (Bitmap FileG = new Bitmap(fileContents))
                {
                    ImageFormat Ima = FileG.RawFormat;
                    if (Ima.Equals(ImageFormat.Png)) { Ima = ImageFormat.Jpeg; }
                    FileG.Save(nPath, Ima);
                }
            }
            catch (Exception ex)
            {

                // A stream that cannot be decoded or saved is answered with 400, and the exception
                // message is the body.
                throw new WebFaultException<string>(ex.Message, HttpStatusCode.BadRequest);
            }

            // If no file exists after saving, the method returns without error and without calling
            // the back end.
            if (File.Exists(nPath))
            {
                VerbaService.Produtos vbprodutos = new VerbaService.Produtos();
                string Retorno = vbprodutos.Items_UpdatePic(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref item_id, ref nPath);
                // The temporary file is deleted before the result is checked, so it is removed on
                // failure too.
                System.IO.File.Delete(nPath); //Temp File


                // Only the exact lower-case text "ok" counts as success here, unlike items_delete,
                // which ignores case.
                if (Retorno.Equals("ok") == false)
                {
                    throw new WebFaultException<XmlElement>(BuildErrors(Retorno), HttpStatusCode.BadRequest);
                }
            }

        }

        public Stream downloadItemImageStream(String api_key, String item_id)
        {
            string StoreId = "";
            string DbPath = "";
            string MasterLogo = "";
            string ExeVersion = "";

            item_id = ObbeRixCom.MainMod.checkString(item_id);

            MainMod.getConfig(api_key, ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion);
            if (ExeVersion.Trim().Length == 0)
            { throw new WebFaultException(HttpStatusCode.Unauthorized); }

            Produtos produtos = new Produtos();
            // Items_GetPic returns a file path; a missing file means 404.
            string picPath = produtos.Items_GetPic(ref StoreId, ref DbPath, ref MasterLogo, ref ExeVersion, ref item_id);
            if (File.Exists(picPath))
            {
                WebOperationContext.Current.OutgoingResponse.ContentType = " image/jpeg";
                FileStream fs = new FileStream(picPath, FileMode.Open);
                int length = (int)fs.Length;
                WebOperationContext.Current.OutgoingResponse.ContentLength = length;
                byte[] result = new byte[length];
                int count;
                // Reads the whole picture with the same partial-read loop as get_PDF.
                for (int sum = 0; (count = fs.Read(result, sum, length - sum)) > 0; sum += count)
                    ;
                fs.Close();
                // The picture file is deleted after it is read, so each download needs the back
                // end to produce it again.
                System.IO.File.Delete(picPath); //Temp File
                return new MemoryStream(result);
            }
            else
            {
                throw new WebFaultException(HttpStatusCode.NotFound);
            }
        }
        #endregion

        #region Documentos e recibos

        public invoice get_Document(String api_key, String document_id)
        {
            // Passes an empty type, which BuildPermalink ignores. The link depends only on whether
            // the document has item lines.
            return this.invoice_get(api_key, document_id, "");
        }

        public receipt get_Receipt(String api_key, String document_id)
        {
            receipt reducedReceipt = new receipt();
            // Loads the document through the one-argument invoice_get and then copies a subset of
            // its fields into a receipt. The items are not copied.
            invoice inv = this.invoice_get(api_key, document_id);
            reducedReceipt.id = inv.id;
            reducedReceipt.status = inv.status;
            reducedReceipt.archived = false;
            reducedReceipt.type = inv.type;
            reducedReceipt.sequence_number = inv.sequence_number;
            reducedReceipt.date = inv.date;
            reducedReceipt.due_date = inv.due_date;
            reducedReceipt.observations = inv.observations;
            reducedReceipt.retention = inv.retention;

            bool DocCli = false;
            if (inv.items.Count == 0)
            { DocCli = true; }
            // The receipt keeps the document's rule: a document without item lines is linked under
            // "receipts", and one with lines under "documents".
            reducedReceipt.permalink = BuildPermalink("document", reducedReceipt.id, api_key, DocCli);

            reducedReceipt.sum = inv.sum;
            reducedReceipt.discount = inv.discount;
            reducedReceipt.before_taxes = inv.before_taxes;
            reducedReceipt.taxes = inv.taxes;
            reducedReceipt.total = inv.total;
            reducedReceipt.currency = inv.currency;

            reducedReceipt.client = inv.client;
            return reducedReceipt;
        }
        #endregion


        #region Tests 
        /// <summary>
        /// Método apenas utilizado para teste de vários tipos de métodos.
        /// </summary>
        /// <returns></returns>
        public Stream getfile()
        {
            WebOperationContext.Current.OutgoingResponse.ContentType = "application/pdf";
            // Reads a fixed local file with the same load-into-memory loop as get_PDF. A missing
            // file throws from the FileStream constructor.
            FileStream fs = new FileStream("C:\\testes.pdf", FileMode.Open);
            int length = (int)fs.Length;
            WebOperationContext.Current.OutgoingResponse.ContentLength = length;
            byte[] result = new byte[length];
            int count;
            for (int sum = 0; (count = fs.Read(result, sum, length - sum)) > 0; sum += count);
            fs.Close();
            return new MemoryStream(result);

        }

        /// <summary>
        /// Overload that writes an empty file.
        /// </summary>
        private void CreateTestFile(String basePath, String fName)
        { CreateTestFile(basePath, fName, ""); }
        private void CreateTestFile(String basePath, String fName, String FileContents)
        {
            //Test
            try
            {
                // Joins the folder and file name with a backslash, deletes any existing file and
                // writes the contents. Every exception is swallowed, so a failure leaves no trace.
                String Fn = String.Format("{0}\\{1}", basePath, fName);
                try { System.IO.File.Delete(Fn); }
                catch { }

                System.IO.File.WriteAllText(Fn, FileContents);
            }
            catch (Exception)
            {

            }
        }

        #endregion

        //Metodos auxiliares

        #region Helpers

        #region ProcessRequest
        private partial_payment processPartialPaymentFromRequest(String request)
        {
            // Reads payment_mechanism, note, serie, amount and payment_date from the root's direct
            // children. Tag names are compared in lower case, and tags not listed are ignored.
            partial_payment newPartialPayment = new partial_payment();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(request); // suppose xmlString contains string with xml
            XmlElement root = xmlDoc.DocumentElement;

            // Each child of the root is cast to XmlElement by the foreach, so a text or comment
            // node directly under the root throws InvalidCastException out of this method.
            foreach (XmlElement child in root.ChildNodes)
            {
                if (child.Name.ToLower().Equals("payment_mechanism"))
                {
                    newPartialPayment.payment_mechanism = ObbeRixCom.MainMod.checkString(child.InnerText);
                }
                else if (child.Name.ToLower().Equals("note"))
                {
                    newPartialPayment.note = ObbeRixCom.MainMod.checkString(child.InnerText);
                }
                else if (child.Name.ToLower().Equals("serie"))
                {
                    newPartialPayment.serie = ObbeRixCom.MainMod.checkString(child.InnerText);
                }
                else if (child.Name.ToLower().Equals("amount"))
                {
                    // The amount text goes through MainMod.ProcessDecimalFromRequest, the same
                    // decimal parse used for tax values and item prices below.
                    newPartialPayment.amount = ObbeRixCom.MainMod.ProcessDecimalFromRequest(child.InnerText);
                }
                else if (child.Name.ToLower().Equals("payment_date"))
                {
                    newPartialPayment.payment_date = ObbeRixCom.MainMod.checkString(child.InnerText);
                }
            }
            return newPartialPayment;
        }

        private tax processTaxFromRequest(String request)
        {
            // Builds a tax from the root's direct children, matching name, id, value, region and
            // default_tax in lower case. Fields without a tag keep the tax constructor's defaults.
            tax newTax = new tax();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(request); // suppose xmlString contains string with xml
            XmlElement root = xmlDoc.DocumentElement;

            String s;
            foreach (XmlElement child in root.ChildNodes)
            {
                s = child.InnerText;
                if (child.Name.ToLower().Equals("name"))
                {
                    if (s == null) { newTax.name = ""; }
                    else { newTax.name = s; }

                }
                else if (child.Name.ToLower().Equals("id"))
                {
                    if (s == null) { newTax.id = ""; }
                    else { newTax.id = s; }
                }
                else if (child.Name.ToLower().Equals("value"))
                {
                    if (s == null) { newTax.value = 0; }
                    else { newTax.value = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                }
                else if (child.Name.ToLower().Equals("region"))
                {
                    if (s == null) { newTax.region = ""; }
                    else { newTax.region = s; }
                }
                else if (child.Name.ToLower().Equals("default_tax"))
                {
                    if (s == null) { newTax.default_tax = ""; }
                    else { newTax.default_tax = s; }
                }

            }
            return newTax;
        }

        private item processItemFromRequest(String request)
        {
            // Parses one item from the root's direct children, including a nested <tax> block.
            // Unlike the list parser, it reads unit_weight but not line_note or discount_ex.
            item newItem = new item();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(request); // suppose xmlString contains string with xml
            XmlElement root = xmlDoc.DocumentElement;
            String s;
            foreach (XmlElement child in root.ChildNodes)
            {
                s = child.InnerText;
                if (child.Name.ToLower().Equals("id"))
                {
                    if (s == null) { newItem.id = ""; }
                    else { newItem.id = s; }

                }
                else if (child.Name.ToLower().Equals("name"))
                {
                    if (s == null) { newItem.name = ""; }
                    else { newItem.name = s; }
                }
                else if (child.Name.ToLower().Equals("description"))
                {
                    if (s == null) { newItem.description = ""; }
                    else { newItem.description = s; }
                }
                else if (child.Name.ToLower().Equals("unit"))
                {
                    if (s == null) { newItem.unit = ""; }
                    else { newItem.unit = s; }
                }
                else if (child.Name.ToLower().Equals("discount"))
                {
                    if (s == null) { newItem.discount = 0; }
                    else { newItem.discount = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                }
                else if (child.Name.ToLower().Equals("tax"))
                {
                    // A <tax> child is parsed into a new tax object that replaces any earlier one.
                    // Only its direct element children are read.
                    tax newTax = new tax();
                    foreach (XmlElement tChild in child.ChildNodes)
                    {
                        s = tChild.InnerText;
                        if (tChild.Name.ToLower().Equals("name"))
                        {
                            if (s == null) { newTax.name = ""; }
                            else { newTax.name = s; }
                        }
                        else if (tChild.Name.ToLower().Equals("id"))
                        {
                            if (s == null) { newTax.id = ""; }
                            else { newTax.id = s; }
                        }
                        else if (tChild.Name.ToLower().Equals("value"))
                        {
                            if (s == null) { newTax.value = 0; }
                            else { newTax.value = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                        }
                        else if (tChild.Name.ToLower().Equals("region"))
                        {
                            if (s == null) { newTax.region = ""; }
                            else { newTax.region = s; }
                        }
                        else if (tChild.Name.ToLower().Equals("default_tax"))
                        {
                            if (s == null) { newTax.default_tax = ""; }
                            else { newTax.default_tax = s; }
                        }

                    }
                    newItem.tax = newTax;
                }
                else if (child.Name.ToLower().Equals("unit_price"))
                {
                    if (s == null) { newItem.unit_price = 0; }
                    else { newItem.unit_price = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                }
                else if (child.Name.ToLower().Equals("quantity"))
                {
                    if (s == null) { newItem.quantity = 0; }
                    else { newItem.quantity = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                }
                else if (child.Name.ToLower().Equals("unit_weight"))
                {
                    if (s == null) { newItem.unit_weight = 0; }
                    else { newItem.unit_weight = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                }

                // Mirroring runs after every child, not once at the end, so its result can be
                // overwritten by later tags. With <description>Bolt</description> then
                // <name>M6</name>, the name is first copied from the description and then replaced
                // by M6.
                if (newItem.description.Equals("") == false)
                {
                    if (newItem.name.Equals(""))
                    {
                        newItem.name = newItem.description;
                    }
                }
                if (newItem.name.Equals("") == false)
                {
                    if (newItem.description.Equals(""))
                    {
                        newItem.description = newItem.name;
                    }
                }
            }
            return newItem;
        }

        private items processItemsFromRequest(string request)
        {
            // Reads item lines only from <items> elements directly under the root. Each child of
            // such an element is treated as an item whatever its tag name, and every <items> block
            // found adds to the same list.
            items newItems = new items();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(request); // suppose xmlString contains string with xml
            XmlElement root = xmlDoc.DocumentElement;

            foreach (XmlElement child_ in root.ChildNodes)
            {
                if (child_.Name.ToLower().Equals("items"))
                {

                    foreach (XmlElement child in child_.ChildNodes)
                    {
                        // Each line starts from a new item. Tags it does not list, such as
                        // unit_weight, keep the item constructor's values.
                        item newItem = new item();
                        foreach (XmlElement iChild in child.ChildNodes)
                        {
                            String s = iChild.InnerText;
                            if (iChild.Name.ToLower().Equals("id"))
                            {
                                if (s == null) { newItem.id = ""; }
                                else { newItem.id = s; }
                            }
                            else if (iChild.Name.ToLower().Equals("name"))
                            {
                                if (s == null) { newItem.name = ""; }
                                else { newItem.name = s; }
                            }
                            else if (iChild.Name.ToLower().Equals("description"))
                            {
                                if (s == null) { newItem.description = ""; }
                                else { newItem.description = s; }
                            }
                            else if (iChild.Name.ToLower().Equals("unit"))
                            {
                                if (s == null) { newItem.unit = ""; }
                                else { newItem.unit = s; }
                            }
                            else if (iChild.Name.ToLower().Equals("discount"))
                            {
                                if (s == null) { newItem.discount = 0; }
                                else { newItem.discount = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                            }
                            else if (iChild.Name.ToLower().Equals("tax"))
                            {
                                tax newTax = new tax();
                                foreach (XmlElement t in iChild.ChildNodes)
                                {
                                    String ss = t.InnerText;
                                    if (t.Name.ToLower().Equals("name"))
                                    {
                                        if (ss == null) { newTax.name = ""; }
                                        else { newTax.name = ss; }
                                    }
                                    else if (t.Name.ToLower().Equals("id"))
                                    {
                                        if (ss == null) { newTax.id = ""; }
                                        else { newTax.id = ss; }
                                    }
                                    else if (t.Name.ToLower().Equals("value"))
                                    {
                                        if (ss == null) { newTax.value = 0; }
                                        else { newTax.value = ObbeRixCom.MainMod.ProcessDecimalFromRequest(ss); }
                                    }
                                    else if (t.Name.ToLower().Equals("region"))
                                    {
                                        if (ss == null) { newTax.region = ""; }
                                        else { newTax.region = ss; }
                                    }
                                    else if (t.Name.ToLower().Equals("default_tax"))
                                    {
                                        if (ss == null) { newTax.default_tax = ""; }
                                        else { newTax.default_tax = ss; }
                                    }

                                }
                                newItem.tax = newTax;
                            }
                            else if (iChild.Name.ToLower().Equals("unit_price"))
                            {
                                if (s == null) { newItem.unit_price = 0; }
                                else { newItem.unit_price = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                            }
                            else if (iChild.Name.ToLower().Equals("quantity"))
                            {
                                if (s == null) { newItem.quantity = 0; }
                                else { newItem.quantity = ObbeRixCom.MainMod.ProcessDecimalFromRequest(s); }
                            }
                            else if (iChild.Name.ToLower().Equals("line_note"))
                            {
                                if (s == null) { newItem.line_note = ""; }
                                else { newItem.line_note = s; }
                            }
                            else if (iChild.Name.ToLower().Equals("discount_ex"))
                            {
                                // discount_ex holds up to three percentages, disc_per_1 to
                                // disc_per_3. They are parsed with MainMod.drdecimal, not
                                // ProcessDecimalFromRequest as the other numbers are.
                                item_discountex newDiscEx = new item_discountex();
                                foreach (XmlElement t in iChild.ChildNodes)
                                {
                                    String ss = t.InnerText;
                                    if (t.Name.ToLower().Equals("disc_per_1"))
                                    {
                                        if (ss == null) { newDiscEx.disc_per_1 = 0; }
                                        else { newDiscEx.disc_per_1 = ObbeRixCom.MainMod.drdecimal(ss); }
                                    }
                                    else if (t.Name.ToLower().Equals("disc_per_2"))
                                    {
                                        if (ss == null) { newDiscEx.disc_per_2 = 0; }
                                        else { newDiscEx.disc_per_2 = ObbeRixCom.MainMod.drdecimal(ss); }
                                    }
                                    else if (t.Name.ToLower().Equals("disc_per_3"))
                                    {
                                        if (ss == null) { newDiscEx.disc_per_3 = 0; }
                                        else { newDiscEx.disc_per_3 = ObbeRixCom.MainMod.drdecimal(ss); }
                                    }
                                }
                                newItem.discount_ex = newDiscEx;
                            }

                        }
                        // Unlike processItemFromRequest, the name/description mirroring runs once
                        // per line after all its tags are read, so tag order does not matter here.
                        if (newItem.description.Equals("") == false)
                        {
                            if (newItem.name.Equals(""))
                            {
                                newItem.name = newItem.description;
                            }
                        }
                        if (newItem.name.Equals("") == false)
                        {
                            if (newItem.description.Equals(""))
                            {
                                newItem.description = newItem.name;
                            }
                        }

                        newItems.Add(newItem);
                    }
                }
            }
            return newItems;
        }

        private client processClientFromRequest(String request)
        {

            // Looks for <client> elements directly under the root and reads their known child tags
            // into one client. If several blocks appear, later tags overwrite earlier ones.
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(request); // suppose xmlString contains string with xml
                XmlElement root = xmlDoc.DocumentElement;

                client newClient = new client();
                foreach (XmlElement child_ in root.ChildNodes)
                {
                    if (child_.Name.ToLower().Equals("client"))
                    {
                        foreach (XmlElement child in child_.ChildNodes)
                        {
                            if (child.Name.ToLower().Equals("name"))
                            {
                                newClient.name = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("code"))
                            {
                                newClient.code = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("email"))
                            {
                                newClient.email = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("address"))
                            {
                                newClient.address = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("city"))
                            {
                                newClient.city = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("postal_code"))
                            {
                                newClient.postal_code = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("country"))
                            {
                                newClient.country = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("fiscal_id"))
                            {
                                newClient.fiscal_id = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("website"))
                            {
                                newClient.website = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("phone"))
                            {
                                newClient.phone = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("fax"))
                            {
                                newClient.fax = child.InnerText;
                            }
                            else if (child.Name.ToLower().Equals("observations"))
                            {
                                newClient.observations = child.InnerText;
                            }
                        }
                    }
                }

                // Returns a new client even when the body has no <client> element, so callers
                // always receive an object. Parse errors are rethrown to the caller.
                return newClient;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        #endregion

        #region Conversões

        //Table
        private table ConvertFromVBTable(VerbaService.cTable i)
        {
            // Copies code and description from a back-end table row.
            table newTable = new table();
            newTable.code = i.Code;
            newTable.description = i.Description;
            return newTable;
        }

        private record_saft ConvertFromVBTableSaft(VerbaService.cTable i)
        {
            // Same as ConvertFromVBTable, plus the SaftCode column.
            record_saft newTableSaft = new record_saft();
            newTableSaft.code = i.Code;
            newTableSaft.description = i.Description;
            newTableSaft.saft_code = i.SaftCode;
            return newTableSaft;
        }

        private String date_toVBdate(String inDate)
        {
            if (inDate == null) { inDate = ""; }
            StringBuilder newDate = new StringBuilder();
            // Only exact 10-character input is converted. The separators at positions 2 and 5 are
            // dropped whatever they are, and the result always uses "-".
            if (inDate.Length == 10)
            {
                newDate.Append(inDate.Substring(6, 4));
                newDate.Append("-");
                newDate.Append(inDate.Substring(3, 2));
                newDate.Append("-");
                newDate.Append(inDate.Substring(0, 2));
            }
            return newDate.ToString();
        }
        #region Invoice
        //invoice
        private VerbaService.cInvoice ConvertToVBInvoice(invoice i)
        {
            VerbaService.cInvoice newInvoice = new VerbaService.cInvoice();

            // The client and both dates are converted first. date_toVBdate yields "" for any date
            // that is not 10 characters long.
            newInvoice.Client = convertToVBClient(i.client);
            newInvoice.DueDate = date_toVBdate(i.due_date);
            newInvoice.IDate = date_toVBdate(i.date);

            // Each line is normalized in place, so the caller's items are changed too. Every line
            // is then added to the back-end item collection through its by-ref Add method.
            foreach (item temp in i.items)
            {

                temp.id = ObbeRixCom.MainMod.checkString(temp.id);
                temp.name = ObbeRixCom.MainMod.checkString(temp.name);
                temp.description = ObbeRixCom.MainMod.checkString(temp.description);
                // A line without tax gets a new tax before ConvertToVBTax runs, so the conversion
                // never receives null.
                if (temp.tax != null)
                {
                    temp.tax.id = ObbeRixCom.MainMod.checkString(temp.tax.id);
                    temp.tax.default_tax = ObbeRixCom.MainMod.checkString(temp.tax.default_tax);
                    temp.tax.name = ObbeRixCom.MainMod.checkString(temp.tax.name);
                    temp.tax.region = ObbeRixCom.MainMod.checkString(temp.tax.region);
                }
                else { temp.tax = new tax(); }
                temp.unit = ObbeRixCom.MainMod.checkString(temp.unit);
                temp.line_note = ObbeRixCom.MainMod.checkString(temp.line_note);

                String tmpId = temp.id;
                String tmpName = temp.name;
                String tmpDesc = temp.description;
                decimal tmpUnitPrice = temp.unit_price;
                decimal tmpQuantity = temp.quantity;
                String tmpUnit = temp.unit;
                decimal tmpDiscount = temp.discount;
                VerbaService.cTax tmpTax = ConvertToVBTax(temp.tax);
                // Subtotal, tax amount and total are sent as 0 for every line, whatever the
                // request held.
                decimal tmpSubtotal = 0;
                decimal tmpTaxAmount = 0;
                decimal tmpTotal = 0;
                String tmpLineNote = temp.line_note;
                // The three-percentage discount always reaches the back end as an object. A line
                // without discount_ex gets one with default values.
                VerbaService.cItemDiscount tempItemDiscEx = ConvertToVBDiscount(temp.discount_ex);
                bool tmpLiquidPercent = false;
                int tmpDiscountType = 0;
                String tmpTBDescription = "";
                // Liquid percent false, discount type 0, an empty table description and a null
                // fixed discount are sent for every line, so these options cannot be set through
                // this service.
                String tmpDiscountFixed = null;
                ((VerbaService._cItems)newInvoice.Items).Add(ref tmpId, ref tmpName, ref tmpDesc, ref tmpUnitPrice, ref tmpQuantity, ref tmpUnit, ref tmpDiscount,
                    ref tmpTax, ref tmpSubtotal, ref tmpTaxAmount, ref tmpTotal, ref tmpLineNote, ref tempItemDiscEx, ref tmpLiquidPercent, ref tmpDiscountType, ref tmpTBDescription,
                    ref tmpDiscountFixed);
            }

            // The document-level fields are normalized with checkString, or with MainMod.drdecimal
            // for amounts. Id and typee carry the document id and type into Doc_Create_Update.
            newInvoice.ManualSequenceNumber = ObbeRixCom.MainMod.checkString(i.manual_sequence_number);
            newInvoice.Observations = ObbeRixCom.MainMod.checkString(i.observations);
            newInvoice.Reference = ObbeRixCom.MainMod.checkString(i.reference);
            newInvoice.Retention = ObbeRixCom.MainMod.drdecimal(i.retention);
            newInvoice.SequenceID = ObbeRixCom.MainMod.checkString(i.sequence_id);
            newInvoice.TaxExemption = ObbeRixCom.MainMod.checkString(i.tax_exemption);
            newInvoice.Id = ObbeRixCom.MainMod.checkString(i.id);
            newInvoice.archived = ObbeRixCom.MainMod.checkString(i.archived);
            newInvoice.typee = ObbeRixCom.MainMod.checkString(i.type);
            newInvoice.sequence_number = ObbeRixCom.MainMod.checkString(i.sequence_number);
            newInvoice.sum_valorIliq = ObbeRixCom.MainMod.drdecimal(i.sum);
            newInvoice.Discount = ObbeRixCom.MainMod.drdecimal(i.discount);
            newInvoice.before_taxes = ObbeRixCom.MainMod.drdecimal(i.before_taxes);
            newInvoice.taxes = ObbeRixCom.MainMod.drdecimal(i.taxes);
            newInvoice.Total = ObbeRixCom.MainMod.drdecimal(i.total);
            newInvoice.typee = ObbeRixCom.MainMod.checkString(i.type);
            newInvoice.Message = ObbeRixCom.MainMod.checkString(i.message);
            newInvoice.MB_Reference = ObbeRixCom.MainMod.checkString(i.mb_reference);


            return newInvoice;
        }

        #endregion

        //Taxes
        private VerbaService.cTax ConvertToVBTax(tax t)
        {
            // CheckTax runs on the given tax first, so the caller's object is normalized as a side
            // effect. The fields then go through checkString once more as they are copied.
            t = CheckTax(t);
            VerbaService.cTax VBTax = new VerbaService.cTax();
            VBTax.Id = ObbeRixCom.MainMod.checkString(t.id);
            VBTax.TaxDefault = ObbeRixCom.MainMod.checkString(t.default_tax);
            VBTax.TaxName = ObbeRixCom.MainMod.checkString(t.name);
            VBTax.TaxRegion = ObbeRixCom.MainMod.checkString(t.region);
            VBTax.TaxValue = t.value;
            return VBTax;
        }

        private tax ConvertFromVBTax(VerbaService.cTax t)
        {
            tax newTax = new tax();
            newTax.id = t.Id;
            newTax.default_tax = t.TaxDefault;
            newTax.name = t.TaxName;
            newTax.region = t.TaxRegion;
            newTax.value = t.TaxValue;
            // Null strings from the back end become "", so callers can use Trim or Length on every
            // string field of the result.
            if (newTax.default_tax == null) { newTax.default_tax = ""; }
            if (newTax.id == null) { newTax.id = ""; }
            if (newTax.name == null) { newTax.name = ""; }
            if (newTax.region == null) { newTax.region = ""; }
            return newTax;
        }

        //Item
        private VerbaService.cItem convertToVBItem(item i)
        {
            VerbaService.cItem VBItem = new VerbaService.cItem();
            VBItem.Discount = ObbeRixCom.MainMod.drdecimal(i.discount);
            // Id, description, name, unit and unit price are copied unchanged; the numeric totals
            // go through MainMod.drdecimal. Callers run CheckItem first, so the strings are
            // already normalized.
            VBItem.Id = i.id;
            VBItem.ProductDescription = i.description;
            VBItem.ProductName = i.name;
            VBItem.Quantity = ObbeRixCom.MainMod.drdecimal(i.quantity);
            VBItem.Tax = ConvertToVBTax(i.tax);
            VBItem.Unit = i.unit;
            VBItem.UnitPrice = i.unit_price;
            VBItem.SubTotal = ObbeRixCom.MainMod.drdecimal(i.subtotal);
            VBItem.TaxAmount = ObbeRixCom.MainMod.drdecimal(i.taxamount);
            VBItem.DiscountAmount = ObbeRixCom.MainMod.drdecimal(i.discount_amount);
            VBItem.Total = ObbeRixCom.MainMod.drdecimal(i.total);
            VBItem.Weight = ObbeRixCom.MainMod.drdecimal(i.unit_weight);
            return VBItem;
        }

        private item convertFromVBItem(VerbaService.cItem i)
        {
            // Maps discount, ids, texts, tax and line totals back. Unit price and quantity are not
            // copied.
            item NewItem = new item();
            NewItem.discount = i.Discount;
            NewItem.id = i.Id;
            NewItem.description = i.ProductDescription;
            NewItem.name = i.ProductName;
            NewItem.tax = ConvertFromVBTax(i.Tax);
            NewItem.subtotal = i.SubTotal;
            NewItem.taxamount = i.TaxAmount;
            NewItem.discount_amount = i.DiscountAmount;
            NewItem.total = i.Total;
            NewItem.unit = i.Unit;

            return NewItem;
        }

        private item_pro convertFromVBItemPro(VerbaService.cItem i)
        {
            // The reduced item view returned by items_create, items_get and items_update: id,
            // texts, tax, unit price, unit and weight.
            item_pro NewItem = new item_pro();
            NewItem.id = i.Id;
            NewItem.description = i.ProductDescription;
            NewItem.name = i.ProductName;
            NewItem.tax = ConvertFromVBTax(i.Tax);
            NewItem.unit_price = i.UnitPrice;
            NewItem.unit = i.Unit;
            NewItem.unit = i.Unit;
            NewItem.unit_weight = i.Weight;

            return NewItem;
        }

        private item_ex convertFromVBItemEx(VerbaService.cItem i)
        {
            item_ex NewItem = new item_ex();
            NewItem.id = i.Id;
            NewItem.description = i.ProductDescription;
            NewItem.name = i.ProductName;
            NewItem.tax = ConvertFromVBTax(i.Tax);
            NewItem.unit_price = i.UnitPrice;
            NewItem.unit = i.Unit;
            // Adds the stock, tax-duty and group, family and subfamily fields. The back-end
            // SubFamilia values go into the product_subsubfamily fields.
            NewItem.current_stock = i.CurrentStock;
            NewItem.tax_duties = i.Tax_Duties;
            NewItem.product_group = i.Grupo;
            NewItem.product_group_description = i.GrupoDesc;
            NewItem.product_family = i.Familia;
            NewItem.product_family_description = i.FamiliaDesc;
            NewItem.product_subsubfamily = i.SubFamilia;
            NewItem.product_subsubfamily_description = i.SubFamiliaDesc;
            NewItem.unit = i.Unit;
            NewItem.unit_weight = i.Weight;

            return NewItem;
        }

        private item_client convertFromVBItemClient(VerbaService.cItem i)
        {
            item_client NewItem = new item_client();
            NewItem.id = i.Id;
            NewItem.description = i.ProductDescription;
            NewItem.name = i.ProductName;
            NewItem.tax = ConvertFromVBTax(i.Tax);
            NewItem.unit_price = i.UnitPrice;
            NewItem.unit = i.Unit;
            NewItem.current_stock = i.CurrentStock;
            NewItem.tax_duties = i.Tax_Duties;
            NewItem.product_group = i.Grupo;
            NewItem.product_group_description = i.GrupoDesc;
            NewItem.product_family = i.Familia;
            NewItem.product_family_description = i.FamiliaDesc;
            NewItem.product_subsubfamily = i.SubFamilia;
            NewItem.product_subsubfamily_description = i.SubFamiliaDesc;
            // The product discount comes from Pro_Discount, not from Discount.
            NewItem.discount = i.Pro_Discount;
            // A null Pro_Promotion is set to "" on the back-end object itself. onsale becomes true
            // only when the promotion text is not blank; otherwise it keeps the item_client
            // default.
            if (i.Pro_Promotion == null) { i.Pro_Promotion = ""; }
            if (i.Pro_Promotion.Trim().Length > 0) { NewItem.onsale = true; }

            // discount_ex stays at the item_client default when the back end sends no extended
            // discount.
            if (i.Discount_Ex != null)
            {
                NewItem.discount_ex = new item_discountex();
                NewItem.discount_ex.disc_per_1 = i.Discount_Ex.Desc1;
                NewItem.discount_ex.disc_per_2 = i.Discount_Ex.Desc2;
                NewItem.discount_ex.disc_per_3 = i.Discount_Ex.Desc3;
            }

            NewItem.unit = i.Unit;
            NewItem.unit_weight = i.Weight;

            return NewItem;
        }

        //Client
        private VerbaService.cClient convertToVBClient(client c)
        {
            VerbaService.cClient newClient = new VerbaService.cClient();
            // A missing preferred_contact is created on the caller's client so its three fields
            // can be read. The three pref_ values are then normalized like every other field.
            if (c.preferred_contact == null) { c.preferred_contact = new preferred_contact(); }
            newClient.Address = ObbeRixCom.MainMod.checkString(c.address);
            newClient.City = ObbeRixCom.MainMod.checkString(c.city);
            newClient.Code = ObbeRixCom.MainMod.checkString(c.code);
            newClient.Country = ObbeRixCom.MainMod.checkString(c.country);
            newClient.Email = ObbeRixCom.MainMod.checkString(c.email);
            newClient.Fax = ObbeRixCom.MainMod.checkString(c.fax);
            newClient.FiscalID = ObbeRixCom.MainMod.checkString(c.fiscal_id);
            newClient.Language = ObbeRixCom.MainMod.checkString(c.language);
            newClient.ClientName = ObbeRixCom.MainMod.checkString(c.name);
            newClient.Observations = ObbeRixCom.MainMod.checkString(c.observations);
            newClient.Phone = ObbeRixCom.MainMod.checkString(c.phone);
            newClient.Postal_Code = ObbeRixCom.MainMod.checkString(c.postal_code);
            newClient.pref_Email = ObbeRixCom.MainMod.checkString(c.preferred_contact.email);
            newClient.pref_Name = ObbeRixCom.MainMod.checkString(c.preferred_contact.name);
            newClient.pref_Phone = ObbeRixCom.MainMod.checkString(c.preferred_contact.phone);
            newClient.SendOptions = ObbeRixCom.MainMod.checkString(c.send_options);
            newClient.WebSite = ObbeRixCom.MainMod.checkString(c.website);
            // The client id, when there is one, is the value that ends up in Code.
            if (ObbeRixCom.MainMod.checkString(c.id).Length > 0) { newClient.Code = ObbeRixCom.MainMod.checkString(c.id); }
            newClient.Login = MainMod.checkString(c.login);

            return newClient;
        }

        private client convertFromVBClient(VerbaService.cClient vbClient)
        {
            client newClient = new client();
            newClient.address = vbClient.Address;
            newClient.city = vbClient.City;
            newClient.code = vbClient.Code;
            newClient.country = vbClient.Country;
            newClient.email = vbClient.Email;
            newClient.fax = vbClient.Fax;
            newClient.fiscal_id = vbClient.FiscalID;
            // The contract id is filled from the back-end Code, mirroring convertToVBClient, which
            // sends id as Code. Id and code therefore always leave this method equal.
            newClient.id = vbClient.Code;
            newClient.language = vbClient.Language;
            newClient.name = vbClient.ClientName;
            newClient.observations = vbClient.Observations;
            newClient.phone = vbClient.Phone;
            newClient.postal_code = vbClient.Postal_Code;
            // Writes into newClient.preferred_contact without creating it, so this relies on the
            // client constructor providing a non-null preferred_contact.
            newClient.preferred_contact.email = vbClient.pref_Email;
            newClient.preferred_contact.name = vbClient.pref_Name;
            newClient.preferred_contact.phone = vbClient.pref_Phone;
            newClient.send_options = vbClient.SendOptions;
            newClient.website = vbClient.WebSite;
            newClient.login = vbClient.Login;
            // Only send_options is turned from null into ""; the other strings are passed on as
            // the back end gave them.
            if (newClient.send_options == null) { newClient.send_options = ""; }
            return newClient;

        }

        private VerbaService.cItemDiscount ConvertToVBDiscount(item_discountex disc)
        {
            VerbaService.cItemDiscount result = new VerbaService.cItemDiscount();
            // A null discount still produces an object, with the default values of Desc1 to Desc3.
            if (disc != null)
            {
                result.Desc1 = disc.disc_per_1;
                result.Desc2 = disc.disc_per_2;
                result.Desc3 = disc.disc_per_3;
            }
            return result;
        }

        private item_discountex ConvertFromVBDiscount(VerbaService.cItemDiscount disc)
        {
            // Unlike ConvertToVBDiscount, a null back-end discount yields null, not an empty
            // object.
            item_discountex result = null;
            if (disc != null)
            {
                result = new item_discountex();
                result.disc_per_1 = disc.Desc1;
                result.disc_per_2 = disc.Desc2;
                result.disc_per_3 = disc.Desc3;
            }
            return result;
        }

        //Conversão dos vários doc types
        private invoice_receipt Invoice_To_InvoiceReceipt(invoice inv)
        {
            // Copies the common invoice fields one by one onto a new invoice_receipt. Fields that
            // only the subtype has keep their defaults.
            invoice_receipt retInv = new invoice_receipt();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private simplified_invoice Invoice_To_SimplifiedInvoice(invoice inv)
        {
            // Same field-by-field copy as the other converters, producing a simplified_invoice.
            simplified_invoice retInv = new simplified_invoice();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private credit_note Invoice_To_CreditNote(invoice inv)
        {
            // Same field-by-field copy, producing a credit_note.
            credit_note retInv = new credit_note();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private debit_note Invoice_To_DebitNote(invoice inv)
        {
            // Same field-by-field copy, producing a debit_note.
            debit_note retInv = new debit_note();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private transport Invoice_To_Transport(invoice inv)
        {
            // Same field-by-field copy, producing a transport.
            transport retInv = new transport();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private shipping Invoice_To_Shipping(invoice inv)
        {
            // Same field-by-field copy, producing a shipping.
            shipping retInv = new shipping();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private devolution Invoice_To_Devolution(invoice inv)
        {
            // Same field-by-field copy, producing a devolution.
            devolution retInv = new devolution();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private quote Invoice_To_Quote(invoice inv)
        {
            // Same field-by-field copy, producing a quote.
            quote retInv = new quote();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }

        private proforma Invoice_To_Proforma(invoice inv)
        {
            // Same field-by-field copy, producing a proforma. Client and items are assigned, not
            // rebuilt, so they refer to the objects held by the source invoice.
            proforma retInv = new proforma();
            retInv.archived = inv.archived;
            retInv.before_taxes = inv.before_taxes;
            retInv.client = inv.client;
            retInv.date = inv.date;
            retInv.discount = inv.discount;
            retInv.due_date = inv.due_date;
            retInv.id = inv.id;
            retInv.items = inv.items;
            retInv.manual_sequence_number = inv.manual_sequence_number;
            retInv.mb_reference = inv.mb_reference;
            retInv.message = inv.message;
            retInv.observations = inv.observations;
            retInv.permalink = inv.permalink;
            retInv.reference = inv.reference;
            retInv.retention = inv.retention;
            retInv.sequence_id = inv.sequence_id;
            retInv.sequence_number = inv.sequence_number;
            retInv.state = inv.state;
            retInv.status = inv.status;
            retInv.sum = inv.sum;
            retInv.tax_exemption = inv.tax_exemption;
            retInv.taxes = inv.taxes;
            retInv.total = inv.total;
            retInv.type = inv.type;
            retInv.saft_hash = inv.saft_hash;
            retInv.currency = inv.currency;

            return retInv;
        }
        #endregion
        #endregion
    } //Fim da Class
}
