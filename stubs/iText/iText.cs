// Stand-in for iText 7 (itext.kernel), which no package source serves: only the types and members
// that 002_CyveVel calls. The reading of pages, letters with their positions and images is handed
// on to PdfPig. Coordinates are PDF user space (points, origin bottom left), as in iText.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pig = UglyToad.PdfPig;

namespace iText.Kernel.Geom
{
    public class Rectangle
    {
        private readonly float x, y, width, height;
        public Rectangle(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        internal Rectangle(Pig.Core.PdfRectangle r) : this((float)r.Left, (float)r.Bottom, (float)r.Width, (float)r.Height) { }
        public float GetWidth() { return width; }
        public float GetHeight() { return height; }
        public float GetLeft() { return x; }
        public float GetRight() { return x + width; }
        public float GetTop() { return y + height; }
        public float GetBottom() { return y; }
    }

    public class Vector
    {
        private readonly float[] vals;
        public Vector(float x, float y, float z) { vals = new[] { x, y, z }; }
        /// <summary>0 = x, 1 = y, 2 = z.</summary>
        public float Get(int index) { return vals[index]; }
    }

    public class LineSegment
    {
        private readonly Vector start, end;
        public LineSegment(Vector start, Vector end) { this.start = start; this.end = end; }
        public Vector GetStartPoint() { return start; }
        public Vector GetEndPoint() { return end; }
        public Rectangle GetBoundingRectangle()
        {
            float x1 = Math.Min(start.Get(0), end.Get(0)), y1 = Math.Min(start.Get(1), end.Get(1));
            return new Rectangle(x1, y1, Math.Abs(end.Get(0) - start.Get(0)), Math.Abs(end.Get(1) - start.Get(1)));
        }
    }
}

namespace iText.Kernel.Pdf
{
    public class PdfReader
    {
        internal Pig.PdfDocument Document;
        public PdfReader(string filename) { Document = Pig.PdfDocument.Open(filename); }
        public void Close() { if (Document != null) { Document.Dispose(); Document = null; } }
    }

    public class PdfDocument
    {
        private readonly PdfReader reader;
        public PdfDocument(PdfReader reader) { this.reader = reader; }
        public int GetNumberOfPages() { return reader.Document.NumberOfPages; }
        /// <summary>pageNum starts at 1.</summary>
        public PdfPage GetPage(int pageNum) { return new PdfPage(reader.Document.GetPage(pageNum)); }
        public void Close() { reader.Close(); }
    }

    public class PdfPage
    {
        internal readonly Pig.Content.Page Page;
        internal PdfPage(Pig.Content.Page page) { Page = page; }
        public Geom.Rectangle GetMediaBox() { return new Geom.Rectangle(Page.MediaBox.Bounds); }
    }

