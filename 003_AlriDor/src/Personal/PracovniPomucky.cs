using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Xml.XPath;
using System.Text;
using System.Windows.Forms;
using System.Data.SqlClient;
using Telerik.Web.UI;

using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.PracovniMista;

namespace AlriDor.Personal
{
    /// <summary>
    /// Summary description for PracovniPomucky
    /// </summary>
    [System.ComponentModel.DataObject(true)]
    public class PracovniPomucky
    {
        /// <summary>
        /// _cisPom, _pohl and _idPM are set by UdajeZamestnance and read afterwards by
        /// VydaneZamestnanci, NarokZamestnance and the helpers they call. A new instance starts
        /// with _idPM null and _pohl as the default char. When UdajeZamestnance finds no row, the
        /// values from an earlier call on the same instance stay in place.
        /// </summary>
        short _cisPom;
        char _pohl;
        int? _idPM;
        DateTime mezDat;

        /// <summary>
        /// Sets mezDat to today's date with a zero time part. No other field is initialised here.
        /// </summary>
        public PracovniPomucky()
        {
            this.mezDat = DateTime.Today;
        }

        /// <summary>
        /// vytáhnutí pohlaví a prac. místa zaměstnance, aby se v evidenci zobrazovalo jen náležité množství pracovních pomůcek - vytáhne pohlaví a pracovní místo zaměstnance
        /// </summary>
        private void UdajeZamestnance(decimal aOsCislo, short aCisloPom)
        {
            // The pomer number is stored first, so _cisPom is set even when the query below
            // returns no row.
            this._cisPom = aCisloPom;
            string rc;

            // Joins prac_pom with pracovnici on os_cislo for the one os_cislo and cislo_pom pair.
            // Both values are numbers written into the SQL text.
            string sqlS = "SELECT z.rodne_cislo, ppv.vykaz, ppv.id_pracmist FROM prac_pom ppv, pracovnici z" +
                " WHERE ppv.os_cislo = " + aOsCislo +
                " AND ppv.cislo_pom = " + this._cisPom +
                " AND ppv.os_cislo = z.os_cislo";

            using (IDataReader drS = SqlPrikaz.ExecuteReader(sqlS))
            {
                // Only the first row is read. With no row, _idPM and _pohl keep whatever they held
                // before.
                if (drS.Read())
                {
                    // A NULL id_pracmist leaves _idPM null. NarokZamestnance then returns an empty
                    // table when VydejBezNaroku is off.
                    _idPM = GetNullOrData.GetInt32(drS, "id_pracmist");
                    rc = GetNullOrData.GetString(drS, "rodne_cislo");
                    // An empty or missing rodne_cislo falls to 'm'. F_RodneCislo.Zena is only
                    // called on a non-empty value.
                    if (!string.IsNullOrEmpty(rc) && F_RodneCislo.Zena(rc))
                        this._pohl = 'z';
                    else
                        this._pohl = 'm';
                }
                drS.Close();
            }

        }
        /// <summary>
        /// Overload for the employee held in Globals.OsCislo.
        /// </summary>
        private void UdajeZamestnance(short aCisPom)
        {
            UdajeZamestnance(Globals.OsCislo, aCisPom);
        }

        /// <summary>
        /// čísla pomeru zaměstnance
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable CislaPomeru()
        {
            // Lists every cislo_pom of Globals.OsCislo in reader order, one row each, in a single
            // short column named cis_pom. An employee with no prac_pom rows yields an empty table
            // that still has that column.
            string sqlS = "SELECT cislo_pom FROM prac_pom WHERE os_cislo = " + Globals.OsCislo;
            DataTable dtblCisPom = new DataTable();
            short cisPom;

            dtblCisPom.Columns.Add("cis_pom", typeof(short));

            using (IDataReader drS = SqlPrikaz.ExecuteReader(sqlS))
            {
                while (drS.Read())
                {
                    cisPom = (short)GetNullOrData.GetDbInt16(drS, "cislo_pom");
                    dtblCisPom.Rows.Add(new object[] { cisPom });
                }
                drS.Close();
            }
            return dtblCisPom;
        }
        /// <summary>
        /// pomůcky jež jsou přiděleny zaměstnanci
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable VydaneZamestnanci(short cisPom, bool chckBox)
        {
            // Delegates with Globals.OsCislo as the employee.
            return VydaneZamestnanci(Globals.OsCislo, cisPom, chckBox);
        }

        /// <summary>
        /// pomůcky jež jsou přiděleny zaměstnanci
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable VydaneZamestnanci(decimal os_cislo, short cisPom, bool chckBox)
        {
            // Fills _pohl, used for the size lookups below, and _idPM. This call goes through the
            // overload that reads Globals.OsCislo rather than the os_cislo argument.
            UdajeZamestnance(cisPom);

            // Joins each pomu_zam row with its pomu catalogue row to get jednotka and vracet.
            // Several reads below use column ordinals, so this select list order matters: 1 is
            // cis_pomucky, 2 cis_pol, 3 id_vyd, 6 dat_vyd and 9 uzivatel.
            string sql = "SELECT a.sklad,a.cis_pomucky,a.cis_pol,a.id_vyd,a.pocet,a.perioda,a.dat_vyd,a.dat_vrac,a.dat_stor,a.uzivatel,"
                         + "a.id_cis1,a.id_pol1,a.vel1, a.poznamka poznamka,a.cena cena, "
                         + "a.id_cis2,a.id_pol2,a.vel2,c.jednotka,c.vracet,a.znacka,a.model,a.inv_cislo, a.vyr_cislo, a.pomu_pozn, a.duv_vrac, "
                         + "a.prev_na_os_cislo, a.prev_na_cislo_pom,a.cena, a.sklad_vrac "
                         + "FROM pomu_zam a, pomu c "
                         + "WHERE a.cis_pomucky = c.cis_pomucky "
                         + "AND a.os_cislo = @os_cislo "
                         + "AND a.cislo_pom = @cislo_pom";
            // VelmeZoOsCislo and VelmeZoCisloPom supply @os_cislo and @cislo_pom, so both filters
            // travel as parameters.
            ParametryPrikazu param = new ParametryPrikazu()
            {
                new VelmeZoOsCislo(os_cislo),
                new VelmeZoCisloPom(cisPom)
            };

            // Result schema for the caller. The trailing numbers are position notes and skip some
            // values. The code below addresses these columns only by name.
            DataTable dtblPom = new DataTable("pomzam");
            dtblPom.Columns.Add("sklad", typeof(string));               //0
            dtblPom.Columns.Add("cis_pomucky", typeof(string));         //1
            dtblPom.Columns.Add("pomucka", typeof(string));             //2
            dtblPom.Columns.Add("cis_pol", typeof(int));                //3
            dtblPom.Columns.Add("id_vyd", typeof(int));                 //4
            dtblPom.Columns.Add("jednotka", typeof(string));            //5
            dtblPom.Columns.Add("pocet", typeof(int));                  //6
            dtblPom.Columns.Add("dat_exp", typeof(DateTime));           //7
            dtblPom.Columns.Add("cena", typeof(Decimal));               //8
            dtblPom.Columns.Add("perioda", typeof(int));                //9
            dtblPom.Columns.Add("dat_vyd", typeof(DateTime));           //10
            dtblPom.Columns.Add("dat_vrac", typeof(DateTime));          //11
            dtblPom.Columns.Add("dat_stor", typeof(DateTime));          //12
            dtblPom.Columns.Add("uziv", typeof(string));                //13
            dtblPom.Columns.Add("vracet", typeof(string));              //14
            dtblPom.Columns.Add("vel1", typeof(string));                //15
            dtblPom.Columns.Add("vel2", typeof(string));                //16
            dtblPom.Columns.Add("inv_cislo", typeof(string));           //19
            dtblPom.Columns.Add("vyr_cislo", typeof(string));           //20
            dtblPom.Columns.Add("duv_cis", typeof(string));             //21
            dtblPom.Columns.Add("duv_text", typeof(string));            //22
            dtblPom.Columns.Add("prevod", typeof(string));              //23
            dtblPom.Columns.Add("prevod_jm", typeof(string));           //24
            dtblPom.Columns.Add("cislo_pomu", typeof(int));             //25
            dtblPom.Columns.Add("pomucka_nazev", typeof(string));       //26
            dtblPom.Columns.Add("sklad_vrac", typeof(string));          //27
            dtblPom.Columns.Add("znacka", typeof(string));              //28
            dtblPom.Columns.Add("model", typeof(string));               //29
            dtblPom.Columns.Add("pomu_pozn", typeof(string));           //30
            dtblPom.Columns.Add("poznamka", typeof(string));            //32
            

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, param))
            {
                while (dr.Read())
                {
                    object item;
                    DataRow row_pomZam = dtblPom.NewRow();

                    row_pomZam["sklad"] = GetNullOrData.GetDbString(dr, "sklad");

                    row_pomZam["cis_pomucky"] = GetNullOrData.GetDbString(dr, 1);

                    row_pomZam["cis_pol"] = GetNullOrData.GetDbInt32(dr, 2);
                    row_pomZam["id_vyd"] = GetNullOrData.GetDbInt32(dr, 3);
                    row_pomZam["pocet"] = GetNullOrData.GetDbInt32(dr, "pocet");
                    row_pomZam["perioda"] = 0;
                    row_pomZam["dat_vyd"] = GetNullOrData.GetDbDateTime(dr, 6);
                    row_pomZam["dat_vrac"] = GetNullOrData.GetDbDateTime(dr, "dat_vrac");
                    row_pomZam["dat_stor"] = GetNullOrData.GetDbDateTime(dr, "dat_stor");
                    row_pomZam["uziv"] = GetNullOrData.GetDbString(dr, 9);
                    row_pomZam["inv_cislo"] = GetNullOrData.GetDbString(dr, "inv_cislo", true);
                    row_pomZam["vyr_cislo"] = GetNullOrData.GetDbString(dr, "vyr_cislo", true);

                    row_pomZam["poznamka"] = GetNullOrData.GetDbString(dr, "poznamka", true);

                    row_pomZam["duv_cis"] = GetNullOrData.GetDbString(dr, "duv_vrac");

                    // Any exception while reading sklad_vrac is swallowed and the column becomes
                    // DBNull, so a failure on this one column does not abort the whole listing.
                    try
                    {
                        row_pomZam["sklad_vrac"] = GetNullOrData.GetDbString(dr, "sklad_vrac", true);
                    }
                    catch
                    {
                        row_pomZam["sklad_vrac"] = DBNull.Value;
                    }

                    // A separate parameterised query per row looks up vyznam in univ_cisel list 81
                    // for the trimmed duv_cis. A DBNull duv_cis becomes an empty string through
                    // ToString before the lookup.
                    ParametryPrikazu paramDuv = new ParametryPrikazu();
                    SqlPrikaz.AddInParametr(paramDuv, "cislo", DbType.String, row_pomZam["duv_cis"].ToString().Trim());
                    string dtxt = (string) SqlPrikaz.ExecuteScalar("SELECT vyznam FROM univ_cisel "
                        + "WHERE id=81 "
                        + "AND cislo= @cislo", paramDuv);

                    row_pomZam["duv_text"] = dtxt;

                    // Missing transfer targets read as -1 through the default argument, so -1
                    // marks that there is no transfer. Only when both os_cislo and cislo_pom are
                    // present is prevod filled. For example, 1234 and 2 give "1234/2", and
                    // prevod_jm gets the name from Pracovnik.OsCisloPrijmeniJmeno.
                    int? prevOsCislo = new int?(GetNullOrData.GetInt32(dr, "prev_na_os_cislo", -1));
                    int? prevCisPom = new int?(GetNullOrData.GetInt32(dr, "prev_na_cislo_pom", -1));
                    

                    if (prevOsCislo != -1 && prevCisPom != -1)
                    {
                        row_pomZam["prevod"] = prevOsCislo.ToString() + "/" + prevCisPom.ToString();

                        string jm = Funkce.Pracovnik.OsCisloPrijmeniJmeno((decimal)prevOsCislo);
                        row_pomZam["prevod_jm"] = jm;
                    }
                    else
                    {
                        // prevod_jm stays DBNull in this branch.
                        row_pomZam["prevod"] = "";
                    }

                    // jednotka holds a code. _MJ maps it to its univ_cisel list 10 text, or to an
                    // empty string when unknown. NULL is passed in as an empty code because _MJ
                    // trims its argument.
                    item = GetNullOrData.GetDbString(dr, "jednotka");
                    string ejm;
                    if (item == DBNull.Value)
                        ejm = "";
                    else
                        ejm = ((string)item);

                    ejm = _MJ(ejm);
                    row_pomZam["jednotka"] = ejm;

                    // vracet defaults to "n" when the catalogue value is NULL.
                    string tmp = GetNullOrData.GetString(dr, "vracet");
                    if (tmp == null)
                        row_pomZam["vracet"] = "n";
                    else
                        row_pomZam["vracet"] = tmp;

                    row_pomZam["cena"] = GetNullOrData.GetDbDecimal(dr, "cena");



                    string dr2;
                    //cislopomu
                    ParametryPrikazu paramPom = new ParametryPrikazu();
                    // Another per-row query fetches the catalogue nazev. pomucka_nazev keeps the
                    // bare name, and pomucka becomes "cis_pomucky - nazev", for example "0042 -
                    // X". Other methods later split that form at the first '-'.
                    SqlPrikaz.AddInParametr(paramPom, "cis_pomucky", DbType.String, row_pomZam["cis_pomucky"].ToString().Trim());
                    dr2 = ((string)SqlPrikaz.ExecuteScalar("SELECT nazev FROM pomu WHERE cis_pomucky = @cis_pomucky", paramPom));
                    row_pomZam["pomucka_nazev"] = dr2;
                    dr2 = row_pomZam["cis_pomucky"].ToString().Trim() + " - " + dr2;
                    row_pomZam["pomucka"] = dr2;

                    // velikosti
                    short id_c1 = -1;
                    // Size ids start at -1 and stay there when the column is NULL. _najdiVelikost
                    // returns an empty string whenever no pomu_cis_detail row matches the pair it
                    // gets.
                    short id_c2 = -1;
                    short id_p1 = -1;
                    short id_p2 = -1;

                    item = GetNullOrData.GetDbInt16(dr, "id_cis1");
                    if (item != DBNull.Value)
                        id_c1 = ((short)item);

                    item = GetNullOrData.GetDbInt16(dr, "id_pol1");
                    if (item != DBNull.Value)
                        id_p1 = ((short)item);

                    item = GetNullOrData.GetDbInt16(dr, "id_cis2");
                    if (item != DBNull.Value)
                        id_c2 = ((short)item);

                    item = GetNullOrData.GetDbInt16(dr, "id_pol2");
                    if (item != DBNull.Value)
                        id_p2 = ((short)item);

                    // vel1 and vel2 become the trimmed hod_pol texts for the (id_cis, id_pol)
                    // pairs stored on the issue row itself, not the employee's current sizes.
                    row_pomZam["vel1"] = _najdiVelikost(id_c1, id_p1, _pohl);
                    row_pomZam["vel2"] = _najdiVelikost(id_c2, id_p2, _pohl);

                    int icisPom = 0;
                    // cislo_pomu is the numeric form of cis_pomucky. int.TryParse accepts
                    // surrounding spaces, and a non-numeric item number stores 0.
                    if (int.TryParse(row_pomZam["cis_pomucky"].ToString(), out icisPom))
                        row_pomZam["cislo_pomu"] = icisPom;
                    else
                        row_pomZam["cislo_pomu"] = 0;

                    // znacka, model and pomu_pozn are copied only in unique-attribute mode;
                    // otherwise they remain DBNull in the row.
                    if (Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
                    {
                        row_pomZam["znacka"] = GetNullOrData.GetDbString(dr, "znacka");
                        row_pomZam["model"] = GetNullOrData.GetDbString(dr, "model");
                        row_pomZam["pomu_pozn"] = GetNullOrData.GetDbString(dr, "pomu_pozn");
                    }

                    // DBNull dates convert to empty strings, which is what the filter below tests.
                    string datSt = row_pomZam["dat_stor"].ToString();
                    string datVr = row_pomZam["dat_vrac"].ToString();

                    // chckBox true keeps every row. False keeps only rows whose dat_vrac and
                    // dat_stor are both NULL, judged through the empty strings above.
                    if (chckBox)
                    {
                        dtblPom.Rows.Add(row_pomZam);
                    }
                    else
                    {
                        if (datVr == "" && datVr == "" && datSt == "")
                            dtblPom.Rows.Add(row_pomZam);
                    }
                }

                dr.Close();
            }
            return dtblPom;
        }

        /// <summary>
        /// Nárok zaměstnance na pracovní pomůcky
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable NarokZamestnance(short cisPom)
        {
            // Delegates with Globals.OsCislo as the employee.
            return NarokZamestnance(Globals.OsCislo, cisPom);
        }

