/*
 * Two COM-visible, late-bound interfaces: one lets COM clients set a request timeout and make
 * three Social Security calls (a workers' qualification request, fetching that request's data by
 * key, and registering a contract), and one describes a contract-registration result with success
 * flag, result code and error fields.
 */
using System;
using SegSocWebS.SS_getQualificacoesTrab;
using SegSocWebS.SS_RegistarTCO;
using Microsoft.Web.Services3;
using System.Security.Permissions;

using System.Runtime.InteropServices;

namespace SegSocWebS
{
    using GuidAttribute = global::System.Runtime.InteropServices.GuidAttribute;

    /// <summary>
    /// COM clients locate this interface by its GUID, so changing it breaks clients already
    /// registered against it.
    /// </summary>
    [Guid("94C040BA-6F2B-4DF4-9354-A066D84E5160")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType( ComInterfaceType.InterfaceIsIDispatch )]
    public interface icSegSocial
    {
        /// <summary>
        /// IDispatch callers invoke members by these DispIds, so renumbering them breaks existing
        /// late-bound calls.
        /// </summary>
        [DispId(1)]
        int getRequestTimeout();

        [DispId(2)]
        void setRequestTimeout(int v);

        [DispId(3)]
        SegSocPedidoQualifTrabReturn PedidoQualifTrab(bool testes, String nissEmpresa, String pwdEmpresa, String dataIni, String dataFim, String nissEmpregado);

        [DispId(4)]
        SegSocPedidoQualifTrabReturnDados getDadosPedidoQualifTrab(bool testes, String nissEmpresa, String pwdEmpresa, String chavePedido);

        [DispId(5)]
        SegSocResultRegistoTCO RegistarTCO(bool testes, String nissEmpresa, String pwdEmpresa, Int32 codEstabelecimento, String nissEmpregado, String modalidadeContrato, String dataIniContrato, String dataFimContrato);
    }

    [Guid("F2A899B7-4336-40CA-ADC3-CE0018BA0316")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iSetSocResultRegistoTCO
    {
        /// <summary>
        /// DispId 0 makes ok the default member, returned when a client reads the object itself as
        /// a value.
        /// </summary>
        [DispId(0)]
        bool ok {
            get;
            set;
        }

        [DispId(2)]
        int resultCodigo {
            get;
            set;
        }

        [DispId(3)]
        string resultDescritivo {
            get;
            set;
        }

        [DispId(4)]
        string ErrorCode {
            get;
            set;
        }

        [DispId(5)]
        string ErrorDesc {
            get;
            set;
        }

        [DispId(6)]
        string ErrorDetail {
            get;
            set;
        }

    }

}
