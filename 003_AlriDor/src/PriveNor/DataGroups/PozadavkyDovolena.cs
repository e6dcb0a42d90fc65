/*
 * Exposes vacation requests as a data group built on the generic request list. Reading goes
 * through the base listing, filtered by a request type option, and then, only on request, adds
 * detail and balance columns to each row. Writing allows inserts only. PreGetData places the type
 * option, and GetData adds just the extra columns the caller reads and fills them with one detail
 * lookup per request id. ItemCheck and RowCheck validate the half-day flag and the date range and
 * call the shared validation routine, while InsertData stores the request and appends the new
 * IdPoz to the input row.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;
using AlriDor.Personal;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.DataGroups
{
    public class PozadavkyDovolena : SeznamPozadavku
    {
        public PozadavkyDovolena(APIType aAPIType) : base(aAPIType)
        {
            // Option names accepted when reading. The request type is not among them; PreGetData
            // sets it instead.
            AllowedOptionsForGetData = new List<string> {
                "IdPozadavku",
                "OsCisla",
                "PozadavkyStavy",
                "PozadavkyZadatel",
                "PozadavkyRozsah",
                "DatumOd",
                "DatumDo",
                "ObdobiOd",
                "ObdobiDo",
                "PozadavkyOsCisloZpr",
                "PozadavkySysStavy",
            };

            // New requests can be inserted through this group, but existing ones cannot be
            // updated.
            CanBeInsert = true;
            CanBeUpdate = false;
        }

        /// <summary>
        /// Rows are identified by the request id IdPoz, which InsertData fills from the id the
        /// insert routine returns; no column is serial here.
        /// </summary>
        public override List<string> KeyColumns => new List<string> { "IdPoz" };
        public override List<string> SerialColumns => new List<string>();
        public override List<string> InitialValues => new List<string>();
        public override string ItemGroup => "PozadavkyDovolena";

        /// <summary>
        /// id_poz, os_cislo and cislo_pom are listed as columns that must not change on update.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>
                {
                    "id_poz",
                    "os_cislo",
                    "cislo_pom",
                };
            }
        }

        /// <summary>
        /// Adds no initial values, consistent with the empty InitialValues list.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            // Only the half-day flag is checked here, and its value must be "a" or "d" from the
            // value list; every other item passes this method unchecked.
            if (aItem.DbColumn == "PulDen")
            {
                var seznamHodnot = new Pickslist.SeznamHodnot(new List<string> { "a", "d" });
                seznamHodnot.CheckValidity(aItem);
            }
        }

        /// <summary>
        /// Appends an option named PozadavkyTypy with the JSON value "dovol" to the shared options
        /// before data is read. Each call appends another item without checking for one already
        /// present.
        /// </summary>
        protected override void PreGetData()
        {
            // Předáme jen typ
            Options.OptionItems.Add(new OptionItem()
            {
                Name = "PozadavkyTypy",
                JsonValue = "dovol"
            });
        }

        /// <summary>
        /// Takes the base request list and, only when extra detail or balance items are requested,
        /// adds columns and fills them row by row from Pozadavekdovol.Retrieve. The
        /// aIgnoreSQLSearchCondition argument is not used, because the base call always passes
        /// false.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // Načíst seznam požadavků
            DataTable _vystup = base.GetData(false);

            #region Výpočty dovolené
            // pro každý záznam získat více informací
            // nejprve přidat sloupečky do tabulky v případě potřeby

            // přidávat sloupečky jen pokud jsou součástí požadavku
            #region Přidání sloupečků pokud jsou součástí požadavku
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "agenda"; }) > -1)
            {
                // Each extra column is added only when an item with the matching database column
                // is read, so rows never carry columns the caller did not ask for. The fill loop
                // below repeats the same tests before writing into them.
                _vystup.Columns.Add("Agenda", typeof(string));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "verze"; }) > -1)
            {
                _vystup.Columns.Add("Verze", typeof(int));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "duvod"; }) > -1)
            {
                _vystup.Columns.Add("Duvod", typeof(string));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "datum"; }) > -1)
            {
                _vystup.Columns.Add("Datum", typeof(DateTime));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "faze"; }) > -1)
            {
                _vystup.Columns.Add("Faze", typeof(int));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "dov_obdobi"; }) > -1)
            {
                _vystup.Columns.Add("DovObdobi", typeof(DateTime));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "dov_zustatek_hodiny"; }) > -1)
            {
                _vystup.Columns.Add("DovZustatekHodiny", typeof(decimal));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "dov_zustatek_dny"; }) > -1)
            {
                _vystup.Columns.Add("DovZustatekDny", typeof(decimal));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zazadano_hodin"; }) > -1)
            {
                _vystup.Columns.Add("ZazadanoHodin", typeof(decimal));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zazadano_dnu"; }) > -1)
            {
                _vystup.Columns.Add("ZazadanoDnu", typeof(decimal));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zustatek_celkovy_hodiny"; }) > -1)
            {
                _vystup.Columns.Add("ZustatekCelkovyHodiny", typeof(decimal));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zustatek_celkovy_dny"; }) > -1)
            {
                _vystup.Columns.Add("ZustatekCelkovyDny", typeof(decimal));
            }
            if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zbytek_hodin"; }) > -1)
            {
                _vystup.Columns.Add("ZbytekHodin", typeof(decimal));
            }
            #endregion

            // True when none of the balance and requested-amount items appears among the read
            // items or in the search condition. For example, reading ZbytekHodin alone makes it
            // false.
            bool vratZustatkyPrev = !(ReadItems.Exists(x => x.ItemName == "DovZustatekHodiny") || SearchCondition.ItemList.Exists(x => x.ItemName == "DovZustatekHodiny") ||
                                 ReadItems.Exists(x => x.ItemName == "DovZustatekDny") || SearchCondition.ItemList.Exists(x => x.ItemName == "DovZustatekDny") ||
                                 ReadItems.Exists(x => x.ItemName == "ZazadanoHodin") || SearchCondition.ItemList.Exists(x => x.ItemName == "ZazadanoHodin") ||
                                 ReadItems.Exists(x => x.ItemName == "ZazadanoDnu") || SearchCondition.ItemList.Exists(x => x.ItemName == "ZazadanoDnu") ||
                                 ReadItems.Exists(x => x.ItemName == "ZustatekCelkovyHodiny") || SearchCondition.ItemList.Exists(x => x.ItemName == "ZustatekCelkovyHodiny") ||
                                 ReadItems.Exists(x => x.ItemName == "ZustatekCelkovyDny") || SearchCondition.ItemList.Exists(x => x.ItemName == "ZustatekCelkovyDny") ||
                                 ReadItems.Exists(x => x.ItemName == "ZbytekHodin") || SearchCondition.ItemList.Exists(x => x.ItemName == "ZbytekHodin")
                                 );
            bool podminkaZustatkyZazadano = vratZustatkyPrev;

            // Same test for the detail items Agenda, Verze, Duvod, Datum, Faze and DovObdobi: true
            // only when none of them is read or searched.
            bool newCols = !(ReadItems.Exists(x => x.ItemName == "Agenda") || SearchCondition.ItemList.Exists(x => x.ItemName == "Agenda") ||
                      ReadItems.Exists(x => x.ItemName == "Verze") || SearchCondition.ItemList.Exists(x => x.ItemName == "Verze") ||
                      ReadItems.Exists(x => x.ItemName == "Duvod") || SearchCondition.ItemList.Exists(x => x.ItemName == "Duvod") ||
                      ReadItems.Exists(x => x.ItemName == "Datum") || SearchCondition.ItemList.Exists(x => x.ItemName == "Datum") ||
                      ReadItems.Exists(x => x.ItemName == "Faze") || SearchCondition.ItemList.Exists(x => x.ItemName == "Faze") ||
                      ReadItems.Exists(x => x.ItemName == "DovObdobi") || SearchCondition.ItemList.Exists(x => x.ItemName == "DovObdobi")
                      );
            bool podminkaZ = newCols;

            // pokud nemáme zažádáno a ostatní sloupečky pro čtení a není ani požadavek na dohledání zůstatků, tak se zbytek programu neprovádí
            if (podminkaZ && podminkaZustatkyZazadano)
            {
                // With neither group requested there is nothing to add, so the base table is
                // returned without any per-row lookups.
                return _vystup;
            }
            // cyklus přes všechny řádky
            AlriDor.Pozadavky.Pozadavekdovol _PozDov = new AlriDor.Pozadavky.Pozadavekdovol();
            // The detail reader receives true here exactly when no balance or requested-amount
            // item was asked for, which tells it whether balances are needed.
            _PozDov.NenacitatZustatky = vratZustatkyPrev;


            // Makes one Retrieve call per result row, so the cost grows with the number of
            // requests returned.
            for (var row = 0; row < _vystup.Rows.Count; row++)
            {
                // načteme si id_poz
                System.Data.DataRow _row = _vystup.Rows[row];
                // IdPoz must hold a value in every base row, because Convert.ToInt32 throws on
                // DBNull.
                int idpoz = Convert.ToInt32(_row["IdPoz"]);

                DataTable _zadatelHrua = _PozDov.Retrieve(idpoz);

                // Only the first detail row is used. If Retrieve returns no rows, the added
                // columns of this request stay DBNull.
                if (_zadatelHrua.Rows.Count > 0)
                {
                    System.Data.DataRow _zadatelRowa = _zadatelHrua.Rows[0];

                    // Agenda
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "agenda"; }) > -1)
                    {
                        _row["Agenda"] = _zadatelRowa["agenda"];
                    }
                    // Verze
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "verze"; }) > -1)
                    {
                        _row["Verze"] = _zadatelRowa["verze"];
                    }
                    // Duvod
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "duvod"; }) > -1)
                    {
                        // Duvod is filled from the detail column poznamka, not from a column named
                        // duvod.
                        _row["Duvod"] = _zadatelRowa["poznamka"];
                    }
                    // Datum
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "datum"; }) > -1)
                    {
                        _row["Datum"] = _zadatelRowa["datum"];
                    }
                    // Faze
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "faze"; }) > -1)
                    {
                        _row["Faze"] = _zadatelRowa["faze"];
                    }
                    // DovObdobi
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "dov_obdobi"; }) > -1)
                    {
                        _row["DovObdobi"] = _zadatelRowa["dov_obdobi"];
                    }
                    // Zůstatek dovolené
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "dov_zustatek_hodiny"; }) > -1)
                    {
                        _row["DovZustatekHodiny"] = _zadatelRowa["dov_zustatek_hodiny"];
                    }
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "dov_zustatek_dny"; }) > -1)
                    {
                        _row["DovZustatekDny"] = _zadatelRowa["dov_zustatek_dny"];
                    }
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zazadano_hodin"; }) > -1)
                    {
                        _row["ZazadanoHodin"] = _zadatelRowa["zazadano_hodin"];
                    }
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zazadano_dnu"; }) > -1)
                    {
                        _row["ZazadanoDnu"] = _zadatelRowa["zazadano_dnu"];
                    }
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zustatek_celkovy_hodiny"; }) > -1)
                    {
                        _row["ZustatekCelkovyHodiny"] = _zadatelRowa["zustatek_celkovy_hodiny"];
                    }
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zustatek_celkovy_dny"; }) > -1)
                    {
                        _row["ZustatekCelkovyDny"] = _zadatelRowa["zustatek_celkovy_dny"];
                    }
                    if (ReadItems.FindIndex(delegate (Item aa) { return aa.DbColumn == "zbytek_hodin"; }) > -1)
                    {
                        _row["ZbytekHodin"] = _zadatelRowa["zbytek_hodin"];
                    }
                }
            }
            #endregion

            return _vystup;
        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
            // os_cislo and cislo_pom fall back to -1 when absent. The half-day test below treats
            // an end date of DateTime.MinValue as not given.
            var osCislo = aRow.GetItemValueByDbColumn("os_cislo", decimal.MinusOne);
            var cisloPom = aRow.GetItemValueByDbColumn<short>("cislo_pom", -1);
            var pulDen = aRow.GetItemValueByDbColumn<string>("pul_den");
            var datumOd = aRow.GetItemValueByDbColumn<DateTime>("datum_od");
            var datumDo = aRow.GetItemValueByDbColumn<DateTime>("datum_do");
            var zbytekHodin = aRow.GetItemValueByDbColumn<decimal?>("zbytek_hodin");

            // A half day must start and end on the same date. A pul_den value with datum_od on day
            // 3 and datum_do on day 4 fails, while an end date of DateTime.MinValue skips the
            // test.
            if (pulDen != null && datumDo != DateTime.MinValue && datumOd != datumDo)
            {
                // Při zadání půl dne dovolené nesmí být rozdílné hodnoty 'DatOd' a 'DatDo'.
                throw new RowException(aRow.RowNumber, $"Při zadání půl dne dovolené nesmí být rozdílné hodnoty 'DatOd' a 'DatDo'.", ErrCode.DataException);
            }

            // The shared validation gets whether this is an insert, the identifiers, the dates,
            // the half-day flag and zbytek_hodin, plus 0 and "n" as fixed arguments. Any non-empty
            // message rejects the row.
            var msg = AlriDor.Pozadavky.Pozadavekdovol.GetValidaceMessage(Operation == OperationType.Insert, osCislo, cisloPom, 0, datumOd, datumDo, pulDen, zbytekHodin, "n");
            if (!msg.IsNullOrEmpty())
            {
                throw new RowException(0, msg, ErrCode.DataException);
            }
        }

        /// <summary>
        /// Stores one new request and returns 1 on success, or 0 when the insert routine yields no
        /// positive id.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            var result = 0;
            var idPoz = -1;
            var osCislo = aRow.GetItemValueByDbColumn("os_cislo", decimal.Zero);
            var cisloPom = aRow.GetItemValueByDbColumn<short?>("cislo_pom");
            var pulDen = aRow.GetItemValue<string>("PulDen");
            // Only the date part of DatumOd is kept, so any time of day in the input is dropped.
            var datumOd = aRow.GetItemValue("DatumOd", default(DateTime)).Date;
            var datumDo = aRow.GetItemValue<DateTime?>("DatumDo");
            // Without DatumDo the request covers the single day DatumOd.
            if (!datumDo.HasValue)
                datumDo = datumOd;
            else
                datumOd = datumOd.Date;
            var duvod = aRow.GetItemValueByDbColumn<string>("duvod");
            var vyridit = aRow.GetItemValueByDbColumn<DateTime?>("vyridit_do");
            // The deadline defaults to the start date when vyridit_do is not supplied.
            if (!vyridit.HasValue)
                vyridit = datumOd;

            // idPoz starts at -1 and is set by Insert through ref. The arguments after vyridit are
            // passed as zero and null.
            AlriDor.Pozadavky.Pozadavekdovol.Insert(ref idPoz, osCislo, cisloPom, pulDen, null, datumOd, datumDo, duvod, vyridit, decimal.Zero, null, null);
            // A positive id means the insert produced a request. It is reported back as an IdPoz
            // item on the input row, built by a parser that uses the CyviLor API type rather than
            // this instance's type.
            if (idPoz > 0)
            {
                result = 1;

                DataParser parser = new DataParser(APIType.CyviLor, AreNotPseudoItems);
                Item _item = parser.GetItemByItemName(ItemGroup, "IdPoz", idPoz, aRow.RowNumber);
                aRow.Items.Add(_item);
            }
            return result;
        }
    }

}
