/*
 * Loads evaluation parameters for one date and answers lookups by item name, letting an
 * action-specific value take precedence over the global one. Global rows from hz_parametry go into
 * table, per-action rows from hz_akce_parametry go into tableAkce, and any name still missing from
 * table is filled from the hard-coded Defaults list. An instance is built either from the database
 * through performSelect or as a copy of another instance's two tables. The static Get skips these
 * cached tables and queries the database on every call. ParamH is the record stored in both
 * tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using AlriDor.Data;

namespace AlriDor.Hodnoceni
{
    public class ParamsH
    {
        /// <summary>
        /// Global parameters keyed by item name, each value a ParamH.
        /// </summary>
        public Hashtable table = new Hashtable();
        /// <summary>
        /// Action overrides keyed by item name, "@" and action id, e.g. "cile_vaha_v@12".
        /// </summary>
        public Hashtable tableAkce = new Hashtable();

        public ParamsH(DateTime date)
        {
            performSelect(date);
        }

        /// <summary>
        /// Passing null makes performSelect use today's date.
        /// </summary>
        public ParamsH()
        {
            performSelect(null);
        }

        /// <summary>
        /// Builds a new ParamH for every entry, so setting Hodnota on the copy leaves the source
        /// untouched. Only Polozka, Nazev and Hodnota are carried over, so Popis and IdAkce are
        /// null in the copy.
        /// </summary>
        public ParamsH(Hashtable sourcetab, Hashtable sourcetabakce)
        {
            table = new Hashtable();
            foreach (var item in sourcetab.Keys)
            {
                table.Add(item, new ParamH(((ParamH)sourcetab[item]).Polozka, ((ParamH)sourcetab[item]).Nazev, ((ParamH)sourcetab[item]).Hodnota));
            }

            tableAkce = new Hashtable();
            foreach (var item in sourcetabakce.Keys)
            {
                tableAkce.Add(item, new ParamH(((ParamH)sourcetabakce[item]).Polozka, ((ParamH)sourcetabakce[item]).Nazev, ((ParamH)sourcetabakce[item]).Hodnota));
            }
        }

        /// <summary>
        /// Returns a new list on each read, so addDefault setting Popis on its items never changes
        /// later reads. Several entries have an empty Nazev, and a few have an empty Hodnota.
        /// </summary>
        public static List<ParamH> Defaults
        {
            get
            {
                return new List<ParamH>() {
   	            new ParamH("komp_popis_v",  "par_popis",  "0") 
   	             , new ParamH("komp_poznamka_v",  "par_poznamka",  "0") 
   	             , new ParamH("komp_max_v",  "par_max_pocet",  "0") 
   	             , new ParamH("komp_poz_v",  "par_poz_pocet",  "0") 
   	             , new ParamH("komp_sumy_v",  "par_komp_suma",  "0") 
   	             , new ParamH("komp_sumys_v",  "par_komp_sumak",  "0") 
   	             , new ParamH("komp_poz_e",  "par_komp_poz_e",  "0") 
   	             , new ParamH("komp_poznamka_htel_v",  "par_komp_poz_htel_v",  "0") 
   	             , new ParamH("komp_vaha_v",  "par_komp_vaha_v",  "0") 
   	             , new ParamH("cile_insert_ind",  "par_cile_insert",  "0") 
   	             , new ParamH("cile_hod_dddw",  "par_cile_cisel",  "1") 
   	             , new ParamH("cile_popis_v",  "par_cile_popis",  "0") 
   	             , new ParamH("cile_cil_dddw",  "par_cile_cil",  "0") 
   	             , new ParamH("cile_poznamka_v",  "par_cile_poznamka",  "0") 
   	             , new ParamH("cile_ocek_vystup_v",  "par_cile_ocek",  "0") 
   	             , new ParamH("cile_mnozstvi_v",  "par_cile_mnozstvi_v",  "0") 
   	             , new ParamH("cile_vaha_v",  "par_cile_vaha_v",  "0") 
   	             , new ParamH("rozv_poznamka_v",  "par_rozv_poznamka_v",  "0") 
   	             , new ParamH("rozv_zpusob_v",  "",  "0") 
   	             , new ParamH("rozv_termin_v",  "",  "1") 
   	             , new ParamH("rozv_kompetence_v",  "par_rozv_kompetence_v",  "0") 
   	             , new ParamH("mot_termin_v",  "par_mot_termin_v",  "1") 
   	             , new ParamH("cislo_formulare",  "par_cislo_form",  "1") 
   	             , new ParamH("komp_tiskpoznamka_p",  "par_komp_poz_tisk_p",  "0") 
   	             , new ParamH("komp_tiskpopis_p",  "par_komp_popis_tisk_p",  "0") 
   	             , new ParamH("syst_sest_graf_v",  "par_chart_v",  "1") 
   	             , new ParamH("komp_samohodnoceni",  "",  "0") 
   	             , new ParamH("cile_samohodnoceni",  "",  "0") 
   	             , new ParamH("slov_samohodnoceni",  "",  "0") 
   	             , new ParamH("syst_sezn_pod_v",  "",  "0") 
   	             , new ParamH("cile_kroky_v",  "",  "0") 
   	             , new ParamH("syst_sluzhodn",  "",  "0") 
   	             , new ParamH("vzdel_efekt_nacist", "", "0")
                 , new ParamH("rozv_do_vzdelavani", "", "0")
                 , new ParamH("rozv_cislo_dddw", "", "1")
                 , new ParamH("vzdel_zpusob_hodn", "", "0")
                 , new ParamH("cile_cil_pocet_min", "", "")
                 , new ParamH("cile_cil_pocet_max", "", "")
                 , new ParamH("cile_cil_suma_vah", "", "0")
                 , new ParamH("hla_obeznamen_e", "", "0")
                 , new ParamH("hla_souhlasil_e", "", "0")
                 , new ParamH("kontrola_pri_zamknuti", "", "")
                 , new ParamH("cile_krivky_v", "", "0")
                 , new ParamH("syst_zal_prava", "", "0")
                 , new ParamH("syst_zal_kom_v", "zv_kom", "0")
                 , new ParamH("syst_zal_cil_v", "zv_cil", "0")
                 , new ParamH("syst_zal_ncil_v", "zv_ncil", "0")
                 , new ParamH("syst_zal_slo_v", "zv_slo", "0")
                 , new ParamH("syst_zal_mot_v", "zv_mot", "0")
                 , new ParamH("syst_zal_roz_v", "zv_roz", "0")
                 , new ParamH("syst_zal_sko_v", "zv_sko", "0")
                 , new ParamH("syst_zal_cel_v", "zv_cel", "0")
                 , new ParamH("syst_zal_seb_kom_v", "zv_kom_s", "1")
                 , new ParamH("syst_zal_seb_cil_v", "zv_cil_s", "1")
                 , new ParamH("syst_zal_seb_ncil_v", "zv_ncil_s", "1")
                 , new ParamH("syst_zal_seb_slo_v", "zv_slo_s", "1")
                 , new ParamH("syst_zal_seb_mot_v", "zv_mot_s", "1")
                 , new ParamH("syst_zal_seb_roz_v", "zv_roz_s", "0")
                 , new ParamH("syst_zal_seb_sko_v", "zv_sko_s", "1")
                 , new ParamH("syst_zal_seb_cel_v", "zv_cel_s", "0")
                 , new ParamH("syst_poz_roz_v", "", "0")
                 , new ParamH("syst_poz_seb_roz_v", "", "0")
                 , new ParamH("syst_shsku", "", "0")
                 , new ParamH("komp_tiskdefstupne", "", "0")
                 , new ParamH("tisk_zl_hodnocenym", "", "1")
                , new ParamH("syst_seb_hod_v", "", "0")
                 , new ParamH("syst_hod_seb_v", "", "0")
                 , new ParamH("komp_seb_hod_e", "", "0")
                 , new ParamH("cile_seb_hod_e", "", "0")
                 , new ParamH("slov_seb_hod_e", "", "0")
                 , new ParamH("celk_seb_hod_v", "", "1")
		    };
            }
        }

        /// <summary>
        /// Runs up to two queries per call: first an action-specific row, then a global one, and
        /// only then the Defaults list. A row matches only when plati_od and plati_do are each null
        /// or equal to today's date.
        /// </summary>
        public static string Get(string polozka, int? id_akce = null)
        {
            ParametryPrikazu p = new ParametryPrikazu();
            p.Add("datum", DbType.DateTime, DateTime.Now.Date);
            p.Add("polozka", DbType.String, polozka.Trim());
            p.Add("id_akce", DbType.Int32, id_akce);
            string hod00 = SqlPrikaz.ExecuteScalar<string>("SELECT hodnota " +
                "FROM hz_akce_parametry" +
            "	WHERE (plati_od = @datum OR plati_od IS NULL)" +
            "   AND (plati_do = @datum OR plati_do IS NULL)" +
            "	AND polozka = @polozka AND id_pha = @id_akce", null, ref p);
            // The action value is returned as stored, while the global value below is trimmed.
            if (hod00 != null)
            {
                return hod00;
            }

            // The null-conditional Trim keeps a missing row as null, so the default lookup below
            // still runs.
            string hod = SqlPrikaz.ExecuteScalar<string>("SELECT hodnota " +
                "FROM hz_parametry" +
            "	WHERE (plati_od = @datum OR plati_od IS NULL)" +
            "   AND (plati_do = @datum OR plati_do IS NULL)" +
            "	AND polozka = @polozka", null, ref p)?.Trim();
            if (hod == null)
            {
                foreach (ParamH item in Defaults)
                {
                    // Compares against the trimmed name, so " komp_max_v" finds the komp_max_v
                    // default. A name in neither the database nor Defaults throws.
                    if (item.Polozka == polozka.Trim())
                    {
                        return item.Hodnota;
                    }
                }
                throw new Exception("Parametr " + polozka + " nebyl nalezen v seznamu parametrů hodnocení");
            }

            return hod;
        }

        /// <summary>
        /// With an action id, tries the override key first. For example, ("cile_vaha_v ", 12) looks
        /// up "cile_vaha_v@12" and then "cile_vaha_v". It throws only when both lookups fail.
        /// </summary>
        public string this[string polozka, int? id_akce = null]
        {
            get
            {
                var parRec = id_akce != null
                    ? tableAkce[polozka.Trim() + "@" + id_akce.ToString()]
                    : null;

                if (parRec != null) { return ((ParamH)parRec).Hodnota; }

                parRec = table[polozka.Trim()];

                if (parRec == null) 
                {
                    throw new Exception("Parametr " + polozka + " nebyl nalezen v seznamu parametrů hodnocení"); 
                }
                return ((ParamH)parRec).Hodnota;
            }
            // Changes only the in-memory ParamH, and the value is trimmed. A null value throws at
            // Trim.
            set 
            {
                if (id_akce == null)
                {
                    object parRec = table[polozka.Trim()];

                    if (parRec == null)
                    {
                        throw new Exception("Parametr " + polozka + " nebyl nalezen v seznamu parametrů hodnocení"); 
                    }
                    ((ParamH)parRec).Hodnota = value.Trim();
                    return ;
                }

                object parRecAkce = tableAkce[polozka.Trim() + "@" + id_akce.ToString()];

                // With no override for this action, the global record is overwritten rather than a
                // new override being created. The change is then seen by every lookup on this
                // instance that has no override of its own.
                if (parRecAkce == null)
                {
                    parRecAkce = table[polozka.Trim()];

                    if (parRecAkce == null)
                    {
                        throw new Exception("Parametr " + polozka + " nebyl nalezen v seznamu parametrů hodnocení"); 
                    }
                    ((ParamH)parRecAkce).Hodnota = value.Trim();
                    return;
                }

                ((ParamH)parRecAkce).Hodnota = value.Trim();
                return;                
            }
        }


        /// <summary>
        /// Returns the stored global record itself, so editing it changes this instance. Action
        /// overrides are ignored.
        /// </summary>
        public ParamH GetPar(string polozka)
        {
            object parRec = table[polozka.Trim()];
            if (parRec == null) { throw new Exception("Parametr " + polozka + " nebyl nalezen v seznamu parametrů hodnocení"); }
            return (ParamH)parRec;
        }

        /// <summary>
        /// Copies table into a SortedList so entries come out in name order. Hashtable keys are
        /// unique, so Add cannot meet a duplicate here.
        /// </summary>
        private SortedList List
        {
            get
            {
                SortedList list = new SortedList();
                foreach (string par in table.Keys)
                {
                    list.Add(par, table[par]);
                }
                return list;
            }
        }

        /// <summary>
        /// The order of steps matters: database rows are read first and addDefault then adds only
        /// the names still absent, so stored values beat defaults. The same parameter set p serves
        /// both queries.
        /// </summary>
        private void performSelect(DateTime? date)
        {
            // Uses the date without its time part because the queries compare plati_od and
            // plati_do for equality.
            date = date ?? DateTime.Now.Date;

            string com = @"SELECT polozka, nazev, hodnota, popis FROM hz_parametry
                           WHERE ( plati_od = @datum OR plati_od IS NULL) AND ( plati_do = @datum OR plati_do IS NULL)
                           ORDER BY polozka
                         ";

            ParametryPrikazu p = new ParametryPrikazu();
            p.Add("datum", DbType.DateTime, date);

            using (var r = SqlPrikaz.ExecuteReader(com, ref p))
            {
                while (r.Read())
                {

                    var par = new ParamH();
                    par.Polozka = GetNullOrData.GetString(r, "polozka");
                    par.Hodnota = GetNullOrData.GetString(r, "hodnota");
                    // Outside develop mode, Nazev and Popis stay null.
                    if (Globals.IsDevelopMode)
                    {
                        par.Nazev = GetNullOrData.GetString(r, "nazev");
                        par.Popis = GetNullOrData.GetString(r, "popis");
                    }
                    // When several rows share a name (e.g. one with null dates and one dated
                    // today), the row read last wins. The query orders only by polozka, so the
                    // winner among them is not fixed.
                    if (table.Contains(par.Polozka))
                    {
                        table[par.Polozka] = par;
                    }
                    else
                    {
                        table.Add(par.Polozka, par);
                    }
                }      
            }
            // Must run before the override query so defaults apply only to global names.
            addDefault();

            com = @"SELECT id_pha, polozka, hodnota FROM hz_akce_parametry
                    WHERE ( plati_od = @datum OR plati_od IS NULL) AND ( plati_do = @datum OR plati_do IS NULL)
                    ORDER BY polozka
                  ";
            using (var r = SqlPrikaz.ExecuteReader(com, ref p))
            {
                while (r.Read())
                {

                    var par = new ParamH();
                    par.Polozka = GetNullOrData.GetString(r, "polozka");
                    par.Hodnota = GetNullOrData.GetString(r, "hodnota");
                    par.IdAkce = GetNullOrData.GetInt32(r, "id_pha");
                    // Same replacement rule as for global rows, keyed by name plus action id.
                    if (tableAkce.Contains(par.Polozka + "@" + par.IdAkce.ToString()))
                    {
                        tableAkce[par.Polozka + "@" + par.IdAkce.ToString()] = par;
                    }
                    else
                    {
                        tableAkce.Add(par.Polozka + "@" + par.IdAkce.ToString(), par);
                    }
                }
                    
            }
        }

        /// <summary>
        /// Fills in names that no database row supplied, and marks each filled-in record through
        /// Popis so its origin is visible.
        /// </summary>
        private void addDefault()
        {
            foreach (ParamH def in Defaults)
            {
                if (!table.Contains(def.Polozka))
                {
                    def.Popis = "Defaultní hodnota, parametr nenalezen v databázi";
                    table.Add(def.Polozka, def);
                }
            }
        }
    }

    /// <summary>
    /// Plain record of one parameter: Polozka is the item name, Hodnota the value as a string, and
    /// IdAkce is set only on override rows read in performSelect.
    /// </summary>
    public class ParamH
    {
        public string Polozka;
        public string Nazev;
        public string Hodnota;
        public string Popis;
        public int? IdAkce;

        /// <summary>
        /// Popis and IdAkce are left null.
        /// </summary>
        public ParamH (string polozka, string nazev, string hodnota) 
        {
            this.Nazev = nazev;
            this.Polozka = polozka;
            this.Hodnota = hodnota;
        }

        public ParamH () { }
    }

}
