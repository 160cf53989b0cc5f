using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrimeVik;
using GMap.NET;
using GMap.NET.MapProviders;
using GMap.NET.WindowsForms;
using Xunit;

namespace ObbeRix.Tests
{
    /// <summary>The map window's tests open real windows (Xvfb), one at a time.</summary>
    [CollectionDefinition("map window", DisableParallelization = true)]
    public class MapWindowCollection { }

    /// <summary>Jobs of 001_BrimeVik, through CMaps as a COM host uses it; the mouse is simulated
    /// through the map control's On* methods.</summary>
    [Collection("map window")]
    public class MapTests : IDisposable
    {
        readonly CMaps m_map = new CMaps();

        public MapTests()
        {
            m_map.Init();
            m_map.TituloForm = "Mapa de teste";
            m_map.Zoom = 12;
            m_map.Lat_Ini = 38.7223;
            m_map.Lng_Ini = -9.1393;
        }

        public void Dispose()
        {
            m_map.Dispose();
        }

        formMapa Form
        {
            get { return Application.OpenForms.OfType<formMapa>().Last(); }
        }

        GMapControl Map
        {
            get { return Form.Controls.OfType<GMapControl>().Single(); }
        }

        ToolStripItemCollection StatusBar
        {
            get { return Form.Controls.OfType<StatusStrip>().Single().Items; }
        }

        void Mouse(string onEvent, MouseButtons button, int clicks, Point p)
        {
            typeof(GMapControl).GetMethod(onEvent, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Map, new object[] { new MouseEventArgs(button, clicks, p.X, p.Y, 0) });
        }

        /// <summary>A point inside a marker drawn at <paramref name="p"/> (its tip is at the position).</summary>
        Point OnMarker(double lat, double lng)
        {
            Point p = Map.FromLatLngToLocal(new PointLatLng(lat, lng));
            return new Point(p.X, p.Y - 10);
        }

        [Fact]
        public void Show_OpensTheWindowWithTitleZoomStartPositionAndMapType()
        {
            m_map.TipoMapa_map1_map2_map3_hib_sat = "sat";
            m_map.Show(0, false);

            Assert.Equal("Mapa de teste", Form.Text);
            Assert.Equal(12, Map.Zoom);
            Assert.Equal("Zoom :12", StatusBar[0].Text);
            Assert.Same(GMapProviders.GoogleSatelliteMap, Map.MapProvider);
            PointLatLng center = Map.FromLocalToLatLng(Map.Width / 2, Map.Height / 2);
            Assert.Equal(38.7223, center.Lat, 3);
            Assert.Equal(-9.1393, center.Lng, 3);
        }

        [Fact]
        public void AddMarca_DrawsRedGreenAndArrowMarkersWhereAdded()
        {
            m_map.Show(0, false);
            m_map.AddMarca(38.7223, -9.1393, "Sede", "C1", "r");
            m_map.AddMarca(38.7369, -9.1427, "Armazém", "C2", "G");
            m_map.AddMarca(38.7100, -9.1600, "Loja", "C3", "X");

            using (Bitmap bmp = new Bitmap(Map.Width, Map.Height))
            {
                Map.DrawToBitmap(bmp, new Rectangle(0, 0, Map.Width, Map.Height));
                Func<double, double, int, int, Color> at = (lat, lng, dx, dy) =>
                {
                    Point p = Map.FromLatLngToLocal(new PointLatLng(lat, lng));
                    return bmp.GetPixel(p.X + dx, p.Y + dy);
                };
                Assert.Equal(Color.Red.ToArgb(), at(38.7223, -9.1393, -6, -22).ToArgb());
                Assert.Equal(Color.LimeGreen.ToArgb(), at(38.7369, -9.1427, -6, -22).ToArgb());
                Assert.Equal(Color.Gold.ToArgb(), at(38.7100, -9.1600, 0, -8).ToArgb());
                Assert.Equal(Color.Navy.ToArgb(), at(38.7000, -9.1200, -6, -22).ToArgb());
            }
        }

