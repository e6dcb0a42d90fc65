/*
 * Provides a read-only view of the language knowledge attached to one personal-data change
 * request. PreGetData requires the IdPozadavku and Puvodni options and stores them in fields.
 * GetData passes those fields to Pozadavekzmosudaju.InitJazyky and copies each returned entry into
 * a four-column table. PreGetData must therefore run before GetData, or the fields keep their
 * defaults of 0 and false.
 */
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;
using AlriDor.Pozadavky;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PozadavkyZmenaOsobnichUdajuJazykZnalosti : DataRead
    {
        /// <summary>
        /// Set only in PreGetData and read by GetData.
        /// </summary>
        private int idPozadavkuOption;
        private bool puvodniOption;

        public PozadavkyZmenaOsobnichUdajuJazykZnalosti(APIType aAPIType) : base(aAPIType)
        {
            AllowedOptionsForGetData = new List<string>()
            {
                CalleRa.IdPozadavku,
                CalleRa.Puvodni,
            };
        }

        public override string ItemGroup
        {
            get { return "PozadavkyZmenaOsobnichUdajuJazykZnalosti"; }
        }

        protected override void PreGetData()
        {
            // Both options are mandatory. IdPozadavku is checked first, so when both are missing
            // the error names IdPozadavku.
            var idPozadavku = (IdPozadavku)Options.GetOption(CalleRa.IdPozadavku, false);
            if (idPozadavku is not null)
            {
                idPozadavkuOption = idPozadavku.GetValue<int>();
            }
            else
            {
                throw new DataAPIException($"Option '{CalleRa.IdPozadavku}' je povinný", ErrCode.None);
            }

            // The Puvodni value is passed unchanged as the second argument to InitJazyky.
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
        /// The columns are fixed regardless of what was requested. Each entry adds one row, null
        /// fields leave DBNull, and an empty result gives an empty table that still has all four
        /// columns.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Jazyk", typeof(string));
            dt.Columns.Add("Stupen", typeof(string));
            dt.Columns.Add("DruhZkousky", typeof(string));

            List<Pozadavekzmosudaju.StrJazyky> osobniCislaResult = Pozadavekzmosudaju.InitJazyky(idPozadavkuOption, puvodniOption);
            foreach (var row in osobniCislaResult)
            {
                DataRow dr = dt.Rows.Add();
                if (row.id_jaz_znal != null) { dr["Id"] = row.id_jaz_znal; }
                if (row.jazyk != null) { dr["Jazyk"] = row.jazyk; }
                if (row.stupen != null) { dr["Stupen"] = row.stupen; }
                if (row.druh_zkousky != null) { dr["DruhZkousky"] = row.druh_zkousky; }
            }

            return dt;
        }
    }
}
