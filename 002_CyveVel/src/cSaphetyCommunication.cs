/*
 * Maps each Saphety service call onto the numeric codes its callers test, and keeps the call's
 * errors and message ids in arrays that start at index 1. Every public call ends in SetResults,
 * either directly or through Fail, so ErrorA1 and MessagesIdsDescriptionA2 only ever describe the
 * latest call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace CyveVel
{
    /// <summary>
    /// Client of the Saphety e-invoicing service (see EInvoiceHttp for the wire format): sends
    /// documents and reads the messages queued for the caller. ID and Password are the
    /// service's authentication token and entity key. ErrorA1 and MessagesIdsDescriptionA2 hold
    /// the last call's results from index 1, as their callers read them (Processa_*_Saphety):
    /// ErrorA1()[1..ErrorCount()], and rows 1..MessagesIdsCount() of (MessageId, Receiver,
    /// Sender); index 0 is empty.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("79055001-151A-4D8B-8F6C-DF2A2E65D62A")]
    [ComVisible(true)]
    public class cSaphetyCommunication : ISaphetyCommunication
    {
        /// <summary>
        /// One empty slot, so ErrorCount is 0 before any call.
        /// </summary>
        private string[] errorA1 = new string[] { "" };
        /// <summary>
        /// One row of nulls, so MessagesIdsCount is 0 before any call.
        /// </summary>
        private string[,] messagesA2 = new string[1, 3];

        private void SetResults(IList<string> errors, IList<ListQueuedMessageIds_MessageId> messages)
        {
            // Two errors give a length of 3: slot 0 is "" and slots 1 and 2 hold the errors, so
            // ErrorCount returns 2.
            errorA1 = new string[errors.Count + 1];
            errorA1[0] = "";
            errors.CopyTo(errorA1, 1);
            // Row 0 keeps the nulls of a new array; message i goes into row i + 1.
            messagesA2 = new string[messages.Count + 1, 3];
            for (int i = 0; i < messages.Count; i++)
            {
                messagesA2[i + 1, 0] = messages[i].MessageId;
                messagesA2[i + 1, 1] = messages[i].Receiver;
                messagesA2[i + 1, 2] = messages[i].Sender;
            }
        }

        private int Fail(IList<string> errors, int code)
        {
            // Clears the message rows and hands back the code, so a caller can return Fail(...) in
            // one step.
            SetResults(errors, new ListQueuedMessageIds_MessageId[0]);
            return code;
        }

        /// <summary>
        /// Returns 1 when the service accepted the document, as eInvoicing reads it, with the
        /// message id it issued in row 1 of MessagesIdsDescriptionA2; 221 when it refused the
        /// credentials, 232 otherwise, with its errors in ErrorA1.
        /// </summary>
        public int ReceiveMessage(string address, string ID, string Password, string Receiver, string FilenameXML)
        {
            try
            {
                HttpStatusCode status;
                ILink_Documento r = EInvoiceHttp.Call(EInvoiceHttp.Url(address, "ReceiveMessage", "receiver", Receiver), ID, Password, FilenameXML, out status);
                if (!r.success)
                {
                    // A 401 reply gives 221; any other refusal gives 232.
                    return Fail(EInvoiceHttp.ErrorList(r, status), status == HttpStatusCode.Unauthorized ? 221 : 232);
                }
                ListQueuedMessageIds_MessageId m = new ListQueuedMessageIds_MessageId();
                // A success reply with no response throws here; the catch turns that into 232.
                m.MessageId = r.response.id;
                m.Receiver = Receiver;
                // The sender recorded is the caller's ID.
                m.Sender = ID;
                SetResults(new string[0], new ListQueuedMessageIds_MessageId[] { m });
                return 1;
            }
            catch (Exception ex)
            {
                return Fail(new string[] { ex.Message }, 232);
            }
        }

        public int ListQueuedMessageIds(string address, string ID, string Password)
        {
            try
            {
                HttpStatusCode status;
                // Uses Send rather than Call, so the raw reply can be read in two shapes: as an
                // error reply or as a message list.
                string json = EInvoiceHttp.Send(EInvoiceHttp.Url(address, "ListQueuedMessageIds"), ID, Password, null, null, out status);
                if (status != HttpStatusCode.OK)
                {
                    // On any status other than 200 the reply is read only for its errors, and the
                    // method returns 100.
                    return Fail(EInvoiceHttp.ErrorList(EInvoiceHttp.Read<ILink_Documento>(json), status), 100);
                }
                ListQueuedMessageIds_ResultData r = EInvoiceHttp.Read<ListQueuedMessageIds_ResultData>(json);
                if (r.MessageIds == null)
                {
                    return Fail(new string[] { "The reply carries no list of messages." }, 100);
                }
                SetResults(new string[0], r.MessageIds);
                // The number of messages queued, listed in rows 1..count.
                return r.MessageIds.Count;
            }
            catch (Exception ex)
            {
                return Fail(new string[] { ex.Message }, 100);
            }
        }

        /// <summary>
        /// Returns 0 with the document's id, data and status code and text, 1 when the message
        /// holds no document, 100 on a failure (errors in ErrorA1).
        /// </summary>
        public int GetMessageData(string address, string ID, string Password, string MessageID, string Sender, ref string docID, ref string docData, ref string msgCode, ref string msgDescription)
        {
            try
            {
                HttpStatusCode status;
                ILink_Documento r = EInvoiceHttp.Call(EInvoiceHttp.Url(address, "GetMessageData", "messageId", MessageID, "sender", Sender), ID, Password, null, out status);
                if (!r.success)
                {
                    return Fail(EInvoiceHttp.ErrorList(r, status), 100);
                }
                SetResults(new string[0], new ListQueuedMessageIds_MessageId[0]);
                docID = r.response.id;
                docData = r.response.document;
                msgCode = r.response.status;
                msgDescription = r.response.description;
                // The other ref values are still set when the message holds no document.
                return docData == null ? 1 : 0;
            }
            catch (Exception ex)
            {
                return Fail(new string[] { ex.Message }, 100);
            }
        }

        public int ChangeQueuedToProcessed(string address, string ID, string Password, string MessageID, string Sender)
        {
            try
            {
                HttpStatusCode status;
                // Success returns 0 here, whereas ReceiveMessage returns 1 on success.
                ILink_Documento r = EInvoiceHttp.Call(EInvoiceHttp.Url(address, "ChangeQueuedToProcessed", "messageId", MessageID, "sender", Sender), ID, Password, "", out status);
                if (!r.success)
                {
                    return Fail(EInvoiceHttp.ErrorList(r, status), status == HttpStatusCode.Unauthorized ? 221 : 232);
                }
                SetResults(new string[0], new ListQueuedMessageIds_MessageId[0]);
                return 0;
            }
            catch (Exception ex)
            {
                return Fail(new string[] { ex.Message }, 232);
            }
        }

        public string[] ErrorA1()
        {
            // Returns the array itself; a caller's changes to it remain until the next call
            // replaces it.
            return errorA1;
        }

        public string[,] MessagesIdsDescriptionA2()
        {
            return messagesA2;
        }

        public int ErrorCount()
        {
            return errorA1.Length - 1;
        }

        public int MessagesIdsCount()
        {
            // Row count minus the empty row 0.
            return messagesA2.GetLength(0) - 1;
        }

        public string ListaDocumentStatus()
        {
            StringBuilder Str = new StringBuilder();
            // Pairs of service status and its Portuguese label, written as "code:label;"; for
            // example "Pending:Pendente;".
            Str.Append("Pending:Pendente;");
            Str.Append("Processed:Processado;");
            Str.Append("Validated:Validado;");
            Str.Append("OutOfValidity:Fora de validade;");
            Str.Append("Rejected:Rejeitado;");
            return Str.ToString();
        }
    }
}
