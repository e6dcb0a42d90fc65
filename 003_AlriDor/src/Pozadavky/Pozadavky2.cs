/*
 * Reads and writes two kinds of child rows of a request identified by id_poz: expense items in
 * vdj_polozky and meal records in vdj_obedy. Each Select fills a DataTable from the database and
 * appends blank rows with a zero row key, ready for entry in a grid. Each Update then reads those
 * zero keys to decide whether to insert, update or delete. Expense writes also derive the domestic
 * cost and, for domestic currency only, a DPH code and amount. Deleting an expense first removes
 * the info_blob attachment referenced by its blobid1.
 */
using System;
using System.Data;
using System.Web;
using System.ComponentModel;
using AlriDor.Data;
namespace AlriDor.Pozadavky
{
  /// <summary>
  /// Typed table with a fixed expense-item schema; the *_display columns hold looked-up names
  /// beside their codes, and celk_naklady is filled only when Select is called with typ "d". The
  /// protected constructor with SerializationInfo lets the [Serializable] DataTable be rebuilt on
  /// deserialization.
  /// </summary>
  [Serializable]
  [DesignerCategory("Code")]
  public class DataTable_vdj_polozky: DataTable
  {
    public DataTable_vdj_polozky()
    {
      Columns.Add("radek", typeof(int)).Caption = "Řádek";
      Columns.Add("id_poz", typeof(int)).Caption = "Id Poz";
      Columns.Add("typ", typeof(string)).Caption = "Typ";
      Columns.Add("druh", typeof(string)).Caption = "Druh výdaje";
      Columns.Add("druh_display", typeof(string)).Caption = "Druh výdaje";
      Columns.Add("pozn", typeof(string)).Caption = "Poznámka (účel)";
      Columns.Add("castka", typeof(decimal)).Caption = "Částka";
      Columns.Add("mena", typeof(string)).Caption = "Měna";
      Columns.Add("pl", typeof(string)).Caption = "Způsob platby";
      Columns.Add("pl_display", typeof(string)).Caption = "Způsob platby";
      Columns.Add("cis_bk", typeof(string)).Caption = "Plat. karta";
      Columns.Add("str", typeof(string)).Caption = "Středisko";
      Columns.Add("id_proj", typeof(int)).Caption = "Id Projektu";
      Columns.Add("proj_cislo", typeof(string)).Caption = "Číslo Projektu";
      Columns.Add("kurz", typeof(decimal)).Caption = "Kurz";
      Columns.Add("nakl_tuz", typeof(decimal)).Caption = "Nakl Tuz";
      Columns.Add("blobid1", typeof(int)).Caption = "Blobid1";
      Columns.Add("blobid1n", typeof(string)).Caption = "Blobid1n";
      Columns.Add("datum", typeof(DateTime)).Caption = "Datum";
      Columns.Add("schv_dne", typeof(DateTime)).Caption = "Schváleno dne";
      Columns.Add("schv_osc", typeof(decimal)).Caption = "Schválil";
      Columns.Add("schv_osc_display", typeof(string)).Caption = "Schválil";
      Columns.Add("vypl_osc", typeof(decimal)).Caption = "Vyplatil";
      Columns.Add("vypl_osc_display", typeof(string)).Caption = "Vyplatil";
      Columns.Add("celk_naklady", typeof(decimal)).Caption = "Celkové náklady";
    }
    protected DataTable_vdj_polozky(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }
  [DataObject]
  public class vdj_polozky
  {
    /// <summary>
    /// Value of info_blob.pouziti that Delete uses to pick this table's attachments when removing
    /// them.
    /// </summary>
    public static short Info_Blob_Id_Pouziti = 61;
    /// <summary>
    /// Returns items of request id_poz, filtered by typ unless typ is "*", followed by
    /// pocetPrazdnychRadku blank rows. When id_poz is 0 or less, no query runs and only the blank
    /// rows are returned. typ must not be null, since Equals is called on it even when no query
    /// runs.
    /// </summary>
    public static DataTable_vdj_polozky Select(int id_poz, string typ, int pocetPrazdnychRadku)
    {
      DataTable_vdj_polozky dt = new DataTable_vdj_polozky();

      if (id_poz > 0)
      {
        ParametryPrikazu pp = new ParametryPrikazu { new VelmeZo("id_poz", id_poz) };
        // The subselects resolve display names for druh, pl and id_proj in the same query, so the
        // row loop needs no further lookups for them.
        string sql = "select radek,id_poz,typ,druh,"
          + "(SELECT nazev FROM slc_cis_cn where druh = vdj_polozky.druh) as druh_display,"
          + "pozn,castka,mena,pl,"
          + "(SELECT nazev FROM slc_cis_zpus_plat where pl = vdj_polozky.pl) as pl_display,"
          + "str,id_proj,"
          + "(SELECT cislo FROM cis_projekty where id = vdj_polozky.id_proj) as proj_cislo,"
          + "kurz,nakl_tuz,blobid1,blobid1n,datum,schv_dne,schv_osc,vypl_osc,cis_bk "
          + "from vdj_polozky where id_poz=@id_poz";
        if (!typ.Equals("*"))
        {
          pp.Add(new VelmeZo("typ", typ));
          sql += " and typ=@typ";
        }
        using (IDataReader reader = SqlPrikaz.ExecuteReader(sql, ref pp))
        {
          while (reader.Read())
          {
            DataRow dr = dt.NewRow();
            dr["radek"] = GetNullOrData.GetDbInt32(reader, "radek");
            dr["id_poz"] = GetNullOrData.GetDbInt32(reader, "id_poz");
            dr["typ"] = GetNullOrData.GetDbString(reader, "typ", true);
            dr["druh"] = GetNullOrData.GetDbString(reader, "druh", true);
            dr["druh_display"] = GetNullOrData.GetDbStringPreklad(reader, "druh_display", true);
            dr["pozn"] = GetNullOrData.GetDbString(reader, "pozn", true);
            dr["castka"] = GetNullOrData.GetDbDecimal(reader, "castka");
            string mena = GetNullOrData.GetString(reader, "mena", true);
            dr["mena"] = mena;
            dr["pl"] = GetNullOrData.GetDbString(reader, "pl", true);
            dr["pl_display"] = GetNullOrData.GetDbStringPreklad(reader, "pl_display", true);
            // When the payment-method lookup finds no name and the code is "M", a fixed resource
            // text is shown instead of an empty cell.
            if (DBNull.Value.Equals(dr["pl_display"]) && "M".Equals(dr["pl"]))
            {
              dr["pl_display"] = AlriDor.Obecne.ReadGlobalResource.ZmenaTextu("[%ve mzdě%]");
            }
            dr["str"] = GetNullOrData.GetDbString(reader, "str", true);
            dr["id_proj"] = GetNullOrData.GetDbInt32(reader, "id_proj");
            dr["proj_cislo"] = GetNullOrData.GetDbString(reader, "proj_cislo", true);
            dr["kurz"] = GetNullOrData.GetDbDecimal(reader, "kurz");
            dr["nakl_tuz"] = GetNullOrData.GetDbDecimal(reader, "nakl_tuz");
            dr["blobid1"] = GetNullOrData.GetDbInt32(reader, "blobid1");
            dr["blobid1n"] = GetNullOrData.GetDbString(reader, "blobid1n", true);

            dr["datum"] = GetNullOrData.GetDbDateTime(reader, "datum");
            dr["schv_dne"] = GetNullOrData.GetDbDateTime(reader, "schv_dne");
            dr["schv_osc"] = GetNullOrData.GetDbDecimal(reader, "schv_osc");
            // A null approver gives an empty display string rather than DBNull; otherwise the
            // decimal personal number is turned into title, surname and first name. The same
            // applies to vypl_osc just below.
            dr["schv_osc_display"] = DBNull.Value.Equals(dr["schv_osc"]) ? "" : AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno((decimal)dr["schv_osc"]);
            dr["vypl_osc"] = GetNullOrData.GetDbDecimal(reader, "vypl_osc");
            dr["vypl_osc_display"] = DBNull.Value.Equals(dr["vypl_osc"]) ? "" : AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno((decimal)dr["vypl_osc"]);

            dr["cis_bk"] = GetNullOrData.GetDbString(reader, "cis_bk", true);

            // For typ "d", every row receives the same total: the sum of nakl_tuz over this
            // request's rows with typ "v" and pl not "V". It is queried again for each row; the
            // second argument, 0, is passed to ExecuteScalar alongside the query.
            if (typ.Equals("d"))
            {
              pp = new ParametryPrikazu {
                new AlriDor.Data.VelmeZo("id_poz", id_poz), 
                new AlriDor.Data.VelmeZo("v", "v"), 
                new AlriDor.Data.VelmeZo("V", "V")
              };
              dr["celk_naklady"] = SqlPrikaz.ExecuteScalar<decimal>("SELECT sum(nakl_tuz) FROM vdj_polozky WHERE id_poz=@id_poz and typ=@v and pl<>@V", 0, ref pp);
            }

            dt.Rows.Add(dr);
          }
          reader.Close();
        }
      }
      // Blank rows carry radek 0, which Update reads as "not yet stored". A count of zero or less
      // adds none.
      while (pocetPrazdnychRadku > 0)
      {
        pocetPrazdnychRadku--;
        DataRow dr = dt.NewRow();
        dr["radek"] = 0;
        dr["id_poz"] = id_poz;
        dt.Rows.Add(dr);
      }

      return dt;
    }
    /// <summary>
    /// Stores one expense item and derives kurz, nakl_tuz, dphkod and dph. mena must not be null,
    /// because Equals is called on it.
    /// </summary>
    public static void Insert(int radek, int id_poz, string typ, string druh, string pozn, decimal? castka, string mena, string pl, string cis_bk, string str, int? id_proj, decimal? kurz, int? blobid1, string blobid1n, DateTime? datum)
    {
      int no = 1;
      decimal? nakl_tuz = null;
      decimal? cDPH = null;
      string dphkod;
      // Domestic currency: the rate is forced to 1 and the cost equals castka. The DPH code comes
      // from the expense kind druh and is used to compute the DPH amount from castka.
      if (mena.Equals(Globals.KodMeny))
      {
        kurz = no;
        nakl_tuz = castka;
        dphkod = Sluzebky.SlcCisCn.DPHKod(druh);
        cDPH = Ciselniky.CisDPH.DPH(dphkod, castka, false);
      }
      else
      {
        // Foreign currency without a rate leaves nakl_tuz null; with a rate, castka must have a
        // value. In SR mode the amount is divided by the rate, otherwise multiplied. For example,
        // castka 100 at kurz 25 gives 2500 normally and 4 in SR, before rounding to 2 places.
        // Foreign items store no DPH code and no DPH amount.
        if (kurz != null)
        {
          if (Zakaznik.IsSR())
          {
            nakl_tuz = ((decimal)castka) / ((decimal)kurz);
          }
          else
          {
            nakl_tuz = ((decimal)castka) * ((decimal)kurz);
          }
          nakl_tuz = Obecne.TMath.Round((decimal)nakl_tuz, 2);
        }
        dphkod = null;
      }

      string sql = "INSERT INTO vdj_polozky(radek, id_poz, typ, druh, pozn, castka, mena, pl, cis_bk, str, id_proj, kurz, nakl_tuz, blobid1, blobid1n, datum, dphkod, dph)"
        + "VALUES(@radek, @id_poz, @typ, @druh, @pozn, @castka, @mena, @pl, @cis_bk, @str, @id_proj, @kurz, @nakl_tuz, @blobid1, @blobid1n, @datum, @dphkod, @dph)";

      ParametryPrikazu pp = new ParametryPrikazu {
        new AlriDor.Data.VelmeZo("radek", DbType.Int32, radek), 
        new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz),   
        new AlriDor.Data.VelmeZo("typ", DbType.String, typ),   
        new AlriDor.Data.VelmeZo("druh", DbType.String, druh),   
        new AlriDor.Data.VelmeZo("pozn", DbType.String, pozn),   
        new AlriDor.Data.VelmeZo("castka", DbType.Decimal, castka),   
        new AlriDor.Data.VelmeZo("mena", DbType.String, mena),   
        new AlriDor.Data.VelmeZo("pl", DbType.String, pl),   
        new AlriDor.Data.VelmeZo("cis_bk", DbType.String, cis_bk),   
        new AlriDor.Data.VelmeZo("str", DbType.String, str),   
        new AlriDor.Data.VelmeZo("id_proj", DbType.Int32, id_proj), 
        new AlriDor.Data.VelmeZo("kurz", DbType.Decimal, kurz),   
        new AlriDor.Data.VelmeZo("nakl_tuz", DbType.Decimal, nakl_tuz),   
        new AlriDor.Data.VelmeZo("blobid1", DbType.Int32, blobid1), 
        new AlriDor.Data.VelmeZo("blobid1n", DbType.String, blobid1n), 
        new AlriDor.Data.VelmeZo("datum", DbType.DateTime, datum), 
        new AlriDor.Data.VelmeZo("dphkod", DbType.String, dphkod), 
        new AlriDor.Data.VelmeZo("dph", DbType.Decimal, cDPH)
                     
      };

