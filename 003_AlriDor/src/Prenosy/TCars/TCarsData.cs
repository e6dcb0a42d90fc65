using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Security;
using AlriDor.Sluzebky;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using TCarsWS2;

namespace AlriDor.Prenosy.TCars
{
  /// <summary>
  /// Metody pro práci s WEB službou TCARS (EvidentCars).
  /// </summary>
  public class TCarsData
  {
    #region Constants

    /// <summary>
    /// Adresa služby.
    /// </summary>
    public const string is_WebServiceUrl = "https://webservice.t-cars.cz:443/v2/index.php";

    #endregion

    #region Private Methods

    /// <summary>
    /// Created lazily on the first site that starts with a two-letter code, then reused for the
    /// rest of this instance.
    /// </summary>
    private SlcCisZemiKonverze zemeKonverze = null;

    /// <summary>
    /// Datum poslední synchronizace, kdy se sahalo na webových službám nebo ukoncel proces ruční synchronizace.
    /// </summary>
    private DateTime? LastSync
    {
      // The stored text is parsed with the current culture; an empty parameter means no sync has
      // run yet, and callers then ask for all vehicles.
      get {
        string iLastSync = Parametr_cti.Get("tcars_sync", Globals.AktObdobi);
        if (!string.IsNullOrEmpty(iLastSync))
        {
          return Convert.ToDateTime(iLastSync);
        }
        else
        {
          return null;
        }
      }
      set {
        // Stored in a sortable invariant pattern, e.g. 2024-03-05 14:07:00; null clears the
        // parameter, so the next import fetches everything.
        string iValue = !value.HasValue ? string.Empty : value.Value.ToString("yyyy-MM-dd HH:mm:ss");
        Parametr_cti.Set("tcars_sync", iValue, 15);
      }
    }

    /// <summary>
    /// Znovu načte informace o EXT_ID vozidel.
    /// </summary>
    private Dictionary<string, int> ExtIdVozidel
    {
      // The map is cached under a fixed key, so vehicles added later are not seen until that cache
      // entry expires or is removed.
      get {
        Dictionary<string, int> iRes;

        const string iCacheKey = "ExtIdVozidel";
        object iCache = CacheInfo.GetItemFromCache(iCacheKey);
        if (iCache != null)
        {
          iRes = (Dictionary<string, int>)iCache;
        }
        else
        {
          //Zkusím rychle načíst z databáze
          iRes = GetExtIdVozidelFromDB();

          //Znovu načíst z webové služby
          if (iRes.Count == 0)
          {
            // Only when the database holds no ext_id at all; zmenyOd null asks the service for
            // every vehicle, not just recent changes.
            GetExtIdVozidelFromTCars(ref iRes, null);
          }

          //Přidat do cache
          CacheInfo.AddItemToCache(iCacheKey, iRes);
        }

        return iRes;
      }
    }

    /// <summary>
    /// Vytvoří klienta WEB služby TCARS (Evident Cars).
    /// </summary>
    private TCarsWebServicePortTypeClient GetClient()
    {
      BasicHttpBinding iBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
      // Replies larger than about 1 MB are rejected by WCF, so a very large fleet list or logbook
      // will fail here.
      iBinding.MaxReceivedMessageSize = 1000000;
      EndpointAddress iEndpoint = new EndpointAddress(is_WebServiceUrl);

      TCarsWebServicePortTypeClient iClient = new TCarsWebServicePortTypeClient(iBinding, iEndpoint);

      return iClient;
    }

    /// <summary>
    /// Vytvoří Login data (smlouva, login, heslo) pro webovou službu TCARS (Evident Cars).
    /// </summary>
    private static tLoginData GetLoginData()
    {
      DateTime iDeklarDatum = Globals.AktObdobi;
      tLoginData iRes = new tLoginData();
      // Credentials are read for the current period, so a period without these parameters makes
      // Active false.
      iRes.cisloSmlouvy = Parametr_cti.Get("tcars_c", iDeklarDatum);
      iRes.jmeno = Parametr_cti.Get("tcars_u", iDeklarDatum);
      iRes.heslo = Parametr_cti.Get("tcars_p", iDeklarDatum);

      return iRes;
    }

