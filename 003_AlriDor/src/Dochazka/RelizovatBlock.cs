/*
 * Holds the data and display types for an attendance view, with almost all logic in computed
 * properties. Weekly rows of ZkraceneUvazkyTydenniD4 are added into a ZkracenUvazkyTydenniSumaD4
 * one at a time with its + operator, and the totals are shown through the labelled string
 * properties. Swipe and interval types turn nullable times into display strings. ValidationDataD4
 * combines day fields with parsed time strings into DateTime values. ResultD4 gathers the days,
 * codes, recaps, approval state and agreement recap for one result, and SchvalovaniDochd4 reads a
 * static list of states that every instance shares.
 */
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Dochazka
{
    /// <summary>
    /// Running weekly total. Start from a new instance, whose TimeSpans are all zero, and add each
    /// ZkraceneUvazkyTydenniD4 row with the + operator below; the result is a fresh object each
    /// time.
    /// </summary>
    public class ZkracenUvazkyTydenniSumaD4
    {
        public TimeSpan VykazanoTS { get; set; }

        /// <summary>
        /// Each labelled property joins the ZmenaTextu result for a bracketed label token, ": " and
        /// the hours text from FormatTotalHours; the weekly row class formats the same values
        /// through Cas_na_min.GetCas instead.
        /// </summary>
        public string VykazanoWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Vykázano%]") + ": " + VykazanoTS.FormatTotalHours();
            }
        }

        public TimeSpan RozdilTS { get; set; }

        public string RozdilWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Saldo%]") + ": " + RozdilTS.FormatTotalHours();
            }
        }

        public TimeSpan NadFondTS { get; set; }

        public string NadFondWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Přesúvazek%]") + ": " + NadFondTS.FormatTotalHours();
            }
        }

        public TimeSpan PrescasTS { get; set; }

        public string PrescasWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Přesčas%]") + ": " + PrescasTS.FormatTotalHours();
            }
        }

        public TimeSpan PrijatoTS { get; set; }

        public string PrijatoWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Přijato%]") + ": " + PrijatoTS.FormatTotalHours();
            }
        }

        public TimeSpan OdvedenoTS { get; set; }

        public string OdvedenoWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Odvedeno%]") + ": " + OdvedenoTS.FormatTotalHours();
            }
        }

        /// <summary>
        /// Adds six TimeSpan fields pairwise into a new object and leaves both operands unchanged.
        /// PlnyFondTS and the week labels of the row are not carried over. A null operand throws
        /// NullReferenceException when its properties are read. Example: a total of 10:00 Vykazano
        /// plus a row with 8:30 gives 18:30.
        /// </summary>
        public static ZkracenUvazkyTydenniSumaD4 operator +(ZkracenUvazkyTydenniSumaD4 prvni, ZkraceneUvazkyTydenniD4 druhy)
        {
            ZkracenUvazkyTydenniSumaD4 ret = new ZkracenUvazkyTydenniSumaD4()
            {
                VykazanoTS = prvni.VykazanoTS + druhy.VykazanoTS,
                RozdilTS = prvni.RozdilTS + druhy.RozdilTS,
                NadFondTS = prvni.NadFondTS + druhy.NadFondTS,
                PrijatoTS = prvni.PrijatoTS + druhy.PrijatoTS,
                OdvedenoTS = prvni.OdvedenoTS + druhy.OdvedenoTS,
                PrescasTS = prvni.PrescasTS + druhy.PrescasTS
            };

            return ret;
        }
    }

    /// <summary>
    /// One week of part-time figures. The TimeSpan setters are internal, so only this assembly
    /// fills the values, and the string properties are computed from them on every read.
    /// </summary>
    public class ZkraceneUvazkyTydenniD4
    {
        public string Tyden { get; set; }

        public Itenso.TimePeriod.TimeInterval TydenInterval { get; set; }

        public string TydenOdDo { get; set; }

        /// <summary>
        /// Set internally but not used by any member of this class, and the + operator does not
        /// copy it.
        /// </summary>
        public TimeSpan PlnyFondTS { get; internal set; }

        public TimeSpan NadFondTS { get; internal set; }

        /// <summary>
        /// The cast to int drops fractional minutes toward zero before GetCas formats them; 90.7
        /// minutes is passed as 90, and -90.7 as -90. The same truncation applies to Odvedeno,
        /// Prijato, Prescas, Vykazano and Rozdil.
        /// </summary>
        public string NadFond
        {
            get
            {
                return Funkce.Cas_na_min.GetCas((int)NadFondTS.TotalMinutes);
            }
        }
        public string NadFondWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Přesúvazek%]") + ": " + NadFond;
            }
        }

        public TimeSpan OdvedenoTS { get; internal set; }

        public string Odvedeno
        {
            get
            {
                return Funkce.Cas_na_min.GetCas((int)OdvedenoTS.TotalMinutes);
            }
        }
        public string OdvedenoWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Odvedeno%]") + ": " + Odvedeno;
            }
        }

        public TimeSpan PrijatoTS { get; internal set; }

        public string Prijato
        {
            get
            {
                return Funkce.Cas_na_min.GetCas((int)PrijatoTS.TotalMinutes);
            }
        }
        public string PrijatoWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Přijato%]") + ": " + Prijato;
            }
        }

        /// <summary>
        /// Computed on each read and never stored. Example: Prijato 3:00 and Odvedeno 1:15 give
        /// 1:45, and the result is negative when more time was moved out than in.
        /// </summary>
        public TimeSpan PrijatoOdvedenoSaldoTS { get { return PrijatoTS - OdvedenoTS; } }

        public TimeSpan PrescasTS { get; internal set; }

        public string Prescas
        {
            get
            {
                return Funkce.Cas_na_min.GetCas((int)PrescasTS.TotalMinutes);
            }
        }
        public string PrescasWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Přesčas%]") + ": " + Prescas;
            }
        }

        
        public TimeSpan VykazanoTS { get; internal set; }

        public string Vykazano
        {
            get
            {
                return Funkce.Cas_na_min.GetCas((int)VykazanoTS.TotalMinutes);
            }
        }
        public string VykazanoWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Vykázáno%]") + ": " + Vykazano;
            }
        }

        public TimeSpan RozdilTS { get; internal set; }

        public string Rozdil
        {
            get
            {
                return Funkce.Cas_na_min.GetCas((int)RozdilTS.TotalMinutes);
            }
        }
        public string RozdilWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%Saldo%]") + ": " + Rozdil;
            }
        }

        /// <summary>
        /// Difference between Rozdil and NadFond, computed on each read. Example: Rozdil 5:00 and
        /// NadFond 2:00 give 3:00. It is formatted with FormatTotalHours, unlike the GetCas-based
        /// siblings.
        /// </summary>
        public TimeSpan KPrevoduTS { get { return RozdilTS - NadFondTS; } }

        public string KPrevodu
        {
            get { return KPrevoduTS.FormatTotalHours(); }
        }

        public string KPrevoduWithLabel
        {
            get
            {
                return Funkce.WebControlHelperProxy.ZmenaTextu("[%K převodu%]") + ": " + KPrevodu;
            }
        }

        /// <summary>
        /// Same pairwise sum as the total's operator. Tyden, TydenInterval, TydenOdDo and
        /// PlnyFondTS stay at their defaults in the result, and KPrevoduTS and
        /// PrijatoOdvedenoSaldoTS follow from the summed fields.
        /// </summary>
        public static ZkraceneUvazkyTydenniD4 operator +(ZkraceneUvazkyTydenniD4 prvni, ZkraceneUvazkyTydenniD4 druhy)
        {
            ZkraceneUvazkyTydenniD4 ret = new ZkraceneUvazkyTydenniD4()
            {
                VykazanoTS = prvni.VykazanoTS + druhy.VykazanoTS,
                RozdilTS = prvni.RozdilTS + druhy.RozdilTS,
                NadFondTS = prvni.NadFondTS + druhy.NadFondTS,
                PrijatoTS = prvni.PrijatoTS + druhy.PrijatoTS,
                OdvedenoTS = prvni.OdvedenoTS + druhy.OdvedenoTS,
                PrescasTS = prvni.PrescasTS + druhy.PrescasTS
            };

            return ret;
        }
    }

    /// <summary>
    /// A single swipe with its code and the optional ids of the start and end records it belongs
    /// to.
    /// </summary>
    public class PruchodD4Jednotlive
    {
        public int Kod { get; set; }
        public string KodNazev { get; set; }
        public DateTime? Pruchod { get; set; }
        /// <summary>
        /// Returns an empty string when no time is set, so bound views can show a blank cell.
        /// </summary>
        public string PruchodTime
        {
            get
            {
                if (!Pruchod.HasValue)
                {
                    return "";
                }
                return Pruchod.Value.ToCasString();
            }
        }
        public int? IdStart { get; set; }
        public int? IdKonec { get; set; }
    }

    /// <summary>
    /// One interval between a start swipe and an optional end swipe, with codes, names, ids and an
    /// error type for display.
    /// </summary>
    public class PruchodD4
    {
        /// <summary>
        /// Sets BezChyby explicitly. Because TypChyby is not nullable here and BezChyby is 0, a new
        /// instance would hold the same value without this line.
        /// </summary>
        public PruchodD4()
        {
            TypChyby = PruchodZobrazeniD4.PruchodD4TypChyby.BezChyby;
        }

        public int KodStart { get; set; }

        public string KodStartNazev { get; set; }

        public string KodStartCelyNazev { get; set; }

        public DateTime? Start { get; set; }

        public int? CasOdId { get; set; }

        public int Id { get; set; }

        public string StartTime
        {
            get
            {
                if (!Start.HasValue)
                {
                    return "";
                }
                return Start.Value.ToCasString();
            }
        }

        /// <summary>
        /// Returns an empty string when Start is missing and also when its year is 2100 or later;
        /// any other value is formatted by ToString17. StartTime does not apply the year check.
        /// </summary>
        public string StartFormat
        {
            get
            {
                if (!Start.HasValue || Start.Value.Year >= 2100)
                {
                    return String.Empty;
                }
                return Start.Value.ToString17();
            }
        }

        public DateTime? End { get; set; }

        public int? CasDoId { get; set; }

        public string EndTime
        {
            get
            {
                if (!End.HasValue)
                {
                    return "";
                }
                return End.Value.ToCasString();
            }
        }

        /// <summary>
        /// Same rule as StartFormat applied to End: no value, or a year of 2100 or later, yields an
        /// empty string.
        /// </summary>
        public string EndFormat
        {
            get
            {
                if (!End.HasValue || End.Value.Year >= 2100)
                {
                    return String.Empty;
                }
                return End.Value.ToString17();
            }
        }

        public int? KodKonec { get; set; }

        public string KodKonecNazev { get; set; }

        public string KodKonecCelyNazev { get; set; }

        public bool Editable { get; set; }

        public PruchodZobrazeniD4.PruchodD4TypChyby TypChyby { get; set; }
    }

    /// <summary>
    /// Terminal variant of the displayed swipe, adding a single extra string field.
    /// </summary>
    public class PruchodZobrazeniTerminalD4 : PruchodZobrazeniD4
    {
        public string Par1 { get; set; }
    }
    
    /// <summary>
    /// A swipe row as displayed. The code names come from the global code list, and the editability
    /// and trimming flags are derived from the stored fields.
    /// </summary>
    public class PruchodZobrazeniD4
    {
        public int Kod { get; set; }

        /// <summary>
        /// Searches Globals.DchKody.Polozky linearly on every read. If no item has this Kod, or the
        /// matching item's Nazev is null, the fixed "neznámý kód" text is returned. KodZkratka
        /// follows the same rule for Zkratka.
        /// </summary>
        public string KodNazev
        {
            get
            {
                var kod = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == this.Kod);
                return kod?.Nazev ?? "neznámý kód";
            }
        }

        public string KodZkratka
        { 
            get
            {
                var kod = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == this.Kod);
                return kod?.Zkratka ?? "neznámý kód";
            }
        }

        public bool IsWf { get; internal set; }

        public bool Oznaceno { get; set; }

        public DateTime? Cas { get; set; }

        public long Id { get; set; }

        public string Operace { get; set; }

        public int? HrPruchodyId { get; set; }

        public DateTime? HrPruchodyCas { get; set; }
        
        /// <summary>
        /// True only when both Cas and HrPruchodyCas have values and they still differ after
        /// RemoveSeconds is applied to each. When either value is missing the result is false.
        /// </summary>
        public bool Orezan
        {
            get
            {
                if (HrPruchodyCas != null && Cas != null)
                {
                    if (HrPruchodyCas.Value.RemoveSeconds() != Cas.Value.RemoveSeconds())
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        public string Time
        {
            get
            {
                if (Cas == null)
                {
                    return "";
                }
                return Cas.Value.ToCasString();
            }
        }

        public string Poznamka { get; set; }

        public PrestavkyRucniUrceniGenerovani PrestavkaRucniUrceniUPruchodu { get; set; }

        /// <summary>
        /// When Zakaznik.IsCurrent matches the fixed customer identifier, every row is editable,
        /// whatever IsWf and Oznaceno hold. Otherwise a row is editable only if it is neither IsWf
        /// nor Oznaceno.
        /// </summary>
        public bool Editable
        {
            get
            {
                if (Zakaznik.IsCurrent("ELTAVEL_GROUP"))
                {
                    return true;
                }
                return !IsWf && !Oznaceno;
            }
        }

        /// <summary>
        /// Error kinds attached to swipes and intervals. The values are explicit, so stored or
        /// compared numbers stay stable when members are reordered; the last member sits apart from
        /// the consecutive range.
        /// </summary>
        public enum PruchodD4TypChyby
        {
            BezChyby = 0,
            DvaStejnePruchodyPoSobe = 1,
            VykazanoViceNez20Hodin = 2,
            PrecerpanyNarizenyPrescas = 3,
            PrecerpanyRocniLimit = 4,
            BezVykazu = 5,
            VykazanoViceNez12Hodin = 6,
            MesicniFondNenaplnen = 7,
            MezismenneVolnoNesplneno = 8,
            TydenniVolnoNesplneno = 9,
            TydenniLimitPrescasuPrecerpan = 10,
            PuldenniVykazNesplnen = 11,
            NeodpovidaHrubaDochazka = 12,
            NevyplnenaPoznamka = 13,
            PrecerpaneRiziko = 14,
            NesplnPocetPriloh = 15,
            NeukoncenyPosledniInterval = 16,
            PrecerpanyLimitDPP = 17,
            PrecerpanyLimitDPC = 18,
            PrecerpanyDenniFondSabsenci = 10001

        }

        /// <summary>
        /// Nullable here, unlike PruchodD4.TypChyby, so null means no error type has been assigned.
        /// </summary>
        public System.Nullable<PruchodD4TypChyby> TypChyby { get; set; }
    }

    public class PruchodBarevny
    {
        public int Kod { get; set; }

        public int MinOd { get; set; }

        public int MinDo { get; set; }

        public string BarvaBack { get; set; }
    }

    /// <summary>
    /// Validity depends only on ErrorMessage: a null or empty message means valid.
    /// ContinueWithErrors is stored separately and does not affect IsValid.
    /// </summary>
    public class ValidaceD4
    {
        public bool IsValid
        {
            get
            {
                return String.IsNullOrEmpty(this.ErrorMessage);
            }
        }

        public string ErrorMessage { get; set; }

        public bool ContinueWithErrors { get; set; }
    }
    
    /// <summary>
    /// Raw validation input for one day. The Editace_ and Insert_ properties expose the raw fields,
    /// and the time strings become full DateTime values on the day given by rok, mes and cis_dne.
    /// </summary>
    public class ValidationDataD4
    {
        public decimal os_cislo { get; set; }

        public Int16 cislo_pom { get; set; }

        public int rok { get; set; }

        public int mes { get; set; }

        public int cis_dne { get; set; }

        /// <summary>
        /// "[%0:00%]"
        /// </summary>
        public string cas { get; set; }

        public int? id { get; set; }

        public int? kod { get; set; }

        /// <summary>
        /// "[%0:00%]"
        /// </summary>
        public string cas_od { get; set; }

        /// <summary>
        /// "[%0:00%]"
        /// </summary>
        public string cas_do { get; set; }

        public int? kod_start { get; set; }

        public int? kod_konec { get; set; }

        public string typ { get; set; }

        public int? Editace_Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Only the time-of-day part of the parsed string is used; any date in it is dropped.
        /// Example: cas "7:30" gives midnight of rok/mes/cis_dne plus 07:30. An empty or unparsable
        /// string returns null, and an invalid rok/mes/cis_dne combination makes the DateTime
        /// constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public DateTime? Editace_DatumCas
        {
            get
            {
                // TryParse uses the current culture, so the time formats it accepts depend on the
                // thread culture.
                DateTime dat = new DateTime();
                if (!String.IsNullOrEmpty(cas) && DateTime.TryParse(cas, out dat))
                {
                    var ret = new DateTime(rok, mes, cis_dne).Add(dat.TimeOfDay);
                    return ret;
                }
                return null;
            }
        }

        public int? Editace_Kod
        {
            get
            {
                return kod;
            }
        }

        /// <summary>
        /// Same conversion as Editace_DatumCas, applied to cas_od; it returns null when the string
        /// is empty or does not parse.
        /// </summary>
        public DateTime? Insert_DatumCasOd
        {
            get
            {
                DateTime dat = new DateTime();
                if (!String.IsNullOrEmpty(cas_od) && DateTime.TryParse(cas_od, out dat))
                {
                    var ret = new DateTime(rok, mes, cis_dne).Add(dat.TimeOfDay);
                    return ret;
                }
                return null;
            }
        }

        public int? Insert_KodStart
        {
            get
            {
                return kod_start;
            }
        }

        /// <summary>
        /// Same conversion applied to cas_do. An end time earlier than cas_od still falls on the
        /// same day, because no day rollover is applied.
        /// </summary>
        public DateTime? Insert_DatumCasDo
        {
            get
            {
                DateTime dat = new DateTime();
                if (!String.IsNullOrEmpty(cas_do) && DateTime.TryParse(cas_do, out dat))
                {
                    var ret = new DateTime(rok, mes, cis_dne).Add(dat.TimeOfDay);
                    return ret;
                }
                return null;
            }
        }

        public int? Insert_KodKonec
        {
            get
            {
                return kod_konec;
            }
        }
    }

    /// <summary>
    /// Container for one attendance result. Some collections are created up front, while others
    /// stay null until the code that fills the result assigns them.
    /// </summary>
    public class ResultD4
    {
        public AlriDor.Dochazka.D4.UISettings UI { get; set; }

        public List<DenD4> Data;
        public DenD4 Sumy;
        public List<DchKod> Kody;
        public List<DchRekapitulaceItem> Rekapitulace;
        public List<DchRekapitulacePriplItem> RekapitulacePriplatku;
        public Boolean SlouceniVikendovychPriplatku;
        public List<DchChybaD4> Chyby;
        public List<PrtlPrescasyD4Res> PrescasyNabidkaKProplaceni;
        public List<PrtlPrescasyD4Res> PrescasyMimoradnaOdmena;
        public PrtlPrescasySumaD4Res PrescasySumy { get; set; }
        public List<PrtlPrescasyD4Res> NarizenyNabidkaKProplaceni;
        public List<PrtlPrescasyD4Res> SvatkyNabidkaKProplaceni;
        public PrtlSvatkySumaD4Res SvatkySumy { get; set; }

        public bool UzavreneObdobi { get; set; }

        public bool ZkracenyUvazek { get; set; }

        /// <summary>
        /// Created on construction, so readers of the result never see a null here unless it is
        /// replaced.
        /// </summary>
        public MimoradnaOdmenaMistoPrescasuDTOD4 MimoradnaOdmenaMistoPrescasu { get; set; } = new MimoradnaOdmenaMistoPrescasuDTOD4();

        public SchvalovaniDochd4 Schvalovani = new SchvalovaniDochd4();

        /// <summary>
        /// Creates Data, Kody, Rekapitulace and UI, and builds Sumy from the optional doch passed
        /// to DenD4. Chyby, RekapitulacePriplatku and the overtime and holiday lists stay null.
        /// PruchodySPoznamkou is set to null explicitly.
        /// </summary>
        public ResultD4(D4.IDochazkaD4 doch = null)
        {
            Data = new List<DenD4>();
            Sumy = new DenD4(doch, false);
            Kody = new List<DchKod>();
            Rekapitulace = new List<DchRekapitulaceItem>();
            UI = new D4.UISettings();
            PruchodySPoznamkou = null;
        }

        /// <summary>
        /// Number of day rows in Data; it throws if Data has been set to null.
        /// </summary>
        public int Count
        {
            get
            {
                return this.Data.Count;
            }
        }

        public bool PoslDenPredchMes { get; set; }

        public NabidkaVlozeniPoslOdchoduD4 NabidkaVlozeniPoslOdchodu { get; set; }

        public List<PruchodSPoznamkou> PruchodySPoznamkou {  get; set; }

        public RekapitulaceDohodD4 DohodaRekapitulace { get; set; }
    }

    /// <summary>
    /// A time period with its collection of breaks and an optional shift day. The constructor
    /// creates an empty break collection so Prestavky can be added to at once.
    /// </summary>
    public class IntervalSPrestavkami
    {
        public IntervalSPrestavkami()
        {
            Prestavky = new Itenso.TimePeriod.TimePeriodCollection();
        }

        public DateTime? DenPrislSmeny { get; set; }

        public Itenso.TimePeriod.ITimePeriod Interval { get; set; }

        public Itenso.TimePeriod.TimePeriodCollection Prestavky { get; set; }
    }

    public static class IntervalSPrestavkamiExtensions
    {
        /// <summary>
        /// Adds up the break durations of every interval as total minutes in double and converts
        /// the sum back with TimeSpan.FromMinutes. An empty list gives zero. Example: breaks of 30
        /// and 15 minutes in two intervals give 45 minutes. A null Prestavky throws.
        /// </summary>
        public static TimeSpan DelkaPrestavek(this List<IntervalSPrestavkami> intervaly)
        {
            return TimeSpan.FromMinutes(intervaly.Sum(i => i.Prestavky.TotalDuration.TotalMinutes));
        }
    }

    public class IntervalSPrirazenim
    {
        public DateTime? DenPrislSmeny { get; set; }

        public Itenso.TimePeriod.ITimePeriod Interval { get; set; }
    }

    public class SmenaPlanovana
    {
        public DateTime DenPrisl { get; set; }

        public Itenso.TimePeriod.TimeRange Interval { get; set; }

        public TimeSpan Delka { get; set; }

        public bool Svatek { get; set; }
    }

    public class DataPoDnech
    {
        public DataPoDnech()
        {
            Dny = new List<DenD4>();
        }

        public List<DenD4> Dny
        {
            get; set;
        }

        public DenD4 Sumy
        {
            get; set;
        }
    }

    /// <summary>
    /// One row of the code recap. Doba holds the total time, and Dny is an optional day count.
    /// </summary>
    public class DchRekapitulaceItem
    {
        public int? Kod
        {
            get; set;
        }
            
        public string Nazev
        {
            get; set;
        }

        public string Zkratka
        {
            get; set;
        }

        /// <summary>
        /// Joins Kod and Nazev with a space and trims the result, so a null Kod leaves just the
        /// name. Example: Kod 12 and Nazev "X" give "12 X", and Kod null gives "X".
        /// </summary>
        public string KodNazev
        {
            get { return String.Format("{0} {1}", Kod, Nazev).Trim(); }
        }

        public TimeSpan Doba
        {
            get; set;
        }

        /// <summary>
        /// Folds whole days into hours so the text can exceed 24. Example: 1 day, 2 hours and 5
        /// minutes give "26:05". Seconds are dropped.
        /// </summary>
        public string DobaFormat
        {
            get { return String.Format("{0}:{1:D2}", Doba.Hours + (Doba.Days * 24), Doba.Minutes); }
        }

        public string Barva
        {
            get; set;
        }

        public decimal? Dny
        {
            get; set;
        }
    }

    /// <summary>
    /// One row of the surcharge recap by type, using the same hours:minutes formatting as
    /// DchRekapitulaceItem.
    /// </summary>
    public class DchRekapitulacePriplItem
    {
        public DchCistyVykazTyp Typ
        {
            get; set;
        }

        public TimeSpan Doba
        {
            get; set;
        }

        public string DobaFormat
        {
            get { return String.Format("{0}:{1:D2}", Doba.Hours + (Doba.Days * 24), Doba.Minutes); }
        }
    }

    /// <summary>
    /// Approval state shown on the attendance page: the current state, the list of available states
    /// as string pairs, and the editing flags.
    /// </summary>
    public class SchvalovaniDochd4
    {
        public SchvalovaniDochd4()
        {
            Stavy = new List<Tuple<string, string>>();
        }

        public int IdPoz { get; set; }
        public decimal OsCislo { get; set; }
        public short CisloPom { get; set; }
        public List<Tuple<string, string>> Stavy { get; set; }
        public string AktStav { get; set; }
        public string AktStavText { get; set; }
        public bool EditForm { get; set; }
        public bool? PoznamkyEditable { get; set; }
        public bool PanelZmenaStavu { get; set; }
        public string ValidationErrorText { get; set; }
        /// <summary>
        /// True when ValidationErrorText is non-null and non-empty.
        /// </summary>
        public bool ValidationError
        {
            get
            {
                return (ValidationErrorText?.Length ?? 0) > 0;
            }
        }

        public bool RizikoPorizovani_Editable { get; set; }
        public bool StravnePelberex_Editable { get; set; }
        public PrilohyUID4 PrilohyUI { get; set; }

        /// <summary>
        /// Kvuli zobrazeni tlacitka Prepocitat z nova se stavem CREATED. Ve skutecnosti je moznost prepoctu ovlivnena zalozkou se stavy v parametrizaci dochazky
        /// </summary>
        public bool PrepocetBlocked
        {
            get
            {
                return IsPrepocetBlockedByParametrickyZadanymStavem();
            }
        }
        /// <summary>
        /// Recalculation is blocked only when the shared allowed-state list is configured, the
        /// current state is known, and ContainsInSeznamSCarkama does not find AktStav in that list.
        /// If either value is empty, nothing is blocked.
        /// </summary>
        public bool IsPrepocetBlockedByParametrickyZadanymStavem()
        {
            return
                !string.IsNullOrEmpty(StavyDochPovolPozadavkyProPrepocet) &&
                !string.IsNullOrEmpty(AktStav) &&
                !StavyDochPovolPozadavkyProPrepocet.ContainsInSeznamSCarkama(AktStav);
        }

        /// <summary>
        /// Static, so one value applies to every instance in the process. It starts empty, which
        /// leaves recalculation unblocked until something assigns it.
        /// </summary>
        public static string StavyDochPovolPozadavkyProPrepocet { get; set; } = string.Empty;
    }

    /// <summary>
    /// One labelled duration line in an agreement recap, formatted with FormatTotalHours.
    /// </summary>
    public class RekapitulaceDohodPolozkaD4
    {
        public string Label { get; set; }

        public TimeSpan Doba { get; set; }

        public string DobaFormat
        {
            get
            {
                return Doba.FormatTotalHours();
            }
        }
    }

    /// <summary>
    /// Base for the agreement recaps. The constructor sets the header and an empty item list, which
    /// derived classes replace through the virtual Polozky getter.
    /// </summary>
    public class RekapitulaceDohodD4
    {
        public RekapitulaceDohodD4(string headerText)
        {
            HeaderText = headerText;
            Polozky = new List<RekapitulaceDohodPolozkaD4>();
        }

        public string HeaderText { get; internal set; } = string.Empty;

        public virtual List<RekapitulaceDohodPolozkaD4> Polozky { get; set; }
    }

    /// <summary>
    /// Recap against the yearly hour limit. Limit is read from ParametryDochazky on each access,
    /// and Odpracovano is fixed at construction.
    /// </summary>
    public class RekapitulaceDPPD4 : RekapitulaceDohodD4
    {
        public RekapitulaceDPPD4(TimeSpan odpracovano) : base("DPP")
        {
            Odpracovano = odpracovano;
        }

        public TimeSpan Odpracovano { get; internal set; }

        public TimeSpan Limit { get { return TimeSpan.FromHours((double)ParametryDochazky.LimitDPPHodin); } }

        /// <summary>
        /// Positive while under the limit. Example: a limit of 300 hours with 120 worked gives 180,
        /// and working more than the limit gives a negative value.
        /// </summary>
        public TimeSpan Rozdil { get { return Limit - Odpracovano; } }

        public string OdpracovanoFormat
        {
            get
            {
                return Odpracovano.FormatTotalHours();
            }
        }

        public string LimitFormat
        {
            get
            {
                return Limit.FormatTotalHours();
            }
        }

        public string RozdilFormat
        {
            get
            {
                return Rozdil.FormatTotalHours();
            }
        }

        /// <summary>
        /// Only the getter is overridden. The base constructor's assignment and any later set still
        /// go to the base setter, but reads always build a new list of three items (limit, worked,
        /// difference) from the current values, with labels passed through Preloz.
        /// </summary>
        public override List<RekapitulaceDohodPolozkaD4> Polozky
        {
            get
            {
                return new List<RekapitulaceDohodPolozkaD4>()
                {
                    new RekapitulaceDohodPolozkaD4()
                    {
                        Label="Limit".Preloz(),
                        Doba = Limit
                    },new RekapitulaceDohodPolozkaD4()
                    {
                        Label="Odpracováno".Preloz(),
                        Doba = Odpracovano
                    },new RekapitulaceDohodPolozkaD4()
                    {
                        Label="Rozdíl".Preloz(),
                        Doba = Rozdil
                    }
                };
            }
        }
    }

    /// <summary>
    /// Recap for the other agreement type. It compares a weekly limit with the average worked per
    /// week over the period from DatumOd to DatumDo.
    /// </summary>
    public class RekapitualaceDPCD4 : RekapitulaceDohodD4
    {
        /// <summary>
        /// Parameterless form: zero durations, with both dates at DateTime.MinValue.
        /// </summary>
        public RekapitualaceDPCD4() : base("DPČ")
        {
            TydenniLimit = TimeSpan.Zero;
            Odpracovano = TimeSpan.Zero;
            DatumOd = DateTime.MinValue;
            DatumDo = DateTime.MinValue;
        }

        public RekapitualaceDPCD4(TimeSpan tydenniLimit, TimeSpan odpracovano, DateTime dat_od, DateTime dat_do) : base("DPČ")
        {
            TydenniLimit = tydenniLimit;
            Odpracovano = odpracovano;
            DatumOd = dat_od;
            DatumDo = dat_do;
        }

        public DateTime DatumOd { get; set; }

        public DateTime DatumDo { get; set; }

        public TimeSpan TydenniLimit { get; set; }

        public TimeSpan Odpracovano { get; set; }

        /// <summary>
        /// Divides the worked ticks, as decimal, by the week count WeeksBetween returns for the
        /// period, then truncates back to ticks. Example: 40 hours over a span counted as 4 weeks
        /// give 10 hours. A week count of zero makes the decimal division throw
        /// DivideByZeroException.
        /// </summary>
        public TimeSpan TydenneOdpracovano { get { return TimeSpan.FromTicks((long)(((decimal)Odpracovano.Ticks)/DatumOd.WeeksBetween(DatumDo, false))); } }

        /// <summary>
        /// Weekly limit minus the weekly average; it is negative when the average exceeds the limit
        /// and recomputes the average on every read.
        /// </summary>
        public TimeSpan Rozdil { get { return TydenniLimit - TydenneOdpracovano; } }

        public string TydenniLimitFormat
        {
            get
            {
                return TydenniLimit.FormatTotalHours();
            }
        }

        public string TydenneOdpracovanoFormat
        {
            get
            {
                return TydenneOdpracovano.FormatTotalHours();
            }
        }

        public string RozdilFormat
        {
            get
            {
                return Rozdil.FormatTotalHours();
            }
        }

        /// <summary>
        /// As in the other agreement recap, reads return a new three-item list (weekly limit,
        /// average worked, difference), and assigned values are not returned.
        /// </summary>
        public override List<RekapitulaceDohodPolozkaD4> Polozky
        {
            get
            {
                return new List<RekapitulaceDohodPolozkaD4>()
                {
                    new RekapitulaceDohodPolozkaD4()
                    {
                        Label="Týdenní limit".Preloz(),
                        Doba = TydenniLimit
                    },new RekapitulaceDohodPolozkaD4()
                    {
                        Label="Průměrně odpracováno".Preloz(),
                        Doba = TydenneOdpracovano
                    },new RekapitulaceDohodPolozkaD4()
                    {
                        Label="Rozdíl".Preloz(),
                        Doba = Rozdil
                    }
                };
            }
        }
    }

    /// <summary>
    /// Attachment panel settings; Mode starts as an empty string rather than null.
    /// </summary>
    public class PrilohyUID4
    {
        public bool Visible { get; set; }
        public bool Print { get; set; }
        public string Mode { get; set; } = string.Empty;
    }
}
