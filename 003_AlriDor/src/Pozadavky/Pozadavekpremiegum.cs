/*
 * Implements the "premiegum" workflow request for bonus rows in the premie table. Insert loads the
 * period's unassigned bonus rows through PremieLorvito.Premie and keeps a matching type-402 row
 * for each type-100 row. It then gives each row a list of approver workplaces, either from the
 * workplaces whose attribute 30 equals the row's Oj or from the employee's superiors found by
 * _nadrMista. _createPoz turns each group of rows into a workfl_hl header and a workfl_body row,
 * links the rows through premie.id_pozadavku and starts the process. BuildPozadavekText reads a
 * cached list of (id_pozadavku, kod, org_j) that _createPoz and DeleteEnd clear after changing
 * those links. Retrieve, Update, zapsat, smazat and the mail builder work on one request that
 * already exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Funkce;
using System.Net.Mail;
using AlriDor.Email;
using System.Web;
using AlriDor.Premie;
using AlriDor.PracovniMista;
using AlriDor.Systemizace;
using AlriDor.Extensions;
using AlriDor.Exceptions;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Workflow handler for bonus requests; the rows each request covers are the premie rows whose
    /// id_pozadavku equals the request id.
    /// </summary>
    [DataObject()]
    public class Pozadavekpremiegum : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Set again on every Retrieve call and used there to turn the stored process state and
        /// phase into display text.
        /// </summary>
        WorkflowStavy _stav = null;

        public Pozadavekpremiegum() : base() { }

        public Pozadavekpremiegum(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Always true, so the base workflow handles requests of this type as ones that can expire.
        /// </summary>
        public override Boolean Expirovatelny
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always true; employees are not taken from workfl_hl but from the premie rows linked to
        /// the request, as the query in SqlPrikazProZamVPozadavku shows.
        /// </summary>
        public override Boolean ZamecUvedenJindeNezWorkfl_hl
        {
            get
            {
                return true;
            }
        }
        
        public override (String, List<AlriDor.Data.VelmeZo>) SqlPrikazProZamVPozadavku()
        {
            return (@"select APR.os_cislo AS os_cislo, 
 PR.cislo_pom AS cislo_pom, 
 APR.prijmeni AS prijmeni, 
 APR.jmeno AS jmeno, APR.kmen_str AS kmen_str 
 from workfl_hl H, workfl_body B, workfl_proc P, pracovnici APR, premie PR 
 where H.id_poz=B.id_poz 
 and H.id_poz=P.id_poz 
 and APR.os_cislo=PR.os_cislo 
 and PR.id_pozadavku=H.id_poz 
 and (B.archiv<>'a' OR B.archiv IS NULL) and (P.archiv<>'a' OR P.archiv IS NULL) and (P.stav<>'diskuse' or P.stav IS NULL) 
 and H.typ='premiegum' 
 and H.id_poz = @id_poz", null);

        }



        /// <summary>
        /// Builds a table with at most one row describing the request header, body and process
        /// state. obdobi keeps Globals.AktObdobi when the id is 0, when no row is found, or when
        /// the stored period is null.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public DataTable Retrieve(int id_pozadavku, out DateTime obdobi)
        {
            _stav = new WorkflowStavy(id_pozadavku);
            DataTable dt = new DataTable();
            obdobi = Globals.AktObdobi;

            // These columns are added even when no row follows, so a caller bound to the table
            // always sees the same schema.
            dt.Columns.Add("id_poz", typeof(int));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("jmeno", typeof(string));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("obdobi", typeof(DateTime));
            dt.Columns.Add("faze", typeof(int));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));
            

            // An id of 0 means no request, and the empty table is returned.
            if (id_pozadavku != 0)
            {

                // The readers below use column positions: 0 id_poz, 1 os_cislo, 2 typ, 3 agenda, 4
                // verze, 5 body datum, 6 stav, 7 process datum, 8 zapsal, 9 vyridit_do, 10 faze.
                // Reordering the select list shifts these positions. Only obdobi is read by name.
                string sql = @"SELECT workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze,
					workfl_body.datum, 
					workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, workfl_body.obdobi
					FROM workfl_hl, workfl_body, workfl_proc
					WHERE (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) AND workfl_hl.id_poz=workfl_body.id_poz
					AND workfl_hl.id_poz=workfl_proc.id_poz AND (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL)
					AND workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
                using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql))
                {
                    // Only the first returned row is used; any further non-archived process rows
                    // are ignored.
                    if (rdr.Read())
                    {
                        // A null personal number becomes 0 and is still passed to
                        // Pracovnik.PrijmeniJmeno.
                        decimal os_cislo = GetNullOrData.GetDecimal(rdr, 1, 0);

                        DataRow newrow = dt.Rows.Add();
                        int id_poz = GetNullOrData.GetInt32(rdr, 0, 0);
                        newrow["id_poz"] = id_poz;
                        newrow["os_cislo"] = os_cislo;
                        newrow["jmeno"] = Pracovnik.PrijmeniJmeno(os_cislo);
                        string typ = GetNullOrData.GetString(rdr, 2, "");
                        newrow["typ"] = typ;
                        newrow["agenda"] = GetNullOrData.GetDbString(rdr, 3);
                        newrow["verze"] = GetNullOrData.GetDbInt32(rdr, 4);
                        newrow["datum"] = GetNullOrData.GetDbDateTime(rdr, 5);
                        // The period is read by column name and also returned through the out
                        // parameter, so callers receive the request's own period.
                        obdobi = GetNullOrData.GetDateTime(rdr, "obdobi", Globals.AktObdobi);
                        newrow["obdobi"] = obdobi;
                        int faze = GetNullOrData.GetInt32(rdr, 10, 0);
                        newrow["faze"] = faze;

                        // Raw state text from workfl_proc is mapped to display text together with
                        // the phase read above.
                        newrow["stav"] = _stav.GetStavText(GetNullOrData.GetString(rdr, 6), faze);
                        newrow["vyriz_datum"] = GetNullOrData.GetDbDateTime(rdr, 7);
                        // vyriz_uzivatel holds a display name built from the personal number in
                        // zapsal, not the number itself.
                        newrow["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(rdr, 8).Value);
                        newrow["vyridit_do"] = GetNullOrData.GetDbDateTime(rdr, 9);
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Convenience overload; an empty code list makes the main overload work on all codes.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void Insert(ref int id_poz, DateTime vyridit_do, DateTime obdobi, decimal zapsal)
        {
            Insert(ref id_poz, vyridit_do, obdobi, zapsal, "");
        }

        [DataObjectMethod(DataObjectMethodType.Insert, false)]
        public static void Insert(ref int id_poz, DateTime vyridit_do, DateTime obdobi, decimal zapsal, String mzd_kody)
        {
            // A writer number of 0 falls back to the current user or the person being represented.
            if(zapsal==0)
            {
                zapsal = Globals.OsCisloAktUserNeboZastupovany;
            }

            // mzd_kody is a comma-separated list, and entries that do not parse as short are
            // dropped. For example "311, 314,x" gives [311, 314], because short.TryParse accepts
            // the leading space. If nothing parses, p_kody stays empty, and every filter below
            // treats an empty list as all codes.
            List<short?> p_kody = new List<short?>();
            if (!string.IsNullOrEmpty(mzd_kody))
            {
                foreach (var x in mzd_kody.Split(',').ToList())
                {
                    short s;
                    if (short.TryParse(x, out s))
                    {
                        p_kody.Add(s);
                    }
                }
            }

            // Changes codes 314 and 315 in the whole table from type 6 to 10 and from 104 to 110
            // before loading. Because this runs first, the "100,104" read below no longer returns
            // those rows as type 104.
            SqlPrikaz.ExecuteNonQuery(@"UPDATE premie SET typ = 10 WHERE typ = 6 AND kod IN(314,315)");
            SqlPrikaz.ExecuteNonQuery(@"UPDATE premie SET typ = 110 WHERE typ = 104 AND kod IN(314,315)");

            // prem holds the period's rows of types 100 and 104, and cerp holds its type-402 rows
            // used as the offsetting entries.
            List<PremieLorvito.RadekLorvito> prem = PremieLorvito.Premie(null, null, null, obdobi, null, null, false, "100,104", null, false, null, null, 0);
            List<PremieLorvito.RadekLorvito> cerp = PremieLorvito.Premie(null, null, null, obdobi, null, null, false, "402", null, false, null, null, 0);

            // For every selected type-100 row, a type-402 row with the same personal number,
            // relationship, org type, org unit and code must exist with amount -Castka and text
            // "Nárok". It is inserted when missing and updated when the amounts differ. The err
            // value from these calls is not checked.
            foreach (var radek in prem.FindAll(x => x.Typ == 100 && (p_kody.Contains(x.Kod) || p_kody.Count()==0)))
            {
                string err = "";
                PremieLorvito.RadekLorvito cerpani = cerp.Find(x => x.Typ==402 && x.OsCislo == radek.OsCislo && x.CisloPom == radek.CisloPom && x.TypOj == radek.TypOj && x.Oj == radek.Oj && x.Kod == radek.Kod);
                if (cerpani == null)
                {
                    Premie.Premie.InsertCerpani(402, null, null, obdobi, radek.OsCislo, radek.CisloPom, radek.TypOj, radek.Oj, null, -radek.Castka, "Nárok", radek.Kod, false, ref err);
                }
                else if (cerpani.Castka != radek.Castka)
                {
                    Premie.Premie.UpdateCerpani(cerpani.Id, null, -radek.Castka, "Nárok", false, ref err);
                }
            }

            // Rows with no IdPozadavku are the ones not yet in any request; both type 100 and type
            // 104 rows from prem can be here.
            List<PremieLorvito.RadekLorvito> zkraceno = prem.FindAll(x => !x.IdPozadavku.HasValue);
            var krat = zkraceno.Select(x => x.Kod).Distinct().ToList();
            string err1 = "";
            string err2 = "";
            var m_list_nenalezeno = new List<short>();
            m_list_nenalezeno.Add(30);
            // Loads workplace attributes for attribute number 30 in this period. The branches
            // below match its Hodnota against an org unit to find approver workplaces.
            var atributyCache = new PracMistAtrib(null, m_list_nenalezeno, null, obdobi, null, false);
            StrukturaOrganizace org_str = new StrukturaOrganizace();
            // Each distinct code of the unassigned rows is processed once. Rows that get no
            // IdsPacmistSchval here are later filtered out by _createPoz, so no request is made
            // for them.
            foreach (var kod in krat)
            {
                if (kod != null)
                {
                    if (p_kody.Contains(kod) || p_kody.Count() == 0)
                    {
                        List<PremieLorvito.RadekLorvito> list = zkraceno.FindAll(x => x.Kod == kod);


                        // Codes 311 and 312 are approved by org unit: every workplace whose
                        // attribute 30 equals the trimmed Oj becomes an approver of that unit's
                        // rows.
                        if (kod == 311 || kod == 312)
                        {
                            List<string> oj_OS = list.Select(x => x.Oj).Distinct().ToList();
                            foreach (var oj in oj_OS)
                            {
                                string str = oj.Trim();
                                var prem_list = list.FindAll(x => x.Oj == str);
                                var pm_list = atributyCache.AtributyList.FindAll(x => x.Cislo == 30 && x.Hodnota == str).Select(x => x.IdPracmist).Distinct().ToList();
                                if (pm_list.Count > 0)
                                {
                                    foreach (var radek in prem_list)
                                    {
                                        radek.IdsPacmistSchval = pm_list;
                                    }
                                }
                                else
                                {
                                    // An org unit with no matching workplace is added to err1
                                    // followed by ", ", and the Contains check avoids listing it
                                    // twice.
                                    err1 += err1.Contains(str) ? "" : str + ", ";
                                }
                            }
                        }
                        else if (kod == 314 || kod == 315 || kod == 413)
                        {
                            List<decimal?> os_OsCislo = list.Select(x => x.OsCislo).Distinct().ToList();
                            foreach (var os_cislo in os_OsCislo)
                            {
                                if (os_cislo != null)
                                {
                                    List<int> ids_nad = _nadrMista(org_str, os_cislo.Value, Extensions.DateTimeExtensions.PrvniDen(obdobi.AddMonths(-1)));
                                    if (ids_nad == null || ids_nad.Count == 0) { ids_nad = _nadrMista(org_str, os_cislo.Value, Extensions.DateTimeExtensions.PosledniDen(obdobi.AddMonths(-1))); }

                                    if (ids_nad != null && ids_nad.Count > 0)
                                    {
                                        foreach (var radek in list.FindAll(x => x.OsCislo == os_cislo))
                                        {
                                            radek.IdsPacmistSchval = ids_nad;
                                        }
                                    }
                                    else
                                    {
                                        // A personal number with no superior workplace on either
                                        // date is added to err2 in the same ", " format as err1.
                                        err2 += err2.Contains(os_cislo.ToString()) ? "" : os_cislo.ToString() + ", ";
                                    }
                                }
                            }
                        }
                        else if (kod == 420 || kod == 430 || kod == 431 || kod == 432)
                        {
                            List<PremieLorvito.RadekLorvito> s_list = list.FindAll(x => x.DruhKateg == "d");
                            if (s_list.Count > 0)
                            {
                                List<string> s_OJ = s_list.Select(x => x.Oj).Distinct().ToList();
                                foreach (var oj in s_OJ)
                                {
                                    string str = oj.Trim();
                                    var prem_list = s_list.FindAll(x => x.Oj == str);
                                    var pm_list = atributyCache.AtributyList.FindAll(x => x.Cislo == 30 && x.Hodnota == str).Select(x => x.IdPracmist).Distinct().ToList();
                                    if (pm_list.Count > 0)
                                    {
                                        foreach (var radek in prem_list)
                                        {
                                            radek.IdsPacmistSchval = pm_list;
                                        }
                                    }
                                    else
                                    {
                                        err1 += err1.Contains(str) ? "" : str + ", ";
                                    }
                                }
                            }

                            var s_OsCislo = list.FindAll(x=>x.DruhKateg!="d");
                            if (s_OsCislo.Count > 0)
                            {
                                var os_cisla = s_OsCislo.Select(x => x.OsCislo).Distinct().ToList();
                                foreach (var os_cislo in os_cisla)
                                {
                                    if (os_cislo != null)
                                    {
                                        List<int> ids_nad = _nadrMista(org_str, os_cislo.Value, Extensions.DateTimeExtensions.PrvniDen(obdobi.AddMonths(-1)));
                                        if (ids_nad == null || ids_nad.Count == 0) { ids_nad = _nadrMista(org_str, os_cislo.Value, Extensions.DateTimeExtensions.PosledniDen(obdobi.AddMonths(-1))); }

                                        if (ids_nad != null && ids_nad.Count > 0)
                                        {
                                            foreach (var radek in s_OsCislo.FindAll(x => x.OsCislo == os_cislo))
                                            {
                                                radek.IdsPacmistSchval = ids_nad;
                                            }
                                        }
                                        else
                                        {
                                            err2 += err2.Contains(os_cislo.ToString()) ? "" : os_cislo.ToString() + ", ";
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            
            // The ref id_poz is reset to 0 here. After each _createPoz call it takes that call's
            // result if non-zero, so it ends as the last request created in which the writer holds
            // an approver workplace, or 0.
            int id_poza = 0;
            id_poz = 0;

            // Each block creates the requests for one code group. 311 and 312 share a group, and
            // 420 to 432 are split again into "d" and non-"d" groups, so these rows never share a
            // request.
            if (p_kody.Contains(311) || p_kody.Contains(312) || p_kody.Count()==0)
            {
                var L1_list1 = zkraceno.FindAll(x => x.Kod == 311 || x.Kod == 312);
                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }

            if (p_kody.Contains(314) || p_kody.Count() == 0)
            {
                var L1_list1 = zkraceno.FindAll(x => x.Kod == 314);
                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }
            if (p_kody.Contains(315) || p_kody.Count() == 0)
            {
                var L1_list1 = zkraceno.FindAll(x => x.Kod == 315);

                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }
            if (p_kody.Contains(413) || p_kody.Count() == 0)
            {
                var L1_list1 = zkraceno.FindAll(x => x.Kod == 413);

                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }
            if (p_kody.Contains(420) || p_kody.Count() == 0)
            {
                var L1_list1 = zkraceno.FindAll(x => (x.Kod == 420) && x.DruhKateg == "d");
                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }

                var L1_list2 = zkraceno.FindAll(x => (x.Kod == 420) && x.DruhKateg != "d");
                if (L1_list2.Count > 0)
                {
                    id_poza = _createPoz(L1_list2, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }
            if (p_kody.Contains(430) || p_kody.Count() == 0)
            {
                var L1_list1 = zkraceno.FindAll(x => x.Kod == 430 && x.DruhKateg == "d");
                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }

                var L1_list2 = zkraceno.FindAll(x => x.Kod == 430 && x.DruhKateg != "d");
                if (L1_list2.Count > 0)
                {
                    id_poza = _createPoz(L1_list2, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }
            if (p_kody.Contains(431) || p_kody.Count() == 0)
            {
                var L1_list1 = zkraceno.FindAll(x => x.Kod == 431 && x.DruhKateg == "d");
                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }

                var L1_list2 = zkraceno.FindAll(x => x.Kod == 431 && x.DruhKateg != "d");
                if (L1_list2.Count > 0)
                {
                    id_poza = _createPoz(L1_list2, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }
            if (p_kody.Contains(432) || p_kody.Count() == 0)
            {
                var L1_list1 = zkraceno.FindAll(x => x.Kod == 432 && x.DruhKateg == "d");
                if (L1_list1.Count > 0)
                {
                    id_poza = _createPoz(L1_list1, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }

                var L1_list2 = zkraceno.FindAll(x => x.Kod == 432 && x.DruhKateg != "d");
                if (L1_list2.Count > 0)
                {
                    id_poza = _createPoz(L1_list2, vyridit_do, obdobi, zapsal);
                    id_poz = id_poza == 0 ? id_poz : id_poza;
                }
            }



            // The trailing ", " (two characters) is cut off before building the message, so "12,
            // 34, " becomes "12, 34".
            if (!string.IsNullOrEmpty(err1))
            {
                err1 = err1.Substring(0, err1.Length - 2);
                err1 = "Na střediscích " + err1 + " nebyl nalezen schvalovatel. Požadavky pro tato střediska nebyly vygenerovány. Určete schvalovatele na střediscích a spusťte přenos znovu.";
            }
            if (!string.IsNullOrEmpty(err2))
            {
                err2 = err2.Substring(0, err2.Length - 2);
                err2 = "Pro osobní čísla " + err2 + " nebyl nalezen schvalovatel. Požadavky pro tato osobní čísla nebyly vygenerovány. Ujistěte se, že tato osobní čísla mají nadřízeného.";
            }
            // The exception is thrown only after all groups above were created. A caller catching
            // it therefore still has the requests that succeeded, and only the listed units or
            // personal numbers were left out.
            if(!string.IsNullOrEmpty(err2) || !string.IsNullOrEmpty(err1))
            {
                throw new ChybaException(err1 + " " + err2);
            }
        }

        /// <summary>
        /// Finds the workplace ids of the direct superiors of os_cislo on datum. If no superior
        /// person is found but superior workplaces are, the loop climbs from the first workplace to
        /// its own superior workplaces. It adds the people in the first of those and repeats until
        /// people are found or no workplace is left.
        /// </summary>
        private static List<int> _nadrMista(StrukturaOrganizace org_str, decimal os_cislo, DateTime datum)
        {
            List<int> ids_nad = new List<int>();
            List<OSC_POMER> zastupci = new List<OSC_POMER>();
            List<OSC_POMER> oscs = org_str.NajdiPrimeNadrizene(new OSC_POMER { Os_cislo = os_cislo }, out ids_nad, out zastupci, true, true, true, datum);
            // Each pass replaces ids_nad with the workplaces found one level higher, so an empty
            // result from NajdiNadrizenaMista.Get ends the loop.
            while ((oscs == null || oscs.Count == 0) && ids_nad != null && ids_nad.Count > 0)
            {
                ArrayList ids_nad2 = new ArrayList();
                if (AlriDor.Systemizace.NajdiNadrizenaMista.Get(ids_nad[0], datum, ref ids_nad2) > 0)
                {
                    // Only nonzero personal numbers from the first higher workplace are added,
                    // each once.
                    foreach (decimal oscc in Funkce.Prac_pom.GetPomeryPodleMista((int)ids_nad2[0], datum).FindAll(y => y.OsCislo != 0).Select(x => x.OsCislo).Distinct().ToList())
                    {
                        oscs.Add(new OSC_POMER { Os_cislo = oscc });
                    }
                    zastupci = new List<OSC_POMER>();
                }
                ids_nad = new List<int>();
                foreach (var mist in ids_nad2)
                {
                    ids_nad.Add((int)mist);
                }
            }
            // If every person found is also in zastupci, the result becomes the workplaces of the
            // deputies, taken from GetOsCisloPomer with -1. With no persons and no deputies this
            // gives an empty list, which the callers report as having no approver.
            if (oscs.FindAll(x => !zastupci.Contains(x)).Count() == 0)
            {
                ids_nad = new List<int>();
                foreach (var osc in zastupci)
                {
                    StrPracPom pom = Globals.GetOsCisloPomer(osc.Os_cislo, -1);
                    ids_nad.Add(pom.IdPracmista);
                }
            }
            return ids_nad;
        }

        /// <summary>
        /// After the base deletion, the bonus rows are unlinked so the next Insert treats them as
        /// unassigned again. The cache is then cleared so request texts do not list the deleted
        /// request's codes.
        /// </summary>
        public override void DeleteEnd(long poz_id)
        {
            base.DeleteEnd(poz_id);
            string sql = "UPDATE premie SET id_pozadavku = null WHERE id_pozadavku = @id_pozadavku";
            ParametryPrikazu pars = new ParametryPrikazu { new AlriDor.Data.VelmeZo("id_pozadavku", DbType.Int32, poz_id) };
            SqlPrikaz.ExecuteNonQuery(sql, ref pars);
            CacheInfo.RemoveItemFromCache("DB_premie_id_pozadavku_kod_org_j");
        }

        /// <summary>
        /// Creates one request per distinct AdresaPozadavku among rows that have approver
        /// workplaces. Each group's approver ids are merged in order of first appearance. Returns
        /// the id of the last request whose approver workplaces include a workplace the writer
        /// holds today, otherwise 0.
        /// </summary>
        private static int _createPoz(List<PremieLorvito.RadekLorvito> list, DateTime vyridit_do, DateTime obdobi, decimal zapsal)
        {
            int id_poz = 0;

            List<PremieLorvito.RadekLorvito> list_pz = list.FindAll(x => x.IdsPacmistSchval!=null && x.IdsPacmistSchval.Count>0);
            foreach (var adresa in list_pz.Select(x => x.AdresaPozadavku).Distinct().ToList())
            {
                string err = "";
                int? id_hl = null;
                int id_poz1 = 0;
                decimal? id_pm = null;
                List<int> ids = new List<int>();
                List<PremieLorvito.RadekLorvito> radky = list_pz.FindAll(x => x.AdresaPozadavku == adresa);
                foreach (var radek in radky)
                {
                    foreach (var id in radek.IdsPacmistSchval)
                    {
                        if (!ids.Contains(id)) { ids.Add(id); }
                    }
                }
                // The header owner is the first person returned for the first approver workplace
                // that has any relationship today. When none of the workplaces has one, the header
                // is inserted without a personal number.
                foreach(var idd in ids)
                {
                    foreach(var pm in Funkce.Prac_pom.GetPomeryPodleMista(idd, DateTime.Now.Date))
                    {
                        id_pm = pm.OsCislo;
                        break;
                    }
                    if(id_pm!=null) { break; }
                }

                if (id_pm==null)
                {
                    id_poz1 = PozadavekZpracovaniAbstract.Workfl_hl_insert("premiegum", "premie", ref err, ref id_hl);
                }
                else
                {
                    id_poz1 = PozadavekZpracovaniAbstract.Workfl_hl_insert("premiegum", id_pm.Value, "premie", ref err, ref id_hl);
                }


                // The body row is version 1 of the request, covering the first to the last day of
                // the period, with obdobi stored as the first day and datum as today. The {0} slot
                // is filled by InsertWithSerial, which is given the table and key column.
                SqlPrikaz.InsertWithSerial("insert into workfl_body (id, id_poz, verze, datum_od, datum_do, vyridit_do, obdobi, datum, zapsal) values({0}," + SqlPrikaz.ValueToString(id_poz1) + ", " + SqlPrikaz.ValueToString(1) + ", " +
                            SqlPrikaz.ValueToString(obdobi.PrvniDen()) + ", " + SqlPrikaz.ValueToString(obdobi.PosledniDen()) + ", " + SqlPrikaz.ValueToString(vyridit_do) +  ", " + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + ", " + SqlPrikaz.ValueToString(DateTime.Today.Date) + ", " + SqlPrikaz.ValueToString(zapsal) + @")", "workfl_body", "id");

                var id_prems = radky.Select(x => x.Id).Distinct().ToList();

                // One statement links all the group's premie ids to the new request, with the id
                // parameter carrying the whole list.
                string sql1 = "UPDATE premie SET id_pozadavku = @id_pozadavku WHERE id IN (@id)";
                ParametryPrikazu pars = new ParametryPrikazu {
                                     new AlriDor.Data.VelmeZo("id_pozadavku", DbType.Int32, id_poz1),
                                     new AlriDor.Data.VelmeZo("id", DbType.Int32, id_prems)
                                    };
                SqlPrikaz.ExecuteNonQuery(sql1, ref pars);
                // Cleared after linking so BuildPozadavekText sees the new request's codes and org
                // units at once.
                CacheInfo.RemoveItemFromCache("DB_premie_id_pozadavku_kod_org_j");

                // The process step is started with any error text from the header insert and the
                // group's address.
                WorkflowProces.KrokProcesu(id_poz1, err, 0, null, adresa);
                if(zapsal != 0)
                {
                    foreach (StrPracPom pom in Funkce.Prac_pom.GetPomery(zapsal, DateTime.Now.Date))
                    {
                        if (ids.Contains(pom.IdPracmista))
                        {
                            id_poz = id_poz1;
                            break;
                        }
                    }
                }
            }
            return id_poz;
        }

        /// <summary>
        /// Sets the deadline on every workfl_body row of the request, archived ones included,
        /// inside a transaction. Any failure rolls back and rethrows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update, false)]
        public static void Update(int id_poz, DateTime vyridit_do)
        {
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    SqlPrikaz.ExecuteNonQuery(@"UPDATE workfl_body SET vyridit_do =" +
                        SqlPrikaz.ValueToString(vyridit_do) + " WHERE id_poz = " + SqlPrikaz.ValueToString(id_poz));
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }


        /// <summary>
        /// Builds the short request label. Codes and org units are appended only for periods from
        /// the fixed month in the comparison on. For example, month 3 with codes 311 and 314 and
        /// org units A and B gives "Prémie 3/&lt;year&gt; D THP/M Stř: A B". Labels for 314, 315
        /// and 413 follow the order the codes come from the cache.
        /// </summary>
        public static string BuildPozadavekText(int poz_id, DateTime obdobi)
        {
            string text = "Prémie " + obdobi.Month.ToString() + "/" + obdobi.Year.ToString();
            if (obdobi >= new DateTime(2016, 3, 1))
            {
                List<short?> p_kody = getKody(poz_id);
                if (p_kody.Contains(311) || p_kody.Contains(312))
                {
                    text += " D";
                }
                if (p_kody.Contains(420))
                {
                    text += " Výk.";
                }
                if (p_kody.Contains(430))
                {
                    text += " Bonus Dovolená";
                }
                if (p_kody.Contains(431))
                {
                    text += " Bonus Vánoce";
                }
                if (p_kody.Contains(432))
                {
                    text += " Bonus Vánoce rok";
                }
                foreach (short? kod in p_kody)
                {
                    if (kod != null)
                    {
                        switch ((short)kod)
                        {
                            case 314:
                                text += " THP/M";
                                break;
                            case 315:
                                text += " THP/Q";
                                break;
                            case 413:
                                text += " THP/R";
                                break;
                        }
                    }
                }
                // Org units are listed only when the request holds code 311 or 312, and null units
                // are skipped.
                List<String> strediska = getStrediska(poz_id);
                if (p_kody.Contains(311) || p_kody.Contains(312))
                {
                    text += " Stř:";
                    foreach (String oj in strediska)
                    {
                        if (oj != null)
                        {
                            text += " " + oj;
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Distinct org units of the bonus rows linked to the request, read from the cache.
        /// </summary>
        public static List<string> getStrediska(int id_poz)
        {
            List<cache_radek> _premList = _cachePremie().AsEnumerable<cache_radek>().Where(x => x.id_pozadavku == id_poz).ToList();
            return _premList.Select(x => x.org_j).Distinct().ToList();
        }
        /// <summary>
        /// Distinct codes of the bonus rows linked to the request, read from the cache.
        /// </summary>
        public static List<short?> getKody(int id_poz)
        {
            List<cache_radek> _premList = _cachePremie().AsEnumerable<cache_radek>().Where(x => x.id_pozadavku == id_poz).ToList();
            return _premList.Select(x => (short?)x.kod).Distinct().ToList();
        }
        /// <summary>
        /// Loads the distinct (id_pozadavku, kod, org_j) triples of all linked bonus rows on first
        /// use and stores them under the key with the value 5 and normal priority. _createPoz and
        /// DeleteEnd remove the same key string, so all three must keep using it.
        /// </summary>
        private static List<cache_radek> _cachePremie()
        {
            object v = CacheInfo.GetItemFromCache("DB_premie_id_pozadavku_kod_org_j");
            if (v == null)
            {
                v = SqlPrikaz.ExecuteCommand("SELECT DISTINCT id_pozadavku, kod, org_j FROM premie WHERE id_pozadavku IS NOT NULL", true).ToList<cache_radek>();
                CacheInfo.AddItemToCache("DB_premie_id_pozadavku_kod_org_j", v, 5, System.Web.Caching.CacheItemPriority.Normal);
            }

            return (List<cache_radek>)v;
        }

        /// <summary>
        /// Property names match the columns of the SELECT in _cachePremie, so any change has to be
        /// made on both sides.
        /// </summary>
        public class cache_radek
        {
            public  int id_pozadavku { get; set; }
            public short kod { get; set; }
            public string org_j { get; set; }
        }

        /// <summary>
        /// Puts the two exe actions "zapsat" and "smazat" ahead of the base actions. Their names
        /// are the same as the public methods below.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {

                List<Str_workfl_akce> lista = new List<Str_workfl_akce>
                {
                     new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "zapsat" },
                     new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "smazat" }
                };
                lista.AddRange(base.PropertiesAkce);
                return lista;
            }
        }

        /// <summary>
        /// True when any type-100 row of the request has code 311 or 312.
        /// </summary>
        public bool IsD(int poz_id)
        {
            var kody = PremieLorvito.Premie(null, null, poz_id, null, null, null, false, "100", null, false, null, null, 0).Select(x => x.Kod).Distinct().ToList();
            return kody.Contains(311) || kody.Contains(312);
        }
        /// <summary>
        /// True when any type-100 row of the request has code 314, 315 or 413.
        /// </summary>
        public bool IsTHP(int poz_id)
        {
            var kody = PremieLorvito.Premie(null, null, poz_id, null, null, null, false, "100", null, false, null, null, 0).Select(x => x.Kod).Distinct().ToList();
            return kody.Contains(314) || kody.Contains(315) || kody.Contains(413);
        }

        /// <summary>
        /// Reads the request's type-100 rows for its period before the transaction opens, then
        /// writes them to payroll in one transaction. Any failure rolls back and rethrows.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            var radky = PremieLorvito.Premie(null, null, poz.Hlavicka.id_poz, poz.TeloPozadavku.obdobi, null, null, false, "100", null, false, null, null, 0);
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    PremieLorvito.ZapisDoMezd(radky, poz.TeloPozadavku.obdobi);
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deletes every bonus row that Premie.Prostredky returns for the request in one
        /// transaction, so a failure on any row undoes the whole deletion.
        /// </summary>
        public void smazat(object sender, Str_pozadavek poz)
        {
            List<Premie.Premie.Radek> radky = Premie.Premie.Prostredky(null, null, poz.Hlavicka.id_poz, null, null, null, null, null, null, 0);
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    foreach (var radek in radky)
                    {
                        Premie.Premie.DeletePremie(radek.Id);
                    }
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Adds one configurable property after the base ones: item SeznamOdmen, property Mode,
        /// allowed values Edit/ReadOnly/Hidden.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            base.PropertiesUNFillImplicit(table);
            var row = table.Rows.Add();
            row["polozka"] = "SeznamOdmen";
            row["vlastnost"] = "Mode";
            row["hodnoty"] = "Edit/ReadOnly/Hidden";
            return table;
        }

        /// <summary>
        /// The request has a single phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }


        /// <summary>
        /// Each entry is turned into display text by ReadGlobalResource.ZmenaTextu. Index 14 is the
        /// request label from BuildPozadavekText, and index 15 is the phrase placed before the
        /// deadline. The body and subject both join index 1, the label, that phrase and the
        /// deadline, and each state branch below picks its event and detail text by index.
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref String subject, Str_pozadavek poz, VariantaMailu var)
        {
            string[] cz = {"[%KS Portál%]"
                                ,"[%Žádost o%] "
                                ,"[%Půl dne%]"
                                ,"[%Žádám o schválení%]"
                                ,"[%Žádám o schválení prémií v termínu do%]"
                                ,"[%Schválení požadavku%]"
                                ,"[%Zamítnutí požadavku%]"
                                ,"[%Vaše žádost o prémie]"
                                ,"[%byla schválena%]"
                                ,"[%byla zamítnuta%]"
                                ,"[%_Diskuse%]"
                                ,"[%Žádost o opravu%]"
                                ,"[%prosím opravit%]"
                                ,"[%Stornování požadavku%]"
                                , BuildPozadavekText(poz.Hlavicka.id_poz, poz.TeloPozadavku.obdobi)
                                ," [%v termínu do%] "
                            };
            for (int i = 0; i < cz.Length; i++)
            {
                cz[i] = ReadGlobalResource.ZmenaTextu(cz[i]);
            }
            string pozadavek = cz[1];
            TMailBody body = new TMailBody(pozadavek, poz.Hlavicka.os_cislo);
            // The deadline uses the current culture's short date pattern followed by a period.
            String vyridit_do = poz.TeloPozadavku.vyridit_do.ToString("d") + ".";
            body.Pozadavek = pozadavek + cz[14] + cz[15] + vyridit_do;
            subject = cz[0] + ": " + cz[1] + cz[14] + cz[15] + vyridit_do;
            // New and corrected requests get the same approval-request text.
            if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav == "opraveny") // žádám o schválení / opravená
            {
                body.Udalost = cz[3]; // žádám o schválení
                body.Detail = cz[4] + " " + vyridit_do + ".";
            }
            else if (poz.ProcesStav.stav.Contains("storno"))
            {
                body.Udalost = cz[13]; // Storno
                body.Detail = cz[4] + " " + vyridit_do + ".";
            }
            else if (poz.ProcesStav.stav == "schvaleny")
            {
                body.Udalost = cz[5]; // schválení
                body.Detail = cz[7] + " " + cz[8] + ".";
            }
            else if (poz.ProcesStav.stav == "zamitnuty")
            {
                body.Udalost = cz[6];
                body.Detail = cz[7] + " " + cz[9] + ".";
            }
            else if (poz.ProcesStav.stav == "opravit")
            {
                body.Udalost = cz[11]; // Žádost o opravu
                body.Detail = cz[12] + ".";
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                body.Udalost = cz[10]; // Diskuse
                // For a discussion, the detail is the reason stored on this process row, or an
                // empty string.
                String duvod = (String)SqlPrikaz.ExecuteScalarString(@"select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(duvod))
                {
                    duvod = "";
                }
                body.Detail = duvod;
            }
            else
            {
                body.Udalost = "";
            }
            // In a discussion the note is "!". Otherwise it is the reason from the request's
            // non-archived body row, or an empty string.
            if (poz.ProcesStav.stav == "diskuse")
            {
                body.Poznamka = "!";
            }
            else
            {
                String poznamka = (String)SqlPrikaz.ExecuteScalarString(@"select duvod from workfl_body where id_poz=" + poz.ProcesStav.id_poz.ToString() + " and (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL)", "");
                if(string.IsNullOrEmpty(poznamka))
                {
                    poznamka = "";
                }
                body.Poznamka = poznamka;
            }

            return body;
        }
    }

}
