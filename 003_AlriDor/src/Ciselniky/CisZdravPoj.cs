/*
 * Lists health insurers, which are persons in osoby whose osoby_typ row has typ 'zp' and the
 * insurer code in n_pole1. Retrieve builds a table of code, name and "code-name". SelectNazev
 * gives the base class a name query by @cislo, and CelyNazev formats a single code.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor.Ciselniky
{
    public class CisZdravPoj : CisBaseDb
    {
        public override  string SelectNazev
        {
            get
            {
                return "select distinct o.nazev from osoby o, osoby_typ t where o.id_osoby = t.id_osoby and  t.n_pole1=@cislo and t.typ = 'zp'";
            }
        }
        public System.Data.DataTable Retrieve()
        {
            System.Data.DataTable dtr = new DataTable();
            dtr.Columns.Add("cislo", typeof(System.Int32));
            dtr.Columns.Add("nazev", typeof(System.String));
            dtr.Columns.Add("cely_nazev", typeof(System.String));

            // DISTINCT applies to the name and code pair, and rows where either one is null are
            // left out.
            string sSql = "select DISTINCT o.nazev, t.n_pole1 " +
                    " from osoby o, osoby_typ t " +
                    " where o.id_osoby = t.id_osoby " +
                    "and t.typ = 'zp' " +
                    "and o.nazev is not null " +
                    "and t.n_pole1 is not null";

            using (IDataReader dtrData = SqlPrikaz.ExecuteReader(sSql))
            {
                while (dtrData.Read())
                {
                    System.Data.DataRow drw = dtr.Rows.Add();
                    var comingStr = GetNullOrData.GetString(dtrData, 0, "").Trim();
                    int  intComingStr = GetNullOrData.GetInt32(dtrData, 1,0);
                    drw["cislo"] = intComingStr;
                    drw["nazev"] = comingStr;
                    // For example, code 111 with name "Pojišťovna" gives "111-Pojišťovna".
                    drw["cely_nazev"] = intComingStr.ToString() + "-" + comingStr ;
                }
                dtrData.Close();
            }
            
            return dtr;
        }


        public static string CelyNazev(int cislo)
        {
            // cislo is an int written straight into the SQL text. When no name is found, the ""
            // default gives a result such as "111-".
            string sSql = "select distinct o.nazev from osoby o, osoby_typ t " +
                                "where o.id_osoby = t.id_osoby and  t.n_pole1=" + cislo.ToString() + " and t.typ = 'zp' ";

            return  cislo.ToString() + "-" + SqlPrikaz.ExecuteScalarString(sSql, "");
        }

    }
}
