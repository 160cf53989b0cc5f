using System;

namespace ObbeRixCom
{
    public static partial class MainMod
    {
        /// <summary>Name of the updates service under the update URL of the config store.</summary>
        public const string ActualizacoesService = "Actualizacoes.asmx";

        /// <summary>Client of the updates service at the config store's update URL (JalridorURL).</summary>
        public static wsActualizacoes.ActualizacoesSoapClient BuildWsJalridorActualizacoesClient()
        {
            ServiceConfig conf = new ServiceConfig();
            return new wsActualizacoes.ActualizacoesSoapClient(conf.JalridorURL.Trim().TrimEnd('/') + "/" + ActualizacoesService);
        }

        /// <summary>
        /// Compares versions "x.y.z" part by part as numbers; with equal leading parts the one
        /// with fewer parts is lower, so "" is below any version.
        /// </summary>
        public static int CompareVersions(string a, string b)
        {
            string[] pa = checkString(a, true).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            string[] pb = checkString(b, true).Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < pa.Length && i < pb.Length; i++)
            {
                int c = drint(pa[i]).CompareTo(drint(pb[i]));
                if (c != 0) { return c; }
            }
            return pa.Length.CompareTo(pb.Length);
        }
    }
}
