/*
 * Loads a work place (a row of prac_mist) and its attributes from the database, and turns
 * attribute codes into readable text. Constructors resolve the place id, in some cases only when
 * the place is valid on a given day. They then call _atributyNacteni, which fills the shared
 * _atributy table: _atributyPM reads the place's own attribute rows, and _atrZPredka walks the
 * id_predka chain, adding inherited or appended rows from ancestors. Instance readers such as
 * VlastnostiAtributu filter that table in memory. Static helpers read single attributes with
 * ancestor fallback, build cached codebook lists for attribute values, and search a person's work
 * place history and the chain of superior places.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlriDor.Data;
using System.ComponentModel;
using System.Data;
using AlriDor.Obecne;
using System.Web.Caching;
using AlriDor.Systemizace;
using AlriDor.Funkce;
using System.Text.RegularExpressions;
using AlriDor.Ciselniky;
using AlriDor.Extensions;
using AlriDor.Personal;

namespace AlriDor.PracovniMista
{
  /// <summary>
  /// An instance holds a place id and a DataTable of its attributes captured at construction. The
  /// static members work without an instance and query the database on each call unless a cache
  /// applies.
  /// </summary>
  public class PracMisto
  {
    /// <summary>
    /// Place id; it stays 0 when a date-checked constructor finds no place valid on the requested
    /// day.
    /// </summary>
    private int _idPM;
    /// <summary>
    /// Attribute group the instance was loaded with; 0 when a constructor without a group was used.
    /// </summary>
    private short _skupinaAtrib;
    /// <summary>
    /// Attribute rows built by _atributyNacteni; null when attributes were never loaded, and every
    /// instance reader that calls Select on it needs it loaded.
    /// </summary>
    private DataTable _atributy = null;

    /// <summary>
    /// Private, so outside code must always supply a place id or a place number.
    /// </summary>
    private PracMisto() { }

    /// <summary>
    /// Loads every attribute group as of today, inherited values included, without checking the
    /// place's own validity dates.
    /// </summary>
    public PracMisto(int idPM)
    {
      _idPM = idPM;
      _atributyNacteni(DateTime.Today.Date);
    }
    /// <summary>
    /// With nacistAtributy false no query runs and _atributy stays null, so VlastnostiAtributu and
    /// the other table readers need a different constructor.
    /// </summary>
    public PracMisto(int idPM, bool nacistAtributy)
    {
      _idPM = idPM;
      if (nacistAtributy)
      {
        _atributyNacteni(DateTime.Today.Date);
      }
    }
    /// <summary>
    /// Loads only the given group as of today; the group is stored after loading, which does not
    /// matter because loading reads the parameter, not the field.
    /// </summary>
    public PracMisto(int idPM, short skupinaAtr)
    {
      _idPM = idPM;
      _atributyNacteni(DateTime.Today.Date, skupinaAtr, -1);
      _skupinaAtrib = skupinaAtr;
    }
    /// <summary>
    /// Finds the place by its trimmed number, passed as a parameter, among rows valid on keDni,
    /// where a NULL datum_od or datum_do counts as open. If none matches, _idPM stays 0 and
    /// attributes are still loaded for id 0.
    /// </summary>
    public PracMisto(string cisloPM, DateTime keDni)
    {
      ParametryPrikazu parametry = new ParametryPrikazu
      {
        new VelmeZo("cislo", DbType.String, cisloPM.Trim())
      };
      object vysl = SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM prac_mist" +
        " WHERE cis_pracmist = @cislo" +
        " AND (datum_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_od IS NULL)" +
        " AND (datum_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_do IS NULL)", parametry);
      if (vysl != null)
      {
        _idPM = System.Convert.ToInt32(vysl);
      }
      // Attributes are filtered by keDni as well, so the place and its attribute values refer to
      // the same day.
      _atributyNacteni(keDni);
    }
    /// <summary>
    /// Same lookup by number as the previous constructor, but only one attribute group is loaded.
    /// </summary>
    public PracMisto(string cisloPM, DateTime keDni, short skupinaAtr)
    {
      ParametryPrikazu parametry = new ParametryPrikazu
      {
        new VelmeZo("cislo", DbType.String, cisloPM.Trim())
      };
      object vysl = SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM prac_mist" +
  " WHERE cis_pracmist = @cislo" +
  " AND (datum_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_od IS NULL)" +
  " AND (datum_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_do IS NULL)", parametry);
      if (vysl != null)
      {
        _idPM = System.Convert.ToInt32(vysl);
      }
      _skupinaAtrib = skupinaAtr;
      _atributyNacteni(keDni, skupinaAtr, -1);
    }
    /// <summary>
    /// Selecting id_pracmist by the same id acts as a validity check on keDni: a match writes back
    /// the same number, a miss leaves _idPM at 0.
    /// </summary>
    public PracMisto(int IdPM, DateTime keDni)
    {
      object vysl = SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM prac_mist" +
  " WHERE id_pracmist = " + IdPM.ToString() +
  " AND (datum_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_od IS NULL)" +
  " AND (datum_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_do IS NULL)");
      if (vysl != null)
      {
        _idPM = System.Convert.ToInt32(vysl);
      }
      _atributyNacteni(keDni);
    }
    /// <summary>
    /// Same date check as above, with attribute loading optional.
    /// </summary>
    public PracMisto(int IdPM, DateTime keDni, bool nacistAtributy)
    {
      object vysl = SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM prac_mist" +
  " WHERE id_pracmist = " + IdPM.ToString() +
  " AND (datum_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_od IS NULL)" +
  " AND (datum_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_do IS NULL)");
      if (vysl != null)
      {
        _idPM = System.Convert.ToInt32(vysl);
      }
      if (nacistAtributy)
      {
        _atributyNacteni(keDni);
      }
    }

    /// <summary>
    /// No attribute number filter (-1) and no date filter on attribute validity; only the place
    /// itself is checked against keDni.
    /// </summary>
    public PracMisto(int IdPM, DateTime keDni, short skupinaAtr) : this(IdPM, keDni, skupinaAtr, -1, false) { }
    /// <summary>
    /// casovostAtr decides whether attribute rows are filtered by keDni or rows of all validity
    /// periods are returned.
    /// </summary>
    public PracMisto(int IdPM, DateTime keDni, short skupinaAtr, bool casovostAtr) : this(IdPM, keDni, skupinaAtr, -1, casovostAtr) { }

    /// <summary>
    /// A cisloAtr above 0 restricts loading to one attribute number, but only when skupinaAtr is
    /// not positive, because _atributyPM ignores the number once a group is given.
    /// </summary>
    public PracMisto(int IdPM, DateTime keDni, short skupinaAtr, short cisloAtr, bool casovostAtr) 
    {
      object vysl = SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM prac_mist" +
  " WHERE id_pracmist = " + IdPM.ToString() +
  " AND (datum_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_od IS NULL)" +
  " AND (datum_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_do IS NULL)");
      if (vysl != null)
      {
        _idPM = System.Convert.ToInt32(vysl);
      }
      _skupinaAtrib = skupinaAtr;
      // Passing null instead of keDni makes _atributyPM skip the validity conditions and makes
      // codebook texts resolve as of today.
      _atributyNacteni(casovostAtr ? keDni : (DateTime?)null, skupinaAtr, cisloAtr);
    }

    /// <summary>
    /// Reads one place's attribute rows, joined to the attribute definition (atributy) and its
    /// group (atrib_skup), into a new table named atributy_pm, ordered by group order and then
    /// attribute number. Besides returning the table, it also stores it in _atributy;
    /// _atributyNacteni overwrites that afterwards when ancestors were read.
    /// </summary>
    private DataTable _atributyPM(int idPracMista, DateTime? keDni, short skupinaAtr, short cisloAtr)
    {
      string sql = string.Empty;
      // A positive group restricts the query to that group; otherwise (-1 or 0) all groups are
      // read, with an optional single attribute number.
      if (skupinaAtr > 0)
      {
        sql = "SELECT pa.id, pa.cis_atributu, pa.hodnota, pa.platnost_od, pa.platnost_do, pa.pripojit," +
          " pa.id_provazani, a.naz_atributu, a.cis_skup_atr, a.dat_typ_atr, a.opakovani, a.dddw, a.propojeno_s, a.filtr, a.filtr_portal, s.poradi, a.omezeni_editace, a.poradi_sestava, a.zuzena_sest" +
          " FROM prac_mist_atrib pa, atributy a, atrib_skup s" +
          " WHERE pa.id_pracmist = " + idPracMista.ToString();
        // A null day returns rows of every validity period; NULL bounds count as open.
        if (keDni != null)
        {
          sql += " AND (pa.platnost_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR pa.platnost_od IS NULL)" +
          " AND (pa.platnost_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR pa.platnost_do IS NULL)";
        }
        sql +=
          " AND a.cis_atributu = pa.cis_atributu AND a.cis_skup_atr = s.cis_skup_atr" +
          " AND a.cis_skup_atr = " + skupinaAtr.ToString()
          + " ORDER BY s.poradi, pa.cis_atributu";
      }
      else
      {
        sql = "SELECT pa.id, pa.cis_atributu, pa.hodnota, pa.platnost_od, pa.platnost_do, pa.pripojit," +
          " pa.id_provazani, a.naz_atributu, a.cis_skup_atr, a.dat_typ_atr, a.opakovani, a.dddw, a.propojeno_s, a.filtr, a.filtr_portal, s.poradi, a.omezeni_editace, a.poradi_sestava, a.zuzena_sest" +
          " FROM prac_mist_atrib pa, atributy a, atrib_skup s" +
          " WHERE pa.id_pracmist = " + idPracMista.ToString();
        if (keDni != null)
        {
          sql += " AND (pa.platnost_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR pa.platnost_od IS NULL)" +
          " AND (pa.platnost_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR pa.platnost_do IS NULL)";
        }
        sql += " AND a.cis_atributu = pa.cis_atributu";
        if (cisloAtr > 0)
        {
          sql += " AND a.cis_atributu = " + cisloAtr.ToString();
        }
        sql += " AND a.cis_skup_atr = s.cis_skup_atr ORDER BY s.poradi, pa.cis_atributu";
      }

      // This column layout is shared with ancestor rows. _atrZPredka copies rows between tables
      // through ItemArray, so both tables must come from this method with the same column order.
      // dedeni stays empty for own rows and is set only on rows taken from ancestors.
      DataTable atr = new DataTable("atributy_pm");
      atr.Columns.Add(new DataColumn("id", typeof(System.Int32)));
      atr.Columns.Add(new DataColumn("dedeni", typeof(System.String)));
      atr.Columns.Add(new DataColumn("id_original", typeof(System.Int32)));
      atr.Columns.Add(new DataColumn("cislo", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("hodnota", typeof(System.String)));
      atr.Columns.Add(new DataColumn("hodnota_text", typeof(System.String)));
      atr.Columns.Add(new DataColumn("platnost_od", typeof(System.DateTime)));
      atr.Columns.Add(new DataColumn("platnost_do", typeof(System.DateTime)));
      atr.Columns.Add(new DataColumn("pripojit", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("pripojit_b", typeof(System.Boolean)));
      atr.Columns.Add(new DataColumn("id_nadrizeneho", typeof(System.Int32)));
      atr.Columns.Add(new DataColumn("nazev", typeof(System.String)));
      atr.Columns.Add(new DataColumn("skupina", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("opakovani", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("ciselnik", typeof(System.String)));
      atr.Columns.Add(new DataColumn("propojeno_s", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("dat_typ_atr", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("filtr", typeof(System.String)));
      atr.Columns.Add(new DataColumn("filtr_portal", typeof(System.String)));
      atr.Columns.Add(new DataColumn("skupina_poradi", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("omezeni_editace", typeof(System.String)));
      atr.Columns.Add(new DataColumn("poradi_sestava", typeof(System.Int16)));
      atr.Columns.Add(new DataColumn("zuzena_sest", typeof(System.Int16)));     

      using (IDataReader reader = SqlPrikaz.ExecuteReader(sql))
      {
        while (reader.Read())
        {
          DataRow radek = atr.NewRow();
          radek["id"] = reader["id"];
          // id_original starts as the row's own id; for inherited rows it is replaced by the id of
          // the descendant row they stand in for.
          radek["id_original"] = reader["id"];
          radek["cislo"] = reader["cis_atributu"];
          radek["hodnota"] = reader["hodnota"];
          // hodnota_text starts as the raw value and is replaced below by blob text or codebook
          // text where those apply.
          radek["hodnota_text"] = reader["hodnota"];
          // Date columns stay DBNull when the database value is NULL; otherwise they are converted
          // through TDate from the string form.
          if (reader["platnost_od"] != DBNull.Value)
          {
            radek["platnost_od"] = (TDate)reader["platnost_od"].ToString();
          }
          if (reader["platnost_do"] != DBNull.Value)
          {
            radek["platnost_do"] = (TDate)reader["platnost_do"].ToString();
          }
          radek["pripojit"] = reader["pripojit"];
          // Boolean copy of pripojit, where NULL counts as 0 and any non-zero value as true.
          radek["pripojit_b"] = (GetNullOrData.GetInt16(reader, "pripojit", 0) != 0);
          radek["id_nadrizeneho"] = reader["id_provazani"];
          // The attribute name goes through Slovnik.GetDbPreklad before display.
          radek["nazev"] = Slovnik.GetDbPreklad(reader["naz_atributu"]);
          radek["skupina"] = reader["cis_skup_atr"];
          radek["opakovani"] = reader["opakovani"];
          radek["ciselnik"] = reader["dddw"];
          radek["propojeno_s"] = reader["propojeno_s"];
          radek["dat_typ_atr"] = reader["dat_typ_atr"];
          radek["filtr"] = reader["filtr"];
          radek["filtr_portal"] = reader["filtr_portal"];
          radek["skupina_poradi"] = reader["poradi"];
          radek["omezeni_editace"] = reader["omezeni_editace"];
          // A missing report order defaults to 1000.
          radek["poradi_sestava"] = GetNullOrData.GetInt16(reader, "poradi_sestava", 1000);
          radek["zuzena_sest"] = GetNullOrData.GetDbInt16(reader, "zuzena_sest");          

          // For data type code 5, the display text comes from prac_mist_atrblob by row id instead
          // of from hodnota; an empty or missing blob keeps the raw value.
          if (reader["dat_typ_atr"].ToString().Trim() == "5")
          {
            string blobString = SqlPrikaz.ExecuteScalarBlobString("SELECT popis FROM prac_mist_atrblob WHERE id = " + reader["id"]?.ToString());
            if (!string.IsNullOrEmpty(blobString))
            {
              // \r\n is replaced before \n, so a Windows line break becomes one <br> rather than
              // leaving a stray \r in front of it.
              blobString = blobString.Replace("\r\n", "<br>");
              blobString = blobString.Replace("\n", "<br>");
              radek["hodnota_text"] = blobString;
            }
          }
          // Codebook text replaces hodnota_text only when the attribute names a codebook
          // (non-empty dddw) and has both a value and a number. This runs after the blob step and
          // wins if both apply.
          if (radek["ciselnik"] != null && radek["ciselnik"] != DBNull.Value
            && radek["hodnota"] != DBNull.Value && radek["hodnota"] != null
            && radek["cislo"] != null && radek["cislo"] != DBNull.Value
            && radek["ciselnik"].ToString().Length > 0)
          {
            // Without a day, the codebook is read as of today.
            if (keDni == null)
            {
              radek["hodnota_text"] = AtrTextZCiselniku((short)radek["cislo"], (string)radek["hodnota"]);
            }
            else
            {
              radek["hodnota_text"] = AtrTextZCiselniku((short)radek["cislo"], (string)radek["hodnota"], (DateTime)keDni);
            }
          }
          atr.Rows.Add(radek);
        }
        reader.Close();
      }
      _atributy = atr;
      return atr;
    }
    // Upravi atributy puvodni podle predku
    private void _atrZPredka(int idPracMista, DateTime? keDni, DataTable atributy, short skupinaAtr, short ai_cisloAtr)
    {
      // Looks up the ancestor of the place (id_predka); the walk ends when the lookup yields null.
      // Each level adds ancestor rows to the same atributy table and then recurses with the
      // ancestor's id, so rows copied at one level become candidates at the next.
      object ridpm = SqlPrikaz.ExecuteScalarInt32("SELECT id_predka FROM prac_mist WHERE id_pracmist = " + idPracMista.ToString());
      if (ridpm == null)
      {
        return;
      }
      int predek = (int)ridpm;
      // Candidates are rows with pripojit 1 or with no value. DataTable.Select skips rows already
      // deleted, so removed placeholders are not processed again. If no candidate remains, higher
      // ancestors are not read.
      DataRow[] radkyKUprave = atributy.Select("pripojit = 1 OR Isnull(hodnota, 'Null') = 'Null'");
      if (radkyKUprave.Length == 0)
      {
        return;
      }
      // Ancestor rows are read with the same day, group and number filters. This call also
      // replaces _atributy with the ancestor table, which is why _atributyNacteni reassigns
      // _atributy after this method returns.
      DataTable atrPredka = _atributyPM(predek, keDni, skupinaAtr, ai_cisloAtr);
      // Attribute numbers already handled at this level, so an attribute with several candidate
      // rows has the ancestor's rows copied only once.
      List<short> list = new List<short>();
      foreach (DataRow radek in radkyKUprave)
      {
        if (radek["cislo"] != DBNull.Value)
        {
          short cisloAtr = Convert.ToInt16(radek["cislo"]);
          if (!list.Contains(cisloAtr))
          {
            list.Add(cisloAtr);
            DataRow[] rs = atrPredka.Select("cislo = " + radek["cislo"].ToString().Trim());
            foreach (DataRow r in rs)
            {
              // Each copied row points back through id_original to the descendant row it fills.
              r["id_original"] = radek["id_original"];
              // Example: the place has attribute 7 with no value and the ancestor has two rows for
              // 7. Both ancestor rows are copied with dedeni "d" and pripojit_b false, and the
              // empty row is deleted. If the place row had value "A" with pripojit 1, the ancestor
              // rows would be copied with "p" and the place row kept.
              if (radek["hodnota"] == DBNull.Value)
              {
                r["dedeni"] = "d"; // davam kod dedeni z dalsi urovne v hierarchii.
                r["pripojit_b"] = false;
              }
              else
              {
                r["dedeni"] = "p";
              }
              // ItemArray copies the values into a new row of atributy, which relies on both
              // tables having the same columns in the same order.
              object[] items = r.ItemArray;
              atributy.Rows.Add(items);
            }
            // Only the first candidate row for each number reaches this deletion.
            if (radek["hodnota"] == DBNull.Value) { radek.Delete(); }
          }
        }
      }

      // Continues with the ancestor. Copied rows keep the ancestor's own pripojit and value, so a
      // chain of empty or appended values keeps climbing.
      _atrZPredka(predek, keDni, atributy, skupinaAtr, ai_cisloAtr);
    }

    /// <summary>
    /// Returns the trimmed number of the instance's place (_idPM) among rows valid today, or null
    /// when none matches.
    /// </summary>
    private string _cisloPM(int idPracMista)
    {
      string vysl = SqlPrikaz.ExecuteScalarString("select cis_pracmist from prac_mist" +
        " where id_pracmist = " + _idPM.ToString() +
        " and (datum_od <= " + TDate.Today.ToDbString() + " OR datum_od IS NULL)" +
        " and (datum_do >= " + TDate.Today.ToDbString() + " OR datum_do IS NULL)");
      if (vysl != null)
      {
        return vysl.Trim();
      }
      return null;
    }

    /// <summary>
    /// All groups and all numbers (-1) as of keDni.
    /// </summary>
    private DataTable _atributyNacteni(DateTime keDni)
    {
      return _atributyNacteni(keDni, -1, -1);
    }

    /// <summary>
    /// Loading reads own rows first, then ancestors. The final assignment is needed because
    /// _atributyPM, called for each ancestor, leaves _atributy pointing at that ancestor's table.
    /// </summary>
    private DataTable _atributyNacteni(DateTime? keDni, short skupinaAtr, short cisloAtr)
    {
      DataTable atributy = _atributyPM(_idPM, keDni, skupinaAtr, cisloAtr);
      _atrZPredka(_idPM, keDni, atributy, skupinaAtr, cisloAtr);
      _atributy = atributy;
      return _atributy;
    }

    /// <summary>
    /// Setting Id does not reload attributes; Atributy and the table readers still reflect the rows
    /// loaded in the constructor.
    /// </summary>
    public int Id
    {
      get
      {
        return _idPM;
      }
      set
      {
        _idPM = value;
      }
    }

    public short SkupinaAtrib
    {
      get
      {
        return _skupinaAtrib;
      }
    }

    /// <summary>
    /// Queried on every read, with no validity date; can be null when the id is unknown.
    /// </summary>
    public string Cislo
    {
      get
      {
        return CisloPM(_idPM);
      }
    }

    /// <summary>
    /// Queried on every read and translated by ExecuteScalarStringPreklad; an empty string when
    /// missing.
    /// </summary>
    public string Nazev
    {
      get
      {
        return NazevPM(_idPM);
      }
    }

    /// <summary>
    /// Returns the shared table itself, so changes by the caller alter what the other readers see;
    /// null when attributes were not loaded.
    /// </summary>
    public DataTable Atributy()
    {
      return _atributy;
    }

    /// <summary>
    /// Value of the first row for the number, or an empty string when there is none. Own rows come
    /// first in the table and ancestor rows are appended behind them, so a kept own value precedes
    /// inherited ones.
    /// </summary>
    public string HodnotaAtributu(int cisloAtr)
    {
      List<StrPracmistoVlastnost> atr = VlastnostiAtributu(cisloAtr);
      if (atr.Count > 0)
      {
        return atr[0].Hodnota;
      }
      return "";
    }

    /// <summary>
    /// Filters the loaded table in memory by attribute number; no database access.
    /// </summary>
    public List<StrPracmistoVlastnost> VlastnostiAtributu(int cisloAtr)
    {
      List<StrPracmistoVlastnost> res = new List<StrPracmistoVlastnost>();
      DataRow[] rows = _atributy.Select("cislo=" + cisloAtr.ToString());
      _naplnstrukturu(ref res, rows);
      return res;
    }

    /// <summary>
    /// Copies each row into a new StrPracmistoVlastnost, in row order. id and cislo must be
    /// non-null. Text columns turn NULL into an empty string, and nullable fields are set only when
    /// the column has a value. Naplnen marks the struct as filled from data.
    /// </summary>
    private void _naplnstrukturu(ref List<StrPracmistoVlastnost> res, DataRow[] rows)
    {
      for (int i = 0; i < rows.Length; i++)
      {
        StrPracmistoVlastnost pomStr = new StrPracmistoVlastnost();
        pomStr.Id = Convert.ToInt32(rows[i]["id"]);
        if (rows[i]["id_original"] != DBNull.Value)
        {
          pomStr.IdOriginal = Convert.ToInt32(rows[i]["id_original"]);
        }
        pomStr.Cislo = Convert.ToInt16(rows[i]["cislo"]);
        pomStr.Hodnota = Convert.ToString(rows[i]["hodnota"]);
        pomStr.HodnotaText = Convert.ToString(rows[i]["hodnota_text"]);
        if (rows[i]["platnost_od"] != DBNull.Value)
        {
          pomStr.PlatnostOd = Convert.ToDateTime(rows[i]["platnost_od"]);
        }
        if (rows[i]["platnost_do"] != DBNull.Value)
        {
          pomStr.PlatnostDo = Convert.ToDateTime(rows[i]["platnost_do"]);
        }
        if (rows[i]["pripojit"] != DBNull.Value)
        {
          pomStr.Pripojit = Convert.ToInt16(rows[i]["pripojit"]);
        }
        if (rows[i]["id_nadrizeneho"] != DBNull.Value)
        {
          pomStr.IdProvazani = Convert.ToInt32(rows[i]["id_nadrizeneho"]);
        }
        pomStr.Nazev = Convert.ToString(rows[i]["nazev"]);
        if (rows[i]["skupina"] != DBNull.Value)
        {
          pomStr.Skupina = Convert.ToInt16(rows[i]["skupina"]);
        }
        if (rows[i]["opakovani"] != DBNull.Value)
        {
          pomStr.Opakovani = Convert.ToInt16(rows[i]["opakovani"]);
        }
        if (rows[i]["ciselnik"] != DBNull.Value)
        {
          pomStr.Ciselnik = Convert.ToString(rows[i]["ciselnik"]);
        }
        if (rows[i]["propojeno_s"] != DBNull.Value)
        {
          pomStr.PropojenoS = Convert.ToInt16(rows[i]["propojeno_s"]);
        }
        pomStr.Naplnen = true;
        res.Add(pomStr);
      }
    }

    /// <summary>
    /// Pairs rows of attribute cisloAtr with rows of other attributes that declare propojeno_s =
    /// cisloAtr. A pair forms when the linked row's IdProvazani equals the original row's Id. For
    /// each original only the first such linked row is taken, and the result holds the pairs found.
    /// </summary>
    public List<StrPracmistVlastnostiPropojene> VlastnostiAtributuPropojene(int cisloAtr)
    {
      List<StrPracmistVlastnostiPropojene> res = new List<StrPracmistVlastnostiPropojene>();
      DataRow[] rows = _atributy.Select("propojeno_s=" + cisloAtr.ToString());
      List<StrPracmistoVlastnost> ListPropojeny = new List<StrPracmistoVlastnost>();
      _naplnstrukturu(ref ListPropojeny, rows);
      // a ted hledam puvodni atribut
      rows = _atributy.Select("cislo=" + cisloAtr.ToString());
      List<StrPracmistoVlastnost> ListKampropojit = new List<StrPracmistoVlastnost>();
      _naplnstrukturu(ref ListKampropojit, rows);
      for (int irodic = 0; irodic < ListKampropojit.Count; irodic++)
      {
        bool nalezeno = false;
        for (int idite = 0; idite < ListPropojeny.Count; idite++)
        {
          if (ListPropojeny[idite].IdProvazani.HasValue && ListPropojeny[idite].IdProvazani.Value == ListKampropojit[irodic].Id)
          {
            StrPracmistVlastnostiPropojene strPropojene = new StrPracmistVlastnostiPropojene();
            strPropojene.Vlastnost = ListKampropojit[irodic];
            strPropojene.Propojena1 = ListPropojeny[idite];
            res.Add(strPropojene);
            nalezeno = true;
            break;
          }
        }
        if (!nalezeno)
        {
          StrPracmistVlastnostiPropojene strPropojene = new StrPracmistVlastnostiPropojene();
          strPropojene.Vlastnost = ListKampropojit[irodic];
        }
      }
      return res;
    }

    /// <summary>
    /// Prefers the resolved text (codebook or blob) of the first row and falls back to the raw
    /// value when that text is empty; an empty string when the attribute is absent.
    /// </summary>
    public string AtributZCis(short cisloAtr)
    {
      List<StrPracmistoVlastnost> atr = VlastnostiAtributu(cisloAtr);
      if (atr.Count > 0)
      {
        string ciselnik = atr[0].HodnotaText;
        if (ciselnik.Length > 0)
        {
          return ciselnik;
        }
        return atr[0].Hodnota;
      }
      return "";
    }

    /// <summary>
    /// Reads one attribute value valid on keDni without building an instance. Only the first
    /// matching row counts. When its value is NULL or pripojit is 1, the result is replaced by the
    /// ancestor's value through hodnota_predka, which recurses upward. When no row matches at all,
    /// null is returned without asking ancestors. Non-null results are trimmed.
    /// </summary>
    public static string AtributPM(int idPM, int cisloAtr, DateTime keDni)
    {
      string vysl = null;

      CachedTablePrac_mist_atrib_cis_atributu_1 cacheTableTop_1 = new CachedTablePrac_mist_atrib_cis_atributu_1();

      CachedTablePrac_mist_atrib cacheTable = new CachedTablePrac_mist_atrib();
      bool isCacheable = false;
      // The dedicated cache for attribute 1 is used only for that number and only when it is
      // cacheable; otherwise the general attribute cache is used, and failing that, a
      // parameterized query.
      if (cisloAtr == 1) { isCacheable = cacheTableTop_1.IsCacheable(); }

      if (cacheTable.IsCacheable() || isCacheable)
      {
        List<Str_prac_mist_atrib> listAtr;
        if (isCacheable)
        {
          listAtr = cacheTableTop_1.Retrieve<Str_prac_mist_atrib>();
        }
        else
        {
          listAtr = cacheTable.Retrieve<Str_prac_mist_atrib>();
        }

        var queryAll =
          from aa in listAtr where aa.id_pracmist == idPM && aa.cis_atributu == cisloAtr && ((aa.platnost_od <= keDni || aa.platnost_od == null) && (aa.platnost_do >= keDni || aa.platnost_do == null)) select new { hodnota = aa.hodnota, pripojit = aa.pripojit };

        // The loop exits after the first match.
        foreach (var k in queryAll)
        {
          vysl = k.hodnota;

          // Here pripojit 1 yields the ancestor's value in place of the own one, unlike instance
          // loading, which keeps both rows.
          if (k.hodnota == null || k.pripojit == 1)
          {
            vysl = hodnota_predka(idPM, cisloAtr, keDni);
          }
          break;
        }
      }
      else
      {
        string sql1 = "select hodnota, pripojit from prac_mist_atrib where id_pracmist = @idpm and cis_atributu = @cisloAtr" +
        " and (platnost_od <= @kedni OR platnost_od IS NULL)" +
        " and (platnost_do >= @kedni OR platnost_do IS NULL)";

        ParametryPrikazu parametry = new ParametryPrikazu
    {
      new VelmeZo("idpm", DbType.Int32, idPM),
      new VelmeZo("cisloAtr", DbType.Int32, cisloAtr),
      new VelmeZo("kedni", DbType.Date, keDni)
    };

        using (IDataReader reader = SqlPrikaz.ExecuteReader(sql1, ref parametry))
        {
          if (reader.Read())
          {
            vysl = GetNullOrData.GetString(reader, 0);
            // A NULL pripojit reads as 0.
            int? pripojit = GetNullOrData.GetInt32(reader, 1, 0);
            if (vysl == null || pripojit == 1)
            {
              vysl = hodnota_predka(idPM, cisloAtr, keDni);
            }
          }
        }
      }
      if (vysl != null)
      {
        return vysl.Trim();
      }
      return vysl;
    }
    /// <summary>
    /// Returns the ancestor's value for the same attribute and day, or null when the place has no
    /// ancestor; -1 is the default when the scalar yields nothing. The mutual recursion with
    /// AtributPM ends at a place with a usable own value, or at one without an ancestor.
    /// </summary>
    private static string hodnota_predka(int idPM, int cisloAtr, DateTime keDni)
    {
      string sqlPomstr = "SELECT id_predka FROM prac_mist WHERE id_pracmist =@idpm";
      ParametryPrikazu par = new ParametryPrikazu
      {
        new VelmeZo("idpm", DbType.Int32, idPM)
      };

      int predekPM = SqlPrikaz.ExecuteScalar<int>(sqlPomstr, -1, ref par);
      if (predekPM == -1)
      {
        return null;
      }
      return AtributPM(predekPM, cisloAtr, keDni);
    }

    /// <summary>
    /// Resolves the person's place for that day through Prac_pom.Get_id_mista_den, then reads the
    /// attribute as the overload above does.
    /// </summary>
    public static string AtributPM(decimal os_cislo, short cislo_pom, int cisloAtr, DateTime keDni)
    {
      return AtributPM(Prac_pom.Get_id_mista_den(os_cislo, cislo_pom, keDni), cisloAtr, keDni);
    }

    /// <summary>
    /// Builds "number - name" for a place number, with the number trimmed; a null keDni skips the
    /// validity filter.
    /// </summary>
    public static string CelyNazev(string cisloPM, DateTime? keDni)
    {
      string vystup = string.Empty;
      string sql = "SELECT naz_pracmist FROM prac_mist WHERE cis_pracmist = " + SqlPrikaz.ValueToString(cisloPM.Trim());
      if (keDni != null)
      {
        sql += " AND (datum_od <= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_od IS NULL)"
        + " AND (datum_do >= " + SqlPrikaz.DateTimeToString(keDni) + " OR datum_do IS NULL)";
      }
      object vysl = SqlPrikaz.ExecuteScalar(sql);
      if (vysl != null)
      {
        vystup = Convert.ToString(vysl).Trim();
      }
      if (vystup == null)
      {
        vystup = cisloPM.ToString();
      }
      else
      {
        vystup = cisloPM.ToString() + " - " + vystup;
      }
      return vystup;
    }

    /// <summary>
    /// Returns "number - name", just the number when the name is NULL, or an empty string when idPM
    /// is 0 or no row exists.
    /// </summary>
    public static string CelyNazev(int idPM)
    {
      string cisloPM = string.Empty;
      if (idPM != 0)
      {
        using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT cis_pracmist, naz_pracmist FROM prac_mist" +
      " WHERE id_pracmist = " + idPM.ToString() + " ORDER BY cis_pracmist"))
        {
          if (reader.Read())
          {
            cisloPM = reader["cis_pracmist"].ToString().Trim();
            if (reader["naz_pracmist"] != DBNull.Value)
            {
              cisloPM += " - " + reader["naz_pracmist"].ToString().Trim();
            }
          }
          reader.Close();
        }
      }
      return cisloPM;
    }
    /// <summary>
    /// Maps each place id to "number - name", or to the number alone when the name is empty. A null
    /// array leaves out the WHERE clause and lists every place.
    /// </summary>
    public static Dictionary<int, string> CelyNazev(params short[] systemovy_typ)
    {
      Dictionary<int, string> vystup = new Dictionary<int, string>();
      string query = @"SELECT id_pracmist, cis_pracmist, naz_pracmist FROM prac_mist" + (systemovy_typ != null ? " WHERE systemovy_typ IN (@systemovy_typ) " : "") + " ORDER BY id_pracmist";
      var prac = new { id_pracmist = 0, cis_pracmist = string.Empty, naz_pracmist = string.Empty };

      ParametryPrikazu param = new ParametryPrikazu
      {
        new VelmeZo("systemovy_typ", DbType.Int16, systemovy_typ)
      };

      var ckovane = SqlPrikaz.ExecuteCommand(query, true, false, ref param);

      vystup = ckovane.ToList(prac).ToDictionary(x => x.id_pracmist, x => string.IsNullOrEmpty(x.naz_pracmist) ? x.cis_pracmist : x.cis_pracmist + " - " + x.naz_pracmist);

      return vystup;
    }
    /// <summary>
    /// Translated name, with an empty string as the default.
    /// </summary>
    public static string NazevPM(int aIdPM)
    {
      return SqlPrikaz.ExecuteScalarStringPreklad("SELECT naz_pracmist FROM prac_mist WHERE id_pracmist = " + aIdPM.ToString(), string.Empty);
    }

    /// <summary>
    /// Trimmed number, with no validity filter; null when absent.
    /// </summary>
    public static string CisloPM(int idPM)
    {
      string cisloPM = SqlPrikaz.ExecuteScalarString("SELECT cis_pracmist FROM prac_mist" +
        " WHERE id_pracmist = " + idPM.ToString());
      if (cisloPM != null)
      {
        cisloPM = cisloPM.Trim();
      }
      return cisloPM;
    }

    /// <summary>
    /// Returns 0 when no place with that number is valid on datum.
    /// </summary>
    public static int IdMista(string cislo, DateTime datum)
    {
      return SqlPrikaz.ExecuteScalarInt32("SELECT id_pracmist FROM prac_mist WHERE cis_pracmist = "
      + SqlPrikaz.ValueToString(cislo) + " AND (datum_od<="
      + SqlPrikaz.ValueToString(datum) + " or datum_od is null)  AND ("
      + "datum_do>=" + SqlPrikaz.ValueToString(datum) + " or datum_do is null)", 0);
    }
    /// <summary>
    /// Without a date, the first id the query returns is used, or 0 when there is none.
    /// </summary>
    public static int IdMista(string cislo)
    {
      return SqlPrikaz.ExecuteScalarInt32("SELECT id_pracmist FROM prac_mist WHERE cis_pracmist = "
      + SqlPrikaz.ValueToString(cislo), 0);
    }

    /// <summary>
    /// Resolves the text as of today.
    /// </summary>
    public static string AtrTextZCiselniku(short cisloAtr, string hodnotaAtr)
    {
      return AtrTextZCiselniku(cisloAtr, hodnotaAtr, System.DateTime.Now.Date);
    }
    /// <summary>
    /// Trims the value, and a null or empty value gives an empty string. The codebook name, its
    /// argument and its filter are read from the attribute definition, and a definition without a
    /// codebook gives an empty result. A missing definition leaves the name empty, which the next
    /// overload's default branch turns into an empty result.
    /// </summary>
    public static string AtrTextZCiselniku(short cisloAtr, string hodnotaAtr, DateTime keDni)
    {
      string ciselnikTxt = string.Empty;
      string ciselnik = string.Empty;
      int? cis_argument = null;
      string filtr = string.Empty;

      hodnotaAtr = hodnotaAtr == null ? null : hodnotaAtr.Trim();
      if (hodnotaAtr == null || hodnotaAtr.Length == 0)
      {
        return ciselnikTxt;
      }
      using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT dddw, dddw_argument, filtr FROM atributy WHERE cis_atributu = " + cisloAtr.ToString()))
      {
        if (dr.Read())
        {
          if (dr["dddw"] == DBNull.Value)
          {
            return ciselnikTxt;
          }
          ciselnik = GetNullOrData.GetString(dr, 0, null);
          cis_argument = GetNullOrData.GetInt32(dr, 1);
          filtr = GetNullOrData.GetString(dr, 2, null);
        }
        dr.Close();
      }
      return AtrTextZCiselniku(cisloAtr, hodnotaAtr, ciselnik, cis_argument, filtr, keDni);
    }

    public static string AtrTextZCiselniku(short cisloAtr, string hodnotaAtr, string ciselnik, int? cis_argument, string filtr)
    {
      return AtrTextZCiselniku(cisloAtr, hodnotaAtr, ciselnik, cis_argument, filtr, System.DateTime.Now.Date);
    }

    public static string AtrTextZCiselniku(short cisloAtr, string hodnotaAtr, string ciselnik, int? cis_argument, string filtr, DateTime keDni)
    {
      string ciselnikTxt = string.Empty;
      string sql = string.Empty;
      ParametryPrikazu parametry = new ParametryPrikazu
      {
        new VelmeZo("hodnota", DbType.String, hodnotaAtr)
      };
      ciselnik = ciselnik.Trim();
      switch (ciselnik)
      {
        case "dddw_stupvzdel":
          sql = "SELECT stupen, vyznam FROM st_vzdel WHERE stupen = @hodnota";
          break;
        case "dddw_skupiny_oboru":
          sql = "SELECT skupina FROM skup_oboru WHERE cislo = @hodnota";
          break;
        case "dddw_stred":
        case "dw_dddw_vyber_stred":
          sql = "SELECT str, nazev FROM stred WHERE str = @hodnota";
          break;
        case "dw_prackateg_master":
          sql = "SELECT naz_kat FROM p_kateg WHERE cis_kat = @hodnota";
          break;
        case "dw_funkce_nazev_master":
          sql = "SELECT nazev FROM funkce WHERE cislo = @hodnota";
          break;
        case "dddw_org_utvar":
          sql = "SELECT nazev FROM org_utvar WHERE  org_utvar.cislo=@hodnota";
          break;
        case "dddw_osvedceni":
        case "dddw_osvedceni_typ":
        case "dddw_jenpropopisy_osvedceni":
          sql = "SELECT cislo, text_osve FROM sko_cisl WHERE cislo = @hodnota";
          break;
        case "dddw_osobvlast":
        case "dddw_osobvlast_podrobne":
          sql = "SELECT vyznam FROM kompetence WHERE cislo = @hodnota";
          break;
        case "dddw_kompetence_stupne":
          sql = "SELECT popis_stupne FROM kompeten_stupne WHERE id_stupne_komp = @hodnota";
          break;
        case "dddw_obory_vzdelani":
          sql = "SELECT vyznam FROM obory WHERE obor = @hodnota";
          break;
        case "dw_mot_ciselnik_kriteria_master":
          sql = "SELECT nazev FROM hod_krit WHERE cislo = @hodnota";
          break;
        // Handled inline: the blob text, when present, replaces the meaning column, and either one
        // is prefixed with "- ".
        case "dddw_odborcinn":
          sql = "SELECT c.cislo, c.vyznam, b.informace FROM cis_cinnosti c LEFT OUTER JOIN info_blob b ON c.id_blobu = b.id WHERE c.cislo = @hodnota";
          IDataReader DataR = null;
          try
          {
            DataR = SqlPrikaz.ExecuteReader(sql, ref parametry);
            if (DataR.Read())
            {
              ciselnikTxt = GetNullOrData.GetString(DataR, 0, "");
              string ciselanadStrings = GetNullOrData.GetBlobString(DataR, 2, "");
              if (ciselanadStrings != "")
              {
                ciselnikTxt = "- " + ciselanadStrings;
              }
              else
              {
                ciselnikTxt = "- " + GetNullOrData.GetString(DataR, 1, "");
              }
            }
          }
          finally
          {
            if (DataR != null)
            {
              if (!DataR.IsClosed)
              {
                DataR.Close();
              }
              DataR.Dispose();
            }
          }
          return ciselnikTxt;
        case "dw_dddw_dr_proh_optimit":
          sql = "SELECT nazev FROM dr_proh WHERE cislo = @hodnota";
          break;
        // With an argument, the unit must also be on the level (uroven) equal to it.
        case "dddw_org_cleneni":
          if (!cis_argument.HasValue)
          {
            sql = "SELECT zkratka, nazev FROM org_utvar WHERE cislo = @hodnota";
          }
          else
          {
            sql = "SELECT zkratka, nazev FROM org_utvar WHERE cislo = @hodnota AND uroven = "
              + cis_argument.ToString();
          }
          break;
        // Fixed codes are mapped in code; codes not listed here leave the switch without a result.
        case "dddw_typ_mzdy":
          switch (hodnotaAtr.Trim())
          {
            case "0":
              return "Měsíční mzda";
            case "1":
              return "Hodinová mzda";
            case "2":
              return "Podílová mzda dělnická";
            case "6":
              return "Smluvní mzda hodinová";
            case "7":
              return "Smluvní mzda měsíční";
          }
          break;
        case "dddw_ano_ne":
          switch (hodnotaAtr.Trim())
          {
            case "a":
              return "Ano";
            case "n":
              return "Ne";
          }
          break;
        case "dddw_jazyky":
          sql = "SELECT nazev FROM jazyky WHERE jazyk = @hodnota";
          break;
        case "dddw_kzam_cely_nazev":
        case "dddw_kzam":
          sql = "SELECT kzam, nazev FROM cis_kzam WHERE kzam = @hodnota";
          break;
        case "dddw_univ_cis_16":
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = 16";
          break;
        case "dddw_univ_cis_43":
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = 43";
          break;
        case "dddw_univ_cis_45":
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = 45";
          break;
        case "dw_ciselnik_dok_prij_master":
          sql = "SELECT nazev FROM dok_druhy_prijat WHERE id_druhu = @hodnota";
          break;
        case "dddw_univ_cis_49":
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = 49 ";
          break;
        case "dddw_univ_cis_50":
          sql = "SELECT cislo, vyznam, castka FROM cis_rizik WHERE cislo = @hodnota";
          break;
        case "dddw_univ_cis_64":
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = 64";
          break;
        case "dddw_univ_cis_68":
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = 68";
          break;
        // Pomucky.NovyModulPomu chooses between two tables, keyed by id_pomucky or by cis_pomucky.
        case "dddw_pomucky":
          if (Pomucky.NovyModulPomu)
          {
            sql = "SELECT nazev FROM pomucky WHERE id_pomucky = @hodnota";
          }
          else
          {
            sql = "SELECT nazev FROM pomu WHERE cis_pomucky = @hodnota";
          }
          break;
        // Values that are not integers are returned unchanged, because the table is searched by
        // id.
        case "dddw_pracovni_mista":
        case "dddw_pracovni_pozice":
          int idpm;
          if (!int.TryParse(hodnotaAtr, out idpm))
          {
            return hodnotaAtr;
          }
          sql = "SELECT cis_pracmist, naz_pracmist FROM prac_mist WHERE id_pracmist = @hodnota";
          break;
        case "dddw_univ_cis_21":
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = 21";
          break;
        case "dw_ap_cis_procesy_master":
          sql = "SELECT nazev FROM adap_proc WHERE id_proc = @hodnota";
          break;
        case "dddw_universalni_ciselnik_obecny":
          // The univ_cisel id comes from the attribute's dddw_argument.
          sql = "SELECT vyznam FROM univ_cisel WHERE cislo = @hodnota and id = " + cis_argument.ToString();
          break;
        // Delegated to CisPovolani for the given day.
        case "dddw_povolani_dle_mpsv":
          CisPovolani povolani = new CisPovolani();
          return povolani.CelyNazev(hodnotaAtr, keDni);

        // The attribute filter carries the parameters: the text after kod= up to whitespace, and
        // the digits after trida=. For filtr "kod=AB12 trida=3" this yields povol "AB12" and trida
        // "3". Without a filter the result is empty.
        case "dddw_katalogpraci_dle_mpsv":
          if (filtr != null && filtr.Trim() != string.Empty)  // filtr je kod povolani
          {
            Regex reg1 = new Regex(@"(?<=kod=)\S+", RegexOptions.IgnoreCase);
            MatchCollection ms = reg1.Matches(filtr);
            string povol = ms.Count == 0 ? null : ms[0].Value;
            reg1 = new Regex(@"(?<=trida=)\d+", RegexOptions.IgnoreCase);
            ms = reg1.Matches(filtr);
            string trida = ms.Count == 0 ? null : ms[0].Value;
            return CisPracovniCinnost.PopisCinnosti(povol, trida, new string[] { hodnotaAtr }, keDni);
          }
          return ciselnikTxt;

        case "dddw_obce":
          sql = "SELECT naz_obce FROM cis_obci WHERE cis_obce = @hodnota";
          break;

        case "dddw_zkratka_prac_mista":
          sql = "SELECT funk_zkr.nazev from funk_zkr where funk_zkr.cislo=@hodnota";
          break;

        // Attribute 2 stores the place number and attribute 18 the place id; for any other
        // attribute no query is chosen here.
        case "dddw_profese":
          if (cisloAtr == 2)
            sql = "SELECT cis_pracmist, naz_pracmist FROM prac_mist WHERE cis_pracmist = @hodnota";
          else if (cisloAtr == 18)
            sql = "SELECT cis_pracmist, naz_pracmist FROM prac_mist WHERE id_pracmist = @hodnota";
        break;

        case "dddw_budovy":
          sql = "SELECT nazev_budovy FROM cis_budov WHERE kod_budovy = @hodnota";
          break;

        // Unknown codebook names return the empty text.
        default:
          return ciselnikTxt;

      }

      // Joins the non-NULL columns of the first row with " - "; for example, a row ("100",
      // "Stores") gives "100 - Stores". No row yields an empty string, and any failure while
      // querying returns the raw value instead.
      IDataReader DataRead = null;
      try
      {
        DataRead = SqlPrikaz.ExecuteReader(sql, ref parametry);
        if (DataRead.Read())
        {
          for (int i = 0; i < DataRead.FieldCount; i++)
          {
            if (DataRead[i] != DBNull.Value)
            {
              if (ciselnikTxt.Length == 0)
              {
                ciselnikTxt = DataRead[i].ToString().Trim();
              }
              else
              {
                ciselnikTxt = ciselnikTxt + " - " + DataRead[i].ToString().Trim();
              }
            }
          }
        }
      }
      catch
      {
        ciselnikTxt = hodnotaAtr;
      }
      finally
      {
        if (DataRead != null)
        {
          if (!DataRead.IsClosed)
          {
            DataRead.Close();
          }
          DataRead.Dispose();
        }
      }
      return ciselnikTxt;
    }

    /// <summary>
    /// Lists all allowed values of one attribute's codebook as a table of hodnota and text. The
    /// filter comes from filtrPodleDDDW, so most codebooks use filtr_portal. With a NULL dddw, an
    /// empty table without columns is returned; without a definition row, the name stays empty and
    /// the general overload returns an empty two-column table.
    /// </summary>
    [DataObjectMethod(DataObjectMethodType.Select)]
    public static DataTable CiselnikHodAtr(short cisloAtr)
    {
      string ciselnik = string.Empty;
      int? cis_argument = null;
      string filtr = string.Empty;

      using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT dddw, dddw_argument, filtr, filtr_portal FROM atributy WHERE cis_atributu = " + cisloAtr.ToString()))
      {
        DataTable vysl = new DataTable();
        if (dr.Read())
        {
          if (dr["dddw"] == DBNull.Value)
          {
            return vysl;
          }
          ciselnik = GetNullOrData.GetString(dr, 0, null);
          cis_argument = GetNullOrData.GetInt32(dr, 1);
          filtr = filtrPodleDDDW(ciselnik, GetNullOrData.GetString(dr, 2, null), GetNullOrData.GetString(dr, 3, null));
        }
        dr.Close();
      }
      return CiselnikHodAtr(ciselnik, cis_argument, filtr);
    }

    /// <summary>
    /// No format string, so the text is built by joining columns.
    /// </summary>
    public static DataTable CiselnikHodAtr(string aCiselnik, int? aCisArgument, string aFiltr)
    {
      return CiselnikHodAtr(aCiselnik, aCisArgument, aFiltr, null);
    }

    /// <summary>
    /// Builds the value list for a codebook name and caches it under a key made of name, argument,
    /// filter and, when given, the format string. Queries are chosen so that column 0 is the stored
    /// code and the remaining columns form the text; several select the code twice so it also shows
    /// in the text. Some cases build or fetch their table directly and return early, and those
    /// results are not cached.
    /// </summary>
    [DataObjectMethod(DataObjectMethodType.Select)]
    public static DataTable CiselnikHodAtr(string ciselnik, int? cis_argument, string filtr, string aHodnotaTextFormatString)
    {
      string cacheName = "Service_CislHodAtribPracMist_" + ciselnik + "_" + cis_argument.ToString() + "_" + filtr;
      if (!string.IsNullOrEmpty(aHodnotaTextFormatString)) { cacheName = "Service_CislHodAtribPracMist_" + ciselnik + "_" + cis_argument.ToString() + "_" + filtr + "_" + aHodnotaTextFormatString; }

      // A hit returns the cached table itself, shared by all callers.
      object obj = CacheInfo.GetItemFromCache(cacheName);
      if (obj != null)
      {
        return (DataTable)obj;
      }

      DataTable vysl = new DataTable();
      vysl.Columns.Add(new DataColumn("hodnota", typeof(string)));
      vysl.Columns.Add(new DataColumn("text", typeof(string)));

      string sql = string.Empty;
      ciselnik = ciselnik.Trim();
      // Separator between text columns; dddw_obce changes it to " ~ ".
      string rozdelovacTxtu = " - ";
      // When false, pridejFiltr does not append the filter, either because the case applies it
      // itself or because no query runs.
      bool pridatFiltr = true;
      switch (ciselnik.Trim())
      {
        case "dddw_stupvzdel":
          sql = "SELECT stupen, stupen, vyznam FROM st_vzdel";
          break;
        case "dddw_skupiny_oboru":
          sql = "SELECT cislo, skupina FROM skup_oboru";
          break;
        case "dddw_stred":
        case "dw_dddw_vyber_stred":
          sql = "SELECT str, str, nazev FROM stred";
          break;
        case "dw_prackateg_master":
          sql = "SELECT cis_kat, naz_kat FROM p_kateg";
          break;
        case "dw_funkce_nazev_master":
          sql = "SELECT cislo, nazev FROM funkce";
          break;
        case "dddw_org_utvar":
          sql = "SELECT cislo, nazev FROM org_utvar";
          break;
        case "dddw_osvedceni":
        case "dddw_osvedceni_typ":
        case "dddw_jenpropopisy_osvedceni":
          // Aliasing the duplicated code column lets ORDER BY name it, and the ORDER BY also keeps
          // this list out of the final text sort.
          sql = "SELECT cislo, cislo AS cislo2, text_osve FROM sko_cisl ORDER BY cislo2";
          break;
        case "dddw_osobvlast":
        case "dddw_osobvlast_podrobne":
          sql = "SELECT cislo, vyznam FROM kompetence ORDER BY vyznam";
          break;
        case "dddw_kompetence_stupne":
          sql = "SELECT id_stupne_komp, popis_stupne FROM kompeten_stupne";
          // Here the filter is appended as the whole WHERE clause.
          pridatFiltr = false;
          if (filtr != null && filtr != string.Empty)
          {
            sql += " WHERE " + filtr;
          }
          break;
        case "dddw_obory_vzdelani":
          sql = "SELECT obor, vyznam FROM obory";
          break;
        case "dw_mot_ciselnik_kriteria_master":
          sql = "SELECT cislo, nazev FROM hod_krit";
          break;
        // Handled inline, without the filter: only rows with nenabizet NULL, text as "code ~ blob"
        // or "code ~ meaning", already ordered by code.
        case "dddw_odborcinn":
          sql = "SELECT c.cislo, c.vyznam, b.informace FROM cis_cinnosti c LEFT OUTER JOIN info_blob b ON c.id_blobu = b.id WHERE nenabizet IS NULL ORDER BY c.cislo";
          IDataReader DataR = null;
          try
          {
            DataR = SqlPrikaz.ExecuteReader(sql);

            while (DataR.Read())
            {
              DataRow radek = vysl.NewRow();
              string Opked = GetNullOrData.GetString(DataR, 0, "");
              radek["hodnota"] = Opked;
              string ciselanadstr = GetNullOrData.GetBlobString(DataR, 2, "");
              if (ciselanadstr != "")
              {
                radek["text"] = Opked + " ~ " + ciselanadstr;
              }
              else
              {
                radek["text"] = Opked + " ~ " + GetNullOrData.GetString(DataR, 1, "");
              }
              vysl.Rows.Add(radek);
            }
          }
          finally
          {
            if (DataR != null)
            {
              if (!DataR.IsClosed)
              {
                DataR.Close();
              }
              DataR.Dispose();
            }
          }
          return vysl;

        case "dw_dddw_dr_proh_optimit":
          sql = "SELECT cislo, nazev FROM dr_proh";
          break;
        case "dddw_org_cleneni":
          if (!cis_argument.HasValue)
          {
            sql = "SELECT cislo, zkratka, nazev FROM org_utvar";
          }
          else
          {
            sql = "SELECT cislo, zkratka, nazev FROM org_utvar WHERE uroven = " + cis_argument.Value.ToString();
          }
          break;
        // Fixed list returned directly and not cached.
        case "dddw_typ_mzdy":
          DataTable vyst = new DataTable();
          vyst.Columns.Add(new DataColumn("hodnota", typeof(string)));
          vyst.Columns.Add(new DataColumn("text", typeof(string)));
          DataRow radek1 = vyst.NewRow();
          radek1["hodnota"] = "0";
          radek1["text"] = "Měsíční mzda";
          vyst.Rows.Add(radek1);
          DataRow radek2 = vyst.NewRow();
          radek2["hodnota"] = "1";
          radek2["text"] = "Hodinová mzda";
          vyst.Rows.Add(radek2);
          DataRow radek3 = vyst.NewRow();
          radek3["hodnota"] = "2";
          radek3["text"] = "Podílová mzda dělnická";
          vyst.Rows.Add(radek3);
          DataRow radek4 = vyst.NewRow();
          radek4["hodnota"] = "6";
          radek4["text"] = "Smluvní mzda hodinová";
          vyst.Rows.Add(radek4);
          DataRow radek5 = vyst.NewRow();
          radek5["hodnota"] = "7";
          radek5["text"] = "Smluvní mzda měsíční";
          vyst.Rows.Add(radek5);
          return vyst;
        case "dddw_ano_ne":
          pridatFiltr = false;
          DataTable vys = new DataTable();
          vys.Columns.Add(new DataColumn("hodnota", typeof(string)));
          vys.Columns.Add(new DataColumn("text", typeof(string)));
          DataRow radek6 = vys.NewRow();
          radek6["hodnota"] = "a";
          radek6["text"] = "Ano";
          vys.Rows.Add(radek6);
          DataRow radek7 = vys.NewRow();
          radek7["hodnota"] = "n";
          radek7["text"] = "Ne";
          vys.Rows.Add(radek7);
          return vys;
        case "dddw_jazyky":
          sql = "SELECT jazyk, nazev FROM jazyky";
          break;
        case "dddw_kzam_cely_nazev":
        case "dddw_kzam":
          sql = "SELECT kzam, kzam, nazev FROM cis_kzam";
          break;
        case "dddw_univ_cis_16":
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = 16";
          break;
        case "dddw_univ_cis_43":
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = 43";
          break;
        case "dddw_univ_cis_45":
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = 45";
          break;
        case "dddw_univ_cis_49":
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = 49";
          break;
        case "dddw_univ_cis_50":
          sql = "SELECT cislo, cislo as cisloBy, vyznam, castka FROM cis_rizik ORDER BY cisloBy";
          break;
        case "dddw_univ_cis_64":
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = 64";
          break;
        case "dddw_univ_cis_68":
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = 68";
          break;
        case "dddw_pomucky":
          if (Pomucky.NovyModulPomu)
          {
            sql = "SELECT id_pomucky, nazev FROM pomucky ORDER BY nazev";
          }
          else
          {
            sql = "SELECT cis_pomucky, nazev FROM pomu ORDER BY nazev";
          }
          break;
        case "dddw_pracovni_mista":
          // Both place lists store the id as the code and differ only in the systemovy_typ they
          // select.
          sql = "SELECT id_pracmist, cis_pracmist, naz_pracmist FROM prac_mist WHERE systemovy_typ = 3";
          break;
        case "dddw_pracovni_pozice":
          sql = "SELECT id_pracmist, cis_pracmist, naz_pracmist FROM prac_mist WHERE systemovy_typ = 2";
          break;
        case "dddw_univ_cis_21":
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = 21";
          break;
        case "dw_ciselnik_dok_prij_master":
          sql = "SELECT id_druhu, nazev FROM dok_druhy_prijat";
          break;
        case "dw_ap_cis_procesy_master":
          sql = "SELECT id_proc, nazev FROM adap_proc";
          break;
        case "dddw_universalni_ciselnik_obecny":
          // The univ_cisel id comes from the argument.
          sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = " + cis_argument.ToString();
          break;
        // Delegated to CisPovolani.Ciselnik and not cached.
        case "dddw_povolani_dle_mpsv":
          return CisPovolani.Ciselnik();
        // Needs both kod= and trida= in the filter; otherwise an empty two-column table is
        // returned.
        case "dddw_katalogpraci_dle_mpsv":
          DataTable res = new DataTable();
          res.Columns.Add(new DataColumn("hodnota", typeof(string)));
          res.Columns.Add(new DataColumn("text", typeof(string)));
          pridatFiltr = false;
          if (filtr != null)  // filtr je kod povolani
          {
            Regex reg1 = new Regex(@"(?<=kod=)\S+", RegexOptions.IgnoreCase);
            MatchCollection ms = reg1.Matches(filtr);
            string povol = ms.Count == 0 ? null : ms[0].Value;
            reg1 = new Regex(@"(?<=trida=)\d+", RegexOptions.IgnoreCase);
            ms = reg1.Matches(filtr);
            string trida = ms.Count == 0 ? null : ms[0].Value;
            if (povol != null && trida != null)
            {
              res = CisPracovniCinnost.Ciselnik(povol, trida);
            }
          }
          return res;
        // A row ("123", "123", "Town", "X1") gives hodnota "123" and text "123 ~ Town ~ X1".
        case "dddw_obce":
          sql = "SELECT cis_obce, cis_obce, naz_obce, nuts4 FROM cis_obci ORDER BY naz_obce";
          rozdelovacTxtu = " ~ ";
          break;

        // Argument 2 makes the place number the stored code; any other argument, including none,
        // uses the id.
        case "dddw_profese":
          if (cis_argument == 2)
            sql = "SELECT cis_pracmist, cis_pracmist, naz_pracmist FROM prac_mist WHERE systemovy_typ = 1";
          else
            sql = "SELECT id_pracmist, cis_pracmist, naz_pracmist FROM prac_mist WHERE systemovy_typ = 1";
          break;

        case "dddw_budovy":
          sql = "SELECT kod_budovy, nazev_budovy FROM cis_budov ORDER BY nazev_budovy";
          break;

        // Other names of the form dddw_univ_cis_<n> read univ_cisel with id n. The prefix is 14
        // characters long, so "dddw_univ_cis_7" gives 7. Any other name returns the empty
        // two-column table, uncached.
        default:
          int ciselnikArgumentInt;
          string ciselnikArgumentTxt = ciselnik.Length < 15 ? "" : ciselnik.Substring(14, (ciselnik.Length - 14));
          if (ciselnik.Trim().StartsWith("dddw_univ_cis_") && int.TryParse(ciselnikArgumentTxt, out ciselnikArgumentInt))
          {
            sql = "SELECT cislo, vyznam FROM univ_cisel WHERE id = " + ciselnikArgumentInt.ToString();
          }
          else
          {
            return vysl;
          }
          break;
      }

      IDataReader DataRead = null;
      try
      {
        // The filter is merged into the query before it runs.
        if (pridatFiltr)
        {
          pridejFiltr(filtr, ref sql);
        }
        DataRead = SqlPrikaz.ExecuteReader(sql);
        while (DataRead.Read())
        {
          // The local text receives column 0, the code, and hodnota collects the display text;
          // they are written to the opposite-named columns below.
          string text = string.Empty;
          string hodnota = string.Empty;
          DataRow radek = vysl.NewRow();

          // Example: the row ("A", "A", "Alpha") gives hodnota "A" and text "A - Alpha".
          if (string.IsNullOrEmpty(aHodnotaTextFormatString))
          {
            for (int i = 0; i < DataRead.FieldCount; i++)
            {
              // NULL columns are skipped; a NULL first column leaves the code empty.
              if (DataRead[i] != DBNull.Value)
              {
                if (i == 0)
                {
                  text = DataRead[i].ToString().Trim();
                }
                else if (i == 1)
                {
                  hodnota = DataRead[i].ToString().Trim();
                }
                else
                {
                  hodnota = hodnota + rozdelovacTxtu + DataRead[i].ToString().Trim();
                }
              }
            }
          }
          else
          {
            // With a format string, only column 0 and the last column count, since later columns
            // overwrite hodnota. The placeholders {hodnota} and {text} take the code and that last
            // column: format "{hodnota}: {text}" with ("A", "A", "Alpha") gives "A: Alpha".
            for (int i = 0; i < DataRead.FieldCount; i++)
            {
              string prvek = string.Empty;
              if (DataRead[i] != DBNull.Value)
              {
                prvek = DataRead[i].ToString().Trim();
              }
              if (i == 0)
              {
                text = prvek;
              }
              else if (i == 1)
              {
                hodnota = prvek;
              }
              else
              {
                hodnota = prvek;
              }
            }
            hodnota = aHodnotaTextFormatString.Replace("{hodnota}", text).Replace("{text}", hodnota);
          }

          radek["hodnota"] = text;
          radek["text"] = hodnota;

          vysl.Rows.Add(radek);
        }
      }
      finally
      {
        if (DataRead != null)
        {
          if (!DataRead.IsClosed)
          {
            DataRead.Close();
          }
          DataRead.Dispose();
        }
      }
      // Lists whose query, filter included, has no ORDER BY are sorted by text. ToTable
      // materializes the sorted view, so the order survives in the returned and cached table.
      if (!sql.ToLower().Contains("order by"))
      {
        // pokud select neobsahuje 'order by', setridime podle textu
        vysl.DefaultView.Sort = "text";
        // a prevytvorime datatable, aby textem sortovani do tabulky zustalo
        vysl = vysl.DefaultView.ToTable();
      }
      // Stored through CacheInfo with 1 and normal priority.
      CacheInfo.AddItemToCache(cacheName, vysl, 1, CacheItemPriority.Normal);
      return vysl;
    }

    /// <summary>
    /// Merges a filter condition into the query, with double quotes in the filter turned into
    /// single quotes. With a WHERE present, the filter goes right after its last occurrence and is
    /// joined with AND. Otherwise a new WHERE goes before GROUP BY, before ORDER BY when there is
    /// no GROUP BY, or at the end. An empty filter or query changes nothing.
    /// </summary>
    private static void pridejFiltr(string filtr, ref string sql)
    {
      if (!string.IsNullOrEmpty(filtr) && !string.IsNullOrEmpty(sql))
      {
        filtr = filtr.Replace("\"", "'");

        int where = sql.ToLower().LastIndexOf("where");
        int order = sql.ToLower().LastIndexOf("order by");
        int group = sql.ToLower().LastIndexOf("group by");
        order = group == -1 ? order : group;
        if (where == -1)
        {
          if (order == -1)
          {
            sql = sql + " WHERE " + filtr.Trim();
          }
          else
          {
            // Example: "... FROM kompetence ORDER BY vyznam" with "x=1" becomes "... FROM
            // kompetence WHERE x=1 ORDER BY vyznam".
            sql = sql.Insert(order, "WHERE " + filtr + " ");
          }
        }
        else
        {
          // Example: "SELECT cislo, vyznam FROM univ_cisel WHERE id = 16" with "x=1" becomes "...
          // WHERE x=1 AND id = 16".
          sql = sql.Insert(where + 5, " " + filtr + " AND");
        }
      }
    }
    
    /// <summary>
    /// Two codebooks take the general filter, since their cases use it as a raw condition or parse
    /// parameters from it; every other codebook takes filtr_portal.
    /// </summary>
    public static string filtrPodleDDDW(string DDDW, string filtr, string filtr_portal)
    {
      if (DDDW == "dddw_kompetence_stupne" || DDDW == "dddw_katalogpraci_dle_mpsv")
      {
        return filtr;
      }
      return filtr_portal;
    }

    /// <summary>
    /// Process-wide memo for CiselnikHodAtrH with no expiry; entries stay until ClearBuff replaces
    /// the whole table.
    /// </summary>
    private static Hashtable _cislAtrib = new Hashtable();
    public static void ClearBuff()
    {
      _cislAtrib = new Hashtable();
    }

    /// <summary>
    /// The key is the trimmed codebook name, the argument or "null", and the filter, e.g.
    /// "dddw_jazyky_null_" for no argument and an empty filter. Misses go to CiselnikHodAtr, which
    /// has its own expiring cache, so this layer keeps a table after that cache expires.
    /// </summary>
    public static DataTable CiselnikHodAtrH(string DDDW, int? DDDW_arg, string filtr)
    {
      object res = _cislAtrib[DDDW.Trim() + "_" + (DDDW_arg == null ? "null" : DDDW_arg.ToString()) + "_" + filtr];
      if (res == null)
      {
        DataTable d = CiselnikHodAtr(DDDW, DDDW_arg, filtr);
        _cislAtrib[DDDW.Trim() + "_" + (DDDW_arg == null ? "null" : DDDW_arg.ToString()) + "_" + filtr] = d;
        return d;
      }
      else
      {
        return (DataTable)res;
      }
    }

    /// <summary>
    /// Name of an attribute group, read from atrib_skup.
    /// </summary>
    public static string NazevSkupinyAtributu(short cislo)
    {
      return SqlPrikaz.ExecuteScalarString("select naz_skup_atr from atrib_skup where cis_skup_atr=" + cislo.ToString());
    }
    /// <summary>
    /// Missing groups get short.MaxValue, so they sort after every defined group.
    /// </summary>
    public static short PoradiSkupinyAtributu(short cislo)
    {
      return SqlPrikaz.ExecuteScalarInt16("select poradi from atrib_skup where cis_skup_atr=" + cislo.ToString(), short.MaxValue);
    }

    /// <summary>
    /// Walks a person's prac_postup history newest first, with states 0 looking for IdPM, 1 inside
    /// IdPM's rows, 2 inside the block of the place held before it, and 3 done. The first row with
    /// a different place fixes PredchoziPM and PlatnostDo; PlatnostOd is overwritten for each
    /// further row of that place, ending with the block's oldest start. Example: ids 10, 10, 7, 7,
    /// 5 with IdPM 10 give PredchoziPM 7, PlatnostDo from the first 7 row, PlatnostOd from the
    /// second, and true.
    /// </summary>
    public static bool NajdiPredchoziPM(
      decimal OsCislo, int IdPM, out int PredchoziPM, out DateTime? PlatnostOd, out DateTime? PlatnostDo)
    {
      bool vysl = false;
      IDataReader reader = SqlPrikaz.ExecuteReader("SELECT id_pracmist, platnost_od," +
        " platnost_do FROM prac_postup WHERE os_cislo = " + OsCislo.ToString() +
        " ORDER BY platnost_od DESC");
      int nalezeno = 0;
      // Defaults returned when IdPM is not in the history or no other place precedes it.
      PredchoziPM = -1;
      PlatnostOd = null;
      PlatnostDo = null;
      int idPM = 0;

      while (reader.Read() && nalezeno != 3)
      {
        idPM = GetNullOrData.GetInt32(reader, 0, 0);
        if (nalezeno == 0 && IdPM == idPM)
        {
          nalezeno = 1;
        }
        if (nalezeno == 1 && IdPM != idPM)
        {
          PredchoziPM = idPM;
          PlatnostDo = GetNullOrData.GetDateTime(reader, 2);
          vysl = true;
          nalezeno = 2;
        }
        // Runs in the same pass that entered state 2, so a one-row block still sets PlatnostOd.
        if (nalezeno == 2)
        {
          if (PredchoziPM == idPM)
          {
            PlatnostOd = GetNullOrData.GetDateTime(reader, 1);
          }
          else
          {
            nalezeno = 3;
          }
        }
      }
      reader.Close();
      return vysl;
    }

    /// <summary>
    /// Finds the relation valid on KeDni (-1 means none, giving false), reads that relation's place
    /// id as of today's date, and searches the history before that place.
    /// </summary>
    public static bool NajdiPredchoziPM(
      decimal OsCislo, DateTime KeDni, out int PredchoziPM, out DateTime? PlatnostOd, out DateTime? PlatnostDo)
    {
      PredchoziPM = -1;
      PlatnostOd = null;
      PlatnostDo = null;
      bool vysl = false;
      short cislo_pom = Prac_pom.Platny_Pomer(OsCislo, KeDni);
      if (-1 != cislo_pom)
      {
        object[] polozky = new object[1];
        Prac_pom.GetPolozky(OsCislo, cislo_pom, new string[] { "id_pracmist" }, System.DateTime.Now.Date, out polozky);
        vysl = NajdiPredchoziPM(OsCislo, (int)polozky[0], out PredchoziPM, out PlatnostOd, out PlatnostDo);
      }
      return vysl;
    }

    /// <summary>
    /// Reads the rows for the place in ascending start order: PlatnostOd comes from the earliest
    /// row and PlatnostDo from the latest, spanning any gaps between them. Returns false and nulls
    /// when the person never held the place.
    /// </summary>
    public static bool NajdiPM(decimal OsCislo, int ID_PM, out DateTime? PlatnostOd, out DateTime? PlatnostDo)
    {
      bool vysl = false;
      PlatnostOd = null;
      PlatnostDo = null;
      IDataReader reader = SqlPrikaz.ExecuteReader("SELECT platnost_od, platnost_do FROM prac_postup WHERE " +
        "os_cislo = " + OsCislo.ToString() + " AND id_pracmist = " + (ID_PM).ToString() + " ORDER BY platnost_od");
      while (reader.Read())
      {
        if (!vysl)
        {
          PlatnostOd = GetNullOrData.GetDateTime(reader, 0);
          vysl = true;
        }
        PlatnostDo = GetNullOrData.GetDateTime(reader, 1);
      }
      reader.Close();
      return vysl;
    }


    /// <summary>
    /// Counts the superior places climbed from id_mista until one whose attribute equals the value,
    /// or until the top. Example: A's superior B does not match and B's superior C does, giving 2;
    /// if A itself matches, 0. With no attribute number, every level up to the top is counted.
    /// </summary>
    public static short UrovenZanoreni(int id_mista, DateTime datum, int? cislo_vlastnosti, string hodnota_vlastnosti)
    {
      List<int> ast_nadriz = new List<int>();
      NadrizenaMistaPoVlastnost(id_mista, datum, ref ast_nadriz, cislo_vlastnosti, hodnota_vlastnosti);
      return (short)ast_nadriz.Count;
    }

    /// <summary>
    /// Appends each superior place id to ast_nadriz in climbing order, following only the first
    /// entry NajdiNadrizenaMista.Get returns. Values are compared exactly and case-sensitively
    /// after AtributPM trims them, and a place with no value never matches.
    /// </summary>
    internal static void NadrizenaMistaPoVlastnost(
      int id_mista, 
      DateTime datum, 
      ref List<int> ast_nadriz,                      
      int? cislo_vlastnosti,                      
      string hodnota_vlastnosti)                 
    {
      if (cislo_vlastnosti != null)
      {
        string hodnota = PracMisto.AtributPM(id_mista, (short)cislo_vlastnosti, datum);
        if (hodnota != null && hodnota.Equals(hodnota_vlastnosti))
        {
          return;
        }
      }
      ArrayList nadrizene = new ArrayList();
      NajdiNadrizenaMista.Get(id_mista, datum, ref nadrizene);
      if (nadrizene.Count > 0)
      {
        int idNadrizenehoMista = Convert.ToInt32(nadrizene[0]);
        ast_nadriz.Add(idNadrizenehoMista);
        // The superior's value is checked before recursing, so a matching superior is added but
        // not climbed past; the recursive call would check it again anyway.
        if (cislo_vlastnosti != null)
        {
          string hodnota2 = PracMisto.AtributPM(idNadrizenehoMista, (short)cislo_vlastnosti, datum);
          if (hodnota2 == null || !hodnota2.Equals(hodnota_vlastnosti))
          {
            NadrizenaMistaPoVlastnost(idNadrizenehoMista, datum, ref ast_nadriz, cislo_vlastnosti, hodnota_vlastnosti);
          }
        }
        else
        {
          NadrizenaMistaPoVlastnost(idNadrizenehoMista, datum, ref ast_nadriz, cislo_vlastnosti, hodnota_vlastnosti);
        }
      }
    }
  }
}
