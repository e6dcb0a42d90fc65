/*
 * Provides a read-only view of the family members recorded on one personal-data change request.
 * PreGetData requires the IdPozadavku and Puvodni options and stores them in fields, so it must
 * run before GetData. GetData passes both fields to Pozadavekzmosudaju.InitRodPrisl and copies
 * each returned member into a fixed ten-column table, one row per member.
 */
using AlriDor.Extensions;
using AlriDor.PriveNor.Options;
using AlriDor.Pozadavky;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class PozadavkyZmenaOsobnichUdajuRodinniPrislusnici : DataRead
    {
        /// <summary>
        /// Set only in PreGetData and used by GetData.
        /// </summary>
        private int idPozadavkuOption;
        private bool puvodniOption;

        public PozadavkyZmenaOsobnichUdajuRodinniPrislusnici(APIType aAPIType) : base(aAPIType)
        {
            AllowedOptionsForGetData = new List<string>()
            {
                CalleRa.IdPozadavku,
                CalleRa.Puvodni,
            };
        }

        public override string ItemGroup
        {
            get { return "PozadavkyZmenaOsobnichUdajuRodinniPrislusnici"; }
        }

        protected override void PreGetData()
        {
            // IdPozadavku is checked before Puvodni, and either one missing stops the read with a
            // DataAPIException.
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
        /// The columns are always created in this order, whatever the caller requested. Only
        /// DatumNarozeni is typed as DateTime, and Id is an int. All the other columns are strings.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Vztah", typeof(string));
            dt.Columns.Add("Jmeno", typeof(string));
            dt.Columns.Add("Prijmeni", typeof(string));
            dt.Columns.Add("RodneJmeno", typeof(string));
            dt.Columns.Add("RodneCislo", typeof(string));
            dt.Columns.Add("UliceTrv", typeof(string));
            dt.Columns.Add("MistoTrv", typeof(string));
            dt.Columns.Add("PscTrv", typeof(string));
            dt.Columns.Add("DatumNarozeni", typeof(DateTime));

            // Each member becomes one row. A null field leaves its cell DBNull, so a member with
            // no birth date still appears. An empty result gives an empty table that keeps all ten
            // columns.
            List<Pozadavekzmosudaju.StrRodPrisl> osobniCislaResult = Pozadavekzmosudaju.InitRodPrisl(idPozadavkuOption, puvodniOption);
            foreach (var row in osobniCislaResult)
            {
                DataRow dr = dt.Rows.Add();
                if (row.id_rod_prisl != null) { dr["Id"] = row.id_rod_prisl; }
                if (row.vztah != null) { dr["Vztah"] = row.vztah; }
                if (row.jmeno != null) { dr["Jmeno"] = row.jmeno; }
                if (row.prijmeni != null) { dr["Prijmeni"] = row.prijmeni; }
                if (row.rodne_jmeno != null) { dr["RodneJmeno"] = row.rodne_jmeno; }
                if (row.rodne_cislo != null) { dr["RodneCislo"] = row.rodne_cislo; }
                if (row.ulice_trv != null) { dr["UliceTrv"] = row.ulice_trv; }
                if (row.misto_trv != null) { dr["MistoTrv"] = row.misto_trv; }
                if (row.psc_trv != null) { dr["PscTrv"] = row.psc_trv; }
                if (row.datum_narozeni != null) { dr["DatumNarozeni"] = row.datum_narozeni; }
            }

            return dt;
        }
    }
}
