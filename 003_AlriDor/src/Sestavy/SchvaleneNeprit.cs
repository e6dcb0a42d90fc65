/*
 * Builds a grid of employees against the next Pocetdni days, marking approved leave,
 * time-off-in-lieu and absence requests in each day cell. Retrieve() sets the window from today to
 * today plus Pocetdni and passes it to the inherited Retrieve. GetSloupce defines os_cislo, jmeno,
 * cislo_pom and d_1 to d_Pocetdni, and DataBind fills those columns in the inherited Table.
 * DataBind loads the requests once, reads employees in the window, skips those the row rights
 * reject, and then writes one cell for each request day that falls in range.
 */
using System;
using System.Data;
using System.Collections.Generic;

using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Prava;
using AlriDor.Funkce;
using AlriDor.Pozadavky;

using Telerik.Web.UI;

namespace AlriDor.Sestavy
{
    [System.ComponentModel.DataObject()]
    public class SchvaleneNeprit : SestavaParent
    {
        /// <summary>
        /// Sets both the number of day columns and the length of the default window.
        /// </summary>
        public static int Pocetdni
        {
            get { return 10; }
        }


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, true)]
        public DataTable Retrieve()
        {
            RetrieveArgs vstupnipar = new RetrieveArgs();
            vstupnipar.DatumOd = System.DateTime.Now.Date;
            vstupnipar.DatumDo = vstupnipar.DatumOd.AddDays(Pocetdni);

            return Retrieve(vstupnipar);
        }
        
        protected override DataTable DataBind(RetrieveArgs args)
        {
            System.DateTime dd = System.DateTime.Now;
            DateTime dokdy = dd.Date;
            PozadavekSeznam pp = new PozadavekSeznam();
            // Validity limits are left wide open, from 1900 to the maximum date, so only the
            // request date range narrows the list.
            DateTime plati_od = new DateTime(1900, 1, 1);
            DateTime plati_do = DateTime.MaxValue.Date;
            DateTime OdDatum = dokdy;
            // The request range runs from the first of the previous month to the first of the
            // month containing today plus 10 days. For example, on the 25th this spans from the
            // first of last month to the first of next month.
            OdDatum = new DateTime(OdDatum.Year, OdDatum.Month, 1);
          
            DateTime DoDatum = dokdy.AddDays(10);
            DoDatum = new DateTime(DoDatum.Year, DoDatum.Month, 1);
           
            OdDatum = OdDatum.AddMonths(-1);
            DataTable pripoz = pp.Retrieve(0, "vse", "dovol,nahrv,absence", "primy_vcetne_ved", plati_od,plati_do, OdDatum, DoDatum, "vse", "vse", "o");
            int celkempristupnych = Globals.RadkovePrava.GetCountPristupnych(true);
            // With no accessible employees, the empty Table is returned at once.
            if (celkempristupnych == 0) { return Table; }


            // Selects every employment relation whose worker record and relation both overlap
            // args.DatumOd to args.DatumDo.
            string cmdtext = "select A.os_cislo, A.jmeno, A.prijmeni,A.kmen_str,B.cislo_pom  " +
                             "from pracovnici A,prac_pom B " +
                             "where A.datum_nastupu<=" + SqlPrikaz.ValueToString(args.DatumDo) + " and (A.datum_vystupu is null or A.datum_vystupu>=" + SqlPrikaz.ValueToString(args.DatumOd) + ") " +
                             "and A.os_cislo=B.os_cislo  and B.datum_nastupu<=" + SqlPrikaz.ValueToString(args.DatumDo) + " and (B.datum_ukonc is null or B.datum_ukonc>=" + SqlPrikaz.ValueToString(args.DatumOd) + ")";

            // Below 1000 accessible employees the SQL is narrowed to an explicit list. The per-row
            // Pravo check below applies in every case.
            if (celkempristupnych < 1000)
            {   //de podle pristupnych primymi

                cmdtext += " and A.os_cislo in(" + Globals.RadkovePrava.GetPristupnaOscislaPrimych() + ")";
            }

            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdtext, null))
            {
                while (reader.Read())
                {
                    decimal oscis = (decimal)GetNullOrData.GetDecimal(reader, 0);
                    // A null relation number becomes -1.
                    short cispom = GetNullOrData.GetInt16(reader, 4, -1);
                    string kmenstr = GetNullOrData.GetString(reader, 3);
                    if (!Globals.RadkovePrava.Pravo(oscis, kmenstr, true))
                    {
                        continue;
                    }

                    // prijmeni reads column 1 (A.jmeno) and jmeno reads column 2 (A.prijmeni), so
                    // the text written to jmeno is the prijmeni value followed by the jmeno value.
                    string prijmeni = GetNullOrData.GetString(reader, 1, "");
                    string jmeno = GetNullOrData.GetString(reader, 2, "");

                    DataRow r = Table.Rows.Add();
                    r["os_cislo"] = oscis;
                    r["cislo_pom"] = cispom;
                    r["jmeno"] = jmeno.Trim() + " " + prijmeni.Trim();

                    // Requests with a null cislo_pom apply to every relation of the employee, so
                    // they appear on each of that employee's rows.
                    DataRow[] prirows = pripoz.Select("os_cislo=" + oscis + " and (cislo_pom=" + cispom + " or cislo_pom is null )");
                    for (int i = 0; i < prirows.Length; i++)
                    {
                        DateTime pom;
                        string typ = prirows[i]["typp"].ToString();
                        int id = Convert.ToInt32(prirows[i]["id_poz"]);
                        workfl_body wov = new workfl_body();
                        Str_workfl_body st = wov.NaplnStrukturu(id);
                        // A request without an end date covers only its start day.
                        if ((st.datum_do == null))
                            st.datum_do = st.datum_od;
                        
                        pom = st.datum_od.Value;

                        List<IntervalDoba> IntervalyPozadavku = new List<IntervalDoba>();
                        string Kod = string.Empty;
                        string Zpusob = string.Empty;
                        if (typ == "absence")
                        {
                            int Zkratka = 0;
                            Pozadavekabsence.GetIntervalyDoby(oscis, cispom, id, null, null, out IntervalyPozadavku, ref Zkratka);
                            Kod = CisDchKody.GetZkratku((short)Zkratka);
                            Zpusob = CisDchKody.GetZpusob((short)Zkratka);
                        }
                        while (pom <= st.datum_do)
                        {
                            // dnu maps a day to its column suffix. Days outside 1 to Pocetdni are
                            // skipped, since no matching d_ column exists.
                            long dnu = F_DateTime.DaysAfter(dokdy, pom) + 1;
                            if (dnu <= 0 || dnu > Pocetdni)
                            {
                                pom = pom.AddDays(1);
                                continue;
                            }
                            if (typ == "dovol")
                            {
                                // A pul_den value of "a" marks a half day.
                                if (st.pul_den == "a")
                                {
                                    r["d_" + dnu] = "D/2";
                                }
                                else
                                {
                                    r["d_" + dnu] = "D";
                                }
                            }
                            else if (typ == "nahrv")
                            {
                                r["d_" + dnu] = "NV " + Cas_na_min.GetCasString(st.doba);
                            }
                            else if (typ == "absence")
                            {
                                if (IntervalyPozadavku.Count > 0)
                                {
                                    // An absence day is shown only when one of its intervals
                                    // starts on that date.
                                    int i1 = IntervalyPozadavku.FindIndex(aa => aa.Interval.Start.Date == pom);
                                    if (i1 > -1)
                                    {
                                        string aaa = string.Empty;
                                        // Methods i and h show the code with the duration, c shows
                                        // the code alone, and p shows a half day. Any other method
                                        // writes an empty string.
                                        if (Zpusob == "i" || Zpusob == "h")
                                        {
                                            aaa = Kod.Trim() + " " + IntervalyPozadavku[i1].Duration.ToString(@"hh\:mm");
                                        }
                                        else if (Zpusob == "c")
                                        {
                                            aaa = Kod.Trim();
                                        }
                                        else if (Zpusob == "p")
                                        {
                                            aaa = Kod.Trim() + "/2";
                                        }
                                        // A later request on the same day overwrites an earlier
                                        // one in that cell.
                                        r["d_" + dnu] = aaa;
                                    }
                                }
                            }
                            pom = pom.AddDays(1);
                        }
                    }
                }
            }

            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            SestavaSloupce s = new SestavaSloupce();
            s.Add("os_cislo", typeof(decimal));
            s.Add("jmeno", typeof(string));
            s.Add("cislo_pom", typeof(short));


            // Column suffixes run from 1 to Pocetdni, which matches the dnu range that DataBind
            // accepts.
            for (int i = 1; i <= Pocetdni; i++)
            {
                s.Add("d_" + i, typeof(string));
            }
            return s;
        }

    }
}
