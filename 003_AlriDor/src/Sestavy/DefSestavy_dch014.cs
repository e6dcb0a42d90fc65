/*
 * Builds a report of time entries from v_dch_casy for employees whose employment overlaps the
 * requested period, with optional filtering by a comma-separated list of centres. Both Retrieve
 * overloads only pack their arguments into RetrieveArgs and hand them to the inherited Retrieve.
 * GetSloupce declares the output column names and types. DataBind runs one SQL union that returns
 * the entry itself plus any archived changes from dbarch, and copies each reader row into Table by
 * those column names. Agency names are looked up lazily and cached for the duration of one
 * DataBind call.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Sestavy
{
  public class DefSestavy_dch014 : SestavaParent
  {
    /// <summary>
    /// Spustí sestavu a vrátí naplněnou DataTable
    /// </summary>
    public DataTable Retrieve(DateTime obdobi, string str, string prizn)
    {
      // Sestava přes Retrieve(RetrieveArgs args) vrací DataTable. 
      // RetrieveArgs se předají naformátované stejně, jako se předávají sestavě běžícím 
      // přes sestavový stroj.
      var a = new RetrieveArgs();
      // Only DatumOd is set here; DatumDo keeps whatever RetrieveArgs gives it by default, and
      // DataBind still uses DatumDo for the table choice and the upper bounds.
      a.DatumOd = obdobi;
      a.OAS1 = str;
      a.OAS2 = prizn;
      // Vrátí DataTable naplněnou Parent Data přes overided funkci DataBind v této třídě.
      return Retrieve(a);
    }

    /// <summary>
    /// Vrací SestavaSloupce - definici sloupců, které bude sestava vracet v RetrieveRes
    /// </summary>
    [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
    public override SestavaSloupce GetSloupce()
    {
      SestavaSloupce sestava_sloupce = new SestavaSloupce();
      SestavaSloupec ss = new SestavaSloupec();

      // These names must match the keys DataBind writes into each DataRow, and the types match the
      // values stored there (os_cislo decimal, cislo_pom short, times as DateTime).
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "os_cislo", Typ = typeof(decimal) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "cislo_pom", Typ = typeof(short) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "prijmeni", Typ = typeof(string) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "jmeno", Typ = typeof(string) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "prac_str", Typ = typeof(string) });
      ss = new SestavaSloupec();
      ss.Nazev = "kmen_str";
      ss.Typ = typeof(string);
      sestava_sloupce.Add(ss);

      ss.Nazev = "druh_pom";
      ss.Typ = typeof(string);
      sestava_sloupce.Add(ss);

      ss.Nazev = "podnik";
      ss.Typ = typeof(string);
      sestava_sloupce.Add(ss);

      sestava_sloupce.Add(new SestavaSloupec { Nazev = "agentura", Typ = typeof(string) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "datum", Typ = typeof(DateTime) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "cas", Typ = typeof(DateTime) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "kod", Typ = typeof(string) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "typ_zmeny", Typ = typeof(string) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "new_hodnota", Typ = typeof(DateTime) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "cas_zmeny", Typ = typeof(DateTime) });
      sestava_sloupce.Add(new SestavaSloupec { Nazev = "uzivatel", Typ = typeof(string) });
      return sestava_sloupce;
    }



    /// <summary>
    /// Spustí sestavu a vrátí naplněnou DataTable
    /// </summary>
    public DataTable Retrieve(DateTime dat_od, DateTime dat_do, string str, string prizn)
    {
      // Sestava přes Retrieve(RetrieveArgs args) vrací DataTable. 
      // RetrieveArgs se předají naformátované stejně, jako se předávají sestavě běžícím 
      // přes sestavový stroj.
      var a = new RetrieveArgs
      {
        DatumOd = dat_od,
        DatumDo = dat_do,
        OAS1 = str,
        OAS2 = prizn
      };
      // Vrátí DataTable naplněnou Parent Data přes overided funkci DataBind v této třídě.
      return Retrieve(a);
    }

    /// <summary>
    /// Rozdělí seznam hodnot oddělených čárkou na parametry příkazu a vrátí jejich názvy pro in(...).
    /// </summary>
    private static string SeznamParametru(string seznam, ParametryPrikazu par)
    {
      var nazvy = new List<string>();
      // Example: "'A1', B2" yields parameters str0="A1" and str1="B2" and returns "@str0,@str1";
      // spaces are trimmed before the quotes, and an empty item such as the middle of "a,,b"
      // becomes an empty-string parameter. A null list would throw, so the caller checks first.
      foreach (string polozka in seznam.Split(','))
      {
        string nazev = "str" + nazvy.Count;
        par.Add(new VelmeZo(nazev, DbType.String, polozka.Trim().Trim('\'')));
        nazvy.Add("@" + nazev);
      }
      return string.Join(",", nazvy);
    }

    /// <summary>
    /// V odvozené třídě je potřeba přepsat tuto metodu v této metodě se mají nastavit 
    /// správným řazením a datovým typem sloupce DataTable Table.
    /// </summary>
    protected override DataTable DataBind(RetrieveArgs args)
    {
      // The company list is loaded once and searched per row by id, so a company that is not found
      // leaves podnik empty rather than failing.
      var _podniky = ViceIco.PlatnePodnikyInfo2();
      // od and do bound the employment dates, datum is derived from DatumDo via PrvniDen for the
      // archive table, and cas_od/cas_do are string forms because D.cas is compared as text.
      var _par = new ParametryPrikazu{
          new VelmeZoDatum("od", args.DatumOd),
          new VelmeZoDatum("do", args.DatumDo),
          new VelmeZoDatum("datum",args.DatumDo.PrvniDen()),
          new VelmeZo("cas_od", DbType.String, F_DateTime.DateTimeToString17(args.DatumOd)),
          new VelmeZo("cas_do", DbType.String, F_DateTime.DateTimeToString17(args.DatumDo))
      };
      // Must run after _par is built, because the centre parameters are appended to the same
      // collection that the query uses; it stays null when no filter is given and is only spliced
      // in under the same condition.
      string _strediska = string.IsNullOrEmpty(args.OAS1) ? null : SeznamParametru(args.OAS1, _par);

      string _tabulka = "prac_pom";
      // Periods ending before Globals.AktObdobi read the pom_zal table instead, which additionally
      // needs the B.datum=@datum restriction added below.
      if (args.DatumDo < Globals.AktObdobi)
      {
        _tabulka = "pom_zal";
      }
      // Cache of agency id to name, filled on first sight of each id while reading rows.
      var _agentury = new List<KeyValuePair<int, string>>();

      // Ordinals here drive the reader loop: 8 cas, 10 change date (null in this branch), 11
      // change time, 13 code abbreviation, 14 company id, 15 change label, 16 row type 1 for the
      // current value.
      string _sql = "select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, "
          + " D.cas, D.kod, null, D.cas_zmeny, D.uzivatel, K.zkratka, A.id_podniku, 'výchozí hodnota', 1 "
          + " from pracovnici A " + DbPlatforma.NoLockUse
          + " inner join " + _tabulka + " B " + DbPlatforma.NoLockUse + " on (B.os_cislo = A.os_cislo ) "
          + " inner join v_dch_casy D " + DbPlatforma.NoLockUse + " on (B.os_cislo = D.os_cislo and B.cislo_pom=D.cislo_pom ) "
          + " left outer join dch_kody K " + DbPlatforma.NoLockUse + " on D.kod=K.vyr_kod"
          + " where B.datum_nastupu<=@do "
          + " and (B.datum_ukonc>=@od or B.datum_ukonc is null) "
          + " and D.cas between @cas_od and @cas_do ";
      if (_tabulka == "pom_zal")
      {
        _sql += " and B.datum=@datum ";
      }
      if (!string.IsNullOrEmpty(args.OAS1))
      {
        // OAS2 equal to "prac_str" filters by the work centre; any other value, including null,
        // filters by the home centre.
        if (args.OAS2 == "prac_str")
        {
          _sql += " and B.prac_str in(" + _strediska + ")";
        }
        else
        {
          _sql += " and A.kmen_str in(" + _strediska + ")";
        };
      };
      // The second branch adds one row per archived change of dch_casy.cas, matched by the text
      // 'id=' plus D.id, with type 2; union also drops rows that are exact duplicates.
      _sql += "union "
        + " select A.os_cislo, B.cislo_pom, A.prijmeni, A.jmeno, A.kmen_str, B.prac_str, B.druh_pom, A.id_agentury, "
          + " D.cas, D.kod, Z.datum_zmeny, Z.cas_zmeny, Z.uzivatel, K.zkratka, A.id_podniku, 'aktualizace', 2 "
          + " from pracovnici A "
          + " inner join " + _tabulka + " B " + DbPlatforma.NoLockUse + " on (B.os_cislo = A.os_cislo ) "
          + " inner join v_dch_casy D " + DbPlatforma.NoLockUse + " on (B.os_cislo = D.os_cislo and B.cislo_pom=D.cislo_pom ) "
          + " inner join dbarch Z " + DbPlatforma.NoLockUse + " on Z.tabulka='dch_casy' and Z.sloupec='cas' and Z.podminka='id='+RTRIM(LTRIM(STR(D.id))) "
          + " left outer join dch_kody K " + DbPlatforma.NoLockUse + " on D.kod=K.vyr_kod"
          + " where B.datum_nastupu<=@do " 
          + " and (B.datum_ukonc>=@od or B.datum_ukonc is null) "
          + " and D.cas between @cas_od and @cas_do ";
      if (_tabulka == "pom_zal")
      {
        _sql += " and B.datum=@datum ";
      }
      if (!string.IsNullOrEmpty(args.OAS1))
      {
        if (args.OAS2 == "prac_str")
        {
          _sql += " and B.prac_str in(" + _strediska + ")";
        }
        else
        {
          _sql += " and B.kmen_str in(" + _strediska + ")";
        };
      };
      // Sorts by the third and eighth select positions, i.e. surname and then agency id.
      _sql += " order by 3,8";

      using (IDataReader dr = SqlPrikaz.ExecuteReader(_sql, _par))
      {
        while (dr.Read())
        {
          int typ = GetNullOrData.GetInt32(dr, 16, 0);
          decimal os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
          int id_podniku = GetNullOrData.GetInt32(dr, 14, 0);
          

          DataRow r = Table.Rows.Add();
          r["os_cislo"] = os_cislo;
          r["cislo_pom"] = GetNullOrData.GetInt16(dr, 1, 0);
          r["prijmeni"] = GetNullOrData.GetString(dr, 2, "").Trim();
          r["jmeno"] = GetNullOrData.GetString(dr, 3, "").Trim();
          r["kmen_str"] = GetNullOrData.GetString(dr, 4, "").Trim();
          r["prac_str"] = GetNullOrData.GetString(dr, 5, "").Trim();
          r["druh_pom"] = GetNullOrData.GetString(dr, 6, "").Trim();
          r["podnik"] = _podniky.FirstOrDefault(aa => aa.Id == id_podniku)?.Nazev ?? string.Empty;
          // The time is parsed from a 15-character string; when it is missing the default stays at
          // MinValue and both cas and datum remain DBNull.
          DateTime cas = GetNullOrData.GetDateTimeFromString15(dr, 8, new DateTime());
          if (cas> DateTime.MinValue)
          {
            r["cas"] = cas;
            r["datum"] = cas.Date;
          }
          // Type 1 rows read the change time at ordinal 11 as a 15-character string, while type 2
          // rows combine the archive date at 10 with the time string at 11; for example, a time of
          // "08:30:00" adds 8.5 hours to that date, and a string that TimeSpan.Parse rejects
          // throws.
          if (typ == 1)
          {
            // default
            DateTime dt1 = GetNullOrData.GetDateTimeFromString15(dr, 11, new DateTime());
            if (dt1 > DateTime.MinValue)
            {
              r["cas_zmeny"] = dt1;
            }
          }
          else
          {
            DateTime dt1 = GetNullOrData.GetDateTime(dr, 10, new DateTime());
            string dt2 = GetNullOrData.GetString(dr, 11, "").Trim();
            if (dt1 > DateTime.MinValue && !string.IsNullOrEmpty(dt2))
            {
              r["cas_zmeny"] = dt1.Add(TimeSpan.Parse(dt2));
            };
          };
          r["uzivatel"] = GetNullOrData.GetString(dr, 12, "").Trim();
          // The kod column receives the abbreviation from dch_kody, not D.kod, so it is empty when
          // the left join finds no code.
          r["kod"] = GetNullOrData.GetString(dr, 13, "").Trim();
          r["typ_zmeny"] = GetNullOrData.GetString(dr, 15, "").Trim();
          int? id_agentury = GetNullOrData.GetInt32(dr, 7);
          if (id_agentury != null)
          {
            string a = string.Empty;
            // Linear search over the cache; the name is stored even when the query returns
            // nothing, so each agency id is queried at most once per call.
            int b = _agentury.FindIndex(aa => aa.Key == (int)id_agentury);
            if (b > -1)
            {
              a = _agentury[b].Value;
            }
            else
            {
              var _par1 = new ParametryPrikazu{ new VelmeZo("id", DbType.Int32, id_agentury) };
              a = SqlPrikaz.ExecuteScalar<string>("select nazev from osoby O, osoby_typ T " +
                        " where O.id_osoby = T.id_osoby " +
                        " and T.typ = 'pa' and T.id_osoby = @id", ref _par1).SafeTrim();
              var _temp = new KeyValuePair<int, string>((int)id_agentury, a);
              _agentury.Add(_temp);
            };
            r["agentura"] = a;
          };
        };
      };
      // The row-level processing runs on the whole filled table, and its result replaces Table
      // before it is returned.
      Table = Table.RadkovePrava(false);
      return Table;
    }
  }
}
