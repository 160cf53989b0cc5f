// Stand-in for GMap.NET's core (GMap.NET.Core): the point type, the map modes and the map
// delegates that 001_BrimeVik uses, plus the Web Mercator projection of its tiles.
using System;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }
        public double Lng { get; set; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{Lat={0}, Lng={1}}}", Lat, Lng);
        }
    }

    public enum MouseWheelZoomType
    {
        /// <summary>The wheel zooms and centres the map on the point under the mouse.</summary>
        MousePositionAndCenter,
    }

    public enum AccessMode
    {
        ServerAndCache,
    }

    public delegate void TileLoadStart();
    public delegate void TileLoadComplete(long ElapsedMilliseconds);
    public delegate void MapZoomChanged();

    /// <summary>Tile manager of a map control. The stand-in has no tile server (no network
    /// calls) and no stored tiles, so every tile it is asked for is missing.</summary>
    public class GMaps
    {
        public AccessMode Mode { get; set; }

        internal System.Drawing.Image GetTile(MapProviders.GMapProvider provider, int zoom, long x, long y)
        {
            return null;
        }
    }

    /// <summary>Web Mercator with 256-pixel tiles: the world is 256 * 2^zoom pixels wide.</summary>
    internal static class Mercator
    {
        public const double MaxLat = 85.05112878;
        public const int TileSize = 256;

        public static double MapSize(double zoom)
        {
            return TileSize * Math.Pow(2, zoom);
        }

        public static void ToPixel(PointLatLng p, double zoom, out double x, out double y)
        {
            double lat = Math.Max(-MaxLat, Math.Min(MaxLat, p.Lat));
            double lng = Math.Max(-180, Math.Min(180, p.Lng));
            double size = MapSize(zoom);
            double sinLat = Math.Sin(lat * Math.PI / 180);
            x = (lng + 180) / 360 * size;
            y = (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * size;
        }

        public static PointLatLng FromPixel(double x, double y, double zoom)
        {
            double size = MapSize(zoom);
            double lng = x / size * 360 - 180;
            double lat = 90 - 360 * Math.Atan(Math.Exp(-(0.5 - y / size) * 2 * Math.PI)) / Math.PI;
            return new PointLatLng(lat, lng);
        }
    }
}

namespace GMap.NET.MapProviders
{
    /// <summary>A tile source: the stand-in keeps its name and the notice drawn on the map.</summary>
    public class GMapProvider
    {
        public GMapProvider(string name, string copyright)
        {
            Name = name;
            Copyright = copyright;
        }

        public string Name { get; private set; }
        public string Copyright { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public static class GMapProviders
    {
        public static readonly GMapProvider GoogleMap = new GMapProvider("GoogleMap", "Google - Map data");
        public static readonly GMapProvider OpenStreetMap = new GMapProvider("OpenStreetMap", "OpenStreetMap contributors");
        public static readonly GMapProvider BingMap = new GMapProvider("BingMap", "Microsoft Corporation");
        public static readonly GMapProvider GoogleHybridMap = new GMapProvider("GoogleHybridMap", "Google - Imagery, Map data");
        public static readonly GMapProvider GoogleSatelliteMap = new GMapProvider("GoogleSatelliteMap", "Google - Imagery");
    }
}
