/*
 * Handles cancellation requests for absences. It reads them as requests of type "stabs" and
 * inserts new ones. ItemCheck verifies that the request to be cancelled exists, and RowCheck adds
 * no row-level rules. GetData takes the base list and fills the requested detail columns from
 * Pozadavekabsence.Retrieve for every row. InsertData calls Pozadavekstabs.Insert and, on success,
 * appends the new IdPoz item to the input row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Pozadavky;
using AlriDor.PriveNor.Options;
using AlriDor.Extensions;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PozadavkyStornoNepritomnosti : SeznamPozadavku
    {
        public PozadavkyStornoNepritomnosti(APIType aAPIType) : base(aAPIType)
        {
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

            // New cancellation requests can be inserted through this group, but existing ones
            // cannot be updated.
            CanBeInsert = true;
            CanBeUpdate = false;
        }

        /// <summary>
        /// The key, serial and initial-value lists are all empty and are rebuilt on every access.
        /// </summary>
        public override List<string> KeyColumns
        {
            get
            {
                return new List<string>
                {
                };
            }
        }

        public override List<string> SerialColumns
        {
            get
            {
                return new List<string>
                {
                };
            }
        }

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
            get { return "PozadavkyStornoNepritomnosti"; }
        }

        /// <summary>
        /// The reference to the cancelled request is marked as not updatable.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>
                {
                    "id_poz_storno"
                };
            }
        }

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        /// <summary>
        /// IdPozStorno defaults to 0. If GetAbsence returns no rows for that id, the item is
        /// rejected before any insert happens.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "IdPozStorno")
            {
                int idPoz = aItem.GetValue<int>(0);
                if (Pozadavekstabs.GetAbsence(0, idPoz).Rows.Count == 0)
                {
                    throw new ItemException(aItem, @"Bylo zadáno chybné číslo požadavku ke stornování.", ErrCode.DataException);
                }
            }
        }

        /// <summary>
        /// No row-level rules apply beyond the item check.
        /// </summary>
        protected override void RowCheck(InputData.DataRow aRow)
        {

        }

        /// <summary>
        /// The filter is added on every read, so the base list returns only requests of type
        /// "stabs".
        /// </summary>
        protected override void PreGetData()
        {
            //vzdy jen pozadavky s typem = "stabs"
            Options.OptionItems.Add(new Options.OptionItem() { Name = "PozadavkyTypy", JsonValue = "stabs" });
        }

        /// <summary>
        /// Unlike the absence group, this method has no early return. Detail is retrieved for every
        /// row even when no extra column was requested, and only the read items get columns and
        /// values.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dt = base.GetData();

            if (ReadItems.Exists(x => x.ItemName == "Agenda")) dt.Columns.Add("Agenda", typeof(string));
            if (ReadItems.Exists(x => x.ItemName == "Verze")) dt.Columns.Add("Verze", typeof(int));
            if (ReadItems.Exists(x => x.ItemName == "Duvod")) dt.Columns.Add("Duvod", typeof(string));
            if (ReadItems.Exists(x => x.ItemName == "Datum")) dt.Columns.Add("Datum", typeof(DateTime));
            if (ReadItems.Exists(x => x.ItemName == "Faze")) dt.Columns.Add("Faze", typeof(int));

            Pozadavekabsence pozadavekabsence = new Pozadavekabsence();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];

                int id_poz = System.Convert.ToInt32(dr["IdPoz"]);
                DataTable dtSub = pozadavekabsence.Retrieve(id_poz); //parametr ExcludeUkoncene neni definovany, proto se zde nacita i pozadavky ve stavu Vyrizen a Stornovan

                if (dtSub.Rows.Count > 0) //radek muze byt klidne smazan a pokud je zadano pro View select jen Id komponent, tak tento zaznam v detailu neexistuje i kdyz je v historii
                {
                    DataRow drSub = dtSub.Rows[0];
                    if (ReadItems.Exists(x => x.ItemName == "Agenda")) dr["Agenda"] = drSub["agenda"];
                    if (ReadItems.Exists(x => x.ItemName == "Verze")) dr["Verze"] = drSub["verze"];
                    if (ReadItems.Exists(x => x.ItemName == "Duvod")) dr["Duvod"] = drSub["poznamka"];
                    if (ReadItems.Exists(x => x.ItemName == "Datum")) dr["Datum"] = drSub["datum"];
                    if (ReadItems.Exists(x => x.ItemName == "Faze")) dr["Faze"] = drSub["faze"];
                }
            }

            return dt;
        }

        /// <summary>
        /// IdPozStorno defaults to 0. VyriditDo stays null when absent, with no fallback date.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            int result = 0;

            //settings
            var id_poz = -1;

            //form data
            var IdPozadavku = aRow.GetItemValue<int>("IdPozStorno", 0, true);
            var Duvod = aRow.GetItemValue<string>("Duvod", null, true);
            DateTime? VyriditDo = aRow.GetItemValue<DateTime?>("VyriditDo", null, true);

            // id_poz starts at -1 and is passed by ref. Only a positive value afterwards counts as
            // success.
            Pozadavekstabs.Insert(ref id_poz, IdPozadavku, Duvod, VyriditDo, 0);

            if (id_poz > 0)
            {
                //prirazeni asociovaneho itemu 
                result = 1;
                // On success the method returns 1 and adds the new IdPoz item to the input row.
                DataParser dataParser = new DataParser(APIType.CyviLor, AreNotPseudoItems);
                Item idPoz = dataParser.GetItemByItemName(ItemGroup, "IdPoz", id_poz, aRow.RowNumber);
                aRow.Items.Add(idPoz);
            }

            return result;
        }
    }
}
