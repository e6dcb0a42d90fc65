/*
 * Produces a planned-shifts grid for one month: one row for each employment relationship that
 * overlaps the month, with columns a_1 to a_31 holding each day's shift length. Retrieve stores
 * the month, a list of centres and a filter choice in RetrieveArgs, and the inherited Retrieve
 * calls DataBind. DataBind builds SQL against the live or the archived tables and turns the centre
 * list into parameters through SeznamParametru. It skips rows that the row rights refuse and asks
 * the Funkce shift calculator for each day. GetSloupce declares the columns that DataBind fills by
 * name.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject]
    public class DefSestavy_dch001 : SestavaParent
    {
        public DefSestavy_dch001()
        {
            Nadpis = "Plánované směny pro období {obdobi}";
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce sloupce = new SestavaSloupce();
            sloupce
                .Add("os_cislo", "Os. číslo", typeof(Decimal))
                .Add("cislo_pom", "Č.P.", typeof(short))
                .Add("jmeno", "Jméno", typeof(String))
                .Add("prac_str", "Prac. střed.", typeof(String))
                .Add("kmen_str", "Kmen. střed.", typeof(String));

            // There are always 31 day columns; DataBind fills only days 1 to the month's last day,
            // so a_29 to a_31 stay empty in a 28-day month.
            for (int i = 1; i <= 31; i++)
            {
                sloupce.Add("a_" + i.ToString(), i.ToString() + ".", typeof(String), SestavaSloupec.Zarovnat.Right);
            }
            return sloupce;
        }


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Retrieve(DateTime obdobi, String stred, String co)
        {
            RetrieveArgs args = new RetrieveArgs();
            args.DatumOd = obdobi;
            args.KmenStr = stred;
            args.OAS0 = co;
            return Retrieve(args);
        }


        protected override DataTable DataBind(RetrieveArgs args)
        {
            DateTime md_Datum;
            DateTime md_Datum_kon;
            String ms_Filtr;
            int mi_den;
            int mi_Rok;
            int mi_Mesic;

            // DatumOd is taken as the month start. md_Datum_kon from PosledniDen bounds the month:
            // its Day is the number of day columns filled, and it must fall in the same month as
            // md_Datum, or building the day dates below throws.
            md_Datum = args.DatumOd;
            md_Datum_kon = md_Datum.PosledniDen();
            mi_den = md_Datum_kon.Day;
            mi_Rok = md_Datum.Year;
            mi_Mesic = md_Datum.Month;
            ms_Filtr = args.OAS0;


            AlriDor.Funkce.Prac_pom
                mo_PracPom;
            mo_PracPom = new AlriDor.Funkce.Prac_pom();

            DateTime md_Akt;
            md_Akt = Globals.AktObdobi;

            String ms_Pracovnici = "pracovnici";
            String ms_PracPom = "prac_pom";
            String ms_Zal = "";
            // A month before the current period reads the prac_zal and pom_zal tables instead of
            // the live ones and pins both to the rows dated md_Datum; the current month and later
            // ones use pracovnici and prac_pom with no date match.
            if (md_Datum < md_Akt)
            {
                ms_Pracovnici = "prac_zal";
                ms_PracPom = "pom_zal";
                ms_Zal = " and A.datum=B.datum and A.datum=" + AlriDor.Data.SqlPrikaz.ValueToString(md_Datum);
            }

            String ls_Sql = "select B.os_cislo, B.cislo_pom, A.jmeno, A.prijmeni, B.datum_nastupu, B.datum_ukonc, B.prac_str, A.kmen_str " +
                " from " + ms_PracPom + " B " + Data.DbPlatforma.NoLockUse + ", " + ms_Pracovnici + " A " + Data.DbPlatforma.NoLockUse + " where A.os_cislo=B.os_cislo";
            var parametry = new ParametryPrikazu();
            // The centre list restricts the query only when it is not empty. OAS0 equal to
            // "kmen_str" filters on the employee's kmen_str; any other value filters on the
            // relationship's prac_str.
            if (!string.IsNullOrEmpty(args.KmenStr))
            {
                string seznamStr = SeznamParametru(args.KmenStr, "str", parametry);
                if (args.OAS0 == "kmen_str")
                {
                    ls_Sql = ls_Sql + " and A.kmen_str in(" + seznamStr + ") ";
                }
                else
                {
                    ls_Sql = ls_Sql + " and B.prac_str in(" + seznamStr + ") ";
                }
            }
            // This is the overlap test: the relationship started by the month's last day and
            // either ends on or after its first day or has no end date.
            ls_Sql = ls_Sql + " and B.datum_nastupu<=" + AlriDor.Data.SqlPrikaz.DateTimeToString(md_Datum_kon) + " and (B.datum_ukonc>=" +
                AlriDor.Data.SqlPrikaz.DateTimeToString(md_Datum) + " or B.datum_ukonc is null)";
            // PO_POMERECH picks whether the doch_karta flag is read from the relationship table or
            // the employee table; the condition passes through Dch_vse_podminka and the result is
            // appended.
            if (Dochazka.ParametryDochazky.PO_POMERECH)
            {
                ls_Sql = ls_Sql + Dochazka.DochazkaFunkce.Dch_vse_podminka(" and B.doch_karta='a'");
            }
            else
            {
                ls_Sql = ls_Sql + Dochazka.DochazkaFunkce.Dch_vse_podminka(" and A.doch_karta='a'");
            }
            // The archive date condition is appended last, after all other conditions.
            ls_Sql = ls_Sql + ms_Zal;


            IDataReader reader = null;
            try
            {
                AlriDor.Prava.RadkovePrava prava = Globals.RadkovePrava;

                reader = SqlPrikaz.ExecuteReader(ls_Sql, ref parametry);
                while (reader.Read())
                {
                    Decimal OS_CISLO = reader.GetDecimal(0);
                    short CISLO_POM = AlriDor.Data.GetNullOrData.GetInt16(reader, 1, 0);
                    String PRAC_STR = AlriDor.Data.GetNullOrData.GetString(reader, 6);

                    // Rows the current user has no right to are read past without output.
                    if (prava.Pravo(OS_CISLO, CISLO_POM, PRAC_STR))
                    {
                        String mJmeno = reader.GetString(2);
                        String mPrijmeni = reader.GetString(3);

                        Int16? lis_TypKal;
                        Int16? lis_Smena;
                        Decimal? mHodUvazek;
                        Decimal? mZakUvazek;

                        // The calendar type, shift and both workloads of this relationship as of
                        // the month start feed the shift calculator below.
                        AlriDor.Funkce.Prac_pom.Get_kal_smena_uvazky(OS_CISLO, CISLO_POM, md_Datum, out lis_TypKal, out lis_Smena, out mHodUvazek, out mZakUvazek);

                        // The start date is cast, so a NULL datum_nastupu throws; the end date may
                        // be NULL.
                        DateTime lds_Nastup = (DateTime)GetNullOrData.GetDbDateTime(reader, 4);
                        DateTime? lds_Vystup = GetNullOrData.GetDateTime(reader, 5);


                        DataRow mRadek = Table.Rows.Add();
                        mRadek["os_cislo"] = OS_CISLO;
                        mRadek["cislo_pom"] = CISLO_POM;
                        mRadek["jmeno"] = mPrijmeni.Trim() + " " + mJmeno.Trim();
                        mRadek["prac_str"] = PRAC_STR;
                        mRadek["kmen_str"] = AlriDor.Data.GetNullOrData.GetDbString(reader, 7);

                        DateTime datZac;
                        // The calculation starts at the later of the start date and the month
                        // start, e.g. on the 10th for someone who started then.
                        if (lds_Nastup > md_Datum)
                        {
                            datZac = lds_Nastup;
                        }
                        else
                        {
                            datZac = md_Datum;
                        }

                        // A missing end date counts as the month end. datKon then takes the later
                        // of the end date and the month end, so an end on the 20th still gives a
                        // range up to the month end, and a later end extends past it.
                        if (!lds_Vystup.HasValue)
                        {
                            lds_Vystup = md_Datum_kon;
                        }

                        DateTime datKon;
                        if (lds_Vystup.Value >= md_Datum_kon)
                        {
                            datKon = lds_Vystup.Value;
                        }
                        else
                        {
                            datKon = md_Datum_kon;
                        }

                        // The range, the month and the calendar data produce one structure, which
                        // ZjistiSmenuPodleData then queries for each day.
                        Funkce.PracdnySvatky pracdnysvatky = new Funkce.PracdnySvatky(datZac, datKon, md_Datum, lis_TypKal, lis_Smena, mZakUvazek, mHodUvazek);
                        Funkce.StrPracdnySvatky mPPP = pracdnysvatky.Get();

                        for (int am = 1; am <= mi_den; am++)
                        {
                            DateTime d = new DateTime(mi_Rok, mi_Mesic, am);
                            Funkce.StrDelkySmen mOs_OStat = Funkce.PracdnySvatky.ZjistiSmenuPodleData(ref mPPP, d);
                            // The length is printed with a dot as separator and trailing zeros
                            // trimmed: 8,00 becomes 8 and 7,50 becomes 7.5. When ".00" is absent,
                            // only one final zero is removed.
                            string hodin = "";
                            hodin = mOs_OStat.Delka.ToString();
                            hodin = hodin.Replace(',', '.');
                            if (hodin.LastIndexOf(".00") > -1)
                            {
                                hodin = hodin.Replace(".00", "");
                            }
                            else if (hodin.EndsWith("0"))
                            {
                                hodin = hodin.Remove(hodin.Length - 1);
                            }
                            mRadek["a_" + am.ToString()] = hodin;
                        }
                    }
                }
            }
            finally
            {
                reader.Close();
                reader.Dispose();
            }

            return Table;
        }

        private static string SeznamParametru(string seznam, string prefix, ParametryPrikazu parametry)
        {
            var nazvy = new System.Collections.Generic.List<string>();
            int i = 0;
            while (i < seznam.Length)
            {
                char c = seznam[i];
                if (char.IsWhiteSpace(c) || c == ',')
                {
                    i++;
                    continue;
                }
                var hodnota = new System.Text.StringBuilder();
                if (c == '\'')
                {
                    i++;
                    while (i < seznam.Length)
                    {
                        if (seznam[i] == '\'')
                        {
                            if (i + 1 < seznam.Length && seznam[i + 1] == '\'')
                            {
                                hodnota.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        hodnota.Append(seznam[i]);
                        i++;
                    }
                    while (i < seznam.Length && seznam[i] != ',')
                    {
                        i++;
                    }
                }
                else
                {
                    while (i < seznam.Length && seznam[i] != ',')
                    {
                        hodnota.Append(seznam[i]);
                        i++;
                    }
                }
                // The number in each name counts the items before it, so the third item with
                // prefix str becomes @str2.
                string nazev = prefix + nazvy.Count.ToString();
                string text = c == '\'' ? hodnota.ToString() : hodnota.ToString().Trim();
                parametry.Add(new VelmeZo(nazev, System.Data.DbType.String, text));
                nazvy.Add("@" + nazev);
            }
            return string.Join(",", nazvy);
        }

    }
}
