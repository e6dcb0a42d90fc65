using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;

namespace AlriDor.Systemizace
{
  /// <summary>
  /// Najde podřízené pracovníky.<br/>
  /// Záznamy se vloží do pole/listu apdodrizeni.
  /// </summary>
  public class NajdiPodrizeneZam
  {
    /// <summary>
    /// Najde podřízené pracovníky.<br/>
    /// Záznamy se vloží do pole/listu apdodrizeni.<br/>
    /// </summary>
    /// <param name="aos_cislo"></param>
    /// <param name="adatum"></param>
    /// <param name="apodrizeni"></param>
    /// <param name="vcetneStredisek"></param>
    /// <param name="astred"></param>
    /// <param name="vcetneBoss"></param>
    /// <param name="jenPrimePodriz">True pokud se mají najít pouze přímo podřízení.</param>
    /// <param name="iVystupy">0 - pouze aktivní &lt;datum nástupu, datum ukončení&gt;;
    /// 1 - i pracovníci, kteří se v prac_postup nachází v budoucnosti nebo jejichž poměr už skončil;
    /// jinak - jako 1, navíc i pracovníci s ukončeným poměrem, kteří nemají jiný pozdější poměr.</param>
    /// <returns></returns>
    public static int get(decimal aos_cislo, DateTime adatum, ref List<StrPracPom> apodrizeni,
        bool vcetneStredisek, ref List<string> astred, bool vcetneBoss, bool jenPrimePodriz, int iVystupy) {
      // Keyed as "os_cislo_cislo_pom" so that each employment appears only once, whichever path
      // found it.
      Dictionary<string, StrPracPom> slPrac = new Dictionary<string, StrPracPom>();

      List<StrPracMisto> slPrac_mista = new List<StrPracMisto>();
      MistaVSystemizaci misVSys = new MistaVSystemizaci();

      int pocet = NajdiPodrizeneMista.Get(aos_cislo, adatum, ref slPrac_mista, ref misVSys, vcetneBoss, jenPrimePodriz);

      if (pocet > 0) {
        // Loads attribute 1, the cost centre, for all found positions in one batch instead of one
        // query per position.
        PracMistAtrib atr = new PracMistAtrib(slPrac_mista.Select(m => m.IdMista).ToList(), new List<short>() { 1 }, null, adatum);
        List<object> slMista = new List<object>();
				string hodnota;

        foreach (StrPracMisto sitem in slPrac_mista) {

          var atrVlast = atr.Atributy(sitem.IdMista, 1);
          var atrVla = atrVlast.FirstOrDefault();
          hodnota = atrVla?.Hodnota; // středisko
          // astred is appended to, not cleared. Duplicates are skipped, including values that were
          // already there on entry.
          if (!string.IsNullOrEmpty(hodnota) && !astred.Contains(hodnota))
            astred.Add(hodnota);
          // A subordinate position with IdNadriz 0 adds the searched person's own employments on
          // adatum, not those of the position's holders.
          if (sitem.IdNadriz == 0) // pozice není obsazená a je od ní nadřízený - je to vlastně místo na základě pomocného atributu !
  	      {
  	        foreach (StrPracPom sitem2 in Prac_pom.GetPomery(aos_cislo, adatum)) {
					  var format = new StrPracPom() {OsCislo = sitem2.OsCislo, CisloPom = sitem2.CisloPom};

            // Existing entries are kept here, whereas the query results below overwrite by key.
            if (slPrac.ContainsKey(format.OsCislo + "_" + format.CisloPom)==false)
					  {
					    StrPracPom format2 = new StrPracPom() {OsCislo = sitem2.OsCislo, CisloPom = sitem2.CisloPom};
              slPrac.Add(format.OsCislo + "_" + format.CisloPom, format2);
            }
  	        }
  	      }
  	      else {
            slMista.Add(sitem.IdMista);
          }
  	  }
        if (slMista.Count > 0) {// jsou zde aktivované relativní postup
          // With prac_postup enabled, positions are matched through the career history table
          // instead of the position stored on prac_pom.
          var select = AlriDor.Funkce.Prac_postup.JeAktivovan ?
            "select p.os_cislo, p.cislo_pom  from prac_pom p, prac_postup s " +
            "where p.os_cislo=s.os_cislo and p.cislo_pom=s.cislo_pom and " + SqlPrikaz.GetINclause("s.id_pracmist", slMista, true): 
            "select p.os_cislo, p.cislo_pom  from prac_pom p where  " + SqlPrikaz.GetINclause("p.id_pracmist", slMista, true);

          // 0 keeps only employments active on adatum. 1 adds conditions only when prac_postup is
          // enabled, so without it there is no date filter at all. Any other value also keeps
          // ended employments where the person has no later or open employment.
          switch (iVystupy) {
            case 0:
              // vystp jen aktivni
              if (AlriDor.Funkce.Prac_postup.JeAktivovan)
                select += " and s.platnost_od<=" + SqlPrikaz.DateTimeToString(adatum) +
                " and ( s.platnost_do is null or s.platnost_do>=" + SqlPrikaz.DateTimeToString(adatum) + ")";
              select +=" and p.datum_nastupu <= " + SqlPrikaz.DateTimeToString(adatum) +
                " and ( p.datum_ukonc is null or p.datum_ukonc >= " + SqlPrikaz.DateTimeToString(adatum) + ")";
              break;
            case 1: // i ti kdo se v prac_postup nachazi v budoucnosti
              if (AlriDor.Funkce.Prac_postup.JeAktivovan)
                select += " and (( s.platnost_od <= " + SqlPrikaz.DateTimeToString(adatum) + " and ( s.platnost_do is null or s.platnost_do >= " + SqlPrikaz.DateTimeToString(adatum) + ") ) " +
                         "or " +
                         "( p.datum_nastupu > " + SqlPrikaz.DateTimeToString(adatum) + " and s.platnost_od <= p.datum_nastupu ) " +
                         " or " +
                         "( p.datum_ukonc < " + SqlPrikaz.DateTimeToString(adatum) + " and s.platnost_od = (select max(platnost_od) from prac_postup where os_cislo=p.os_cislo and cislo_pom=p.cislo_pom) ))";
              break;
            default:// cokoliv  - i ti kdo k necemu docasne nastoupili
              if (AlriDor.Funkce.Prac_postup.JeAktivovan)
                select += " and (( s.platnost_od <= " + SqlPrikaz.DateTimeToString(adatum) + " and ( s.platnost_do is null or s.platnost_do >= " + SqlPrikaz.DateTimeToString(adatum) + ") ) " +
                         "or " +
                         "( p.datum_nastupu > " + SqlPrikaz.DateTimeToString(adatum) + " and s.platnost_od <= p.datum_nastupu ) " +
                         " or " +
                         "( p.datum_ukonc < " + SqlPrikaz.DateTimeToString(adatum) + " and s.platnost_od = (select max(platnost_od) from prac_postup where os_cislo=p.os_cislo and cislo_pom=p.cislo_pom) ))";
              select += " and ( ( p.datum_nastupu <= " + SqlPrikaz.DateTimeToString(adatum) +
                " and ( p.datum_ukonc is null or p.datum_ukonc >= " + SqlPrikaz.DateTimeToString(adatum) + ") ) " +
                "OR " +
                " p.os_cislo NOT IN" +
                " ( SELECT p2.os_cislo FROM prac_pom p2 WHERE p2.cislo_pom <> p.cislo_pom AND p2.os_cislo = p.os_cislo AND ( p2.datum_ukonc > p.datum_ukonc OR p2.datum_ukonc IS NULL ) ) )";
              break;
          }
          
          using (IDataReader datar = SqlPrikaz.ExecuteReader(select,
              null)) {
            while (datar.Read()) {
              StrPracPom sp = new StrPracPom();
              sp.OsCislo = GetNullOrData.GetDecimal(datar, 0, 0);
              sp.CisloPom = GetNullOrData.GetInt16(datar, 1, 0);
              slPrac[sp.OsCislo + "_" + sp.CisloPom] = (sp);
            }
          }
        }
        // Results are appended to the caller's list, so entries already in it are kept. The return
        // value counts them too.
        apodrizeni.AddRange(slPrac.Select(d=>d.Value));
        return apodrizeni.Count;
      }
      return 0;
    }
  }
}
