/*
 * Declares a late-bound COM interface that looks up a request's status, returning the status and
 * errors through ref strings and success as a boolean.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVel
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    [Guid("90C90D4D-0E9A-483B-8022-ED1A17C5F6DD")]
    public interface IcYetSpace
    {
        [DispId(1)]
        bool getTransactionStatus(string endpoint, string username, string password, string requestid, ref string requeststatus, ref string errors);

        [DispId(2)]
        string ListaStatus();
    }
}
