// Stand-in for the e-invoicing services that 002_CyveVel's clients call (eSPap, Saphety, the
// second Saphety service, YetSpace, iLink), which cannot be reached here. One HttpListener on
// 127.0.0.1 serves them all, each under its own first path segment (/espap, /saphety,
// /saphety2, /yetspace, /ilink) with its own store; the wire format is the clients' (see
// 002_CyveVel/src/EInvoiceHttp.cs): operation = second path segment, arguments in the query
// string, document = XML body, replies {"success", "response": {id, number, status,
// description, document, errors}} or, for ListQueuedMessageIds, {"MessageIds": [...]}.
//   POST /espap/ProcessDocumentCountry?country&documentType   POST /saphety/ReceiveMessage?receiver
//   POST /saphety2/processDocument?documentType&sellerTaxId&sellerCountry
//   POST /yetspace/PostDocument                                POST /ilink[/...]
//   GET  /saphety/ListQueuedMessageIds   GET /saphety/GetMessageData?messageId&sender
//   POST /saphety/ChangeQueuedToProcessed?messageId&sender
//   GET  /saphety2/getRequestStatus?id   GET /saphety2/getDocumentStatus?id   GET /yetspace/getTransactionStatus?id
// Credentials are user:password pairs (Basic; iLink: bearer token = user, header entityKey =
// password); others get 401. Every document received is read as UBL (Invoice, CreditNote or
// DebitNote 2.1) and checked; it is kept in memory under an id the server issues, with status
// Accepted (Saphety: Validated) or Rejected and the errors found (HTTP 422 with them). A
// Saphety document that was accepted is queued for its receiver until marked processed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace EInvoiceServer
{
    public class Server
    {
        static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";

        class Doc
        {
            public string Id, Number, Status, Sender, Receiver, Xml;
            public List<string> Errors = new List<string>();
            public bool Queued;
        }

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, string> users;
        readonly Dictionary<string, Doc> docs = new Dictionary<string, Doc>();
        int lastId;
        public int Port { get; private set; }

        Server(Dictionary<string, string> users) { this.users = users; }

        /// <summary>Listens on 127.0.0.1:port (0 = a free port); users maps user to password.</summary>
        public static Server Start(int port, Dictionary<string, string> users)
        {
            if (port == 0)
            {
                TcpListener t = new TcpListener(IPAddress.Loopback, 0);
                t.Start();
                port = ((IPEndPoint)t.LocalEndpoint).Port;
                t.Stop();
            }
            Server s = new Server(users);
            s.Port = port;
            s.listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            s.listener.Start();
            new Thread(s.Loop) { IsBackground = true }.Start();
            return s;
        }

        public void Stop()
        {
            listener.Close();
        }

        void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                try
                {
                    lock (docs) { Handle(ctx); }
                }
                catch (Exception ex)
                {
                    Reply(ctx, 500, false, null, ex.Message);
                }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string[] path = req.Url.AbsolutePath.Trim('/').Split('/');
            string service = path[0].ToLowerInvariant(), op = path.Length > 1 ? path[1] : "";
            string user = null, password = null, auth = req.Headers["Authorization"] ?? "";
            if (service == "ilink" && auth.StartsWith("Bearer "))
            {
                user = auth.Substring(7);
                password = req.Headers["entityKey"];
            }
            else if (auth.StartsWith("Basic "))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
                int p = pair.IndexOf(':');
                if (p >= 0) { user = pair.Substring(0, p); password = pair.Substring(p + 1); }
            }
            string known;
            if (user == null || !users.TryGetValue(user, out known) || known != password)
            {
                Reply(ctx, 401, false, null, "Invalid credentials.");
                return;
            }
            Func<string, string> q = n => req.QueryString[n] ?? "";
            if (req.HttpMethod == "POST" && (service == "ilink" || op == "ProcessDocumentCountry" || op == "ReceiveMessage" || op == "processDocument" || op == "PostDocument"))
            {
                string xml;
                using (StreamReader sr = new StreamReader(req.InputStream, Encoding.UTF8)) { xml = sr.ReadToEnd(); }
                Doc d = Receive(service, user, xml, q("documentType"), q("sellerTaxId"));
                if (op == "ReceiveMessage")
                {
                    d.Receiver = q("receiver");
                    if (d.Receiver.Length == 0) { d.Errors.Add("No receiver."); }
                }
                d.Status = d.Errors.Count > 0 ? "Rejected" : service == "saphety" ? "Validated" : "Accepted";
                d.Queued = service == "saphety" && d.Errors.Count == 0;
                Reply(ctx, d.Errors.Count > 0 ? 422 : 200, d.Errors.Count == 0, d, d.Errors.ToArray());
                return;
            }
            if (service == "saphety" && op == "ListQueuedMessageIds")
            {
                StringBuilder sb = new StringBuilder("{\"MessageIds\":[");
                foreach (Doc d in docs.Values.Where(x => x.Id.StartsWith("saphety-") && x.Queued && x.Receiver == user))
                {
                    if (sb[sb.Length - 1] == '}') { sb.Append(','); }
                    sb.AppendFormat("{{\"MessageId\":{0},\"Receiver\":{1},\"Sender\":{2}}}", Json(d.Id), Json(d.Receiver), Json(d.Sender));
                }
                Send(ctx, 200, sb.Append("]}").ToString());
                return;
            }
            string id = service == "saphety" ? q("messageId") : q("id");
            Doc found;
            if (!docs.TryGetValue(id, out found) || !found.Id.StartsWith(service + "-")
                || (service == "saphety" ? found.Receiver != user || found.Sender != q("sender") : found.Sender != user))
            {
                Reply(ctx, 404, false, null, string.Format("No document {0}.", id));
                return;
            }
            if (service == "saphety" && op == "ChangeQueuedToProcessed" && req.HttpMethod == "POST")
            {
                found.Queued = false;
                Reply(ctx, 200, true, found);
            }
            else if (service == "saphety" && op == "GetMessageData")
            {
                Reply(ctx, 200, true, found, found.Xml, found.Errors.ToArray());
            }
            else if ((service == "saphety2" && (op == "getRequestStatus" || op == "getDocumentStatus")) || (service == "yetspace" && op == "getTransactionStatus"))
            {
                Reply(ctx, 200, true, found, found.Errors.ToArray());
            }
            else
            {
                Reply(ctx, 404, false, null, string.Format("No operation {0} {1}.", req.HttpMethod, req.Url.AbsolutePath));
            }
        }

        /// <summary>Reads and checks the document, and keeps it under a new id.</summary>
        Doc Receive(string service, string sender, string xml, string documentType, string sellerTaxId)
        {
            Doc d = new Doc { Id = string.Format("{0}-{1}", service, ++lastId), Sender = sender, Xml = xml };
            docs[d.Id] = d;
            XElement root;
            try { root = XElement.Parse(xml); }
            catch (Exception ex)
            {
                d.Errors.Add("The document is no XML: " + ex.Message);
                return d;
            }
            string kind = root.Name.LocalName;
            if ((kind != "Invoice" && kind != "CreditNote" && kind != "DebitNote") || root.Name.NamespaceName != "urn:oasis:names:specification:ubl:schema:xsd:" + kind + "-2")
            {
                d.Errors.Add("The document is no UBL invoice, credit note or debit note.");
                return d;
            }
            d.Number = (string)root.Element(Cbc + "ID") ?? "";
            if (d.Number.Trim().Length == 0) { d.Errors.Add("The document has no number (cbc:ID)."); }
            string expected = documentType == "DEBIT_NOTE" ? "DebitNote" : documentType == "CREDIT_NOTE" ? "CreditNote" : "Invoice";
            if (documentType.Length > 0 && kind != expected)
            {
                d.Errors.Add(string.Format("The document is a {0}, not a {1}.", kind, documentType));
            }
            XElement supplier = root.Element(Cac + "AccountingSupplierParty");
            string taxId = supplier == null ? "" : (string)supplier.Descendants(Cac + "PartyTaxScheme").Elements(Cbc + "CompanyID").FirstOrDefault() ?? "";
            if (taxId.Trim().Length == 0) { d.Errors.Add("The supplier has no tax id."); }
            else if (sellerTaxId.Length > 0 && sellerTaxId != taxId)
            {
                d.Errors.Add(string.Format("The seller {0} is not the document's supplier {1}.", sellerTaxId, taxId));
            }
            List<XElement> lines = root.Elements(Cac + kind + "Line").ToList();
            if (lines.Count == 0) { d.Errors.Add("The document has no lines."); }
            XElement total = root.Element(Cac + "LegalMonetaryTotal") ?? root.Element(Cac + "RequestedMonetaryTotal");
            if (total == null)
            {
                d.Errors.Add("The document has no totals.");
                return d;
            }
            decimal sumLines = lines.Sum(l => Amount(l, "LineExtensionAmount"));
            if (sumLines != Amount(total, "LineExtensionAmount"))
            {
                d.Errors.Add(string.Format(CultureInfo.InvariantCulture, "The lines add up to {0}, not to the LineExtensionAmount {1}.", sumLines, Amount(total, "LineExtensionAmount")));
            }
            decimal tax = root.Elements(Cac + "TaxTotal").Sum(t => Amount(t, "TaxAmount"));
            if (Amount(total, "TaxExclusiveAmount") + tax != Amount(total, "TaxInclusiveAmount"))
            {
                d.Errors.Add(string.Format(CultureInfo.InvariantCulture, "The TaxExclusiveAmount {0} plus the tax {1} is not the TaxInclusiveAmount {2}.", Amount(total, "TaxExclusiveAmount"), tax, Amount(total, "TaxInclusiveAmount")));
            }
            return d;
        }

        static decimal Amount(XElement parent, string name)
        {
            decimal v;
            XElement e = parent.Element(Cbc + name);
            return e != null && decimal.TryParse(e.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out v) ? v : 0;
        }

        static string Json(string s)
        {
            if (s == null) { return "null"; }
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                if (c == '"' || c == '\\') { sb.Append('\\').Append(c); }
                else if (c < ' ') { sb.AppendFormat("\\u{0:x4}", (int)c); }
                else { sb.Append(c); }
            }
            return sb.Append('"').ToString();
        }

        static void Reply(HttpListenerContext ctx, int code, bool success, Doc d, params string[] errors)
        {
            Reply(ctx, code, success, d, null, errors);
        }

        static void Reply(HttpListenerContext ctx, int code, bool success, Doc d, string document, string[] errors)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{{\"success\":{0},\"response\":{{", success ? "true" : "false");
            if (d != null)
            {
                sb.AppendFormat("\"id\":{0},\"number\":{1},\"status\":{2},\"description\":{3},", Json(d.Id), Json(d.Number), Json(d.Status), Json(d.Errors.Count > 0 ? string.Join("; ", d.Errors) : d.Status));
                if (document != null) { sb.AppendFormat("\"document\":{0},", Json(document)); }
            }
            sb.Append("\"errors\":[").Append(string.Join(",", errors.Select(Json))).Append("]}}");
            Send(ctx, code, sb.ToString());
        }

        static void Send(HttpListenerContext ctx, int code, string json)
        {
            byte[] b = Encoding.UTF8.GetBytes(json);
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = b.Length;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
            ctx.Response.Close();
        }

        /// <summary>EInvoiceServer &lt;port&gt; user:password [user:password ...] (port 0 = a free one).</summary>
        static void Main(string[] args)
        {
            Dictionary<string, string> users = new Dictionary<string, string>();
            foreach (string a in args.Skip(1))
            {
                int p = a.IndexOf(':');
                if (p > 0) { users[a.Substring(0, p)] = a.Substring(p + 1); }
            }
            Server s = Server.Start(args.Length > 0 ? int.Parse(args[0]) : 0, users);
            Console.WriteLine("listening on 127.0.0.1:{0}", s.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
