/*
 * Turns one Dch_SumaceD4 row into payroll reward records (DbTOdmeny) and inserts them.
 * OdmenyZapisSettingD4 gathers the per-employee settings, either passed in or read from parameters
 * and code lists, and ProvadetZapis uses them to decide whether writing is allowed. OdmenyD4
 * builds the records in _zpracovat: code 100 is replaced by a base-wage code from _urci_kod_p, and
 * overtime codes can add a second record with code 169. Save inserts the built records and can log
 * each one to the organizer.
 */
using AlriDor.Data;
using AlriDor.Data.tabulky;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// řídící třída pro zpracování polozek do tabulek odmen
    /// </summary>
    public class OdmenyZapisSettingD4
    {
        /// <summary>
        /// Holds the cached result of IsUzavrena. The full constructor fills it in
        /// JEN_SCHVALENA_DOCHAZKA mode, and otherwise the first ProvadetZapis call fills it, so the
        /// query runs at most once per instance.
        /// </summary>
        private bool? _doch_uzavrena = null;
        public IDochazkaD4 Dochazka { get; internal set; }

        public TypPrimyZapisOdmeny ZapisOdmeny { get; internal set; }

        /// <summary>
        /// zda se jedná o rezijního zaměstnance
        /// </summary>
        public string IRez { get; internal set; }

        /// <summary>
        /// jedná se o dělníka nebo úředníka
        /// </summary>
        public string DruhMzdy { get; internal set; }

        /// <summary>
        /// zda se ma dopocitat kod mzdy na zaklade druhu poměru j   (112,122)?
        /// </summary>
        public bool DopocitatKodNaUDP { get; internal set; }

        /// <summary>
        /// cis.alg s kodem 169
        /// </summary>
        public int CisAlgKod169 { get; internal set; }

        /// <summary>
        /// Returns the pair (closed, write). An employee marked NezpracovavatVyplaty never gets
        /// write = true, whatever the setting. When ZapisOdmeny matches none of the three checked
        /// values, write stays false. In JEN_SCHVALENA_DOCHAZKA mode, write equals the closed
        /// state.
        /// </summary>
        public (bool, bool) ProvadetZapis()
        {
            //doch_uzavrena znamena, zda je potvrzena vyplata, nikoliv zda je potvrzena prvotna doch 
            bool doch_uzavrena;
            if ((_doch_uzavrena != null))
                doch_uzavrena = _doch_uzavrena.Value;
            else
            {
                doch_uzavrena = Pozadavekdochazka.IsUzavrena(0, Dochazka.OsCislo, Dochazka.CisloPom, Dochazka.Obdobi);
                _doch_uzavrena = doch_uzavrena;
            }
            bool zapis_odmeny = false;
            if (Dochazka.Zamestnanec.NezpracovavatVyplaty)
                zapis_odmeny = false;
            else if (ZapisOdmeny == TypPrimyZapisOdmeny.ANO)
                zapis_odmeny = true;
            else if (ZapisOdmeny == TypPrimyZapisOdmeny.NE)
                zapis_odmeny = false;
            else if (ZapisOdmeny == TypPrimyZapisOdmeny.JEN_SCHVALENA_DOCHAZKA)
                zapis_odmeny = doch_uzavrena;
            return (doch_uzavrena, zapis_odmeny);
        }

        public OdmenyZapisSettingD4(IDochazkaD4 doch, TypPrimyZapisOdmeny zapis_odmeny, string irez, string druh_mzdy, bool dop_kod_na_udp, int cis_alg_kod_169)
        {
            this.Dochazka = doch;
            this.ZapisOdmeny = zapis_odmeny;
            this.IRez = irez;
            this.DruhMzdy = druh_mzdy;
            this.DopocitatKodNaUDP = dop_kod_na_udp;
            this.CisAlgKod169 = cis_alg_kod_169;
            // The closed state is queried here only in this mode; in other modes ProvadetZapis
            // queries it when first called.
            if (ZapisOdmeny == TypPrimyZapisOdmeny.JEN_SCHVALENA_DOCHAZKA)
                this._doch_uzavrena = Pozadavekdochazka.IsUzavrena(0, Dochazka.OsCislo, Dochazka.CisloPom, Dochazka.Obdobi);
        }

        public OdmenyZapisSettingD4(IDochazkaD4 doch)
        {
            this.Dochazka = doch;
            // DruhMzdy is set to "r" only when the category code list returns an empty value, and
            // otherwise this constructor leaves it null.
            if (string.IsNullOrEmpty(AlriDor.Ciselniky.CisPracKateg.DruhMzdy(doch.Zamestnanec.PracPom.PracKateg ?? 0)))
                this.DruhMzdy = "r";
            // Matching ignores case. A value other than a, n or o leaves ZapisOdmeny at its
            // default, and ProvadetZapis then returns write = false.
            string pom = Parametry.ParametrCti("PrimyZapisOdmeny").ToLower();
            if (pom == "a")
                this.ZapisOdmeny = TypPrimyZapisOdmeny.ANO;
            else if (pom == "n")
                this.ZapisOdmeny = TypPrimyZapisOdmeny.NE;
            else if (pom == "o")
                this.ZapisOdmeny = TypPrimyZapisOdmeny.JEN_SCHVALENA_DOCHAZKA;
            this.IRez = AlriDor.Funkce.Parametr_cti.Get("rez_kateg");
            this.DopocitatKodNaUDP = AlriDor.Funkce.Parametr_cti.Get("dop_kod_na_udp").ToLower() == "a";
            // When the code list has no algorithm for 169, the value becomes 0, which matches
            // neither 2 nor 13 in _zpracovat.
            this.CisAlgKod169 = AlriDor.Ciselniky.CisMzdPol.GetCisAlg(169) ?? 0;
        }
    }

    public class OdmenyD4
    {
        public const string Autor = "Doch.systém";

        public OdmenyZapisSettingD4 Settings { get; internal set; }

        public Dch_SumaceD4 Dch_Sumace { get; internal set; }

        /// <summary>
        /// vysledna data, co se budou zapisovat
        /// </summary>
        List<DbTOdmeny> _data { get; set; }

        /// <summary>
        /// The period of every record comes from the attendance object, not from Dch_Sumace.Obdobi.
        /// </summary>
        DateTime obdobi { get { return Settings.Dochazka.Obdobi; } }

        public OdmenyD4(Dch_SumaceD4 d, OdmenyZapisSettingD4 sett)
        {
            this.Dch_Sumace = d;
            this.Settings = sett;
            this._data = new List<DbTOdmeny>();
        }

        /// <summary>
        /// GetData and Save both run _zpracovat, which appends to _data without clearing it, so
        /// each further call on the same instance adds the records again.
        /// </summary>
        public List<DbTOdmeny> GetData()
        {
            this._zpracovat();
            return this._data;
        }

        private void _zpracovat()
        {
            // When MzdKod is null, the record is written with kod 0.
            int kodP = 0;
            if (this.Dch_Sumace.MzdKod != null)
                kodP = this.Dch_Sumace.MzdKod.Value;
            //kod v dch_sumaci_aktivni muze byt 100 - je to vypocet zakladni mzdy
            if (this.Dch_Sumace.MzdKod == 100)
            {
                string pom_str_koment = string.Empty;
                int? pkod = _urci_kod_p(ref pom_str_koment);
                // _urci_kod_p returns -1 rather than null when it cannot choose a code, and that
                // -1 is then used as kodP.
                if (pkod == null)
                    throw new Exception(string.Format("Pro os. číslo {0} a číslo poměru {1} se nepodařilo dopočítat kód pro výpočet základní mzdy", Settings.Dochazka.OsCislo, Settings.Dochazka.Zamestnanec.PracPom.Cislo_pom));
                kodP = pkod.Value;
            }
            decimal? castka = this.Dch_Sumace.Castka;
            // For code 269, when the named customer is the current one, the amount is recomputed
            // as the first castka found in priplatky for code 269 (zero if none) times Dny. For
            // example, a rate of 150 and Dny 2.5 give 375. When Dny is null, the ?? turns the
            // result into 0.
            if (kodP == 269 && Zakaznik.IsCurrent("ELTAVEL_GROUP"))
            {
                castka = null;
                ParametryPrikazu para = new ParametryPrikazu
                {
                    new VelmeZoOsCislo(this.Dch_Sumace.OsCislo),
                    new VelmeZoCisloPom(this.Dch_Sumace.CisloPom)
                };
                var feriedna = SqlPrikaz.ExecuteScalar<decimal>("SELECT castka " +
                                                                 " FROM priplatky " +
                                                                " WHERE os_cislo = @os_cislo " +
                                                                  " AND cislo_pom = @cislo_pom " +
                                                                  " AND kod = 269", Decimal.Zero, ref para);
                var part = feriedna;
                var pom = this.Dch_Sumace?.Dny;
                castka = (pom == null ? (decimal?)null : part * pom.GetValueOrDefault()) ?? new decimal();
            }

            var d = new DbTOdmeny(this.Dch_Sumace.OsCislo, this.Dch_Sumace.CisloPom, obdobi)
            {
                kod = kodP,
                prac_str = this.Dch_Sumace.PracStr,
                vytvoril = Autor,
                odprac_hod = this.Dch_Sumace.Hodiny,
                dny = this.Dch_Sumace.Dny,
                vznik = this.Dch_Sumace.DatOd,
                dat_do = this.Dch_Sumace.DatDo,
                vyp_castka = -1,
                castka = castka
            };
            this._data.Add(d);
            // Codes 210 to 215 inclusive and 2800 to 2890 can add a code 169 record. For example,
            // 2890 qualifies and 2891 does not. The extra record is added only when DoplPresc is
            // z.
            if ((d.kod >= 210 && d.kod <= 215) || (d.kod >= 2800 && d.kod < 2891))
            {
                if (this.Settings.Dochazka.PrescasySetting.DoplPresc == DoplPrescEnum.z)
                {
                    // prem_cast starts from Tarif, and OsHodn is added when the algorithm is 2 or
                    // 13; a null value counts as 0. For example, Tarif 180 and OsHodn 20 with
                    // algorithm 13 give 200. This record carries no castka and uses the trimmed
                    // PracStr.
                    decimal pom_prem_cast = this.Settings.Dochazka.Zamestnanec.PracPom.Tarif ?? 0;
                    if (this.Settings.CisAlgKod169 == 2 || this.Settings.CisAlgKod169 == 13)
                        pom_prem_cast = pom_prem_cast + (this.Settings.Dochazka.Zamestnanec.PracPom.OsHodn ?? 0);
                    d = new DbTOdmeny(this.Dch_Sumace.OsCislo, this.Dch_Sumace.CisloPom, obdobi)
                    {
                        kod = 169,
                        prac_str = this.Dch_Sumace.PracStr.SafeTrim(),
                        vytvoril = Autor,
                        odprac_hod = this.Dch_Sumace.Hodiny,
                        dny = this.Dch_Sumace.Dny,
                        vznik = this.Dch_Sumace.DatOd,
                        dat_do = this.Dch_Sumace.DatDo,
                        vyp_castka = -1,
                        prem_cast = pom_prem_cast
                    };
                    this._data.Add(d);
                }
            }
        }


        /// <summary>
        /// zapisuje mzdové položky 
        /// </summary>
        public void Save(bool vcetneOrganizeru)
        {
            // The records are inserted one by one in list order. When vcetneOrganizeru is true,
            // each insert is followed by an organizer entry with operation "I" and the datum of
            // that record.
            this._zpracovat();
            this._data.ForEach(aa =>
            {
                aa.Insert();
                if (vcetneOrganizeru)
                    ZapisDoOrganizeru(aa.os_cislo, aa.cislo_pom, aa.kod, "I", aa.datum);
            });
        }

        public static void ZapisDoOrganizeru(decimal os_cislo, short cislo_pom, int kod, string operace, DateTime obdobi)
        {
            Organizer.Zapis("z", $"Docházka,{operace},K{kod}", os_cislo, cislo_pom, obdobi);
        }

        /// <summary>
        /// urci kod pro vypocet zakladni mzdy
        /// </summary>
        /// <param name="as_koment"></param>
        /// <returns></returns>
        private int _urci_kod_p(ref string as_koment)
        {
            int kodP;
            // The pay kind is "r" unless IRez is "a", in which case DruhMzdy is used. Only "j"
            // selects the second code of a pair: monthly pay gives 112 instead of 111, and hourly
            // pay gives 122 instead of 121.
            string as_rez = "r";
            if (this.Settings.IRez == "a")
                as_rez = this.Settings.DruhMzdy;
            switch (this.Settings.Dochazka.Zamestnanec.PracPom.TypMzdy)
            {
                case 0://mesicni
                    kodP = (as_rez == "j" ? 112 : 111);
                    break;
                case 1://hodinova
                    kodP = (as_rez == "j" ? 122 : 121);
                    break;
                case 2:
                    kodP = 151;
                    break;
                case 6:
                    kodP = 135;
                    break;
                case 7:
                    kodP = 134;
                    break;
                default:
                    // An unknown pay type gives code -1, and a later step can still overwrite it.
                    as_koment = "Neznámý typ mzdy: " + this.Settings.Dochazka.Zamestnanec.PracPom.TypMzdy.ToString();
                    kodP = -1;
                    break;
            }
            // A non-numeric DruhPom sets kodP to -1 but leaves dr_pom at 0, so the switch below
            // does not change it. Druh pom 4 or 6 gives 630, and 5 or 7 gives 634, replacing any
            // earlier code. For example, hourly pay with DruhPom "5" gives 634.
            int dr_pom = 0;
            if (int.TryParse(this.Settings.Dochazka.Zamestnanec.PracPom.DruhPom, out int drde_pom))
                dr_pom = drde_pom;
            else
            {
                as_koment = "Nečíselný druh poměru: " + this.Settings.Dochazka.Zamestnanec.PracPom.DruhPom;
                kodP = -1;
            }
            switch (dr_pom)
            {
                case 4:
                    kodP = 630;
                    break;
                case 5:
                    kodP = 634;
                    break;
                case 6:
                    kodP = 630;
                    break;
                case 7:
                    kodP = 634;
                    break;
            }
            // This lookup runs last, so a positive result replaces the codes from both switches,
            // while null or zero keeps them.
            if (this.Settings.DopocitatKodNaUDP)
            {
                var pom = Prac_pom.GetKodPodleDruhPomJ(this.Settings.Dochazka.Zamestnanec.Os_cislo, this.Settings.Dochazka.Zamestnanec.PracPom.Cislo_pom);
                if (pom > 0)
                    kodP = pom.Value;
            }
            return kodP;
        }
    }
}
