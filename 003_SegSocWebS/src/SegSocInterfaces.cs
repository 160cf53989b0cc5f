/*
 * COM-visible IDispatch interfaces for the objects the SegSocWebS client returns: the result of
 * starting a request, the result of reading its data, and the employee, establishment and
 * rate-period records nested inside. Each interface has a fixed Guid and numbered DispIds, which
 * late-bound COM callers use to find members. Renumbering a DispId or changing a Guid changes what
 * already-built callers reach. Nested lists are not exposed as arrays; each one is a count method
 * plus a getter by position.
 */
using System;
using System.Runtime.InteropServices;

namespace SegSocWebS
{
    /// <summary>Event source of the COM classes; the classes raise no events.</summary>
    [Guid("6B0F7D1E-3C54-4C7A-9E21-5A0D2B8C4F11")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iCSegSocial_Events
    {
    }

    /// <summary>
    /// Result of starting a request: the ok flag, the ChavePedido used later to fetch the data, and
    /// the ErrorCode, ErrorDesc and ErrorDetail texts.
    /// </summary>
    [Guid("0E3C8A52-7D1B-4F6E-A2C9-1B7E5D3F9A21")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iSegSocPedidoQualifTrabReturn
    {
        /// <summary>
        /// DispId 0 is the IDispatch default member, so a late-bound caller that reads the object
        /// itself gets ok.
        /// </summary>
        [DispId(0)]
        bool ok { get; set; }

        [DispId(1)]
        string ChavePedido { get; set; }

        [DispId(2)]
        string ErrorCode { get; set; }

        [DispId(3)]
        string ErrorDesc { get; set; }

        [DispId(4)]
        string ErrorDetail { get; set; }
    }

    /// <summary>
    /// Result of reading a request's data: a status triple (estadoCodigo, estadoData, estadoMsg),
    /// the same error triple, and the employee list.
    /// </summary>
    [Guid("A4D2E6B8-95C3-4B1F-8E7A-2C6F0D9B3E31")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iSegSocPedidoQualifTrabReturnDados
    {
        [DispId(0)]
        bool ok { get; set; }

        [DispId(1)]
        int estadoCodigo { get; set; }

        /// <summary>
        /// The status date is carried as text, not as a date type.
        /// </summary>
        [DispId(2)]
        string estadoData { get; set; }

        [DispId(3)]
        string estadoMsg { get; set; }

        [DispId(4)]
        string ErrorCode { get; set; }

        [DispId(5)]
        string ErrorDesc { get; set; }

        [DispId(6)]
        string ErrorDetail { get; set; }

        /// <summary>
        /// getEmpregado takes positions 0 through getCountEmpregados()-1. It returns the concrete
        /// SegSocEmpregado class, not this interface.
        /// </summary>
        [DispId(7)]
        int getCountEmpregados();

        [DispId(8)]
        SegSocEmpregado getEmpregado(int pos);
    }

    /// <summary>
    /// DispIds here start at 1, so this interface has no default member.
    /// </summary>
    [Guid("C7B1F3A9-2E64-4D8C-B5A0-3D9E7F1C6A41")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iSegSocEmpregado
    {
        [DispId(1)]
        string DataRegistoEE { get; set; }

        [DispId(2)]
        string DataIniContrato { get; set; }

        [DispId(3)]
        string DataFimContrato { get; set; }

        [DispId(4)]
        string DataNasce { get; set; }

        [DispId(5)]
        string NissEmpregado { get; set; }

        [DispId(6)]
        string NissEE { get; set; }

        [DispId(7)]
        string NomeEmpregado { get; set; }

        [DispId(8)]
        string TipoQLF { get; set; }

        /// <summary>
        /// Two independent lists hang off each employee: establishments and rate periods. Each has
        /// its own count and positional getter.
        /// </summary>
        [DispId(9)]
        int getCountEstabelecimentos();

        [DispId(10)]
        SegSocEstabelecimento getEstabelecimento(int pos);

        [DispId(11)]
        int getCountPeriodosTaxa();

        [DispId(12)]
        SegSocPeriodoTaxa getPeriodoTaxa(int pos);
    }

    /// <summary>
    /// An establishment record: a code, an address, district and country descriptions, and a
    /// DataIni..DataFim period held as text.
    /// </summary>
    [Guid("E19A5C3D-6B2F-4A7E-9C81-4E0B8D2F7A51")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iSegSocEstabelecimento
    {
        [DispId(1)]
        string Codigo { get; set; }

        [DispId(2)]
        string DataIni { get; set; }

        [DispId(3)]
        string DataFim { get; set; }

        [DispId(4)]
        string DistritoDesc { get; set; }

        [DispId(5)]
        string PaisDesc { get; set; }

        [DispId(6)]
        string EstabMorada { get; set; }
    }

    [Guid("2F8D4B6A-1C3E-4E9B-A7D2-5F1C9E3B8A61")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface iSegSocPeriodoTaxa
    {
        [DispId(1)]
        string DataIni { get; set; }

        [DispId(2)]
        string DataFim { get; set; }

        /// <summary>
        /// TaxaTotal is the only numeric field among these record interfaces.
        /// </summary>
        [DispId(3)]
        double TaxaTotal { get; set; }
    }
}
