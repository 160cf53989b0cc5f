// Stand-in for GMap.NET's overlays, markers and tooltips (GMap.NET.WindowsForms): the members
// 001_BrimeVik uses, drawn with GDI+.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using GMap.NET.WindowsForms.ToolTips;

namespace GMap.NET.WindowsForms
{
    public delegate void MarkerClick(GMapMarker item, System.Windows.Forms.MouseEventArgs e);
    public delegate void MarkerEnter(GMapMarker item);

    public enum MarkerTooltipMode
    {
        OnMouseOver,
    }

    public class GMapOverlay
    {
        public GMapOverlay(string id)
        {
            Id = id;
            Markers = new MarkerCollection(this);
        }

        public string Id { get; private set; }
        public MarkerCollection Markers { get; private set; }
        internal GMapControl Control { get; set; }

        public class MarkerCollection : Collection<GMapMarker>
        {
            readonly GMapOverlay m_overlay;

            internal MarkerCollection(GMapOverlay overlay)
            {
                m_overlay = overlay;
            }

            protected override void InsertItem(int index, GMapMarker item)
            {
                base.InsertItem(index, item);
                if (m_overlay.Control != null) m_overlay.Control.Invalidate();
            }

            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                if (m_overlay.Control != null) m_overlay.Control.Invalidate();
            }
        }
    }

    public abstract class GMapMarker
    {
        protected GMapMarker(PointLatLng pos)
        {
            Position = pos;
            ToolTip = new GMapToolTip();
        }

        public PointLatLng Position { get; set; }
        public Size Size { get; set; }
        public string ToolTipText { get; set; }
        public MarkerTooltipMode ToolTipMode { get; set; }
        public GMapToolTip ToolTip { get; set; }
        public object Tag { get; set; }
        public bool IsMouseOver { get; internal set; }

        /// <summary>The marker's area on the control when its position is drawn at <paramref name="local"/>:
        /// the tip of the marker is at the position.</summary>
        public virtual Rectangle LocalArea(Point local)
        {
            // Here the area's bottom centre is always the position; in GMap.NET the area's
            // top-left corner is the projected point shifted by the marker's Offset, and
            // GMarkerGoogle sets that Offset so its tip lands on the point.
            return new Rectangle(local.X - Size.Width / 2, local.Y - Size.Height, Size.Width, Size.Height);
        }

        public abstract void OnRender(Graphics g, Point local);
    }
}

namespace GMap.NET.WindowsForms.Markers
{
    public enum GMarkerGoogleType
    {
        arrow,
        red_dot,
        green_dot,
    }

    /// <summary>A pin (red or green dot) or a down arrow whose tip marks the position.</summary>
    public class GMarkerGoogle : GMapMarker
    {
        public GMarkerGoogle(PointLatLng p, GMarkerGoogleType type) : base(p)
        {
            Type = type;
            Size = new Size(20, 34);
        }

        public GMarkerGoogleType Type { get; private set; }

        public override void OnRender(Graphics g, Point local)
        {
            Rectangle r = LocalArea(local);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (Type == GMarkerGoogleType.arrow)
            {
                int w = r.Width, h = r.Height;
                Point[] arrow = {
                    new Point(r.X + w * 3 / 8, r.Y), new Point(r.X + w * 5 / 8, r.Y),
                    new Point(r.X + w * 5 / 8, r.Y + h / 2), new Point(r.Right, r.Y + h / 2),
                    new Point(local.X, local.Y), new Point(r.X, r.Y + h / 2),
                    new Point(r.X + w * 3 / 8, r.Y + h / 2) };
                using (Brush b = new SolidBrush(Color.Gold)) g.FillPolygon(b, arrow);
                using (Pen p = new Pen(Color.Black)) g.DrawPolygon(p, arrow);
                return;
            }
            Color c = Type == GMarkerGoogleType.red_dot ? Color.Red : Color.LimeGreen;
            int d = System.Math.Min(r.Width, r.Height * 2 / 3), x = local.X - d / 2;
            Point[] tail = { new Point(x + d / 8, r.Y + d * 3 / 4), new Point(x + d - d / 8, r.Y + d * 3 / 4), new Point(local.X, local.Y) };
            using (Brush b = new SolidBrush(c))
            {
                g.FillPolygon(b, tail);
                g.FillEllipse(b, x, r.Y, d, d);
            }
            using (Pen p = new Pen(Color.Black)) g.DrawEllipse(p, x, r.Y, d, d);
            using (Brush b = new SolidBrush(Color.Black)) g.FillEllipse(b, x + d * 3 / 8, r.Y + d * 3 / 8, d / 4, d / 4);
        }
    }
}

namespace GMap.NET.WindowsForms.ToolTips
{
    /// <summary>Draws a marker's tooltip text in a box to the right of its area.</summary>
    public class GMapToolTip
    {
        public Font Font = new Font(FontFamily.GenericSansSerif, 9f, FontStyle.Bold);

        public virtual void OnRender(Graphics g, string text, Rectangle markerArea)
        {
            SizeF s = g.MeasureString(text, Font);
            RectangleF box = new RectangleF(markerArea.Right + 4, markerArea.Y, s.Width + 8, s.Height + 6);
            using (Brush b = new SolidBrush(Color.FromArgb(230, Color.White))) g.FillRectangle(b, box);
            using (Pen p = new Pen(Color.Navy)) g.DrawRectangle(p, box.X, box.Y, box.Width, box.Height);
            using (Brush b = new SolidBrush(Color.Navy)) g.DrawString(text, Font, b, box.X + 4, box.Y + 3);
        }
    }
}
