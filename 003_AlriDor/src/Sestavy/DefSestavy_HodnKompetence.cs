/*
 * Builds the competence-evaluation report and the option lists for its filters. Retrieve builds a
 * key from the current user and every filter, and returns the last table it built if that key
 * covers the request; otherwise it packs the filters into RetrieveArgs, calls the base Retrieve,
 * and keeps the result in one static slot. DataBind unpacks those same fields and runs one query
 * over evaluation headers and items. It keeps only rows the user's row rights allow, groups
 * adjacent rows by the chosen employee and competence keys, and lets PridejRadek emit one averaged
 * row per group. Static lookup caches are shared by all instances, and the cisl* methods feed the
 * filter lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Linq;
using AlriDor.Exceptions;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.Funkce;
using AlriDor.Prava;
using AlriDor.PracovniMista;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// DataObject here and DataObjectMethod on the select methods are the System.ComponentModel
    /// markers that let data-source designers find the class and its Select methods.
    /// </summary>
    [DataObject]
    public class DefSestavy_HodnKompetence : SestavaParent
    {
        /// <summary>
        /// Holds only the most recent table built by Retrieve. Its TableName carries the key the
        /// table was built for, and the next Retrieve compares against it. Being static, one slot
        /// is shared by every instance and every user in the process, and each new build overwrites
        /// it.
        /// </summary>
        static DataTable zalKompetence;

        /// <summary>
        /// Static lookup that PridejRadek uses to show a division name in place of its number.
        /// Being static, the cache lives for the whole process.
        /// </summary>
        private static HashScalarPamet H_divize = new HashScalarPamet("SELECT naz_divize FROM divize WHERE cis_divize = ");
        /// <summary>
        /// Static lookup that PridejRadek uses to show the name of a group of centres in place of
        /// its number.
        /// </summary>
        private static HashScalarPamet H_skup_str = new HashScalarPamet("SELECT skup_nazev FROM skup_stred WHERE skup_str = ");
        /// <summary>
        /// Static lookup that PridejRadek uses to turn a competence type number into its type name.
        /// </summary>
        private static HashScalarPamet H_typ_kompetenci = new HashScalarPamet("SELECT nazev_typu FROM kompetence_typy WHERE typ_kompetenci = ");
        /// <summary>
        /// Static lookup that PridejRadek uses to turn a competence code (p.pozadavek, a string)
        /// into its meaning text.
        /// </summary>
        private static HashScalarPamet H_kompetence = new HashScalarPamet("SELECT vyznam FROM kompetence WHERE cislo = ");
        /// <summary>
        /// Static lookup that PridejRadek uses to fill the "jmeno" column from the personal number.
        /// </summary>
        private static HashPametCeleJmeno H_CeleJmena = new HashPametCeleJmeno();
        /// <summary>
        /// Static lookup that PridejRadek uses to fill the "prac_misto" column from the workplace
        /// id.
        /// </summary>
        private static HashPametCelyNazev H_CelyNazev = new HashPametCelyNazev();

        /// <summary>
        /// Process-wide memo of stage values, so each raw stage number from the items is converted
        /// only once.
        /// </summary>
        private static HashPametStpne H_Stupne = new HashPametStpne();
        /// <summary>
        /// Memoizes Hodnoceni.GetHodnotaStupneKompetenci per stage number, keyed by the number's
        /// text.
        /// </summary>
        private class HashPametStpne
        {
            /// <summary>
            /// Non-generic Hashtable keyed by key.ToString() (stage 5 is stored under "5") and
            /// holding boxed Int16 values. The initial capacity is 31.
            /// </summary>
            System.Collections.Hashtable pamet;
            public HashPametStpne()
            {
                pamet = new System.Collections.Hashtable(31);
            }

            /// <summary>
            /// Returns the cached value when present. Otherwise it asks
            /// Hodnoceni.GetHodnotaStupneKompetenci, stores the result and returns it. The cast
            /// (Int16)a unboxes, so the stored object must be a boxed Int16.
            /// </summary>
            public Int16 Get(int key)
            {
                object a = pamet[key.ToString()];
                // A missing key reads as null from a Hashtable. Because a stored value is never
                // null, each stage number is fetched at most once per process.
                if (a == null)
                {
                    a = AlriDor.Hodnoceni.Hodnoceni.GetHodnotaStupneKompetenci(key);
                    pamet[key.ToString()] = (Int16)a;
                    return (Int16)a;
                }
                else
                    return (Int16)a;
            }
        }

        /// <summary>
        /// Process-wide memo of the lowest stage order per competence type. Percentage mode uses it
        /// to shift stages so the lowest one counts as zero.
        /// </summary>
        private static HashPametMinimum H_Min = new HashPametMinimum();
        /// <summary>
        /// Memoizes SELECT MIN(poradi_stupne) per competence type, keyed by the type number's text.
        /// </summary>
        private class HashPametMinimum
        {
            /// <summary>
            /// Hashtable of boxed Int16 minima, keyed by typ_kompetenci.ToString().
            /// </summary>
            System.Collections.Hashtable pamet;
            public HashPametMinimum()
            {
                pamet = new System.Collections.Hashtable(31);
            }

            /// <summary>
            /// On a cache miss, runs the MIN query for the type. If it yields no value, it throws a
            /// NoticeException telling the user that the stage dictionary is incomplete. Otherwise
            /// it stores and returns the minimum.
            /// </summary>
            public Int16 Get(int typ_kompetenci)
            {
                object a = pamet[typ_kompetenci.ToString()];
                if (a == null)
                {
                    // MIN over no rows gives SQL NULL. This is the case the following check turns
                    // into a user-facing notice instead of caching a value.
                    a = SqlPrikaz.ExecuteScalarInt16("SELECT MIN(poradi_stupne) FROM kompeten_stupne WHERE typ_kompetenci = " + typ_kompetenci.ToString());
                    if (a == null)
                        throw new NoticeException("Není kompletně naplněn číselník 'Stupně kompetencí' v agendě Popisy pracovních míst. Číselník je nezbytný pro hodnocení kompetencí.");
                    pamet[typ_kompetenci.ToString()] = (Int16)a;
                    return (Int16)a;
                }
                else
                    return (Int16)a;
            }
        }

        /// <summary>
        /// Sets only the report title shown to the user. The columns come from GetSloupce.
        /// </summary>
        public DefSestavy_HodnKompetence()
        {
            this.Nadpis = "Hodnocení zaměstnanců - kompetence";
        }

        /// <summary>
        /// Overload without the graph flag; it forwards every argument and passes graf = false.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string typ_kompetenci, string kompetence, string groupZam, string groupKom, Int16 zamceno, bool procenta, string columns, bool use_casch)
        { return this.Retrieve(Id_ha, cis_divize, skup_str, str, os_cislo, typ_kompetenci, kompetence, groupZam, groupKom, zamceno, procenta, columns, use_casch, false); }

        /// <summary>
        /// Cached entry point of the report. Every filter string may be null, which means "no
        /// restriction". zamceno selects lock state: 0 unlocked, 2 any, other values locked.
        /// procenta switches the averages from points to percentages of the requirement.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string typ_kompetenci, string kompetence, string groupZam, string groupKom, Int16 zamceno, bool procenta, string columns, bool use_casch, bool graf)
        {
            #region cache - menic pouze po zmene pro konkretniho uzivatele
            // Cache key. It starts with the literal prefix, then the user's number and each filter
            // joined by "_". A null int? prints as empty, so consecutive "_" appear. procenta
            // prints as True/False, and a comma follows before the column list. When the filters
            // hold only letters, digits and underscores, the whole part before the comma is a
            // single \w+ token.
            String nazevTable = "sestavaKompetence_" + Globals.OsCisloAktUserNeboZastupovany.ToString() + "_" + Id_ha.ToString() + "_" + cis_divize.ToString() + "_" + skup_str.ToString() + "_" + str + "_" + os_cislo + "_" + typ_kompetenci + "_" + kompetence + "_" + groupZam + "_" + groupKom + "_" + zamceno.ToString() + "_" + (procenta ? "True" : "False") + "," + columns;
            // The table is reused only when the caller asks for the cache (use_casch) and a table
            // was already built.
            if (zalKompetence != null & use_casch)
            {
                // \w+ splits a key into word tokens. Underscore counts as a word character, so
                // "sestavaKompetence_7_3_..._False" stays one token, and each column name after
                // the comma becomes its own token.
                System.Text.RegularExpressions.Regex polozky = new System.Text.RegularExpressions.Regex(@"\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.MatchCollection zalMatches = polozky.Matches(zalKompetence.TableName);
                System.Text.RegularExpressions.MatchCollection Matches = polozky.Matches(nazevTable);
                // The first token (prefix, user and filters) must match exactly. Otherwise the
                // stored table belongs to another user or another selection and is rebuilt.
                if (zalMatches[0].Value == Matches[0].Value)
                {
                    bool isAllInclude = true;
                    // Every remaining token of the new key, meaning each requested column, must
                    // appear somewhere among the stored key's tokens. Example: stored
                    // ",jmeno,body_obd,vaha" serves a request for ",jmeno,body_obd", but not one
                    // that adds "divize".
                    for (int i = 1; i < Matches.Count; i++)
                    {
                        bool isInclude = false;
                        foreach (System.Text.RegularExpressions.Match m in zalMatches)
                        {
                            if (Matches[i].Value == m.Value)
                            {
                                isInclude = true;
                                break;
                            }
                        }
                        if (!isInclude)
                        {
                            isAllInclude = false;
                            break;
                        }
                    }
                    // The stored table is returned as is, with any extra columns it already
                    // carries.
                    if (isAllInclude)
                        return zalKompetence;
                }
            }
            #endregion

            // Packs the filters into the generic RetrieveArgs slots. DataBind reads them back from
            // the same OAS*, OAI2, OAB1 and typed fields, so a slot renamed here must be renamed
            // there too. OAB2 (graf) is set here but DataBind does not read it.
            RetrieveArgs ra = new RetrieveArgs();
            ra.OAS6 = Id_ha;
            ra.OAI2 = zamceno;
            ra.OAB1 = procenta;
            ra.OAB2 = graf;
            ra.Divize = cis_divize;
            ra.SkupStred = skup_str;
            ra.PracStr = str;
            ra.OAS4 = os_cislo;
            ra.OAS0 = typ_kompetenci;
            ra.OAS1 = kompetence;
            ra.OAS2 = groupZam;
            ra.OAS3 = groupKom;
            ra.OAS5 = columns;

            DataTable vysledek = base.Retrieve(ra);
            // Stamps the table with its key so that the next call's token comparison has something
            // to compare against.
            vysledek.TableName = nazevTable;
            zalKompetence = vysledek;

            return vysledek;
        } // Retrieve

        /// <summary>
        /// Runs the report query and turns the ordered rows into one output row per group. Rows
        /// hidden by row rights are skipped. Each row's values feed four weighted averages, which
        /// PridejRadek writes and resets whenever a grouping key changes. Afterwards it fills
        /// "profese" for every row that has a workplace.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            string Id_ha = args.OAS6;
            Int16 zamceno = args.OAI2;
            bool procenta = args.OAB1;
            int? cis_divize = args.Divize;
            int? skup_str = args.SkupStred;
            string str = args.PracStr;
            string os_cislo = args.OAS4;
            string typ_kompetenci = args.OAS0;
            string kompetence = args.OAS1;
            string groupZam = args.OAS2;
            string groupKom = args.OAS3;

            System.Text.RegularExpressions.Regex polozky = new System.Text.RegularExpressions.Regex(@"\w+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Sloupec receives the word tokens of the column list. zal.Visible(name) then decides
            // which database values are read and which output columns are filled.
            Sloupec zal = new Sloupec(polozky.Matches(args.OAS5));

            // The action ids go through InputChecker.Text first. SeznamCisel then accepts only a
            // comma list of integers and rewrites it, so "3,7" becomes "3, 7" before it is placed
            // in IN (...).
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            typ_kompetenci = InputChecker.CeleCislo(typ_kompetenci, "Typ kompetencí");
            kompetence = InputChecker.CeleCislo(kompetence, "Kompetence");

            #region SQL
            // The self-evaluation (ps) is LEFT joined as the item of the same header and
            // competence with sta_edt = 1, so it can be missing. Only items whose p.sta_edt equals
            // HodnotitelDokoncil are reported. Later readers access columns by position, from 0
            // os_cislo through 14 vaha, so the order of this select list must not change.
            string sql = @"SELECT h.os_cislo, z.prijmeni, h.cislo_pom, h.id_pracmista, s.cis_divize, s.skup_str, s.nazev, h.prac_str, k.typ_kompetenci, p.pozadavek, k.vyznam, p.body_poz, p.body_obd, ps.body_obd AS sebe, p.vaha, h.cislo_pom
FROM hz_hod_hla h
INNER JOIN pracovnici z ON z.os_cislo = h.os_cislo
INNER JOIN stred s ON s.str = h.prac_str
INNER JOIN hz_hod_pol p ON p.idp = h.id
INNER JOIN kompetence k ON k.cislo = p.pozadavek
LEFT OUTER JOIN hz_hod_pol ps ON p.idp = ps.idp AND ps.pozadavek = p.pozadavek AND ps.sta_edt = 1
WHERE p.sta_edt = " + ((Int16)HodnPolEdt.HodnotitelDokoncil).ToString();

            // selekty
            if (Id_ha != null)
                sql += " AND h.id_ha IN ( " + Id_ha + " )";
            // Each optional filter adds its condition only when set. A null filter leaves that
            // dimension unrestricted.
            if (cis_divize != null)
                sql += " AND s.cis_divize = " + cis_divize.ToString();
            if (skup_str != null)
                sql += " AND s.skup_str = " + skup_str.ToString();
            if (str != null)
                sql += " AND h.prac_str = " + SqlPrikaz.ValueToString(str);
            if (os_cislo != null)
                sql += " AND h.os_cislo = " + os_cislo;
            if (typ_kompetenci != null)
                sql += " AND k.typ_kompetenci = " + typ_kompetenci;
            if (kompetence != null)
                sql += " AND p.pozadavek = '" + kompetence + "'";
            // zamceno 2 adds no lock condition. 0 treats NULL as unlocked. Any other value
            // requires zamknuto = 1. The cisl* lists and TotozneStupnice use the same rule.
            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
                else
                    sql += " AND h.zamknuto = 1";
            }

            // ORDER BY
            sql += " ORDER BY";
            // groupZam picks the leading sort key, and the group-break test below relies on it.
            // Rows of one employee (and employment number), division, centre group or centre must
            // be adjacent, or they would split into several output rows. Other values add no
            // leading key.
            if (groupZam == "0")
                sql += " h.os_cislo, h.cislo_pom,";
            else if (groupZam == "1")
                sql += " s.cis_divize,";
            else if (groupZam == "2")
                sql += " s.skup_str,";
            else if (groupZam == "3")
                sql += " h.prac_str,";
            // Competence type and code always follow, so the competence grouping chosen by
            // groupKom ("1" type, "0" single competence) is also adjacent within each employee
            // group.
            sql += " k.typ_kompetenci, p.pozadavek";
            #endregion

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                // VahaAll receives (weight, 1) per row, so its SumaVah is the group's total
                // weight. PrumerPoz averages the required stage value. PrumerSeb averages the
                // self-evaluation and PrumerObd the evaluator's value. The same four objects are
                // reused for every group.
                AlriDor.Mathematics.VazenyPrumer VahaAll = new AlriDor.Mathematics.VazenyPrumer();
                AlriDor.Mathematics.VazenyPrumer PrumerPoz = new AlriDor.Mathematics.VazenyPrumer();
                AlriDor.Mathematics.VazenyPrumer PrumerSeb = new AlriDor.Mathematics.VazenyPrumer();
                // Percentages are rounded to whole numbers and points to two decimals. The
                // required-points average keeps its default.
                PrumerSeb.Decimals = (procenta ? (Int16)0 : (Int16)2);
                AlriDor.Mathematics.VazenyPrumer PrumerObd = new AlriDor.Mathematics.VazenyPrumer();
                PrumerObd.Decimals = (procenta ? (Int16)0 : (Int16)2);
                // The first permitted row opens the first group and must not close an empty one.
                bool prvni = true;

                // row and preklice always hold the pending group: the DataRow created for its last
                // row and that row's keys. PridejRadek fills and adds this row when the group
                // closes.
                DataRow row = this.Table.NewRow();
                SestavaKompKeys preklice = new SestavaKompKeys();
                
                // Stays true while no row has passed the row rights. In that case no final row is
                // written after the loop, and the table stays empty.
                bool jeProhlzraKniha = true;
                // Rows for which OsCislo(personal number, employment number) returns false are
                // skipped entirely. They neither close a group nor count in any average.
                RadkovePrava radkovePrava = Globals.RadkovePrava;

                while (dr.Read())
                {
                    // A null personal number reads as -1.
                    decimal os_cislo_readed = GetNullOrData.GetDecimal(dr, 0, -1M);
                    Int16 cislo_pom = GetNullOrData.GetInt16(dr, "cislo_pom", 0);
                    if (radkovePrava.OsCislo(os_cislo_readed, cislo_pom))
                    {
                        jeProhlzraKniha = false;
                        DataRow preRow = this.Table.NewRow();
                        SestavaKompKeys preKlice = new SestavaKompKeys();

                        // Each key is read only when grouping or a visible column needs it. An
                        // unread key keeps its struct default (0 or null), so it is equal on every
                        // row and never causes a group break.
                        if (groupZam == "0" || zal.Visible("os_cislo") || zal.Visible("jmeno"))
                            preKlice.Os_Cislo = os_cislo_readed;
                        // The employment number is part of the employee key only when grouping by
                        // employee ("0"). It is read by position 2 here, although the rights check
                        // above reads it by name.
                        if (groupZam == "0")
                            preKlice.Cislo_Pom = GetNullOrData.GetInt32(dr, 2, -1);
                        if (zal.Visible("prac_misto"))
                            preKlice.id_pracmist = GetNullOrData.GetInt32(dr, 3);
                        // A null division, centre group or competence type reads as -1.
                        // PridejRadek treats -1 as "no value" and leaves that column empty.
                        if (groupZam == "1" || zal.Visible("divize"))
                            preKlice.Cis_Divize = GetNullOrData.GetInt32(dr, 4, -1);
                        if (groupZam == "2" || zal.Visible("skup_str"))
                            preKlice.Cis_Skup_Str = GetNullOrData.GetInt32(dr, 5, -1);
                        // Position 6 of the select list is s.nazev, the centre's name, not
                        // h.prac_str.
                        if (groupZam == "3" || zal.Visible("str"))
                            preKlice.Str = GetNullOrData.GetString(dr, 6);
                        // Percentage mode always needs the type, because H_Min looks up the lowest
                        // stage per type.
                        if (groupKom == "1" || zal.Visible("typ_kompetenci") || procenta)
                            preKlice.Cis_Typ_Kompetenci = GetNullOrData.GetInt32(dr, 8, -1);
                        if (groupKom == "0" || zal.Visible("kompetence"))
                            preKlice.Cis_Kompetence = GetNullOrData.GetString(dr, 9, null);
                        // Fires only when the type was read and was NULL. An unread type stays 0
                        // and passes. The message names the competence code, which is null unless
                        // that column was read.
                        if (preKlice.Cis_Typ_Kompetenci == -1)
                            throw new NoticeException(String.Format("Použitá kompetence číslo {0} nemá vyplněn Typ kompetencí. Typ Kompetencí je povinná položka, bez které hodnocení nebude dobře fungovat. Doplňte Typ kompetence v číselníku kompetencí: PeltaTix/PIS/Hodnocení/Číselníky/Kompetence", preKlice.Cis_Kompetence));


                        // hodnoty
                        int? body_poz = null;
                        // Raw stage numbers default to -1 when NULL and then stay null. Otherwise
                        // H_Stupne converts the stage number into the value that is averaged.
                        if (zal.Visible("body_poz") || procenta)
                        {
                            Int16 a11 = GetNullOrData.GetInt16(dr, 11, -1);
                            if (a11 != -1)
                                body_poz = H_Stupne.Get(a11);
                        }

                        int? body_obd_sebe = null;
                        // Position 13 is the left-joined self-evaluation, so it is NULL when no
                        // self-evaluation item exists. The value is needed for the average column
                        // and for the completion column.
                        if (zal.Visible("body_obd_sebe") || zal.Visible("dokonceno_seb"))
                        {
                            Int16 a13 = GetNullOrData.GetInt16(dr, 13, -1);
                            if (a13 != -1)
                                body_obd_sebe = H_Stupne.Get(a13);
                        }

                        int? body_obd = null;
                        // Position 12 is the evaluator's stage on the reported item.
                        if (zal.Visible("body_obd") || zal.Visible("dokonceno_obd"))
                        {
                            Int16 a12 = GetNullOrData.GetInt16(dr, 12, -1);
                            if (a12 != -1)
                                body_obd = H_Stupne.Get(a12);
                        }

                        // The weight is read whenever any value column is shown, and it defaults
                        // to 1 when NULL. When none is shown it stays null, which is what every
                        // Add below receives as its weight.
                        Int16? vaha = null;
                        if (zal.Visible("vaha") || zal.Visible("body_poz") || zal.Visible("body_obd_sebe") || zal.Visible("body_obd") || zal.Visible("dokonceno_seb") || zal.Visible("dokonceno_obd"))
                            vaha = GetNullOrData.GetInt16(dr, 14, 1);

                        bool zapisRadek = false;
                        if (prvni == false)
                        {
                            // A break occurs when any active grouping key differs from the pending
                            // row's. Example with groupZam "0" and groupKom "1": rows (emp 10,
                            // type 1), (10, 1), (10, 2) give one output row for the first two, and
                            // the third starts a new group.
                            if (groupZam == "0" && (preKlice.Os_Cislo != preklice.Os_Cislo || preKlice.Cislo_Pom != preklice.Cislo_Pom) ||
                                groupZam == "1" && preKlice.Cis_Divize != preklice.Cis_Divize ||
                                groupZam == "2" && preKlice.Cis_Skup_Str != preklice.Cis_Skup_Str ||
                                groupZam == "3" && preKlice.Str != preklice.Str ||
                                groupKom == "0" && preKlice.Cis_Kompetence != preklice.Cis_Kompetence ||
                                groupKom == "1" && preKlice.Cis_Typ_Kompetenci != preklice.Cis_Typ_Kompetenci)
                                zapisRadek = true;
                        }
                        else
                            prvni = false;

                        // Closes the pending group before the current row's values are added, so
                        // the current row starts the next group. The accumulators are passed by
                        // ref and are reset inside.
                        if (zapisRadek)
                            PridejRadek(ref row,
                                ref preklice,
                                ref PrumerPoz,
                                ref PrumerSeb,
                                ref PrumerObd,
                                ref VahaAll,
                                zal);

                        // The required value is weighted the same way in both modes. It is added
                        // before the percentage shift, so body_poz averages the unshifted stage
                        // values.
                        PrumerPoz.Add((Double?)vaha, (Double?)body_poz);
                        VahaAll.Add((Double?)vaha, (Double?)1);

                        // Percentage mode divides each evaluation by the requirement, taken from
                        // the minimum stage of the type.
                        if (procenta)
                        {
                            // proc je treba zaradovat minimalni stupen na 0, aby vysla spravne procenta
                            Int16 min = H_Min.Get(preKlice.Cis_Typ_Kompetenci);
                            // Shifts all three values so that the lowest stage counts as 0.
                            // Example: stages -2..2, required 1 and evaluated 0 become 3 and 2,
                            // giving 2/3*100 = 66.67 before rounding. A null value stays null
                            // under the nullable subtraction. A non-negative minimum leaves the
                            // values unshifted.
                            if (min < 0)
                            {
                                body_poz -= min;
                                body_obd_sebe -= min;
                                body_obd -= min;
                            }

                            // A zero requirement after the shift has no percentage, so null pairs
                            // are added instead of dividing by zero. A null requirement compares
                            // unequal to 0, and its null quotient goes to the else branch.
                            if (body_poz == 0)
                            {
                                PrumerSeb.Add(null, null);
                                PrumerObd.Add(null, null);
                            }
                            else
                            {
                                // Percent of the requirement met, weighted by the item's weight.
                                // The division runs on nullable doubles, so a missing evaluation
                                // gives a null value.
                                PrumerSeb.Add((Double?)vaha, (Double?)body_obd_sebe / (Double?)body_poz * (Double?)100);
                                PrumerObd.Add((Double?)vaha, (Double?)body_obd / (Double?)body_poz * (Double?)100);
                            }
                        }
                        else
                        {
                            // Points mode averages the converted stage values directly, with the
                            // item's weight.
                            PrumerSeb.Add((Double?)vaha, (Double?)body_obd_sebe);
                            PrumerObd.Add((Double?)vaha, (Double?)body_obd);
                        }

                        // The current row becomes the pending group. SestavaKompKeys is a struct,
                        // so this assignment copies the keys.
                        row = preRow;
                        preklice = preKlice;
                    }
                }
                dr.Close();

                // Writes the last group, which no key change closes.
                if (jeProhlzraKniha == false)
                    PridejRadek(ref row, ref preklice, ref PrumerPoz, ref PrumerSeb, ref PrumerObd, ref VahaAll, zal);
            }

            #region lokalizace položek pracoviště - profese
            // Distinct, non-null workplace ids of the finished rows. "id_pracmist" is set only
            // when the "prac_misto" column is visible, so otherwise the list is empty and this
            // block does nothing.
            var pracioMistaList = Table.AsEnumerable()
                .Select(row => AlriDor.Data.GetNullOrData.GetInt32(row["id_pracmist"]))
                .ToList()
                .FindAll(x => x != null)
                .Distinct().Cast<int>().ToList();

            if (pracioMistaList.Count > 0)
            {
                // Loads the profession attribute of those workplaces as of today's date, with
                // texts taken from its code list.
                var kvantifikace = new AlriDor.PracovniMista.PracMistAtrib(pracioMistaList, new List<Int16>() { (Int16)PracovniMistoVlastnost_kod_typu.Profese }, null, DateTime.Now.Date, null, false).NactiTextyZCiselniku();
                // Each row gets the text of the first attribute whose IdPracmist equals the row's
                // workplace. A row with no match gets DBNull.
                Table.AsEnumerable().ToList().ForEach(row => row["profese"] = (object)kvantifikace.AtributyList.FirstOrDefault(a => a.IdPracmist == AlriDor.Data.GetNullOrData.GetInt32(row["id_pracmist"]))?.HodnotaText ?? DBNull.Value);
            }
            #endregion

            return this.Table;
        } // DataBind

        /// <summary>
        /// Fills the pending row from the group's keys and accumulators, appends it to Table, then
        /// resets all four accumulators. Keys equal to -1, or a null workplace or competence, skip
        /// their name lookup and leave the column empty. Accumulators without a value leave their
        /// columns empty too.
        /// </summary>
        private void PridejRadek(ref DataRow PreRow, ref SestavaKompKeys Preklice, ref AlriDor.Mathematics.VazenyPrumer PrPoz, ref AlriDor.Mathematics.VazenyPrumer PrSeb, ref AlriDor.Mathematics.VazenyPrumer PrObd, ref AlriDor.Mathematics.VazenyPrumer VahaAll, Sloupec Coll)
        {
            if (Coll.Visible("os_cislo"))
                PreRow["os_cislo"] = Preklice.Os_Cislo;
            if (Coll.Visible("cislo_pom"))
                PreRow["cislo_pom"] = Preklice.Cislo_Pom;
            if (Coll.Visible("jmeno"))
                PreRow["jmeno"] = H_CeleJmena.Get(Preklice.Os_Cislo);
            // The workplace id is written next to its name, and the profession step of DataBind
            // later reads it back from the row.
            if (Coll.Visible("prac_misto") && Preklice.id_pracmist.HasValue)
            {
                PreRow["id_pracmist"] = Preklice.id_pracmist;
                PreRow["prac_misto"] = H_CelyNazev.Get(Preklice.id_pracmist.Value);
            }
            if (Coll.Visible("divize") && Preklice.Cis_Divize != -1)
                PreRow["divize"] = H_divize.Get(Preklice.Cis_Divize);
            if (Coll.Visible("skup_str") && Preklice.Cis_Skup_Str != -1)
                PreRow["skup_str"] = H_skup_str.Get(Preklice.Cis_Skup_Str);
            if (Coll.Visible("str"))
                PreRow["str"] = Preklice.Str;
            if (Coll.Visible("typ_kompetenci") && Preklice.Cis_Typ_Kompetenci != -1)
            {
                // The type number goes into "id_typ_kompetenci" whenever its name is shown.
                PreRow["typ_kompetenci"] = H_typ_kompetenci.Get(Preklice.Cis_Typ_Kompetenci);
                PreRow["id_typ_kompetenci"] = Preklice.Cis_Typ_Kompetenci;
            }
            if (Coll.Visible("kompetence") && Preklice.Cis_Kompetence != null)
                PreRow["kompetence"] = H_kompetence.Get(Preklice.Cis_Kompetence);
            if (Coll.Visible("body_poz"))
                if (PrPoz.Value.HasValue)
                    PreRow["body_poz"] = PrPoz.Value;
            if (Coll.Visible("body_obd_sebe"))
                if (PrSeb.Value.HasValue)
                    PreRow["body_obd_sebe"] = PrSeb.Value;
            if (Coll.Visible("body_obd"))
                if (PrObd.Value.HasValue)
                    PreRow["body_obd"] = PrObd.Value;
            // The weight column shows the group's total weight and stays empty when that total is
            // 0.
            if (Coll.Visible("vaha"))
                if (VahaAll.SumaVah != 0)
                    PreRow["vaha"] = VahaAll.SumaVah;
            // Completion percentage: PrSeb.CountVals over PrSeb.Count times 100, rounded to a
            // whole number. For example 3 of 4 gives 75. With Count 0 the column stays empty.
            if (Coll.Visible("dokonceno_seb"))
            {
                decimal? dokoncena = null;
                if (PrSeb.Count != 0)
                    dokoncena = ((decimal)PrSeb.CountVals / (decimal)PrSeb.Count) * 100;
                if (dokoncena != null)
                    PreRow["dokonceno_seb"] = Math.Round((decimal)dokoncena, 0);
            }
            // Same completion percentage for the evaluator's values in PrObd.
            if (Coll.Visible("dokonceno_obd"))
            {
                decimal? dokoncena = null;
                if (PrObd.Count != 0)
                    dokoncena = ((decimal)PrObd.CountVals / (decimal)PrObd.Count) * 100;
                if (dokoncena != null)
                    PreRow["dokonceno_obd"] = Math.Round((decimal)dokoncena, 0);
            }

            // This is the only place where report rows enter Table.
            this.Table.Rows.Add(PreRow);

            // Reset is required because DataBind reuses the same four objects for every group.
            // Without it, averages would run on across groups.
            PrPoz.Nuluj();
            PrSeb.Nuluj();
            PrObd.Nuluj();
            VahaAll.Nuluj();
        }

        /// <summary>
        /// Defines every column the report can show: name, caption and type. The names are the keys
        /// that Sloupec.Visible and PridejRadek use, so a rename must be made in all three places.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
                    {   {"os_cislo", "Os. číslo", typeof(decimal)},
                        {"cislo_pom", "Č.p.", typeof(Int16)},
                        {"jmeno", "Jméno", typeof(string)},
                        {"id_pracmist", "Id. místa", typeof(int)},
                        {"prac_misto", "Prac. místo", typeof(string)},
                        {"profese", "Profese", typeof(string)},
                        {"divize", "Divize", typeof(string)},
                        {"skup_str", "Skup. str.", typeof(string)},
                        {"str", "Středisko", typeof(string)},
                        {"id_typ_kompetenci", "ID typu kompetencí", typeof(int)},
                        {"typ_kompetenci", "Typ kompetencí", typeof(string)},
                        {"kompetence", "Kompetence", typeof(string)},
                        {"body_poz", "Požadováno", typeof(decimal)},
                        {"body_obd_sebe", "Hodnocení", typeof(decimal)},
                        {"body_obd", "Hodnocení", typeof(decimal)},
                        {"dokonceno_seb", "Seb. hotovo", typeof(decimal)},
                        {"dokonceno_obd", "Hod. hotovo", typeof(decimal)},
                        {"vaha", "Váha", typeof(double)}
                    };
        }

        #region selecty

        /// <summary>
        /// Options for the division filter. It lists divisions of centres that appear on evaluation
        /// headers of the chosen actions and lock state, once each and sorted by name. A first
        /// "all" row with a DBNull number comes before them.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislDivize(string Id_ha, Int16 zamceno)
        {
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");

            // WHERE 1=1 lets every optional condition start with AND, whether or not an earlier
            // one was added.
            string sql = @"SELECT s.cis_divize, d.naz_divize FROM hz_hod_hla h INNER JOIN stred s ON s.str = h.prac_str INNER JOIN divize d ON d.cis_divize = s.cis_divize WHERE 1=1  ";
            // selekty
            if (Id_ha != null)
                sql += "AND h.id_ha IN ( " + Id_ha + " ) ";

            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += "AND ( h.zamknuto = 0 OR h.zamknuto IS NULL ) ";
                else
                    sql += " AND h.zamknuto = 1 ";
            }

            // GROUP BY removes duplicates, so each division appears once however many headers use
            // it.
            sql += "GROUP BY s.cis_divize, d.naz_divize ORDER BY d.naz_divize";

            DataTable vysl = new DataTable("divize");
            vysl.Columns.Add("cis_divize", typeof(int));
            vysl.Columns.Add("naz_divize", typeof(string));

            // The "all" row is added before the query rows, so it stays first.
            DataRow row = vysl.NewRow();
            row["cis_divize"] = DBNull.Value;
            row["naz_divize"] = "---[%Všechny%]---";
            vysl.Rows.Add(row);

            // The reader is closed and disposed in finally, so it is released even when reading a
            // row throws.
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while(dr.Read())
                {
                    DataRow newRow = vysl.NewRow();
                    newRow["cis_divize"] = GetNullOrData.GetDbInt32(dr, "cis_divize");
                    newRow["naz_divize"] = GetNullOrData.GetDbString(dr, "naz_divize", true);
                    vysl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vysl;
        }

        /// <summary>
        /// Options for the centre-group filter. It works the same way as cislDivize but lists
        /// groups of centres: one "all" row with DBNull first, then distinct groups sorted by name.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislSkupinaStred(string Id_ha, Int16 zamceno)
        {
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");

            string sql = @"SELECT s.skup_str, ss.skup_nazev FROM hz_hod_hla h INNER JOIN stred s ON s.str = h.prac_str INNER JOIN skup_stred ss ON ss.skup_str = s.skup_str WHERE 1=1 ";
            // selekty
            if (Id_ha != null)
                sql += "AND h.id_ha IN ( " + Id_ha + " ) ";

            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += "AND ( h.zamknuto = 0 OR h.zamknuto IS NULL ) ";
                else
                    sql += "AND h.zamknuto = 1 ";
            }

            sql += "GROUP BY s.skup_str, ss.skup_nazev ORDER BY ss.skup_nazev";

            // The key column is int and the name a string. The "all" row's DBNull key stands for
            // no restriction.
            DataTable vysl = new DataTable("skupinyStredisek");
            vysl.Columns.Add("skup_str", typeof(int));
            vysl.Columns.Add("skup_nazev", typeof(string));

            DataRow row = vysl.NewRow();
            row["skup_str"] = DBNull.Value;
            row["skup_nazev"] = "---[%Všechny%]---";
            vysl.Rows.Add(row);
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while(dr.Read())
                {
                    DataRow newRow = vysl.NewRow();
                    newRow["skup_str"] = GetNullOrData.GetInt32(dr, "skup_str");
                    newRow["skup_nazev"] = GetNullOrData.GetDbString(dr, "skup_nazev", true);
                    vysl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vysl;
        }

        /// <summary>
        /// Options for the centre filter, narrowed by division and centre group when they are
        /// given. Distinct centres are sorted by name after an "all" row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislStredisko(string Id_ha, string cis_divize, string skup_str, Int16 zamceno)
        {
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");
            // Division and group arrive as text here. InputChecker.CeleCislo returns the value
            // used in the SQL, and null when no restriction applies.
            cis_divize = InputChecker.CeleCislo(cis_divize, "Cislo divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skupina středisek");

            string sql = @"SELECT s.str, s.nazev FROM hz_hod_hla h INNER JOIN stred s ON s.str = h.prac_str WHERE 1=1 ";
            // selekty
            if (Id_ha != null)
                sql += "AND h.id_ha IN ( " + Id_ha + " ) ";
            if (cis_divize != null)
                sql += "AND s.cis_divize = " + cis_divize + " ";
            if (skup_str != null)
                sql += "AND s.skup_str = " + skup_str + " ";

            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += "AND ( h.zamknuto = 0 OR h.zamknuto IS NULL ) ";
                else
                    sql += "AND h.zamknuto = 1 ";
            }

            sql += "GROUP BY s.str, s.nazev ORDER BY s.nazev";

            DataTable vysl = new DataTable("strediska");
            vysl.Columns.Add("str", typeof(string));
            vysl.Columns.Add("nazev", typeof(string));

            DataRow row = vysl.NewRow();
            row["str"] = DBNull.Value;
            row["nazev"] = "---[%Všechny%]---";
            vysl.Rows.Add(row);

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while(dr.Read())
                {
                    DataRow newRow = vysl.NewRow();
                    newRow["str"] = GetNullOrData.GetDbString(dr, "str");
                    newRow["nazev"] = GetNullOrData.GetDbString(dr, "nazev", true);
                    vysl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vysl;
        }

        /// <summary>
        /// Options for the employee filter, narrowed by action, division, centre group, centre and
        /// lock state. Each person appears once, with a formatted "surname name title" label.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislZamestnanec(string Id_ha, string cis_divize, string skup_str, string str, Int16 zamceno)
        {
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");
            cis_divize = InputChecker.CeleCislo(cis_divize, "Cislo divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skupina středisek");
            str = InputChecker.Stredisko(str, "Středisko");

            // DISTINCT is needed because one employee can have several evaluation headers.
            string sql = @"SELECT DISTINCT h.os_cislo, p.jmeno, p.prijmeni, p.titul, p.titul_za FROM hz_hod_hla h INNER JOIN pracovnici p ON p.os_cislo = h.os_cislo INNER JOIN stred s ON s.str = h.prac_str WHERE 1=1 ";
            // selekty
            if (Id_ha != null)
                sql += "AND h.id_ha IN ( " + Id_ha + " ) ";
            if (cis_divize != null)
                sql += "AND s.cis_divize = " + cis_divize + " ";
            if (skup_str != null)
                sql += "AND s.skup_str = " + skup_str + " ";
            if (str != null)
                sql += "AND h.prac_str = " + SqlPrikaz.ValueToString(str) + " ";

            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += "AND ( h.zamknuto = 0 OR h.zamknuto IS NULL ) ";
                else
                    sql += "AND h.zamknuto = 1 ";
            }
            
            sql += "ORDER BY p.prijmeni";

            DataTable vysl = new DataTable("zamestnanec");
            vysl.Columns.Add("os_cislo", typeof(decimal));
            vysl.Columns.Add("jmeno", typeof(string));

            DataRow row = vysl.NewRow();
            row["os_cislo"] = DBNull.Value;
            row["jmeno"] = "---[%Všichni%]---";
            vysl.Rows.Add(row);

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while(dr.Read())
                {
                    DataRow newRow = vysl.NewRow();
                    // A null personal number becomes 0 here.
                    decimal os_cislo2 = GetNullOrData.GetDecimal(dr, "os_cislo", 0);
                    newRow["os_cislo"] = os_cislo2;
                    newRow["jmeno"] = Pracovnik.FormatJmeno(dr, "jmeno", "prijmeni", "titul", "titul_za", "os_cislo", "{prijmeni} {jmeno} {titul}{titul_za}");
                    vysl.Rows.Add(newRow);
                }

                // prezradime poradi
                vysl.DefaultView.Sort = "jmeno asc";
                vysl = vysl.DefaultView.ToTable();
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vysl;
        }

        /// <summary>
        /// Options for the competence-type filter. It lists types of competences that occur on
        /// evaluated items under all preceding filters, distinct and sorted by type name, after an
        /// "all" row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislTypyKompetenci(string Id_ha, string cis_divize, string skup_str, string str, string os_cislo, Int16 zamceno)
        {
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");
            cis_divize = InputChecker.CeleCislo(cis_divize, "Cislo divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skupina středisek");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");

            // Joins items and competences so that only types actually used on the selected headers
            // are offered.
            string sql = @"SELECT k.typ_kompetenci, t.nazev_typu FROM hz_hod_hla h INNER JOIN hz_hod_pol p ON p.idp = h.id INNER JOIN kompetence k ON k.cislo = p.pozadavek INNER JOIN kompetence_typy t ON t.typ_kompetenci = k.typ_kompetenci INNER JOIN stred s ON s.str = h.prac_str WHERE 1=1";
            // selekty
            if (Id_ha != null)
                sql += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null)
                sql += " AND s.cis_divize = " + cis_divize;
            if (skup_str != null)
                sql += " AND s.skup_str = " + skup_str;
            if (str != null)
                sql += " AND h.prac_str = " + SqlPrikaz.ValueToString(str);
            if (os_cislo != null)
                sql += " AND h.os_cislo = " + os_cislo;

            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
                else
                    sql += " AND h.zamknuto = 1";
            }

            sql += " GROUP BY k.typ_kompetenci, t.nazev_typu ORDER BY t.nazev_typu";

            DataTable vysl = new DataTable("typy_kompetenci");
            vysl.Columns.Add("typ_kompetenci", typeof(int));
            vysl.Columns.Add("nazev_typu", typeof(string));

            DataRow row = vysl.NewRow();
            row["typ_kompetenci"] = DBNull.Value;
            row["nazev_typu"] = "---[%Všechny%]---";
            vysl.Rows.Add(row);

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while(dr.Read())
                {
                    DataRow newRow = vysl.NewRow();
                    newRow["typ_kompetenci"] = GetNullOrData.GetDbInt32(dr, "typ_kompetenci");
                    newRow["nazev_typu"] = GetNullOrData.GetDbString(dr, "nazev_typu", true);
                    vysl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vysl;
        }

        /// <summary>
        /// Options for the single-competence filter. It lists competences occurring on the selected
        /// headers, narrowed also by type, distinct and sorted by meaning, after an "all" row.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable cislKompetence(string Id_ha, string cis_divize, string skup_str, string str, string os_cislo, string typ_kompetenci, Int16 zamceno)
        {
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");
            cis_divize = InputChecker.CeleCislo(cis_divize, "Cislo divize");
            skup_str = InputChecker.CeleCislo(skup_str, "Skupina středisek");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            typ_kompetenci = InputChecker.CeleCislo(typ_kompetenci, "Osobní číslo");

            string sql = @"SELECT k.cislo, k.vyznam FROM hz_hod_hla h INNER JOIN hz_hod_pol p ON p.idp = h.id INNER JOIN kompetence k ON k.cislo = p.pozadavek INNER JOIN stred s ON s.str = h.prac_str WHERE 1=1";
            // selekty
            if (Id_ha != null)
                sql += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null)
                sql += " AND s.cis_divize = " + cis_divize;
            if (skup_str != null)
                sql += " AND s.skup_str = " + skup_str;
            if (str != null)
                sql += " AND h.prac_str = " + SqlPrikaz.ValueToString(str);
            if (os_cislo != null)
                sql += " AND h.os_cislo = " + os_cislo;
            if (typ_kompetenci != null)
                sql += " AND k.typ_kompetenci = " + typ_kompetenci;

            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
                else
                    sql += " AND h.zamknuto = 1";
            }

            sql += " GROUP BY k.cislo, k.vyznam ORDER BY k.vyznam";

            // The competence code is a string key, the same value that DataBind compares with
            // p.pozadavek.
            DataTable vysl = new DataTable("kompetence");
            vysl.Columns.Add("cislo", typeof(string));
            vysl.Columns.Add("vyznam", typeof(string));

            DataRow row = vysl.NewRow();
            row["cislo"] = DBNull.Value;
            row["vyznam"] = "---[%Všechny%]---";
            vysl.Rows.Add(row);

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while(dr.Read())
                {
                    DataRow newRow = vysl.NewRow();
                    newRow["cislo"] = GetNullOrData.GetDbString(dr, "cislo", true);
                    newRow["vyznam"] = GetNullOrData.GetDbString(dr, "vyznam", true);
                    vysl.Rows.Add(newRow);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vysl;
        }
        #endregion


        /// <summary>
        /// Grouping keys of one report row. Being a value type, each copy is independent. Keys that
        /// were read hold -1 (or null) for a NULL in the database, and keys that were not read keep
        /// the defaults 0 and null.
        /// </summary>
        struct SestavaKompKeys
        {
            public decimal Os_Cislo;
            public int Cislo_Pom;
            /// <summary>
            /// Nullable, so a missing workplace is null rather than a sentinel. PridejRadek writes
            /// the workplace only when it has a value.
            /// </summary>
            public int? id_pracmist;
            public int Cis_Divize;
            public int Cis_Skup_Str;
            public string Str;
            public int Cis_Typ_Kompetenci;
            public string Cis_Kompetence;
        }


        /// <summary>
        /// Reports whether all competence types used by the filtered items share one scale. It
        /// counts distinct (poradi_min, poradi_max) pairs in kompeten_stupverze for those types and
        /// returns true for zero or one pair. Centre, division and group are taken from the
        /// employee's kmen_str here, while the report itself filters on the header's prac_str.
        /// </summary>
        static public bool TotozneStupnice(string Id_ha, int? cis_divize, int? skup_str, string str, string os_cislo, string typ_kompetenci, string kompetence, Int16 zamceno)
        {
            Id_ha = SeznamCisel(InputChecker.Text(Id_ha, "ID hodnotící akce"), "ID hodnotící akce");
            str = InputChecker.Stredisko(str, "Středisko");
            os_cislo = InputChecker.CeleCislo(os_cislo, "Osobní číslo");
            typ_kompetenci = InputChecker.CeleCislo(typ_kompetenci, "Typ kompetencí");
            kompetence = InputChecker.CeleCislo(kompetence, "Kompetence");

            // The subquery collects the distinct competence types of the matching items. Its WHERE
            // clause stays open so the optional filters can be added, and the closing parenthesis
            // comes last.
            string sql = @"SELECT s.poradi_min, s.poradi_max FROM kompeten_stupverze s WHERE s.typ_kompetenci IN ( SELECT DISTINCT(k.typ_kompetenci) FROM hz_hod_pol p, hz_hod_hla h, pracovnici z, stred st, kompetence k WHERE p.pozadavek = k.cislo AND h.id = p.idp AND z.os_cislo = h.os_cislo AND st.str = z.kmen_str";
            // selekty
            if (Id_ha != null && Id_ha != "")
                sql += " AND h.id_ha IN ( " + Id_ha + " )";
            if (cis_divize != null)
                sql += " AND st.cis_divize = " + cis_divize;
            if (skup_str != null)
                sql += " AND st.skup_str = " + skup_str;
            if (str != null && str != "")
                sql += " AND z.kmen_str = " + SqlPrikaz.ValueToString(str);
            if (os_cislo != null && os_cislo != "")
                sql += " AND h.os_cislo = " + os_cislo;
            if (typ_kompetenci != null && typ_kompetenci != "")
                sql += " AND k.typ_kompetenci = " + typ_kompetenci;
            if (kompetence != null && kompetence != "")
                sql += " AND p.pozadavek = '" + kompetence + "'";
            if (zamceno != 2)
            {
                if (zamceno == 0)
                    sql += " AND ( h.zamknuto = 0 OR h.zamknuto IS NULL )";
                else
                    sql += " AND h.zamknuto = 1";
            }
            // Grouping by the scale bounds makes each distinct min/max pair one row, so the row
            // count is the number of different scales.
            sql += @" ) GROUP BY s.poradi_min, s.poradi_max";

            int pocetStupnic = 0;
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(sql);
                while (dr.Read())
                    pocetStupnic += 1;
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }
            // An empty selection (no types found) also counts as a single shared scale.
            if (pocetStupnic <= 1)
                return true;
            return false;
        }

        /// <summary>
        /// Normalizes a comma list of ids for use inside SQL IN (...). Null or empty is returned
        /// unchanged, meaning no filter. Each item is trimmed and parsed as a long with invariant
        /// culture; any item that fails, including an empty one, throws a NoticeException with the
        /// field label. The numbers are rejoined with ", ". Example: " 12,+7 " gives "12, 7", while
        /// "12,,7" is rejected.
        /// </summary>
        private static string SeznamCisel(string seznam, string popis)
        {
            if (string.IsNullOrEmpty(seznam))
                return seznam;
            List<string> cisla = new List<string>();
            foreach (string polozka in seznam.Split(','))
            {
                long cislo;
                if (!long.TryParse(polozka.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out cislo))
                    throw new NoticeException("Chybná hodnota položky '" + popis + "'.");
                cisla.Add(cislo.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            return string.Join(", ", cisla);
        }
    }
}
