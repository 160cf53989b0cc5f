/*
 * COM-visible class with a fixed GUID that exposes its members only through IcSeres, with no class
 * interface generated, and names cSeres_Events as its COM event source interface.
 */
using Microsoft.Win32;
using System;
using System.Web;
using System.Windows.Forms;
using System.ServiceModel;
using System.Diagnostics.Eventing;
using System.Xml.Serialization;
using System.Drawing.Printing;
using System.Reflection.Emit;
using System.Net.Http;
using Org.BouncyCastle.Asn1;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using iText.Kernel.XMP;
using iText.Kernel.XMP.Options;
using iText.Kernel.Pdf;
using iText.Kernel.XMP.Impl.XPath;

namespace CyveVel
{
    // Define the interface of our COM object.
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(cSeres_Events))]
    [Guid("04EFFE24-8174-4643-A2BB-38D936A4178D")]
    [ComVisible(true)]
    public class cSeres : IcSeres
    {
        public String ListaStatus()
        {
            // Returns the text of a new, empty StringBuilder, so the result is always an empty
            // string.
            StringBuilder Str = new StringBuilder();
            return Str.ToString();
        }
    }
}
