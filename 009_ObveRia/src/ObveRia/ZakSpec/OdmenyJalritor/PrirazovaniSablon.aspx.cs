/*
 * Runs a page that shows which SablonaPT keys are assigned to records picked by rcm_filtr for a
 * period held in ViewState, and exposes static page methods that read and change those
 * assignments. Server-side binding builds DataTables. grid_vychozi gets one row listing the
 * collection's entries, and grid_prirazeni gets one row per record with up to 13 assigned keys.
 * Obdobi must be set in Page_Load before any grid binds. The page methods take id_pracmist, rok
 * and mes as parameters instead of reading page state, and GetSablonaDetail and its siblings
 * recompute the period from the current user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.Services;
using Telerik.Web.UI;
using AlriDor.ZakSpec.OdmenyJalritor;

namespace ObveRia.ZakSpec.OdmenyJalritor
{
    public partial class PrirazovaniSablon : TPage
    {
        //public
        public PrirazovaniSablon()
        {
            EnableKendo = true;

            IdPrava = 425;
        }
        //event
        protected override void Page_Load(object sender, EventArgs e)
        {
            // Obdobi is computed only on the first request. Postbacks read it back from ViewState,
            // so it keeps that first value for the page's lifetime.
            if (!Page.IsPostBack)
            {
                Obdobi = AlriDor.Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(AlriDor.Globals.OsCisloAktUser);
            }
        }

        /// <summary>
        /// Backed by ViewState. Before the first assignment it returns default(DateTime), the year
        /// 1 date, which would then flow into the PracMistAtrib query and into rb_add's command
        /// argument.
        /// </summary>
        public DateTime Obdobi
        {
            get
            {
                if (ViewState["Obdobi"] != null)
                    return Convert.ToDateTime(ViewState["Obdobi"]);
                else
                    return new DateTime();
            }
            set
            {
                ViewState["Obdobi"] = value;
            }
        }

        /// <summary>
        /// Adds 13 pairs of string columns, SablonaN for display text and SablonaKeyN for the raw
        /// key. The fill loops stop after 13 values, so the columns always cover what they write,
        /// and unused columns stay DBNull.
        /// </summary>
        private void _createColumnsForPrirazeni(ref System.Data.DataTable table)
        {
            table.Columns.Add("Sablona1", typeof(System.String));
            table.Columns.Add("Sablona2", typeof(System.String));
            table.Columns.Add("Sablona3", typeof(System.String));
            table.Columns.Add("Sablona4", typeof(System.String));
            table.Columns.Add("Sablona5", typeof(System.String));
            table.Columns.Add("Sablona6", typeof(System.String));
            table.Columns.Add("Sablona7", typeof(System.String));
            table.Columns.Add("Sablona8", typeof(System.String));
            table.Columns.Add("Sablona9", typeof(System.String));
            table.Columns.Add("Sablona10", typeof(System.String));
            table.Columns.Add("Sablona11", typeof(System.String));
            table.Columns.Add("Sablona12", typeof(System.String));
            table.Columns.Add("Sablona13", typeof(System.String));

            table.Columns.Add("SablonaKey1", typeof(System.String));
            table.Columns.Add("SablonaKey2", typeof(System.String));
            table.Columns.Add("SablonaKey3", typeof(System.String));
            table.Columns.Add("SablonaKey4", typeof(System.String));
            table.Columns.Add("SablonaKey5", typeof(System.String));
            table.Columns.Add("SablonaKey6", typeof(System.String));
            table.Columns.Add("SablonaKey7", typeof(System.String));
            table.Columns.Add("SablonaKey8", typeof(System.String));
            table.Columns.Add("SablonaKey9", typeof(System.String));
            table.Columns.Add("SablonaKey10", typeof(System.String));
            table.Columns.Add("SablonaKey11", typeof(System.String));
            table.Columns.Add("SablonaKey12", typeof(System.String));
            table.Columns.Add("SablonaKey13", typeof(System.String));
        }

        /// <summary>
        /// Builds the grid's source: Id, Cislo and NazevPM, then the 26 value columns.
        /// </summary>
        protected void grid_prirazeni_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            System.Data.DataTable table = new System.Data.DataTable();

            table.Columns.Add("Id", typeof(System.Int32));
            table.Columns.Add("Cislo", typeof(System.String));
            table.Columns.Add("NazevPM", typeof(System.String));

            _createColumnsForPrirazeni(ref table);

            SablonaPTCollection sablony = new SablonaPTCollection();
            short cislo_pro_sablonu = new OdmenySettingsPT().CisloVlastnostiProSablonu;
            int sys_typ = -1;

            // If SelectedValue is not an integer, for example when nothing is selected, this call
            // assigns no DataSource at all.
            if (int.TryParse(rcm_filtr.SelectedValue, out sys_typ))
            {
                // A single load covers property number 60 and the number from OdmenySettingsPT for
                // Obdobi. Both the row list and each row's values below are taken from this pmats.
                AlriDor.PracovniMista.PracMistAtrib pmats = new AlriDor.PracovniMista.PracMistAtrib(null, new System.Collections.Generic.List<short>() { 60, cislo_pro_sablonu }, null, Obdobi, null, false);

                // Only entries with Cislo 60 and a SystemovyTyp equal to the filter produce rows.
                // Distinct merges projections that compare equal under StrPracmistoVlastnost's
                // equality.
                List<AlriDor.PracovniMista.StrPracmistoVlastnost> pm_vlastnosti
                    = pmats.AtributyList.Where(aa => aa.Cislo == 60 && aa.SystemovyTyp == sys_typ).Select(m => new AlriDor.PracovniMista.StrPracmistoVlastnost()
                    {
                        IdPracmist = m.IdPracmist,
                        CisPracmist = m.CisPracmist,
                        NazPracmist = m.NazPracmist,
                        
                    }).Distinct().ToList();

                foreach(AlriDor.PracovniMista.StrPracmistoVlastnost pm in pm_vlastnosti)
                {
                    DataRow row = table.Rows.Add();

                    row["Id"] = pm.IdPracmist;
                    row["Cislo"] = pm.CisPracmist;
                    row["NazevPM"] = pm.NazPracmist;

                    int index = 1;

                    // Values of the record's CisloVlastnostiProSablonu attribute are sorted
                    // ascending, so the smallest lands in Sablona1 and SablonaKey1.
                    var prirazene_sablony = pmats.AtributyList.Where(aa => aa.IdPracmist == pm.IdPracmist && aa.Cislo == cislo_pro_sablonu).Select(aa => aa.Hodnota).OrderBy(aa=>aa);

                    foreach (var item in prirazene_sablony)
                    {
                        // The display column holds GetPopisek's text, and the key column holds the
                        // raw Hodnota.
                        row["Sablona" + index.ToString()] = sablony.GetPopisek(item);
                        row["SablonaKey" + index.ToString()] = item;

                        ++index;
                        // Writing the 13th value raises index to 14 and stops the loop. With 15
                        // values, Sablona1 to Sablona13 are filled and the last two are not shown.
                        if (index > 13)
                            break;
                    }
                }

                grid_prirazeni.DataSource = table;
            }
        }

        /// <summary>
        /// Produces one row holding the collection's entries in enumeration order, capped at 13
        /// like grid_prirazeni. An empty collection still yields one row with all columns null.
        /// </summary>
        protected void grid_vychozi_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            System.Data.DataTable table = new System.Data.DataTable();

            _createColumnsForPrirazeni(ref table);

            SablonaPTCollection sablony = new SablonaPTCollection();

            DataRow row = table.Rows.Add();
            int index = 1;
            foreach(SablonaPT item in sablony)
            {
                row["Sablona" + index.ToString()] = item.Popisek;
                row["SablonaKey" + index.ToString()] = item.NameId;

                ++index;
                if (index > 13)
                    break;
            }

            grid_vychozi.DataSource = table;
        }

        /// <summary>
        /// Only data rows carry rb_add. Header and footer items are skipped.
        /// </summary>
        protected void grid_prirazeni_ItemDataBound(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridDataItem)
            {
                GridDataItem item = e.Item as GridDataItem;

                RadButton rb_add = item["col_pridat"].FindControl("rb_add") as RadButton;

                if (rb_add != null)
                {
                    // The argument has the form Id|year|month|ItemIndex|NazevPM, with an unpadded
                    // month. For Id 17 at item index 2 it reads 17|<year>|<month>|2|<NazevPM>. If
                    // a key value is null, ?. makes that segment empty instead of throwing.
                    rb_add.CommandArgument = item.GetDataKeyValue("Id")?.ToString()
                        + "|" + Obdobi.Year.ToString() + "|" + Obdobi.Month.ToString()
                        + "|" + item.ItemIndex.ToString() + "|" + item.GetDataKeyValue("NazevPM")?.ToString();

                    rb_add.CommandName = "ShowDialog";
                }
            }
        }

        /// <summary>
        /// Returns one entry per SablonaPTCollection entry, in collection order, each flagged
        /// Zatrzeno when any loaded attribute's Hodnota equals its NameId. A mes outside 1 to 12
        /// makes the DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ResultSablony GetSablony(int id_pracmist, int rok, int mes)
        {
            ResultSablony result = new ResultSablony();

            DateTime obdobi = new DateTime(rok, mes, 1);


            AlriDor.PracovniMista.PracMistAtrib pmats = new AlriDor.PracovniMista.PracMistAtrib(
                    new System.Collections.Generic.List<int>() { id_pracmist },
                    new System.Collections.Generic.List<short>() { new OdmenySettingsPT().CisloVlastnostiProSablonu },
                    null,
                    obdobi,
                    null, false);
            SablonaPTCollection sablony = new SablonaPTCollection();
            foreach (SablonaPT sablona in sablony)
            {
                // FindIndex returns -1 when nothing matches, so this acts as an existence test.
                bool zatrzeno = pmats.AtributyList.FindIndex(aa => aa.Hodnota == sablona.NameId) > -1;

                SablonaZatrzitko zatrzitko = new SablonaZatrzitko();
                zatrzitko.SablonaKey = sablona.NameId;
                zatrzitko.SablonaNazev = sablona.Popisek;
                zatrzitko.Zatrzeno = zatrzeno;

                result.Data.Add(zatrzitko);
            }

            return result;
        }

        /// <summary>
        /// The sablony argument is a comma-separated key list. RemoveEmptyEntries turns "a,,b,"
        /// into [a, b]. An empty string yields no keys, so every loaded assignment whose value is
        /// in the collection is ended and deleted.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static ResultSablony UlozSablony(int id_pracmist, int rok, int mes, string sablony)
        {
            string chyba = string.Empty;
            DateTime obdobi = new DateTime(rok, mes, 1);
            
            List<string> list_zatrz = sablony.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            SablonaPTCollection list_all = new SablonaPTCollection();
            // pmats is loaded once before any change, so both loops below compare against the
            // state at the start of the call.
            AlriDor.PracovniMista.PracMistAtrib pmats = new AlriDor.PracovniMista.PracMistAtrib(
                    new System.Collections.Generic.List<int>() { id_pracmist },
                    new System.Collections.Generic.List<short>() { new OdmenySettingsPT().CisloVlastnostiProSablonu },
                    null,
                    obdobi,
                    null, false);

            //smazat odzatrzitkované
            foreach (SablonaPT sablona in list_all)
            {
                if(!list_zatrz.Contains(sablona.NameId))
                {
                    var vlast = pmats.AtributyList.Where(aa => aa.Hodnota == sablona.NameId);

                    foreach (var att in vlast)
                    {
                        // The end date is the day before obdobi, the last day of the previous
                        // month. For mes 3 it is the last day of month 2.
                        AlriDor.PracovniMista.AtributyPM.UkoncitVlastnost(
                            id_pracmist,
                            new OdmenySettingsPT().CisloVlastnostiProSablonu,
                            att.Id, att.Hodnota,
                            obdobi.AddDays(-1));

                        AlriDor.Data.ParametryPrikazu pars = new AlriDor.Data.ParametryPrikazu();

                        pars.Add(new AlriDor.Data.VelmeZo("idpm", System.Data.DbType.Int32, id_pracmist));
                        pars.Add(new AlriDor.Data.VelmeZo("sablona", System.Data.DbType.String, att.Hodnota));

                        // Also removes matching rows from pt_nast_sablon. The values go in as
                        // parameters rather than being concatenated into the SQL.
                        AlriDor.Data.SqlPrikaz.ExecuteNonQuery("delete from pt_nast_sablon where id_pracmist=@idpm and sablona=@sablona", true, pars);
                    }
                }
            }
            //v neexistuje, pridej
            foreach (string sabl in list_zatrz)
            {
                // Only keys with no loaded attribute are inserted, starting at obdobi with a null
                // end. Keys that already exist are left untouched.
                if(pmats.AtributyList.Where(aa=>aa.Hodnota == sabl).Count()==0)
                AlriDor.PracovniMista.AtributyPM.Insert(id_pracmist, new OdmenySettingsPT().CisloVlastnostiProSablonu, sabl, obdobi, null, ref chyba);
            }
            //return
            List<SablonaZatrzitko> data = new List<SablonaZatrzitko>();
            // The response lists only the sent keys, all Zatrzeno, in the order sent, with any
            // duplicates kept. A key the collection does not know gets a null SablonaNazev from
            // FirstOrDefault.
            foreach(string s in list_zatrz)
            {
                data.Add(new SablonaZatrzitko() { SablonaKey = s, Zatrzeno = true, SablonaNazev = (from a in new SablonaPTCollection() where a.NameId == s select a.Popisek).FirstOrDefault()  });
            }

            ResultSablony result = new ResultSablony();
            result.Data = data;

            return result;
        }

        [WebMethod(EnableSession = true)]
        public static ResultPolozkyVlastnosti GetSablonaDetail(int? id_pracmist, string sablona)
        {
            // A 0 from the client is treated the same as null and passed on as no record.
            if (id_pracmist == 0) id_pracmist = null;

            ResultPolozkyVlastnosti result = new ResultPolozkyVlastnosti();
            // Here the period comes from the current user's company period, not from any client
            // parameter.
            SablonaPT sbl = SablonaPT.Create(sablona, id_pracmist, AlriDor.Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(AlriDor.Globals.OsCisloAktUser));
            sbl.Load();

            foreach(PolozkaPT polozka in sbl.Polozky)
            {
                try
                {
                    result.Data.Add(
                        polozka.CreatePolozkaPTEditace(id_pracmist));
                }
                catch(Exception exc)
                {
                    // Wraps any failure with the item's NameId and keeps the original exception as
                    // InnerException, which stops the whole request.
                    throw new Exception("Při vytváření položky:" + polozka.NameId + ", došlo k chybě", exc);
                }
                
            }

            return result;
        }

        [WebMethod(EnableSession = true)]
        public static ResultPolozkyVlastnosti GetPolozkaSablony(int? id_pracmist, string sablona, string polozka)
        {
            if (id_pracmist == 0) id_pracmist = null;

            ResultPolozkyVlastnosti result = new ResultPolozkyVlastnosti();

            SablonaPT sbl = SablonaPT.Create(sablona, id_pracmist, AlriDor.Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(AlriDor.Globals.OsCisloAktUser));
            sbl.Load();

            // If no item matches polozka, FirstOrDefault returns null and the call on it throws
            // NullReferenceException.
            result.Data.Add(
                sbl.Polozky.Where(aa => aa.NameId == polozka).FirstOrDefault()
                .CreatePolozkaPTEditace(id_pracmist));

            return result;
        }

        [WebMethod(EnableSession = true)]
        public static ResultPolozkaVlastnostEditace UlozPolozkuPM(int id_pracmist, string sablona, string polozka, bool? edit, bool? zobraz)
        {
            ResultPolozkaVlastnostEditace result = new ResultPolozkaVlastnostEditace();
            SablonaPT sbl = SablonaPT.Create(sablona, id_pracmist, AlriDor.Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(AlriDor.Globals.OsCisloAktUser));

            // Passes null for the last two arguments, the arguments UlozPolozku uses for popisek
            // and width.
            sbl.Update(polozka, edit, zobraz, null, null);

            result.Data.Polozka = polozka;
            // Echoes the inputs back. A null edit or zobraz is reported as false, even though
            // Update received null.
            result.Data.Editovatelnost = edit.GetValueOrDefault();
            result.Data.Visible = zobraz.GetValueOrDefault();

            return result;
        }

        [WebMethod(EnableSession = true)]
        public static ResultPolozkaVlastnostEditace UlozPolozku(string sablona, string polozka, string popisek, string sirka)
        {
            ResultPolozkaVlastnostEditace result = new ResultPolozkaVlastnostEditace();
            SablonaPT sbl = SablonaPT.Create(sablona);

            int? width = null;
            int temp;
            // Width is taken only from a plain integer. "120" gives 120, while "12px" or an empty
            // string gives null.
            if (int.TryParse(sirka, out temp))
                width = temp;

            // Updates the item without a record and passes false for both flags together with the
            // new popisek and width.
            sbl.Update(polozka, false, false, popisek, width);

            result.Data.Polozka = polozka;
            result.Data.PopisekApp = popisek;
            result.Data.WidthApp = width;
           
            return result;
        }

        protected void grid_detail_Init(object sender, EventArgs e)
        {
            // Gives grid_detail an empty typed list as its source when it initialises.
            grid_detail.DataSource = new List<PolozkaPTEditace>();
        }

        protected void rcm_filtr_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
        {
            // Rebind raises grid_prirazeni_NeedDataSource again, which reads the new
            // SelectedValue.
            grid_prirazeni.Rebind();
        }
    } 
}
