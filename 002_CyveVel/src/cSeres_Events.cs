/*
 * Interface that cSeres names as its COM event source interface, declaring a single ListaStatus
 * method that returns a string.
 */
using Microsoft.Win32;
using System.Web;
using System.Windows.Forms;
using System.ServiceModel;
using System.Diagnostics.Eventing;
using System.Xml.Serialization;
using System.Drawing.Printing;
using System.Reflection.Emit;
using System.Net.Http;
using Org.BouncyCastle.Asn1;
using System.Runtime.Serialization.Json;
using iText.Kernel.XMP;
using iText.Kernel.XMP.Options;
using iText.Kernel.Pdf;
using iText.Kernel.XMP.Impl.XPath;

namespace CyveVel
{
    // Define the interface of our COM object.
    public interface cSeres_Events
    {
        string ListaStatus();
    }
}
