/*
 * Wraps a GMap.NET map window for COM hosts. Settings written to the properties are kept in fields
 * and copied to the window only when Show runs, so Init must come before Show and the settings
 * before Show. Markers go straight to the window. The window's mouse and marker events come back
 * as latitude, longitude, tooltip and tag values and are raised again as this component's own
 * events. ExisteInternet does not use the window: it probes a TCP endpoint with a time-out.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;

namespace BrimeVik
{
    /// <summary>
    /// Matches ICMaps_Events.OnDoubleClick.
    /// </summary>
    public delegate void DoubleClick_CMapsEventHandler(int button, double lat, double lng);

    /// <summary>
    /// Signatures of the window's events that Init hooks to the Form_ handlers below.
    /// </summary>
    public delegate void CMaps_MouseDoubleClickEventHandler(MouseEventArgs e, PointLatLng point);
    public delegate void CMaps_MouseMoveEventHandler(PointLatLng point);
    public delegate void CMaps_OnMarkerClickEventHandler(GMapMarker item);

    /// <summary>
    /// The map component offered to COM hosts: Init creates the map window, the properties are
    /// handed to it by Show, and the window's events are raised as ICMaps_Events.
    /// </summary>
    [ComVisible(true)]
    [Guid("5B0C8E3A-2D4F-4B7E-9C61-8A3F1E7D2C45")]
    [ProgId("BrimeVik.CMaps")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(ICMaps_Events))]
    public class CMaps : ICMaps
    {
        /// <summary>
        /// "host:port" that ExisteInternet tries to reach, from the environment variable
        /// BRIMEVIK_INTERNET_CHECK.
        /// </summary>
        public const string InternetCheckVariable = "BRIMEVIK_INTERNET_CHECK";
        const string InternetCheckDefault = "www.google.com:80";
        /// <summary>
        /// Milliseconds ExisteInternet waits for the connection.
        /// </summary>
        const int InternetCheckTimeout = 3000;
        /// <summary>
        /// Zoom range handed to the window by Show.
        /// </summary>
        const int MinZoom = 1;
        const int MaxZoom = 18;

        public event DoubleClick_CMapsEventHandler OnDoubleClick;
        public event MouseMove_CMapsEventHandler OnMouseMove;
        public event MarkerEnter_CMapsEventHandler OnMarkerEnter;
        public event MarkerClick_CMapsEventHandler OnMarkerClick;

        /// <summary>
        /// Null before Init and after Dispose; Show, AddMarca and RemoveMarca need it set.
        /// </summary>
        formMapa m_form;
        /// <summary>
        /// Starts at MinZoom, so Show without a Zoom setting shows the whole-world level.
        /// </summary>
        double m_zoom = 1;
        double m_lat;
        double m_lng;
        string m_titulo = "";
        string m_tipomapa = "map1";

        public void Init()
        {
            // Closes any window from an earlier Init, so calling Init again leaves one window with
            // one set of handlers.
            Dispose();
            m_form = new formMapa();
            m_form.On_MouseDoubleClick += Form_MouseDoubleClick;
            m_form.On_MouseMove += Form_MouseMove;
            m_form.On_MarkerClick += Form_MarkerClick;
            m_form.On_MarkerEnter += Form_MarkerEnter;
        }

        /// <summary>
        /// Shows the window Init created, owned by hWnd when it is not 0.
        /// </summary>
        public void Show(int hWnd, bool Maximized)
        {
            // Values are read at this moment; changing a property after Show does not reach the
            // shown window until Show runs again.
            m_form._Titulo = m_titulo;
            m_form._MinZoom = MinZoom;
            m_form._MaxZoom = MaxZoom;
            m_form._Zoom = m_zoom;
            m_form._InitialPosition = new PointLatLng(m_lat, m_lng);
            m_form._MapType = MapProvider(m_tipomapa);
            if (Maximized) m_form.WindowState = FormWindowState.Maximized;
            // Owner wraps the host's raw window handle as the IWin32Window that Form.Show needs to
            // set an owner.
            if (hWnd != 0) m_form.Show(new Owner(new IntPtr(hWnd)));
            else m_form.Show();
        }

        public void AddMarca(double Lat, double Lng, string ToolTip, string Tag, string cor_R_G_X)
        {
            m_form.AddMarca(Lat, Lng, ToolTip, Tag, cor_R_G_X);
        }

        public void RemoveMarca(double Lat, double Lng, string Tag)
        {
            m_form.RemoveMarca(Lat, Lng, Tag);
        }

        public double Zoom
        {
            get { return m_zoom; }
            set { m_zoom = value; }
        }

        public double Lat_Ini
        {
            get { return m_lat; }
            set { m_lat = value; }
        }

        public double Lng_Ini
        {
            get { return m_lng; }
            set { m_lng = value; }
        }

        public string TituloForm
        {
            get { return m_titulo; }
            set { m_titulo = value; }
        }

        /// <summary>
        /// map1, map2 and map3 are road maps of three sources; hib roads over imagery; sat imagery.
        /// </summary>
        public string TipoMapa_map1_map2_map3_hib_sat
        {
            get { return m_tipomapa; }
            set { m_tipomapa = value; }
        }

        public bool FormVisible
        {
            // False before Init and after Dispose, as well as when the window says it is hidden.
            get { return m_form != null && m_form._Visible; }
        }

        /// <summary>
        /// True when a TCP connection to BRIMEVIK_INTERNET_CHECK (default www.google.com:80) opens
        /// within 3 seconds.
        /// </summary>
        public bool ExisteInternet
        {
            get
            {
                string target = Environment.GetEnvironmentVariable(InternetCheckVariable);
                if (string.IsNullOrEmpty(target)) target = InternetCheckDefault;
                int colon = target.LastIndexOf(':');
                string host = target.Substring(0, colon);
                int port = int.Parse(target.Substring(colon + 1));
                // Closing the client ends a connection attempt still pending after the time-out.
                TcpClient client = new TcpClient();
                // Connect runs on a pool thread so that the Wait below can give up after the
                // time-out instead of blocking for the socket's own.
                Task<bool> connect = Task.Run(() =>
                {
                    client.Connect(host, port);
                    return true;
                });
                try
                {
                    // Wait returns false on time-out; a refused or failed connection faults the
                    // task, and Wait throws the AggregateException that is caught below.
                    return connect.Wait(InternetCheckTimeout) && connect.Result;
                }
                catch (AggregateException)
                {
                    return false;
                }
                finally
                {
                    client.Close();
                }
            }
        }

        public void Dispose()
        {
            // Does nothing when there is no window, so a second call or a call before Init has no
            // effect.
            if (m_form == null) return;
            if (!m_form.IsDisposed)
            {
                // A form the user already closed is disposed, so only a live one is closed and
                // disposed here.
                m_form.Close();
                m_form.Dispose();
            }
            m_form = null;
        }

        static GMapProvider MapProvider(string tipo)
        {
            // Null becomes "" and the case is ignored, so "MAP2" picks OpenStreetMap; "map1", null
            // and any unknown text all give GoogleMap.
            switch ((tipo ?? "").ToLower())
            {
                case "map2": return GMapProviders.OpenStreetMap;
                case "map3": return GMapProviders.BingMap;
                case "hib": return GMapProviders.GoogleHybridMap;
                case "sat": return GMapProviders.GoogleSatelliteMap;
                default: return GMapProviders.GoogleMap;
            }
        }

        void Form_MouseDoubleClick(MouseEventArgs e, PointLatLng point)
        {
            // MouseButtons.Left/Right/Middle >> 20 give 1/2/4, the COM hosts' button codes.
            if (OnDoubleClick != null) OnDoubleClick((int)e.Button >> 20, point.Lat, point.Lng);
        }

        void Form_MouseMove(PointLatLng point)
        {
            if (OnMouseMove != null) OnMouseMove(point.Lat, point.Lng);
        }

        void Form_MarkerClick(GMapMarker item)
        {
            // Convert.ToString turns a null Tag into "", so hosts always get a string.
            if (OnMarkerClick != null) OnMarkerClick(item.Position.Lat, item.Position.Lng, item.ToolTipText, Convert.ToString(item.Tag));
        }

        void Form_MarkerEnter(GMapMarker item)
        {
            if (OnMarkerEnter != null) OnMarkerEnter(item.Position.Lat, item.Position.Lng, item.ToolTipText, Convert.ToString(item.Tag));
        }

        class Owner : IWin32Window
        {
            public Owner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }
    }
}
