/*
 * Records a request to change an employee's personal, address, document, bank and health-insurance
 * data as a versioned workflow entry, and later applies the approved health-insurance change to
 * the pracovnici table. Insert validates the inputs, works out the next version number and writes
 * that version inside one transaction. It stores each new value under a "_new" key and a snapshot
 * of the current values under "_old" keys. ZapisMzdUdaju reads those keys back and updates
 * pracovnici only when the snapshot still matches the database, so an approval does not overwrite
 * a change made in the meantime.
 */
using AlriDor.Data;
using AlriDor.Security;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Data;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// zmena osobnich udaju
    /// </summary>
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {
        #region insert
        /// <summary>
        /// Creates a request when id_poz is not positive, or adds a new version to an existing one;
        /// id_poz is passed by ref so the caller gets the id of a newly created request.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(ref int id_poz, decimal adresat, decimal os_cislo, string prijmeni, string jmeno, string titul, string titul_za, string rodne_jmeno, string misto_narozeni, 
            string rodin_stav, string narodnost, string st_prisl, string cislo_op, DateTime? cislo_op_platnost, string cislo_pasu, DateTime? cislo_pasu_platnost, string pas_vydal,
            string tr_ulice, string tr_cislo, string misto_trv, string psc_trv, string posta_trv, string stat_adr,
            string pr_ulice, string pr_cislo, string misto_prech, string psc_prech, string posta_prech, string prech_stat_adr, string s_zdrav_poj, DateTime? zdrav_poj_od, DateTime? vyridit_do, string duvod,
            string cislo_platby, string cislo_banky, string swift, string iban, bool pr_ulice_prazdny, bool pr_misto_prazdny, bool pr_posta_prazdny, bool prech_stat_adr_prazdny)
        {
            // The health insurer arrives as text: empty or null leaves it null, and any other
            // value goes through Convert.ToInt32, which throws on non-numeric text before anything
            // is written.
            int? zdrav_poj = null;
            if (!string.IsNullOrEmpty(s_zdrav_poj))
                zdrav_poj=System.Convert.ToInt32(s_zdrav_poj);
            // Each text field is passed through InputChecker.Text with a per-field length and its
            // field name; psc_trv and psc_prech get 5, cislo_banky 4, swift 8 and iban 28.
            prijmeni = InputChecker.Text(prijmeni, 40, "prijmeni");
            jmeno = InputChecker.Text(jmeno, 40, "jmeno");
            titul = InputChecker.Text(titul, 25, "titul");
            titul_za = InputChecker.Text(titul_za, 55, "titul_za");
            rodne_jmeno = InputChecker.Text(rodne_jmeno, 40, "rodne_jmeno");
            misto_narozeni = InputChecker.Text(misto_narozeni, 48, "misto_narozeni");
            rodin_stav = InputChecker.Text(rodin_stav, 1, "rodin_stav");
            narodnost = InputChecker.Text(narodnost, 2, "narodnost");
            st_prisl = InputChecker.Text(st_prisl, 3, "st_prisl");

            cislo_op = InputChecker.Text(cislo_op, 12, "cislo_op");
            cislo_pasu = InputChecker.Text(cislo_pasu, 12, "cislo_pasu");
            pas_vydal = InputChecker.Text(pas_vydal, 40, "pas_vydal");

            tr_ulice = InputChecker.Text(tr_ulice, 30, "tr_ulice");
            tr_cislo = InputChecker.Text(tr_cislo, 14, "tr_cislo");
            misto_trv = InputChecker.Text(misto_trv, 48, "misto_trv");
            psc_trv = InputChecker.Text(psc_trv, 5, "psc_trv");
            posta_trv = InputChecker.Text(posta_trv, 48, "posta_trv");

            pr_ulice = InputChecker.Text(pr_ulice, 30, "pr_ulice");
            pr_cislo = InputChecker.Text(pr_cislo, 14, "pr_cislo");
            misto_prech = InputChecker.Text(misto_prech, 48, "misto_prech");
            psc_prech = InputChecker.Text(psc_prech, 5, "psc_prech");
            posta_prech = InputChecker.Text(posta_prech, 48, "posta_prech");

            // duvod is the one text field checked without a length argument.
            duvod = InputChecker.Text(duvod, "duvod");

            cislo_platby = InputChecker.Text(cislo_platby, 20, "cislo_platby");
            cislo_banky = InputChecker.Text(cislo_banky, 4, "cislo_banky");
            swift = InputChecker.Text(swift, 8, "swift");
            iban = InputChecker.Text(iban, 28, "iban");

            // A missing or DateTime.MinValue deadline becomes today's date, so the vyridit_do
            // parameter below is never null.
            if (!vyridit_do.HasValue || vyridit_do == DateTime.MinValue)
                vyridit_do = DateTime.Today.Date;

            // The version is derived from the highest existing verze. For example, if an existing
            // request's max(verze) is 2, the new version is 3; for id_poz of 0 or less no query
            // runs and the version is 1.
            ParametryPrikazu p = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            int verze = 0;
            if (id_poz > 0)
                verze = SqlPrikaz.ExecuteScalar<int>("select max(verze) from workfl_body where id_poz=@id_poz", 0, ref p);
            verze++;
            // Archiving the previous rows happens here, before the transaction below is opened.
            if (verze > 1)
            {
                //existuje-li pozadavek, udelam aktualni verzi jako archivni
                SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz", true, p);
            }
            else
            {
                //pri prvni verzi se jedna o zapsani noveho pozadavku => je treba kontorlovat existenci stavu na prvni fazi
                WorkflowMaster wm = new WorkflowMaster(0, PozadavekTyp.zmosudaju.ToString(), null);
                // A new request needs at least one state in the first phase of the zmosudaju
                // workflow; otherwise the method throws before any row is written.
                if (wm.StavyAkt.Stavy.Count == 0)
                    throw new System.Exception("U požadavku typu '" + PozadavekTyp.zmosudaju.ToString() + "' nejsou definovány stavy pro 1. fázi");
            }
            // Every write from here until Commit belongs to one transaction, and any exception
            // rolls all of them back.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    string stav1 = "";
                    int? post1 = null;
                    if (verze == 1)
                    {
                        // Only for the first version: creates the request header, replaces id_poz
                        // with the new id, and fills stav1 and post1 by ref; stav1 is used later
                        // for the first workflow step.
                        id_poz = Workfl_hl_insert("zmosudaju", "workfl_body", ref stav1, ref post1);
                    }
                    //zapisu novou verzi problemu
                    DateTime datum = Globals.AktObdobi;
                    // obdobi takes the deadline when it has a value and otherwise falls back to
                    // Globals.AktObdobi.
                    if (vyridit_do.HasValue)
                        datum = vyridit_do.Value;

                    // The {0} slot is left for InsertWithSerial, which is given the table
                    // workfl_body and its serial column id.
                    string prikaz = @"insert into workfl_body (id, id_poz, verze,  duvod, vyridit_do,  obdobi, datum, zapsal) values({0},@id_poz,@verze,@duvod, @vyridit_do, @obdobi, @dnes, @os_cislo)";
                    ParametryPrikazu parPrikaz = new ParametryPrikazu{ new VelmeZo("id_poz", DbType.Int32,id_poz), new VelmeZo("verze", DbType.Int32,verze),
                        new VelmeZo("duvod", DbType.String,duvod), new VelmeZo("vyridit_do", DbType.Date,vyridit_do),
                        new VelmeZo("obdobi",DbType.Date,datum),
                        new VelmeZo("dnes",DbType.Date, DateTime.Today.Date),
                        new VelmeZo("os_cislo",DbType.Decimal,Globals.OsCisloAktUser)};
                    SqlPrikaz.InsertWithSerial(prikaz, "workfl_body", "id", true, parPrikaz);

                    // Each requested value is stored per request under a "_new" key; ZapisMzdUdaju
                    // later reads zdrav_poj and zdrav_poj_od by these exact names.
                    workfl_hodnoty.Save(id_poz, "prijmeni_new", prijmeni, true);
                    workfl_hodnoty.Save(id_poz, "jmeno_new", jmeno, true);
                    workfl_hodnoty.Save(id_poz, "titul_new", titul, true);
                    workfl_hodnoty.Save(id_poz, "titul_za_new", titul_za, true);
                    workfl_hodnoty.Save(id_poz, "rodne_jmeno_new", rodne_jmeno, true);
                    workfl_hodnoty.Save(id_poz, "misto_narozeni_new", misto_narozeni, true);
                    workfl_hodnoty.Save(id_poz, "rodin_stav_new", rodin_stav, true);
                    workfl_hodnoty.Save(id_poz, "narodnost_new", narodnost , true);
                    workfl_hodnoty.Save(id_poz, "st_prisl_new", st_prisl , true);

                    workfl_hodnoty.Save(id_poz, "cislo_op_new", cislo_op, true);
                    workfl_hodnoty.Save(id_poz, "cislo_op_platnost_new", cislo_op_platnost, true);
                    workfl_hodnoty.Save(id_poz, "cislo_pasu_new", cislo_pasu, true);
                    workfl_hodnoty.Save(id_poz, "cislo_pasu_platnost_new", cislo_pasu_platnost, true);
                    workfl_hodnoty.Save(id_poz, "pas_vydal_new", pas_vydal, true);

                    workfl_hodnoty.Save(id_poz, "tr_ulice_new", tr_ulice, true);
                    workfl_hodnoty.Save(id_poz, "tr_cislo_new", tr_cislo, true);
                    workfl_hodnoty.Save(id_poz, "misto_trv_new", misto_trv, true);
                    workfl_hodnoty.Save(id_poz, "psc_trv_new", psc_trv, true);
                    workfl_hodnoty.Save(id_poz, "posta_trv_new", posta_trv, true);

                    workfl_hodnoty.Save(id_poz, "stat_adr_new", stat_adr, true);

                    workfl_hodnoty.Save(id_poz, "pr_ulice_new", pr_ulice, true);
                    workfl_hodnoty.Save(id_poz, "pr_cislo_new", pr_cislo, true);
                    workfl_hodnoty.Save(id_poz, "misto_prech_new", misto_prech, true);
                    workfl_hodnoty.Save(id_poz, "psc_prech_new", psc_prech, true);
                    workfl_hodnoty.Save(id_poz, "posta_prech_new", posta_prech, true);
                    workfl_hodnoty.Save(id_poz, "prech_stat_adr_new", prech_stat_adr, true);
                    // The insurer is cast to decimal? here, so a null insurer is passed on as
                    // null.
                    workfl_hodnoty.Save(id_poz, "zdrav_poj", (decimal?)zdrav_poj, true);
                    workfl_hodnoty.Save(id_poz, "zdrav_poj_od", zdrav_poj_od, true);

                    // The four "clear this field" checkboxes are stored as "a" for true and "n"
                    // for false.
                    workfl_hodnoty.Save(id_poz, "pr_ulice_prazdny", pr_ulice_prazdny ? "a" : "n", true);
                    workfl_hodnoty.Save(id_poz, "pr_misto_prazdny", pr_misto_prazdny ? "a" : "n", true);
                    workfl_hodnoty.Save(id_poz, "pr_posta_prazdny", pr_posta_prazdny ? "a" : "n", true);
                    workfl_hodnoty.Save(id_poz, "prech_stat_adr_prazdny", prech_stat_adr_prazdny ? "a" : "n", true);


                    // AktualnePlatne fills the table with the employee's current values. Each
                    // non-null value is saved with an "_old" suffix unless its key already ends
                    // with "_old"; for example, "prijmeni" becomes "prijmeni_old" while
                    // "min_zdrav_poj_old" keeps its name.
                    Hashtable ht = new Hashtable();
                    AktualnePlatne(os_cislo, ref ht);
                    foreach (DictionaryEntry d in ht)
                    {
                        if (d.Value != null)
                            workfl_hodnoty.Save(id_poz, d.Key.ToString() + (d.Key.ToString().EndsWith("_old") ? "" : "_old"), d.Value.ToString(), true);
                    }

                    // Only a newly created request is moved into its first workflow state stav1
                    // and addressed to adresat; later versions leave the workflow position
                    // unchanged.
                    if (verze == 1)
                    {
                        WorkflowProces.KrokProcesu(id_poz, stav1, adresat, (string)null, "");
                    }
                    SqlPrikaz.Commit();

                }
                catch
                {
                    // The exception is rethrown after the rollback, so the caller still sees the
                    // failure.
                    SqlPrikaz.Rollback();
                    throw;
                }
            };
        }
        #endregion
        #region zapis
        /// <summary>
        /// Applies an approved request in a fixed order: personal data, payroll data, relatives,
        /// languages, education, employment history, contacts and pension, all from the same
        /// request.
        /// </summary>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            ZapisOsUdaju(poz);
            ZapisMzdUdaju(poz);
            ZapisRodprisl(poz);
            ZapisJazyky(poz);
            ZapisVzdelani(poz);
            ZapisPrubehZam(poz);
            ZapisKontakty(poz);
            ZapisDuchod(poz);
        }
        /// <summary>dorazime zmenu udaju v mzdach</summary>
        public static void ZapisMzdUdaju(Str_pozadavek poz)
        {
            // The new and old values come from the same id_poz. A missing date is expected to come
            // back as DateTime.MinValue, which the check below treats as "no change".
            string zdrav_poj = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "zdrav_poj");
            DateTime zdrav_poj_od = workfl_hodnoty.GetDateTime(poz.Hlavicka.id_poz, "zdrav_poj_od");
            string zdrav_poj_old = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "zdrav_poj_old");
            DateTime zdrav_poj_od_old = workfl_hodnoty.GetDateTime(poz.Hlavicka.id_poz, "zdrav_poj_od_old");
            string min_zdrav_poj_old = workfl_hodnoty.GetString(poz.Hlavicka.id_poz, "min_zdrav_poj_old");
            // Nothing happens unless both a new insurer and a start date were requested and the
            // insurer parses as an Int32.
            if (!string.IsNullOrEmpty(zdrav_poj) && zdrav_poj_od!=DateTime.MinValue)
            {
                int pom;
                if (Int32.TryParse(zdrav_poj, out pom))
                {
                    int db_min_zdrav_poj=0;
                    int db_zdrav_poj = 0;
                    DateTime db_zdrav_poj_od= new DateTime();
                    ParametryPrikazu parCteni = new ParametryPrikazu { new VelmeZo("os_cislo", DbType.Decimal, poz.Hlavicka.os_cislo) };
                    // When the employee has no row, or a column is null, the values stay at 0 and
                    // new DateTime(), which is DateTime.MinValue.
                    using (IDataReader dr = SqlPrikaz.ExecuteReader("select min_zdrav_poj, zdrav_poj, zdrav_poj_od from pracovnici where os_cislo=@os_cislo", parCteni))
                    {
                        if (dr.Read())
                        {
                            db_min_zdrav_poj = GetNullOrData.GetInt32(dr, 0, 0);
                            db_zdrav_poj = GetNullOrData.GetInt32(dr, 1, 0);
                            db_zdrav_poj_od = GetNullOrData.GetDateTime(dr, 2, new DateTime());
                        }
                        if (!dr.IsClosed)
                            dr.Close();
                    }
                    // Empty snapshot values become "0", so they match a database null, which
                    // GetInt32 turned into 0 and which prints as "0".
                    if (string.IsNullOrEmpty(zdrav_poj_old))
                        zdrav_poj_old = "0";
                    if (string.IsNullOrEmpty(min_zdrav_poj_old))
                        min_zdrav_poj_old = "0";
                    // All three values must match as strings or dates. For example, a snapshot of
                    // "111" matches db_zdrav_poj 111, but if the database now holds 205 the update
                    // is skipped without an error.
                    if (zdrav_poj_od_old == db_zdrav_poj_od && zdrav_poj_old == db_zdrav_poj.ToString() && min_zdrav_poj_old == db_min_zdrav_poj.ToString())
                    { //udaje v podobe 'old' odpovidaji aktualnim => zmena byla v obdobi po zapsani pozadavku na zmenu udaju tykajicich se zdrav. pojisteni
                        // Before the new insurer and date are written, the SET clause moves the
                        // previous zdrav_poj value into min_zdrav_poj.
                        string prikaz = "update pracovnici set min_zdrav_poj=zdrav_poj, zdrav_poj=@zdrav_poj, zdrav_poj_od=@zdrav_poj_od where os_cislo=@os_cislo";
                        ParametryPrikazu par = new ParametryPrikazu();
                        par.Add(new VelmeZo("zdrav_poj", System.Data.DbType.Int32, System.Convert.ToInt32(zdrav_poj)));
                        par.Add(new VelmeZo("zdrav_poj_od", System.Data.DbType.Date, zdrav_poj_od));
                        par.Add(new VelmeZo("os_cislo", System.Data.DbType.Decimal, poz.Hlavicka.os_cislo));
                        SqlPrikaz.ExecuteNonQuery(prikaz, true, par);
                    }
                }
            }
        }




        #endregion
    }
}
