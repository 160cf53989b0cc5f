/*
 * A SOAP client proxy for one operation that registers a record described by a
 * QualificacaoGenericaRegistoVinculoPTVO. The caller wraps that object in a
 * registarVinculoTCORegimeGeral, and the proxy sends it as a literal, wrapped document through
 * Invoke. The reply is read back as a registarVinculoTCORegimeGeralResponse holding a
 * ResultRegistoVinculoPTVO. The message classes are public-field types mapped by XmlSerializer,
 * with request types under the _IN namespace and reply types under _OUT.
 */
namespace SegSocWebS.SS_RegistarTCO
{
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using Microsoft.Web.Services3;
    
    
    public partial class wsIdqRegistarTCO : Microsoft.Web.Services3.WebServicesClientProtocol
    {
        /// <summary>
        /// The Url set here is only a default; cSegSocial.RegistarTCO replaces it on every call
        /// before invoking.
        /// </summary>
        public wsIdqRegistarTCO()
        {
            this.Url = "https://preapp.seg-social.pt/ws/idq/registarVinculoTCORegimeGeral";
        }
        
        /// <summary>
        /// Invoke reads this attribute to build the request: the action URN is sent as the
        /// SOAPAction header, and the parameter goes out under the element name given on it.
        /// </summary>
        [SoapDocumentMethodAttribute("URN:ws-idq5:registarVinculoTCORegimeGeral", RequestNamespace="", ResponseNamespace="", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("registarVinculoTCORegimeGeralResponse")]
        public registarVinculoTCORegimeGeralResponse registarVinculoTCORegimeGeral([System.Xml.Serialization.XmlElementAttribute("registarVinculoTCORegimeGeral")] registarVinculoTCORegimeGeral registarVinculoTCORegimeGeral1)
        {
            object[] results = this.Invoke("registarVinculoTCORegimeGeral", new object[] {
                        registarVinculoTCORegimeGeral1});
            // Invoke returns the deserialized reply values in order, and this operation has only
            // one, so index 0 is the response object. A SOAP fault does not reach this line;
            // Invoke throws it as a SoapException.
            return ((registarVinculoTCORegimeGeralResponse)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:registarVinculoTCORegimeGeral_IN.ws", IsNullable=false)]
    public partial class QualificacaoGenericaRegistoVinculoPTVO {
        
        public int codigoEstabelecimento;
        
        public System.DateTime dataInicioQlf;
        
        /// <summary>
        /// Nullable so that the end date can be left out; RegistarTCO fills it only when it is
        /// given a non-blank end date string.
        /// </summary>
        public Nullable<System.DateTime> dataFimQlf;
        
        public string modalidadeContrato;
        
        public long nissPS;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:registarVinculoTCORegimeGeral_IN.ws", IsNullable=false)]
    public partial class EstadoPTVO {
        
        public string codigoEstado;
        
        public System.DateTime dataEstado;
        
        public string mensagemEstado;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:registarVinculoTCORegimeGeral_OUT.ws", IsNullable=false)]
    public partial class ResultRegistoVinculoPTVO {
        
        /// <summary>
        /// RegistarTCO copies this into resultCodigo, and descritivo into resultDescritivo.
        /// </summary>
        public int codigoResultado;
        
        public string descritivo;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:registarVinculoTCORegimeGeral_IN.ws", IsNullable=false)]
    public partial class registarVinculoTCORegimeGeral {
        
        public QualificacaoGenericaRegistoVinculoPTVO QualificacaoGenericaRegistoVinculoPTVO_1;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:registarVinculoTCORegimeGeral_OUT.ws", IsNullable=false)]
    public partial class registarVinculoTCORegimeGeralResponse {
        
        public ResultRegistoVinculoPTVO result;
    }
}
