/*
 * Handles absence requests: it reads them and also validates and inserts new ones. On read,
 * PreGetData fixes the request type to "absence". The base class then loads the request list, and
 * GetData adds the requested detail columns and fills them row by row from
 * Pozadavekabsence.Retrieve. On insert, ItemCheck checks the personal number and RowCheck works
 * out the date range or date list. RowCheck may take the time interval from D4 attendance before
 * running the shared validation. InsertData then splits the minute totals, calls
 * Pozadavekabsence.Insert and appends the new IdPoz item to the input row. Updating existing
 * requests is switched off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Pozadavky;
using AlriDor.PriveNor.Pickslist;
using AlriDor.PriveNor.Options;
using AlriDor.Extensions;

namespace AlriDor.PriveNor.DataGroups
{
    public class PozadavkyNepritomnost : SeznamPozadavku
    {
        public PozadavkyNepritomnost(APIType aAPIType) : base(aAPIType) 
        {
            // Reads accept only these options. The request type filter is not in this list,
            // because PreGetData adds it to Options itself before each read.
            AllowedOptionsForGetData = new List<string>()
            {
                CalleRa.IdPozadavku,
                CalleRa.OsCisla,
                CalleRa.PozadavkyStavy,
                CalleRa.PozadavkyZadatel,
                CalleRa.PozadavkyRozsah,
                CalleRa.DatumOd,
                CalleRa.DatumDo,
                CalleRa.ObdobiOd,
                CalleRa.ObdobiDo,
                CalleRa.PozadavkyOsCisloZpr,
                CalleRa.PozadavkySysStavy,
            };

            // New requests can be inserted through this group, but existing ones cannot be
            // updated.
            CanBeInsert = true;
            CanBeUpdate = false;
        }

        /// <summary>
        /// Each getter builds a new list on every access, so a caller that changes the returned
        /// list does not change what later calls return. Rows are identified by id_poz alone.
        /// </summary>
        public override List<string> KeyColumns
		{
			get
			{
				return new List<string>
				{ 
                    "id_poz"
				};
			}
		}

        /// <summary>
        /// This group has no serial columns.
        /// </summary>
        public override List<string> SerialColumns
        {
            get
            {
                return new List<string>
                {
                };
            }
        }

        /// <summary>
        /// This group has no initial values, so AddingInitialValue has nothing to fill in.
        /// </summary>
        public override List<string> InitialValues
        {
            get
            {
                return new List<string>
                {
                };
            }
        }

        public override string ItemGroup
        {
            get { return "PozadavkyNepritomnost"; }
        }

        /// <summary>
        /// These columns identify the request and the employee, and are marked as not updatable.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>
                {
                    "id_poz",
                    "os_cislo",
                    "cislo_pom"
                };
            }
        }        

        /// <summary>
        /// Empty, because InitialValues lists no columns.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        /// <summary>
        /// Only the OsCislo item gets its own check, using a new Pracovnici picklist for each call.
        /// All other items pass through unchecked.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "OsCislo")
            {
                Pracovnici oCisloPickslist = new Pracovnici();
                oCisloPickslist.CheckValidity(aItem);
            }
        }

        /// <summary>
        /// Missing items fall back to these defaults: OsCislo 0, CisloPom -1, Kod 0, and null
        /// dates. Only the presence of DatumOd decides whether a range was given, so a row with
        /// DatumDo alone counts as having no range.
        /// </summary>
        protected override void RowCheck(InputData.DataRow aRow)
        {
            var oscislo = aRow.GetItemValue<decimal>("OsCislo", decimal.Zero, true);
            var cislo_pom = aRow.GetItemValue<short>("CisloPom", -1, true);
            var datumOd = aRow.GetItemValue<DateTime?>("DatumOd", null, true);
            var datumDo = aRow.GetItemValue<DateTime?>("DatumDo", null, true);
            var kodAbsence = aRow.GetItemValue<int>("Kod", 0, true);
            var datumy = aRow.GetItemValue<string>("Datumy", null, true);
            List<DateTime> datumyList = new();

            //Pokud neni zadan rozsah datumOd a datumDo a ani vycet datumu datumy, pak chyba
            if (string.IsNullOrEmpty(datumy) && !datumOd.HasValue)
            {
                throw new RowException(aRow.RowNumber, @"Musí být zadán rozsah 'DatumOd' a 'DatumDo', nebo výčet datumů 'Datumy'", ErrCode.DataException);
            }

            //Pokud jsou zadany rozsahy DatumOd a DatumDo i vycet "Datumy", pak chyba
            if (!string.IsNullOrEmpty(datumy) && datumOd.HasValue)
            {
                throw new RowException(aRow.RowNumber, @"Nelze zadat současně rozsah 'DatumOd' a 'DatumDo', a výčet datumů 'Datumy'. Je třeba zvolit pouze jednu z těchto možností.", ErrCode.DataException);
            }

            //pokud je zadan jeden den jako datumOd, pak dtDo bude stejne jako dtOd
            if (datumOd.HasValue)
            {
                if (!datumDo.HasValue)
                {
                    datumDo = datumOd;
                }

                datumyList = Dochazka.Intervaly.Od_do_ToList(datumOd.Value, datumDo);
            }

            // A date list is parsed and sorted, and its first and last entries become DatumOd and
            // DatumDo. For example, parsed days 12, 3 and 7 give the range 3 to 12, while the full
            // list is still passed on for validation.
            if (!string.IsNullOrEmpty(datumy))
            {
                datumyList = Pozadavekabsence.GetDatumy(datumy);
                datumyList.Sort();

                datumOd = datumyList[0];
                datumDo = datumyList[datumyList.Count - 1];
            }

            // Doba is a minute count and stays null when it is absent; 90 gives 1:30.
            TimeSpan? doba = null;
            var dobaShort = aRow.GetItemValue<short?>("Doba", null, true);
            if (dobaShort.HasValue)
            {
                doba = TimeSpan.FromMinutes(dobaShort.Value);
            }

            // Unlike Doba, MinOd and MinDo default to a zero TimeSpan rather than null. A value of
            // 480 gives 08:00.
            TimeSpan? hboda_min_od = new TimeSpan();
            var hboda_min_od_short = aRow.GetItemValue<short?>("MinOd", null, true);
            if (hboda_min_od_short.HasValue)
            {
                hboda_min_od = TimeSpan.FromMinutes(hboda_min_od_short.Value);
            }

            TimeSpan? hboda_min_do = new TimeSpan();
            var hboda_min_do_short = aRow.GetItemValue<short?>("MinDo", null, true);
            if (hboda_min_do_short.HasValue)
            {
                hboda_min_do = TimeSpan.FromMinutes(hboda_min_do_short.Value);
            }

            // When D4 is enabled and the code's mode is not "i", the employee's D4 data replaces
            // the MinOd and MinDo times with the interval derived from the absence code. D4 is
            // loaded for the first day of DatumOd's month. datumOd.Value is always set at this
            // point because of the checks above. Seconds are dropped from the derived times.
            if (Dochazka.ParametryDochazky.DochazkaD4 && Ciselniky.CisDchKody.GetZpusob(kodAbsence) != "i") //nejedna se o interval, ale o cely den, cas pak zjistime podle vlozeneho kodu absence
            {
                var d4 = new Dochazka.D4.DochazkaD4(oscislo, cislo_pom, datumOd.Value.PrvniDen());
                d4.LoadParametrsZam();
                d4.IntervalZadosti(kodAbsence, datumOd.Value, datumDo.Value, datumyList, "", out DateTime CasOd, out DateTime CasDo);
                hboda_min_od = new TimeSpan(CasOd.Hour, CasOd.Minute, 0);
                hboda_min_do = new TimeSpan(CasDo.Hour, CasDo.Minute, 0);
            }

            // The shared validation runs with action "I" and a flag saying whether a date list was
            // used. Any non-empty message rejects the row.
            var validationMessage = Pozadavekabsence.GetValidaceMessage("I", oscislo, cislo_pom, datumOd.Value, datumDo.Value, 0, datumyList, (!string.IsNullOrEmpty(datumy)), kodAbsence, doba, hboda_min_od, hboda_min_do, "", "");
            if (!string.IsNullOrEmpty(validationMessage))
            {
                throw new RowException(aRow.RowNumber, validationMessage, ErrCode.DataException);
            }
        }

        /// <summary>
        /// The filter is added on every read, so the base list returns only requests of type
        /// "absence".
        /// </summary>
        protected override void PreGetData()
        {
            //vzdy jen pozadavky s typem = "absence"
            Options.OptionItems.Add(new Options.OptionItem() { Name = "PozadavkyTypy", JsonValue = "absence" });
        }

        /// <summary>
        /// Extra columns are created only for items the caller asked to read. Doba is added only if
        /// the base table does not already have it.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dt = base.GetData();

            if (ReadItems.FindIndex(aa => aa.ItemName == "Agenda") is > -1) { dt.Columns.Add("Agenda", typeof(string)); }
            if (ReadItems.FindIndex(aa => aa.ItemName == "Verze") is > -1) { dt.Columns.Add("Verze", typeof(int)); }
            if (ReadItems.FindIndex(aa => aa.ItemName == "Duvod") is > -1) { dt.Columns.Add("Duvod", typeof(string)); }
            if (ReadItems.FindIndex(aa => aa.ItemName == "Datum") is > -1) { dt.Columns.Add("Datum", typeof(DateTime)); }
            if (ReadItems.FindIndex(aa => aa.ItemName == "Datumy") is > -1) { dt.Columns.Add("Datumy", typeof(string)); }
            if (ReadItems.FindIndex(aa => aa.ItemName == "Faze") is > -1) { dt.Columns.Add("Faze", typeof(int)); }
            if (ReadItems.FindIndex(aa => aa.ItemName == "MinOd") is > -1) { dt.Columns.Add("MinOd", typeof(int)); }
            if (ReadItems.FindIndex(aa => aa.ItemName == "MinDo") is > -1) { dt.Columns.Add("MinDo", typeof(int)); }
            if (dt.Columns.Contains("Doba") is false)
                if (ReadItems.FindIndex(aa => aa.ItemName == "Doba") is > -1) { dt.Columns.Add("Doba", typeof(int)); }

            //pokud relevantni "SELECT" sloupce neni definovan uzivatelem jsou vsechny "SELECT" sloupce smazany, protoze nemusi mit smysl data zbytecne proovat
            if (!ReadItems.Exists(x => x.ItemName == "Agenda") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Agenda"))
                if (!ReadItems.Exists(x => x.ItemName == "Verze") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Verze"))
                    if (!ReadItems.Exists(x => x.ItemName == "Duvod") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Duvod"))
                        if (!ReadItems.Exists(x => x.ItemName == "Datum") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Datum"))
                            if (!ReadItems.Exists(x => x.ItemName == "Datumy") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Datumy"))
                                if (!ReadItems.Exists(x => x.ItemName == "Faze") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Faze"))
                                    if (!ReadItems.Exists(x => x.ItemName == "MinOd") && !SearchCondition.ItemList.Exists(x => x.ItemName == "MinOd"))
                                        if (!ReadItems.Exists(x => x.ItemName == "MinDo") && !SearchCondition.ItemList.Exists(x => x.ItemName == "MinDo"))
                                            if (!ReadItems.Exists(x => x.ItemName == "Doba") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Doba"))
                                                return dt;

            // The loop makes one Retrieve call per row, so N list rows mean N detail lookups.
            // IdPoz must convert to int. Only the first detail row is used.
            Pozadavekabsence pozadavekabsence = new Pozadavekabsence();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                int id_poz = System.Convert.ToInt32(dr["IdPoz"]);
                DataTable dtSub = pozadavekabsence.Retrieve(id_poz);

                if (dtSub.Rows.Count > 0) //radek muze byt klidne smazan a pokud je zadano pro View select jen Id komponent, tak tento zaznam v detailu neexistuje i kdyz je v historii
                {
                    DataRow drSub = dtSub.Rows[0];
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Agenda") is > -1) { dr["Agenda"] = drSub["agenda"]; }
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Verze") is > -1) { dr["Verze"] = drSub["verze"]; }
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Duvod") is > -1) { dr["Duvod"] = drSub["poznamka"]; }
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Datum") is > -1) { dr["Datum"] = drSub["datum"]; }
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Datumy") is > -1) { dr["Datumy"] = drSub["datumy"]; }
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Faze") is > -1) { dr["Faze"] = drSub["faze"]; }
                    // Minute values are copied only when the detail holds a value. Otherwise the
                    // cell stays DBNull.
                    if (ReadItems.FindIndex(aa => aa.ItemName == "MinOd") is > -1 && drSub["suma_min_od"] != DBNull.Value) { dr["MinOd"] = drSub["suma_min_od"]; }
                    if (ReadItems.FindIndex(aa => aa.ItemName == "MinDo") is > -1 && drSub["suma_min_do"] != DBNull.Value) { dr["MinDo"] = drSub["suma_min_do"]; }
                    if (ReadItems.FindIndex(aa => aa.ItemName == "Doba") is > -1 && drSub["suma_min_doba"] != DBNull.Value) { dr["Doba"] = drSub["suma_min_doba"]; }
                }
            }

            return dt;
        }

        /// <summary>
        /// DatumOd defaults to DateTime.MinValue. DatumDo and VyriditDo both fall back to DatumOd
        /// when absent. Datumy defaults to an empty string, so the Length test is always safe, and
        /// any non-empty list sets the list flag passed to Insert.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            int result = 0;

            //settings
            var id_poz = -1;

            //form data    
            var oscislo = aRow.GetItemValue<decimal>("OsCislo", decimal.Zero, true);
            var cislo_pom = aRow.GetItemValue<short>("CisloPom", -1, true);
            int kod_absence = aRow.GetItemValue<int>("Kod", 0, true);
            DateTime datum_od = aRow.GetItemValue<DateTime>("DatumOd", DateTime.MinValue, true);
            DateTime? datum_do = aRow.GetItemValue<DateTime?>("DatumDo", null, true) ?? datum_od;
            int? hboda_min_od = aRow.GetItemValue<int?>("MinOd", null, true);
            int? hboda_od = null;
            int? min_od = null;
            int? hboda_min_do = aRow.GetItemValue<int?>("MinDo", null, true);
            int? hboda_do = null;
            int? min_do = null;
            int? doba_minut = aRow.GetItemValue<int?>("Doba", null, true);
            int? doba_hodin = null;
            int? doba_min = null;

            string datumy = aRow.GetItemValue<string>("Datumy", "", true);

            var Duvod = aRow.GetItemValue<string>("Duvod", null, true);

            DateTime? VyriditDo = aRow.GetItemValue<DateTime?>("VyriditDo", null, true) ?? datum_od;

            bool datumOdDoBool = (datumy.Length > 0);

            // Each minute total is split with HodMinFromCelkMin only when the item is present.
            // Otherwise both of its parts stay null when passed to Insert.
            if (hboda_min_od is not null)
            {
                Pozadavekabsence.HodMinFromCelkMin((int)hboda_min_od, out int mohboda_od, out int mohmin_od);
                hboda_od = mohmin_od;
                min_od = mohboda_od;

            }

            if (hboda_min_do is not null)
            {
                Pozadavekabsence.HodMinFromCelkMin((int)hboda_min_do, out int mohboda_do, out int mohmin_do);
                hboda_do = mohmin_do;
                min_do = mohboda_do;
            }

            if (doba_minut is not null)
            {
                Pozadavekabsence.HodMinFromCelkMin((int)doba_minut, out int moDoba_hodin, out int moDoba_min);
                doba_min = moDoba_hodin;
                doba_hodin = moDoba_min;

            }

            // id_poz starts at -1 and is passed by ref. Only a positive value after the call
            // counts as a successful insert.
            Pozadavekabsence.Insert(ref id_poz, oscislo, cislo_pom, kod_absence, doba_min, doba_hodin, min_od, hboda_od, min_do, hboda_do, datumOdDoBool, datum_od, datum_do, Duvod, VyriditDo, 0, datumy, null, null, null);

            if (id_poz > 0)
            {
                //prirazeni asociovaneho itemu 
                result = 1;
                // On success the method returns 1 and adds an IdPoz item, built by a CyviLor
                // DataParser, to the input row.
                DataParser dataParser = new DataParser(APIType.CyviLor, AreNotPseudoItems);
                Item idPoz = dataParser.GetItemByItemName(ItemGroup, "IdPoz", id_poz, aRow.RowNumber);
                aRow.Items.Add(idPoz);
            }

            return result;
        }
    }
}
