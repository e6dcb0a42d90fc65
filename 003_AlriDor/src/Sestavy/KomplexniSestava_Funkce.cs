/*
 * Provides named helper functions for a composite report. Each takes an employee number, and
 * sometimes an employment relation number, and returns one boxed value read from the database or
 * from other domain classes. The constructor reads two switches and three code lists once, and
 * these fields steer roky_zam and celk_plat_mk for the life of the instance. Several functions
 * turn a negative relation number into the relation valid today before querying, and the amount
 * functions use Globals.AktObdobi. jubil_celkem builds on jubil_ziv and jubil_prac, and jubil_prac
 * builds on roky_zam.
 */
using System;
using System.Data;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using System.Linq;

namespace AlriDor.Sestavy
{
    public class KomplexniSestava_Funkce
    {
        private bool _prubeh;
        private bool _pn;
        private string _kody_osobni_in;
        private string _kody_vedeni_in;
        private string _kody_zvlastni_in;
        private string _celk_plat_kody_ku;

        public KomplexniSestava_Funkce()
        {
            // Each switch is on only when its parameter reads "a", in either letter case.
            _prubeh = Parametr_cti.Get("Pred_zam_z_prub").ToLower() == "a";
            _pn = Parametr_cti.Get("Datum_1_nast").ToLower() == "a";
            _kody_osobni_in = CisPojmy.GetKody(CisPojmy.Pojmy.PriplatekOsobni);
            _kody_vedeni_in = CisPojmy.GetKody(CisPojmy.Pojmy.PriplatekZaVedeni);
            _kody_zvlastni_in = CisPojmy.GetKody(CisPojmy.Pojmy.PriplatekZvlastni);

            // Joins the non-empty code lists with commas, with no leading or doubled comma. For
            // example, osobni "1,2", an empty vedeni and zvlastni "5" give "1,2,5". If all three
            // are empty, the field stays null.
            if (!string.IsNullOrEmpty(_kody_osobni_in)) _celk_plat_kody_ku = _kody_osobni_in;
            if (!string.IsNullOrEmpty(_kody_vedeni_in))
            {
                if (!string.IsNullOrEmpty(_celk_plat_kody_ku)) _celk_plat_kody_ku += ",";
                _celk_plat_kody_ku += _kody_vedeni_in;
            }
            if (!string.IsNullOrEmpty(_kody_zvlastni_in))
            {
                if (!string.IsNullOrEmpty(_celk_plat_kody_ku)) _celk_plat_kody_ku += ",";
                _celk_plat_kody_ku += _kody_zvlastni_in;
            }
        }

        public object jazyk_nazev(string kod)
        {
            // Quotes in the code are doubled so it can sit inside the SQL string literal, and a
            // null code is queried as an empty string.
            string en = SqlPrikaz.ExecuteScalarString("select nazev from jazyky where jazyky.jazyk='" + (kod ?? "").Replace("'", "''") + "'").Trim();
            if (en.Length > 0)
            {
                return en;
            }
            return "";
        }

        public object druh_duchodu_popis(decimal os_cislo)
        {
            string du = SqlPrikaz.ExecuteScalarString("select druh_duchodu from pracovnici where os_cislo=" + os_cislo).Trim();
            // Only a three-character value gets a description: its first character is dropped and
            // the remaining two are looked up in CisDruhDuchodu. Any other length yields an empty
            // string.
            if (du.Length == 3)
            {
                du = du.Substring(1);
                CisDruhDuchodu cisdd = new CisDruhDuchodu();
                return cisdd.Nazev(du);
            }
            return "";
        }

        public object dovolena_zbyva_z_minula(decimal os_cislo, short cisloPom)
        {
            string cislo = "";
            string druh = "";
            // A negative relation number means the relation valid today is used; the number and
            // kind strings returned with it are not needed here.
            if (cisloPom < 0)
                Prac_pom.Platny_Pomer(os_cislo, DateTime.Today, out cisloPom, out cislo, out druh);

            Dovolena dv = new Dovolena(os_cislo, cisloPom);
            return dv.DovInfo().ZbyvajiciZMinObdobi;
        }

        public object dovolena_zustatek(decimal os_cislo, short cisloPom)
        {
            string cislo = "";
            string druh = "";
            if (cisloPom < 0)
                Prac_pom.Platny_Pomer(os_cislo, DateTime.Today, out cisloPom, out cislo, out druh);

            Dovolena dv = new Dovolena(os_cislo, cisloPom);
            return dv.DovInfo().Zbyvajici;
        }

