/*
 * Reads employees, contracts, work positions, departments and cost centers from the HR database
 * and turns them into SAP HR records: infotypes 0000, 0001, 0002 and 1000, and 1001 relationships.
 * The list and reader methods build plain domain objects (Employee, PersonalData, Contract,
 * WorkPosition, Department, CostCenter) with SQL text run through SqlPrikaz readers. The GetData_*
 * and GetRelationship* methods then map those objects onto SAP fields through shared helpers for
 * zero-padded object IDs, yyyyMMdd dates, open-ended date defaults and a fixed user name.
 * Hierarchy lookups run in a set order: first the current non-draft systemization, then the work
 * positions valid in it, then their attribute-40 values, which map positions to department numbers
 * and drive the walk up to superior departments. The change-log readers separately collect pending
 * changes not yet recorded as processed for this export.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Systemizace;
using SapMirotra.SI_zam_orgstruService;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Prenosy.SAP.Mirotra
{
  #region MirotraSAP_Data

  /// <summary>
  /// Metody pro čtení a přípravu dat pro export zaměstnanců do SAP
  /// </summary>
  public class MirotraSAP_Data
  {
    #region Private Fields

    /// <summary>
    /// Captured once when the instance is created and used for every AEDTM stamp, for the
    /// superior-department lookup and for the hierarchy list in GetWorkPositionList. Other methods
    /// read DateTime.Today directly, so a long-lived instance can mix the creation day with the
    /// current day.
    /// </summary>
    private DateTime _AktDate = DateTime.Today;

    #endregion Private Fields

    #region Private Methods

    #region SAP specific methods

    /// <summary>
    /// Vrací kód skupiny zaměstnanců podle druhu a platnosti pracovního poměru
    /// </summary>
    /// <param name="aOsCislo"></param>
    /// <param name="aCisloPom"></param>
    /// <returns></returns>
    private string _GetPERSG(decimal aOsCislo, short aCisloPom)
    {
      // Stays empty when no prac_pom row exists or druh_pom is outside the two listed groups.
      // Codes 1, 3, 4 and 5 give "1" while today lies inside the employment dates and "8"
      // otherwise. Codes 0, 2, 6 and 7 give "9" regardless of dates.
      string returnValue = string.Empty;

      string mySelCmd = "SELECT datum_nastupu, datum_ukonc, druh_pom FROM prac_pom WHERE os_cislo = " +
            aOsCislo + " AND cislo_pom = " + aCisloPom;
      IDataReader myReader = null;
      try
      {
        myReader = AlriDor.Data.SqlPrikaz.ExecuteReader(mySelCmd, null);
        if (myReader.Read())
        {
          // A missing start reads as DateTime.MinValue and a missing end as DateTime.MaxValue, so
          // a null bound never excludes today. For example, druh_pom "1" with a start in the past
          // and no end yields "1".
          DateTime dBeg = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "datum_nastupu", DateTime.MinValue);
          DateTime dEnd = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "datum_ukonc", DateTime.MaxValue);
          string sDrPom = AlriDor.Data.GetNullOrData.GetString(myReader, "druh_pom", true);
          if (sDrPom == "1" || sDrPom == "3" || sDrPom == "4" || sDrPom == "5")
          {
            // Jde o pracovní poměr - určím, zda je platný nebo neplatný
            DateTime now = DateTime.Today;
            // Both bounds are inclusive, so a contract ending today still counts as valid. Only
            // the date part of today is compared, because DateTime.Today has no time.
            if (now <= dEnd && now >= dBeg)
            {
              returnValue = "1"; // Platný pracovní poměr         
            }
            else
            {
              returnValue = "8"; // Dočasně neplatná činnost
            }
          }
          else if (sDrPom == "0" || sDrPom == "2" || sDrPom == "6" || sDrPom == "7")
          {
            returnValue = "9"; // Neplatný pracovní poměr
          }
        }
      }
      finally
      {
        // The reader is closed if still open and then disposed, whether the query or a getter
        // threw or not; the same cleanup pattern repeats in every reader method here.
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
          {
            myReader.Close();
          }
          myReader.Dispose();
        }
      }
      return returnValue;
    }
    #endregion SAP specific methods

    #region Object construction from DB entities

    private string _GetUNAME()
    {
      // Fixed value written to UNAME in every record built by this class.
      return "PeltaTix";
    }

    private string _GetAEDTM()
    {
      // The change date is the instance's capture date, independent of the validity dates of the
      // record being built.
      return GetFormatDate(_AktDate);
    }

    private string _GetName(string aName, string aSurname, int aLength)
    {
      // Produces "SURNAME NAME" in upper case. For name "Ann", surname "Lee" and aLength 5, the
      // text "Lee Ann" is cut to "Lee A" and returned as "LEE A". A null part concatenates as
      // empty, leaving only the other part and the space.
      string fullName = aSurname + " " + aName;
      // Takes the smaller of the actual and maximum length, so Substring never runs past the end
      // of a short name.
      int length = (fullName.Length < aLength) ? fullName.Length : aLength;
      fullName = fullName.Substring(0, length);
      fullName = fullName.ToUpper();
      return fullName;
    }

    private int _GetIdSuperiorWorkPosition(int aIdWp)
    {
      // Id nadřízeného pracovního místa
      int idSuperiorWp = 0;
      // Asks NajdiNadrizenaMista for the superiors of the position as of today. No superior gives
      // 0, which callers treat as "none"; one gives its id; several throw with the list of ids.
      DateTime _date = DateTime.Today.Date;
      System.Collections.ArrayList _superiorPracmists = new System.Collections.ArrayList();
      NajdiNadrizenaMista.Get(aIdWp, _date, ref _superiorPracmists);
      if (_superiorPracmists.Count > 1)
      {
        throw new Exception("Pro pracovní místo ID = " + aIdWp + " bylo nalezeno více nadřízených pracovních míst (ID pracmist [" +
                            String.Join(", ", _superiorPracmists.ToArray()) + "])");
      }
      else if (_superiorPracmists.Count == 1)
      {
        idSuperiorWp = (int)_superiorPracmists[0];
      }
      return idSuperiorWp;
    }

    private string _GetEndDate(DateTime? aDate)
    {
      // A null end becomes DateTime.MaxValue and formats as "99991231", so the record is
      // open-ended; a null start becomes DateTime.MinValue and formats as "00010101".
      aDate = aDate ?? System.DateTime.MaxValue;
      return GetFormatDate(aDate);
    }

    private string _GetStartDate(DateTime? aDate)
    {
      aDate = aDate ?? System.DateTime.MinValue;
      return GetFormatDate(aDate);
    }

    /// <summary>
    /// Vrací organizační jednotku přiřazenou pracovnímu místu k zadanému datu
    /// </summary>
    /// <param name="aIdWp"></param>
    /// <param name="aDate"></param>
    /// <returns></returns>
    public Department GetDepartment(int aIdWp, DateTime aDate)
    {
      // The department is built from the first attribute-40 property of the position; when the
      // position has none, null is returned and this object is discarded.
      Department cOrgUtvar = new Department();

      // Department načítám z vlastností pracmist
      PracovniMista.PracMisto pracMist = new PracovniMista.PracMisto(aIdWp, aDate, true);
      // An Id of 0 means no position version was found for aDate, so the position is reloaded
      // without a date before its properties are read.
      if (pracMist.Id == 0)
      {
        pracMist = new PracovniMista.PracMisto(aIdWp, true);
      }
      List<PracovniMista.StrPracmistoVlastnost> ptyMist = pracMist.VlastnostiAtributu(40);
      if (ptyMist == null || ptyMist.Count == 0)
      {
        // Pokud není žádná vlastnost k dispozici, končím a vracím prázdný departman (nejsou všechna PM přiřazena k OJ v systemizaci)
        return null;
      }

      // Only the first property is used; any further attribute-40 entries are ignored, in whatever
      // order VlastnostiAtributu returns them. Trimming leaves a null Hodnota or Nazev as null.
      PracovniMista.StrPracmistoVlastnost pom = ptyMist[0];
      cOrgUtvar.cisOJ = pom.Hodnota?.Trim();
      cOrgUtvar.nazevOJ = pom.Nazev?.Trim();
      cOrgUtvar.platnostOd = pom.PlatnostOd;
      cOrgUtvar.platnostDo = pom.PlatnostDo;

      return cOrgUtvar;
    }

    private CostCenter _GetCostCenter(int aIdWp, DateTime aDate)
    {
      // aDate is not passed on, so the position is loaded without a date, and the first value of
      // attribute 1 supplies the cost center number, name and validity; null is returned when the
      // attribute is absent.
      CostCenter ns = new CostCenter();
      // NS načítám z vlastností pracmist
      PracovniMista.PracMisto pracMist = new PracovniMista.PracMisto(aIdWp);

      List<PracovniMista.StrPracmistoVlastnost> ptyMist = pracMist.VlastnostiAtributu(1);
      if (ptyMist == null || ptyMist.Count == 0)
      {
        // Pokud není žádná vlastnost k dispozici, končím a vracím prázdné středisko
        return null;
      }

      PracovniMista.StrPracmistoVlastnost pom = ptyMist[0];
      ns.cisNS = pom.Hodnota?.Trim();
      ns.nazevNS = pom.Nazev?.Trim();
      ns.platnostOd = pom.PlatnostOd;
      ns.platnostDo = pom.PlatnostDo;

      return ns;
    }

    private List<int> _GetWorkPositionListInOrgHierarchy(int aIdSyst, DateTime aDate)
    {
      // Returns ids of positions placed in systemization aIdSyst on aDate. A position qualifies
      // when its tree is an item of typ_polozky 4 in that systemization or a tree flagged zakladni
      // in system_stromy. Its prac_mist row must also be valid on the database server's current
      // date (GETDATE) rather than on aDate. A null datum_od or datum_do counts as an open bound.
      List<int> ret = new List<int>();
      string selCmd = @"SELECT s.id_pracmist " +
        "FROM systemizace s, prac_mist pm " +
        "WHERE s.id_systemizace = " + aIdSyst + " " +
        "AND ( s.datum_od <= " + SqlPrikaz.DateTimeToString(aDate) + " OR s.datum_od IS NULL) " +
        "AND ( s.datum_do >= " + SqlPrikaz.DateTimeToString(aDate) + " OR s.datum_do IS NULL) " +
        "AND ( s.id_stromu IN (   " +
        "SELECT id_pracmist " +
        "FROM systemizace " +
        "WHERE id_systemizace = " + aIdSyst + " " +
        "AND typ_polozky = 4 " +
        "AND ( datum_od <= " + SqlPrikaz.DateTimeToString(aDate) + " OR datum_od IS NULL) " +
        "AND ( datum_do >= " + SqlPrikaz.DateTimeToString(aDate) + " OR datum_do IS NULL) " +
        ")  " +
        "OR s.id_stromu IN (   " +
        "SELECT id_stromu FROM system_stromy WHERE zakladni = 1 AND id_systemizace = " + aIdSyst +
        ")  " +
        ") " +
        "AND s.id_pracmist = pm.id_pracmist " +
        "AND ( pm.datum_od <= GETDATE() OR pm.datum_od IS NULL) " +
        "AND ( pm.datum_do >= GETDATE() OR pm.datum_do IS NULL)";

      IDataReader myReader = null;
      try
      {
        myReader = AlriDor.Data.SqlPrikaz.ExecuteReader(selCmd, null);
        while (myReader.Read())
        {
          // A null id is read as -1 and still added to the list.
          int idPracmist = AlriDor.Data.GetNullOrData.GetInt32(myReader, "id_pracmist", -1);
          ret.Add(idPracmist);
        }
      }
      finally
      {
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
            myReader.Close();
          myReader.Dispose();
        }
      }
      return ret;
    }

    /// <summary>
    /// Vrací Id aktuální organizační hierarchie (id_systemizace), která je formou zobrazena v orgstruktuře
    /// </summary>
    /// <returns></returns>
    private int _GetIdOrgHierarchy()
    {
      // Berou se hodnoty atributu z nejaktuálnější verze systemizace (PP-04/2019)
      DateTime _date = DateTime.Today.Date;
      // Selects a systemization with navrh = 0 whose validity covers today, with open bounds for
      // nulls; 0 is passed as the fallback when no row matches.
      int ret = SqlPrikaz.ExecuteScalarInt32("SELECT sp.id_systemizace FROM systemiz_podnik sp WHERE sp.navrh = 0 AND (sp.datum_od <= " + SqlPrikaz.DateTimeToString(_date) + " OR sp.datum_od IS NULL) " +
        "AND (sp.datum_do >= " + SqlPrikaz.DateTimeToString(_date) + " OR sp.datum_do IS NULL)", 0);
      return ret;
    }

    private string _GetSuperiorDepartmentNumber(string aNumber, int? aIdWp)
    {
      // Returns the number of the nearest superior department that differs from aNumber, or ""
      // when none can be found. aNumber is trimmed before use, so it must not be null.
      string retDep = "";
      int idWp = aIdWp.GetValueOrDefault();
      aNumber = aNumber.Trim();

      // Without a position id, a position is looked up in the current hierarchy whose attribute-40
      // value equals the trimmed number exactly. Untrimmed stored values therefore do not match.
      if (idWp == 0)
      {
        // Pokud není zadáno ID pracovního místa, hledám jej podle čísla OJ v aktuální organizační hierarchii
        int idSyst = _GetIdOrgHierarchy();
        PracovniMista.PracMistAtrib atributy = new PracovniMista.PracMistAtrib(_GetWorkPositionListInOrgHierarchy(idSyst, DateTime.Today),
          new List<short>() { (short)40 }, null, DateTime.Today, null, false);
        // Najdu čísla OJ v atributech pracovních míst
        List<PracovniMista.StrPracmistoVlastnost> hodnotyOJ = atributy.AtributyList.FindAll(x => x.Hodnota == aNumber);
        // Načtu si jejich seznam ID pracovních míst
        List<int> listIdWp = hodnotyOJ.Select(y => y.IdPracmist).ToList();

        // Vezmu první ID (pro jedno číslo OJ by mělo jít pouze o jedno PM)
        if (listIdWp.Count > 0)
        {
          // Only the first matching position is used even if several carry the same department
          // number.
          idWp = listIdWp[0];
        }
      }
      if (idWp != 0)
      {
        int idSuperiorWp = _GetIdSuperiorWorkPosition(idWp);

        // Kvůli Papcelu, pokud není nalezno nadřízené pracovní místo, vrací se prázdný řetězec pro rel. 003
        if (idSuperiorWp == 0)
        {
          return retDep;
        }

        // The superior's department is read as of _AktDate; a superior position without a
        // department is treated as a data error and throws.
        Department aktWP = GetDepartment(idSuperiorWp, _AktDate);
        if (aktWP == null)
        {
          throw new Exception("Pracovní místo ID = " + idSuperiorWp + " nemá přiřazenu organizační jednotku.");
        }
        string superiorNumber = aktWP.cisOJ;

        // When the superior belongs to the same department, the search repeats from that superior,
        // so chains of positions inside one department are skipped. Example: A in dept 100, its
        // superior B in 100, B's superior C in 200. The first call reads 100 from B, recurses from
        // B, reads 200 from C and returns "200".
        if (superiorNumber == aNumber)
        {
          return _GetSuperiorDepartmentNumber(aNumber, idSuperiorWp);
        }
        else
        {
          return superiorNumber;
        }
      }
      else
      {
        return retDep;
      }
    }

    private string _Podminka_OdstranPlatnost(string aPodminka, string[] aNezadouciPolozky)
    {
      string ret = "";
      bool bNalezeno;
      // Works on space-separated tokens only, so a condition written without spaces around a
      // fragment cannot be split at it.
      string[] split = aPodminka.Split(' ');
      for (int i = 0; i < split.Length; i++)
      {
        string par = split[i];
        // Najdu jednotlivý část výrazu, kterou chci vypustit
        bNalezeno = false;
        for (int j = 0; j < aNezadouciPolozky.Length; j++)
        {
          // A token is dropped when it contains any unwanted fragment anywhere, not only at its
          // start.
          if (par.IndexOf(aNezadouciPolozky[j]) >= 0)
          {
            // jsem v polozce, kterou nechci
            bNalezeno = true;
            break;
          }
        }
        if (bNalezeno)
        {
          // Od této chvíle ignoruji všechny položky až po další logický operátor
          for (int j = i + 1; j < split.Length; j++)
          {
            i = j;
            string pom = split[j];
            // After a dropped token, following tokens equal to lowercase "and", "or", "is" or
            // "null" are skipped too. The loop stops one before the first other token, because the
            // outer loop's increment moves onto it. Example: "a=1 and platnost_od=x and b=2" with
            // fragment "platnost_od" gives "a=1 and b=2".
            if (pom != "and" && pom != "or" && pom != "is" && pom != "null")
            {
              i = j - 1; // odečtu jedničku, protože for cyklus jí opět navýší
              break;
            }
          }
        }
        else
        {

          ret += par + " ";
        }
      }
      ret = ret.Trim();
      split = ret.Split(' ');
      // If removal leaves a trailing "and", as in "a=1 and platnost_od=x" giving "a=1 and", then "
      // 1=1" is appended so the condition still parses. A trailing "or" gets no such filler. Empty
      // input returns an empty string.
      if (split[split.Length - 1] == "and")
      {
        ret += " 1=1";
      }
      
      return ret;
    }
    #endregion Object construction from DB entities

    #region Package specific methods

    /// <summary>
    /// Vrací záznam (ze smlouvy) s datem výstupu pro export do SAPu
    /// </summary>
    /// <param name="aData"></param>
    /// <returns></returns>
    public Contract GetContractWithDismissDate(DbArch aData)
    {
      // Delegates to the single-contract overload, which returns null when the contract does not
      // exist or has no work position.
      Contract contractData = _GetContractData((decimal)aData.osCislo, (short)aData.cisloPom);
      return contractData;
    }
    /// <summary>
    /// Vrací seznam zaměstnání přiřazených k danému zaměstnanci
    /// </summary>
    /// <param name="aPersonalNumber"></param>
    /// <param name="aContractNumber"></param>
    /// <param name="aDate">Volitelný parametr; pokud je zadaný, vrací se zařazení pro konkrétní den</param>
    /// <returns></returns>
    private List<JobPlacement> _GetJobPlacements(decimal aPersonalNumber, short aContractNumber, DateTime? aDate = null)
    {
      // Builds placements from the job-history rows of one contract. Adjacent rows for the same
      // position are merged when one ends exactly the day before the next starts. Open ends are
      // returned as null, and with aDate given only placements covering that day are kept.
      List<JobPlacement> retList = new List<JobPlacement>();

      // Only adjacent rows in the order returned by Prac_postup.Get are compared, so two periods
      // on one position separated by another row stay separate.
      DataTable pracPostup = AlriDor.Funkce.Prac_postup.Get(aPersonalNumber, aContractNumber, null);
      // Clone copies only the schema; merged rows are imported into this empty table.
      DataTable pracPostupZgrouped = pracPostup.Clone();
      DataRow lastRecord = null;

      // Sloučení navazujících záznamů na stejné pracovní místo
      for (int rowIndex = 0; rowIndex < pracPostup.Rows.Count; rowIndex++)
      {
        DataRow row = pracPostup.Rows[rowIndex];
        // Null bounds are overwritten in the source rows themselves with MinValue and MaxValue, so
        // the later DateTime casts and comparisons work on every row.
        if (row["platnost_od"] == DBNull.Value)
        {
          // Není-li u navazujících záznamů (pracovní místo) kdy začínají platnost, platnost od = nejstarší datum
          row["platnost_od"] = DateTime.MinValue;
        }
        if (row["platnost_do"] == DBNull.Value)
        {
          // Není-li u prvního zpracovávaného záznamu (pracovní místo) kdy končí platnost, platnost do = nejvyšší datum
          row["platnost_do"] = DateTime.MaxValue;
        }

        if (lastRecord == null)
        {
          // Při prvním projití cyklem si nastavím aktuální záznam jako poslední
          lastRecord = row;
        }
        else
        {
          // Position ids are compared as trimmed strings; a DBNull id converts to an empty string
          // and matches another DBNull id.
          string wpLast = Convert.ToString(lastRecord["id_pracmist"])?.Trim();
          string wpAkt = Convert.ToString(row["id_pracmist"])?.Trim();

          bool merged = false;
          // Protože jsem již jednou projel záznam aktuální, mohu jej s tímto porovnat
          if (wpLast == wpAkt)
          {
            // Requires exact equality with the day before the next start, so a gap, an overlap or
            // a time-of-day part keeps the rows apart. Example: an end on day D merges only with a
            // start on D+1.
            if ((DateTime)lastRecord["platnost_do"] == ((DateTime)row["platnost_od"]).AddDays(-1))
            {
              // Záznam navazuje, prodloužím platnost posledního záznamu
              lastRecord["platnost_do"] = row["platnost_do"];
              merged = true;
            }
          }
          // An unmerged previous row is final and is imported; the current row becomes the new
          // candidate for merging.
          if (!merged)
          {
            // Na nasledující iteraci for cyklu opustím rec1 a proměnná lastRecord bude obsahovat rec2
            pracPostupZgrouped.ImportRow(lastRecord);
            lastRecord = row;
          }
        }
        // On the last row the pending candidate is imported, whether it is this row or an earlier
        // row that absorbed it. An empty table skips the loop and yields an empty list.
        if (rowIndex == pracPostup.Rows.Count - 1)
        {
          // Poslední záznam je nutné ihned vložit
          pracPostupZgrouped.ImportRow(lastRecord);
        }
      }

      foreach (DataRow row in pracPostupZgrouped.Rows)
      {
        JobPlacement jObj = new JobPlacement();

        int idJob;
        // Rows whose id_pracmist does not parse as an integer, including DBNull, produce no
        // placement.
        if (Int32.TryParse(row["id_pracmist"].ToString(), out idJob))
        {
          // The direct casts expect os_cislo to be decimal and cislo_pom to be short in the
          // returned table.
          jObj.OsCislo = (decimal)row["os_cislo"];
          jObj.CisloPom = (short)row["cislo_pom"];
          jObj.PlatnostOd = (DateTime)row["platnost_od"];
          jObj.PlatnostDo = (DateTime)row["platnost_do"];
        
          // Neomezenou platnost vracím jako null
          if (jObj.PlatnostDo == DateTime.MaxValue)
            jObj.PlatnostDo = null;
        
          jObj.IdJob = idJob;
          // With a date, a placement is kept when it started on or before that date and either
          // ends on or after it or has no end.
          if (aDate != null)
          {
            // Pokud je zadané datum, vracím pracovní pměr pouze pro období, kdy je platný
            if (jObj.PlatnostOd <= aDate && (jObj.PlatnostDo >= aDate || jObj.PlatnostDo == null))
            {
              retList.Add(jObj);
            }
          }
          else
          {
            retList.Add(jObj);
          }
        }
      }

      return retList;
    }

    private JobPlacement _GetJobPlacement(decimal aPersonalNumber, short aContractNumber, DateTime aDate)
    {
      JobPlacement ret = null;
      // Zero placements on aDate return null. Exactly one is returned. More than one is treated as
      // inconsistent data and throws with the date, personal number and contract number.
      List<JobPlacement> hes = _GetJobPlacements(aPersonalNumber, aContractNumber, aDate);
      if (hes.Count == 1)
      {
        ret = hes[0];
      }
      else if (hes.Count > 1)
      {
        throw new Exception(String.Format("Chyba v datech! K datu {0} bylo nalezeno více zařazení na pracovní místo u zaměstnance os. číslo {1}, číslo poměru {2}", aDate.Date.ToString(), aPersonalNumber, aContractNumber));
      }
      
      return ret;
    }

    /// <summary>
    /// Vrací osobní data zadaného zaměstnance
    /// </summary>
    /// <param name="aPersonalNumber"></param>
    /// <returns></returns>
    public PersonalData _GetPersonalData(decimal aPersonalNumber)
    {
      // Returns a PersonalData with default field values when no employee row matches
      // aPersonalNumber.
      PersonalData personalData = new PersonalData();
      // st_prisl is taken from kod_znakovy2 of the joined register; the LEFT JOIN keeps employees
      // with no match and leaves the value empty.
      string mySelCmd = "SELECT z.os_cislo, z.jmeno, z.prijmeni, z.rodne_jmeno, z.datum_nastupu AS z_datum_nastupu, z.datum_vystupu, z.rodne_cislo, "
        + "sp.kod_znakovy2 AS st_prisl FROM pracovnici z "
        + "LEFT OUTER JOIN cis_st_prisl sp ON sp.kod_ciselny = z.st_prisl "
        + "WHERE os_cislo = " + aPersonalNumber;

      IDataReader myReader = null;
      try
      {
        myReader = AlriDor.Data.SqlPrikaz.ExecuteReader(mySelCmd, null);
        if (myReader.Read())
        {
          personalData.osCislo = AlriDor.Data.GetNullOrData.GetDecimal(myReader, "os_cislo", Decimal.Zero);
          personalData.jmeno = AlriDor.Data.GetNullOrData.GetString(myReader, "jmeno", true);
          personalData.prijmeni = AlriDor.Data.GetNullOrData.GetString(myReader, "prijmeni", true);
          personalData.rodneJmeno = AlriDor.Data.GetNullOrData.GetString(myReader, "rodne_jmeno", true);
          personalData.datumNastupu = (DateTime)AlriDor.Data.GetNullOrData.GetDateTime(myReader, "z_datum_nastupu");
          personalData.datumVystupu = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "datum_vystupu");
          personalData.stPrisl = AlriDor.Data.GetNullOrData.GetString(myReader, "st_prisl", true);
          personalData.rodneCislo = AlriDor.Data.GetNullOrData.GetString(myReader, "rodne_cislo", true);
        }
      }
      finally
      {
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
            myReader.Close();
          myReader.Dispose();
        }
      }
      return personalData;
    }

    private void _GetValidityProperty(WorkPosition aWp, ref DateTime? aDateFrom, ref DateTime? aDateTo)
    {
      // The earliest systemizace datum_od for the position is queried on every call, even when it
      // ends up unused.
      DateTime minDatumOd = SqlPrikaz.ExecuteScalarDateTime("SELECT MIN(datum_od) FROM systemizace WHERE id_pracmist = " + aWp.idPracMist, DateTime.MinValue);
      // Values already set by the caller win. Next come the position's own validity dates. Last,
      // the earliest systemization start is used for the start, with MinValue when none exists,
      // and MaxValue for the end. Example: no department start and no position start give the
      // earliest datum_od of the position.
      aDateFrom = aDateFrom ?? aWp.platnostOd ?? minDatumOd;
      aDateTo = aDateTo ?? aWp.platnostDo ?? System.DateTime.MaxValue;
    }
    #endregion Package specific methods

    #endregion Private Methods

    #region Static Methods

    /// <summary>
    /// Vrací ID objektu doplněné zleva nulami na 8 znaků
    /// </summary>
    /// <param name="aObjId"></param>
    /// <returns></returns>
    public static string GetObjId(object aObjId)
    {
      // Null and whitespace-only input are returned without padding (null as ""). Other values are
      // left-padded with zeros to 8 characters, so 1234 becomes "00001234", while a value already
      // 8 or more characters long is unchanged.
      string ret = (aObjId == null) ? "" : aObjId.ToString();
      if (!String.IsNullOrWhiteSpace(ret))
      {
        ret = ret.PadLeft(8, '0');
      }
      return ret;
    }

    public static string GetWorkPositionID(int aIdWp)
    {
      return GetObjId(aIdWp);
    }

    /// <summary>
    /// Vrací datum ve formátu YYYYMMDD
    /// </summary>
    /// <param name="aDate"></param>
    /// <returns></returns>
    public static string GetFormatDate(DateTime? aDate)
    {
      if (aDate == null)
        return null;

      // A null date returns null rather than an empty string.
      return aDate.Value.ToString("yyyyMMdd");
    }

    /// <summary>
    /// Statická metoda pro účely převodu do SAP, které je nutné
    /// používat. Může se ale stát, že v budoucnu bude nutné vracet jiný plan variant
    /// </summary>
    /// <returns></returns>
    public static string GetPLVAR()
    {
      // Plan variant written to every infotype 1000 and 1001 record built here.
      return "01";
    }
    #endregion Static Methods

    #region Public Methods

    /// <summary>
    /// Vrací nezpracovaná data z DbArch
    /// </summary>
    /// <returns></returns>
    public List<DbArch> GetDbArchData()
    {
      List<DbArch> retList = new List<DbArch>();

      // Fixed lower bound for the change date of log entries that are considered.
      string datumOd = SqlPrikaz.DateTimeToString(new DateTime(2017, 1, 6));
      string cis_org_utvar = "'naz_pracmist'";
      // Selects pending insert, update and delete log entries for prac_mist (naz_pracmist or no
      // column), for systemizace, and for prac_mist_atrib rows whose condition mentions attribute
      // 40. The attribute-40 pattern requires a space after the number, so 400 does not match. Ids
      // already in dbarch_process for SAP_Mirotra with zpracovano 0 or 1 are excluded. The results
      // are ordered by id.
      string mySelCmd = "SELECT id, os_cislo, cislo_pom, tabulka, sloupec, druh_zmeny, old_hodnota, new_hodnota, podminka, datum_zmeny, cas_zmeny, upres_zdroje, v_obdobi "
        + "FROM dbarch WHERE zapis = 0 AND druh_zmeny IN('I', 'U', 'D') AND ( "
        + "(tabulka = 'prac_mist' AND (sloupec IN(" + cis_org_utvar + ") OR sloupec IS NULL OR sloupec = '')) OR (tabulka = 'systemizace') "
        + "OR (tabulka = 'prac_mist_atrib' AND (sloupec <> 'pripojit' OR sloupec IS NULL) AND (podminka LIKE '%cis_atributu=40 %')) ) "
        + "AND datum_zmeny >= " + datumOd + " AND zdroj_zmeny NOT IN ('MU', 'BZ') "
        + "AND id NOT IN (SELECT id_dbarch FROM dbarch_process WHERE (zpracovano = '0' OR zpracovano = '1') "
        + "AND aplikace = 'SAP_Mirotra') AND zdroj_zmeny NOT IN ('MU', 'BZ') ORDER BY id";

      IDataReader myReader = null;
      try
      {
        myReader = SqlPrikaz.ExecuteReader(mySelCmd, null);
        while (myReader.Read())
        {
          DbArch dbArch = new DbArch();
          dbArch.id = GetNullOrData.GetInt32(myReader, "id", 0);
          dbArch.osCislo = GetNullOrData.GetDecimal(myReader, "os_cislo");
          dbArch.cisloPom = GetNullOrData.GetInt16(myReader, "cislo_pom");
          dbArch.tabulka = GetNullOrData.GetString(myReader, "tabulka", true);
          dbArch.sloupec = GetNullOrData.GetString(myReader, "sloupec", true);
          dbArch.druhZmeny = GetNullOrData.GetString(myReader, "druh_zmeny", true);
          dbArch.oldHodnota = GetNullOrData.GetString(myReader, "old_hodnota", true);
          dbArch.newHodnota = GetNullOrData.GetString(myReader, "new_hodnota", true);
          dbArch.podminka = GetNullOrData.GetString(myReader, "podminka", true);
          dbArch.datumZmeny = GetNullOrData.GetDateTime(myReader, "datum_zmeny", default(DateTime));
          dbArch.casZmeny = GetNullOrData.GetString(myReader, "cas_zmeny", "", true);
          dbArch.vObdobi = GetNullOrData.GetDateTime(myReader, "v_obdobi", default(DateTime));

          // For job-history entries the stored condition is reduced to its os_cislo=, cislo_pom=
          // and platnost_od= tokens, joined with " AND ". Example: "os_cislo=5 and cislo_pom=1 and
          // x=2" becomes "os_cislo=5 AND cislo_pom=1".
          if (dbArch.tabulka == "prac_postup")
          {
            // Z podmínky ponechám pouze položky os_cislo, cislo_pom a platnost_od
            string[] parts = dbArch.podminka.Split(' ');
            string part2 = "";
            foreach (string part in parts)
            {
              if (part.Contains("os_cislo=") || part.Contains("cislo_pom=") || part.Contains("platnost_od="))
              {
                if (part2.Length > 0) part2 += " AND ";
                part2 += part;
              }
            }
            dbArch.podminka = part2;
          }
          retList.Add(dbArch);
        }
      }
      finally
      {
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
            myReader.Close();
          myReader.Dispose();
        }
      }

      return retList;
    }

    /// <summary>
    /// Vrací nezpracovaná data z DbArch
    /// </summary>
    /// <returns></returns>
    private List<AlriDor.DbChangeData.ChangeData> _GetRawChangeData()
    {
      // The top-level criteria take insert, update and delete changes from the fixed start date
      // onward. The list of OrSearchCriteria names, for each watched table, the columns, change
      // kinds or custom condition to match.
      AlriDor.DbChangeData.SearchCriteria _searchCriteria = new AlriDor.DbChangeData.SearchCriteria();
      _searchCriteria.OrSearchCriteria = new List<AlriDor.DbChangeData.SearchCriteria>();
      _searchCriteria.ZmenyOd = new DateTime(2017, 1, 6);
      _searchCriteria.DruhZmeny = new string[] { "I", "U", "D" };

      // Do orsearchu dávám jednotlivé tabulky a sloupce, které hlídám
      AlriDor.DbChangeData.SearchCriteria OrSearchCriteria = new AlriDor.DbChangeData.SearchCriteria();
      OrSearchCriteria.Tabulka = new string[] { "prac_pom" };
      OrSearchCriteria.Sloupec = new string[] { "datum_nastupu", "datum_ukonc", "id_pracmist" };
      _searchCriteria.OrSearchCriteria.Add(OrSearchCriteria);

      // Do orsearchu dávám jednotlivé tabulky a sloupce, které hlídám
      OrSearchCriteria = new AlriDor.DbChangeData.SearchCriteria();
      OrSearchCriteria.Tabulka = new string[] { "prac_mist" };
      OrSearchCriteria.Sloupec = new string[] { "naz_pracmist" };
      _searchCriteria.OrSearchCriteria.Add(OrSearchCriteria);

      OrSearchCriteria = new AlriDor.DbChangeData.SearchCriteria();
      OrSearchCriteria.Tabulka = new string[] { "systemizace" };
      _searchCriteria.OrSearchCriteria.Add(OrSearchCriteria);

      OrSearchCriteria = new AlriDor.DbChangeData.SearchCriteria();
      OrSearchCriteria.Tabulka = new string[] { "prac_mist_atrib" };
      // The attribute-40 pattern again needs a trailing space, so changes to other attributes
      // whose number merely begins with 40 do not match.
      OrSearchCriteria.VlastniPodminka = "(sloupec <> 'pripojit' OR sloupec IS NULL) AND (podminka LIKE '%cis_atributu=40 %')";
      _searchCriteria.OrSearchCriteria.Add(OrSearchCriteria);

      OrSearchCriteria = new AlriDor.DbChangeData.SearchCriteria();
      OrSearchCriteria.Tabulka = new string[] { "timer_data" };
      _searchCriteria.OrSearchCriteria.Add(OrSearchCriteria);

      OrSearchCriteria = new AlriDor.DbChangeData.SearchCriteria();
      OrSearchCriteria.DruhZmeny = new string[] { "U" };
      OrSearchCriteria.Tabulka = new string[] { "stred" };
      OrSearchCriteria.Sloupec = new string[] { "id_str" };
      _searchCriteria.OrSearchCriteria.Add(OrSearchCriteria);

      string nl = Environment.NewLine; // any new line character (due to formating the sql string)
      
      // "id > 0" gives the condition a base, so each following fragment can start with AND.
      string sqlPodminka = @"id > 0" + nl;
      // Ignoruji položky, které jsou již zpracované
      sqlPodminka += @" AND id NOT IN (SELECT id_dbarch FROM dbarch_process WHERE (zpracovano = '0' OR zpracovano = '1') " + nl;
      sqlPodminka += @"   AND aplikace = 'SAP_Mirotra')" + nl;
      sqlPodminka += @" AND zdroj_zmeny NOT IN ('MU', 'BZ')" + nl;
      // Log entries already recorded for this application as processed or in progress are skipped,
      // and so are the MU and BZ change sources.
      _searchCriteria.VlastniPodminka = sqlPodminka;

      AlriDor.DbChangeData.DbChangeData changeData = new AlriDor.DbChangeData.DbChangeData();
      List<AlriDor.DbChangeData.ChangeData> dbArchList = changeData.GetData(_searchCriteria, null);
      
      return dbArchList;
    }

    private List<AlriDor.DbChangeData.ChangeData> GetChangeData()
    {
      // Timer entries are converted into prac_pom.id_pracmist changes and dropped when the
      // conversion returns null; other entries pass through unchanged. Entries whose PlatnostOd
      // lies after the current moment (DateTime.Now, with time) are filtered out before returning.
      List<AlriDor.DbChangeData.ChangeData> retList = new List<AlriDor.DbChangeData.ChangeData>();

      // One DbChangeData instance serves all timer conversions in the loop.
      AlriDor.DbChangeData.DbChangeData changeData = new AlriDor.DbChangeData.DbChangeData();

      foreach (AlriDor.DbChangeData.ChangeData aktual in _GetRawChangeData())
      {
        if (aktual.Tabulka == "timer_data")
        {
          // U timerů řeším jen cw - ovlivňuje změnu prac. místa
          AlriDor.DbChangeData.TableAndColumns konkrObjekt = new AlriDor.DbChangeData.TableAndColumns("prac_pom", new string[] { "id_pracmist" });
          AlriDor.DbChangeData.ChangeData zaznam = changeData.GetChangeDataFromTimerData(aktual, konkrObjekt);
          if (zaznam != null)
          {
            retList.Add(zaznam);
          }
        }
        else
        {
          retList.Add(aktual);
        }
      }
      // Záznamy s platností v budoucnosti nezpracovávám
      return retList.FindAll(x => x.PlatnostOd <= DateTime.Now);
    }

    /// <summary>
    /// Vrací letmá data pro SAP Mirotra o zaměstnancích
    /// </summary>
    /// <param name="aCondition"></param>
    /// <returns></returns>
    public List<Employee> GetEmployeeData(string aCondition = "")
    {
      List<Employee> retList = new List<Employee>();
      
      string mySelCmd = "SELECT z.os_cislo, z.jmeno, z.prijmeni, z.rodne_jmeno, z.datum_nastupu AS z_datum_nastupu, z.datum_vystupu, z.rodne_cislo, "
          + "sp.kod_znakovy2 AS st_prisl FROM pracovnici z "
          + "LEFT OUTER JOIN cis_st_prisl sp ON sp.kod_ciselny = z.st_prisl "
          + "WHERE 1 = 1";

      // aCondition is appended straight after "WHERE 1 = 1", so it must begin with a space and
      // AND, e.g. " AND z.os_cislo = 5"; an empty condition returns every employee ordered by
      // personal number.
      mySelCmd += aCondition + " ORDER BY z.os_cislo";

      IDataReader myReader = null;
      try
      {
        myReader = AlriDor.Data.SqlPrikaz.ExecuteReader(mySelCmd, null);
        while (myReader.Read())
        {
          Employee zamestnanec = new Employee();
          decimal osCislo = AlriDor.Data.GetNullOrData.GetDecimal(myReader, "os_cislo", Decimal.Zero);
          
          PersonalData personalData = new PersonalData();
          personalData.osCislo = AlriDor.Data.GetNullOrData.GetDecimal(myReader, "os_cislo", Decimal.Zero);
          personalData.jmeno = AlriDor.Data.GetNullOrData.GetString(myReader, "jmeno", true);
          personalData.prijmeni = AlriDor.Data.GetNullOrData.GetString(myReader, "prijmeni", true);
          personalData.rodneJmeno = AlriDor.Data.GetNullOrData.GetString(myReader, "rodne_jmeno", true);
          personalData.datumNastupu = (DateTime)AlriDor.Data.GetNullOrData.GetDateTime(myReader, "z_datum_nastupu");
          personalData.datumVystupu = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "datum_vystupu");
          personalData.stPrisl = AlriDor.Data.GetNullOrData.GetString(myReader, "st_prisl", true);
          personalData.rodneCislo = AlriDor.Data.GetNullOrData.GetString(myReader, "rodne_cislo", true);
          zamestnanec.personalData = personalData;

          // Contracts are read per employee while the employee reader is still open. An employee
          // with no contract that has a work position still appears, with an empty contract list.
          List<Contract> contractDataList = _GetContractData(osCislo);
          zamestnanec.contractData = contractDataList;

          retList.Add(zamestnanec);
        }
      }
      finally
      {
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
            myReader.Close();
          myReader.Dispose();
        }
      }

      return retList;
    }

    /// <summary>
    /// Vrací smlouvu pro zadaného zaměstnance
    /// </summary>
    /// <param name="aPersonalNumber"></param>
    /// <param name="aCondition"></param>
    /// <returns></returns>
    private List<Contract> _GetContractData(decimal aPersonalNumber, string aCondition = "")
    {
      // Reads the employee's contracts ordered by contract number, joined to prac_mist for the
      // position number. The current job history then overrides the position, and contracts left
      // without a position id are dropped.
      List<Contract> retList = new List<Contract>();
      string mySelCmd = "SELECT ppv.os_cislo, ppv.cislo_pom, ppv.datum_nastupu AS ppv_datum_nastupu, ppv.datum_ukonc, "
          + "ppv.id_pracmist, ppv.skup_prac, pm.cis_pracmist "
          + "FROM prac_pom ppv LEFT OUTER JOIN prac_mist pm ON pm.id_pracmist = ppv.id_pracmist "
          + " WHERE ppv.os_cislo = " + aPersonalNumber;

      // aCondition is appended after the personal-number filter, so it needs a leading space and
      // AND like the one the single-contract overload passes.
      mySelCmd += aCondition + " ORDER BY ppv.cislo_pom";

      IDataReader myReader = null;
      try
      {
        myReader = AlriDor.Data.SqlPrikaz.ExecuteReader(mySelCmd, null);
        while (myReader.Read())
        {
          Contract data = new Contract();
          data.osCislo = AlriDor.Data.GetNullOrData.GetDecimal(myReader, "os_cislo", Decimal.Zero);
          data.cisloPom = AlriDor.Data.GetNullOrData.GetInt16(myReader, "cislo_pom", -1);
          data.datumNastupu = (DateTime)AlriDor.Data.GetNullOrData.GetDateTime(myReader, "ppv_datum_nastupu");
          data.datumUkonceni = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "datum_ukonc");
          data.idPracMist = AlriDor.Data.GetNullOrData.GetInt32(myReader, "id_pracmist");
          data.cisPracMist = AlriDor.Data.GetNullOrData.GetString(myReader, "cis_pracmist", true);
          data.skupPrac = AlriDor.Data.GetNullOrData.GetString(myReader, "skup_prac", true);

          // Pracovní místo beru z aktuálního pracovního postupu; smlouva bez pracovního místa se do SAPu nepředá
          int? pracmistId;
          // When no current job-history position is found, the contract keeps the id_pracmist and
          // cis_pracmist read from prac_pom and prac_mist.
          if (Prac_postup.Id_pracmist(Prac_postup.Get(data.osCislo, data.cisloPom, DateTime.Today), out pracmistId))
          {
            if (pracmistId.HasValue)
            {
              PracovniMista.PracMisto wp = new PracovniMista.PracMisto(pracmistId.Value);
              // cisPracMist is replaced by the position's Nazev, so after an override it holds
              // that value instead of the cis_pracmist column.
              data.idPracMist = pracmistId;
              data.cisPracMist = wp.Nazev;
            }
          }

          if (data.idPracMist != null)
          {
            retList.Add(data);
          }
        }
      }
      finally
      {
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
            myReader.Close();
          myReader.Dispose();
        }
      }

      return retList;
    }

    /// <summary>
    /// Vrací smlouvu na kterou se daný zaměstnanec přijímá
    /// </summary>
    /// <param name="aPersonalNumber"></param>
    /// <param name="aContractNumber"></param>
    /// <returns></returns>
    public Contract _GetContractData(decimal aPersonalNumber, short aContractNumber)
    {
      // Returns the first matching contract, or null when the contract is missing or was dropped
      // for lacking a work position.
      List<Contract> hes = _GetContractData(aPersonalNumber, " AND ppv.cislo_pom = " + aContractNumber);
      if (hes.Count <= 0)
      {
        return null;
      }
      return hes[0];
    }

    /// <summary>
    /// Vrací data pro první subtyp PA 0000
    /// </summary>
    /// <param name="aData"></param>
    /// <returns></returns>
    public HRMD_A07E1P0000 GetData_Infotype0000(PersonalData aData)
    {
      // Validity runs from the employee's entry date to the exit date, with no exit giving
      // "99991231". The action type and both status fields are fixed values.
      return new HRMD_A07E1P0000
      {
        PERNR = GetObjId(aData.osCislo),
        INFTY = "0000",
        ENDDA = _GetEndDate(aData.datumVystupu),
        BEGDA = _GetStartDate(aData.datumNastupu),
        AEDTM = _GetAEDTM(),
        UNAME = _GetUNAME(),
        MASSN = "01",
        STAT2 = "3",
        STAT3 = "1"
      };
    }

    /// <summary>
    /// Vrací data pro první subtyp PA 0000
    /// </summary>
    /// <param name="aData"></param>
    /// <param name="aActionType"></param>
    /// <returns></returns>
    public HRMD_A07E1P0000 GetData_Infotype0000(Contract aData, string aActionType)
    {
      // Same record shape as the PersonalData overload, but the dates come from the contract and
      // the action type from the caller.
      return new HRMD_A07E1P0000
      {
        PERNR = GetObjId(aData.osCislo),
        INFTY = "0000",
        ENDDA = _GetEndDate(aData.datumUkonceni),
        BEGDA = _GetStartDate(aData.datumNastupu),
        AEDTM = _GetAEDTM(),
        UNAME = _GetUNAME(),
        MASSN = aActionType,
        STAT2 = "3",
        STAT3 = "1"
      };
    }

    /// <summary>
    /// Vrací data pro první subtyp PA 0002
    /// </summary>
    /// <param name="aData"></param>
    /// <returns></returns>
    public HRMD_A07E1P0002 GetData_Infotype0002(PersonalData aData)
    {
      HRMD_A07E1P0002 ret = new HRMD_A07E1P0002();
      // The birth date is derived from the personal identity number by F_RodneCislo.DatumNarozeni
      // rather than read from a column.
      string date = GetFormatDate(F_RodneCislo.DatumNarozeni(aData.rodneCislo));

      ret.PERNR = GetObjId(aData.osCislo);
      ret.INFTY = "0002";
      ret.ENDDA = _GetEndDate(aData.datumVystupu);
      ret.BEGDA = _GetStartDate(aData.datumNastupu);
      ret.AEDTM = _GetAEDTM();
      ret.UNAME = _GetUNAME();
      ret.NACHN = aData.prijmeni;
      ret.NAME2 = aData.rodneJmeno;
      ret.VORNA = aData.jmeno;
      // Birth country and language are fixed; nationality comes from st_prisl, the register code
      // selected by the employee queries.
      ret.GBDAT = date;
      ret.GBLND = "CZ";
      ret.NATIO = aData.stPrisl;
      ret.SPRSL = "C";

      return ret;
    }

    /// <summary>
    /// Vrací pracovní zařazení určená k exportu do SAPu - pro každou smlouvu zaměstnance všechna její zařazení na pracovní místa
    /// </summary>
    /// <param name="aData"></param>
    /// <param name="aDate"></param>
    /// <returns></returns>
    public List<HRMD_A07E1P0001> GetData_Infotype0001(Employee aData, DateTime aDate)
    {
      // Produces one 0001 record for every merged placement of every contract in
      // aData.contractData. aDate plays no part in choosing the placements.
      List<HRMD_A07E1P0001> retList = new List<HRMD_A07E1P0001>();

      foreach (Contract activeContract in aData.contractData)
      {
        decimal osCislo = activeContract.osCislo;
        short cisloPom = activeContract.cisloPom;
        // Záměrně zde nepůjde o aDate, protože správně by se se nemělo zadat datum ke 
        // kterému se zařazení vyhodnocuje, ale vrstě datum do a od - je to nutné pro první subtyp pro první relation type
        DateTime? datum = null;
        // datum is null here, so _GetJobPlacements returns every placement of the contract, past
        // and current.
        List<JobPlacement> jobPlacementAll = _GetJobPlacements(osCislo, cisloPom, datum);
        foreach (JobPlacement activeJobPlacement in jobPlacementAll)
        {
          // The department is looked up as of the placement's end, or as of today for an
          // open-ended placement.
          datum = activeJobPlacement.PlatnostDo ?? DateTime.Today;

          HRMD_A07E1P0001 data = new HRMD_A07E1P0001();
          // IdJob is cast to int for the department lookup and for PLANS; placements are only
          // created after the position id parsed as an integer.
          Department aktuální_WP = GetDepartment((int)activeJobPlacement.IdJob, (DateTime)datum);

          data.PERNR = GetObjId(aData.personalData.osCislo);
          data.INFTY = "0001";
          data.ENDDA = _GetEndDate(activeJobPlacement.PlatnostDo);
          data.BEGDA = _GetStartDate(activeJobPlacement.PlatnostOd);
          data.AEDTM = _GetAEDTM();
          data.UNAME = _GetUNAME();
          data.WERKS = "1000";
          // PERSG reflects the contract's status today, so every historical placement of one
          // contract gets the same value.
          data.PERSG = _GetPERSG(aData.personalData.osCislo, activeContract.cisloPom);
          data.PERSK = "01";
          // Without a department for the position, ORGEH is left unset rather than filled with an
          // empty ID.
          if (aktuální_WP != null)
          {
            data.ORGEH = GetObjId(aktuální_WP.cisOJ); // na OJ 
          }
          data.PLANS = GetWorkPositionID((int)activeJobPlacement.IdJob);
          // SNAME is cut to 30 characters and ENAME to 40, both in "SURNAME NAME" upper-case form.
          data.SNAME = _GetName(aData.personalData.jmeno, aData.personalData.prijmeni, 30);
          data.ENAME = _GetName(aData.personalData.jmeno, aData.personalData.prijmeni, 40);
          data.OTYPE = "S";
          data.BUKRS = "1000";
          data.VDSK1 = "1000";
          data.BTRTL = "1000";
          data.ABKRS = "01";

          retList.Add(data);
        }
      }

      return retList;
    }

    /// <summary>
    /// Vrací data pro infotyp 1000 pro Pracovní místo
    /// </summary>
    /// <param name="aData"></param>
    /// <returns></returns>
    public HRMD_A07E1P1000 GetData_Infotype1000(WorkPosition aData)
    {
      // Describes a work position object: the object type comes from the ObjectType enum
      // description, the object id is the zero-padded position id, and null validity becomes open
      // start or end.
      HRMD_A07E1P1000 ret = new HRMD_A07E1P1000();
      ret.INFTY = "0001";
      ret.PLVAR = MirotraSAP_Data.GetPLVAR();
      ret.OTYPE = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.WorkPosition);
      ret.OBJID = MirotraSAP_Data.GetWorkPositionID(aData.idPracMist);

      // This assignment replaces the earlier INFTY value, so the record is sent as infotype 1000.
      ret.INFTY = "1000";
      ret.BEGDA = _GetStartDate(aData.platnostOd);
      ret.ENDDA = _GetEndDate(aData.platnostDo);
      ret.AEDTM = _GetAEDTM();
      ret.UNAME = _GetUNAME();
      ret.REASN = "";
      ret.SHORT = aData.cisPracMist;
      ret.STEXT = aData.nazPracMist;
      ret.ISTAT = "1";
      ret.LANGU = "C";

      return ret;
    }

    /// <summary>
    /// Vrací data pro infotyp 1000 pro Organizační jednotku
    /// </summary>
    /// <returns></returns>
    public HRMD_A07E1P1000 GetData_Infotype1000(Department aData)
    {
      HRMD_A07E1P1000 ret = new HRMD_A07E1P1000();
      ret.INFTY = "0001";
      ret.PLVAR = MirotraSAP_Data.GetPLVAR();
      ret.OTYPE = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.Department);
      // The object id is the department number padded to 8 characters; SHORT keeps the unpadded
      // number.
      ret.OBJID = MirotraSAP_Data.GetObjId(aData.cisOJ);

      ret.INFTY = "1000";
      ret.BEGDA = _GetStartDate(aData.platnostOd);
      ret.ENDDA = _GetEndDate(aData.platnostDo);
      ret.AEDTM = _GetAEDTM();
      ret.UNAME = _GetUNAME();
      ret.SHORT = aData.cisOJ;
      ret.STEXT = aData.nazevOJ;
      ret.ISTAT = "1";
      ret.LANGU = "C";

      return ret;

    }

    /// <summary>
    /// Vrací data pro infotyp 1000 pro Nákladové středisko
    /// </summary>
    /// <returns></returns>
    public HRMD_A07E1P1000 GetData_Infotype1000(CostCenter aData)
    {
      // Same layout as the other infotype 1000 builders; the cost center number is padded for
      // OBJID and left as is in SHORT.
      HRMD_A07E1P1000 ret = new HRMD_A07E1P1000();
      ret.INFTY = "0001";
      ret.PLVAR = MirotraSAP_Data.GetPLVAR();
      ret.OTYPE = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.CostCenter);
      ret.OBJID = MirotraSAP_Data.GetObjId(aData.cisNS);

      ret.INFTY = "1000";
      ret.BEGDA = _GetStartDate(aData.platnostOd);
      ret.ENDDA = _GetEndDate(aData.platnostDo);
      ret.AEDTM = _GetAEDTM();
      ret.UNAME = _GetUNAME();
      ret.SHORT = aData.cisNS;
      ret.STEXT = aData.nazevNS;
      ret.ISTAT = "1";
      ret.LANGU = "C";

      return ret;
    }

    /// <summary>
    /// Vrací seznam systemizovaných pracovních míst
    /// </summary>
    /// <param name="aCondition"></param>
    /// <returns></returns>
    public List<WorkPosition> GetWorkPositionList(string aCondition = "")
    {
      List<WorkPosition> retList = new List<WorkPosition>();

      // The hierarchy list only sets JePlatneVSystemizaci; positions missing from it are still
      // returned.
      int idSyst = _GetIdOrgHierarchy();
      List<int> listSyst = _GetWorkPositionListInOrgHierarchy(idSyst, _AktDate);

      // Every prac_mist row with systemovy_typ 3 is read. aCondition is appended after a space, so
      // it should start with AND when used.
      string mySelCmd = "SELECT pm.id_pracmist, pm.cis_pracmist, pm.naz_pracmist, pm.id_predka, pm.datum_od, pm.datum_do " +
          "FROM prac_mist pm WHERE systemovy_typ = 3";
      // Zde nesmí být pouze k aktuální systemizaci a zároveň nebude datu aktuální!!! 
      // Zadám pouze systemovy_typ a datum.
      mySelCmd += @" " + aCondition;

      mySelCmd += " ORDER BY id_pracmist";
      IDataReader myReader = null;
      try
      {
        myReader = AlriDor.Data.SqlPrikaz.ExecuteReader(mySelCmd, null);
        while (myReader.Read())
        {
          int idWp = AlriDor.Data.GetNullOrData.GetInt32(myReader, "id_pracmist", 0);
          WorkPosition workPosition = new WorkPosition();
          workPosition.idPracMist = idWp;
          workPosition.cisPracMist = AlriDor.Data.GetNullOrData.GetString(myReader, "cis_pracmist", true);
          workPosition.nazPracMist = AlriDor.Data.GetNullOrData.GetString(myReader, "naz_pracmist", true);
          workPosition.platnostOd = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "datum_od");
          workPosition.platnostDo = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "datum_do");
          // A List.Contains lookup per position; the list is built as of _AktDate.
          workPosition.JePlatneVSystemizaci = listSyst.Contains(idWp);
          retList.Add(workPosition);
        }
      }

      finally
      {
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
            myReader.Close();
          myReader.Dispose();
        }
      }
  
      return retList;
    }

    /// <summary>
    /// Vrací seznam organizačních jednotek
    /// </summary>
    /// <returns></returns>
    public List<Department> GetDepartmentList()
    {
      List<Department> retList = new List<Department>();

      // Every department in the CisOrgUtvar register becomes one Department, whether or not it is
      // used in the current systemization.
      DataTable cisOrg_utvar = AlriDor.Ciselniky.CisOrgUtvar.VsechnyOj();

      // Attribute-40 values of the positions valid today in the current systemization decide which
      // departments count as placed.
      int idSyst = _GetIdOrgHierarchy();

      // V položkách organizčních jednotek vytáhnu seznam všech pracmist, které jsou platné
      List<int> listSyst = _GetWorkPositionListInOrgHierarchy(idSyst, DateTime.Today);

      // Získám atributy pracmist v aktuální systemizaci s typem atributu = položka organizační jednotky
      PracovniMista.PracMistAtrib atributy = new PracovniMista.PracMistAtrib(listSyst, new List<short>() { (short)40 }
        , null, DateTime.Today, null, false);

      foreach (DataRow row in cisOrg_utvar.Rows)
      {
        var retObj = new Department();
        retObj.jeVSystemizaci = false;
        retObj.cisOJ = row["cislo"].ToString();
        retObj.nazevOJ = row["nazev"].ToString();
        // Null validity is replaced here with MinValue and MaxValue rather than kept as null; SAP
        // dates come out as "00010101" and "99991231" either way.
        retObj.platnostOd = (row["platnost_od"] == DBNull.Value) ? DateTime.MinValue : Convert.ToDateTime(row["platnost_od"]);
        retObj.platnostDo = (row["platnost_do"] == DBNull.Value) ? DateTime.MaxValue : Convert.ToDateTime(row["platnost_do"]);

        // Vyberu OJ, které jsou platné v aktuální systemizaci
        listSyst = atributy.AtributyList.FindAll(x => x.Hodnota == retObj.cisOJ).Select(y => y.IdPracmist).ToList();

        if (listSyst.Count > 0)
        {
          retObj.jeVSystemizaci = true;
          // The superior department is resolved from the first matching position only.
          retObj.nadrizOJ = _GetSuperiorDepartmentNumber(retObj.cisOJ, listSyst[0]);
        }
        retList.Add(retObj);
      }

      return retList;
    }

    /// <summary>
    /// Vrací seznam Nákladových středisek
    /// </summary>
    /// <returns></returns>
    public List<CostCenter> GetCostCenterList()
    {
      List<CostCenter> retList = new List<CostCenter>();

      // Every row of stred is returned unfiltered; null validity dates stay null and turn into
      // open bounds when the cost center is exported.
      string mySelCmd = "SELECT str, nazev, plati_od, plati_do FROM stred";

      IDataReader myReader = null;
      try
      {
        myReader = AlriDor.Data.SqlPrikaz.ExecuteReader(mySelCmd, null);
        while (myReader.Read())
        {
          CostCenter ns = new CostCenter();
          ns.cisNS = AlriDor.Data.GetNullOrData.GetString(myReader, "str", true);
          ns.nazevNS = AlriDor.Data.GetNullOrData.GetString(myReader, "nazev", true);
          ns.platnostOd = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "plati_od");
          ns.platnostDo = AlriDor.Data.GetNullOrData.GetDateTime(myReader, "plati_do");

          retList.Add(ns);
        }
      }

      finally
      {
        if (myReader != null)
        {
          if (myReader.IsClosed == false)
            myReader.Close();
          myReader.Dispose();
        }
      }

      return retList;
    }

    /// <summary>
    /// Vrací pořízená data pro relation type 002 (Reporting Structure) pro 1001 infotype pro aData objekt
    /// </summary>
    /// <param name="aData"></param>
    /// <returns></returns>
    public HRMD_A07E1P1001 GetRelationship002(Department aData)
    {
      // Links a department to its superior department with direction "A". An empty or null
      // nadrizOJ gives an empty SOBID, because GetObjId does not pad blank values.
      return new HRMD_A07E1P1001()
      {
        PLVAR = MirotraSAP_Data.GetPLVAR(),
        OTYPE = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.Department),
        OBJID = MirotraSAP_Data.GetObjId(aData.cisOJ),
        INFTY = "1001",
        RSIGN = "A",
        RELAT = "002",
        BEGDA = _GetStartDate(aData.platnostOd),
        ENDDA = _GetEndDate(aData.platnostDo),
        AEDTM = _GetAEDTM(),
        UNAME = _GetUNAME(),
        SCLAS = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.Department),
        SOBID = MirotraSAP_Data.GetObjId(aData.nadrizOJ),
        ISTAT = "1"
      };
    }

    /// <summary>
    /// Získá pro zadanýho zaměstnance jeho smlouvy, u kterých vytvoří svazek Position-Person (008)
    /// </summary>
    /// <param name="aData"></param>
    /// <returns></returns>
    public List<HRMD_A07E1P1001> GetRelationShip008(Employee aData)
    {
      // Builds one person-to-position link with direction "B" for each contract in
      // aData.contractData.
      List<HRMD_A07E1P1001> retList = new List<HRMD_A07E1P1001>();
      foreach (Contract jobPlacement in aData.contractData)
      {
        HRMD_A07E1P1001 data = new HRMD_A07E1P1001();
        data.PLVAR = MirotraSAP_Data.GetPLVAR();
        data.OTYPE = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.Employee);
        data.OBJID = MirotraSAP_Data.GetObjId(aData.personalData.osCislo);
        data.INFTY = "1001";
        data.RSIGN = "B";
        data.RELAT = "008";
        // The link dates are the employee's entry and exit dates, not the contract's.
        data.BEGDA = _GetStartDate(aData.personalData.datumNastupu);
        data.ENDDA = _GetEndDate(aData.personalData.datumVystupu);
        data.AEDTM = _GetAEDTM();
        data.UNAME = _GetUNAME();
        data.SCLAS = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.WorkPosition);
        // The cast needs a position id on every contract; contracts from _GetContractData have
        // one, because contracts without it are dropped there.
        data.SOBID = MirotraSAP_Data.GetWorkPositionID((int)jobPlacement.idPracMist);
        data.ISTAT = "1";

        retList.Add(data);
      }

      return retList;
    }

    /// <summary>
    /// Vrací pořízená data pro relation type aBinding (003) do vazby Organizační jednotka-Místo (003) pro 1001 infotype pro aData objekt
    /// </summary>
    /// <param name="aWp"></param>
    /// <param name="aDate"></param>
    /// <param name="aBinding"></param>
    /// <returns></returns>
    public HRMD_A07E1P1001 GetRelationship003(WorkPosition aWp, DateTime aDate, string aBinding = "003")
    {
      // The department is resolved as of aDate. A position without a department gives null, so no
      // relationship record is built.
      var departament = GetDepartment(aWp.idPracMist, aDate);
      if (departament == null)
      {
        return null;
      }

      // The department's own validity is used first; missing bounds are filled by
      // _GetValidityProperty from the position and its earliest systemization start.
      DateTime? dateFrom = departament.platnostOd;
      DateTime? dateTo = departament.platnostDo;
      _GetValidityProperty(aWp, ref dateFrom, ref dateTo);
      
      return new HRMD_A07E1P1001()
      {
        PLVAR = MirotraSAP_Data.GetPLVAR(),
        OTYPE = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.WorkPosition),
        OBJID = MirotraSAP_Data.GetWorkPositionID(aWp.idPracMist), // HRP 1000
        INFTY = "1001",
        RSIGN = "A",
        RELAT = aBinding,
        BEGDA = _GetStartDate(dateFrom),
        ENDDA = _GetEndDate(dateTo),
        AEDTM = _GetAEDTM(),
        UNAME = _GetUNAME(),
        SCLAS = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.Department),
        SOBID = MirotraSAP_Data.GetObjId(departament.cisOJ),
        ISTAT = "1"
      };
    }

    /// <summary>
    /// Vrací pořízená data pro relation type 011 (Cost Center-WP) pro 1001 infotype pro aData objekt
    /// </summary>
    /// <param name="aWp"></param>
    /// <param name="aDate"></param>
    /// <returns></returns>
    public HRMD_A07E1P1001 GetRelationship011(WorkPosition aWp, DateTime aDate)
    {
      // Only aWp.idPracMist is passed on in practice: the cost center comes from attribute 1 of
      // the position loaded without a date, and null means no relationship is built.
      var costCenter = _GetCostCenter(aWp.idPracMist, aDate);
      if (costCenter == null)
      {
        return null;
      }

      DateTime? dateFrom = costCenter.platnostOd;
      DateTime? dateTo = costCenter.platnostDo;
      _GetValidityProperty(aWp, ref dateFrom, ref dateTo);

      return new HRMD_A07E1P1001()
      {
        PLVAR = MirotraSAP_Data.GetPLVAR(),
        OTYPE = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.WorkPosition),
        OBJID = MirotraSAP_Data.GetWorkPositionID(aWp.idPracMist),
        INFTY = "1001",
        RSIGN = "A",
        RELAT = "011",
        BEGDA = _GetStartDate(dateFrom),
        ENDDA = _GetEndDate(dateTo),
        AEDTM = _GetAEDTM(),
        UNAME = _GetUNAME(),
        SCLAS = AlriDor.Extensions.EnumExtensions.GetEnumDescription(ObjectType.CostCenter),
        SOBID = MirotraSAP_Data.GetObjId(costCenter.cisNS),
        ISTAT = "1"
      };
    }

    /// <summary>
    /// Vrací pořízená data pro relation type 012 do vazby Organizační jednotka-Místo pro 1001 infotype pro aData objekt
    /// </summary>
    /// <param name="aWp"></param>
    /// <param name="aDate"></param>
    /// <returns></returns>
    public HRMD_A07E1P1001 GetRelationship012(WorkPosition aWp, DateTime aDate)
    {
      // Produces the same position-to-department record as relationship 003, only with RELAT set
      // to "012".
      return GetRelationship003(aWp, aDate, "012");
    }

    /// <summary>
    /// Vrací TRUE, pokud je aIdWp vedoucím pracovním místem
    /// </summary>
    /// <param name="aIdWp"></param>
    /// <returns></returns>
    public bool IsWorkPositionLeader(int aIdWp)
    {
      PracovniMista.PracMisto wp = new PracovniMista.PracMisto(aIdWp);
      // Attribute 60 is trimmed, and a missing value stays null.
      string hodnota = wp.HodnotaAtributu(60)?.Trim();
      // The value is compared with "ano" ignoring case; any other value, or none, gives false.
      return hodnota != null ? hodnota.ToLower() == "ano" : false;
    }
    #endregion Public Methods

  }
  #endregion MirotraSAP_Data
}
