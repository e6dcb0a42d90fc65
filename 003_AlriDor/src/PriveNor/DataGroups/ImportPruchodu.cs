/*
 * Accepts insert-only rows and hands each one to ImportDochPruchoduD4.ImportDochPruchodu.
 * ItemCheck validates OsCislo against the Pracovnici pickslist. When CisloPom is present, it also
 * validates CisloPom against PracovniPomer for the same OsCislo. InsertData reads all nine items
 * from the row and returns the integer that ImportDochPruchodu gives back.
 */
using System;
using System.Collections.Generic;
using System.Data;

using AlriDor.Data;
using AlriDor.Dochazka.D4;
using AlriDor.Extensions;
using AlriDor.PriveNor.Pickslist;

namespace AlriDor.PriveNor.DataGroups
{
    public class ImportPruchodu : DataWrite
    {
        private APIType _APIType;

        public ImportPruchodu(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;

            // Updates and deletes are switched off and the key, serial, initial and no-update
            // lists are empty, so rows can only be inserted.
            CanBeDelete = false;
            CanBeUpdate = false;
        }

        public override List<string> KeyColumns => new List<string>() { };
        public override List<string> SerialColumns => new List<string>() { };
        public override List<string> InitialValues => new List<string>() { };
        public override string ItemGroup => "ImportPruchodu";
        public override List<string> NoUpdateColumns => new List<string>() { };

        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            if (aItem.ItemName == "OsCislo")
            {
                Pracovnici lPickslist = new Pracovnici();
                lPickslist.CheckValidity(aItem);
            }
            else if (aItem.ItemName == "CisloPom")
            {
                decimal lOsCislo = aRow.GetItemValue<decimal>("OsCislo");
                short? lCisloPom = aRow.GetItemValue<short?>("CisloPom");
                // A missing CisloPom skips the check; when it is present, OsCislo is read from the
                // same row so the pair is validated together.
                if (lCisloPom.HasValue)
                {
                    Pickslist.PracovniPomer lPickslist = new Pickslist.PracovniPomer();
                    lPickslist.CheckValidity(aRow, lOsCislo, lCisloPom);
                }
            }
        }

        protected override int InsertData(InputData.DataRow aRow)
        {
            decimal lOsCislo = aRow.GetItemValue<decimal>("OsCislo");
            // A missing Kod becomes an empty string.
            string lKod = aRow.GetItemValue<string>("Kod", string.Empty);
            // A missing Cas becomes the string form of DateTime.MinValue, and the value is passed
            // on as text without being parsed here.
            string lCas = aRow.GetItemValue("Cas", DateTime.MinValue.ToString());
            short? lCisloPom = aRow.GetItemValue<short?>("CisloPom");
            int? lIdZaznamu = aRow.GetItemValue<int?>("IdZaznamu");
            string lNazevZarizeni = aRow.GetItemValue<string>("NazevZarizeni");
            string lLongitude = aRow.GetItemValue<string>("Longitude");
            string lLatitude = aRow.GetItemValue<string>("Latitude");
            string lExtTerminal = aRow.GetItemValue<string>("ExtTerminal");

            ImportDochPruchoduD4 lImportDochPruchodu = new ImportDochPruchoduD4();
            return lImportDochPruchodu.ImportDochPruchodu(lOsCislo, lKod, lCas, lCisloPom, lIdZaznamu, lNazevZarizeni, lLongitude, lLatitude, lExtTerminal);
        }
    }
}
