/*
 * Reports one employee's social-programme account (income, expenses, balance) from the soc_vyuz
 * entries whose datum falls in a single reporting period. The static constructor fixes that period
 * once, and every query filters on it. Most queries use Globals.OsCislo, while one Zustatek
 * overload takes the employee number as an argument.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.ComponentModel;
using System.Data;

namespace AlriDor.SocialniProgram
{
    [DataObject]
    public class OsobniUcty
    {
        #region FIELDS

        /// <summary>
        /// Period bounds are set only by the static constructor, so a later change to
        /// Globals.AktObdobi or to spr_obd is not picked up by this class.
        /// </summary>
        private static DateTime _obdobiOd;
        private static DateTime _obdobiDo;

        #endregion FIELDS

        static OsobniUcty()
        {
            var obdobi = Funkce.Parametr_cti.Get("spr_obd");
            // Parameter value "m" limits the period to AktObdobi through the day PosledniDen
            // returns for it. Any other value spans the whole calendar year of AktObdobi, January
            // 1 to December 31.
            if (obdobi == "m")
            {
                _obdobiOd = Globals.AktObdobi;
                _obdobiDo = _obdobiOd.PosledniDen();
            }
            else
            {
                _obdobiOd = new DateTime(Globals.AktObdobi.Year, 1, 1);
                _obdobiDo = new DateTime(Globals.AktObdobi.Year, 12, 31);
            }
        }
        /// <summary>
        /// Only counts income rows whose popis is exactly the carried-over-balance text;
        /// PrijemLetos takes all other rows, so the two together cover the same rows as PrijemSuma.
        /// </summary>
        public static decimal PrevedenoZMinRoku()
        {
            return SqlPrikaz.ExecuteScalarDecimal("select sum(prijem) from soc_vyuz where os_cislo = " + Globals.OsCislo.ToString()
                + " and datum between " + SqlPrikaz.DateTimeToString(_obdobiOd) + " and " + SqlPrikaz.DateTimeToString(_obdobiDo)
                + " and popis = 'Zůstatek z minulého roku'", 0M);
        }

        public static decimal PrijemLetos()
        {
            // The "or popis is null" part is needed because a null popis makes the <> test unknown
            // in SQL, which would drop those rows.
            return SqlPrikaz.ExecuteScalarDecimal("select sum(prijem) from soc_vyuz where os_cislo = " + Globals.OsCislo.ToString() + " and datum between " + SqlPrikaz.DateTimeToString(_obdobiOd) + " and " + SqlPrikaz.DateTimeToString(_obdobiDo)
                + " and (popis <> 'Zůstatek z minulého roku' or popis is null)", 0M);
        }

        public static decimal PrijemSuma()
        {
            object obj = SqlPrikaz.ExecuteScalar("select sum(prijem) from soc_vyuz where os_cislo = " + Globals.OsCislo.ToString() + " and datum between " + SqlPrikaz.DateTimeToString(_obdobiOd) + " and " + SqlPrikaz.DateTimeToString(_obdobiDo), null);
            // SUM over no matching rows yields DBNull, which is reported here as zero.
            if (obj != DBNull.Value)
                return (decimal)obj;
            else
                return 0M;
        }

        [System.ComponentModel.DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable Prijmy()
        {
            // The LEFT OUTER JOIN keeps entries with no matching soc_vyhody row; their vyhoda
            // column comes back null.
            return SqlPrikaz.ExecuteCommand("SELECT c.nazev AS vyhoda, s.popis, s.prijem, s.datum "
                + "FROM soc_vyuz s LEFT OUTER JOIN soc_vyhody c ON c.id = s.vyhoda "
                + "WHERE s.os_cislo = " + Globals.OsCislo.ToString()
                + " AND s.datum BETWEEN " + SqlPrikaz.DateTimeToString(_obdobiOd) + " AND " + SqlPrikaz.DateTimeToString(_obdobiDo)
                + " AND s.prijem IS NOT NULL", true);
        }
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable Vydaje()
        {
            return SqlPrikaz.ExecuteCommand("SELECT c.nazev AS vyhoda, s.popis, s.vydaj, s.datum "
                + "FROM soc_vyuz s LEFT OUTER JOIN soc_vyhody c ON c.id = s.vyhoda "
                + "WHERE s.os_cislo = " + Globals.OsCislo.ToString()
                + " AND s.datum BETWEEN " + SqlPrikaz.DateTimeToString(_obdobiOd) + " AND " + SqlPrikaz.DateTimeToString(_obdobiDo)
                + " AND s.vydaj IS NOT NULL", true);
        }

        public static decimal VydajeSuma()
        {
            return SqlPrikaz.ExecuteScalarDecimal("SELECT SUM(s.vydaj) FROM soc_vyuz s WHERE s.os_cislo = " + Globals.OsCislo.ToString()
                + " AND s.datum BETWEEN " + SqlPrikaz.DateTimeToString(_obdobiOd) + " AND " + SqlPrikaz.DateTimeToString(_obdobiDo), 0M);
        }


        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTable VydajeDleDruhu()
        {
            var res = new DataTable();
            res.Columns.Add("id", typeof(Int32));
            res.Columns.Add("nazev", typeof(string));
            res.Columns.Add("vydaj", typeof(decimal));
            using (var dr = SqlPrikaz.ExecuteReader("select id, nazev from soc_vyhody order by id"))
            {
                while (dr.Read())
                {
                    // Kinds with a null id are skipped, because no soc_vyuz row can be matched to
                    // them.
                    if (!dr.IsDBNull(0))
                    {
                        var id = GetNullOrData.GetInt32(dr, 0);
                        // Runs one extra sum query for each kind, so the cost grows with the
                        // number of rows in soc_vyhody.
                        var vydaj = SqlPrikaz.ExecuteScalarDecimal("select sum(vydaj) from soc_vyuz where os_cislo = " + Globals.OsCislo.ToString()
                + " and datum between " + SqlPrikaz.DateTimeToString(_obdobiOd) + " and " + SqlPrikaz.DateTimeToString(_obdobiDo)
                + " and vyhoda = " + id.ToString(), 0M);
                        // Only kinds with a positive total are added; kinds whose sum is zero or
                        // negative leave no row.
                        if (vydaj > 0)
                        {
                            var drow = res.NewRow();
                            drow["id"] = id;
                            drow["nazev"] = GetNullOrData.GetDbString(dr, 1);
                            drow["vydaj"] = vydaj;
                            res.Rows.Add(drow);
                        }
                    }
                }
                dr.Close();
                dr.Dispose();
            }
            return res;
        }

        public static decimal Zustatek(Decimal os_cislo)
        {
            // Balance equals income minus expenses, and a null sum counts as zero. For example,
            // income 1000 and no expenses gives 1000, while income 1000 and expenses 300 gives
            // 700.
            decimal dec = default;
            IDataReader dr = SqlPrikaz.ExecuteReader("select sum(prijem), sum(vydaj) from soc_vyuz where os_cislo = " + os_cislo.ToString()
                + " and datum between " + SqlPrikaz.DateTimeToString(_obdobiOd) + " and " + SqlPrikaz.DateTimeToString(_obdobiDo));
            // An aggregate query without GROUP BY returns one row even when nothing matches, so
            // with no entries both sums are null and the result stays zero.
            if (dr.Read())
            {
                if (!dr.IsDBNull(0))
                    dec += dr.GetDecimal(0);
                if (!dr.IsDBNull(1))
                    dec -= dr.GetDecimal(1);
            }
            dr.Close();
            return dec;
        }

        public static decimal Zustatek()
        {
            return Zustatek(Globals.OsCislo);
        }
    }
}
