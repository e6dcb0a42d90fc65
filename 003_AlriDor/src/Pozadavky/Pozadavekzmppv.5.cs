/*
 * Loads an employee's personal data for the zmppv request type from two sources and caches
 * per-request lookups. getZamValues reads the values stored with a request, optionally their
 * "old_" variants, into a dictionary. getZamCurrentValues reads the live values for an employee
 * number with one SQL query and uses mostly the same keys. Both add a "_t" display name for a
 * coded field only when its code is non-empty, so callers must expect those keys to be missing.
 * The cache helpers share one key for a list of cache_radek rows; the removal helper reads that
 * list, filters it and stores it back.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web.Caching;
using AlriDor.Ciselniky;
using AlriDor.Data;

#endregion

namespace AlriDor.Pozadavky
{
public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract
{

/// <summary>
/// On a cache miss, queries every workfl_hl row of type 'zmppv' that has exter_zpr_kdy set, maps
/// id_poz to that date, and caches the dictionary with a 5d argument. Null columns are read with 0
/// and default(DateTime) as fallbacks. Two rows with the same id_poz would make ToDictionary throw.
/// </summary>
private System.Collections.Generic.Dictionary<int, System.DateTime> cache_exter_zprc { get{ object cache = CacheInfo.GetItemFromCache("PozZmppv_PozadavekText_exter_zprac"); if (cache is null) {
System.Data.DataTable dt_spusteni2 = SqlPrikaz.ExecuteCommand("SELECT id_poz, exter_zpr_kdy FROM workfl_hl WHERE typ = 'zmppv' AND exter_zpr_kdy IS NOT NULL");
System.Collections.Generic.Dictionary<int, System.DateTime> spusteni2 = dt_spusteni2.AsEnumerable().Select(row => new { id_poz = GetNullOrData.GetInt32(row["id_poz"], 0), extr_zpr_kdy = GetNullOrData.GetDateTimeFromString17(row["exter_zpr_kdy"], default(System.DateTime)) }).ToDictionary(x => x.id_poz, x => x.extr_zpr_kdy);

CacheInfo.AddItemToCache("PozZmppv_PozadavekText_exter_zprac", spusteni2, 5d, CacheItemPriority.Normal);

return spusteni2; }else { return (System.Collections.Generic.Dictionary<int, System.DateTime>)cache; } }}
/// <summary>
/// On a miss this returns a new empty list without caching it, so only a later
/// _setPozadavekTextCache call stores anything under this key.
/// </summary>
private static List<cache_radek> _getPozadavekTextCache() { List<cache_radek> list = new List<cache_radek>(); object cache = CacheInfo.GetItemFromCache("PozZmppv_PozadavekText_jmeno_plati_do");

if (cache is null) {
return list; } return (List<cache_radek>)cache; }
private static void _setPozadavekTextCache(List<cache_radek> list) { CacheInfo.AddItemToCache("PozZmppv_PozadavekText_jmeno_plati_do", list, 5d, CacheItemPriority.Normal); }
/// <summary>
/// Reads the list, removes every row for id_poz, and stores the result under the same key. When the
/// cache is empty, this stores an empty list.
/// </summary>
private static void _removeItemFromPozadavekTextCache(int id_poz) { List<cache_radek> list = _getPozadavekTextCache(); list.RemoveAll(x => x.id_poz == id_poz); _setPozadavekTextCache(list); }

/// <summary>
/// Vrátí Dictionary s hodnotami zaměstnance uloženými u požadavku
/// </summary>
public static Dictionary<string,object> getZamValues(int id_poz,bool old = false)
{
Dictionary<string,object> hash = new Dictionary<string,object>();
// tmp only serves as the ref argument that GetInt16 requires, and its value is never read
// afterwards.
DateTime tmp;tmp = new DateTime();
// With old = true, every lookup below uses names like "old_titul" instead of "titul", which
// returns the previous values kept with the request.
string old_ = old ? "old_" : "";

hash["titul"] = workfl_hodnoty.GetString(id_poz,old_+"titul");
// The output key is k_jmeno, but the stored name is jmeno. getZamCurrentValues uses the same
// k_jmeno key, so both results can be compared key by key.
hash["k_jmeno"] = workfl_hodnoty.GetString(id_poz,old_+"jmeno");
hash["prijmeni"] = workfl_hodnoty.GetString(id_poz,old_+"prijmeni");
hash["rodne_jmeno"] = workfl_hodnoty.GetString(id_poz,old_+"rodne_jmeno");
hash["titul_za"] = workfl_hodnoty.GetString(id_poz,old_+"titul_za");
hash["rodne_cislo"] = workfl_hodnoty.GetString(id_poz,old_+"rodne_cislo");
hash["misto_narozeni"] = workfl_hodnoty.GetString(id_poz,old_+"misto_narozeni");
String rodin_stav = workfl_hodnoty.GetString(id_poz,old_+"rodin_stav");
// rodin_stav and rodin_stav_t are added only for a non-empty code, so an empty value leaves both
// keys absent rather than null.
if (!String.IsNullOrEmpty(rodin_stav)) { hash["rodin_stav"] = rodin_stav; hash["rodin_stav_t"] = CisRodinnyStav.CelyNazev(rodin_stav); }
hash["deti_pro_duch"] = workfl_hodnoty.GetInt16(id_poz,old_+"deti_pro_duch", ref tmp);
String st_prisl = workfl_hodnoty.GetString(id_poz,old_+"st_prisl");
if (!String.IsNullOrEmpty(st_prisl)) { hash["st_prisl"] = st_prisl; hash["st_prisl_t"] = (new CisStatniPrisl()).Nazev(st_prisl); }
hash["tr_ulice"] = workfl_hodnoty.GetString(id_poz,old_+"tr_ulice");
hash["tr_cislo"] = workfl_hodnoty.GetString(id_poz,old_+"tr_cislo");
hash["misto_trv"] = workfl_hodnoty.GetString(id_poz,old_+"misto_trv");
hash["psc_trv"] = workfl_hodnoty.GetString(id_poz,old_+"psc_trv");
String kmen_str = workfl_hodnoty.GetString(id_poz,old_+"kmen_str");
if (!String.IsNullOrEmpty(kmen_str)) { hash["kmen_str"] = kmen_str; hash["kmen_str_t"] = CisStredisko.CelyNazev(kmen_str); }
hash["datum_nastupu"] = workfl_hodnoty.GetDateTime(id_poz,old_+"datum_nastupu");
hash["stat_nar"] = workfl_hodnoty.GetString(id_poz,old_+"stat_nar");
hash["stat_adr"] = workfl_hodnoty.GetString(id_poz,old_+"stat_adr");
hash["trv_postcode"] = workfl_hodnoty.GetString(id_poz,old_+"trv_postcode");
hash["pr_ulice"] = workfl_hodnoty.GetString(id_poz,old_+"pr_ulice");
hash["pr_cislo"] = workfl_hodnoty.GetString(id_poz,old_+"pr_cislo");
hash["misto_prech"] = workfl_hodnoty.GetString(id_poz,old_+"misto_prech");
hash["prech_stat_adr"] = workfl_hodnoty.GetString(id_poz,old_+"prech_stat_adr");
hash["psc_prech"] = workfl_hodnoty.GetString(id_poz,old_+"psc_prech");
hash["prech_postcode"] = workfl_hodnoty.GetString(id_poz,old_+"prech_postcode");
hash["vsechna_prij"] = workfl_hodnoty.GetString(id_poz,old_+"vsechna_prij");
hash["cislo_op"] = workfl_hodnoty.GetString(id_poz,old_+"cislo_op");
hash["cislo_pasu"] = workfl_hodnoty.GetString(id_poz,old_+"cislo_pasu");
hash["c_pov_pobytu"] = workfl_hodnoty.GetString(id_poz,old_+"c_pov_pobytu");
hash["vydal_povol_pobyt"] = workfl_hodnoty.GetString(id_poz,old_+"vydal_povol_pobyt");
hash["telefon"] = workfl_hodnoty.GetString(id_poz,old_+"telefon");
hash["email"] = workfl_hodnoty.GetString(id_poz,old_+"email");
String cislo_uctu = workfl_hodnoty.GetString(id_poz,old_+"cislo_uctu");
hash["cislo_uctu"] = cislo_uctu;
hash["kod_banky"] = workfl_hodnoty.GetString(id_poz,old_+"kod_banky");
hash["iban"] = workfl_hodnoty.GetString(id_poz,old_+"iban");
hash["swift"] = workfl_hodnoty.GetString(id_poz,old_+"swift");
hash["vzd_stupen"] = workfl_hodnoty.GetString(id_poz,old_+"vzd_stupen");
String vzd_obor = workfl_hodnoty.GetString(id_poz,old_+"vzd_obor");
if (!String.IsNullOrEmpty(vzd_obor)) { hash["vzd_obor"] = vzd_obor; hash["vzd_obor_t"] = CisVzdelani.OborNazev(vzd_obor); }
String rp = workfl_hodnoty.GetString(id_poz,old_+"rp");
// rp, exekuce and postizeni default to "0" when empty. rp_t is "Ne" for an empty value or "0" and
// "Ano" for any other value, so "2" gives "Ano".
hash["rp"] = String.IsNullOrEmpty(rp) ? "0" : rp;
hash["rp_t"] = String.IsNullOrEmpty(rp) ? "Ne" : (rp == "0" ? "Ne" : "Ano");
String exekuce = workfl_hodnoty.GetString(id_poz,old_+"exekuce");
hash["exekuce"] = String.IsNullOrEmpty(exekuce) ? "0" : exekuce;
String postizeni = workfl_hodnoty.GetString(id_poz,old_+"postizeni");
hash["postizeni"] = String.IsNullOrEmpty(postizeni) ? "0" : postizeni;
hash["zdrav_poj"] = workfl_hodnoty.GetInt16(id_poz,old_+"zdrav_poj", ref tmp);
hash["inv_stupen"] = workfl_hodnoty.GetString(id_poz,old_+"inv_stupen");
hash["inv_od"] = workfl_hodnoty.GetDateTime(id_poz,old_+"inv_od");
return hash;
}



/// <summary>
/// Vrátí Hashtable s aktuálnimi hodnotami
/// </summary>
public static Hashtable getZamCurrentValues(decimal os_cislo)
{
Hashtable hash = new Hashtable();
// The query inlines today's date through SqlPrikaz.ValueToString, and each date-bounded condition
// treats a null bound as open. vzd_stupen is the highest education level, and vzd_obor is the
// highest field at that level. exekuce counts platby rows with kod 920 to 924 and a nonzero
// remaining amount. inv_stupen is the highest invalidity level active today, and inv_od is the
// earliest start among active rows at that level.
String prikaz = "SELECT z.titul, z.jmeno, z.prijmeni, z.rodne_jmeno, z.titul_za, z.rodne_cislo, z.misto_narozeni, z.stat_nar, z.rodin_stav, z.deti_pro_duch, z.st_prisl, z.tr_ulice, z.tr_cislo, z.misto_trv, z.psc_trv, z.kmen_str, z.datum_nastupu, z.stat_adr, z.trv_postcode, z.pr_ulice, z.pr_cislo, z.misto_prech, z.prech_stat_adr, z.psc_prech, z.prech_postcode, z.cislo_op, z.cislo_pasu, ke.tel_cislo AS email, kt.tel_cislo AS telefon, z.zdrav_poj, pp.hodnota AS vsechna_prij, (SELECT MAX(v.stupen) FROM vzdelani v WHERE v.os_cislo = z.os_cislo) AS vzd_stupen, (SELECT MAX(v2.obor) FROM vzdelani v2 WHERE v2.os_cislo = z.os_cislo AND v2.stupen = (SELECT MAX(v.stupen) FROM vzdelani v WHERE v.os_cislo = z.os_cislo)) AS vzd_obor, (SELECT COUNT(*) FROM platby pe WHERE pe.os_cislo = z.os_cislo AND pe.kod >= 920 AND pe.kod <= 924 AND pe.zbyv_castka <> 0) AS exekuce, (SELECT MAX(inv.stupen) FROM invalide inv WHERE inv.os_cislo = z.os_cislo AND (inv.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR inv.dat_od IS NULL) AND (inv.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR inv.dat_do IS NULL)) AS inv_stupen, (SELECT MIN(inv2.dat_od) FROM invalide inv2 WHERE inv2.os_cislo = z.os_cislo AND (inv2.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR inv2.dat_od IS NULL) AND (inv2.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR inv2.dat_do IS NULL) AND inv2.stupen = (SELECT MAX(inv.stupen) FROM invalide inv WHERE inv.os_cislo = z.os_cislo AND (inv.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR inv.dat_od IS NULL) AND (inv.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR inv.dat_do IS NULL))) AS inv_od, " +
" ob.vyznam AS vzd_obor_t " +
",pov.cdokl_povol_pobyt AS c_pov_pobytu, pov.vydal_povol_pobyt " +
",pl.cislo_platby, pl.cislo_banky, pl.swift, pl.iban " +
" FROM pracovnici z " +
" LEFT OUTER JOIN telefony kt ON kt.os_cislo = z.os_cislo AND kt.tel_kam = 'Mobilní telefon' " +
" LEFT OUTER JOIN telefony ke ON ke.os_cislo = z.os_cislo AND ke.tel_kam = 'E-mail domů' " +
" LEFT OUTER JOIN pracovnici_po pp ON pp.os_cislo = z.os_cislo AND pp.polozka = 'vsechna_prij' " +
" LEFT OUTER JOIN obory ob ON ob.obor = (SELECT MAX(v3.obor) FROM vzdelani v3 WHERE v3.os_cislo = z.os_cislo AND v3.stupen = (SELECT MAX(v4.stupen) FROM vzdelani v4 WHERE v4.os_cislo = z.os_cislo)) " +
" LEFT OUTER JOIN prac_povol pov ON pov.os_cislo = z.os_cislo AND pov.pr_pov = 'a' AND (pov.pr_pov_od <= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR pov.pr_pov_od IS NULL) AND (pov.pr_pov_do >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR pov.pr_pov_do IS NULL) " +
" LEFT OUTER JOIN platby pl ON pl.vychozi_ucet = 'a' AND pl.os_cislo = z.os_cislo AND (pl.dat_od <= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR pl.dat_od IS NULL) AND (pl.dat_do >= " + SqlPrikaz.ValueToString(DateTime.Now.Date) + " OR pl.dat_do IS NULL) " +
" WHERE z.os_cislo = " + SqlPrikaz.ValueToString(os_cislo);

IDataReader reader = null;
try
{
reader = SqlPrikaz.ExecuteReader(prikaz, null);
// Only the first row is read. If the outer joins match several rows, for example two mobile
// numbers, the extra rows are ignored. If the employee is not found, most keys stay unset.
if (reader.Read())
{
hash["titul"] = GetNullOrData.GetString(reader,"titul");
hash["k_jmeno"] = GetNullOrData.GetString(reader,"jmeno");
hash["prijmeni"] = GetNullOrData.GetString(reader,"prijmeni");
// os_cislo is set only here, so getZamValues results have no such key.
hash["os_cislo"] = os_cislo;
hash["rodne_jmeno"] = GetNullOrData.GetString(reader,"rodne_jmeno");
hash["titul_za"] = GetNullOrData.GetString(reader,"titul_za");
hash["rodne_cislo"] = GetNullOrData.GetString(reader,"rodne_cislo");
hash["misto_narozeni"] = GetNullOrData.GetString(reader,"misto_narozeni");
String rodin_stav = GetNullOrData.GetString(reader,"rodin_stav");
if (!String.IsNullOrEmpty(rodin_stav)){hash["rodin_stav"] = rodin_stav; hash["rodin_stav_t"] = CisRodinnyStav.CelyNazev(rodin_stav);}
hash["deti_pro_duch"] = GetNullOrData.GetInt16(reader,"deti_pro_duch");
String st_prisl = GetNullOrData.GetString(reader,"st_prisl");
if (!String.IsNullOrEmpty(st_prisl)){hash["st_prisl"] = st_prisl; hash["st_prisl_t"] = (new CisStatniPrisl()).Nazev(st_prisl);}
hash["tr_ulice"] = GetNullOrData.GetString(reader,"tr_ulice");
hash["tr_cislo"] = GetNullOrData.GetString(reader,"tr_cislo");
hash["misto_trv"] = GetNullOrData.GetString(reader,"misto_trv");
hash["psc_trv"] = GetNullOrData.GetString(reader,"psc_trv");
String kmen_str = GetNullOrData.GetString(reader,"kmen_str");
if (!String.IsNullOrEmpty(kmen_str)){hash["kmen_str"] = kmen_str; hash["kmen_str_t"] = CisStredisko.CelyNazev(kmen_str);}
hash["datum_nastupu"] = GetNullOrData.GetDateTime(reader,"datum_nastupu");
hash["stat_nar"] = GetNullOrData.GetString(reader,"stat_nar");
hash["stat_adr"] = GetNullOrData.GetString(reader,"stat_adr");
hash["trv_postcode"] = GetNullOrData.GetString(reader,"trv_postcode");
hash["pr_ulice"] = GetNullOrData.GetString(reader,"pr_ulice");
hash["pr_cislo"] = GetNullOrData.GetString(reader,"pr_cislo");
hash["misto_prech"] = GetNullOrData.GetString(reader,"misto_prech");
hash["prech_stat_adr"] = GetNullOrData.GetString(reader,"prech_stat_adr");
hash["psc_prech"] = GetNullOrData.GetString(reader,"psc_prech");
hash["prech_postcode"] = GetNullOrData.GetString(reader,"prech_postcode");
hash["vsechna_prij"] = GetNullOrData.GetString(reader,"vsechna_prij");
hash["cislo_op"] = GetNullOrData.GetString(reader,"cislo_op");
hash["cislo_pasu"] = GetNullOrData.GetString(reader,"cislo_pasu");
// Spaces are removed first, and a nine-digit result gets the "+420" prefix. For example, "602 123
// 456" becomes "+420602123456", while a number that already has a prefix keeps its length and is
// left unchanged.
String telefon = GetNullOrData.GetString(reader,"telefon").Replace(" ","");
hash["telefon"] = (telefon.Length == 9 ? "+420" : "") + telefon;
hash["email"] = GetNullOrData.GetString(reader,"email");
hash["vzd_stupen"] = GetNullOrData.GetString(reader,"vzd_stupen");
String vzd_obor = GetNullOrData.GetString(reader,"vzd_obor");
if (!String.IsNullOrEmpty(vzd_obor)){hash["vzd_obor"] = vzd_obor; hash["vzd_obor_t"] = CisVzdelani.OborNazev(vzd_obor);}
// The payment count becomes the integer 1 or 0. getZamValues instead holds exekuce as a string
// that defaults to "0".
hash["exekuce"] = GetNullOrData.GetInt32(reader,"exekuce") != 0 ? 1 : 0;
hash["zdrav_poj"] = GetNullOrData.GetInt16(reader,"zdrav_poj");
hash["inv_stupen"] = GetNullOrData.GetString(reader,"inv_stupen");
hash["inv_od"] = GetNullOrData.GetDateTime(reader,"inv_od");
// The account fields come from the default account joined as pl, which must be valid today. The
// query's columns cislo_platby and cislo_banky are renamed to the keys used by getZamValues.
hash["cislo_uctu"] = GetNullOrData.GetString(reader, "cislo_platby");
hash["kod_banky"] = GetNullOrData.GetString(reader, "cislo_banky");
hash["swift"] = GetNullOrData.GetString(reader, "swift");
hash["iban"] = GetNullOrData.GetString(reader, "iban");
}
}
finally
{
// Runs even when the query or a read throws, closing the reader if still open and then disposing
// it.
if (reader != null) { if (!reader.IsClosed) {reader.Close();} reader.Dispose(); }
}

// číslo pracovního poměru
Int16 cislo_pom = 0;
// cislo_pom is added only when Platny_Pomer_Den reports a relationship that is valid today.
// Otherwise the key is absent.
if (Funkce.Prac_pom.Platny_Pomer_Den(os_cislo,DateTime.Today,out cislo_pom))
{
hash["cislo_pom"] = cislo_pom;
}

// načtení pracovních poměrů

ParametryPrikazu parametry = new ParametryPrikazu();
parametry.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
// The employee number is passed as a parameter here, unlike the string-built query above.
DataTable dtPracPom = Funkce.Prac_pom.GetPomery("p", DateTime.Now, "a.os_cislo = @os_cislo", false, parametry);
// A placeholder row with cislo_pom -1 stands for a new employment relationship and is appended
// after the real ones. It reads its names from the hash, so it must come after the reader block.
DataRow rowPracPom = dtPracPom.NewRow();
rowPracPom["os_cislo"] = os_cislo;
rowPracPom["cislo_pom"] = -1;
rowPracPom["prijmeni"] = hash["prijmeni"];
rowPracPom["jmeno"] = hash["k_jmeno"];
// The Hashtable indexer returns null for a missing key, and the ?. operators then make each name
// part empty. An employee who was not found therefore gets a cele_jmeno of a single space.
rowPracPom["cele_jmeno"] = GetNullOrData.GetString(hash["k_jmeno"])?.Trim() + " " + GetNullOrData.GetString(hash["prijmeni"])?.Trim();
rowPracPom["naz_mist"] = Obecne.ReadGlobalResource.ZmenaTextu("->[%Nový pracovněprávní vztah%]<-");
dtPracPom.Rows.Add(rowPracPom);
hash["pomery"] = dtPracPom;

return hash;
}
}
}
