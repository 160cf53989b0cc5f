using System.Drawing;
using System.Resources;

namespace CyveVel.Properties
{
    /// <summary>
    /// The images and the Zoom cursor that FilePreviewer loads (Resources.resx: blank placeholders).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null) resourceMan = new ResourceManager("CyveVel.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap navigate_left2_16 { get { return (Bitmap)ResourceManager.GetObject("navigate_left2_16"); } }
        internal static Bitmap navigate_right2_16 { get { return (Bitmap)ResourceManager.GetObject("navigate_right2_16"); } }
        internal static Bitmap view_1_1_16 { get { return (Bitmap)ResourceManager.GetObject("view_1_1_16"); } }
        /// <summary>The Zoom cursor (.cur file).</summary>
        internal static byte[] Zoom { get { return (byte[])ResourceManager.GetObject("Zoom"); } }
    }
}
