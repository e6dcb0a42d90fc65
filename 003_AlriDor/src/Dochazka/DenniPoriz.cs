/*
 * Data-bound source for daily attendance entry: Insert first looks up a wage type for the employee
 * number and day, then forwards it with every entered field to PorizeniDen.UpdateDen. Prehled
 * returns Dch_Casy.Get rows for a date range and batch, and Dummy gives an empty table.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor.Dochazka
{
  [System.ComponentModel.DataObject]
  public class DenniPoriz
  {

    [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
    public static void Insert(DateTime den, string davka, decimal os_cislo, string stred, int kod,
                              decimal? sazba, decimal? castka, int? hod_od, int? min_od, int? hod_do, int? min_do, int? doba_hod, int? doba_min)
    {
      string parms;
      short mzda_druh;

      // mzda_druh is set only through this out parameter and must be filled before UpdateDen,
      // which takes it as its second argument.
      AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, den, out mzda_druh);

      parms = null;
      PorizeniDen.UpdateDen(os_cislo, mzda_druh, den, kod, hod_od, min_od, hod_do, min_do, doba_hod, doba_min, stred, davka, null, sazba, castka, parms, "|", "|");
    }

    /// <summary>
    /// Registered as a Select method, yet it returns a new table with no columns and no rows.
    /// </summary>
    [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
    public static DataTable Dummy()
    {
      // Prazdna data  
      return new DataTable();
    }

    [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
    public static DataTable Prehled(DateTime dat_od, DateTime dat_do, string davka)
    {

      // The range and batch are passed to Dch_Casy.Get unchanged.
      return Dch_Casy.Get( dat_od, dat_do, davka); 

    }


  }

}
