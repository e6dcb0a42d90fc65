/*
 * Reads rows of the premie table, each with totals of related withholding, entitlement and payout
 * rows, and turns them into RadekLorvito objects; ZapisDoMezd then writes a list of such rows for
 * one period through AlriDor.Premie.Premie.DeleteOdmeny and InsertToOdmeny. Premie builds one SQL
 * string from its optional filters and reads the result. It keeps only the rows the current user
 * may see and fills in org-unit and workplace names. It then sorts, may fold remainder rows (typ
 * 2) into typ 0 rows, and applies a dynamic LINQ condition last. Both methods read shared state
 * from Globals: the current period, row rights and the acting user's personal number.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Web;
using System.ComponentModel;
using AlriDor.Premie;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor.Premie
{
    /// <summary>
    /// DataObject here and DataObjectMethod(Select) on Premie let ObjectDataSource-style data
    /// binding find Premie as this type's select method; the class itself holds no state.
    /// </summary>
    [DataObject]
    public class PremieLorvito
    {
        /// <summary>
        /// Result row: the base Radek fields plus three more withholding groups (V, A, K) that
        /// repeat the base Zadrzet/Zadrzeno/VyplatitZad pattern, and two entitlement totals.
        /// </summary>
        public class RadekLorvito : AlriDor.Premie.Premie.Radek
        {
            /// <summary>
            /// V group, filled from rows of typ 10: Zadrzet_VP is the summed procento and Zadrzet_V
            /// the summed castka in the same period and org unit. Zadrzeno_V is earlier periods'
            /// typ 10 amounts plus what was drawn from them, and VyplatitZad_V is the typ 110
            /// amount in the same period.
            /// </summary>
            public decimal Zadrzet_VP { get; set; }
            public decimal Zadrzet_V { get; set; }
            public decimal Zadrzeno_V { get; set; }
            public decimal VyplatitZad_V { get; set; }
            /// <summary>
            /// A group, same layout, built from typ 12 (withheld) and typ 112 (pay out withheld).
            /// </summary>
            public decimal Zadrzet_AP { get; set; }
            public decimal Zadrzet_A { get; set; }
            public decimal Zadrzeno_A { get; set; }
            public decimal VyplatitZad_A { get; set; }
            /// <summary>
            /// K group, same layout, built from typ 14 (withheld) and typ 114 (pay out withheld).
            /// </summary>
            public decimal Zadrzet_KP { get; set; }
            public decimal Zadrzet_K { get; set; }
            public decimal Zadrzeno_K { get; set; }
            public decimal VyplatitZad_K { get; set; }
            /// <summary>
            /// Narok sums typ 402 rows and ZtohoZad sums typ 405 rows that share person,
            /// employment, org unit, kod and period; ZapisDoMezd uses neither.
            /// </summary>
            public decimal Narok { get; set; }
            public decimal ZtohoZad { get; set; }

            /// <summary>
            /// Read from p_kateg.druh_kat through the employment's prac_kateg, so it depends on
            /// both left joins finding a row.
            /// </summary>
            public string DruhKateg { get; set; }

            /// <summary>
            /// base.Clone must return a RadekLorvito, otherwise result is null. Any field added to
            /// this class has to be copied here too, or clones lose it.
            /// </summary>
            public override object Clone()
            {
                RadekLorvito result = base.Clone() as RadekLorvito;
                result.Zadrzet_VP = Zadrzet_VP;
                result.Zadrzet_AP = Zadrzet_AP;
                result.Zadrzet_KP = Zadrzet_KP;
                result.Zadrzet_V = Zadrzet_V;
                result.Zadrzet_A = Zadrzet_A;
                result.Zadrzet_K = Zadrzet_K;
                result.Zadrzeno_V = Zadrzeno_V;
                result.Zadrzeno_A = Zadrzeno_A;
                result.Zadrzeno_K = Zadrzeno_K;
                result.VyplatitZad_V = VyplatitZad_V;
                result.VyplatitZad_A = VyplatitZad_A;
                result.VyplatitZad_K = VyplatitZad_K;
                result.Narok = Narok;
                result.ZtohoZad = ZtohoZad;
                result.DruhKateg = DruhKateg;
                return result;
            }
        }

        /// <summary>
        /// Each filter parameter is optional: a null id, id_zdroj, id_poz, whereInTyp, obdobi,
        /// datum_od, datum_do, p_typ_org_j or p_org_j adds no condition. prava == 0 turns off the
        /// row-rights check. CerpOdDo limits the cerpano sum to the date bounds, sloucitZust merges
        /// remainder rows, and podminka is a dynamic LINQ filter applied last.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        static public List<RadekLorvito> Premie(int? id, int? id_zdroj, int? id_poz, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, bool CerpOdDo, string whereInTyp, string podminka, bool sloucitZust, short? p_typ_org_j, string p_org_j, short prava = 0)
        {
            List<RadekLorvito> result = new List<RadekLorvito>();
            string cmdStr;
            // Declared outside the try so the finally block can close whatever reader was opened;
            // it stays null if ExecuteReader throws.
            IDataReader Read = null;

            // Cuts the period to the first day of its month. The employment-table choice below
            // compares this value with Globals.AktObdobi and uses it as the pom_zal snapshot date.
            obdobi = obdobi.HasValue ? new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1) : (DateTime?)null;

            // Each correlated subquery sums premie rows of one typ with the same os_cislo,
            // cislo_pom and kod. The zadrzet*, vyplatit*, narok and ztoho_zad sums also match the
            // org unit and the same obdobi. The zadrzeno* sums span all org units but only earlier
            // periods, and the cerpani_zadrzneho* sums take the rows whose id_zdroj points at
            // those earlier rows. cerpano sums rows drawn from p itself; only with CerpOdDo and at
            // least one date are the bounds appended there, as conditions on p.obdobi. SUM over no
            // rows is NULL, read as 0 below.
            cmdStr = "SELECT p.id, p.id_zdroj, p.id_pozadavku, p.typ ,p.obdobi, p.datum, p.os_cislo, p.cislo_pom, p.typ_org_j, p.org_j, p.procento, p.castka, "
                + SqlPrikaz.TrimStart + "p.popis" + SqlPrikaz.TrimEnd + " AS popis, "
                + SqlPrikaz.TrimStart + "z.jmeno" + SqlPrikaz.TrimEnd + " AS jmeno, "
                + SqlPrikaz.TrimStart + "z.prijmeni" + SqlPrikaz.TrimEnd + " AS prijmeni, "
                + "( SELECT SUM(s.castka) FROM premie s WHERE s.id_zdroj = p.id"
                + ((CerpOdDo && (datum_od.HasValue || datum_do.HasValue)) ?
                    (datum_od.HasValue ? " AND ( p.obdobi >= " + SqlPrikaz.ValueToString(datum_od) + " OR p.obdobi IS NULL )" : "")
                    + (datum_do.HasValue ? " AND ( p.obdobi <= " + SqlPrikaz.ValueToString(datum_do) + " OR p.obdobi IS NULL )" : "")
                    : ""
                ) + " ) AS cerpano, "
                + "( SELECT SUM(sn.castka) FROM premie sn WHERE sn.os_cislo = p.os_cislo AND sn.cislo_pom = p.cislo_pom AND sn.typ_org_j = p.typ_org_j AND sn.org_j = p.org_j AND sn.typ = 402 AND sn.kod = p.kod AND sn.obdobi = p.obdobi ) AS narok, "
                + "( SELECT SUM(snz.castka) FROM premie snz WHERE snz.os_cislo = p.os_cislo AND snz.cislo_pom = p.cislo_pom AND snz.typ_org_j = p.typ_org_j AND snz.org_j = p.org_j AND snz.typ = 405 AND snz.kod = p.kod AND snz.obdobi = p.obdobi ) AS ztoho_zad, "
                + "( SELECT SUM(s.castka) FROM premie s WHERE s.os_cislo = p.os_cislo AND s.cislo_pom = p.cislo_pom AND s.typ_org_j = p.typ_org_j AND s.org_j = p.org_j AND s.typ = 6 AND s.kod = p.kod AND s.obdobi = p.obdobi ) AS zadrzet, "
                + "( SELECT SUM(pr_zad.castka) FROM premie pr_zad WHERE pr_zad.os_cislo = p.os_cislo AND pr_zad.cislo_pom = p.cislo_pom AND pr_zad.typ = 6 AND pr_zad.kod = p.kod AND pr_zad.obdobi < p.obdobi ) AS zadrzeno, "
                + "( SELECT SUM(pr_zad_cerp.castka) FROM premie pr_zad_cerp WHERE pr_zad_cerp.id_zdroj IN ( SELECT pr_zad2.id FROM premie pr_zad2 WHERE pr_zad2.os_cislo = p.os_cislo AND pr_zad2.cislo_pom = p.cislo_pom AND pr_zad2.typ = 6 AND pr_zad2.kod = p.kod AND pr_zad2.obdobi < p.obdobi ) ) AS cerpani_zadrzneho, "
                + "( SELECT SUM(pr_zad_v.castka) FROM premie pr_zad_v WHERE pr_zad_v.os_cislo = p.os_cislo AND pr_zad_v.cislo_pom = p.cislo_pom AND pr_zad_v.typ_org_j = p.typ_org_j AND pr_zad_v.org_j = p.org_j AND pr_zad_v.typ = 104 AND pr_zad_v.kod = p.kod AND pr_zad_v.obdobi = p.obdobi ) AS vyplatit_zad, "
                + "( SELECT SUM(sv.castka) FROM premie sv WHERE sv.os_cislo = p.os_cislo AND sv.cislo_pom = p.cislo_pom AND sv.typ_org_j = p.typ_org_j AND sv.org_j = p.org_j AND sv.typ = 10 AND sv.kod = p.kod AND sv.obdobi = p.obdobi ) AS zadrzet_v, "
                + "( SELECT SUM(svp.procento) FROM premie svp WHERE svp.os_cislo = p.os_cislo AND svp.cislo_pom = p.cislo_pom AND svp.typ_org_j = p.typ_org_j AND svp.org_j = p.org_j AND svp.typ = 10 AND svp.kod = p.kod AND svp.obdobi = p.obdobi ) AS zadrzet_vp, "
                + "( SELECT SUM(pr_zadv.castka) FROM premie pr_zadv WHERE pr_zadv.os_cislo = p.os_cislo AND pr_zadv.cislo_pom = p.cislo_pom AND pr_zadv.typ = 10 AND pr_zadv.kod = p.kod AND pr_zadv.obdobi < p.obdobi ) AS zadrzeno_v, "
                + "( SELECT SUM(pr_zad_cerpv.castka) FROM premie pr_zad_cerpv WHERE pr_zad_cerpv.id_zdroj IN ( SELECT pr_zad2v.id FROM premie pr_zad2v WHERE pr_zad2v.os_cislo = p.os_cislo AND pr_zad2v.cislo_pom = p.cislo_pom AND pr_zad2v.typ = 10 AND pr_zad2v.kod = p.kod AND pr_zad2v.obdobi < p.obdobi ) ) AS cerpani_zadrzneho_v, "
                + "( SELECT SUM(pr_zad_vv.castka) FROM premie pr_zad_vv WHERE pr_zad_vv.os_cislo = p.os_cislo AND pr_zad_vv.cislo_pom = p.cislo_pom AND pr_zad_vv.typ_org_j = p.typ_org_j AND pr_zad_vv.org_j = p.org_j AND pr_zad_vv.typ = 110 AND pr_zad_vv.kod = p.kod AND pr_zad_vv.obdobi = p.obdobi ) AS vyplatit_zad_v, "
                + "( SELECT SUM(sa.castka) FROM premie sa WHERE sa.os_cislo = p.os_cislo AND sa.cislo_pom = p.cislo_pom AND sa.typ_org_j = p.typ_org_j AND sa.org_j = p.org_j AND sa.typ = 12 AND sa.kod = p.kod AND sa.obdobi = p.obdobi ) AS zadrzet_a, "
                + "( SELECT SUM(sap.procento) FROM premie sap WHERE sap.os_cislo = p.os_cislo AND sap.cislo_pom = p.cislo_pom AND sap.typ_org_j = p.typ_org_j AND sap.org_j = p.org_j AND sap.typ = 12 AND sap.kod = p.kod AND sap.obdobi = p.obdobi ) AS zadrzet_ap, "
                + "( SELECT SUM(pr_zada.castka) FROM premie pr_zada WHERE pr_zada.os_cislo = p.os_cislo AND pr_zada.cislo_pom = p.cislo_pom AND pr_zada.typ = 12 AND pr_zada.kod = p.kod AND pr_zada.obdobi < p.obdobi ) AS zadrzeno_a, "
                + "( SELECT SUM(pr_zad_cerpa.castka) FROM premie pr_zad_cerpa WHERE pr_zad_cerpa.id_zdroj IN ( SELECT pr_zad2a.id FROM premie pr_zad2a WHERE pr_zad2a.os_cislo = p.os_cislo AND pr_zad2a.cislo_pom = p.cislo_pom AND pr_zad2a.typ = 12 AND pr_zad2a.kod = p.kod AND pr_zad2a.obdobi < p.obdobi ) ) AS cerpani_zadrzneho_a, "
                + "( SELECT SUM(pr_zad_va.castka) FROM premie pr_zad_va WHERE pr_zad_va.os_cislo = p.os_cislo AND pr_zad_va.cislo_pom = p.cislo_pom AND pr_zad_va.typ_org_j = p.typ_org_j AND pr_zad_va.org_j = p.org_j AND pr_zad_va.typ = 112 AND pr_zad_va.kod = p.kod AND pr_zad_va.obdobi = p.obdobi ) AS vyplatit_zad_a, "
                + "( SELECT SUM(sk.castka) FROM premie sk WHERE sk.os_cislo = p.os_cislo AND sk.cislo_pom = p.cislo_pom AND sk.typ_org_j = p.typ_org_j AND sk.org_j = p.org_j AND sk.typ = 14 AND sk.kod = p.kod AND sk.obdobi = p.obdobi ) AS zadrzet_k, "
                + "( SELECT SUM(skp.procento) FROM premie skp WHERE skp.os_cislo = p.os_cislo AND skp.cislo_pom = p.cislo_pom AND skp.typ_org_j = p.typ_org_j AND skp.org_j = p.org_j AND skp.typ = 14 AND skp.kod = p.kod AND skp.obdobi = p.obdobi ) AS zadrzet_kp, "
                + "( SELECT SUM(pr_zadk.castka) FROM premie pr_zadk WHERE pr_zadk.os_cislo = p.os_cislo AND pr_zadk.cislo_pom = p.cislo_pom AND pr_zadk.typ = 14 AND pr_zadk.kod = p.kod AND pr_zadk.obdobi < p.obdobi ) AS zadrzeno_k, "
                + "( SELECT SUM(pr_zad_cerpk.castka) FROM premie pr_zad_cerpk WHERE pr_zad_cerpk.id_zdroj IN ( SELECT pr_zad2k.id FROM premie pr_zad2k WHERE pr_zad2k.os_cislo = p.os_cislo AND pr_zad2k.cislo_pom = p.cislo_pom AND pr_zad2k.typ = 14 AND pr_zad2k.kod = p.kod AND pr_zad2k.obdobi < p.obdobi ) ) AS cerpani_zadrzneho_k, "
                + "( SELECT SUM(pr_zad_vk.castka) FROM premie pr_zad_vk WHERE pr_zad_vk.os_cislo = p.os_cislo AND pr_zad_vk.cislo_pom = p.cislo_pom AND pr_zad_vk.typ_org_j = p.typ_org_j AND pr_zad_vk.org_j = p.org_j AND pr_zad_vk.typ = 114 AND pr_zad_vk.kod = p.kod AND pr_zad_vk.obdobi = p.obdobi ) AS vyplatit_zad_k, "
                + "pom.prac_str, s.nazev as str_nazev, s.skup_str, ss.skup_nazev " // přidáno
                + ", pz.typ_org_j AS typ_oj_zdroj, pz.org_j AS oj_zdroj " // zjistit organizační jednotky (pracoviště, skupinu pracoviš) zdroje pro daný požadavek
                + ", p.schvaleno, p.uzavreno, p.kod, pom.datum_ukonc, kat.druh_kat " // přidáno
                + ", wf_pr.stav, wf_pr.sys_stav " // workflow
                + "FROM premie p "
                + "LEFT OUTER JOIN pracovnici z ON p.os_cislo = z.os_cislo "
                + ((!obdobi.HasValue || obdobi.Value >= Globals.AktObdobi) ?
                    "LEFT OUTER JOIN prac_pom pom ON pom.os_cislo = p.os_cislo AND pom.cislo_pom = p.cislo_pom "
                    : "LEFT OUTER JOIN pom_zal pom ON pom.os_cislo = p.os_cislo AND pom.cislo_pom = p.cislo_pom AND pom.datum = " + SqlPrikaz.ValueToString(obdobi) + " "
                );
            // pom is whichever employment table the join above chose. prac_str, prac_kateg and
            // datum_ukonc come from prac_pom for current, future or unset periods, and from the
            // pom_zal snapshot for past ones.
            cmdStr += "LEFT OUTER JOIN p_kateg kat ON kat.cis_kat = pom.prac_kateg "; //připojeno kvůli poli druh_kat
            // The source row pz gives the org unit the amount is drawn from. The workflow join
            // skips archived processes ('a') and those in state 'diskuse'. WHERE 1 = 1 lets every
            // filter below begin with AND.
            cmdStr += "LEFT OUTER JOIN stred s ON s.str = pom.prac_str " //na pracovišti
                + "LEFT OUTER JOIN skup_stred ss ON ss.skup_str = s.skup_str " //na pracovišti
                + "LEFT OUTER JOIN premie pz ON pz.id = p.id_zdroj " // zjistit organizační jednotky (pracoviště, skupinu pracoviš) zdroje pro daný požadavek
                + "LEFT OUTER JOIN workfl_proc wf_pr ON wf_pr.id_poz = p.id_pozadavku AND (wf_pr.archiv IS NULL OR wf_pr.archiv <> 'a') AND wf_pr.stav <> 'diskuse' " // workflow
                + "WHERE 1 = 1";
            // přidávání vrázek do SQL dotazu podle zadaných parametrů
            cmdStr += (!id.HasValue ? "" : " AND p.id = " + SqlPrikaz.ValueToString(id));
            cmdStr += (!id_zdroj.HasValue ? "" : " AND p.id_zdroj = " + SqlPrikaz.ValueToString(id_zdroj));
            cmdStr += (!id_poz.HasValue ? "" : " AND p.id_pozadavku = " + SqlPrikaz.ValueToString(id_poz));
            // whereInTyp is not inserted as given: SeznamTypu rebuilds it from parsed numbers.
            cmdStr += (whereInTyp == null ? "" : " AND p.typ IN (" + SeznamTypu(whereInTyp) + ")");
            if (obdobi.HasValue)
            {
                DateTime od = new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1);
                // Month window from the first day to the day before the next month's first day;
                // for a 30-day month the upper bound is the 30th. Rows with no obdobi pass every
                // date filter here and below.
                cmdStr += " AND ( ( p.obdobi >= " + SqlPrikaz.ValueToString(od) + " AND p.obdobi <= " + SqlPrikaz.ValueToString(od.AddMonths(1).AddDays(-1)) + " ) OR p.obdobi IS NULL )";
            }
            // datum_od and datum_do are added alongside the month window, so when both kinds are
            // given all conditions must hold.
            if (datum_od.HasValue)
            {
                cmdStr += " AND ( p.obdobi >= " + SqlPrikaz.ValueToString(datum_od) + " OR p.obdobi IS NULL )";
            }
            if (datum_do.HasValue)
            {
                cmdStr += " AND ( p.obdobi <= " + SqlPrikaz.ValueToString(datum_do) + " OR p.obdobi IS NULL )";
            }
            if (p_typ_org_j.HasValue)
            {
                cmdStr += " AND ( p.typ_org_j = " + SqlPrikaz.ValueToString(p_typ_org_j) + " )";
            }
            if (p_org_j != null)
            {
                cmdStr += " AND ( p.org_j IN (" + SqlPrikaz.ValueToString(p_org_j) + ") )";
            }
            // This order only holds until result.Sort() re-sorts the list after reading.
            cmdStr += " ORDER BY obdobi, typ_org_j DESC, org_j, typ";
            try
            {
                Read = SqlPrikaz.ExecuteReader(cmdStr, null);

                // Caches org-unit name dictionaries for this call, keyed by unit type and loaded
                // the first time a key is needed, so each key is fetched at most once.
                Hashtable oj_nazvy = new Hashtable();
                // Passed by reference to IsEditable for every row, so whatever it stores there is
                // shared by all rows of this call.
                Hashtable povol_presah_mesicniho_rozpoctu = new Hashtable();

                // Workplace lookup keyed by workplace code, used below to fill workplace and group
                // data the employment join did not supply.
                Dictionary<string, RadekStred> stred = OrgJednTyp.Stred();
                while (Read.Read())
                {
                    short typ = GetNullOrData.GetInt16(Read, "typ", 0);
                    short typ_org_j = GetNullOrData.GetInt16(Read, "typ_org_j", 0);
                    string org_j = GetNullOrData.GetString(Read, "org_j", "", true);
                    decimal os_cislo = GetNullOrData.GetDecimal(Read, "os_cislo", 0);
                    short cislo_pom = GetNullOrData.GetInt16(Read, "cislo_pom", 0);

                    // && binds tighter than ||. With prava 0 every row is kept. Otherwise a row
                    // needs row rights on its person and employment and must not belong to
                    // Globals.OsCisloAktUserNeboZastupovany. RadkovePrava.OsCislo is still called
                    // first for every row.
                    if (Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom) && Globals.OsCisloAktUserNeboZastupovany != os_cislo || prava == 0)
                    {
                        RadekLorvito row = new RadekLorvito();

                        row.Id = GetNullOrData.GetInt32(Read, "id", 0);
                        row.IdZdroj = GetNullOrData.GetInt32(Read, "id_zdroj");
                        row.IdPozadavku = GetNullOrData.GetInt32(Read, "id_pozadavku");

                        row.Stav = GetNullOrData.GetString(Read, "stav", null, true);

                        row.Typ = typ;
                        // The type name is looked up only when a current HttpContext exists;
                        // outside a web request TypNazev stays unset.
                        if (HttpContext.Current != null)
                        {
                            row.TypNazev = TypPolozkyPremie.Ciselnik()[typ];
                        }
                        row.Kod = GetNullOrData.GetInt16(Read, "kod");
                        // A missing datum becomes a fixed default date rather than null.
                        row.Datum = GetNullOrData.GetDateTime(Read, "datum", new DateTime(2000, 1, 1));
                        row.Schvaleno = GetNullOrData.GetDateTime(Read, "schvaleno");
                        row.Uzavreno = GetNullOrData.GetInt16(Read, "uzavreno");
                        row.Obdobi = GetNullOrData.GetDateTime(Read, "obdobi");
                        row.OsCislo = os_cislo;
                        row.CisloPom = cislo_pom;
                        // Surname, a space, then first name; a null surname leaves only a leading
                        // space before the first name.
                        row.Jmeno = GetNullOrData.GetDbString(Read, "prijmeni")?.ToString() + " " + GetNullOrData.GetString(Read, "jmeno");
                        row.DruhKateg = GetNullOrData.GetString(Read, "druh_kat", true);
                        row.PracStr = GetNullOrData.GetString(Read, "prac_str", null, true);
                        row.PracStrNazev = GetNullOrData.GetString(Read, "str_nazev", null, true);
                        row.SkupStr = GetNullOrData.GetInt16(Read, "skup_str");
                        row.SkupStrNazev = GetNullOrData.GetString(Read, "skup_nazev", null, true);
                        row.DatumUkoncPom = GetNullOrData.GetDateTime(Read, "datum_ukonc");

                        #region Lorvito - zjištění jestli se má zobrazit/editovat řádek
                        // Premie.IsEditable decides editability per row and shares the
                        // povol_presah_mesicniho_rozpoctu table across rows.
                        row.AllowEdit = AlriDor.Premie.Premie.IsEditable(row, ref povol_presah_mesicniho_rozpoctu);
                        #endregion

                        #region Lorvito - doplnění názvu pracoviště nebo skupiny pracovišt, pokud je jako zdroj
                        // Stays empty for unit types other than 4 and 5, since only those get
                        // names loaded.
                        string cur_oj_nazev = "";

                        // doplnění identifikace OJ
                        if (typ_org_j == 4 || typ_org_j == 5)
                        {
                            if (oj_nazvy[typ_org_j] == null)
                            {
                                oj_nazvy[typ_org_j] = OrgJednTyp.NazvyOrgJedn(typ_org_j);
                            }
                            cur_oj_nazev = ((TDictionary<string, string>)(oj_nazvy[typ_org_j]))[org_j, org_j];
                        }

                        row.TypOj = typ_org_j;
                        row.Oj = org_j;
                        row.OjNazev = cur_oj_nazev;

                        // doplnění identifikace OJ pro zdroj
                        row.TypOjZdroj = GetNullOrData.GetInt16(Read, "typ_oj_zdroj");
                        // Both come from the pz join, so they are unset when p has no source row;
                        // OjZdrojNazev is filled below only when both are set and the type is 4 or
                        // 5.
                        row.OjZdroj = GetNullOrData.GetString(Read, "oj_zdroj", null, true);

                        //pokud je zdroj na oj pracoviště nebo skupiny pracovišt
                        if ((row.TypOjZdroj != null && row.OjZdroj != null) && (row.TypOjZdroj == 4 || row.TypOjZdroj == 5))
                        {
                            //načtení názvů org. jednotek
                            if (oj_nazvy[row.TypOjZdroj] == null)
                            {
                                oj_nazvy[row.TypOjZdroj] = OrgJednTyp.NazvyOrgJedn(row.TypOjZdroj.Value);
                            }
                            //k názvu z kódu
                            row.OjZdrojNazev = ((TDictionary<string, string>)(oj_nazvy[row.TypOjZdroj]))[(string)row.OjZdroj, (string)row.OjZdroj];
                        }


                        // Fills workplace and group from the row's own unit when the employment
                        // join gave none: type 4 units are workplaces found in stred, type 5 units
                        // are workplace groups.
                        switch (typ_org_j)
                        {
                            case 4:
                                if (String.IsNullOrEmpty(row.PracStr))
                                { // neexistuje v prac_pom => dodefinovat z org_j
                                    row.PracStr = org_j;
                                    // stred[org_j] throws KeyNotFoundException when the code is
                                    // not in the workplace dictionary.
                                    row.PracStrNazev = stred[org_j].nazev;
                                }
                                // doplnit skupSTr
                                if (row.SkupStr == null)
                                {
                                    row.SkupStr = stred[org_j].skup_str;
                                    row.SkupStrNazev = stred[org_j].skup_nazev;
                                }
                                break;
                            case 5:
                                if (row.SkupStr == null) // neexistuje v prac_pom => dodefinovat z org_j
                                {
                                    // org_j must hold a number here, or Convert.ToInt32 throws
                                    // FormatException.
                                    row.SkupStr = Convert.ToInt32(org_j);
                                    // The group name comes from the first workplace in that group;
                                    // First throws InvalidOperationException when no workplace has
                                    // that skup_str.
                                    var pom = stred.First(x => x.Value.skup_str == row.SkupStr).Value;
                                    row.SkupStrNazev = pom.skup_nazev;
                                }
                                break;
                        }
                        #endregion

                        row.Procento = GetNullOrData.GetInt16(Read, "procento", 0);
                        decimal castka = GetNullOrData.GetDecimal(Read, "castka", 0); // nárok
                        decimal cerpano = GetNullOrData.GetDecimal(Read, "cerpano", 0); // čerpón nárok
                        row.Castka = castka;
                        row.Cerpano = cerpano;
                        // Computed as castka plus cerpano, e.g. 1000 and -300 give 700. The
                        // sloucitZust merge below recomputes it with its own formula.
                        row.Zustatek = castka + cerpano;

                        row.Narok = GetNullOrData.GetDecimal(Read, "narok", 0);
                        row.ZtohoZad = GetNullOrData.GetDecimal(Read, "ztoho_zad", 0);

                        row.Zadrzet = GetNullOrData.GetDecimal(Read, "zadrzet", 0);
                        // Earlier periods' typ 6 amounts plus the rows drawn from them; e.g. 500
                        // withheld before and -200 drawn give 300. The V, A and K lines below
                        // follow the same pattern.
                        row.Zadrzeno = GetNullOrData.GetDecimal(Read, "zadrzeno", 0) + GetNullOrData.GetDecimal(Read, "cerpani_zadrzneho", 0);
                        row.VyplatitZad = GetNullOrData.GetDecimal(Read, "vyplatit_zad", 0);
                        row.Zadrzet_V = GetNullOrData.GetDecimal(Read, "zadrzet_v", 0);
                        // The percentage sums are read as Int16 and stored in decimal properties.
                        row.Zadrzet_VP = GetNullOrData.GetInt16(Read, "zadrzet_vp", 0);
                        row.Zadrzeno_V = GetNullOrData.GetDecimal(Read, "zadrzeno_v", 0) + GetNullOrData.GetDecimal(Read, "cerpani_zadrzneho_v", 0);
                        row.VyplatitZad_V = GetNullOrData.GetDecimal(Read, "vyplatit_zad_v", 0);
                        row.Zadrzet_A = GetNullOrData.GetDecimal(Read, "zadrzet_a", 0);
                        row.Zadrzet_AP = GetNullOrData.GetInt16(Read, "zadrzet_ap", 0);
                        row.Zadrzeno_A = GetNullOrData.GetDecimal(Read, "zadrzeno_a", 0) + GetNullOrData.GetDecimal(Read, "cerpani_zadrzneho_a", 0);
                        row.VyplatitZad_A = GetNullOrData.GetDecimal(Read, "vyplatit_zad_a", 0);
                        row.Zadrzet_K = GetNullOrData.GetDecimal(Read, "zadrzet_k", 0);
                        row.Zadrzet_KP = GetNullOrData.GetInt16(Read, "zadrzet_kp", 0);
                        row.Zadrzeno_K = GetNullOrData.GetDecimal(Read, "zadrzeno_k", 0) + GetNullOrData.GetDecimal(Read, "cerpani_zadrzneho_k", 0);
                        row.VyplatitZad_K = GetNullOrData.GetDecimal(Read, "vyplatit_zad_k", 0);

                        row.Popis = GetNullOrData.GetString(Read, "popis");

                        result.Add(row);
                    }
                }
            }
            finally
            {
                if (Read != null)
                {
                    if (!Read.IsClosed) { Read.Close(); }
                    Read.Dispose();
                }
            }
            // Re-sorts with the row type's own comparison, replacing the SQL ORDER BY.
            result.Sort();

            if (sloucitZust)
            {
                // FindAll returns a new list, so removing typ 2 rows from result inside this loop
                // does not disturb the enumeration.
                foreach (RadekLorvito item in result.FindAll(x => x.Typ == 0))
                {
                    // A typ 0 row with Castka 1000 and Cerpano 300, plus typ 2 rows 200/50 and
                    // 100/0 of the same unit, ends with Castka 1300, Cerpano 350 and Zustatek 950.
                    // The first typ 0 row of a unit absorbs all its typ 2 rows, so a later typ 0
                    // row of that unit finds none. Typ 2 rows with no typ 0 row in their unit stay
                    // in the list.
                    List<RadekLorvito> zust = result.FindAll(x => x.Typ == 2 && x.TypOj == item.TypOj && x.Oj == item.Oj);
                    item.Castka += zust.Sum(x => x.Castka);
                    item.Cerpano += zust.Sum(x => x.Cerpano);
                    item.Zustatek = item.Castka - item.Cerpano;
                    result.RemoveAll(x => x.Typ == 2 && x.TypOj == item.TypOj && x.Oj == item.Oj);
                }
            }
            // The dynamic LINQ condition is written against RadekLorvito property names, such as
            // "Typ == 0". It runs after the merge, so it sees the merged totals, and it is skipped
            // on an empty list.
            if (!string.IsNullOrEmpty(podminka) && result.Count > 0)
            {
                result = result.AsEnumerable().AsQueryable().Where(podminka).ToList();
            }
            return result;
        }

        /// <summary>
        /// Parses each comma-separated entry as a short and joins the numbers with ", ", so only
        /// integers reach the SQL; "1, 2,,6" becomes "1, 2, 6". A non-integer entry throws
        /// FormatException, and one outside the short range throws OverflowException.
        /// </summary>
        private static string SeznamTypu(string whereInTyp)
        {
            return string.Join(", ", whereInTyp
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => short.Parse(x.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Writes the rows of period obdobi to payroll per person and employment. Existing entries
        /// for that person, employment and the rows' codes and units are deleted first. Then one
        /// entry is inserted for each row that has a kod. Rows with a null OsCislo or CisloPom are
        /// skipped.
        /// </summary>
        static public int ZapisDoMezd(List<RadekLorvito> cerpani, DateTime obdobi)
        {
            int pocet = 0;

            foreach (decimal? os_cislo in cerpani.Select(x => x.OsCislo)
                .Distinct()
                .ToList())
            {
                if (os_cislo.HasValue)
                {
                    foreach (short? cis_pom in cerpani.FindAll(x => x.OsCislo == os_cislo).Select(x => x.CisloPom)
                        .Distinct()
                        .ToList())
                    {
                        if (cis_pom.HasValue)
                        {
                            // Rows match only on exact DateTime equality with obdobi, so obdobi
                            // must equal the stored period value, time part included; rows of
                            // other periods in cerpani are ignored.
                            List<RadekLorvito> radky = cerpani.FindAll(x => x.OsCislo == os_cislo && x.CisloPom == cis_pom && x.Obdobi == obdobi);
                            List<short> kody = radky.FindAll(x => x != null).Select(x => (short)x.Kod).Distinct().ToList();
                            // Distinct leaves at most one null, which Remove then drops, so only
                            // actual unit codes reach DeleteOdmeny.
                            List<string> oj = radky.Select(x => x.Oj).Distinct().ToList();
                            oj.Remove(null);

                            // Runs for every person and employment in cerpani, before that pair's
                            // inserts. When none of their rows falls in obdobi, both lists passed
                            // are empty.
                            AlriDor.Premie.Premie.DeleteOdmeny((decimal)os_cislo, (short)cis_pom, kody, oj, obdobi);

                            foreach (RadekLorvito radek in radky)
                            {
                                if (radek.Kod != null)
                                {
                                    // The payroll amount is the negated sum of Castka, the four
                                    // withheld amounts and the four payout amounts; e.g. Castka
                                    // 1000, Zadrzet 200, VyplatitZad_V 50 and the rest 0 give
                                    // -1250. The row id and the acting user's number are passed
                                    // along.
                                    pocet += AlriDor.Premie.Premie.InsertToOdmeny(
                                        (decimal)radek.OsCislo,
                                        (short)radek.CisloPom,
                                        radek.Oj,
                                        (short)radek.Kod,
                                        -radek.Castka
                                            - radek.Zadrzet
                                            - radek.Zadrzet_V
                                            - radek.Zadrzet_A
                                            - radek.Zadrzet_K
                                            - radek.VyplatitZad
                                            - radek.VyplatitZad_V
                                            - radek.VyplatitZad_A
                                            - radek.VyplatitZad_K,
                                        (DateTime)radek.Obdobi
                                        , radek.Id
                                        , Globals.OsCisloAktUserNeboZastupovany);
                                }
                            }
                        }
                    }
                }
            }

            // The sum of InsertToOdmeny's return values over all inserts, not a count of the rows
            // examined.
            return pocet;
        }
    }
}