        [Fact]
        public void MouseMove_UpdatesLatLngAndRaisesOnMouseMove()
        {
            double lat = 0, lng = 0;
            m_map.OnMouseMove += (a, b) => { lat = a; lng = b; };
            m_map.Show(0, false);

            // One tile (256 pixels) right of the centre is 360/2^12 degrees east.
            Mouse("OnMouseMove", MouseButtons.None, 0, new Point(Map.Width / 2 + 256, Map.Height / 2));

            Assert.Equal(38.7223, lat, 3);
            Assert.Equal(-9.1393 + 360 / Math.Pow(2, 12), lng, 6);
            Assert.Equal(string.Format("LAT:{0}", lat), StatusBar[1].Text);
            Assert.Equal(string.Format("LNG:{0}", lng), StatusBar[2].Text);
        }

        [Fact]
        public void HoverAndClickOnAMarker_RaiseOnMarkerEnterAndOnMarkerClickOnce()
        {
            int enters = 0, clicks = 0;
            string entered = null, clicked = null;
            m_map.OnMarkerEnter += (lat, lng, tooltip, tag) => { enters++; entered = string.Join("|", lat, lng, tooltip, tag); };
            m_map.OnMarkerClick += (lat, lng, tooltip, tag) => { clicks++; clicked = string.Join("|", lat, lng, tooltip, tag); };
            m_map.Show(0, false);
            m_map.AddMarca(38.7369, -9.1427, "Armazém", "C2", "G");

            Mouse("OnMouseMove", MouseButtons.None, 0, new Point(5, 5));
            Assert.Equal(0, enters);
            Mouse("OnMouseMove", MouseButtons.None, 0, OnMarker(38.7369, -9.1427));
            Mouse("OnMouseClick", MouseButtons.Left, 1, OnMarker(38.7369, -9.1427));

            string expected = string.Join("|", 38.7369, -9.1427, "Armazém", "C2");
            Assert.Equal(1, enters);
            Assert.Equal(expected, entered);
            Assert.Equal(1, clicks);
            Assert.Equal(expected, clicked);
        }

        [Fact]
        public void DoubleClick_RaisesOnDoubleClickWithButtonAndPosition()
        {
            string got = null;
            m_map.OnDoubleClick += (button, lat, lng) => got = string.Join("|", button, lat, lng);
            m_map.Show(0, false);
            Point p = new Point(40, 30);
            PointLatLng at = Map.FromLocalToLatLng(p.X, p.Y);

            Mouse("OnMouseDoubleClick", MouseButtons.Left, 2, p);
            Assert.Equal(string.Join("|", 1, at.Lat, at.Lng), got);
            Mouse("OnMouseDoubleClick", MouseButtons.Right, 2, p);
            Assert.Equal(string.Join("|", 2, at.Lat, at.Lng), got);
        }

        [Fact]
        public void RemoveMarca_RemovesOnlyTheMarkerWithThatPositionAndTag()
        {
            string clicked = null;
            m_map.OnMarkerClick += (lat, lng, tooltip, tag) => clicked = tooltip + "|" + tag;
            m_map.Show(0, false);
            m_map.AddMarca(38.7223, -9.1393, "Sede", "a", "R");
            m_map.AddMarca(38.7223, -9.1393, "Sede 2", "b", "G");
            m_map.AddMarca(38.7100, -9.1600, "Loja", "a", "X");
            m_map.AddMarca(38.7500, -9.2000, "Sem tag", null, "R");

            m_map.RemoveMarca(38.7223, -9.1393, "a");
            m_map.RemoveMarca(38.7500, -9.2000, null);

            Assert.Equal(2, Map.Overlays.Sum(o => o.Markers.Count));
            Mouse("OnMouseClick", MouseButtons.Left, 1, OnMarker(38.7223, -9.1393));
            Assert.Equal("Sede 2|b", clicked);
            Mouse("OnMouseClick", MouseButtons.Left, 1, OnMarker(38.7100, -9.1600));
            Assert.Equal("Loja|a", clicked);
        }

        [Fact]
        public void FormVisible_IsTrueWhileTheWindowIsOpenAndFalseAfterClosing()
        {
            Assert.False(m_map.FormVisible);
            m_map.Show(0, false);
            Assert.True(m_map.FormVisible);

            Form.Close();

            Assert.False(m_map.FormVisible);
        }
    }
}
