/*
 * Holds the data types for shift planning. A dch_zaznam is one planning cell: it keeps its entry
 * in one of four modes held in zp ("h", "i", "c", "p"), builds a display text from it, and can
 * turn itself into an Itenso TimeRange and read that range back. KsDateTimeToArrayConverter turns
 * its start and end times into JSON integer arrays. dch_mezera is the range between two other
 * ranges. FooterData builds a legend and, for each day of a period, one blank record per plannable
 * code in the same order, which Optimalizuj can then trim to the shared used columns.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Itenso.TimePeriod;
using AlriDor.Extensions;
using Newtonsoft.Json.Linq;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        #region Typ pro seznam ke stránkování

        /// <summary>
        /// Pairs a count with a list of untyped items; nothing here ties Count to Data.Count, so
        /// the caller sets both.
        /// </summary>
        public class ResultData
        {
            #region Properties

            public int Count { get; set; }
            public List<Object> Data { get; set; }

            #endregion Properties
        }

        #endregion Typ pro seznam ke stránkování

        #region Bunka planovani

        /// <summary>
        /// Uses OptIn serialization, so Json.NET writes only members marked [JsonProperty]; guid
        /// and the cached text field are left out of JSON.
        /// </summary>
        [Serializable]
        [JsonObject(MemberSerialization.OptIn)]
        public class dch_zaznam : TimeRange, ICloneable, IEquatable<dch_zaznam>
        {

            #region Constructors

            public dch_zaznam()
                : base()
            {
                // Reading guid here makes one at once, so every new record has its own identity
                // before any copy is made; Clone then overwrites it with the source's guid.
                var _null = this.guid;
            }

            /// <summary>
            /// Copies code, colours and abbreviation from kod and takes an id from
            /// PlanovaniSmen.nextGenId. What is set depends on the mode: "h" keeps only the day
            /// plus hours and minutes, "i" keeps a start and an end, "c" and "p" keep only the day.
            /// Any other mode leaves hod_od null.
            /// </summary>
            public dch_zaznam(dch_kod kod, DateTime od, double min) : this()
            {
                this.kod = kod.kod;
                this.zp = kod.zpusob;
                this.zk = kod.zkratka;
                this.fc = kod.fore_color;
                this.bc = kod.back_color;
                this.id = PlanovaniSmen.nextGenId;
                // pl becomes 1 only when the code's idents list holds 11, otherwise 0.
                this.pl = (short)(kod.idents.Contains((short)11) ? 1 : 0);

                switch (this.zp)
                {
                    case "h":
                        this.hod_od = od.Date;
                        // Splits the minutes into hours and minutes, for example min = 450 gives
                        // hod = 7 and min = 30; any fraction of a minute is dropped.
                        this.hod = (short)Math.Truncate(min / 60);
                        this.min = (short)Math.Truncate(min % 60);
                        break;

                    case "i":
                        this.hod_od = od;
                        // An "i" record runs from od for min minutes, for example 7:30 plus 480
                        // gives an end of 15:30.
                        this.hod_do = this.hod_od.Value.AddMinutes((double)min);
                        break;

                    case "c":
                        this.hod_od = od.Date;
                        break;

                    case "p":
                        this.hod_od = od.Date;
                        break;
                }
            }

            #endregion Constructors

            #region Properties


            [JsonProperty]
            public int id { get; set; }

            /// <summary>
            /// Made lazily on first read and used as the only key for Equals; ScriptIgnore also
            /// keeps it out of JavaScriptSerializer output.
            /// </summary>
            [ScriptIgnore]
            public string guid
            {
                get
                {
                    if (_guid == null)
                    {
                        _guid = Guid.NewGuid().ToString();
                    }
                    return _guid;
                }

                set
                {
                    _guid = value;
                }
            }

            string _guid;

            [JsonProperty]
            public int kod { get; set; }

            [JsonProperty]
            public string zk { get; set; }

            [JsonProperty]
            public string zp { get; set; }

            /// <summary>
            /// Serialized as [year, month, day, hour, minute] by KsDateTimeToArrayConverter, so
            /// seconds do not survive a JSON round trip.
            /// </summary>
            [JsonProperty]
            [JsonConverter(typeof(KsDateTimeToArrayConverter))]
            public DateTime? hod_od { get; set; }

            [JsonProperty]
            [JsonConverter(typeof(KsDateTimeToArrayConverter))]
            public DateTime? hod_do { get; set; }

            [JsonProperty]
            public short pl { get; set; }

            /// <summary>Kind of the record: 0 planned by hand, 2 generated automatically.</summary>
            [JsonProperty]
            public short typ { get; set; }

            /// <summary>Request the record was planned by (dch_plan.id_poz); null for a record planned directly.</summary>
            [JsonProperty]
            public int? idProv { get; set; }

            /// <summary>
            /// Minutes added to uv when the parameterless SetUpInterval builds a range from hod_od
            /// and uv.
            /// </summary>
            [JsonProperty]
            public short pr { get; set; }

            [JsonProperty]
            public short g { get; set; }

            [JsonProperty]
            public short hod { get; set; }

            [JsonProperty]
            public short min { get; set; }

            /// <summary>
            /// A length in minutes; SetUpInterval uses it in place of the hour and minute fields,
            /// and the model overload ignores values of zero or less.
            /// </summary>
            [JsonProperty]
            public int? uv { get; set; }

            [JsonProperty]
            public short e { get; set; }

            [JsonProperty]
            public short l { get; set; }

            [JsonProperty]
            public string bc { get; set; }

            [JsonProperty]
            public string fc { get; set; }

            /// <summary>
            /// The display text is worked out once and then cached, so later changes to hod, min,
            /// hod_od or hod_do do not show until the setter replaces or clears it.
            /// </summary>
            [JsonProperty]
            public string hodt
            {
                get
                {
                    //vypocet pouze pokud jeste neni vypoctena dana hodnota - ucelem je uspora pri vypoctu v rozsahu do 5 dnu
                    if (_hodt == null)
                    {
                        switch (zp)
                        {
                            case "h":
                                // Minutes are not padded: hod = 8 and min = 5 give "8:5", and min
                                // = 0 gives "8:0".
                                _hodt = $"{hod.ToString()}:{min.ToString()}";
                                break;

                            case "i":
                                {
                                    if (hod_od.HasValue && hod_do.HasValue)
                                    {
                                        var st = hod_od.Value;
                                        var en = hod_do.Value;

                                        // Whole hours drop the minute part: 7:30 to 15:00 gives
                                        // "7:30-15".
                                        _hodt = $"{st.Hour.ToString()}{(st.Minute == 0 ? "" : ":" + st.Minute.ToString())}-{en.Hour.ToString()}{(en.Minute == 0 ? "" : ":" + en.Minute.ToString())}";
                                        break;
                                    }

                                    // Reached only when the start or the end is missing; a
                                    // complete interval breaks out above.
                                    _hodt = "";
                                }

                                break;

                            case "c":
                                _hodt = "d";
                                break;

                            case "p":
                                _hodt = "d/2";
                                break;

                            default:
                                _hodt = "";
                                break;
                        }
                    }

                    return _hodt;
                }

                set
                {
                    _hodt = value;
                }
            }
            string _hodt = null;
            #endregion Properties

            #region clone

            /// <summary>
            /// The copy keeps the same guid, so it Equals its source. pl, typ, idProv and l are not
            /// copied and keep their defaults.
            /// </summary>
            public object Clone()
            {
                return new dch_zaznam() { bc = bc, e = e, fc = fc, hod = hod, hod_do = hod_do, hod_od = hod_od, id = id, kod = kod, min = min, zk = zk, zp = zp, _hodt = _hodt, g = g, pr = pr, guid = guid, uv = uv};
            }

            #endregion clone

            #region Methods for TimeRange

            /// <summary>
            /// Clears the range and then rebuilds it from the first set of fields found: start and
            /// end; else start plus uv + pr minutes; else start only. With no hod_od the range
            /// stays reset.
            /// </summary>
            public void SetUpInterval()
            {
                base.Reset();
                if (this.hod_od != null && this.hod_do != null)
                {
                    base.Setup(hod_od.Value, hod_do.Value);

                    return;
                }

                if (this.hod_od != null && this.uv != null)
                {
                    // For example, uv = 480 and pr = 30 give a range of 510 minutes from hod_od.
                    base.Setup(hod_od.Value, hod_od.Value.AddMinutes(this.uv.Value + this.pr));

                    return;
                }

                if (this.hod_od != null)
                {
                    base.Start = this.hod_od.Value;
                }
            }

            public void SetUpInterval(DateTime dt_od, DateTime dt_do)
            {
                base.Reset();
                base.Setup(dt_od, dt_do);
            }

            public void SetUpInterval(DateTime dt_od, TimeSpan delka)
            {
                base.Reset();
                base.Setup(dt_od, dt_od.Add(delka));
            }

            /// <summary>
            /// Builds the range from a mode and a shift model. With no model the range stays reset.
            /// Otherwise hod_od must have a value, because it is read to find the default start,
            /// and "i" records also need hod_do.
            /// </summary>
            public void SetUpInterval(ParDoch model, DateTime? uvazek_od, StrPracPomValues pom_zal_values)
            {
                base.Reset();
                // Only a positive uv gives a fixed length; in that case the length from the model
                // is not computed and the 8-hour default stays in place.
                TimeSpan? length = uv > 0 ? (TimeSpan?)TimeSpan.FromMinutes(uv ?? 0) : null;

                var uvazek_delka = TimeSpan.FromHours(8D);
                if (model != null)
                {
                    if (length == null)
                    {
                        // A zero start or end in the model falls back to the hours in
                        // pom_zal_values.hod_uvazek.
                        if (model.Zac_smeny == 0 || model.Kon_smeny == 0)
                        {
                            // hod_uvazek = 7.5 gives 450 minutes; the cast drops any part of a
                            // minute.
                            uvazek_delka = TimeSpan.FromMinutes((int)(pom_zal_values.hod_uvazek * 60));
                        }
                        else
                        {
                            // Model times are minutes from midnight, so a start of 360 and an end
                            // of 840 give 480 minutes.
                            uvazek_delka = TimeSpan.FromMinutes(model.Kon_smeny - model.Zac_smeny);
                        }
                    }
                    //u kratkodobe smeny muze v tom prvnim dni uzits kratity/kompenzovany uvazek i v jinou hodinu nez v zac_smeny - priradit hodnotu pred priradem uvazkove doby do casu
                    uvazek_od = uvazek_od ?? hod_od.Value.Date.AddMinutes(model.Zac_smeny);

                    // Before this switch, uvazek_od takes the caller's value if one is given, else
                    // the day of hod_od plus Zac_smeny minutes. A passed value lets a shift start
                    // at a time other than the model's start.
                    switch (zp)
                    {
                        case "c":
                            SetUpInterval(uvazek_od.Value, length ?? uvazek_delka);
                            break;

                        case "p":
                            // Half of the model length: 480 minutes become 240 unless uv fixed the
                            // length.
                            SetUpInterval(uvazek_od.Value, length ?? TimeSpan.FromMinutes(uvazek_delka.TotalMinutes / 2));
                            break;

                        case "i":
                            SetUpInterval(hod_od.Value, hod_do.Value);
                            break;

                        default:
                            // Used for "h" and any unknown mode: hod = 7 and min = 30 give a range
                            // of 450 minutes from uvazek_od.
                            SetUpInterval(uvazek_od.Value, TimeSpan.FromMinutes(hod * 60 + min));
                            break;
                    }
                }
            }

            /// <summary>
            /// Writes the range's start and end back into hod_od and hod_do, using null for a side
            /// that is not set.
            /// </summary>
            public void ReadFromInterval()
            {
                this.hod_od = base.HasStart ? base.Start : (DateTime?)null;
                this.hod_do = base.HasEnd ? base.End : (DateTime?)null;
            }

            #endregion Methods for TimeRange

            #region interface IEquatable<dch_zaznam> - sjednoceni na guid

            /// <summary>
            /// Identity is the guid alone, so clones compare equal while two records with the same
            /// fields but made separately do not.
            /// </summary>
            public bool Equals(dch_zaznam other)
            {
                return this.guid.Equals(other.guid);
            }

            #endregion interface IEquatable<dch_zaznam> - sjednoceni na guid
        }

        #endregion Bunka planovani

        #region JsonConverter

        public class KsDateTimeToArrayConverter : JsonConverter<DateTime?>
        {
            #region Methods for Json Converter

            public override void WriteJson(JsonWriter writer, DateTime? value, JsonSerializer serializer)
            {
                if (value.HasValue)
                {
                    // Seconds and smaller parts are not written.
                    int[] array = new int[] { value.Value.Year, value.Value.Month, value.Value.Day, value.Value.Hour, value.Value.Minute };
                    serializer.Serialize(writer, array);
                }
                else
                    writer.WriteNull();
            }

            public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                DateTime? final = null;
                // A null token gives null. A non-null array must hold at least five items, read in
                // the order the writer uses.
                int[] array = serializer.Deserialize<int[]>(reader);

                if (array != null)
                    final = new DateTime(array[0], array[1], array[2], array[3], array[4], 0);

                return final;
            }

            #endregion Methods for Json Converter
        }

        #endregion JsonConverter

        #region Mezny TimeRange

        /// <summary>
        /// The range between two other ranges, from the end of the first to the start of the
        /// second.
        /// </summary>
        public class dch_mezera : TimeRange
        {
            #region Constructors

            public dch_mezera(ITimeRange prvni, ITimeRange druhy)
            {
                this.Smeny = new Tuple<ITimeRange, ITimeRange>(prvni, druhy);
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Setting the pair also sets this range, so the pair and the range cannot drift apart.
            /// </summary>
            public Tuple<ITimeRange, ITimeRange> Smeny { get { return tuple; } private set { tuple = value; Setup(tuple.Item1.End, tuple.Item2.Start); } }

            Tuple<ITimeRange, ITimeRange> tuple;

            #endregion Properties
        }

        #endregion Mezny TimeRange

        #region Footer

        /// <summary>
        /// Builds the legend and the per-day code lists. The day lists have the same length and
        /// order as Legenda, so index i means the same code in every day and in the legend, which
        /// Optimalizuj relies on.
        /// </summary>
        public class FooterData : PlanSmen
        {
            #region Constructors

            public FooterData(List<dch_kod> dchKody, DateTime? obdobi)
                : base()
            {
                List<dch_zaznam> zazn = new List<dch_zaznam>();

                List<dch_kod> dch_kody = dchKody;
                // Sorts the caller's list in place by poradi, since dch_kody is the same list
                // object.
                dch_kody.Sort((x, y) => x.poradi.CompareTo(y.poradi));
               
                foreach (var kod in dch_kody)
                {
                    // Only codes marked plan are used, and codes 1 and 3 are always left out; the
                    // loop below applies the same filter so the columns line up.
                    if (kod.plan && kod.kod != 1 && kod.kod != 3)
                    {
                        dch_zaznam nov_den;
                        nov_den = new dch_zaznam();
                        nov_den.kod = kod.kod;
                        nov_den.zp = "i";
                        nov_den.zk = kod.nazev;
                        nov_den.fc = kod.fore_color;
                        nov_den.bc = kod.back_color;
                        // Every record gets the same fixed day as its start; with no end, the "i"
                        // text of these records is empty.
                        nov_den.hod_od = new DateTime(1900, 1, 1);

                        zazn.Add(nov_den);
                    }
                }

                this.Legenda = zazn;

                dny_kody = new Hashtable();

                if (obdobi.HasValue)
                {
                    // With no period, dny_kody stays an empty table and only the legend is filled.
                    DateTime datum = obdobi.Value.PrvniDen();
                    while (datum <= obdobi.Value.PosledniDen())
                    {
                        List<dch_zaznam> pom_sm = new List<dch_zaznam>();
                        foreach (var kod in dch_kody)
                        {
                            if (kod.plan && kod.kod != 1 && kod.kod != 3)
                            {
                                dch_zaznam nov_den;
                                nov_den = new dch_zaznam();
                                nov_den.kod = kod.kod;
                                nov_den.zp = "i";
                                nov_den.zk = kod.zkratka;
                                nov_den.fc = kod.fore_color;
                                nov_den.bc = kod.back_color;
                                nov_den.hod_od = new DateTime(1900, 1, 1);

                                pom_sm.Add(nov_den);
                            }
                        }
                        // Keys are ToShortDateString output, so they follow the current culture's
                        // date format.
                        dny_kody[datum.ToShortDateString()] = pom_sm;
                        datum = datum.AddDays(1);
                    }
                }
            }

            #endregion Constructors

            #region Properties

            public List<dch_zaznam> Legenda { get; set; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Keeps a column index if a record at that index on any day has a hodt other than
            /// "&amp;nbsp;". It then cuts every day list and the legend down to those indexes,
            /// keeping their order. With no days, no index is kept and the legend is emptied. Null
            /// day entries are left out of the new table.
            /// </summary>
            public void Optimalizuj()
            {
                List<int> showIndexes = new List<int>();
                foreach (var item in this.dny_kody.Keys)
                {
                    var tmpLine = this.dny_kody[item];
                    if (tmpLine != null)
                    {
                        var tmpLineList = (List<dch_zaznam>)tmpLine;
                        if (tmpLineList.Count > 0)
                        {
                            for (int i = 0; i < tmpLineList.Count; i++)
                            {
                                if (tmpLineList[i].hodt != "&nbsp;")
                                    showIndexes.Add(i);
                            }
                        }
                    }
                }

                // Duplicates from many days are merged and the list is sorted, though Contains
                // below does not need the order.
                showIndexes = showIndexes.Distinct().OrderBy(x => x).ToList();

                Hashtable optimalised = new Hashtable();
                foreach (var item in this.dny_kody.Keys)
                {
                    var tmpLine = this.dny_kody[item];
                    if (tmpLine != null)
                    {
                        var tmpLineList = (List<dch_zaznam>)tmpLine;
                        List<dch_zaznam> optimalDen = new List<dch_zaznam>();
                        if (tmpLineList.Count > 0)
                        {
                            int i = 0;
                            // A counter runs alongside ForEach because positions, not records,
                            // select what is kept.
                            tmpLineList.ForEach(x =>
                            {
                                if (showIndexes.Contains(i))
                                    optimalDen.Add(x);
                                i++;
                            });
                        }
                        optimalised.Add(item, optimalDen);
                    }
                }
                this.dny_kody = optimalised;
                List<dch_zaznam> optimalLegenda = new List<dch_zaznam>();
                if (this.Legenda.Count > 0)
                {
                    int i = 0;
                    this.Legenda.ForEach(x =>
                    {
                        if (showIndexes.Contains(i))
                            optimalLegenda.Add(x);
                        i++;
                    });
                }
                this.Legenda = optimalLegenda;
            }

            #endregion Methods
        }

        /// <summary>
        /// Groups a list of planning records with two numeric fields and a list of integer arrays;
        /// the code shown here does not fill it.
        /// </summary>
        public class dch_zaznam_full
        {
            #region Properties

            public decimal os_cislo { get; set; }

            public Int16 cislo_pom { get; set; }

            public List<int[]> d_datumy { get; set; }

            public List<PlanovaniSmen.dch_zaznam> zaznam { get; set; }

            #endregion Properties
        }

        #endregion Footer
    }
}
