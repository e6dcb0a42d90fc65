/*
 * Reads and writes per-day attendance attributes in table dch_par_dne, one row per os_cislo,
 * cislo_pom and datum. Most setters call Exists first, then either update only their own column or
 * insert a row holding just the key and that column. This lets the mark flag, note, meal allowance
 * position id and potlac_prest share one row per day. Notes go to the poznamka column, or, when
 * ParametryDochazky.PoznamkyDenniBlobD4 is set, to an info blob whose id is kept in the row beside
 * a shortened copy. The readers return day lists or Dch_par_dne objects for a date range or a
 * month.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Dochazka {

  public class Dch_par_dne {
    /// <summary>
    /// Passed to SqlPrikaz.SaveTextToInfoBlob in SavePoznamku as the blob use code for day notes.
    /// </summary>
    private const int BLOB_POUZITI_POZNAMKY = 112;  // text ukládaný do blobu v čase od začátku zadávání na den - jako poznámka se pro vyplaceni zobrozuje

    public DateTime Den { get; set; }

    public bool Oznaceno { get; set; }

    public string Poznamka { get; set; }

    /// <summary>
    /// Filled only by RetrieveAllColumns: true when the row's poznamka column holds non-empty text;
    /// the note text itself is not loaded there.
    /// </summary>
    public bool PozVyp { get; set; }

    /// <summary>
    /// Copy of id_poz_sc_stravne; null when the day has no meal allowance position assigned.
    /// </summary>
    public int? IdPozScStravne { get; set; }

    // --------------------------------------------------------------------------------

    public static void Save(decimal os_cislo, short cislo_pom, DateTime datum, short? potlac_prest) {
      // The delete removes the whole day row, so any mark, note or meal allowance id stored for
      // that day is lost as well. Only potlac_prest equal to 1 inserts a new row; any other value,
      // null included, leaves the day with no row at all.
      if (ParametryDochazky.DochazkaD4) throw new InvalidOperationException("Docházka 2024 nedovoluje použít tuto funkci");
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoDatum(datum)
      };
      SqlPrikaz.ExecuteNonQuery("delete from dch_par_dne where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum", true, pd);
      if (potlac_prest == 1) {
        var sql = "insert into dch_par_dne (os_cislo, cislo_pom, datum, potlac_prest)" +
                  " values(@os_cislo, @cislo_pom, @datum, @potlac_prest)";
        // The parameter is added only after the delete has run, so the delete command gets just
        // the three key parameters.
        pd.Add(new VelmeZo("potlac_prest", DbType.String, potlac_prest));
        SqlPrikaz.ExecuteNonQuery(sql, true, pd);
      }
    }
    //--------------------------------------------------------------------------------
    public static bool Exists(decimal os_cislo, short cislo_pom, DateTime datum) {
      var pd = new ParametryPrikazu() {
        new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
        new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
        new VelmeZo("datum", DbType.Date, datum)
      };
      // Counts the rows for the key, with 0 as the default result, so a missing row makes Exists
      // return false.
      var ex = SqlPrikaz.ExecuteScalar("select count(*) from dch_par_dne where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum", 0, ref pd);
      return ex > 0;
    }

    /// <summary>
    /// The flag is stored as 1 or 0, and RetrieveAllColumns reads only 1 as true.
    /// </summary>
    public static void SaveOznac(decimal os_cislo, short cislo_pom, DateTime datum, bool oznaceno) {
      var query = string.Empty;
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoDatum(datum),
        new VelmeZo("oznaceno", DbType.Int16, oznaceno ? 1 : 0 )
      };

      // The existence check and the write are two separate commands. An existing row keeps its
      // other columns, while a new row gets only the key and oznaceno.
      if (Exists(os_cislo, cislo_pom, datum)) {
        query =
          "update dch_par_dne" +
          " set oznaceno=@oznaceno " +
          " where os_cislo=@os_cislo" +
          " and cislo_pom=@cislo_pom" +
          " and datum=@datum " +
          "";
      } else {
        query =
          "insert into dch_par_dne (os_cislo, cislo_pom, datum, oznaceno)" +
          " values(@os_cislo, @cislo_pom, @datum, @oznaceno)";
      }
      SqlPrikaz.ExecuteNonQuery(query, true, pd);
    }

    /// <summary>
    /// Clears the id on every day of this person and employment that points at id_poz, whatever the
    /// date. The rows stay, even if nothing else is stored in them.
    /// </summary>
    public static void RemoveScNarokStravnePodleIdPoz(decimal os_cislo, short cislo_pom, int id_poz) {
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoInt32("id_poz_sc_stravne", id_poz)
      };
      var query =
        "update dch_par_dne" +
        " set id_poz_sc_stravne=null" +
        " where os_cislo=@os_cislo" +
        " and cislo_pom=@cislo_pom" +
        " and id_poz_sc_stravne=@id_poz_sc_stravne " +
        "";

      SqlPrikaz.ExecuteNonQuery(query, true, pd);
    }


    public static void SaveScNarokStravne(decimal os_cislo, short cislo_pom, List<DateTime> datum, int id_poz) {
      // Clearing first makes the list the exact new set of days for id_poz. Example: id 5 was on
      // the 3rd and 4th, and the list holds the 4th and 6th; the 3rd is cleared, the 4th is set
      // again and the 6th is updated or inserted. An empty list only clears, and a duplicate date
      // just updates the same row twice.
      RemoveScNarokStravnePodleIdPoz(os_cislo, cislo_pom, id_poz);
      datum.ForEach(d=> SaveScNarokStravne(os_cislo, cislo_pom, d, id_poz));
    }
    /// <summary>
    /// This single-date overload does not clear other days that hold the same id_poz, unlike the
    /// list overload.
    /// </summary>
    public static void SaveScNarokStravne(decimal os_cislo, short cislo_pom, DateTime datum, int id_poz) {
      var query = string.Empty;
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoDatum(datum),
        new VelmeZoInt32("id_poz_sc_stravne", id_poz),
      };

      if (Exists(os_cislo, cislo_pom, datum)) {
        query =
          "update dch_par_dne" +
          " set id_poz_sc_stravne=@id_poz_sc_stravne " +
          " where os_cislo=@os_cislo" +
          " and cislo_pom=@cislo_pom" +
          " and datum=@datum " +
          "";
      } else {
        query =
          "insert into dch_par_dne (os_cislo, cislo_pom, datum, id_poz_sc_stravne)" +
          " values(@os_cislo, @cislo_pom, @datum, @id_poz_sc_stravne)";
      }

      SqlPrikaz.ExecuteNonQuery(query, true, pd);
    }

    /// <summary>
    /// Returns the days in the inclusive range that have a meal allowance position id set. When
    /// ExecuteCommand yields null, the result is an empty list rather than null.
    /// </summary>
    public List<DateTime> GetDnySluzcNarokStravne(decimal os_cislo, short cislo_pom, DateTime datum_od, DateTime datum_do) {
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoDatum("prvni", datum_od),
        new VelmeZoDatum("posledni", datum_do)
      };
      var dt = SqlPrikaz.ExecuteCommand("select datum from dch_par_dne" +
                                         " where os_cislo=@os_cislo" +
                                         " and cislo_pom=@cislo_pom" +
                                         " and datum between @prvni and @posledni" +
                                         " and id_poz_sc_stravne is not null", ref pd);
      return dt?.ToList<DateTime>() ?? new List<DateTime>();
    }

    //--------------------------------------------------------------------------------
    public static void SavePoznamku(decimal os_cislo, short cislo_pom, DateTime datum, string poznamka) {
      // The note is trimmed before it is stored in either mode.
      poznamka = poznamka.SafeTrim();
      // Exists is evaluated before any write, so the blob save below does not affect the later
      // choice between update and insert.
      var ex = Exists(os_cislo, cislo_pom, datum);
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoDatum(datum)
      };
      var query = string.Empty;

      // D4
      if (ParametryDochazky.PoznamkyDenniBlobD4) {
        // An empty note is stored as null both in the blob call and in the poznamka column.
        if (string.IsNullOrEmpty(poznamka)) poznamka = null;
        // Yields null when the day has no row or no blob. It is passed by ref so
        // SaveTextToInfoBlob can give back the id it used, which is then written into the row.
        var id_blobu = SqlPrikaz.ExecuteScalar("select id_blobu from dch_par_dne" +
                                               " where os_cislo=@os_cislo" +
                                               " and cislo_pom=@cislo_pom" +
                                               " and datum=@datum",
                                               default(int?), ref pd);

        SqlPrikaz.SaveTextToInfoBlob(ref id_blobu, os_cislo, cislo_pom, BLOB_POUZITI_POZNAMKY, datum, datum, poznamka, true, null, null, null);
        // The blob keeps the full text, while the column gets at most 190 characters plus "...".
        // For example, a 250-character note becomes 193 characters in poznamka.
        if (poznamka is not null && poznamka.Length > 190) poznamka = poznamka.Left(190) + "...";  // ukládá se jen pro zobrazení jako tooltip
        pd.Add(new VelmeZo("id_blobu", DbType.Int32, id_blobu));
        pd.Add(new VelmeZo("poznamka", DbType.String, poznamka));

        if (ex) {
          query =
            "update dch_par_dne" +
            " set id_blobu=@id_blobu," +
            " poznamka=@poznamka" +
            " where os_cislo=@os_cislo" +
            " and cislo_pom=@cislo_pom" +
            " and datum=@datum " +
            "";
        } else {
          query =
            "insert into dch_par_dne (os_cislo, cislo_pom, datum, id_blobu, poznamka)" +
            " values(@os_cislo, @cislo_pom, @datum, @id_blobu, @poznamka)";
        }
      } else {  // původní Postgres
        // Here the trimmed note goes straight into the column; an empty string stays empty rather
        // than null.
        pd.Add(new VelmeZo("poznamka", DbType.String, poznamka));

        if (ex) query = "update dch_par_dne set poznamka=@poznamka where os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum ";
        else query = "insert into dch_par_dne (os_cislo, cislo_pom, datum, poznamka) values(@os_cislo, @cislo_pom, @datum, @poznamka)";
      }

      SqlPrikaz.ExecuteNonQuery(query, true, pd);
    }

    //--------------------------------------------------------------------------------
    public static List<Dch_par_dne> RetrievePoznamkyVObdobi(decimal os_cislo, short cislo_pom, DateTime obdobi) {
      var list = new List<Dch_par_dne>();
      // Any day of a month yields the same range, from its first to its last day.
      obdobi = obdobi.PrvniDen();
      var posledni = obdobi.PosledniDen();

      // In blob mode no rows are read and the method returns an empty list.
      if (!ParametryDochazky.PoznamkyDenniBlobD4) {
        var pd = new ParametryPrikazu() {
          new VelmeZoOsCislo(os_cislo),
          new VelmeZoCisloPom(cislo_pom),
          new VelmeZoDatum("prvni", obdobi),
          new VelmeZoDatum("posledni", posledni)
        };
        using (var dr = SqlPrikaz.ExecuteReader("select datum, poznamka from dch_par_dne" +
                                                 " where os_cislo=@os_cislo" +
                                                 " and cislo_pom=@cislo_pom" +
                                                 " and datum between @prvni and @posledni" +
                                                 " and poznamka is not null order by datum", pd)) {
          while (dr.Read()) {
            list.Add(new Dch_par_dne {
              Den = dr.GetDateTime(0, default(DateTime)),
              Poznamka = GetNullOrData.GetString(dr, 1).SafeTrim()
            });
          }
        }
      }
      return list;
    }

    public static string RetrievePoznamku(decimal os_cislo, short cislo_pom, DateTime den, bool tooltip) {

      // D4
      if (ParametryDochazky.PoznamkyDenniBlobD4) {
        var pd = new ParametryPrikazu() {
          new VelmeZoOsCislo(os_cislo),
          new VelmeZoCisloPom(cislo_pom),
          new VelmeZoDatum(den)
        };
        var id_blobu = SqlPrikaz.ExecuteScalar("select id_blobu from dch_par_dne" +
                                               " where os_cislo=@os_cislo" +
                                               " and cislo_pom=@cislo_pom" +
                                               " and datum=@datum" +
                                               " and id_blobu is not null order by datum", default(int?), ref pd);

        // When the day has no blob id, execution falls through to the final return and yields an
        // empty string.
        if (id_blobu != null) {
          var pozn = SqlPrikaz.ExecuteScalarBlobString(id_blobu.GetValueOrDefault());
          // With tooltip set, the text is cut to 190 characters plus "...", the same way
          // SavePoznamku shortens the column copy; otherwise the full blob text is returned.
          if (tooltip && pozn != null && pozn.Length > 190)
            pozn = pozn.Left(190) + "...";  // ukládá se jen pro zobrazení jako tooltip
          return pozn;
        }
        // původní Postgres
      }else{
        // Loads the whole month of notes and picks the entry whose Den equals den. A missing entry
        // gives an empty string, and the result is trimmed.
        return (RetrievePoznamkyVObdobi(os_cislo, cislo_pom, den.PrvniDen()).FirstOrDefault(x => x.Den == den)?.Poznamka ?? string.Empty).Trim();
      }
      return string.Empty;

    }

    /// <summary>
    /// Reads every row of the month in both note modes. Only the presence of a note is reported,
    /// through PozVyp, and Poznamka stays unset.
    /// </summary>
    public static List<Dch_par_dne> RetrieveAllColumns(decimal os_cislo, short cislo_pom, DateTime obdobi) {
      var list = new List<Dch_par_dne>();
      obdobi = obdobi.PrvniDen();
      var posledni = obdobi.PosledniDen();
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoDatum("prvni", obdobi),
        new VelmeZoDatum("posledni", posledni)
      };
      using (var dr = SqlPrikaz.ExecuteReader("select oznaceno, datum, poznamka, id_poz_sc_stravne" +
                                               " from dch_par_dne" +
                                               " where os_cislo=@os_cislo" +
                                               " and cislo_pom=@cislo_pom" +
                                               " and datum between @prvni and @posledni order by datum", pd)) {
        while (dr.Read()) {
          list.Add(new Dch_par_dne {
            Den = dr.GetDateTime(1, default(DateTime)),
            Oznaceno = dr.GetInt32(0, 0) == 1,
            PozVyp = dr.GetString(2, "", true).Length > 0,
            IdPozScStravne = GetNullOrData.GetInt32(dr, 3)
          });
        }
      }
      return list;
    }

    /// <summary>
    /// Returns, ordered by date, the days in the inclusive range with potlac_prest equal to 1.
    /// These are the rows that Save writes.
    /// </summary>
    public static List<DateTime> Retrieve(decimal os_cislo, short cislo_pom, DateTime datum_od, DateTime datum_do) {
      var list = new List<DateTime>();
      var pd = new ParametryPrikazu() {
        new VelmeZoOsCislo(os_cislo),
        new VelmeZoCisloPom(cislo_pom),
        new VelmeZoDatum("prvni", datum_od),
        new VelmeZoDatum("posledni", datum_do)
      };
      using (var dr = SqlPrikaz.ExecuteReader("select datum from dch_par_dne" +
                                               " where os_cislo=@os_cislo" +
                                               " and cislo_pom=@cislo_pom" +
                                               " and datum between @prvni and @posledni" +
                                               " and potlac_prest=1  order by datum ", pd))
        while (dr.Read()) {
          list.Add(dr.GetDateTime(0, default(DateTime)));
        }
      return list;
    }
  }
}
