/*
 * Builds and fills in-memory tables shaped like insr_osoba, plus the os_cislo and operace columns.
 * It also converts between their rows and InsrOsoba objects. GetData_InsrOsoba loads stored rows
 * by appending a caller's condition after "WHERE 1 = 1", so the condition must be empty or start
 * with AND.
 */
using System;
using System.Text;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Prenosy.Insolvence.ISIR_CUZK_WS
{
	public class InsrDataTable
	{
		public DataTable GetEmptyTable_InsrOsoba()
		{
			DataTable table = new DataTable("insr_osoba");

			table.Columns.Add("rc", typeof(string));
			table.Columns.Add("spis_znacka", typeof(string));
			table.Columns.Add("datum_zmeny", typeof(DateTime));
			table.Columns.Add("stav_konkurzu", typeof(string));
			table.Columns.Add("relevance_vysl", typeof(string));
			table.Columns.Add("os_cislo", typeof(decimal));
			table.Columns.Add("operace", typeof(string));

			return table;
		}

		public DataTable GetData_InsrOsoba(string aCondition)
		{
			DataTable table = GetEmptyTable_InsrOsoba();
			// The key (spis_znacka, rc) makes Rows.Add throw a ConstraintException if the database
			// returns the same pair twice.
			table.PrimaryKey = new DataColumn[] { table.Columns["spis_znacka"], table.Columns["rc"] };
			
			string strsel = "SELECT rc, spis_znacka, datum_zmeny, stav_konkurzu, relevance_vysl FROM insr_osoba WHERE 1 = 1 " + aCondition;
			
			string rc, spis_znacka, stav_konkurzu, relevance_vysl;
			object datum_zmeny;
			IDataReader res = null;
			try
			{
				res = SqlPrikaz.ExecuteReader(strsel, null);
				while (res.Read())
				{
					rc = GetNullOrData.GetString(res, "rc");
					spis_znacka = GetNullOrData.GetString(res, "spis_znacka");
					datum_zmeny = GetNullOrData.GetDbDateTime(res, "datum_zmeny");
					stav_konkurzu = GetNullOrData.GetString(res, "stav_konkurzu");
					relevance_vysl = GetNullOrData.GetString(res, "relevance_vysl");

					DataRow row = table.NewRow();
					// Values are trimmed so the exact-string Select in
					// InsrData._UpdateDateOfChange matches them. Null spis_znacka and
					// stav_konkurzu become "", while null rc and relevance_vysl stay null.
					row["rc"] = rc == null ? rc : rc.Trim();
					row["spis_znacka"] = spis_znacka == null ? "" : spis_znacka.Trim();
					row["datum_zmeny"] = datum_zmeny;
					row["stav_konkurzu"] = stav_konkurzu == null ? "" : stav_konkurzu.Trim();
					row["relevance_vysl"] = relevance_vysl == null ? relevance_vysl : relevance_vysl.Trim();

					table.Rows.Add(row);
				}
			}
			finally
			{
				if (res != null)
				{
					if (!res.IsClosed) { res.Close(); }
					res.Dispose();
				}
			}
			
			return table;
		}

		public DataRow SetDataInsrOsoba(DataTable aTable, InsrOsoba aInsrOsoba)
		{
			// Only four columns are set; datum_zmeny, os_cislo and operace stay DBNull until
			// filled elsewhere.
			DataRow row = aTable.NewRow();
			row["rc"] = aInsrOsoba.RC;
			row["spis_znacka"] = aInsrOsoba.SpisZnacka;
			row["stav_konkurzu"] = aInsrOsoba.StavKonkurzu;
			row["relevance_vysl"] = aInsrOsoba.RelevanceVysl;

			return row;
		}

		public DataRow SetDataInsrOsoba(DataTable aTable, string aRC, string aSpisZnacka, string aStavKonkurzu, string aRelevanceVysl)
		{
			InsrOsoba aInsrOsoba = new InsrOsoba();
			aInsrOsoba.RC = aRC;
			aInsrOsoba.SpisZnacka = aSpisZnacka;
			aInsrOsoba.StavKonkurzu = aStavKonkurzu;
			aInsrOsoba.RelevanceVysl = aRelevanceVysl;


			return this.SetDataInsrOsoba(aTable, aInsrOsoba);
		}

		public InsrOsoba GetInsrOsobaData(DataRow row)
		{
			// Each cast needs its column to hold a value. A row from SetDataInsrOsoba still has
			// DBNull in datum_zmeny and operace, and a DBNull there makes the cast throw
			// InvalidCastException.
			InsrOsoba aInsrOsoba = new InsrOsoba();
			aInsrOsoba.RC = (string)row["rc"];
			aInsrOsoba.SpisZnacka = (string)row["spis_znacka"];
			aInsrOsoba.StavKonkurzu = (string)row["stav_konkurzu"];
			aInsrOsoba.RelevanceVysl = (string)row["relevance_vysl"];
			aInsrOsoba.DatumZmeny = (DateTime)row["datum_zmeny"];
			aInsrOsoba.Operace = (string)row["operace"];

			return aInsrOsoba;
		}
	}
}
