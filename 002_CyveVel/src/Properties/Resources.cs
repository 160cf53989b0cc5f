/*
 * Reads images and a cursor by name from the CyveVel.Properties.Resources resources embedded in
 * this assembly. The ResourceManager is created on first use, and each property looks its object
 * up and casts it. ResourceManager.GetObject returns null for a missing name.
 */
using System.Drawing;
using System.Resources;

namespace CyveVel.Properties
{
    /// <summary>
    /// The images and the Zoom cursor that FilePreviewer and cSignArquivo load (Resources.resx: blank placeholders).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Created on first read without a lock.
                if (resourceMan == null) resourceMan = new ResourceManager("CyveVel.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static Bitmap navigate_left2_16 { get { return (Bitmap)ResourceManager.GetObject("navigate_left2_16"); } }
        internal static Bitmap navigate_right2_16 { get { return (Bitmap)ResourceManager.GetObject("navigate_right2_16"); } }
        internal static Bitmap view_1_1_16 { get { return (Bitmap)ResourceManager.GetObject("view_1_1_16"); } }
        internal static Bitmap folder3_document { get { return (Bitmap)ResourceManager.GetObject("folder3_document"); } }
        internal static Bitmap recycle_ok1 { get { return (Bitmap)ResourceManager.GetObject("recycle_ok1"); } }
        internal static Bitmap garbage { get { return (Bitmap)ResourceManager.GetObject("garbage"); } }
        internal static Bitmap Pesquisar1 { get { return (Bitmap)ResourceManager.GetObject("Pesquisar1"); } }
        internal static Bitmap Fechar_32 { get { return (Bitmap)ResourceManager.GetObject("Fechar_32"); } }
        /// <summary>The Zoom cursor (.cur file).</summary>
        internal static byte[] Zoom { get { return (byte[])ResourceManager.GetObject("Zoom"); } }
    }
}
