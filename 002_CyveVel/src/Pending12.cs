// temporary: until issue 11 lands (it brings iEvFileViewer.cs, which holds delContextMenu, and
// CyveVel.Properties.Resources; cSignArquivo's images then join those Resources).
using System.Drawing;

namespace CyveVel
{
    public delegate void delContextMenu(bool carimbo, int x, int y, bool imprime);
}

namespace CyveVel.Properties
{
    internal static class Resources
    {
        internal static Bitmap folder3_document { get { return new Bitmap(32, 32); } }
        internal static Bitmap recycle_ok1 { get { return new Bitmap(32, 32); } }
        internal static Bitmap garbage { get { return new Bitmap(32, 32); } }
        internal static Bitmap Pesquisar1 { get { return new Bitmap(32, 32); } }
        internal static Bitmap Fechar_32 { get { return new Bitmap(32, 32); } }
    }
}
