/*
 * Links a "zadostdnp" workflow request to a record in ednp_zadost. The request's workfl_body row
 * stores the application id in id_vazba, and IdPozToIdZadosti reads it back for the other members.
 * Insert creates the application through EdnpZadost first and then the workflow header and body
 * row; Update and Delete act on the application only. Select returns the application data, or a
 * blank one-row template when id_poz is 0, and InsertOrUpdate picks insert or update from the ids.
 * The Druh and AkceUkonc properties and the text and mail builders all read the linked
 * application.
 */
using AlriDor.CSSZ.Ednp;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Security;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace AlriDor.Pozadavky
{
    [DataObject]
    public class Pozadavekzadostdnp : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Resource keys placed inside [%...%] markers in texts and mail subjects.
        /// </summary>
        private string _kratkyNazev = "Žádost o dávku NP";
        private string _dlouhyNazev = "Žádost o dávku nemocenského pojištění";

        public Pozadavekzadostdnp() { }

        public Pozadavekzadostdnp(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Type of the linked application. It is empty when the request has no linked application
        /// or the query returns nothing.
        /// </summary>
        [WFProperty]
        public string Druh
        {
            get
            {
                string druh = String.Empty;
                int id_zadosti = IdPozToIdZadosti(this.IdPoz);

                if (id_zadosti > 0)
                {
                    ParametryPrikazu pars =
                        new ParametryPrikazu { new VelmeZoInt32("id_zadosti", id_zadosti) };

                    druh = SqlPrikaz.ExecuteScalarString("select druh FROM ednp_zadost WHERE id_zadosti = @id_zadosti", pars, String.Empty);
                }

                return druh;
              
            }
        }

        /// <summary>
        /// True only when the linked application's akce_ukonceni is 'a'. The query filters on that
        /// value, so any other value returns no row and the empty default.
        /// </summary>
        [WFProperty]
        public bool AkceUkonc
        {
            get 
            {
                bool ret = false;
                int id_zadosti = IdPozToIdZadosti(this.IdPoz);

                if (id_zadosti > 0)
                {
                    ParametryPrikazu pars =
                        new ParametryPrikazu { new VelmeZoInt32("id_zadosti", id_zadosti) };

                    ret = "a" == SqlPrikaz.ExecuteScalarString("select akce_ukonceni FROM ednp_zadost_udaje WHERE id_zadosti = @id_zadosti and akce_ukonceni='a'", pars, String.Empty);
                }

                return ret; 
            }
        }

        /// <summary>
        /// For id_poz &gt; 0 returns the linked application, or an empty table when there is no
        /// link. For id_poz 0 returns a one-row template for a new application, and negative ids
        /// give an empty table.
        /// </summary>
        public static DataTableEdnpZadost Select(int id_poz)
        {
            DataTableEdnpZadost table = new DataTableEdnpZadost();

            if (id_poz > 0)
            {
                int id_zadosti = IdPozToIdZadosti(id_poz);
                if (id_zadosti > 0)
                {
                    table = EdnpZadost.Select(id_zadosti);
                }
            }

            // novy zaznam, vytvorime vlastni DataTable s jednim zaznamem
            // prvni hodnota (id_zadosti) je 0, ostatni NULL
            if(id_poz == 0)
            {
                // Every column is first set to DBNull. Then id_zadosti 0 marks the row as new,
                // os_cislo comes from VydavatelProNovyPoz and bez_cr starts false.
                table.Rows.Add(table.NewRow());

                foreach (DataColumn column in table.Columns)
                {
                    table.Rows[0][column.ColumnName] = DBNull.Value;
                }
                
                table.Rows[0]["id_zadosti"] = 0;
                table.Rows[0]["os_cislo"] = VydavatelProNovyPoz();
                table.Rows[0]["bez_cr"] = false;
            }

            return table;
        }

        public static void Insert(out int id_poz, out int id_zadosti, string cislo_rozhodnuti, string druh, DateTime? nepritomen_od, int? id_rod_prisl, string rodne_cislo, DateTime? datum_narozeni, string prijmeni, string jmeno)
        {
            // The application is created first so its id can be stored in the body row below.
            decimal os_cislo = VydavatelProNovyPoz();

            //zaznam v Zadosti
            EdnpZadost.Insert(out id_zadosti, os_cislo, cislo_rozhodnuti, druh, nepritomen_od, id_rod_prisl, rodne_cislo, datum_narozeni, prijmeni, jmeno);
           
            
            //zaznam v Pozadavcich
            DateTime obdobi = nepritomen_od.HasValue ? nepritomen_od.Value.PrvniDen() : Globals.AktObdobi;
            // The deadline is fifteen days from today. obdobi is PrvniDen of the absence start, or
            // Globals.AktObdobi when there is no start.
            DateTime vyridit_do = DateTime.Today.AddDays(15);
            string akce = "";
            int? nextFazeId = null;
            id_poz = Workfl_hl_insert("zadostdnp", "ednp_zadost", ref akce, ref nextFazeId);


            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZoInt32("id_poz", id_poz));
            pars.Add(new VelmeZoString("id_zadosti", id_zadosti));
            pars.Add(new VelmeZoDatum("vyridit_do", vyridit_do));
            pars.Add(new VelmeZoDatum("datum_od", nepritomen_od));
            pars.Add(new VelmeZoDatum("obdobi", obdobi));
            pars.Add(new VelmeZoDatum("datum", DateTime.Today.Date));
            pars.Add(new VelmeZoCastka("zapsal", Globals.OsCisloAktUser));

            // tabulka 'ednp_zadost' with id_vazba = id_zadosti is the link IdPozToIdZadosti reads.
            // {0} is the id that InsertWithSerial fills for workfl_body; verze is 1 and datum is
            // today's date.
            SqlPrikaz.InsertWithSerial(@"insert into workfl_body (id, id_poz, verze, datum_od, tabulka, id_vazba, vyridit_do, obdobi, datum, zapsal) values({0}, @id_poz, 1, @datum_od, 'ednp_zadost', @id_zadosti, @vyridit_do, @obdobi, @datum, @zapsal)",
                "workfl_body", "id", true, pars);

        }

        /// <summary>
        /// Only the application changes; id_poz is not used and the workflow rows stay as they are.
        /// </summary>
        public static void Update(int id_poz, int id_zadosti, string cislo_rozhodnuti, string druh, DateTime? nepritomen_od, int? id_rod_prisl, string rodne_cislo, DateTime? datum_narozeni, string prijmeni, string jmeno)
        {
            EdnpZadost.Update(id_zadosti, cislo_rozhodnuti, druh, nepritomen_od, id_rod_prisl, rodne_cislo, datum_narozeni, prijmeni, jmeno);
        }

        public static void InsertOrUpdate(ref int id_poz, ref int id_zadosti, string cislo_rozhodnuti, string druh, DateTime? nepritomen_od, int? id_rod_prisl, string rodne_cislo, DateTime? datum_narozeni, string prijmeni, string jmeno)
        {
            // Inserts only when both ids are 0, and then fills both in. Any other combination,
            // including id_poz 0 with a known id_zadosti, goes to Update.
            if (id_poz == 0 && id_zadosti == 0)
            {
                Insert(out id_poz, out id_zadosti, cislo_rozhodnuti, druh, nepritomen_od, id_rod_prisl, rodne_cislo, datum_narozeni, prijmeni, jmeno);
            }
            else
            {
                Update(id_poz, id_zadosti, cislo_rozhodnuti, druh, nepritomen_od, id_rod_prisl, rodne_cislo, datum_narozeni, prijmeni, jmeno);
            }
        }

        // Smazání celé žádosti.
        public override void Delete(long poz_id)
        {
            // Removes only the linked application; with no link nothing happens.
            int id_zadosti = IdPozToIdZadosti((int)poz_id);
            if (id_zadosti > 0)
            {
                EdnpZadost.Delete(id_zadosti);
            }
        }

        /// <summary>
        /// Returns id_vazba of the first non-archived body row of the request, or 0 when there is
        /// none.
        /// </summary>
        public static int IdPozToIdZadosti(int id_poz)
        {
            int ret = 0;
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("id_poz", id_poz)
            };

            using (IDataReader reader = SqlPrikaz.ExecuteReader("select distinct b.id_vazba from workfl_body b, workfl_hl h where b.id_poz=h.id_poz and h.id_poz=@id_poz and (b.archiv <> 'a' OR b.archiv IS NULL)", ref pars))
            {
                if (reader.Read())
                {
                    ret = reader.GetInt32(0);
                }
            }

            return ret;
        }

        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            // Base rows come first, then the two properties specific to this request type.
            base.PropertiesUNFillImplicit(table);

            DataRow newRow = table.Rows.Add();
            newRow["polozka"] = "Listy.Posledni";
            newRow["vlastnost"] = "Mode";
            newRow["hodnoty"] = "Edit/ReadOnly";

            DataRow newRow_3 = table.Rows.Add();
            newRow_3["polozka"] = "Listy.Novy";
            newRow_3["vlastnost"] = "Visible";
            newRow_3["hodnoty"] = "true/false";

            return table;
        }

        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// The text is the short-name marker, the application type and the absence start in
        /// ToShortDateStringCZ form. With no application row only the marker is returned, and
        /// markers stay unresolved here.
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            DataTable dt = EdnpZadost.Select(IdPozToIdZadosti(id_poz));
            return dt.Rows.Count > 0 ? "[%" + _kratkyNazev + "%] " + dt.Rows[0]["druh"]?.ToString() + " " + ((DateTime)dt.Rows[0]["nepritomen_od"]).ToShortDateStringCZ() : "[%" + _kratkyNazev + "%]";
        }

        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Without an application row, druh stays empty and the date stays DateTime.MinValue.
            int id_zadosti = IdPozToIdZadosti(poz.Hlavicka.id_poz);
            string druh = "";
            DateTime nepritomen_od = DateTime.MinValue;
            DataTable tabZadost = EdnpZadost.Select(id_zadosti);
            if (tabZadost.Rows.Count > 0)
            {
                druh = (string)tabZadost.Rows[0]["druh"];
                nepritomen_od = (DateTime)tabZadost.Rows[0]["nepritomen_od"];
            }

            TMailBody mailBody = new TMailBody(ReadGlobalResource.ZmenaTextu("[%" + _dlouhyNazev + "%] " + druh), poz.Hlavicka.os_cislo);
            WorkflowMaster workflMaster = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, null);
            workfl_faze fazePosl = new workfl_faze(workflMaster.IdMaster, workflMaster.FazePosl);
            workfl_faze fazeZprac = new workfl_faze(workflMaster.IdMaster, workflMaster.FazeZprac);

            subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: [%" + _kratkyNazev + "%] " + druh);
            mailBody.Pozadavek = ReadGlobalResource.ZmenaTextu("[%" + _dlouhyNazev + "%]") + " " + druh + " " + nepritomen_od.ToShortDateStringCZ() + " (ID požadavku " + poz.Hlavicka.id_poz.ToString() + ", ID žádosti " + id_zadosti.ToString() + ")";

            // A "diskuse" state takes precedence over the mail variant. VyzvaAdresatovi asks for
            // the step named by the processing phase, and any other variant reports the new state
            // text. In both of those the event is the last phase description, "/" and the state
            // text.
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject += ": " + ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                mailBody.Udalost = ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else if (var == VariantaMailu.VyzvaAdresatovi)
            {
                subject += ": " + ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + fazeZprac.Popis;
                mailBody.Udalost = fazePosl.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            else
            {
                subject += ": " + ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                mailBody.Udalost = fazePosl.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }

            string detail = "";
            // The detail is always empty.
            mailBody.Detail = detail;

            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZo("id_proc", poz.ProcesStav.id),
            };
            // Reason of this process step; it is empty when NULL or when there is no row.
            string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=@id_proc", pars, "");
            if (string.IsNullOrEmpty(duvod))
            {
                duvod = "";
            }
            mailBody.Duvod = duvod;

            return mailBody;
        }
    }
}
