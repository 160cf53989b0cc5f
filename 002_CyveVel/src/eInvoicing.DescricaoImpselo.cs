/*
 * Adds to the partial eInvoicing class one private method that returns an empty string for any
 * tipo, numero and ano.
 */
using System.ServiceModel;
using System.Web;
using System.Data.SqlClient;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Net.NetworkInformation;

namespace CyveVel {
    public partial class eInvoicing: IeInvoicing {

    /// <summary>
    /// None of the three arguments is read, so null or malformed values are accepted and never
    /// cause an exception here.
    /// </summary>
    private string getDescricaoLinhaDocSemIva_Impselo(string tipo, string numero, string ano)
		{
			return "";
		}
    }
}
