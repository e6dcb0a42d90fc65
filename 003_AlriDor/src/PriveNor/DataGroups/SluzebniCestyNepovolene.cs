/*
 * Handles service-trip requests: it checks incoming items, inserts new trips and reads existing
 * ones, and it does not allow updates. An insert first writes a header row to workfl_sluz_cesty
 * through SlcHlavicka.Insert. It then registers a workflow request through
 * Pozadavky.Pozadaveksluzc.Insert, passing the number the first call returned, which links the two
 * records. Reading reuses the request list from the base SeznamPozadavku with the extra option
 * PozadavkyTypy = sluzc. It then adds a column for each requested read item and fills it, row by
 * row, from the request record and the matching header row, so ReadItems decides both which
 * columns exist and which values are copied.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Sluzebky;

namespace AlriDor.PriveNor.DataGroups
{
    public class SluzebniCestyNepovolene : SeznamPozadavku
    {
        private APIType _APIType;

        /// <summary>
        /// The API type goes to the base constructor and is also kept in the field; the option list
        /// set next limits which filter options the shared GetData accepts for this group.
        /// </summary>
        public SluzebniCestyNepovolene(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;

            //Využívá GetData z SeznamPozadavku (týká se stejných dat)
            AllowedOptionsForGetData = new List<string>() { "IdPozadavku", "OsCisla", "PozadavkyStavy", "PozadavkyZadatel", "PozadavkyRozsah", "DatumOd",
                                                            "DatumDo", "ObdobiOd", "ObdobiDo", "PozadavkyOsCisloZpr", "PozadavkySysStavy" };

            // Inserts are enabled and updates are disabled, so InsertData is the only write path
            // this class supplies.
            CanBeInsert = true;
            CanBeUpdate = false;
        }

        /// <summary>
        /// Rows of this group are identified by ev_cislo, the request number that
        /// Pozadaveksluzc.Insert fills through its ref argument.
        /// </summary>
        public override List<string> KeyColumns
        {
            get { return new List<string>() { "ev_cislo" }; }
        }

        /// <summary>
        /// No serial columns and no initial values are declared, so every inserted value has to
        /// come from the input row or from the defaults written in InsertData.
        /// </summary>
        public override List<string> SerialColumns
        {
            get { return new List<string>(); }
        }

        public override List<string> InitialValues
        {
            get { return new List<string>(); }
        }

        public override string ItemGroup
        {
            get { return "SluzebniCestyNepovolene"; }
        }

        /// <summary>
        /// id_poz and os_cislo are listed as columns that an update must not change.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            get { return new List<string>() { "id_poz", "os_cislo" }; }
        }

        /// <summary>
        /// Runs for one item of an input row at a time, and only two kinds of item are checked
        /// here. The typ column must be one of the picklist values "t" or "z". The CasOd and CasDo
        /// items, matched by item name rather than by database column, must be times in HH:mm form.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.DbColumn == "typ")
            {
                Pickslist.SeznamHodnot cPicklist = new Pickslist.SeznamHodnot(new List<string>() { "t", "z" });
                cPicklist.CheckValidity(aItem);
            }

            if (aItem.ItemName == "CasOd" || aItem.ItemName == "CasDo")
            {
                // The pattern needs exactly two hour digits from 00 to 24 and two minute digits
                // from 00 to 59. For example, "08:15" and "24:59" pass, "9:30" fails because the
                // hour has one digit, and "25:00" fails the hour range. The value is trimmed
                // first, so " 08:15 " passes.
                string cKontrola = "^((0[0-9]|1[0-9]|2[0-4]):([0-5][0-9]))$";
                if (!Regex.Match(aItem.DbValue.GetString().Trim(), cKontrola).Success)
                {
                    // The failure is raised as an ItemException tied to the item, with
                    // ErrCode.DataException, and it is not caught here.
                    throw new ItemException(aItem, aItem.ItemName + " není ve správném formátu. Očekávaný formát je HH:mm", ErrCode.DataException);
                }
            }
        }

        /// <summary>
        /// Reads every trip field from the input row by its database column, then writes the trip
        /// in two steps, each wrapped in its own try block. Defaults apply only where a second
        /// argument is given: os_cislo falls back to 0, cas_od and cas_do to "00:00", and cil,
        /// cil_zeme and ucel to an empty string. The other fields are read without a default.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            int cCisSmer;
            decimal cOsCislo = aRow.GetItemValueByDbColumn<decimal>("os_cislo", 0);
            string cZdroj = aRow.GetItemValueByDbColumn<string>("zdroj");
            string cTabulka = "workfl_sluz_cesty";
            string cTyp = aRow.GetItemValueByDbColumn<string>("typ");
            // Only the date part of dat_od and dat_do is kept; the times of day travel separately
            // as the cas_od and cas_do strings.
            DateTime cDatOd = aRow.GetItemValueByDbColumn<DateTime>("dat_od").Date;
            DateTime cDatDo = aRow.GetItemValueByDbColumn<DateTime>("dat_do").Date;
            string cCasOd = aRow.GetItemValueByDbColumn<string>("cas_od", "00:00");
            string cCasDo = aRow.GetItemValueByDbColumn<string>("cas_do", "00:00");
            DateTime? cVyriditDo = aRow.GetItemValueByDbColumn<DateTime?>("vyridit_do");
            string cPocMisto = aRow.GetItemValueByDbColumn<string>("poc_misto");
            string cKonMisto = aRow.GetItemValueByDbColumn<string>("kon_misto");
            string cCil = aRow.GetItemValueByDbColumn<string>("cil", "");
            string cCilZeme = aRow.GetItemValueByDbColumn<string>("cil_zeme", "");
            string cUcel = aRow.GetItemValueByDbColumn<string>("ucel", "");
            string cSpolucestujici = aRow.GetItemValueByDbColumn<string>("spolucestujici");
            // Ten nullable companion numbers are read from spolu1 to spolu10, so index i holds
            // spolu(i+1); for example, cSpolecne[0] is spolu1 and cSpolecne[9] is spolu10.
            decimal?[] cSpolecne = new decimal?[10];
            for (int i = 0; i < 10; i++)
            {
                cSpolecne[i] = aRow.GetItemValueByDbColumn<decimal?>(String.Format("spolu{0}", i + 1));
            }
            string cDruhDopravy = aRow.GetItemValueByDbColumn<string>("druh_dopr");
            string cSPZ = aRow.GetItemValueByDbColumn<string>("spz");
            string cPohHh = aRow.GetItemValueByDbColumn<string>("pohonna_hmota");
            decimal? cPrumSpotreba = aRow.GetItemValueByDbColumn<decimal?>("prum_spotreba");
            decimal? cSpotrebaMesto = aRow.GetItemValueByDbColumn<decimal?>("spotreba_mesto");
            decimal? cSpotrebaMimo = aRow.GetItemValueByDbColumn<decimal?>("spotreba_mimo");
            string cPohHh2 = aRow.GetItemValueByDbColumn<string>("ph2");
            decimal? cPrumSpotreba2 = aRow.GetItemValueByDbColumn<decimal?>("spotr_komb2");
            decimal? cSpotrebaMesto2 = aRow.GetItemValueByDbColumn<decimal?>("spotr_mesto2");
            decimal? cSpotrebaMimo2 = aRow.GetItemValueByDbColumn<decimal?>("spotr_mimo2");
            string cCisloPoj = aRow.GetItemValueByDbColumn<string>("cislo_poj");
            DateTime? cSouhlDne = aRow.GetItemValueByDbColumn<DateTime?>("souhl_dne");
            DateTime? cPovolilDne = aRow.GetItemValueByDbColumn<DateTime?>("povolil_dne");
            decimal? cPovolilOsc = aRow.GetItemValueByDbColumn<decimal?>("povolil_osc");
            string cDuvod = aRow.GetItemValueByDbColumn<string>("duvod");
            short? cCisloPom = aRow.GetItemValueByDbColumn<short?>("cislo_pom");

            // Starts at 0 and is passed by ref to Pozadaveksluzc.Insert, which is where the
            // request number is set.
            int cEvCislo = 0;

            try
            {
                // Writes the header row and returns cCisSmer through the out parameter; the
                // request insert needs that value to point at this row. The first argument is
                // null, and the arguments after cPovolilOsc are passed as default, except the last
                // one, which is cislo_pom.
                SlcHlavicka.Insert(cTabulka, out cCisSmer,
                    null,
                    cOsCislo,
                    cZdroj,
                    cTyp,
                    cPocMisto,
                    cDatOd,
                    cCasOd,
                    cKonMisto,
                    cDatDo,
                    cCasDo,
                    cCil,
                    cCilZeme,
                    cUcel,
                    cSpolucestujici,
                    cSpolecne[0],
                    cSpolecne[1],
                    cSpolecne[2],
                    cSpolecne[3],
                    cSpolecne[4],
                    cSpolecne[5],
                    cSpolecne[6],
                    cSpolecne[7],
                    cSpolecne[8],
                    cSpolecne[9],
                    cDruhDopravy,
                    cSPZ,
                    cPohHh,
                    cPrumSpotreba,
                    cSpotrebaMesto,
                    cSpotrebaMimo,
                    cPohHh2,
                    cPrumSpotreba2,
                    cSpotrebaMesto2,
                    cSpotrebaMimo2,
                    cCisloPoj,
                    cSouhlDne,
                    cPovolilDne,
                    cPovolilOsc,
                    default,
                    default, default, default, default, default,
                    cCisloPom);
            }
            catch (Exception cE)
            {
                // Any failure of the header insert is rethrown as a plain Exception that names the
                // table and keeps the original error as the inner exception.
                throw new Exception("Při zápisu služební cesty do tabulky " + cTabulka + "  došlo k chybě", cE);
            }

            try
            {
                // Runs only after the header insert has returned, because it needs cCisSmer. A
                // missing vyridit_do is sent as DateTime.MinValue, and the amount argument is
                // always decimal.Zero.
                Pozadavky.Pozadaveksluzc.Insert(ref cEvCislo, cOsCislo, cDatOd, cDatDo, cCil, cUcel, cDruhDopravy, cTabulka,
                    cCisSmer, cVyriditDo ?? DateTime.MinValue, decimal.Zero, "", cDuvod);    //Naplnit zato prázdným textem
            }
            catch (Exception cE)
            {
                throw new Exception("Při zápisu služební cesty do tabulek workflow došlo k chybě", cE);
            }
            

            // Returns 1 once both inserts have completed; a failure in either step leaves the
            // method through an exception instead.
            return 1;
        }

        /// <summary>
        /// Adds the option PozadavkyTypy with the JSON value "sluzc" to Options.OptionItems before
        /// the data is read.
        /// </summary>
        protected override void PreGetData()
        {
            Options.OptionItems.Add(new Options.OptionItem() { Name = "PozadavkyTypy", JsonValue = "sluzc" });
        }

        /// <summary>
        /// Works in two passes. First it adds a column to the base result for each read item the
        /// caller asked for. Then it walks the rows, loads each row's request and the linked trip
        /// header, and copies the requested values into those columns. Rows whose request points to
        /// another table are removed from the result.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable cData = base.GetData();

            //Vzhledem k tomu, že tato serverová část odchazí až po získání dat, je třeba toto jednoduzí možné řešení
            if (ReadItems.FindIndex(aa => aa.DbColumn == "agenda") > -1)
            {
                // For agenda, verze, duvod, datum, faze, dat_od and dat_do, a column is added only
                // when the base table does not already have one with that name.
                if (!cData.Columns.Contains("Agenda"))
                {
                    cData.Columns.Add("Agenda", typeof(string));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "verze") > -1)
            {
                if (!cData.Columns.Contains("Verze"))
                {
                    cData.Columns.Add("Verze", typeof(int));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "duvod") > -1)
            {
                if (!cData.Columns.Contains("Duvod"))
                {
                    cData.Columns.Add("Duvod", typeof(string));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "datum") > -1)
            {
                if (!cData.Columns.Contains("Datum"))
                {
                    cData.Columns.Add("Datum", typeof(DateTime));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "faze") > -1)
            {
                if (!cData.Columns.Contains("Faze"))
                {
                    cData.Columns.Add("Faze", typeof(int));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "dat_od") > -1)
            {
                if (!cData.Columns.Contains("DatOd"))
                {
                    cData.Columns.Add("DatOd", typeof(DateTime));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "dat_do") > -1)
            {
                if (!cData.Columns.Contains("DatDo"))
                {
                    cData.Columns.Add("DatDo", typeof(DateTime));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "typ") > -1)
            {
                // Any Typ column from the base is dropped and added again as a string column, so
                // the value filled in later always has this type, whatever the base column held.
                if (cData.Columns.Contains("Typ"))
                {
                    cData.Columns.Remove("Typ");
                }

                cData.Columns.Add("Typ", typeof(string));
            }

            // From here on, columns are added without a Contains check, so the base table must not
            // already have them: DataColumnCollection.Add throws DuplicateNameException when the
            // name is already taken.
            if (ReadItems.FindIndex(aa => aa.DbColumn == "ucel") > -1)
            {
                cData.Columns.Add("Ucel", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "cil") > -1)
            {
                cData.Columns.Add("Cil", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "cil_zeme") > -1)
            {
                cData.Columns.Add("CilZeme", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "druh_dopr") > -1)
            {
                cData.Columns.Add("DruhDopr", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "tabulka") > -1)
            {
                cData.Columns.Add("Tabulka", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "ev_cislo") > -1)
            {
                cData.Columns.Add("EvCislo", typeof(int));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "cislo") > -1)
            {
                cData.Columns.Add("Cislo", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "poc_misto") > -1)
            {
                cData.Columns.Add("PocMisto", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "cas_od") > -1)
            {
                cData.Columns.Add("CasOd", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "kon_misto") > -1)
            {
                cData.Columns.Add("KonMisto", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "cas_do") > -1)
            {
                cData.Columns.Add("CasDo", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "spolucestujici") > -1)
            {
                cData.Columns.Add("Spolucestujici", typeof(string));
            }

            // Adds Spolu1 to Spolu10 as decimal columns, and only for those spoluN columns that
            // were requested.
            for (int i = 1; i <= 10; i++)
            {
                if (ReadItems.FindIndex(aa => aa.DbColumn == String.Format("spolu{0}", i)) > -1)
                {
                    cData.Columns.Add(String.Format("Spolu{0}", i), typeof(decimal));
                }
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "spz") > -1)
            {
                cData.Columns.Add("Spz", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "pohonna_hmota") > -1)
            {
                cData.Columns.Add("PohonnaHmota", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "prum_spotreba") > -1)
            {
                cData.Columns.Add("PrumSpotreba", typeof(decimal));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "spotreba_mesto") > -1)
            {
                cData.Columns.Add("SpotrebaMesto", typeof(decimal));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "spotreba_mimo") > -1)
            {
                cData.Columns.Add("SpotrebaMimo", typeof(decimal));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "cislo_poj") > -1)
            {
                cData.Columns.Add("CisloPoj", typeof(string));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "souhl_dne") > -1)
            {
                cData.Columns.Add("SouhlDne", typeof(DateTime));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "povolil_dne") > -1)
            {
                cData.Columns.Add("PovolilDne", typeof(DateTime));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "povolil_osc") > -1)
            {
                cData.Columns.Add("PovolilOsc", typeof(decimal));
            }

            if (ReadItems.FindIndex(aa => aa.DbColumn == "voz_nazev") > -1)
            {
                cData.Columns.Add("VozNazev", typeof(string));
            }

            // The loop uses an index rather than foreach because rows are deleted while it runs.
            for (int i = 0; i < cData.Rows.Count; i++)
            {
                DataRow cRow = cData.Rows[i];
                // The request is looked up by the row's IdPoz. When no request row is found, the
                // row stays in the result and every column added above stays DBNull.
                DataTable cTabPozadavky = Pozadavky.Pozadaveksluzc.Retrieve(Convert.ToInt32(cRow["IdPoz"]));

                if (cTabPozadavky.Rows.Count > 0)
                {
                    DataRow cRowPozadavky = cTabPozadavky.Rows[0];
                    string cTabulka = cRowPozadavky["tabulka"].SafeString();

                    // Only requests stored in workfl_sluz_cesty belong to this group, so any other
                    // row is deleted. i is stepped back so that the loop's increment lands on the
                    // same index again. This relies on Delete taking the row out of Rows and
                    // shifting later rows down: with rows A, B and C, deleting B at i=1 sets i to
                    // 0, the increment makes it 1, and C is checked next.
                    if (cTabulka != "workfl_sluz_cesty")
                    {
                        cData.Rows[i].Delete();
                        i--;
                        continue;
                    }

                    // The request's ev_cislo is the key used to find the trip header in the table
                    // the request names.
                    int cEvCislo = Convert.ToInt32(cRowPozadavky["ev_cislo"]);

                    DataTableSlcHlavicka cTabSmernice = SlcHlavicka.Select(cTabulka, cEvCislo);

                    if (ReadItems.FindIndex(aa => aa.DbColumn == "agenda") > -1)
                    {
                        cRow["Agenda"] = cRowPozadavky["agenda"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "verze") > -1)
                    {
                        cRow["Verze"] = cRowPozadavky["verze"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "datum") > -1)
                    {
                        cRow["Datum"] = cRowPozadavky["datum"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "faze") > -1)
                    {
                        cRow["Faze"] = cRowPozadavky["faze"];
                    }
                    // Typ is filled from the request first; if a header row is found further down,
                    // the header's typ replaces it.
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "typ") > -1)
                    {
                        cRow["Typ"] = cRowPozadavky["typ"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "dat_od") > -1)
                    {
                        cRow["DatOd"] = cRowPozadavky["datum_od"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "dat_do") > -1)
                    {
                        cRow["DatDo"] = cRowPozadavky["datum_do"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "ucel") > -1)
                    {
                        cRow["Ucel"] = cRowPozadavky["Ucel"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "cil") > -1)
                    {
                        cRow["Cil"] = cRowPozadavky["cil"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "druh_dopr") > -1)
                    {
                        cRow["DruhDopr"] = cRowPozadavky["druh_dopr"];
                    }
                    // No VyriditDo column is added in the first pass, so this assignment needs
                    // that column to already be in the base result.
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "vyridit_do") > -1)
                    {
                        cRow["VyriditDo"] = cRowPozadavky["vyridit_do"];
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "tabulka") > -1)
                    {
                        cRow["Tabulka"] = cTabulka;
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "ev_cislo") > -1)
                    {
                        cRow["EvCislo"] = cEvCislo;
                    }
                    if (ReadItems.FindIndex(aa => aa.DbColumn == "cislo") > -1)
                    {
                        cRow["Cislo"] = cRowPozadavky["cislo"];
                    }

                    // Trip details come only from the first header row found. If there is none,
                    // the header-based columns stay DBNull and only the values from the request
                    // are filled.
                    if (cTabSmernice.Rows.Count > 0)
                    {
                        DataRow cRowSmernice = cTabSmernice.Rows[0];

                        if (ReadItems.FindIndex(aa => aa.DbColumn == "typ") > -1)
                        {
                            cRow["Typ"] = cRowSmernice["typ"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "poc_misto") > -1)
                        {
                            cRow["PocMisto"] = cRowSmernice["poc_misto"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "cas_od") > -1)
                        {
                            cRow["CasOd"] = cRowSmernice["cas_od"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "kon_misto") > -1)
                        {
                            cRow["KonMisto"] = cRowSmernice["kon_misto"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "voz_nazev") > -1)
                        {
                            cRow["VozNazev"] = cRowSmernice["voz_nazev"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "cil_zeme") > -1)
                        {
                            string cZeme = cRowSmernice["cil_zeme"].GetString();
                            // An empty or missing target country is shown as the value that
                            // SlcCisZemi.TUZEMSKO() returns.
                            if (String.IsNullOrEmpty(cZeme))
                            {
                                cZeme = SlcCisZemi.TUZEMSKO();
                            }

                            cRow["CilZeme"] = cZeme;
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "cas_do") > -1)
                        {
                            cRow["CasDo"] = cRowSmernice["cas_do"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "spolucestujici") > -1)
                        {
                            string cSpolucestujici = cRowSmernice["spolucestujici"].SafeString();
                            // An empty list of fellow travellers is not written, which leaves the
                            // cell as DBNull.
                            if (!String.IsNullOrEmpty(cSpolucestujici))
                            {
                                cRow["Spolucestujici"] = cSpolucestujici;
                            }

                        }
                        for (int j = 1; j <= 10; j++)
                        {
                            if (ReadItems.FindIndex(aa => aa.DbColumn == String.Format("spolu{0}", j)) > -1)
                            {
                                cRow[String.Format("Spolu{0}", j)] = cRowSmernice[String.Format("spolu{0}", j)];
                            }
                        }

                        if (ReadItems.FindIndex(aa => aa.DbColumn == "spz") > -1)
                        {
                            cRow["Spz"] = cRowSmernice["spz"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "pohonna_hmota") > -1)
                        {
                            cRow["PohonnaHmota"] = cRowSmernice["pohonna_hmota"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "prum_spotreba") > -1)
                        {
                            cRow["PrumSpotreba"] = cRowSmernice["prum_spotreba"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "spotreba_mesto") > -1)
                        {
                            cRow["SpotrebaMesto"] = cRowSmernice["spotreba_mesto"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "spotreba_mimo") > -1)
                        {
                            cRow["SpotrebaMimo"] = cRowSmernice["spotreba_mimo"];
                        }
                        // The PrumSpotreba2, SpotrebaMesto2 and SpotrebaMimo2 columns are not
                        // added in the first pass, so these three assignments need the base result
                        // to provide them.
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "spotr_komb2") > -1)
                        {
                            cRow["PrumSpotreba2"] = cRowSmernice["spotr_komb2"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "spotr_mesto2") > -1)
                        {
                            cRow["SpotrebaMesto2"] = cRowSmernice["spotr_mesto2"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "spotr_mimo2") > -1)
                        {
                            cRow["SpotrebaMimo2"] = cRowSmernice["spotr_mimo2"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "cislo_poj") > -1)
                        {
                            cRow["CisloPoj"] = cRowSmernice["cislo_poj"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "souhl_dne") > -1)
                        {
                            cRow["SouhlDne"] = cRowSmernice["souhl_dne"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "povolil_dne") > -1)
                        {
                            cRow["PovolilDne"] = cRowSmernice["povolil_dne"];
                        }
                        if (ReadItems.FindIndex(aa => aa.DbColumn == "povolil_osc") > -1)
                        {
                            cRow["PovolilOsc"] = cRowSmernice["povolil_osc"];
                        }
                    }
                }
            }

            // The returned table holds the base rows minus any deleted ones, with the requested
            // extra columns filled wherever a request, and where needed a header, was found.
            return cData;
        }
    }
}
