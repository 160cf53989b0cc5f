/*
 * Reads a PDF into per-page objects as soon as a path is assigned to PdfFile, which runs
 * ProcessFileContents. For each page it records the media box size, runs a position-and-text
 * listener over the page content, and copies the listener's text objects and images into a new
 * EPDFPage. Text objects are grouped by column name so that stacked pieces sharing an end X can be
 * flagged and moved to that X. Later calls index Pages by zero-based number, and the millimetre
 * helpers assume 72 units per inch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Canvas.Parser;
using iText.Kernel.Geom;

namespace CyveVel
{
    [ComVisible(true)]
    [ComSourceInterfaces(typeof(IEPDFContents_Events))]
    [Guid("CB632CA7-DE76-4537-8A25-C6EC51B208C1")]
    [ClassInterface(ClassInterfaceType.None)]
    public class EPDFContents : IEPDFContents, IDisposable
    {
        /// <summary>
        /// Page is a zero-based index into Pages, so an index outside 0 to Count - 1 throws, and
        /// before any file is loaded every index throws.
        /// </summary>
        public EPDFPage GetPage(int Page)
        {
            return Pages[Page];
        }
        private string mPdfFile;
        private int mPageCount = -1;
        public List<EPDFPage> Pages = new List<EPDFPage>();

        /// <summary>
        /// Read and written through ImgRenderQuality with no range check.
        /// </summary>
        internal int mImgRenderQuality = 192;
        private double mUserSpaceUnit = 72d;
        /// <summary>
        /// Multiplies mUserSpaceUnit, so the conversions below use 72 units per inch while this
        /// stays 1.
        /// </summary>
        private double mUserSpaceMult = 1d;

        internal static string mPDF4NetSN = "PDF4NET-SERIAL-PLACEHOLDER";

        public EPDFContents()
        {
        }

        public int ImgRenderQuality
        {
            get { return mImgRenderQuality; }
            set { mImgRenderQuality = value; }
        }

        public string PdfFile
        {
            get { return mPdfFile; }
            set
            {
                // Every assignment reloads the file, even when the same path is set again.
                mPdfFile = value;
                ProcessFileContents();
            }
        }
        public int PageCount
        {
            get { return mPageCount; }
        }
        private void ProcessFileContents()
        {
            PdfReader pdfReader = null;
            PdfDocument pdfDoc = null;

            int tentativas = 0;
            // Up to four attempts are made, each from an empty Pages; a missing file ends the
            // loop at once and leaves PageCount at -1.
            while (true)
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                try
                {
                    if (!File.Exists(mPdfFile))
                        break;

                    pdfReader = new PdfReader(mPdfFile);
                    pdfDoc = new PdfDocument(pdfReader);
                    mPageCount = pdfDoc.GetNumberOfPages();
                    // Pages left from an earlier file or a failed attempt are disposed and removed
                    // before rebuilding.
                    Pages.ForEach(p => p.Dispose());
                    Pages.Clear();

                    for (int i = 1; i <= pdfDoc.GetNumberOfPages(); i++)
                    {
                        EPDFPage tPage = new EPDFPage(this);
                        // iText pages are numbered from 1, so the page number and the Pages index
                        // both use i - 1.
                        tPage.PageNumber = i - 1;

                        // The temp directory plus a GUID with hyphens removed gives each page its
                        // own file name; the delete that follows clears any existing file of that
                        // name.
                        tPage.pageTempFile = string.Format(@"{0}{1}.tmp", System.IO.Path.GetTempPath(), Guid.NewGuid().ToString().Replace("{", "").Replace("}", "").Replace("-", ""));

                        File.Delete(tPage.pageTempFile);
                        Pages.Add(tPage);

                        PdfPage inPage = pdfDoc.GetPage(i);

                        var rect = inPage.GetMediaBox();
                        // Width and height are truncated to int, so a 595.28 wide box gives 595.
                        Pages[i - 1].mPagWidth = (int)rect.GetWidth();
                        Pages[i - 1].mPagHeight = (int)rect.GetHeight();

                        PositionAndTextExtractionStrategy listener = new PositionAndTextExtractionStrategy();
                        listener.SetBaseObject(this, Pages[i - 1].mPagWidth, Pages[i - 1].mPagHeight);

                        PdfCanvasProcessor processor = new PdfCanvasProcessor(listener);
                        processor.ProcessPageContent(inPage);

                        // The table serves as a one-row map: each column is a column name and
                        // holds the list of text objects carrying that name.
                        DataTable tTable = new DataTable();
                        // Sorting first puts each column's list in sorted order, which the
                        // neighbour comparison below relies on.
                        listener.TextObjs.Sort();
                        for (int a = 0; a < listener.TextObjs.Count; a++)
                        {
                            bool isFound = false;

                            for (int b = 0; b < tTable.Columns.Count; b++)
                            {
                                if (tTable.Columns[b].ColumnName.Equals(listener.TextObjs[a].mColName))
                                {
                                    isFound = true;
                                    break;
                                }
                            }

                            if (isFound)
                            {
                                List<EPDFTextObject> objs;
                                try
                                {
                                    objs = (List<EPDFTextObject>)tTable.Rows[0][listener.TextObjs[a].mColName];
                                }
                                catch
                                {
                                    objs = new List<EPDFTextObject>();
                                }
                                objs.Add(listener.TextObjs[a]);
                            }
                            else
                            {
                                tTable.Columns.Add(new DataColumn(listener.TextObjs[a].mColName, typeof(List<EPDFTextObject>)));

                                // The single row is created with the first column, and later
                                // columns are filled into that same row.
                                if (tTable.Rows.Count == 0)
                                    tTable.Rows.Add(new object[] { });

                                List<EPDFTextObject> objs = new List<EPDFTextObject>();
                                objs.Add(listener.TextObjs[a]);

                                tTable.Rows[0][listener.TextObjs[a].mColName] = objs;
                            }
                        }

                        for (int x = 0; x < tTable.Columns.Count; x++)
                        {
                            List<EPDFTextObject> objs = (List<EPDFTextObject>)tTable.Rows[0][x];

                            for (int y = 0; y < objs.Count; y++)
                            {
                                if (y > 0)
                                {
                                    // Only consecutive entries whose end X values are exactly
                                    // equal qualify.
                                    if (objs[y].PosX_Fim == objs[y - 1].PosX_Fim)
                                    {
                                        // Current minus previous PosY must be under 10. For
                                        // example, 100 then 108 gives 8, and a negative difference
                                        // also qualifies.
                                        if (objs[y].PosY - objs[y - 1].PosY < 10)
                                        {
                                            objs[y].mDoAlign = true;
                                            objs[y - 1].mDoAlign = true;

                                            // Both entries take the shared end X as PosX, so the
                                            // pair is aligned on its right edge.
                                            objs[y].PosX = objs[y].PosX_Fim;
                                            objs[y - 1].PosX = objs[y].PosX_Fim;
                                        }
                                    }
                                }
                            }
                        }

                        // The lists hold the same objects as TextObjs, so the alignment changes
                        // above carry over into the page.
                        Pages[i - 1].TextObjects.AddRange(listener.TextObjs);
                        Pages[i - 1].TextObjects.Sort();

                        Pages[i - 1].Images.AddRange(listener.mImgs);
                    }

                    // On success, the reader is closed before leaving the loop.
                    pdfReader.Close();
                    break;
                }
                catch (Exception)
                {
                    // Exceptions are swallowed, so the caller gets no error, only whatever Pages
                    // and mPageCount held when the attempt stopped.
                    if (pdfReader != null) pdfReader.Close();
                    pdfReader = null;
                    pdfDoc = null;

                    tentativas++;
                    if (tentativas > 3)
                        break;
                }
            }
        }

        public Bitmap GetPageBitmap(int page)
        {
            return Pages[page].PageBitmap;
        }
        public int GetPageBitmapPointer(int page)
        {
            // GetHbitmap creates a new GDI handle on every call. It is not released here, so
            // freeing it is left to the caller.
            return Pages[page].PageBitmap.GetHbitmap().ToInt32();
        }
        public double Convert_Pix_Mm(int inPix)
        {
            double tRet = 0.0;
            // 72 units give 72 / 72 * 25.4 = 25.4 mm, rounded to two decimals.
            tRet = (inPix / (mUserSpaceUnit * mUserSpaceMult)) * 25.4;
            tRet = Math.Round(tRet, 2);
            return tRet;
        }
        public int Convert_Mm_Pix(double inMM)
        {
            double tRet = 0.0;
            // 25.4 mm gives 72. Math.Round rounds halves to even, so 0.5 becomes 0.
            tRet = (inMM / 25.4) * (mUserSpaceUnit * mUserSpaceMult);
            tRet = Math.Round(tRet, 0);
            return (int)tRet;
        }
        public void Dispose()
        {
            // The try surrounds the whole loop, so one page that throws stops the pages after it
            // from being disposed, and Pages is not cleared.
            try
            {
                foreach (EPDFPage v in Pages)
                    v.Dispose();
            }
            catch { }
        }
    }
}
