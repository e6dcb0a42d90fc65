/*
 * Reads every insr_osoba row stored for one rc value into a new DataTable with fixed columns, one
 * table row per database row. If nothing matches, the table is returned empty but with all columns
 * defined. Besides the raw change date, the day, month and year are copied into separate integer
 * columns.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Funkce
{
  public class Insolvence
  {
    public static DataTable Retrieve(string rodne_cislo)
    {
      DataTable dataTable = new DataTable();
      dataTable.Columns.Add("rc", typeof (string));
      dataTable.Columns.Add("spis_znacka", typeof (string));
      dataTable.Columns.Add("druh_osoby", typeof (string));
      dataTable.Columns.Add("datum_zmeny", typeof (DateTime));
      dataTable.Columns.Add("dz_den", typeof (int));
      dataTable.Columns.Add("dz_mes", typeof (int));
      dataTable.Columns.Add("dz_rok", typeof (int));
      dataTable.Columns.Add("stav_konkurzu", typeof (string));
      dataTable.Columns.Add("relevance_vysl", typeof (string));
      ParametryPrikazu parametry = new ParametryPrikazu()
      {
        new VelmeZo("rc", DbType.String, rodne_cislo ?? "")
      };
      using (IDataReader dataReader = SqlPrikaz.ExecuteReader("select spis_znacka, druh_osoby, datum_zmeny, stav_konkurzu, relevance_vysl from insr_osoba where rc=@rc", parametry))
      {
        while (dataReader.Read())
        {
          // Column 2 of the reader is datum_zmeny. It is read before the row is filled so that all
          // four date columns can be skipped together when it is null.
          DateTime? nullable = GetNullOrData.GetDateTime(dataReader, 2);
          DataRow row = dataTable.Rows.Add();
          // rc is filled from the argument, not from the database; the query does not select it.
          row["rc"] = rodne_cislo;
          row["spis_znacka"] = GetNullOrData.GetDbString(dataReader, 0, true);
          row["druh_osoby"] = GetNullOrData.GetDbString(dataReader, 1, true);
          row["stav_konkurzu"] = GetNullOrData.GetDbString(dataReader, 3, true);
          row["relevance_vysl"] = GetNullOrData.GetDbString(dataReader, 4, true);
          // When datum_zmeny is null, datum_zmeny, dz_den, dz_mes and dz_rok keep the new row's
          // default value, DBNull.
          if (nullable.HasValue)
          {
            row["datum_zmeny"] = nullable;
            row["dz_den"] = nullable.Value.Day;
            row["dz_mes"] = nullable.Value.Month;
            row["dz_rok"] = nullable.Value.Year;
          }
        }
        if (!dataReader.IsClosed)
          dataReader.Close();
      }
      return dataTable;
    }
  }
}
