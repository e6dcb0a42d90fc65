using System;
using System.Data;

namespace AlriDor.PB.DataStore
{
    /// <summary>
    /// Trida pro praci s <see cref="System.Data.DataTable"/> zavadejici
    /// metody pro prochazeni "radku" DataTable a metody pro pristup k datovym
    /// polozkam v Datatable. Tato trida odstinuje zdrojovy kod od komplikovane
    /// struktury DataTable.
    /// </summary>
	public static class DataStore
    {
        #region Set operators

        /// <summary>
        /// Vraci pocet datovych radku <see cref="System.Data.DataTable"/>.
        /// </summary>
        /// <param name="table">Datova tabulka, jejiz poce datovych radku
        /// se ma zjistit..</param>
        /// <returns>Pocet datovych radku <see cref="System.Data.DataTable"/>.</returns>
        public static int RowCount(this DataTable table)
        {
            // The row numbers taken by the other helpers in this class are 1-based, so the count
            // equals the number of the last row.
            return table.Rows.Count;
        }

        /// <summary>
        /// Prida radku pred radek "beforerow" a vraci cislo vlozeneho radku.
        /// Pokud je "beforerow" rovno 0 vlozi se radek za posledni radek tabulky.
        /// </summary>
        /// <param name="table">Datova tabulka, do ktere se ma vlozit novy radek.
        /// </param>
        /// <param name="beforerow">Cislo radku pred kterym se ma vlozit novy
        /// datovy radek do <see cref="System.Data.DataTable"/>. Prazdnou hodnotu "beforerow"je
        /// nutne nahradit hodnotou 0. Hodnota 0 znamena, ze se novy radek attachuje
        /// za posledni radek,</param>
        /// <returns>Cislo radku do ktereho byl vlozen novy radek.</returns>
        public static int InsertRow(this DataTable table, int beforerow)
        {
            // Row numbers in and out of this method are 1-based. The value 0 means "append" rather
            // than a row position.
            DataRow row = null;

            if (beforerow == 0)
            {
                row = table.NewRow();
                // The new row's first column is set to DBNull explicitly, whatever that column's
                // default value would be. The other columns keep their defaults.
                row[0] = DBNull.Value;
                table.Rows.Add(row);
                // After an append, the row count is the 1-based number of the new row. Example: a
                // table with 4 rows gets a 5th row and 5 is returned.
                return table.Rows.Count;
            }
            else
            {
                row = table.NewRow();
                row[0] = DBNull.Value;
                // The 1-based position becomes a 0-based index. The new row takes position
                // "beforerow" and the rows from there on move down by one. Example: with 3 rows
                // and beforerow 2, the new row becomes row 2 and the old row 2 becomes row 3.
                table.Rows.InsertAt(row, beforerow - 1);
                // The returned number is the requested position itself. A beforerow larger than
                // the row count does not raise an error here, because InsertAt appends in that
                // case, but the number returned then does not match where the row landed.
                return beforerow;
            }
        }

        /// <summary>
        /// Maze radek, kterz je ulozen na radek pod cislem "row".
        /// </summary>
        /// <param name="table">Tabulka obsahujici mazany radek</param>
        /// <param name="row">Cislo postu ktery je ke smazani.</param>
        /// <returns>Pocet odebranych radku (vzdy 1)</returns>
        public static int DeleteRow(this DataTable table, int row)
        {
            // Takes a 1-based row number. A row 0, or a number greater than the row count, makes
            // RemoveAt throw, so the constant 1 is only returned after a real removal.
            table.Rows.RemoveAt(row - 1);
            return 1;
        }

        /// <summary>
        /// Vraci hodnotu ze sloupce "column" a radku "row". Hodnota je vracena v nullable datovem typu.
        /// V prazdne hodnote (DBNull) je vracena hodnota null.
        /// </summary>
        /// <param name="table">Datova tabulka obsahujici hodnotu hledaneho
        /// sloupce.</param>
        /// <param name="row">Radek, jehoz datova hodnota se ma vyhledat.</param>
        /// <param name="column">Sloupce, jehoz datova hodnota se ma vyhledat.</param>
        /// <returns>Datova hodnota sloupce hledaneho sloupce.</returns>
        public static Nullable<int> GetItemNumber(this DataTable table, int row, string column)
        {
            // Row numbers are 1-based here as well. The DBNull test must run before the cast,
            // because unboxing DBNull to a nullable type throws.
            if (Convert.IsDBNull(table.Rows[row - 1][column]))
            {
                return null;
            }

            // This is an unboxing cast, not a conversion, so the column must hold Int32 values. A
            // decimal or long column throws InvalidCastException even when the value would fit.
            return (int?)table.Rows[row - 1][column];
        }

        /// <summary>
        /// Vraci hodnotu ze sloupce "column" a radku "row". Hodnota je vracena v nullable datovem typu.
        /// V prazdne hodnote (DBNull) je vracena hodnota null.
        /// </summary>
        /// <param name="table">Datova tabulka obsahujici hodnotu hledaneho
        /// sloupce.</param>
        /// <param name="row">Radek, jehoz datova hodnota se ma vyhledat.</param>
        /// <param name="column">Sloupce, jehoz datova hodnota se ma vyhledat.</param>
        /// <returns>Datova hodnota sloupce hledaneho sloupce.</returns>
        public static Nullable<decimal> GetItemDecimal(this DataTable table, int row, string column)
        {
            if (Convert.IsDBNull(table.Rows[row - 1][column]))
            {
                return null;
            }

            // The column must hold decimal values exactly. An int or double column throws
            // InvalidCastException here.
            return (decimal?)table.Rows[row - 1][column];
        }

