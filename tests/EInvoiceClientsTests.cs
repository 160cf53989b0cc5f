using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CyveVel;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>Starts the EInvoiceServer stand-in on a free loopback port with two users.</summary>
    public class EInvoiceServerFixture : IDisposable
    {
        public EInvoiceServer.Server Server;
        public string Url;

        public EInvoiceServerFixture()
        {
            Server = EInvoiceServer.Server.Start(0, new Dictionary<string, string> { { "demo", "segredo" }, { "other", "chave2" } });
            Url = "http://127.0.0.1:" + Server.Port;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class EInvoiceClientsTests : IClassFixture<EInvoiceServerFixture>
    {
        static readonly string Valid = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "einvoice-valid.xml");
        static readonly string Errors = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "einvoice-errors.xml");
        const string NoTaxId = "The supplier has no tax id.";
        const string LinesTotal = "The lines add up to 90.00, not to the LineExtensionAmount 100.00.";
        const string TaxTotal = "The TaxExclusiveAmount 100.00 plus the tax 23.00 is not the TaxInclusiveAmount 120.00.";
        readonly string url;

        public EInvoiceClientsTests(EInvoiceServerFixture fixture)
        {
            url = fixture.Url;
        }

        [Fact]
        public void ESPAP_AcceptsAValidDocument()
        {
            string id = "";
            Assert.Equal("", new cESPAP().ProcessDocumentCountry(url + "/espap", "demo", "segredo", "PT", "INVOICE", Valid, ref id));
            Assert.StartsWith("espap-", id);
            // The document type must match the document.
            Assert.Equal("The document is a Invoice, not a CREDIT_NOTE.", new cESPAP().ProcessDocumentCountry(url + "/espap", "demo", "segredo", "PT", "CREDIT_NOTE", Valid, ref id));
        }

        [Fact]
        public void Saphety_SendsToTheReceiverWhoReadsItFromItsQueue()
        {
            cSaphetyCommunication s = new cSaphetyCommunication();
            Assert.Equal(1, s.ReceiveMessage(url + "/saphety", "demo", "segredo", "other", Valid));
            Assert.Equal(0, s.ErrorCount());
            string id = s.MessagesIdsDescriptionA2()[1, 0];
            Assert.StartsWith("saphety-", id);

            cSaphetyCommunication r = new cSaphetyCommunication();
            Assert.Equal(1, r.ListQueuedMessageIds(url + "/saphety", "other", "chave2"));
            Assert.Equal(new[] { id, "other", "demo" }, new[] { r.MessagesIdsDescriptionA2()[1, 0], r.MessagesIdsDescriptionA2()[1, 1], r.MessagesIdsDescriptionA2()[1, 2] });
            string docID = "", docData = "", msgCode = "", msgDescription = "";
            Assert.Equal(0, r.GetMessageData(url + "/saphety", "other", "chave2", id, "demo", ref docID, ref docData, ref msgCode, ref msgDescription));
            Assert.Equal(id, docID);
            Assert.Equal("Validated", msgCode);
            Assert.Equal(File.ReadAllText(Valid), docData);
            Assert.Equal(0, r.ChangeQueuedToProcessed(url + "/saphety", "other", "chave2", id, "demo"));
            Assert.Equal(0, r.ListQueuedMessageIds(url + "/saphety", "other", "chave2"));
            // Only the receiver reads the message.
            Assert.Equal(100, s.GetMessageData(url + "/saphety", "demo", "segredo", id, "demo", ref docID, ref docData, ref msgCode, ref msgDescription));
            Assert.Equal(new[] { "", "No document " + id + "." }, s.ErrorA1());
        }

        [Fact]
        public void Saphety2_AcceptsAValidDocumentAndReportsItsStatus()
        {
            cSaphetyCommunication2 s = new cSaphetyCommunication2();
            string id = "", error = "", status = "", docId = "";
            Assert.True(s.processDocument(url + "/saphety2", "demo", "segredo", Valid, "INVOICE", "PT123456789", "PT", ref id, ref error));
            Assert.Equal("", error);
            Assert.True(s.getRequestStatus(url + "/saphety2", "demo", "segredo", id, ref status, ref docId, ref error));
            Assert.Equal(new[] { "Accepted", id, "" }, new[] { status, docId, error });
            Assert.True(s.getDocumentStatus(url + "/saphety2", "demo", "segredo", id, ref status, ref error));
            Assert.Equal("Accepted", status);
            // Another seller than the document's is refused.
            Assert.False(s.processDocument(url + "/saphety2", "demo", "segredo", Valid, "INVOICE", "PT999999990", "PT", ref id, ref error));
            Assert.Equal("The seller PT999999990 is not the document's supplier PT123456789.", error);
        }

        [Fact]
        public void YetSpace_AcceptsAValidDocumentWithItsNumberAndReportsItsStatus()
        {
            cYetSpace y = new cYetSpace();
            string id = "", error = "", number = "", status = "";
            Assert.True(y.PostDocument(url + "/yetspace", "demo", "segredo", Valid, ref id, ref error, ref number));
            Assert.StartsWith("yetspace-", id);
            Assert.Equal("FT A/12", number);
            Assert.True(y.getTransactionStatus(url + "/yetspace", "demo", "segredo", id, ref status, ref error));
            Assert.Equal("Accepted", status);
            // Another user's document is not found.
            Assert.False(y.getTransactionStatus(url + "/yetspace", "other", "chave2", id, ref status, ref error));
            Assert.Equal("No document " + id + ".", error);
        }

        [Fact]
        public void ILink_AcceptsAValidDocument()
        {
            ILink_Documento r = cILink.SendDocument(url + "/ilink", "demo", "segredo", Valid);
            Assert.True(r.success);
            Assert.StartsWith("ilink-", r.response.id);
            Assert.Equal("FT A/12", r.response.number);
            Assert.Equal("Accepted", r.response.status);
        }

        [Fact]
        public void DocumentWithErrors_ComesBackWithTheServiceErrors()
        {
            string[] expected = { NoTaxId, LinesTotal, TaxTotal };
            string joined = string.Join("; ", expected), id = "", error = "", number = "", status = "", docId = "";
            Assert.Equal(joined, new cESPAP().ProcessDocumentCountry(url + "/espap", "demo", "segredo", "PT", "INVOICE", Errors, ref id));

            // Read as eInvoicing reads them: ErrorA1()[1] to ErrorA1()[ErrorCount()].
            cSaphetyCommunication s = new cSaphetyCommunication();
            Assert.Equal(232, s.ReceiveMessage(url + "/saphety", "demo", "segredo", "other", Errors));
            Assert.Equal(3, s.ErrorCount());
            Assert.Equal(expected, new[] { s.ErrorA1()[1], s.ErrorA1()[2], s.ErrorA1()[3] });
            Assert.Equal(0, s.MessagesIdsCount());

            cSaphetyCommunication2 s2 = new cSaphetyCommunication2();
            Assert.False(s2.processDocument(url + "/saphety2", "demo", "segredo", Errors, "INVOICE", "", "PT", ref id, ref error));
            Assert.Equal(joined, error);
            Assert.True(s2.getRequestStatus(url + "/saphety2", "demo", "segredo", id, ref status, ref docId, ref error));
            Assert.Equal(new[] { "Rejected", joined }, new[] { status, error });

            cYetSpace y = new cYetSpace();
            Assert.False(y.PostDocument(url + "/yetspace", "demo", "segredo", Errors, ref id, ref error, ref number));
            Assert.Equal(joined, error);
            Assert.True(y.getTransactionStatus(url + "/yetspace", "demo", "segredo", id, ref status, ref error));
            Assert.Equal(new[] { "Rejected", joined }, new[] { status, error });

            ILink_Documento r = cILink.SendDocument(url + "/ilink", "demo", "segredo", Errors);
            Assert.False(r.success);
            Assert.Equal(expected, r.response.errors);
        }

        [Fact]
        public void WrongCredentials_AreRefused()
        {
            const string refused = "Invalid credentials.";
            string id = "", error = "", number = "";
            Assert.Equal(refused, new cESPAP().ProcessDocumentCountry(url + "/espap", "demo", "wrong", "PT", "INVOICE", Valid, ref id));
            cSaphetyCommunication s = new cSaphetyCommunication();
            Assert.Equal(221, s.ReceiveMessage(url + "/saphety", "demo", "wrong", "other", Valid));
            Assert.Equal(new[] { "", refused }, s.ErrorA1());
            Assert.Equal(100, s.ListQueuedMessageIds(url + "/saphety", "nobody", "segredo"));
            Assert.False(new cSaphetyCommunication2().processDocument(url + "/saphety2", "demo", "wrong", Valid, "INVOICE", "", "PT", ref id, ref error));
            Assert.Equal(refused, error);
            Assert.False(new cYetSpace().PostDocument(url + "/yetspace", "demo", "wrong", Valid, ref id, ref error, ref number));
            Assert.Equal(refused, error);
            Assert.Equal(new[] { refused }, cILink.SendDocument(url + "/ilink", "demo", "wrong", Valid).response.errors);
        }

        [Fact]
        public void ServiceNotRunning_GivesTheConnectionError()
        {
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            string down = "http://127.0.0.1:" + ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            string id = "", error = "", number = "";
            string text = new cESPAP().ProcessDocumentCountry(down + "/espap", "demo", "segredo", "PT", "INVOICE", Valid, ref id);
            Assert.Contains("ConnectFailure", text);
            cSaphetyCommunication s = new cSaphetyCommunication();
            Assert.Equal(232, s.ReceiveMessage(down + "/saphety", "demo", "segredo", "other", Valid));
            Assert.Equal(new[] { "", text }, s.ErrorA1());
            Assert.False(new cSaphetyCommunication2().processDocument(down + "/saphety2", "demo", "segredo", Valid, "INVOICE", "", "PT", ref id, ref error));
            Assert.Equal(text, error);
            Assert.False(new cYetSpace().PostDocument(down + "/yetspace", "demo", "segredo", Valid, ref id, ref error, ref number));
            Assert.Equal(text, error);
            Assert.Equal(new[] { text }, cILink.SendDocument(down + "/ilink", "demo", "segredo", Valid).response.errors);
        }
    }
}
