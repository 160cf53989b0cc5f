// Stand-in for GMap.NET's Windows Forms map control (GMap.NET.WindowsForms.GMapControl): converts
// between control points and latitude/longitude (Web Mercator), draws the overlays' markers and
// raises the marker, mouse, zoom and tile events. There is no tile source (no network calls):
// every tile is drawn as an empty square with EmptyTileText.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsForms
{
    public class GMapControl : UserControl
    {
        PointLatLng m_position;
        double m_zoom;
        GMapProvider m_provider = GMapProviders.GoogleMap;
        Point m_dragStart;
        double m_dragX, m_dragY;
        bool m_mouseDown, m_dragging;

        public GMapControl()
        {
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);
            BackColor = Color.WhiteSmoke;
            Manager = new GMaps();
            Overlays = new OverlayCollection(this);
            MinZoom = 2;
            MaxZoom = 17;
            MarkersEnabled = true;
            DragButton = MouseButtons.Right;
            EmptyTileText = "We are sorry, but we don't\nhave imagery at this zoom\nlevel for this region.";
        }

        public event MarkerClick OnMarkerClick;
        public event MarkerEnter OnMarkerEnter;
        public event TileLoadStart OnTileLoadStart;
        public event TileLoadComplete OnTileLoadComplete;
        public event MapZoomChanged OnMapZoomChanged;

        public GMaps Manager { get; private set; }
        public OverlayCollection Overlays { get; private set; }
        /// <summary>
        /// Never set in the constructor, so it starts false and the map cannot be dragged until a
        /// caller turns it on; GMap.NET's control allows dragging from the start.
        /// </summary>
        public bool CanDragMap { get; set; }
        /// <summary>
        /// GrayScaleMode, RoutesEnabled, ShowTileGridLines and ShowCenter are only stored here and
        /// OnPaint reads none of them, whereas GMap.NET's control grays its tiles, draws routes,
        /// outlines each tile and draws a centre cross when they are set.
        /// </summary>
        public bool GrayScaleMode { get; set; }
        public bool MarkersEnabled { get; set; }
        public bool RoutesEnabled { get; set; }
        public bool ShowTileGridLines { get; set; }
        public bool ShowCenter { get; set; }
        public int MinZoom { get; set; }
        public int MaxZoom { get; set; }
        public MouseWheelZoomType MouseWheelZoomType { get; set; }
        public MouseButtons DragButton { get; set; }
        public string EmptyTileText { get; set; }

        /// <summary>Kept within MinZoom..MaxZoom.</summary>
        public double Zoom
        {
            get { return m_zoom; }
            set
            {
                double z = Math.Max(MinZoom, Math.Min(MaxZoom, value));
                if (z == m_zoom) return;
                m_zoom = z;
                LoadTiles();
                if (OnMapZoomChanged != null) OnMapZoomChanged();
            }
        }

        /// <summary>The point shown at the centre of the control.</summary>
        public PointLatLng Position
        {
            get { return m_position; }
            set
            {
                m_position = value;
                LoadTiles();
            }
        }

        public GMapProvider MapProvider
        {
            get { return m_provider; }
            set
            {
                m_provider = value;
                LoadTiles();
            }
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            double cx, cy;
            Mercator.ToPixel(m_position, m_zoom, out cx, out cy);
            return Mercator.FromPixel(cx + x - Width / 2, cy + y - Height / 2, m_zoom);
        }

        public Point FromLatLngToLocal(PointLatLng point)
        {
            double cx, cy, x, y;
            Mercator.ToPixel(m_position, m_zoom, out cx, out cy);
            Mercator.ToPixel(point, m_zoom, out x, out y);
            return new Point((int)Math.Round(x - cx + Width / 2), (int)Math.Round(y - cy + Height / 2));
        }

        /// <summary>Asks the manager for the visible tiles, between OnTileLoadStart and
        /// OnTileLoadComplete, and redraws.</summary>
        void LoadTiles()
        {
            // Both tile events are raised synchronously here, before this method returns; GMap.NET
            // loads tiles on background threads and raises OnTileLoadComplete once they have
            // arrived.
            if (!IsHandleCreated) return;
            Stopwatch sw = Stopwatch.StartNew();
            if (OnTileLoadStart != null) OnTileLoadStart();
            ForEachTile((tile, x, y, z) => Manager.GetTile(m_provider, z, x, y));
            if (OnTileLoadComplete != null) OnTileLoadComplete(sw.ElapsedMilliseconds);
            Invalidate();
        }

        /// <summary>Calls <paramref name="f"/> with the area and number of each tile in view.</summary>
        void ForEachTile(Func<Rectangle, long, long, int, Image> f)
        {
            int z = (int)Math.Floor(m_zoom);
            double size = Mercator.TileSize * Math.Pow(2, m_zoom - z), cx, cy;
            long n = 1L << z;
            Mercator.ToPixel(m_position, m_zoom, out cx, out cy);
            double left = cx - Width / 2, top = cy - Height / 2;
            long x0 = Math.Max(0, (long)Math.Floor(left / size)), y0 = Math.Max(0, (long)Math.Floor(top / size));
            for (long x = x0; x < n && x * size < left + Width; x++)
                for (long y = y0; y < n && y * size < top + Height; y++)
                    f(new Rectangle((int)Math.Round(x * size - left), (int)Math.Round(y * size - top), (int)Math.Ceiling(size), (int)Math.Ceiling(size)), x, y, z);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            LoadTiles();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            LoadTiles();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (Font font = new Font(FontFamily.GenericSansSerif, 8f))
            using (StringFormat center = new StringFormat { Alignment = StringAlignment.Center })
            using (Brush empty = new SolidBrush(Color.Navy))
            using (Pen border = new Pen(Color.White))
            {
                ForEachTile((tile, x, y, z) =>
                {
                    Image img = Manager.GetTile(m_provider, z, x, y);
                    if (img != null)
                    {
                        g.DrawImage(img, tile);
                        return img;
                    }
                    g.FillRectangle(empty, tile);
                    g.DrawRectangle(border, tile);
                    SizeF s = g.MeasureString(EmptyTileText, font, tile.Width);
                    g.DrawString(EmptyTileText, font, Brushes.White, new RectangleF(tile.X, tile.Y + (tile.Height - s.Height) / 2, tile.Width, s.Height), center);
                    return null;
                });
                g.DrawString(m_provider.Copyright, font, Brushes.Black, 4, Height - 16);
            }
            if (MarkersEnabled)
            {
                foreach (GMapOverlay o in Overlays)
                    foreach (GMapMarker m in o.Markers)
                        m.OnRender(g, FromLatLngToLocal(m.Position));
                foreach (GMapOverlay o in Overlays)
                    foreach (GMapMarker m in o.Markers)
                        if (m.IsMouseOver && m.ToolTipMode == MarkerTooltipMode.OnMouseOver && !string.IsNullOrEmpty(m.ToolTipText) && m.ToolTip != null)
                            m.ToolTip.OnRender(g, m.ToolTipText, m.LocalArea(FromLatLngToLocal(m.Position)));
            }
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (CanDragMap && e.Button == DragButton)
            {
                m_mouseDown = true;
                m_dragging = false;
                m_dragStart = e.Location;
                Mercator.ToPixel(m_position, m_zoom, out m_dragX, out m_dragY);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_mouseDown = false;
            base.OnMouseUp(e);
        }

        /// <summary>Drags the map, and raises OnMarkerEnter for each marker the mouse comes onto.</summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_mouseDown && (m_dragging || Math.Abs(e.X - m_dragStart.X) + Math.Abs(e.Y - m_dragStart.Y) > 3))
            {
                m_dragging = true;
                Position = Mercator.FromPixel(m_dragX - (e.X - m_dragStart.X), m_dragY - (e.Y - m_dragStart.Y), m_zoom);
            }
            else if (MarkersEnabled)
            {
                bool changed = false;
                foreach (GMapOverlay o in Overlays)
                    foreach (GMapMarker m in o.Markers)
                    {
                        bool over = m.LocalArea(FromLatLngToLocal(m.Position)).Contains(e.X, e.Y);
                        if (over == m.IsMouseOver) continue;
                        m.IsMouseOver = over;
                        changed = true;
                        if (over && OnMarkerEnter != null) OnMarkerEnter(m);
                    }
                if (changed) Invalidate();
            }
            base.OnMouseMove(e);
        }

        /// <summary>Raises OnMarkerClick for the first marker of each overlay under the mouse,
        /// unless the map was dragged.</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            if (!m_dragging && MarkersEnabled)
            {
                for (int i = Overlays.Count - 1; i >= 0; i--)
                    foreach (GMapMarker m in Overlays[i].Markers)
                        if (m.LocalArea(FromLatLngToLocal(m.Position)).Contains(e.X, e.Y))
                        {
                            if (OnMarkerClick != null) OnMarkerClick(m, e);
                            break;
                        }
            }
            m_dragging = false;
            base.OnMouseClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (MouseWheelZoomType == MouseWheelZoomType.MousePositionAndCenter)
                Position = FromLocalToLatLng(e.X, e.Y);
            Zoom = Math.Round(m_zoom) + Math.Sign(e.Delta);
            base.OnMouseWheel(e);
        }

        public class OverlayCollection : Collection<GMapOverlay>
        {
            readonly GMapControl m_control;

            internal OverlayCollection(GMapControl control)
            {
                m_control = control;
            }

            protected override void InsertItem(int index, GMapOverlay item)
            {
                item.Control = m_control;
                base.InsertItem(index, item);
                m_control.Invalidate();
            }
        }
    }
}
