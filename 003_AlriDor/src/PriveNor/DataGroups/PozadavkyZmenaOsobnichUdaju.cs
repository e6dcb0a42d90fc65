/*
 * Lists and creates change requests whose detail record holds old and new values of many personal
 * fields, built on the shared request list. Before a read, PreGetData adds a request-type option.
 * GetData then takes the base request table and adds columns for the requested detail items, for
 * every old/new field pair and for four Prazdny flags. It fills each row from the detail record
 * fetched by its IdPoz. InsertData collects the submitted fields, stores them through
 * Pozadavekzmosudaju.Insert and, when a positive id comes back, appends it to the input row as an
 * IdPoz item.
 */
using AlriDor.PriveNor.Options;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace AlriDor.PriveNor.DataGroups
{
    class PozadavkyZmenaOsobnichUdaju : SeznamPozadavku
    {
        public PozadavkyZmenaOsobnichUdaju(APIType aAPIType) : base(aAPIType)
        {
            // Option names a caller may pass for reads; PozadavkyTypy is not in this list and is
            // instead added by PreGetData.
            AllowedOptionsForGetData = new List<string>
            {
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
                "PozadavkySysStavy"
            };

            // Rows can be created through InsertData but not updated.
            CanBeInsert = true;
            CanBeUpdate = false;
        }

        /// <summary>
        /// id_poz is the only key and is also listed as not updatable; its value comes back from
        /// Pozadavekzmosudaju.Insert, and SerialColumns is empty.
        /// </summary>
        public override List<string> KeyColumns { get { return new List<string> { "id_poz" }; } }

        public override List<string> SerialColumns { get { return new List<string> { }; } }

        public override List<string> InitialValues { get { return new List<string> {  }; } }

        public override string ItemGroup => "PozadavkyZmenaOsobnichUdaju";

        public override List<string> NoUpdateColumns { get { return new List<string> { "id_poz" }; } }

        /// <summary>
        /// No initial values are injected, matching the empty InitialValues list, and the two check
        /// hooks below make no item or row checks.
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
         
        }

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
          
        }

        protected override void RowCheck(InputData.DataRow aRow)
        {
           
        }

        /// <summary>
        /// Appends an option named PozadavkyTypy with JSON value zmosudaju to this instance's
        /// option items, alongside any options the caller supplied.
        /// </summary>
        protected override void PreGetData()
        {
            this.Options.OptionItems.Add(new OptionItem()
            {
                Name = "PozadavkyTypy",
                JsonValue = "zmosudaju"
            });
        }

        /// <summary>
        /// Works in two passes: it first shapes the schema (optional detail columns, the fixed
        /// old/new pairs, four Prazdny flags), then makes one Retrieve call per base row to fill
        /// those columns.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // Each base row needs an IdPoz value convertible to int for the fill loop below.
            DataTable tabPoz = base.GetData();

            // Each of these optional columns exists only when the caller asked for that item, and
            // the fill loop tests the same condition before writing, so both tests must stay in
            // step or the write fails on a missing column.
            if(this.ReadItems.Exists(x => x.ItemName == "Agenda")) { tabPoz.Columns.Add("Agenda", typeof(string)); }
            if (this.ReadItems.Exists(x => x.ItemName == "Verze")) { tabPoz.Columns.Add("Verze", typeof(int)); }
            if (this.ReadItems.Exists(x => x.ItemName == "Duvod")) { tabPoz.Columns.Add("Duvod", typeof(string)); }
            if (this.ReadItems.Exists(x => x.ItemName == "Datum")) { tabPoz.Columns.Add("Datum", typeof(DateTime)); }
            if (this.ReadItems.Exists(x => x.ItemName == "Faze")) { tabPoz.Columns.Add("Faze", typeof(int)); }
            if (this.ReadItems.Exists(x => x.ItemName == "VyrizUzivatel")) { tabPoz.Columns.Add("VyrizUzivatel", typeof(string)); }

            // The tuple loop below adds Jmeno and Prijmeni again, and DataColumnCollection.Add
            // throws DuplicateNameException on a name already present, so the base columns are
            // dropped first when those items are requested.
            if (this.ReadItems.Exists(x => x.ItemName == "Jmeno")) { tabPoz.Columns.Remove("Jmeno"); }
            if (this.ReadItems.Exists(x => x.ItemName == "Prijmeni")) { tabPoz.Columns.Remove("Prijmeni"); }

            // Each tuple is (output column, column in the retrieved detail row, column type). Most
            // pairs map X to x and XNovy to x_new, but ZdravPojOd reads zdrav_poj_od_old while
            // ZdravPojOdNovy reads zdrav_poj_od, and MinZdravPoj has no new counterpart.
            var sloupecePO = new[] {("Jmeno", "jmeno", typeof(string)),
                                  ("JmenoNovy", "jmeno_new", typeof(string)),
                                  ("Prijmeni", "prijmeni", typeof(string)),
                                  ("PrijmeniNovy", "prijmeni_new", typeof(string)),
                                  ("Titul", "titul", typeof(string)),
                                  ("TitulNovy", "titul_new", typeof(string)),
                                  ("TitulZa", "titul_za", typeof(string)),
                                  ("TitulZaNovy", "titul_za_new", typeof(string)),
                                  ("RodneJmeno", "rodne_jmeno", typeof(string)),
                                  ("RodneJmenoNovy", "rodne_jmeno_new", typeof(string)),
                                  ("MistoNarozeni", "misto_narozeni", typeof(string)),
                                  ("MistoNarozeniNovy", "misto_narozeni_new", typeof(string)),
                                  ("RodinStav", "rodin_stav", typeof(string)),
                                  ("RodinStavNovy", "rodin_stav_new", typeof(string)),
                                  ("StPrisl", "st_prisl", typeof(string)),
                                  ("StPrislNovy", "st_prisl_new", typeof(string)),
                                  ("CisloOp", "cislo_op", typeof(string)),
                                  ("CisloOpNovy", "cislo_op_new", typeof(string)),
                                  ("CisloOpPlatnost", "cislo_op_platnost", typeof(DateTime)),
                                  ("CisloOpPlatnostNovy", "cislo_op_platnost_new", typeof(DateTime)),
                                  ("CisloPasu", "cislo_pasu", typeof(string)),
                                  ("CisloPasuNovy", "cislo_pasu_new", typeof(string)),
                                  ("CisloPasuPlatnost", "cislo_pasu_platnost", typeof(DateTime)),
                                  ("CisloPasuPlatnostNovy", "cislo_pasu_platnost_new", typeof(DateTime)),
                                  ("PasVydal", "pas_vydal", typeof(string)),
                                  ("PasVydalNovy", "pas_vydal_new", typeof(string)),
                                  ("TrUlice", "tr_ulice", typeof(string)),
                                  ("TrUliceNovy", "tr_ulice_new", typeof(string)),
                                  ("TrCislo", "tr_cislo", typeof(string)),
                                  ("TrCisloNovy", "tr_cislo_new", typeof(string)),
                                  ("MistoTrv", "misto_trv", typeof(string)),
                                  ("MistoTrvNovy", "misto_trv_new", typeof(string)),
                                  ("PscTrv", "psc_trv", typeof(string)),
                                  ("PscTrvNovy", "psc_trv_new", typeof(string)),
                                  ("PostaTrv", "posta_trv", typeof(string)),
                                  ("PostaTrvNovy", "posta_trv_new", typeof(string)),
                                  ("StatAdr", "stat_adr", typeof(string)),
                                  ("StatAdrNovy", "stat_adr_new", typeof(string)),
                                  ("PrUlice", "pr_ulice", typeof(string)),
                                  ("PrUliceNovy", "pr_ulice_new", typeof(string)),
                                  ("PrCislo", "pr_cislo", typeof(string)),
                                  ("PrCisloNovy", "pr_cislo_new", typeof(string)),
                                  ("MistoPrech", "misto_prech", typeof(string)),
                                  ("MistoPrechNovy", "misto_prech_new", typeof(string)),
                                  ("PscPrech", "psc_prech", typeof(string)),
                                  ("PscPrechNovy", "psc_prech_new", typeof(string)),
                                  ("PostaPrech", "posta_prech", typeof(string)),
                                  ("PostaPrechNovy", "posta_prech_new", typeof(string)),
                                  ("PrechStatAdr", "prech_stat_adr", typeof(string)),
                                  ("PrechStatAdrNovy", "prech_stat_adr_new", typeof(string)),
                                  ("ZdravPoj", "zdrav_poj", typeof(int)),
                                  ("ZdravPojNovy", "zdrav_poj_new", typeof(int)),
                                  ("ZdravPojOd", "zdrav_poj_od_old", typeof(DateTime)),
                                  ("ZdravPojOdNovy", "zdrav_poj_od", typeof(DateTime)),
                                  ("MinZdravPoj", "min_zdrav_poj_old", typeof(int)),
            };

            // Unlike the optional columns above, every tuple column is added whatever the caller
            // requested; the source name is discarded here because only the copy loop needs it.
            foreach (var (sloupec, _, typSloupce) in sloupecePO)
            {
                    tabPoz.Columns.Add(sloupec, typSloupce);
            }

            // These four flag columns are always present but are filled only when their item is
            // requested; otherwise they stay DBNull.
            tabPoz.Columns.Add("PrUlicePrazdny", typeof(string));
            tabPoz.Columns.Add("PrMistoPrazdny", typeof(string));
            tabPoz.Columns.Add("PrPostaPrazdny", typeof(string));
            tabPoz.Columns.Add("PrechStatAdrPrazdny", typeof(string));

            // One detail reader serves every row.
            Pozadavekzmosudaju posPO = new Pozadavekzmosudaju();

            for (int i = 0; i < tabPoz.Rows.Count; i++)
            {
                DataRow rowGet = tabPoz.Rows[i];
                // Convert.ToInt32 throws on DBNull, so a base row without IdPoz ends the whole
                // read.
                int idPoz = Convert.ToInt32(rowGet["IdPoz"]);

                DataTable tabPZMOSUDAJU = posPO.Retrieve(idPoz);

                // A request with no detail row keeps DBNull in every added column; when several
                // rows come back, only the first is used.
                if (tabPZMOSUDAJU.Rows.Count > 0)
                {
                    DataRow rowPODATEK = tabPZMOSUDAJU.Rows[0];

                    if (this.ReadItems.Exists(x => x.ItemName == "Agenda")) { rowGet["Agenda"] = rowPODATEK["agenda"]; }
                    if (this.ReadItems.Exists(x => x.ItemName == "Verze")) { rowGet["Verze"] = rowPODATEK["verze"]; }
                    if (this.ReadItems.Exists(x => x.ItemName == "Duvod")) { rowGet["Duvod"] = rowPODATEK["duvod"]; }
                    if (this.ReadItems.Exists(x => x.ItemName == "Datum")) { rowGet["Datum"] = rowPODATEK["datum"]; }
                    if (this.ReadItems.Exists(x => x.ItemName == "Faze")) { rowGet["Faze"] = rowPODATEK["faze"]; }
                    // FindIndex > -1 is the same test that Exists makes on the neighbouring lines.
                    if (this.ReadItems.FindIndex(aa => aa.ItemName == "VyrizUzivatel") > -1) { rowGet["VyrizUzivatel"] = rowPODATEK["vyriz_uzivatel"]; }

                    foreach (var (sloupec, zns_sloupce, _) in sloupecePO)
                    {
                            // Copies every pair without a check: a source column missing from the
                            // retrieved table throws, DBNull passes through unchanged, and values
                            // must convert to the target type (DateTime or int for some columns).
                            rowGet[sloupec] = rowPODATEK[zns_sloupce];
                    }

                    // The flags come from workfl_hodnoty, keyed by request id and name, not from
                    // the detail row; InsertData passes the same four flags to Insert as booleans.
                    if (this.ReadItems.Exists(x => x.ItemName == "PrUlicePrazdny")) { rowGet["PrUlicePrazdny"] = workfl_hodnoty.GetString(idPoz, "pr_ulice_prazdny"); }
                    if (this.ReadItems.Exists(x => x.ItemName == "PrMistoPrazdny")) { rowGet["PrMistoPrazdny"] = workfl_hodnoty.GetString(idPoz, "pr_misto_prazdny"); }
                    if (this.ReadItems.Exists(x => x.ItemName == "PrPostaPrazdny")) { rowGet["PrPostaPrazdny"] = workfl_hodnoty.GetString(idPoz, "pr_posta_prazdny"); }
                    if (this.ReadItems.Exists(x => x.ItemName == "PrechStatAdrPrazdny")) { rowGet["PrechStatAdrPrazdny"] = workfl_hodnoty.GetString(idPoz, "prech_stat_adr_prazdny"); }
                }

            }
            return tabPoz;
        }

        /// <summary>
        /// Returns 1 when Insert hands back a positive id and 0 otherwise; on success the new id is
        /// also appended to aRow as an IdPoz item.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            int insertedRow = 0;
            // -1 means no id yet; Insert sets it through ref, and only a value above zero counts
            // as success.
            int idPoz = -1;

            // Missing items fall back to the defaults given: 0 for OsCislo, an empty string for
            // text and null for the three dates.
            decimal osCislo = aRow.GetItemValue<decimal>("OsCislo", 0m, true);
            string prijmeni = aRow.GetItemValue<string>("Prijmeni", "", true);
            string jmeno = aRow.GetItemValue<string>("Jmeno", "", true);
            string titul = aRow.GetItemValue<string>("Titul", "", true);
            string titul_za = aRow.GetItemValue<string>("TitulZa", "", true);
            string rodne_jmeno = aRow.GetItemValue<string>("RodneJmeno", "", true);
            string misto_narozeni = aRow.GetItemValue<string>("MistoNarozeni", "", true);
            string rodinny_stav = aRow.GetItemValue<string>("RodinStav", "", true);
            string st_prislusnost = aRow.GetItemValue<string>("StPrisl", "", true);
            string cislo_op = aRow.GetItemValue<string>("CisloOp", "", true);
            DateTime? cislo_op_platnost = aRow.GetItemValue<DateTime?>("CisloOpPlatnost", null, true);
            string cislo_pasu = aRow.GetItemValue<string>("CisloPasu", "", true);
            DateTime? cislo_pasu_platnost = aRow.GetItemValue<DateTime?>("CisloPasuPlatnost", null, true);
            string pas_vydal = aRow.GetItemValue<string>("PasVydal", "", true);
            string tr_ulice = aRow.GetItemValue<string>("TrUlice", "", true);
            string tr_cislo = aRow.GetItemValue<string>("TrCislo", "", true);
            string misto_trv = aRow.GetItemValue<string>("MistoTrv", "", true);
            string psc_trv = aRow.GetItemValue<string>("PscTrv", "", true);
            string posta_trv = aRow.GetItemValue<string>("PostaTrv", "", true);
            string stat_adr = aRow.GetItemValue<string>("StatAdr", "", true);
            string pr_ulice = aRow.GetItemValue<string>("PrUlice", "", true);
            string pr_cislo = aRow.GetItemValue<string>("PrCislo", "", true);
            string misto_prech = aRow.GetItemValue<string>("MistoPrech", "", true);
            string psc_prech = aRow.GetItemValue<string>("PscPrech", "", true);
            string posta_prech = aRow.GetItemValue<string>("PostaPrech", "", true);
            string prech_stat_adr = aRow.GetItemValue<string>("PrechStatAdr", "", true);
            string zdrav_poj = aRow.GetItemValue<string>("ZdravPoj", "", true);
            DateTime? zdrav_poj_od = aRow.GetItemValue<DateTime?>("ZdravPojOd", null, true);
            string duvod = aRow.GetItemValue<string>("Duvod", "", true);
            // Only the exact text "a" gives true; a missing item defaults to "n", and any other
            // value, e.g. "A" or "y", also gives false.
            bool pr_ulice_prazdny = aRow.GetItemValue<string>("PrUlicePrazdny", "n", true) == "a";
            bool pr_misto_prazdny = aRow.GetItemValue<string>("PrMistoPrazdny", "n", true) == "a";
            bool pr_posta_prazdny = aRow.GetItemValue<string>("PrPostaPrazdny", "n", true) == "a";
            bool prech_stat_adr_prazdny = aRow.GetItemValue<string>("PrechStatAdrPrazdny", "n", true) == "a";

            // Arguments are positional, so their order must match Insert's parameter list; the
            // literal 0m, empty strings and null fill slots this group does not take from input.
            Pozadavekzmosudaju.Insert(ref idPoz, 0m, osCislo, prijmeni, jmeno, titul, titul_za, rodne_jmeno, misto_narozeni, rodinny_stav, "",
                                      st_prislusnost, cislo_op, cislo_op_platnost, cislo_pasu, cislo_pasu_platnost, pas_vydal,
                                      tr_ulice, tr_cislo, misto_trv, psc_trv, posta_trv, stat_adr, pr_ulice, pr_cislo, misto_prech,
                                      psc_prech, posta_prech, prech_stat_adr, zdrav_poj, zdrav_poj_od, null, duvod, "", "", "", "",
                                      pr_ulice_prazdny, pr_misto_prazdny, pr_posta_prazdny, prech_stat_adr_prazdny);

            if (idPoz > 0)

            {
                insertedRow = 1;
                // Builds the IdPoz item under this group's name and the row's number, so it sits
                // with the other items of the same input row.
                DataParser DP = new DataParser(APIType.CyviLor, this.AreNotPseudoItems);
                Item lastItem = DP.GetItemByItemName(this.ItemGroup, "IdPoz", 
                                                                idPoz,
                                                                aRow.RowNumber);
                aRow.Items.Add(lastItem);
                
            }

            return insertedRow;
        }
    }
}
