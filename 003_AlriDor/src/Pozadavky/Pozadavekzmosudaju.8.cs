/*
 * Saves the personal-data sections of a change request identified by id_poz. The page-level Save
 * first deletes the request's workfl_zazn rows for a fixed set of keys. It then writes the list
 * sections that earlier steps left in session under each key: family members, employment history,
 * languages, education and contacts. Each section's "_p" variant is written only when its base
 * section counts as saved. Pension, disability, work-abroad and court/deduction answers are read
 * straight from page controls, and SqlPrikaz.Commit runs after every write.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using Telerik.Web.UI;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {

        /// <summary>
        /// Writes one list section held in session under klic and reports whether it counts as
        /// saved; the page-level Save uses the result to decide whether to write the matching "_p"
        /// key. The branch is chosen by prefix, so "rod_prisl_p" takes the same path as "rod_prisl"
        /// but reads and stores under its own key. A key matching no prefix writes nothing and
        /// returns false.
        /// </summary>
        public static bool Save(string klic, int id_poz, bool jeNovy)
        {
            var saved = false;
            // For an existing request (jeNovy false), every "_p" key returns false before session
            // is touched, so its session entry stays in place.
            if (!jeNovy && klic.Right(2) == "_p")
            {
                return false;
            }
            if (klic.Left(9) == "rod_prisl")
            {

                List<StrRodPrisl>
                    stahnutyRodPrisl = SessionInfo.GetVariable(klic) as List<StrRodPrisl>;
                // A missing entry, or one of another type, gives null through 'as': nothing is
                // inserted and saved stays false, though the entry is still removed below. An
                // empty list still counts as saved.
                if (stahnutyRodPrisl != null)
                {
                    foreach (var u in stahnutyRodPrisl)
                    {
                        StrRodPrisl strRodPrisl = u;
                        // id_rod_prisl must hold a value, because .Value throws on null. smazano
                        // is passed through, so items marked deleted also reach the insert.
                        InsertRodPrisl(id_poz, klic, strRodPrisl.id_rod_prisl.Value, strRodPrisl.vztah, strRodPrisl.jmeno,
                            strRodPrisl.prijmeni, strRodPrisl.rodne_cislo, strRodPrisl.datum_narozeni, strRodPrisl.ulice_trv,
                            strRodPrisl.misto_trv, strRodPrisl.psc_trv, strRodPrisl.rodne_jmeno, strRodPrisl.spol_vyziv,
                            strRodPrisl.spol_vyziv_od, strRodPrisl.spol_vyziv_do, strRodPrisl.smazano);
                    }

                    saved = true;
                }

                // Removal happens whether or not the list was found, so a second Save with the
                // same key finds nothing and returns false.
                SessionInfo.RemoveVariable(klic);
            }
            else if (klic.Left(8) == "vzdelani")
            {
                List<StrVzdelani>
                    stahnutyVzdelani = SessionInfo.GetVariable(klic) as List<StrVzdelani>;
                if (stahnutyVzdelani != null)
                {
                    foreach (var v in stahnutyVzdelani)
                    {
                        StrVzdelani strVzdelani = v;
                        // The argument order differs from the struct: id_vzdelani goes ninth,
                        // after zamereni, and kod_oboru_trex follows it.
                        InsertVzdelani(id_poz, klic, strVzdelani.stupen, strVzdelani.obor, strVzdelani.ved_kval, strVzdelani.druh_zkousky,
                            strVzdelani.rok_ukonc, strVzdelani.titul, strVzdelani.skola, strVzdelani.zamereni, strVzdelani.id_vzdelani.Value,
                            strVzdelani.kod_oboru_trex, strVzdelani.smazano);
                    }

                    saved = true;
                }

                SessionInfo.RemoveVariable(klic);
            }
            else if (klic.Left(6) == "jazyky")
            {
                List<StrJazyky>
                    stahnutyJazyky = SessionInfo.GetVariable(klic) as List<StrJazyky>;
                if (stahnutyJazyky != null)
                {
                    foreach (var t in stahnutyJazyky)
                    {
                        StrJazyky strJazyky = t;
                        // id_jaz_znal must hold a value, because .Value throws on null.
                        InsertJazyky(id_poz, klic, strJazyky.jazyk, strJazyky.stupen, strJazyky.druh_zkousky, strJazyky.id_jaz_znal.Value);
                    }

                    saved = true;
                }

                SessionInfo.RemoveVariable(klic);
            }
            else if (klic.Left(8) == "kontakty")
            {
                List<StrKontakt> stahnutyKon = SessionInfo.GetVariable(klic) as List<StrKontakt>;

                if (stahnutyKon != null)
                {
                    foreach (var t in stahnutyKon)
                    {
                        // Only the phone category and number of each contact are passed to the
                        // insert.
                        InsertKontakty(id_poz, klic, t.tel_kam, t.tel_cislo);
                    }

                    saved = true;
                }

                SessionInfo.RemoveVariable(klic);
            }
            else if (klic.Left(6) == "prubeh")
            {
                List<StrPrubehZam> probehpredhz = SessionInfo.GetVariable(klic) as List<StrPrubehZam>;

                if (probehpredhz != null)
                {
                    foreach (var p in probehpredhz)
                    {
                        InsertPrubehZam(id_poz, klic, p.naz_org, p.pozice, p.datum_nastupu, p.datum_ukonc, p.duvod, p.id,
                            p.obor, p.pocet_podriz, p.popis, p.smazano);
                        // Unlike the other branches, saved is set inside the loop, so an empty
                        // list returns false here. For example, an empty employment history means
                        // "prubeh_p" is not written.
                        saved = true;
                    }
                }

                SessionInfo.RemoveVariable(klic);
            }

            return saved;
        }
        #nullable disable

        /// <summary>
        /// Order matters: the delete clears the rows for the listed keys before the inserts below
        /// run, and Commit is called only after all sections are written.
        /// </summary>
        public static void Save(int id_poz, System.Web.UI.Page page, bool jeNovy)
        {
            // The "_p" keys are not in this list, so the delete does not cover their rows.
            string[] seznam = {"rod_prisl", "prubeh", "jazyky", "vzdelani", "duchod", "zps", "kontakty"};
            ParametryPrikazu parametry = new ParametryPrikazu
                {new VelmeZo("id_poz", DbType.Int32, id_poz), new VelmeZoString("klic", seznam)};
            // seznam is passed as the @klic parameter of the IN clause, together with the request
            // id.
            SqlPrikaz.ExecuteNonQuery("delete from workfl_zazn where id_poz=@id_poz and klic in(@klic)", ref parametry,
                true);

            // Each "_p" key is saved only when its base key returned true. For an existing
            // request, Save returns false for "_p" keys in any case.
            if (Save("rod_prisl", id_poz, jeNovy))
            {
                Save("rod_prisl_p", id_poz, jeNovy);
            }

            if (Save("prubeh", id_poz, jeNovy))
            {
                Save("prubeh_p", id_poz, jeNovy);
            }

            if (Save("jazyky", id_poz, jeNovy))
            {
                Save("jazyky_p", id_poz, jeNovy);
            }

            if (Save("vzdelani", id_poz, jeNovy))
            {
                Save("vzdelani_p", id_poz, jeNovy);
            }

            if (Save("kontakty", id_poz, jeNovy))
            {
                Save("kontakty_p", id_poz, jeNovy);
            }

            // These two calls use the overload that takes the page, so their values come from
            // controls rather than from session lists.
            Save("duchod", id_poz, page);
            Save("zps", id_poz, page);

            SaveZahrPrace(id_poz, page);

            SaveSoudTrest(id_poz, page);
            SqlPrikaz.Commit();
        }

        /// <summary>
        /// Stores the deductions and court and criminal proceedings answers as workfl_hodnoty
        /// values. Each checkbox is saved as "a" when checked and "n" otherwise, and the texts and
        /// the date are saved as entered. The page must contain every named control, because each
        /// lookup is cast and used without a null check.
        /// </summary>
        public static void SaveSoudTrest(int id_pozadavku, System.Web.UI.Page page)
        {
            CheckBox check_srazky = (CheckBox) WebControlHelperProxy.FindControl(page, "check_srazky");
            string texthodnoty = "n";
            if (check_srazky.Checked)
            {
                texthodnoty = "a";
            }

            workfl_hodnoty.Save(id_pozadavku, "srazky", texthodnoty, true);

            CheckBox check_soudni = (CheckBox) WebControlHelperProxy.FindControl(page, "check_soudni");
            texthodnoty = "n";
            if (check_soudni.Checked)
            {
                texthodnoty = "a";
            }

            workfl_hodnoty.Save(id_pozadavku, "soudni_rizeni", texthodnoty, true);

            CheckBox check_trestni = (CheckBox) WebControlHelperProxy.FindControl(page, "check_trestni");
            texthodnoty = "n";
            if (check_trestni.Checked)
            {
                texthodnoty = "a";
            }

            workfl_hodnoty.Save(id_pozadavku, "trestni_rizeni", texthodnoty, true);

            RadTextBox text_soud_duvod = (RadTextBox) WebControlHelperProxy.FindControl(page, "text_soud_duvod");
            workfl_hodnoty.Save(id_pozadavku, "soud_duvod", text_soud_duvod.Text, true);
            // text_soud_duvod is reused for several unrelated text boxes; each lookup replaces it
            // before its value is saved.
            text_soud_duvod = (RadTextBox) WebControlHelperProxy.FindControl(page, "text_srazka_kym");
            workfl_hodnoty.Save(id_pozadavku, "srazka_kym", text_soud_duvod.Text, true);
            text_soud_duvod = (RadTextBox) WebControlHelperProxy.FindControl(page, "text_cislo_jednaci");
            workfl_hodnoty.Save(id_pozadavku, "srazka_c_jednaci", text_soud_duvod.Text, true);

            RadDatePicker text_soud1 = (RadDatePicker) WebControlHelperProxy.FindControl(page, "text_srazka_ze_dne");
            // SelectedDate is nullable, so an empty picker passes null.
            workfl_hodnoty.Save(id_pozadavku, "srazka_ze_dne", text_soud1.SelectedDate, true);
            text_soud_duvod = (RadTextBox) WebControlHelperProxy.FindControl(page, "text_srazka_vyse");
            workfl_hodnoty.Save(id_pozadavku, "srazka_vyse", text_soud_duvod.Text, true);

            text_soud_duvod = (RadTextBox) WebControlHelperProxy.FindControl(page, "TextBox_rodina");
            // The text of TextBox_rodina is stored under the key rodina_v_bankach.
            workfl_hodnoty.Save(id_pozadavku, "rodina_v_bankach", text_soud_duvod.Text, true);
        }

        /// <summary>
        /// Stores the two work-abroad checkboxes as "a" or "n": check_cin_zahr under
        /// prace_v_zahranici and check_uc_poj under prace_v_zahranici_p.
        /// </summary>
        public static void SaveZahrPrace(int id_pozadavku, System.Web.UI.Page page)
        {
            CheckBox cin_zahr = (CheckBox) WebControlHelperProxy.FindControl(page, "check_cin_zahr");
            string texthodnoty = "n";
            if (cin_zahr.Checked)
            {
                texthodnoty = "a";
            }

            workfl_hodnoty.Save(id_pozadavku, "prace_v_zahranici", texthodnoty, true);

            CheckBox uc_poj = (CheckBox) WebControlHelperProxy.FindControl(page, "check_uc_poj");
            texthodnoty = "n";
            if (uc_poj.Checked)
            {
                texthodnoty = "a";
            }

            workfl_hodnoty.Save(id_pozadavku, "prace_v_zahranici_p", texthodnoty, true);
        }


        /// <summary>
        /// Writes the pension ("duchod") or disability ("zps") section from page controls; any
        /// other key does nothing. Detail fields are read only when the section's checkbox is
        /// ticked. Otherwise the insert receives empty strings and null values.
        /// </summary>
        public static void Save(string klic, int id_poz, System.Web.UI.Page page)
        {
            if (klic == "duchod")
            {
                CheckBox check_srazky = (CheckBox) WebControlHelperProxy.FindControl(page, "check_duchod");
                bool timSrazky = check_srazky.Checked;

                string duc = "";
                string plat = "";
                decimal? kc = null;
                DateTime? dat1 = null;
                if (timSrazky)
                {
                    DropDownList druh = (DropDownList) WebControlHelperProxy.FindControl(page, "drop_druh_duchodu");
                    duc = druh.SelectedValue;
                    DropDownList plati = (DropDownList) WebControlHelperProxy.FindControl(page, "drop_platci_duchodu");
                    plat = plati.SelectedValue;
                    RadTextBox text_soud_vyse = (RadTextBox) WebControlHelperProxy.FindControl(page, "text_duchod_kc");
                    decimal pomKc;
                    // Text that does not parse as a decimal in the current culture, including an
                    // empty box, leaves kc null instead of throwing.
                    if (decimal.TryParse(text_soud_vyse.Text, out pomKc))
                    {
                        kc = pomKc;
                    }

                    RadDatePicker text_soud = (RadDatePicker) WebControlHelperProxy.FindControl(page, "duchod_od");

                    dat1 = text_soud.SelectedDate;
                }

                InsertDuchod(id_poz, "duchod", timSrazky, duc, plat, kc, dat1);

                // The session key is cleared here as well, although the values were read from the
                // page.
                SessionInfo.RemoveVariable("duchod");
            }
            else if (klic == "zps")
            {
                CheckBox check_srazky = (CheckBox) WebControlHelperProxy.FindControl(page, "check_zps");
                bool timSrazky = check_srazky.Checked;

                DateTime? dat1 = null;
                DateTime? dat2 = null;
                string vym = "";
                if (timSrazky)
                {
                    RadDatePicker text_soud = (RadDatePicker) WebControlHelperProxy.FindControl(page, "zps_od");

                    dat1 = text_soud.SelectedDate;

                    RadDatePicker zps_do = (RadDatePicker) WebControlHelperProxy.FindControl(page, "zps_do");

                    dat2 = zps_do.SelectedDate;
                    RadTextBox zsp_vym = (RadTextBox) WebControlHelperProxy.FindControl(page, "text_zps_vymer");
                    vym = zsp_vym.Text;
                }

                // The checkbox state goes into the insert as well, so an unticked box stores false
                // with both dates null and an empty decree text.
                InsertZps(id_poz, "zps", timSrazky, dat1, dat2, vym);
                SessionInfo.RemoveVariable("zps");
            }
        }

        /// <summary>
        /// One family member as held in a session list under a "rod_prisl" key. Save passes every
        /// field to InsertRodPrisl, including smazano, and needs id_rod_prisl to be set.
        /// </summary>
        public struct StrRodPrisl
        {
            public int? id_rod_prisl;
            public string vztah;
            public string jmeno;
            public string prijmeni;
            public string rodne_jmeno;
            public string rodne_cislo;
            public string ulice_trv;
            public string misto_trv;
            public string psc_trv;
            public DateTime? datum_narozeni;
            public bool? spol_vyziv;
            public DateTime? spol_vyziv_od;
            public DateTime? spol_vyziv_do;
            public bool smazano { get; set; }
        }

        /// <summary>
        /// Mirrors the pension values that Save("duchod") reads from the page: whether a pension
        /// applies, its kind and payer from the drop-downs, the amount and the start date.
        /// </summary>
        public struct StrDuchod
        {
            public bool duchod;
            public string druh_duchodu;
            public string platce_duchodu;
            public decimal? duchod_kc;
            public DateTime? duchod_od;
        }

        /// <summary>
        /// One language entry in a "jazyky" list; Save needs id_jaz_znal to be set.
        /// </summary>
        public struct StrJazyky
        {
            public string jazyk;
            public string stupen;
            public string druh_zkousky;
            public int? id_jaz_znal;
        }

        /// <summary>
        /// One past-employment entry in a "prubeh" list. id is not nullable and is passed as it is,
        /// while obor and pocet_podriz may be null.
        /// </summary>
        public struct StrPrubehZam
        {
            public int id;
            public string naz_org;
            public string pozice;
            public DateTime? datum_nastupu;
            public DateTime? datum_ukonc;
            public string duvod;
            public int? obor;
            public int? pocet_podriz;
            public string popis;
            public bool smazano;
        }

        /// <summary>
        /// One education entry in a "vzdelani" list. ved_kval is a plain bool, and id_vzdelani must
        /// be set when the entry is saved.
        /// </summary>
        public struct StrVzdelani
        {
            public int? id_vzdelani;
            public string stupen;
            public string obor;
            public bool ved_kval;
            public string druh_zkousky;
            public int? rok_ukonc;
            public string titul;
            public string skola;
            public string zamereni;
            public string kod_oboru_trex;
            public bool smazano;
        }

        public struct StrZahrPoj
        {
            public string stat;
            public string instituce;
            public string cislo_poj;
            public DateTime? datum_od;
            public DateTime? datum_do;
        }


        /// <summary>
        /// Mirrors the disability values that Save("zps") reads from the page: the flag, the from
        /// and to dates and the decree text.
        /// </summary>
        public struct StrZps
        {
            public bool zps;
            public DateTime? zps_od;
            public DateTime? zps_do;
            public string zps_vymer;

            public string zmen_prac_sch;
        }
    }
}
