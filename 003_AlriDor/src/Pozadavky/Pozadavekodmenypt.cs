/*
 * Defines the workflow request type "odmenypt" and five request types derived from
 * Pozadavekodmenysl. The static Insert writes the request header, a first body row and the first
 * workflow step in one transaction. PropertiesAkce puts two executable actions in front of the
 * base actions. The action zapsat copies the live workflow state into the template's own pt_s_
 * table and switches the template's records from unconfirmed to confirmed. The action
 * zapis_do_mezd passes the template's records on for its period. The five derived classes differ
 * only in the viewing right id they return, and the first also removes linked Hodnoceni records on
 * delete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.ZakSpec.OdmenyJalritor;

namespace AlriDor.Pozadavky
{

  /// <summary>
  /// A single-phase, expirable request whose reference date is the last day of the period stored in
  /// the request.
  /// </summary>
  public class Pozadavekodmenypt : PozadavekZpracovaniAbstract
  {
      #region ctor

      public Pozadavekodmenypt()
      {
          
      }

      public Pozadavekodmenypt(int id_poz)
          : base(id_poz)
      {
          
      }

      #endregion ctor

      /// <summary>
      /// Always turns on offering previous handlers when the request is returned, using the
      /// PopisStavu variant. A new settings object is built on every read.
      /// </summary>
      public override NabizetPredchoziResiteleKVraceniSettings NabizetPredchoziResiteleKVraceni
      {
          get
          {
              return new NabizetPredchoziResiteleKVraceniSettings(true, NabizetPredchoziResiteleKVraceniTypEnum.PopisStavu);
          }
      }

      #region worfklow

      /// <summary>
      /// The header insert, the body insert and the first workflow step share one transaction. Any
      /// exception rolls all of them back and is rethrown. Because id_poz is a ref parameter
      /// assigned right after the header insert, the caller can still see the new id after a
      /// rollback.
      /// </summary>
      [DataObjectMethod(DataObjectMethodType.Insert)]
      public static void Insert(ref int id_poz,
                                decimal adc_os_cislo,
                                short cislo_pom,
                                DateTime obdobi,
                                DateTime vyridit_do,
                                string sablona)
      {
          // Workfl_hl_insert fills both values through ref; wfl_stav then decides the first
          // workflow step at KrokProcesu.
          string wfl_stav = "";
          int? wfl_sys_stav = null;

          using (SqlPrikaz.CreateConnectionWithTrans())
          {
              try
              {
                  // The header is created with the fixed type "odmenypt" and the given template
                  // name, and the id it returns links the body row below.
                  id_poz = Pozadavekodmenypt.Workfl_hl_insert("odmenypt", adc_os_cislo, cislo_pom, sablona, ref wfl_stav, ref wfl_sys_stav, null);

                  // The {0} slot is left for InsertWithSerial, which receives the table and id
                  // column names. A new request always starts at version 1.
                  const string insertstring = "insert into workfl_body (id, id_poz, verze,  obdobi, vyridit_do, datum, zapsal) " +
                                              "values({0},@id_poz,1,@obdobi, @vyridit_do, @datum, @zapsal)";

                  ParametryPrikazu param = new ParametryPrikazu();
                  param.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
                  param.Add(new VelmeZo("obdobi", System.Data.DbType.Date, obdobi));
                  param.Add(new VelmeZo("vyridit_do", System.Data.DbType.Date, vyridit_do));
                  // datum is the day of writing, and zapsal is the personal number of the current
                  // user.
                  param.Add(new VelmeZo("datum", System.Data.DbType.Date, DateTime.Today.Date));
                  param.Add(new VelmeZo("zapsal", System.Data.DbType.Decimal, Globals.OsCisloAktUser));
                  AlriDor.Data.SqlPrikaz.InsertWithSerial(insertstring, "workfl_body", "id", true, param);
                  // The workflow step runs before Commit, so if it fails the header and body
                  // inserted above are undone too.
                  WorkflowProces.KrokProcesu(id_poz, wfl_stav);
                  SqlPrikaz.Commit();
              }
              catch 
              {
                  SqlPrikaz.Rollback();
                  throw;
              }
          }
      }

      public override int pocFazi()
      {
          return 1;
      }

      public override bool Expirovatelny
      {
          get { return true; }
      }

      public override ReferencniDatumProcesuSettingEnum ReferencniDatumSetting
      {
          get { return ReferencniDatumProcesuSettingEnum.ObdobiVPozadavkuPosledniDen; }
      }

      /// <summary>
      /// Builds a new list on each read, with the two exe actions first and the base class actions
      /// after them. The action names match the methods zapsat and zapis_do_mezd below.
      /// </summary>
      public override List<Str_workfl_akce> PropertiesAkce
      {
          get
          {
              List<Str_workfl_akce> tmp = new List<Str_workfl_akce>
              {
                  new Str_workfl_akce
                  {
                      Typ = Workfl_akce_typy.exe,
                      Akce = "zapsat"
                  },
                  new Str_workfl_akce
                  {
                      Typ = Workfl_akce_typy.exe,
                      Akce = "zapis_do_mezd"
                  }
              };
              tmp.AddRange(base.PropertiesAkce);
              return tmp;
          }
      }

      /// <summary>
      /// The zapsat action does nothing beyond zapis_stav.
      /// </summary>
      public void zapsat(object sender, Str_pozadavek poz)
      {
          zapis_stav(sender, poz);
      }

      /// <summary>
      /// Reads the current process row for the request, resolves its template, and writes the state
      /// into that template's pt_s_ table. If no state can be read, it throws.
      /// </summary>
      public void zapis_stav(object sender, Str_pozadavek poz)
      {
          // Archived rows and the 'diskuse' row are skipped. Only the first returned row is used.
          const string sql = "select stav, sys_stav, adresat, oznam, faze from workfl_proc where id_poz=@id_poz and (archiv is null or archiv<>'a') and stav<>'diskuse'";
          // This list, holding id_poz, is extended and reused by the update below, whose where
          // clause also needs @id_poz.
          ParametryPrikazu param = new ParametryPrikazu
          {
              new VelmeZo("id_poz", System.Data.DbType.Int32, poz.Hlavicka.id_poz)
          };

          //načteme aktuální stav
          string stav = string.Empty;
          string sys_stav = string.Empty;
          string adresat = string.Empty;
          string oznam = string.Empty;
          short faze = 0;
          // If no row is found, stav stays empty and the else branch below throws.
          using (System.Data.IDataReader re = SqlPrikaz.ExecuteReader(sql, param))
              if (re.Read())
              {
                  stav = GetNullOrData.GetString(re, 0);
                  sys_stav = GetNullOrData.GetString(re, 1);
                  adresat = GetNullOrData.GetString(re, 2);
                  oznam = GetNullOrData.GetString(re, 3);
                  faze = (short)GetNullOrData.GetInt16(re, 4);
              }
          if (!string.IsNullOrEmpty(stav))
          {
              // Turns the raw state code into its display text for the current phase, and this
              // text is stored with the state.
              string stav_text = WorkflowProces.GetStavText(poz.Hlavicka.id_poz, stav, faze);
              //načteme záznam
              DateTime? datum;
              string Cislo = string.Empty; decimal? OsCislo; short? CisloPom;
              short DruhPom = 0;
              // Gets the template number (Cislo, through ref), together with the date, personal
              // number, employment number and employment kind that identify the template record
              // for this request.
              SablonaPT.GetDatumSablonyProIdPoz(poz.Hlavicka.id_poz, ref Cislo, out datum, out OsCislo, out CisloPom, out DruhPom);
              if (string.IsNullOrEmpty(Cislo)) return; //tohle by se nemělo stát
              #region Update v tabulce pt_s_***

              try
              {
                  //úprava workflow procesu
                  string DbName = new SablonaPTCollection().GetDbNameId(Cislo);
                  // Each template has its own pt_s_ table, named from the DbName looked up by
                  // template number. The row is matched on request id, personal number, employment
                  // number and date.
                  string sqlstring = "update pt_s_" + DbName + " set adresat=@adresat, oznam=@oznam, stav=@stav, sys_stav=@sys_stav, faze=@faze, stav_text=@stav_text where id_poz=@id_poz and os_cislo=@os_cislo and cislo_pom=@cislo_pom and datum=@datum";
                  param.Add(new VelmeZo("adresat", System.Data.DbType.String, adresat));
                  param.Add(new VelmeZo("oznam", System.Data.DbType.String, oznam));
                  param.Add(new VelmeZo("stav", System.Data.DbType.String, stav));
                  param.Add(new VelmeZo("faze", System.Data.DbType.Int16, faze));
                  param.Add(new VelmeZo("sys_stav", System.Data.DbType.String, sys_stav));
                  param.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, OsCislo));
                  param.Add(new VelmeZo("cislo_pom", System.Data.DbType.Int16, CisloPom));
                  param.Add(new VelmeZo("datum", System.Data.DbType.Date, datum));
                  param.Add(new VelmeZo("stav_text", System.Data.DbType.String, stav_text));
                  SqlPrikaz.ExecuteNonQuery(sqlstring, true, param);

                  // Only after the state is copied are the template's unconfirmed records switched
                  // to confirmed, first through the template object and then in pt_s_porizovani
                  // for the same DbName.
                  SablonaPT ShPT = SablonaPT.Create(poz.Hlavicka.id_poz);
                  ShPT.NepotvrzenoToPotvrzeno(poz.Hlavicka.id_poz);

                  pt_s_porizovani.NepotvrzeneToPotvrzene(poz.Hlavicka.id_poz, DbName);
              }
              catch (Exception ex)
              {
                  // A failure in the update or in either confirmation step is wrapped in a generic
                  // Exception, with the original kept as the inner exception.
                  throw new Exception("Při zápisu stavu do tabulky sablony došlo k chybě", ex);
              }

              #endregion update
          }
          else
          {
              throw new Exception(string.Format("Nelze načíst aktuální stav pro id požadavku: {0}" , poz.Hlavicka.id_poz));
          }
      }

      /// <summary>
      /// Loads the template for the request and passes its records on for the template's own
      /// period. A null Obdobi makes .Value throw, and that error is wrapped like any other
      /// failure.
      /// </summary>
      public void zapis_do_mezd(object sender, Str_pozadavek poz)
      {
          try
          {
              SablonaPT ShPT  = SablonaPT.Create(poz.Hlavicka.id_poz);
              ShPT.PotvrzenaDoMezd(poz.Hlavicka.id_poz, ShPT.Obdobi.Value);
          }
          catch (Exception ex)
          {
              throw new Exception("Při zápisu odměn do mezd došlo k chybě", ex);
          }
      }

      /// <summary>
      /// Reads the agenda field of this request's header from the database on every access.
      /// </summary>
      [Obecne.WFProperty]
      public string Sablona
      {
          get
          {
              return new workfl_hl().NaplnStrukturu(IdPoz).agenda;
          }
      }

      /// <summary>
      /// Clears any existing rows and leaves one row saying that Form1 supports the modes ReadOnly,
      /// Insert and Edit. The same table instance is returned.
      /// </summary>
      protected override System.Data.DataTable PropertiesUNFillImplicit(System.Data.DataTable table)
      {
          table.Rows.Clear();

          var row1 = table.Rows.Add();
          row1["polozka"] = "Form1";
          row1["vlastnost"] = "Mode";
          row1["hodnoty"] = "ReadOnly/Insert/Edit";
          return table;
      }

      #endregion worfklow
  }

  /// <summary>
  /// Returns viewing right 408 only when the user holds PravaNaCitlivePozadavky, otherwise null. It
  /// also extends Delete.
  /// </summary>
  public class Pozadavekodmenysl1 : Pozadavekodmenysl
  {
      #region ctor

      public Pozadavekodmenysl1()
      {

      }

      public Pozadavekodmenysl1(int id_poz)
          : base(id_poz)
      {

      }

      #endregion ctor

      public override int? IdPravaProhlizeni
      {
          get
          {
              if (Prava.PravaAkce.PravaNaCitlivePozadavky)
                  return 408;
              else
                  return null;
          }
      }


      /// <summary>
      /// The base delete runs first, and only then are the request's linked records removed through
      /// Hodnoceni. If the base delete throws, the links are left in place.
      /// </summary>
      public override void Delete(long poz_id)
      {
          base.Delete(poz_id);
          Hodnoceni.Hodnoceni.DeleteIdWorkflowInHZ_H2WF(poz_id);
      }
  }

  /// <summary>
  /// Same as the sibling classes, except that the viewing right is 410.
  /// </summary>
  public class Pozadavekodmenysl2 : Pozadavekodmenysl
  {
      #region ctor

      public Pozadavekodmenysl2()
      {

      }

      public Pozadavekodmenysl2(int id_poz)
          : base(id_poz)
      {

      }

      #endregion ctor

      public override int? IdPravaProhlizeni
      {
          get
          {
              if (Prava.PravaAkce.PravaNaCitlivePozadavky)
                  return 410;
              else
                  return null;
          }
      }
  }

  /// <summary>
  /// Same as the sibling classes, except that the viewing right is 412.
  /// </summary>
  public class Pozadavekodmenysl3 : Pozadavekodmenysl
  {
      #region ctor

      public Pozadavekodmenysl3()
      {

      }

      public Pozadavekodmenysl3(int id_poz)
          : base(id_poz)
      {

      }
      #endregion ctor

      public override int? IdPravaProhlizeni
      {
          get
          {
              if (Prava.PravaAkce.PravaNaCitlivePozadavky)
                  return 412;
              else
                  return null;
          }
      }
  }

  /// <summary>
  /// Same as the sibling classes, except that the viewing right is 414.
  /// </summary>
  public class Pozadavekodmenysl4 : Pozadavekodmenysl
  {
      #region ctor

      public Pozadavekodmenysl4()
      {

      }


      public Pozadavekodmenysl4(int id_poz)
          : base(id_poz)
      {

      }

      #endregion ctor

      public override int? IdPravaProhlizeni
      {
          get
          {
              if (Prava.PravaAkce.PravaNaCitlivePozadavky)
                  return 414;
              else
                  return null;
          }
      }
  }

  /// <summary>
  /// Same as the sibling classes, except that the viewing right is 416.
  /// </summary>
  public class Pozadavekodmenysl5 : Pozadavekodmenysl
  {
      #region ctor

      public Pozadavekodmenysl5()
      {

      }

      public Pozadavekodmenysl5(int id_poz)
          : base(id_poz)
      {

      }

      #endregion ctor

      public override int? IdPravaProhlizeni
      {
          get
          {
              if (Prava.PravaAkce.PravaNaCitlivePozadavky)
                  return 416;
              else
                  return null;
          }
      }
  }

}
