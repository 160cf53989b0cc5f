/*
 * Declares the map component's COM contract: an IDispatch-only interface for setting the start
 * position, zoom, map type and window title, showing the map in a host window, and adding or
 * removing markers. Three delegates carry marker click, marker enter and mouse move callbacks. COM
 * clients reach each member by its DispId.
 */
using System;
using System.Runtime.InteropServices;

namespace BrimeVik
{
    /// <summary>
    /// These parameter lists match OnMarkerClick, OnMarkerEnter and OnMouseMove in ICMaps_Events.
    /// </summary>
    public delegate void MarkerClick_CMapsEventHandler(double lat, double lng, string tooltip, string tag);
    public delegate void MarkerEnter_CMapsEventHandler(double lat, double lng, string tooltip, string tag);
    public delegate void MouseMove_CMapsEventHandler(double lat, double lng);

    /// <summary>
    /// COM clients bind to this fixed Guid and to the DispIds, so changing either breaks existing
    /// callers.
    /// </summary>
    [ComVisible(true)]
    [Guid("E6FDB9D3-5A90-4407-8553-F43F3D747DA6"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICMaps
    {
        // Methods
        [DispId(5)]
        void Init();
        [DispId(6)]
        void Show(int hWnd, bool Maximized);
        [DispId(7)]
        void AddMarca(double Lat, double Lng, string ToolTip, string Tag, string cor_R_G_X);
        // Properties
        [DispId(8)]
        double Zoom { get; set; }
        [DispId(9)]
        double Lat_Ini { get; set; }
        [DispId(10)]
        double Lng_Ini { get; set; }
        [DispId(11)]
        void Dispose();
        [DispId(12)]
        string TituloForm { get; set; }
        [DispId(13)]
        void RemoveMarca(double Lat, double Lng, string Tag);
        [DispId(14)]
        string TipoMapa_map1_map2_map3_hib_sat { get; set; }
        [DispId(15)]
        bool FormVisible { get; }
        [DispId(16)]
        bool ExisteInternet { get; }
    }
}
