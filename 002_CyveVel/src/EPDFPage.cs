using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace CyveVel
{
    /// <summary>
    /// One page of an EPDFContents: its size in PDF units, its texts and images, and its picture,
    /// drawn on first use at the document's ImgRenderQuality (dpi) into pageTempFile by poppler's
    /// pdftoppm (Debian poppler-utils) in place of the commercial renderer.
    /// </summary>
    public class EPDFPage : IDisposable
    {
        private readonly EPDFContents mBaseObject;
        /// <summary>0 for the first page.</summary>
        public int PageNumber;
        internal string pageTempFile;
        internal int mPagWidth;
        internal int mPagHeight;
        public List<EPDFTextObject> TextObjects = new List<EPDFTextObject>();
        public List<EPDFImgObject> Images = new List<EPDFImgObject>();

        public EPDFPage(EPDFContents baseObject)
        {
            mBaseObject = baseObject;
        }

        public int PageWidth { get { return mPagWidth; } }
        public int PageHeight { get { return mPagHeight; } }

        /// <summary>A new Bitmap of the page on each read; the caller disposes it.</summary>
        public Bitmap PageBitmap
        {
            get
            {
                if (!File.Exists(pageTempFile))
                {
                    string root = pageTempFile + "-pag";
                    ProcessStartInfo pi = new ProcessStartInfo("pdftoppm", string.Format(CultureInfo.InvariantCulture,
                        "-r {0} -f {1} -l {1} -png -singlefile \"{2}\" \"{3}\"", mBaseObject.ImgRenderQuality, PageNumber + 1, mBaseObject.PdfFile, root));
                    pi.UseShellExecute = false;
                    pi.CreateNoWindow = true;
                    using (Process p = Process.Start(pi)) { p.WaitForExit(); }
                    File.Move(root + ".png", pageTempFile);
                }
                using (Bitmap b = new Bitmap(pageTempFile))
                {
                    return new Bitmap(b);
                }
            }
        }

        /// <summary>Deletes the page picture and the images' files.</summary>
        public void Dispose()
        {
            if (pageTempFile != null) File.Delete(pageTempFile);
            foreach (EPDFImgObject img in Images)
            {
                if (img.TempPath != null) File.Delete(img.TempPath);
            }
        }
    }

    /// <summary>
    /// A piece of text of a page with its place in mm: PosX_Ini/PosX_Fim the left and right ends
    /// of its last letter, PosY that letter's top down from the top of the page, PosX where it
    /// stands (PosX_Ini, or PosX_Fim when it is right-aligned with a neighbour of its column,
    /// mDoAlign). Ordered top to bottom, then left to right.
    /// </summary>
    public class EPDFTextObject : IComparable
    {
        public string TextContent = "";
        public double PosX_Ini;
        public double PosX_Fim;
        public double PosY;
        private double? mPosX;
        internal bool mDoAlign = false;

        public double PosX
        {
            get { return mPosX ?? PosX_Ini; }
            set { mPosX = value; }
        }

        public bool DoAlign { get { return mDoAlign; } }

        /// <summary>The column the text belongs to: texts that end at the same X.</summary>
        internal string mColName
        {
            get { return "X" + PosX_Fim.ToString(CultureInfo.InvariantCulture); }
        }

        public int CompareTo(object obj)
        {
            EPDFTextObject other = obj as EPDFTextObject;
            if (other == null) return -10;
            int r = PosY.CompareTo(other.PosY);
            return r != 0 ? r : PosX_Ini.CompareTo(other.PosX_Ini);
        }
    }
}
