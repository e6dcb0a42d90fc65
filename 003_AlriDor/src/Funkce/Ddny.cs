/*
 * Reads the kalendar table for an inclusive date range, in date order, and adds one StrDelkySmen
 * entry for each day whose prac_den is "p" or whose svatek is "a". Each entry has no shift:
 * Zacatek is -1, Smena is empty, and the length is the given daily hours, or 0 when null. Svatek
 * is set only for "a" days when the caller passes asvatek. The list is returned through aret and
 * the method returns its count.
 */
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Funkce
{
    public class Ddny
    {
        public static int Get(DateTime aod, DateTime ado, decimal? ahodUvaz, bool asvatek, out List<StrDelkySmen> aret)
        {
            aret = new List<StrDelkySmen>();
            string select = "SELECT prac_den, svatek, datum FROM kalendar WHERE datum >= '" +
                      Globals.Db.SetDateTime(aod) + "' AND datum <= '" + Globals.Db.SetDateTime(ado) + "' ORDER BY datum";

            var cmd = Globals.Db.GetSqlStringCommand(select);
            using (IDataReader dr = Globals.Db.ExecuteReader(cmd))
            {
                while (dr.Read())
                {
                    string pracDen = dr["prac_den"].ToString().Trim();
                    string svatek = dr["svatek"].ToString().Trim();
                    DateTime datum = AlriDor.Data.GetNullOrData.GetDateTime(dr, "datum", default(DateTime));

                    if ((pracDen == "p") || (svatek == "a"))
                    {
                        StrDelkySmen strDS = new StrDelkySmen
                        {
                            Datum = datum,
                            Zacatek = -1,
                            Delka = ahodUvaz ?? 0,
                            Svatek = (svatek.Trim() == "a") && asvatek,
                            Smena = string.Empty,
                            Rozpis = null
                        }; //bez smeny -1
                        aret.Add(strDS);
                    }
                }
                dr.Close();
            }

            return aret.Count;
        }



    }
}