        /// <summary>
        /// Nárok zaměstnance na pracovní pomůcky
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable NarokZamestnance(decimal osCislo, short cisPom)
        {
            int pomuVyd = 0;
            decimal cena = 0;
            // Loads _idPM and _pohl for this employee and pomer before any branch reads them.
            UdajeZamestnance(osCislo, cisPom);

            // This column layout is written by both branches and by _doplnData and _bezNaroku,
            // which address these names. The expanded table at the end repeats it with cis_pol
            // added.
            DataTable tablePomu = new DataTable("pomnarok");
            tablePomu.Columns.Add("id", typeof(int));
            tablePomu.Columns.Add("cis_pomucky", typeof(string));
            tablePomu.Columns.Add("pomucka", typeof(string));
            tablePomu.Columns.Add("mer_jedn", typeof(string));
            tablePomu.Columns.Add("narok", typeof(int));
            tablePomu.Columns.Add("perioda", typeof(short));
            tablePomu.Columns.Add("posl_vyd", typeof(DateTime));
            tablePomu.Columns.Add("nasl_vyd", typeof(DateTime));
            tablePomu.Columns.Add("sklad", typeof(string));
            tablePomu.Columns.Add("akt_mn", typeof(string));
            tablePomu.Columns.Add("vyd_mn", typeof(decimal));
            tablePomu.Columns.Add("vel1", typeof(string));
            tablePomu.Columns.Add("vel2", typeof(string));
            tablePomu.Columns.Add("cena", typeof(decimal));
            tablePomu.Columns.Add("cislo_pomu", typeof(int));
            tablePomu.Columns.Add("datum_zmeny", typeof(DateTime));
            tablePomu.Columns.Add("pomucka_nazev", typeof(string));
            tablePomu.Columns.Add("znacka", typeof(string));
            tablePomu.Columns.Add("model", typeof(string));
            tablePomu.Columns.Add("inv_cislo", typeof(string));
            tablePomu.Columns.Add("vyr_cislo", typeof(string));
            tablePomu.Columns.Add("pomu_pozn", typeof(string));

            // VydejBezNaroku is a session flag. Off builds rows from the workplace entitlement
            // plus the employee's own sizes; on lists what _bezNaroku returns.
            if (!VydejBezNaroku)
            {
                #region VydejBezNaroku nezaškrtnuta

                // Without a workplace id, the empty table is returned at once, before the
                // per-sklad expansion at the end, so this result lacks the cis_pol column even in
                // unique-attribute mode.
                if (_idPM == null)
                    return tablePomu;
                // Adds one row per workplace entitlement valid today.
                _pomuckyZPracMist(_idPM.Value, DateTime.Today, tablePomu);

                foreach (DataRow row in tablePomu.Rows)
                {
                    // cis_pomucky comes from the workplace attribute. It is trimmed here, with
                    // null treated as empty.
                    string pom = (GetNullOrData.GetString(row["cis_pomucky"])?.Trim() ?? string.Empty);
                    // 'a' selects pomu_vel_zam rows with z_pm 'a'. _doplnData writes the bare name
                    // into pomucka, so the next two lines rebuild the "cis - name" form after it.
                    _doplnData(osCislo, cisPom, pom, _pohl, 'a', row);
                    row["pomucka_nazev"] = row["pomucka"];
                    row["pomucka"] = row["cis_pomucky"]?.ToString() + " - " + row["pomucka"]?.ToString();

                    int icisPom = 0;
                    if (int.TryParse(row["cis_pomucky"].ToString(), out icisPom))
                        row["cislo_pomu"] = icisPom;
                    else
                        row["cislo_pomu"] = 0;

                    //poslední výdej
                    DateTime? posl_vyd = _posledniVydej(osCislo, cisPom, row["cis_pomucky"].ToString());
                    // Latest open issue date, or DBNull when there is none.
                    row["posl_vyd"] = posl_vyd == null ? DBNull.Value : (object)posl_vyd;

                    //příští výdej
                    string strPer = row["perioda"].ToString();
                    // perioda arrives as text from the workplace attribute. Empty text means 0,
                    // which makes _dalsiVydej return null.
                    short perioda = 0;
                    if (string.IsNullOrEmpty(strPer) == false)
                        perioda = Convert.ToInt16(strPer);
                    DateTime? nasl_vyd = _dalsiVydej(posl_vyd, perioda);
                    row["nasl_vyd"] = nasl_vyd == null ? DBNull.Value : (object)nasl_vyd;

                    // The price comes from the pomu catalogue. A price of 0 is stored as DBNull
                    // rather than 0.
                    ParametryPrikazu paramCena = new ParametryPrikazu();
                    SqlPrikaz.AddInParametr(paramCena, "cis_pomucky", DbType.String, pom);
                    using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT cena FROM pomu WHERE cis_pomucky = @cis_pomucky", paramCena))
                    {
                        while (dr.Read())
                            cena = GetNullOrData.GetDecimal(dr, "cena", 0);
                        dr.Close();
                    }

                    if (cena != 0)
                        row["cena"] = cena;
                    else
                        row["cena"] = DBNull.Value;
                }

                /* Nezašrktuto "bez náruku"           
                 * Zde by se měly doplnit "vlastní velikosti" */
                string sql = "SELECT cis_pomucky, id_cis1, id_pol1, id_cis2, id_pol2, pocet, perioda, datum_zmeny"
                    + " FROM pomu_vel_zam"
                    + " WHERE os_cislo = " + osCislo + " AND cislo_pom = " + cisPom + " AND z_pm = 'n' AND pouzit = 'a'";
                // Adds the employee's own size rows that are not tied to the workplace (z_pm 'n')
                // and are marked pouzit 'a'. os_cislo and cisPom are numbers written into the
                // text.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                {
                    while (dr.Read())
                    {
                        // Column 1 is id_cis1, so rows without a first size list are skipped
                        // entirely.
                        if(!dr.IsDBNull(1))
                        {
                            // kontrola vlasních velikostí
                            DataRow velRow = tablePomu.NewRow();
                            string velCisPomu = GetNullOrData.GetString(dr, "cis_pomucky", true);
                            // Missing size-list ids become -1, which skips the hod_pol lookups
                            // below.
                            short idc1 = GetNullOrData.GetInt16(dr, "id_cis1", -1);
                            short idc2 = GetNullOrData.GetInt16(dr, "id_cis2", -1);
                            var perioda0 = GetNullOrData.GetInt16(dr, "perioda");
                            // pocet from pomu_vel_zam becomes the narok of this row; a missing
                            // value means 0.
                            pomuVyd = GetNullOrData.GetInt32(dr, "pocet", 0);
                            string velik1 = "";
                            string velik2 = "";

                            ParametryPrikazu paramPomu = new ParametryPrikazu();
                            SqlPrikaz.AddInParametr(paramPomu, "cis_pomucky", DbType.String, velCisPomu);
                            // Name and price are fetched with the same parameter set, bound to
                            // this row's item number.
                            string pom = (string)SqlPrikaz.ExecuteScalar("SELECT nazev FROM pomu WHERE cis_pomucky = @cis_pomucky", paramPomu);

                            using (IDataReader dr2 = SqlPrikaz.ExecuteReader("SELECT cena FROM pomu WHERE cis_pomucky = @cis_pomucky", paramPomu))
                            {
                                while (dr2.Read())
                                    cena = GetNullOrData.GetDecimal(dr2, "cena", 0);
                                dr2.Close();
                            }

                            if (cena != 0)
                                velRow["cena"] = cena;
                            else
                                velRow["cena"] = DBNull.Value;

                            velRow["pomucka_nazev"] = pom;
                            pom = velCisPomu + " - " + pom;
                            // The hod_pol text is looked up only when both the list id and id_pol
                            // are present. Otherwise the size stays an empty string.
                            if (idc1 != -1)
                            {
                                short? id_pol1 = GetNullOrData.GetInt16(dr, "id_pol1");
                                if (id_pol1 != null)
                                    velik1 = (string)SqlPrikaz.ExecuteScalar("SELECT hod_pol FROM pomu_cis_detail WHERE id_cis = " + idc1 + " AND id_pol = " + id_pol1);
                            }
                            if (idc2 != -1)
                            {
                                short? id_pol2 = GetNullOrData.GetInt16(dr, "id_pol2");
                                if (id_pol2 != null)
                                    velik2 = (string)SqlPrikaz.ExecuteScalar("SELECT hod_pol FROM pomu_cis_detail WHERE id_cis = " + idc2 + " AND id_pol = " + id_pol2);
                            }
                            velRow["pomucka"] = pom;
                            velRow["vel1"] = velik1;
                            velRow["vel2"] = velik2;
                            velRow["narok"] = pomuVyd;
                            velRow["perioda"] = perioda0;
                            DateTime? date = GetNullOrData.GetDateTime(dr, "datum_zmeny");
                            velRow["datum_zmeny"] = date == null ? DBNull.Value : (object)date;


                            int icisPom = 0;
                            if (int.TryParse(velCisPomu, out icisPom))
                                velRow["cislo_pomu"] = icisPom;
                            else
                                velRow["cislo_pomu"] = 0;

                            // Runs after the values above and replaces pomucka, pomucka_nazev,
                            // vel1, vel2, mer_jedn and datum_zmeny in velRow. For these rows,
                            // pomucka therefore ends as the bare catalogue name, and the sizes
                            // come from the z_pm 'n' pomu_vel_zam row through _urciVelikost.
                            _doplnData(osCislo, cisPom, velCisPomu, _pohl, 'n', velRow);

                            DateTime? posl_vyd = _posledniVydej(osCislo, cisPom, velCisPomu);
                            velRow["posl_vyd"] = posl_vyd == null ? DBNull.Value : (object)posl_vyd;
                            // The stored perioda feeds the next-issue date exactly as for
                            // workplace rows.
                            DateTime? nasl_vyd = _dalsiVydej(posl_vyd, (short)velRow["perioda"]);
                            velRow["nasl_vyd"] = nasl_vyd == null ? DBNull.Value : (object)nasl_vyd;
                            tablePomu.Rows.Add(velRow);
                        }
                    }
                    dr.Close();
                }
                #endregion
            }
            else
            {
                #region VydejBezNaroku zaškrtnuta

                // With VydejBezNaroku on, the rows are catalogue or sklad items, independent of
                // the workplace.
                _bezNaroku(DateTime.Today, tablePomu, osCislo, cisPom);

                #endregion
            }

            // In unique-attribute mode the result is rebuilt with one row per matching current
            // pomu_sklad row. Each row carries cis_pol, the sklad quantities and the unique
            // attributes.
            if (Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
            {                

                DataTable tablePomuSkla = new DataTable("pomnarok");
                tablePomuSkla.Columns.Add("id", typeof(int));
                tablePomuSkla.Columns.Add("cis_pomucky", typeof(string));
                tablePomuSkla.Columns.Add("cis_pol", typeof(int));
                tablePomuSkla.Columns.Add("pomucka", typeof(string));
                tablePomuSkla.Columns.Add("mer_jedn", typeof(string));
                tablePomuSkla.Columns.Add("narok", typeof(int));
                tablePomuSkla.Columns.Add("perioda", typeof(short));
                tablePomuSkla.Columns.Add("posl_vyd", typeof(DateTime));
                tablePomuSkla.Columns.Add("nasl_vyd", typeof(DateTime));
                tablePomuSkla.Columns.Add("sklad", typeof(string));
                tablePomuSkla.Columns.Add("akt_mn", typeof(string));
                tablePomuSkla.Columns.Add("vyd_mn", typeof(decimal));
                tablePomuSkla.Columns.Add("vel1", typeof(string));
                tablePomuSkla.Columns.Add("vel2", typeof(string));
                tablePomuSkla.Columns.Add("cena", typeof(decimal));
                tablePomuSkla.Columns.Add("cislo_pomu", typeof(int));
                tablePomuSkla.Columns.Add("datum_zmeny", typeof(DateTime));
                tablePomuSkla.Columns.Add("pomucka_nazev", typeof(string));
                tablePomuSkla.Columns.Add("znacka", typeof(string));
                tablePomuSkla.Columns.Add("model", typeof(string));
                tablePomuSkla.Columns.Add("inv_cislo", typeof(string));
                tablePomuSkla.Columns.Add("vyr_cislo", typeof(string));
                tablePomuSkla.Columns.Add("pomu_pozn", typeof(string));


                foreach (DataRow row in tablePomu.Rows)
                {
                    // cislo_pomu (0 for non-numeric numbers) is the value compared with
                    // pomu_sklad.cis_pomucky, and only rows with dat_znepl NULL count.
                    string cisPomuck = row["cislo_pomu"] + "";
                    ParametryPrikazu paramSk = new ParametryPrikazu();
                    string sqlsk = "select * from pomu_sklad where cis_pomucky = " + cisPomuck + " AND dat_znepl is null";
                    // An empty size in the row matches only pomu_sklad rows whose size is NULL. A
                    // filled size is matched exactly through a parameter.
                    if (!string.IsNullOrEmpty(row["vel1"].ToString().Trim()))
                    {
                        sqlsk += " AND vel1 = @vel1";
                        SqlPrikaz.AddInParametr(paramSk, "vel1", DbType.String, row["vel1"].ToString().Trim());
                    }
                    else
                        sqlsk += " AND vel1 is null ";
                    if (!string.IsNullOrEmpty(row["vel2"].ToString().Trim()))
                    {
                        sqlsk += " AND vel2 = @vel2";
                        SqlPrikaz.AddInParametr(paramSk, "vel2", DbType.String, row["vel2"].ToString().Trim());
                    }
                    else
                        sqlsk += " AND vel2 is null ";

                    DataTable tableSklad = SqlPrikaz.ExecuteCommand(sqlsk, ref paramSk);

                    int skladRows = tableSklad.Rows.Count;

                    #region VydejBezNaroku
                    // With VydejBezNaroku on, _bezNaroku can yield several rows for one item. If
                    // the item of the first matching pomu_sklad row is already in the result, this
                    // row adds nothing, so each item is expanded once.
                    if (VydejBezNaroku && skladRows > 0)
                    {
                        foreach (var tScan in tablePomuSkla.Rows)
                        {
                            if (((DataRow)tScan)["cis_pomucky"].ToString().Trim() == tableSklad.Rows[0]["cis_pomucky"].ToString().Trim())
                            {
                                skladRows = 0;
                            }
                        }
                    }
                    #endregion

                    // Rows with no matching pomu_sklad row produce no output row at all.
                    for (int skRrow = 0; skladRows > skRrow; skRrow++)
                    {
                        DataRow newSklRow = tablePomuSkla.NewRow();
                        newSklRow["id"] = row["id"];
                        newSklRow["cis_pomucky"] = row["cis_pomucky"];
                        newSklRow["cis_pol"] = tableSklad.Rows[skRrow]["cis_pol"];
                        newSklRow["pomucka"] = row["pomucka"];
                        newSklRow["mer_jedn"] = row["mer_jedn"];
                        newSklRow["narok"] = row["narok"];
                        newSklRow["perioda"] = row["perioda"];
                        newSklRow["posl_vyd"] = row["posl_vyd"];
                        newSklRow["nasl_vyd"] = row["nasl_vyd"];
                        newSklRow["sklad"] = tableSklad.Rows[skRrow]["sklad"];
                        // akt_mn is prij_mn minus vyd_mn, both parsed as float in the current
                        // culture and stored as text. For example, 10 and 3.5 give "6.5".
                        float mn = (float.Parse(tableSklad.Rows[skRrow]["prij_mn"].ToString()) - float.Parse(tableSklad.Rows[skRrow]["vyd_mn"].ToString()));
                        newSklRow["akt_mn"] = mn.ToString();
                        newSklRow["vyd_mn"] = tableSklad.Rows[skRrow]["vyd_mn"];
                        newSklRow["vel1"] = tableSklad.Rows[skRrow]["vel1"];
                        newSklRow["vel2"] = tableSklad.Rows[skRrow]["vel2"];
                        newSklRow["cena"] = tableSklad.Rows[skRrow]["cena"];
                        newSklRow["cislo_pomu"] = row["cislo_pomu"];
                        newSklRow["datum_zmeny"] = row["datum_zmeny"];
                        newSklRow["pomucka_nazev"] = row["pomucka_nazev"];
                        newSklRow["znacka"] = tableSklad.Rows[skRrow]["znacka"];
                        newSklRow["model"] = tableSklad.Rows[skRrow]["model"];
                        newSklRow["inv_cislo"] = tableSklad.Rows[skRrow]["inv_cislo"];
                        newSklRow["vyr_cislo"] = tableSklad.Rows[skRrow]["vyr_cislo"];
                        newSklRow["pomu_pozn"] = tableSklad.Rows[skRrow]["pomu_pozn"];
                        tablePomuSkla.Rows.Add(newSklRow);
                    }
                }
                return tablePomuSkla;
            }
            return tablePomu;
        }

        /// <summary>
        /// pracovní pomůcky dle pracovního místa
        /// </summary>
        private void _pomuckyZPracMist(int idPM, DateTime keDni, DataTable tablePomu)
        {

            // Reads attributes 67, 68 and 69 of one workplace as of keDni. Rows numbered 67 give
            // the item number. The 68 and 69 rows whose IdProvazani equals that row's Id give its
            // narok and perioda.
            PracMistAtrib pmAtr = new PracMistAtrib(new List<int> { idPM }, new List<short> { 67, 68, 69 }, null, keDni, null, false);

            foreach (StrPracmistoVlastnost row_atrib in pmAtr.AtributyList.FindAll(x => x.Cislo == 67))
            {
                StrPracmistoVlastnost row_narok = pmAtr.AtributyList.FirstOrDefault(x => x.Cislo == 68 && x.IdProvazani == row_atrib.Id);
                StrPracmistoVlastnost row_period = pmAtr.AtributyList.FirstOrDefault(x => x.Cislo == 69 && x.IdProvazani == row_atrib.Id);

                // A 67 row without a linked 68 row is skipped. The 69 row is read without a null
                // check, so each 67 row that has a 68 row is expected to have a 69 row too.
                if (row_narok != null)
                {
                    DataRow row = tablePomu.NewRow();
                    row["id"] = row_atrib.Id;
                    row["cis_pomucky"] = row_atrib.Hodnota;
                    row["narok"] = Convert.ToDecimal(row_narok.Hodnota);
                    // An empty period text becomes "0".
                    row["perioda"] = !string.IsNullOrEmpty(row_period.Hodnota.Trim()) ? row_period.Hodnota.Trim() : "0";
                    // The row is kept when PlatnostDo is NULL, or when keDni is on or before
                    // PlatnostDo and on or after PlatnostOd. A NULL PlatnostOd imposes no lower
                    // bound.
                    if (((keDni >= row_atrib.PlatnostOd || row_atrib.PlatnostOd == null) && keDni <= row_atrib.PlatnostDo) || row_atrib.PlatnostDo == null)
                        tablePomu.Rows.Add(row);
                }
            }
        }

