/*
 * Returns vehicles for travel orders, filtered by up to eight optional request options that are
 * passed to SlcVozidla.Select; three result columns are then renamed.
 */
using AlriDor.PriveNor.Options;
using AlriDor.Sluzebky;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class CestovniPrikazVozidla : DataRead
    {
        public CestovniPrikazVozidla(APIType aAPIType)
            : base(aAPIType)
        {
            // Only these option names are accepted for reading this group.
            this.AllowedOptionsForGetData = new List<string> { "OsCisla", "EvCislo", "SluzDruhyDopravy", "SluzJenDostupneVozidla", "DatumOd", "CasOd", "DatumDo", "CasDo"};
        }
    
        public override string ItemGroup => "CestovniPrikazVozidla";
       
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dataTable = new DataTable();

            // Defaults used when an option is absent: empty strings, 0, false and null dates, all
            // passed on unchanged.
            string osCisla = "";
            int evCislo = 0;
            string druhDopravy = "";
            bool jenDostupneVozidla = false;
            DateTime? datumOd = null;
            DateTime? datumDo = null;
            string casOd = "";
            string casDo = "";


            // Each option is read by its type name and cast to that type, so its value is taken
            // only when the request supplied it.
            OsCisla osCislaOption = (OsCisla)this.Options.GetOption(nameof(OsCisla), false);
            if (osCislaOption != null) { osCisla = osCislaOption.GetValue<string>(); }
            EvCislo evCisloOption = (EvCislo)this.Options.GetOption(nameof(EvCislo), false);
            if (evCisloOption != null) { evCislo = evCisloOption.GetValue<int>(); }
            SluzDruhyDopravy druhDopravyOption = (SluzDruhyDopravy)this.Options.GetOption(nameof(SluzDruhyDopravy), false);
            if (druhDopravyOption != null) { druhDopravy = druhDopravyOption.GetValue<string>(); }
            SluzJenDostupneVozidla jenDostupneOption = (SluzJenDostupneVozidla)this.Options.GetOption(nameof(SluzJenDostupneVozidla), false);
            if (jenDostupneOption != null) { jenDostupneVozidla = jenDostupneOption.GetValue<bool>(); }
            DatumOd datumOdOption = (DatumOd)this.Options.GetOption(nameof(DatumOd), false);
            if (datumOdOption != null) { datumOd = datumOdOption.GetValue<DateTime>(); }
            CasOd casOdOption = (CasOd)this.Options.GetOption(nameof(CasOd), false);
            if (casOdOption != null) { casOd = casOdOption.GetValue<string>(); }
            DatumDo datumDoOption = (DatumDo)this.Options.GetOption(nameof(DatumDo), false);
            if (datumDoOption != null) { datumDo = datumDoOption.GetValue<DateTime>(); }
            CasDo casDoOption = (CasDo)this.Options.GetOption(nameof(CasDo), false);
            if (casDoOption != null) { casDo = casDoOption.GetValue<string>(); }

            // The times are passed as separate strings next to the dates; how they combine is left
            // to SlcVozidla.Select.
            dataTable = SlcVozidla.Select(osCisla, evCislo, druhDopravy, jenDostupneVozidla,
                datumOd, casOd, datumDo, casDo);

            // Renaming through the column indexer needs the result to contain spz, nazev and
            // cely_nazev, because DataColumnCollection returns null for a missing name.
            dataTable.Columns["spz"].ColumnName = "Spz";
            dataTable.Columns["nazev"].ColumnName = "Nazev";
            dataTable.Columns["cely_nazev"].ColumnName = "CelyNazev";

            return dataTable;
        }
    }
}
