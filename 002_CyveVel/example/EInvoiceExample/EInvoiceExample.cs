/*
 * Calls the five clients in turn against one base URL and prints each return value with the ref
 * values it filled. An id returned by a send is passed to that client's status calls. The Saphety
 * part lists the queue after sending, then reads each queued message and marks it processed.
 */
using System;
using CyveVel;

// EInvoiceExample <baseUrl> <user> <password> <xmlFile> [documentType [sellerTaxId]]
// Sends xmlFile through each e-invoicing client, to <baseUrl>/espap, /saphety, /saphety2,
// /yetspace and /ilink, and asks each service for the status of what it got. On Saphety the
// document goes to the sender itself (receiver = user), which then reads it from its queue.
// documentType: INVOICE (default), CREDIT_NOTE or DEBIT_NOTE; sellerTaxId: e.g. PT123456789.
static class EInvoiceExample
{
    /// <summary>
    /// Returns argument i, or d when fewer arguments were given.
    /// </summary>
    static string Arg(string[] a, int i, string d) { return i < a.Length ? a[i] : d; }

    static void Main(string[] a)
    {
        // The trailing slash is trimmed so that appending "/espap" and the others does not give a
        // double slash.
        string url = a[0].TrimEnd('/'), user = a[1], pwd = a[2], file = a[3];
        string docType = Arg(a, 4, "INVOICE"), seller = Arg(a, 5, ""), id = "", err = "", number = "", status = "", docId = "";

        string text = new cESPAP().ProcessDocumentCountry(url + "/espap", user, pwd, "PT", docType, file, ref id);
        Console.WriteLine("eSPap ProcessDocumentCountry: \"{0}\" messageId={1}", text, id);

        cSaphetyCommunication s = new cSaphetyCommunication();
        int r = s.ReceiveMessage(url + "/saphety", user, pwd, user, file);
        // The description array is indexed from 1, as the loop below shows, so [1, 0] is the first
        // message's id.
        Console.WriteLine("Saphety ReceiveMessage: {0} messageId={1}{2}", r, s.MessagesIdsCount() > 0 ? s.MessagesIdsDescriptionA2()[1, 0] : "", Errors(s));
        r = s.ListQueuedMessageIds(url + "/saphety", user, pwd);
        Console.WriteLine("Saphety ListQueuedMessageIds: {0}{1}", r, Errors(s));
        string[,] queued = s.MessagesIdsDescriptionA2();
        for (int i = 1; i <= s.MessagesIdsCount(); i++)
        {
            string data = "", code = "", description = "";
            // Columns 0 and 2 of each row are passed as they stand to both per-message calls.
            r = s.GetMessageData(url + "/saphety", user, pwd, queued[i, 0], queued[i, 2], ref docId, ref data, ref code, ref description);
            Console.WriteLine("  GetMessageData {0}: {1} docID={2} msgCode={3} msgDescription={4} ({5} chars)", queued[i, 0], r, docId, code, description, data.Length);
            Console.WriteLine("  ChangeQueuedToProcessed: {0}", s.ChangeQueuedToProcessed(url + "/saphety", user, pwd, queued[i, 0], queued[i, 2]));
        }
        Console.WriteLine("Saphety ListaDocumentStatus: {0}", s.ListaDocumentStatus());

        cSaphetyCommunication2 s2 = new cSaphetyCommunication2();
        // Reset so that the values eSPap wrote are not shown as Saphety2's.
        id = ""; err = "";
        // The country is the first two letters of the seller's tax id, e.g. "PT123456789" gives
        // "PT"; a shorter id gives "".
        bool ok = s2.processDocument(url + "/saphety2", user, pwd, file, docType, seller, seller.Length >= 2 ? seller.Substring(0, 2) : "", ref id, ref err);
        Console.WriteLine("Saphety2 processDocument: {0} documentId={1} errorCode={2}", ok, id, err);
        ok = s2.getRequestStatus(url + "/saphety2", user, pwd, id, ref status, ref docId, ref err);
        Console.WriteLine("  getRequestStatus: {0} status={1} documentid={2} errors={3}", ok, status, docId, err);
        ok = s2.getDocumentStatus(url + "/saphety2", user, pwd, id, ref status, ref err);
        Console.WriteLine("  getDocumentStatus: {0} status={1} errors={2}", ok, status, err);
        Console.WriteLine("Saphety2 ListaStatus: {0}", s2.ListaStatus());

        cYetSpace y = new cYetSpace();
        id = ""; err = "";
        ok = y.PostDocument(url + "/yetspace", user, pwd, file, ref id, ref err, ref number);
        Console.WriteLine("YetSpace PostDocument: {0} documentId={1} documentNumber={2} errorCode={3}", ok, id, number, err);
        ok = y.getTransactionStatus(url + "/yetspace", user, pwd, id, ref status, ref err);
        Console.WriteLine("  getTransactionStatus: {0} status={1} errors={2}", ok, status, err);
        Console.WriteLine("YetSpace ListaStatus: {0}", y.ListaStatus());

        ILink_Documento l = cILink.SendDocument(url + "/ilink", user, pwd, file);
        // A reply without errors gives an empty array, so Join prints nothing.
        Console.WriteLine("iLink: success={0} id={1} number={2} status={3} errors={4}", l.success, l.response.id, l.response.number, l.response.status, string.Join("; ", l.response.errors ?? new string[0]));
    }

    // ErrorA1 from 1 to ErrorCount, as eInvoicing reads it.
    static string Errors(cSaphetyCommunication s)
    {
        string t = "";
        // Joins the texts with "<@>" and puts " errors=" before the first one; no errors gives "".
        for (int i = 1; i <= s.ErrorCount(); i++) { t += (i > 1 ? "<@>" : " errors=") + s.ErrorA1()[i]; }
        return t;
    }
}
