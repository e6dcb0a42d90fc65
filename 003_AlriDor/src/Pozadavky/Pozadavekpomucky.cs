/*
 * Handles workflow requests for issuing or returning work aids, and the base for the numbered
 * extra variants. Insert runs in one transaction: it creates the request header, then a
 * workfl_body row, and stores the affected employee's number as the "koho_osc" value in
 * workfl_hodnoty before starting the workflow. Update rewrites that body and value. Retrieve,
 * BuildPozadavekText, the notification mail and the current-employee query all read the affected
 * employee back from "koho_osc". GetIndex selects the variant's label, and the reflection factory
 * builds a variant from its type name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using AlriDor.Data;
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Obecne;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// "Pomůcky" a "Extra pomůcky" - pomocná třída na pozadavky týkajících se pomůcek
    /// </summary>
    public class Pozadavekpomucky : PozadavekZpracovaniAbstract
    {

        /// <summary>
        /// Prefix of the session variable names used by these requests. BeforeCreateNewPozadavek
        /// removes every session variable that starts with it, so a new request starts without
        /// values left over from an earlier one.
        /// </summary>
        public const string PrefixSession = "ZadostOpomucky_";

        public Pozadavekpomucky() : base() { }

        public Pozadavekpomucky(int id_poz) : base(id_poz) { }

        /// <summary>
        /// Right ids for viewing and editing the plain variant. Each numbered subclass overrides
        /// both.
        /// </summary>
        public override int? IdPravaProhlizeni => 550;
        public override int? IdPravaEditace => 551;

        /// <summary>
        /// Keeps the base rows and appends one row saying that the "FormularVydeje" item has a
        /// Visible property taking true/false.
        /// </summary>
        protected override DataTable PropertiesUNFillImplicit(DataTable table)
        {
            base.PropertiesUNFillImplicit(table);
            DataRow r = table.Rows.Add();
            r["polozka"] = "FormularVydeje";
            r["vlastnost"] = "Visible";
            r["hodnoty"] = "true/false";
            return table;
        }

        /// <summary>
        /// Maps the operation code to a localized label: "n" gives Nástup and "v" gives Výstup. Any
        /// other code, including null, gives Ostatní.
        /// </summary>
        private static string text_operace(string typ)
        {
            string retval;
            if (typ == "n")
                retval = Obecne.ReadGlobalResource.ZmenaTextu("[%Nástup%]");
            else if (typ == "v")
                retval = Obecne.ReadGlobalResource.ZmenaTextu("[%Výstup%]");
            else
                retval = Obecne.ReadGlobalResource.ZmenaTextu("[%Ostatní%]");
            return retval;
        }

        /// <summary>
        /// Model maily o změně stavu pozadavku - na mail se posílá "ZADOST O (VRACENI) POMUCEK"
        /// </summary>
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz,
            VariantaMailu var)
        {

            // The subject always starts with the portal and request title. In state "diskuse" it
            // adds a discussion marker. Otherwise VyzvaAdresatovi adds a call to act plus the
            // processing phase's description, and other variants add the new state's text. Udalost
            // joins the last phase's description and the state text with "/".
            TMailBody msg = new TMailBody(Obecne.ReadGlobalResource.ZmenaTextu("[%Žádost o výdej/vrácení pracovní pomůcky%]"),
                                            poz.Hlavicka.os_cislo);

            // The workflow master supplies the last and processing phases, whose descriptions are
            // used in the subject and in Udalost.
            WorkflowMaster master = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ);
            var poslFaze = new workfl_faze(master.IdMaster, master.FazePosl);
            var zpracFaze = new workfl_faze(master.IdMaster, master.FazeZprac);

            subject = Obecne.ReadGlobalResource.ZmenaTextu("[%KS Portál%]: [%Žádost o výdej/vrácení pomůcek%]");
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject = subject + ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                msg.Udalost = Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                    subject = subject + ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " +
                              zpracFaze.Popis;
                else
                    subject = subject + ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " +
                              workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                msg.Udalost = poslFaze.Popis + "/" +
                              workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            // The employee the request concerns comes from the "koho_osc" value. When that value
            // is missing, Detail stays empty.
            decimal? osobni_cislo = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
            string detail = "";
            if (osobni_cislo != null)
                detail += Obecne.ReadGlobalResource.ZmenaTextu("[%Týká se zaměstnance%]") + " " +
                          Pracovnik.OsCisloPrijmeniJmeno(osobni_cislo.Value);

            msg.Detail = detail;

            // The reason is read from the process row, and a null or empty result becomes an empty
            // string.
            string DuvodRetval = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id, "");
            if (string.IsNullOrEmpty(DuvodRetval))
                DuvodRetval = "";
            msg.Duvod = DuvodRetval;
            msg.PoznamkaT = Obecne.ReadGlobalResource.ZmenaTextu("[%Požadované pomůcky%],[%Poznámka%]");
            // The note is read from the body row and trimmed. Only a non-empty note gets ". "
            // appended, so "two pens" becomes "two pens. ".
            string PoznamkaRetval = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id, "").Trim();
            if (!string.IsNullOrEmpty(PoznamkaRetval))
                msg.Poznamka = PoznamkaRetval;
            if (!string.IsNullOrEmpty(msg.Poznamka))
                msg.Poznamka += ". ";

            return msg;
        }


        #region staticke metody

        /// <summary>
        /// True only when the new aids module is switched on and the customer also has the
        /// "Pomucky" module.
        /// </summary>
        public static bool EnabledProZakaznika => Personal.Pomucky.NovyModulPomu && Zakaznik.HasModul("Pomucky");

        #endregion

        #region vlastni instance metody


        /// <summary>
        /// Puts the exe action "zapsat" first, followed by every action from the base class.
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                var a = new Str_workfl_akce();
                a.Typ = Workfl_akce_typy.exe;
                a.Akce = "zapsat";
                var l = new List<Str_workfl_akce>() {a};
                l.AddRange(base.PropertiesAkce);
                return l;
            }
        }

        /// <summary>
        /// Typ požadavku (index je oddělen bez mezery)
        /// </summary>
        public virtual string GetTypPozadavku => "pomucky" + GetIndex();

        /// <summary>
        /// Loads the "Zdroje" assembly and calls the int constructor of the class named
        /// "AlriDor.Pozadavky.Pozadavek" + typ. For example, typ "pomucky3" gives a
        /// Pozadavekpomucky3 for id_poz. The cast requires typ to name this class or a subclass.
        /// </summary>
        public static Pozadavekpomucky GenerujInstanciPozadavkuPodleTypu(string typ, int id_poz)
        {
            Assembly asm = Assembly.Load("Zdroje");
            string v = "AlriDor.Pozadavky.Pozadavek" + typ;
            return (Pozadavekpomucky) Activator.CreateInstance(asm.GetType(v), new object[] {id_poz});
        }

        /// <summary>
        /// Vrátí text popisující požadavek
        /// </summary>
        /// <param name="id_poz">ID požadavku</param>
        /// <returns>Popis požadavku</returns>
        public override string BuildPozadavekText(int id_poz)
        {
            decimal osCislo = decimal.Zero;
            string jmeno = string.Empty;

            var P = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("klic", DbType.String, "koho_osc"),
            };

            // Finds the employee by trimming the stored "koho_osc" text and converting it to
            // DECIMAL(10,0), so it can match pracovnici.os_cislo. Only the first row is read.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(
                       "select P.os_cislo, P.prijmeni, P.jmeno from workfl_hodnoty H, pracovnici P " +
                       " where " + SqlFunkce.Convert(SqlFunkce.Trim("H.hodnota"), "DECIMAL(10,0)") +
                       "=P.os_cislo " +
                       " and H.id_poz=@id_poz and H.klic=@klic", P))
            {
                if (reader.Read())
                {
                    osCislo = GetNullOrData.GetDecimal(reader, 0, decimal.Zero);
                    string Text = GetNullOrData.GetString(reader, 1, "").Trim() + " " +
                                  GetNullOrData.GetString(reader, 2, "").Trim();
                    reader.Close();
                }
            }

            // With a positive number, the result is the label followed by " - " and the employee's
            // number and name. When no row matches, the number stays zero and only the label is
            // returned.
            if (osCislo > decimal.Zero)
                return _getPopisek(false, this.GetIndex()) + " - " + Pracovnik.OsCisloPrijmeniJmeno(osCislo);
            else
                return _getPopisek(false, this.GetIndex());
        }

        public virtual string GetPopisek(bool zkraceny)
        {
            return _getPopisek(zkraceny, this.GetIndex());
        }

        /// <summary>
        /// With an index, the label comes from a parameter; for example, index 2 reads
        /// "PomůckyExtra2Popisek". Without an index, the result is the resource placeholder
        /// "[%Pomůcky%]".
        /// </summary>
        protected static string _getPopisek(bool zkraceny, short? index)
        {
            if (index != null)
                return Parametry.ParametrCti(string.Format("PomůckyExtra{0}Popisek", index));
            else
                return "[%Pomůcky%]";
        }

        /// <summary>
        /// Výdejna pro nový pozadavek a případně nejbližší pomůcka
        /// </summary>
        public virtual ValueTuple<decimal, short> VydavatelPomerProNovyPoz()
        {
            decimal os_cislo = decimal.Zero;
            short? cislo_pom = null;
            if (IdNadriz > 0)
            {
                // pokud pozadavek vzniká z jiného (požadavek v požadavku) je výdejna shodná s pomůckou v nadřazeném
                var ReadVydPom = new workfl_hl();
                var x = ReadVydPom.NaplnStrukturu(IdNadriz.Value);
                os_cislo = x.os_cislo;
                cislo_pom = x.cislo_pom;
            }
            else
            {
                // pokud je požadavek od zaměstnance pak je výdejna jeho výdejna
                os_cislo = PozadavekZpracovaniAbstract.VydavatelProNovyPoz();
                // a jako pomocku vezmeme nejbližší pomůcku
                Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, DateTime.Now.Date, out short platny_pomer);
                // The out value is the employee's valid relationship number for today. Values
                // below zero are not taken as a relationship.
                if (platny_pomer > -1)
                    cislo_pom = platny_pomer;
            }

            // -1 means that no relationship number was found. For example, a parent header with a
            // null cislo_pom gives (os_cislo, -1).
            return (os_cislo, cislo_pom.GetValueOrDefault(-1));
        }

        
        public void Update(int id_poz, decimal? koho_osc, DateTime? vyridit_do, string poznamka)
        {
            // Both writes share one transaction. Any failure rolls it back and rethrows the
            // exception.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // The note is also set as the instance's Duvod. The update then rewrites popis
                    // and vyridit_do on every body row that has this id_poz.
                    Duvod = poznamka;
                    workfl_hodnoty.Save(id_poz, "koho_osc", koho_osc, true);

                    string cmd = "update workfl_body set popis=@popis, vyridit_do=@vyridit_do where id_poz=@id_poz";
                    var P = new ParametryPrikazu()
                    {
                        new VelmeZoInt32("id_poz", id_poz),
                        new VelmeZoString("popis", poznamka),
                        new VelmeZoDatum("vyridit_do", vyridit_do),
                    };
                    SqlPrikaz.ExecuteNonQuery(cmd, true, P);
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Uložení požadavku pomůcky/extra pomůcky
        /// </summary>
        public void Insert(ref int id_poz, decimal? koho_osc, DateTime? vyridit_do, string poznamka,
            decimal adresat, string novy_stav, string duvod)
        {
            // The order matters. CreateHlavicku must run first so that IdPoz holds the new id.
            // CreateBody and its "koho_osc" value depend on that id, and Start runs last.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // A new state is applied only when one is given; otherwise the instance keeps
                    // its current Stav.
                    if (!string.IsNullOrEmpty(novy_stav))

                        this.Stav = novy_stav;
                    this.Adresat = adresat;
                    this.Duvod = duvod;
                    CreateHlavicku();  //Vygeneruje workfl_hlavicku
                    
                    // Hands the newly generated request id back to the caller through the ref
                    // parameter.
                    id_poz = IdPoz;  // nove vygenerovane
                    CreateBody(koho_osc, null, poznamka, vyridit_do);
                    Start();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        public void CreateBody(decimal? koho_osc, short? koho_cislo_pom, string poznamka, DateTime? vyridit_do)
        {
            // The {0} in the id position is not filled here; InsertWithSerial receives the command
            // with the table name and key column "id". The version is always 1, obdobi is the
            // current period, datum is today and zapsal is the current user.
            string cmd =
                "insert into workfl_body (id, id_poz, verze,  popis, vyridit_do, obdobi, datum, zapsal) values({0}, @id_poz, 1,  @popis, @vyridit_do, @obdobi, @datum, @zapsal)";
            var P = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_poz", IdPoz),
                new VelmeZoString("popis", poznamka),
                new VelmeZoDatum("vyridit_do", vyridit_do),
                new VelmeZoDatum("obdobi", Globals.AktObdobi),
                new VelmeZoDatum("datum", DateTime.Now.Date),
                new VelmeZoOsCislo("zapsal", Globals.OsCisloAktUser),
            };

            SqlPrikaz.InsertWithSerial(cmd, "workfl_body", "id", ref P, true);

            // The affected employee is stored separately as the "koho_osc" value under the new
            // request id.
            workfl_hodnoty.Save(IdPoz, "koho_osc", koho_osc, true);
        }

        /// <summary>
        /// True only when the aids module is enabled and either the current customer matches one of
        /// two customer codes or the activity checked through Globals.RAActive is on.
        /// </summary>
        internal static bool ExtraTypy(int i)
        {
            if (
                ((Zakaznik.IsCurrent("BLANKYT") || Zakaznik.IsCurrent("ALRIDOR")) || Globals.RAActive("BOARDING"))
                && EnabledProZakaznika)
                return true;
            else
                return false;
        }

        /// <summary>
        /// This request type has a single phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }

        /// <summary>
        /// Vrátí vrati jeden radek - nacte informace o pozadavku
        /// </summary>
        public static DataTable Retrieve(int id_poz)
        {
            // Used to turn the stored state code and phase into display text for the "stav"
            // column.
            WorkflowStavy Stv = new WorkflowStavy(id_poz, false);

            DataTable dt = new DataTable();
            dt.Columns.Add("id_poz", typeof(Int32));
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("koho_osc", typeof(decimal));
            dt.Columns.Add("typ", typeof(string));
            dt.Columns.Add("agenda", typeof(string));
            dt.Columns.Add("verze", typeof(string));
            dt.Columns.Add("poznamka", typeof(string));
            dt.Columns.Add("faze", typeof(Int32));
            dt.Columns.Add("stav", typeof(string));
            dt.Columns.Add("vyriz_uzivatel", typeof(string));
            dt.Columns.Add("vyriz_datum", typeof(DateTime));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("vyridit_do", typeof(DateTime));
            dt.Columns.Add("obdobi", typeof(DateTime));
            dt.Columns.Add("sys_stav", typeof(string));

            // Skips body and process rows archived with 'a'. The join also requires the header's
            // os_cislo to exist in pracovnici. When nothing matches, the table is returned with
            // its columns but no rows.
            string cmd =
                "select workfl_hl.id_poz,workfl_hl.os_cislo, typ, workfl_hl.agenda, verze, A.popis,  workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, " +
                " A.obdobi,workfl_proc.sys_stav, A.id " +
                " from workfl_hl, workfl_body A, workfl_proc,pracovnici B " +
                " where (A.archiv<>'a' OR A.archiv IS NULL) and workfl_hl.id_poz=A.id_poz " +
                " and workfl_hl.id_poz=workfl_proc.id_poz and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=@id_poz" +
                " and workfl_hl.os_cislo=B.os_cislo ";

            var P = new ParametryPrikazu()
            {
                new VelmeZoInt32("id_poz", id_poz), //pozadvek
            };

            IDataReader reader = null;
            try
            {
                reader = SqlPrikaz.ExecuteReader(cmd, P);

                // At most one row is copied, taken from the first record read.
                if (reader.Read())
                {
                    decimal pracovnik = GetNullOrData.GetDecimal(reader, 1, decimal.Zero);
                    DataRow row = dt.Rows.Add();

                    string faze_stav = GetNullOrData.GetString(reader, 6, "").Trim();
                    row["id_poz"] = GetNullOrData.GetDbInt32(reader, 0);
                    row["os_cislo"] = pracovnik;
                    // koho_osc is not part of the query; it is looked up separately from
                    // workfl_hodnoty.
                    row["koho_osc"] = workfl_hodnoty.GetDecimal(id_poz, "koho_osc");
                    row["typ"] = GetNullOrData.GetString(reader, 2, "");
                    row["agenda"] = GetNullOrData.GetDbString(reader, 3);
                    row["verze"] = GetNullOrData.GetDbInt32(reader, 4);
                    row["poznamka"] = GetNullOrData.GetDbString(reader, 5);
                    row["vyriz_datum"] = GetNullOrData.GetDbDateTime(reader, 7);
                    row["vyriz_uzivatel"] = Pracovnik.PrijmeniJmeno(GetNullOrData.GetDecimal(reader, 8).Value);
                    row["vyridit_do"] = GetNullOrData.GetDbDateTime(reader, 9);
                    var faze = GetNullOrData.GetInt32(reader, 10, 0);
                    row["faze"] = faze;
                    row["stav"] = Stv.GetStavText(faze_stav, faze);
                    row["obdobi"] = GetNullOrData.GetDbDateTime(reader, 11);
                    row["sys_stav"] = GetNullOrData.GetDbString(reader, 12);
                }
            }
            catch (Exception e)
            {
                // Any failure while reading is rethrown wrapped in a new exception, with the
                // original kept as the inner exception.
                throw new Exception("Při načítání detailu požadavku závazek, došlo k chybě: ", e);
            }

            return dt;
        }

        public override decimal? OsCisloPR()
        {
            // The person the request concerns is "koho_osc", not the header's os_cislo. The result
            // is null when that value is missing.
            return workfl_hodnoty.GetDecimalN(IdPoz, "koho_osc");
        }   

        /// <summary>
        /// aktualnim zamestnancem je ten, kterého se požadavek týká - jde o osc z hodnoty
        /// </summary>
        public override (string, List<VelmeZo>) SqlPrikazProZamVPozadavku()
        {
            // When "koho_osc" is missing, the method returns an empty command and a null parameter
            // list.
            var cmd = string.Empty;

            decimal? osCislo = workfl_hodnoty.GetDecimalN(IdPoz, "koho_osc");
            List<VelmeZo> P = null;
            if (osCislo.HasValue)
            {
                // cislo_pom is always null here. Only the os_cislo parameter is added to the list.
                cmd = "select APR.os_cislo AS os_cislo,  null AS cislo_pom,  APR.prijmeni AS prijmeni,  APR.jmeno AS jmeno, APR.kmen_str AS kmen_str " +
                                " from workfl_hl H, pracovnici APR where APR.os_cislo=@os_cislo " +
                                " and H.id_poz = @id_poz";
                P = new List<VelmeZo>();
                P.Add(new VelmeZoOsCislo(osCislo.Value));
            }

            return (cmd, P);
        }

        public override bool ZamecUvedenJindeNezWorkfl_hl => true;

        public override void BeforeCreateNewPozadavek()
        {
            base.BeforeCreateNewPozadavek();
           
            // Runs after the base preparation and clears this request type's session variables.
            SessionInfo.RemoveVariableStartsWith(PrefixSession);
        }

        #endregion

    }
}
