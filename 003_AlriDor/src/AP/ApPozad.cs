/*
 * Loads and saves the items of one process (rows of adap_proc_p) for a web data source. Select
 * reads the parent process through ApProcesy.SelectOne to get its start date and to learn whether
 * the current or represented user is its superior or one of its two guarantors. It then builds one
 * DataTableApPozad row per item and adds display-only columns: a grouped category label, a joined
 * list of collaborators, a permission flag and a computed due date. Update writes the editable
 * fields of one item back by id_pol, after normalising the state and the day offset.
 */
using System;
using System.Web;
using System.ComponentModel;
// --------------------------
using AlriDor.Data;
using AlriDor.Funkce;
using System.Data;
using AlriDor.Obecne;

namespace AlriDor.AP
{
    /// <summary>
    /// Zajišťuje tisk polí šablon pozadků k vyplnění.
    /// </summary>
    [DataObject]
    public class ApPozad
    {
        /// <summary>
        /// Select veškerých záznamů konkrétní sady pozadků podle id_p.
        /// </summary>
        /// <param name="al_idproc"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTableApPozad Select(int al_idproc)
        {
            DataTableApPozad dt = new DataTableApPozad();

            // An id of 0 returns the empty table without running any query, so a bound control
            // just shows no rows.
            if (al_idproc == 0) return dt;

            DataTableApProcesy dtProc = ApProcesy.SelectOne(al_idproc);

            bool jsemNadrNeboGar;
            // jsemNadrNeboGar is decided once from the first process row and applies to every
            // item. It is true when the user's personal number matches osc_nadrizeny, osc_garant
            // or osc_garant2, checked in that order, and any one match gives the same result.
            if (Globals.OsCisloAktUserNeboZastupovany.Equals(dtProc.Rows[0]["osc_nadrizeny"]))
            {
                jsemNadrNeboGar = true;
            }
            else if (Globals.OsCisloAktUserNeboZastupovany.Equals(dtProc.Rows[0]["osc_garant"]))
            {
                jsemNadrNeboGar = true;
            }
            else if (Globals.OsCisloAktUserNeboZastupovany.Equals(dtProc.Rows[0]["osc_garant2"]))
            {
                jsemNadrNeboGar = true;
            }
            else
            {
                jsemNadrNeboGar = false;
            }

            DateTime datum1;
            // Start date of the process; each item's due date below is counted from it.
            datum1 = (DateTime)dtProc.Rows[0]["dat_zac"];

            // Ordering by id_sk first keeps the items of one category next to each other, which
            // the category grouping in the loop depends on.
            const string SQL_SELECT =
                "SELECT id_pol, id_sk, id_proc, typ, forma, id_osv, nazev, evaluace,"
                + " spolupr_zam, spolupr_lek, spolupr_ext, termin, dat_spln, termin_dny, vystup, pozn, "
                + " spolupr_zam2, spolupr_zam3, stav "
                + "FROM adap_proc_p "
                + "WHERE ( id_proc = @al_idproc ) "
                + "ORDER BY adap_proc_p.id_sk ASC, id_pol ASC";

            ParametryPrikazu parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "al_idproc", System.Data.DbType.Int32, al_idproc);