    public class PdfString
    {
        private readonly string value;
        public PdfString(string value) { this.value = value; }
        /// <summary>The string's bytes in the system's default code page.</summary>
        public byte[] GetValueBytes() { return Encoding.Default.GetBytes(value); }
        public override string ToString() { return value; }
    }
}

namespace iText.Kernel.Pdf.Xobject
{
    public class PdfImageXObject
    {
        private readonly Pig.Content.IPdfImage image;
        internal PdfImageXObject(Pig.Content.IPdfImage image) { this.image = image; }
        public float GetWidth() { return image.WidthInSamples; }
        public float GetHeight() { return image.HeightInSamples; }
        private bool IsJpeg()
        {
            var filter = image.ImageDictionary.Data.TryGetValue("Filter", out var f) ? f.ToString() : "";
            return filter.Contains("DCTDecode");
        }
        /// <summary>The image as a file: JPEG data as stored, anything else as PNG.</summary>
        public byte[] GetImageBytes()
        {
            if (IsJpeg()) { return image.RawMemory.ToArray(); }
            byte[] png;
            if (image.TryGetPng(out png)) { return png; }
            throw new NotSupportedException("image cannot be decoded");
        }
        public string IdentifyImageFileExtension() { return IsJpeg() ? "jpg" : "png"; }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser
{
    using iText.Kernel.Geom;
    using iText.Kernel.Pdf.Canvas.Parser.Data;
    using iText.Kernel.Pdf.Canvas.Parser.Listener;

    public enum EventType { BEGIN_TEXT, RENDER_TEXT, END_TEXT, RENDER_IMAGE, RENDER_PATH, CLIP_PATH_CHANGED }

    /// <summary>
    /// Hands each text piece (the letters of one text-showing operator) and each image of a page to
    /// the listener, for the events it supports (null: all).
    /// </summary>
    public class PdfCanvasProcessor
    {
        private readonly IEventListener listener;
        public PdfCanvasProcessor(IEventListener eventListener) { listener = eventListener; }

        public void ProcessPageContent(PdfPage page)
        {
            ICollection<EventType> supported = listener.GetSupportedEvents();
            if (supported == null || supported.Contains(EventType.RENDER_TEXT))
            {
                foreach (var piece in page.Page.Letters.GroupBy(l => l.TextSequence))
                {
                    listener.EventOccurred(new TextRenderInfo(piece.ToList()), EventType.RENDER_TEXT);
                }
            }
            if (supported == null || supported.Contains(EventType.RENDER_IMAGE))
            {
                foreach (var image in page.Page.GetImages())
                {
                    listener.EventOccurred(new ImageRenderInfo(image), EventType.RENDER_IMAGE);
                }
            }
        }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser.Data
{
    using iText.Kernel.Geom;
    using iText.Kernel.Pdf.Xobject;

    public interface IEventData { }

    public class TextRenderInfo : IEventData
    {
        private readonly IList<Pig.Content.Letter> letters;
        internal TextRenderInfo(IList<Pig.Content.Letter> letters) { this.letters = letters; }
        public string GetText() { return string.Concat(letters.Select(l => l.Value)); }
        public PdfString GetPdfString() { return new PdfString(GetText()); }
        /// <summary>One render info a character.</summary>
        public IList<TextRenderInfo> GetCharacterRenderInfos()
        {
            return letters.Select(l => new TextRenderInfo(new[] { l })).ToList();
        }
        /// <summary>From the first letter's baseline start to the last letter's baseline end.</summary>
        public LineSegment GetBaseline()
        {
            var s = letters[0].StartBaseLine;
            var e = letters[letters.Count - 1].EndBaseLine;
            return new LineSegment(new Vector((float)s.X, (float)s.Y, 1), new Vector((float)e.X, (float)e.Y, 1));
        }
    }

    public class ImageRenderInfo : IEventData
    {
        private readonly Pig.Content.IPdfImage image;
        internal ImageRenderInfo(Pig.Content.IPdfImage image) { this.image = image; }
        public PdfImageXObject GetImage() { return new PdfImageXObject(image); }
        /// <summary>The image's lower left corner on the page.</summary>
        public Vector GetStartPoint() { return new Vector((float)image.Bounds.Left, (float)image.Bounds.Bottom, 1); }
        /// <summary>Area the image covers on the page, in square user-space units.</summary>
        public float GetArea() { return (float)(image.Bounds.Width * image.Bounds.Height); }
    }
}

namespace iText.Kernel.Pdf.Canvas.Parser.Listener
{
    using iText.Kernel.Pdf.Canvas.Parser.Data;

    public interface IEventListener
    {
        void EventOccurred(IEventData data, EventType type);
        ICollection<EventType> GetSupportedEvents();
    }

    public interface ITextExtractionStrategy : IEventListener
    {
        string GetResultantText();
    }

    /// <summary>Gathers the page's text pieces in the order they come.</summary>
    public class LocationTextExtractionStrategy : ITextExtractionStrategy
    {
        private readonly StringBuilder text = new StringBuilder();
        public virtual void EventOccurred(IEventData data, EventType type)
        {
            if (type == EventType.RENDER_TEXT) { text.Append(((TextRenderInfo)data).GetText()); }
        }
        public virtual ICollection<EventType> GetSupportedEvents() { return null; }
        public virtual string GetResultantText() { return text.ToString(); }
    }
}

// Namespaces that 002's cSeres names in its using lines and uses no type of.
namespace iText.Kernel.XMP { internal class XMPNamespace { } }
namespace iText.Kernel.XMP.Options { internal class XMPNamespace { } }
namespace iText.Kernel.XMP.Impl.XPath { internal class XMPNamespace { } }
