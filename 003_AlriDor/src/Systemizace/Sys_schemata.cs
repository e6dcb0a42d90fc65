/*
 * Reads and maintains the sys_schemata table of schemas. The prava and pm_vsechny flags are stored
 * as integers 1 or 0 and read back as booleans, where only 1 means true. Retrieve returns all
 * schemas as a DataTable ordered by name, and the RetriveStruct overloads return one or all of
 * them as str_schema objects. Insert, Update and Delete use named parameters, and Insert and
 * Update also record the current user and a text timestamp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;

namespace AlriDor.Systemizace
{
  /// <summary>
  /// Kancelář.
  /// Pomocná třída pro tabulku SYS_SCHEMATA.
  /// </summary>
  [Author("AB", "2015-03-16")]
  public class Sys_schemata
  {
    /// <summary>
    /// Načte všechny schemata.
    /// </summary>
    /// <returns></returns>
    public static DataTable Retrieve() {
      // Columns are declared up front, so the table keeps its shape even when no row is read.
      DataTable retVal = new DataTable();
      retVal.Columns.Add("id", typeof(Int32));
      retVal.Columns.Add("nazev", typeof(String));
      retVal.Columns.Add("prava", typeof(System.Boolean));
      retVal.Columns.Add("pm_vsechny", typeof(System.Boolean));
      retVal.Columns.Add("spec_datum", typeof(string));


      using (var datar = SqlPrikaz.ExecuteReader
        ("select id, nazev, prava, pm_vsechny, spec_datum from sys_schemata order by nazev", null))
      {
        while (datar.Read()) {
          DataRow row = retVal.Rows.Add();

          row["id"] = GetNullOrData.GetDbInt32(datar, 0);
          row["nazev"] = GetNullOrData.GetDbString(datar, 1);


          // A null flag reads as 0 and becomes false, and any value other than 1 is false as well.
          Int32 iPrava = GetNullOrData.GetInt32(datar, 2, 0);
          row["prava"] = iPrava == 1;

          iPrava = GetNullOrData.GetInt32(datar, 3, 0);
          row["pm_vsechny"] = iPrava == 1;
          row["spec_datum"] = GetNullOrData.GetDbString(datar, 4);
        }
      }

      return retVal;
    }
    //-------------------------------------------------------------------------

    public static str_schema RetriveStruct(int id_schema) {
      // If no schema has this id, a default object is returned with id 0 and nothing else set.
      str_schema schema = new str_schema();
			using (var datar = SqlPrikaz.ExecuteReader("select nazev, prava, datum_od, datum_do, pm_vsechny, spec_datum from sys_schemata where id=" + SqlPrikaz.ValueToString(id_schema), null)) {
				if (datar.Read()) {
					schema.id = id_schema;
					schema.nazev = GetNullOrData.GetString(datar, 0, string.Empty).Trim();
					int iPrava = GetNullOrData.GetInt32(datar, 1, 0);
					schema.prava = iPrava == 1;
					schema.datum_od = GetNullOrData.GetDateTime(datar, 2);
					schema.datum_do = GetNullOrData.GetDateTime(datar, 3);
					iPrava = GetNullOrData.GetInt32(datar, 4, 0);
					schema.pm_vse = iPrava == 1;
					schema.spec_datum = GetNullOrData.GetString(datar, 5);					
				}
			}
			return schema;
    }

    public static List<str_schema> RetriveStruct() {
      List<str_schema> retVal = new List<str_schema>(); 
			// Lists every schema without ordering and without spec_datum, which stays null in each
			// returned object.
			using (var datar = SqlPrikaz.ExecuteReader("select id, nazev, prava, datum_od, datum_do, pm_vsechny from sys_schemata", null)) {
				while (datar.Read()) {
          str_schema schema = new str_schema();
					schema.id = GetNullOrData.GetInt32(datar, 0, 0);
					schema.nazev = GetNullOrData.GetString(datar, 1, "").Trim();
					int iPrava = GetNullOrData.GetInt32(datar, 2, 0);
					schema.prava = iPrava == 1;
					schema.datum_od = GetNullOrData.GetDateTime(datar, 3);
					schema.datum_do = GetNullOrData.GetDateTime(datar, 4);
					iPrava = GetNullOrData.GetInt32(datar, 5, 0);
					schema.pm_vse = iPrava == 1;

          retVal.Add(schema);
				}
			}
			return retVal;
    }
    //-------------------------------------------------------------------------

    /// <summary>
    /// Vloží nový záznam.
    /// </summary>
    /// <param name="nazev"></param>
    /// <param name="prava">True pokud je nutné k pravům.</param>
    /// <param name="pm_vse">True pokud je potřeba mít oprávnění na všechny podřízená místa.</param>
    public static Int32 Insert(string nazev, bool prava, bool pm_vse, DateTime? datum_od, DateTime? datum_do, string specDatum) {
      // Each flag starts at 1 and drops to 0 when false, matching the 1/0 encoding the readers
      // expect.
      int ipr = 1;
      int ipr2 = 1;
      if (!prava) {
        ipr = 0;
      }
      if (!pm_vse) {
        ipr2 = 0;
      }
      // {0} is left for InsertWithSerial to fill the id column; every other value goes in as a
      // named parameter.
      string cmd = "insert into sys_schemata(id, nazev, datum_od, datum_do, prava, pm_vsechny, uzivatel, datum_cas, spec_datum) " + 
        " values ({0}, @nazev, @datum_od, @datum_do, @prava, @pm_vse, @uzivatel, @datum_cas, @spec_datum)";
      // The two dates are typed DbType.Date, and the change timestamp is stored as text produced
      // by DateTimeToString17.
      ParametryPrikazu prms = new ParametryPrikazu {
          new VelmeZo("nazev", DbType.String, nazev),
          new VelmeZo("datum_od", DbType.Date, datum_od),
          new VelmeZo("datum_do", DbType.Date, datum_do),
          new VelmeZo("prava", DbType.Int32, ipr),
          new VelmeZo("pm_vse", DbType.Int32, ipr2),
          new VelmeZo("uzivatel", DbType.String, Globals.User),
          new VelmeZo("datum_cas", DbType.String, F_DateTime.DateTimeToString17(DateTime.Now)),
          new VelmeZo("spec_datum", DbType.String, specDatum)
        };
      // Returns the Int32 that InsertWithSerial gives back for the new row.
      return SqlPrikaz.InsertWithSerial(cmd, "sys_schemata", "id", true, prms);
    }


    /// <summary>
    /// Vloží nový záznam.
    /// </summary>
    /// <param name="sch"></param>
    public static Int32 Insert(str_schema sch) {
      // Only the name, flags, dates and spec_datum of sch are passed on. Its id, uzivatel and cas
      // are not used, since the user and time are taken at insert.
      return Insert(sch.nazev, sch.prava, sch.pm_vse, sch.datum_od, sch.datum_do, sch.spec_datum);
    }


    /// <summary>
    /// Smaže záznam.
    /// </summary>
    /// <param name="id_schemata"></param>
    public static void Delete(int id_schemata) {
      // Removes only the sys_schemata row; the schema's lines in schemata_radky are deleted by
      // Schemata_radky.Delete.
      SqlPrikaz.ExecuteNonQuery("delete from sys_schemata where id=@id", true, new ParametryPrikazu { new VelmeZo("id", DbType.Int32, id_schemata) });
    }


    /// <summary>
    /// Upraví záznam.
    /// </summary>
    public static void Update(str_schema sch) {
      // Uses the same 1/0 encoding as Insert. Every column is overwritten, so sch must be fully
      // filled, and uzivatel and the timestamp always become the current user and time.
      int iPrava = sch.prava ? 1 : 0;
      int iVSechny = sch.pm_vse ? 1 : 0;
      string cmd =
        "update sys_schemata " +
        " set nazev=@nazev, " +
        " datum_od=@datum_od, " +
        " datum_do=@datum_do, " +
        " prava=@prava, pm_vsechny=@pm_vse, " +
        " uzivatel=@uzivatel, datum_cas=@cas, spec_datum=@spec_datum where id=@id";

      ParametryPrikazu prms = new ParametryPrikazu {
          new VelmeZo("nazev", DbType.String, sch.nazev),
          new VelmeZo("datum_od", DbType.Date, sch.datum_od),
          new VelmeZo("datum_do", DbType.Date, sch.datum_do),
          new VelmeZo("prava", DbType.Int32, iPrava),
          new VelmeZo("pm_vse", DbType.Int32, iVSechny),
          new VelmeZo("uzivatel", DbType.String, Globals.User),
          new VelmeZo("cas", DbType.String, F_DateTime.DateTimeToString17(DateTime.Now)),
          new VelmeZo("spec_datum", DbType.String, sch.spec_datum),
          new VelmeZo("id", DbType.Int32, sch.id)
        };
      
      SqlPrikaz.ExecuteNonQuery(cmd, true, prms);
    }
  }


  /// <summary>
  /// In-memory form of one sys_schemata row, where pm_vse maps to the pm_vsechny column. The
  /// readers in Sys_schemata never fill uzivatel or cas.
  /// </summary>
  public class str_schema
  {
    public int id { get; set; }
    public string nazev { get; set; }
    public bool prava { get; set; }
    public DateTime? datum_od { get; set; }
    public DateTime? datum_do { get; set; }
    public bool pm_vse { get; set; }
    public string uzivatel { get; set; }
    public DateTime cas { get; set; }
    public string spec_datum { get; set; }
  }  
}