            using (IDataReader reader = SqlPrikaz.ExecuteReader(SQL_SELECT, ref parameters))
            {
                // These carry the previous row's category and its translated label across loop
                // iterations for the grouping below.
                string lastIdSk = "";
                string lastSkDisplay = "";
                while (reader.Read())
                {
                    DataRow drNew = dt.NewRow();
                    drNew["id_pol"] = GetNullOrData.GetDbInt32(reader, "id_pol");

                    string idSk = GetNullOrData.GetString(reader, "id_sk", true);
                    drNew["id_sk"] = idSk;

                    // Udělá se Rowspan v Id_sk – je to šikovné 
                    if (idSk.Equals(lastIdSk))
                    {
                        // A row that continues the previous category hides its category cell and
                        // reuses the stored label. For id_sk values 1, 1, 2 the visibility is
                        // true, false, true and the label lookup runs only twice.
                        drNew["id_sk_visible"] = false;
                        drNew["id_sk_display"] = lastSkDisplay;
                    }
                    else
                    {
                        drNew["id_sk_visible"] = true;
                        // For a new category the label is read from univ_cisel with id=75, matched
                        // on cislo, and then passed through Slovnik.GetPreklad for translation.
                        ParametryPrikazu parameters2 = new ParametryPrikazu
                        {
                            new VelmeZo("cislo", DbType.String, idSk)
                        };
                        lastSkDisplay = SqlPrikaz.ExecuteScalar<string>("SELECT vyznam FROM univ_cisel WHERE id=75 AND cislo = @cislo", "", ref parameters2);
                        lastSkDisplay = Slovnik.GetPreklad(lastSkDisplay);
                        drNew["id_sk_display"] = lastSkDisplay;
                    }
                    lastIdSk = idSk;

                    drNew["id_proc"] = GetNullOrData.GetDbInt32(reader, "id_proc");
                    drNew["typ"] = GetNullOrData.GetDbString(reader, "typ", true);
                    drNew["forma"] = GetNullOrData.GetDbString(reader, "forma", true);
                    string id_osv = GetNullOrData.GetString(reader, "id_osv", true);
                    drNew["id_osv"] = id_osv;
                    drNew["nazev"] = GetNullOrData.GetDbString(reader, "nazev", true);
                    drNew["evaluace"] = GetNullOrData.GetDbString(reader, "evaluace", true);

                    drNew["jsemNadrNeboGar"] = jsemNadrNeboGar;
                    // jsemSpolu starts equal to jsemNadrNeboGar and is raised to true below when
                    // the user is one of the three employee collaborators. The lecturer and
                    // external fields never affect it.
                    drNew["jsemSpolu"] = jsemNadrNeboGar;

                    // Spolupracuji
                    string spolupracuji = "";

                    // Each collaborator source appends to spolupracuji and adds a ", " separator
                    // only when text is already there. Two employees, a lecturer and external text
                    // give "A, B, L, X" with no leading comma. Employee names are formatted by
                    // Pracovnik.TitulPrijmeniJmeno.
                    object spolupr_zam = GetNullOrData.GetDbDecimal(reader, "spolupr_zam");
                    drNew["spolupr_zam"] = spolupr_zam;
                    if (spolupr_zam is decimal)
                    {
                        if (!spolupracuji.Equals("")) spolupracuji += ", ";
                        spolupracuji += AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno((decimal)spolupr_zam);
                        if (Globals.OsCisloAktUserNeboZastupovany.Equals((decimal)spolupr_zam))
                        {
                            drNew["jsemSpolu"] = true;
                        }

                    }
                    // spolupracuji - 2.zam
                    object spolupr_zam2 = GetNullOrData.GetDbDecimal(reader, "spolupr_zam2");
                    drNew["spolupr_zam2"] = spolupr_zam2;
                    if (spolupr_zam2 is decimal)
                    {
                        if (!spolupracuji.Equals("")) spolupracuji += ", ";
                        spolupracuji += AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno((decimal)spolupr_zam2);
                        if (Globals.OsCisloAktUserNeboZastupovany.Equals((decimal)spolupr_zam2))
                            drNew["jsemSpolu"] = true;
                    }
                    // spolupracuji - 3.zam
                    object spolupr_zam3 = GetNullOrData.GetDbDecimal(reader, "spolupr_zam3");
                    drNew["spolupr_zam3"] = spolupr_zam3;
                    if (spolupr_zam3 is decimal)
                    {
                        if (!spolupracuji.Equals("")) spolupracuji += ", ";
                        spolupracuji += AlriDor.Funkce.Pracovnik.TitulPrijmeniJmeno((decimal)spolupr_zam3);
                        if (Globals.OsCisloAktUserNeboZastupovany.Equals((decimal)spolupr_zam3))
                            drNew["jsemSpolu"] = true;
                    }
                    // lektor
                    object spolupr_lek = GetNullOrData.GetDbDecimal(reader, "spolupr_lek");
                    drNew["spolupr_lek"] = spolupr_lek;
                    if (spolupr_lek is decimal)
                    {
                        // The lecturer's name is looked up in lektori by cislo_lek and is added
                        // only when the lookup returns a non-empty string.
                        ParametryPrikazu parameters2 = new ParametryPrikazu
                        {
                            new VelmeZo("cislo", System.Data.DbType.Decimal, (decimal)spolupr_lek)
                        };
                        string lektorS = SqlPrikaz.ExecuteScalar<string>("SELECT lektor FROM lektori where cislo_lek = @cislo", ref parameters2);
                        if (!string.IsNullOrEmpty(lektorS))
                        {
                            if (!spolupracuji.Equals("")) spolupracuji += ", ";
                            spolupracuji += lektorS;
                        }
                    }

                    // externisté
                    object spolupr_ext = GetNullOrData.GetDbString(reader, "spolupr_ext", true);
                    drNew["spolupr_ext"] = spolupr_ext;
                    // External collaborators are free text and are appended only when the value is
                    // a non-empty string.
                    if (spolupr_ext is string && !((string)spolupr_ext).Equals(""))
                    {
                        if (!spolupracuji.Equals("")) spolupracuji += ", ";
                        spolupracuji += (string)spolupr_ext;
                    }

                    drNew["spolupracuji"] = spolupracuji;

                    drNew["termin"] = GetNullOrData.GetDbInt32(reader, "termin");
                    drNew["termin_dny"] = GetNullOrData.GetDbInt32(reader, "termin_dny");

                    // A null month or day offset counts as 0. With termin 2 and termin_dny 5 the
                    // due date is the process start plus two months and then five days; with both
                    // null it is the start date itself. Months are added before days, which
                    // changes the result near month ends.
                    int termin = drNew["termin"].Equals(DBNull.Value) ? 0 : (int)drNew["termin"];
                    int termin_dny = drNew["termin_dny"].Equals(DBNull.Value) ? 0 : (int)drNew["termin_dny"];
                    DateTime datum4 = datum1.AddMonths(termin).AddDays(termin_dny);
                    drNew["termin_date"] = datum4;

                    drNew["vystup"] = GetNullOrData.GetDbString(reader, "vystup", true);
                    drNew["pozn"] = GetNullOrData.GetDbString(reader, "pozn", true);

                    drNew["stav"] = GetNullOrData.GetDbString(reader, "stav");
                    drNew["dat_spln"] = GetNullOrData.GetDbDateTime(reader, "dat_spln");

                    dt.Rows.Add(drNew);
                }
                reader.Close();
            } 


