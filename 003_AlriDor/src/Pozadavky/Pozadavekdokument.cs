/*
 * Handles a workflow request about a document concerning an employee: creating it, versioning it,
 * reading it back, building its notification mail and summary text, prefilling it, and copying or
 * moving its attachments into received documents. The request body lives in workfl_body rows,
 * where popis holds the note and popis2 holds the document kind id. The employee number,
 * employment number and both document dates are kept as keyed values in workfl_hodnoty. The
 * current body row is the one whose archiv is null or not 'a', and most reads filter on that.
 * Insert and Update run their writes in one SqlPrikaz transaction, rolling back and rethrowing on
 * any exception.
 */
using AlriDor.Email;
using AlriDor.Funkce;
using AlriDor.Ciselniky;
using AlriDor.Obecne;
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Security;
using AlriDor.Prava;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// PozadavekDokument     Poz/Nem/*B;/Obd/Rok/Id - Zaměstnanec/cp - DD.MM.RRRR - text
    /// </summary>
    [Author("AB", "9.11.2016")]
    [System.ComponentModel.DataObject]
    public class Pozadavekdokument : PozadavekZpracovaniAbstract
    {
        public Pozadavekdokument()
            : base()
        { }
        public Pozadavekdokument(int id_poz)
            : base(id_poz)
        { }

        /// <summary>
        /// Action id 420 is returned only when the user has rights to sensitive requests and that
        /// action is among the available ones; otherwise the base class decides.
        /// </summary>
        public override int? IdPravaProhlizeni
        {
            get
            {
                if (PravaAkce.PravaNaCitlivePozadavky && PravaAkce.DostupneAkce.Contains(420))
                    return 420;   // prava.PravaCitliveKategoziePozadavkuNaProhlizeni
                else
                    return base.IdPravaProhlizeni;

            }
        }

        /// <summary>
        /// The index argument is not used: the result is true for either of the two named customers
        /// or when Globals.RAActive reports "BOARDING", and false otherwise.
        /// </summary>
        public static bool ExtraTypy(int index)
        {
            if (AlriDor.Zakaznik.IsCurrent("BLANKYT") ||
                AlriDor.Zakaznik.IsCurrent("ALRIDOR") ||
                Globals.RAActive("BOARDING"))
                return true;
            return false;
        }
        /// <summary>
        /// Vrací čitelný popisek pro správu požadavků a Workflow
        /// </summary>
        public virtual string GetPopisek(bool zkraceny)
        {
            // Passes the value of GetIndex() to the static helper, so the label depends on this
            // instance's index.
            return _getPopisek(zkraceny, GetIndex());
        }
        /// <summary>
        /// The type name is appended to "AlriDor.Pozadavky.Pozadavek" and resolved in the "Zdroje"
        /// assembly; the type must have a constructor taking a single int.
        /// </summary>
        public static object GenerujInstanciPozadavkuPodleTypu(string typ, int id_poz)
        {
            // The assembly is loaded by name on every call. If the built type name is not found,
            // assem.GetType returns null and Activator.CreateInstance throws. For example, typ
            // "dokument" resolves "AlriDor.Pozadavky.Pozadavekdokument".
            System.Reflection.Assembly assem = System.Reflection.Assembly.Load("Zdroje");
            string nNamespace = "AlriDor.Pozadavky.Pozadavek" + typ;
            return Activator.CreateInstance(assem.GetType(nNamespace), new object[] { id_poz });
        }
        protected static string _getPopisek(bool zkraceny, short? index)
        {
            // Without an index, the generic resource key is returned unchanged; index 3 reads the
            // parameter "DokumentExtra3Popisek".
            if (index == null) return "[%Dokument%]";
            return Parametry.ParametrCti(string.Format("DokumentExtra{0}Popisek", index));
        }
        /// <summary>
        /// prevzato z Kalendar proctvi.aspx- LoadData
        /// </summary>
 
        public static System.Data.DataTable Retrieve(int id_pozadavku)
        {
            WorkflowStavy wfstate = new WorkflowStavy(id_pozadavku, false);

            // Builds a one-row table whose columns mirror the Insert and Update parameters, so a
            // data-bound form can read and write the same field names.
            System.Data.DataTable dtab = new System.Data.DataTable();
            dtab.Columns.Add("id_poz", typeof(int));
            dtab.Columns.Add("vyridit_do", typeof(DateTime));
            dtab.Columns.Add("zadatel_osc", typeof(decimal));
            dtab.Columns.Add("koho_osc", typeof(decimal));
            dtab.Columns.Add("koho_cislo_pom", typeof(Int16));
            dtab.Columns.Add("druh_dok", typeof(string));
            dtab.Columns.Add("dat_prijeti", typeof(DateTime));
            dtab.Columns.Add("dat_vystaveni", typeof(DateTime));
            dtab.Columns.Add("poznamka", typeof(string));
            DataRow dr = dtab.Rows.Add();

            dr["id_poz"] = id_pozadavku;
            // These four values come from workfl_hodnoty by key, not from the body row, matching
            // where CreateBody and Update store them.
            dr["koho_osc"] = workfl_hodnoty.GetDbDecimal(id_pozadavku, "koho_osc");
            dr["koho_cislo_pom"] = workfl_hodnoty.GetDbInt16(id_pozadavku, "koho_cislo_pom");
            dr["dat_prijeti"] = workfl_hodnoty.GetDbDateTime(id_pozadavku, "dat_prijeti");
            dr["dat_vystaveni"] = workfl_hodnoty.GetDbDateTime(id_pozadavku, "dat_vystaveni");
            // Joins the header and the non-archived body; only the first returned row is read, and
            // the requester comes from the header's os_cislo.
            string cmd = "select b.popis, b.popis2, b.vyridit_do, h.os_cislo from workfl_hl h, " +
                                        "workfl_body b where h.id_poz=b.id_poz and h.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku) +
                                        " and (b.archiv<>'a' OR b.archiv IS NULL)";
            IDataReader rdr = null;
            try
            {
                rdr = SqlPrikaz.ExecuteReader(cmd);
                // When no row matches, poznamka, druh_dok, vyridit_do and zadatel_osc stay DBNull
                // in the returned row.
                if (rdr.Read())
                {
                    dr["poznamka"] = GetNullOrData.GetDbString(rdr, 0);
                    dr["druh_dok"] = GetNullOrData.GetDbString(rdr, 1);
                    dr["vyridit_do"] = GetNullOrData.GetDbDateTime(rdr, 2);
                    dr["zadatel_osc"] = GetNullOrData.GetDbDecimal(rdr, 3);
                }
            }
            finally
            {
                // Runs even when Read or a getter throws, so the reader is closed and disposed on
                // every path.
                if (rdr != null)
                {
                    if (!rdr.IsClosed) rdr.Close();
                    rdr.Dispose();
                }
            }
            return dtab;
        }
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public virtual void Insert(ref int id_poz, decimal? koho_osc, short? koho_cislo_pom, string druh_dok, DateTime? dat_prijeti,
                                   DateTime? dat_vystaveni, string poznamka, DateTime? vyridit_do, decimal adresat,
                                   string novy_stav, string duvod)
        {
            // Text fields pass through InputChecker before anything is stored.
            druh_dok = InputChecker.Text(druh_dok, "druh_dok");
            poznamka = InputChecker.Text(poznamka, "poznamka");
            // DateTime.MinValue is treated as no date.
            if (dat_prijeti == DateTime.MinValue) dat_prijeti = null;
            if (dat_vystaveni == DateTime.MinValue) dat_vystaveni = null;
            if (vyridit_do == DateTime.MinValue) vyridit_do = null;
            // A missing due date defaults to a week ahead: a request inserted on the 1st of a
            // month is due on the 8th.
            if (vyridit_do == null) vyridit_do = DateTime.Today.AddDays(7);
            // The header, the body, the values and Start all share this transaction, so a failure
            // in any of them undoes the whole insert.
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // An empty novy_stav keeps the current Stav; adresat and duvod are always
                    // assigned before the header is created.
                    if (!string.IsNullOrEmpty(novy_stav))
                        this.Stav = novy_stav;
                    this.Adresat = adresat;
                    this.Duvod = duvod;
                    this.CreateHlavicku();
                    // IdPoz is only known after CreateHlavicku. It is returned to the caller
                    // through ref and must be set before CreateBody, which writes with this.IdPoz.
                    id_poz = this.IdPoz;
                    CreateBody(koho_osc, koho_cislo_pom, druh_dok, dat_prijeti, dat_vystaveni, poznamka, vyridit_do);
                    // Start runs inside the transaction, before Commit, so its effects are rolled
                    // back too if it throws.
                    Start();
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }
        public override void CreateHlavicku()
        {
            base.CreateHlavicku();
        }
        public override void CreateBody()
        {
            // The parameterless body is built entirely from the parent request, so it cannot run
            // without IdNadriz.
            if (this.IdNadriz==null)
            {
                throw new Exception("Nelze vytvořit tělo požadavku bezparametricky, když není vyplněno IdNadriz");
            }
            // není předáván id_master, protože v této operaci to ani nelze
            IPozadavek poznad = (IPozadavek)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu("", this.IdNadriz.Value);
            // A null employee number on the parent becomes 0 and is rejected.
            decimal os = poznad.OsCisloPR()??(decimal)0;
            if (os == 0)
            {
                throw new Exception("Nelze zjistit osobní číslo předmětného zaměstnance z nadřízeného požadavku.");
            }
            // -1 marks a missing employment number. In that case, the relationship valid today is
            // looked up for the employee, and an out value of -1 means none exists.
            short podnik = poznad.CisloPomPR() ?? -1;
            if (podnik == -1)
            {
                short cp;
                Funkce.Prac_pom.Platny_Pomer_Den(os, DateTime.Now.Date, out cp);
                if (cp == -1)
                {
                    throw new Exception("Nelze zjistit platný poměr pro osobní číslo z nadřízeného požadavku.");
                }
                podnik = cp;
            }
            // Both document dates are set to today; the document kind comes from DokumentPar, and
            // the note and due date come from NadrizenyPar.
            this.CreateBody(os, podnik, DokumentPar.TypDokumentu, System.DateTime.Now.Date, System.DateTime.Now.Date, NadrizenyPar.Poznamka, NadrizenyPar.VyriditDo);
        }

        public void CreateBody(decimal? koho_osc, short? koho_cislo_pom, string druh_dok, DateTime? dat_prijeti,
                               DateTime? dat_vystaveni, string poznamka, DateTime? vyridit_do)
        {
            // {0} is left for InsertWithSerial, which supplies the new serial id. A new body
            // always starts at version 1 in the current global period, stamped with today and the
            // current user.
            string cmd = "insert into workfl_body (id, id_poz, verze,  popis, popis2, vyridit_do, obdobi, datum, zapsal) " +
                   "values({0}, @id_poz, 1,  @popis, @popis2, @vyridit_do, @obdobi, @datum, @zapsal)";
            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZoInt32("id_poz", this.IdPoz));
            pars.Add(new VelmeZoString("popis", poznamka));
            pars.Add(new VelmeZoString("popis2", druh_dok));
            pars.Add(new VelmeZoDatum("vyridit_do", vyridit_do));
            pars.Add(new VelmeZoDatum("obdobi", Globals.AktObdobi));
            pars.Add(new VelmeZoDatum("datum", DateTime.Now.Date));
            pars.Add(new VelmeZoOsCislo("zapsal", Globals.OsCisloAktUser));
            SqlPrikaz.InsertWithSerial(cmd, "workfl_body", "id", ref pars, true);
            // Written after the body row; Update overwrites the same four keys, including with
            // nulls.
            workfl_hodnoty.Save(this.IdPoz, "koho_osc", koho_osc);
            workfl_hodnoty.Save(this.IdPoz, "koho_cislo_pom", koho_cislo_pom);
            workfl_hodnoty.Save(this.IdPoz, "dat_prijeti", dat_prijeti);
            workfl_hodnoty.Save(this.IdPoz, "dat_vystaveni", dat_vystaveni);
        }
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public virtual void Update(int id_poz, decimal? koho_osc, short? koho_cislo_pom, string druh_dok, DateTime? dat_prijeti,
                                   DateTime? dat_vystaveni, string poznamka, DateTime? vyridit_do)
        {
            druh_dok = InputChecker.Text(druh_dok, "druh_dok");
            poznamka = InputChecker.Text(poznamka, "poznamka");
            if (dat_prijeti == DateTime.MinValue) dat_prijeti = null;
            if (dat_vystaveni == DateTime.MinValue) dat_vystaveni = null;
            if (vyridit_do == DateTime.MinValue) vyridit_do = null;
            if (vyridit_do == null) vyridit_do = DateTime.Today.AddDays(7);

            // Update never edits a body row in place: it appends the next version and archives the
            // others. If versions 1 and 2 exist, version 3 is inserted with version 2's period.
            int verze = 0;
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // With no body rows, the maximum defaults to 0, so the first version written
                    // here is 1 and the period falls back to Globals.AktObdobi.
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0);
                    DateTime obd = SqlPrikaz.ExecuteScalarDateTime("select obdobi from workfl_body where id_poz=" + id_poz.ToString() +
                                                                   " and verze=" + verze.ToString(), Globals.AktObdobi);
                    verze = verze + 1;

                    string cmd = "insert into workfl_body (id, id_poz, verze, popis, popis2, vyridit_do, obdobi, datum, zapsal) " +
                           "values({0}," + id_poz.ToString() + "," + verze.ToString() + "," + SqlPrikaz.ValueToString(poznamka) + "," + SqlPrikaz.ValueToString(druh_dok) +
                           "," + SqlPrikaz.ValueToString(vyridit_do) + ","
                               + SqlPrikaz.ValueToString(obd) + "," + SqlPrikaz.ValueToString(DateTime.Today.Date) + "," + SqlPrikaz.ValueToString(Globals.OsCisloAktUser) + ")";
                    // The new row's id is needed by the next statement to exclude it from
                    // archiving.
                    long nid = SqlPrikaz.InsertWithSerial(cmd, "workfl_body", "id", true);
                    // Marks every other body row of the request as archived, so only the new
                    // version matches the "archiv null or not 'a'" reads.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a'  where id_poz=" + SqlPrikaz.ValueToString(id_poz) + " and id<>" + SqlPrikaz.ValueToString(nid), true);
                    workfl_hodnoty.Save(id_poz, "koho_osc", koho_osc);
                    workfl_hodnoty.Save(id_poz, "koho_cislo_pom", koho_cislo_pom);
                    workfl_hodnoty.Save(id_poz, "dat_prijeti", dat_prijeti);
                    workfl_hodnoty.Save(id_poz, "dat_vystaveni", dat_vystaveni);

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
        /// This request type has a single phase.
        /// </summary>
        public override int pocFazi()
        {
            return 1;
        }
        protected override TMailBody _createMailBodySetProperties(ref string subject, Str_pozadavek poz, VariantaMailu var)
        {
            // The subject starts with a fixed prefix, and later branches append the event text to
            // it.
            TMailBody mbody = new TMailBody(Obecne.ReadGlobalResource.ZmenaTextu("[%Dokument%]"), poz.Hlavicka.os_cislo);
            WorkflowMaster wfmaster = new WorkflowMaster(poz.Hlavicka.id_poz, poz.Hlavicka.typ, null);
            workfl_faze wffaze = new workfl_faze(wfmaster.IdMaster, wfmaster.FazePosl);
            workfl_faze wfkrok = new workfl_faze(wfmaster.IdMaster, wfmaster.FazeZprac);
            subject = ReadGlobalResource.ZmenaTextu("[%KS Portál%]: [%Dokument%]");

            mbody.Pozadavek = Obecne.ReadGlobalResource.ZmenaTextu("[%Dokument%]") + " (ID " + poz.Hlavicka.id_poz.ToString() + ")";
            // In the "diskuse" state, both the subject and the event show the discussion label.
            // Otherwise, a call to the addressee names the step being processed (FazeZprac), and
            // any other variant names the new state text.
            if (poz.ProcesStav.stav == "diskuse")
            {
                subject += ": " + Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
                mbody.Udalost = Obecne.ReadGlobalResource.ZmenaTextu("[%Diskuse%]");
            }
            else
            {
                if (var == VariantaMailu.VyzvaAdresatovi)
                {
                    subject += ": " + ReadGlobalResource.ZmenaTextu("[%Výzva k provedení kroku%]") + ": " + wfkrok.Popis;
                }
                else
                {
                    subject += ": " + ReadGlobalResource.ZmenaTextu("[%Stav změněn na%]") + ": " + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
                }
                // The event combines the description of the last phase with the state text,
                // separated by "/".
                mbody.Udalost = wffaze.Popis + "/" + workfl_stavy.GetStavText(poz.Hlavicka.id_master, poz.ProcesStav.faze, poz.ProcesStav.stav);
            }
            // The employee detail is added only when an employee number is stored; the employment
            // number is appended only together with it.
            decimal? os = this.KohoOscDbHodnota(poz.Hlavicka.id_poz);
            short? cp = this.KohoCisloPomDbHodnota(poz.Hlavicka.id_poz);
            string detail = "";
            if (os != null)
            {
                detail += Obecne.ReadGlobalResource.ZmenaTextu("[%Dokument se týká zaměstnance%]") + " " + Funkce.Pracovnik.OsCisloPrijmeniJmeno((decimal)os);
                if (cp != null)
                    detail += " " + Obecne.ReadGlobalResource.ZmenaTextu("[%číslo poměru%]") + " " + ((short)cp).ToString();
            }
            mbody.Detail = detail;
            // The reason comes from the workfl_proc row of the current process state; a missing
            // row gives an empty string.
            string duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
            if (string.IsNullOrEmpty(duvod))
                duvod = "";
            mbody.Duvod = duvod;
            mbody.PoznamkaT = Obecne.ReadGlobalResource.ZmenaTextu("[%Poznámka%]");
            // Reads the body row referenced by the request's TeloPozadavku.id, rather than
            // filtering on the archive flag.
            string poznamka = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            if (!string.IsNullOrEmpty(poznamka))
                mbody.Poznamka = poznamka;
            mbody.OP2T = Obecne.ReadGlobalResource.ZmenaTextu("[%Druh dokumentu%]");
            string op2 = SqlPrikaz.ExecuteScalarString("select popis2 from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            if (!string.IsNullOrEmpty(op2))
            {
                // Maps the kind id to its name in dok_druhy_prijat; when no name is found, the
                // default keeps the id itself.
                op2 = SqlPrikaz.ExecuteScalarString("select nazev from dok_druhy_prijat where id_druhu=" + SqlPrikaz.ValueToString(op2), op2).Trim();
                mbody.OP2 = op2;
            }
            return mbody;
        }
        public override string BuildPozadavekText(int id_poz)
        {
            // Uses the current body row. If no kind is stored, the result is the label followed by
            // ": " and nothing else.
            string txt = SqlPrikaz.ExecuteScalarString("select popis2 from workfl_body where id_poz=" + id_poz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim();
            if (!string.IsNullOrEmpty(txt))
            {
                // An id with no entry in dok_druhy_prijat is shown as the id itself.
                txt = SqlPrikaz.ExecuteScalarString("select nazev from dok_druhy_prijat where id_druhu=" + SqlPrikaz.ValueToString(txt), txt).Trim();
            }
            return Obecne.ReadGlobalResource.ZmenaTextu("[%Dokument%]") + ": " + txt;
        }

        [WFProperty]
        public string DruhDokId
        {
            get
            {
                // Queries the database on every access, so each read reflects the latest body
                // version.
                return SqlPrikaz.ExecuteScalarString("select popis2 from workfl_body where id_poz=" + this.IdPoz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim();
            }
        }

        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // The two action names match the public attachment methods below, and they are
                // listed ahead of the base class's actions.
                List<Str_workfl_akce> props = new List<Str_workfl_akce>() { 
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "PrilPresDoDokPrij"},
                    new Str_workfl_akce() { Typ = Workfl_akce_typy.exe, Akce = "PrilKopiDoDokPrij"}
                };
                props.AddRange(base.PropertiesAkce);
                return props;
            }
        }

        public override DataTable PropertiesUNGetAll()
        {
            DataTable dtab = PropertiesUNCreateTable();
            base.PropertiesUNFillImplicit(dtab);
            // The document kinds are filtered for the "ZadostODokument.ascx" control; when none
            // are returned, no TypDokumentu rows are added.
            DataTable pregen = new AlriDor.Ciselniky.CisDruhyDokumentu().RetrieveFiltered(false, "ZadostODokument.ascx");
            if (pregen.Rows.Count > 0)
            {
                // The kind ids are joined with "/": ids 5 and 7 give "5/7".
                string slozena = string.Join("/", pregen.AsEnumerable().Select(aa => aa.Field<string>("id")).ToList());
                DataRow add = dtab.Rows.Add();
                add["polozka"] = "TypDokumentu";
                add["vlastnost"] = "Predvyplnit";
                add["hodnoty"] = slozena;
                DataRow add2 = dtab.Rows.Add();
                add2["polozka"] = "TypDokumentu";
                add2["vlastnost"] = "Disabled";
                // A second row for the same item sets the Disabled property to the value
                // "true/false".
                add2["hodnoty"] = "true/false";
            }
            return dtab;
        }

        /// <summary>
        /// Moves the attachments: each attachment backed by a blob becomes a received document that
        /// reuses the existing blob, and the attachment record is then deleted. Nothing happens
        /// when no employee number is stored.
        /// </summary>
        public void PrilPresDoDokPrij(object sender, Str_pozadavek poz)
        {
            decimal? os = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
            if (os == null) return;
            short? cp = this.KohoCisloPomDbHodnota(poz.Hlavicka.id_poz);
            string op2 = SqlPrikaz.ExecuteScalarString("select popis2 from workfl_body where id_poz=" + poz.Hlavicka.id_poz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim();
            string op = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            DateTime? dp = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "dat_prijeti");
            DateTime? dv = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "dat_vystaveni");
            List<StrPrilohy> prilohy = AlriDor.Obecne.Prilohy.Retrieve("workfl_hl", poz.Hlavicka.id_poz);
            for (int i = 0; i < prilohy.Count; i++)
            {
                string poznPrilohy = prilohy[i].Poznamka;
                // The description falls back from the attachment's note to its name, and then to
                // the body note.
                if (string.IsNullOrEmpty(poznPrilohy)) poznPrilohy = prilohy[i].Nazev;
                if (string.IsNullOrEmpty(poznPrilohy)) poznPrilohy = op;
                // Attachments without a stored blob are skipped and stay attached to the request.
                if (prilohy[i].Id_info_blob > 0)
                {
                    int? id_nove;
                    // The received date is the request's dat_prijeti, or the attachment's capture
                    // date when that is null.
                    AlriDor.Dokument.DokumentyPrijate.InsertAndAttachToExistingInfoBlob((decimal)os, cp, op2, "", dv, poznPrilohy, dp != null ? dp : prilohy[i].Datum_porizeni, prilohy[i].Nazev_soubor, prilohy[i].Id_info_blob, out id_nove);
                    AlriDor.Obecne.Prilohy.Delete(prilohy[i].Id, false);
                }
            }
        }

        /// <summary>
        /// Copies the attachments instead: the blob bytes are loaded and inserted as a new received
        /// document, and the attachments stay on the request. Blobs with no data are skipped.
        /// </summary>
        public void PrilKopiDoDokPrij(object sender, Str_pozadavek poz)
        {
            decimal? os = workfl_hodnoty.GetDecimalN(poz.Hlavicka.id_poz, "koho_osc");
            if (os == null) return;
            short? cp = this.KohoCisloPomDbHodnota(poz.Hlavicka.id_poz);
            string op2 = SqlPrikaz.ExecuteScalarString("select popis2 from workfl_body where id_poz=" + poz.Hlavicka.id_poz.ToString() + " and (archiv is null or archiv<>'a')", "").Trim();
            string op = SqlPrikaz.ExecuteScalarString("select popis from workfl_body where id=" + poz.TeloPozadavku.id.ToString(), "").Trim();
            DateTime? dp = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "dat_prijeti");
            DateTime? dv = workfl_hodnoty.GetDateTimeN(poz.Hlavicka.id_poz, "dat_vystaveni");
            List<StrPrilohy> prilohy = AlriDor.Obecne.Prilohy.Retrieve("workfl_hl", poz.Hlavicka.id_poz);
            for (int i = 0; i < prilohy.Count; i++)
            {
                string poznPrilohy = prilohy[i].Poznamka;
                if (string.IsNullOrEmpty(poznPrilohy)) poznPrilohy = prilohy[i].Nazev;
                if (string.IsNullOrEmpty(poznPrilohy)) poznPrilohy = op;
                if (prilohy[i].Id_info_blob > 0)
                {
                    byte[] data = SqlPrikaz.LoadByteFromInfoBlob(prilohy[i].Id_info_blob);
                    if (data.Length > 0)
                    {
                        int? id_nove;
                        AlriDor.Dokument.DokumentyPrijate.InsertPrijatyDokument((decimal)os, cp, op2, "", dv, poznPrilohy, dp != null ? dp : prilohy[i].Datum_porizeni, prilohy[i].Nazev_soubor, data, out id_nove);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the employee number from workfl_hodnoty through the overload that takes a ref
        /// date, passing DateTime.MinValue.
        /// </summary>
        public override decimal? OsCisloPR()
        {
            DateTime aa = DateTime.MinValue;
            return workfl_hodnoty.GetDecimalN(this.IdPoz, "koho_osc", ref aa);
        }
        public override short? CisloPomPR()
        {
            return this.KohoCisloPomDbHodnota(IdPoz);
        }

        
        protected override void AplikujPredvyplneni()
        {
            PozadavekZpracovaniAbstract poz_nadriz = null;
            int? idnadr = GetIdNadriz();
            if (idnadr != null)
                poz_nadriz = (PozadavekZpracovaniAbstract)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu((int)idnadr);
            this.HodnotyPredvyplneni.ForEach(aa =>
            {
                // The kind and note go straight into body columns, and the lambda returns. Empty
                // values are ignored.
                if (aa.Key == "DruhDokumentu" && !string.IsNullOrEmpty(aa.Value))
                {
                    workfl_body.SavePolozku(this.IdPoz, "popis2", aa.Value);
                    return;
                }
                if (aa.Key == "Poznamka" && !string.IsNullOrEmpty(aa.Value))
                {
                    workfl_body.SavePolozku(this.IdPoz, "popis", aa.Value);
                    return;
                }
                if (aa.Key == "TykaSeOC")
                {
                    decimal? oc = null;
                    if (aa.Value == "@ocNadriz" && poz_nadriz != null) oc = poz_nadriz.OsCisloPR();
                    else if (!string.IsNullOrEmpty(aa.Value)) oc = Convert.ToDecimal(aa.Value); 
                    if (oc != null)
                        workfl_hodnoty.Save(this.IdPoz, "koho_osc", oc);
                }
                else if (aa.Key == "TykaSeCP")
                {
                    short? cp = null;
                    if (aa.Value == "@cpNadriz" && poz_nadriz != null) cp = poz_nadriz.CisloPomPR();
                    else if (!string.IsNullOrEmpty(aa.Value)) cp = Convert.ToInt16(aa.Value);
                    if (cp != null)
                        workfl_hodnoty.Save(this.IdPoz, "koho_cislo_pom", cp);
                }
                else if (aa.Key == "DatPrijeti")
                {
                    DateTime? dat = null;
                    if (aa.Value == "@dpNadriz" && poz_nadriz != null) dat = poz_nadriz.DatumPrijetiDokumentuProPodrizenyPozadavek();
                    else if (aa.Value== "@aktDatum") dat = DateTime.Now.Date;
                    if (dat != null)
                        workfl_hodnoty.Save(this.IdPoz, "dat_prijeti", dat);

                }
                else if (aa.Key == "DatVystaveni")
                {
                    DateTime? dat = null;
                    if (aa.Value == "@dvNadriz" && poz_nadriz != null) dat = poz_nadriz.DatumVystaveniDokumentuProPodrizenyPozadavek();
                    else if (aa.Value == "@aktDatum") dat = DateTime.Now.Date;
                    if (dat != null)
                        workfl_hodnoty.Save(this.IdPoz, "dat_vystaveni", dat);
                }
            });
        }
    }
}
