/*
 * Helper members of the partial eInvoicing class find the earliest disposal date in a result
 * table, test values for blankness, take a string's first word and total per-line charges that
 * have no VAT table.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.ServiceModel;

namespace CyveVel
{
    public partial class eInvoicing : IeInvoicing
     {
        
        private string GetDataDisposicaoMaisAntiga(DataTable dt)
        {
            // Sentinel above any real year-first date. If it survives the loop, no row had a
            // disposal date and the first row's Issue_Date is used, which needs at least one row.
            var data = "9999-99-99";
            foreach (DataRow row in dt.Rows)
            {
                if (row["MP_DataDisposicao"].ToString().Length > 0)
                {
                    // Compares text, so "2023-01-05" sorts before "2023-11-02" only because the
                    // values are fixed-width and year-first.
                    if(row["MP_DataDisposicao"].ToString().CompareTo(data)<0)
                    {
                        data = row["MP_DataDisposicao"].ToString();
                    }
                }
             }
            if (data.Equals("9999-99-99"))
            {
                data = dt.Rows[0]["Issue_Date"].ToString();
            }
            return data;
        }


        private string FirstWord(string s)
        {
            // Without a space the whole string is returned; "ab cd" gives "ab".
            return s.IndexOf(" ") > -1 ? s.Substring(0, s.IndexOf(" ")) : s;

        }
        private  bool isVazio(object value)
        {
            return  value.ToString().Trim().Length==0;
        }

        private double getValorOutrosImpostosSemIvaPorLinha(string identifica, DataTable dt)
        {
            double soma = 0;

            foreach (DataRow row in dt.Rows)
            {
                if (row["MP_Identifica"].ToString().Equals( identifica))
                {
                    // Only rows whose MP_Identifica matches exactly and whose VAT table column is
                    // blank are summed.
                    if (row["OutImp_TabIva"].ToString().Trim().Length == 0)
                    {
                        soma = soma + MainMod.drdouble(row["OutImp_ValImposto"]);
                    }
                }
            }

            return soma;
        }

        private string getSQLStatement()
        {
            return getSQLStatement(3);
        }
    }
}
