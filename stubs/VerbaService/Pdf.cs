// Stand-in for the back-office COM library VerbaService: a minimal PDF writer (A4 pages of text
// lines in Helvetica) for Docs.CreatePDF.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace VerbaService
{
    internal static class Pdf
    {
        internal static byte[] Write(List<string> lines)
        {
            const int perPage = 60;
            int pages = (lines.Count + perPage - 1) / perPage;
            if (pages == 0) { pages = 1; }
            List<string> objs = new List<string>();
            objs.Add("<< /Type /Catalog /Pages 2 0 R >>");
            StringBuilder kids = new StringBuilder();
            for (int p = 0; p < pages; p++) { kids.AppendFormat("{0} 0 R ", 4 + p * 2); }
            objs.Add(string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", kids.ToString().Trim(), pages));
            objs.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int p = 0; p < pages; p++)
            {
                StringBuilder c = new StringBuilder("BT /F1 10 Tf 50 800 Td 13 TL\n");
                for (int i = p * perPage; i < lines.Count && i < (p + 1) * perPage; i++)
                {
                    c.Append('(').Append(lines[i].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                }
                c.Append("ET");
                objs.Add(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {0} 0 R >>", 5 + p * 2));
                objs.Add(string.Format("<< /Length {0} >>\nstream\n{1}\nendstream", Latin1.GetByteCount(c.ToString()), c));
            }
            MemoryStream ms = new MemoryStream();
            List<long> offsets = new List<long>();
            Put(ms, "%PDF-1.4\n");
            for (int i = 0; i < objs.Count; i++)
            {
                offsets.Add(ms.Position);
                Put(ms, string.Format("{0} 0 obj\n{1}\nendobj\n", i + 1, objs[i]));
            }
            long xref = ms.Position;
            StringBuilder x = new StringBuilder();
            x.AppendFormat("xref\n0 {0}\n0000000000 65535 f \n", objs.Count + 1);
            foreach (long o in offsets) { x.AppendFormat("{0:D10} 00000 n \n", o); }
            x.AppendFormat("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objs.Count + 1, xref);
            Put(ms, x.ToString());
            return ms.ToArray();
        }

        static readonly Encoding Latin1 = Encoding.GetEncoding(1252);

        static void Put(MemoryStream ms, string s)
        {
            byte[] b = Latin1.GetBytes(s);
            ms.Write(b, 0, b.Length);
        }
    }
}
