/*
 * Static data methods for the column picker's ObjectDataSource and for report definition rows in
 * table prtl_sestavy. Each definition keeps its chosen columns as one comma-separated sloupce
 * value. Retrieve(int) expands that value into rows keyed name|index, and the list-editing Update,
 * Delete and Insert each read the current value, change the list in memory and write it back
 * whole. The remaining methods read, insert, update and delete whole definition rows through SQL
 * built by string concatenation, with _esc doubling single quotes inside literals. Update and
 * Insert cap the list length using _maxPocet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace AlriDor.WebControls
{
 [DataObject]
 public class VyberSloupcuData
 {
  #region data methods

  /// <summary>
  /// Each stored name becomes a row keyed name|index with poradi set to the index, so stored A,B
  /// gives A|0 with 0 and B|1 with 1. Carrying the index in the key lets Update and Delete locate a
  /// position even when names repeat. hlavicka stays empty because the item template looks headers
  /// up itself, and an empty stored value yields an empty table.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Select)]
  public static System.Data.DataTable Retrieve(int id)
  {
   System.Data.DataTable dt = new System.Data.DataTable();
   dt.Columns.Add("sloupec", typeof(string));
   dt.Columns.Add("hlavicka", typeof(string));
   dt.Columns.Add("poradi", typeof(int));

   string sql = Data.SqlPrikaz.ExecuteScalarString("select sloupce from prtl_sestavy where id=" + id.ToString(), "").Trim();
   if (sql != "")
   {
    string[] values = sql.Split(',');
    for (int i=0;i<values.Length;i++)
    {
     System.Data.DataRow dr = dt.Rows.Add();
     dr["sloupec"] = values[i]+"|" + i.ToString();
     dr["poradi"] = i;
    }

   }
   
   return dt;
  }
  /// <summary>
  /// Loads the definitions for one report and page; _nactiData adds a blank row when nothing
  /// matches.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Select)]
  public static System.Data.DataTable Retrieve(string sestava, string stranka)
  {
   return _nactiData(_createSelect(sestava, stranka));
  }

  /// <summary>
  /// Writes name and description only for positive ids, storing nulls as empty strings and
  /// Globals.User in uzivatel.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Select)]
  public static void Update(int id, string nazev, string popis)
  {
   if (id > 0)
   {
    if (nazev == null) nazev = "";
    if (popis == null) popis = "";
    Data.SqlPrikaz.ExecuteNonQuery("Update prtl_sestavy set nazev='" + _esc(nazev) + "', popis='" + _esc(popis) + "', uzivatel='" + Globals.User + "' where id=" + id.ToString());
   }
  }

  /// <summary>
  /// The id value is left as the {0} placeholder; InsertWithSerial receives the statement together
  /// with the table and key column names to supply it.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Insert)]
  public static void Insert(string sestava, string stranka, string nazev, string popis)
  {
   string sql = "insert into prtl_sestavy (id,sestava,stranka,nazev,popis,uzivatel) values({0},'"+_esc(sestava)+"','"+_esc(stranka)+"','"+_esc(nazev)+"','"+_esc(popis)+"','" + Globals.User+"')";

 
   Data.SqlPrikaz.InsertWithSerial(sql, "prtl_sestavy", "id");
  }

  /// <summary>
  /// Reads columns by position, so the select must list id, sestava, stranka, nazev, uzivatel,
  /// popis in that order; strings are trimmed and nulls replaced by the given defaults.
  /// </summary>
  private static System.Data.DataTable _nactiData(string sql)
  {
   System.Data.DataTable dt = _createTable();
   System.Data.IDataReader dr = null;

   try
   {
    dr = Data.SqlPrikaz.ExecuteReader(sql);

    while (dr.Read())
    {
     System.Data.DataRow row = dt.Rows.Add();
     row["id"] = Data.GetNullOrData.GetInt32(dr, 0);
     row["sestava"] =Data.GetNullOrData.GetString(dr, 1,"").Trim();
     row["stranka"] = Data.GetNullOrData.GetString(dr, 2, "").Trim();
     row["nazev"] = Data.GetNullOrData.GetString(dr, 3,"").Trim();
     row["uzivatel"] = Data.GetNullOrData.GetString(dr, 4,"").Trim();
     row["popis"] = Data.GetNullOrData.GetString(dr, 5,"").Trim();
    }
   }
   finally
   {
    // Runs even when reading throws, so the reader is closed and disposed on every path.
    if (dr != null)
    {
     if (!dr.IsClosed) dr.Close();

     dr.Dispose();
    }
   }

   // An empty result still returns one row with all fields null, so bound controls always get a
   // row.
   if (dt.Rows.Count == 0) dt.Rows.Add();


   return dt;
  }
  /// <summary>
  /// Vytvoreni selectu z predanych parametru
  /// </summary>
  /// <param name="id">ID</param>
  /// <returns>string SQL</returns>
  private static string _createSelect(int id)
  {
   return "select id, sestava, stranka, nazev, uzivatel, popis from prtl_sestavy where id=" + id.ToString();
  }
  /// <summary>
  /// Vytvoreni selectu z predanych parametru
  /// </summary>
  /// <param name="sestava">Sestava</param>
  /// <param name="stranka">Stránka</param>
  /// <returns>string SQL</returns>
  private static string _createSelect(string sestava, string stranka)
  {
   return "select id, sestava, stranka, nazev, uzivatel, popis  from prtl_sestavy where sestava='" + _esc(sestava) + "' and stranka='" + _esc(stranka) + "'";
  }

  /// <summary>
  /// Vytvoreni selectu z predanych parametru
  /// </summary>
  /// <param name="sestava">Sestava</param>
  /// <param name="stranka">Stránka</param>
  /// <param name="nazev">Název</param>
  /// <returns>string SQL</returns>
  private static string _createSelect( string sestava, string stranka, string nazev)
  {
   bool whr = false;
   System.Text.StringBuilder sb = new System.Text.StringBuilder();
   sb.Append("select id, sestava, stranka, nazev, uzivatel, popis, sloupec, poradi from prtl_sestavy ");
   if (!string.IsNullOrEmpty(sestava))
   {
    if (!whr)
     sb.Append(" where ");
    else
     sb.Append(" and ");
    sb.Append(" sestava='" + _esc(sestava) + "' ");
   }
   if (!string.IsNullOrEmpty(stranka))
   {
    if (!whr)
     sb.Append(" where ");
    else
     sb.Append(" and ");
    sb.Append(" stranka='" + _esc(stranka) + "' ");
   }
   if (!string.IsNullOrEmpty(nazev))
   {
    if (!whr)
     sb.Append(" where ");
    else
     sb.Append(" and ");
    sb.Append(" nazev='" +_esc(nazev)+ "' ");
   }
  
   return sb.ToString();
  }
  /// <summary>
  /// Vytvoreni DataTable pro data
  /// </summary>
  /// <returns>System.Data.DataTable</returns>
  private static System.Data.DataTable _createTable()
  {
   // Columns and their order mirror what _nactiData reads from the reader.
   System.Data.DataTable dt = new System.Data.DataTable();
   dt.Columns.Add("id", typeof(int));
   dt.Columns.Add("sestava", typeof(string));
   dt.Columns.Add("stranka", typeof(string));
   dt.Columns.Add("nazev", typeof(string));
   dt.Columns.Add("uzivatel", typeof(string));
   dt.Columns.Add("popis", typeof(string));
   return dt;
  }

  /// <summary>
  /// Doubles single quotes for use inside a quoted SQL literal; null passes through unchanged.
  /// </summary>
  private static string _esc(string s)
  {
   return s == null ? s : s.Replace("'", "''");
  }

  #endregion
  /// <summary>
  /// Moves one column to a new position, taking the old index from the key and the new one from
  /// poradi: stored A,B,C with key A|0 and poradi 2 removes A to give B,C, then inserts it at 2,
  /// giving B,C,A. Out-of-range indexes, or a target slot already holding the same name, leave the
  /// stored value untouched.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Update)]
  public static void Update(int id, string sloupec, string hlavicka, int poradi)
  {
   int staryIndex = -1;
   string sloupecCiste = VyberSloupcu.SloupecToSloupecAPoradi(sloupec, out staryIndex);

   string s =  Data.SqlPrikaz.ExecuteScalarString("select sloupce from prtl_sestavy where id=" + id.ToString(), "").Trim();
   string[] values = s.Split(',');
   List<string> vals = new List<string>(values);
   if (poradi < 0 || poradi >= vals.Count || staryIndex < 0 || staryIndex >= vals.Count) return;
   if (vals[poradi] == sloupecCiste) return;
   string valStare = vals[staryIndex];

   vals.RemoveAt(staryIndex);
   vals.Insert(poradi, valStare);
   // omezeni na počet sloupců
   if (vals.Count > _maxPocet)
    vals.RemoveRange(_maxPocet -1, vals.Count-_maxPocet+1);

   // A move keeps the count, so the trim above acts only on a list already over _maxPocet; with 21
   // entries RemoveRange(19, 2) leaves 19.
   string sloupce = string.Join(",", vals.ToArray());

   Data.SqlPrikaz.ExecuteNonQuery("update prtl_sestavy set sloupce='" + _esc(sloupce) + "' where id=" + id.ToString());
  }
  /// <summary>
  /// Removes the entry at the index carried in the key, e.g. B|1 on A,B,C leaves A,C; a key with no
  /// valid index, or an index past the end, changes nothing.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Delete)]
  public static void Delete(int id, string sloupec, int poradi)
  {
   if (id == 0 || string.IsNullOrEmpty(sloupec)) return;


   int staryIndex = -1;
   string sloupecCiste = VyberSloupcu.SloupecToSloupecAPoradi(sloupec, out staryIndex);

   string s = Data.SqlPrikaz.ExecuteScalarString("select sloupce from prtl_sestavy where id=" + id.ToString(), "").Trim();
   string[] values = s.Split(',');
   List<string> vals = new List<string>(values);
   if (staryIndex < 0 || staryIndex >= vals.Count) return;
   vals.RemoveAt(staryIndex);
   string[] valsArray = vals.ToArray();
   string sloupce = string.Join(",", valsArray);
   Data.SqlPrikaz.ExecuteNonQuery("update prtl_sestavy set sloupce='" + _esc(sloupce) + "' where id=" + id.ToString());

  }




  /// <summary>
  /// Deletes the whole definition row.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Delete)]
  public static void Delete(int id)
  {
   Data.SqlPrikaz.ExecuteNonQuery("delete from prtl_sestavy where id=" + id.ToString());
  }
  /// <summary>
  /// Delegates to Delete(int) with the same id.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Delete)]
  public static void Delete(int id, string uzivatel)
  {
   Delete(id);
  }

  /// <summary>
  /// Appends only names not already stored, testing against comma-wrapped strings so that A does
  /// not match inside AB: stored A,B plus B,C gives A,B,C. When nothing is stored yet, the new
  /// names are taken as they are.
  /// </summary>
  [DataObjectMethod(DataObjectMethodType.Insert)]
  public static void Insert(int id, string sloupce, int poradi)
  {
   if (id == 0 || string.IsNullOrEmpty(sloupce)) return;

   string set = "";

   string s = Data.SqlPrikaz.ExecuteScalarString("select sloupce from prtl_sestavy where id=" + id.ToString(), "").Trim();
   string[] values = sloupce.Split(',');
   string vset = "";
   for (int i = 0; i < values.Length; i++)
   {
    if (Convert.ToString("," + s + ",").IndexOf("," + values[i] + ",") < 0)
     vset += values[i] + ",";
   }
   if (vset.Length > 0)
    vset = vset.Substring(0, vset.Length - 1);

   if (!string.IsNullOrEmpty(s))
   {
    set = s;
    if (vset.Length  >0) set = set + "," + vset;
   }
   else set = vset;
   // omezeni na počet sloupců
   values = set.Split(',');
   // Keeps only the first _maxPocet names, so the names appended last are the ones dropped.
   if (values.Length>_maxPocet)
   {
    string vset2 = "";
    for (int i = 0; i < values.Length && i<_maxPocet; i++)
    {
     vset2 += values[i] + ",";
    }
    vset2 = vset2.Substring(0, vset2.Length - 1);
    set = vset2;
   }

   Data.SqlPrikaz.ExecuteNonQuery("update prtl_sestavy set sloupce='" + _esc(set) + "' where id=" + id.ToString());


  }
  /// <summary>
  /// Upper bound on the number of stored column names, read by Update and Insert.
  /// </summary>
  static int _maxPocet = 20;

 }
}