        /// <summary>
        /// Vraci hodnotu ze sloupce "column" a radku "row". Hodnota je vracena v datovem typu string.
        /// V prazdne hodnote (DBNull) je vracena hodnota null.
        /// </summary>
        /// <param name="table">Datova tabulka obsahujici hodnotu hledaneho
        /// sloupce.</param>
        /// <param name="row">Radek, jehoz datova hodnota se ma vyhledat.</param>
        /// <param name="column">Sloupce, jehoz datova hodnota se ma vyhledat.</param>
        /// <returns>Datova hodnota sloupce hledaneho sloupce.</returns>
        public static string GetItemString(this DataTable table, int row, string column)
        {
            if (Convert.IsDBNull(table.Rows[row - 1][column]))
            {
                return null;
            }
            // The column must hold strings. Other column types are not converted to text.
            return (string)table.Rows[row - 1][column];
        }

        /// <summary>
        /// Vraci hodnotu ze sloupce "column" a radku "row". Hodnota je vracena v nullable datovem typu.
        /// V prazdne hodnote (DBNull) je vracena hodnota null.
        /// </summary>
        /// <param name="table">Datova tabulka obsahujici hodnotu hledaneho
        /// sloupce.</param>
        /// <param name="row">Radek, jehoz datova hodnota se ma vyhledat.</param>
        /// <param name="column">Sloupce, jehoz datova hodnota se ma vyhledat.</param>
        /// <returns>Datova hodnota sloupce hledaneho sloupce.</returns>
        public static Nullable<DateTime> GetItemDate(this DataTable table, int row, string column)
        {
            if (Convert.IsDBNull(table.Rows[row - 1][column]))
            {
                return null;
            }
            // Returns the full stored DateTime. Any time part is not stripped, so this does the
            // same as GetItemDateTime.
            return (DateTime?)table.Rows[row - 1][column];
        }

        /// <summary>
        /// Vraci hodnotu ze sloupce "column" a radku "row". Hodnota je vracena v nullable datovem typu.
        /// V prazdne hodnote (DBNull) je vracena hodnota null.
        /// </summary>
        /// <param name="table">Datova tabulka obsahujici hodnotu hledaneho
        /// sloupce.</param>
        /// <param name="row">Radek, jehoz datova hodnota se ma vyhledat.</param>
        /// <param name="column">Sloupce, jehoz datova hodnota se ma vyhledat.</param>
        /// <returns>Datova hodnota sloupce hledaneho sloupce.</returns>
        public static Nullable<DateTime> GetItemDateTime(this DataTable table, int row, string column)
        {
            if (Convert.IsDBNull(table.Rows[row - 1][column]))
            {
                return null;
            }
            return (DateTime?)table.Rows[row - 1][column];
        }

        /// <summary>
        /// Vraci hodnotu ze sloupce "column" a radku "row". Hodnota je vracena v datovem typu bool.
        /// V prazdne hodnote (DBNull) je vracena hodnota null.
        /// </summary>
        /// <param name="table">Datova tabulka obsahujici hodnotu hledaneho
        /// sloupce.</param>
        /// <param name="row">Radek, jehoz datova hodnota se ma vyhledat.</param>
        /// <param name="column">Sloupce, jehoz datova hodnota se ma vyhledat.</param>
        /// <returns>Datova hodnota sloupce hledaneho sloupce.</returns>
        public static Nullable<bool> GetItemBool(this DataTable table, int row, string column)
        {
            if (Convert.IsDBNull(table.Rows[row - 1][column]))
            {
                return null;
            }
            else
            {
                // The column must hold bool values. A numeric 0 or 1 column throws
                // InvalidCastException.
                return (bool?)table.Rows[row - 1][column];
            }
        }

        /// <summary>
        /// Nastavuje datovou hodnotu sloupce "column" a "row" na hodnotu "value".
        /// Datova hodnota "value" je predana v datovem typu object. Pokud datovy typ
        /// sloupce "column" pozaduje jiny datovy typ, dojde k jeho konverzi.
        /// </summary>
        /// <param name="table">Datova tabulka obsahujici hodnotu hledaneho
        /// sloupce.</param>
        /// <param name="row">Radek, jehoz datova hodnota se ma nastavit.</param>
        /// <param name="column">Sloupce, jehoz datova hodnota se ma nastavit.</param>
        /// <param name="value">Datova hodnota, na kterou se ma nastavit datova
        /// hodnota "column".</param>
        public static void SetItem(this DataTable table, int row, string column, object value)
        {
            // The row number is 1-based. DataRow rejects a value that the column type cannot
            // accept, and DBNull.Value may be passed to clear the item.
            table.Rows[row - 1][column] = value;
        }
        #endregion
    }
}
