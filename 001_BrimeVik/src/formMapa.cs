/*
 * Hosts a GMap.NET map on a form, shows the cursor's latitude, longitude and the zoom level in the
 * status strip, and passes map clicks, double clicks, marker hovers and mouse moves on to its own
 * public events. Everything is set up in the Load handler: handlers are attached, the marks,
 * bordas and rotas overlays are created and the stored zoom is applied. AddMarca and RemoveMarca
 * therefore need the form loaded first, and after FormClosing the overlays are null again. While
 * tiles are loading, marker clicks, marker hovers and double clicks are ignored; mouse moves are
 * not.
 */
using System;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.ToolTips;
using GMap.NET.MapProviders;
using System.Drawing;
using GMap.NET.WindowsForms.Markers;

//https://greatmaps.codeplex.com/

namespace BrimeVik
{
    public partial class formMapa : Form
    {
        public formMapa()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These events are raised only from the map handlers below. Marker events pass the
        /// GMapMarker, double click passes the mouse args plus the clicked PointLatLng, and mouse
        /// move passes only the PointLatLng.
        /// </summary>
        public event CMaps_MouseDoubleClickEventHandler On_MouseDoubleClick;
        public event CMaps_MouseMoveEventHandler On_MouseMove;
        public event CMaps_OnMarkerClickEventHandler On_MarkerClick;
        public event CMaps_OnMarkerClickEventHandler On_MarkerEnter;

        /// <summary>
        /// Applied to the map once, in Load, so it must be set through _Zoom before the form is
        /// shown.
        /// </summary>
        double m_zoom = 1;

        /// <summary>
        /// True from OnTileLoadStart until OnTileLoadComplete; the click, marker-enter and
        /// double-click handlers return early while it is set.
        /// </summary>
        bool m_carregando = false;
        /// <summary>
        /// Set to true at the end of Load and back to false in FormClosed; read through _Visible.
        /// </summary>
        bool m_formvisible = false;
        private void formMapa_Load(object sender, EventArgs e)
        {
            gMap.DragButton = MouseButtons.Left;
            gMap.MouseMove += new MouseEventHandler(gMap_MouseMove);
            this.gMap.OnMarkerClick +=new GMap.NET.WindowsForms.MarkerClick(gMap_OnMarkerClick);
            this.gMap.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.gMap_MouseDoubleClick);
            this.gMap.OnMarkerEnter += new GMap.NET.WindowsForms.MarkerEnter(this.gMap_OnMarkerEnter);
            gMap.OnTileLoadStart += new TileLoadStart(gMap_OnTileLoadStart);
            gMap.OnTileLoadComplete += new TileLoadComplete(gMap_OnTileLoadComplete);
            gMap.OnMapZoomChanged += new MapZoomChanged(gMap_OnMapZoomChanged);
            this.FormClosing += new FormClosingEventHandler(formMapa_FormClosing);
            this.FormClosed += new FormClosedEventHandler(formMapa_FormClosed);

            m_marks = new GMapOverlay("marks");
            m_bordas = new GMapOverlay("bordas");
            m_rotas = new GMapOverlay("rotas");

            gMap.MarkersEnabled = true;
            gMap.Manager.Mode = GMap.NET.AccessMode.ServerAndCache;
            gMap.EmptyTileText = "Não existem imagens desta localização para este nível de zoom!";
            gMap.Overlays.Add(m_marks);
            gMap.Overlays.Add(m_bordas);
            gMap.Overlays.Add(m_rotas);
            gMap.ShowCenter = false;
            gMap.Zoom = m_zoom;
            m_formvisible = true;

            gMap_OnMapZoomChanged();//Para já atualizar a label do zoom
        }

        
        /// <summary>
        /// Last cursor position converted to map coordinates; refreshed on every mouse move.
        /// </summary>
        PointLatLng m_pontoactual;
        private void SetLabelLatLng()
        {
            this.labelLat.Text = String.Format("LAT:{0}", m_pontoactual.Lat);
            this.labelLng.Text = String.Format("LNG:{0}", m_pontoactual.Lng);
        }

        void gMap_OnMapZoomChanged()
        {
            this.labelZoom.Text = String.Format("Zoom :{0}", gMap.Zoom);
        }
        