            return dt;

        }

        /// <summary>
        /// Update konkrétní stránky/záznamu pozadku.
        /// </summary>
        /// <param name="original_id_pol"></param>
        /// <param name="forma"></param>
        /// <param name="evaluace"></param>
        /// <param name="vystup"></param>
        /// <param name="termin"></param>
        /// <param name="termin_dny"></param>
        /// <param name="stav"></param>
        /// <param name="dat_spln"></param>
        /// <param name="pozn"></param>
        /// <param name="spolupr_zam"></param>
        /// <param name="spolupr_zam2"></param>
        /// <param name="spolupr_zam3"></param>
        /// <param name="spolupr_lek"></param>
        /// <param name="spolupr_ext"></param>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public void Update(int original_id_pol, string forma, string evaluace, string vystup, int? termin, int? termin_dny, string stav,
            DateTime? dat_spln, string pozn,
            decimal? spolupr_zam, decimal? spolupr_zam2, decimal? spolupr_zam3, decimal? spolupr_lek, string spolupr_ext)
        {
            // A completion date with no state given marks the item with state "s"; a state that is
            // passed in is kept as it is.
            if (dat_spln != null && string.IsNullOrEmpty(stav))
                stav = "s";

            // A day offset of 0 is stored as null, and Select reads null back as 0, so the due
            // date stays the same.
            if (termin_dny != null && termin_dny == 0)
                termin_dny = null;

            // Only these columns change, so id_sk, id_proc, typ, id_osv and nazev are never
            // touched here. The first employee collaborator is bound under the name spolupr_zam1,
            // while its column is spolupr_zam.
            const string SqlUpdateProc = "update adap_proc_p set forma=@forma, evaluace=@evaluace, vystup=@vystup, termin=@termin, termin_dny=@termin_dny, stav=@stav, dat_spln=@dat_spln, pozn=@pozn, spolupr_zam=@spolupr_zam1, spolupr_zam2=@spolupr_zam2, spolupr_zam3=@spolupr_zam3, spolupr_lek=@spolupr_lek, spolupr_ext=@spolupr_ext"
                + " WHERE id_pol = @id_pol";

            ParametryPrikazu parameters = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parameters, "forma", System.Data.DbType.String, forma);
            SqlPrikaz.AddInParametr(parameters, "evaluace", System.Data.DbType.String, evaluace);
            SqlPrikaz.AddInParametr(parameters, "vystup", System.Data.DbType.String, vystup);
            SqlPrikaz.AddInParametr(parameters, "termin", System.Data.DbType.Int32, termin);
            SqlPrikaz.AddInParametr(parameters, "termin_dny", System.Data.DbType.Int32, termin_dny);
            SqlPrikaz.AddInParametr(parameters, "stav", System.Data.DbType.String, stav);
            SqlPrikaz.AddInParametr(parameters, "dat_spln", System.Data.DbType.DateTime, dat_spln);
            SqlPrikaz.AddInParametr(parameters, "pozn", System.Data.DbType.String, pozn);
            SqlPrikaz.AddInParametr(parameters, "id_pol", System.Data.DbType.Int32, original_id_pol);

            SqlPrikaz.AddInParametr(parameters, "spolupr_zam1", System.Data.DbType.Decimal, spolupr_zam);
            SqlPrikaz.AddInParametr(parameters, "spolupr_zam2", System.Data.DbType.Decimal, spolupr_zam2);
            SqlPrikaz.AddInParametr(parameters, "spolupr_zam3", System.Data.DbType.Decimal, spolupr_zam3);
            SqlPrikaz.AddInParametr(parameters, "spolupr_lek", System.Data.DbType.Decimal, spolupr_lek);
            SqlPrikaz.AddInParametr(parameters, "spolupr_ext", System.Data.DbType.String, spolupr_ext);

            SqlPrikaz.ExecuteNonQuery(SqlUpdateProc, ref parameters, true);
        }
    }

}
