using ExpressionEvaluator;
using Itenso.TimePeriod;
using AlriDor;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.SMSConnector;
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.Pozadavky {
	/**summary>Třída pro změnu podkladu pro vedení personální a mzdové evidence.

	 <remarks>Vytvoření třídy pro aplikaci Školství</remarks></summary>
	 */
	[DataObject(true)]
	public partial class Pozadavekzmppv : PozadavekZpracovaniAbstract {


		/**summary>Funkce pro update podkladu pro vedení personální a mzdové evidence.

		<remarks></remarks></summary>

		 <param name="id_poz">Id  požadavku</param>
		 <param name="typ_zadosti">Typ žádosti (=0 nový zaměstnanec, jinak změna údajů) </param>
		 <param name="adresat">Osobní číslo adresáta požadavku</param>
		 <param name="os_cislo">Osobní číslo změny údajů</param>
		 <param name="cislo_pom">Číslo pracovního poměru změny údajů</param>
		 <param name="vyridit_do">Datum, do kdy požadavek vyřídit</param>
		 <param name="duvod">Důvod zadání požadavku</param>
		 <param name="titul">Titul zaměstnance</param>
		 <param name="jmeno">Jméno zaměstnance</param>
		 <param name="prijmeni">Příjmení zaměstnance</param>
		 <param name="rodne_jmeno">Rodné příjemní zaměstnance</param>
		 <param name="titul_za">Titul za jménem zaměstnance</param>
		 <param name="rodne_cislo">Rodné číslo zaměstnance</param>
		 <param name="misto_narozeni">Místo narození zaměstnance</param>
		 <param name="rodin_stav">Rodinný stav zaměstnance</param>
		 <param name="deti_pro_duch">Děti pro duchod zaměstnance</param>
		 <param name="st_prisl">Státní příslušnost státu zaměstnance </param>
		 <param name="tr_ulice">Název ulice trvalého pobytu zaměstnance</param>
		 <param name="tr_cislo">Číslo čp./čo. trvalého bydliště zaměstnance</param>
		 <param name="misto_trv">Místo trvalého bydliště zaměstnance</param>
		 <param name="psc_trv">PSČ trvalého bydliště zaměstnance</param>
		 <param name="kmen_str">Útvar zaměstnance</param>
		 <param name="datum_nastupu">Datum nástupu do stavu</param>
		 <param name="plati_od">Datum platí od</param> 
		 <param name="id_pracmist">Id pracoviště</param>
		 <param name="primy_nadrizeny">Os. číslo přímého nadřízeného</param>
		 <param name="prac_str">Zařazení (útvar)</param>
		 <param name="kmen_str_p">Kmenový útvar zaměstnance </param>
		 <param name="divize">Divize zaměstnance </param>
		 <param name="skup_str">Organizační útvar </param>
		 <param name="druh_pom_j">Veden pouze v IS </param>
		 <param name="misto_vykonu">Skutečné místo práce zaměstnance </param>
		 <param name="skup_prac">Funkce</param>
		 <param name="typ_mzdy">Typ mzdy</param>
		 <param name="trida">Třída </param>
		 <param name="mzd_stup">Mzdový stupeň</param>
		 <param name="tarif">Osobní tarif</param>
		 <param name="pp_datum_nastupu">Datum původního nástupu </param>
		 <param name="prac_kateg">Kategorie pracovníků </param>
		 <param name="typ_kal">Kalendář </param>
		 <param name="smena">Pracovní doba - typ </param>
		 <param name="hod_uvazek">Hodin úvazku za měsíc </param>
		 <param name="zak_uvazek">Úvazek </param>
		 <param name="smluv_pom_uv">Sml.pomočný úvazek </param>
		 <param name="doba_uvazku">Doba úvazku </param>
		 <param name="zk_doba">Doba zkušební </param>
		 <param name="jkz">Jednotky za zástupy </param>
		 <param name="duvod_nastupu">Důvod nástupu </param>
		 <param name="stat_nar">Stát narození zaměstnance </param>
		 <param name="stat_adr">Kód státu adresy zaměstnance </param>
		 <param name="trv_postcode">Kód státu trvalého bydliště</param> 
		 <param name="pr_ulice">Ulice v adrese pro přechodný pobyt zaměstnance </param>
		 <param name="pr_cislo">Číslo domu v adrese pro přechodný pobyt zaměstnance </param>
		 <param name="misto_prech">Město v adrese pro přechodný pobyt zaměstnance </param>
		 <param name="prech_stat_adr">Stát v adrese pro přechodný pobyt zaměstnance</param>
		 <param name="psc_prech">PSČ v adrese pro přechodný pobyt zaměstnance</param>
		 <param name="prech_postcode">Kód státu v adrese pro přechodný pobyt zaměstnance</param>
		 <param name="vsechna_prij">Všechna příjmení zaměstnance </param>
		 <param name="cislo_op">Číslo občanského průkazu zaměstnance</param>
		 <param name="cislo_pasu">Číslo pasu zaměstnance</param>
		 <param name="c_pov_pobytu">Číslo povolení k pobytu zaměstnance</param>
		 <param name="vydal_povol_pobyt">Název orgánu který vydak povolení k pobytu zaměstnance</param>
		 <param name="telefon">Telefon</param>
		 <param name="email">Email</param>
		 <param name="cislo_uctu">Číslo účtu</param>
		 <param name="kod_banky">Kód banky</param>
		 <param name="vzd_stupen">Stupeň vzdělání</param>
		 <param name="vzd_obor">Vzdělání dosažené obor</param>
		 <param name="rp">Rodič pečující</param>
		 <param name="exekuce">Exekuce</param>
		 <param name="zdrav_poj">Zdravotní pojišťovna</param>
		 <param name="inv_stupen">Invalidní důchod stupeň</param>
		 <param name="inv_od">Invalidní důchod od</param>
		 <param name="datum_skut_nast">Datum skutečného nástupu do organizace</param>
		 <param name="datum_ukonc">Datum ukončení</param>
		 <param name="os_hodn">Osobní hodnocení</param>
		 <param name="prem_cast">Premiová část mzdy</param>
		 <param name="typ_premii">Typ premií</param>
		 <param name="pripl_vedeni">Příplatek za vedení</param>
		 <param name="pripl_zvlastni">Zvláštní příplatek</param>
		 <param name="postizeni">Postižení III.sk.</param>
		 <param name="iban">Iban</param>
		 <param name="swift">Swift</param>
		 */
		[DataObjectMethod(DataObjectMethodType.Update)]
		public static void Update(int id_poz, short typ_zadosti, decimal adresat, decimal? os_cislo, short? cislo_pom, DateTime? vyridit_do, string duvod, string titul, string jmeno, string prijmeni, string rodne_jmeno, string titul_za, string rodne_cislo, string misto_narozeni, string rodin_stav, short deti_pro_duch, string st_prisl, string tr_ulice, string tr_cislo, string misto_trv, string psc_trv, string kmen_str, DateTime? datum_nastupu, DateTime? plati_od, int? id_pracmist, decimal? primy_nadrizeny, string prac_str, string kmen_str_p, int? divize, int? skup_str, string druh_pom_j, string misto_vykonu, string skup_prac, short? typ_mzdy, short? trida, short? mzd_stup, decimal? tarif, DateTime? pp_datum_nastupu, short? prac_kateg, short? typ_kal, short? smena, decimal? hod_uvazek, decimal? zak_uvazek, decimal? smluv_pom_uv, string doba_uvazku, DateTime? zk_doba, int? jkz, string duvod_nastupu, string stat_nar, string stat_adr, string trv_postcode, string pr_ulice, string pr_cislo, string misto_prech, string prech_stat_adr, string psc_prech, string prech_postcode, string vsechna_prij, string cislo_op, string cislo_pasu, string c_pov_pobytu, string vydal_povol_pobyt, string telefon, string email, string cislo_uctu, string kod_banky, string vzd_stupen, string vzd_obor, string rp, int exekuce, short? zdrav_poj, string inv_stupen, DateTime? inv_od, DateTime? datum_skut_nast, DateTime? datum_ukonc, decimal? os_hodn, decimal? prem_cast, int? typ_premii, decimal? pripl_vedeni, decimal? pripl_zvlastni, int postizeni, string iban, string swift) {
			// The version insert, the archiving and all value saves share one transaction. A
			// failure anywhere must not leave a new version without its values or with the old
			// versions already archived.
			using(SqlPrikaz.CreateConnectionWithTrans()) {
				int verze = 0;


				try {
					// With no earlier version the query falls back to 0, so the first version is
					// 1. Each later call takes the highest existing version plus one.
					verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz, 0);
					verze = verze + 1;
					// The period is the first day of the plati_od month, for example 17 March
					// becomes 1 March. Without plati_od it is read from the current non-archived
					// version, falling back to Globals.AktObdobi. This must run before the insert
					// below. Until the archive update runs, the new row also has archiv null, so
					// reading later would see two rows.
					var obdobi = plati_od.HasValue ? plati_od.Value.PrvniDen() : SqlPrikaz.ExecuteScalarDateTime("SELECT obdobi FROM workfl_body WHERE id_poz = " + id_poz + " AND archiv IS NULL", Globals.AktObdobi);

					var id = SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze,  vyridit_do, obdobi, datum, zapsal) values({0}," + id_poz + "," + verze + "," + SqlPrikaz.ValueToString(vyridit_do) + "," + SqlPrikaz.ValueToString(obdobi) + "," + SqlPrikaz.ValueToString(DateTime.Today.Date) + "," + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")", "workfl_body", "id");
					// Every other version of this request is marked archived. After this, the
					// newly inserted row is the only current one. It relies on the insert above
					// having returned the new id.
					SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a'  where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and id<>" + SqlPrikaz.ValueToString(id), true);
					_save(id_poz, false, typ_zadosti, os_cislo, cislo_pom, titul, jmeno, prijmeni, rodne_jmeno, titul_za, rodne_cislo, misto_narozeni, rodin_stav, deti_pro_duch, st_prisl, tr_ulice, tr_cislo, misto_trv, psc_trv, kmen_str, datum_nastupu, plati_od, id_pracmist, primy_nadrizeny, prac_str, kmen_str_p, divize, skup_str, druh_pom_j, misto_vykonu, skup_prac, typ_mzdy, trida, mzd_stup, tarif, pp_datum_nastupu, prac_kateg, typ_kal, smena, hod_uvazek, zak_uvazek, smluv_pom_uv, doba_uvazku, zk_doba, jkz, duvod_nastupu, stat_nar, stat_adr, trv_postcode, pr_ulice, pr_cislo, misto_prech, prech_stat_adr, psc_prech, prech_postcode, vsechna_prij, cislo_op, cislo_pasu, c_pov_pobytu, vydal_povol_pobyt, telefon, email, cislo_uctu, kod_banky, vzd_stupen, vzd_obor, rp, exekuce, zdrav_poj, inv_stupen, inv_od, datum_skut_nast, datum_ukonc, os_hodn, prem_cast, typ_premii, pripl_vedeni, pripl_zvlastni, postizeni, iban, swift);
				} catch {
					// The transaction is rolled back explicitly before rethrowing, so the caller
					// still sees the original exception.
					SqlPrikaz.Rollback();
					throw;
				}
			}
		}


		/// <summary>
		/// Writes the request's field values into workfl_hodnoty. For a new employee (typ_zadosti
		/// 0) every field is written unconditionally. For any other type only the position and job
		/// fields that differ from the current values are kept. Update always passes isInsert
		/// false, so allowances are looked up by id_poz.
		/// </summary>
		private static void _save(
int id_poz, bool isInsert, short typ_zadosti, decimal? os_cislo, short? cislo_pom,
			string titul, string jmeno, string prijmeni, string rodne_jmeno, string titul_za,
			string rodne_cislo, string misto_narozeni, string rodin_stav, short deti_pro_duch,
			string st_prisl, string tr_ulice, string tr_cislo, string misto_trv, string psc_trv,
			string kmen_str, DateTime? datum_nastupu, DateTime? plati_od, int? id_pracmist,
			decimal? primy_nadrizeny, string prac_str, string kmen_str_p, int? divize,
			int? skup_str, string druh_pom_j, string misto_vykonu, string skup_prac,
			short? typ_mzdy, short? trida, short? mzd_stup, decimal? tarif, DateTime? pp_datum_nastupu,
			short? prac_kateg, short? typ_kal, short? smena, decimal? hod_uvazek, decimal? zak_uvazek,
			decimal? smluv_pom_uv, string doba_uvazku, DateTime? zk_doba, int? jkz, string duvod_nastupu,
			string stat_nar, string stat_adr, string trv_postcode, string pr_ulice, string pr_cislo,
			string misto_prech, string prech_stat_adr, string psc_prech, string prech_postcode,
			string vsechna_prij, string cislo_op, string cislo_pasu, string c_pov_pobytu,
			string vydal_povol_pobyt, string telefon, string email, string cislo_uctu, string kod_banky,
			string vzd_stupen, string vzd_obor, string rp, int exekuce, short? zdrav_poj,
			string inv_stupen, DateTime? inv_od, DateTime? datum_skut_nast, DateTime? datum_ukonc,
			decimal? os_hodn, decimal? prem_cast, int? typ_premii, decimal? pripl_vedeni,
			decimal? pripl_zvlastni, int postizeni, string iban, string swift) {
			// The request type is stored first and in both branches. Readers use it to tell which
			// set of keys to expect.
			workfl_hodnoty.Save(id_poz, "typ_zadosti", typ_zadosti);

			if (typ_zadosti == 0) {

				// Only when the birth number differs from the one already stored does this check
				// for an existing employee with that number. When one is found, that employee's
				// current data is recorded alongside the request. Repeated saves with the same
				// birth number skip the lookup.
				if (workfl_hodnoty.GetString(id_poz, "rodne_cislo") != rodne_cislo) {
					var oldOsCislo = GetOldOsCislo(id_poz, rodne_cislo);
					if (oldOsCislo != null) {
						saveZamOldValues(getZamCurrentValues(oldOsCislo.Value), id_poz);
					}
				}

				workfl_hodnoty.Save(id_poz, "titul", titul);
				workfl_hodnoty.Save(id_poz, "jmeno", jmeno);
				workfl_hodnoty.Save(id_poz, "prijmeni", prijmeni);
				workfl_hodnoty.Save(id_poz, "rodne_jmeno", rodne_jmeno);
				workfl_hodnoty.Save(id_poz, "titul_za", titul_za);
				workfl_hodnoty.Save(id_poz, "rodne_cislo", rodne_cislo);
				workfl_hodnoty.Save(id_poz, "misto_narozeni", misto_narozeni);
				workfl_hodnoty.Save(id_poz, "stat_nar", stat_nar);
				workfl_hodnoty.Save(id_poz, "rodin_stav", rodin_stav);
				workfl_hodnoty.Save(id_poz, "deti_pro_duch", deti_pro_duch);
				workfl_hodnoty.Save(id_poz, "st_prisl", st_prisl);
				workfl_hodnoty.Save(id_poz, "tr_ulice", tr_ulice);
				workfl_hodnoty.Save(id_poz, "tr_cislo", tr_cislo);
				workfl_hodnoty.Save(id_poz, "misto_trv", misto_trv);
				if (psc_trv != null) {
					psc_trv = psc_trv.Replace(" ", "");
					// Spaces are removed and the postcode is cut to at most five characters. For
					// example, "123 45" becomes "12345" and "123 456" becomes "12345". An empty
					// string stays empty, and a null value is saved as null.
					psc_trv = string.IsNullOrEmpty(psc_trv) ? psc_trv : psc_trv.Length > 5 ? psc_trv.Substring(0, 5) : psc_trv;
				}
				workfl_hodnoty.Save(id_poz, "psc_trv", psc_trv);
				workfl_hodnoty.Save(id_poz, "kmen_str", kmen_str);
				workfl_hodnoty.Save(id_poz, "datum_nastupu", datum_nastupu);
				workfl_hodnoty.Save(id_poz, "plati_od", plati_od);
				workfl_hodnoty.Save(id_poz, "stat_adr", stat_adr);
				workfl_hodnoty.Save(id_poz, "trv_postcode", trv_postcode);
				workfl_hodnoty.Save(id_poz, "pr_ulice", pr_ulice);
				workfl_hodnoty.Save(id_poz, "pr_cislo", pr_cislo);
				workfl_hodnoty.Save(id_poz, "misto_prech", misto_prech);
				workfl_hodnoty.Save(id_poz, "prech_stat_adr", prech_stat_adr);
				if (psc_prech != null) {
					psc_prech = psc_prech.Replace(" ", "");
					// Same normalisation as the permanent-address postcode: spaces removed, at
					// most five characters.
					psc_prech = string.IsNullOrEmpty(psc_prech) ? psc_prech : psc_prech.Length > 5 ? psc_prech.Substring(0, 5) : psc_prech;
				}
				workfl_hodnoty.Save(id_poz, "psc_prech", psc_prech);
				workfl_hodnoty.Save(id_poz, "prech_postcode", prech_postcode);
				workfl_hodnoty.Save(id_poz, "vsechna_prij", vsechna_prij);
				workfl_hodnoty.Save(id_poz, "cislo_op", cislo_op);
				workfl_hodnoty.Save(id_poz, "cislo_pasu", cislo_pasu);
				workfl_hodnoty.Save(id_poz, "c_pov_pobytu", c_pov_pobytu);
				workfl_hodnoty.Save(id_poz, "vydal_povol_pobyt", vydal_povol_pobyt);
				// The phone number is stored in the format produced by TelefonniCislo, not as
				// typed.
				workfl_hodnoty.Save(id_poz, "telefon", new TelefonniCislo(telefon).DbFormatedPhoneNumber);
				// The notification targets come from system parameters at save time, not from the
				// form.
				workfl_hodnoty.Save(id_poz, "telefon_kam", Parametry.ParametrCti("PozNZ_TelefonKam"));
				workfl_hodnoty.Save(id_poz, "email", email);
				workfl_hodnoty.Save(id_poz, "email_kam", Parametry.ParametrCti("PozNZ_EmailKam"));
				workfl_hodnoty.Save(id_poz, "cislo_uctu", cislo_uctu);
				workfl_hodnoty.Save(id_poz, "kod_banky", kod_banky);
				workfl_hodnoty.Save(id_poz, "iban", iban);
				workfl_hodnoty.Save(id_poz, "swift", swift);
				// Only the first non-empty entry of the comma-separated PlatbaKod parameter is
				// used, trimmed and parsed as short. For example, "3, 7" gives 3. A missing
				// parameter yields null through the null-conditional chain.
				workfl_hodnoty.Save(id_poz, "platby_kod", Parametry.ParametrCti("PlatbaKod")?.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()?.Trim().TryParse<short?>());
				workfl_hodnoty.Save(id_poz, "var_symb", Parametry.ParametrCti("PlatbaVarSymb"));
				workfl_hodnoty.Save(id_poz, "konst_symb", Parametry.ParametrCti("PlatbaKonstSymb"));
				workfl_hodnoty.Save(id_poz, "vzd_stupen", vzd_stupen);
				workfl_hodnoty.Save(id_poz, "vzd_obor", vzd_obor);
				workfl_hodnoty.Save(id_poz, "rp", rp);
				workfl_hodnoty.Save(id_poz, "exekuce", exekuce);
				workfl_hodnoty.Save(id_poz, "postizeni", postizeni);
				workfl_hodnoty.Save(id_poz, "zdrav_poj", zdrav_poj);
				workfl_hodnoty.Save(id_poz, "inv_stupen", inv_stupen);
				workfl_hodnoty.Save(id_poz, "inv_od", inv_od);
				// The nullable int is passed on as decimal?, and null stays null. The same
				// conversion is applied to divize, skup_str, typ_premii and jkz.
				workfl_hodnoty.Save(id_poz, "id_pracmist", id_pracmist == null ? (decimal?)null : id_pracmist.Value);
				workfl_hodnoty.Save(id_poz, "primy_nadrizeny", primy_nadrizeny);
				workfl_hodnoty.Save(id_poz, "prac_str", prac_str);
				workfl_hodnoty.Save(id_poz, "divize", divize == null ? (decimal?)null : divize.Value);
				workfl_hodnoty.Save(id_poz, "skup_str", skup_str == null ? (decimal?)null : skup_str.Value);
				workfl_hodnoty.Save(id_poz, "druh_pom_j", druh_pom_j);
				workfl_hodnoty.Save(id_poz, "misto_vykonu", misto_vykonu);
				workfl_hodnoty.Save(id_poz, "skup_prac", skup_prac);
				workfl_hodnoty.Save(id_poz, "typ_mzdy", typ_mzdy);
				workfl_hodnoty.Save(id_poz, "trida", trida);
				workfl_hodnoty.Save(id_poz, "mzd_stup", mzd_stup);
				workfl_hodnoty.Save(id_poz, "tarif", tarif);
				workfl_hodnoty.Save(id_poz, "os_hodn", os_hodn);
				workfl_hodnoty.Save(id_poz, "prem_cast", prem_cast);
				workfl_hodnoty.Save(id_poz, "typ_premii", typ_premii == null ? (decimal?)null : typ_premii.Value);
				workfl_hodnoty.Save(id_poz, "pripl_vedeni", pripl_vedeni);
				workfl_hodnoty.Save(id_poz, "pripl_zvlastni", pripl_zvlastni);
				workfl_hodnoty.Save(id_poz, "pp_datum_nastupu", pp_datum_nastupu);
				workfl_hodnoty.Save(id_poz, "datum_skut_nast", datum_skut_nast);
				workfl_hodnoty.Save(id_poz, "datum_ukonc", datum_ukonc);
				workfl_hodnoty.Save(id_poz, "prac_kateg", prac_kateg);
				workfl_hodnoty.Save(id_poz, "typ_kal", typ_kal);
				workfl_hodnoty.Save(id_poz, "smena", smena);
				workfl_hodnoty.Save(id_poz, "hod_uvazek", hod_uvazek);
				workfl_hodnoty.Save(id_poz, "zak_uvazek", zak_uvazek);
				workfl_hodnoty.Save(id_poz, "smluv_pom_uv", smluv_pom_uv);
				workfl_hodnoty.Save(id_poz, "doba_uvazku", doba_uvazku);
				workfl_hodnoty.Save(id_poz, "zk_doba", zk_doba);
				workfl_hodnoty.Save(id_poz, "jkz", jkz == null ? (decimal?)null : jkz.Value);
				workfl_hodnoty.Save(id_poz, "duvod_nastupu", duvod_nastupu);

				// Allowances for a new employee are looked up by workplace and plati_od only. No
				// employee or employment number is passed, because none exists yet.
				savePriplatkyToWorkflow(getPriplatky(isInsert ? 0 : id_poz, id_pracmist, ke_dni: plati_od), id_poz, false);
			} else {
				// The current values must be read before any save in this branch. The comparisons
				// below decide field by field whether to keep or delete each value.
				var oldValues = getPomOldValues(id_poz);

				// The employee and employment numbers identify whose data is changing. They are
				// always stored, never compared.
				workfl_hodnoty.Save(id_poz, "os_cislo", os_cislo);
				workfl_hodnoty.Save(id_poz, "cislo_pom", cislo_pom);
				// Each job field below is stored only when it differs from the current value;
				// otherwise any earlier stored value for it is removed. Date fields go through the
				// DateTime? overload, so a cleared date is kept as a marker.
				saveToWorkflHodnoty(oldValues, id_poz, "id_pracmist", id_pracmist);
				saveToWorkflHodnoty(oldValues, id_poz, "primy_nadrizeny", primy_nadrizeny);
				saveToWorkflHodnoty(oldValues, id_poz, "prac_str", prac_str);
				saveToWorkflHodnoty(oldValues, id_poz, "kmen_str_p", kmen_str_p);
				saveToWorkflHodnoty(oldValues, id_poz, "divize", divize);
				saveToWorkflHodnoty(oldValues, id_poz, "skup_str", skup_str);
				saveToWorkflHodnoty(oldValues, id_poz, "druh_pom_j", druh_pom_j);
				saveToWorkflHodnoty(oldValues, id_poz, "misto_vykonu", misto_vykonu);
				saveToWorkflHodnoty(oldValues, id_poz, "skup_prac", skup_prac);
				saveToWorkflHodnoty(oldValues, id_poz, "typ_mzdy", typ_mzdy);
				saveToWorkflHodnoty(oldValues, id_poz, "trida", trida);
				saveToWorkflHodnoty(oldValues, id_poz, "mzd_stup", mzd_stup);
				saveToWorkflHodnoty(oldValues, id_poz, "tarif", tarif);
				saveToWorkflHodnoty(oldValues, id_poz, "os_hodn", os_hodn);
				saveToWorkflHodnoty(oldValues, id_poz, "prem_cast", prem_cast);
				saveToWorkflHodnoty(oldValues, id_poz, "typ_premii", typ_premii);
				saveToWorkflHodnoty(oldValues, id_poz, "pripl_vedeni", pripl_vedeni);
				saveToWorkflHodnoty(oldValues, id_poz, "pripl_zvlastni", pripl_zvlastni);
				saveToWorkflHodnoty(oldValues, id_poz, "pp_datum_nastupu", pp_datum_nastupu);
				saveToWorkflHodnoty(oldValues, id_poz, "datum_skut_nast", datum_skut_nast);
				saveToWorkflHodnoty(oldValues, id_poz, "datum_ukonc", datum_ukonc);
				saveToWorkflHodnoty(oldValues, id_poz, "prac_kateg", prac_kateg);
				saveToWorkflHodnoty(oldValues, id_poz, "typ_kal", typ_kal);
				saveToWorkflHodnoty(oldValues, id_poz, "smena", smena);
				saveToWorkflHodnoty(oldValues, id_poz, "hod_uvazek", hod_uvazek);
				saveToWorkflHodnoty(oldValues, id_poz, "zak_uvazek", zak_uvazek);
				saveToWorkflHodnoty(oldValues, id_poz, "smluv_pom_uv", smluv_pom_uv);
				saveToWorkflHodnoty(oldValues, id_poz, "doba_uvazku", doba_uvazku);
				saveToWorkflHodnoty(oldValues, id_poz, "zk_doba", zk_doba);
				saveToWorkflHodnoty(oldValues, id_poz, "jkz", jkz);
				saveToWorkflHodnoty(oldValues, id_poz, "duvod_nastupu", duvod_nastupu);

				// plati_od is always stored in this branch, even when no other field changed. It
				// carries the date from which the change applies.
				workfl_hodnoty.Save(id_poz, "plati_od", plati_od);

				// Unlike a new employee, a change passes os_cislo and cislo_pom. The allowances
				// are then resolved for the existing employment.
				savePriplatkyToWorkflow(getPriplatky(isInsert ? 0 : id_poz, id_pracmist, os_cislo, cislo_pom, plati_od), id_poz, false);

				// The cached text of the request is dropped so it is rebuilt from the newly saved
				// values. This happens only in the change branch.
				_removeItemFromPozadavekTextCache(id_poz);
			}


		}


		private static void saveToWorkflHodnoty(Hashtable oldValues, int id_poz, string key, object value) {
			// A field counts as unchanged when the stored old value equals the new one, or when
			// there is no old value and the new one is null. Unchanged fields are deleted from the
			// request, so after a save it holds only real differences. Equals compares the boxed
			// objects, so the old value and the new one match only if they have the same runtime
			// type as well as the same value.
			if (!(oldValues?[$"k_{key}"]?.Equals(value) ?? value == null))
				workfl_hodnoty.Save(id_poz, key, value, false);
			else
				workfl_hodnoty.Delete(id_poz, key);
		}


		/// <summary>
		/// For dates, a missing entry already means "no change". So a date that was cleared to null
		/// is stored as DateTime.MaxValue.Date rather than left empty. That keeps "cleared"
		/// distinct from "unchanged". Anything reading these values has to treat that date as
		/// empty.
		/// </summary>
		private static void saveToWorkflHodnoty(Hashtable oldValues, int id_poz, string key, DateTime? value) {
			if (!(oldValues?[$"k_{key}"]?.Equals(value) ?? value == null))
				if (value.HasValue)
					workfl_hodnoty.Save(id_poz, key, value);
				else
					workfl_hodnoty.Save(id_poz, key, DateTime.MaxValue.Date);
			else
				workfl_hodnoty.Delete(id_poz, key);
		}

	}


}
