// Stand-in for the parts of .NET's WCF web programming model that Mono 6.8 gets wrong or lacks:
// - UriTemplate matching: Mono matches no template with a segment such as "{id}.xml", and picks the
//   operation by URI only, not by HTTP method (GET and PUT on one template clash);
// - RequestContext.RequestMessage.ToString(), which gives the request's XML body in .NET, throws;
// - WebFaultException(<T>) answers (status code and detail body); other exceptions give an empty 200;
// - a POST without content type ends the process, an empty XML body drops the request.
// Put [MonoWebHttp] on one method of the service class: after WebHttpBehavior it replaces the
// endpoint's operation selector, the request formatters and the error handling. Compiled into
// the service (004) together with WebFaultException.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace MonoWcf
{
    /// <summary>
    /// Mono reads no service or contract behavior attributes, only operation behaviors (also from
    /// the service's methods), and applies them after the endpoint's WebHttpBehavior. So this
    /// attribute sits on one method of the service and sets up the whole endpoint from there.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoWebHttpAttribute : Attribute, IOperationBehavior
    {
        public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation) { }
        public void Validate(OperationDescription operationDescription) { }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            DispatchRuntime rt = dispatchOperation.Parent;
            if (rt.OperationSelector is Selector) { return; }
            MonoWebHttpBehavior.Apply(operationDescription.DeclaringContract, rt.EndpointDispatcher);
        }
    }

    internal static class MonoWebHttpBehavior
    {
        internal static void Apply(ContractDescription contract, EndpointDispatcher endpointDispatcher)
        {
            List<Route> routes = new List<Route>();
            foreach (OperationDescription od in contract.Operations)
            {
                WebInvokeAttribute wi = od.Behaviors.Find<WebInvokeAttribute>();
                WebGetAttribute wg = od.Behaviors.Find<WebGetAttribute>();
                string template = wi != null ? wi.UriTemplate : wg != null ? wg.UriTemplate : null;
                string method = wi != null ? (wi.Method ?? "POST") : "GET";
                WebMessageBodyStyle style = wi != null ? wi.BodyStyle : wg != null ? wg.BodyStyle : WebMessageBodyStyle.Bare;
                // With no UriTemplate the template is the operation's name alone, so a GET
                // operation's parameters are never bound from the query string; .NET's default
                // template for WebGet also lists each parameter as a query variable.
                routes.Add(new Route(od, method, template ?? od.Name, style == WebMessageBodyStyle.Wrapped || style == WebMessageBodyStyle.WrappedRequest));
            }
            endpointDispatcher.DispatchRuntime.OperationSelector = new Selector(endpointDispatcher.EndpointAddress.Uri, routes);
            foreach (DispatchOperation op in endpointDispatcher.DispatchRuntime.Operations)
            {
                Route r = routes.FirstOrDefault(x => x.Operation.Name == op.Name);
                if (r != null) { op.Formatter = new Formatter(r, op.Formatter); }
            }
            endpointDispatcher.DispatchRuntime.UnhandledDispatchOperation.Invoker = new NotFoundInvoker();
            IChannelListener listener = endpointDispatcher.ChannelDispatcher.Listener;
            PropertyInfo pe = listener == null ? null : listener.GetType().GetProperty("MessageEncoder", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (pe != null && pe.CanWrite)
            {
                MessageEncoder enc = pe.GetValue(listener, null) as MessageEncoder;
                if (enc != null && !(enc is BodyEncoder)) { pe.SetValue(listener, new BodyEncoder(enc), null); }
            }
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Insert(0, new ErrorHandler());
        }
    }

    /// <summary>An operation's method and URI template, as a regular expression over the path.</summary>
    internal class Route
    {
        internal readonly OperationDescription Operation;
        internal readonly string Method;
        internal readonly Regex Path;
        internal readonly List<string> PathVars = new List<string>();
        internal readonly Dictionary<string, string> QueryVars = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly int Literals;
        /// <summary>The body's parameters are the children, by name, of one wrapper element.</summary>
        internal readonly bool Wrapped;

        internal Route(OperationDescription od, string method, string template, bool wrapped)
        {
            Operation = od;
            Method = method;
            Wrapped = wrapped;
            int q = template.IndexOf('?');
            string path = (q >= 0 ? template.Substring(0, q) : template).Trim('/');
            StringBuilder rx = new StringBuilder("^");
            foreach (Match m in Regex.Matches(path, @"\{([^}]+)\}|[^{]+"))
            {
                if (m.Groups[1].Success)
                {
                    PathVars.Add(m.Groups[1].Value);
                    rx.Append("([^/]+?)");
                }
                else
                {
                    rx.Append(Regex.Escape(m.Value));
                    Literals += m.Value.Length;
                }
            }
            rx.Append("/?$");
            Path = new Regex(rx.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (q >= 0)
            {
                foreach (string pair in template.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    if (kv.Length == 2 && kv[1].StartsWith("{") && kv[1].EndsWith("}")) { QueryVars[kv[0]] = kv[1].Substring(1, kv[1].Length - 2); }
                }
            }
        }

        internal bool IsTemplateVar(string name)
        {
            return PathVars.Any(v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase))
                || QueryVars.Values.Any(v => string.Equals(v, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal class Selector : IDispatchOperationSelector
    {
        internal const string BoundProperty = "MonoWcf.BoundVariables";
        internal const string OtherMethodProperty = "MonoWcf.OtherMethod";
        readonly string basePath;
        readonly List<Route> routes;

        internal Selector(Uri address, List<Route> routes)
        {
            basePath = address.AbsolutePath.TrimEnd('/');
            this.routes = routes;
        }

        public string SelectOperation(ref Message message)
        {
            Uri to = message.Headers.To;
            if (to == null) { return ""; }
            string method = "GET";
            object p;
            if (message.Properties.TryGetValue(HttpRequestMessageProperty.Name, out p)) { method = ((HttpRequestMessageProperty)p).Method; }
            string path = to.AbsolutePath;
            if (!path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) { return ""; }
            path = path.Substring(basePath.Length).Trim('/');
            Route best = null;
            Match bestMatch = null;
            foreach (Route r in routes)
            {
                if (!string.Equals(r.Method, method, StringComparison.OrdinalIgnoreCase)) { continue; }
                Match m = r.Path.Match(path);
                // When routes tie on literal count, the first route in contract order wins; .NET's
                // template table instead rejects equivalent templates under one method when the
                // service opens.
                if (m.Success && (best == null || r.Literals > best.Literals)) { best = r; bestMatch = m; }
            }
            if (best == null)
            {
                if (routes.Any(r => r.Path.IsMatch(path))) { message.Properties[OtherMethodProperty] = true; }
                return "";
            }
            Dictionary<string, string> bound = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < best.PathVars.Count; i++) { bound[best.PathVars[i]] = Uri.UnescapeDataString(bestMatch.Groups[i + 1].Value); }
            foreach (string pair in to.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                string name = Uri.UnescapeDataString(kv[0].Replace('+', ' '));
                string var;
                if (best.QueryVars.TryGetValue(name, out var)) { bound[var] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : ""; }
            }
            message.Properties[BoundProperty] = bound;
            return best.Operation.Name;
        }
    }

    /// <summary>
    /// Mono's web encoder with the two requests it cannot take: a body with no content type (its
    /// listener throws and the process ends) and an empty XML body (the request is dropped); both
    /// are read as an empty raw body, as .NET reads them.
    /// </summary>
    internal class BodyEncoder : MessageEncoder
    {
        readonly MessageEncoder inner;

        internal BodyEncoder(MessageEncoder inner) { this.inner = inner; }

        public override string ContentType { get { return inner.ContentType; } }
        public override string MediaType { get { return inner.MediaType; } }
        public override MessageVersion MessageVersion { get { return inner.MessageVersion; } }
        public override bool IsContentTypeSupported(string contentType) { return contentType == null || inner.IsContentTypeSupported(contentType); }

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            MemoryStream body = new MemoryStream();
            if (stream != null) { stream.CopyTo(body); }
            body.Position = 0;
            if (contentType == null || body.Length == 0) { contentType = "application/octet-stream"; }
            return inner.ReadMessage(body, maxSizeOfHeaders, contentType);
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            return ReadMessage(new MemoryStream(buffer.Array, buffer.Offset, buffer.Count), 64 * 1024, contentType);
        }

        public override void WriteMessage(Message message, Stream stream) { inner.WriteMessage(message, stream); }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            return inner.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
        }
    }

    /// <summary>
    /// For a request no operation takes: 404, or 405 when the path is an operation's under another
    /// method, as in .NET (Mono's own invoker throws outside the error handlers: an empty 200).
    /// </summary>
    internal class NotFoundInvoker : IOperationInvoker
    {
        public bool IsSynchronous { get { return true; } }
        public object[] AllocateInputs() { return new object[1]; }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            Message m = inputs.Length > 0 ? inputs[0] as Message : null;
            bool otherMethod = m != null && m.Properties.ContainsKey(Selector.OtherMethodProperty);
            throw new TargetInvocationException(new WebFaultException(otherMethod ? HttpStatusCode.MethodNotAllowed : HttpStatusCode.NotFound));
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state) { throw new NotSupportedException(); }
        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result) { throw new NotSupportedException(); }
    }

    /// <summary>Reads the parameters from the URI and the body; the reply is left to Mono's own formatter.</summary>
    internal class Formatter : IDispatchMessageFormatter
    {
        readonly Route route;
        readonly IDispatchMessageFormatter inner;
        static readonly QueryStringConverter converter = new QueryStringConverter();

        internal Formatter(Route route, IDispatchMessageFormatter inner)
        {
            this.route = route;
            this.inner = inner;
        }

        /// <summary>
        /// Mono hands only TargetInvocationException to the error handlers; any other exception
        /// here would end in an empty 200. A request that cannot be read answers 400, as in .NET.
        /// </summary>
        public void DeserializeRequest(Message message, object[] parameters)
        {
            try
            {
                Deserialize(message, parameters);
            }
            catch (Exception ex)
            {
                if (ex is TargetInvocationException) { throw; }
                throw new TargetInvocationException(ex);
            }
        }

        void Deserialize(Message message, object[] parameters)
        {
            OperationContext oc = OperationContext.Current;
            if (oc != null && oc.Extensions.Find<WebOperationContext>() == null) { oc.Extensions.Add(new WebOperationContext(oc)); }
            object p;
            Dictionary<string, string> bound = message.Properties.TryGetValue(Selector.BoundProperty, out p) ? (Dictionary<string, string>)p : new Dictionary<string, string>();
            byte[] raw = ReadBody(message);
            string text = raw.Length == 0 ? "" : new UTF8Encoding(false).GetString(raw).TrimStart('\uFEFF');
            if (oc != null && oc.RequestContext != null) { oc.RequestContext = new TextRequestContext(oc.RequestContext, text); }

            var parts = route.Operation.Messages[0].Body.Parts;
            for (int i = 0; i < parameters.Length && i < parts.Count; i++)
            {
                MessagePartDescription part = parts[i];
                string value;
                if (bound.TryGetValue(part.Name, out value))
                {
                    parameters[i] = converter.ConvertStringToValue(value, part.Type);
                }
                else if (route.IsTemplateVar(part.Name))
                {
                    parameters[i] = part.Type.IsValueType ? Activator.CreateInstance(part.Type) : null;
                }
                else if (typeof(Stream).IsAssignableFrom(part.Type))
                {
                    parameters[i] = new MemoryStream(raw);
                }
                else if (text.Trim().Length > 0)
                {
                    // Only XML is read here, whatever the request's content type, so a JSON body
                    // fails to parse and answers 400; .NET's WebHttpBehavior also accepts JSON
                    // bodies.
                    using (XmlReader xr = XmlReader.Create(new StringReader(text), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                    {
                        xr.MoveToContent();
                        if (route.Wrapped && !xr.ReadToDescendant(part.Name, xr.NamespaceURI)) { continue; }
                        // Passing false for verifyObjectName accepts a body under any root element
                        // name; .NET's formatter checks the element against the contract name and
                        // answers 400 when it differs.
                        parameters[i] = new DataContractSerializer(part.Type).ReadObject(xr, false);
                    }
                }
            }
        }

        /// <summary>A reply with no body at all (Mono writes an empty message as a nil element).</summary>
        internal static Message EmptyReply()
        {
            Type raw = typeof(WebOperationContext).Assembly.GetType("System.ServiceModel.Dispatcher.WebMessageFormatter+RawMessage");
            if (raw == null) { return Message.CreateMessage(MessageVersion.None, (string)null); }
            Message m = (Message)Activator.CreateInstance(raw, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { new MemoryStream() }, null);
            m.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Raw));
            return m;
        }

        static byte[] ReadBody(Message message)
        {
            if (message.IsEmpty) { return new byte[0]; }
            PropertyInfo sp = message.GetType().GetProperty("Stream");
            if (sp != null)
            {
                Stream s = (Stream)sp.GetValue(message, null);
                MemoryStream ms = new MemoryStream();
                if (s != null) { s.CopyTo(ms); }
                return ms.ToArray();
            }
            using (XmlDictionaryReader r = message.GetReaderAtBodyContents())
            {
                r.MoveToContent();
                return Encoding.UTF8.GetBytes(r.ReadOuterXml());
            }
        }

        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            if (route.Operation.Messages.Count > 1 && route.Operation.Messages[1].Body.ReturnValue != null
                && route.Operation.Messages[1].Body.ReturnValue.Type != typeof(void))
            {
                return inner.SerializeReply(messageVersion, parameters, result);
            }
            // A void operation: no body, the status the operation set.
            Message reply = EmptyReply();
            HttpResponseMessageProperty hp = new HttpResponseMessageProperty();
            WebOperationContext wc = WebOperationContext.Current;
            if (wc != null)
            {
                hp.StatusCode = wc.OutgoingResponse.StatusCode;
                foreach (string h in wc.OutgoingResponse.Headers.AllKeys) { hp.Headers[h] = wc.OutgoingResponse.Headers[h]; }
                OperationContext.Current.Extensions.Remove(wc);
            }
            reply.Properties.Add(HttpResponseMessageProperty.Name, hp);
            return reply;
        }
    }

    /// <summary>The request context with a request message whose ToString() is the request's XML body, as in .NET.</summary>
    internal class TextRequestContext : RequestContext
    {
        readonly RequestContext inner;
        readonly Message message;

        internal TextRequestContext(RequestContext inner, string text)
        {
            this.inner = inner;
            message = new TextMessage(text);
        }

        public override Message RequestMessage { get { return message; } }
        public override void Abort() { inner.Abort(); }
        public override IAsyncResult BeginReply(Message message, AsyncCallback callback, object state) { return inner.BeginReply(message, callback, state); }
        public override IAsyncResult BeginReply(Message message, TimeSpan timeout, AsyncCallback callback, object state) { return inner.BeginReply(message, timeout, callback, state); }
        public override void Close() { inner.Close(); }
        public override void Close(TimeSpan timeout) { inner.Close(timeout); }
        public override void EndReply(IAsyncResult result) { inner.EndReply(result); }
        public override void Reply(Message message) { inner.Reply(message); }
        public override void Reply(Message message, TimeSpan timeout) { inner.Reply(message, timeout); }
    }

    internal class TextMessage : Message
    {
        readonly string text;
        readonly MessageHeaders headers = new MessageHeaders(MessageVersion.None);
        readonly MessageProperties properties = new MessageProperties();

        internal TextMessage(string text) { this.text = text; }

        public override MessageHeaders Headers { get { return headers; } }
        public override MessageProperties Properties { get { return properties; } }
        public override MessageVersion Version { get { return MessageVersion.None; } }
        public override bool IsEmpty { get { return text.Length == 0; } }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            if (text.Length > 0) { writer.WriteNode(XmlReader.Create(new StringReader(text)), false); }
        }

        public override string ToString() { return text; }
    }

    /// <summary>Turns WebFaultException(&lt;T&gt;) into its status and detail body, as .NET's WebHttpBehavior does.</summary>
    internal class ErrorHandler : IErrorHandler
    {
        public bool HandleError(Exception error) { return true; }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            while (error is TargetInvocationException && error.InnerException != null) { error = error.InnerException; }
            HttpStatusCode code;
            object detail = null;
            Type detailType = null;
            IWebFault wf = error as IWebFault;
            if (wf != null)
            {
                code = wf.StatusCode;
                detail = wf.Detail;
                detailType = wf.DetailType;
            }
            else if (error is EndpointNotFoundException)
            {
                code = HttpStatusCode.NotFound;
            }
            else
            {
                // As .NET answers an operation's unhandled exception (with IncludeExceptionDetailInFaults).
                code = HttpStatusCode.BadRequest;
                detail = "The server encountered an error processing the request. The exception message is '" + error.Message + "'.";
                detailType = typeof(string);
            }
            HttpResponseMessageProperty hp = new HttpResponseMessageProperty { StatusCode = code };
            if (detail == null)
            {
                fault = Formatter.EmptyReply();
            }
            else
            {
                fault = Message.CreateMessage(MessageVersion.None, (string)null, detail, new DataContractSerializer(detailType));
                fault.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Xml));
                hp.Headers[HttpResponseHeader.ContentType] = "application/xml; charset=utf-8";
            }
            fault.Properties.Add(HttpResponseMessageProperty.Name, hp);
        }
    }
}
