using System;
using System.Collections.Generic;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Vypocet mnozstvi pracovnich dnu, vypocet hodin pracovni doby a mnozstvi svatku
    /// </summary>
    [Serializable]
    public class StrPracdnySvatky
    {
        /// <summary>
        /// Mnozstvi pracovnich dnu
        /// </summary>
        public Int16? Prac { get; set; }

        /// <summary>
        /// Mnozstvi svatku
        /// </summary>
        public Int16? Svat { get; set; }

        /// <summary>
        /// Pocet hodin v kalendarnich pracovnich dnech
        /// </summary>
        public Decimal? Prhod { get; set; }

        /// <summary>
        /// Pocet hodin ve svatek
        /// </summary>
        public Decimal? Svhod { get; set; }

        /// <summary>
        /// Hodiny celkem, suma pracovni hodiny a svatky 
        /// </summary>
        public Decimal HodinyCelkem
        {
            get
            {
                // A null count of hours is treated as 0.
                return Prhod.SafeDecimal(0) + Svhod.SafeDecimal(0);
            }
        }

        /// <summary>
        /// Popis vysledku
        /// </summary>
        public string ChText { get; set; }

        /// <summary>
        /// Popis vysledku ktery je uz nekde ulozen a nemusi to naclitavat od znova - ulozena  ChText + ChHodn
        /// </summary>
        public string ChHodn { get; set; }

        public List<StrDelkySmen> Ddny { get; set; }


        /// <summary>
        /// Metoda vraci vysledek funkce pracdny_svatky
        /// </summary>
        /// <param name="ret">Objekt s vysledkem</param>
        public static void Reset(out StrPracdnySvatky ret)
        {
            ret = new StrPracdnySvatky();
            ret.Prac = 0;
            ret.Svat = 0;
            ret.Prhod = 0;
            ret.Svhod = 0;
            ret.ChText = "";
            ret.ChHodn = "";
            ret.Ddny = new List<StrDelkySmen>();
        }

        /// <summary>
        /// Metoda pro vypocet pracovnich dnu, svatku a jejich pocet hodin, data jsou vraceny prostrednitvim objektu
        /// </summary>
        /// <param name="os_cislo">Unikatni ciselny identifikator zamestnance</param>
        /// <param name="cislo_pom">Unikatni ciselny identifikator pomeru zamestnance vuci zamestnavateli</param>
        /// <param name="obdobi">Den v obdobi dle, ktereho se snazime zjistit kalendar</param>
        /// <param name="ret">Objekt s vysledkem</param>
        public static void Init(decimal os_cislo, short cislo_pom, DateTime obdobi, out StrPracdnySvatky ret)
        {
            ret = new StrPracdnySvatky();
            ret.Prac = 0;
            ret.Svat = 0;
            ret.Prhod = 0;
            ret.Svhod = 0;
            ret.ChText = "";
            ret.ChHodn = "";
            ret.Ddny = new List<StrDelkySmen>();

            short? kalendar = null, hproc = null;
            decimal? uvazek = null, usmer = null;

            // nacteni parametru platniho pro obdobi
            Prac_pom.Get_kal_smena_uvazky(os_cislo, cislo_pom, obdobi, out kalendar, out hproc, out usmer, out uvazek);
            if (kalendar != null)
            {
                // This replaces the empty result with the calculation from obdobi to the last day
                // of its month. Without a calendar, the zeroed result stays.
                ret = PracdnySvatky.Get(obdobi, obdobi.PosledniDen(), kalendar, hproc, uvazek, usmer);
            }
        }

        public static StrPracdnySvatky operator -(StrPracdnySvatky prvni, StrPracdnySvatky druhy)
        {
            StrPracdnySvatky negace;
            StrPracdnySvatky.Reset(out negace);

            // The Int16 cast wraps silently on overflow (unchecked).
            negace.Prac = (Int16)(prvni.Prac.GetInt16(0) - druhy.Prac.GetInt16(0));
            negace.Prhod = prvni.Prhod.GetDecimal(0) - druhy.Prhod.GetDecimal(0);

            negace.Svat = (Int16)(prvni.Svat.GetInt16(0) - druhy.Svat.GetInt16(0));
            negace.Svhod = prvni.Svhod.GetDecimal(0) - druhy.Svhod.GetDecimal(0);


            // The result keeps only days from prvni whose Datum does not appear in druhy. The hour
            // totals are subtracted independently of these lists. prvni.Ddny and druhy.Ddny must
            // not be null.
            for (int i = 0; i < prvni.Ddny.Count; i++)
            {
                bool nalezen = false;
                DateTime den = prvni.Ddny[i].Datum;
                for (int j = 0; j < druhy.Ddny.Count; j++)
                {
                    if (druhy.Ddny[j].Datum == den)
                    {
                        nalezen = true;
                        break;
                    }
                }

                if (!nalezen)
                {
                    negace.Ddny.Add(prvni.Ddny[i]);
                }                
            }


            return negace;
        }


        public static StrPracdnySvatky operator +(StrPracdnySvatky prvni, StrPracdnySvatky druhy)
        {
            StrPracdnySvatky send;
            StrPracdnySvatky.Reset(out send);

            // The Int16 cast wraps silently on overflow (unchecked).
            send.Prac = (Int16)(prvni.Prac.GetInt16(0) + druhy.Prac.GetInt16(0));
            send.Prhod = prvni.Prhod.GetDecimal(0) + druhy.Prhod.GetDecimal(0);

            send.Svat = (Int16)(prvni.Svat.GetInt16(0) + druhy.Svat.GetInt16(0));
            send.Svhod = prvni.Svhod.GetDecimal(0) + druhy.Svhod.GetDecimal(0);

            // This step writes back into the left operand when it has no list.
            if (prvni.Ddny == null)
            {
                prvni.Ddny = new List<StrDelkySmen>();
            }
            // The result shares prvni's list, so the added days below also change prvni.Ddny.
            send.Ddny = prvni.Ddny;

            // Days already present by Datum are skipped, so the first occurrence, coming from
            // prvni, wins on a duplicate.
            for (int i = 0; i < druhy.Ddny.Count; i++)
            {
                bool nalezen = false;
                DateTime den = druhy.Ddny[i].Datum;
                for (int j = 0; j < send.Ddny.Count; j++)
                {
                    if (send.Ddny[j].Datum == den)
                    {
                        nalezen = true;
                        break;
                    }
                }

                if (!nalezen)
                {
                    send.Ddny.Add(druhy.Ddny[i]);
                }
            }


            return send;
        }
    }

    /// <summary>
    /// Delka smen od pracdny svatky, používá se pro uplnou kalendární brigadnici
    /// </summary>
    [Serializable]
    public class StrDelkySmen : ICloneable
    {
        Decimal? _delka;
        DateTime? _kalZacatek;

        /// <summary>
        /// Datum odkdy se pocita
        /// </summary>
        public DateTime Datum { get; set; }

        /// <summary>
        /// Delka smeny pokud existuje zaznam v kalendari
        /// </summary>
        public Decimal? Delka
        {
            get
            {
                // A length that was set explicitly takes priority. Otherwise the length is
                // computed from the span of Rozpis in hours.
                if (_delka.HasValue) return _delka;

                // PocatekKonec is never null, so with an empty Rozpis this gives the length of a
                // zero interval, which is 0, not null.
                var t = PocatekKonec?.Delka.TotalHours;
                return t == null ? default(Decimal?) : (Decimal)t.Value;
            }
            set { _delka = value; }
        }

        public Int16? Zacatek { get; set; }

        /// <summary>
        /// Je-li dany den svatek, pouze pokud je kalendář svatku evidován
        /// </summary>
        public Boolean Svatek { get; set; }

        /// <summary>
        /// Nazev smeny
        /// </summary>
        public string Smena { get; set; }

        /// <summary>
        /// Den v kalendari, od ktereho smena zacina. Neni-li nastaven, vraci se Datum
        /// </summary>
        public DateTime? KalZacatek
        {
            get
            {
                // An unset value falls back to Datum, so this getter never returns null.
                if (_kalZacatek.HasValue) return _kalZacatek;

                return Datum;
            }
            set { _kalZacatek = value; }
        }

        /// <summary>
        /// Pokud se desi, ze je smena po-ne muze byt rozdelena na vice dnu a tam je rozpis
        /// </summary>
        public List<RozpadSmeny> Rozpis { get; set; }


        /// <summary>
        /// Vraci interval mezi kterym je smena.
        /// </summary>
        public RozpadSmeny PocatekKonec
        {
            get
            {
                RozpadSmeny ret = new RozpadSmeny();
                // With no parts, a RozpadSmeny with an empty default interval is returned.
                if (Rozpis != null)
                {
                    if (Rozpis?.Count > 0)
                    {
                        // The span runs from the start of the first part to the end of the last
                        // one. This relies on Rozpis being ordered by time, as Rozpadni builds it.
                        TimeInterval pom = new TimeInterval(Rozpis[0].Interval.Start, Rozpis[Rozpis.Count - 1].Interval.End);
                        
                        ret.Interval = pom;

                        // The whole span takes the holiday flag of the first part only.
                        ret.Svatek = Rozpis[0].Svatek;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Kopie
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new StrDelkySmen
            {
                _delka = this._delka,
                _kalZacatek = this._kalZacatek,
                Datum = this.Datum,
                Zacatek = this.Zacatek,
                Svatek = this.Svatek,
                Smena = this.Smena,
                Rozpis = this.Rozpis,
            };
        }

        /// <summary>
        /// Nemusi se odpracovat cely pocet hodin v jednom dni, muze se smena rozpadnout na dva dny. Pokud se rozpadne tak muze byt <paramref name="ab_smena_podle_konce"/> smena puvodně zpracovana pres konec, která je tedy nastavena jako true 
        /// Pokud je posun ze dne na den tak mad veta "KalZacatek" verzi kdy je odkdy
        /// </summary>
        public void Rozpadni(bool ab_smena_podle_konce, DateTime ad_do_posun)
        {
            List<RozpadSmeny> ret = new List<RozpadSmeny>();

            // Zacatek is in minutes from midnight of Datum and Delka is in hours. Without both of
            // them, the final branch leaves Rozpis empty.
            if (!ab_smena_podle_konce && Zacatek != null && Delka != null)
            {
                KalZacatek = Datum;

                Rozpis = new List<RozpadSmeny>();

                var start = KalZacatek.Value.AddMinutes(Zacatek.Value);
                RozpadSmeny pocatek = new RozpadSmeny();
                pocatek.Interval = new TimeInterval(
                    start
                    , start.AddMinutes((double)Delka.Value * 60));
                pocatek.Svatek = this.Svatek;
                ret.Add(pocatek);
            }
            else if (ab_smena_podle_konce && Zacatek != null && Delka != null)
            {
                var delkaMinuty = (double)(this.Delka.Value * 60);

                var start = Datum;

                start = start.AddMinutes(Zacatek.Value);
                // Only a shift whose start plus length leaves the calendar day of Datum is split.
                // For example, Zacatek 1320 (22:00) with Delka 8 gives 1800 minutes, which ends at
                // 06:00 on the next day, so the shift is split.
                if (start.AddMinutes(delkaMinuty).Date != Datum)
                {
                    // byly prekopne na druhy den
                    // odrezal bych do druhhoho dne
                    start = Datum;
                    // Here Datum is treated as the day the shift ends, so the shift belongs to the
                    // previous calendar day and KalZacatek is moved one day back.
                    KalZacatek = start.AddDays(-1);

                    // prvni den
                    RozpadSmeny nalezenaSmen = new RozpadSmeny();
                    int doKonce = 60 * 24;
                    // These are the minutes left on the first day up to midnight. For a start at
                    // 1320 this gives 1440 - 1320 = 120 minutes (22:00-24:00).
                    var howMuch = doKonce - Zacatek.Value;
                    var pocatek = KalZacatek.Value.AddMinutes(Zacatek.Value);
                    nalezenaSmen.Interval = new TimeInterval(
                        pocatek
                        , pocatek.AddMinutes(howMuch));
                    nalezenaSmen.Svatek = this.Svatek;
                    ret.Add(nalezenaSmen);

                    var startDruhyh = Datum.Date;
                    nalezenaSmen = new RozpadSmeny();
                    nalezenaSmen.Interval = new TimeInterval(
                        startDruhyh
                        , startDruhyh.AddMinutes(delkaMinuty - howMuch));
                    nalezenaSmen.Svatek = this.Svatek;
                    ret.Add(nalezenaSmen);

                    // When Datum equals ad_do_posun and the shift started on the previous day, the
                    // day is zeroed. Its length, holiday flag, name and start are cleared so the
                    // shifted shift is not counted again. Rozpis still keeps both parts.
                    if (pocatek < Datum && Datum == ad_do_posun)
                    {
                        // nemeli bychom projit  
                        // z duvodu smeny preses raz se nezapocita pokud jsme u dne na ktery se odvolavame a der posloupnost je posunuta o den. Smeeza je posunuta o jeden den a je min 00:00, v string volani by smena existovala z duvodu statistiky kalednare, ale vraci se domu sada, takze je nulujeme;
                        this.Delka = 0;
                        this.Svatek = false;
                        this.Smena = null;
                        this.Zacatek = null;
                    }
                }
                else // pouze v ramci jednoho dne
                {
                    KalZacatek = Datum;
                    // The interval for a shift within one day comes from
                    // PracdnySvatky.GetTimRangeSmeny instead of being computed here.
                    var interval = PracdnySvatky.GetTimRangeSmeny(this);
                    RozpadSmeny nalezenaSmen = new RozpadSmeny();
                    nalezenaSmen.Interval = new TimeInterval(
                        interval.Start
                        , interval.End);
                    nalezenaSmen.Svatek = this.Svatek;
                    ret.Add(nalezenaSmen);
                }
            }
            else
            {
                KalZacatek = Datum;
                Rozpis = new List<RozpadSmeny>();
            }

            // This always replaces Rozpis, so the lists assigned in the branches above are
            // overwritten by ret.
            Rozpis = ret;
        }
    }  


    public class RozpadSmeny
    {
        public RozpadSmeny()
        {
            // Both ends are default(DateTime), so the default duration is zero.
            Interval = new TimeInterval(new DateTime(), new DateTime());
        }
        public TimeInterval Interval { get; set; }

        public TimeSpan Delka
        {
            get
            {
                return this.Interval.Duration;
            }
        }

        public Boolean Svatek { get; set; }

        public override string ToString()
        {
            return String.Format("Interval:{0}, Delka:{1}, Svatek:{2}", Interval, Delka, Svatek);
        }
    }
}
