/*
 * Finds the superior work positions of a position or an employee on a date, and from them the
 * employment relations that hold those positions. Every public method ends up in Get(int,
 * DateTime, ref ArrayList). It reports at most one direct superior position id, taken either from
 * the structure of the position number or from the systemization tables. GetNadrizeneZam,
 * Nadrizeny and NejvyssikMistu call it repeatedly to climb the hierarchy, and NadrizenyJmeno
 * formats the holders found by Nadrizeny as names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using AlriDor.Prava;

namespace AlriDor.Systemizace
{
  /// <summary>
  /// Najde nadřízené pracovní místa.<br/>
  /// Záznamy se vloží do pole/listu anadrizene.
  /// </summary>
  public class NajdiNadrizenaMista
  {
    /// <summary>
    /// Najde nadřízené pracovní místa zadaného pracovníka.<br/>
    /// Záznamy se vloží do pole/listu anadrizene.
    /// </summary>
    /// <param name="os_cislo"></param>
    /// <param name="cislo_pom"></param>
    /// <param name="adatum"></param>
    /// <param name="anadrizene"></param>
    /// <returns>Počet nalezených nadřízných míst.</returns>
    public static int Get(Decimal os_cislo, short cislo_pom, DateTime adatum, ref ArrayList anadrizene) {
      // Resolves the position the relation occupies on adatum and delegates to the position
      // overload, which replaces the ref list rather than appending to it.
      return Get(Funkce.Prac_pom.Get_id_mista_den(os_cislo, cislo_pom, adatum), adatum, ref anadrizene);
    }

    /// <summary>
    /// Fills nadrizeni with the relations holding the direct superior positions of the employee. It
    /// uses one relation, or every relation the employee has on adatum when cislo_pom is null.
    /// Relations are appended as found.
    /// </summary>
    public static int GetNadrizeneZam(Decimal os_cislo, short? cislo_pom, DateTime adatum, List<StrPracPom> nadrizeni) {
      List<short> pom = new List<short>();
      if (cislo_pom != null) {
        pom.Add(cislo_pom.Value);
      }
      else {
          var poms = Funkce.Prac_pom.GetPomery(os_cislo, adatum);
          foreach(StrPracPom sPom in poms) {
            pom.Add(sPom.CisloPom);
          }
      }
      if (pom.Count > 0) {
        // The list is cleared only when there is at least one relation to search. With none, the
        // caller's list is left untouched and its current count is returned.
        nadrizeni.Clear();
        foreach (var p in pom) {
          ArrayList anadrizene = new ArrayList();
          Get(os_cislo, p, adatum, ref anadrizene);
          for (int i = 0; i < anadrizene.Count; i++) {
            // Each entry is a superior position id, and every relation holding that position on
            // adatum is collected.
            var zams = Funkce.Prac_pom.GetPomeryPodleMista(Convert.ToInt32(anadrizene[i]), adatum);
            foreach (StrPracPom zam in zams) {
              nadrizeni.Add(zam);
            }
          }
        }
      }
      return nadrizeni.Count;
    }


    /// <summary>
    /// Najde nadřízené pracovní místa zadaného pracovního místa.<br/>
    /// Záznamy se vloží do pole/listu anadrizene.
    /// </summary>
    /// <param name="aidMista"></param>
    /// <param name="adatum"></param>
    /// <param name="anadrizene"></param>
    /// <returns>Počet nalezených nadřízných míst.</returns>
    public static int Get(int aidMista, DateTime adatum, ref ArrayList anadrizene) {
      // The caller's list is always replaced by a new one, so any previous content is discarded
      // even when nothing is found.
      anadrizene = new ArrayList();

      // Fast path for the customer checked here when row rights are of type RB: the superior is
      // derived from the position number alone, without reading the systemization tables.
      if (Zakaznik.IsCurrent("DALRANIA") && Globals.RadkovePrava.TypPrav == RadpravaTyp.RB)
      {// ! rychlejší varianta RB
        string cislopm = PracMisto.CisloPM(aidMista);

        // Numbers shorter than 10 characters carry no hierarchy code, so no superior is reported.
        if(cislopm.Length < 10)
          return 0;

        // Characters after the tenth act as a suffix. A position whose suffix is not "01" answers
        // to the "01" position with the same ten-character code, e.g. 010203000005 looks up
        // 010203000001.
        if (cislopm.Substring(10) != "01")
        {
          int nad = PracMisto.IdMista(cislopm.Substring(0, 10) + "01", adatum);
          // An id of 0 is treated as not found, so nothing is added.
          if (nad != 0)
            anadrizene.Add(nad);
        }
        else
        {
          // For an "01" position the first ten characters are five two-digit levels, and the last
          // non-"00" pair among levels 4 down to 1 is reset to "00". E.g. for 010203000001: i=4
          // gives "00", i=3 gives "00", i=2 gives "03", so lvl=2 and the parent is 010200000001.
          // If levels 1 to 4 are all "00", lvl stays 0 and the first pair is cleared.
          int lvl = 0;
          int nad;

          for (int i = 4; i >= 1; i--)
          {
            if (cislopm.Substring(i * 2, 2) != "00")
            {
              lvl = i;
              break;
            }
          }

          nad = PracMisto.IdMista(cislopm.Substring(0, lvl * 2) + "00" + cislopm.Substring(lvl * 2 + 2), adatum);

          if(nad != 0)
            anadrizene.Add(nad);
        }
      }
      else{
      // Otherwise the superior is read from the non-draft (navrh = 0) systemization. Both the
      // systemization's validity and the position item's validity must include adatum, and a null
      // bound counts as open.
      using (IDataReader datar = SqlPrikaz.ExecuteReader(
        "select id_nadrizeny, systemizace.id_stromu, systemizace.id_systemizace " +
        " from systemizace, system_stromy, systemiz_podnik " +
        " where systemizace.id_pracmist = " + aidMista.ToString() + " and typ_polozky = 1 " +
        " and system_stromy.id_stromu = systemizace.id_stromu  " +
        "and systemiz_podnik.id_systemizace = systemizace.id_systemizace and navrh = 0 " +
        " and (systemiz_podnik.datum_od is null or systemiz_podnik.datum_od <=" + SqlPrikaz.DateTimeToString(adatum) + ") " +
        " and (systemiz_podnik.datum_do is null or systemiz_podnik.datum_do >=" + SqlPrikaz.DateTimeToString(adatum) + ") " +
        " and (systemizace.datum_od is null or systemizace.datum_od <=" + SqlPrikaz.DateTimeToString(adatum) + ") " +
        " and (systemizace.datum_do is null or systemizace.datum_do >=" + SqlPrikaz.DateTimeToString(adatum) + ")",
        null)) {
        // Only the first returned row is used.
        if (datar.Read()) {
          int? idnadriz = GetNullOrData.GetInt32(datar, 0);
          int? idStrom = GetNullOrData.GetInt32(datar, 1);
          int? idSystemiz = GetNullOrData.GetInt32(datar, 2);

          // With no direct superior recorded on the position, the superior of the tree it belongs
          // to is used. That is the type 4 item whose id_pracmist equals the tree id, in the same
          // systemization.
          if ((idnadriz == 0 || idnadriz == null) && idStrom.HasValue && idSystemiz.HasValue) {
              idnadriz = SqlPrikaz.ExecuteScalarInt32(
                  "select id_nadrizeny " +
                  " from systemizace " +
                  " where systemizace.id_pracmist = " + idStrom.ToString() + " and typ_polozky = 4 " +
                  " and systemizace.id_systemizace = " + idSystemiz.ToString() +
                  " and (systemizace.datum_od is null or systemizace.datum_od <=" + SqlPrikaz.DateTimeToString(adatum) + ") " +
                  " and (systemizace.datum_do is null or systemizace.datum_do >=" + SqlPrikaz.DateTimeToString(adatum) + ")"
              );
              // Only a positive id from the tree lookup is added.
              if (idnadriz > 0)
                anadrizene.Add(idnadriz);
          }
          else {
            anadrizene.Add(idnadriz);
          }
        }
        datar.Close();
      }
      }
      return anadrizene.Count;
    }  // Get

    /// <summary>
    /// Returns the relations holding the nearest occupied superior position of IdPM. Only the first
    /// superior from Get is followed; when nobody holds it, the search moves one level up and
    /// repeats. jenPrimy stops the search after the first level, and reaching a position with no
    /// superior ends it with whatever ret holds.
    /// </summary>
    public static List<Funkce.OSC_POMER> Nadrizeny(int IdPM, DateTime? Datum, bool jenPrimy = false)
    {
      var strPP = new List<StrPracPom>();
      var PMNad = new ArrayList();
      bool NalezenNadrizeny = false;
      var ret = new List<Funkce.OSC_POMER>();
      // A null date means today, without the time part.
      var datum = Datum == null ? DateTime.Now.Date : Datum.Value;

      do
      {
        Get(IdPM, datum, ref PMNad);
        if (PMNad.Count == 0)
          break;

        strPP = Prac_pom.GetPomeryPodleMista((int)PMNad[0], datum);

        if (strPP.Count != 0)
        {
          foreach (var pp in strPP)
          {
            // Every holder of that position is returned, each tagged with the position id.
            ret.Add(new OSC_POMER { Os_cislo = pp.OsCislo, Cislo_pom = pp.CisloPom, IdPracmista = (int)PMNad[0] });
          }
         NalezenNadrizeny =  true;
        }
        else
        {
          // The superior is unoccupied, so the next pass continues from it.
          IdPM = (int)PMNad[0];
        }

      } while ((!jenPrimy) && (!NalezenNadrizeny));

      return ret;
    }

    /// <summary>
    /// Joins the full names of the holders found by Nadrizeny with ", " and cuts off the trailing
    /// separator. With no holder, the result is an empty string.
    /// </summary>
    public static string NadrizenyJmeno(int IdPM, DateTime? Datum, bool jenPrimy = false)
    {
      var nadriz = Nadrizeny(IdPM, Datum, jenPrimy);
      string ret = "";

      if (nadriz.Count != 0)
      {
        foreach(var n in nadriz)
        {
          ret += Funkce.Pracovnik.CeleJmeno(n.Os_cislo) + ", ";
        }
        return ret.Substring(0, ret.Length - 2) ;
      }
      return ret;
    }

    /// <summary>
    /// Climbs through the first superior of each position until one has none, and returns that top
    /// position id. A position without a superior returns itself.
    /// </summary>
    public static long NejvyssikMistu(int id_mista, DateTime adatum) {
      int nejvyessi = id_mista;
      ArrayList nadrizene = new ArrayList();
      Get(id_mista, adatum, ref nadrizene);
      do {
        if (nadrizene.Count > 0) {
          nejvyessi = Convert.ToInt32(nadrizene[0]);
          nadrizene = new ArrayList();
          Get(nejvyessi, adatum, ref nadrizene);
        }
      } while (nadrizene.Count > 0);
      return nejvyessi;
    }
  }  // NajdiNadrizenaMista
}
