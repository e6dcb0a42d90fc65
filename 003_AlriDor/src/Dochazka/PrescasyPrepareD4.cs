/*
 * Supporting types for attendance calculation: a result holder bound to one DochazkaD4, list types
 * that load worked intervals and daily sums for a person and employment, static helpers for
 * dch_den_suma rows, and rest-period settings. OdpracovaneIntervalyD4 and DenniSumyD4 only record
 * their keys and ranges in the constructor; rows are fetched, and appended, when Retrieve is
 * called. RetrieveNezmeneneHC returns which HC values of the given rows already exist in a date
 * range. DeleteNotExist removes rows in a range whose hc is outside a kept list or null.
 * CreateInsert renders rows, HC included, as one multi-row INSERT statement.
 * MezismennaVolnaSettingsD4 holds fixed hour limits and computes the neighbouring date windows
 * used for interval loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Itenso.TimePeriod;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Dochazka {

    public class PrescasyPrepareD4{
        public D4.DochazkaD4 Dochazka { get; internal set; }

        /// <summary>
        /// Every list starts empty so results can be added without null checks;
        /// ZakladPrescasuZeZapornehoPrevoduZMinObdobi and the int? limits stay null until assigned.
        /// </summary>
        public PrescasyPrepareD4(D4.DochazkaD4 d){
            this.Dochazka = d;
            HodinyNavic = new List<PrtlPrescasyD4Res>();
            KonsolidovaneRozdily = new List<PrtlPrescasyD4Res>();
            ZakladPrescasu = new List<PrtlPrescasyD4Res>();
            PrescasKProplCelkem = new List<PrtlPrescasyD4Res>();
            TydnyProZkraceneUvazky = new List<TydnyProZkraceneUvazkyD4>();
        }

        public List<TydnyProZkraceneUvazkyD4> TydnyProZkraceneUvazky { get; set; }
        public List<PrtlPrescasyD4Res> HodinyNavic { get; set; }
        public List<PrtlPrescasyD4Res> KonsolidovaneRozdily { get; set; }
        public List<PrtlPrescasyD4Res> ZakladPrescasu { get; set; }
        public PrtlPrescasyD4Res ZakladPrescasuZeZapornehoPrevoduZMinObdobi { get; set; }
        public List<PrtlPrescasyD4Res> PrescasKProplCelkem { get; set; }
        public int? DelkaLimitNeplacenych { get; set; }
        public int? DelkaZbytekLimitNeplacenych { get; internal set; }
        /// <summary>
        /// Returns DelkaLimitNeplacenych minus DelkaZbytekLimitNeplacenych, or null when either is
        /// missing. Example: limit 150 and remainder 40 give 110.
        /// </summary>
        public int? DelkaCerpanoLimitNeplacenych{
            get{
                if(DelkaLimitNeplacenych != null){
                    int limit = DelkaLimitNeplacenych.Value;
                    if(DelkaZbytekLimitNeplacenych != null){
                        return limit - DelkaZbytekLimitNeplacenych.Value;
                    }
                }
                return null;
            }
        }
        public int? LimitNeplacSumaKPocatkuObdobi { get; set; }
    }

    /// <summary>
    /// A list of clean report rows filled by Retrieve, either from one period or from two intervals
    /// around it.
    /// </summary>
    public class OdpracovaneIntervalyD4 : List<DchCistyVykazD4>{
        decimal _os_cislo;
        short _cislo_pom;
        DateTime? _obdobi;
        TimeInterval _int1;
        TimeInterval _int2;

        /// <summary>
        /// This constructor always uses period mode: _obdobi is set, so Retrieve takes the first
        /// branch.
        /// </summary>
        public OdpracovaneIntervalyD4(decimal os_cislo, short cislo_pom, DateTime obdobi){
            _os_cislo = os_cislo;
            _cislo_pom = cislo_pom;
            _obdobi = obdobi;
        }

        public OdpracovaneIntervalyD4(decimal os_cislo, short cislo_pom, DateTime obdobi, bool useIntervaly)
        {
            _os_cislo = os_cislo;
            _cislo_pom = cislo_pom;
            // Leaving _obdobi null is what sends Retrieve to the interval branch; the two
            // intervals lie before and after the month, as computed by GetIntervaly.
            if (useIntervaly){
                TimeInterval int1, int2;
                MezismennaVolnaSettingsD4.GetIntervaly(obdobi, out int1, out int2);
                _obdobi = null;
                _int1 = int1;
                _int2 = int2;
            }else{
                _obdobi = obdobi;
            }
        }

        /// <summary>
        /// Each call appends via AddRange, so calling it twice duplicates rows.
        /// </summary>
        public void Retrieve(){
            if(_obdobi.HasValue){
                // The range starts at _obdobi itself, not at its first day, and ends at
                // PosledniDen.
                AddRange(new DchCistyVykazD4(_os_cislo, _cislo_pom).
                    Retrieve(_obdobi.Value, _obdobi.Value.PosledniDen(), DchCistyVykazTyp.odprinter.ToString(), false, "v_dch_cisty_vykaz"));
            }else{
                AddRange(new DchCistyVykazD4(_os_cislo, _cislo_pom).
                    Retrieve(_int1, _int2, DchCistyVykazTyp.odprinter.ToString(), "v_dch_cisty_vykaz"));
            }
        }
    }

    public class DenniSumyD4 : List<Str_dch_den_suma>{
        decimal _os_cislo;
        short _cislo_pom;
        TimeInterval _interval1;
        TimeInterval _interval2;

        public DenniSumyD4(decimal os_cislo, short cislo_pom, TimeInterval int1, TimeInterval int2){
            _os_cislo = os_cislo;
            _cislo_pom = cislo_pom;
            _interval1 = int1;
            _interval2 = int2;
        }

        /// <summary>
        /// With useIntervalyProOkolniObdobi, the week intervals extending past the month are used:
        /// one or two of them are kept, and any other count leaves both intervals null. Otherwise a
        /// single interval covers the first to the last day of obdobi.
        /// </summary>
        public DenniSumyD4(decimal os_cislo, short cislo_pom, DateTime obdobi, bool useIntervalyProOkolniObdobi){
            _os_cislo = os_cislo;
            _cislo_pom = cislo_pom;
            if(useIntervalyProOkolniObdobi){
                _interval1 = null;
                _interval2 = null;
                var l = obdobi.GetWeekIntervalsExceedMonth();
                if(l.Count == 1){
                    _interval1 = l[0];
                }else if(l.Count == 2){
                    _interval1 = l[0];
                    _interval2 = l[1];
                }
            }else{
                _interval1 = new TimeInterval(obdobi.PrvniDen(), obdobi.PosledniDen());
                _interval2 = null;
            }
        }

        /// <summary>
        /// Appends the sums for the stored intervals on each call.
        /// </summary>
        public void Retrieve(){
            AddRange(Dch_den_suma.Retrieve(_os_cislo, _cislo_pom, _interval1, _interval2));
        }

        /// <summary>
        /// Returns the hc values stored in the inclusive date range. When sm has rows, the query is
        /// limited to their HC values through a list parameter; an empty sm returns every hc in the
        /// range.
        /// </summary>
        internal static List<int> RetrieveNezmeneneHC(decimal osCislo, short cisloPom, DateTime datOd, DateTime datDo,
            List<Str_dch_den_suma> sm){
            List<int> lh = new List<int>();
            string sql = "select hc from dch_den_suma " +
                " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between @dat_od and @dat_do";
            ParametryPrikazu pars = new ParametryPrikazu
                        {
                           new VelmeZoOsCislo(osCislo),
                           new VelmeZoCisloPom(cisloPom),
                           new VelmeZoDatum("dat_od", datOd),
                           new VelmeZoDatum("dat_do", datDo)
                        };
            if(sm.Count > 0){
                sql += " and hc in(@hcs) ";
                pars.Add(new VelmeZoInt32("hcs", sm.Select(aa =>{
                    return aa.HC;
                }).ToList()));
            }
            using(var dr = Data.SqlPrikaz.ExecuteReader(sql, pars)){
                while(dr.Read()){
                    // The cast expects hc to be non-null in each returned row.
                    lh.Add((int)GetNullOrData.GetInt32(dr, 0));
                }
            }
            return lh;
        }

        /// <summary>
        /// Example: ln {5, 9} adds "and (hc not in(5,9) or hc is null)". An empty ln adds no
        /// condition, so every row in the range is deleted.
        /// </summary>
        internal static void DeleteNotExist(decimal osCislo, short cisloPom, DateTime datOd, DateTime datDo, List<int> ln){
            string lns = string.Join(",", ln);
            string ins = string.Empty;
            if(!string.IsNullOrEmpty(lns))
                ins = "hc not in(" + lns + ") or";
            ParametryPrikazu pars = new ParametryPrikazu
                        {
                           new VelmeZoOsCislo(osCislo),
                           new VelmeZoCisloPom(cisloPom),
                           new VelmeZoDatum("dat_od", datOd),
                           new VelmeZoDatum("dat_do", datDo)
                        };
            string sql = "delete from dch_den_suma " +
                " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum between @dat_od and @dat_do";
            if(!string.IsNullOrEmpty(ins)){
                sql += " and (" + ins + " hc is null)";
            }
            Data.SqlPrikaz.ExecuteNonQuery(sql, AlriDor.Dochazka.D4.DochazkaD4.ArchivujGenerovaneZaznamy, pars);
        }

        /// <summary>
        /// StableHashInt over the listed day fields. os_cislo, cislo_pom, obdobi and HC are not
        /// included, so changing them does not change the hash.
        /// </summary>
        internal static int GetHashCode(Str_dch_den_suma s){
            return HashAndCrypto.StableHashInt(new object[] { s.datum, s.svatek, s.fond, s.odprac, s.absence, s.prestavky,
                     s.odpoledni, s.nocni, s.pohotovost, s.saldo, s.prescas, s.rozdil, s.pl_smena,
                     s.vyk_smena, s.stravenky, s.stravenkyCastka, s.id_poz, s.stravne_sr, s.stravne_ob, s.stravne_so,
                     s.stravne_sn, s.zkr_vykazano, s.zkr_rozdil, s.zkr_nad_fond, s.zkr_prescas
            }); 
        }

        /// <summary>
        /// Appends the column header once before the first row, writes each row ending in "),",
        /// then strips the trailing comma. data must be non-empty, because on an empty builder
        /// Remove at index -1 throws ArgumentOutOfRangeException. The parameter collection is
        /// returned as created.
        /// </summary>
        public static (string, Data.ParametryPrikazu) CreateInsert(List<Str_dch_den_suma> data){
            var pars = new Data.ParametryPrikazu();
            var sb = new System.Text.StringBuilder();
            int index = 0;
            data.ToList().ForEach(prvek =>{
                if(index == 0){
                    sb.Append("INSERT INTO dch_den_suma (datum,os_cislo,cislo_pom,fond,svatek,odprac,odpoledni,nocni,absence,prestavky,pohotovost,saldo,prescas,rozdil,stravenky,strav_castka,id_poz,pl_sm_od,pl_sm_do,vyk_sm_od,vyk_sm_do,zkr_vykazano,zkr_rozdil,zkr_nad_fond,zkr_prescas,stravne_sr,stravne_ob,stravne_so,stravne_sn,obdobi,hc)");
                    sb.Append(" values ");
                }
                string pl_od = null, pl_do = null, ou_od = null, ou_do = null;
                // Shift bounds are written only for a non-null range that differs from a default
                // TimeRange. Otherwise the null strings concatenate to '' in the SQL.
                if(prvek.pl_smena != null && prvek.pl_smena != new TimeRange()){
                    pl_od = F_DateTime.DateTimeToString15(prvek.pl_smena.Start);
                    pl_do = F_DateTime.DateTimeToString15(prvek.pl_smena.End);
                }
                if(prvek.vyk_smena != null && prvek.vyk_smena != new TimeRange()){
                    ou_od = F_DateTime.DateTimeToString15(prvek.vyk_smena.Start);
                    ou_do = F_DateTime.DateTimeToString15(prvek.vyk_smena.End);
                }
                sb.Append(" (" +
                    Data.SqlPrikaz.ValueToString(prvek.datum) + ", " +
                    string.Format("{0}, ", prvek.os_cislo) +
                    string.Format("{0},", prvek.cislo_pom) +
                    string.Format("{0}, ", prvek.fond) +
                    string.Format("{0}, ", prvek.svatek ? 1 : 0) +
                    string.Format("{0}, ", prvek.odprac) +
                    string.Format("{0}, ", prvek.odpoledni) +
                    string.Format("{0},", prvek.nocni) +
                    string.Format("{0}, ", prvek.absence) +
                    string.Format("{0}, ", prvek.prestavky) +
                    string.Format("{0}, ", prvek.pohotovost) +
                    string.Format("{0},", prvek.saldo) +
                    string.Format("{0},", prvek.prescas) +
                    string.Format("{0}, ", prvek.rozdil) +
                    Data.SqlPrikaz.ValueToString(prvek.stravenky) + ", " +
                    Data.SqlPrikaz.ValueToString(prvek.stravenkyCastka) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.id_poz) + ",'" +
                    pl_od + "','" +
                    pl_do + "','" +
                    ou_od + "','" +
                    ou_do + "'," +
                    Data.SqlPrikaz.ValueToString(prvek.zkr_vykazano) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.zkr_rozdil) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.zkr_nad_fond) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.zkr_prescas) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.stravne_sr) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.stravne_ob) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.stravne_so) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.stravne_sn) + "," +
                    Data.SqlPrikaz.ValueToString(prvek.obdobi) + "," +
                    string.Format("{0}),", prvek.HC)
                );
                index ++;
            });
            sb.Remove(sb.Length - 1, 1);
            return (sb.ToString(), pars);
        }
    }

    /// <summary>
    /// The constructor sets fixed limits of 11 and 8 hours between shifts, 35, 70 and 24 hours of
    /// weekly rest, and 8 hours of weekly overtime. It also takes all weeks of the month from the
    /// DochazkaD4 period.
    /// </summary>
    public class MezismennaVolnaSettingsD4{
        AlriDor.Dochazka.D4.IDochazkaD4 _doch;
        /// <summary>
        /// Used by GetIntervaly, which adds one more day to it, so each neighbouring window spans
        /// 16 days.
        /// </summary>
        public const int PocetDniVOkolnichObdobichProNacteniVykazu = 15;

        public List<TimeInterval> IntervalyTydnu { get; set; }
        public TimeSpan MeziSmenami1 { get; internal set; }
        public TimeSpan MeziSmenami2 { get; internal set; }
        public TimeSpan TydenniOdpocinek1 { get; internal set; }
        public TimeSpan TydenniOdpocinek2 { get; internal set; }
        public TimeSpan TydenniOdpocinekZkraceny { get; internal set; }
        public TimeSpan TydenniOknoProVyhodnoceni { get { return TimeSpanExtensions.Week; } }
        public TimeSpan DvouTydenniOknoProVyhodnoceni { get { return TimeSpanExtensions.Weeks(2); } }
        public TimeSpan PrescasVTydnuLimit { get; internal set; }

        public MezismennaVolnaSettingsD4(AlriDor.Dochazka.D4.IDochazkaD4 doch){
            _doch = doch;
            MeziSmenami1 = TimeSpan.FromHours(11);
            MeziSmenami2 = TimeSpan.FromHours(8);
            TydenniOdpocinek1 = TimeSpan.FromHours(35);
            TydenniOdpocinek2 = TimeSpan.FromHours(70);
            TydenniOdpocinekZkraceny = TimeSpan.FromHours(24);
            PrescasVTydnuLimit = TimeSpan.FromHours(8);
            IntervalyTydnu = _doch.Obdobi.GetAllWeeksForMonth();
        }

        /// <summary>
        /// Normalises obdobi to its first day. interval1 then runs from 16 days before that day to
        /// the day before it, and interval2 from the day after the last day to 16 days after it.
        /// </summary>
        public static void GetIntervaly(DateTime obdobi, out TimeInterval interval1, out TimeInterval interval2)
        {
            obdobi = obdobi.PrvniDen();
            var den2 = obdobi.PosledniDen();
            interval1 = new TimeInterval(obdobi.AddDays(-(MezismennaVolnaSettingsD4.PocetDniVOkolnichObdobichProNacteniVykazu + 1)), obdobi.AddDays(-1));
            interval2 = new TimeInterval(den2.AddDays(1), den2.AddDays(MezismennaVolnaSettingsD4.PocetDniVOkolnichObdobichProNacteniVykazu + 1));
        }
    }
}
