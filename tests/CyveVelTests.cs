/*
 * Tests the CyveVel PDF and QR-code readers, its viewer controls and the SIBS gateway. The viewer
 * and list tests run against servers, files and controls of their own. CyveVelFiles writes the
 * example files once into a temporary folder that every CyveVelTests test shares. LinesPdf builds
 * further PDFs with PdfPig's writer when a test needs them. Work that runs in the background is
 * awaited with WaitFor, which polls until a condition holds. The SIBS tests start local gateway
 * servers and point SIBS_URL at them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CyveVel;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>A folder with the example's files: fatura.pdf (2 pages, QR codes FT 2024/1 and
    /// FT 2024/2), recibo.png (RC 2024/7), semcodigos.pdf (no code), naopdf.pdf (no PDF).</summary>
    public class CyveVelFiles : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "cyvevel-" + Guid.NewGuid().ToString("N"));
        public CyveVelFiles() { Program.MakeFiles(Dir); }
        /// <summary>
        /// This gives a path for any name, including files the fixture never made, such as
        /// missing.pdf or jbig2.pdf, which a test writes itself.
        /// </summary>
        public string this[string name] { get { return Path.Combine(Dir, name); } }
        public void Dispose() { Directory.Delete(Dir, true); }
    }

    public class CyveVelTests : IClassFixture<CyveVelFiles>
    {
        private readonly CyveVelFiles files;
        public CyveVelTests(CyveVelFiles files) { this.files = files; }

        private static void WaitFor(Func<bool> done)
        {
            DateTime limit = DateTime.Now.AddSeconds(60);
            // DoEvents handles the window messages in the queue between polls, so events posted to
            // the UI thread can run while the test waits.
            while (!done() && DateTime.Now < limit) { Application.DoEvents(); Thread.Sleep(50); }
            // Checked once more after the loop, so a condition that turned true at the last moment
            // still passes; otherwise the test fails with "timed out" after 60 seconds.
            Assert.True(done(), "timed out");
        }

        /// <summary>A4 PDF whose pages hold 25 lines "page n Q86af12aa" in Helvetica Bold 10 (which
        /// other barcode formats misread), the last page also the QR code.</summary>
        private static byte[] LinesPdf(int pages, string code)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.HelveticaBold);
            for (int p = 1; p <= pages; p++)
            {
                PdfPageBuilder page = builder.AddPage(595, 842);
                // Line l sits at y = 820 − 13·l, so the lines run from 820 down to 508 for l = 24,
                // clear of the code image below.
                for (int l = 0; l < 25; l++) page.AddText("page " + l + " Q86af12aa", 10, new PdfPoint(50, 820 - l * 13), font);
                // The rectangle runs from (350, 50) to (550, 250), a 200 × 200 point square near
                // the bottom right. Only the last page gets it, so a PDF of several pages holds
                // one code.
                if (p == pages) page.AddPng(Program.QrPng(code), new PdfRectangle(350, 50, 550, 250));
            }
            return builder.Build();
        }

        [Fact]
        public void EPDFContents_GivesPagesTextsInMmImagesAndPageBitmap()
        {
            using (EPDFContents pdf = new EPDFContents())
            {
                // At 72 the page bitmap comes out at one pixel per point, 595 × 842 for A4, as the
                // last assert of this test checks.
                pdf.ImgRenderQuality = 72;
                pdf.PdfFile = files["fatura.pdf"];
                Assert.Equal(2, pdf.PageCount);
                // GetPage counts from 0, so page 1 is the second page, whose text reads "pag 2".
                EPDFPage page = pdf.GetPage(1);
                Assert.Equal(new[] { "Documento", " fatura", " pag", " 2", "Total", " 123,45" }, page.TextObjects.Select(t => t.TextContent));
                // Title baseline at 780 of 842 points: 62 points from the top = 21.87 mm.
                Assert.Equal(21.87, page.TextObjects[0].PosY);
                Assert.True(page.TextObjects[4].PosX_Ini >= 141.1 && page.TextObjects[4].PosX_Fim > page.TextObjects[4].PosX_Ini);
                EPDFImgObject img = Assert.Single(page.Images);
                // Positions are millimetres rounded to two places: 50 × 25.4 / 72 = 17.638 gives
                // 17.64. PosY counts down from the top of the page, so 342 points gives 120.65. By
                // the same rule, 141.1 above is 400 points.
                Assert.Equal(17.64, img.PosX);          // 50 points
                Assert.Equal(120.65, img.PosY);         // 842 - 500 points
                Assert.Equal("png", img.FileExtension);
                using (Bitmap b = img.Bitmap) Assert.Equal(200, b.Width);
                using (Bitmap b = pdf.GetPageBitmap(1)) Assert.Equal(new Size(595, 842), b.Size);
            }
        }

        [Fact]
        public void EPDFContents_FileThatIsNoPdfOrMissing_LeavesPageCountAtMinusOne_APageThatCantBeRead_ListsEachPageOnce()
        {
            // A file that is not a PDF and a path with no file behave alike: PageCount −1, no
            // pages and no exception.
            foreach (string f in new[] { files["naopdf.pdf"], files["missing.pdf"] })
            {
                EPDFContents pdf = new EPDFContents();
                pdf.PdfFile = f;
                Assert.Equal(-1, pdf.PageCount);
                Assert.Empty(pdf.Pages);
            }
            // Page 3's image marked JBIG2 (same length, so the offsets hold): no reader here decodes
            // it, so every attempt fails on that page.
            string jbig2 = files["jbig2.pdf"];
            // Code page 28591 maps each byte to one character and back, so the round trip leaves
            // every byte but the replaced ones as they were.
            System.Text.Encoding latin1 = System.Text.Encoding.GetEncoding(28591);
            File.WriteAllBytes(jbig2, latin1.GetBytes(latin1.GetString(LinesPdf(3, "JB 1")).Replace("/Filter /FlateDecode", "/Filter /JBIG2Decode")));
            using (EPDFContents pdf = new EPDFContents())
            {
                pdf.PdfFile = jbig2;
                Assert.Equal(3, pdf.PageCount);
                // PageNumber counts from 0 even though PageCount is 3.
                Assert.Equal(new[] { 0, 1, 2 }, pdf.Pages.Select(p => p.PageNumber));
                // Each key joins the text with its position, so the same word on two lines counts
                // twice.
                List<string> texts = pdf.GetPage(0).TextObjects.Select(t => t.TextContent + "@" + t.PosY + "," + t.PosX_Ini).ToList();
                Assert.Equal(75, texts.Distinct().Count());
                // 75 is 25 lines times three pieces ("page", " n", " Q86af12aa"). The count equals
                // the distinct count, so no text of page 0 was added twice.
                Assert.Equal(75, texts.Count);
            }
        }

        [Fact]
        public void QR_VbFileList_ReadsEachFilesCodesAndPages_AndFollowsTheFolder()
        {
            // The test uses a subfolder of its own, so the list sees only the files copied here
            // and none that other tests write into the fixture folder.
            string dir = Path.Combine(files.Dir, "qr");
            Directory.CreateDirectory(dir);
            foreach (string f in new[] { "fatura.pdf", "recibo.png", "semcodigos.pdf", "naopdf.pdf" }) File.Copy(files[f], Path.Combine(dir, f));
            // Extensions in upper and mixed case; text lines beside the QR code.
            File.WriteAllBytes(Path.Combine(dir, "LINHAS.PDF"), LinesPdf(1, "LN 1"));
            File.Copy(files["recibo.png"], Path.Combine(dir, "Scan.Png"));
            QR_VbFileList list = new QR_VbFileList();
            ConcurrentQueue<string> events = new ConcurrentQueue<string>();
            list.FileAdded += f => events.Enqueue("added " + Path.GetFileName(f));
            list.FileProcessed += f => events.Enqueue("processed " + Path.GetFileName(f));
            list.FileRemoved += f => events.Enqueue("removed " + Path.GetFileName(f));
            Assert.True(list.SetPath(dir));
            Assert.Equal(6, list.FileCount);
            // Files are read in the background. State becomes greater than 0 once a file is done:
            // 1 where codes were found, and 2 for a file with no code or one that cannot be read.
            WaitFor(() => list.GetKeys().All(k => list.GetElementByKey(k).State > 0));

            QR_VbFile fatura = list.GetElementByKey(Path.Combine(dir, "fatura.pdf"));
            // Each code is followed by [NEW_BAR_CODE], in page order.
            Assert.Equal("FT 2024/1[NEW_BAR_CODE]FT 2024/2[NEW_BAR_CODE]", fatura.QRCodes);
            Assert.Equal(1, fatura.State);
            Assert.Equal(2, fatura.GetPageFiles().Length);
            QR_VbFile recibo = list.GetElementByKey(Path.Combine(dir, "recibo.png"));
            Assert.Equal("RC 2024/7[NEW_BAR_CODE]", recibo.QRCodes);
            Assert.Equal("RC 2024/7[NEW_BAR_CODE]", list.GetElementByKey(Path.Combine(dir, "Scan.Png")).QRCodes);
            Assert.Equal("LN 1[NEW_BAR_CODE]", list.GetElementByKey(Path.Combine(dir, "LINHAS.PDF")).QRCodes);
            QR_VbFile semCodigos = list.GetElementByKey(Path.Combine(dir, "semcodigos.pdf"));
            Assert.Equal(Tuple.Create(2, "", 1), Tuple.Create(semCodigos.State, semCodigos.QRCodes, semCodigos.GetPageFiles().Length));
            QR_VbFile naoPdf = list.GetElementByKey(Path.Combine(dir, "naopdf.pdf"));
            // A file that cannot be read as a PDF yields no page file at all, while a PDF without
            // codes still yields its one page.
            Assert.Equal(Tuple.Create(2, "", 0), Tuple.Create(naoPdf.State, naoPdf.QRCodes, naoPdf.GetPageFiles().Length));
            Assert.Contains("added fatura.pdf", events);
            Assert.Contains("processed naopdf.pdf", events);

            // The watcher is switched on only after the first scan, so the files below reach the
            // list through its events.
            list.SetFSWEvents(true);
            // Several files at once: the watcher may raise their events together.
            foreach (string f in new[] { "fatura.pdf", "recibo.png", "semcodigos.pdf", "naopdf.pdf" }) File.Copy(files[f], Path.Combine(dir, "Novo" + f));
            WaitFor(() => new[] { "Novofatura.pdf", "Novorecibo.png", "Novosemcodigos.pdf", "Novonaopdf.pdf" }.All(f => events.Contains("added " + f) && events.Contains("processed " + f)));
            Assert.Equal("RC 2024/7[NEW_BAR_CODE]", list.GetElementByKey(Path.Combine(dir, "Novorecibo.png")).QRCodes);
            File.Delete(Path.Combine(dir, "fatura.pdf"));
            WaitFor(() => events.Contains("removed fatura.pdf"));
            // Deleting a file raises FileRemoved and takes its entry off the list.
            Assert.Null(list.GetElementByKey(Path.Combine(dir, "fatura.pdf")));
            // The list is walked while the watcher adds and removes files.
            DateTime end = DateTime.Now.AddSeconds(2);
            // For two seconds this thread creates or deletes one of ten .bmp files every 5 ms. The
            // loop below only reads the list meanwhile, so the test passes as long as nothing
            // throws.
            Thread files10 = new Thread(() => { for (int n = 0; DateTime.Now < end; n++) { string f = Path.Combine(dir, "w" + n % 10 + ".bmp"); if (File.Exists(f)) File.Delete(f); else File.WriteAllText(f, "x"); Thread.Sleep(5); } });
            files10.Start();
            while (DateTime.Now < end)
                foreach (string k in list.GetKeys()) list.GetElementByKey(k);
            files10.Join();
            list.SetFSWEvents(false);
            list.ClearList();
        }

        [Fact]
        public void FileViewer_ListsPreviewsPagesAndZooms_AndRaisesItsEvents()
        {
            Form form = new Form { Width = 900, Height = 600 };
            FileViewer viewer = new FileViewer { Dock = DockStyle.Fill };
            form.Controls.Add(viewer);
            List<string> events = new List<string>();
            viewer.EventSource.FileSelected += f => events.Add("selected " + Path.GetFileName(f));
            // The handler logs the request and hands back false, which SetFileChecked then keeps,
            // as the last assert shows.
            viewer.EventSource.AfterFileChecked += (int i, ref bool c) => { events.Add("checked " + i + " " + c); c = false; };
            try
            {
                form.Show();
                viewer.InitialDir = files.Dir;
                // The fixture's four files, listed in alphabetical order.
                Assert.Equal(new[] { "fatura.pdf", "naopdf.pdf", "recibo.png", "semcodigos.pdf" },
                    Enumerable.Range(0, viewer.FileCount).Select(viewer.GetFileName));
                // The state is a string here; "1" for fatura.pdf, where codes were found.
                WaitFor(() => !viewer.HasPendingWorkers() && viewer.GetFileState(0) == "1");
                viewer.SelectFile(0);
                Assert.Equal(0, viewer.CurrentFile);
                Assert.Equal(new[] { "selected fatura.pdf" }, events);

                FilePreviewer preview = Ui.Get<FilePreviewer>(viewer, "preview");
                Assert.Equal(2, preview.ImageList.Count);
                Assert.Equal("2", Ui.Get<TextBox>(preview, "txtPageCount").Text);
                Assert.True(viewer.CurrentWidth > 0);
                Ui.Get<Button>(preview, "butNextPage").PerformClick();
                Assert.Equal("2", Ui.Get<TextBox>(preview, "txtCurrentPage").Text);
                PictureBox pic = Ui.Get<PictureBox>(preview, "picPreview");
                int width = pic.Width;
                Ui.Get<Button>(preview, "butZoomMais").PerformClick();
                Assert.True(pic.Width > width);

                // This reads the codes of the selected file, one for each of its two pages, in
                // page order.
                viewer.ProcessBarCodesInDocument(false);
                Assert.Equal(new[] { "FT 2024/1", "FT 2024/2" },
                    Enumerable.Range(0, viewer.BarCodeContents.Count).Select(i => viewer.BarCodeContents.GetBarCode(i).BarcodeContent));

                // A page arrives while page 2 is shown; then one that can't be read is the last.
                File.Copy(preview.ImageList[1], Path.Combine(preview.WatchPath, "pag8.png"));
                WaitFor(() => preview.ImageList.Count == 3);
                Assert.Equal("2", Ui.Get<TextBox>(preview, "txtCurrentPage").Text);
                File.WriteAllText(Path.Combine(preview.WatchPath, "pag9.png"), "not yet an image");
                WaitFor(() => preview.ImageList.Count == 4);
                Ui.Get<Button>(preview, "butLastPage").PerformClick();
                pic = Ui.Get<PictureBox>(preview, "picPreview");
                // Drawing the picture box after moving to a page that is not a valid image checks
                // that showing it does not throw.
                using (Bitmap b = new Bitmap(pic.Width, pic.Height)) pic.DrawToBitmap(b, new Rectangle(0, 0, pic.Width, pic.Height));

                viewer.SetFileChecked(2, true);
                Assert.Contains("checked 2 True", events);
                Assert.False(viewer.IsFileChecked(2));   // the handler handed back false
            }
            finally
            {
                // The viewer is stopped before the form is closed, and this also happens when an
                // assert fails.
                viewer.Terminate();
                form.Close();
            }
        }
    }

    public class SIBSGatewayTests : IClassFixture<SqlServerStandIn>
    {
        private readonly SqlServerStandIn sql;
        public SIBSGatewayTests(SqlServerStandIn sql) { this.sql = sql; }

        [Fact]
        public void Checkout_SendsThePayment_ThatTheGatewayRecords_OnlyWithTheRightToken()
        {
            // Port 0 lets the system pick a free port, read back from Port. The second server
            // expects another token, so the gateway's requests to it are refused.
            SIBSServer.Server good = SIBSServer.Server.Start(0, "<BEARER_TOKEN>", "<CLIENT_ID>");
            SIBSServer.Server other = SIBSServer.Server.Start(0, "another token", "<CLIENT_ID>");
            try
            {
                Environment.SetEnvironmentVariable("SIBS_URL", "http://127.0.0.1:" + good.Port);
                // As a COM caller reaches it, through the dispatch interface.
                ISIBSGateway gateway = new cSIBSGateway();
                Assert.True(gateway.Checkout("FT", "123", "2024", 99.5));
                SIBSServer.Payment p = Assert.Single(good.Payments);
                // Built from type, year, "/" and number: "FT", "2024" and "123" give FT2024/123.
                Assert.Equal("FT2024/123", p.MerchantTransactionId);
                Assert.Equal(99.5m, p.Amount);
                Assert.Equal("EUR", p.Currency);
                Assert.Equal("CARD,MBWAY,REFERENCE", p.PaymentMethods);
                Assert.False(string.IsNullOrEmpty(p.TransactionId));

                Environment.SetEnvironmentVariable("SIBS_URL", "http://127.0.0.1:" + other.Port);
                Assert.False(new cSIBSGateway().Checkout("FT", "124", "2024", 10));
                Assert.Empty(other.Payments);
                Environment.SetEnvironmentVariable("SIBS_URL", "http://127.0.0.1:1");
                // Nothing listens on port 1, so Checkout returns false and does not throw.
                Assert.False(new cSIBSGateway().Checkout("FT", "125", "2024", 10));
            }
            finally
            {
                // The variable is cleared so later tests do not reach a stopped server.
                Environment.SetEnvironmentVariable("SIBS_URL", null);
                good.Stop();
                other.Stop();
            }
        }

        [Fact]
        public void ActDB_TrueForTheServer_FalseForAWrongOne()
        {
            Assert.True(new cSIBSGateway().ActDB(sql.Server, "Verba0001", "sa", "x"));
            // Port 1 has no server, so the check fails and ActDB returns false.
            Assert.False(new cSIBSGateway().ActDB("127.0.0.1,1", "Verba0001", "sa", "x"));
        }
    }
}
