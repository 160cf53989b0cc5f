/*
 * Collects positioned text runs and images from a PDF page while iText's content parser walks it.
 * EventOccurred sends RENDER_TEXT events to Event_RENDER_TEXT, which adds one EPDFTextObject per
 * run to mTextObjs. It sends RENDER_IMAGE events to code that writes each non-empty image to a
 * temp file and adds an EPDFImgObject to mImgs. Call SetBaseObject before parsing: its page height
 * flips Y so it counts down from the top, and its base object, when set, converts coordinates with
 * Convert_Pix_Mm.
 */
using iText.Kernel.Geom;
using iText.Kernel.Pdf.Canvas.Parser;
using iText.Kernel.Pdf.Canvas.Parser.Data;
using iText.Kernel.Pdf.Canvas.Parser.Listener;
using iText.Kernel.Pdf.Xobject;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;

namespace CyveVel {
    public class PositionAndTextExtractionStrategy : LocationTextExtractionStrategy, ITextExtractionStrategy,IEventListener {
        internal List<EPDFTextObject> mTextObjs = new List<EPDFTextObject>();
        internal List<EPDFImgObject> mImgs = new List<EPDFImgObject>();

        private EPDFContents mBaseObject = null;
        /// <summary>
        /// Both sizes stay zero until SetBaseObject runs, so without it PosY comes out as the
        /// negated PDF Y value.
        /// </summary>
        private float mPageWidth = 0;
        private float mPageHeight = 0;
        
        public void SetBaseObject(EPDFContents baseObj, float PageWidth, float PageHeight) {
            mBaseObject = baseObj;
            mPageWidth = PageWidth;
            mPageHeight = PageHeight;
        }
        string ITextExtractionStrategy.GetResultantText() {
            return (base.GetResultantText());
        }
        private void Event_RENDER_TEXT(IEventData data) {
           

            TextRenderInfo renderInfo = (TextRenderInfo)data;

            var charactersRenderInfo = renderInfo.GetCharacterRenderInfos();

            // The text comes from the raw bytes of the PDF string decoded with the process default
            // encoding, not from the font's Unicode mapping.
            string texto = System.Text.Encoding.Default.GetString(renderInfo.GetPdfString().GetValueBytes());

            if (charactersRenderInfo != null) {
                if (charactersRenderInfo.Count > 0) {
                    // Only the last glyph sets the position, so PosX_Ini and PosX_Fim span that
                    // glyph's baseline rather than the whole run; runs with no glyphs add nothing.
                    var lastCharacterRenderInfo = charactersRenderInfo[charactersRenderInfo.Count - 1];
                    var lastCharacterBaseLine = lastCharacterRenderInfo.GetBaseline();
                    var lastCharacterBounds = lastCharacterBaseLine.GetBoundingRectangle();

                    EPDFTextObject o = new EPDFTextObject();
                    o.TextContent = texto;
                    o.PosX_Ini = lastCharacterBounds.GetLeft();
                    o.PosX_Fim = lastCharacterBounds.GetRight();
                    // The baseline rectangle has no height, so its top is the baseline Y; a
                    // baseline at 700 on an 842-high page gives PosY 142.
                    o.PosY = mPageHeight - lastCharacterBounds.GetTop();

                    if (mBaseObject != null) {
                        // Convert.ToInt32 rounds each value to the nearest whole number before
                        // conversion, so 72.6 becomes 73 and any fraction is lost.
                        o.PosX_Ini = mBaseObject.Convert_Pix_Mm(Convert.ToInt32(o.PosX_Ini));
                        o.PosX_Fim = mBaseObject.Convert_Pix_Mm(Convert.ToInt32(o.PosX_Fim));
                        o.PosY = mBaseObject.Convert_Pix_Mm(Convert.ToInt32(o.PosY));
                    }
                    this.mTextObjs.Add(o);
                }
            }
        }
        


        void IEventListener.EventOccurred(IEventData data, EventType type) {


            if (type.Equals(EventType.RENDER_TEXT)) {
                Event_RENDER_TEXT(data);
            } else if (type.Equals(EventType.RENDER_IMAGE)) {
                ImageRenderInfo image = (ImageRenderInfo)data;
                PdfImageXObject refPdfImage = image.GetImage();
                // Images with zero width or height are skipped entirely.
                if (refPdfImage.GetHeight() != 0 && refPdfImage.GetWidth() != 0) {
                    byte[] tempBytes = refPdfImage.GetImageBytes();
                    String fileExtension = refPdfImage.IdentifyImageFileExtension();
                    using (MemoryStream ms = new MemoryStream()) {
                        ms.Write(tempBytes, 0, tempBytes.Length);
                        ms.Position = 0;
                        EPDFImgObject o = new EPDFImgObject();
                        // System.Drawing must be able to decode the extracted bytes, or the Bitmap
                        // constructor throws.
                        Bitmap img = new Bitmap(ms);
                        var tempfile = System.IO.Path.GetTempFileName();
                        img.Save(tempfile);
                        // The temp file is left on disk; whoever reads TempPath owns it.
                        o.TempPath = tempfile;
                        img.Dispose();
                        Vector startPoint = image.GetStartPoint();
                        o.PosX = startPoint.Get(0);
                        // The start point is the transformed origin of the image, its lower-left
                        // corner in PDF space, flipped here to count from the top.
                        o.PosY = mPageHeight - startPoint.Get(1);
                        o.Area = image.GetArea();
                        if (mBaseObject != null) {
                            o.PosX = mBaseObject.Convert_Pix_Mm(Convert.ToInt32(o.PosX));
                            o.PosY = mBaseObject.Convert_Pix_Mm(Convert.ToInt32(o.PosY));
                            o.Area = mBaseObject.Convert_Pix_Mm(Convert.ToInt32(o.Area));
                        }
                        o.FileExtension = fileExtension;
                        ms.Flush();
                        mImgs.Add(o);
                    }
                }
            }
        }
        /// <summary>
        /// Whatever the base strategy reports decides which events the parser delivers here.
        /// </summary>
        ICollection<EventType> IEventListener.GetSupportedEvents() {
            return (base.GetSupportedEvents());
        }
        /// <summary>
        /// Returns the live list, so callers see later additions and may change it.
        /// </summary>
        public List<EPDFTextObject> TextObjs {
            get {
                return mTextObjs;
            }
        }
        public StringBuilder PathRenderResult = new StringBuilder();
    }
}
