/*
 * Plays the COM host for 002's classes, choosing one job from the first argument and printing what
 * the classes return. "make" builds the sample files that the other jobs read. The QR and viewer
 * jobs run for a number of seconds, then stop the watcher or close the form.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CyveVel;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using ZXing;

// Does a COM host's part for 002's classes and prints what they give:
//   make <folder>                       writes the files for the checks (PDFs and a PNG with QR codes,
//                                       a PDF without codes, a file named .pdf that is no PDF)
//   pdf <file> [dpi]                    EPDFContents: pages, texts and images in mm, page bitmaps
//   qr <folder> [seconds]               QR_VbFileList: events and each file's codes and page images
//   viewer <folder> [seconds]           the file viewer on a form (closes after the seconds, if given)
//   checkout <tipo> <numero> <ano> <valor>   cSIBSGateway.Checkout (address from SIBS_URL)
//   actdb <server> <database> <login> <password>   cSIBSGateway.ActDB
public static class Program
{
    [STAThread]
    public static int Main(string[] args)
    {
        // With no arguments the switch falls through to the usage text.
        switch (args.Length > 0 ? args[0] : "")
        {
            case "make": MakeFiles(args[1]); return 0;
            // dpi 0 keeps EPDFContents' own render quality (see Pdf).
            case "pdf": return Pdf(args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
            // The folder is watched for 15 seconds unless a time is given.
            case "qr": return Qr(args[1], args.Length > 2 ? int.Parse(args[2]) : 15);
            case "viewer": return Viewer(args[1], args.Length > 2 ? int.Parse(args[2]) : 0);
            case "checkout":
                // Parsed with the invariant culture, so the amount is written as 123.45 whatever
                // the machine's locale.
                Console.WriteLine("Checkout=" + new cSIBSGateway().Checkout(args[1], args[2], args[3], double.Parse(args[4], System.Globalization.CultureInfo.InvariantCulture)));
                return 0;
            case "actdb":
                Console.WriteLine("ActDB=" + new cSIBSGateway().ActDB(args[1], args[2], args[3], args[4]));
                return 0;
        }
        Console.Error.WriteLine("usage: make|pdf|qr|viewer|checkout|actdb ... (see Program.cs)");
        // Exit code 2 marks a wrong command line; the jobs themselves return 0.
        return 2;
    }

    /// <summary>
    /// Encodes text as a 200 by 200 pixel QR code and returns the PNG bytes.
    /// </summary>
    public static byte[] QrPng(string text)
    {
        BarcodeWriter writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE };
        writer.Options.Width = 200;
        writer.Options.Height = 200;
        using (Bitmap b = writer.Write(text))
        using (MemoryStream ms = new MemoryStream())
        {
            b.Save(ms, ImageFormat.Png);
            return ms.ToArray();
        }
    }

    /// <summary>A4 PDF, one page a code (none: text only): a title at 50,780 and the QR code at 50,500-250,700.</summary>
    public static void WritePdf(string path, params string[] codes)
    {
        PdfDocumentBuilder builder = new PdfDocumentBuilder();
        PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
        // Math.Max gives at least one page: no codes makes one text-only page, two codes make two
        // pages with one code each.
        for (int i = 0; i < Math.Max(1, codes.Length); i++)
        {
            // 595 by 842 points is A4.
            PdfPageBuilder page = builder.AddPage(595, 842);
            page.AddText("Documento " + Path.GetFileNameWithoutExtension(path) + " pag " + (i + 1), 12, new PdfPoint(50, 780), font);
            page.AddText("Total 123,45", 12, new PdfPoint(400, 760), font);
            if (codes.Length > 0) page.AddPng(QrPng(codes[i]), new PdfRectangle(50, 500, 250, 700));
        }
        File.WriteAllBytes(path, builder.Build());
    }

    public static void MakeFiles(string folder)
    {
        Directory.CreateDirectory(folder);
        // Two pages with one QR code each, next to a PDF with none, so both outcomes can be
        // checked.
        WritePdf(Path.Combine(folder, "fatura.pdf"), "FT 2024/1", "FT 2024/2");
        WritePdf(Path.Combine(folder, "semcodigos.pdf"));
        File.WriteAllBytes(Path.Combine(folder, "recibo.png"), QrPng("RC 2024/7"));
        // Named .pdf but holding plain text, to see how the readers handle a file they cannot
        // parse.
        File.WriteAllText(Path.Combine(folder, "naopdf.pdf"), "this is not a PDF");
        Console.WriteLine("files made in " + folder);
    }

    private static int Pdf(string file, int dpi)
    {
        using (EPDFContents pdf = new EPDFContents())
        {
            if (dpi > 0) pdf.ImgRenderQuality = dpi;
            pdf.PdfFile = file;
            Console.WriteLine("PageCount=" + pdf.PageCount);
            for (int p = 0; p < pdf.PageCount; p++)
            {
                EPDFPage page = pdf.GetPage(p);
                Console.WriteLine("page {0}: {1}x{2}", p, page.PageWidth, page.PageHeight);
                foreach (EPDFTextObject t in page.TextObjects)
                    Console.WriteLine("  text X {0}-{1} Y {2} PosX {3}: {4}", t.PosX_Ini, t.PosX_Fim, t.PosY, t.PosX, t.TextContent);
                foreach (EPDFImgObject img in page.Images)
                    using (Bitmap b = img.Bitmap)
                        Console.WriteLine("  image X {0} Y {1} area {2} {3} {4}x{5}", img.PosX, img.PosY, img.Area, img.FileExtension, b.Width, b.Height);
                using (Bitmap bmp = pdf.GetPageBitmap(p))
                {
                    // Written beside the source, e.g. doc.pdf gives doc.pdf.page0.png for the
                    // first page.
                    string png = file + ".page" + p + ".png";
                    bmp.Save(png, ImageFormat.Png);
                    Console.WriteLine("  bitmap {0}x{1} -> {2}", bmp.Width, bmp.Height, png);
                }
            }
        }
        return 0;
    }

    private static int Qr(string folder, int seconds)
    {
        QR_VbFileList list = new QR_VbFileList();
        list.FileAdded += f => Console.WriteLine("FileAdded " + f);
        list.FileRemoved += f => Console.WriteLine("FileRemoved " + f);
        list.FileProcessed += f =>
        {
            // The event passes only the file name, so the file's state and codes are looked up by
            // that key.
            QR_VbFile qf = list.GetElementByKey(f);
            Console.WriteLine("FileProcessed {0} State={1} QRCodes={2} pages={3}", f, qf.State, qf.QRCodes, qf.GetPageFiles().Length);
        };
        Console.WriteLine("SetPath=" + list.SetPath(folder));
        // Events are raised only between this call and the one that turns them off after the wait.
        list.SetFSWEvents(true);
        Thread.Sleep(seconds * 1000);
        list.SetFSWEvents(false);
        // Clears the list once the watcher is off.
        list.ClearList();
        return 0;
    }


    private static int Viewer(string folder, int seconds)
    {
        Form form = new Form { Text = "CyveVel file viewer", Width = 900, Height = 600 };
        FileViewer viewer = new FileViewer { Dock = DockStyle.Fill };
        form.Controls.Add(viewer);
        viewer.EventSource.FileSelected += f => Console.WriteLine("FileSelected " + f);
        viewer.EventSource.AfterFileChecked += (int i, ref bool c) => Console.WriteLine("AfterFileChecked {0} {1}", i, c);
        viewer.EventSource.OneFileProcessed += (i, f) => Console.WriteLine("OneFileProcessed {0} {1}", i, f);
        form.Shown += (s, e) =>
        {
            // Setting InitialDir is what fills the viewer, so FileCount is read after it.
            viewer.InitialDir = folder;
            Console.WriteLine("FileCount=" + viewer.FileCount);
            if (viewer.FileCount == 0) return;
            viewer.SelectFile(0);
            viewer.SetFileChecked(0, true);
        };
        if (seconds > 0)
        {
            // Only with a positive time; otherwise the form stays open until the user closes it.
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = seconds * 1000 };
            t.Tick += (s, e) => form.Close();
            t.Start();
        }
        Application.Run(form);
        // Runs after Application.Run returns, that is, after the form is closed.
        viewer.Terminate();
        return 0;
    }
}
