/*
 * Produces a report of attendance hours per employee, employment, centre and code for a period,
 * together with each employment's working-time fund, total and difference. Retrieve turns a month
 * and a centre list into RetrieveArgs. DataBind fills Table, whose columns come from GetSloupce,
 * in two passes. The first pass adds one row per summed group and puts the fund on one row of each
 * employment. The second pass writes the total and the difference onto that row.
 */
using AlriDor.Dochazka;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System.ComponentModel;

namespace AlriDor.Sestavy
{
    public class DefSestavyKodyStred : SestavaParent
    {
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sl = new SestavaSloupce()
            {
                new SestavaSloupec(){Nazev="os_cislo", Typ=typeof(Decimal)},
                new SestavaSloupec(){Nazev="cislo_pom", Typ=typeof(Int16)},
                new SestavaSloupec(){Nazev="prijmeni", Typ=typeof(String)},
                new SestavaSloupec(){Nazev="jmeno", Typ=typeof(String)},

                new SestavaSloupec(){Nazev="kod", Typ=typeof(int)},
                new SestavaSloupec(){Nazev="prac_str", Typ=typeof(String)},

                new SestavaSloupec(){Nazev="hodiny", Typ=typeof(decimal)},
                new SestavaSloupec(){Nazev="fond", Typ=typeof(decimal)},
                new SestavaSloupec(){Nazev="rozdil", Typ=typeof(decimal)},
                new SestavaSloupec(){Nazev="suma", Typ=typeof(decimal)}

            };

            return sl;
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // With this key, Rows.Add throws if the query returns a second row with the same
            // employment, centre and code.
            Table.PrimaryKey=new DataColumn[] { Table.Columns["os_cislo"], Table.Columns["cislo_pom"], Table.Columns["prac_str"], Table.Columns["kod"] }; 

            string pom_zal = string.Empty;
            string prac_zal = string.Empty;
            string podm_zal = string.Empty;


            // Periods ending before the current period read the dated archive tables, joined on
            // date and limited to the range; later periods read the live tables.
            if (args.DatumDo < Globals.AktObdobi)
            {
                pom_zal = "pom_zal PP ";
                prac_zal = "prac_zal P ";
                podm_zal = " PP.datum=P.datum and PP.datum between @dat_od and @dat_do";

            }
            else
            {
                pom_zal = " prac_pom PP ";
                prac_zal = " pracovnici P ";
            }

            string podm = string.Empty;

            // With OAB1 set, only codes from the absence list, the work list and the single work
            // code are counted. Example: "10|20", "20|30" and 1 give " S.kod IN(10,20,30,1)".
            if (args.OAB1)
            {

                string vse = string.Join("|", Globals.DchKody.KodyAbs == null ? "" : Globals.DchKody.KodyAbs, Globals.DchKody.KodyPrac == null ? "" : Globals.DchKody.KodyPrac, Globals.DchKody.KodPrac.ToString());

                string[] nova = vse.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).ToList().Distinct().ToArray();


                podm = string.Join(",", nova);
                podm = " S.kod IN(" + podm + ")";
            }

            // Accepts a comma-separated list with optional quotes: "'100', '200'" becomes 100 and
            // 200.
            List<string> stredy = (args.PracStr ?? string.Empty)
                .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(aa => aa.Trim().Trim('\'').Trim())
                .ToList();

            string sql1 = "SELECT P.os_cislo, PP.cislo_pom, P.prijmeni, P.jmeno, S.kod, S.prac_str, sum(S.delka) " +
                " FROM " + prac_zal + ", " + pom_zal + ", dch_kody_suma S where  PP.os_cislo=P.os_cislo " +
                " and PP.os_cislo=S.os_cislo " +
                " and PP.cislo_pom=S.cislo_pom " +
                " and S.obdobi BETWEEN @dat_od and @dat_do " +
                " and PP.datum_nastupu<=@dat_do and (PP.datum_ukonc>=@dat_od OR PP.datum_ukonc is null) " +
                " and S.prac_str in (@prac_str) "+
                (podm != string.Empty ? " and" +
                podm : string.Empty) +
                (podm_zal != string.Empty ? " and" +
                podm_zal : string.Empty) ;



