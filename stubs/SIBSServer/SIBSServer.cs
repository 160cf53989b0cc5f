// Stand-in for the SIBS payment gateway (spg.qly.site1.sibs.pt, which cannot be reached here):
// POST /api/v2/payments on 127.0.0.1. It checks the request: "Authorization: Bearer <token>" and
// "X-IBM-Client-Id: <client id>" as it was started with (else 401), a JSON body with the merchant
// (terminalId, channel, merchantTransactionId) and the transaction (transactionTimestamp,
// paymentType, amount value > 0 and currency, paymentMethod) (else 400). It records each payment
// it accepts under a new transaction id, prints it, and answers 200 with that id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace SIBSServer
{
    public class Payment
    {
        public string TransactionId;
        public string MerchantTransactionId;
        public int TerminalId;
        public decimal Amount;
        public string Currency;
        public string PaymentType;
        public string PaymentMethods;
    }

    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly string token, clientId;
        public readonly List<Payment> Payments = new List<Payment>();
        public int Port { get; private set; }

        Server(string token, string clientId) { this.token = token; this.clientId = clientId; }

        /// <summary>Listens on 127.0.0.1:port (0 = a free port).</summary>
        public static Server Start(int port, string token, string clientId)
        {
            if (port == 0)
            {
                TcpListener t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                port = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            Server s = new Server(token, clientId);
            s.Port = port;
            s.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            s.listener.Start();
            new Thread(s.Loop) { IsBackground = true }.Start();
            return s;
        }

        public void Stop() { listener.Close(); }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                int status;
                string answer;
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = Handle(ctx.Request, body, out status);
                }
                catch (Exception ex) { status = 400; answer = Error("E400", ex.Message); }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        static string Error(string code, string msg)
        {
            return new JavaScriptSerializer().Serialize(new { returnStatus = new { statusCode = code, statusMsg = msg } });
        }

        string Handle(HttpListenerRequest req, string body, out int status)
        {
            status = 404;
            if (req.HttpMethod != "POST" || req.Url.AbsolutePath != "/api/v2/payments") return Error("E404", "no such operation");
            status = 401;
            if (req.Headers["Authorization"] != "Bearer " + token) return Error("E401", "bearer token not valid");
            if (req.Headers["X-IBM-Client-Id"] != clientId) return Error("E401", "client id not valid");
            status = 400;
            if (req.ContentType == null || !req.ContentType.StartsWith("application/json")) return Error("E400", "content type must be application/json");
            var json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body);
            var merchant = (Dictionary<string, object>)json["merchant"];
            var transaction = (Dictionary<string, object>)json["transaction"];
            var amount = (Dictionary<string, object>)transaction["amount"];
            Payment p = new Payment
            {
                MerchantTransactionId = (string)merchant["merchantTransactionId"],
                TerminalId = Convert.ToInt32(merchant["terminalId"]),
                Amount = Convert.ToDecimal(amount["value"], CultureInfo.InvariantCulture),
                Currency = (string)amount["currency"],
                PaymentType = (string)transaction["paymentType"],
                PaymentMethods = string.Join(",", ((ArrayList)transaction["paymentMethod"]).ToArray()),
            };
            DateTime when;
            if (string.IsNullOrEmpty(p.MerchantTransactionId) || (string)merchant["channel"] != "web") return Error("E400", "merchant not valid");
            if (!DateTime.TryParse((string)transaction["transactionTimestamp"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out when)) return Error("E400", "transactionTimestamp not valid");
            if (p.Amount <= 0 || p.Currency != "EUR") return Error("E400", "amount not valid");
            if (p.PaymentMethods.Length == 0 || string.IsNullOrEmpty(p.PaymentType)) return Error("E400", "payment method or type missing");
            lock (Payments)
            {
                p.TransactionId = "s2" + (Payments.Count + 1).ToString("D8");
                Payments.Add(p);
            }
            Console.WriteLine("payment {0} merchantTransactionId={1} amount={2} {3} type={4} methods={5}", p.TransactionId, p.MerchantTransactionId,
                p.Amount.ToString(CultureInfo.InvariantCulture), p.Currency, p.PaymentType, p.PaymentMethods);
            status = 200;
            return new JavaScriptSerializer().Serialize(new
            {
                transactionID = p.TransactionId,
                merchant = new { terminalId = p.TerminalId, merchantTransactionId = p.MerchantTransactionId },
                amount = new { value = p.Amount, currency = p.Currency },
                returnStatus = new { statusCode = "000", statusMsg = "Success" },
            });
        }

        /// <summary>SIBSServer.exe port bearer-token client-id</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3) { Console.Error.WriteLine("usage: SIBSServer.exe <port> <bearer token> <client id>"); return 2; }
            Server s = Start(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("listening on 127.0.0.1:" + s.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
