/*
 * Reads and writes work positions and templates stored in the prac_mist table, and gives ASP.NET
 * data-source controls a list, select, update, insert and delete surface through the DataObject
 * attributes. Every list overload ends up in the five-argument SeznamPMall or in PracovniMista.
 * Both narrow the rows by the current user's row rights, read from the static
 * Globals.RadkovePrava: either a subtree found by NajdiPodrizeneMista or the positions of the
 * employment relations the user may see. Update and delete match every original column value, so a
 * row changed by someone else in the meantime is left alone and the call returns 0. CanDelete,
 * IsValidPMValues and NoveCisloPM are separate checks and number generators that callers run
 * before the write methods; the write methods do not call them.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.ComponentModel;
using AlriDor.Systemizace;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.PracovniMista
{
    /// <summary>
    /// All members are static and the class keeps no state of its own. The DataObject and
    /// DataObjectMethod attributes let design-time data-source tools offer these methods as select,
    /// insert, update and delete operations.
    /// </summary>
    [DataObject()]
    public class PracMista
    {

        /// <summary>
        /// vrati seznam pracovnich mist uzivatele
        /// </summary>
        /// <returns>DataTable os_cislo, id, cislo, nazev, cely_nazev</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPM()        
        {
            // Uses the logged-in user's personal number and passes no system-type filter.
            return SeznamPM(Globals.OsCisloAktUser, null);
        }

        /// <summary>
        /// vrati seznam pracovnich mist uzivatele
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <returns>DataTable os_cislo, id, cislo, nazev, cely_nazev</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPM(decimal os_cislo)
        {
            // The null second argument means rows of every system type are returned.
            return SeznamPM(os_cislo, null);
        }

        /// <summary>
        /// vrati seznam pracovnich mist uzivatele vyfiltroavne podle systemovych pracovnich mist
        /// </summary>
        /// <param name="systemove_typy"></param>
        /// <returns>DataTable os_cislo, id, cislo, nazev, cely_nazev</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPM(List<int> systemove_typy)
        {
            // Filters the current user's positions to the given system types.
            return SeznamPM(Globals.OsCisloAktUser, systemove_typy);
        }

        /// <summary>
        /// vrati seznam pracovnich mist uzivatele vyfiltroavne podle systemovych pracovnich mist
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="systemove_typy"></param>
        /// <returns>DataTable os_cislo, id, cislo, nazev, cely_nazev</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPM(decimal os_cislo, List<int> systemove_typy)
        {
            DataTable dt = new DataTable();

            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));            
            dt.Columns.Add("cely_nazev", typeof(string));            


            // Under systemization rights, the fifth argument 0 is non-null, so SeznamPMall limits
            // the rows to the user's subordinate subtree; with no date and no draft filter,
            // future, expired and draft rows are included. Otherwise rows must be valid today, and
            // navrh false keeps only rows whose navrh column is NULL.
            if (Globals.RadkovePrava.TypPrav == AlriDor.Prava.RadpravaTyp.SYSTEMIZACE)
            {
                dt = SeznamPMall(os_cislo, null, null, systemove_typy, 0);
            }
            else
            {
                dt = SeznamPMall(os_cislo, DateTime.Today, false, systemove_typy);
            }

            // Sorting the DefaultView and calling ToTable returns a new table in cislo order. The
            // sort is by string, so "10" comes before "9" unless the numbers are zero-padded.
            dt.DefaultView.Sort = "cislo";
            return dt.DefaultView.ToTable();
        }

        /// <summary>
        /// Vrati seznam "aktivnich" pracovnich mist
        /// </summary>
        /// <param name="os_cislo"></param>        
        /// <param name="PlatnaKeDni"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPMall(decimal os_cislo, DateTime? PlatnaKeDni)
        {            
            // Passes navrh false, so only rows with a NULL navrh column are returned.
            return SeznamPMall(os_cislo, PlatnaKeDni, false);
        }


        /// <summary>
        /// Vrati seznam "aktivnich" pracovnich mist
        /// </summary>
        /// <param name="os_cislo"></param>        
        /// <param name="PlatnaKeDni"></param>
        /// <param name="navrh"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPMall(decimal os_cislo, DateTime? PlatnaKeDni, bool? navrh)
        {
            // Continues the overload chain with no system-type filter.
            return SeznamPMall(os_cislo, PlatnaKeDni, navrh, null);

        }

        /// <summary>
        /// Vrati seznam "aktivnich" pracovnich mist
        /// </summary>
        /// <param name="os_cislo"></param>        
        /// <param name="PlatnaKeDni"></param>
        /// <param name="navrh"></param>
        /// <param name="systemove_typy"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPMall(decimal os_cislo, DateTime? PlatnaKeDni, bool? navrh, List<int> systemove_typy)
        {
            // A null podrizene means no subtree restriction is applied, whatever the rights type.
            return SeznamPMall(os_cislo, PlatnaKeDni, navrh, systemove_typy, null);
        }


        /// <summary>
        /// Vrati seznam "aktivnich" pracovnich mist
        /// </summary>
        /// <param name="os_cislo"></param>        
        /// <param name="PlatnaKeDni"></param>
        /// <param name="navrh"></param>
        /// <param name="systemove_typy"></param>
        /// <param name="podrizene"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamPMall(decimal os_cislo, DateTime? PlatnaKeDni, bool? navrh, List<int> systemove_typy, short? podrizene)
        {
            // This schema is what callers bind to; besides the basic columns, it carries the
            // system type and draft type both as numbers and as localized text.
            DataTable dt = new DataTable();

            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));            
            dt.Columns.Add("cely_nazev", typeof(string));
            dt.Columns.Add("systemovy_typ", typeof(int));
            dt.Columns.Add("systemovy_typ_text", typeof(string));            
            dt.Columns.Add("navrh", typeof(int));
            dt.Columns.Add("navrh_text", typeof(string));            
            dt.Columns.Add("id_pozadavku", typeof(int));  


            // Stays null, meaning no id restriction, unless the subtree branch below fills it.
            List<int> ids = null;

            // Runs only when podrizene is given and the rights type is systemization. A podrizene
            // of 1 passes true as the last flag of NajdiPodrizeneMista.Get; any other non-null
            // value, such as 0, passes false. The search always uses today's date, whatever date
            // the caller filters on.
            if (podrizene != null && Globals.RadkovePrava.TypPrav == AlriDor.Prava.RadpravaTyp.SYSTEMIZACE)
            {
                List<StrPracMisto> vsechnyMistaRodice = new List<StrPracMisto>();
                MistaVSystemizaci oMistaVSystemizaci = new MistaVSystemizaci();
                NajdiPodrizeneMista.Get(os_cislo, DateTime.Today.Date, ref vsechnyMistaRodice, ref oMistaVSystemizaci,true, podrizene == 1);                               
                // A position can appear several times in the collected tree list, so the ids are
                // made distinct before they are used as a filter.
                ids = vsechnyMistaRodice.Select(x => x.IdMista).Distinct().ToList();
            }
                


            string sql = "SELECT id_pracmist, cis_pracmist, naz_pracmist, systemovy_typ, navrh, id_pozadavku FROM prac_mist WHERE 1=1";


            if (ids != null && ids.Count < 100)
            {   
                sql += " AND id_pracmist IN (@ids)";
            }

            // A NULL bound counts as open-ended. For example, a row with datum_od NULL and
            // datum_do on the given day still matches, because both comparisons are inclusive.
            if (PlatnaKeDni != null)
            {
                sql += " AND (datum_od <= @platnakedni OR datum_od IS NULL) AND (datum_do >= @platnakedni OR datum_do IS NULL)";
            }

            // Tri-state filter: null means no filter, true means only rows with a draft type set,
            // and false means only rows without one.
            if (navrh != null)
            {
                if (navrh == true)
                {
                    sql += " AND navrh IS NOT NULL";
                }
                else
                {
                    sql += " AND navrh IS NULL";
                }
            }

            if (systemove_typy != null)
            {
                // The system-type list is bound as a parameter to this IN placeholder; null skips
                // the clause entirely.
                sql += " AND systemovy_typ IN (@systemove_typy)";
            }

            sql += " ORDER BY cis_pracmist";

            // All three parameters are always added, even when the SQL has no placeholder for
            // them, and each may hold null.
            ParametryPrikazu parametry = new ParametryPrikazu {
                new VelmeZo("ids", DbType.Int32, ids),
                new VelmeZo("platnakedni", PlatnaKeDni, DbType.DateTime),
                new VelmeZo("systemove_typy", DbType.Int32, systemove_typy)
            };

            using (IDataReader rw = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                while (rw.Read())
                {
                    int pridej = 1;


                    // A NULL id is read as 0.
                    int id_prac_mista = Data.GetNullOrData.GetInt32(rw, 0, 0);

                    // pridej is never changed from 1, so every row read is added.
                    if(pridej != 0)
                    { 
                        DataRow dr = dt.NewRow();

                        dr["id"] = id_prac_mista;
                        dr["cislo"] = AlriDor.Data.GetNullOrData.GetString(rw, 1, true);
                        dr["nazev"] = AlriDor.Data.GetNullOrData.GetString(rw, 2, true);
                        // Builds the display label "cislo - nazev", for example "0012 - Welder". A
                        // NULL part becomes an empty string around the separator.
                        dr["cely_nazev"] = dr["cislo"]?.ToString() + " - " + dr["nazev"]?.ToString();

                        int systemovyTyp = AlriDor.Data.GetNullOrData.GetInt32(rw, 3, 0);

                        int? navrhTyp = AlriDor.Data.GetNullOrData.GetInt32(rw, 4);

                        dr["systemovy_typ"] = Data.GetNullOrData.GetDbInt32(rw, 3);
                        dr["navrh"] = Data.GetNullOrData.GetDbInt32(rw, 4);

                        dr["systemovy_typ_text"] = PracMista.SysTypToString(systemovyTyp);
                        // A draft row gets its draft type labelled with the same mapping as the
                        // system type; a non-draft row gets DBNull.
                        dr["navrh_text"] = (navrhTyp == null) ? DBNull.Value : (object) PracMista.SysTypToString((int)navrhTyp);

                        // This column is read by name, while the others are read by position.
                        dr["id_pozadavku"] = Data.GetNullOrData.GetDbInt32(rw, "id_pozadavku");

                        dt.Rows.Add(dr);
                    }
                }
                rw.Close();
            }



            // pokud je podminka na konkretni cislo/id v rozsahu, tak jej beru ne v SQL dotazu, ale v c#
            if (ids != null && ids.Count >= 100)
            {
                // In-memory filter for large id lists. The row id is read back from the table, a
                // null id counts as 0, and only rows whose id is in ids are kept. CopyToDataTable
                // rebuilds the table with the same columns.
                dt = dt.AsEnumerable().ToList().FindAll(row => ids.Contains(AlriDor.Data.GetNullOrData.GetInt32(row["id"]) ?? 0) ).CopyToDataTable();
            }

            return dt;
        }


        /// <summary>
        /// Prevede systemovy typ pracovniho mista na text
        /// </summary>
        /// <param name="typ"></param>
        /// <returns></returns>
        public static string SysTypToString(int typ)
        {   
            // Types 1, 2 and 3 get their own labels. Every other value, including the 0 used for a
            // NULL type, falls to the template label. Each key in brackets is passed through
            // ReadGlobalResource.ZmenaTextu.
            switch (typ)
            {
                case 1: return Obecne.ReadGlobalResource.ZmenaTextu("[%Profese%]");
                case 2: return Obecne.ReadGlobalResource.ZmenaTextu("[%Pozice%]");
                case 3: return Obecne.ReadGlobalResource.ZmenaTextu("[%Místo%]");
                default: return Obecne.ReadGlobalResource.ZmenaTextu("[%Šablona%]");
            }
        }

        
        /// <summary>
        /// vrati pole pracovnich mist aktualniho uzivatele, v kterych ma platny pracovni postup
        /// i kdyz evidence pracovnich postupu neni zapnutu, tak jsou z evidence pracovnich pomeru povazovany za vsechny platne
        /// </summary>
        /// <param name="osCislo">Os_cislo</param>
        /// <returns></returns>
        [DataObjectMethod (DataObjectMethodType.Select )]
        public static int[]      ZamPM(decimal  osCislo)
        {
            // Evaluates the relations as of today.
            return ZamPM(osCislo, DateTime.Today);
        }


        /// <summary>
        /// vrati pole pracovnich mist aktualniho uzivatele, v kterych ma platny pracovni postup
        /// i kdyz evidence pracovnich postupu neni zapnutu, tak jsou z evidence pracovnich pomeru povazovany za vsechny platne
        /// </summary>
        /// <param name="osCislo">Os_cislo</param>
        /// <param name="keDni"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Author("XY", "2009-11-27")]
        public static int[] ZamPM(decimal osCislo, DateTime keDni)
		{
			// Collects one position id per qualifying employment relation; duplicates are not
			// removed.
			List<int> temp = new List<int>();

			string sql = string.Empty;

		    // When work-progression tracking is active, takes each relation valid on keDni from
		    // Prac_pom and asks Prac_pom for its position on that day. The row-rights check and
		    // the positive-id check of the other branch are not applied here.
		    if (AlriDor.Funkce.Prac_postup.JeAktivovan)
		    {
		        List<StrPracPom> pomery = AlriDor.Funkce.Prac_pom.GetPomery(osCislo, keDni);
		        foreach (StrPracPom pom in pomery)
		        {
		            temp.Add(AlriDor.Funkce.Prac_pom.Get_id_mista_den(pom.OsCislo, pom.CisloPom, keDni));
		        }

		        return temp.ToArray();

		    }
		    else
		    {


		        // Dates before the current period (Globals.AktObdobi) are read from pom_zal,
		        // limited to rows whose datum equals the first day of keDni's month; for example,
		        // the 17th of a month matches rows dated the 1st of that month. Later dates read
		        // the live prac_pom table.
		        if (keDni < Globals.AktObdobi)
		        {
		            DateTime prvniDenMesice = new DateTime(keDni.Year, keDni.Month, 1);

		            sql =
		                "select cislo_pom, id_pracmist from pom_zal where os_cislo = " + osCislo + " and (datum_nastupu <= " +
		                SqlPrikaz.DateTimeToString(keDni) + " or datum_nastupu is null) and (datum_ukonc >= " +
		                SqlPrikaz.DateTimeToString(keDni) + " or datum_ukonc is null) and datum = " +
		                SqlPrikaz.DateTimeToString(prvniDenMesice);


		        }
		        else
		        {

		            sql =
		                "select cislo_pom, id_pracmist from prac_pom where os_cislo = " + osCislo +
		                " and (datum_nastupu <= " + SqlPrikaz.DateTimeToString(keDni) +
		                " or datum_nastupu is null) and (datum_ukonc >= " + SqlPrikaz.DateTimeToString(keDni) +
		                " or datum_ukonc is null)";
		        }

		        using (IDataReader rw = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
		        {
		            while (rw.Read())
		            {
		                // A NULL relation number is read as 0 and a NULL position id as 0.
		                Int16 cislo_pom = Data.GetNullOrData.GetInt16(rw, 0,0);

		                int id_pracmist = Data.GetNullOrData.GetInt32(rw, 1,0);


		                // Keeps a relation only if row rights allow this person and relation
		                // number, and only if it has a real position; a NULL position was read as
		                // 0 and is dropped.
		                if (Globals.RadkovePrava.OsCislo(osCislo, cislo_pom) == true && id_pracmist > 0)
		                {
		                    temp.Add(id_pracmist);
		                }
		            }
		            rw.Close();
		        }
		    }

			return temp.ToArray();
		}


        /// <summary>
        /// Vrati seznam mist pomeru, na ktera ma uzivatel odpovidajici prava.
        /// </summary>
        /// <param name="platnaKeDni"></param>
        /// <param name="vcetneBoss"></param>
        /// <param name="jenPrimePodriz">Pri true jsou vraceny jen primo podrizene pomery uzivatele (nezahrnuje pomery uzivatele s monitorem, ani pomery, ktere by byly nadrizeny uzivateli ale nebyly primo podrizene)</param>
        /// <returns></returns>
        public static List<int> GetMistaPomeruNaKtereMaPravo(DateTime platnaKeDni, bool vcetneBoss, bool jenPrimePodriz)
        {
            // Personal numbers the current user's row rights give access to. Their count decides
            // below whether they can be put into the SQL.
            List<decimal> cislaPronalezeni = Globals.RadkovePrava.GetPristupnaOsCislaList();

            string sql;

            // Used when work progression is tracked: joins relations to their progression records
            // and takes the position from the progression record. Both the record and the relation
            // must be valid on @ke_dni, and an open end date counts as valid.
            const string sqlBase = "SELECT DISTINCT pp.os_cislo, pp.cislo_pom, pp.id_pracmist FROM prac_pom p " +
                                   "INNER JOIN prac_postup pp ON p.os_cislo = pp.os_cislo AND p.cislo_pom = pp.cislo_pom " +
                                   "WHERE pp.platnost_od <= @ke_dni AND (pp.platnost_do IS NULL OR pp.platnost_do >= @ke_dni) " +
                                   "AND p.datum_nastupu <= @ke_dni AND (p.datum_ukonc IS NULL OR p.datum_ukonc >= @ke_dni) ";

            // Used without progression tracking: takes the position straight from the relation,
            // with the same date rules.
            const string sqlBaseNoAdep = "SELECT DISTINCT p.os_cislo, p.cislo_pom, p.id_pracmist FROM prac_pom p " +
                                   "WHERE p.datum_nastupu <= @ke_dni AND (p.datum_ukonc IS NULL OR p.datum_ukonc >= @ke_dni) ";

            if (AlriDor.Funkce.Prac_postup.JeAktivovan)
            {
                sql = sqlBase + (cislaPronalezeni.Count() > 1000 ? "" : "AND p.os_cislo IN (@os_cisla)");
            }
            else
            {
                sql = sqlBaseNoAdep + (cislaPronalezeni.Count() > 1000 ? "" : "AND p.os_cislo IN (@os_cisla)");
            }



            // The os_cisla parameter is added even when the SQL has no placeholder for it.
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("ke_dni", DbType.Date, platnaKeDni),
                new VelmeZo("os_cisla", DbType.Decimal, cislaPronalezeni)
            };

            // Maps each result row onto an anonymous typed object (decimal, short, int) so that
            // the filters below can compare fields directly.
            var pomery = SqlPrikaz.ExecuteCommand(sql, true, true, ref parametry).ToList(new { os_cislo = decimal.Zero, cislo_pom = (short)0, id_pracmist = 0 });

            // When vcetneBoss is false, every relation of the acting or represented person is
            // dropped, including that person's own positions.
            if (!vcetneBoss)
            {
                pomery.RemoveAll(x => x.os_cislo == Globals.OsCisloAktUserNeboZastupovany); // podle Globals.OsCisloAktUser nelze, protoze se tato trida pouziva i ve Vykazech pro vice zam.
            }

            List<AlriDor.Funkce.OSC_POMER> pristupnePomery;
            
            // Chooses between directly subordinate relations only and all accessible relations, as
            // described for jenPrimePodriz.
            if (jenPrimePodriz)
            {
                pristupnePomery = Globals.RadkovePrava.GetPristupnePrimePomeryList();                
            }
            else
            {
                pristupnePomery = Globals.RadkovePrava.GetPristupnePomeryList();
            }

            // A relation survives only if an accessible entry has the same personal number and
            // either no relation number, which covers all of that person's relations, or the same
            // one. For example, an entry (1001, null) keeps both (1001, 1) and (1001, 2).
            pomery.RemoveAll(x => !pristupnePomery.Exists(p => p.Os_cislo.Equals(x.os_cislo) && (!p.Cislo_pom.HasValue || p.Cislo_pom.Equals(x.cislo_pom))));

            // Returns each position id once, in ascending order.
            return pomery.Select(x => x.id_pracmist).Distinct().OrderBy(x => x).ToList();
        }


        /// <summary>
        /// Vrati seznam pracovnich mist a sablon, na ktere ma uzivatel prava.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="PlatnaKeDni"></param>
        /// <param name="addEmptyRow">Pri true je na zacatek pridan prazdny radek s id -1</param>
        /// <param name="PlikujPrava">Pri true jsou uplatnena radkova prava uzivatele</param>
        /// <param name="typy">Seznam systemovych typu oddeleny carkami</param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable PracovniMista(int? id, DateTime? PlatnaKeDni, bool? addEmptyRow, bool? PlikujPrava, string typy)
        {
            // An empty string means no restriction by position list.
            string seznamMist = "";

            // Row rights are applied by default when the caller passes null.
            PlikujPrava = (PlikujPrava == null) ? true : PlikujPrava;

            AlriDor.Prava.RadkovePravaVyjimky.Vyjimka(Globals.OsCisloAktUser);

            // Under the all-access rights type, rights are never applied, whatever the caller
            // asked for.
            if (Globals.RadkovePrava.TypPrav == AlriDor.Prava.RadpravaTyp.VSICHNI)
            {
                PlikujPrava = false;
            }

            List<int> mista = new List<int>();

            if (PlikujPrava.Value)
            {
                // Systemization rights use the subtree under the current user at the given date,
                // or today. Other rights types use the positions of accessible relations,
                // including the user's own, because vcetneBoss is true.
                if (Globals.RadkovePrava.TypPrav == AlriDor.Prava.RadpravaTyp.SYSTEMIZACE)
                {
                    List<StrPracMisto> vsechnyMista = new List<StrPracMisto>();
                    MistaVSystemizaci oMistaVSystemizaci = new MistaVSystemizaci();
                    NajdiPodrizeneMista.Get(Globals.OsCisloAktUser, PlatnaKeDni ?? DateTime.Today.Date, ref vsechnyMista, ref oMistaVSystemizaci, true, false);
                    mista = vsechnyMista.Select(x => x.IdMista).Distinct().ToList().OrderBy(x => x).ToList();
                }
                else if (Globals.RadkovePrava.TypPrav == AlriDor.Prava.RadpravaTyp.VSICHNI)
                {
                    PlikujPrava = false;
                }
                else
                {
                    mista = GetMistaPomeruNaKtereMaPravo(PlatnaKeDni ?? DateTime.Today.Date, true, false);
                }
            }

            if (mista.Count > 0)
            {
                // Turns the ids into an inline list such as "3, 7, 12" for the IN clause below.
                seznamMist = string.Join(", ", mista);
            }

            DataTable dt = new DataTable();

            // polozka is true for every row read from the database and stays DBNull only in the
            // optional empty row. CanDelete reads it to choose its message prefix.
            dt.Columns.Add("polozka", typeof(bool));
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("id_predka", typeof(int));
            dt.Columns.Add("systemovy_typ", typeof(int));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("cislo", typeof(string));
            dt.Columns.Add("nazev", typeof(string));
            dt.Columns.Add("nazev_predka", typeof(string));
            dt.Columns.Add("datumOd", typeof(string));
            dt.Columns.Add("datumDo", typeof(string));
            dt.Columns.Add("datum_od", typeof(DateTime));
            dt.Columns.Add("datum_do", typeof(DateTime));
            dt.Columns.Add("cely_nazev", typeof(string));
            dt.Columns.Add("obrazek", typeof(string));
            dt.Columns.Add("html_color", typeof(string));
            dt.Columns.Add("keys", typeof(string));

            // Rights are applied but allow no position, so the empty table is returned with its
            // schema and without the optional empty row.
            if (PlikujPrava.Value && seznamMist == "")
            {
                return dt;
            }

            string sql = "SELECT p.id_pracmist, p.id_predka, p.cis_pracmist, p.naz_pracmist, j.cis_pracmist, j.naz_pracmist, p.datum_od, p.datum_do, p.systemovy_typ FROM prac_mist p LEFT OUTER JOIN prac_mist j ON j.id_pracmist = p.id_predka";

            if (id != null || PlatnaKeDni != null || seznamMist != "" || !string.IsNullOrEmpty(typy))
            {
                sql += " WHERE";

                if (id != null)
                {
                    sql = sql + " p.id_pracmist = " + id.ToString() + " AND";
                }

                if (PlatnaKeDni != null)
                {
                    sql = sql + " (p.datum_od <= " + AlriDor.Data.SqlPrikaz.DateTimeToString(PlatnaKeDni) + " OR p.datum_od is null) AND (p.datum_do >= " + AlriDor.Data.SqlPrikaz.DateTimeToString(PlatnaKeDni) + " OR p.datum_do is null) AND";
                }

                if (seznamMist != "")
                {
                    sql = sql + " p.id_pracmist IN ( " + seznamMist + " ) AND";
                }

                if (!string.IsNullOrEmpty(typy))
                {
                    // typy is a comma-separated list such as "1, 3". Each piece is trimmed and
                    // converted to an integer, so a non-numeric piece makes Convert.ToInt32 throw
                    // a FormatException.
                    sql = sql + " p.systemovy_typ IN ( " + string.Join(", ", typy.Split(',').Select(t => Convert.ToInt32(t.Trim()))) + " ) AND ";
                }

                // Cuts the last four characters. That removes " AND" from the earlier clauses, and
                // "AND " from the type clause, which ends in an extra space; either way, the SQL
                // ends on a complete condition.
                sql = sql.Substring(0, sql.Length - 4);
            }

            sql += " ORDER BY p.cis_pracmist";

            // The placeholder row has id -1 and DBNull in every other column. It is added before
            // the data rows, so it stays first.
            if (addEmptyRow == true)
            {
                DataRow prazdnyRadek = dt.NewRow();
                prazdnyRadek["id"] = -1;
                dt.Rows.Add(prazdnyRadek);
            }

            using (IDataReader rw = AlriDor.Data.SqlPrikaz.ExecuteReader(sql))
            {
                while (rw.Read())
                {
                    DataRow dr = dt.NewRow();

                    int id_mista = Data.GetNullOrData.GetInt32(rw, 0, 0);
                    dr["id"] = id_mista;

                    // A NULL parent becomes -1, the same "no parent" sentinel that
                    // UpdatePracovniMisto and InsertPracovniMisto turn back into NULL.
                    int id_predka = Data.GetNullOrData.GetInt32(rw, 1, -1);
                    dr["id_predka"] = id_predka;
                    // Composite key of id and parent id, for example "12_-1" for position 12
                    // without a parent.
                    dr["keys"] = id_mista.ToString() + "_" + id_predka.ToString();

                    string cislo = Data.GetNullOrData.GetString(rw, 2, "", true);

                    dr["polozka"] = true;

                    // A NULL type defaults to 3 here, while SeznamPMall uses 0, so the same row
                    // can be labelled differently by the two methods.
                    int systemovyTyp = Data.GetNullOrData.GetInt32(rw, "systemovy_typ", 3);
                    dr["systemovy_typ"] = systemovyTyp;
                    dr["typ"] = GetNazevTypu(systemovyTyp);

                    dr["cislo"] = cislo;
                    dr["nazev"] = Data.GetNullOrData.GetDbString(rw, 3, true);

                    // The parent label comes from the left-joined parent columns 4 and 5 and is
                    // set only when a parent exists.
                    if (id_predka != -1)
                    {
                        dr["nazev_predka"] = Data.GetNullOrData.GetString(rw, 4, "", true) + " - " + Data.GetNullOrData.GetString(rw, 5, "", true);
                    }

                    // Each date is stored twice: as a DateTime for sorting and binding, and as a
                    // short-date string in the current culture for display, where a missing date
                    // is an empty string.
                    DateTime? datum_od = Data.GetNullOrData.GetDateTime(rw, 6);
                    dr["datum_od"] = datum_od.HasValue ? (object)datum_od.Value : DBNull.Value;
                    dr["datumOd"] = datum_od.HasValue ? datum_od.Value.ToShortDateString() : "";

                    DateTime? datum_do = Data.GetNullOrData.GetDateTime(rw, 7);
                    dr["datum_do"] = datum_do.HasValue ? (object)datum_do.Value : DBNull.Value;
                    dr["datumDo"] = datum_do.HasValue ? datum_do.Value.ToShortDateString() : "";

                    dr["cely_nazev"] = dr["cislo"]?.ToString() + " - " + dr["nazev"]?.ToString();

                    // A lifted comparison with a null date is false. So a future start gives blue,
                    // a past end gives red, and anything else, including open dates, gives
                    // "inherit". DateTime.Now includes the time, so an end date of today at
                    // midnight is already past and shows red during that day.
                    if (DateTime.Now < datum_od)
                    {
                        dr["html_color"] = "#0000ff";
                    }
                    else
                    {
                        dr["html_color"] = (DateTime.Now > datum_do) ? "#ff0000" : "inherit";
                    }

                    dt.Rows.Add(dr);
                }
                rw.Close();
            }

            return dt;
        }


        /// <summary>
        /// Vrati zkraceny nazev systemoveho typu pracovniho mista
        /// </summary>
        /// <param name="typ"></param>
        /// <returns></returns>
        public static string GetNazevTypu(int typ)
        {
            // Short type labels for grids. 0 has its own template label here, and values outside 0
            // to 3 give an empty string.
            switch (typ)
            {
                case 0: return Obecne.ReadGlobalResource.ZmenaTextu("[%Šab%]");
                case 1: return Obecne.ReadGlobalResource.ZmenaTextu("[%Pro%]");
                case 2: return Obecne.ReadGlobalResource.ZmenaTextu("[%Poz%]");
                case 3: return Obecne.ReadGlobalResource.ZmenaTextu("[%PM%]");
                default: return "";
            }
        }

        /// <summary>
        /// Upravi pracovni misto.
        /// </summary>
        /// <param name="original_polozka"></param>
        /// <param name="original_id"></param>
        /// <param name="original_cislo"></param>
        /// <param name="original_nazev"></param>
        /// <param name="original_datumOd"></param>
        /// <param name="original_datumDo"></param>
        /// <param name="original_id_predka"></param>
        /// <param name="original_systemovy_typ"></param>
        /// <param name="cislo"></param>
        /// <param name="nazev"></param>
        /// <param name="datumOd"></param>
        /// <param name="datumDo"></param>
        /// <param name="id_predka"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static int UpdatePracovniMisto(bool original_polozka, int original_id, string original_cislo, string original_nazev, string original_datumOd, string original_datumDo, int? original_id_predka, int original_systemovy_typ,
                                               string cislo, string nazev, string datumOd, string datumDo, int? id_predka, ref string Message)
        {
            // Normalizes Message so that later lines can append warnings to it.
            Message = Message == null ? "" : Message;

            // With this set to true, a successful update always runs the dependent renames and the
            // systemization date changes below.
            original_polozka = true;

            try
            {
                // Checks the text fields against the column limits of 12 and 60. If a check
                // throws, its message goes back to the caller and -1 is returned without touching
                // the database.
                original_cislo = Security.InputChecker.Text(original_cislo, 12, "Cis_pracmist");
                original_nazev = Security.InputChecker.Text(original_nazev, 60, "Naz_pracmist");
                cislo = Security.InputChecker.Text(cislo, 12, "Cis_pracmist");
                nazev = Security.InputChecker.Text(nazev, 60, "Naz_pracmist");
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return -1;
            }


            // Empty or null strings become a missing date. Other strings are parsed in the current
            // culture, and Convert.ToDateTime throws on text it cannot read.
            DateTime? nestp_datum_od = (datumOd == String.Empty || datumOd == null) ? (DateTime?)null : Convert.ToDateTime(datumOd);
            DateTime? nestp_datum_do = (datumDo == String.Empty || datumDo == null) ? (DateTime?)null : Convert.ToDateTime(datumDo);

            DateTime? nestpor_datum_od = (original_datumOd == String.Empty || original_datumOd == null) ? (DateTime?)null : Convert.ToDateTime(original_datumOd);
            DateTime? nestpor_datum_do = (original_datumDo == String.Empty || original_datumDo == null) ? (DateTime?)null : Convert.ToDateTime(original_datumDo);


            // -1 is the "no parent" value produced by PracovniMista; it is stored as NULL.
            int? new_id_pred = id_predka == -1 ? null : id_predka;
            int? original_id_pred = original_id_predka == -1 ? null : original_id_predka;

            ParametryPrikazu parametryMista = new ParametryPrikazu
            {
                new VelmeZo("cislo", DbType.String, cislo),
                new VelmeZo("nazev", DbType.String, nazev),
                new VelmeZo("original_cislo", DbType.String, original_cislo),
                new VelmeZo("original_nazev", DbType.String, original_nazev)
            };

            // Optimistic concurrency: the WHERE clause requires every column to still hold its
            // original value, with NULL matched through IS NULL. If another user changed the row,
            // 0 rows are affected and none of the follow-up steps run. New empty texts are stored
            // as NULL.
            int result = AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE prac_mist SET id_predka = " + ((new_id_pred == null) ? "NULL" : new_id_pred.ToString()) +
                ", cis_pracmist = " + ((cislo != null && cislo != "") ? "@cislo" : "NULL") +
                ", naz_pracmist = " + ((nazev != null && nazev != "") ? "@nazev" : "NULL") +
                ", datum_od = " + AlriDor.Data.SqlPrikaz.DateTimeToString(nestp_datum_od) +
                ", datum_do = " + AlriDor.Data.SqlPrikaz.DateTimeToString(nestp_datum_do) +
                " WHERE id_pracmist = " + original_id.ToString() +
                " AND id_predka " + ((original_id_pred == null) ? "IS NULL" : "= " + original_id_pred.ToString()) +
                " AND cis_pracmist " + ((original_cislo == null) ? "IS NULL" : "= @original_cislo") +
                " AND naz_pracmist " + ((original_nazev == null) ? "IS NULL" : "= @original_nazev") +
                " AND datum_od " + ((nestpor_datum_od == null) ? "IS NULL" : "= " + AlriDor.Data.SqlPrikaz.DateTimeToString(nestpor_datum_od)) +
                " AND datum_do " + ((nestpor_datum_do == null) ? "IS NULL" : "= " + AlriDor.Data.SqlPrikaz.DateTimeToString(nestpor_datum_do)), true, parametryMista);

            // The follow-up steps below run only when the row was actually updated.
            if (result > 0)
            {
                if (original_polozka == true)
                {
                    // Other tables refer to the position by its number rather than its id, so a
                    // changed number is copied into each of them.
                    if (cislo != original_cislo)
                    {
                        ParametryPrikazu parametryFunkce = new ParametryPrikazu
                        {
                            new VelmeZo("cislo", DbType.String, cislo ?? ""),
                            new VelmeZo("original_cislo", DbType.String, original_cislo ?? "")
                        };

                        AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE prac_pom SET pov_funkce = @cislo WHERE pov_funkce = @original_cislo", true, parametryFunkce);
                        AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE pom_zal SET pov_funkce = @cislo WHERE pov_funkce = @original_cislo", true, parametryFunkce);
                        try
                        {   // spojeni pomucky se pomery je volitelne, nemusi existovat tabulka a pole v tabulce !!!
                            AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE pomucky_funk SET funkce = @cislo WHERE funkce = @original_cislo", true, parametryFunkce);
                        }
                        catch { }

                        AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE prubeh_zam_cis SET vykon_fce = @cislo WHERE vykon_fce = @original_cislo", true, parametryFunkce);
                    }

                    // Counts the systemization rows whose validity is narrowed below; the count is
                    // reported in Message.
                    int zmeny_platnosti = 0;
                    if (nestp_datum_od != null)
                    {
                        string sd_datum_od = Data.SqlPrikaz.DateTimeToString(nestp_datum_od);
                        // Moves the start date of type-1 systemization rows for this position up
                        // to the new datum_od wherever they began earlier or had no start. For
                        // example, a row that started on the 1st is moved to the 10th when the new
                        // datum_od is the 10th.
                        zmeny_platnosti = AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE systemizace SET datum_od = " + sd_datum_od + " WHERE (datum_od < " + sd_datum_od + " OR datum_od IS NULL) AND typ_polozky = 1 AND id_pracmist = " + original_id.ToString());
                    }

                    if (nestp_datum_do != null)
                    {
                        string sd_datum_do = AlriDor.Data.SqlPrikaz.DateTimeToString(nestp_datum_do);
                        // Likewise pulls back end dates that are later or open to the new
                        // datum_do. The warning is appended whenever datum_do is set, even if it
                        // did not change.
                        zmeny_platnosti += AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE systemizace SET datum_do = " + sd_datum_do + " WHERE (datum_do > " + sd_datum_do + " OR datum_do IS NULL) AND typ_polozky = 1 AND id_pracmist = " + original_id.ToString());

                        Message = Message + Obecne.ReadGlobalResource.ZmenaTextu("[%Pozor: provádíte rušení prac. místa. Překontrolujte si obsazenost na editovaném pracovním místě, zda na tomto místě po dni rušení místa nejsou definováni nějací aktivní zaměstnanci.%]");
                    }

                    if (zmeny_platnosti > 0)
                    {
                        Message = Message + Obecne.ReadGlobalResource.ZmenaTextu("[%Oznámení: nové údaje o časové platnosti pracovního místa byly zaneseny do systemizace do platnosti tohoto místa. Zanesených změn:%]") + " " + zmeny_platnosti.ToString();
                    }
                }

                // After a successful update with a parent id given, attributes are inherited from
                // that parent, using the raw id_predka.
                if (original_id != 0 && id_predka != null && id_predka!=null) AtributyPM.PridatDedeneAtributy(original_id, (int)id_predka);
            }
            return result;
        }


        /// <summary>
        /// Vlozi nove pracovni misto.
        /// </summary>
        /// <param name="polozka"></param>
        /// <param name="id"></param>
        /// <param name="systemovy_typ"></param>
        /// <param name="cislo"></param>
        /// <param name="nazev"></param>
        /// <param name="datumOd"></param>
        /// <param name="datumDo"></param>
        /// <param name="id_predka"></param>
        /// <param name="Message"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static int InsertPracovniMisto(bool polozka, int? id, int systemovy_typ, string cislo, string nazev, string datumOd, string datumDo, int? id_predka, ref string Message)
        {   
            // Normalizes Message so that errors from AtributyPM.Insert and notices can be
            // appended.
            Message = Message == null ? "" : Message;

            polozka = true;

            try
            {
                // Invalid text returns -1 with the checker's message and inserts nothing.
                cislo = Security.InputChecker.Text(cislo, 12, "Cis_pracmist");
                nazev = Security.InputChecker.Text(nazev, 60, "Naz_pracmist");
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return -1;
            }


            // Without an explicit id, the next id is the current maximum plus one; when the helper
            // returns its 0 fallback for an empty table, the first id is 1.
            id = (id == null) ? AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT MAX(id_pracmist) FROM prac_mist", 0) + 1 : id;


            DateTime? nestp_datum_od = (datumOd == String.Empty || datumOd == null) ? (DateTime?)null : Convert.ToDateTime(datumOd);
            DateTime? nestp_datum_do = (datumDo == String.Empty || datumDo == null) ? (DateTime?)null : Convert.ToDateTime(datumDo);

              // -1 from the grid means no parent and is stored as NULL.
              int? new_id_pred = id_predka == -1 ? null : id_predka;
            
           
            ParametryPrikazu parametryMista = new ParametryPrikazu
            {
                new VelmeZo("cislo", DbType.String, cislo),
                new VelmeZo("nazev", DbType.String, nazev)
            };

            // Empty number or name texts are stored as NULL; the dates and the system type are
            // inlined as SQL literals.
            var result = AlriDor.Data.SqlPrikaz.ExecuteNonQuery("INSERT INTO prac_mist " +
                "(id_pracmist, id_predka, cis_pracmist, naz_pracmist, datum_od, datum_do, systemovy_typ) VALUES ( " +
                id.ToString() +
                ", " + ((new_id_pred == null) ? "null" : new_id_pred.ToString()) +
                ", " + ((cislo != null && cislo != "") ? "@cislo" : "null") +
                ", " + ((nazev != null && nazev != "") ? "@nazev" : "null") +
                ", " + AlriDor.Data.SqlPrikaz.DateTimeToString(nestp_datum_od) +
                ", " + AlriDor.Data.SqlPrikaz.DateTimeToString(nestp_datum_do) + 
                ", " + AlriDor.Data.SqlPrikaz.ValueToString(systemovy_typ) + 
                " )", true, parametryMista);

            if (result > 0)
            {
                // For one specific customer, every new row is also logged in archiv_pis with the
                // user, the table, the key and the current date and time.
                if (Zakaznik.IsCurrent("PLEAS"))
                {
                    ParametryPrikazu parametryArchivu = new ParametryPrikazu
                    {
                        new VelmeZo("uzivatel", DbType.String, Globals.User)
                    };

                    AlriDor.Data.SqlPrikaz.ExecuteNonQuery("INSERT INTO archiv_pis (uzivatel, tabulka, vyznam, klic, datum, cas) VALUES (@uzivatel" +
                        ", 'prac_mist', 'Nový záznam', 'id_pracmist=" + id.ToString() + "', " +
                        Data.SqlPrikaz.DateTimeToString(DateTime.Now.Date) + ", '" + DateTime.Now.ToLongTimeString() + "')", true, parametryArchivu);
                }


                if (id != null)
                {
                    // Copies the parent's inherited attributes to the new row when a real parent,
                    // not 0 or null, is given.
                    if (id != 0 && id_predka != null && id_predka != 0)
                    {
                        AtributyPM.PridatDedeneAtributy((int)id, (int)id_predka);
                    }

                    if (id == null)
                    {
                        Message = Message + Obecne.ReadGlobalResource.ZmenaTextu("[%Oznámení: Nepodařilo se přidat prázdné základní vlastnosti.%]");
                    }
                    else
                    {
                        IDataReader rw1 = null;
                        IDataReader rw2 = null;
                        try
                        {
                            // Gives the new position every basic attribute (zakladni = 'a') that
                            // is not itself linked to another, with an empty value, unless it is
                            // already present. Each attribute linked to such a basic one is then
                            // added as well and tied to it through id_provazani.
                            rw1 = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT cis_atributu FROM atributy WHERE zakladni='a' AND propojeno_s IS NULL");
                            while (rw1.Read())
                            {
                                Int16 cis_atributu = Data.GetNullOrData.GetInt16(rw1, 0, 0);

                                if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist_atrib WHERE id_pracmist = " + id.ToString() + " AND cis_atributu = " + cis_atributu.ToString(), 0) == 0)
                                {
                                    int id_atributu = AtributyPM.Insert((int)id, (int)cis_atributu, "", null, null, 0, 0, null, ref Message);

                                    // Reopened for each basic attribute; the finally block below
                                    // closes and disposes whichever readers are still open,
                                    // including after an exception.
                                    rw2 = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT cis_atributu FROM atributy WHERE propojeno_s = " + cis_atributu.ToString());
                                    while (rw2.Read())
                                    {
                                        cis_atributu = Data.GetNullOrData.GetInt16(rw2, 0, 0);
                                        int id_propojeny = AtributyPM.Insert((int)id, (int)cis_atributu, "", null, null, 0, 0, null, ref Message);
                                        // Points the linked attribute row at the id returned for
                                        // the basic attribute row, which keeps the pair together.
                                        AlriDor.Data.SqlPrikaz.ExecuteNonQuery("UPDATE prac_mist_atrib SET id_provazani = " + id_atributu.ToString() + " WHERE id = " + id_propojeny.ToString());
                                    }
                                    rw2.Close();
                                }
                            }
                            rw1.Close();
                        }
                        finally
                        {
                            if (rw1 != null)
                            {
                                if (!rw1.IsClosed) { rw1.Close(); }
                                rw1.Dispose();
                            }
                            if (rw2 != null)
                            {
                                if (!rw2.IsClosed) { rw2.Close(); }
                                rw2.Dispose();
                            }
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Smaze atributy zadaneho prac. mista
        /// a nasledne samotne prac. misto.
        /// </summary>
        /// <param name="original_polozka">Zda-li je to na pracovni misto.</param>
        /// <param name="original_id">ID pracovniho mista.</param>
        /// <param name="original_cislo"></param>
        /// <param name="original_nazev"></param>
        /// <param name="original_datumOd"></param>
        /// <param name="original_datumDo"></param>
        /// <param name="original_id_predka">ID prac. mista, ktere je nadrazene.</param>
        /// <param name="original_systemovy_typ"></param>
        /// <returns>Vraci pocet smazanych pracovnich mist.</returns>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static int DeletePracovniMisto(bool original_polozka, int original_id, string original_cislo, string original_nazev, string original_datumOd, string original_datumDo, int? original_id_predka, int? original_systemovy_typ)
        {
            // Forced to true, with the same effect as in UpdatePracovniMisto.
            original_polozka = true;

            // Unlike the update, there is no catch here, so a failed input check throws out of
            // this method.
            original_cislo = Security.InputChecker.Text(original_cislo, 12, "Cis_pracmist");
            original_nazev = Security.InputChecker.Text(original_nazev, 60, "Naz_pracmist");

            string prac_mist_atrib_id = "";

            // Null originals become empty strings, so the filters compare with = '' rather than IS
            // NULL.
            ParametryPrikazu parametryMista = new ParametryPrikazu
            {
                new VelmeZo("original_cislo", DbType.String, original_cislo ?? ""),
                new VelmeZo("original_nazev", DbType.String, original_nazev ?? "")
            };

            IDataReader rw = null;
            try
            {
                // Finds the position's attribute row ids, joined to prac_mist, only while the
                // position still matches all original values. If it has been changed, no
                // attributes are found and the final delete also affects 0 rows.
                rw = AlriDor.Data.SqlPrikaz.ExecuteReader("SELECT a.id FROM prac_mist p, prac_mist_atrib a WHERE a.id_pracmist = p.id_pracmist AND p.id_pracmist = " + original_id.ToString() +
                    " AND p.id_predka " + ((original_id_predka == null || original_id_predka == -1) ? "IS NULL" : "= " + original_id_predka.ToString()) +
                    " AND p.cis_pracmist = @original_cislo" +
                    " AND p.naz_pracmist = @original_nazev AND p.datum_od " + ((original_datumOd == null || original_datumOd == "") ? "IS NULL" : "= " + AlriDor.Data.SqlPrikaz.DateTimeToString(Convert.ToDateTime(original_datumOd))) +
                    " AND p.datum_do " + ((original_datumDo == null || original_datumDo == "") ? "IS NULL" : "= " + AlriDor.Data.SqlPrikaz.DateTimeToString(Convert.ToDateTime(original_datumDo))), ref parametryMista);

                while (rw.Read())
                {
                    // Builds a list such as "5,9,12,"; the trailing comma is cut off afterwards.
                    prac_mist_atrib_id = prac_mist_atrib_id + Data.GetNullOrData.GetInt32(rw, 0, 0).ToString() + ",";
                }

                if (prac_mist_atrib_id.Length > 0)
                {
                    prac_mist_atrib_id = prac_mist_atrib_id.Substring(0, prac_mist_atrib_id.Length - 1);
                }

                rw.Close();
            }
            finally
            {
                if (rw != null)
                {
                    if (!rw.IsClosed) { rw.Close(); }
                    rw.Dispose();
                }
            }

            if (prac_mist_atrib_id.Length != 0)
            {
                // Blob rows go first and attribute rows second, so the attribute rows are removed
                // only after their blob rows.
                AlriDor.Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_mist_atrblob WHERE id IN (" + prac_mist_atrib_id + ")");
                AlriDor.Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_mist_atrib WHERE id IN (" + prac_mist_atrib_id + ")");
            }

            // Deletes the row under the same original-value match and returns the affected count,
            // 0 when someone else changed it.
            int result = AlriDor.Data.SqlPrikaz.ExecuteNonQuery("DELETE FROM prac_mist WHERE id_pracmist = " + original_id.ToString() +
                " AND id_predka " + ((original_id_predka == null || original_id_predka == -1) ? "IS NULL" : "= " + original_id_predka.ToString()) +
                " AND cis_pracmist = @original_cislo" +
                " AND naz_pracmist = @original_nazev AND datum_od " + ((original_datumOd == null || original_datumOd == "") ? "IS NULL" : "= " + AlriDor.Data.SqlPrikaz.DateTimeToString(Convert.ToDateTime(original_datumOd))) +
                " AND datum_do " + ((original_datumDo == null || original_datumDo == "") ? "IS NULL" : "= " + AlriDor.Data.SqlPrikaz.DateTimeToString(Convert.ToDateTime(original_datumDo))), true, parametryMista);

         return result;               
        }


        /// <summary>
        /// Vrati informaci o tom, zda je pracovni misto mozne smazat.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ErrorMessage">informacni zprava o stavu pracovniho mista.</param>
        /// <returns>Vraci true, pokud je pracovni misto mozne smazat. A false, pokud nelze smazat.</returns>
        public static bool CanDelete(int id, out string ErrorMessage)
        {
            // Starts from "deletable"; each blocking reason below sets result to false and appends
            // an HTML line to the message.
            ErrorMessage = "";
            bool result = true;


            // Loads the row with rights applied, so a position the user cannot see is reported the
            // same way as a missing one.
            DataTable tab = PracovniMista(id, null, false, true, null);

            if (tab.Rows.Count == 0)
            {
                ErrorMessage = Obecne.ReadGlobalResource.ZmenaTextu("[%Tento záznam v databázi neexistuje nebo na něj nemáte práva%]");
                result = false;
            }
            else
            {
                DataRow dr = tab.Rows[0];

                string cislo = Convert.ToString(dr["cislo"]);
                string cely_nazev = Convert.ToString(dr["cely_nazev"]);

                bool polozka = Convert.ToBoolean(dr["polozka"]);

                // The prefix depends on polozka, which is true for every row PracovniMista reads
                // from the database.
                ErrorMessage = ((polozka) ? Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní místo%]") + ": " : Obecne.ReadGlobalResource.ZmenaTextu("[%Šablona%]") + ": '") + cely_nazev + "' " + Obecne.ReadGlobalResource.ZmenaTextu("[%nelze smazat%]") + ".";

                // Positions that use this one as their parent block deletion. The count is put
                // into the message with one of three word forms chosen by
                // F_String.SkloneniPodleCisla.
                int ii_cetba = AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM prac_mist WHERE id_predka = " + id.ToString(), 0);
                if (ii_cetba != 0)
                {
                    ErrorMessage = ErrorMessage + String.Format("<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%je předkem vlastností pro%]") + " {0} {1}", ii_cetba, AlriDor.Funkce.F_String.SkloneniPodleCisla(ii_cetba, Obecne.ReadGlobalResource.ZmenaTextu("[%pracovní místo (šablonu)%]"), Obecne.ReadGlobalResource.ZmenaTextu("[%pracovní místa (šablony)%]"), Obecne.ReadGlobalResource.ZmenaTextu("[%pracovních míst (šablon)%]")));
                    result = false;
                }
                ParametryPrikazu parametryFunkce = new ParametryPrikazu
                {
                    new VelmeZo("cislo", DbType.String, cislo ?? "")
                };

                // Employment relations refer to the position by its number in pov_funkce, so any
                // match blocks deletion.
                if (AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT os_cislo FROM prac_pom WHERE pov_funkce = @cislo", true, true, ref parametryFunkce).Rows.Count != 0)
                {
                    ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%je použito v evidenci pracovních poměrů zaměstnanců%]");
                    result = false;
                }
                if (AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT COUNT(*) FROM systemizace WHERE id_pracmist = " + id.ToString(), 0) != 0)
                {
                    ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%je použito v systemizaci%]");
                    result = false;
                }
            }

            // On success the message is cleared, so callers can test for an empty string.
            if (result == true)
            {
                ErrorMessage = "";
            }
            return result;
        }


        /// <summary>
        /// editMode 1 means editing an existing row; any other value is validated as an insert. The
        /// error header is set first, and each failed rule appends an HTML line to it.
        /// </summary>
        public static bool IsValidPMValues(short editMode, bool pracMisto, int? id, int id_predka, string cis_pracmist,
       string naz_pracmist, DateTime? datum_od, DateTime? datum_do, out string ErrorMessage)
        {
            bool result = true;

            ErrorMessage = editMode != 1 ? Obecne.ReadGlobalResource.ZmenaTextu("[%Nové pracovní místo není možné vložit%]") + "." : Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní místo nelze upravit%]") + ".";

            try
            {
                // If the input checker throws, its message replaces the header and false is
                // returned at once.
                cis_pracmist = Security.InputChecker.Text(cis_pracmist, 12, "Cis_pracmist");
                naz_pracmist = Security.InputChecker.Text(naz_pracmist, 60, "Naz_pracmist");
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }

            // The name is required for every customer except one.
            if (!Zakaznik.IsCurrent("VALNETEC"))
            {
                if (naz_pracmist == "" || naz_pracmist == null)
                {
                    result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Položka 'Název' musí být vyplněna%]");
                }
            }

            if (cis_pracmist == "" || cis_pracmist == null)
            {
                result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Položka 'Číslo' musí být vyplněna%]");
            }

            // For one customer, the first five characters of the number must exist as an
            // organizational unit number in org_utvar.
            if (Zakaznik.IsCurrent("JALRALIX"))
            {
                 ParametryPrikazu parametryUtvaru = new ParametryPrikazu
                 {
                     new VelmeZo("cislo", DbType.String, (cis_pracmist.Length <= 5) ? cis_pracmist : cis_pracmist.Substring(0, 5))
                 };

                 if (AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT cislo FROM org_utvar WHERE cislo = @cislo", true, true, ref parametryUtvaru).Rows.Count == 0)
                 {
                     result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Prvních 5 znaků čísla pracovního místa neodpovídá číselníků org.jednotek%]");
                 }
             }

            // If either date is missing, the lifted comparison is false and no error is raised.
            if (datum_od > datum_do)
            {
                result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Špatně zadané hodnoty, datum od je větší než datum do%]");
            }

            ParametryPrikazu parametryCisla = new ParametryPrikazu
            {
                new VelmeZo("cis_pracmist", DbType.String, cis_pracmist ?? "")
            };

            // An insert rejects any existing row with this number; an edit rejects only rows other
            // than itself.
            if (editMode != 1)
            {
                if (AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT id_pracmist FROM prac_mist WHERE cis_pracmist = @cis_pracmist", true, true, ref parametryCisla).Rows.Count > 0)
                {
                    result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Zadané číslo pracovního místa nelze použít, bylo během vaší práce již použito jiným uživatelem%]");
                }
            }
            else if (AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT id_pracmist FROM prac_mist WHERE cis_pracmist = @cis_pracmist and id_pracmist <> " + id.ToString(), true, true, ref parametryCisla).Rows.Count > 0)
            {
                result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Zadané číslo pracovního místa nelze použít, jej již použito u jiného místa%]");
            }

            if (editMode == 1)
            {
                // Walks up the parent chain from the new parent. Reaching the edited id means the
                // change would make a cycle; the walk ends when a parent lookup gives null or the
                // cycle is found. For example, editing 5 with parent 8, where 8's parent is 5, is
                // rejected.
                if (id == id_predka)
                {
                    result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Pracovní místo/šablona nemůže mít předka sama sebe%]");
                }
                else
                {
                    int? predek = id_predka;

                    while (predek != null)
                    {
                        predek = AlriDor.Data.SqlPrikaz.ExecuteScalarInt32("SELECT id_predka FROM prac_mist WHERE id_pracmist = " + predek.ToString());

                        if (id == predek)
                        {
                            result = false; ErrorMessage = ErrorMessage + "<br />&nbsp;&nbsp;&nbsp;- " + Obecne.ReadGlobalResource.ZmenaTextu("[%Nelze použít tohoto předka, protože by došlo k zacyklení předků%]");

                            predek = null;
                        }
                    }
                }
            }

            if (result == true)
            {
                ErrorMessage = "";
            }
            return result;
        }


        /// <summary>
        /// Position numbers are numeric strings, while template numbers start with '-', and each
        /// kind is numbered separately.
        /// </summary>
        public static string NoveCisloPM(bool pracMisto)
        {
            if (pracMisto)
            {
                // Takes every number without a leading '-', reads each one as an integer where
                // possible (others give null), and adds one to the largest; with no numeric value
                // the result is 1.
                int cetby = AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT cis_pracmist FROM prac_mist WHERE cis_pracmist NOT LIKE '-%'").
                ToList(new { cis_pracmist = "" }).Select(x => AlriDor.Extensions.ObjectExtensions.TryParse<int?>(x.cis_pracmist)).Max().GetValueOrDefault()+1;
                
                string aktNovCis =  cetby.ToString();
                // Pads with leading zeros up to the length given by the FormatCislaPPM parameter;
                // for example, a maximum of 41 with format 4 gives "0042".
                for(int i = AlriDor.Funkce.Parametr_cti.GetInt32("FormatCislaPPM"); aktNovCis.Length < i; aktNovCis = "0" + aktNovCis)
                {
                }
                return aktNovCis;
            }
            else
            {
                // The largest '-'-prefixed number is chosen by string comparison. That text is
                // then parsed, negated and incremented, so "-7" gives "8"; if parsing fails, the
                // raw maximum string is returned unchanged.
                string aktNovCis = AlriDor.Data.SqlPrikaz.ExecuteScalarString("SELECT MAX(cis_pracmist) FROM prac_mist WHERE cis_pracmist LIKE '-%'");

                try
                {
                    aktNovCis = (-Convert.ToInt32(aktNovCis) + 1).ToString();
                }
                catch { }
                return aktNovCis;
            }

        }


        /// <summary>
        /// Vrati pole platnych pracovnich mist k datu, ktera maji uvedeny atribut v zadanem rozsahu hodnot.
        /// </summary>
        /// <param name="ad_den"></param>
        /// <param name="ai_cislo_atributu"></param>
        /// <param name="aas_hodnoty"></param>
        /// <returns></returns>
        public static List<int> GetMistaPodleAtributu(DateTime ad_den, int ai_cislo_atributu, string[] aas_hodnoty)
        {
            List<int> result = new List<int>();

            // No values to match means an empty result, without querying.
            if (aas_hodnoty.Length == 0) return result;

            List<string> hodnoty = new List<string>();
            foreach (string s in aas_hodnoty) hodnoty.Add(s);

            // Loads the values of this one attribute for positions valid on ad_den.
            PracMistAtrib pma = new PracMistAtrib(null, new List<Int16> { (Int16)ai_cislo_atributu }, null, ad_den, null , false);
            // Keeps attribute values that exactly equal one of the given strings; matching is
            // case-sensitive.
            List<StrPracmistoVlastnost> atrs = pma.AtributyList.FindAll(x => hodnoty.Contains(x.Hodnota));
            // A position matching several values is listed only once.
            result = atrs.Select(y => y.IdPracmist).Distinct().ToList();

            return result;
        }


        /// <summary>
        /// Vrati pole platnych pracovnich pomeru k datu, ktera jsou u mist, u kterych je vlastnost v zadanem rozsahu hodnot.
        /// </summary>
        /// <param name="ad_den"></param>
        /// <param name="ai_cislo_atributu"></param>
        /// <param name="aas_hodnoty"></param>
        /// <returns></returns>
        public static List<StrPracPom> GetPomeryPodleAtributu(DateTime ad_den, int ai_cislo_atributu, string[] aas_hodnoty)
        {
            List<StrPracPom> result = new List<StrPracPom>();
            List<int> mista = GetMistaPodleAtributu(ad_den, ai_cislo_atributu, aas_hodnoty);
            foreach (int Id in mista)
            {
                // Adds the relations valid on the day for each matching position.
                List<StrPracPom> pomery = Funkce.Prac_pom.GetPomeryPodleMista(Id, ad_den);
                if (pomery.Count > 0)
                {
                    result.AddRange(pomery);
                }
            }
            return result;
        }



        /// <summary>
        /// Vrati seznam vsech atributu pro pracovni mista a sablony
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAtributy()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("cislo_atributu", typeof(Int16));
            dt.Columns.Add("naz_atributu", typeof(string));

            // Returns the query result directly, with the columns cis_atributu and naz_atributu,
            // limited to attributes whose opakovani is 0, whose dat_typ_atr is not 5 and whose
            // propojovaci is NULL.
            return AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT cis_atributu, naz_atributu FROM atributy WHERE opakovani = 0 AND dat_typ_atr != 5 AND propojovaci IS NULL");
        }
    }
}
