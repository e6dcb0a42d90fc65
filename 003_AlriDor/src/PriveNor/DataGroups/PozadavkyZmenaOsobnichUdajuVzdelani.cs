/*
 * Reads the education records attached to one request and returns them as a DataTable with a fixed
 * set of ten columns. PreGetData must run first: it copies the mandatory IdPozadavku and Puvodni
 * options into private fields. GetData then passes those fields to Pozadavekzmosudaju.InitVzdelani
 * and turns each returned record into one row.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.PriveNor.Options;
using AlriDor.Pozadavky;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PozadavkyZmenaOsobnichUdajuVzdelani : DataRead
    {
        public PozadavkyZmenaOsobnichUdajuVzdelani(APIType aAPIType) : base(aAPIType)
        {
            // Only these two options are accepted for reading, and PreGetData also requires both
            // of them.
            AllowedOptionsForGetData = new List<string>() { nameof(IdPozadavku), nameof(Puvodni) };
        }

        public override string ItemGroup
        {
            get { return "PozadavkyZmenaOsobnichUdajuVzdelani"; }
        }

        private int idPozadavkuOption;

        private bool puvodniOption;

        /// <summary>
        /// Fills the two fields that GetData reads. A missing option stops the read with a
        /// DataAPIException before any data is fetched.
        /// </summary>
        protected override void PreGetData()
        {
            var idPozadavkuSet = (IdPozadavku) Options.GetOption(nameof(IdPozadavku), false);
            if (idPozadavkuSet != null)
            {
                idPozadavkuOption = idPozadavkuSet.GetValue<int>();
            }
            else
            {
                throw new DataAPIException("Option 'IdPozadavku' je povinný");
            }

            var vychoziSet = (Puvodni) Options.GetOption(nameof(Puvodni), false);
            if (vychoziSet != null)
            {
                this.puvodniOption = vychoziSet.GetValue<bool>();
            }
            else
            {
                throw new DataAPIException("Option 'Puvodni' je povinný");
            }
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            var dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Stupen", typeof(string));
            dt.Columns.Add("Obor", typeof(string));
            dt.Columns.Add("VedeckaKvalifikace", typeof(string));
            dt.Columns.Add("DruhZkousky", typeof(string));
            dt.Columns.Add("RokUkonceni", typeof(int));
            dt.Columns.Add("Titul", typeof(string));
            dt.Columns.Add("Skola", typeof(string));
            dt.Columns.Add("Zamereni", typeof(string));
            dt.Columns.Add("KodOboruTrex", typeof(string));
            
            // Each record yields one row, in the order InitVzdelani returns them. An empty result
            // gives a table with its columns but no rows.
            var vzdelani = Pozadavekzmosudaju.InitVzdelani(idPozadavkuOption, puvodniOption);
            foreach (var v in vzdelani)
            {
                // Adding an empty row first leaves every column DBNull. Any field skipped by the
                // null checks below therefore stays DBNull rather than becoming an empty string or
                // zero.
                var row = dt.Rows.Add();

                if (v.id_vzdelani.HasValue)
                    row["Id"] = v.id_vzdelani;
                if (v.stupen != null)
                    row["Stupen"] = v.stupen;
                if (v.obor != null)
                    row["Obor"] = v.obor;
                // VedeckaKvalifikace is the only column that is always written: true becomes "a"
                // and false becomes "n".
                row["VedeckaKvalifikace"] = v.ved_kval ? "a" : "n";
                if (v.druh_zkousky != null)
                    row["DruhZkousky"] = v.druh_zkousky;
                if (v.rok_ukonc.HasValue)
                    row["RokUkonceni"] = v.rok_ukonc;
                if (v.titul != null)
                    row["Titul"] = v.titul;
                if (v.skola != null)
                    row["Skola"] = v.skola;
                if (v.zamereni != null)
                    row["Zamereni"] = v.zamereni;
                if (v.kod_oboru_trex != null)
                    row["KodOboruTrex"] = v.kod_oboru_trex;
            }
            
            return dt;
        }
    }
}
