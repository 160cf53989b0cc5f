using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using ZXing;

namespace CyveVelProcessDocs
{
    /// <summary>
    /// Started by QR_VbFile with one argument, the Base64 of the UTF-8 text "file&lt;|&gt;folder".
    /// Writes one pag*.png per page of the file in the folder (PDF pages drawn at 192 dpi by
    /// poppler's pdftoppm, image files frame by frame), then barcoderesult.txt with the codes read
    /// on those pages, one a line (QR codes only). A file that can't be read gives no pages and no codes.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(args[0])).Split(new[] { "<|>" }, StringSplitOptions.None);
            string file = parts[0];
            string folder = parts[1];
            Directory.CreateDirectory(folder);
            List<string> codes = new List<string>();
            try
            {
                if (file.ToLower().EndsWith(".pdf"))
                {
                    ProcessStartInfo pi = new ProcessStartInfo("pdftoppm", string.Format("-r 192 -png \"{0}\" \"{1}\"", file, Path.Combine(folder, "pag")));
                    pi.UseShellExecute = false;
                    using (Process p = Process.Start(pi)) { p.WaitForExit(); }
                }
                else
                {
                    using (Image img = Image.FromFile(file))
                    {
                        int frames = img.GetFrameCount(FrameDimension.Page);
                        for (int i = 0; i < frames; i++)
                        {
                            img.SelectActiveFrame(FrameDimension.Page, i);
                            img.Save(Path.Combine(folder, string.Format("pag-{0:000}.png", i + 1)), ImageFormat.Png);
                        }
                    }
                }
                string[] pages = Directory.GetFiles(folder, "pag*.png");
                Array.Sort(pages, StringComparer.Ordinal);
                BarcodeReader reader = new BarcodeReader { AutoRotate = true };
                reader.Options.TryHarder = true;
                reader.Options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };
                foreach (string page in pages)
                {
                    using (Bitmap b = new Bitmap(page))
                    {
                        Result[] results = reader.DecodeMultiple(b);
                        if (results == null) continue;
                        foreach (Result r in results) codes.Add(r.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
            File.WriteAllLines(Path.Combine(folder, "barcoderesult.txt"), codes);
            return 0;
        }
    }
}
