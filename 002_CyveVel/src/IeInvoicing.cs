/*
 * Declares the late-bound COM interface for processing invoices, debit notes and credit notes. Its
 * fifteen methods form five groups of three, and every method returns a string. Each method starts
 * with the same eleven arguments: database server, name, user and password, PDF file name, tipo,
 * numero, ano, XML file name, a sendWS flag and an endpoint address. The groups differ only in the
 * credential arguments that follow.
 */
using System;
using System.Runtime.InteropServices;

namespace CyveVel
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    [Guid("CA655D6F-25DB-4F6A-8C76-8069FDA4C0BC")]
    public interface IeInvoicing
    {
        /// <summary>
        /// DispIds 1 to 3 follow the shared arguments with an auth token and an entity key, then
        /// sslpwd and the assinaxml flag, for fifteen arguments in all.
        /// </summary>
        [DispId(1)]
        string Processa_Invoice_iLink(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string authToken, string entityKey, string sslpwd, Boolean assinaxml);

        /// <summary>
        /// Within each group the invoice, debit-note and credit-note methods differ only in name
        /// and DispId, so a signature change has to be repeated on all three.
        /// </summary>
        [DispId(2)]
        string Processa_DebitNote_iLink(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string authToken, string entityKey, string sslpwd, Boolean assinaxml);

        [DispId(3)]
        string Processa_CreditNote_iLink(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string authToken, string entityKey, string sslpwd, Boolean assinaxml);

        /// <summary>
        /// DispIds 4 to 6 insert a receiver string between entityKey and sslpwd, so positional
        /// late-bound callers must pass sixteen arguments.
        /// </summary>
        [DispId(4)]
        string Processa_Invoice_Saphety(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string authToken, string entityKey, string Saphety_Receiver, string sslpwd, Boolean assinaxml);

        [DispId(5)]
        string Processa_DebitNote_Saphety(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string authToken, string entityKey, string Saphety_Receiver, string sslpwd, Boolean assinaxml);

        [DispId(6)]
        string Processa_CreditNote_Saphety(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string authToken, string entityKey, string Saphety_Receiver, string sslpwd, Boolean assinaxml);

        /// <summary>
        /// DispIds 7 to 9 replace the token and key with a web-service user id and password and
        /// keep fifteen arguments.
        /// </summary>
        [DispId(7)]
        string Processa_Invoice_eSPap(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string wsuid, string wspwd, string sslpwd, Boolean assinaxml);

        [DispId(8)]
        string Processa_DebitNote_eSPap(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string wsuid, string wspwd, string sslpwd, Boolean assinaxml);

        [DispId(9)]
        string Processa_CreditNote_eSPap(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string wsuid, string wspwd, string sslpwd, Boolean assinaxml);


        /// <summary>
        /// DispIds 10 to 12 are the only group without the assinaxml flag; their fourteen arguments
        /// end at sslpwd.
        /// </summary>
        [DispId(10)]
        string Processa_Invoice_Saphety2(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string username, string password, string sslpwd);

        [DispId(11)]
        string Processa_DebitNote_Saphety2(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string username, string password, string sslpwd);

        [DispId(12)]
        string Processa_CreditNote_Saphety2(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string username, string password, string sslpwd);

        /// <summary>
        /// DispIds 13 to 15 take the same username and password as the previous group but add
        /// assinaxml back as the last argument.
        /// </summary>
        [DispId(13)]
        string Processa_Invoice_YetSpace(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string username, string password, string sslpwd, Boolean assinaxml);

        [DispId(14)]
        string Processa_DebitNote_YetSpace(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string username, string password, string sslpwd, Boolean assinaxml);

        [DispId(15)]
        string Processa_CreditNote_YetSpace(string server, string db, string uid, string pwd, string pdffilename, string tipo, string numero, string ano, string xmlfilename, Boolean sendWS, string endPointAddress, string username, string password, string sslpwd, Boolean assinaxml);
    }
}