    /// <summary>
    /// Načte vozidla (spz, ext_id) z databáze.
    /// </summary>
    /// <returns>Klíč - spz, hodnota ext_id </returns>
    private Dictionary<string, int> GetExtIdVozidelFromDB()
    {
      Dictionary<string, int> iRes = new Dictionary<string, int>();

      using (IDataReader iReader = SqlPrikaz.ExecuteReader("select spz, ext_id from slc_vozidla where ext_id > 0"))
      {
        while (iReader.Read())
        {
          // Plates are right-trimmed because the column pads them, and the key must match the
          // service plate exactly; a duplicate plate in the table throws on Add.
          string iSpz = iReader.GetString(0).TrimEnd();
          int iExt_Id = iReader.GetInt32(1);
          iRes.Add(iSpz, iExt_Id);
        }
      }

      return iRes;
    }

    /// <summary>
    /// Načte vozidla (rz, vozidloID) z webové služby.
    /// </summary>
    /// <param name="extIdVozidel">Vozidla načtená z databáze, doplní se o nová vozidla</param>
    /// <param name="zmenyOd">Načíst jen vozidla změněná od tohoto data</param>
    private void GetExtIdVozidelFromTCars(ref Dictionary<string, int> extIdVozidel, DateTime? zmenyOd)
    {
      Dictionary<string, int> iRes = new Dictionary<string, int>();
      TCarsWebServicePortTypeClient iClient = GetClient();
      tLoginData iLoginData = GetLoginData();

      // The same plate may appear more than once; the last non-retired entry wins.
      foreach (tVozidlo iVozidlo in iClient.vozidlaSeznam(iLoginData, true, zmenyOd))
      {
        if (iVozidlo.vozidloVyrazeno != null && iVozidlo.vozidloVyrazeno.Value)
        {
          continue;//Vynecháme vozidla, která jsou vyřazena.
        }
        if (iRes.ContainsKey(iVozidlo.vozidloRz))
        {
          iRes.Remove(iVozidlo.vozidloRz);
        }
        iRes.Add(iVozidlo.vozidloRz, iVozidlo.vozidloId);
      }

      //Ještě projít vozidla vrácena z webové služby a uložit je do databáze.
      foreach (KeyValuePair<string, int> iItem in iRes)
      {
        string iSpz = iItem.Key;
        int iExt_Id = iItem.Value;
        // Writes only new plates or plates whose ext_id has changed. A changed ext_id is saved to
        // the database but the in-memory map keeps the old value.
        bool iSave = !extIdVozidel.ContainsKey(iSpz)
                     || (extIdVozidel.ContainsKey(iSpz) && extIdVozidel[iSpz] != iRes[iSpz]);

        if (!extIdVozidel.ContainsKey(iSpz))
        {
          extIdVozidel.Add(iSpz, iExt_Id);//Přidáme do načteného slovníku vozidel
        }

        if (iSave)
        {
          ParametryPrikazu iPar = new ParametryPrikazu();
          iPar.Add("spz", iSpz);
          iPar.Add("ext_id", iExt_Id);
          // Updates existing rows only; a plate with no row in slc_vozidla is added to the map but
          // not inserted.
          SqlPrikaz.ExecuteNonQuery("update slc_vozidla set ext_id = @ext_id where spz = @spz", ref iPar);
        }
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// TRUE, pokud lze na tato data sahat.
    /// </summary>
    public static bool Active
    {
      get {
        // Both the TCARS extension and all three credential parameters must be present before any
        // call to the service is made.
        if (Globals.RAActive("TCARS"))
        {
          tLoginData iLoginData = GetLoginData();
          return !string.IsNullOrEmpty(iLoginData.cisloSmlouvy)
                 && !string.IsNullOrEmpty(iLoginData.jmeno)
                 && !string.IsNullOrEmpty(iLoginData.heslo);
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// Vrací vozidlo dle rz a dts (nehledíme na dat_od a dat_do).
    /// </summary>
    /// <param name="rz">Rz vozidla</param>
    /// <returns>-1 pokud není</returns>
    public int GetVehicleID(string rz)
    {
      // The cache is loaded on every access, so this reads it twice; -1 means the plate is unknown
      // or has no ext_id.
      if (ExtIdVozidel.ContainsKey(rz))
      {
        return ExtIdVozidel[rz];
      }
      else
      {
        return -1;
      }
    }

    /// <summary>
    /// Načte jízdy vozidla z webové služby za zadané období.
    /// </summary>
    /// <returns>Jízdy vozidla, prázdné pole pro neplatné ID vozidla.</returns>
    private tJizda[] GetJizdy(int vehicelID, DateTime dateFrom, DateTime dateTo)
    {
      // IDs of zero or below come from GetVehicleID's -1 for an unknown plate, so no call is made
      // for them.
      if (vehicelID <= 0)
      {
        return new tJizda[0];
      }

      TCarsWebServicePortTypeClient iClient = GetClient();
      tLoginData iLoginData = GetLoginData();

      return iClient.knihaJizdVozidlo(iLoginData, vehicelID, dateFrom, dateTo).jizdy;
    }

    /// <summary>
    /// Převede nesoukromé jízdy vozidla na průběh služební cesty.
    /// </summary>
    public DataTableSlcPrubeh GetJizdyForSlcPrubeh(int vehicelID, DateTime dateFrom, DateTime dateTo, string druhDopr)
    {
      DataTableSlcPrubeh iRes = new DataTableSlcPrubeh();
      // Private trips are excluded; a null flag counts as a business trip.
      List<tJizda> iTripsList = GetJizdy(vehicelID, dateFrom, dateTo)
                                .Where(x => x.jizdaSoukroma != true) //Do služební cesty patří jen jízdy nesoukromé
                                .ToList();

      //Pokusíme se o sloučení tras, které na sebe navazují v kratším čase
      int iMaxMergeMinut = -1;
      // Merging happens only when trip_merge parses as an integer. The loop walks backwards so
      // RemoveAt never shifts indexes still to be visited.
      if (int.TryParse(Parametr_cti.Get("trip_merge", Globals.AktObdobi), out iMaxMergeMinut))
      {
        for (int i = iTripsList.Count - 1; i > 0; i--)
        {
          if (iTripsList[i - 1].jizdaStat == iTripsList[i].jizdaStat)
          {
            // Example with trip_merge 30: trip A ends at 10:00 and trip B starts at 10:20 in the
            // same country, so A takes B's end, destination and km (12 + 8 = 20) and B is dropped.
            // A negative gap (overlap) also merges.
            if ((iTripsList[i].jizdaOd - iTripsList[i - 1].jizdaDo).TotalMinutes <= iMaxMergeMinut)
            {
              // This changes the service objects themselves, so the merged values are only in this
              // list.
              iTripsList[i - 1].jizdaDo = iTripsList[i].jizdaDo;
              iTripsList[i - 1].jizdaKam = iTripsList[i].jizdaKam;
              iTripsList[i - 1].jizdaDelkaKm = iTripsList[i - 1].jizdaDelkaKm + iTripsList[i].jizdaDelkaKm;
              iTripsList.RemoveAt(i);
            }
          }
        }
      }

      string iZemeLast = null;
      string iMistoLast = null;

      for (int i = 0; i < iTripsList.Count; i++)
      {
        //Výjezd
        string iZeme;
        string iMisto;
        _parseSite(iTripsList[i].jizdaOdkud, out iZeme, out iMisto);

        // The first departure sets the reference country, so the first trip is always written as
        // an "O" row.
        if (iZemeLast == null)
        {
          iZemeLast = iZeme;
        }

        // On a country change, the previous "P" row is swapped for an "H" border row that joins
        // the last place to the new one, with the country pair and the previous trip's km.
        if (!iZemeLast.Equals(iZeme))
        {
          iRes.Rows.Remove(iRes.Rows[iRes.Rows.Count - 1]);
          // i is at least 1 here, because iZemeLast equals iZeme on the first pass.
          iRes.NewRow("H", iTripsList[i - 1].jizdaOd, null, iMistoLast + " - " + iMisto, iZemeLast, iZeme, druhDopr, (decimal)iTripsList[i - 1].jizdaDelkaKm);
        }
        else
        {
          iRes.NewRow("O", iTripsList[i].jizdaOd, null, iMisto, iZeme, iZeme, druhDopr, 0m);
        }

        //Příjezd
        _parseSite(iTripsList[i].jizdaKam, out iZeme, out iMisto);
        // Every trip ends with an arrival row carrying its km; the departure row above carries 0
        // km so distance is not counted twice.
        iRes.NewRow("P", iTripsList[i].jizdaDo, null, iMisto, iZeme, iZeme, druhDopr, (decimal)iTripsList[i].jizdaDelkaKm);

        // Arrival country and place become the reference for the next trip's departure.
        iZemeLast = iZeme;
        iMistoLast = iMisto;
      }

      return iRes;
    }

    /// <summary>
    /// Rozdělí místo s dvoumístným kódem státu na začátku na zemi stravného a místo.
    /// </summary>
    private void _parseSite(string site, out string zeme, out string misto)
    {
      zeme = string.Empty;
      misto = site;

      // Expects two letters, a separator at index 2, then the place, e.g. "DE‚Berlin" gives the
      // code DE and the place Berlin. The separator is the single low-9 quotation mark, not an
      // ASCII comma.
      if (site.IndexOf('‚') == 2 && site.Length > 3)//Asi bude zemí
      {
        string iKod = site.Substring(0, 2);
        if (zemeKonverze == null)
        {
          zemeKonverze = new SlcCisZemiKonverze();
        }
        zeme = zemeKonverze.KodStatuNaZemiStravneho(iKod);
        // An unknown code leaves the whole string as the place and an empty country.
        if (!string.IsNullOrEmpty(zeme))
        {
          misto = site.Substring(3);
        }
      }

      if (InputChecker.Enabled)
      {
        // Parentheses are removed only while InputChecker is enabled.
        misto = misto.Replace("(", "").Replace(")", "");
      }
    }

    /// <summary>
    /// Provede import vozidel z webové služby TCARS (Evident Cars). Pouze vozidla změněná od posldní synnchronizace.
    /// </summary>
    /// <param name="result">Zpráva.</param>
    public bool ImportVozidel(out string result)
    {
      result = string.Empty;

      // The module check comes before Active, so no credentials are read when the module is
      // missing.
      if (!Zakaznik.HasModul(AppModul.SluzebniCesty))
      {
        result = "Modul Služební cesty není aktivní";
        return false;
      }

      if (!Active)
      {
        result = "Neaktivní rozšíření TCARS, nebo nastavené rozšiřující parametry tcars_* ve skupině 15 - Služební cesty";
        return false;
      }

      //Zjistíme od kdy načíst TCARS změny.
      DateTime? iLastSync = LastSync;
      // Taken before the service call, so changes made during the import are picked up again by
      // the next run.
      DateTime iNowTCars = DateTime.Now;

      //Kdybychom neměli vozidla, tak hledáme ode všech.
      Dictionary<string, int> iExtIdVozidelFromDB = GetExtIdVozidelFromDB();
      // An empty table forces a full load, whatever LastSync says.
      if (iExtIdVozidelFromDB.Count == 0)
      {
        iLastSync = null;
      }


      List<tVozidlo> iVozidla;

      try
      {
        TCarsWebServicePortTypeClient iClient = GetClient();
        tLoginData iLoginData = GetLoginData();
        // On a failed call LastSync is left as it was, so the next run retries the same range.
        iVozidla = iClient.vozidlaSeznam(iLoginData, true, iLastSync).ToList();
      }
      catch (Exception ex)
      {
        result = "Při volání webové metody došlo k chybě: (" + ex.GetType().Name + ") " + ex.Message;
        return false;
      }

      //Podle rz odstranime duplicity, bereme jen poslední.
      iVozidla = iVozidla.GroupBy(v => v.vozidloRz) //Seskupíme
                         .Select(g => g.Last()) //Vezmeme poslední
                         .ToList();


      //Zjistit automaticky zda prídělovat nebo ne
      int? iIDosoby = null;
      if (iVozidla.Count > 0)//Pokud nejsou žádná vozidla, nemá cenu zjišťovat.
      {
        // Looked up once per run; it is null when no person of type 'vl' exists.
        iIDosoby = SqlPrikaz.ExecuteScalar<int?>("select osoby.id_osoby from osoby, osoby_typ where osoby.id_osoby = osoby_typ.id_osoby and osoby_typ.typ = 'vl'");
      }


      int iInsertedCount = 0;
      int iUpdateCount = 0;
      int iDeleteCount = 0;

      //Uložit vozidla
      foreach (tVozidlo iVozidlo in iVozidla)
      {
        bool iVyrazeno = iVozidlo.vozidloVyrazeno == true;
        // Fixed value, so only the AUS branch below is ever taken and iOsCisloVodic stays null.
        string iDruhVozu = "AUS";

        int? iOsobyId = null;
        decimal? iOsCisloVozidlo = null;
        decimal? iOsCisloVodic = null;
        decimal? iOsCisloObsluha = null;

        if (iVozidlo.vozidloOdpovedny != null && !string.IsNullOrEmpty(iVozidlo.vozidloOdpovedny.osobaCislo))
        {
          // Convert.ToDecimal throws on a non-numeric personal number, and that aborts the whole
          // import; a number with no matching employee is dropped.
          iOsCisloVozidlo = Convert.ToDecimal(iVozidlo.vozidloOdpovedny.osobaCislo);
          if (!Pracovnici.ExistOsCislo(iOsCisloVozidlo.Value))
          {
            iOsCisloVozidlo = null;
          }
        }

        if (iOsCisloVozidlo != null)
        {
          if (iDruhVozu == "AUS" || iDruhVozu == "NAS" || iDruhVozu == "MOS")
          {
            iOsCisloObsluha = iOsCisloVozidlo;
            iOsobyId = iIDosoby;
          }
          else if (iDruhVozu == "AUV" || iDruhVozu == "NAV" || iDruhVozu == "MOV")
          {
            iOsCisloVodic = iOsCisloVozidlo;
          }
        }

        bool iRadio = !string.IsNullOrEmpty(iVozidlo.vozidloCisloPalubniJednotky);
        bool iProRezervace = iVozidlo.vozidloProRezervace == true;

        // Insert only when the plate is in neither the ext_id map nor slc_vozidla; the else branch
        // also covers known plates that have no ext_id yet.
        if (!iExtIdVozidelFromDB.ContainsKey(iVozidlo.vozidloRz)
            && !SlcVozidla.Exists(iVozidlo.vozidloRz, iVozidlo.vozidloId))
        {
          // Retired vehicles and vehicles not offered for reservation are skipped on insert and
          // not counted.
          if (!iVyrazeno
              && iProRezervace)
          {
            SlcVozidla.InsertEx(iVozidlo.vozidloRz,
                                iVozidlo.vozidloId,
                                iDruhVozu,
                                iVozidlo.vozidloModel,
                                iOsCisloVodic,
                                iOsobyId,
                                iOsobyId,
                                iVozidlo.vozidloPalivo1?.nazev,
                                (decimal?)iVozidlo.vozidloSpotreba1?.spotrebaKombinovana,
                                (decimal?)iVozidlo.vozidloSpotreba1?.spotrebaMesto,
                                (decimal?)iVozidlo.vozidloSpotreba1?.spotrebaMimoMesto,
                                iVozidlo.vozidloPalivo2?.nazev,
                                (decimal?)iVozidlo.vozidloSpotreba2?.spotrebaKombinovana,
                                (decimal?)iVozidlo.vozidloSpotreba2?.spotrebaMesto,
                                (decimal?)iVozidlo.vozidloSpotreba2?.spotrebaMimoMesto,
                                null,
                                null,
                                null,
                                null,
                                iRadio);

            //Přidělit na čas s poslední synchronizace, případně vrátit.
            if (iOsCisloObsluha != null)
            {
              SlcVozPrid iPridel = new SlcVozPrid((decimal)iOsCisloObsluha, iVozidlo.vozidloRz);
              // Without a responsibility date the assignment starts today, and it is made only if
              // none exists on that date.
              DateTime iPriddatod = iVozidlo.vozidloOdpovednyOd ?? DateTime.Today;
              if (!iPridel.PrideleniExists(iPriddatod))
              {
                //Odpovedny_do - Zde nezkoušíme kontrolovat, zda někdo od toho dne nepoužíval jiné vozidlo, prostě pověříme odpovědnou osobu.
                iPridel.Pridelit(iPriddatod,
                                          null,
                                          iVozidlo.vozidloProSoukromeUcely == true, //Soukroma_sluzba - 
                                          null, null);
              }
            }

            iInsertedCount++;
          }
        }
        else
        {
          //Vyřazené vozidlo nebo vozidlo ne pro rezervace ukončíme
          if (iVyrazeno || !iProRezervace)
          {
            ParametryPrikazu iPar = new ParametryPrikazu();
            iPar.Add("spz", iVozidlo.vozidloRz);
            iPar.Add("dat_do", DateTime.Today.AddDays(-1));
            SqlPrikaz.ExecuteNonQuery("update slc_vozidla set dat_do = @dat_do where spz = @spz and dat_do is null", ref iPar);
            iDeleteCount++;
            continue;
          }

          //pro_rezervace == true = potřeba aktualizovat
          SlcVozidla.Update(iVozidlo.vozidloRz,
                            iDruhVozu,
                            iVozidlo.vozidloModel,
                            iOsCisloVodic,
                            iVozidlo.vozidloPalivo1?.nazev,
                            (decimal?)iVozidlo.vozidloSpotreba1?.spotrebaKombinovana,
                            (decimal?)iVozidlo.vozidloSpotreba1?.spotrebaMesto,
                            (decimal?)iVozidlo.vozidloSpotreba1?.spotrebaMimoMesto,
                            iVozidlo.vozidloPalivo2?.nazev,
                            (decimal?)iVozidlo.vozidloSpotreba2?.spotrebaKombinovana,
                            (decimal?)iVozidlo.vozidloSpotreba2?.spotrebaMesto,
                            (decimal?)iVozidlo.vozidloSpotreba2?.spotrebaMimoMesto,
                            null,
                            null,
                            null,
                            null,
                            iRadio);

          ParametryPrikazu iParam = new ParametryPrikazu();
          iParam.Add("spz", iVozidlo.vozidloRz);
          iParam.Add("ext_id", iVozidlo.vozidloId);
          // Sets ext_id and clears dat_do, which brings back a vehicle that had been ended before.
          SqlPrikaz.ExecuteNonQuery("update slc_vozidla set ext_id = @ext_id, dat_do = null where spz = @spz", ref iParam);

          //Přidělit i na čas s poslední synchronizace, případně vrátit.
          if (iOsCisloObsluha != null)
          {
            SlcVozPrid iPridel = new SlcVozPrid((decimal)iOsCisloObsluha, iVozidlo.vozidloRz);
            DateTime iPriddatod = iVozidlo.vozidloOdpovednyOd ?? DateTime.Today;
            if (!iPridel.PrideleniExists(iPriddatod))
            {
              //Odpovedny_do - Zde nezkoušíme kontrolovat, zda někdo od toho dne nepoužíval jiné vozidlo, prostě pověříme odpovědnou osobu.
              iPridel.Pridelit(iPriddatod,
                                        null,
                                        iVozidlo.vozidloProSoukromeUcely == true, //Soukroma_sluzba - 
                                        null, null);
            }
          }
          else//Pokud není odpovědná osoba, ukončíme přidělení výchozí osobě.
          {
            // Person number 0 stands for the default assignment; it is returned as of yesterday
            // when no valid responsible person exists.
            SlcVozPrid iPridel = new SlcVozPrid(0, iVozidlo.vozidloRz);
            if (iPridel.PrideleniExists(DateTime.Today))
            {
              iPridel.Vratit(DateTime.Today.AddDays(-1));
            }
          }


          iUpdateCount++;
        }
      }

      // Set only after every vehicle has been processed; an exception in the loop leaves it
      // unchanged.
      LastSync = iNowTCars;

      result = string.Format("Synchronizace vozidel změněných od {0}: vloženo {1}, aktualizováno {2}, ukončeno {3}", iLastSync, iInsertedCount, iUpdateCount, iDeleteCount);

      return true;
    }


    #endregion
  }
}