        public object skol_akci_pocet(decimal os_cislo)
        {
            // Counts records dated from January 1 of the current year through today, with both
            // ends included.
            return SqlPrikaz.ExecuteScalarInt32(" select count(*) from sko_sezn where sko_sezn.os_cislo = " + os_cislo + " and sko_sezn.datum >= " + SqlPrikaz.DateTimeToString(new DateTime(DateTime.Today.Year, 1, 1)) + " and sko_sezn.datum <= " + SqlPrikaz.DateTimeToString(DateTime.Today));
        }

        public object skol_akci_dnu(decimal os_cislo)
        {
            decimal dny = 0;
            string s = " select p_cislo " +
                " from sko_sezn " +
                " where sko_sezn.os_cislo = " + os_cislo + " and sko_sezn.datum >= " + SqlPrikaz.DateTimeToString(new DateTime(DateTime.Today.Year, 1, 1)) + " and sko_sezn.datum <= " + SqlPrikaz.DateTimeToString(DateTime.Today);
            using (IDataReader r = SqlPrikaz.ExecuteReader(s))
            {
                // The course days of each record are looked up separately and summed, so a course
                // listed twice for the person counts twice. Records without a positive p_cislo,
                // and non-positive day counts, add nothing.
                while (r.Read())
                {
                    int cislo = GetNullOrData.GetInt32(r, 0, 0);
                    if (cislo > 0)
                    {
                        decimal d = (decimal)SqlPrikaz.ExecuteScalarDecimal("select celkem_dnu" +
                                                                      "	from akce_zahl where p_cislo = " + cislo);
                        if (d > 0) dny += d;
                    }
                }
            }

            return dny;
        }

        public object skol_akci_naklady(decimal os_cislo)
        {
            // In SQL a NULL from either sum makes the whole total NULL, for example when no record
            // falls in the year-to-date range.
            return SqlPrikaz.ExecuteScalarDecimal("select sum(naklady) + sum(naklady_ost)" +
                                                  "from sko_sezn where sko_sezn.os_cislo = " + os_cislo +
                                                  " and sko_sezn.datum >= " + SqlPrikaz.DateTimeToString(new DateTime(DateTime.Today.Year, 1, 1)) +
                                                  " and sko_sezn.datum <= " + SqlPrikaz.DateTimeToString(DateTime.Today));
        }
        public object vek(decimal os_cislo)
        {
            return Pracovnik.Vek(os_cislo, DateTime.Today);
        }

        public object roky_zam(decimal os_cislo)
        {
            int pocet = 0;
            object[] o;

            // The return count is ignored, and o[0] is read as the start date of the current
            // employment.
            _ = Pracovnik.GetPolozky(os_cislo, new[] { "datum_nastupu" }, out o);

            DateTime datumNast = (DateTime)GetNullOrData.GetDateTime(o[0]);
            // Only calendar years are compared, so a start late in the previous year already
            // counts as one year.
            int vysledek = DateTime.Today.Year - datumNast.Year;

            // The two extra sources exclude each other: the first-start date is used when its
            // switch is on, and the history table is read only otherwise.
            if (_pn)
            {
                object[] p;
                if (Pracovnik.GetPolozky(os_cislo, new[] { "datum_1_nast" }, out p) > 0)
                {
                    DateTime? datum_nastupu = GetNullOrData.GetDateTime(p[0]);
                    if (datum_nastupu != null)
                    {
                        // Years are added only when the first-start date is set and earlier than
                        // the current start. For example, a first start in year N and a current
                        // start in year N+7 add 7.
                        if (datum_nastupu > DateTime.MinValue && datum_nastupu < datumNast)
                        {
                            vysledek += datumNast.Year - ((DateTime)datum_nastupu).Year;
                        }
                    }
                }
            }
            else if (_prubeh)
            {
                string s = "select datum_nastupu, datum_ukonc" +
                           "	from prubeh_zam_cis " +
                           "	where os_cislo = " + os_cislo + " and naz_org is null " +
                           " and datum_nastupu < " + SqlPrikaz.DateTimeToString(datumNast) + " and datum_ukonc < " + SqlPrikaz.DateTimeToString(datumNast);
                using (IDataReader r = SqlPrikaz.ExecuteReader(s))
                {
                    while (r.Read())
                    {
                        int pocetdni = 0;
                        DateTime datod = GetNullOrData.GetDateTime(r, 0, DateTime.MinValue);
                        DateTime datdo = GetNullOrData.GetDateTime(r, 1, DateTime.MinValue);
                        if (datod != DateTime.MinValue && datdo != DateTime.MinValue)
                        {
                            // Days are counted inclusively, so a period that starts and ends on
                            // the same day is 1 day.
                            pocetdni += ((int)F_DateTime.DaysAfter(datod, datdo)) + 1;
                        }
                        // pocetdni / 365 is integer division, so each period is truncated on its
                        // own. A 400-day period adds 1 year, while two separate 200-day periods
                        // add 0.
                        pocet = (int)Math.Truncate((decimal)(pocetdni / 365));
                        vysledek = vysledek + pocet;
                    }
                }
            }