        private string _MJ(string cis_jednot)
        {
            // Looks up the trimmed code in univ_cisel list 10. No row or NULL gives an empty
            // string; otherwise the trimmed vyznam is passed through Obecne.Slovnik.GetPreklad.
            // cis_jednot must be non-null because it is trimmed.
            string sqlCmd = "SELECT vyznam FROM univ_cisel WHERE id = 10 AND cislo = @cislo";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cis_jednot.Trim());
            object ms = SqlPrikaz.ExecuteScalar(sqlCmd, param);
            if (ms == null || ms == DBNull.Value) return "";
            return Obecne.Slovnik.GetPreklad(((string)ms).Trim());
        }

        private void _doplnData(decimal os_cislo, short cisPom, string cis_pomucky, char pohl, char z_PM, DataRow row_table)
        {
            // Size state for both slots: id_cis comes from the catalogue, while vel_cis and id_pol
            // come from the employee's pomu_vel_zam row. -1 means none throughout.
            short id_cis1 = -1;         //velikost1 jednotka
            short id_cis2 = -1;         //velikost2 jednotka
            short id_pol1 = -1;         //velikost1 poloha
            short id_pol2 = -1;         //velikost2 poloha
            short vel_cis1 = -1;        //velikost1 vlastní jednotka
            short vel_cis2 = -1;        //velikost2 vlastní jednotka

            string vel1 = "";           //velikost1 text
            string vel2 = "";           //velikost2 text
            string mj = "";             //měrná jednotka
            bool vlas_vel = false;      //je povoleno vlastní velikosti
            DateTime? dateVelkZ = null; //datum poslední kontroly velikostí

            string name = null;



            //měrná jednotka
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);
            // Catalogue lookup. jednotka is mapped through _MJ, and vel1/vel2 here are size-list
            // ids, not texts. With no catalogue row, name stays null and mj stays empty.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT nazev, jednotka, vel1, vel2 FROM pomu WHERE cis_pomucky = @cis_pomucky", param))
            {
                if (dr.Read())
                {
                    mj = GetNullOrData.GetString(dr, "jednotka", "", true);
                    id_cis1 = GetNullOrData.GetInt16(dr, "vel1", -1);
                    id_cis2 = GetNullOrData.GetInt16(dr, "vel2", -1);
                    name = GetNullOrData.GetString(dr, "nazev", null).Trim();

                    mj = _MJ(mj);
                }
                dr.Close();
            }

            // Employee sizes are consulted only when parameter pomucky_evidvel is "a". Otherwise
            // vel_cis stays -1, which never equals a real list id, so both sizes end as empty
            // strings.
            if (Funkce.Parametr_cti.Get("pomucky_evidvel") == "a")
                vlas_vel = true;
            if (vlas_vel)
            {
                ParametryPrikazu paramVel = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(paramVel, "cis_pomucky", DbType.String, cis_pomucky.Trim());
                SqlPrikaz.AddInParametr(paramVel, "z_pm", DbType.String, z_PM.ToString());
                // Reads the employee's row for this item and z_pm flag; only the first row is
                // used. os_cislo and cisPom are numbers written into the text, and the rest are
                // parameters.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2, pocet, pouzit, perioda, datum_zmeny"
                      + " FROM pomu_vel_zam"
                      + " WHERE os_cislo = " + os_cislo + " AND cislo_pom = " + cisPom + " AND cis_pomucky = @cis_pomucky"
                      + " AND z_pm = @z_pm", paramVel))
                {
                    if (dr.Read())
                    {
                        vel_cis1 = (short)GetNullOrData.GetDbInt16(dr, 0);
                        object item = GetNullOrData.GetDbInt16(dr, 1);
                        if (item == DBNull.Value)
                            id_pol1 = -1;
                        else
                            id_pol1 = (short)item;

                        vel_cis2 = (short)GetNullOrData.GetDbInt16(dr, 3);
                        item = GetNullOrData.GetDbInt16(dr, 4);
                        if (item == DBNull.Value)
                            id_pol2 = -1;
                        else
                            id_pol2 = (short)item;

                        // datum_zmeny of that row becomes the result's datum_zmeny. This is the
                        // date that ZmenaVelikosti and PotvrzeniVelikosti set.
                        dateVelkZ = GetNullOrData.GetDateTime(dr, "datum_zmeny");
                    }
                    dr.Close();
                }
            }

            // _urciVelikost reconciles the catalogue list id with the employee's stored one per
            // slot. For example, catalogue 5 with stored list 5 and id_pol 3 gives the hod_pol of
            // (5,3), while catalogue 5 with stored list 7 gives an empty size.
            _urciVelikost(id_cis1, ref vel_cis1, ref id_pol1, ref vel1, pohl);
            _urciVelikost(id_cis2, ref vel_cis2, ref id_pol2, ref vel2, pohl);

            // Writes the bare name into both pomucka and pomucka_nazev. Callers that want the "cis
            // - name" form rebuild pomucka afterwards.
            row_table["pomucka"] = name;
            row_table["pomucka_nazev"] = row_table["pomucka"];
            row_table["vel1"] = vel1;
            row_table["vel2"] = vel2;
            row_table["mer_jedn"] = mj;
            row_table["datum_zmeny"] = dateVelkZ == null ? DBNull.Value : (object)dateVelkZ;
        }

        private void _urciVelikost(short IDCisPom, ref short id_cis, ref short id_pol, ref string vel, char pohl)
        {
            // IDCisPom is the catalogue's list id. -1 means the item has no such size, so all
            // three outputs are cleared.
            if (IDCisPom == -1)
            {
                id_cis = -1;
                id_pol = -1;
                vel = "";
            }
            else
            {
                // A stored size is used only when it comes from the same list. A stored id from
                // another list is discarded and replaced by the catalogue list with no position
                // and an empty text.
                if (IDCisPom == id_cis)
                {
                    vel = _najdiVelikost(id_cis, id_pol, pohl);
                }
                else
                {
                    id_cis = IDCisPom;
                    id_pol = -1;
                    vel = "";
                }
            }


        }

        private string _najdiVelikost(short id_cis, short id_pol, char pohl)
        {
            string ps;
            // Both ids are numbers written into the query text. The method returns the trimmed
            // hod_pol, or an empty string when no row or a NULL value comes back.
            string sql = "SELECT hod_pol FROM pomu_cis_detail WHERE id_cis = " + id_cis + " AND id_pol = " + id_pol;

            ps = "";
            object ms = SqlPrikaz.ExecuteScalar(sql);
            if (ms == null || ms == DBNull.Value) return ps;
            ps = (string)ms;
            ps = ps.Trim();
            return ps;
        }

        private DateTime? _posledniVydej(decimal osCislo, short cisPom, string cis_pomucky)
        {
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);
            // Returns the latest dat_vyd among this employee's pomu_zam rows for the item that
            // have neither dat_stor nor dat_vrac. MAX over no rows yields NULL, which is returned
            // as null.
            object readResult = SqlPrikaz.ExecuteScalar("SELECT max(dat_vyd) FROM pomu_zam WHERE os_cislo = " + osCislo + " AND cislo_pom = " + cisPom
                    + " AND cis_pomucky = @cis_pomucky AND dat_stor is null AND dat_vrac is null", param);
            if (readResult == null || readResult == DBNull.Value)
                return null;
            else
                return Convert.ToDateTime(readResult);
        }

        private DateTime? _dalsiVydej(DateTime? aDatVyd, short perioda)
        {
            DateTime? nasl_vyd = null;
            string zpusPer;
            // The period unit is the pomucky_zpusper parameter read with Globals.AktObdobi. It is
            // read again on every call, so once per listed row.
            zpusPer = GetParametr_ZpusPer();

            // No last issue or a zero period means there is no next date.
            if (aDatVyd == null || perioda == 0)
                return null;

            DateTime datVyd0 = (DateTime)aDatVyd;
            // "d" and any other value add perioda days. "m" first moves to the 1st of the issue
            // month and then adds perioda months, so an issue on the 20th with perioda 6 gives the
            // 1st of the month six months later.
            switch (zpusPer)
            {
                case "d":
                    nasl_vyd = datVyd0.AddDays(perioda);
                    break;
                case "m":
                    DateTime datTemp = new DateTime(datVyd0.Year, datVyd0.Month, 1);
                    nasl_vyd = datTemp.AddMonths(perioda);
                    break;
                default:
                    nasl_vyd = datVyd0.AddDays(perioda);
                    break;
            }
            return nasl_vyd;

        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable CislaSkladu()
        {
            // Calls the string overload with no sklad excluded.
            return CislaSkladu((string)null);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable CislaSkladu(string krome = null)
        {
            // "X" is the value used for no sklad. pomskl keeps it only if no pristup_sklad row is
            // read in either loop below, and then X becomes the only entry.
            string pomskl = "X";

            string user = Globals.User;

            DataTable tableskl = new DataTable();
            tableskl.Columns.Add("sklad", typeof(string));

            // Unless parameter *pomucky_sklady is "a", the result is always the single row X.
            if (Funkce.Parametr_cti.Get("*pomucky_sklady") == "a")
            {

                // Adds the sklady where the user's own pristup_sklad row has pristup 1, leaving
                // out the krome value.
                string sql = "SELECT sklad FROM pristup_sklad WHERE uzivatel=@uzivatel AND pristup=1";
                ParametryPrikazu param = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(param, "uzivatel", DbType.String, user);

                using (IDataReader read = SqlPrikaz.ExecuteReader(sql, param))
                {
                    while(read.Read())
                    {
                        pomskl = GetNullOrData.GetString(read, "sklad", true);
                        if (krome == null || krome != pomskl)
                            tableskl.Rows.Add(new object[] { pomskl });
                    }
                    read.Close();
                }


                // Role-based access. For pristup_sklad rows whose uzivatel contains " (Role č. ",
                // the text after that marker is parsed as a number with ')' removed; for example
                // "ABC (Role č. 12)" yields 12. The sklad is added when that number is one of the
                // user's roles.
                List<int> roleUser = Globals.Role.ToList();
                if(roleUser.Count > 0)
                {
                    string lineUser = " (Role č. ";
                    // All pristup 1 rows are loaded once and scanned for every role. A sklad can
                    // therefore appear twice when it is granted both directly and through a role,
                    // and the krome exclusion is not applied here.
                    var test = SqlPrikaz.ExecuteCommand("SELECT * FROM pristup_sklad WHERE pristup=1", false);
                    foreach (int val in roleUser)
                    {
                        foreach(DataRow row in test.Rows)
                        {
                            if(row["uzivatel"].ToString().Contains(lineUser))
                            {
                                string test2 = row["uzivatel"].ToString().Trim().Substring(row["uzivatel"].ToString().Trim().IndexOf(lineUser));
                                test2 = test2.Substring(lineUser.Length).Replace(")", "");
                                pomskl = row["sklad"].ToString().Trim();
                                // Text after the marker that is not a whole number is skipped
                                // silently.
                                try
                                {
                                    if (int.Parse(test2) == val)
                                    {
                                        tableskl.Rows.Add(new object[] { pomskl });
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }

            if (pomskl == "X")
            {
                tableskl.Rows.Add(new object[] { pomskl });
            }


            return tableskl;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable DuvodVraceni()
        {
            DataTable tableDuv = new DataTable();
            string duvod = null;
            tableDuv.Columns.Add("duvod", typeof(string));
            // The first row is always a null entry.
            tableDuv.Rows.Add(new object[] { duvod });

            // Each row of univ_cisel list 81 is added as "cislo-vyznam". Vraceni_pomucky later
            // keeps only the part before the first '-'.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT cislo,vyznam from univ_cisel where id=81"))
            {
                while (dr.Read())
                {
                    duvod = GetNullOrData.GetString(dr, "vyznam", true);
                    duvod = GetNullOrData.GetString(dr, "cislo", true) + "-" + duvod;

                    tableDuv.Rows.Add(new object[] { duvod });
                }
                dr.Close();

                // With no rows read, duvod is still null and a second null row is added.
                if (duvod == null)
                    tableDuv.Rows.Add(new object[] { duvod });
            }
            return tableDuv;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable NactiZamestnance()
        {
            DataTable tableZamest = new DataTable();
            string jm;
            string titul;
            decimal os_cislo = decimal.Zero;
            Prava.RadkovePrava prava = Globals.RadkovePrava;

            tableZamest.Columns.Add("jmeno", typeof(string));
            tableZamest.Columns.Add("titul", typeof(string));
            tableZamest.Columns.Add("os_cislo", typeof(decimal));
            tableZamest.Columns.Add("cislo_pom", typeof(int));

            // Selects every prac_pom row whose datum_vystupu is NULL or today or later, joined to
            // pracovnici. Today's date is inserted through SqlPrikaz.DateTimeToString.
            string sql = "Select a.os_cislo, a.cislo_pom, b.titul, b.jmeno, b.prijmeni from prac_pom a"
                + " JOIN pracovnici b on a.os_cislo=b.os_cislo"
                + " where (datum_vystupu IS NULL OR datum_vystupu>=" + SqlPrikaz.DateTimeToString(DateTime.Today) + ")";

            // PravaPrevodPomucky decides the filter. "a" keeps only os_cislo allowed by
            // Globals.RadkovePrava, "n" keeps everyone, and any other value returns an empty
            // table. Each reader row is added at most once because the two conditions exclude each
            // other.
            string parm = Parametry.ParametrCti("PravaPrevodPomucky");

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
            {
                while (dr.Read())
                {
                    DataRow row = tableZamest.NewRow();
                    os_cislo = GetNullOrData.GetDecimal(dr, "os_cislo", decimal.Zero);
                    if (prava.OsCislo(os_cislo) && parm == "a")
                    {
                        // The jmeno column holds prijmeni, then a space, then jmeno.
                        jm = GetNullOrData.GetString(dr, "prijmeni", true);
                        jm = jm + " " + GetNullOrData.GetString(dr, "jmeno", true);
                        row["jmeno"] = jm;

                        titul = GetNullOrData.GetString(dr, "titul", true);
                        // A NULL titul is stored as an empty string.
                        if (titul == null)
                            row["titul"] = "";
                        else
                            row["titul"] = titul;

                        row["os_cislo"] = os_cislo;

                        row["cislo_pom"] = GetNullOrData.GetInt32(dr, "cislo_pom");
                        
                        tableZamest.Rows.Add(row);
                    }

                    if(parm == "n")
                    {
                        jm = GetNullOrData.GetString(dr, "prijmeni", true);
                        jm = jm + " " + GetNullOrData.GetString(dr, "jmeno", true);
                        row["jmeno"] = jm;

                        titul = GetNullOrData.GetString(dr, "titul", true);
                        if (titul == null)
                            row["titul"] = "";
                        else
                            row["titul"] = titul;

                        row["os_cislo"] = os_cislo;

                        row["cislo_pom"] = GetNullOrData.GetInt32(dr, "cislo_pom");
                        
                        tableZamest.Rows.Add(row);
                    }
                }

                dr.Close();
            }



            return tableZamest;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable CislaVel2()
        {

            string vel;
            int id_velik = -1;

            DataTable tableVel = new DataTable();
            tableVel.Columns.Add("velikost", typeof(string));

            // Pomucka is the session string in the "cis - name" form. "-1" means nothing is
            // selected and yields an empty table.
            if (Pomucka != "-1")
            {
                // The item number is the trimmed text before the first '-'.
                string cis_pomucky = Pomucka.Split('-')[0];
                cis_pomucky = cis_pomucky.Trim();

                ParametryPrikazu param = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);
                // vel2 of the catalogue row is the size-list id. With several rows the last one
                // read wins, and NULL leaves -1.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT vel2 from pomu where cis_pomucky=@cis_pomucky", param))
                {
                    while (dr.Read())
                        id_velik = GetNullOrData.GetInt16(dr, "vel2", -1);
                    dr.Close();
                }
                if (id_velik != -1)
                {
                    // Returns all hod_pol values of that list in reader order. The id is written
                    // into the text as a quoted literal.
                    using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT hod_pol from pomu_cis_detail where id_cis='" + id_velik + "'"))
                    {
                        while (dr.Read())
                        {
                            vel = GetNullOrData.GetString(dr, "hod_pol", true);
                            tableVel.Rows.Add(new object[] { vel });
                        }
                        dr.Close();
                    }
                }
            }
            return tableVel;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable CislaVel1()
        {
            string vel;
            int id_velik = -1;

            DataTable tableVel = new DataTable();
            tableVel.Columns.Add("velikost", typeof(string));

            // Same steps as CislaVel2, but for the catalogue's vel1 list.
            if (Pomucka != "-1")
            {
                string cis_pomucky = Pomucka.Split('-')[0];
                cis_pomucky = cis_pomucky.Trim();

                ParametryPrikazu param = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT vel1 from pomu where cis_pomucky=@cis_pomucky", param))
                {
                    while (dr.Read())
                        id_velik = GetNullOrData.GetInt16(dr, "vel1", -1);
                    dr.Close();
                }
                if (id_velik != -1)
                {
                    using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT hod_pol from pomu_cis_detail where id_cis='" + id_velik + "'"))
                    {
                        while (dr.Read())
                        {
                            vel = GetNullOrData.GetString(dr, "hod_pol", true);
                            tableVel.Rows.Add(new object[] { vel });
                        }
                        dr.Close();
                    }
                }
            }
            return tableVel;
        }

        void _bezNaroku(DateTime keDni, DataTable tablePomu, decimal osCislo, short cisPom)
        {
            // With sklady enabled, lists pomu_sklad rows whose prij_mn minus vyd_mn exceeds
            // min_mn, grouped so each sklad and attribute combination appears once. Only sklady
            // the user may use are kept.
            if(Funkce.Parametr_cti.Get("*pomucky_sklady") == "a")
            {
                string name;

                string sql = "SELECT a.cis_pomucky as cis_pomucky, b.nazev as nazev, b.jednotka AS jednotka, b.perioda as perioda, a.sklad as sklad";
                // The unique-attribute columns are selected only in unique-attribute mode. This
                // branch does not copy them into the row.
                if (Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
                    sql += ", a.znacka, a.model, a.inv_cislo, a.vyr_cislo, a.pomu_pozn";

                sql += " FROM pomu_sklad a JOIN pomu b on a.cis_pomucky=b.cis_pomucky where (a.prij_mn - a.vyd_mn)>a.min_mn group by a.cis_pomucky, b.nazev, a.znacka, a.model, a.inv_cislo, a.vyr_cislo, a.pomu_pozn, b.jednotka, b.perioda, a.sklad";
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql))
                {
                    while (dr.Read())
                    {
                        DataRow row = tablePomu.NewRow();

                        row["cis_pomucky"] = GetNullOrData.GetString(dr, "cis_pomucky");

                        name = GetNullOrData.GetString(dr, "nazev");
                        row["pomucka_nazev"] = name;
                        name = row["cis_pomucky"].ToString().Trim() + " - " + name;
                        row["pomucka"] = name;

                        // perioda from the catalogue drives nasl_vyd below.
                        row["perioda"] = GetNullOrData.GetInt16(dr, "perioda");

                        int icisPom = 0;
                        if (int.TryParse(row["cis_pomucky"].ToString(), out icisPom))
                            row["cislo_pomu"] = icisPom;
                        else
                            row["cislo_pomu"] = 0;

                        //poslední výdej
                        DateTime? aDatVyd = _posledniVydej(osCislo, cisPom, row["cis_pomucky"].ToString());
                        row["posl_vyd"] = aDatVyd == null ? DBNull.Value : (object)aDatVyd;

                        //příští výdej
                        DateTime? nasl_vyd = _dalsiVydej(aDatVyd, (short)row["perioda"]);
                        row["nasl_vyd"] = nasl_vyd == null ? DBNull.Value : (object)nasl_vyd;
                        object item;
                        item = GetNullOrData.GetDbString(dr, "jednotka");
                        string ejm;
                        if (item == DBNull.Value)
                            ejm = "";
                        else
                            ejm = ((string)item);

                        ejm= _MJ(ejm);
                        row["mer_jedn"] = ejm;

                        row["sklad"] = GetNullOrData.GetString(dr, "sklad");


                        // narokNaSklad reloads the user's sklady through CislaSkladu for each row
                        // read here.
                        if (narokNaSklad(GetNullOrData.GetString(dr, "sklad")))
                            tablePomu.Rows.Add(row);
                        
                    }

                    dr.Close();
                }

            }
            else
            {

                // Without sklady, every catalogue item is listed by cis_pomucky with name and
                // perioda only. No dates, unit or price are filled in this branch.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("SELECT cis_pomucky, nazev, cis_skup, jednotka, perioda, vel1, vel2, cena, znacka, model FROM pomu ORDER BY cis_pomucky"))
                {
                    while (dr.Read())
                    {
                        DataRow row = tablePomu.NewRow();
                        row["cis_pomucky"] = GetNullOrData.GetString(dr, "cis_pomucky", true);

                        string name = GetNullOrData.GetString(dr, "nazev");
                        row["pomucka_nazev"] = name;
                        name = row["cis_pomucky"].ToString().Trim() + " - " + name;
                        row["pomucka"] = name;

                        row["perioda"] = GetNullOrData.GetInt16(dr, "perioda");

                        int icisPom = 0;
                        if (int.TryParse(row["cis_pomucky"].ToString(), out icisPom))
                            row["cislo_pomu"] = icisPom;
                        else
                            row["cislo_pomu"] = 0; tablePomu.Rows.Add(row);
                    }

                    dr.Close();
                }
            }

        }

        protected bool narokNaSklad(string sklad)
        {

            
            // Returns true when the trimmed sklad equals one entry of CislaSkladu(). With sklady
            // disabled, the only entry is X.
            DataTable sklady = CislaSkladu();

            foreach(DataRow dr in sklady.Rows)
            {
                if (((DataRow)dr)["sklad"].ToString().Trim() == sklad.Trim())
                    return true;
            }

            return false;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable HlavickaSestava()
        {
            // Builds a single-row header from the employee and pomer held in Globals; datum is
            // today's date without a time part.
            DataTable dtblHlavicka = new DataTable
            {
                Columns =
                {
                    { "jmeno", typeof(string) },
                    { "pracMisto", typeof(string) },
                    { "stredisko", typeof(string) },
                    { "osCislo", typeof(decimal) },
                    { "cisPomeru", typeof(int) },
                    { "cisPracMista", typeof(int) },
                    { "datum", typeof(DateTime) }
                }
            };

            decimal osCislo = Globals.OsCislo;

            short cisPom = Globals.OsCisloPomer.CisloPom;
            DataRow row = dtblHlavicka.NewRow();

            string name = Pracovnik.OsCisloCeleJmeno(osCislo);

            row["jmeno"] = name;
            row["osCislo"] = osCislo;
            row["cisPomeru"] = cisPom;
            row["cisPracMista"] = Globals.OsCisloPomer.IdPracmista;
            row["pracMisto"] = Globals.OsCisloPomer.NazevPracmista;
            row["stredisko"] = Globals.OsCisloPomer.PracStr;
            
            row["datum"] = DateTime.Now.Date;
            
            dtblHlavicka.Rows.Add(row);

            return dtblHlavicka;
        }

        public static DataTable PomuckySestava()
        {
            // Returns the DataTable stored in session variable VydejkaPomucky, or null when the
            // variable holds anything else.
            object tmp = SessionInfo.GetVariable("VydejkaPomucky");
            return tmp as DataTable;
        }

        public static string GetParametr_ZpusPer()
        {
            // Read by _dalsiVydej for every row. "m" selects month steps and anything else selects
            // day steps.
            return Funkce.Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi, 0);
        }

        public static bool VydejPomucky(DateTime datum, decimal mnozstvi, string pomucka, int perioda, short cislo_pom, string sklad, int cis_pol, decimal? cena, string cislo_pomucky = null, decimal? osCislo = null, string model = null, string znacka = null, string inv_cislo = null, string vyr_cislo = null, string pomu_pozn = null, string poznamka = null)
        {
            // pom becomes the item number used in every query below.
            string pom = "0";

            int id_vyd = 0;

            string uziv;
            decimal vyd_mn = 0;
            decimal prij_mn = 0;
            decimal min_mn = 0;
            int posl_oper = 0;
            // pomSklad switches between sklad mode, which tracks quantities in pomu_sklad, and
            // plain mode, where sklad is always X. vydMin "a" disables the quantity checks.
            bool pomSklad = Funkce.Parametr_cti.Get("*pomucky_sklady") == "a";
            bool vydMin = Funkce.Parametr_cti.Get("pomucky_vyd_min", DateTime.Now, 0) == "a";


            // In sklad mode X is rejected because it is the no-sklad value. Outside sklad mode,
            // any passed sklad is replaced by X.
            if (pomSklad && sklad == "X")
            {
                throw new Exception("[%Nebyl vybrán platný sklad.%]");
            }
            else if (!pomSklad)
            {
                sklad = "X";
            }

            // Without an explicit cislo_pomucky, the number is the part of pomucka before the
            // first '-'; for example "0042 - X" gives "0042".
            if (cislo_pomucky == null)
            {
                pom = pomucka.Split('-')[0];
                pom = pom.Trim();
            }
            else
                pom = cislo_pomucky;


            // A null osCislo means the employee in Globals.OsCislo.
            if (osCislo == null)
                osCislo = Globals.OsCislo;

            uziv = Globals.User;
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cis_pomu", DbType.String, pom);
            SqlPrikaz.AddInParametr(param, "sklad", DbType.String, sklad);
            SqlPrikaz.AddInParametr(param, "poznamka", DbType.String, poznamka);

            // In plain mode, id_vyd is the highest id_vyd for this item across all pomu_zam rows
            // plus one. For example, no rows give 1 and 7 gives 8.
            if(!pomSklad)
            {
                using (IDataReader read = SqlPrikaz.ExecuteReader("SELECT MAX(id_vyd) as id_vyd FROM pomu_zam WHERE cis_pomucky=@cis_pomu", param))
                {
                    if (read.Read())
                        id_vyd = GetNullOrData.GetInt32(read, "id_vyd", 0);
                }
                id_vyd++;
            }

            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Int64, osCislo);
            SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int16, cislo_pom);

            int? id_cis1 = null;
            int? id_cis2 = null;
            int? id_pol1 = null;
            int? id_pol2 = null;
            string vel1 = null;
            string vel2 = null;

            // In sklad mode, the employee's stored sizes for this item narrow the pomu_sklad row
            // chosen below. Without a pomu_vel_zam row the ids stay null.
            if (pomSklad)
            {
                using (IDataReader read = SqlPrikaz.ExecuteReader("Select id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2 from pomu_vel_zam where os_cislo=@os_cislo AND cislo_pom=@cislo_pom AND cis_pomucky=@cis_pomu", param))
                {
                    if(read.Read())
                    {
                        id_cis1 = GetNullOrData.GetInt32(read, "id_cis1");
                        id_pol1 = GetNullOrData.GetInt32(read, "id_pol1");
                        vel1 = GetNullOrData.GetString(read, "vel1", true);
                        id_cis2 = GetNullOrData.GetInt32(read, "id_cis2");
                        id_pol2 = GetNullOrData.GetInt32(read, "id_pol2");
                        vel2 = GetNullOrData.GetString(read, "vel2", true);
                    }
                }
            }


            // These filter parameters keep null, which the conditions below compare using "OR ...
            // is null". The insert uses separate @id_cis11 and @id_cis21 parameters so that it can
            // store -1 instead.
            SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int32, id_cis1);
            SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int32, id_cis2);
            SqlPrikaz.AddInParametr(param, "id_pol1", DbType.Int32, id_pol1);
            SqlPrikaz.AddInParametr(param, "id_pol2", DbType.Int32, id_pol2);

            SqlPrikaz.AddInParametr(param, "vel1", DbType.String, vel1);
            SqlPrikaz.AddInParametr(param, "vel2", DbType.String, vel2);

            SqlPrikaz.AddInParametr(param, "model", DbType.String, model);
            SqlPrikaz.AddInParametr(param, "znacka", DbType.String, znacka);
            SqlPrikaz.AddInParametr(param, "inv_cislo", DbType.String, inv_cislo);
            SqlPrikaz.AddInParametr(param, "vyr_cislo", DbType.String, vyr_cislo);
            SqlPrikaz.AddInParametr(param, "pomu_pozn", DbType.String, pomu_pozn);

            string sklsel = string.Empty;

            if (pomSklad)
            {
                string sql = "SELECT cis_pol, vyd_mn, posl_oper, prij_mn, min_mn FROM pomu_sklad WHERE cis_pomucky = @cis_pomu AND (sklad = @sklad OR @sklad = 'X')";


                // A missing or -1 first list id accepts rows with that id, -1 or NULL; a real id
                // accepts that id or NULL. The same rule applies to id_cis2. id_pol1 and id_pol2
                // accept an equal value or NULL.
                if (id_cis1 == null || id_cis1 == -1)
                    sklsel += " AND (id_cis1 = @id_cis1 OR id_cis1 = -1 OR id_cis1 is null)";
                else
                    sklsel += " AND (id_cis1 = @id_cis1 OR id_cis1 is null)";
                if (id_cis2 == null || id_cis2 == -1)
                    sklsel += " AND (id_cis2 = @id_cis2 OR id_cis2 = -1 OR id_cis2 is null)";
                else
                    sklsel += " AND (id_cis2 = @id_cis2 OR id_cis2 is null)";

                sklsel += " AND (id_pol1 = @id_pol1 OR id_pol1 is null) AND (id_pol2 = @id_pol2 OR id_pol2 is null)";

                // In unique-attribute mode, skrozev adds the model, znacka, inv_cislo, vyr_cislo
                // and pomu_pozn conditions and their parameters.
                sklsel += skrozev(param, model, znacka, inv_cislo, vyr_cislo, pomu_pozn);




                // The "@sklad = 'X'" alternative cannot apply here because X was rejected above.
                // Only the first matching row is used.
                using (IDataReader read = SqlPrikaz.ExecuteReader(sql + sklsel, param))
                {
                    // posl_oper of the row plus one becomes id_vyd. vyd_mn already includes the
                    // requested quantity, and cis_pol is replaced by that row's cis_pol.
                    if (read.Read())
                    {
                        prij_mn = GetNullOrData.GetDecimal(read, "prij_mn", 0M);
                        vyd_mn = GetNullOrData.GetDecimal(read, "vyd_mn", 0M);
                        min_mn = GetNullOrData.GetDecimal(read, "min_mn", 0M);
                        posl_oper = GetNullOrData.GetInt32(read, "posl_oper", 0);
                        cis_pol = GetNullOrData.GetInt32(read, "cis_pol", 0);
                        posl_oper++;
                        id_vyd = posl_oper;
                        vyd_mn = vyd_mn + mnozstvi;
                    }
                }

                SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int16, cis_pol);

                // The checks use the new vyd_mn. For example, prij_mn 10, old vyd_mn 7, min_mn 1
                // and mnozstvi 2 give 10 - 9 = 1, which is allowed; mnozstvi 3 gives 0 < 1 and
                // throws. With no matching row, prij_mn stays 0 and the first message is thrown.
                if (!vydMin)
                {
                    if (prij_mn == 0)
                    {
                        throw new Exception("[%Na skladě není dostatečné množství naskladněno.%]");
                    }
                    
                    if (prij_mn - vyd_mn < min_mn)
                    {
                        throw new Exception("[%Na skladě není dostatečné množství pro výdej.%]");
                    }
                }

            }
            else
            {
                // Plain mode stores cis_pol -1 regardless of the argument.
                sklad = "X";
                SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int16, -1);
            }

            SqlPrikaz.AddInParametr(param, "vyd_mn", DbType.Decimal, vyd_mn);
            SqlPrikaz.AddInParametr(param, "posl_oper", DbType.Int32, posl_oper);

            // Writes vyd_mn and posl_oper back to the row selected with the same sklsel
            // conditions, limited to that sklad and cis_pol.
            if (pomSklad)
                SqlPrikaz.ExecuteNonQuery("UPDATE pomu_sklad SET vyd_mn = @vyd_mn, posl_oper=@posl_oper WHERE cis_pomucky = @cis_pomu AND sklad=@sklad AND cis_pol=@cis_pol" + sklsel, true, param);

            // The pomu_zam row stores -1 instead of NULL for missing list ids.
            if (id_cis1 == null)
                id_cis1 = -1;
            if (id_cis2 == null)
                id_cis2 = -1;

            SqlPrikaz.AddInParametr(param, "id_cis11", DbType.Int32, id_cis1);
            SqlPrikaz.AddInParametr(param, "id_cis21", DbType.Int32, id_cis2);

            // Any failure while building or running the insert is replaced by one exception with a
            // fixed message. The pomu_sklad update above has already run by then.
            try
            {

                // dat_vyd comes from SqlPrikaz.DateTimeToString in the SQL text. The return
                // fields, transfer fields and dat_stor start as NULL, vyd_karta as 'n' and
                // vyd_bez_nar as 'n'.
                string sql0 = "INSERT INTO pomu_zam (os_cislo, cislo_pom, sklad, cis_pomucky, cis_pol, id_vyd, pocet, perioda,dat_vyd,dat_vrac, duv_vrac, prev_na_os_cislo, prev_na_cislo_pom,dat_stor,uzivatel,id_cis1,id_pol1,vel1,id_cis2,id_pol2,vel2,cena,znacka,model,inv_cislo,vyr_cislo,poznamka,dat_exp,vyd_karta,vrac_karta,vyd_bez_nar,pomu_pozn) "
                                + "VALUES (@os_cislo,@cislo_pom,@sklad,@cis_pomu,@cis_pol,@id_vyd,@mnozstvi,@perioda,"
                                + SqlPrikaz.DateTimeToString(datum)
                                + ",NULL,NULL,NULL,NULL,NULL,@uzivatel,@id_cis11,@id_pol1,@vel1,@id_cis21,@id_pol2,@vel2,@cena,@znacka,@model,@inv_cislo,@vyr_cislo,@poznamka,NULL,'n',NULL,'n',@pomu_pozn)";

                SqlPrikaz.AddInParametr(param, "id_vyd", DbType.Int16, id_vyd);
                SqlPrikaz.AddInParametr(param, "mnozstvi", DbType.Decimal, mnozstvi);
                SqlPrikaz.AddInParametr(param, "perioda", DbType.Int16, perioda);
                SqlPrikaz.AddInParametr(param, "uzivatel", DbType.String, uziv);
                if (cena == null)
                    SqlPrikaz.AddInParametr(param, "cena", DbType.Decimal, DBNull.Value);
                else
                    SqlPrikaz.AddInParametr(param, "cena", DbType.Decimal, cena);

                SqlPrikaz.ExecuteNonQuery(sql0, true, param);
            }
            catch (Exception)
            {
                throw new Exception("Chyba při ukládádní do databáze.");
            }

            return true;
        }

        public static bool VydejPomuckyBezNar(DateTime datum, decimal mnozstvi, string pomucka, int perioda, decimal? os_cislo, short cislo_pom, string sklad, int cis_pol, bool bezNarCheck, string velik1, string velik2, decimal? cena, string cislo_pomucky = null, int? idPol1 = -999, int? idPol2 = -999, string model = null, string znacka = null, string inv_cislo = null, string vyr_cislo = null, string pomu_pozn = null, string poznamka = null)
        {
            // aa is the value -1: an os_cislo of -1 is replaced by Globals.OsCislo.
            int aa = -1;
            string pom = "0";

            int id_vyd = 0;
            decimal vyd_mn = 0;
            decimal prij_mn = 0;
            decimal min_mn = 0;
            int posl_oper = 0;
            string sqlCall;

            string uziv;
            string sqlv = "";
            int? id_cis1 = null;
            int? id_cis2 = null;
            int? id_pol1 = null;
            int? id_pol2 = null;
            string vel1 = null;
            string vel2 = null;
            // Same mode switches and X rules as VydejPomucky.
            bool pomSklad = Funkce.Parametr_cti.Get("*pomucky_sklady") == "a";
            bool vydMin = Funkce.Parametr_cti.Get("pomucky_vyd_min", DateTime.Now, 0) == "a";

            if (pomSklad && sklad == "X")
            {
                throw new Exception("[%Nebyl vybrán platný sklad.%]");
            }
            else if (!pomSklad)
            {
                sklad = "X";
            }

            // An empty cislo_pomucky also falls back to the part of pomucka before the first '-'.
            if (string.IsNullOrEmpty(cislo_pomucky))
            {
                pom = pomucka.Split('-')[0];
                pom = pom.Trim();
            }
            else
                pom = cislo_pomucky;

            if (os_cislo == aa)
                os_cislo = Globals.OsCislo;

            uziv = Globals.User;
            // Starts from the catalogue's size-list ids, with -1 for NULL. In plain mode, and when
            // no pomu_vel_zam row exists, the list ids are therefore never null.
            sqlv = "SELECT vel1,vel2 FROM pomu where cis_pomucky=@cis_pomu";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cis_pomu", DbType.String, pom);

            using (IDataReader read = SqlPrikaz.ExecuteReader(sqlv, param))
            {
                if (read.Read())
                {
                    id_cis1 = GetNullOrData.GetInt32(read, "vel1", -1);
                    id_cis2 = GetNullOrData.GetInt32(read, "vel2", -1);
                }
                read.Close();
            }

            SqlPrikaz.AddInParametr(param, "id_cis1", DbType.String, id_cis1);
            SqlPrikaz.AddInParametr(param, "id_cis2", DbType.String, id_cis2);

            // In sklad mode, a pomu_vel_zam row for the employee replaces those ids with its
            // stored ones, including any NULLs.
            if (pomSklad)
            {
                sqlv = "Select id_cis1, id_pol1, vel1, id_cis2, id_pol2, vel2 from pomu_vel_zam where os_cislo=@os_cislo AND cislo_pom=@cislo_pom AND cis_pomucky=@cis_pomu";
                SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int32, cislo_pom);
                SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Int64, os_cislo);

                using (IDataReader read = SqlPrikaz.ExecuteReader(sqlv, param))
                {
                    if (read.Read())
                    {
                        id_cis1 = GetNullOrData.GetInt32(read, "id_cis1");
                        id_pol1 = GetNullOrData.GetInt32(read, "id_pol1");
                        vel1 = GetNullOrData.GetString(read, "vel1", true);
                        id_cis2 = GetNullOrData.GetInt32(read, "id_cis2");
                        id_pol2 = GetNullOrData.GetInt32(read, "id_pol2");
                        vel2 = GetNullOrData.GetString(read, "vel2", true);
                    }
                }
            }

            // vel1 and vel2 are cleared after the lookup, so the inserted pomu_zam row gets NULL
            // size texts.
            vel1 = null;
            vel2 = null;


            SqlPrikaz.AddInParametr(param, "sklad", DbType.String, sklad);
            SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int16, cis_pol);


            // Plain mode numbers id_vyd as the highest id_vyd for the item plus one, as in
            // VydejPomucky.
            if(!pomSklad)
            {
                sqlv = "SELECT MAX(id_vyd) as id_vyd FROM pomu_zam WHERE cis_pomucky=@cis_pomu";
                using (IDataReader read = SqlPrikaz.ExecuteReader(sqlv, param))
                {
                    if (read.Read())
                        id_vyd = GetNullOrData.GetInt32(read, "id_vyd", 0);
                }
                id_vyd++;
            }

            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, os_cislo);
            SqlPrikaz.AddInParametr(param, "cislo_pom", DbType.Int16, cislo_pom);

            // Null ids are sent explicitly as DBNull in the filter parameters.
            if (id_cis1 == null)
                SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int32, DBNull.Value);
            else
                SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int32, id_cis1);

            if (id_cis2 == null)
                SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int32, DBNull.Value);
            else
                SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int32, id_cis2);

            if (id_pol1 == null)
                SqlPrikaz.AddInParametr(param, "id_pol1", DbType.Int32, DBNull.Value);
            else
                SqlPrikaz.AddInParametr(param, "id_pol1", DbType.Int32, id_pol1);

            if (id_pol2 == null)
                SqlPrikaz.AddInParametr(param, "id_pol2", DbType.Int32, DBNull.Value);
            else
                SqlPrikaz.AddInParametr(param, "id_pol2", DbType.Int32, id_pol2);

            if (vel1 == null)
                SqlPrikaz.AddInParametr(param, "vel1", DbType.String, DBNull.Value);
            else
                SqlPrikaz.AddInParametr(param, "vel1", DbType.String, vel1);

            if (vel2 == null)
                SqlPrikaz.AddInParametr(param, "vel2", DbType.String, DBNull.Value);
            else
                SqlPrikaz.AddInParametr(param, "vel2", DbType.String, vel2);

            SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int16, cis_pol);

            // The size condition depends on which of the four ids are null. A combination not
            // listed, for example id_cis1 null with id_cis2 set, adds no size condition, so any
            // row for the item and sklad can match.
            if (pomSklad)
            {
                sqlCall = "SELECT cis_pol,vyd_mn,posl_oper,prij_mn,min_mn FROM pomu_sklad WHERE cis_pomucky=@cis_pomu AND sklad=@sklad ";


                if (id_cis1 != null && id_cis2 != null && id_pol1 != null && id_pol2 != null)
                    sqlCall += "AND id_cis1=@id_cis1 AND id_pol1=@id_pol1 AND id_cis2=@id_cis2 AND id_pol2=@id_pol2";
                else if (id_cis1 == null && id_cis2 == null && id_pol1 == null && id_pol2 == null)
                    sqlCall += "AND id_cis1 IS NULL AND id_pol1 IS NULL AND id_cis2 IS NULL AND id_pol2 IS NULL ";
                else if (id_cis1 != null && id_cis2 != null && id_pol1 == null && id_pol2 == null)
                    sqlCall += "AND (id_cis1=@id_cis1 OR id_cis1 IS NULL) AND id_pol1 IS NULL AND (id_cis2=@id_cis2 OR id_cis2 IS NULL) AND id_pol2 IS NULL ";
                else if (id_cis1 != null && id_cis2 != null && id_pol1 != null && id_pol2 == null)
                    sqlCall += "AND id_cis1=@id_cis1 AND id_pol1=@id_pol1 AND id_cis2=@id_cis2 AND id_pol2 IS NULL";
                else if (id_cis1 != null && id_cis2 != null && id_pol1 == null && id_pol2 != null)
                    sqlCall += "AND id_cis1=@id_cis1 AND id_pol1 IS NULL AND id_cis2=@id_cis2 AND id_pol2=@id_pol2";


                

                sqlCall += skrozev(param, model, znacka, inv_cislo, vyr_cislo, pomu_pozn);


                // Reads the row as VydejPomucky does: posl_oper plus one becomes id_vyd and vyd_mn
                // includes mnozstvi. Here, though, cis_pol keeps the passed value.
                using (IDataReader read = SqlPrikaz.ExecuteReader(sqlCall, param))
                {
                    if (read.Read())
                    {
                        prij_mn = GetNullOrData.GetDecimal(read, "prij_mn", 0M);
                        vyd_mn = GetNullOrData.GetDecimal(read, "vyd_mn", 0M);
                        min_mn = GetNullOrData.GetDecimal(read, "min_mn", 0M);
                        posl_oper = GetNullOrData.GetInt32(read, "posl_oper", 0);
                        posl_oper++;
                        id_vyd = posl_oper;
                        vyd_mn = vyd_mn + mnozstvi;
                    }
                }

                // Both failures use the same message with the pomucka text appended.
                if(!vydMin)
                {
                    if (prij_mn == 0)
                    {
                        throw new Exception("Na skladě není dostatečné množství " + pomucka);
                    }
                    
                    if(prij_mn - vyd_mn < min_mn)
                    {
                        throw new Exception("Na skladě není dostatečné množství " + pomucka);
                    }
                }
            }

            else
                sklad = "X";

            // The UPDATE repeats the size-pattern choice so that it hits the same row set as the
            // SELECT, further limited by the passed cis_pol.
            if (pomSklad)
            {
                sqlCall = "UPDATE pomu_sklad SET vyd_mn = @vyd_mn, posl_oper=@posl_oper WHERE cis_pomucky = @cis_pomu AND sklad=@sklad AND cis_pol=@cis_pol ";


                if (id_cis1 != null && id_cis2 != null && id_pol1 != null && id_pol2 != null)
                    sqlCall += "AND id_cis1=@id_cis1 AND id_pol1=@id_pol1 AND id_cis2=@id_cis2 AND id_pol2=@id_pol2";
                else if (id_cis1 == null && id_cis2 == null && id_pol1 == null && id_pol2 == null)
                    sqlCall += "AND id_cis1 IS NULL AND id_pol1 IS NULL AND id_cis2 IS NULL AND id_pol2 IS NULL ";
                else if (id_cis1 != null && id_cis2 != null && id_pol1 == null && id_pol2 == null)
                    sqlCall += "AND (id_cis1=@id_cis1 OR id_cis1 IS NULL) AND id_pol1 IS NULL AND (id_cis2=@id_cis2 OR id_cis2 IS NULL) AND id_pol2 IS NULL ";
                else if (id_cis1 != null && id_cis2 != null && id_pol1 != null && id_pol2 == null)
                    sqlCall += "AND id_cis1=@id_cis1 AND id_pol1=@id_pol1 AND id_cis2=@id_cis2 AND id_pol2 IS NULL";
                else if (id_cis1 != null && id_cis2 != null && id_pol1 == null && id_pol2 != null)
                    sqlCall += "AND id_cis1=@id_cis1 AND id_pol1 IS NULL AND id_cis2=@id_cis2 AND id_pol2=@id_pol2";


                

                // skrozev appends the same unique-attribute conditions as it did for the select.
                sqlCall += skrozev(param, model, znacka, inv_cislo, vyr_cislo, pomu_pozn);
                SqlPrikaz.AddInParametr(param, "vyd_mn", DbType.Decimal, vyd_mn);
                SqlPrikaz.AddInParametr(param, "posl_oper", DbType.Int32, posl_oper);
                SqlPrikaz.ExecuteNonQuery(sqlCall, true, param);
            }


            if (id_cis1 == null)
                id_cis1 = -1;
            if (id_cis2 == null)
                id_cis2 = -1;

            SqlPrikaz.AddInParametr(param, "id_cis11", DbType.Int32, id_cis1);
            SqlPrikaz.AddInParametr(param, "id_cis21", DbType.Int32, id_cis2);

            // Same insert as VydejPomucky except that vyd_bez_nar is 'a'. It is not wrapped in a
            // try block, so database errors reach the caller unchanged.
            string sqli = "INSERT INTO pomu_zam (os_cislo, cislo_pom, sklad, cis_pomucky, cis_pol, id_vyd, pocet, perioda,dat_vyd,dat_vrac, duv_vrac, prev_na_os_cislo, prev_na_cislo_pom,dat_stor,uzivatel,id_cis1,id_pol1,vel1,id_cis2,id_pol2,vel2,cena,znacka,model,inv_cislo,vyr_cislo,poznamka,dat_exp,vyd_karta,vrac_karta,vyd_bez_nar,pomu_pozn) "
                + "VALUES (@os_cislo,@cislo_pom,@sklad,@cis_pomu,@cis_pol,@id_vyd,@mnozstvi,@perioda,"

                + SqlPrikaz.DateTimeToString(datum)
                + ",NULL,NULL,NULL,NULL,NULL,@uzivatel,@id_cis11,@id_pol1,@vel1,@id_cis21,@id_pol2,@vel2,@cena,@znacka,@model,@inv_cislo,@vyr_cislo,@poznamka,NULL,'n',NULL,'a',@pomu_pozn)";

            SqlPrikaz.AddInParametr(param, "id_vyd", DbType.Int16, id_vyd);
            SqlPrikaz.AddInParametr(param, "mnozstvi", DbType.Decimal, mnozstvi);
            SqlPrikaz.AddInParametr(param, "perioda", DbType.Int16, perioda);
            SqlPrikaz.AddInParametr(param, "uzivatel", DbType.String, uziv);
            SqlPrikaz.AddInParametr(param, "model", DbType.String, model);
            SqlPrikaz.AddInParametr(param, "znacka", DbType.String, znacka);
            SqlPrikaz.AddInParametr(param, "inv_cislo", DbType.String, inv_cislo);
            SqlPrikaz.AddInParametr(param, "vyr_cislo", DbType.String, vyr_cislo);
            SqlPrikaz.AddInParametr(param, "pomu_pozn", DbType.String, pomu_pozn);
            SqlPrikaz.AddInParametr(param, "poznamka", DbType.String, poznamka);


            if (cena == null)
                SqlPrikaz.AddInParametr(param, "cena", DbType.Decimal, DBNull.Value);
            else
                SqlPrikaz.AddInParametr(param, "cena", DbType.Decimal, cena);

            SqlPrikaz.ExecuteNonQuery(sqli, true, param);

            return true;
        }

        public static bool Vraceni_pomucky(DateTime datum, string pomucka, string sklad, DateTime dat_vyd, decimal mnozstvi, int id_vyd, decimal os_cislo, short cis_pom,
            DateTime? dat_vrac, bool storno, string duv_vrac, decimal? os_cislo_nove, short? cislo_pom_nove, int cis_pol, string cislo_pomucky = null, 
            string model = null, string znacka = null, string inv_cislo=null, string vyr_cislo = null, string pomu_pozn = null,
            bool smazatStarou = false, double? cena = null)
        {
            decimal vyd_mn = 0;
            decimal prij_mn = 0;
            decimal min_mn = 0;
            int? posl_oper = 0;
            bool pomSklad = Funkce.Parametr_cti.Get("*pomucky_sklady") == "a";

            // The item number and the duv_vrac code are each the part before the first '-',
            // matching the "cis - name" and "cislo-vyznam" forms built elsewhere.
            if (string.IsNullOrEmpty(cislo_pomucky))
            {
                cislo_pomucky = pomucka.Split('-')[0];
                cislo_pomucky = cislo_pomucky.Trim();
            }
            if (duv_vrac != null)
            {
                duv_vrac = duv_vrac.Split('-')[0];
                duv_vrac = duv_vrac.Trim();
            }
            // sklad must not be null because it is trimmed before use.
            sklad = sklad.Trim();

            // Empty unique-attribute strings become null, so skrozev and the "is null" branches
            // below treat them as absent.
            if (string.IsNullOrEmpty(model))
                model = null;
            if (string.IsNullOrEmpty(znacka))
                znacka = null;
            if (string.IsNullOrEmpty(inv_cislo))
                inv_cislo = null;
            if (string.IsNullOrEmpty(vyr_cislo))
                vyr_cislo = null;
            if (string.IsNullOrEmpty(pomu_pozn))
                pomu_pozn = null;

            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "sklad", DbType.String, sklad);
            SqlPrikaz.AddInParametr(param, "cislo_pomucky", DbType.String, cislo_pomucky);
            SqlPrikaz.AddInParametr(param, "id_vyd", DbType.Int16, id_vyd);
            SqlPrikaz.AddInParametr(param, "mnozstvi", DbType.Decimal, mnozstvi);
            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, os_cislo);
            SqlPrikaz.AddInParametr(param, "cis_pom", DbType.Int16, cis_pom);
            SqlPrikaz.AddInParametr(param, "duv_vrac", DbType.String, duv_vrac);
            SqlPrikaz.AddInParametr(param, "os_cislo_nove", DbType.Decimal, os_cislo_nove);
            SqlPrikaz.AddInParametr(param, "cislo_pom_nove", DbType.Int16, cislo_pom_nove);
            SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int16, cis_pol);
            SqlPrikaz.AddInParametr(param, "model", DbType.String, model);
            SqlPrikaz.AddInParametr(param, "znacka", DbType.String, znacka);
            SqlPrikaz.AddInParametr(param, "inv_cislo", DbType.String, inv_cislo);
            SqlPrikaz.AddInParametr(param, "vyr_cislo", DbType.String, vyr_cislo);
            SqlPrikaz.AddInParametr(param, "pomu_pozn", DbType.String, pomu_pozn);
            SqlPrikaz.AddInParametr(param, "cena", DbType.Double, cena);

            // Quantity rows are changed only in sklad mode. They are not changed for a storno of a
            // row that already has dat_vrac.
            if (pomSklad)
            {
                if (!storno || (storno && dat_vrac == null))
                {
                    string sql;
                    // Reads the exact pomu_sklad row named by sklad, item and cis_pol. With no
                    // row, the amounts stay 0.
                    using (IDataReader read = SqlPrikaz.ExecuteReader("SELECT vyd_mn,posl_oper,prij_mn,min_mn from pomu_sklad WHERE sklad=@sklad AND cis_pomucky=@cislo_pomucky AND cis_pol=@cis_pol ", param))
                    {
                        if (read.Read())
                        {
                            prij_mn = GetNullOrData.GetDecimal(read, "prij_mn", 0);
                            vyd_mn = GetNullOrData.GetDecimal(read, "vyd_mn", 0);
                            posl_oper = GetNullOrData.GetInt32(read, "posl_oper");
                            min_mn = GetNullOrData.GetDecimal(read, "min_mn", 0);
                        }
                        read.Close();
                    }


                    // Returning mnozstvi lowers vyd_mn; for example, vyd_mn 4 and mnozstvi 1 write
                    // 3.
                    vyd_mn = vyd_mn - mnozstvi;

                    // smazatStarou also lowers prij_mn by the same amount, and a new pomu_sklad
                    // row holding that amount is inserted further down. For example, prij_mn 10,
                    // vyd_mn 4 and mnozstvi 2 leave 8 and 2 on the old row and 2 and 0 on the new
                    // one.
                    if(smazatStarou)
                    {
                        prij_mn -= mnozstvi;
                    }

                    sql = "UPDATE pomu_sklad SET vyd_mn=@vyd_mn, prij_mn=@prij_mn WHERE sklad=@sklad AND cis_pomucky=@cislo_pomucky AND cis_pol=@cis_pol";

                    // In unique-attribute mode, the update also requires each unique attribute to
                    // match case-insensitively, or to be NULL when the argument is empty.
                    if (Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
                    {
                        if (string.IsNullOrEmpty(model))
                            sql += " AND model is null";
                        else
                        {
                            sql += " AND upper(model) = @model_horni";
                            SqlPrikaz.AddInParametr(param, "model_horni", DbType.String, model.ToUpper().Trim());
                        }
                        if (string.IsNullOrEmpty(znacka))
                            sql += " AND znacka is null";
                        else
                        {
                            sql += " AND upper(znacka) = @znacka_horni";
                            SqlPrikaz.AddInParametr(param, "znacka_horni", DbType.String, znacka.ToUpper().Trim());
                        }
                        if (string.IsNullOrEmpty(inv_cislo))
                            sql += " AND inv_cislo is null";
                        else
                        {
                            sql += " AND upper(inv_cislo) = @inv_cislo_horni";
                            SqlPrikaz.AddInParametr(param, "inv_cislo_horni", DbType.String, inv_cislo.ToUpper().Trim());
                        }
                        if (string.IsNullOrEmpty(vyr_cislo))
                            sql += " AND vyr_cislo is null";
                        else
                        {
                            sql += " AND upper(vyr_cislo) = @vyr_cislo_horni";
                            SqlPrikaz.AddInParametr(param, "vyr_cislo_horni", DbType.String, vyr_cislo.ToUpper().Trim());
                        }
                        if (string.IsNullOrEmpty(pomu_pozn))
                            sql += " AND pomu_pozn is null";
                        else
                        {
                            sql += " AND upper(pomu_pozn) = @pomu_pozn_horni";
                            SqlPrikaz.AddInParametr(param, "pomu_pozn_horni", DbType.String, pomu_pozn.ToUpper().Trim());
                        }
                    }

                    SqlPrikaz.AddInParametr(param, "vyd_mn", DbType.Decimal, vyd_mn);
                    SqlPrikaz.AddInParametr(param, "prij_mn", DbType.Decimal, prij_mn);
                    SqlPrikaz.AddInParametr(param, "posl_oper", DbType.Decimal, posl_oper);
                    SqlPrikaz.AddInParametr(param, "min_mn", DbType.Decimal, min_mn);
                    SqlPrikaz.ExecuteNonQuery(sql, true, param);

                    if (smazatStarou)
                    {
                        // The new cis_pol is the highest for the item in that sklad plus one.
                        int cisPol = skalarInt32("select cis_pol from pomu_sklad where sklad=@sklad and cis_pomucky=@cislo_pomucky order by cis_pol desc", param, 0);
                        cisPol++;

                        // Sizes for the new row are copied from the row at the original cis_pol,
                        // with empty values stored as null.
                        DataTable dtbl = SqlPrikaz.ExecuteCommand("select * from pomu_sklad where sklad=@sklad AND cis_pomucky=@cislo_pomucky AND cis_pol=@cis_pol", ref param);

                        string id_cis1 = !string.IsNullOrEmpty(dtbl.Rows[0]["id_cis1"].ToString().Trim()) ? dtbl.Rows[0]["id_cis1"].ToString().Trim() : null;
                        string id_pol1 = !string.IsNullOrEmpty(dtbl.Rows[0]["id_pol1"].ToString().Trim()) ? dtbl.Rows[0]["id_pol1"].ToString().Trim() : null;
                        string vel1 = !string.IsNullOrEmpty(dtbl.Rows[0]["vel1"].ToString().Trim()) ? dtbl.Rows[0]["vel1"].ToString().Trim() : null;
                        string id_cis2 = !string.IsNullOrEmpty(dtbl.Rows[0]["id_cis2"].ToString().Trim()) ? dtbl.Rows[0]["id_cis2"].ToString().Trim() : null;
                        string id_pol2 = !string.IsNullOrEmpty(dtbl.Rows[0]["id_pol2"].ToString().Trim()) ? dtbl.Rows[0]["id_pol2"].ToString().Trim() : null;
                        string vel2 = !string.IsNullOrEmpty(dtbl.Rows[0]["vel2"].ToString().Trim()) ? dtbl.Rows[0]["vel2"].ToString().Trim() : null;


                        SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int32, id_cis1);
                        SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int32, id_cis2);
                        SqlPrikaz.AddInParametr(param, "id_pol1", DbType.Int32, id_pol1);
                        SqlPrikaz.AddInParametr(param, "id_pol2", DbType.Int32, id_pol2);
                        SqlPrikaz.AddInParametr(param, "vel1", DbType.String, vel1);
                        SqlPrikaz.AddInParametr(param, "vel2", DbType.String, vel2);
                        SqlPrikaz.AddInParametr(param, "cis_pol_new", DbType.Decimal, cisPol);
                        // This is a positional insert, so the column order of pomu_sklad must
                        // match this VALUES list; PresunMeziSklady and PrijemkaSklad use the same
                        // list.
                        SqlPrikaz.ExecuteNonQuery("INSERT INTO pomu_sklad VALUES (@sklad,@cislo_pomucky,@cis_pol_new,@mnozstvi,0,0,@cena,null,0,@id_cis1,@id_pol1,@vel1,@id_cis2,@id_pol2,@vel2,@znacka,@model,@inv_cislo,@vyr_cislo,@pomu_pozn,null)", true, param);
                    }
                }
            }

            // Globals.OsCisloAktUser is recorded as the user who made the storno or return.
            SqlPrikaz.AddInParametr(param, "os_cislo_vrac", DbType.Decimal, Globals.OsCisloAktUser);
            // storno sets dat_stor. Otherwise dat_vrac, duv_vrac and the transfer target are set.
            // Both paths record sklad_vrac and cis_pol_vrac, and both select the pomu_zam row by
            // sklad, item, id_vyd, employee, pomer and cis_pol plus the skrozev conditions.
            if (storno)
                SqlPrikaz.ExecuteNonQuery("UPDATE pomu_zam SET dat_stor=" + SqlPrikaz.DateTimeToString(datum)
                 + ", sklad_vrac=@sklad "
                 + ", cis_pol_vrac=@cis_pol, uzivatel_stor=@os_cislo_vrac  WHERE "
                 + "sklad=@sklad AND cis_pomucky=@cislo_pomucky AND id_vyd=@id_vyd "
                 + "AND os_cislo=@os_cislo AND cislo_pom=@cis_pom AND cis_pol=@cis_pol" + skrozev(param, model, znacka, inv_cislo, vyr_cislo, pomu_pozn), true, param);

            else
                SqlPrikaz.ExecuteNonQuery("UPDATE pomu_zam SET dat_vrac=" + SqlPrikaz.DateTimeToString(datum) + ", "
                 + " duv_vrac=@duv_vrac,prev_na_os_cislo=@os_cislo_nove, prev_na_cislo_pom=@cislo_pom_nove "
                 + ", sklad_vrac=@sklad "
                 + ", cis_pol_vrac=@cis_pol, uzivatel_vrac=@os_cislo_vrac  WHERE "
                 + "sklad=@sklad AND cis_pomucky=@cislo_pomucky AND id_vyd=@id_vyd "
                 + "AND os_cislo=@os_cislo AND cislo_pom=@cis_pom AND cis_pol=@cis_pol" + skrozev(param, model, znacka, inv_cislo, vyr_cislo, pomu_pozn), true, param);
            return true;
        }

        public static DataTable ZkontrolujPomuckyBezPrijatych()
        {
            DataTable dtbl = new DataTable();

            dtbl.Columns.Add("cis_pomucky", typeof(string));
            dtbl.Columns.Add("nazev", typeof(string));
            dtbl.Columns.Add("sklad", typeof(string));
            dtbl.Columns.Add("cis_pol", typeof(int));



            // Lists current pomu_sklad rows (dat_znepl NULL) whose prij_mn and vyd_mn are both
            // zero, with the catalogue name. The result replaces the table built above, so its
            // columns come from this select list.
            dtbl = SqlPrikaz.ExecuteCommand("select pomu_sklad.cis_pomucky as cis_pomucky, nazev, sklad, cis_pol from pomu_sklad join pomu on pomu_sklad.cis_pomucky = pomu.cis_pomucky where prij_mn = 0 AND vyd_mn = 0 and dat_znepl is null");




            return dtbl;
        }

        public static void ZnaplatniPrazdne()
        {
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "dat_znepl", DbType.Date, DateTime.Today);
            // Sets dat_znepl to today on exactly the rows that ZkontrolujPomuckyBezPrijatych
            // lists. This takes them out of the "dat_znepl is null" queries elsewhere.
            SqlPrikaz.ExecuteNonQuery("update pomu_sklad set dat_znepl = @dat_znepl where prij_mn = 0 AND vyd_mn = 0 and dat_znepl is null", true, param);
        }

        public static void PresunMeziSklady(string skladZe, string cis_pomucky, int cis_pol, string skladKam, int cis_pol2, float kolik)
        {
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "sklad_ze", DbType.String, skladZe);
            SqlPrikaz.AddInParametr(param, "sklad_kam", DbType.String, skladKam);
            SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);
            SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int32, cis_pol);
            SqlPrikaz.AddInParametr(param, "kolik", DbType.Single, kolik);

            // Loads the source row. Rows[0] below assumes it exists.
            DataTable dtbl = SqlPrikaz.ExecuteCommand("select * from pomu_sklad where sklad = @sklad_ze and cis_pomucky = @cis_pomucky and cis_pol = @cis_pol", ref param);

            // cis_pol2 equal to 1 asks for a target row that matches the source row's sizes and
            // unique attributes, each of which may be NULL on the target. No match gives 0, which
            // creates a new target row below. Any other non-zero value is used directly as the
            // target cis_pol.
            if(cis_pol2 == 1)
            {
                SqlPrikaz.AddInParametr(param, "h_id_cis1", DbType.String, dtbl.Rows[0]["id_cis1"].ToString());
                SqlPrikaz.AddInParametr(param, "h_id_pol1", DbType.String, dtbl.Rows[0]["id_pol1"].ToString());
                SqlPrikaz.AddInParametr(param, "h_vel1", DbType.String, dtbl.Rows[0]["vel1"].ToString());
                SqlPrikaz.AddInParametr(param, "h_id_cis2", DbType.String, dtbl.Rows[0]["id_cis2"].ToString());
                SqlPrikaz.AddInParametr(param, "h_id_pol2", DbType.String, dtbl.Rows[0]["id_pol2"].ToString());
                SqlPrikaz.AddInParametr(param, "h_vel2", DbType.String, dtbl.Rows[0]["vel2"].ToString());
                SqlPrikaz.AddInParametr(param, "h_znacka", DbType.String, dtbl.Rows[0]["znacka"].ToString().Trim());
                SqlPrikaz.AddInParametr(param, "h_model", DbType.String, dtbl.Rows[0]["model"].ToString().Trim());
                SqlPrikaz.AddInParametr(param, "h_inv_cislo", DbType.String, dtbl.Rows[0]["inv_cislo"].ToString().Trim());
                SqlPrikaz.AddInParametr(param, "h_vyr_cislo", DbType.String, dtbl.Rows[0]["vyr_cislo"].ToString().Trim());
                SqlPrikaz.AddInParametr(param, "h_pomu_pozn", DbType.String, dtbl.Rows[0]["pomu_pozn"].ToString().Trim());
                cis_pol2 = skalarInt32("select cis_pol from pomu_sklad where sklad = @sklad_kam and cis_pomucky = @cis_pomucky and (id_cis1 = @h_id_cis1 or id_cis1 is null) and (id_pol1 = @h_id_pol1 or id_pol1 is null) and (vel1 = @h_vel1 or vel1 is null) and (id_cis2 = @h_id_cis2 or id_cis2 is null) and (id_pol2 = @h_id_pol2 or id_pol2 is null) and (vel2 = @h_vel2 or vel2 is null) and (znacka = @h_znacka or znacka is null) and (model = @h_model or model is null) and (inv_cislo = @h_inv_cislo or inv_cislo is null) and (vyr_cislo = @h_vyr_cislo or vyr_cislo is null) and (pomu_pozn = @h_pomu_pozn or pomu_pozn is null)", param, 0);
            }
            

            // kolik is taken from the source prij_mn first. Anything other than exactly one
            // affected row calls SqlPrikaz.Rollback and stops.
            if (SqlPrikaz.ExecuteNonQuery("update pomu_sklad set prij_mn = prij_mn - @kolik where sklad = @sklad_ze and cis_pomucky = @cis_pomucky and cis_pol = @cis_pol", true, param) == 1)
            {
                if(cis_pol2 == 0)
                {
                    // The new target cis_pol is the highest for the item in the target sklad plus
                    // one; for example 3 gives 4, and no rows give 1.
                    cis_pol2 = skalarInt32("select cis_pol from pomu_sklad where cis_pomucky = @cis_pomucky and sklad = @sklad_kam order by cis_pol desc", param, 0);
                    cis_pol2++;

                    // cena, dat_exp and all size and attribute values are copied from the source
                    // row, with empty strings stored as null.
                    object cena = dtbl.Rows[0]["cena"];
                    object dat_exp = dtbl.Rows[0]["dat_exp"];
                    object id_cis1 = dtbl.Rows[0]["id_cis1"];
                    object id_pol1 = dtbl.Rows[0]["id_pol1"];
                    string vel1 = !string.IsNullOrEmpty(dtbl.Rows[0]["vel1"].ToString().Trim()) ? dtbl.Rows[0]["vel1"].ToString().Trim() : null;
                    object id_cis2 = dtbl.Rows[0]["id_cis2"];
                    object id_pol2 = dtbl.Rows[0]["id_pol2"];
                    string vel2 = !string.IsNullOrEmpty(dtbl.Rows[0]["vel2"].ToString().Trim()) ? dtbl.Rows[0]["vel2"].ToString().Trim() : null;
                    string znacka = !string.IsNullOrEmpty(dtbl.Rows[0]["znacka"].ToString().Trim()) ? dtbl.Rows[0]["znacka"].ToString().Trim() : null;
                    string model = !string.IsNullOrEmpty(dtbl.Rows[0]["model"].ToString().Trim()) ? dtbl.Rows[0]["model"].ToString().Trim() : null;
                    string inv_cislo = !string.IsNullOrEmpty(dtbl.Rows[0]["inv_cislo"].ToString().Trim()) ? dtbl.Rows[0]["inv_cislo"].ToString().Trim() : null;
                    string vyr_cislo = !string.IsNullOrEmpty(dtbl.Rows[0]["vyr_cislo"].ToString().Trim()) ? dtbl.Rows[0]["vyr_cislo"].ToString().Trim() : null;
                    string pomu_pozn = !string.IsNullOrEmpty(dtbl.Rows[0]["pomu_pozn"].ToString().Trim()) ? dtbl.Rows[0]["pomu_pozn"].ToString().Trim() : null;

                    SqlPrikaz.AddInParametr(param, "cis_pol2", DbType.Int32, cis_pol2);
                    SqlPrikaz.AddInParametr(param, "cena", DbType.Decimal, cena);
                    SqlPrikaz.AddInParametr(param, "dat_exp", DbType.DateTime, dat_exp);
                    SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int32, id_cis1);
                    SqlPrikaz.AddInParametr(param, "id_pol1", DbType.Int32, id_pol1);
                    SqlPrikaz.AddInParametr(param, "vel1", DbType.String, vel1);
                    SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int32, id_cis2);
                    SqlPrikaz.AddInParametr(param, "id_pol2", DbType.Int32, id_pol2);
                    SqlPrikaz.AddInParametr(param, "vel2", DbType.String, vel2);
                    SqlPrikaz.AddInParametr(param, "znacka", DbType.String, znacka);
                    SqlPrikaz.AddInParametr(param, "model", DbType.String, model);
                    SqlPrikaz.AddInParametr(param, "inv_cislo", DbType.String, inv_cislo);
                    SqlPrikaz.AddInParametr(param, "vyr_cislo", DbType.String, vyr_cislo);
                    SqlPrikaz.AddInParametr(param, "pomu_pozn", DbType.String, pomu_pozn);

                    // Positional insert with kolik as the first quantity. A result other than one
                    // row calls Rollback.
                    if (SqlPrikaz.ExecuteNonQuery("INSERT INTO pomu_sklad VALUES (@sklad_kam,@cis_pomucky,@cis_pol2,@kolik,0,0,@cena,@dat_exp,0,@id_cis1,@id_pol1,@vel1,@id_cis2,@id_pol2,@vel2,@znacka,@model,@inv_cislo,@vyr_cislo,@pomu_pozn,null)", true, param) != 1)
                    {
                        SqlPrikaz.Rollback();
                        return;
                    }
                }
                else
                {
                    // An existing target row gets kolik added to its prij_mn.
                    SqlPrikaz.AddInParametr(param, "cis_pol2", DbType.Int32, cis_pol2);
                    if(SqlPrikaz.ExecuteNonQuery("update pomu_sklad set prij_mn = prij_mn + @kolik where sklad = @sklad_kam and cis_pomucky = @cis_pomucky and cis_pol = @cis_pol2", true, param) != 1)
                    {
                        SqlPrikaz.Rollback();
                        return;
                    }
                }

            }
            else
            {
                SqlPrikaz.Rollback();
            }
        }

        public static void zmenMnozstviNaSklade(string sklad, string cis_pomucky, int cis_pol, float mnozstvi)
        {
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "mnozstvi", DbType.Single, mnozstvi);
            SqlPrikaz.AddInParametr(param, "sklad", DbType.String, sklad);
            SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);
            SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int32, cis_pol);

            // Sets prij_mn to the given value outright instead of adding to it. vyd_mn is
            // untouched, so the available amount becomes mnozstvi minus vyd_mn.
            SqlPrikaz.ExecuteNonQuery("update pomu_sklad set prij_mn = @mnozstvi where sklad = @sklad and cis_pomucky = @cis_pomucky and cis_pol = @cis_pol", true, param);
        }

        public static bool UlozVyrInvCislo(string inv_cislo, string vyr_cislo, decimal os_cislo, short cis_pom, string pomucka, string sklad, int index, string poznamka, double? cena, string model = null, string znacka = null, string pomu_pozn = null)
        {
            string cislPom = "";
            // The item number is the text before the first '-'. pomucka, sklad, inv_cislo and
            // vyr_cislo must not be null because they are trimmed.
            cislPom = pomucka.Split('-')[0];
            cislPom = cislPom.Trim();
            sklad = sklad.Trim();

            inv_cislo = inv_cislo.Trim();
            vyr_cislo = vyr_cislo.Trim();

            if (string.IsNullOrEmpty(inv_cislo))
                inv_cislo = null;
            if (string.IsNullOrEmpty(vyr_cislo))
                vyr_cislo = null;
            if (string.IsNullOrEmpty(poznamka))
                poznamka = null;

            // A cena of 0 is stored as NULL.
            if (cena == 0)
                cena = null;

            string sql = "UPDATE pomu_zam SET inv_cislo=@inv_cislo, vyr_cislo=@vyr_cislo, poznamka=@poznamka, cena=@cena WHERE os_cislo=@os_cislo AND cislo_pom=@cis_pom AND sklad=@sklad "
                  + "AND cis_pomucky=@cislo_pomu AND id_vyd=@id_vyd";

            ParametryPrikazu param = new ParametryPrikazu();
            // In unique-attribute mode, the row must also have NULL or a case-insensitively equal
            // model, znacka and pomu_pozn. Those three arguments are then trimmed here and must
            // not be null.
            if(Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
            {
                sql += " AND (model is null OR upper(model) = @model_horni)";
                sql += " AND (znacka is null OR upper(znacka) = @znacka_horni)";
                sql += " AND (pomu_pozn is null OR upper(pomu_pozn) = @pomu_pozn_horni)";
                SqlPrikaz.AddInParametr(param, "model_horni", DbType.String, model.ToUpper().Trim());
                SqlPrikaz.AddInParametr(param, "znacka_horni", DbType.String, znacka.ToUpper().Trim());
                SqlPrikaz.AddInParametr(param, "pomu_pozn_horni", DbType.String, pomu_pozn.ToUpper().Trim());
            }


            SqlPrikaz.AddInParametr(param, "vyr_cislo", DbType.String, vyr_cislo);
            SqlPrikaz.AddInParametr(param, "inv_cislo", DbType.String, inv_cislo);
            SqlPrikaz.AddInParametr(param, "sklad", DbType.String, sklad);
            SqlPrikaz.AddInParametr(param, "cislo_pomu", DbType.String, cislPom);
            // index is the id_vyd of the pomu_zam row being updated.
            SqlPrikaz.AddInParametr(param, "id_vyd", DbType.Int16, index);
            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, os_cislo);
            SqlPrikaz.AddInParametr(param, "cis_pom", DbType.Int16, cis_pom);
            SqlPrikaz.AddInParametr(param, "poznamka", DbType.String, poznamka);
            SqlPrikaz.AddInParametr(param, "cena", DbType.Double, cena);

            SqlPrikaz.ExecuteNonQuery(sql, true, param);

            return true;
        }

        public static bool CenaSchovej()
        {
            // A missing PomuckyCena parameter reads as "n", so this returns true by default. Any
            // other value returns false.
            if (Parametry.ParametrCti("PomuckyCena", "n").Trim() == "n")
                return true;
            return false;
        }

        public static bool EditaceCeny()
        {
            // Only "a" returns true; the default "n" and any other value return false.
            if (Parametry.ParametrCti("PomuckyCenaEditace", "n").Trim() == "a")
                return true;
            return false;
        }

        public static bool PomuBeznar()
        {
            // Reads pomucky_beznar straight from e_param. With no row, hodn keeps "n"; only "a"
            // returns true.
            string sqlv = "select hodnota from e_param where polozka='pomucky_beznar'";
            string hodn = "n";

            using (IDataReader read = SqlPrikaz.ExecuteReader(sqlv))
            {
                if (read.Read())
                    hodn = GetNullOrData.GetString(read, "hodnota", true);
                read.Close();
            }

            if (hodn == "a")
                return true;

            return false;
        }

        public static bool VydejBezNaroku
        {
            get
            {
                // Any exception while reading or converting the session value resets it to false.
                // Convert.ToBoolean accepts "True" and "False" in any letter case.
                try
                {
                    return Convert.ToBoolean(SessionInfo.GetVariable("prac_pomucka_vydejbeznaroku").ToString());
                }
                catch
                {
                    SessionInfo.SetVariable("prac_pomucka_vydejbeznaroku", false);
                    return false;
                }
            }
            set
            {
                SessionInfo.SetVariable("prac_pomucka_vydejbeznaroku", value);
            }
        }

        public static string Pomucka
        {
            get
            {
               // Holds the selected item as "cis - name", or "-1" when nothing is selected, for
               // CislaVel1 and CislaVel2. Unlike VydejBezNaroku, this getter has no fallback.
               return SessionInfo.GetVariable("prac_pomucka_vel").ToString();
            }

            set 
            {
                SessionInfo.SetVariable("prac_pomucka_vel", value);
            }
        }

        public static bool ZmenaVelikosti(string vel1, string vel2, string pomucka, int cisPomeru)
        {
            int? id_cis1 = null;
            int? id_cis2 = null;
            int? id_pol1 = null;
            int? id_pol2 = null;
            int test;

            // Without at least one size text, or without pomucka, nothing is stored and false is
            // returned.
            if (vel1 == null && vel2 == null)
                return false;
            if (pomucka == null)
                return false;

            string cisPom = pomucka.Split('-')[0];
            cisPom = cisPom.Trim();
            decimal osCis = Globals.OsCislo;
            // Reads the catalogue's size-list ids for the item. Any database error returns false.
            string sql2 = "Select vel1,vel2 from pomu where cis_pomucky=@cis_pomucky";

            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, osCis);
            SqlPrikaz.AddInParametr(param, "cisPomeru", DbType.Int16, cisPomeru);
            SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cisPom);

            try
            {
                using (IDataReader read = SqlPrikaz.ExecuteReader(sql2, param))
                {
                    if (read.Read())
                    {
                        id_cis1 = GetNullOrData.GetInt32(read, "vel1");
                        id_cis2 = GetNullOrData.GetInt32(read, "vel2");
                    }

                    read.Close();
                }
            }
            catch
            {
                return false;
            }

            // An item with NULL or -1 in both lists cannot take sizes.
            if ((id_cis1 == null && id_cis2 == null) || (id_cis1 == -1 && id_cis2 == -1))
                return false;

            // Each given text is turned into its id_pol within the item's list. An unknown text
            // leaves id_pol null.
            if(vel1 != null)
            {
                sql2 = "SELECT id_pol FROM pomu_cis_detail where id_cis=@id_cis1 AND hod_pol=@vel1";
                SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int16, id_cis1);
                SqlPrikaz.AddInParametr(param, "vel1", DbType.String, vel1);

                try
                {
                    using (IDataReader read = SqlPrikaz.ExecuteReader(sql2, param))
                    {
                        if(read.Read())
                        {
                            id_pol1 = GetNullOrData.GetInt32(read, "id_pol");
                        }
                        read.Close();
                    }
                }
                catch
                {
                    return false;
                }
                
            }

            if(vel2 != null)
            {
                SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int16, id_cis2);
                SqlPrikaz.AddInParametr(param, "vel2", DbType.String, vel2);
                sql2 = "SELECT id_pol FROM pomu_cis_detail where id_cis=@id_cis2 AND hod_pol=@vel2";
                try
                {
                    using (IDataReader read = SqlPrikaz.ExecuteReader(sql2, param))
                    {
                        if(read.Read())
                        {
                            id_pol2 = GetNullOrData.GetInt32(read, "id_pol");
                        }
                        read.Close();
                    }
                }
                catch
                {
                    return false;
                }
            }

            string sqlc = "";


            SqlPrikaz.AddInParametr(param, "datum_zmeny", DbType.Date, DateTime.Today);

            // Counts the employee's active pomu_vel_zam rows for the item. The count is passed as
            // @pocet for the insert below.
            sql2 = "Select Count(cis_pomucky) as pocet from pomu_vel_zam WHERE os_cislo=@os_cislo AND cislo_pom=@cisPomeru and cis_pomucky=@cis_pomucky and pouzit='a'";

            test = SqlPrikaz.ExecuteScalar<int>(sql2, 0, ref param);

            // Updates the active row only when its stored list ids still equal the catalogue's. A
            // row with other ids, or no row at all, gives 0 affected rows and leads to the insert.
            sqlc = "UPDATE pomu_vel_zam SET id_pol1=@id_pol1,id_cis1=@id_cis1,vel1=@vel1,id_pol2=@id_pol2,id_cis2=@id_cis2,vel2=@vel2, datum_zmeny=@datum_zmeny WHERE " +
                "os_cislo=@os_cislo AND cislo_pom=@cisPomeru and cis_pomucky=@cis_pomucky and pouzit='a'";


            sqlc += " AND id_cis1=@id_cis1 AND id_cis2=@id_cis2";

            SqlPrikaz.AddInParametr(param, "id_pol1", DbType.Int16, id_pol1);
            SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int16, id_cis1);
            SqlPrikaz.AddInParametr(param, "vel1", DbType.Int16, vel1);
            SqlPrikaz.AddInParametr(param, "id_pol2", DbType.Int16, id_pol2);
            SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int16, id_cis2);
            SqlPrikaz.AddInParametr(param, "vel2", DbType.Int16, vel2);
            SqlPrikaz.AddInParametr(param, "pocet", DbType.Int16, test);

            int vysl = 0;
            try
            {
                vysl = SqlPrikaz.ExecuteNonQuery(sqlc, true, param);
            }
            catch
            {
                return false;
            }

            if (vysl < 1)
            {
                // Positional insert of a new row dated today. The column order must match
                // pomu_vel_zam.
                string sqlca = "insert into pomu_vel_zam values(@os_cislo,@cisPomeru,@cis_pomucky,@id_cis1,@id_pol1,@vel1,@id_cis2,@id_pol2,@vel2,@pocet,'a','a',null,@datum_zmeny)";

                try
                {
                    SqlPrikaz.ExecuteNonQuery(sqlca, true, param);
                }
                catch (Exception)
                {
                    return false;
                }
            }

                
            

            return true;
        }

        public static int PotvrzeniVelikosti(decimal os_cislo, int cis_pom)
        {
            // Stamps today as datum_zmeny on every pomu_vel_zam row of the employee and pomer.
            // Returns the affected row count, or 0 on any error.
            string sql = "UPDATE pomu_vel_zam SET datum_zmeny=@datum_zmeny WHERE os_cislo=@os_cislo AND cislo_pom=@cisPomeru";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "os_cislo", DbType.Decimal, os_cislo);
            SqlPrikaz.AddInParametr(param, "cisPomeru", DbType.Int16, cis_pom);
            SqlPrikaz.AddInParametr(param, "datum_zmeny", DbType.Date, DateTime.Today);

            try
            {
                return SqlPrikaz.ExecuteNonQuery(sql, true, param);
            }
            catch
            {
                return 0;
            }
        }

        [PBProxyMethod()]
        public static void SestavaVelikosti([PBProxyType(typeof(DataTable))] ref string data)
        {
            // Selects employees in service today: datum_nastupu on or before today and
            // datum_vystupu on or after today, with NULL counting as open.
            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("k_datu", DbType.DateTime, DateTime.Now.Date));
            ParametryPrikazu param = p;
            DataTable tableOs = SqlPrikaz.ExecuteCommand("SELECT z.os_cislo FROM pracovnici z WHERE " +
                    "(z.datum_nastupu <= @k_datu OR z.datum_nastupu IS NULL) " +
                    "AND (z.datum_vystupu >= @k_datu OR z.datum_vystupu IS NULL)", ref param);

            List<decimal> osCislaList = new List<decimal>();
            foreach (DataRow row in tableOs.Rows)
                osCislaList.Add((decimal)row["os_cislo"]);

            DataTable tableRet = new DataTable();
            tableRet.Columns.Add("osCislo", typeof(decimal));
            tableRet.Columns.Add("cisPom", typeof(short));
            tableRet.Columns.Add("jmenoPrijmeni", typeof(string));
            tableRet.Columns.Add("stredisko", typeof(string));
            tableRet.Columns.Add("pracMisto", typeof(string));
            tableRet.Columns.Add("cis_pomucky", typeof(string));
            tableRet.Columns.Add("pomucka", typeof(string));
            tableRet.Columns.Add("vel1", typeof(string));
            tableRet.Columns.Add("vel2", typeof(string));
            tableRet.Columns.Add("datum_zmeny", typeof(DateTime));
            tableRet.Columns.Add("perioda", typeof(short));
            tableRet.Columns.Add("posl_vyd", typeof(DateTime));
            tableRet.Columns.Add("nasl_vyd", typeof(DateTime));
            tableRet.Columns.Add("cis_stredisko", typeof(string));
            tableRet.Columns.Add("cis_pracMisto", typeof(string));

            foreach (decimal osCis in osCislaList)
            {
                // Each pomer of each employee goes through NarokZamestnance on a fresh instance,
                // so the per-employee fields do not carry over. The output therefore also depends
                // on the session VydejBezNaroku flag and on unique-attribute mode.
                PracovniPomery auPomery = new PracovniPomery(osCis);
                DataTable tablePomery = auPomery.Pomery();

                foreach (DataRow rowPom in tablePomery.Rows)
                {
                    int cisPom = (short)rowPom["cislo_pom"];
                    PracovniPomucky auPomu = new PracovniPomucky();

                    DataTable tableNarok = auPomu.NarokZamestnance(osCis, (short)cisPom);

                    string jmenoPrijmeni = Funkce.Pracovnik.CeleJmeno(osCis);
                    string pracStr = "";
                    string cisStr = "";
                    // prac_str and prac_misto are "code - name" texts, where [0] is the code and
                    // [1] the name. A value without '-' leaves both empty because the name is read
                    // first and throws.
                    try
                    {
                        pracStr = rowPom["prac_str"].ToString().Split('-')[1].Trim();
                        cisStr = rowPom["prac_str"].ToString().Split('-')[0].Trim();
                    }
                    catch { }

                    string pracMisto = "";
                    string cisMisto = "";
                    try
                    {
                         pracMisto = rowPom["prac_misto"].ToString().Split('-')[1].Trim();
                         cisMisto = rowPom["prac_misto"].ToString().Split('-')[0].Trim();
                    }
                    catch { }


                    foreach (DataRow row in tableNarok.Rows)
                    {
                        DataRow rowRet = tableRet.NewRow();

                        string cisPomucky = "";
                        string pomucka = "";
                        try
                        {
                            // Here the code is read before the name. When pomucka has no '-', as
                            // for own-size rows after _doplnData, the whole text lands in
                            // cis_pomucky and pomucka stays empty.
                            cisPomucky = row["pomucka"].ToString().Split('-')[0].Trim();
                            pomucka = row["pomucka"].ToString().Split('-')[1].Trim();
                        }
                        catch { }

                        rowRet["osCislo"] = osCis;
                        rowRet["cisPom"] = cisPom;
                        rowRet["jmenoPrijmeni"] = jmenoPrijmeni;
                        rowRet["stredisko"] = pracStr;
                        rowRet["pracMisto"] = pracMisto;
                        rowRet["cis_stredisko"] = cisStr;
                        rowRet["cis_pracMisto"] = cisMisto;
                        rowRet["cis_pomucky"] = cisPomucky;
                        rowRet["pomucka"] = pomucka;
                        rowRet["vel1"] = row["vel1"];
                        rowRet["vel2"] = row["vel2"];
                        rowRet["perioda"] = row["perioda"];
                        rowRet["posl_vyd"] = row["posl_vyd"];
                        rowRet["nasl_vyd"] = row["nasl_vyd"];
                        rowRet["datum_zmeny"] = row["datum_zmeny"];
                        tableRet.Rows.Add(rowRet);

                    }
                }
            }

            // The table is serialised with its structure into the ref string for the caller.
            data = Funkce.F_DataWindow.SerializeTableToDwDataStyleWithStructure(tableRet);
        }

        public static int PrijemkaSklad(string sklad, string cis_pomucky, decimal prij_mn, decimal? cena, string uzivatel, DateTime? dat_prij = null,
            int id_cis1 = -1, int? id_pol1 = null, string vel1 = null, int id_cis2 = -1, int? id_pol2 = null, string vel2 = null, 
            string poznamka = null, DateTime? dat_stor = null, DateTime? dat_exp = null, string sarze = null, int cis_pol = 1,
            string znacka = null, string model = null, string inv_cislo = null, string vyr_cislo = null, string pomu_pozn = null)
        {
            const string priznak = "p";


            // The next receipt number is the highest cis_prij plus one, left-padded with zeros to
            // 10 characters. For example, "0000000041" gives "0000000042", and an empty table
            // gives "0000000002" because the fallback "1" is incremented too.
            string sql = "SELECT cis_prij FROM pomu_sklad_prij order by cis_prij desc";
            string test = SqlPrikaz.ExecuteScalarString(sql, true);
            if (string.IsNullOrEmpty(test))
                test = "1";

            ParametryPrikazu paramVyber = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(paramVyber, "sklad", DbType.String, sklad);
            SqlPrikaz.AddInParametr(paramVyber, "cis_pomucky", DbType.String, cis_pomucky);
            SqlPrikaz.AddInParametr(paramVyber, "znacka", DbType.String, znacka);
            SqlPrikaz.AddInParametr(paramVyber, "model", DbType.String, model);
            SqlPrikaz.AddInParametr(paramVyber, "inv_cislo", DbType.String, inv_cislo);
            SqlPrikaz.AddInParametr(paramVyber, "vyr_cislo", DbType.String, vyr_cislo);
            SqlPrikaz.AddInParametr(paramVyber, "pomu_pozn", DbType.String, pomu_pozn);

            // Finds the current row with the same list ids (-1 also matching NULL) and the same
            // positions (NULL matching only NULL). In unique-attribute mode it must also match any
            // given unique attributes. The highest such cis_pol is reused.
            sql = "SELECT cis_pol FROM pomu_sklad where cis_pomucky=@cis_pomucky AND sklad=@sklad";
            if (id_cis1 != -1)
                sql += " AND id_cis1=" + id_cis1;
            else
                sql += " AND (id_cis1=" + id_cis1 + " OR id_cis1 IS NULL)";
            if (id_cis2 != -1)
                sql += " AND id_cis2=" + id_cis2;
            else
                sql += " AND (id_cis2=" + id_cis2 + " OR id_cis2 IS NULL)";

            if (id_pol1 != null && id_pol2 != null)
                sql += " AND  id_pol1=" + id_pol1 + " AND id_pol2=" + id_pol2;
            else if (id_pol1 == null && id_pol2 == null)
                sql += " AND id_pol1 IS NULL AND id_pol2 IS NULL ";
            else if (id_pol1 != null && id_pol2 == null)
                sql += " AND id_pol1=" + id_pol1 + " AND id_pol2 IS NULL";
            else if(id_pol1 == null && id_pol2 != null)
                sql += " AND id_pol1 IS NULL  AND id_pol2=" + id_pol2;

            if (Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
            {
                if (!string.IsNullOrEmpty(znacka))
                    sql += " AND znacka = @znacka";
                if (!string.IsNullOrEmpty(model))
                    sql += " AND model = @model";
                if (!string.IsNullOrEmpty(inv_cislo))
                    sql += " AND inv_cislo = @inv_cislo";
                if (!string.IsNullOrEmpty(vyr_cislo))
                    sql += " AND vyr_cislo = @vyr_cislo";
                if (!string.IsNullOrEmpty(pomu_pozn))
                    sql += " AND pomu_pozn = @pomu_pozn";
            }

            sql += " AND dat_znepl is null order by cis_pol desc";
            cis_pol = skalarInt32(sql, paramVyber, 0);

            // With no matching row, the next cis_pol after the highest for the item in this sklad
            // is used, counting rows with dat_znepl set too; no rows give 1.
            if(cis_pol == 0)
            {
                sql = "SELECT cis_pol FROM pomu_sklad where cis_pomucky=@cis_pomucky AND sklad=@sklad";
                sql += " order by cis_pol desc";
                cis_pol = skalarInt32(sql, paramVyber, 0);
                cis_pol++;
            }








            // id_prij is the highest posl_oper of the matching rows plus one. When that posl_oper
            // is 0, the highest posl_oper of all rows for the item in the sklad is used instead.
            sql = "SELECT posl_oper FROM pomu_sklad where cis_pomucky=@cis_pomucky AND sklad=@sklad";
            if (id_cis1 != -1)
                sql += " AND id_cis1=" + id_cis1;
            else
                sql += " AND (id_cis1=" + id_cis1 + " OR id_cis1 IS NULL)";
            if (id_cis2 != -1)
                sql += " AND id_cis2=" + id_cis2;
            else
                sql += " AND (id_cis2=" + id_cis2 + " OR id_cis2 IS NULL)";

            if (id_pol1 != null && id_pol2 != null)
                sql += " AND  id_pol1=" + id_pol1 + " AND id_pol2=" + id_pol2;
            else if (id_pol1 == null && id_pol2 == null)
                sql += " AND id_pol1 IS NULL AND id_pol2 IS NULL ";
            else if (id_pol1 != null && id_pol2 == null)
                sql += " AND id_pol1=" + id_pol1 + " AND id_pol2 IS NULL";
            else if (id_pol1 == null && id_pol2 != null)
                sql += " AND id_pol1 IS NULL  AND id_pol2=" + id_pol2;

            sql += " order by posl_oper desc";

            int posl_oper = skalarInt32(sql, paramVyber, 0);
            if (posl_oper == 0)
            {
                sql = "SELECT posl_oper FROM pomu_sklad where cis_pomucky=@cis_pomucky AND sklad=@sklad  order by posl_oper desc";
                posl_oper = skalarInt32(sql, paramVyber, 0);
            }


            posl_oper++;

            decimal simp1 = Convert.ToDecimal(test);
            simp1++;

            test = "";
            // The padding loop runs 10 minus the digit count times, so a number with 10 or more
            // digits gets no zeros.
            for (int i = 0; i < (10 - simp1.ToString().Length); i++)
                test += "0";

            test += simp1.ToString();

            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "sklad", DbType.String, sklad);
            SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);
            SqlPrikaz.AddInParametr(param, "id_prij", DbType.Int32, posl_oper);
            SqlPrikaz.AddInParametr(param, "cis_pol", DbType.Int32, cis_pol);
            SqlPrikaz.AddInParametr(param, "cis_prij", DbType.String, test);
            SqlPrikaz.AddInParametr(param, "prij_mn", DbType.Decimal, prij_mn);
            SqlPrikaz.AddInParametr(param, "cena", DbType.Decimal, cena);
            SqlPrikaz.AddInParametr(param, "dat_exp", DbType.DateTime, dat_exp);
            SqlPrikaz.AddInParametr(param, "sarze", DbType.String, sarze);
            SqlPrikaz.AddInParametr(param, "priznak", DbType.String, priznak);
            SqlPrikaz.AddInParametr(param, "dat_prij", DbType.DateTime, dat_prij);
            SqlPrikaz.AddInParametr(param, "dat_stor", DbType.DateTime, dat_stor);
            SqlPrikaz.AddInParametr(param, "uzivatel", DbType.String, uzivatel);
            SqlPrikaz.AddInParametr(param, "id_cis1", DbType.Int32, id_cis1);
            SqlPrikaz.AddInParametr(param, "id_cis2", DbType.Int32, id_cis2);
            SqlPrikaz.AddInParametr(param, "id_pol1", DbType.Int32, id_pol1);
            SqlPrikaz.AddInParametr(param, "id_pol2", DbType.Int32, id_pol2);
            SqlPrikaz.AddInParametr(param, "vel1", DbType.String, vel1);
            SqlPrikaz.AddInParametr(param, "vel2", DbType.String, vel2);
            SqlPrikaz.AddInParametr(param, "poznamka", DbType.String, poznamka);
            SqlPrikaz.AddInParametr(param, "znacka", DbType.String, znacka);
            SqlPrikaz.AddInParametr(param, "model", DbType.String, model);
            SqlPrikaz.AddInParametr(param, "inv_cislo", DbType.String, inv_cislo);
            SqlPrikaz.AddInParametr(param, "vyr_cislo", DbType.String, vyr_cislo);
            SqlPrikaz.AddInParametr(param, "pomu_pozn", DbType.String, pomu_pozn);

            

            // prij_mn is read through skalarInt32, so it is converted to an int. -1 marks that the
            // chosen cis_pol has no current row.
            sql = "SELECT prij_mn from pomu_sklad WHERE sklad=@sklad AND cis_pomucky=@cis_pomucky AND cis_pol=@cis_pol AND dat_znepl is null";

            if(Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
            {
                if (!string.IsNullOrEmpty(znacka))
                    sql += " AND znacka = @znacka";
                if (!string.IsNullOrEmpty(model))
                    sql += " AND model = @model";
                if (!string.IsNullOrEmpty(inv_cislo))
                    sql += " AND inv_cislo = @inv_cislo";
                if (!string.IsNullOrEmpty(vyr_cislo))
                    sql += " AND vyr_cislo = @vyr_cislo";
                if (!string.IsNullOrEmpty(pomu_pozn))
                    sql += " AND pomu_pozn = @pomu_pozn";
            }


            decimal prij_mn_all = (decimal)skalarInt32(sql, param, -1);
            if (prij_mn_all != -1)
            {

                // For an existing row, the received amount is added and posl_oper is set to
                // id_prij; for example, 12 on hand plus 5 writes 17.
                prij_mn_all += prij_mn;

                SqlPrikaz.AddInParametr(param, "prij_mn_nove", DbType.Decimal, prij_mn_all);

                sql = "UPDATE pomu_sklad SET prij_mn=@prij_mn_nove, posl_oper=@id_prij WHERE sklad=@sklad AND cis_pomucky=@cis_pomucky AND cis_pol=@cis_pol";

                if (Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
                {
                    if (!string.IsNullOrEmpty(znacka))
                        sql += " AND znacka = @znacka";
                    if (!string.IsNullOrEmpty(model))
                        sql += " AND model = @model";
                    if (!string.IsNullOrEmpty(inv_cislo))
                        sql += " AND inv_cislo = @inv_cislo";
                    if (!string.IsNullOrEmpty(vyr_cislo))
                        sql += " AND vyr_cislo = @vyr_cislo";
                    if (!string.IsNullOrEmpty(pomu_pozn))
                        sql += " AND pomu_pozn = @pomu_pozn";
                }


                SqlPrikaz.ExecuteNonQuery(sql, true, param);
            }
            else
            {
                // For a new row, a positional insert stores prij_mn as received and id_prij as
                // posl_oper.
                SqlPrikaz.ExecuteNonQuery("INSERT INTO pomu_sklad VALUES (@sklad,@cis_pomucky,@cis_pol,@prij_mn,0,0,@cena,@dat_exp,@id_prij,@id_cis1,@id_pol1,@vel1,@id_cis2,@id_pol2,@vel2,@znacka,@model,@inv_cislo,@vyr_cislo,@pomu_pozn,null)", true, param);
            }

            // Every receipt is also logged in pomu_sklad_prij. If that insert affects no row,
            // Rollback is called and 0 is returned; otherwise the method returns 1.
            if (SqlPrikaz.ExecuteNonQuery("INSERT INTO pomu_sklad_prij values " +
                    "(@sklad,@cis_pomucky,@cis_pol,@id_prij,@cis_prij,@prij_mn,@cena," +
                    "@dat_exp," +
                    "@sarze,@priznak,@dat_prij,@dat_stor,@uzivatel,@id_cis1,@id_pol1,@vel1,@id_cis2,@id_pol2,@vel2,@poznamka)", true, param) < 1)
            {
                SqlPrikaz.Rollback();
                return 0;
            }

            return 1;
        }


        /// <summary>
        /// Zkončení parametrů se skladem
        /// </summary>
        /// <param name="param"></param>
        /// <param name="model"></param>
        /// <param name="znacka"></param>
        /// <param name="inv_cislo"></param>
        /// <param name="vyr_cislo"></param>
        /// <param name="pomu_pozn"></param>
        /// <returns></returns>
        private static string skrozev(ParametryPrikazu param, string model = null, string znacka = null, string inv_cislo = null, string vyr_cislo = null, string pomu_pozn = null)
        {
            // Empty or null inputs become "", and others are upper-cased and trimmed. A NULL
            // column matches anything, while a non-NULL column must equal the value
            // case-insensitively, so an empty argument matches only NULL or empty columns.
            model = string.IsNullOrEmpty(model) ? "" : model.ToUpper().Trim();
            znacka = string.IsNullOrEmpty(znacka) ? "" : znacka.ToUpper().Trim();
            inv_cislo = string.IsNullOrEmpty(inv_cislo) ? "" : inv_cislo.ToUpper().Trim();
            vyr_cislo = string.IsNullOrEmpty(vyr_cislo) ? "" : vyr_cislo.ToUpper().Trim();
            pomu_pozn = string.IsNullOrEmpty(pomu_pozn) ? "" : pomu_pozn.ToUpper().Trim();
            string sql = "";

            // Outside unique-attribute mode, this returns an empty string and adds no parameters.
            // The skr_ prefixes keep these parameters apart from the callers' own @model, @znacka
            // and similar names.
            if(Zakaznik.IsCurrent("ALRARIX") || Globals.RAActive("UNIKATNI_PRACOVNI_POMUCKY"))
            {
                SqlPrikaz.AddInParametr(param, "skr_model", DbType.String, model);
                SqlPrikaz.AddInParametr(param, "skr_znacka", DbType.String, znacka);
                SqlPrikaz.AddInParametr(param, "skr_inv_cislo", DbType.String, inv_cislo);
                SqlPrikaz.AddInParametr(param, "skr_vyr_cislo", DbType.String, vyr_cislo);
                SqlPrikaz.AddInParametr(param, "skr_pomu_pozn", DbType.String, pomu_pozn);
                sql += " AND (model is null OR upper(model) = @skr_model)";
                sql += " AND (znacka is null OR upper(znacka) = @skr_znacka)";
                sql += " AND (inv_cislo is null OR upper(inv_cislo) = @skr_inv_cislo)";
                sql += " AND (vyr_cislo is null OR upper(vyr_cislo) = @skr_vyr_cislo)";
                sql += " AND (pomu_pozn is null OR upper(pomu_pozn) = @skr_pomu_pozn)";
            }

            return sql;
        }

        private static int skalarInt32(string sql, ParametryPrikazu param, int vychozi)
        {
            // NULL or no result returns vychozi, so callers use 0 or -1 to mean not found.
            // Otherwise the value goes through Convert.ToInt32, which rounds a decimal result to
            // an integer.
            object hodnota = SqlPrikaz.ExecuteScalar(sql, param);
            if (hodnota == null || hodnota == DBNull.Value)
                return vychozi;
            return Convert.ToInt32(hodnota);
        }

        public static DataTable chybneVydane()
        {
            // Sums pocet of open pomu_zam rows (no dat_vrac and no dat_stor) per sklad, item and
            // cis_pol, further split by the size columns in the GROUP BY.
            DataTable tablevyd = SqlPrikaz.ExecuteCommand("SELECT sklad, cis_pomucky, cis_pol, SUM(pocet) AS pocet_vydanych FROM pomu_zam "
                    + "WHERE dat_vrac is null and dat_stor is null "
                    + "GROUP BY sklad, cis_pomucky, cis_pol, id_cis1, cis_pol, vel1, id_cis2, id_pol2, vel2");

            DataTable tablezmetene = new DataTable();
            tablezmetene.Columns.Add("sklad", typeof(string));
            tablezmetene.Columns.Add("cis_pomucky", typeof(string));
            tablezmetene.Columns.Add("cis_pol", typeof(int));
            tablezmetene.Columns.Add("pocet_vydanych", typeof(int));



            // Only in sklad mode are rows with sklad X reported, which is the value plain mode
            // writes. Outside sklad mode the result is empty.
            if(Funkce.Parametr_cti.Get("*pomucky_sklady") == "a")
            {
                foreach(DataRow row in tablevyd.Rows)
                {
                    if(row["sklad"].ToString().Trim() == "X")
                    {
                        DataRow zbezroku = tablezmetene.NewRow();
                        zbezroku["sklad"] = row["sklad"];
                        zbezroku["cis_pomucky"] = row["cis_pomucky"];
                        zbezroku["cis_pol"] = row["cis_pol"];
                        zbezroku["pocet_vydanych"] = row["pocet_vydanych"];

                        tablezmetene.Rows.Add(zbezroku);
                    }
                }
            }

            return tablezmetene;
        }

        public static DataTable chybneSklady()
        {
            DataTable retTable = new DataTable();
            retTable.Columns.Add("os_cislo", typeof(int));
            retTable.Columns.Add("cislo_pom", typeof(int));
            retTable.Columns.Add("sklad", typeof(string));
            retTable.Columns.Add("pomucka", typeof(string));
            retTable.Columns.Add("cis_pomucky", typeof(int));
            retTable.Columns.Add("cis_pol", typeof(int));
            retTable.Columns.Add("id_vyd", typeof(int));
            retTable.Columns.Add("pocet", typeof(int));
            retTable.Columns.Add("dat_vyd", typeof(DateTime));
            retTable.Columns.Add("uzivatel", typeof(string));
            retTable.Columns.Add("id_cis1", typeof(int));
            retTable.Columns.Add("id_pol1", typeof(int));
            retTable.Columns.Add("vel1", typeof(string));
            retTable.Columns.Add("id_cis2", typeof(int));
            retTable.Columns.Add("id_pol2", typeof(int));
            retTable.Columns.Add("vel2", typeof(string));
            retTable.Columns.Add("cena", typeof(decimal));
            retTable.Columns.Add("znacka", typeof(string));
            retTable.Columns.Add("model", typeof(string));
            retTable.Columns.Add("inv_cislo", typeof(string));
            retTable.Columns.Add("vyr_cislo", typeof(string));
            retTable.Columns.Add("poznamka", typeof(string));
            retTable.Columns.Add("pomu_pozn", typeof(string));
            retTable.Columns.Add("vyd_karta", typeof(string));
            retTable.Columns.Add("vrac_karta", typeof(string));
            retTable.Columns.Add("vyd_bez_nar", typeof(string));

            // Same selection as chybneVydane but row by row, with the catalogue name looked up for
            // each reported row.
            DataTable tabVydNevy = SqlPrikaz.ExecuteCommand("select * from pomu_zam where dat_vrac is null and dat_stor is null");

            if(Funkce.Parametr_cti.Get("*pomucky_sklady") == "a")
            {
                foreach (DataRow row in tabVydNevy.Rows)
                {
                    if (row["sklad"].ToString().Trim() == "X")
                    {
                        DataRow row2 = retTable.NewRow();
                        row2["os_cislo"] = row["os_cislo"];
                        row2["cislo_pom"] = row["cislo_pom"];
                        row2["sklad"] = row["sklad"];

                        ParametryPrikazu paramPom = new ParametryPrikazu();
                        SqlPrikaz.AddInParametr(paramPom, "cis_pomucky", DbType.String, row["cis_pomucky"].ToString().Trim());
                        string pom = SqlPrikaz.ExecuteScalar("select nazev from pomu where cis_pomucky = @cis_pomucky", paramPom) as string;

                        row2["cis_pomucky"] = row["cis_pomucky"];
                        row2["pomucka"] = pom;
                        row2["cis_pol"] = row["cis_pol"];
                        row2["id_vyd"] = (int)row["id_vyd"];
                        row2["pocet"] = row["pocet"];
                        row2["dat_vyd"] = row["dat_vyd"];
                        row2["uzivatel"] = row["uzivatel"];
                        row2["id_cis1"] = row["id_cis1"];
                        row2["id_pol1"] = row["id_pol1"];
                        row2["vel1"] = row["vel1"];
                        row2["id_cis2"] = row["id_cis2"];
                        row2["id_pol2"] = row["id_pol2"];
                        row2["vel2"] = row["vel2"];
                        row2["cena"] = row["cena"];
                        row2["znacka"] = row["znacka"];
                        row2["model"] = row["model"];
                        row2["inv_cislo"] = row["inv_cislo"];
                        row2["vyr_cislo"] = row["vyr_cislo"];
                        row2["poznamka"] = row["poznamka"];
                        row2["pomu_pozn"] = row["pomu_pozn"];
                        row2["vyd_karta"] = row["vyd_karta"];
                        row2["vrac_karta"] = row["vrac_karta"];
                        row2["vyd_bez_nar"] = row["vyd_bez_nar"];

                        retTable.Rows.Add(row2);
                    }
                }
            }

            return retTable;
        }

        public DataTable realnyStavSkladu()
        {
            DataTable retTab = new DataTable();
            retTab.Columns.Add("sklad", typeof(string));
            retTab.Columns.Add("cis_pomucky", typeof(string));
            retTab.Columns.Add("pomucka", typeof(string));
            retTab.Columns.Add("cis_pol", typeof(int));
            retTab.Columns.Add("vel1", typeof(string));
            retTab.Columns.Add("vel2", typeof(string));
            retTab.Columns.Add("prij_mn", typeof(int));
            retTab.Columns.Add("vyd_mn", typeof(int));
            retTab.Columns.Add("pocet_vydanych", typeof(int));
            retTab.Columns.Add("akt_mn", typeof(int));
            retTab.Columns.Add("znacka", typeof(string));
            retTab.Columns.Add("model", typeof(string));
            retTab.Columns.Add("inv_cislo", typeof(string));
            retTab.Columns.Add("vyr_cislo", typeof(string));
            retTab.Columns.Add("pomu_pozn", typeof(string));


            // Full outer join of pomu_sklad with the open, non-X pomu_zam sums. This gives rows
            // both for pomu_sklad entries with nothing issued and for issued sums with no
            // pomu_sklad row.
            DataTable test = SqlPrikaz.ExecuteCommand(
                "select z.sklad sklad, z.cis_pomucky cis_pomucky, z.cis_pol cis_pol, s.prij_mn prij_mn, s.vyd_mn vyd_mn, pocet_vydanych, znacka, model, inv_cislo, vyr_cislo, pomu_pozn, s.sklad sklad2, s.cis_pomucky cis_pomucky2, s.cis_pol cis_pol2, s.vel1 vel1, s.vel2 vel2 from pomu_sklad s " +
                "full outer join (SELECT sklad, cis_pomucky, cis_pol, SUM(pocet) AS pocet_vydanych FROM pomu_zam " +
                "WHERE dat_vrac is null and dat_stor is null and sklad <> 'X' GROUP BY sklad, cis_pomucky, cis_pol, id_cis1, cis_pol, vel1, id_cis2, id_pol2, vel2) z " +
                "on s.sklad = z.sklad and s.cis_pol = z.cis_pol and s.cis_pomucky = z.cis_pomucky");

            foreach(DataRow row in test.Rows)
            {
                DataRow row2 = retTab.NewRow();
                // Key columns come from the issue side and fall back to the pomu_sklad side when
                // they are NULL. Missing amounts become 0.
                row2["sklad"] = row["sklad"] != DBNull.Value ? row["sklad"] : row["sklad2"];
                row2["cis_pomucky"] = row["cis_pomucky"] != DBNull.Value ? row["cis_pomucky"] : row["cis_pomucky2"];
                ParametryPrikazu paramPom = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(paramPom, "cis_pomucky", DbType.String, row2["cis_pomucky"].ToString().Trim());
                string pomu = SqlPrikaz.ExecuteScalar("select nazev from pomu where cis_pomucky = @cis_pomucky", paramPom) as string;
                row2["pomucka"] = pomu;
                row2["cis_pol"] = row["cis_pol"] != DBNull.Value ? row["cis_pol"] : row["cis_pol2"];
                row2["vel1"] = row["vel1"];
                row2["vel2"] = row["vel2"];
                row2["prij_mn"] = row["prij_mn"] != DBNull.Value ? row["prij_mn"] : 0;
                row2["vyd_mn"] = row["vyd_mn"] != DBNull.Value ? row["vyd_mn"] : 0;
                row2["pocet_vydanych"] = row["pocet_vydanych"] != DBNull.Value ? row["pocet_vydanych"] : 0;
                row2["znacka"] = row["znacka"];
                row2["model"] = row["model"];
                row2["inv_cislo"] = row["inv_cislo"];
                row2["vyr_cislo"] = row["vyr_cislo"];
                row2["pomu_pozn"] = row["pomu_pozn"];
                // akt_mn is prij_mn minus vyd_mn parsed as integers; for example 20 and 7 give 13.
                // pocet_vydanych is listed beside it.
                row2["akt_mn"] = int.Parse(row2["prij_mn"].ToString().Trim()) - int.Parse(row2["vyd_mn"].ToString().Trim());

                retTab.Rows.Add(row2);
            }

            return retTab;
        }
        public static void VydavanaSVelikosti(string cis_pomucky, out bool chciVel1, out bool chciVel2)
        {
            // Reports which size slots the item uses. A slot counts when its catalogue list id is
            // a number above 0, so NULL, empty or -1 mean no size. The item must exist in pomu
            // because Rows[0] is read.
            string sql = "select vel1, vel2 from pomu where cis_pomucky=@cis_pomucky";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cis_pomucky", DbType.String, cis_pomucky);

            DataTable velData = SqlPrikaz.ExecuteCommand(sql, ref param);
            chciVel1 = false;
            if (velData.Rows[0][0] != null && !string.IsNullOrEmpty(velData.Rows[0][0].ToString().Trim()))
            {
                int cislCis = int.Parse(velData.Rows[0][0].ToString().Trim());
                chciVel1 = cislCis > 0;
            }

            chciVel2 = false;
            if (velData.Rows[0][1] != null && !string.IsNullOrEmpty(velData.Rows[0][1].ToString().Trim()))
            {
                int cislCis = int.Parse(velData.Rows[0][1].ToString().Trim());
                chciVel2 = cislCis > 0;
            }
        }
    }
}
