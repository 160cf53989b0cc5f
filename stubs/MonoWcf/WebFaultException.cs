// Stand-in for System.ServiceModel.Web.WebFaultException and WebFaultException<T> of .NET 4.x: the
// net48 reference assemblies have them but Mono 6.8's System.ServiceModel.Web.dll does not, so a
// method that throws them fails to load under Mono. This file is compiled into the service (004),
// where it takes the place of the referenced type; MonoWebHttp.cs turns it into the HTTP answer.
using System.Net;
using System.ServiceModel;

namespace System.ServiceModel.Web
{
    /// <summary>What the error handler reads from either kind of web fault.</summary>
    public interface IWebFault
    {
        HttpStatusCode StatusCode { get; }
        object Detail { get; }
        Type DetailType { get; }
    }

    public class WebFaultException : FaultException, IWebFault
    {
        public WebFaultException(HttpStatusCode statusCode)
            : base(statusCode.ToString())
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
        object IWebFault.Detail { get { return null; } }
        Type IWebFault.DetailType { get { return null; } }
    }

    public class WebFaultException<T> : FaultException<T>, IWebFault
    {
        public WebFaultException(T detail, HttpStatusCode statusCode)
            : base(detail, statusCode.ToString())
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; private set; }
        object IWebFault.Detail { get { return Detail; } }
        Type IWebFault.DetailType { get { return typeof(T); } }
    }
}