      SqlPrikaz.ExecuteNonQuery(sql, ref pp, true);
    }
    /// <summary>
    /// Chooses the action from the old and new row numbers. A blank row left blank (0, 0) throws. A
    /// stored row whose new radek is 0 is deleted. A blank row given a number is inserted. Every
    /// other pair, including negative values, updates the row keyed by original_radek and
    /// original_id_poz. In that case typ, radek and id_poz are not written.
    /// </summary>
    public static void Update(int original_radek, int original_id_poz, int radek, int id_poz, string typ, string druh, string pozn, decimal? castka, string mena, string pl, string cis_bk, string str, int? id_proj, decimal? kurz, int? blobid1, string blobid1n, DateTime? datum)
    {
      int no = 1;
      if (original_radek == 0 && radek == 0)
      {
        throw (new Exception("Chybně předané argumenty"));
      }
      else if (original_radek > 0 && radek == 0)
      {
        Delete(original_radek, original_id_poz);
      }
      else if (original_radek == 0 && radek > 0)
      {
        Insert(radek, id_poz, typ, druh, pozn, castka, mena, pl, cis_bk, str, id_proj, kurz, blobid1, blobid1n, datum);
      }
      else
      {
        // Same derivation of kurz, nakl_tuz, dphkod and dph as in Insert, with the same null rules
        // for mena, castka and kurz.
        decimal? nakl_tuz = null;
        decimal? cDPH = null;
        string dphkod;
        if (mena.Equals(Globals.KodMeny))
        {
          kurz = no;
          nakl_tuz = castka;
          dphkod = Sluzebky.SlcCisCn.DPHKod(druh);
          cDPH = Ciselniky.CisDPH.DPH(dphkod, castka, false);
        }
        else
        {
          if (kurz != null)
          {
            if (Zakaznik.IsSR())
            {
              nakl_tuz = ((decimal)castka) / ((decimal)kurz);
            }
            else
            {
              nakl_tuz = ((decimal)castka) * ((decimal)kurz);
            }
            nakl_tuz = Obecne.TMath.Round((decimal)nakl_tuz, 2);
          }
          dphkod = null;
        }

        // datum is only set when a value is given, so a null keeps the stored date; the @datum
        // parameter is passed in both cases.
        string sql = "UPDATE vdj_polozky SET druh = @druh, pozn = @pozn, castka = @castka, mena = @mena, pl = @pl, cis_bk = @cis_bk, str = @str, id_proj = @id_proj, kurz = @kurz, nakl_tuz = @nakl_tuz, blobid1 = @blobid1, blobid1n = @blobid1n,"
                    + (datum.HasValue ? " datum = @datum," : "") + " dphkod = @dphkod, dph = @dph WHERE radek = @radek AND id_poz = @id_poz";

        ParametryPrikazu pp = new ParametryPrikazu
        {
          new AlriDor.Data.VelmeZo("radek", DbType.Int32, original_radek), 
          new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, original_id_poz),   
          new AlriDor.Data.VelmeZo("druh", DbType.String, druh),   
          new AlriDor.Data.VelmeZo("pozn", DbType.String, pozn),   
          new AlriDor.Data.VelmeZo("castka", DbType.Decimal, castka),   
          new AlriDor.Data.VelmeZo("mena", DbType.String, mena),   
          new AlriDor.Data.VelmeZo("pl", DbType.String, pl),   
          new AlriDor.Data.VelmeZo("cis_bk", DbType.String, cis_bk),   
          new AlriDor.Data.VelmeZo("str", DbType.String, str),   
          new AlriDor.Data.VelmeZo("id_proj", DbType.Int32, id_proj), 
          new AlriDor.Data.VelmeZo("kurz", DbType.Decimal, kurz),   
          new AlriDor.Data.VelmeZo("nakl_tuz", DbType.Decimal, nakl_tuz),   
          new AlriDor.Data.VelmeZo("blobid1", DbType.Int32, blobid1), 
          new AlriDor.Data.VelmeZo("blobid1n", DbType.String, blobid1n), 
          new AlriDor.Data.VelmeZo("datum", DbType.DateTime, datum), 
          new AlriDor.Data.VelmeZo("dphkod", DbType.String, dphkod), 
          new AlriDor.Data.VelmeZo("dph", DbType.Decimal, cDPH)
                       
        };
        SqlPrikaz.ExecuteNonQuery(sql, ref pp, true);
      }
    }
    /// <summary>
    /// The attachment delete must run first, because its subquery finds blobid1 through the
    /// vdj_polozky row that the second statement removes. Only info_blob rows whose pouziti matches
    /// Info_Blob_Id_Pouziti are removed.
    /// </summary>
    public static void Delete(int original_radek, int original_id_poz)
    {
      ParametryPrikazu pp = new ParametryPrikazu {
        new AlriDor.Data.VelmeZo("radek", DbType.Int32, original_radek), 
        new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, original_id_poz), 
        new AlriDor.Data.VelmeZo("pouziti", DbType.Int32, Info_Blob_Id_Pouziti)
      };
      SqlPrikaz.ExecuteNonQuery("DELETE FROM info_blob WHERE pouziti=@pouziti and id IN (select blobid1 from vdj_polozky where vdj_polozky.id_poz=@id_poz and vdj_polozky.radek=@radek and blobid1 is not null)", ref pp, true);
      pp = new AlriDor.Data.ParametryPrikazu { 
        new AlriDor.Data.VelmeZo("radek", DbType.Int32, original_radek), 
        new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, original_id_poz)
      };
      SqlPrikaz.ExecuteNonQuery("DELETE FROM vdj_polozky WHERE radek = @radek AND id_poz = @id_poz", ref pp, true);
    }
  }
  /// <summary>
  /// Meal records of a request, each naming either an employee by personal number or an external
  /// person by name.
  /// </summary>
  public class vdj_obedy
  {
    /// <summary>
    /// Builds an untyped table of a request's meal rows, each with the home cost centre and
    /// division of the employee, then appends blank rows. If id_poz is 0 or less, only the blank
    /// rows are returned.
    /// </summary>
    public static DataTable Select(int id_poz, int pocetPrazdnychRadku)
    {
      DataTable dt = new DataTable();
      dt.Columns.Add("id", typeof(int));
      dt.Columns.Add("id_poz", typeof(int));
      dt.Columns.Add("radek", typeof(int));
      dt.Columns.Add("datum", typeof(DateTime));
      dt.Columns.Add("os_cislo", typeof(decimal));
      dt.Columns.Add("ext_os", typeof(bool));
      dt.Columns.Add("jmeno", typeof(string));
      dt.Columns.Add("str", typeof(string));
      dt.Columns.Add("divize", typeof(int));
      if (id_poz > 0)
      {
        ParametryPrikazu pp = new ParametryPrikazu { new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz) };
        // The reader is read by ordinal: 5 is ext_jmeno, 6 the employee's kmen_str and 7 the
        // division of that cost centre. The column order in this select must therefore stay as it
        // is.
        using (IDataReader reader = SqlPrikaz.ExecuteReader("select o.id,o.id_poz,o.radek,o.datum,o.os_cislo,o.ext_jmeno," +
          "(select p.kmen_str from pracovnici p where p.os_cislo=o.os_cislo)," +
          "(select s.cis_divize from stred s,pracovnici p where p.os_cislo=o.os_cislo and p.kmen_str=s.str)" +
          "from vdj_obedy o where o.id_poz=@id_poz", ref pp))
        {
          while (reader.Read())
          {
            DataRow dr = dt.NewRow();
            dr["id"] = GetNullOrData.GetDbInt32(reader, 0);
            dr["id_poz"] = GetNullOrData.GetDbInt32(reader, 1);
            dr["radek"] = GetNullOrData.GetDbInt32(reader, 2);
            dr["datum"] = GetNullOrData.GetDbDateTime(reader, 3);
            dr["os_cislo"] = GetNullOrData.GetDbDecimal(reader, 4);
            // A row without a personal number is marked as an external person. For employees, the
            // stored ext_jmeno is replaced by the surname and first name of the employee.
            dr["ext_os"] = DBNull.Value.Equals(dr["os_cislo"]);
            dr["jmeno"] = GetNullOrData.GetDbString(reader, 5);
            if (!DBNull.Value.Equals(dr["os_cislo"]))
            {
              dr["jmeno"] = AlriDor.Funkce.Pracovnik.PrijmeniJmeno((decimal)dr["os_cislo"]);
            }
            dr["str"] = GetNullOrData.GetDbString(reader, 6);
            dr["divize"] = GetNullOrData.GetDbInt32(reader, 7);
            dt.Rows.Add(dr);
          }
          reader.Close();
        }
      }
      // Blank rows have id 0 and radek 0, which Update treats as new, and ext_os false so the grid
      // starts them as employee entries.
      while (pocetPrazdnychRadku > 0)
      {
        pocetPrazdnychRadku--;
        DataRow dr = dt.NewRow();
        dr["id"] = 0;
        dr["id_poz"] = id_poz;
        dr["radek"] = 0;
        dr["ext_os"] = false;
        dt.Rows.Add(dr);
      }
      return dt;
    }
    public static void Insert(int radek, int id_poz, DateTime datum, decimal? os_cislo, string jmeno)
    {
      ParametryPrikazu pp = new ParametryPrikazu {
        new AlriDor.Data.VelmeZo("radek", DbType.Int32, radek), 
        new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz), 
        new AlriDor.Data.VelmeZo("datum", DbType.DateTime, datum), 
        new AlriDor.Data.VelmeZo("os_cislo", DbType.Decimal, os_cislo), 
        new AlriDor.Data.VelmeZo("ext_jmeno", DbType.String, jmeno)
      };
      // The {0} slot in the SQL is left for InsertWithSerial, which is given the table vdj_obedy
      // and its key column id.
      SqlPrikaz.InsertWithSerial("insert into vdj_obedy (id,radek,id_poz,datum,os_cislo,ext_jmeno) values({0},@radek,@id_poz,@datum,@os_cislo,@ext_jmeno)", "vdj_obedy", "id", ref pp, true);
    }
    /// <summary>
    /// Rows are identified by original_id, not by radek. When ext_os is set, the personal number is
    /// dropped so only the name is stored.
    /// </summary>
    public static void Update(int original_id, int radek, int id_poz, DateTime datum, decimal? os_cislo, bool ext_os, string jmeno)
    {
      if (ext_os)
      {
        os_cislo = null;
      }
      // A stored row whose radek is cleared to 0 is deleted. A row with id 0 and a positive radek
      // is inserted. Any other combination updates by id, where id_poz is sent as a parameter but
      // not written.
      if (radek == 0 && original_id > 0)
      {
        Delete(original_id);
      }
      else if (original_id == 0 && radek > 0)
      {
        Insert(radek, id_poz, datum, os_cislo, jmeno);
      }
      else
      {
        ParametryPrikazu pp = new ParametryPrikazu {
          new AlriDor.Data.VelmeZo("id", DbType.Int32, original_id), 
          new AlriDor.Data.VelmeZo("radek", DbType.Int32, radek), 
          new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz), 
          new AlriDor.Data.VelmeZo("datum", DbType.DateTime, datum), 
          new AlriDor.Data.VelmeZo("os_cislo", DbType.Decimal, os_cislo), 
          new AlriDor.Data.VelmeZo("ext_jmeno", DbType.String, jmeno)
        };
        SqlPrikaz.ExecuteNonQuery("update vdj_obedy set radek=@radek,datum=@datum,os_cislo=@os_cislo,ext_jmeno=@ext_jmeno where id=@id", ref pp, true);
      }
    }
    /// <summary>
    /// Removes every meal row with this pair of request and row number, not only one.
    /// </summary>
    public static void Delete(int radek, int id_poz)
    {
      ParametryPrikazu pp = new ParametryPrikazu { 
        new AlriDor.Data.VelmeZo("radek", DbType.Int32, radek), 
        new AlriDor.Data.VelmeZo("id_poz", DbType.Int32, id_poz)
      };
      SqlPrikaz.ExecuteNonQuery("DELETE FROM vdj_obedy WHERE radek = @radek AND id_poz = @id_poz", ref pp, true);
    }
    /// <summary>
    /// Removes the single meal row with this key; Update calls this overload.
    /// </summary>
    public static void Delete(int id)
    {
      ParametryPrikazu pp = new ParametryPrikazu { 
        new AlriDor.Data.VelmeZo("id", DbType.Int32, id)
      };
      SqlPrikaz.ExecuteNonQuery("DELETE FROM vdj_obedy WHERE id = @id", ref pp, true);
    }
  }
}
