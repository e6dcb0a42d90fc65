/*
 * Builds the leave balance rows for one employee: a vacation row first, then one row per benefit
 * leave, and, when shift planning is available, fills in how much of each is already planned.
 * GetVolna settles the relationship number and period, gets the hours workload from getUvazek, and
 * copies the sums from the vacation and benefit-leave sources into Volno objects. Their *_t
 * properties format the numbers, adding a day figure for hour-based rows when a workload is known.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Configuration;
using System.Web.Security;
using AlriDor.Extensions;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.Obecne;
using AlriDor.Pozadavky;

namespace AlriDor.Dochazka
{
    public class ZustatkyVolen
    {
        /// <summary>
        /// One leave row; the numbers are set by GetVolna and the text properties format them on
        /// read.
        /// </summary>
        public class Volno
        {
            public string nazev { get; set; }

            public string klic { get; set; }

            public short mzd_kod { get; set; }

            public Jednotka jednotka { get; set; }

            /// <summary>
            /// Hours per day used to turn hours into days in formatText and title; null when
            /// getUvazek found nothing or found zero.
            /// </summary>
            public decimal? hod_uvazek { get; set; }

            public decimal zustatek { get; set; }
            public string zustatek_t { get { return formatText(zustatek); } }

            public decimal naplanovano { get; set; }
            public string naplanovano_t { get { return formatText(naplanovano); } }

            public decimal zazadano { get; set; }
            public string zazadano_t { get { return formatText(zazadano); } }

            public decimal schvaleno { get; set; }
            public string schvaleno_t { get { return formatText(schvaleno); } }

            public decimal zbyva_zazadat { get; set; }
            public string zbyva_zazadat_t { get { return formatText(zbyva_zazadat); } }

            /// <summary>
            /// Calculated on every read, so it follows later changes to naplanovano; for example
            /// zbyva_zazadat 10 and naplanovano 4 give 6.
            /// </summary>
            public decimal zbyva_naplanovat { get { return zbyva_zazadat - naplanovano; } }
            public string zbyva_naplanovat_t { get { return formatText(zbyva_naplanovat); } }

            /// <summary>
            /// The day-unit suffix appears only when the row is in hours and a workload exists,
            /// matching when formatText adds the day figure.
            /// </summary>
            public string title { get { return ReadGlobalResource.ZmenaTextu(string.Format("[%{0}%]<br>[%{1}%]{2}", nazev, jednotka, hod_uvazek.HasValue && jednotka == Jednotka.Hodiny ? $" ([%{Jednotka.Dny}%])" : "")); } }

            private string formatText(decimal value)
            {
                // Zero is printed without the day figure, and the null and zero checks on
                // hod_uvazek keep the division defined.
                if (value != decimal.Zero && hod_uvazek.HasValue && jednotka == Jednotka.Hodiny)
                {
                    // For example 16 hours with hod_uvazek 8 gives "16 (2)"; the 0.## format drops
                    // trailing zeros, so 7.50 prints as 7.5.
                    return $"{value:0.##} ({value / hod_uvazek.Value:0.##})";
                }
                else
                {
                    return $"{value:0.##}";
                }
            }
        }

        public enum Jednotka
        {
            Dny = 100,
            Hodiny = 104
        }

        public static List<Volno> GetVolna(decimal os_cislo, short? cislo_pom, DateTime? obdobi = null)
        {
            // A negative relationship number counts as missing and is replaced by the one
            // Globals.GetOsCisloPomer returns.
            cislo_pom = cislo_pom < 0 ? null : cislo_pom;
            cislo_pom = cislo_pom ?? Globals.GetOsCisloPomer(os_cislo, -1).CisloPom;
            obdobi = obdobi ?? Globals.AktObdobi;

            // The workload is looked up before the check below, so it is queried even when the
            // method then returns an empty list.
            decimal? uvazek = getUvazek(os_cislo, cislo_pom, obdobi);

            List<Volno> rozpad = new List<Volno>();

            // If no relationship could be resolved, the caller gets an empty list instead of
            // partial rows.
            if (cislo_pom == null || cislo_pom < 0)
            {
                return rozpad;
            }

            // dovolena
            Funkce.StrDovolena sd = new Funkce.StrDovolena();
            DateTime od = obdobi.Value;
            List<Pozadavky.Pozadavekdovol.DnyHod> zustatek;
            List<Pozadavky.Pozadavekdovol.DnyHod> zbyva;
            List<Pozadavky.Pozadavekdovol.DnyHod> schvalene;
            List<Pozadavky.Pozadavekdovol.DnyHod> zazadane;
            // sd is passed by ref and its Dov21Hod is read afterwards to choose the unit, so this
            // call must come before the row is built; each list is summed over its Hod values.
            Pozadavky.Pozadavekdovol.DovolenaZustatek(null, os_cislo, cislo_pom, null, out zustatek, out zbyva, ref od, ref sd, out schvalene, out zazadane, "dovol");

            rozpad.Add(new Volno()
            {
                nazev = "Dovolená",
                klic = "vacation",
                mzd_kod = 521,
                jednotka = sd.Dov21Hod == "a" ? Jednotka.Hodiny : Jednotka.Dny,
                hod_uvazek = uvazek,
                zustatek = zustatek.Sum(z => z.Hod),
                naplanovano = decimal.Zero,
                zazadano = zazadane.Sum(z => z.Hod),
                schvaleno = schvalene.Sum(z => z.Hod),
                zbyva_zazadat = zbyva.Sum(z => z.Hod)
            });

            // BV
            List<StrBenefitniVolno> bvs = new BenefitniVolno(os_cislo, cislo_pom.Value, obdobi.Value).BenefitniVolnaInfo(true);

            // Keys are "bv0", "bv1" and so on by position in the returned list, and a null
            // Zustatek becomes 0.
            rozpad.AddRange(bvs.Select((bv, index) => {
                return new Volno()
                {
                    nazev = bv.Nazev,
                    klic = "bv" + index.ToString(),
                    mzd_kod = bv.Kod,
                    jednotka = bv.Jednotka == BenefitniVolno.Jednotky.Den ? Jednotka.Dny : Jednotka.Hodiny,
                    hod_uvazek = uvazek,
                    zustatek = bv.Zustatek.GetValueOrDefault(),
                    naplanovano = decimal.Zero,
                    zazadano = bv.Pozadavky_Zazadano,
                    schvaleno = bv.Pozadavky_Schvaleno,
                    zbyva_zazadat = bv.Pozadavky_Zustatek
                };
            }));

            // planovani smen
            if (PlanovaniSmen.JeDostupny)
            {
                // The plan is read from the period start up to 1 January of the next year.
                Dictionary<string, Hashtable> plany = PlanovaniSmen.GetZaznamyDchPlanProKalendar(obdobi.Value, new DateTime(obdobi.Value.Year + 1, 1, 1), new List<decimal>() { os_cislo });
                List<PlanovaniSmen.dch_kod> dchKody = PlanovaniSmen.GetDochKody("all");

                rozpad.ForEach(v => {
                    // Plans are keyed "os_cislo_cislo_pom"; with no entry the list is empty and
                    // every naplanovano stays 0.
                    var kody = plany.ContainsKey(os_cislo.ToString() + "_" + cislo_pom.Value.ToString()) ?
                        PlanovaniSmen.SmenaHashToList(plany[os_cislo.ToString() + "_" + cislo_pom.Value.ToString()])
                        : new List<PlanovaniSmen.dch_zaznam>();

                    if (v.jednotka == Jednotka.Hodiny)
                    {
                        // Hour rows sum uv over records whose code maps to this row's mzd_kod and
                        // divide by 60; for example uv values 480 and 240 give 12.
                        v.naplanovano = (decimal)kody.FindAll(z => dchKody.FindAll(dch => dch.mzd_kod == v.mzd_kod).Exists(dch => dch.kod == z.kod)).Sum(z => z.uv.GetValueOrDefault()) / 60;
                    }
                    else
                    {
                        // Codes with zpusob "p" count as half days, while "h", "i" and "c" count
                        // as whole days.
                        List<PlanovaniSmen.dch_kod> dchKodyPulDny = dchKody.FindAll(dch => dch.mzd_kod == v.mzd_kod).FindAll(d => d.zpusob == "p");
                        List<PlanovaniSmen.dch_kod> dchKodyDnyHodInt = dchKody.FindAll(dch => dch.mzd_kod == v.mzd_kod).FindAll(d => d.zpusob == "h" || d.zpusob == "i" || d.zpusob == "c");

                        // Only records with positive uv count, and grouping by the date of hod_od
                        // counts several records on one day as one day.
                        v.naplanovano = (decimal)kody
                            .FindAll(z => z.uv.GetValueOrDefault() > 0 && dchKodyDnyHodInt.Exists(dch => dch.kod == z.kod))
                            .GroupBy(g => g.hod_od.Value.Date).Count();

                        // The cast makes the halving decimal, so three half-day records add 1.5;
                        // these are not grouped by date.
                        v.naplanovano = v.naplanovano + (decimal)kody.FindAll(z => z.uv.GetValueOrDefault() > 0 && dchKodyPulDny.Exists(dch => dch.kod == z.kod)).Count() / 2;
                    }

                });
            }

            return rozpad;
        }

        /// <summary>
        /// Returns the hours workload of the relationship on the given date, or null when it is
        /// missing or zero.
        /// </summary>
        private static decimal? getUvazek(decimal os_cislo, short? cislo_pom, DateTime? datum = null)
        {
            decimal? uvazek = null;

            cislo_pom = cislo_pom < 0 ? null : cislo_pom;
            cislo_pom = cislo_pom ?? Globals.GetOsCisloPomer(os_cislo, -1).CisloPom;
            datum = datum ?? Globals.AktObdobi;

            // The typ_kal list is bound to the IN clauses in each query below.
            ParametryPrikazu param = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("datum", DbType.Date, datum),
                new VelmeZo("obdobi", DbType.Date, datum.Value.PrvniDen()),
                new VelmeZo("typ_kal", DbType.Int16, new List<short>() { 1, 2, 6 }),
            };

            // The source depends on the date: prac_postup valid on datum when it is active,
            // otherwise the pom_zal snapshot for the first day of a past period, otherwise current
            // prac_pom.
            if (Prac_postup.JeAktivovan)
            {
                uvazek = SqlPrikaz.ExecuteScalar<decimal?>("SELECT p.hod_uvazek FROM prac_postup p WHERE p.os_cislo = @os_cislo AND p.cislo_pom = @cislo_pom AND p.platnost_od <= @datum AND (p.platnost_do >= @datum OR p.platnost_do IS NULL) AND p.typ_kal IN (@typ_kal)", ref param);
            }
            else if (datum < Globals.AktObdobi)
            {
                uvazek = SqlPrikaz.ExecuteScalar<decimal?>("SELECT p.hod_uvazek FROM pom_zal p WHERE p.os_cislo = @os_cislo AND p.cislo_pom = @cislo_pom AND p.datum = @obdobi AND p.typ_kal IN (@typ_kal)", ref param);
            }
            else
            {
                uvazek = SqlPrikaz.ExecuteScalar<decimal?>("SELECT p.hod_uvazek FROM prac_pom p WHERE p.os_cislo = @os_cislo AND p.cislo_pom = @cislo_pom AND p.typ_kal IN (@typ_kal)", ref param);
            }

            // Zero becomes null so formatText and title treat it as having no workload.
            uvazek = uvazek == 0 ? null : uvazek;

            return uvazek;
        }
    }
}
