/*
 * Provides a read-only view of the contact entries of one personal-data change request. PreGetData
 * requires the IdPozadavku and Puvodni options and stores them in fields, so it must run before
 * GetData. GetData passes both fields to Pozadavekzmosudaju.InitKontakty and writes each contact
 * as one row of a two-column table.
 */
using AlriDor.Ciselniky;
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;
using AlriDor.Pozadavky;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PozadavkyZmenaOsobnichUdajuKontakty : DataRead
    {
        /// <summary>
        /// Set only in PreGetData and used by GetData.
        /// </summary>
        private int idPozadavkuOption;
        private bool puvodniOption;

        public PozadavkyZmenaOsobnichUdajuKontakty(APIType aAPIType) : base(aAPIType)
        {
            AllowedOptionsForGetData = new List<string>()
            {
                CalleRa.IdPozadavku,
                CalleRa.Puvodni,
            };
        }

        public override string ItemGroup
        {
            get { return "PozadavkyZmenaOsobnichUdajuKontakty"; }
        }

        protected override void PreGetData()
        {
            // A missing IdPozadavku is reported before Puvodni is checked.
            var idPozadavku = (IdPozadavku)Options.GetOption(CalleRa.IdPozadavku, false);
            if (idPozadavku is not null)
            {
                idPozadavkuOption = idPozadavku.GetValue<int>();
            }
            else
            {
                throw new DataAPIException($"Option '{CalleRa.IdPozadavku}' je povinný", ErrCode.None);
            }

            var puvodni = (Puvodni)Options.GetOption(CalleRa.Puvodni, false);
            if (puvodni is not null)
            {
                puvodniOption = puvodni.GetValue<bool>();
            }
            else
            {
                throw new DataAPIException($"Option '{CalleRa.Puvodni}' je povinný", ErrCode.None);
            }
        }

        /// <summary>
        /// tel_kam goes to Specifikace and tel_cislo to Hodnota. A null field leaves DBNull, and an
        /// empty result gives an empty table that still has both columns.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Specifikace", typeof(string));
            dt.Columns.Add("Hodnota", typeof(string));

            List<StrKontakt> osobniCislaResult = Pozadavekzmosudaju.InitKontakty(idPozadavkuOption, puvodniOption);
            foreach (var row in osobniCislaResult)
            {
                DataRow dr = dt.Rows.Add();
                if (row.tel_kam != null) { dr["Specifikace"] = row.tel_kam; }
                if (row.tel_cislo != null) { dr["Hodnota"] = row.tel_cislo; }
            }

            return dt;
        }
    }
}
