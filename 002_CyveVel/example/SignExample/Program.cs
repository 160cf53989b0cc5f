using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using CyveVel;

/// <summary>
/// SignExample server database folder [certificate password]: moves the certificate of the
/// database's CertAntigo table (make-cert.sh) into the signing settings, signs folder/fatura.xml
/// and the two-page folder/fatura.pdf (written here) with a stamp at X 50, Y 60 of page 2, prints
/// the signed files and opens the archive window.
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        string xml = Path.Combine(args[2], "fatura.xml"), pdf = Path.Combine(args[2], "fatura.pdf");
        File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Invoice><ID>FT 2026/1</ID><Total>123.00</Total></Invoice>");
        Document d = new Document();
        PdfWriter.GetInstance(d, new FileStream(pdf, FileMode.Create));
        d.Open();
        d.Add(new Paragraph("Fatura FT 2026/1"));
        d.NewPage();
        d.Add(new Paragraph("Total 123.00"));
        d.Close();

        cSign s = new cSign();
        Console.WriteLine("ActDB: " + s.ActDB(args[0], args[1], "sa", "x", "CertAntigo", "Certificado", "Password", "Motivo", "Local", ""));
        s.Init(args[0], args[1], "sa", "x", args.Length > 3 ? args[3] : "");
        s.AppID = "EXEMPLO";
        s.OpcaoID = "FT";
        s.Entidade_Cod = "C001";
        s.Entidade_Desc = "Cliente Modelo";
        s.Entidade_Tipo = "C";
        s.Doc_Tipo = "FT";
        s.Doc_Numero = "1";
        s.Doc_Data = "2026-12-13";
        s.DescricaoGeral = "Fatura de exemplo";
        s.Utilizador = "admin";
        s.Carimbo_Manual = true;
        s.Carimbo_Manual_X = 50;
        s.Carimbo_Manual_Y = 60;
        s.Carimbo_Manual_Pagina = 2;
        try
        {
            Console.WriteLine("XML: " + s.SignFile(xml));
            Console.WriteLine("PDF: " + s.SignFile(pdf));
        }
        catch (Exception ex)
        {
            Console.WriteLine("exp_" + ex.Message);
            return 1;
        }
        s.Arquivo();
        return 0;
    }
}
