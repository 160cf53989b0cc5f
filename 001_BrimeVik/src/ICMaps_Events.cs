/*
 * Defines the IDispatch interface for map events sent to a COM client: double clicks with the
 * mouse button, mouse moves, and entering or clicking a marker with its tooltip and tag.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BrimeVik
{
    [ComVisible(true)]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIDispatch)]
    [GuidAttribute("38291EA1-0885-4ced-AD25-6F3CD857299B")]
    public interface ICMaps_Events
    {
        /// <summary>
        /// DispIds 1 to 4 stay below ICMaps, which starts at 5.
        /// </summary>
        [DispId(1)]
        void OnDoubleClick(int button, double lat, double lng);
        [DispId(2)]
        void OnMouseMove(double lat, double lng);
        [DispId(3)]
        void OnMarkerEnter(double lat, double lng, string tooltip, string tag);
        [DispId(4)]
        void OnMarkerClick(double lat, double lng, string tooltip, string tag);
    } // ICMaps_Events
}
