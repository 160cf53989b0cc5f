/*
 * A SOAP client proxy with two operations used as a pair.
 * getQualificacoesTrabalhadoresVinculadosEE sends a search made of an optional date range and
 * nissPS, and its reply carries only a chave string. getDados sends a chave and gets back a
 * ResultPTVO with an EstadoPTVO status and the records, either as raw bytes in ficheiroDados or as
 * an array of TrabalhadorQualificacaoVinculoEEPTVO, each with nested establishment and rate-period
 * arrays. All message classes are public-field types mapped by XmlSerializer under _IN or _OUT
 * namespaces.
 */
namespace SegSocWebS.SS_getQualificacoesTrab
{
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using Microsoft.Web.Services3;
    
    
    public partial class WsIdqQualificacoesTrabalhadoresVinculadosEE_Request : Microsoft.Web.Services3.WebServicesClientProtocol
    {
        public WsIdqQualificacoesTrabalhadoresVinculadosEE_Request()
        {
            // Only a default; PedidoQualifTrab and getDadosPedidoQualifTrab in cSegSocial
            // overwrite Url before each call.
            this.Url = "https://preapp.seg-social.pt/ws/idq/WsIdqQualificacoesTrabalhadoresVinculadosEE_Request";
        }
        
        /// <summary>
        /// The search operation answers with just a key, in
        /// getQualificacoesTrabalhadoresVinculadosEEResponse.chave; the records themselves are
        /// fetched afterwards with getDados.
        /// </summary>
        [SoapDocumentMethodAttribute("URN:ws-idq5:getQualificacoesTrabalhadoresVinculadosEE", RequestNamespace="", ResponseNamespace="", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("getQualificacoesTrabalhadoresVinculadosEEResponse")]
        public getQualificacoesTrabalhadoresVinculadosEEResponse getQualificacoesTrabalhadoresVinculadosEE([System.Xml.Serialization.XmlElementAttribute("getQualificacoesTrabalhadoresVinculadosEE")] getQualificacoesTrabalhadoresVinculadosEE getQualificacoesTrabalhadoresVinculadosEE1)
        {
            object[] results = this.Invoke("getQualificacoesTrabalhadoresVinculadosEE", new object[] {
                        getQualificacoesTrabalhadoresVinculadosEE1});
            // The single reply value is at index 0. Faults and transport errors are thrown from
            // Invoke and never reach this cast.
            return ((getQualificacoesTrabalhadoresVinculadosEEResponse)(results[0]));
        }
        
        /// <summary>
        /// Uses the same endpoint as the search but its own SOAPAction; the request holds only the
        /// chave string.
        /// </summary>
        [SoapDocumentMethodAttribute("URN:ws-idq5:getDados", RequestNamespace="", ResponseNamespace="", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("getDadosResponse")]
        public getDadosResponse getDados([System.Xml.Serialization.XmlElementAttribute("getDados")] getDados getDados1)
        {
            object[] results = this.Invoke("getDados", new object[] {
                        getDados1});
            // As with the search, Invoke throws on a SOAP fault, so this cast only sees a
            // deserialized reply.
            return ((getDadosResponse)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_IN.ws", IsNullable=false)]
    public partial class TrabalhadorVinculoEEPesquisaSimplesPTVO {
        
        /// <summary>
        /// All three search fields are nullable, so each criterion can be left unset;
        /// PedidoQualifTrab fills only those it is given.
        /// </summary>
        public Nullable<System.DateTime> dataFimPesquisa;
        
        public Nullable<System.DateTime> dataInicioPesquisa;
        
        /// <summary>
        /// Nullable here, while the result types carry nissPS as a plain long.
        /// </summary>
        public Nullable<long> nissPS;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_IN.ws", IsNullable=false)]
    public partial class PeriodoTaxaQlfPTVO {
        
        public System.DateTime dataFim;
        
        public System.DateTime dataInicio;
        
        /// <summary>
        /// getDadosPedidoQualifTrab passes this value through MainMod.drdouble into
        /// SegSocPeriodoTaxa.TaxaTotal.
        /// </summary>
        public double taxaTotal;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_IN.ws", IsNullable=false)]
    public partial class EstabelecimentosTrabalhadorMoradaPTVO {
        
        public int codigoEstabelecimento;
        
        public System.DateTime dataFim;
        
        public System.DateTime dataInicio;
        
        public string designacaoDistrito;
        
        public string designacaoPais;
        
        public string moradaEstabelecimento;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_IN.ws", IsNullable=false)]
    public partial class TrabalhadorQualificacaoVinculoEEPTVO {
        
        /// <summary>
        /// These DateTime fields are not nullable, so an element absent from the reply leaves the
        /// field at its default, DateTime.MinValue.
        /// </summary>
        public System.DateTime dataEntradaRegistoEE;
        
        public System.DateTime dataFimQlf;
        
        public System.DateTime dataInicioQlf;
        
        public System.DateTime dataNascimentoTrabalhador;
        
        public int nissEE;
        
        public long nissPS;
        
        public string nomePS;
        
        public string tipoQlf;
        
        /// <summary>
        /// An absent element leaves either array null; getDadosPedidoQualifTrab reads both with
        /// .Length and so expects them to be present, even if empty.
        /// </summary>
        public EstabelecimentosTrabalhadorMoradaPTVO[] estabelecimentosTrabalhador;
        
        public PeriodoTaxaQlfPTVO[] periodosTaxa;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getDados_IN.ws", IsNullable=false)]
    public partial class getDados {
        
        /// <summary>
        /// getDadosPedidoQualifTrab fills this from its chavePedido argument.
        /// </summary>
        public string chave;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_IN.ws", IsNullable=false)]
    public partial class EstadoPTVO {
        
        /// <summary>
        /// codigoEstado is text; getDadosPedidoQualifTrab turns it into an int with MainMod.drint
        /// for estadoCodigo.
        /// </summary>
        public string codigoEstado;
        
        public System.DateTime dataEstado;
        
        public string mensagemEstado;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_OUT.ws", IsNullable=false)]
    public partial class ResultPTVO {
        
        /// <summary>
        /// getDadosPedidoQualifTrab reads estado first, before looking at either form of the
        /// records.
        /// </summary>
        public EstadoPTVO estado;
        
        /// <summary>
        /// When not null, getDadosPedidoQualifTrab writes these bytes to a temporary file and
        /// parses them with ProcessaResultFicheiro; in that case trabalhadoresQualificacoes is not
        /// read.
        /// </summary>
        public byte[] ficheiroDados;
        
        public TrabalhadorQualificacaoVinculoEEPTVO[] trabalhadoresQualificacoes;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_OUT.ws", IsNullable=false)]
    public partial class trabalhadoresQualificacoes {
        
        /// <summary>
        /// Holds the same fields as TrabalhadorQualificacaoVinculoEEPTVO, but under the _OUT
        /// namespace. Its element and child names match the ones ProcessaResultFicheiro looks up by
        /// XPath in the ficheiroDados file.
        /// </summary>
        public System.DateTime dataEntradaRegistoEE;
        
        public System.DateTime dataFimQlf;
        
        public System.DateTime dataInicioQlf;
        
        public System.DateTime dataNascimentoTrabalhador;
        
        public int nissEE;
        
        public long nissPS;
        
        public string nomePS;
        
        public string tipoQlf;
        
        /// <summary>
        /// The nested types are likewise the _OUT twins of EstabelecimentosTrabalhadorMoradaPTVO
        /// and PeriodoTaxaQlfPTVO, with identical fields.
        /// </summary>
        public estabelecimentosTrabalhador[] estabelecimentosTrabalhador;
        
        public periodosTaxa[] periodosTaxa;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_OUT.ws", IsNullable=false)]
    public partial class estabelecimentosTrabalhador {
        
        public int codigoEstabelecimento;
        
        public System.DateTime dataFim;
        
        public System.DateTime dataInicio;
        
        public string designacaoDistrito;
        
        public string designacaoPais;
        
        public string moradaEstabelecimento;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_OUT.ws", IsNullable=false)]
    public partial class periodosTaxa {
        
        public System.DateTime dataFim;
        
        public System.DateTime dataInicio;
        
        public double taxaTotal;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getDados_OUT.ws", IsNullable=false)]
    public partial class getDadosResponse {
        
        /// <summary>
        /// The whole getDados reply sits under this one result element.
        /// </summary>
        public ResultPTVO result;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_OUT.ws", IsNullable=false)]
    public partial class getQualificacoesTrabalhadoresVinculadosEEResponse {
        
        /// <summary>
        /// The only content of the search reply; the caller passes it on as getDados.chave to fetch
        /// the data.
        /// </summary>
        public string chave;
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="URN:getQualificacoesTrabalhadoresVinculadosEE_IN.ws", IsNullable=false)]
    public partial class getQualificacoesTrabalhadoresVinculadosEE {
        
        public TrabalhadorVinculoEEPesquisaSimplesPTVO TrabalhadorVinculoEEPesquisaSimplesPTVO_1;
    }
}
