/*
 * Keeps per-worker exceptions to row-level access rules in table prtl_radprava_vyj, each row
 * pairing an os_cislo with a typ_prav code. TypyPrav maps those codes to display texts, and Nacti
 * joins the exceptions to pracovnici to add names and that text. Vloz, Smaz and Uprav change rows
 * for one worker, and Vyjimka returns one worker's code.
 */
namespace AlriDor.Prava
{
  using Data;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Data;

  /// <summary>
  /// RadkovePravaVyjimky - výjimky řádkových práv pro jednotlivé pracovníky
  /// </summary>
  [DataObject]
  public class RadkovePravaVyjimky
  {
    #region Typy prav
    [DataObjectMethod(DataObjectMethodType.Select)]
    public Dictionary<int, string> TypyPrav()
    {
      // The keys are the typ_prav codes stored in prtl_radprava_vyj, and Nacti uses this map to
      // fill typ_prav_text.
      return new System.Collections.Generic.Dictionary<int, string>() { { 1, "[%Standard%]" }, { 2, "[%Systemizace%]" }, { 3, "[%Všichni%]" }, { 4, "Active Directory" }, { 104, "[%AD jen přímý podřízení%]" }, { 5, "[%Seznam%] ([%Více IČO%])" }, { 6, "[%Organizační struktura%]" } };        
    }
    #endregion
    #region CRUD operace + nacteni
    [DataObjectMethod(DataObjectMethodType.Select)]
    public DataTable Nacti()
    {
      DataTable dt = new DataTable();
      dt.Columns.Add("os_cislo", typeof(decimal));
      dt.Columns.Add("prijmeni", typeof(string));
      dt.Columns.Add("jmeno", typeof(string));
      dt.Columns.Add("typ_prav", typeof(int));
      dt.Columns.Add("typ_prav_text", typeof(string));      
      Dictionary<int, string> typyprav = TypyPrav();
      // The left outer join keeps exceptions whose os_cislo has no row in pracovnici, so their
      // name columns are read from null values.
      using( IDataReader reader = SqlPrikaz.ExecuteReader("select v.os_cislo, v.typ_prav, z.prijmeni, z.jmeno from prtl_radprava_vyj v left outer join pracovnici z on (v.os_cislo = z.os_cislo) order by v.os_cislo")){
      while(reader.	Read()){
        DataRow dr = dt.NewRow();
        dr["os_cislo"] = GetNullOrData.GetDbDecimal(reader, 0);
        dr["prijmeni"] = GetNullOrData.GetDbString(reader, 2);
        dr["jmeno"] = GetNullOrData.GetDbString(reader, 3);
        // A null code reads as 0. A code of 0 or below leaves typ_prav and typ_prav_text unset. A
        // code missing from TypyPrav, e.g. 7, sets typ_prav but leaves the text unset.
        int typ_prav = GetNullOrData.GetInt32(reader, 1, 0);
        if (typ_prav > 0)
        {
          dr["typ_prav"] = typ_prav;
          if (typyprav.ContainsKey(typ_prav))
            dr["typ_prav_text"] = typyprav[typ_prav];
        }
        dt.Rows.Add(dr);
      } // end while
      reader.Close();
      }
      return dt;
    }
    [DataObjectMethod(DataObjectMethodType.Insert)]
    public void Vloz(decimal os_cislo, int typ_prav)
    {
      SqlPrikaz.ExecuteNonQuery("insert into prtl_radprava_vyj (os_cislo, typ_prav) values (" + os_cislo.ToString() + "," + typ_prav.ToString() + ")");
    }
    [DataObjectMethod(DataObjectMethodType.Delete)]
    public void Smaz(decimal os_cislo)
    {
      SqlPrikaz.ExecuteNonQuery("delete from prtl_radprava_vyj where os_cislo = " + os_cislo.ToString());
    }
    [DataObjectMethod(DataObjectMethodType.Update)]
    public void Uprav(decimal os_cislo, int typ_prav)
    {
      // Uprav deletes every row for os_cislo and then inserts one new row, as two separate
      // statements.
      this.Smaz(os_cislo);
      this.Vloz(os_cislo,typ_prav);
    }
    #endregion
    #region prace 
    /// <summary>
    ///   vrati definici radkoveho pristupu pro daneho pracovnika.
    ///   Kdyz se nenajde, vraci -1
    /// </summary>
    public static int Vyjimka(decimal osCislo)
    {
      return SqlPrikaz.ExecuteScalarInt32("select typ_prav from prtl_radprava_vyj where os_cislo = " + osCislo.ToString(), -1);
    }      
    #endregion
  }
}
