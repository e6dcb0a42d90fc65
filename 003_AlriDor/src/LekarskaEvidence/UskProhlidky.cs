/*
 * Manages completed medical examinations in the prohl table: single-row insert, update and delete,
 * selects for a person and relation, a fixed list of result codes, and a bulk import from a
 * semicolon-separated file. The import runs in stages: ImportUskutecneneCsv loads the file into an
 * all-string DataTable through CopyRowData, then ImportUskutecnene sorts it by os_cislo, checks
 * each row against the database and the allowed code letters, and either updates a matching
 * examination or inserts a new one. Problems go to the KSLogProcess passed in, field errors
 * through ZapisLog; most bad rows are logged and skipped, while an exception ends the run.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.Diagnostics;

namespace AlriDor.LekarskaEvidence
{
    /// <summary>
    /// Every member is static, so the class holds no state of its own and works only through its
    /// arguments, Globals and SqlPrikaz.
    /// </summary>
    [System.ComponentModel.DataObject()]
    public class UskProhlidky
    {
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static int InsertUskutecnene(Decimal aOsCislo, int aCisloPom, int aDrProh, string aVysl, string aPotlPeriod, string aPredNastup,
                                            DateTime? aDatum, int? aPlatce, int? aLekar, decimal? aCastka, string aPoznamka, string aVstup, DateTime? aUskutecnena)
        {

            InputChecker.Text(aVysl, 1, "vysl");
            InputChecker.Text(aVstup, 1, "vstup");
            InputChecker.Text(aPoznamka, 100, "poznamka");
            InputChecker.Text(aPotlPeriod, 1, "potl_period");
            InputChecker.Text(aPredNastup, 1, "pred_nastup");

            // Unlike InsertDodatecne, the text checks run before this guard, so they run even for
            // a call that then returns 0.
            if (aOsCislo < 1 || aCisloPom < 0)
            {
                return (0);
            }

            String vSql;

            // cis_pom is written as the literal NULL whatever aCisloPom holds; the relation select
            // below matches such rows through its "cis_pom is null" branch, so they show up under
            // every relation of the person. The {0} in the id position is filled through
            // SqlPrikaz.InsertWithSerial.
            vSql = "INSERT INTO prohl( id,os_cislo,cis_pom,dr_proh,vysl,potl_period,pred_nastup,datum,platce,lekar,castka,poznamka,vstup,uskutecnena " +
                   " ) VALUES( {0}, " +
                   SqlPrikaz.ValueToString(aOsCislo) + ", NULL, " +
                   SqlPrikaz.ValueToString(aDrProh) + ", " +
                   SqlPrikaz.ValueToString(aVysl) + ", " +
                   SqlPrikaz.ValueToString(aPotlPeriod) + ", " +
                   SqlPrikaz.ValueToString(aPredNastup) + ", " +
                   SqlPrikaz.ValueToString(aDatum) + ", " +
                   SqlPrikaz.ValueToString(aPlatce) + ", " +
                   SqlPrikaz.ValueToString(aLekar) + ", " +
                   SqlPrikaz.ValueToString(aCastka) + ", " +
                   SqlPrikaz.ValueToString(aPoznamka) + ", " +
                   SqlPrikaz.ValueToString(aVstup) + ", " +
                   SqlPrikaz.ValueToString(aUskutecnena) + " )";
            return (SqlPrikaz.InsertWithSerial(vSql, "prohl", "id", true));
        }

        /// <summary>
        /// All editable columns are rewritten for the row with id aId, so nulls replace stored
        /// values; os_cislo and cis_pom are not in the SET list and keep their values.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public static int UpdateUskutecnene(int aId, int aDrProh, string aVysl, string aPotlPeriod, string aPredNastup,
                                    DateTime? aDatum, int? aPlatce, int? aLekar, decimal? aCastka, string aPoznamka, string aVstup, DateTime? aUskutecnena)
        {
            String vSql;

            InputChecker.Text(aVysl, 1, "vysl");
            InputChecker.Text(aVstup, 1, "vstup");
            InputChecker.Text(aPoznamka, 100, "poznamka");
            InputChecker.Text(aPotlPeriod, 1, "potl_period");
            InputChecker.Text(aPredNastup, 1, "pred_nastup");

            vSql = "UPDATE prohl SET " + 
                   " dr_proh = " + SqlPrikaz.ValueToString(aDrProh) + ", " +
                   " vysl = " + SqlPrikaz.ValueToString(aVysl) + ", " +
                   " potl_period = " + SqlPrikaz.ValueToString(aPotlPeriod) + ", " +
                   " pred_nastup = " + SqlPrikaz.ValueToString(aPredNastup) + ", " +
                   " datum = " + SqlPrikaz.ValueToString(aDatum) + ", " +
                   " platce = " + SqlPrikaz.ValueToString(aPlatce) + ", " +
                   " lekar = " + SqlPrikaz.ValueToString(aLekar) + ", " +
                   " castka = " + SqlPrikaz.ValueToString(aCastka) + ", " +
                   " poznamka = " + SqlPrikaz.ValueToString(aPoznamka) + ", " +
                   " vstup = " + SqlPrikaz.ValueToString(aVstup) + ", " +
                   " uskutecnena = " + SqlPrikaz.ValueToString(aUskutecnena) + 
                    " WHERE id = " + SqlPrikaz.ValueToString(aId);
            return (SqlPrikaz.ExecuteNonQuery(vSql));
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
        public static int DeleteUskutecnene(int? aId)
        {
            String vSql;

            vSql = "DELETE FROM prohl WHERE id = " + SqlPrikaz.ValueToString(aId);
            return (SqlPrikaz.ExecuteNonQuery(vSql));
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable UskutecneneZam(ref String aErr)
        {
            return (UskutecneneZam(Globals.OsCislo, ref aErr));
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable UskutecneneZam(decimal aOsCislo, ref String aErr)
        {
            // Delegates to the three-argument overload, taking the relation number from
            // Globals.OsCisloPomer.CisloPom.
            return (UskutecneneZam(Globals.OsCislo, Globals.OsCisloPomer.CisloPom, ref aErr));
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable UskutecneneZam(decimal aOsCislo, short aPomCislo, ref String aErr)
        {

            DataTable vModified;
            DataRow r;

            String vSql;

            // The schema is fixed before the query so an empty or failed read still yields the
            // same columns; vek is not read from the database and is set to 0 for every row.
            vModified = new DataTable();
            vModified.Columns.Add("id", typeof(int));
            vModified.Columns.Add("os_cislo", typeof(decimal));
            vModified.Columns.Add("cislo_pom", typeof(short));
            vModified.Columns.Add("dr_proh", typeof(int));
            vModified.Columns.Add("vysl", typeof(String));
            vModified.Columns.Add("potl_period", typeof(String));
            vModified.Columns.Add("pred_nastup", typeof(String));
            vModified.Columns.Add("datum", typeof(DateTime));
            vModified.Columns.Add("uskutecnena", typeof(DateTime));
            vModified.Columns.Add("platce", typeof(int));
            vModified.Columns.Add("lekar", typeof(int));
            vModified.Columns.Add("castka", typeof(decimal));
            vModified.Columns.Add("poznamka", typeof(String));
            vModified.Columns.Add("vstup", typeof(String));
            vModified.Columns.Add("cetnost", typeof(int));
            vModified.Columns.Add("vek", typeof(int));

            try
            {

                // A record matches when it belongs to aOsCislo and to relation aPomCislo or to no
                // relation; e.g. for relation 2 rows with cis_pom 2 or NULL come back, cis_pom 1
                // does not. The comma join also drops records whose dr_proh has no row in dr_proh.
                vSql = "select prohl.id,prohl.os_cislo,prohl.cis_pom," +
                         "prohl.dr_proh,prohl.vysl,prohl.potl_period,prohl.pred_nastup,prohl.datum," +
                        "prohl.uskutecnena,prohl.platce,prohl.lekar,prohl.castka,prohl.vstup," +
                         "prohl.poznamka,dr_proh.cetnost from prohl,dr_proh where " +
                         "prohl.os_cislo = " + aOsCislo.ToString() +
                         " and ( prohl.cis_pom = " + aPomCislo.ToString() + " or prohl.cis_pom is null) and prohl.dr_proh = dr_proh.cislo ";
                using (IDataReader dr = SqlPrikaz.ExecuteReader(vSql))
                {
                    while (dr.Read())
                    {
                        r = vModified.NewRow();

                        r["id"] = GetNullOrData.GetDbInt32(dr, "id");
                        r["os_cislo"] = GetNullOrData.GetDbDecimal(dr, "os_cislo");
                        r["cislo_pom"] = GetNullOrData.GetDbInt16(dr, "cis_pom");
                        r["dr_proh"] = GetNullOrData.GetDbInt32(dr, "dr_proh");
                        r["vysl"] = GetNullOrData.GetDbString(dr, "vysl");
                        r["potl_period"] = GetNullOrData.GetDbString(dr, "potl_period");
                        r["pred_nastup"] = GetNullOrData.GetDbString(dr, "pred_nastup");
                        r["datum"] = GetNullOrData.GetDbDateTime(dr, "datum");
                        r["uskutecnena"] = GetNullOrData.GetDbDateTime(dr, "uskutecnena");
                        r["platce"] = GetNullOrData.GetDbInt32(dr, "platce");
                        r["lekar"] = GetNullOrData.GetDbInt32(dr, "lekar");
                        r["castka"] = GetNullOrData.GetDbDecimal(dr, "castka");
                        r["poznamka"] = GetNullOrData.GetDbString(dr, "poznamka");
                        r["vstup"] = GetNullOrData.GetDbString(dr, "vstup");
                        r["cetnost"] = GetNullOrData.GetDbInt16(dr, "cetnost");
                        r["vek"] = 0;
                        vModified.Rows.Add(r);
                    }
                    dr.Close();
                    dr.Dispose();
                }
            }
            catch (Exception naEx)
            {
                // Same contract as the dod_prohl select: the rows read so far are returned and the
                // message goes to aErr instead of being thrown.
                aErr = "Proces nemusí vykazovat správné výsledky, protože bylo pro osobní číslo: " + aOsCislo.ToString() + " identifikováno následující hlášení: " + naEx.Message;
            }
            return (vModified);

        }

        /// <summary>
        /// funkce pro tisk
        /// </summary>
        /// <returns>datový zdroj pro tisk</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable VysledekLekProhl()
        {
            // Builds a fixed lookup of four result codes, A, N, P and D, with display texts; these
            // are the same letters ImportUskutecnene accepts in the vysl column.
            DataTable dMod = new DataTable() { Columns = { { "zkratka", typeof(String) }, { "text", typeof(String) } } };
            DataRow dRow = dMod.NewRow();
            dRow["zkratka"] = "A"; dRow["text"] = "ZZ - Zdravotně způsobilý(á)"; dMod.Rows.Add(dRow);
            dRow = dMod.NewRow();
            dRow["zkratka"] = "N"; dRow["text"] = "ZN - Zdravotně nezpůsobilý(á)"; dMod.Rows.Add(dRow);
            dRow = dMod.NewRow();
            dRow["zkratka"] = "P"; dRow["text"] = "ZZP - Zdravotně způsobilý(á) s podmínkou"; dMod.Rows.Add(dRow);
            dRow = dMod.NewRow();
            dRow["zkratka"] = "D"; dRow["text"] = "DZN - Pozbyl(a) dlouhodobě zdravotní způsobilost"; dMod.Rows.Add(dRow);
            return (dMod);
        }

        /// <summary>
        /// Returns -1 when the file cannot be loaded; otherwise the value left in iVysledek by the
        /// last UPDATE or INSERT it ran, or 0 if none ran, so counts of new and updated rows appear
        /// only in the log.
        /// </summary>
        public static int ImportUskutecnene(string aZpusobImportu, string aSoubor, KSLogProcess aLogProcesu)
        {
            DataTable dtBuffer = new DataTable();
            if (!ImportUskutecneneCsv(aSoubor, ref dtBuffer, aLogProcesu)) return -1;

            // sort tabulky podle osobního čísla
            //
            dtBuffer.DefaultView.Sort = "os_cislo";
            // Every column loaded from the file is a string, so the sort is textual and 10 comes
            // before 9; ToTable copies the view so the loop sees rows in sorted order.
            dtBuffer = dtBuffer.DefaultView.ToTable();

            bool bValidData = true;
            int? iPomCislo, iDrProh, iPlatce, iLekar;
            int iResult = 0, iVysledek = 0, iRecordId, iNumAdd = 0, iNumUpr = 0;
            // These variables live outside the loop, but every path that reaches a write assigns
            // them again for the current row.
            iPomCislo = iDrProh = iPlatce = iLekar = null;
            decimal? dCastka, dOsCislo;
            dCastka = dOsCislo = null;
            DateTime dDatum, dUskutecnena;
            dDatum = dUskutecnena = DateTime.MinValue;

            // platné hodnoty pro výsledek
            //
            string sPlatneVysledky = "ANPD";
            // platné hodnoty pro vstup
            //
            string sPlatneVstupy = "NVOMQFYT";
            // platné hodnoty pro zkrácené záznamy
            //
            string sPlatneZkracene = "AN";
            // platné hodnoty pro samostatně přestupující
            //
            string sPlatneSamPrestup = "AN";
            string sSql = "";

            try
            {
                // Only os_cislo and cis_pom are checked here; dr_proh, vysl, datum and vstup are
                // read below without a check, so if one is absent the indexer throws on the first
                // row and the outer catch ends the whole import without the recap lines.
                DataColumnCollection DC = dtBuffer.Columns;

                if (!DC.Contains("os_cislo"))
                {
                    aLogProcesu.WriteLine("V souboru pro import neexistuje sloupec os_cislo");
                    bValidData = false;
                }
                if (!DC.Contains("cis_pom"))
                {
                    aLogProcesu.WriteLine("V souboru pro import neexistuje sloupec cis_pom");
                    bValidData = false;
                }

                if (bValidData == true)
                {
                    foreach (DataRow row in dtBuffer.Rows)
                    {
                        // The defaults matter only for optional columns: with no platce column
                        // sPlatce stays 0 and the row is stored with payer 0, whereas a present
                        // but empty platce cell leads to NULL.
                        string sOsCislo = "0";
                        string sCisPom = "0";
                        string sDrProh = "0";
                        string sPlatce = "0";
                        string sLekar = "0";
                        string sVysl = "N";
                        string sPotlPeriod = "N";
                        string sPredNastup = "N";
                        string sPoznamka = "";
                        string sVstup = "O";
                        string sDatum = "";
                        string sUskutecnena = "";
                        string sCastka = "";

                        // A field past the end of a short CSV line is DBNull, whose ToString gives
                        // an empty string, so it is treated like an empty cell.
                        sOsCislo = row["os_cislo"].ToString().Trim();
                        sCisPom = row["cis_pom"].ToString().Trim();
                        sDrProh = row["dr_proh"].ToString().Trim();
                        sVysl = row["vysl"].ToString().Trim().ToUpper();
                        sDatum = row["datum"].ToString().Trim();
                        sVstup = row["vstup"].ToString().Trim().ToUpper();

                        if (dtBuffer.Columns.Contains("uskutecnena")) sUskutecnena = row["uskutecnena"].ToString().Trim();
                        if (dtBuffer.Columns.Contains("potl_period")) sPotlPeriod = row["potl_period"].ToString().Trim().ToUpper();
                        if (dtBuffer.Columns.Contains("pred_nastup")) sPredNastup = row["pred_nastup"].ToString().Trim().ToUpper();
                        if (dtBuffer.Columns.Contains("platce")) sPlatce = row["platce"].ToString().Trim();
                        if (dtBuffer.Columns.Contains("lekar")) sLekar = row["lekar"].ToString().Trim();
                        if (dtBuffer.Columns.Contains("castka")) sCastka = row["castka"].ToString().Trim();
                        if (dtBuffer.Columns.Contains("poznamka")) sPoznamka = row["poznamka"].ToString().Trim();

                        if (sOsCislo == "")
                        {
                            aLogProcesu.WriteLine("Položka Osobní číslo není naplněna");
                            continue;
                        }
                        else
                        {
                            // Convert.ToDecimal throws on non-numeric text, which is caught by the
                            // outer catch and stops the import at this row instead of skipping it.
                            dOsCislo = Convert.ToDecimal(sOsCislo);
                        }

                        // rozlišení pracovník / pracovník poměr
                        //
                        if (sCisPom == "")
                        {
                            // With no relation number only the person must exist in pracovnici and
                            // iPomCislo stays null, so the record is stored without a relation;
                            // with one the pair must exist in prac_pom. Convert.ToInt32 on bad
                            // relation text also ends the import.
                            sSql = "select count(*) from pracovnici where os_cislo = " + SqlPrikaz.ValueToString(dOsCislo);
                            iPomCislo = null;
                        }
                        else
                        {
                            iPomCislo = Convert.ToInt32(sCisPom);
                            sSql = "select count(*) from prac_pom where os_cislo = " + SqlPrikaz.ValueToString(dOsCislo) + " and cislo_pom = " + SqlPrikaz.ValueToString(iPomCislo);
                        }

                        iResult = 0;
                        iResult = SqlPrikaz.ExecuteScalarInt32(sSql, 0);
                        // A count below 1 skips the row; the message names the relation only when
                        // one was given.
                        if (iResult < 1)
                        {
                            if (sCisPom == "")
                            {
                                aLogProcesu.WriteLine("Osobní číslo " + sOsCislo + " není v evidenci.");
                                continue;
                            }
                            else
                            {
                                aLogProcesu.WriteLine("Osobní číslo " + sOsCislo + "  nebo číslo poměru " + sCisPom + " není v evidenci.");
                                continue;
                            }

                        }

                        // dr_proh
                        //
                        if (sDrProh == "")
                        {
                            ZapisLog(aLogProcesu, sOsCislo, sCisPom, "Druh prohlídky");
                            continue;
                        }

                        // Convert.ToInt32 throws on non-numeric text, ending the import through
                        // the outer catch; numeric values are then checked for a row in dr_proh.
                        iDrProh = Convert.ToInt32(sDrProh);

                        sSql = "select count(*) from dr_proh where cislo = " + SqlPrikaz.ValueToString(iDrProh);
                        iResult = 0;
                        iResult = SqlPrikaz.ExecuteScalarInt32(sSql, 0);
                        if (iResult < 1)
                        {
                            if (sCisPom == "")
                            {
                                aLogProcesu.WriteLine("Pro osobní číslo " + sOsCislo + " položka Druh prohlídky nabývá chybné hodnoty " + sDrProh);
                                continue;
                            }
                            else
                            {
                                aLogProcesu.WriteLine("Pro osobní číslo " + sOsCislo + "  a číslo poměru " + sCisPom +
                                    " položka Druh prohlídky nabývá chybné hodnoty " + sDrProh);
                                continue;
                            }
                        }

                        // výsledek prohlídky
                        //
                        if (sVysl == "" || sPlatneVysledky.Contains(sVysl) == false)
                        {
                            // Contains is a substring test on the letter list, so a single letter
                            // passes only if it is one of A, N, P or D; any other result skips the
                            // row. The vstup check below works the same way against its own list.
                            ZapisLog(aLogProcesu, sOsCislo, sCisPom, "Výsledek");
                            continue;
                        }

                        // vstup prohlídky
                        //
                        if (sVstup == "" || sPlatneVstupy.Contains(sVstup) == false)
                        {
                            ZapisLog(aLogProcesu, sOsCislo, sCisPom, "Typ");
                            continue;
                        }

                        // platnost od
                        //
                        if (sDatum == "" || !DateTime.TryParse(sDatum, out dDatum))
                        {
                            // DateTime.TryParse uses the current culture, so the accepted date
                            // formats depend on the settings of the machine running the import.
                            ZapisLog(aLogProcesu, sOsCislo, sCisPom, "Platnost od");
                            continue;
                        }

                        // uskutečněna dne
                        //
                        if (sUskutecnena == "")
                        {
                            // A missing completion date takes the Platnost od date, so an imported
                            // record never has uskutecnena empty: either it is set or the row is
                            // skipped.
                            dUskutecnena = dDatum;
                        }
                        else
                        {
                            if (!DateTime.TryParse(sUskutecnena, out dUskutecnena))
                            {
                                ZapisLog(aLogProcesu, sOsCislo, sCisPom, "Uskutečněna dne");
                                continue;
                            }
                        }

                        // potl_period
                        //
                        if (sPotlPeriod == "" || sPlatneZkracene.Contains(sPotlPeriod) == false)
                        {
                            // An unknown potl_period value becomes NULL silently, without a log
                            // line, and the row is still imported.
                            sPotlPeriod = null;
                        }

                        // pred_nastup
                        //
                        // zda se jedná o prohlídku předcházející nástupu do zaměstnání
                        //
                        sSql = "select datum_nastupu from pracovnici where os_cislo = " + SqlPrikaz.ValueToString(dOsCislo);
                        // The start date is read for each row; with DateTime.MinValue as the
                        // second argument no examination date can be earlier than it, so the
                        // file's pred_nastup is kept. When Platnost od is before the start date
                        // the value is forced to A, even if the file said N.
                        DateTime dNastup = SqlPrikaz.ExecuteScalarDateTime(sSql, DateTime.MinValue);
                        if (dDatum < dNastup)
                            sPredNastup = "A";

                        // After that override, anything other than A or N, an empty cell included,
                        // is stored as NULL without a log line.
                        if (sPredNastup == "" || sPlatneSamPrestup.Contains(sPredNastup) == false)
                        {
                            sPredNastup = null;
                        }

                        // platce
                        //
                        int res;
                        // Unparsable payer text is logged but does not skip the row, which is
                        // written with a NULL payer; an empty cell is not logged. The doctor and
                        // amount fields below follow the same rule.
                        if (Int32.TryParse(sPlatce, out res))
                        {
                            iPlatce = res;
                        }
                        else
                        {
                            if (sPlatce != "") ZapisLog(aLogProcesu, sOsCislo, sCisPom, "platce");
                            iPlatce = null;
                        }

                        // lekar
                        //
                        if (Int32.TryParse(sLekar, out res))
                        {
                            iLekar = res;
                        }
                        else
                        {
                            if (sLekar != "") ZapisLog(aLogProcesu, sOsCislo, sCisPom, "lekar");
                            iLekar = null;
                        }

                        // částka
                        //
                        decimal resd;
                        // Decimal.TryParse also follows the current culture, so the same castka
                        // text can give a different amount or fail depending on that culture's
                        // decimal and group separators.
                        if (Decimal.TryParse(sCastka, out resd))
                            dCastka = resd;
                        else
                        {
                            if (sCastka != "") ZapisLog(aLogProcesu, sOsCislo, sCisPom, "castka");
                            dCastka = null;
                        }

                        if (sPoznamka == "") sPoznamka = null;

                        // nyní kontrola zda se nejedná o několiknásobný import dat
                        //
                        sSql = "select id from prohl where ";
                        // A repeated import is recognised by person, relation, exam type, vstup
                        // and Platnost od; the relation uses IS when null because = NULL never
                        // matches in SQL.
                        sSql += " os_cislo = " + SqlPrikaz.ValueToString(dOsCislo);
                        if (iPomCislo == null)
                            sSql += " and cis_pom is " + SqlPrikaz.ValueToString(iPomCislo);
                        else
                            sSql += " and cis_pom = " + SqlPrikaz.ValueToString(iPomCislo);

                        sSql += " and dr_proh = " + SqlPrikaz.ValueToString(iDrProh);
                        sSql += " and vstup = " + SqlPrikaz.ValueToString(sVstup);
                        sSql += " and datum = " + SqlPrikaz.ValueToString(dDatum);

                        iRecordId = 0; // při nenalezení záznamu není třeba dál obsluhovat a záznam se považuje za nový
                        iRecordId = SqlPrikaz.ExecuteScalarInt32(sSql, 0);
                        // A match counts as a duplicate and only the non-key fields are
                        // overwritten, so importing the same file twice updates records instead of
                        // adding new ones.
                        if (iRecordId > 0)
                        {
                            sSql = "UPDATE prohl SET vysl = " + SqlPrikaz.ValueToString(sVysl) +
                                   ",  uskutecnena = " + SqlPrikaz.ValueToString(dUskutecnena) +
                                   ",  potl_period = " + SqlPrikaz.ValueToString(sPotlPeriod) +
                                   ",  pred_nastup = " + SqlPrikaz.ValueToString(sPredNastup) +
                                   ",  platce = " + SqlPrikaz.ValueToString(iPlatce) +
                                   ",  lekar = " + SqlPrikaz.ValueToString(iLekar) +
                                   ",  castka = " + SqlPrikaz.ValueToString(dCastka) +
                                   ",  poznamka = " + SqlPrikaz.ValueToString(sPoznamka) +
                                   " WHERE id = " + SqlPrikaz.ValueToString(iRecordId);
                            iVysledek = SqlPrikaz.ExecuteNonQuery(sSql);
                            // iNumUpr grows only when the update reports at least one affected
                            // row; iNumAdd below follows the same rule for inserts.
                            if (iVysledek > 0)
                                iNumUpr++;
                        }
                        else
                        {
                            sSql = "INSERT INTO prohl( id,os_cislo,cis_pom,dr_proh,vstup,datum,vysl,uskutecnena,potl_period,pred_nastup," +
                                    "platce,lekar,castka,poznamka ) VALUES( {0}, " +
                                    SqlPrikaz.ValueToString(dOsCislo) + ", " +
                                    SqlPrikaz.ValueToString(iPomCislo) + ", " +
                                    SqlPrikaz.ValueToString(iDrProh) + ", " +
                                    SqlPrikaz.ValueToString(sVstup) + ", " +
                                    SqlPrikaz.ValueToString(dDatum) + ", " +
                                    SqlPrikaz.ValueToString(sVysl) + ", " +
                                    SqlPrikaz.ValueToString(dUskutecnena) + ", " +
                                    SqlPrikaz.ValueToString(sPotlPeriod) + ", " +
                                    SqlPrikaz.ValueToString(sPredNastup) + ", " +
                                    SqlPrikaz.ValueToString(iPlatce) + ", " +
                                    SqlPrikaz.ValueToString(iLekar) + ", " +
                                    SqlPrikaz.ValueToString(dCastka) + ", " +
                                    SqlPrikaz.ValueToString(sPoznamka) + ")";

                            // Unlike InsertUskutecnene, this insert stores the relation number
                            // from the file, or NULL when the cell was empty.
                            iVysledek = SqlPrikaz.InsertWithSerial(sSql, "prohl", "id", true);
                            if (iVysledek > 0)
                                iNumAdd++;
                        }
                    }
                }
                // The total counts every CSV row, skipped ones included, so total minus duplicates
                // minus new gives the rows rejected or not written; e.g. 10 rows with 2 updated
                // and 5 inserted leaves 3.
                aLogProcesu.WriteLine("REKAPITULACE ... počet duplicitních záznamů: " + iNumUpr.ToString());
                aLogProcesu.WriteLine("REKAPITULACE ......... počet nových záznamů: " + iNumAdd.ToString());
                aLogProcesu.WriteLine("REKAPITULACE ........ celkový počet záznamů: " + dtBuffer.Rows.Count.ToString());
            }
            catch (Exception err)
            {
                // Any exception stops the run at the current row: records written before it stay
                // in the database and the recap lines are not logged.
                aLogProcesu.WriteLine("Při importu lékařských prohlídek došlo k chybě: " + err.Message);
            }
            return iVysledek;
        }
        /// <summary>
        /// Returns false after logging when the file does not exist or any exception occurs while
        /// reading; otherwise true, with aRetData holding one string column per header field and
        /// one row per later line.
        /// </summary>
        public static bool ImportUskutecneneCsv(string aSoubor, ref DataTable aRetData, KSLogProcess aLogProcesu)
        {
            if (File.Exists(aSoubor))
            {
                try
                {
                    using (StreamReader sr = File.OpenText(aSoubor))
                    {
                        string s = "";
                        // The first line is the header, split on semicolons without trimming or
                        // quote handling, so a header written as "os_cislo " does not match the
                        // names the import looks for. A repeated header name throws on
                        // Columns.Add, and an empty file makes ReadLine return null; both are
                        // caught and reported as unavailable.
                        string[] word = sr.ReadLine().Split(';'); ;
                        foreach (string item in word)
                        {
                            DataColumn column = new DataColumn(item, typeof(string));
                            aRetData.Columns.Add(column);
                        }
                        while ((s = sr.ReadLine()) != null)
                        {
                            // Data lines are split the same way, so a semicolon inside a note
                            // moves the following fields one column to the right.
                            word = s.Split(';');
                            aRetData.Rows.Add(CopyRowData(word, aRetData.NewRow()));
                        }
                    }
                }
                catch
                {
                    aLogProcesu.WriteLine("Soubor " + aSoubor + " je nedostupný.");
                    return false;
                }
            }
            else
            {
                aLogProcesu.WriteLine("Soubor " + aSoubor + " nebyl nalezen.");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies fields by position: a field beyond the header count raises
        /// IndexOutOfRangeException, which is caught so the row keeps the fields copied so far, and
        /// missing trailing fields leave those columns DBNull.
        /// </summary>
        private static DataRow CopyRowData(string[] aSource, DataRow aTarget)
        {
            try
            {
                for (int i = 0; i < aSource.Length; i++)
                {
                    aTarget[i] = aSource[i];
                }
            }
            catch (IndexOutOfRangeException)
            {
                return aTarget;
            }
            return aTarget;
        }
        private static void ZapisLog(KSLogProcess aLogProcesu, string aPar1, string aPar2, string aPar3)
        {
            // Writes one line naming the person number, the relation number and the label of the
            // rejected field; for a row without a relation the relation part is empty.
            aLogProcesu.WriteLine("Pro osobní číslo: " + aPar1 + " a poměr: " + aPar2 + " Není platný údaj: " + aPar3);
        }
    }
}
