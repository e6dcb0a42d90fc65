/*
 * Reads and writes the lines of one schema in the schemata_radky table, each holding an item code,
 * a type and, when read, a description. Retrieve loads the item descriptions from RadOrgChartLoad
 * once and attaches them to rows ordered by c_radku. The Insert overloads write rows one at a
 * time, and Delete removes every row of a schema.
 */
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using System;

namespace AlriDor.Systemizace
{
  /// <summary>
  /// Pomocná třída pro tabulku SCHEMATA_RADKY.
  /// </summary>
  [Author("AB", "2015-03-16")]
  public class Schemata_radky
  {
    /// <summary>
    /// Načte všechny záznamy patřící danému schematu.
    /// </summary>
    /// <param name="id_schema"></param>
    /// <returns></returns>
    public static List<Str_schemata_radky> Retrieve(int id_schema) {
      // Descriptions are loaded once per call, not once per row.
      var osNames = RadOrgChartLoad.GetAllRadky();
      List<Str_schemata_radky> retVal = new List<Str_schemata_radky>();

      using (var datar = SqlPrikaz.ExecuteReader(
        "select id,c_radku, polozka, typ from schemata_radky " +
        " where id_schema=" + SqlPrikaz.ValueToString(id_schema) + " order by c_radku ", null)) {
        while (datar.Read()) {
          Str_schemata_radky it = new Str_schemata_radky();
          it.id = GetNullOrData.GetInt32(datar, 0, 0);
          it.id_schema = id_schema;
          it.c_radku = GetNullOrData.GetInt32(datar, 1, 0);
          it.polozka = GetNullOrData.GetString(datar, 2, string.Empty).Trim();
          it.typ = GetNullOrData.GetString(datar, 3, string.Empty).Trim();
          // When several entries share the item code, the last one supplies the description.
          it.polozka_popis = osNames.FindLast(all => all.polozka == it.polozka).polozka_popis;
          retVal.Add(it);
        }
      }
      return retVal;
    }


    /// <summary>
    /// Uloží položku do databáze.
    /// </summary>
    public static void Insert(Str_schemata_radky it) {
      // Rows with an empty item are skipped without writing anything.
      if (!string.IsNullOrEmpty(it.polozka)) {
        // The type is derived from the numeric item code and overrides any typ already set: 100000
        // or more gives "z", while 42 gives "p". A non-numeric code makes Convert.ToInt64 throw
        // before anything is written.
        if (Convert.ToInt64(it.polozka) >= 100000) {
          it.typ = "z";
        } else {
          it.typ = "p";
        }
        // The id is left as the {0} placeholder for InsertWithSerial, which receives the table and
        // key column names. The current user and a DateTimeToString17 timestamp are stored with
        // the row.
        SqlPrikaz.InsertWithSerial("insert into schemata_radky (id, id_schema, c_radku, polozka, typ, uzivatel, datum_cas) " +
            " values ({0}," +
            SqlPrikaz.ValueToString(it.id_schema) + "," +
            SqlPrikaz.ValueToString(it.c_radku) + "," +
            SqlPrikaz.ValueToString(it.polozka) + "," +
            SqlPrikaz.ValueToString(it.typ) + "," +
            SqlPrikaz.ValueToString(Globals.User) + "," +
            SqlPrikaz.ValueToString(F_DateTime.DateTimeToString17(DateTime.Now)) + ")",
            "schemata_radky", "id", true);
      }
    }


    /// <summary>
    /// Smaže záznamy patřící danému schematu
    /// </summary>
    /// <param name="id_schemata"></param>
    public static void Delete(int id_schemata) {
      SqlPrikaz.ExecuteNonQuery("delete from schemata_radky where id_schema=" + SqlPrikaz.ValueToString(id_schemata), true);
    }


    /// <summary>
    /// Inserts in list order through the single-row Insert, so empty items are skipped here too.
    /// </summary>
    public static void Insert(List<Str_schemata_radky> list) {
      foreach (Str_schemata_radky it in list) {
        Insert(it);
      }
    }

  }

  /// <summary>
  /// One schemata_radky row. polozka_popis is filled only by Retrieve and is never written back.
  /// </summary>
  public class Str_schemata_radky
  {
    public int id { get; set; }
    public int id_schema { get; set; }
    public long c_radku { get; set; }
    public string polozka { get; set; }
    public string polozka_popis { get; set; }
    public string typ { get; set; }
    public string uzivatel { get; set; }
    public DateTime datum_cas { get; set; }
  }
}
