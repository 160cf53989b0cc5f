/*
 * A COM-visible wrapper that calls two SOAP services and turns their replies or errors into flat
 * result objects. PedidoQualifTrab sends a search and returns the service's chave in ChavePedido.
 * getDadosPedidoQualifTrab sends a chave through getDados and maps the records, either from a byte
 * array written to a temporary file and parsed by ProcessaResultFicheiro, or from the deserialized
 * array; RegistarTCO sends one registration. Each call builds a new proxy, picks the test or
 * production address from testes, passes it through MainMod.ServiceUrl, sets network credentials
 * from the company arguments and applies the shared mRequestTimeout. Every exception from a call
 * is sorted in the same order: SOAP fault, then web error, then generic text. COM clients reach
 * the class through icSegSocial only and get events through iCSegSocial_Events.
 */
using System;
using System.Runtime.InteropServices;
using SegSocWebS.SS_RegistarTCO;
using System.Xml;
using System.Text;
using SegSocWebS.SS_getQualificacoesTrab;

namespace SegSocWebS
{
    /// <summary>
    /// Classe para tratamento do webservice da segurança social.
    /// </summary>
    [Guid("D8CFAFAF-1929-4EED-BA83-DB8B79F9EA37")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(iCSegSocial_Events))]
    [ComVisible(true)]
    public class cSegSocial : icSegSocial
    {
        // Fields
        private int mRequestTimeout = 5000;

        // Methods
        public cSegSocial()
        {
        }

        /// <summary>
        /// The value is in milliseconds and is applied to each proxy's Timeout on every call. The
        /// default is 5000 ms, i.e. 5 seconds.
        /// </summary>
        public void setRequestTimeout(int v)
        {
            // Any int is stored without checks and reaches each proxy's Timeout unchanged on the
            // next call.
            this.mRequestTimeout = v;
        }

        /// <summary>
        /// Returns the value that calls made from now on will use, not the timeout of any call
        /// already running.
        /// </summary>
        public int getRequestTimeout()
        {
            return this.mRequestTimeout;
        }

        /// <summary>
        /// On success ok is true and ChavePedido holds the key for a later getDadosPedidoQualifTrab
        /// call. On failure ok stays false and ErrorCode, ErrorDesc and ErrorDetail are filled as
        /// far as the error allows. dataIni and dataFim are either empty or laid out as yyyy-MM-dd.
        /// </summary>
        public SegSocPedidoQualifTrabReturn PedidoQualifTrab(bool testes, string nissEmpresa, string pwdEmpresa, string dataIni, string dataFim, string nissEmpregado)
        {
            // A null id is turned into an empty string so that the Trim check below does not
            // throw.
            if (nissEmpregado == null)
            {
                nissEmpregado = "";
            }
            SegSocPedidoQualifTrabReturn retorno = new SegSocPedidoQualifTrabReturn();
            getQualificacoesTrabalhadoresVinculadosEE vinculadosEE = new getQualificacoesTrabalhadoresVinculadosEE();
            TrabalhadorVinculoEEPesquisaSimplesPTVO otvo = new TrabalhadorVinculoEEPesquisaSimplesPTVO();
            // Only characters 0-3, 5-6 and 8-9 are read, so the separators are not checked. This
            // runs before the try block, so a null dataIni, or one of 1 to 9 characters, throws to
            // the caller instead of filling the Error fields.
            if (dataIni.Length > 0)
            {
                otvo.dataInicioPesquisa = new System.DateTime(MainMod.drint(dataIni.Substring(0, 4)), MainMod.drint(dataIni.Substring(5, 2)), MainMod.drint(dataIni.Substring(8, 2)), 0, 0, 0);
            }
            if (dataFim.Length > 0)
            {
                // 23:59:59 means that records dated any time on the end day still
                // fall inside the search.
                otvo.dataFimPesquisa = new System.DateTime(MainMod.drint(dataFim.Substring(0, 4)), MainMod.drint(dataFim.Substring(5, 2)), MainMod.drint(dataFim.Substring(8, 2)), 23, 59, 59);
            }
            // A blank or whitespace-only id leaves nissPS null, so the search is sent without it.
            if (nissEmpregado.Trim().Length != 0)
            {
                otvo.nissPS = MainMod.drlong(nissEmpregado);
            }
            vinculadosEE.TrabalhadorVinculoEEPesquisaSimplesPTVO_1 = otvo;
            WsIdqQualificacoesTrabalhadoresVinculadosEE_Request request = new WsIdqQualificacoesTrabalhadoresVinculadosEE_Request();
            // Replaces the proxy's default address on every call, so only testes decides which
            // server is asked.
            if (testes)
            {
                request.Url = "https://preapp.seg-social.pt/ws/idq/WsIdqQualificacoesTrabalhadoresVinculadosEE_Request";
            }
            else
            {
                request.Url = "https://app.seg-social.pt/ws/idq/WsIdqQualificacoesTrabalhadoresVinculadosEE_Request";
            }
            request.Url = MainMod.ServiceUrl(request.Url);
            System.Net.NetworkCredential networkCredential = new System.Net.NetworkCredential();
            networkCredential.UserName = nissEmpresa;
            networkCredential.Password = pwdEmpresa;
            request.Credentials = networkCredential;
            // With PreAuthenticate false, the credentials are sent only after the server answers
            // with an authentication challenge.
            request.PreAuthenticate = false;
            request.Timeout = this.mRequestTimeout;
            try
            {
                // Invoke throws on SOAP faults and transport errors, so ok is set only when a
                // reply was deserialized.
                getQualificacoesTrabalhadoresVinculadosEEResponse eresponse = request.getQualificacoesTrabalhadoresVinculadosEE(vinculadosEE);
                retorno.ok = true;
                retorno.ChavePedido = eresponse.chave;
            }
            catch (Exception exception)
            {
                try
                {
                    // The cast throws for any other exception type, and reading the fault's detail
                    // fails when the fault has none; both fall to the catch below, which tries the
                    // web-error path.
                    System.Web.Services.Protocols.SoapException soapException = (System.Web.Services.Protocols.SoapException)exception;
                    string innerXml = soapException.Detail.InnerXml;
                    XmlDocument docErr = new XmlDocument();
                    // InnerXml is the detail content without the detail element itself; it must
                    // form a single root element, or this assignment throws and the web-error path
                    // is tried instead.
                    docErr.InnerXml = innerXml;
                    string faultCode = "";
                    string faultString = "";
                    string detailedMessage = "";
                    // faultCode and faultString stay empty when the detail has no matching child
                    // elements; only the detail text is always written.
                    this.ProcessXmlException(docErr, ref faultCode, ref faultString, ref detailedMessage);
                    retorno.ErrorCode = faultCode;
                    retorno.ErrorDesc = faultString;
                    retorno.ErrorDetail = detailedMessage;
                }
                catch
                {
                    try
                    {
                        // This cast throws for an exception that is neither a SoapException nor a
                        // WebException, which ends in the last catch with only ErrorDesc and
                        // ErrorDetail set.
                        System.Net.WebException webException = (System.Net.WebException)exception;
                        string message = exception.Message;
                        // This parses text such as "... HTTP status 401: Unauthorized." into the
                        // number before the colon and the text after it. Here that gives ErrorCode
                        // "401". The check uses statusPos > 0, so a message that starts with
                        // "status " is not parsed.
                        int statusPos = message.ToLower().IndexOf("status ");
                        if (statusPos > 0)
                        {
                            message = message.Substring(statusPos + 7);
                            int colonPos = message.IndexOf(":");
                            // A message with "status " but no colon makes colonPos -1, and Substring
                            // then throws. That case ends in the last catch, which leaves
                            // ErrorCode unset.
                            int statusCode = MainMod.drint(message.Substring(0, colonPos));
                            // ErrorCode holds the parsed number as text, and ErrorDetail the full
                            // web exception message.
                            retorno.ErrorCode = statusCode.ToString();
                            retorno.ErrorDetail = webException.Message;
                            if (statusCode == 401)
                            {
                                retorno.ErrorDesc = "Verifique as credenciais e a adesão ao serviço no portal da Segurança Social Directa!";
                            }
                            else if (statusCode != 0)
                            {
                                // This is the text after the colon with its leading space kept:
                                // for a message ending in "status 503: Service Unavailable." it is
                                // " Service Unavailable.".
                                retorno.ErrorDesc = message.Substring(colonPos + 1);
                            }
                            else
                            {
                                // When the parsed number is 0, ErrorDesc is left unset, while
                                // ErrorDetail already holds the message.
                                retorno.ErrorCode = "-1000";
                            }
                        }
                        else
                        {
                            // A web error whose message has no "status " text gets the generic
                            // code together with the full type, message and stack.
                            retorno.ErrorCode = "-1000";
                            retorno.ErrorDesc = exception.Message;
                            retorno.ErrorDetail = string.Format("type:{0}\r\nmessage:{1}\r\nstack:{2}", exception.GetType().ToString(), exception.Message, exception.StackTrace);
                        }
                    }
                    catch
                    {
                        // ErrorCode is not written here, so it keeps whatever the result object
                        // started with.
                        retorno.ErrorDesc = exception.Message;
                        retorno.ErrorDetail = string.Format("type:{0}\r\nmessage:{1}\r\nstack:{2}", exception.GetType().ToString(), exception.Message, exception.StackTrace);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Fetches and maps the records stored under chavePedido. ok is true only when the whole
        /// reply was mapped. The estado fields are filled first and stay filled if a later step
        /// fails.
        /// </summary>
        public SegSocPedidoQualifTrabReturnDados getDadosPedidoQualifTrab(bool testes, string nissEmpresa, string pwdEmpresa, string chavePedido)
        {
            string fileName;
            SegSocPedidoQualifTrabReturnDados sgs_Result = new SegSocPedidoQualifTrabReturnDados();
            WsIdqQualificacoesTrabalhadoresVinculadosEE_Request request = new WsIdqQualificacoesTrabalhadoresVinculadosEE_Request();
            getDados dados = new getDados();
            dados.chave = chavePedido;
            if (testes)
            {
                request.Url = "https://preapp.seg-social.pt/ws/idq/WsIdqQualificacoesTrabalhadoresVinculadosEE_Request";
            }
            else
            {
                request.Url = "https://app.seg-social.pt/ws/idq/WsIdqQualificacoesTrabalhadoresVinculadosEE_Request";
            }
            request.Url = MainMod.ServiceUrl(request.Url);
            System.Net.NetworkCredential networkCredential = new System.Net.NetworkCredential();
            networkCredential.UserName = nissEmpresa;
            networkCredential.Password = pwdEmpresa;
            request.Credentials = networkCredential;
            request.PreAuthenticate = false;
            request.Timeout = this.mRequestTimeout;
            // This placeholder is replaced by the call's result and is never read if the call
            // throws.
            getDadosResponse response = new getDadosResponse();
            try
            {
                response = request.getDados(dados);
                // ok is set only after the result is read. An exception while mapping the fields
                // leaves ok false alongside filled Error fields, with Empregados possibly partly
                // filled.
                sgs_Result.estadoCodigo = MainMod.drint(response.result.estado.codigoEstado);
                // T is not a format specifier, so it is copied literally between the date and the
                // 24-hour time.
                sgs_Result.estadoData = response.result.estado.dataEstado.ToString("yyyy-MM-ddTHH:mm:ss");
                sgs_Result.estadoMsg = response.result.estado.mensagemEstado;
                // The file form comes first: when ficheiroDados is present, the deserialized
                // trabalhadoresQualificacoes array is ignored.
                if (response.result.ficheiroDados != null)
                {
                    // GetTempFileName creates an empty file, deleted at once. The data is written to
                    // a second file whose name adds the "_segsoc.xml" suffix to that path.
                    fileName = System.IO.Path.GetTempFileName();
                    System.IO.File.Delete(fileName);
                    fileName = string.Format("{0}_segsoc.xml", fileName);
                    // FileMode.Create overwrites any file already at that name.
                    System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Create);
                    stream.Write(response.result.ficheiroDados, 0, response.result.ficheiroDados.Length);
                    stream.Close();
                    stream.Dispose();
                    // ProcessaResultFicheiro deletes the file it read, and passes on a parse error.
                    sgs_Result.Empregados = this.ProcessaResultFicheiro(fileName);
                }
                else
                {
                    // A reply without ficheiroDados must carry this array; a null array throws
                    // here and ends in the last catch with ok false.
                    for (int i = 0; i < response.result.trabalhadoresQualificacoes.Length; i++)
                    {
                        TrabalhadorQualificacaoVinculoEEPTVO tvo = response.result.trabalhadoresQualificacoes[i];
                        SegSocEmpregado item = new SegSocEmpregado();
                        // All dates go through convertFromServiceDateTime and come out as
                        // yyyy-MM-dd text.
                        item.DataRegistoEE = this.convertFromServiceDateTime(tvo.dataEntradaRegistoEE);
                        item.DataIniContrato = this.convertFromServiceDateTime(tvo.dataInicioQlf);
                        item.DataFimContrato = this.convertFromServiceDateTime(tvo.dataFimQlf);
                        item.DataNasce = this.convertFromServiceDateTime(tvo.dataNascimentoTrabalhador);
                        item.NissEmpregado = tvo.nissPS.ToString();
                        item.NissEE = tvo.nissEE.ToString();
                        item.NomeEmpregado = tvo.nomePS;
                        item.TipoQLF = tvo.tipoQlf;
                        // Each record needs an estabelecimentosTrabalhador array and, below, a
                        // periodosTaxa array, even if empty; a null array throws as above.
                        for (int j = 0; j < tvo.estabelecimentosTrabalhador.Length; j++)
                        {
                            EstabelecimentosTrabalhadorMoradaPTVO etvo = tvo.estabelecimentosTrabalhador[j];
                            SegSocEstabelecimento estabelecimento = new SegSocEstabelecimento();
                            estabelecimento.Codigo = etvo.codigoEstabelecimento.ToString();
                            estabelecimento.DataIni = this.convertFromServiceDateTime(etvo.dataInicio);
                            estabelecimento.DataFim = this.convertFromServiceDateTime(etvo.dataFim);
                            estabelecimento.DistritoDesc = etvo.designacaoDistrito;
                            estabelecimento.EstabMorada = etvo.moradaEstabelecimento;
                            estabelecimento.PaisDesc = etvo.designacaoPais;
                            item.Estabelecimentos.Add(estabelecimento);
                        }
                        for (int k = 0; k < tvo.periodosTaxa.Length; k++)
                        {
                            PeriodoTaxaQlfPTVO pvo = tvo.periodosTaxa[k];
                            SegSocPeriodoTaxa taxa = new SegSocPeriodoTaxa();
                            taxa.DataIni = this.convertFromServiceDateTime(pvo.dataInicio);
                            taxa.DataFim = this.convertFromServiceDateTime(pvo.dataFim);
                            taxa.TaxaTotal = MainMod.drdouble(pvo.taxaTotal);
                            item.PeriodosTaxa.Add(taxa);
                        }
                        // A record is added only after both nested lists are built, so a failure
                        // partway through drops that record but keeps the earlier ones.
                        sgs_Result.Empregados.Add(item);
                    }
                }
                sgs_Result.ok = true;
            }
            catch (Exception exception)
            {
                // Errors are sorted exactly as in PedidoQualifTrab, with the results written to
                // sgs_Result.
                try
                {
                    System.Web.Services.Protocols.SoapException soapException = (System.Web.Services.Protocols.SoapException)exception;
                    string innerXml = soapException.Detail.InnerXml;
                    XmlDocument docErr = new XmlDocument();
                    docErr.InnerXml = innerXml;
                    string faultCode = "";
                    string faultString = "";
                    string detailedMessage = "";
                    this.ProcessXmlException(docErr, ref faultCode, ref faultString, ref detailedMessage);
                    sgs_Result.ErrorCode = faultCode;
                    sgs_Result.ErrorDesc = faultString;
                    sgs_Result.ErrorDetail = detailedMessage;
                }
                catch
                {
                    try
                    {
                        System.Net.WebException webException = (System.Net.WebException)exception;
                        string message = exception.Message;
                        int statusPos = message.ToLower().IndexOf("status ");
                        if (statusPos > 0)
                        {
                            message = message.Substring(statusPos + 7);
                            int colonPos = message.IndexOf(":");
                            int statusCode = MainMod.drint(message.Substring(0, colonPos));
                            sgs_Result.ErrorCode = statusCode.ToString();
                            sgs_Result.ErrorDetail = webException.Message;
                            if (statusCode == 401)
                            {
                                sgs_Result.ErrorDesc = "Verifique as credenciais e a adesão ao serviço no portal da Segurança Social Directa!";
                            }
                            else if (statusCode != 0)
                            {
                                sgs_Result.ErrorDesc = message.Substring(colonPos + 1);
                            }
                            else
                            {
                                sgs_Result.ErrorCode = "-1000";
                            }
                        }
                        else
                        {
                            sgs_Result.ErrorCode = "-1000";
                            sgs_Result.ErrorDesc = exception.Message;
                            sgs_Result.ErrorDetail = string.Format("type:{0}\r\nmessage:{1}\r\nstack:{2}", exception.GetType().ToString(), exception.Message, exception.StackTrace);
                        }
                    }
                    catch
                    {
                        // This is reached for any exception that is neither a SOAP fault with
                        // readable detail nor a WebException, including failures while mapping the
                        // reply.
                        sgs_Result.ErrorDesc = exception.Message;
                        sgs_Result.ErrorDetail = string.Format("type:{0}\r\nmessage:{1}\r\nstack:{2}", exception.GetType().ToString(), exception.Message, exception.StackTrace);
                    }
                }
            }
            return sgs_Result;
        }

        /// <summary>
        /// The non-null DateTime fields of the reply convert implicitly to DateTime? when passed
        /// here, and MainMod.drDateTime turns the value back into a DateTime.
        /// </summary>
        private string convertFromServiceDateTime(System.DateTime? value)
        {
            System.DateTime time = MainMod.drDateTime(value);
            time = time.AddHours(time.Hour);
            // Only the date part is returned, as yyyy-MM-dd, so the time of day never reaches the
            // caller.
            return time.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Registers one record. dataIniContrato is required and read as yyyy-MM-dd before the try
        /// block, so a null value, or one shorter than 10 characters, throws to the caller.
        /// dataFimContrato may be blank to send no end date, but must not be null.
        /// </summary>
        public SegSocResultRegistoTCO RegistarTCO(bool testes, string nissEmpresa, string pwdEmpresa, int codEstabelecimento, string nissEmpregado, string modalidadeContrato, string dataIniContrato, string dataFimContrato)
        {
            SegSocResultRegistoTCO etco = new SegSocResultRegistoTCO();

            QualificacaoGenericaRegistoVinculoPTVO stvo = new QualificacaoGenericaRegistoVinculoPTVO();
            stvo.codigoEstabelecimento = codEstabelecimento;
            stvo.modalidadeContrato = modalidadeContrato;
            stvo.nissPS = MainMod.drlong(nissEmpregado);
            stvo.dataInicioQlf = new System.DateTime(MainMod.drint(dataIniContrato.Substring(0, 4)), MainMod.drint(dataIniContrato.Substring(5, 2)), MainMod.drint(dataIniContrato.Substring(8, 2)), 0, 0, 0);
            if (dataFimContrato.Trim().Length > 0)
            {
                // The end date is sent at midnight, unlike the search end in PedidoQualifTrab,
                // which uses 23:59:59.
                stvo.dataFimQlf = new System.DateTime(MainMod.drint(dataFimContrato.Substring(0, 4)), MainMod.drint(dataFimContrato.Substring(5, 2)), MainMod.drint(dataFimContrato.Substring(8, 2)), 0, 0, 0);
            }

            registarVinculoTCORegimeGeral rt = new registarVinculoTCORegimeGeral();
            rt.QualificacaoGenericaRegistoVinculoPTVO_1 = stvo;

            wsIdqRegistarTCO reg = new wsIdqRegistarTCO();
            // As in the other calls, testes alone picks the address; the constructor default is
            // always overwritten.
            if (testes)
            {
                reg.Url = "https://preapp.seg-social.pt/ws/idq/registarVinculoTCORegimeGeral";
            }
            else
            {
                reg.Url = "https://app.seg-social.pt/ws/idq/registarVinculoTCORegimeGeral";
            }
            reg.Url = MainMod.ServiceUrl(reg.Url);
            System.Net.NetworkCredential networkCredential = new System.Net.NetworkCredential();
            networkCredential.UserName = nissEmpresa;
            networkCredential.Password = pwdEmpresa;
            reg.Credentials = networkCredential;
            reg.PreAuthenticate = false;
            reg.Timeout = this.mRequestTimeout;

            // This placeholder is replaced by the call's result and is not read if the call
            // throws.
            registarVinculoTCORegimeGeralResponse resposta = new registarVinculoTCORegimeGeralResponse();
            try
            {
                resposta = reg.registarVinculoTCORegimeGeral(rt);
                // ok is set before the result fields are read, so a reply without a result element
                // throws on the next line and leaves ok true alongside filled Error fields.
                etco.ok = true;
                etco.resultCodigo = MainMod.drint(resposta.result.codigoResultado);
                etco.resultDescritivo = resposta.result.descritivo;
            }
            catch (Exception ex)
            {
                // The error sorting is the same as in PedidoQualifTrab, written to etco.
                try
                {
                    var soapException = (System.Web.Services.Protocols.SoapException)ex;
                    var detail = soapException.Detail.InnerXml;

                    XmlDocument resultElement = new XmlDocument();
                    resultElement.InnerXml = detail;
                    string faultCode = "";
                    string faultString = "";
                    string detailedMessage = "";
                    ProcessXmlException(resultElement, ref faultCode, ref faultString, ref detailedMessage);
                    etco.ErrorCode = faultCode;
                    etco.ErrorDesc = faultString;
                    etco.ErrorDetail = detailedMessage;
                }
                catch
                {
                    try
                    {
                        System.Net.WebException webException = (System.Net.WebException)ex;
                        var message = ex.Message;
                        var statusPos = message.ToLower().IndexOf("status ");
                        if(statusPos > 0)
                        {
                            message = message.Substring(statusPos+7);
                            var colonPos = message.IndexOf(":");
                            var statusCode = MainMod.drint(message.Substring(0, colonPos));
                            etco.ErrorCode = statusCode.ToString();
                            etco.ErrorDetail = webException.Message;
                            if (statusCode == 401)
                            {
                                etco.ErrorDesc = "Verifique as credenciais e a adesão ao serviço no portal da Segurança Social Directa!";
                            }
                            else if (statusCode != 0)
                            {
                                etco.ErrorDesc = message.Substring(colonPos+1);
                            }
                            else
                            {
                                etco.ErrorCode = "-1000";
                            }
                        }
                        else
                        {
                            etco.ErrorCode = "-1000";
                            etco.ErrorDesc = ex.Message;
                            etco.ErrorDetail = String.Format("type:{0}\r\nmessage:{1}\r\nstack:{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace);
                        }
                    }
                    catch
                    {
                        etco.ErrorDesc = ex.Message;
                        etco.ErrorDetail = String.Format("type:{0}\r\nmessage:{1}\r\nstack:{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace);
                    }
                }
            }
            return etco;
        }

        /// <summary>
        /// The file is deleted once read. A parse error is thrown to the caller after the file is
        /// deleted.
        /// </summary>
        public System.Collections.Generic.List<SegSocEmpregado> ProcessaResultFicheiro(string filename)
        {
            // The list stays empty when the document has no trabalhadoresQualificacoes element.
            System.Collections.Generic.List<SegSocEmpregado> list = new System.Collections.Generic.List<SegSocEmpregado>();
            try
            {
                XmlDocument document = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched while loading.
                document.XmlResolver = null;
                document.Load(filename);
                // GetElementsByTagName matches by qualified name at any depth below the root, so
                // an element written with a prefix does not match.
                XmlNodeList elementsByTagName = document.DocumentElement.GetElementsByTagName("trabalhadoresQualificacoes");
                foreach (System.Xml.XmlNode node in elementsByTagName)
                {
                    SegSocEmpregado item = new SegSocEmpregado();

                    // A bare name in SelectSingleNode matches only a direct child in no namespace.
                    // A missing child returns null, InnerText then throws, and the whole file
                    // fails: it is deleted and the exception rethrown.
                    System.DateTime value = MainMod.drDateTime(node.SelectSingleNode("dataEntradaRegistoEE").InnerText);
                    // ToLocalTime shifts the value into the machine's time zone before the day is
                    // taken, and a value of Unspecified kind is treated as UTC. The day written
                    // can therefore differ from the day in the text.
                    value = value.ToLocalTime();
                    item.DataRegistoEE = value.ToString("yyyy-MM-dd");

                    value = MainMod.drDateTime(node.SelectSingleNode("dataFimQlf").InnerText);
                    value = value.ToLocalTime();
                    item.DataFimContrato = value.ToString("yyyy-MM-dd");

                    value = MainMod.drDateTime(node.SelectSingleNode("dataInicioQlf").InnerText);
                    value = value.ToLocalTime();
                    item.DataIniContrato = value.ToString("yyyy-MM-dd");

                    value = MainMod.drDateTime(node.SelectSingleNode("dataNascimentoTrabalhador").InnerText);
                    value = value.ToLocalTime();
                    item.DataNasce = value.ToString("yyyy-MM-dd");

                    // Ids are copied exactly as the file writes them, whereas the array branch of
                    // getDadosPedidoQualifTrab formats numbers with ToString.
                    item.NissEE = node.SelectSingleNode("nissEE").InnerText;
                    item.NissEmpregado = node.SelectSingleNode("nissPS").InnerText;
                    item.NomeEmpregado = node.SelectSingleNode("nomePS").InnerText;
                    item.TipoQLF = node.SelectSingleNode("tipoQlf").InnerText;

                    // SelectNodes returns an empty list when there are no such children, so a
                    // record may have no establishments or rate periods.
                    XmlNodeList estabNodes = node.SelectNodes("estabelecimentosTrabalhador");
                    foreach (System.Xml.XmlNode estabNode in estabNodes)
                    {
                        SegSocEstabelecimento estabelecimento = new SegSocEstabelecimento();

                        estabelecimento.Codigo = estabNode.SelectSingleNode("codigoEstabelecimento").InnerText;

                        value = MainMod.drDateTime(estabNode.SelectSingleNode("dataFim").InnerText);
                        value = value.ToLocalTime();
                        estabelecimento.DataFim = value.ToString("yyyy-MM-dd");

                        value = MainMod.drDateTime(estabNode.SelectSingleNode("dataInicio").InnerText);
                        value = value.ToLocalTime();
                        estabelecimento.DataIni = value.ToString("yyyy-MM-dd");

                        estabelecimento.DistritoDesc = estabNode.SelectSingleNode("designacaoDistrito").InnerText;
                        estabelecimento.PaisDesc = estabNode.SelectSingleNode("designacaoPais").InnerText;
                        estabelecimento.EstabMorada = estabNode.SelectSingleNode("moradaEstabelecimento").InnerText;

                        item.Estabelecimentos.Add(estabelecimento);
                    }

                    XmlNodeList taxaNodes = node.SelectNodes("periodosTaxa");
                    foreach (System.Xml.XmlNode taxaNode in taxaNodes)
                    {
                        SegSocPeriodoTaxa periodo = new SegSocPeriodoTaxa();

                        value = MainMod.drDateTime(taxaNode.SelectSingleNode("dataFim").InnerText);
                        value = value.ToLocalTime();
                        periodo.DataFim = value.ToString("yyyy-MM-dd");

                        value = MainMod.drDateTime(taxaNode.SelectSingleNode("dataInicio").InnerText);
                        value = value.ToLocalTime();
                        periodo.DataIni = value.ToString("yyyy-MM-dd");

                        // Unlike the array branch, which passes a double, here the raw element
                        // text goes to MainMod.drdouble.
                        periodo.TaxaTotal = MainMod.drdouble(taxaNode.SelectSingleNode("taxaTotal").InnerText);

                        item.PeriodosTaxa.Add(periodo);
                    }
                    list.Add(item);
                }
                try
                {
                    // A failed delete is ignored on this path, so a list that parsed completely is
                    // still returned.
                    System.IO.File.Delete(filename);
                }
                catch
                {
                }
            }
            catch (Exception)
            {
                System.IO.File.Delete(filename);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            return list;
        }

        /// <summary>
        /// Reads only the direct children of the detail's root element and writes the three ref
        /// values from them; faultCode and faultString keep their incoming values if no matching
        /// child exists.
        /// </summary>
        private void ProcessXmlException(XmlDocument docErr, ref string faultCode, ref string faultString, ref string detail)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            foreach (System.Xml.XmlNode node in docErr.DocumentElement.ChildNodes)
            {
                // The code and reason names are compared ignoring case, and a later duplicate
                // overwrites an earlier one.
                if (node.Name.ToLower().Equals("con:errorcode"))
                {
                    faultCode = node.InnerText;
                }
                else if (node.Name.ToLower().Equals("con:reason"))
                {
                    faultString = node.InnerText;
                }
                // Unlike the checks above, this name is compared case-sensitively, so only an
                // element named exactly con:details is read.
                if (node.Name.Equals("con:details"))
                {
                    foreach (System.Xml.XmlNode failureNode in node.ChildNodes)
                    {
                        // Children of details other than validation failures are skipped.
                        if (!failureNode.Name.ToLower().Equals("con1:validationfailuredetail"))
                        {
                            continue;
                        }
                        foreach (System.Xml.XmlNode fieldNode in failureNode.ChildNodes)
                        {
                            if (fieldNode.Name.ToLower().Equals("con1:message"))
                            {
                                // Each message and location is followed by CRLF, and locations
                                // keep their markup through InnerXml. For example, one failure
                                // with message M and location L gives "M\r\nL\r\n".
                                builder.Append(fieldNode.InnerText);
                                builder.Append("\r\n");
                            }
                            else if (fieldNode.Name.ToLower().Equals("con1:xmllocation"))
                            {
                                builder.Append(fieldNode.InnerXml);
                                builder.Append("\r\n");
                            }
                        }
                    }
                }
            }
            // detail is always assigned, and is an empty string when no validation failure was
            // found.
            detail = builder.ToString();
        }
    }
}
