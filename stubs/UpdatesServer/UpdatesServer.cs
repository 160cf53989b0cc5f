// Stand-in for the vendor's updates server (SOAP service "Actualizacoes" and the download folder
// of setup files), which can't be had. It answers from its own folder:
//   versions.txt  one line per offer: ServiceKey <TAB> ServiceName <TAB> ServiceVersion <TAB> ParentMinVersion
//   any other file a setup file, dated by its last write time and served for download.
// Listens on http://127.0.0.1:<port>/ ; a POST is a SOAP 1.1 call (GetServiceVersions,
// GetFileDateTime), a GET of .../<file> downloads that file.
// Usage: UpdatesServer.exe <folder> <port>
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace UpdatesServer
{
    public class Server : IDisposable
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Ns = "http://tempuri.org/";

        readonly string folder;
        readonly HttpListener listener = new HttpListener();

        public Server(string folder, int port)
        {
            this.folder = Path.GetFullPath(folder);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(Loop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            try { listener.Close(); } catch { }
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                try { Handle(ctx); }
                catch (Exception ex) { Reply(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            if (ctx.Request.HttpMethod == "GET")
            {
                string name = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimEnd('/').Split('/').Last());
                string file = Path.Combine(folder, name);
                if (name.Length == 0 || name == "versions.txt" || !File.Exists(file)) { Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not found")); return; }
                Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(file));
                return;
            }
            XDocument req;
            using (StreamReader sr = new StreamReader(ctx.Request.InputStream)) { req = XDocument.Parse(sr.ReadToEnd()); }
            XElement call = req.Root.Element(XName.Get("Body", SoapNs)).Elements().First();
            Func<string, string> arg = n => (string)call.Elements().FirstOrDefault(x => x.Name.LocalName == n) ?? "";
            int key = int.Parse(arg("ServiceKey"));
            switch (call.Name.LocalName)
            {
                case "GetServiceVersions":
                    Reply(ctx, call.Name.LocalName, w => ((IXmlSerializable)Versions(key, arg("ServiceName"))).WriteXml(w));
                    break;
                case "GetFileDateTime":
                    string file = Path.Combine(folder, Path.GetFileName(arg("FileName")));
                    string date = File.Exists(file) ? File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ss") : "";
                    Reply(ctx, call.Name.LocalName, w => w.WriteString(date));
                    break;
                default:
                    throw new InvalidOperationException("Unknown operation " + call.Name.LocalName);
            }
        }

        /// <summary>The offers of versions.txt for one service.</summary>
        DataTable Versions(int key, string service)
        {
            DataTable t = new DataTable("ServiceVersions");
            t.Columns.Add("ServiceVersion", typeof(string));
            t.Columns.Add("ParentMinVersion", typeof(string));
            string list = Path.Combine(folder, "versions.txt");
            if (File.Exists(list))
            {
                foreach (string line in File.ReadAllLines(list))
                {
                    string[] f = line.Split('\t');
                    if (f.Length >= 4 && f[0].Trim() == key.ToString() && string.Equals(f[1].Trim(), service, StringComparison.OrdinalIgnoreCase))
                        t.Rows.Add(f[2].Trim(), f[3].Trim());
                }
            }
            return t;
        }

        void Reply(HttpListenerContext ctx, string op, Action<XmlWriter> result)
        {
            MemoryStream ms = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                w.WriteStartElement("soap", "Envelope", SoapNs);
                w.WriteStartElement("soap", "Body", SoapNs);
                w.WriteStartElement(op + "Response", Ns);
                w.WriteStartElement(op + "Result", Ns);
                result(w);
                w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement(); w.WriteEndElement();
            }
            Reply(ctx, 200, "text/xml; charset=utf-8", ms.ToArray());
        }

        static void Reply(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        public static void Main(string[] args)
        {
            using (Server s = new Server(args[0], int.Parse(args[1])))
            {
                s.Start();
                Console.WriteLine("UpdatesServer listening on 127.0.0.1:{0}, folder {1}", args[1], s.folder);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
