/*
 * Builds a meal-voucher report for a date range. It sums each employment relation's vouchers from
 * the daily summary and multiplies them by the meal price of its model. For ranges before the
 * current period, it reads the archived relation table, and for months with archived models it
 * reads the archived model table. In both cases the archive rows are limited to the first day of
 * the start month. A relation without its own price falls back to the price of the default model.
 * Rows are filtered by optional cost-center lists and by the row-level rights of each employee.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using System;
using System.Collections.Generic;
using System.Data;


namespace AlriDor.Sestavy
{
    public class DefSestavy_dch009 : SestavaParent
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce 
            {
                new SestavaSloupec { Nazev = "od_data", Typ = typeof(DateTime) }               
                , new SestavaSloupec { Nazev = "do_data", Typ = typeof(DateTime) }               
                , new SestavaSloupec { Nazev = "os_cislo", Typ = typeof(decimal) }
                , new SestavaSloupec { Nazev = "cislo_pom", Typ = typeof(short) }                
                , new SestavaSloupec { Nazev = "prijmeni", Typ = typeof(string) }
                , new SestavaSloupec { Nazev = "jmeno", Typ = typeof(string) }
                , new SestavaSloupec { Nazev = "prac_str", Typ = typeof(string) }                
                , new SestavaSloupec { Nazev = "kmen_str", Typ = typeof(string) }
                , new SestavaSloupec { Nazev = "ks", Typ = typeof(int) }
                , new SestavaSloupec { Nazev = "castka", Typ = typeof(decimal) }                                       
            };
        }

        /// <summary>
        /// str is a comma-separated list of centers; prizn equal to prac_str filters on the work
        /// center, and any other value filters on the home center.
        /// </summary>
        public DataTable Retrieve(DateTime adOd, DateTime adDo, string str, string prizn)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = adOd;
            args.DatumDo = adDo;
            args.OAS1 = str;
            args.OAS2 = prizn;
            return Retrieve(args);
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // obdobi is the first day of the start month and selects archive rows.
            ParametryPrikazu param = new ParametryPrikazu 
            { 
                new VelmeZoDatum("od", args.DatumOd),
                new VelmeZoDatum("do", args.DatumDo),
                new VelmeZoDatum("obdobi", args.DatumOd.PrvniDen())
            };

            string sub_pracPom, sub_ciselnikModelu;
            sub_pracPom = "prac_pom";
            sub_ciselnikModelu = "dch_modely";
            // A start date before the current period switches to the archived relation table.
            if (args.DatumOd < Globals.AktObdobi)
            {
                sub_pracPom = "pom_zal";
            }
            // The archived model table is chosen only when archived models exist for that month,
            // independently of the relation table choice.
            bool reflectAllCiselnik = Ciselniky.CisDchModelyPd.DchModelZalExists(args.DatumOd.PrvniDen());
            if (reflectAllCiselnik)
            {
                sub_ciselnikModelu = "dch_modely_zal";
            }
            // Reads the meal price of the default model, with zero passed as the fallback value.
            decimal? cena_stravneho_def_typ = SqlPrikaz.ExecuteScalar<decimal>("select cena_stravneho from " + sub_ciselnikModelu + " where def_model=1 " + (sub_ciselnikModelu == "dch_modely_zal" ? " and datum=@obdobi":""),
                decimal.Zero, ref param);

            // The daily summary is joined only for days inside the range and summed per relation,
            // so a relation with no days gets a null sum.
            string prikaz = "select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, "
                + " B.prac_str, E.stravne1_po, E.cena_stravneho, sum(D.stravenky) "
                + "  from pracovnici A " + DbPlatforma.NoLockUse + " inner join " + sub_pracPom + " B " + DbPlatforma.NoLockUse + " on (B.os_cislo = A.os_cislo ) "
                + " left outer join " + sub_ciselnikModelu + " E " + DbPlatforma.NoLockUse + " on (B.model_pd=E.id) " 
                + " left outer join dch_den_suma D " + DbPlatforma.NoLockUse + " on (B.os_cislo = D.os_cislo and B.cislo_pom=D.cislo_pom and D.datum between @od and @do) "
                + " where B.datum_nastupu<=@do "
                + " and (B.datum_ukonc>=@od or B.datum_ukonc is null) ";
            if(sub_pracPom == "pom_zal")
            {
                prikaz += " and B.datum=@obdobi ";
            }
            if (reflectAllCiselnik)
            {
              // This condition on E sits in the WHERE clause, so relations without a model row for
              // that date drop out of the result.
              prikaz += " and E.datum=@obdobi ";
            }

            // With no center list, no center condition is added.
            if (!String.IsNullOrEmpty(args.OAS1))
            {
                if (args.OAS2 == "prac_str")
                {
                    prikaz += " and B.prac_str in(" + _inParametry(args.OAS1, param, "str") + ")";
                }
                else
                {
                    prikaz += " and A.kmen_str in(" + _inParametry(args.OAS1, param, "str") + ")";
                }
            }
            prikaz += " group by A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, E.stravne1_po, E.cena_stravneho";
            using (IDataReader reader = SqlPrikaz.ExecuteReader(prikaz, param))
            {
                while (reader.Read())
                {
                    decimal os_cislo = Data.GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    short cislo_pom = Data.GetNullOrData.GetInt16(reader, 1, -1);
                    // Rights are checked by employee number only, before any row is added.
                    if (!Globals.RadkovePrava.OsCislo(os_cislo))
                        continue;
                    DataRow nr = Table.Rows.Add();
                    nr["od_data"] = args.DatumOd;
                    nr["do_data"] = args.DatumDo;
                    nr["os_cislo"] = os_cislo;
                    nr["cislo_pom"] = cislo_pom;
                    nr["prijmeni"] = GetNullOrData.GetString(reader, 2, "").Trim();
                    nr["jmeno"] = GetNullOrData.GetString(reader, 3, "").Trim();
                    nr["kmen_str"] = GetNullOrData.GetString(reader, 4, "").Trim();
                    nr["prac_str"] = GetNullOrData.GetString(reader, 5, "").Trim();
                    // Column 7 is the model's meal price; column 6 is read by the query but not
                    // used here.
                    decimal? cenaStravneho = GetNullOrData.GetDecimal(reader, 7, decimal.Zero);
                    // The sum column is null when no daily rows matched, and ks then stays empty.
                    int? kusStravneho = GetNullOrData.GetInt32(reader, 8);
                    if (kusStravneho.HasValue)
                    {
                        nr["ks"] = kusStravneho;
                    }
                    // Comparisons with a null count are false, so the fallback applies only when
                    // there is a positive count and the own price is missing or zero.
                    if (kusStravneho > 0 && (!cenaStravneho.HasValue || cenaStravneho == 0) && cena_stravneho_def_typ.HasValue)
                    {
                        // pokud není zadána cena stravného, je brána cena z výchozího dch. modelu
                        cenaStravneho = cena_stravneho_def_typ;
                    }

                    if (cenaStravneho > 0 && kusStravneho > 0)
                    {
                        // For example, a price of 120 and 15 vouchers give 1800; otherwise castka
                        // stays empty.
                        nr["castka"] = cenaStravneho * kusStravneho;
                    }
                }
            }
            return Table;
        }

        /// <summary>
        /// Same conversion of a quoted comma list into numbered String parameters as in the other
        /// reports; each call starts at index 0.
        /// </summary>
        private static string _inParametry(string seznam, ParametryPrikazu param, string prefix)
        {
            List<string> nazvy = new List<string>();
            foreach (string polozka in seznam.Split(','))
            {
                string hodnota = polozka.Trim();
                if (hodnota.Length >= 2 && hodnota[0] == '\'' && hodnota[hodnota.Length - 1] == '\'')
                {
                    hodnota = hodnota.Substring(1, hodnota.Length - 2).Replace("''", "'");
                }
                string nazev = prefix + nazvy.Count;
                param.Add(new VelmeZo(nazev, DbType.String, hodnota));
                nazvy.Add("@" + nazev);
            }
            return string.Join(",", nazvy);
        }
    }
}