            if (ParametryDochazky.PO_POMERECH)
                sql1 += DochazkaFunkce.Dch_vse_podminka(" and PP.doch_karta='a'");
            else
                sql1 += DochazkaFunkce.Dch_vse_podminka(" and P.doch_karta='a'");

            sql1 += " group by P.os_cislo, PP.cislo_pom, P.prijmeni, P.jmeno, S.kod, S.prac_str";



            ParametryPrikazu prms = new ParametryPrikazu();
            {
                prms.Add(new VelmeZo("dat_od", DbType.Date, args.DatumOd));
                prms.Add(new VelmeZo("dat_do", DbType.Date, args.DatumDo));
                prms.Add(new VelmeZo("prac_str", DbType.String, stredy));
            }




            using (var DR = SqlPrikaz.ExecuteReader(sql1, prms)) 
            {
                while (DR.Read()) 
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(DR, 0, decimal.Zero);
                    short cislo_pom = GetNullOrData.GetInt16(DR, 1, 0);

                    // Employments outside the user's row rights produce no row.
                    if (Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {

                
                        DataRow row = Table.NewRow();

                        row["os_cislo"] = os_cislo;
                        row["cislo_pom"] = cislo_pom;

                        
                        row["prijmeni"] = GetNullOrData.GetString(DR, 2, "").Trim();
                        row["jmeno"] = GetNullOrData.GetString(DR, 3, "").Trim();


                        row["kod"] = GetNullOrData.GetInt32(DR, 4, 0);
                        row["prac_str"] = GetNullOrData.GetString(DR, 5, "").Trim();
                        // Summed minutes become hours rounded to two places: 450 gives 7.50.
                        row["hodiny"] = Math.Round(Convert.ToDecimal(GetNullOrData.GetInt32(DR, 6, 0)) / 60m,2);
                        Table.Rows.Add(row);



                        if (Table.Select(string.Format("os_cislo={0} and cislo_pom={1} and fond>0", os_cislo, cislo_pom)).Length == 0) //spočte jen pokaždý jednou
                        {
                            // The row just added has no fond yet, so only an earlier row with a
                            // positive fond prevents this; a fund of zero is recomputed for every
                            // row.
                            PracdnySvatky pr = new PracdnySvatky(os_cislo, cislo_pom, args.DatumOd, args.DatumDo, false, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
                            StrPracdnySvatky r = pr.Get();

                            // When both hour values are unknown, the row keeps no fond and gets no
                            // total.
                            if (r.Prhod == null && r.Svhod == null)
                                continue;

                            // The fund is working-day hours plus holiday hours, stored on the
                            // first row of the employment.
                            row["fond"] = r.Prhod.SafeDecimal(decimal.Zero) + r.Svhod.SafeDecimal(decimal.Zero);
                        }

                    }
                }
            }

            DataRow[] s = Table.Select("fond>0");

            //součty hodin s fondem hodin
            for (int a = 0; a < s.Length; a ++) 
            {
                decimal os_cislo=Convert.ToDecimal(s[a]["os_cislo"]);
                int cislo_pom=Convert.ToInt16(s[a]["cislo_pom"]);
                decimal fond=Convert.ToDecimal(s[a]["fond"]);

                // Sums hodiny over all codes and centres of the employment. Example: 100 and 60
                // hours against a fund of 168 give suma 160 and rozdil -8.
                decimal hodin = 
                    Table.AsEnumerable().Where(aa=>
                        aa.Field<decimal>("os_cislo")==os_cislo &&
                        aa.Field<short>("cislo_pom")==cislo_pom).
                        Sum(aa=>aa.Field<decimal>("hodiny"));

                s[a]["suma"] = hodin;
                s[a]["rozdil"]=hodin-fond;

            }



           return Table;
        }

        /// <summary>
        /// Marked as the select method for data-source binding; obdobi becomes the range from that
        /// date to its PosledniDen, and jen_kody_fond sets OAB1.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi, string stred, bool jen_kody_fond)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.DatumDo = obdobi.PosledniDen();
            args.PracStr = stred;
            args.OAB1 = jen_kody_fond;


            return Retrieve(args);
        }

    }
}
