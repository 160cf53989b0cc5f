/*
 * Builds a payment checkout request as JSON and posts it to a payment gateway's /api/v2/payments
 * endpoint, behind a COM-visible class that ASP code calls through the IDispatch interface
 * ISIBSGateway. The data-contract classes mirror the JSON tree: SIBSCheckout is the root and holds
 * a merchant and a transaction, and the transaction nests the amount and the payment reference.
 * cSIBSGateway.Checkout fills that tree from its arguments and its private fields, serializes it,
 * sends it synchronously and turns the HTTP status into a bool. ActDB is separate from this path:
 * it only opens a SQL Server connection, hands it to MainMod.UseMaster and reports whether the
 * open succeeded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Web.Util;
using System.Web.Script.Serialization;
using System.Net.Http.Headers;

namespace CyveVel
{
    //
    // Inicio codigo SIBS API
    //

    [DataContract]
    public class SIBSMerchant
    {
        /// <summary>
        /// Goes out as a JSON number; Checkout always fills it from m_TerminalID.
        /// </summary>
        [DataMember(Name = "terminalId")]
        public int terminalId { get; set; }

        [DataMember(Name = "channel")]
        public string channel { get; set; }

        /// <summary>
        /// Checkout builds it as Tipo + Ano + "/" + Numero.
        /// </summary>
        [DataMember(Name = "merchantTransactionId")]
        public string merchantTransactionId { get; set; }
    }

    [DataContract]
    public class SIBSAmount
    {
        /// <summary>
        /// A double, so the amount is written as a plain JSON number with no fixed count of
        /// decimals.
        /// </summary>
        [DataMember(Name = "value")]
        public double value { get; set; }

        [DataMember(Name = "currency")]
        public string currency { get; set; }
    }

    [DataContract]
    public class SIBSMaxAmount
    {
        /// <summary>
        /// Has the same shape as SIBSAmount but is its own type; Checkout sets it equal to the paid
        /// amount.
        /// </summary>
        [DataMember(Name = "value")]
        public double value { get; set; }

        [DataMember(Name = "currency")]
        public string currency { get; set; }
    }

    [DataContract]
    public class SIBSMinAmount
    {
        /// <summary>
        /// Checkout also sets this to the paid amount, so the lower and upper bounds are the same
        /// value.
        /// </summary>
        [DataMember(Name = "value")]
        public double value { get; set; }

        [DataMember(Name = "currency")]
        public string currency { get; set; }
    }

    [DataContract]
    public class SIBSPaymentReference
    {
        /// <summary>
        /// Both bounds are preformatted strings; Checkout writes them with its SIBSDateFormat
        /// pattern.
        /// </summary>
        [DataMember(Name = "initialDatetime")]
        public string initialDatetime { get; set; }

        [DataMember(Name = "finalDatetime")]
        public string finalDatetime { get; set; }


        [DataMember(Name = "maxAmount")]
        public SIBSMaxAmount maxAmount { get; set; }

        [DataMember(Name = "minAmount")]
        public SIBSMinAmount minAmount { get; set; }

        [DataMember(Name = "entity")]
        public string entity { get; set; }
    }

    [DataContract]
    public class SIBSTransaction
    {
        [DataMember(Name = "transactionTimestamp")]
        public string transactionTimestamp { get; set; }

        [DataMember(Name = "description")]
        public string description { get; set; }

        /// <summary>
        /// Checkout always sends false here.
        /// </summary>
        [DataMember(Name = "moto")]
        public Boolean moto { get; set; }


        [DataMember(Name = "paymentType")]
        public string paymentType { get; set; }

        [DataMember(Name = "amount")]
        public SIBSAmount amount { get; set; }

        /// <summary>
        /// JavaScriptSerializer writes this list as a JSON array of strings in insertion order.
        /// </summary>
        [DataMember(Name = "paymentMethod")]
        public IList<string> paymentMethod { get; set; }

        [DataMember(Name = "paymentReference")]
        public SIBSPaymentReference paymentReference { get; set; }
    }

    // Classe "Raiz"

    [DataContract]
    public class SIBSCheckout
    {
        /// <summary>
        /// JavaScriptSerializer takes JSON keys from property names, and these match the DataMember
        /// names, so the keys come out as listed here.
        /// </summary>
        [DataMember(Name = "merchant")]
        public SIBSMerchant merchant { get; set; }

        [DataMember(Name = "transaction")]
        public SIBSTransaction transaction { get; set; }
    }

    // Fim código SIBS

    // Interface publica para comunicar com o codigo ASP

    [ComSourceInterfaces(typeof(ISIBSGateway_Events))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    [Guid("8E54853D-D141-4D13-AFC1-9C19AF866591")]
    public class cSIBSGateway : ISIBSGateway
    {
        /// <summary>
        /// With the fields below, this fixes the entity, terminal, client id and token used by
        /// every Checkout call; no shown method changes them.
        /// </summary>
        private string m_payment_entity = "<PAYMENT_ENTITY>";
        private int m_TerminalID = 0;
        private string m_ClientID = "<CLIENT_ID>";
        /// <summary>
        /// Sent as "Bearer " + this value in the Authorization header.
        /// </summary>
        private string m_Bearer_Token = "<BEARER_TOKEN>";
        // The setting SIBS_URL (scheme and host, e.g. http://127.0.0.1:8920) replaces the fixed address.
        private string m_endpoint = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SIBS_URL")) ? "https://spg.qly.site1.sibs.pt" : Environment.GetEnvironmentVariable("SIBS_URL").TrimEnd('/');
        /// <summary>
        /// These four are filled only by Init.
        /// </summary>
        private string m_sqlserver = "";
        private string m_sqldatabase = "";
        private string m_sqllogin = "";
        private string m_sqlpwd = "";

        /// <summary>
        /// Does no work and always reports false to the COM caller.
        /// </summary>
        public bool Configura()
        {
            return false;
        }
        public void Init(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd)
        {
            m_sqlserver = SQLServer;
            m_sqldatabase = SQLDatabase;
            m_sqllogin = SQLLogin;
            m_sqlpwd = SQLPwd;
        }
        


        /// <summary>
        /// Returns false only when Open throws. An exception raised by UseMaster or Close is not
        /// caught here and reaches the caller.
        /// </summary>
        public bool ActDB(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd)
        {
            bool result = true;

            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection();
            // The connection string comes from the method's arguments, not from the values stored
            // by Init.
            conn.ConnectionString = MainMod.ConnStrManual(SQLServer, SQLDatabase, SQLLogin, SQLPwd);
            try
            {
                conn.Open();
            }
            catch (Exception cError)
            {
                // The failure is written to the event log, so the caller only ever sees false.
                MainMod.WriteEventLog(cError, "JalridorComUtils4_SIBSGateway", "ActDB", "conn.Open", System.Diagnostics.EventLogEntryType.Error);

                return false;
            }
            // Checked again after a successful Open before calling UseMaster, and the connection
            // is closed right after.
            if (conn.State == System.Data.ConnectionState.Open)
            {
                MainMod.UseMaster(conn);
                conn.Close();
            }
            conn.Dispose();

           
            return result;
        }
        /// <summary>
        /// The amount goes into three places: the charge and both bounds of the reference. The call
        /// returns true only on HTTP 200.
        /// </summary>
        public bool Checkout(string Tipo, string Numero, string Ano, double valor)
        {
            bool result = false;
            // Example: Tipo "AB", Ano "1234", Numero "567" give "AB1234/567". The inputs are used
            // as given, with no padding or checks.
            string merchantTransactionId = string.Format("{0}{1}/{2}", Tipo, Ano, Numero);   // Formato: TIPODOC(2)ANO(4)/NUMERO(6/7/8)

            // 'T' is copied literally, and K prints "Z" because DateTime.UtcNow has Kind Utc,
            // which gives the "...fffZ" form shown below.
            string SIBSDateFormat = "yyyy-MM-ddTHH:mm:ss.fffK";

            try
            {
                // One captured instant feeds the timestamp and both reference bounds, so they stay
                // consistent with one another.
                var utcDate = DateTime.UtcNow;

                SIBSMerchant merchant = new SIBSMerchant
                {
                    channel = "web",
                    terminalId = m_TerminalID,
                    merchantTransactionId = merchantTransactionId,
                };
                SIBSTransaction transaction = new SIBSTransaction
                {
                    transactionTimestamp = utcDate.ToString(SIBSDateFormat),  // Timestamp do Mov. (ex.: YYYY-MM-DDThh:mm:ss.fffZ, YYYY-MM-DDThh:mm:ss.fff+00:00).
                    description = "Descricao do movimento",
                    moto = false,
                    paymentMethod = new List<string> { "CARD", "MBWAY", "REFERENCE" },
                    paymentType = "PURS",
                    amount = new SIBSAmount
                    {
                        currency = "EUR",
                        value = valor,
                    },
                    paymentReference = new SIBSPaymentReference
                    {
                        entity = m_payment_entity,
                        minAmount = new SIBSMinAmount
                        {
                            currency = "EUR",
                            value = valor,
                        },
                        maxAmount = new SIBSMaxAmount
                        {
                            currency = "EUR",
                            value = valor,
                        },
                        initialDatetime = utcDate.ToString(SIBSDateFormat),
                        finalDatetime = utcDate.AddDays(2).ToString(SIBSDateFormat),
                    }
                };
                SIBSCheckout SIBSCheckoutObject = new SIBSCheckout { merchant = merchant, transaction = transaction };   // Variável do tipo de objecto (classe do topo)

                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();   // Variável de serialização para JSON
                string requestBody = jsonSerializer.Serialize(SIBSCheckoutObject);  // Serialização

                // This is a process-wide static. It applies to every connection the process opens
                // afterwards and replaces any other protocols that were set.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                // workaround to send body in POST requests
                System.Net.ServicePointManager.Expect100Continue = false;

                try
                {

                    // With cookies off, no cookie container is kept between requests.
                    var handler = new HttpClientHandler() { UseCookies = false };
                    var client = new HttpClient(handler);   // Client para fazer os POST/GET's em HTTP
                    var request = new HttpRequestMessage() // Request Message
                    {
                        Method = HttpMethod.Post,
                        RequestUri = new Uri(string.Format("{0}/api/v2/payments", m_endpoint)),  // Fixo
                        Headers =
                            {
                                { "Authorization", string.Format("Bearer {0}", m_Bearer_Token) },   // Bearer Token - ID
                            },
                        Content = new StringContent(requestBody)    // Conteúdo da mensagem -> body em formato string.
                        {
                            Headers =
                            {
                                ContentType = new MediaTypeHeaderValue("application/json")  // Formato da conteúdo da mensagem.
                            }
                        }
                    };
                    // Added after construction, alongside Authorization, so both headers go with
                    // the request.
                    request.Headers.Add("X-IBM-Client-Id", m_ClientID);
                    // Enviar a request

                    using (client)
                    using (var responses = client.SendAsync(request))
                    using (responses.Result)
                    {
                        // The body read is started but the result is never inspected; only the
                        // status code below decides the outcome.
                        var res = responses.Result.Content.ReadAsStringAsync();

                        // Only 200 counts as success. Any other status, including other 2xx codes,
                        // returns false.
                        if (responses.Result.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // The rethrow lands in the outer catch, so every failure ends there and
                    // Checkout never throws to its caller; it returns false.
                    throw ex;
                }


            }
            catch (Exception ex)
            {
                // Covers serialization, URI, network and status-read failures alike, since the
                // inner catch rethrows into here.
                MainMod.WriteEventLog(ex, "JalridorComUtils4_SIBSGateway", "Checkout", "client.SendAsync", System.Diagnostics.EventLogEntryType.Error);
                result = false;
            }

            finally
            {
             
            }

            return result;

        }

    }


    /// <summary>
    /// Dispatch-only interface for late-bound callers such as ASP script. Callers bind by these
    /// DispIds, so renumbering them breaks existing callers.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("24A24E11-B710-49B8-ABA0-CEC6A664EB39")]
    public interface ISIBSGateway
    {
        [DispId(1)]
        bool ActDB(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd);

        [DispId(2)]
        bool Configura();

        [DispId(3)]
        void Init(string SQLServer, string SQLDatabase, string SQLLogin, string SQLPwd);

        [DispId(4)]
        bool Checkout(string Tipo, string Numero, string Ano, double valor);


    }


}
