/*
 * Lists day notes for a date range, with one row per dch_par_dne record that has a note, together
 * with the employee's name. DataBind runs one query over the day parameters, employees and
 * contract table, filtered by the optional str list. Each row that passes the rights check takes
 * its note either from the poznamka column or, when ParametryDochazky.PoznamkyDenniBlobD4 is set,
 * from info_blob through a separate scalar query per row.
 */
namespace AlriDor.Sestavy
{
    using AlriDor.Data;
    using AlriDor.Dochazka;
    using AlriDor.Extensions;
    using System;
    using System.Data;

    public class DefSestavy_dch018 : SestavaParent
    {
        public DefSestavy_dch018()
        {

        }

        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sloupce = new SestavaSloupce
            {
                { "os_cislo", typeof(decimal) },
                { "cislo_pom", typeof(int) },
                { "jmeno", typeof(string) },
                { "prijmeni", typeof(string) },
                { "datum", typeof(DateTime) },
                { "poznamka", typeof(string) }
            };
            return sloupce;
        }
        public DataTable Retrieve(DateTime adOd, DateTime adDo, string str, string prizn)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = adOd;
            args.DatumDo = adDo;
            args.OAS1 = str;
            args.OAS2 = prizn;
            return this.Retrieve(args);
        }
        protected override DataTable DataBind(RetrieveArgs args)
        {

            // Read once so the SQL filter and the per-row reading use the same note storage.
            bool blob = ParametryDochazky.PoznamkyDenniBlobD4;

            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZoDatum("datum_od", args.DatumOd));
            pars.Add(new VelmeZoDatum("datum_do", args.DatumDo));
            // The str list is bound whether or not the query uses it; the IN filter is added below
            // only for a non-empty OAS1.
            pars.Add(new VelmeZoString("str", args.OAS1.ReplaceAll("'", "").Split(',')));
            string tablePP = "prac_pom";
            // Only the contract table switches to the archive with its @obdobi snapshot; names
            // still come from pracovnici.
            if (args.DatumDo < Globals.AktObdobi)
            {
                tablePP = "pom_zal";
                pars.Add(new VelmeZoDatum("obdobi", args.DatumDo.PrvniDen()));
            }

            string sql = "SELECT D.os_cislo, D.cislo_pom, P.jmeno, P.prijmeni, D.datum, D.poznamka, D.id_blobu "+
                         $"FROM dch_par_dne D, pracovnici P, {tablePP} R  " +
                         "WHERE D.datum >= @datum_od " +
                         "AND D.datum <= @datum_do " +
                         "AND D.os_cislo = P.os_cislo " +
                         "AND D.os_cislo=R.os_cislo " +
                         "AND D.cislo_pom=R.cislo_pom ";
            // Any OAS2 other than "prac_str" filters on P.kmen_str.
            if (!String.IsNullOrEmpty(args.OAS1))
            {
                if (args.OAS2 == "prac_str")
                {
                    sql += " AND R.prac_str in(@str)";
                }
                else
                {
                    sql += " AND P.kmen_str in(@str)";
                }
            }
            if (tablePP == "pom_zal")
            {
                sql += " AND R.datum=@obdobi";
            }

            // Keeps only days whose note exists in the storage chosen by the flag.
            if (blob)
            {
                sql += "  AND D.id_blobu IS NOT NULL ";
            }
            else
            {
                sql += "  AND D.poznamka IS NOT NULL ";
            }
            sql += "  ORDER BY D.os_cislo, D.cislo_pom, D.datum ASC";

            using (IDataReader rdr = Data.SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (rdr.Read())
                {
                    decimal os_cislo = (decimal)Data.GetNullOrData.GetDecimal(rdr, 0);
                    short cislo_pom = Data.GetNullOrData.GetInt16(rdr, 1, -1);
                    // Rights are checked per employee and contract before any note is loaded.
                    if (Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        string jmeno = Data.GetNullOrData.GetString(rdr, 2);
                        string prijmeni = Data.GetNullOrData.GetString(rdr, 3);
                        DateTime datum = Data.GetNullOrData.GetDateTime(rdr, 4, new DateTime());
                        // A null id reads as -1, though with the blob filter above only non-null
                        // ids reach the blob branch.
                        int idb = Data.GetNullOrData.GetInt32(rdr, 6, -1);
                        string poz = null;

                        if (blob)
                        {

                            var pars2 = new ParametryPrikazu();
                            pars2.Add(new VelmeZoInt32("id_blobu", idb));
                            pars2.Add(new VelmeZoOsCislo(os_cislo));
                            pars2.Add(new VelmeZoCisloPom(cislo_pom));
                            // One extra query per note row, limited to the same employee, contract
                            // and blob id with pouziti 112.
                            poz = SqlPrikaz.ExecuteScalarBlobString("SELECT informace FROM info_blob WHERE os_cislo=@os_cislo and cislo_pom=@cislo_pom and id=@id_blobu and pouziti=112", pars2);
                        }
                        else
                        {
                            poz = Data.GetNullOrData.GetString(rdr, 5);
                        }

                        DataRow r = this.Table.Rows.Add();
                        r["os_cislo"] = os_cislo;
                        r["cislo_pom"] = cislo_pom;
                        r["datum"] = datum;
                        r["jmeno"] = jmeno;
                        r["prijmeni"] = prijmeni;
                        // An empty or missing note leaves poznamka DBNull, but the row is still
                        // added.
                        if (!String.IsNullOrEmpty(poz))
                        {
                            r["poznamka"] = poz;
                        }

                    }
                }

            }

            return this.Table; 

        }

    }

}
