/*
 * Maps one named source column and its text value onto a PpvType employment-relationship object,
 * sets the matching field and returns the same object. The ExportOsCislo record passed to the
 * constructor supplies the personal number, relationship number, validity period and state that
 * steer the mapping. A workload value becomes a single UvazekType, dated from the record's
 * validity or from the stored start and end dates. A workplace id becomes a placement, or an
 * exception if the workplace is not verified. Column names that match no case leave the object
 * unchanged.
 */
using System;

namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia {
    public class PracovniPomer {
        ExportOsCislo _data;

        public OKbaseService.ServiceReferenceZamestnanec.PpvType SetData(string as_dbsloupec, string as_hodnota, OKbaseService.ServiceReferenceZamestnanec.PpvType ao_ppv) {
            string ls_dbsloupec = as_dbsloupec.Trim();
            // A null value is treated as empty so the Trim calls below do not throw.
            if (as_hodnota == null) as_hodnota = "";
            string ls_hodnota = as_hodnota.Trim();
            string ls_datum_od = "";
            string ls_datum_do = "";

            // Both Value reads run for every column and throw if OsCislo or Cislo_pom has no
            // value.
            decimal li_os_cislo = _data.OsCislo.Value; 
            short li_cislo_pom = _data.Cislo_pom.Value;

            switch (ls_dbsloupec) {
                case "cislo_pom": ao_ppv.cisloPpv = ls_hodnota; break;
                case "druh_pom": ao_ppv.druhPpv = Ciselniky.GetDruhPom(ls_hodnota); break;
                case "datum_nastupu": ao_ppv.datumVznikuPpv = RalnoRia.ConvertDate(ls_hodnota); break;
                case "datum_ukonc": ao_ppv.datumUkonceniPpv = RalnoRia.ConvertDate(ls_hodnota); break;
                case "hod_uvazek":
                    // Administrative-help relationships get no workload, so any existing uvazek
                    // stays as it was.
                    if (DataZprac.isAdministrativniVypomoc(li_os_cislo, li_cislo_pom)) break;

                    ao_ppv.uvazek = new OKbaseService.ServiceReferenceZamestnanec.UvazekType[1];
                    var lo_uvazek = new OKbaseService.ServiceReferenceZamestnanec.UvazekType();

                    // Dots become commas before Convert.ToDecimal, which parses using the current
                    // culture.
                    ls_hodnota = ls_hodnota.Replace('.', ',');
                    // The value is multiplied by five, e.g. "8" gives "40" and "7.5" gives 37.5.
                    lo_uvazek.skutecnaPracovniDoba = (Convert.ToDecimal(ls_hodnota) * 5).ToString(); 

                    // The record's own validity period wins; otherwise the relationship's stored
                    // start and end dates are used.
                    if (_data.platnost.isPlatnost) {
                        ls_datum_od = _data.platnost.platnost_od.ToString();
                        ls_datum_do = _data.platnost.platnost_do.ToString();
                    }
                    else {
                        ls_datum_od = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(li_os_cislo, li_cislo_pom, "datum_nastupu");
                        ls_datum_do = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(li_os_cislo, li_cislo_pom, "datum_ukonc");
                    }
                    lo_uvazek.zacatekPlatnostiUvazku = RalnoRia.ConvertDate(ls_datum_od);
                    lo_uvazek.konecPlatnostiUvazku = RalnoRia.ConvertDate(ls_datum_do);

                    ao_ppv.uvazek[0] = lo_uvazek; 
                    break;
                case "id_pracmist":
                    // A value that is not numeric throws here before any check.
                    int li_id_pracmist = Convert.ToInt32(ls_hodnota);
                    if (DataZprac.isAdministrativniVypomoc(li_id_pracmist)) break;

                    var lo_zarazeni = new OKbaseService.ServiceReferenceZamestnanec.ZarazeniNaMistoType();

                    bool pPMJsouOvereny = BelnoTro.ZdrojZprac.IsPMSoucastiPlatneOJ(li_id_pracmist);
                    // An unverified workplace on an item marked for deletion is skipped silently
                    // instead of raising the error below.
                    if (!pPMJsouOvereny && _data.Stav == ExportItemStav.Smazat) break;  /* false when Zrušení pp and pP is ended */

                    DateTime? ldt_datum_od;
                    DateTime? ldt_datum_do;
                    DataZprac.GetPlatnostZarazeniPPVnaPM(li_os_cislo, li_cislo_pom, li_id_pracmist, this._data.platnost, out ldt_datum_od, out ldt_datum_do);
                    lo_zarazeni.zacatekPlatnostiZarazeni = RalnoRia.ConvertDate(ldt_datum_od);
                    lo_zarazeni.konecPlatnostiZarazeni = RalnoRia.ConvertDate(ldt_datum_do);

                    if (!pPMJsouOvereny) {
                        string ls_pmcislo = (new AlriDor.PracovniMista.PracMisto(li_id_pracmist)).Cislo;
                        // Any other unverified workplace aborts the mapping, and the message
                        // carries the workplace number.
                        throw new Exception($"Pracovní místo <{ls_pmcislo}> není vloženo do systemizačního stromu nebo v něm není platné!");
                    }

                    lo_zarazeni.pracovniMistoKod = ls_hodnota;
                    ao_ppv.zarazeniNaMisto = lo_zarazeni;
                    break;
            }

            return ao_ppv;
        }


        /// <summary>
        /// The record is stored without a null check, and SetData dereferences it on every call.
        /// </summary>
        public PracovniPomer(ExportOsCislo aData) {
            _data = aData;
        }
    }
}
