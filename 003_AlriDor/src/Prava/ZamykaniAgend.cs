using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Prava
{
  using AlriDor.Data;
  using AlriDor.Funkce;
  using System.Data;

  /// <summary>
  /// Decides whether a payroll or HR module is locked for a user, role or company, and lists the
  /// lockable modules with the key each one uses in the zamky table.
  /// </summary>
  public class ZamykaniAgend
  {

    public class StrAgenda
    {
      public Agenda AgendaId { get; set; }
      public string Popis
      {
        get
        {
          return AgendaEnumToText(this.AgendaId);
        }
      }
      public string DbString { get; set; }
      public string Zakaznik { get; set; }
      public AgendaTyp Typ { get; set; }

    }


    /// <summary>
    /// Turns an enum name into display text by replacing underscore runs longest first, so "____"
    /// becomes "/", "___" becomes ".", "__" becomes "&gt;&gt;" and "_" becomes a space.
    /// Evidence__Pracovní_poměry therefore reads "Evidence&gt;&gt;Pracovní poměry". The order
    /// matters, because replacing "_" first would break up the longer runs.
    /// </summary>
    protected static string AgendaEnumToText(Agenda a)
    {
      return a.ToString().Replace("____", "/").Replace("___", ".").Replace("__", ">>").Replace("_", " ");
    }

    /// <summary>
    /// Returns null when the module is not in Agendy. When a module appears more than once, as
    /// Přenos_dat_z_výroby does for two customers, the first entry's key is used.
    /// </summary>
    protected static string AgendaEnumToDbStr(Agenda a)
    {
      return Agendy.Where(aa => aa.AgendaId == a).Select(aa => aa.DbString).FirstOrDefault();
    }


    /// <summary>
    /// Builds a new list on every access, so callers cannot change the shared table, but each
    /// lookup allocates it again. The "general" entry is the key that the global lock methods rely
    /// on.
    /// </summary>
    public static List<StrAgenda> Agendy
    {
      get
      {
        return new List<StrAgenda>()
            {
                 new StrAgenda{AgendaId=Agenda.Evidence__Evidence_zaměstnanců ,DbString="w_evidence_zamestnancu",Zakaznik="VSICHNI",Typ=AgendaTyp.EV},
                 new StrAgenda{AgendaId=Agenda.Evidence__Pracovní_poměry,DbString="w_pracovni_pomery",Zakaznik="VSICHNI",Typ=AgendaTyp.EV},
                 new StrAgenda{AgendaId=Agenda.Evidence__Služební_cesty__Cestovní_příkazy,DbString="w_sluz_cesty",Zakaznik="VSICHNI",Typ=AgendaTyp.EV},
                 new StrAgenda{AgendaId=Agenda.Evidence__Zákaznické_speciality__Prémie,DbString="w_premie_podle_vysledku_a_hodnoceni",Zakaznik="RALVAREX",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Doplatky,DbString="w_doplatky_stravne",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Hromadný_příkaz,DbString="w_hromadne_prikazy",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Mzdové_číselníky__Mzdové_položky,DbString="w_ciselnik_mzdovepolozky",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Nepřítomnosti,DbString="w_evidence_absence",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Odměny_a_prémie,DbString="w_odmeny_premie",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Platby,DbString="w_platby",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Pořizování_dat,DbString="w_porizovak_hlavni",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Příplatky,DbString="w_evidence_priplatky",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Stravné,DbString="w_evidence_stravne",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Vyúčtování_zaměstnanců,DbString="w_vypoctak_1",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Zpracování_brutto,DbString="w_pichacky",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Mzdy__Změny_os_hodnocení ,DbString="w_os_hodn_zmeny",Zakaznik="RALVAREX",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Portál__Požadavky_na_odměny ,DbString="ZadostOOdmeny",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.pracovní_poměry_mvčr,DbString="w_pracovni_pomery_valnetec",Zakaznik="VALNETEC",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Přenos_dat_z_výroby,DbString="w_vyroba_bd",Zakaznik="RD RENRETEC",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.Přenos_dat_z_výroby,DbString="w_vyroba_bd",Zakaznik="VALMORA",Typ=AgendaTyp.MZ},
                 new StrAgenda{AgendaId=Agenda.služební_poměry,DbString="w_sluzebni_pomery",Zakaznik="VALNETEC",Typ=AgendaTyp.EV},
                 new StrAgenda{AgendaId=Agenda.dohody_valnetec,DbString="w_dohody_valnetec",Zakaznik="VALNETEC",Typ=AgendaTyp.EV},
                 new StrAgenda{AgendaId=Agenda.Evidence_Služební_cesty__Cestovní_příkazy__Vyúčtování,DbString="w_slc_vyuctovani",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                  new StrAgenda{AgendaId=Agenda.Evidence__Služební_cesty__Cestovní_příkazy__Vyúčt____do_akt____obd___,DbString="w_slc_vyuctovani(akt_obdobi)",Zakaznik="VSICHNI",Typ=AgendaTyp.MZ},
                  new StrAgenda{AgendaId=Agenda.Mzdy__Pořizování_směn__Pořizování_směn,DbString="w_smenovnice_hlavni",Zakaznik="DALVEREX_GROUP",Typ=AgendaTyp.MZ},
                new StrAgenda{AgendaId=Agenda.Portál__Ujeté_km ,DbString="UjeteKm",Zakaznik="VSICHNI",Typ=AgendaTyp.EV},
                new StrAgenda{AgendaId=Agenda.ExtracastkyVZA ,DbString="w_pz_extra_castky",Zakaznik="VALNETEC",Typ=AgendaTyp.MZ},
                new StrAgenda{AgendaId=Agenda.Generální_zámek____automatické_zamknutí_agend_během_procesu_měsíční_závěrky____,DbString="general",Zakaznik="VSICHNI",Typ=AgendaTyp.GE},
            };
      }
    }

    /// <summary>
    /// Vrátí nastavení typu zámků z nastavení
    /// </summary>
    /// <returns>Typ zámků podle nastavení z parametru</returns>
    public static ZamykaniTyp GetTypZamykani()
    {

      // The setting is trimmed and lowercased, so " R2 " counts as "r2". Any other value,
      // including an empty one, means locking is off.
      string val = AlriDor.Funkce.Parametr_cti.Get("zamykani_agend").Trim().ToLower();
      if (val == "a")
      {
        return ZamykaniTyp.Uživatel;
      }
      if (val == "r")
      {
        return ZamykaniTyp.Role;
      }
      if (val == "r2")
      {
        return ZamykaniTyp.RoleStaciJednaZamcena;
      }
      if (val == "r3")
      {
        return ZamykaniTyp.Zjednodusene;
      }
      return ZamykaniTyp.Nenastaveno;
    }


    /// <summary>
    /// Metoda určená k ověření, zda je aktuální agenda zamknuta či nikoliv
    /// </summary>
    /// <param name="aen_agenda">agenda pro kterou kontrolujeme zamknutí</param>
    /// <returns>zda je agenda zamknuta</returns>
    public static bool Zamceno(Agenda aen_agenda)
    {
      string s = "";
      // Id 0 means the current user's company, an empty user means the logged-in user, and null
      // role ids means the roles are loaded from the database.
      return Zamceno(aen_agenda, 0, "", null, ref s);
    }
    /// <summary>
    /// Metoda určená k ověření, zda je aktuální agenda zamknuta či nikoliv. Zámek pouze pro aktuálního uživatele
    /// </summary>
    /// <param name="aen_agenda">agenda pro kterou kontrolujeme zamknutí</param>
    /// <param name="as_zamkl">kdo provedl zámek</param>
    /// <returns>zda je agenda zamknuta</returns>
    public static bool Zamceno(Agenda aen_agenda, ref string as_zamkl)
    {
      return Zamceno(aen_agenda, 0, "", null, ref as_zamkl);
    }

    /// <summary>
    /// Metoda určená k ověření, zda je aktuální agenda zamknuta či nikoliv.
    /// </summary>
    /// <param name="aen_agenda">agenda pro kterou kontrolujeme zamknutí</param>
    /// <param name="as_uziv">uživatel, kterého testujeme na zamek</param>
    /// <param name="as_zamkl">kdo provedl zámek</param>
    /// <returns>zda je agenda zamknuta</returns>
    public static bool Zamceno(Agenda aen_agenda, string as_uziv, ref string as_zamkl)
    {
      return Zamceno(aen_agenda, 0, as_uziv, null, ref as_zamkl);
    }




    /// <summary>
    ///   Metoda určená k ověření, zda je aktuální agenda zamknuta či nikoliv
    /// </summary>
    /// <param name="aen_agenda">agenda pro kterou kontrolujeme zamknutí</param>
    /// <param name="al_id_podniku"> ID podniku, pokud je 0 pak bere ID aktuálního podniku</param>
    /// <param name="as_uziv"> user, pro kterého se kontroluje zámek</param>
    /// <param name="as_roleIds">role pouzivatele ID oddelene "," - pokud je NULL tak si je najde sám </param>
    /// <param name="as_zamkl">kdo provedl zámek</param>
    /// <returns>zda je agenda zamknuta - true == zamknuta </returns>
    public static bool Zamceno(Agenda aen_agenda, int al_id_podniku, string as_uziv, string as_roleIds, ref string as_zamkl)
    {
      // Read before the global lock check, yet it only matters once that check has passed.
      ZamykaniTyp zt = GetTypZamykani();

      //Nejprve u všech kontorluji tzv. generální zámek
      if (GeneralZamekIsLocked())
      {
        as_zamkl = "Generální zámek";
        return true;
      }


      if (zt == ZamykaniTyp.Nenastaveno)
      {
        return false;
      }
      // The agenda key can be null for a module missing from Agendy, in which case the queries
      // find no matching rows.
      string s_agenda = AgendaEnumToDbStr(aen_agenda);

      if (as_uziv == null || as_uziv.Length == 0)
      {
        as_uziv = Globals.User;
      }

      string s_uziv = as_uziv.ToUpper();

      int id_podniku;

      // Only positive ids are used as given. Zero or a negative id falls back to the company of
      // the current user.
      if (al_id_podniku > 0)
      {
        id_podniku = al_id_podniku;
      }
      else
      {
        id_podniku = Pracovnik.IdPodniku(Globals.OsCisloAktUser);
      }

      string sqlStatement;
      string zamkl = "";

      if (zt == ZamykaniTyp.Uživatel)
      {
        ParametryPrikazu parametryUziv = new ParametryPrikazu
                {
                    new VelmeZo("agenda", DbType.String, s_agenda),
                    new VelmeZo("uziv", DbType.String, as_uziv),
                    new VelmeZo("uziv_upper", DbType.String, s_uziv),
                    new VelmeZo("id_podniku", DbType.Int32, id_podniku)
                };

        // Both the original and the upper-case spelling of the user are matched, so a lock stored
        // in either form is found.
        zamkl = SqlPrikaz.ExecuteScalar<string>("SELECT min(zamkl) FROM zamky " +
        "WHERE agenda = @agenda " +
        " AND (uziv = @uziv OR uziv = @uziv_upper) " +
        " AND id_podniku = @id_podniku" +
        " GROUP BY zamkl", "", ref parametryUziv);

        // ExecuteScalar can return null when no row matches, and that case counts as unlocked.
        zamkl = (zamkl ?? "").Trim();

        if (zamkl.Length > 0)
        {
          as_zamkl = zamkl;
          return true;
        }
        else
        {
          as_zamkl = "";
          return false;
        }


      }
      else if (zt == ZamykaniTyp.Role)
      {
        // Role mode treats the module as locked only when every role of the user holds a lock. The
        // loop ends at the first role without one.
        int[] a_role_id = _roleUzivatele(as_uziv, as_roleIds);

        for (int i = 0; i < a_role_id.Length; i++)
        {
          int pocet = 0;
          zamkl = "";

          sqlStatement = "SELECT count(*), zamkl " +
          " FROM zamky " +
          " WHERE agenda = @agenda " +
          " AND uziv = @role_id " +
          " AND id_podniku =@id_podniku " +
          " GROUP BY zamkl";

          ParametryPrikazu parametry = new ParametryPrikazu
                  {
                      new VelmeZo("agenda", DbType.String, s_agenda),
                      new VelmeZo("role_id" ,DbType.String, a_role_id[i].ToString()),
                      new VelmeZo("id_podniku", DbType.Int32, id_podniku)
                  };


          using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlStatement, parametry))
          {
            if (reader.Read())
            {
              pocet = GetNullOrData.GetInt32(reader, 0, 0);
              zamkl = GetNullOrData.GetString(reader, 1, "").Trim();

            }
          }

          if (pocet == 0)
          {
            as_zamkl = "";
            return false; // JESTLIZE ALESPON U JEDNE ROLE NENI ZAMCENI => NENI ZAMKNUTO
          }
          else
          {
            as_zamkl = zamkl;
            // JE ZAMCENO !!! neukladam
          }

        }

        // A user with no roles never enters the loop, so as_zamkl keeps the value it came in with.
        // The result is then decided by that incoming value, or by the final return false.
        if (as_zamkl != "")
        {
          return true; // JESTLIZE U VSECH ROLI JSOU ZAMCENI => JSOU ZAMKNUTY
        }

      }
      else if (zt == ZamykaniTyp.RoleStaciJednaZamcena)
      {
        // In this mode a single locked role is enough. The role ids are quoted because uziv is
        // compared as a string.
        int[] a_role_id = _roleUzivatele(as_uziv, as_roleIds);

        string s_role_id = "";
        for (int i = 0; i < a_role_id.Length; i++)
        {
          if (i > 0)
          {
            s_role_id += ",";
          }
          s_role_id += "'" + a_role_id[i].ToString() + "'";
        }

        // With no roles the IN list would be empty, so the method returns unlocked before building
        // the query.
        if (string.IsNullOrEmpty(s_role_id))
        {
          as_zamkl = "";
          return false;
        }

        zamkl = SqlPrikaz.ExecuteScalarString("SELECT min(zamkl) FROM zamky " +
        "WHERE agenda = '" + s_agenda + "' " +
        " AND uziv IN (" + s_role_id + ") " +
        " AND id_podniku=" + id_podniku.ToString() +
        " GROUP BY zamkl");

        // Assumes ExecuteScalarString gives an empty string rather than null when no row matches.
        zamkl = zamkl.Trim();

        if (zamkl.Length > 0)
        {
          as_zamkl = zamkl;
          return true;
        }
        else
        {
          as_zamkl = "";
          return false;
        }



      }
      else if (zt == ZamykaniTyp.Zjednodusene)
      {
        // In simplified mode the user and role are ignored, so any lock on the module for this
        // company applies to everyone.
        zamkl = SqlPrikaz.ExecuteScalarString("SELECT zamkl " +
        " FROM zamky " +
        " WHERE agenda = '" + s_agenda + "' " +
        " AND id_podniku=" + id_podniku.ToString());

        zamkl = zamkl.Trim();

        if (zamkl.Length > 0)
        {
          as_zamkl = zamkl;
          return true;
        }
        else
        {
          as_zamkl = "";
          return false;
        }

      }



      return false;
    }


    /// <summary>
    /// Given ids are parsed from a comma-separated list such as "3,7". An empty string means no
    /// roles, and a non-numeric item throws FormatException. Null means the roles are loaded for
    /// the user.
    /// </summary>
    private static int[] _roleUzivatele(string as_uziv, string role_ids)
    {
      int[] a_role_id = null;

      if (role_ids != null)
      {

        if (role_ids == "")
        {
          return new int[0];
        }
        else
        {
          a_role_id = role_ids.Split(',').Select(s => int.Parse(s)).ToArray();
        }

      }
      else
      {
        a_role_id = Prava.PravaAkce.GetUserRoleIDs(as_uziv);
      }

      return a_role_id;

    }


    #region Generální zámek

    /// <summary>
    /// Tzv. Generální zámek slouží k zastavení všech změn dat v KSW. Nejčastěji se používá během měsíční závěrky. Zámek lze pouze zapnout a vypnou pomocí této stored PROCEDURE. Aplikační logika totéž nedělá. Zámek zapne poště procesem ksw_month_close stored PROCEDURE jako její 1. krok a po jejím doběhu ukončí zámek stejną PROCEDURE.
    /// </summary>
    [Obecne.PBProxyMethod]
    public static void GeneralZamekLock(string dbUser)
    {
      // Company id 0 and user "SYSTEM" make up the key of the single global lock row, and the db
      // user is stored as the one who locked it.
      ZamekLock("general", "SYSTEM", 0, dbUser);
    }

    /// <summary>
    /// Tzv. Generální zámek slouží k zastavení všech změn dat v KSW. Nejčastěji se používá během měsíční závěrky. Zámek lze pouze zapnout a vypnou pomocí této stored PROCEDURE. Aplikační logika totéž nedělá. Zámek zapne stored PROCEDURE ksw_month_close jako její 1. krok a po jejím doběhu ukončí zámek stejná PROCEDURE.
    /// </summary>
    [Obecne.PBProxyMethod]
    public static void GeneralZamekUnLock()
    {
      // Removes every "general" row whatever its user or company.
      SqlPrikaz.ExecuteNonQuery("DELETE FROM zamky where agenda='general'", true);
    }

    /// <summary>
    /// Vrátí True pokud je nastaven 'generální' zámek (agenda='general'), Jednoduchá implementace.
    /// </summary>
    [Obecne.PBProxyMethod]
    public static bool GeneralZamekIsLocked()
    {
      int pocet = SqlPrikaz.ExecuteScalar<int>("SELECT count(*) " +
        " FROM zamky " +
        " WHERE agenda ='general'",0);

      return pocet > 0;
    }

    /// <summary>
    /// On multi-company installations, the message adds that a month-end closing started in another
    /// company also blocks this one.
    /// </summary>
    public static string GeneralZamekLockedMessage
    {
      get
      {
        string vicIco = string.Empty;
        if (Globals.IsViceIco)
        {
          vicIco = "[%Pokud jste nespustili uzávěrku a přesto je zapnut 'generální zámek' příčinou může být skutečnost, že uživatel v jiném podniku spustil uzávěrku měsíce a ta právě probíhá%].";
        }

        return Funkce.WebControlHelperProxy.ZmenaTextu("[%Změny dat jsou blokovány 'generálním zámkem'%] ([%automatické zamknutí během měsíční uzávěrky%]). [%Po skončení uzávěrky dojde k automatickému odemknutí%]. " + vicIco);
      }
    }

    [Obecne.PBProxyMethod]
    public static void ZamekLock(string agenda, string uzivatel, int id_podniku, string dbUser)
    {
      // Checks first and inserts only when no row exists, so locking twice leaves one row. The
      // check and the insert are separate statements.
      string sqlStatement = "SELECT count(*) " +
        " FROM zamky " +
        " WHERE agenda =@agenda " +
        " AND uziv =@uzivatel " +
        " AND id_podniku =@id_podniku";


      var param = new ParametryPrikazu {
         new VelmeZo("agenda", DbType.String, agenda),
         new VelmeZo("uzivatel", DbType.String, uzivatel),
         new VelmeZo("id_podniku", DbType.Int32, id_podniku),
         new VelmeZo("dbUser", DbType.String, dbUser)};

      int pocet = SqlPrikaz.ExecuteScalar<int>(sqlStatement, 0, ref param);

      if (pocet == 0)
      {
        sqlStatement = "INSERT INTO zamky" +
          "(agenda, " +
          "uziv, " +
          "zamkl, " +
          "id_podniku) " +
          "VALUES(@agenda, " +
          "@uzivatel, " +
          "@dbUser, " +
          "@id_podniku)";

        SqlPrikaz.ExecuteNonQuery(sqlStatement, true, param);
      }
    }


    /// <summary>
    ///   Pouziti - zamky v akt. souboru nechceme - pouze generalni
    ///   kvuli smazani dat, jelikoz smazani dat jde pres ZZJ
    ///   a tak by v akt. souboru zustaly zamky a nebylo mozne zrusit/smazat pracovni pomery
    ///   a jinych zaznamy pro prirazene osobni cislo
    /// </summary>
    [Obecne.PBProxyMethod]
    public static void SmazatZamkyMimoGeneral(int id_min_podnik, int id_max_podnik)
    {
      ParametryPrikazu parametry = new ParametryPrikazu
                          {
                              new VelmeZo("id_min_podnik" ,DbType.Int32,id_min_podnik),
                              new VelmeZo("id_max_podnik" ,DbType.Int32,id_max_podnik)
                          };

      // Removes every lock except the global one for companies in the inclusive id range.
      string sqlStatement = "DELETE FROM zamky where id_podniku between @id_min_podnik and @id_max_podnik and agenda<>'general' ";

      SqlPrikaz.ExecuteNonQuery(sqlStatement, true, parametry);
    }

    #endregion

    [Obecne.PBProxyMethod]
    public static void AgendyProPB([Obecne.PBProxyType(typeof(DataTable))]ref string anv_data)
    {
      // Builds the module list for the older client with the columns nazev, popis, zakaznik and
      // typ. The list is serialized into the ref string.
      DataTable tabulka = new DataTable();
      tabulka.Columns.Add("nazev", typeof(string));
      tabulka.Columns.Add("popis", typeof(string));
      tabulka.Columns.Add("zakaznik", typeof(string));
      tabulka.Columns.Add("typ", typeof(string));

      foreach (StrAgenda st in Agendy)
      {
        DataRow nr = tabulka.Rows.Add();
        nr["nazev"] = st.DbString;
        nr["popis"] = st.Popis;
        nr["zakaznik"] = st.Zakaznik;
        nr["typ"] = st.Typ.ToString();
      }
      anv_data = F_DataWindow.SerializeTableToDwDataStyleWithStructure(tabulka);

    }

    [Obecne.PBProxyMethod]
    public static bool Zamceno(string as_agenda, int al_id_podniku, string as_uziv, string as_role_ids, ref string as_zamkl)
    {
      // An unknown key gives default(Agenda), so the check then runs against whichever module that
      // value is.
      return Zamceno(Agendy.Where(aa => aa.DbString == as_agenda).Select(aa => aa.AgendaId).FirstOrDefault(), al_id_podniku, as_uziv, as_role_ids, ref as_zamkl);
    }
  }
}
