using System;

namespace AlriDor.Ciselniky
{
	/// <summary>
	/// A base class for classes representing a dictionary table, e.g. 
	/// lists of possible Verzes of insurance,  institutions, regions.
	/// </summary>
	public abstract class CisBaseDb : CisBase
	{
        #region Public Members

		public abstract string SelectNazev { get;}

        /// <summary>
        /// Returns the 'cislo - nazev' string from a table.
        /// If the primary key is 'apple' and 'name' is 'red' it returns "apple - red".
        /// </summary>
        public override string CelyNazev(string cislo)
        {
            // Throws on null, unlike Nazev. When no name is found, only the trimmed key is
            // returned, without a separator.
            cislo = cislo.Trim();
            string ret = cislo;
            string nazev = Nazev(cislo);
            if(nazev.Length>0)
                ret += " - " + nazev;

            return ret;
        }

        
        /// <summary>
        /// Returns the name belonging to the provided numeric key.
        /// </summary>
        /// <param name="cislo">Numeric key</param>
        public override string Nazev(string cislo)
        {
            // The key is trimmed because keys entered with spaces would otherwise find no match
            // and return an empty string.
            if (cislo != null)
                cislo = cislo.Trim(); // pokud se zadají mezery v číselníku typu 06(ceska sporitelna) tak vrací prazdný string

            if(cislo == null || cislo.Length == 0) 
                return String.Empty;

            // Single quotes are doubled because the key is placed straight into the SQL text.
            return Data.SqlPrikaz.ExecuteScalarStringPreklad(SelectNazev.Replace("@cislo", cislo.Replace("'", "''")), String.Empty).Trim();
        }

        #endregion
    }    
}
