/*
 * Lists days on which employees worked far beyond their time fund and reports the minutes over the
 * fund. The SQL picks candidate day rows from the daily summary. The loop then recomputes the
 * excess in C# and adds a row only when it is positive. For ranges before the current period, it
 * reads archived relation and model tables. Missing model names fall back to the default model,
 * and agency names are looked up once per id and cached. Company names come from a list loaded at
 * the start. Row-level rights are applied to the finished table.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Sestavy
{
    public class DefSestavy_dch010 : SestavaParent
    {

        #region Sestava Všichni pracovnici mající odpracováno více než je stanovený fond

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce tab = new SestavaSloupce();
            SestavaSloupec rad;
            rad = new SestavaSloupec();
            tab.Add(new SestavaSloupec { Nazev = "os_cislo", Typ = typeof(decimal) });
            tab.Add(new SestavaSloupec { Nazev = "cislo_pom", Typ = typeof(short) });           
            tab.Add(new SestavaSloupec { Nazev = "prijmeni", Typ = typeof(string) });
            tab.Add(new SestavaSloupec { Nazev = "jmeno", Typ = typeof(string) });
            tab.Add(new SestavaSloupec { Nazev = "prac_str", Typ = typeof(string) });
            rad = new SestavaSloupec();            
            rad.Nazev = "kmen_str";
            rad.Typ = typeof(string);
            tab.Add(rad);
            rad.Nazev = "druh_pom";
            rad.Typ = typeof(string);
            tab.Add(rad);
            rad.Nazev = "podnik";
            rad.Typ = typeof(string);
            tab.Add(rad);
            tab.Add(new SestavaSloupec { Nazev = "dch_model", Typ = typeof(string) });
            tab.Add(new SestavaSloupec { Nazev = "agentura", Typ = typeof(string) });
            tab.Add(new SestavaSloupec { Nazev = "datum", Typ = typeof(DateTime) });
            tab.Add(new SestavaSloupec { Nazev = "odpracovano", Typ = typeof(int) });
                  
            return tab;
        }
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
            // Loaded once and used at the end of each row to turn the company id into a name.
            List<PodnikInfo2> podnInfo = ViceIco.PlatnePodnikyInfo2();
            ParametryPrikazu param = new ParametryPrikazu 
            { 
                new VelmeZoDatum("od", args.DatumOd),
                new VelmeZoDatum("do", args.DatumDo),
                new VelmeZoDatum(args.DatumOd.PrvniDen())
            };           

            string sc_pracPom, sc_popis;
            sc_pracPom = "prac_pom";
            sc_popis = "dch_modely";
            // Unlike the meal-voucher report, both tables switch to archives together here.
            if (args.DatumOd < Globals.AktObdobi)
            {
                sc_pracPom = "pom_zal";
                sc_popis = "dch_modely_zal";
            }

            var cache_cis = new List<KeyValuePair<int, string>>();
            // A separate parameter set holds the first day of the start month for the
            // default-model query.
            ParametryPrikazu param2 = new ParametryPrikazu
            {                
                new VelmeZoDatum("datum", args.DatumOd.PrvniDen())
            };  
            // Despite its name, the variable holds the name of the default model, used when a
            // relation has no model.
            string cena_stravneho_def_typ = SqlPrikaz.ExecuteScalar<string>("select nazev from " + sc_popis + " where def_model=1 " + (sc_popis == "dch_modely_zal" ? " and datum=@datum" : ""),
                ref param2);

            // Worked minutes are compared with the daily workload in hours times 60, giving two
            // cases. One is a zero fund with at least one workload worked. The other is at least
            // twice the workload worked.
            string prikaz = "select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, E.nazev, B.hod_uvazek, D.odprac, D.fond, D.datum"
                + ", A.id_agentury, A.id_podniku "
                + " from pracovnici A "
                + " inner join " + sc_pracPom + " B on (B.os_cislo = A.os_cislo ) "
                + " left outer join " + sc_popis + " E on (B.model_pd=E.id) "
                + " inner join dch_den_suma D on (B.os_cislo = D.os_cislo and B.cislo_pom=D.cislo_pom) "
                + " where (D.fond=0 and D.odprac >= (B.hod_uvazek * 60) " // nulovy fond, odpracovano alespon denni uvazek
                + "    OR "
                + "  D.odprac >= (B.hod_uvazek * 60 * 2)) " // odpracovano alespon dvojnasobek uvazku
                + " and B.datum_nastupu<=@do "
                + " and (B.datum_ukonc>=@od or B.datum_ukonc is null) "
                + " and D.datum between @od and @do ";
            if (sc_pracPom == "pom_zal")
            {
                prikaz += " and B.datum=@datum "
                    + " and D.datum=@datum";
            }
            if(!String.IsNullOrEmpty(args.OAS1))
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
            using (IDataReader reader = SqlPrikaz.ExecuteReader(prikaz, param))
            {
                while (reader.Read())
                {
                    decimal os_cislo = Data.GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    short cislo_pom = Data.GetNullOrData.GetInt16(reader, 1, (short)-1);
                    decimal hod_uvazek = Data.GetNullOrData.GetDecimal(reader, 8, decimal.Zero);
                    int odprac = Data.GetNullOrData.GetInt32(reader, 9, 0);
                    int fondMinuty = Data.GetNullOrData.GetInt32(reader, 10, 0);
                    int odprac_rozdil = 0;
                    // The C# check differs from the SQL: a non-zero fund needs at least twice the
                    // fund, and the excess is worked minus fund. For example, fund 480 and 1000
                    // worked give 520. With fund 480 and 900 worked, no row is added, because 900
                    // is under 960.
                    if (fondMinuty == 0 && odprac >= hod_uvazek * 60)
                    {
                        // zamestnanec s nulovym fondem - cele odpracovane je nad fond
                        odprac_rozdil = odprac;
                    }
                    else if (odprac >= fondMinuty * 2)
                    {
                        // zamestnanci kteri nemaji nulovy fond
                        odprac_rozdil = odprac - fondMinuty;
                    }
                   
                    // Days with no positive excess add no row even when the SQL returned them.
                    if (odprac_rozdil > 0)
                    {
                        DataRow nr = Table.Rows.Add();
                        nr["os_cislo"] = os_cislo;
                        nr["cislo_pom"] = cislo_pom;
                        nr["prijmeni"] = GetNullOrData.GetString(reader, 2, "").Trim();
                        nr["jmeno"] = GetNullOrData.GetString(reader, 3, "").Trim();
                        nr["kmen_str"] = GetNullOrData.GetString(reader, 4, "").Trim();
                        nr["prac_str"] = GetNullOrData.GetString(reader, 5, "").Trim();
                        nr["druh_pom"] = GetNullOrData.GetString(reader, 6, "").Trim();
                        // dch. model
                        string modelDchovani = GetNullOrData.GetString(reader, 7, "").Trim();                        
                        // pokud neni dch. model zadan, pouzije se vychozi dch. model (pokud je nastaven)
                        if (string.IsNullOrEmpty(modelDchovani))
                        {
                            modelDchovani = cena_stravneho_def_typ;
                        }
                        if (!String.IsNullOrEmpty(modelDchovani))
                        {
                            nr["dch_model"] = modelDchovani;
                        }


                        nr["odpracovano"] = odprac_rozdil;

                        // A missing date is stored as DateTime's default value.
                        nr["datum"] = GetNullOrData.GetDateTime(reader, 11, new DateTime());
                        int? id_agentury = GetNullOrData.GetInt32(reader, 12);
                        if (id_agentury != null)
                        {
                            string nazev_agen = string.Empty;
                            // The cache lives only for this call and queries each agency id once,
                            // so repeated ids reuse the stored name.
                            var q = cache_cis.FindIndex(aa => aa.Key == id_agentury.Value);
                            if (q > -1)
                            {
                                nazev_agen = cache_cis[q].Value;
                            }
                            else
                            {
                                ParametryPrikazu param3 = new ParametryPrikazu
                                {
                                    new VelmeZo("id", DbType.Int32, id_agentury)
                                };                                 
                                // Only persons with type pa match, so other ids give no name.
                                nazev_agen = SqlPrikaz.ExecuteScalar<string>("select nazev from osoby O, osoby_typ T " + 
                                    " where O.id_osoby = T.id_osoby " + 
                                    " and T.typ = 'pa' and T.id_osoby = @id",
                                    ref param3);
                                nazev_agen = nazev_agen.SafeTrim();
                                var kv = new KeyValuePair<int, string>(id_agentury.Value, nazev_agen);
                                cache_cis.Add(kv);
                            }
                            nr["agentura"] = nazev_agen;
                        }
                        // Rows whose company id is missing or not in the list get an empty name.
                        nr["podnik"] = podnInfo.FirstOrDefault(aa => aa.Id == GetNullOrData.GetInt32(reader, 13, 0))?.Nazev ?? string.Empty;
                    }
                }
            }

            // Row-level rights are applied to the whole table after it is filled, rather than per
            // row as in the meal-voucher report.
            Table = Table.RadkovePrava(false);
            return Table;
        }

        /// <summary>
        /// Builds one numbered String parameter per comma-separated item, with surrounding quotes
        /// removed, and returns the placeholder list.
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
        #endregion
    }
}