        private void formMapa_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_formvisible = false;
        }

        public bool _Visible { get { return m_formvisible; } }

        GMapOverlay m_marks;
        GMapOverlay m_bordas;
        GMapOverlay m_rotas;
        private void Rota(double latini, double lngini, double latfim, double lngfim)
        {
                        
        }

        /// <summary>
        /// Each -= builds a new delegate, which still removes the handler because delegates compare
        /// equal by target and method. After this runs the overlays are null, so a later AddMarca
        /// or RemoveMarca throws NullReferenceException. The handler also removes itself, so it
        /// runs only once.
        /// </summary>
        private void formMapa_FormClosing(object sender, FormClosingEventArgs e)
        {
            gMap.MouseMove -= new MouseEventHandler(gMap_MouseMove);
            this.gMap.OnMarkerClick -= new GMap.NET.WindowsForms.MarkerClick(gMap_OnMarkerClick);
            this.gMap.MouseDoubleClick -= new System.Windows.Forms.MouseEventHandler(this.gMap_MouseDoubleClick);
            this.gMap.OnMarkerEnter -= new GMap.NET.WindowsForms.MarkerEnter(this.gMap_OnMarkerEnter);
            gMap.OnTileLoadStart -= new TileLoadStart(gMap_OnTileLoadStart);
            gMap.OnTileLoadComplete -= new TileLoadComplete(gMap_OnTileLoadComplete);
            gMap.OnMapZoomChanged -= new MapZoomChanged(gMap_OnMapZoomChanged);
            m_marks = null;
            m_bordas = null;
            m_rotas = null;
            gMap.Dispose();
            FormClosing -= new FormClosingEventHandler(formMapa_FormClosing);
        }


        void gMap_OnMarkerClick(GMapMarker item, MouseEventArgs e)
        {
            if (m_carregando) return;
            if (On_MarkerClick != null)
            {
                this.On_MarkerClick(item);
            }
        }

        void gMap_OnTileLoadComplete(long ElapsedMilliseconds)
        {
            m_carregando = false;
        }

        void gMap_OnTileLoadStart()
        {
            m_carregando = true;
        }

        /// <summary>
        /// The colour code is compared case-insensitively: "r" or "R" gives a red dot, "g" or "G" a
        /// green dot, and any other value an arrow. A null code throws at ToUpper. The Tag string
        /// is what RemoveMarca later matches on.
        /// </summary>
        public void AddMarca(double Lat, double Lng,string ToolTip,string Tag,string cor_R_G_X)
        {
            PointLatLng point = new PointLatLng(Lat, Lng);
            GMarkerGoogle marker;

            if (cor_R_G_X.ToUpper() == "R")
            {
                marker = new GMarkerGoogle(point, GMarkerGoogleType.red_dot);
            }
            else if (cor_R_G_X.ToUpper() == "G")
            {
                marker = new GMarkerGoogle(point, GMarkerGoogleType.green_dot);
            }
            else
            {
                marker = new GMarkerGoogle(point, GMarkerGoogleType.arrow);
            }
            
            
            marker.Size = new System.Drawing.Size(32, 32);
            marker.ToolTipText = ToolTip;
            marker.ToolTipMode = MarkerTooltipMode.OnMouseOver;
            marker.Tag = Tag;

            this.m_marks.Markers.Add(marker);
        }

        /// <summary>
        /// Only m_marks and m_bordas are searched. In each one, just the first matching marker is
        /// removed, so duplicates added with the same position and tag stay. When nothing matches,
        /// nothing changes.
        /// </summary>
        public void RemoveMarca(double Lat, double Lng, string Tag)
        {
            int i,j;
            i = FindMarker(m_marks, Lat, Lng, Tag);
            j = FindMarker(m_bordas, Lat, Lng, Tag);

            if (i != -1)
            { this.m_marks.Markers.RemoveAt(i); }

            if (j != -1)
            { this.m_bordas.Markers.RemoveAt(j); }
        }


        /// <summary>
        /// Matches on exact double equality and object.Equals on the tag. A marker added at (41.1,
        /// -8.6, "A") is found only with those same values; 41.10001 returns -1.
        /// </summary>
        private int FindMarker(GMapOverlay source, double lat, double lng, string Tag)
        {
            for (int i = 0; i < source.Markers.Count; i++)
            {
                GMapMarker existingMarker = source.Markers[i];

                if (existingMarker.Position.Lat == lat && existingMarker.Position.Lng == lng && Equals(existingMarker.Tag, Tag))
                {
                    return i;
                }
            }
            return -1;
        }

        public string _Titulo
        {
            get { return this.Text; }
            set { this.Text = value; }
        }

        public int _MinZoom
        {
            get { return gMap.MinZoom; }
            set { gMap.MinZoom = value; }
        }



        public int _MaxZoom
        {
            get { return gMap.MaxZoom; }
            set { gMap.MaxZoom = value; }
        }

        /// <summary>
        /// Only stores the value; once Load has run, setting it no longer changes the map.
        /// </summary>
        public double _Zoom
        {
            get { return m_zoom; }
            set { m_zoom = value; }
        }

        /// <summary>
        /// Reads and writes the live map centre, so a read after the user drags the map returns the
        /// current centre, not the initial one.
        /// </summary>
        public PointLatLng _InitialPosition
        {
            get { return gMap.Position; }
            set { gMap.Position = value; }
        }

        /// <summary>
        /// O Tipo de mapa que irá aparecer.
        /// </summary>

        public GMapProvider _MapType
        {
            get { return gMap.MapProvider; }
            set { gMap.MapProvider = value; }
        }

        private void gMap_OnMarkerEnter(GMapMarker item)
        {
            if (m_carregando) return;
            if (On_MarkerEnter != null)
            {
                this.On_MarkerEnter(item);
            }
        }

        /// <summary>
        /// base.OnMouseDoubleClick raises the form's own MouseDoubleClick event with map-relative
        /// coordinates, before the loading check, so that event fires even while tiles load.
        /// </summary>
        private void gMap_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (m_carregando) return;
            if (On_MouseDoubleClick != null)
            {
                this.On_MouseDoubleClick(e, this.gMap.FromLocalToLatLng(e.X, e.Y));
            }
        }

        /// <summary>
        /// Converts the pixel position to coordinates, then updates the labels and raises
        /// On_MouseMove with a second, identical conversion.
        /// </summary>
        private void gMap_MouseMove(object sender, MouseEventArgs e)
        {
            this.m_pontoactual = gMap.FromLocalToLatLng(e.X, e.Y);
            SetLabelLatLng();
            if (this.On_MouseMove != null)
            {
                this.On_MouseMove(gMap.FromLocalToLatLng(e.X, e.Y));
            }
        }
    }
}
