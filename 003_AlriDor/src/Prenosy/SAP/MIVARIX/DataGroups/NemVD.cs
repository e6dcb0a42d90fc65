/*
 * Builds the NemVD export table from ELDP data held as CSV text in CsvELDP, not from the database.
 * _CsvToDataTable turns the text into a typed table. Each source row then expands into one to
 * three output rows, one for each block of (start date, end date, count) columns. The result is
 * sorted by employee, relation and start date. If no CSV text is loaded, the method logs a message
 * and returns the empty table with its columns.
 */
using System;
using System.Data;
using System.Linq;
using AlriDor.Data;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
   public class NemVD : ExportData
   {
      public NemVD(string aExportDirectory, string aLogFileName) : base(aExportDirectory, aLogFileName) { }

      public override short CisloSkupiny => 21;
      public override string NazevSkupiny => "NemVD";

      public override DataTable GetData()
      {
         DataTable dt = new DataTable(this.NazevSkupiny);
         dt.Columns.Add("PERNR", typeof(decimal));
         dt.Columns.Add("CIPPV", typeof(short));
         dt.Columns.Add("BEGDA", typeof(DateTime));
         dt.Columns.Add("ENDDA", typeof(DateTime));
         dt.Columns.Add("ANZHL", typeof(decimal));
         // Without loaded ELDP text there is nothing to parse, so the empty but fully shaped table
         // is returned.
         if (string.IsNullOrEmpty(this.CsvELDP))
         {
            ReportInfo.Write("Nebyla načtena data ELDP.");
            return dt;
         }

         // The column list gives the expected types by header name. Headers not in the list become
         // string columns, and listed types are applied only when the header text matches
         // ColumnName exactly.
         var dtELDP = this._CsvToDataTable(
                  this.CsvELDP,
                  ';',
                  new[]
                  {
               new DataColumn("os_cislo", typeof(decimal)),
               new DataColumn("cislo_pom", typeof(short)),
               new DataColumn("vyldoby_33", typeof(short)),
               new DataColumn("vyldoby_54", typeof(short)),
               new DataColumn("vyldoby_75", typeof(short)),
               new DataColumn("datod_17", typeof(DateTime)),
               new DataColumn("datod_38", typeof(DateTime)),
               new DataColumn("datod_59", typeof(DateTime)),
               new DataColumn("datdo_18", typeof(DateTime)),
               new DataColumn("datdo_39", typeof(DateTime)),
               new DataColumn("datdo_60", typeof(DateTime))
                  },
                  true);
         foreach (DataRow row in dtELDP.Rows)
         {
            // Null identifiers become 0 or -1, and null counts become 0.
            decimal osCislo = GetNullOrData.GetDecimal(row["os_cislo"], 0);
            short cisloPom = GetNullOrData.GetInt16(row["cislo_pom"], -1);
            short pocetVydScan = GetNullOrData.GetInt16(row["vyldoby_33"], 0);
            short pocetVydProp = GetNullOrData.GetInt16(row["vyldoby_54"], 0);
            short pocetVydOdc = GetNullOrData.GetInt16(row["vyldoby_75"], 0);
            var _dRow = dt.NewRow();
            _dRow["PERNR"] = osCislo;
            _dRow["CIPPV"] = cisloPom;
            // A date that is missing or could not be parsed is stored as DBNull.
            _dRow["BEGDA"] = GetNullOrData.GetDateTime(row["datod_17"]) ?? (object)DBNull.Value;
            _dRow["ENDDA"] = GetNullOrData.GetDateTime(row["datdo_18"]) ?? (object)DBNull.Value;
            // The first block is always written, even when its count is 0.
            _dRow["ANZHL"] = pocetVydScan;
            dt.Rows.Add(_dRow);
            // The second and third blocks are written only with a positive count. For example,
            // counts 5, 0 and 3 give two rows: the first block and the third.
            if (pocetVydProp > 0)
            {
               _dRow = dt.NewRow();
               _dRow["PERNR"] = osCislo;
               _dRow["CIPPV"] = cisloPom;
               _dRow["BEGDA"] = GetNullOrData.GetDateTime(row["datod_38"]) ?? (object)DBNull.Value;
               _dRow["ENDDA"] = GetNullOrData.GetDateTime(row["datdo_39"]) ?? (object)DBNull.Value;
               _dRow["ANZHL"] = pocetVydProp;
               dt.Rows.Add(_dRow);
            }
            if (pocetVydOdc > 0)
            {
               _dRow = dt.NewRow();
               _dRow["PERNR"] = osCislo;
               _dRow["CIPPV"] = cisloPom;
               _dRow["BEGDA"] = GetNullOrData.GetDateTime(row["datod_59"]) ?? (object)DBNull.Value;
               _dRow["ENDDA"] = GetNullOrData.GetDateTime(row["datdo_60"]) ?? (object)DBNull.Value;
               _dRow["ANZHL"] = pocetVydOdc;
               dt.Rows.Add(_dRow);
            }
         }

         // Setřídění
         if (dt.Rows.Count > 0)
         {
            // Sorting the DefaultView and calling ToTable produces a new table in the sorted
            // order, which replaces dt. An empty table skips this step.
            var dv = dt.DefaultView;
            dv.Sort = "PERNR, CIPPV, BEGDA";
            dt = dv.ToTable();
         }

         return dt;
      }

      /// <summary>
      /// Parses CSV text into a DataTable. Rows are split on Environment.NewLine with empty lines
      /// dropped, and fields are split on aDelimiter with no handling of quotes. The first row
      /// defines the columns: either their names, or generated names col_1, col_2 and so on when
      /// aIsFirstRowHeader is false.
      /// </summary>
      private DataTable _CsvToDataTable(string aCSV, char aDelimiter, DataColumn[] aColumnsType, bool aIsFirstRowHeader)
      {
         DataTable dt = new DataTable();

         bool _isFirstRow = true;
         // With RemoveEmptyEntries, blank lines never become rows, and empty text gives a table
         // with no columns.
         foreach (string row in aCSV.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
         {
            string[] fields = row.Split(new[] { aDelimiter });
            // The column count is taken from the first row. Later rows are read field by field up
            // to that count.
            if (_isFirstRow)
            {
               int _indexSloupce = 1;
               foreach (string field in fields)
               {
                  string _name = field;
                  Type _type = typeof(string);
                  if (aIsFirstRowHeader)
                  {// Prvni radek sloupcu obsahuje popis sloupcu tabulky
                     if (aColumnsType != null)
                     {
                        // The first entry in aColumnsType whose ColumnName equals the header text
                        // sets the column type.
                        var column = aColumnsType.AsEnumerable().FirstOrDefault(x => x.ColumnName == field);
                        if (column != null)
                        {
                           // This sets AllowDBNull on the caller's DataColumn object, not on the
                           // column added to dt.
                           column.AllowDBNull = true;
                           _type = column.DataType;
                        }
                     }
                  }
                  else
                     _name = string.Format("col_{0}", _indexSloupce);
                  // Nullable types are unwrapped, because a DataColumn cannot hold Nullable<T>;
                  // missing values are stored as DBNull instead.
                  dt.Columns.Add(_name, Nullable.GetUnderlyingType(_type) ?? _type);
                  _indexSloupce++;
               }
               _isFirstRow = false;
               // A header row only defines columns. Without a header, the first row is also read
               // as data.
               if (aIsFirstRowHeader)
                  continue;
            }
            // Empty fields become DBNull. Non-empty fields are converted according to the column
            // type through GetNullOrData.
            DataRow _dRow = dt.NewRow();
            for (int i = 0; i < dt.Columns.Count; i++)
            {
               Type _dataType = dt.Columns[i].DataType;
               object _val = DBNull.Value;
               // Columns of a type not handled below keep DBNull whatever the field contains.
               if (_dataType == typeof(string))
               {
                  if (!string.IsNullOrEmpty(fields[i]))
                     _val = fields[i];
               }
               else if (_dataType == typeof(DateTime))
               {
                  if (!string.IsNullOrEmpty(fields[i]))
                     _val = GetNullOrData.GetDateTime(fields[i]);
               }
               else if (_dataType == typeof(decimal))
               {
                  if (!string.IsNullOrEmpty(fields[i]))
                     _val = GetNullOrData.GetDecimal(fields[i]);
               }
               else if (_dataType == typeof(short))
               {
                  if (!string.IsNullOrEmpty(fields[i]))
                     _val = GetNullOrData.GetInt16(fields[i]);
               }
               else if (_dataType == typeof(int))
               {
                  if (!string.IsNullOrEmpty(fields[i]))
                     _val = GetNullOrData.GetInt32(fields[i]);
               }
               _dRow[i] = _val;
            }
            dt.Rows.Add(_dRow);
         }
         return dt;
      }
   }
}
