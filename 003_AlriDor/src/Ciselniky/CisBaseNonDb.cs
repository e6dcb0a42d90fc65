using System;
using System.Data;
using AlriDor.Obecne;

namespace AlriDor.Ciselniky
{
    /// <summary>
    /// CisBaseNonDb - třída pro implementaci číselníky hardcode  
    /// </summary>
    public abstract class CisBaseNonDb : CisBaseDb
    {
        private DataTable _table;

        /// <summary>
        /// Konstruktor třídy CisBaseNonDb
        /// </summary>
        public CisBaseNonDb()
        {
            // SetData is called from the base constructor, so it runs before the subclass
            // constructor body. Overrides must not rely on fields that the subclass sets there.
            _createTable();
            SetData();
        }

        /// <summary>
        /// Tabulka
        /// </summary>
        public DataTable Tabulka
        {
            get
            {
                return _table;
            }
        }

        /// <summary>
        /// Hard-coded lists have no query; Nazev reads the table above.
        /// </summary>
        public override string SelectNazev => null;

        #region Public Members

        /// <summary>
        /// Returns the name belonging to the provided numeric key.
        /// </summary>
        /// <param name="cislo">Numeric key</param>
        public override string Nazev(string cislo)
        {
            // The check uses the trimmed key, but the lookup below uses the key untrimmed, so a
            // key with padding finds no row and returns an empty string.
            if (cislo == null || cislo.Trim().Length == 0)
                return String.Empty;

            // Single quotes are doubled to escape them in the DataTable filter expression. If
            // several rows share a key, the first one wins.
            DataRow[] rows = _table.Select("cislo='" + cislo.Replace("'", "''") + "'");

            if(rows.Length==0)
            	return "";
            else
                return rows[0]["nazev"].ToString();
        }

        /// <summary>
        /// Returns the 'cislo-nazev' string from a table.
        /// If the primary key is 'apple' and 'name' is 'red' it returns "apple-red".
        /// </summary>
        /// <param name="cislo">Klíč položky</param>
        public override string CelyNazev(string cislo)
        {
            // Unlike CisBaseDb, this always adds the "-" separator. An unknown key "x" gives "x-".
            return cislo + "-" + Nazev(cislo);
        }

        /// <summary>
        /// Vrací celou tabulku pro použití v Telerik control
        /// </summary>
        public virtual DataTable GetData()
        {
            return _table;
        }

        #endregion

        /// <summary>
        /// Metoda pro vytvoreni tabulky
        /// </summary>
        private void _createTable()
        {
            _table = new DataTable();
            _table.Columns.Add("cislo", typeof(string));
            _table.Columns.Add("nazev", typeof(string));
        }

        /// <summary>
        /// Metoda pro vyplneni dat
        /// </summary>
        /// <param name="cislo">Klíč položky</param>
        /// <param name="nazev">Název položky</param>
        virtual protected void Add(string cislo, string nazev)
        {
            // Keys are not checked for duplicates, so a repeated cislo adds a second row that
            // Nazev never returns.
            DataRow row = _table.Rows.Add();
            row["cislo"] = cislo;
            row["nazev"] = nazev;
        }
        public abstract void SetData();
    }
}
