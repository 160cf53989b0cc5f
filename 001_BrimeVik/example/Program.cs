/*
 * Drives the map the way a COM host would and exits when the map window is gone. It subscribes to
 * the four events through the CMaps class type and calls Init before Show. The settings only take
 * effect because they are set before Show. It then adds markers and pumps messages until
 * FormVisible turns false.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BrimeVik;

// What a COM host does with the map: Init, settings, Show, markers, events; ends when the window
// is closed.
static class Program
{
    [STAThread]
    static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        ICMaps map = new CMaps();
        CMaps events = (CMaps)map;
        events.OnMouseMove += (lat, lng) => Console.WriteLine("OnMouseMove {0} {1}", lat, lng);
        events.OnDoubleClick += (button, lat, lng) => Console.WriteLine("OnDoubleClick {0} {1} {2}", button, lat, lng);
        events.OnMarkerEnter += (lat, lng, tooltip, tag) => Console.WriteLine("OnMarkerEnter {0} {1} {2} {3}", lat, lng, tooltip, tag);
        events.OnMarkerClick += (lat, lng, tooltip, tag) => Console.WriteLine("OnMarkerClick {0} {1} {2} {3}", lat, lng, tooltip, tag);

        map.Init();
        map.TituloForm = "Clientes - Lisboa";
        map.Zoom = 12;
        map.Lat_Ini = 38.7223;
        map.Lng_Ini = -9.1393;
        map.TipoMapa_map1_map2_map3_hib_sat = "map1";
        // Show copies the settings above into the window, so they must be set before this call; 0
        // means the window gets no owner.
        map.Show(0, false);
        Console.WriteLine("FormVisible {0}", map.FormVisible);

        map.AddMarca(38.7223, -9.1393, "Sede", "C1", "R");
        map.AddMarca(38.7369, -9.1427, "Armazém", "C2", "G");
        map.AddMarca(38.7100, -9.1600, "Loja", "C3", "X");
        map.AddMarca(38.7000, -9.1200, "Antiga", "C4", "R");
        // Removes the marker added above at this position with tag C4, so three markers are left.
        map.RemoveMarca(38.7000, -9.1200, "C4");

        // Application.Run() without a form never returns when the window closes, so this timer
        // checks FormVisible every 500 ms and ends the message loop once it is false.
        Timer closed = new Timer { Interval = 500 };
        closed.Tick += (s, e) => { if (!map.FormVisible) Application.ExitThread(); };
        closed.Start();
        Application.Run();
        Console.WriteLine("FormVisible {0}", map.FormVisible);
        map.Dispose();
    }
}