            return vysledek;
        }
        public object profese_zam(decimal os_cislo, short cislo_pom)
        {
            object[] o;
            string cislo = "";
            string druh = "";

            if (cislo_pom < 0)
                Prac_pom.Platny_Pomer(os_cislo, DateTime.Today, out cislo_pom, out cislo, out druh);

            int pm = Prac_pom.GetPolozky(os_cislo, cislo_pom, new[] { "id_pracmist" }, out o);
            // A count below 1 means the relation row was not found, so there is no workplace to
            // read and an empty string is returned.
            if (pm < 1) return "";

            // Reads the Funkce attribute of the workplace as valid today; that code is then turned
            // into a name from the funkce table.
            string f = PracMisto.AtributPM(Convert.ToInt32(o[0]), (int)(Prac_misto_at_kody.Funkce), DateTime.Today);
            if (string.IsNullOrEmpty(f)) return "";
            return SqlPrikaz.ExecuteScalarString("select nazev from funkce where cislo ='" + f.Replace("'", "''") + "'");
        }
        public object cnaz_pm(object id_mista)
        {
            return PracMisto.CelyNazev(Convert.ToInt32(id_mista));
        }
        public object jubil_prac(decimal os_cislo)
        {
            int rokypraxe = Convert.ToInt32(roky_zam(os_cislo));
            int jubilarod = 0;
            // Maps the years to a work-anniversary flag: multiples of ten give 10 and other
            // multiples of five give 5. For example, 20 gives 10, 25 gives 5 and 23 gives 0.
            switch (rokypraxe % 10)
            {
                case 0:
                    jubilarod = 10;
                    break;
                case 5:
                    jubilarod = 5;
                    break;
                default:
                    jubilarod = 0;
                    break;
            }
            return jubilarod;
        }
        public object jubil_ziv(decimal os_cislo)
        {
            DateTime dtren = Pracovnik.DatumNarozeni(os_cislo);
            // Age is a plain difference of calendar years, so this year's birthday does not need
            // to have passed yet.
            int vek = DateTime.Today.Year - dtren.Year;
            int jubilarziv = 0;
            switch (vek % 10)
            {
                case 0:
                    jubilarziv = 10;
                    break;
                case 5:
                    jubilarziv = 5;
                    break;
                default:
                    jubilarziv = 0;
                    break;
            }
            return jubilarziv;
        }
        public object jubil_celkem(decimal os_cislo)
        {
            int rokypraxe = Convert.ToInt32(jubil_ziv(os_cislo));
            int jubilarziv = Convert.ToInt32(jubil_prac(os_cislo));
            // The result is the sum of the two flags, so it is 0, 5, 10, 15 or 20.
            return (rokypraxe + jubilarziv);
        }
        public object hruba_mzda(decimal os_cislo)
        {
            // Sums the current period's amounts whose code is marked in ciselnik as counting
            // toward gross pay.
            return SqlPrikaz.ExecuteScalarCastka("select sum(pichacky.castka)" +
                                                                   "from ciselnik, pichacky" +
                                                                   "	where ciselnik.kod=pichacky.kod" +
                                                                   "	and zapoc_hruba=1" +
                                                                   "	and pichacky.os_cislo=" + os_cislo +
                                                                   " and datum=" + SqlPrikaz.DateTimeToString(Globals.AktObdobi));
        }
        public object celk_plat_mk(decimal os_cislo)
        {
            // Takes the current period's amounts whose code is in the combined allowance list
            // built in the constructor or lies in the inclusive range 100 to 169.
            return SqlPrikaz.ExecuteScalarCastka("select sum(castka) " +
                                                " from pichacky" +
                                                " where os_cislo=" + os_cislo +
                                                " and datum=" + SqlPrikaz.DateTimeToString(Globals.AktObdobi) +
                                            " and ((kod in(" + _celk_plat_kody_ku + "))" +
                                                "     or (kod between 100 and 169))");

        }
        public object obor_text(string obor)
        {
            // An empty field returns an empty string at once, without a query.
            if (string.IsNullOrEmpty(obor)) return "";
            return SqlPrikaz.ExecuteScalarString("select vyznam from obory where obor='" + obor.Replace("'", "''") + "'");
        }
    }
}
