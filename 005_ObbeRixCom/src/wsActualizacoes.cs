using System;
using System.Data;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace ObbeRixCom.wsActualizacoes
{
    /// <summary>
    /// SOAP 1.1 client of the updates service (document/literal, as an ASMX service answers):
    /// the versions offered for a service and the date of a setup file. A DataTable travels as
    /// schema + diffgram.
    /// </summary>
    [WebServiceBinding(Name = "ActualizacoesSoap", Namespace = ActualizacoesSoapClient.Ns)]
    public class ActualizacoesSoapClient : SoapHttpClientProtocol
    {
        public const string Ns = "http://tempuri.org/";

        public ActualizacoesSoapClient(string url)
        {
            this.Url = url;
        }

        /// <summary>Rows with ServiceVersion and ParentMinVersion ("VRB:x.y.z|") of the service.</summary>
        [SoapDocumentMethod(Ns + "GetServiceVersions", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public DataTable GetServiceVersions(int ServiceKey, string ServiceName)
        {
            object[] results = this.Invoke("GetServiceVersions", new object[] { ServiceKey, ServiceName });
            return (DataTable)results[0];
        }

        /// <summary>Last write time (UTC) of a setup file, "yyyy-MM-ddTHH:mm:ss".</summary>
        [SoapDocumentMethod(Ns + "GetFileDateTime", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetFileDateTime(int ServiceKey, string FileName)
        {
            object[] results = this.Invoke("GetFileDateTime", new object[] { ServiceKey, FileName });
            return (string)results[0];
        }
    }
}
