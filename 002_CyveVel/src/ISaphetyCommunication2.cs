/*
 * Declares a late-bound COM interface with two status lookups and a status-listing call; each
 * lookup reports success as a boolean and returns its results and errors through ref strings.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVel
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    [Guid("1B4ECAD5-9B7A-4119-A454-57304190F6B7")]
    public interface ISaphetyCommunication2
    {
        /// <summary>
        /// The documentid this call writes back can be passed as the input of the document lookup
        /// at DispId 2.
        /// </summary>
        [DispId(1)]
        bool getRequestStatus(string endpoint, string username, string password, string requestid, ref string requeststatus, ref string documentid, ref string errors);

        [DispId(2)]
        bool getDocumentStatus(string endpoint, string username, string password, string documentid, ref string documentstatus, ref string errors);

        [DispId(3)]
        String ListaStatus();
    }
}
