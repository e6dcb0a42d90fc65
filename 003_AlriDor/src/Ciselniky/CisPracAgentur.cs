/*
 * Code list of persons of type 'pa'. Retrieve loads all of them into an id/name table. Nazev
 * returns one name by id and can cache it under a key built from _key_cache and the id. CelyNazev
 * takes the id as text and calls Nazev with caching turned on.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Ciselniky
{
    public class CisPracAgentur : CisBaseDb
    {
        public override string SelectNazev
        {
            // This query is keyed by @id_osoby, which Nazev supplies.
            get { return @"select O.nazev from osoby O, osoby_typ T  where O.id_osoby = T.id_osoby  and T.typ = 'pa'  and O.id_osoby=@id_osoby"; }
        }

        public DataTable Retrieve(bool emptyRow)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("id_osoby", typeof(int));
            dt.Columns.Add("nazev", typeof(string));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(@" select O.id_osoby, O.nazev from osoby O, osoby_typ T  where O.id_osoby = T.id_osoby  and T.typ = 'pa' "))
            {
                // The optional empty row is added first, so it stays above the loaded rows.
                if (emptyRow)
                    dt.Rows.Add();

                while(dr.Read())
                {
                    DataRow row = dt.Rows.Add();
                    row["id_osoby"] = GetNullOrData.GetInt32(dr, 0);
                    row["nazev"] = GetNullOrData.GetString(dr, 1, "").Trim();
                }
            }
            return dt;
        }

        public string Nazev(int id_osoby, int cache_min = 0)
        {
            string nazev = String.Empty;

            object cache = null;
            // Any positive cache_min turns on both the cache lookup and the store below.
            if (cache_min > 0)
            {
                cache = CacheInfo.GetItemFromCache(_key_cache + id_osoby.ToString());
            }

            if (cache != null)
                return cache.ToString();

            ParametryPrikazu pm = new ParametryPrikazu
            {
                new VelmeZo("id_osoby", DbType.Int32, id_osoby)
            };

            nazev = SqlPrikaz.ExecuteScalar<string>(this.SelectNazev
                    ,String.Empty, ref pm ).Trim();
            // Only non-empty names are cached, so an id with no name is queried again on every
            // call.
            if (!String.IsNullOrEmpty(nazev) && cache_min > 0)
                CacheInfo.AddItemToCache(_key_cache + id_osoby.ToString(), nazev);
            
            return nazev;
        }

        public override string CelyNazev(string cislo)
        {
            int id_osoby;
            // Text that is not an integer, such as "abc", raises ArgumentException instead of
            // returning an empty name.
            if(int.TryParse(cislo,out id_osoby))
                return Nazev(id_osoby,1);
            else
                throw new ArgumentException("Argument cislo nelze zkonvertovat na Int32");
        }

        #region Cache
        private static string _key_cache = "prac_agentura_nazev_";
        #endregion
    }
}
