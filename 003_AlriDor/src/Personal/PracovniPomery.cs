/*
 * Loads the employment records of one employee, keyed by a decimal personal number, from the
 * prac_pom table and turns them into display-ready DataTables for data-bound forms. Pomery joins
 * the processor code list twice, then walks each reader row column by column and replaces codes
 * with names from the code-list classes. PomeryMzd reads the pay fields by name and by position
 * and may scale the tariff by the ratio of two workload values. Both read shared Globals state:
 * the row-rights check in Globals.RadkovePrava, Globals.IsWebApp in Pomery, and Globals.AktObdobi
 * plus a stored parameter in PomeryMzd. Every query filters on the personal number held by the
 * instance.
 */
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.PracovniMista;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace AlriDor.Personal
{
    /// <summary>
    /// představuje jeden konkrétní záznam o pracovním  poměru s danými klíčovými daty
    /// </summary>
    [DataObject]
    public class PracovniPomery
    {
        /// <summary>
        /// Personal number whose records every select method returns; it is set only in the
        /// constructors and exposed read-only through OsCislo, so one instance always serves one
        /// employee.
        /// </summary>
        private decimal _osCislo;

        /// <summary>
        /// promenna _osCislo se inicializuje z Globals.OsCislo
        /// </summary>
        public PracovniPomery()
        {
            // The parameterless constructor is the one a data source control can create, so it
            // binds to the employee currently in Globals.OsCislo; the value is read once here, and
            // a later change of Globals.OsCislo does not reach an existing instance.
            _osCislo = Globals.OsCislo;
        }

        /// <summary>
        /// nova instance pro konkretniho zamestnance
        /// </summary>
        /// <param name="osCislo"></param>
        public PracovniPomery(decimal osCislo)
        {
            // Lets callers query an employee other than the globally selected one.
            _osCislo = osCislo;
        }

        public decimal OsCislo
        {
            get { return _osCislo; }
        }

        /// <summary>
        /// Pomocí SqlDataSource má zaolit do formáře pracovních poměrů - všechny pracovní poměry daného zaměstance typicky zobrazené v jednom běhounovém poli - přehledu
        /// </summary>
		/// <returns></returns>  		
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Pomery()
        {
            // Defaults to applying row rights; in the overload the rights check runs only in the
            // web application branch.
            return Pomery(true);
        }
        /// <summary>
        /// vsechny pracovni pomery zamestnance, volitelne omezene radkovymi pravy
        /// </summary>
        /// <param name="podleRadkovychPrav"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Pomery(Boolean podleRadkovychPrav)
        {
            // Both joins to cis_zpracovatel are LEFT OUTER, so a record with no payroll or
            // personnel processor still appears, with the processor name and contact columns null.
            // Records come back ordered by cislo_pom, and the result rows keep that order.
            String cmdText = "SELECT p.cislo_pom, p.druh_pom_j, p.prac_str, p.prac_kateg, p.id_pracmist, p.jkz, p.kl_po_zam, p.doba_uvazku, p.rozp_kateg, p.skup_prac, p.typ_kal, p.smena, " +
                             "p.zak_uvazek, p.hod_uvazek, p.datum_nastupu, p.datum_ukonc, p.typ_mzdy, p.trida, p.mzd_stup, p.tarif, p.os_hodn, p.zap_praxe, p.zap_praxe_od, p.pripl_vedeni, p.pripl_zvlastni, " +
                             "z_m.vyznam AS zprac_mzdy, z_m.kontakt AS zprac_mzdy_k, z_p.vyznam AS zprac_pers, z_p.kontakt AS zprac_pers_k, zk_doba, zvys_ps_dat " +
                             "FROM prac_pom p " +
                             "LEFT OUTER JOIN cis_zpracovatel z_m ON z_m.kod = p.zpracov_mzdy " +
                             "LEFT OUTER JOIN cis_zpracovatel z_p ON z_p.kod = p.zpracov_pers " +
                             "WHERE p.os_cislo = @os_cislo " +
                             "ORDER BY p.cislo_pom ";
            // Binds the instance's personal number to @os_cislo; it is the only parameter of this
            // query.
            ParametryPrikazu parametry = new ParametryPrikazu() { new VelmeZo("os_cislo", this._osCislo, DbType.Decimal) };


            // The result schema does not mirror the SELECT one to one: id_pracmist fills
            // prac_misto, jkz fills kzam, and the processor name and contact pairs fill
            // zpracov_mzdy and zpracov_pers, while zprac_mzdy_k and zprac_pers_k get no column of
            // their own.
            System.Data.DataTable result = new System.Data.DataTable("prac_pomer");
            result.Columns.Add("cislo_pom", typeof(Int16));
            result.Columns.Add("druh_pom_j", typeof(String));
            result.Columns.Add("prac_str", typeof(String));
            result.Columns.Add("prac_kateg", typeof(String));
            result.Columns.Add("prac_misto", typeof(String));
            result.Columns.Add("kzam", typeof(String));
            result.Columns.Add("kl_po_zam", typeof(String));
            result.Columns.Add("doba_uvazku", typeof(String));
            result.Columns.Add("rozp_kateg", typeof(String));
            result.Columns.Add("skup_prac", typeof(String));
            result.Columns.Add("zpracov_mzdy", typeof(String));
            result.Columns.Add("zpracov_pers", typeof(String));
            result.Columns.Add("typ_kal", typeof(String));
            result.Columns.Add("smena", typeof(String));
            result.Columns.Add("zak_uvazek", typeof(Single));
            result.Columns.Add("hod_uvazek", typeof(Single));
            // Entry, end and experience-start dates use the TDate type and are filled through
            // GetDbTDate, while zk_doba and zvys_ps_dat below are plain DateTime columns.
            result.Columns.Add("datum_nastupu", typeof(TDate));
            result.Columns.Add("datum_ukonc", typeof(TDate));
            result.Columns.Add("zk_doba", typeof(DateTime));
            result.Columns.Add("typ_mzdy", typeof(String));
            result.Columns.Add("trida", typeof(Int16));
            result.Columns.Add("mzd_stup", typeof(Int16));
            result.Columns.Add("tarif", typeof(Single));
            result.Columns.Add("os_hodn", typeof(Single));
            result.Columns.Add("zap_praxe", typeof(String));
            result.Columns.Add("zap_praxe_od", typeof(TDate));
            result.Columns.Add("pripl_vedeni", typeof(Single));
            result.Columns.Add("pripl_zvlastni", typeof(Single));
            result.Columns.Add("zvys_ps_dat", typeof(DateTime));

            // The using block disposes the reader even if a lookup throws while a row is being
            // built.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, ref parametry))
            {
                while (reader.Read())
                {
                    // Reads cislo_pom by position 0, which matches the first SELECT column; a null
                    // gives 0. The value is used only for the row-rights check, the column itself
                    // is filled by the default case of the switch.
                    Int16 cisloPomeru = GetNullOrData.GetInt16(reader, 0, 0);
                    // Outside the web application every record is added without a row-rights
                    // check; the else branch converts the columns the same way but first skips
                    // records the current user may not see.
                    if (!Globals.IsWebApp())
                    {
                        DataRow row = result.NewRow();
                        // Column names are lower-cased so the switch matches whatever case the
                        // provider reports. Null database values are skipped entirely, so the
                        // matching result column stays DBNull rather than receiving a name for an
                        // empty code.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            String columnName = reader.GetName(i).ToLower();
                            if (!reader.IsDBNull(i))
                            {
                                switch (columnName)
                                {
                                    case "druh_pom_j":
                                        // Code columns are turned into readable names by the
                                        // code-list classes; the code is passed as its string
                                        // form.
                                        row[columnName] = new CisDruhPom().Nazev(reader["druh_pom_j"].ToString());
                                        break;
                                    case "prac_str":
                                        row["prac_str"] = CisStredisko.CelyNazev(reader["prac_str"].ToString());
                                        break;
                                    case "prac_kateg":
                                        row["prac_kateg"] = CisPracKateg.CelyNazev(reader["prac_kateg"].ToString());
                                        break;
                                    case "id_pracmist":
                                        // id_pracmist is read as Int32 and its name goes to the
                                        // prac_misto column, since the result has no id_pracmist
                                        // column.
                                        int id_pracmist = reader.GetInt32(reader.GetOrdinal("id_pracmist"));
                                        row["prac_misto"] = PracMisto.CelyNazev(id_pracmist);
                                        break;
                                    case "jkz":
                                        row["kzam"] = new CisKzam().CelyNazev(reader[columnName].ToString());
                                        break;
                                    case "kl_po_zam":
                                        row[columnName] = new CisPostaveniVZam().CelyNazev(reader[columnName].ToString());
                                        break;
                                    case "doba_uvazku":
                                        // CisUniv.Nazev takes a fixed first argument per column,
                                        // 22 for doba_uvazku and 21 for skup_prac, with the stored
                                        // code as second argument.
                                        row[columnName] = CisUniv.Nazev(22, reader[columnName].ToString());
                                        break;
                                    case "skup_prac":
                                        row[columnName] = CisUniv.Nazev(21, reader[columnName].ToString());
                                        break;
                                    case "zprac_mzdy":
                                        // Joins processor name and contact into one display
                                        // string: name "Payroll A" with contact "room 12" gives
                                        // "Payroll A, room 12", while an empty contact leaves just
                                        // "Payroll A" with no trailing comma. The contact column
                                        // is read here by name, so its own turn in the loop falls
                                        // to the default case and is ignored.
                                        String zm = GetNullOrData.GetString(reader, "zprac_mzdy", String.Empty, true);
                                        String zmk = GetNullOrData.GetString(reader, "zprac_mzdy_k", String.Empty, true);
                                        row["zpracov_mzdy"] = zm + ((String.IsNullOrEmpty(zmk)) ? "" : ", " + zmk);
                                        break;
                                    case "zprac_pers":
                                        String pp = GetNullOrData.GetString(reader, "zprac_pers", String.Empty, true);
                                        String ppk = GetNullOrData.GetString(reader, "zprac_pers_k", String.Empty, true);
                                        row["zpracov_pers"] = pp + ((String.IsNullOrEmpty(ppk)) ? "" : ", " + ppk);
                                        break;
                                    case "datum_ukonc":
                                    case "datum_nastupu":
                                    case "zap_praxe_od":
                                        // The three date columns share one conversion to the TDate
                                        // value stored in the table.
                                        row[columnName] = GetNullOrData.GetDbTDate(reader, columnName);
                                        break;
                                    case "typ_kal":
                                        Int16 typkal = GetNullOrData.GetInt16(reader, columnName, 0);
                                        // A calendar type code is stored as its calendar name.
                                        row[columnName] = CisPracRozvrh.NazevKalendare(typkal);
                                        break;
                                    case "smena":
                                        // The shift name depends on both the calendar type and the
                                        // shift number of the same record, so typ_kal is read
                                        // again here; when typ_kal is null the smena column stays
                                        // empty even if a shift number is stored. Example: typ_kal
                                        // 2 and smena 1 give NazevRozvrhu(2, 1).
                                        object oTypKal = GetNullOrData.GetDbInt16(reader, "typ_kal");
                                        if (oTypKal == DBNull.Value) break;
                                        Int16 smena = GetNullOrData.GetInt16(reader, columnName, 0);
                                        row[columnName] = CisPracRozvrh.NazevRozvrhu((Int16)oTypKal, smena);
                                        break;
                                    case "typ_mzdy":
                                        Int16 typmzdy = GetNullOrData.GetInt16(reader, columnName, 0);
                                        row[columnName] = CisTypMzdy.Nazev(typmzdy);
                                        break;
                                    case "zap_praxe":
                                        row[columnName] = GetNullOrData.GetDbString(reader, columnName);
                                        break;

                                    case "hod_uvazek":
                                    case "zak_uvazek":
                                    case "pripl_vedeni":
                                    case "os_hodn":
                                    case "tarif":
                                    case "pripl_zvlastni":
                                        // Workload, tariff, personal rating and allowance values
                                        // are read as decimal; because nulls were already skipped
                                        // above, the default of 0 is not reached in this path.
                                        row[columnName] = GetNullOrData.GetDecimal(reader, columnName, 0);
                                        break;
                                    case "zvys_ps_dat":
                                    case "zk_doba":
                                        // zk_doba and zvys_ps_dat with a year of 1950 or earlier
                                        // are treated as no date and the column stays DBNull; a
                                        // stored year of 1900 shows as empty, a later year is
                                        // copied as is.
                                        DateTime? zk = GetNullOrData.GetDateTime(reader, columnName);
                                        if (!zk.HasValue) break;
                                        if (zk.Value.Year <= 1950) break;
                                        row[columnName] = zk.Value;
                                        break;
                                    default:
                                        // Columns with no special handling, such as cislo_pom,
                                        // trida, mzd_stup and rozp_kateg, are copied raw; reader
                                        // columns without a result column, such as the processor
                                        // contacts, are ignored.
                                        if (row.Table.Columns.Contains(columnName))
                                        {
                                            row[columnName] = reader[columnName];
                                        }
                                        break;
                                }
                            }
                        }
                        result.Rows.Add(row);
                    }
                    else
                    {
                        // In the web application a record is skipped when podleRadkovychPrav is
                        // true and the row-rights check refuses this employee and record number;
                        // with podleRadkovychPrav false every record is shown.
                        if (podleRadkovychPrav && !Globals.RadkovePrava.OsCislo(_osCislo, cisloPomeru)) continue;
                        // From here on the conversions repeat those of the non-web branch case for
                        // case, so a change to one branch has to be copied to the other to keep
                        // both outputs alike.
                        DataRow row = result.NewRow();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            String columnName = reader.GetName(i).ToLower();
                            if (!reader.IsDBNull(i))
                            {
                                switch (columnName)
                                {
                                    case "druh_pom_j":
                                        row[columnName] = new CisDruhPom().Nazev(reader["druh_pom_j"].ToString());
                                        break;
                                    case "prac_str":
                                        row["prac_str"] = CisStredisko.CelyNazev(reader["prac_str"].ToString());
                                        break;
                                    case "prac_kateg":
                                        row["prac_kateg"] = CisPracKateg.CelyNazev(reader["prac_kateg"].ToString());
                                        break;
                                    case "id_pracmist":
                                        int id_pracmist = reader.GetInt32(reader.GetOrdinal("id_pracmist"));
                                        row["prac_misto"] = PracMisto.CelyNazev(id_pracmist);
                                        break;
                                    case "jkz":
                                        row["kzam"] = new CisKzam().CelyNazev(reader[columnName].ToString());
                                        break;
                                    case "kl_po_zam":
                                        row[columnName] = new CisPostaveniVZam().CelyNazev(reader[columnName].ToString());
                                        break;
                                    case "doba_uvazku":
                                        row[columnName] = CisUniv.Nazev(22, reader[columnName].ToString());
                                        break;
                                    case "skup_prac":
                                        row[columnName] = CisUniv.Nazev(21, reader[columnName].ToString());
                                        break;
                                    case "zprac_mzdy":
                                            String zm = GetNullOrData.GetString(reader, "zprac_mzdy", String.Empty, true);
                                            String zmk = GetNullOrData.GetString(reader, "zprac_mzdy_k", String.Empty, true);
                                            row["zpracov_mzdy"] = zm + ((String.IsNullOrEmpty(zmk)) ? "" : ", " + zmk);
                                        break;
                                    case "zprac_pers":
                                        String pp = GetNullOrData.GetString(reader, "zprac_pers", String.Empty, true);
                                        String ppk = GetNullOrData.GetString(reader, "zprac_pers_k", String.Empty, true);
                                        row["zpracov_pers"] = pp + ((String.IsNullOrEmpty(ppk)) ? "" : ", " + ppk);
                                        break;
                                    case "datum_ukonc":
                                    case "datum_nastupu":
                                    case "zap_praxe_od":
                                        row[columnName] = GetNullOrData.GetDbTDate(reader, columnName);
                                        break;
                                    case "typ_kal":
                                        Int16 typkal = GetNullOrData.GetInt16(reader, columnName, 0);
                                        row[columnName] = CisPracRozvrh.NazevKalendare(typkal);
                                        break;
                                    case "smena":
                                        object oTypKal = GetNullOrData.GetDbInt16(reader, "typ_kal");
                                        if (oTypKal == DBNull.Value) break;
                                        Int16 smena = GetNullOrData.GetInt16(reader, columnName, 0);
                                        row[columnName] = CisPracRozvrh.NazevRozvrhu((Int16)oTypKal, smena);
                                        break;
                                    case "typ_mzdy":
                                        Int16 typmzdy = GetNullOrData.GetInt16(reader, columnName, 0);
                                        row[columnName] = CisTypMzdy.Nazev(typmzdy);
                                        break;
                                    case "zap_praxe":
                                        row[columnName] = GetNullOrData.GetDbString(reader, columnName);
                                        break;
                                    case "hod_uvazek":
                                    case "zak_uvazek":
                                    case "pripl_vedeni":
                                    case "os_hodn":
                                    case "tarif":
                                    case "pripl_zvlastni":
                                        row[columnName] = GetNullOrData.GetDecimal(reader, columnName, 0);
                                        break;
                                    case "zvys_ps_dat":
                                    case "zk_doba":
                                        DateTime? zk = GetNullOrData.GetDateTime(reader, columnName);
                                        if (!zk.HasValue)break;
                                        if (zk.Value.Year <= 1950)break;
                                       row[columnName] = zk.Value;
                                       break;
                                    default:
                                        if (row.Table.Columns.Contains(columnName))
                                        {
                                            row[columnName] = reader[columnName];
                                        }
                                        break;
                                }
                            }
                        }
                        result.Rows.Add(row);

                    }
                }
                // The reader is closed explicitly here and disposed again by the using block.
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// mzdove udaje vsech pracovnich pomeru zamestnance vcetne ukoncenych
        /// </summary>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable PomeryMzd()
        {
            // Defaults to including ended records.
            return PomeryMzd(true);
        }

        /// <summary>
        /// vrati pro vsechny pomery dulezita pole z tabulky pracovnich pomeru
        /// </summary>
        /// <param name="vcetneUkoncenych"></param>
        /// <returns></returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable PomeryMzd(bool vcetneUkoncenych)
        {
            // When vcetneUkoncenych is false only records with no end date or an end on or after
            // @aktDatum, the last day of the current period, are kept; a record that ended before
            // the current period is dropped, one ending inside it is still listed.
            String cmdText = "SELECT cislo_pom, druh_pom_j, prac_str, datum_nastupu, datum_ukonc, typ_mzdy, trida, mzd_stup, tarif, os_hodn, pripl_vedeni, pripl_zvlastni, typ_premii, prem_cast, zak_uvazek, hod_uvazek, prum_dov, smluv_pom_uv " +
                "FROM prac_pom " +
                "WHERE os_cislo = @os_cislo" + (vcetneUkoncenych ? "" : " AND ( datum_ukonc IS NULL OR datum_ukonc >= @aktDatum )") +
                " ORDER BY cislo_pom";

            // Dates are plain DateTime here, unlike the TDate columns of Pomery, and the amount
            // columns are Decimal.
            System.Data.DataTable result = new System.Data.DataTable();
            result.Columns.Add("cislo_pom", typeof(Int16));
            result.Columns.Add("druh_pom_j", typeof(String));
            result.Columns.Add("prac_str", typeof(String));
            result.Columns.Add("datum_nastupu", typeof(DateTime));
            result.Columns.Add("datum_ukonc", typeof(DateTime));
            result.Columns.Add("typ_mzdy", typeof(String));
            result.Columns.Add("trida", typeof(Int16));
            result.Columns.Add("mzd_stup", typeof(Int16));
            result.Columns.Add("tarif", typeof(Decimal));
            result.Columns.Add("os_hodn", typeof(Decimal));
            result.Columns.Add("pripl_vedeni", typeof(Decimal));
            result.Columns.Add("pripl_zvlastni", typeof(Decimal));
            result.Columns.Add("typ_premii", typeof(String));
            result.Columns.Add("prem_cast", typeof(Decimal));
            result.Columns.Add("prum_dov", typeof(Decimal));
            result.Columns.Add("smluv_pom_uv", typeof(Decimal));

            // @aktDatum is bound in both cases but is referenced only when the end-date filter is
            // appended to the query.
            ParametryPrikazu parametry = new ParametryPrikazu() { new VelmeZo("os_cislo", DbType.Decimal, _osCislo),
                new VelmeZo("aktDatum", DbType.DateTime, Globals.AktObdobi.PosledniDen()) };


            // The parameter is read once per call before the loop; only the exact value "a"
            // enables the tariff scaling below.
            string stringKracCastekTabulka = AlriDor.Funkce.Parametr_cti.Get("Dok_Krac_Castek");

            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmdText, ref parametry))
            {
                while (reader.Read())
                {
                    // A null record number becomes -1 before it reaches the rights check.
                    Int16 cisloPomeru = GetNullOrData.GetInt16(reader, "cislo_pom", -1);
                    // Unlike Pomery, row rights always apply here, independent of any argument and
                    // of whether the code runs as a web application.
                    if (!Globals.RadkovePrava.OsCislo(_osCislo, cisloPomeru)) continue;

                    DataRow row = result.NewRow();
                    row["cislo_pom"] = cisloPomeru;

                    // Code fields are resolved to names just as in Pomery, but here by column name
                    // for each row rather than through a switch.
                    String druhPomJ = GetNullOrData.GetString(reader, "druh_pom_j");
                    row["druh_pom_j"] = new CisDruhPom().Nazev(druhPomJ);
                    String pracStr = GetNullOrData.GetString(reader, "prac_str");
                    row["prac_str"] = CisStredisko.CelyNazev(pracStr);
                    // Nullable fields use the GetDb readers so a null stays DBNull in the row
                    // instead of becoming a default value.
                    row["datum_nastupu"] = GetNullOrData.GetDbDateTime(reader, "datum_nastupu");
                    row["datum_ukonc"] = GetNullOrData.GetDbDateTime(reader, "datum_ukonc");
                    Int16 typMzdy = Data.GetNullOrData.GetInt16(reader, "typ_mzdy", 0);
                    row["typ_mzdy"] = AlriDor.Ciselniky.CisTypMzdy.Nazev(typMzdy);
                    row["trida"] = GetNullOrData.GetDbInt16(reader, "trida");
                    row["mzd_stup"] = GetNullOrData.GetDbInt16(reader, "mzd_stup");
                    // os_hodn, pripl_vedeni and pripl_zvlastni, and tarif below, are read by
                    // position, 9, 10, 11 and 8 in the SELECT list, so reordering the SELECT
                    // columns would shift these reads onto other fields.
                    row["os_hodn"] = GetNullOrData.GetDbCastka(reader, 9);
                    row["pripl_vedeni"] = GetNullOrData.GetDbCastka(reader, 10);
                    row["pripl_zvlastni"] = GetNullOrData.GetDbCastka(reader, 11);
                    Int16 typPremie = GetNullOrData.GetInt16(reader, "typ_premii", 0);
                    // A premium type of 0 or null leaves typ_premii DBNull; a positive code is
                    // shown through CisMzdPol.CisloNazev.
                    if (typPremie > 0)
                    {
                        row["typ_premii"] = CisMzdPol.CisloNazev((Int16)typPremie);
                    }
                    row["prem_cast"] = GetNullOrData.GetDbDecimal(reader, "prem_cast");
                    row["prum_dov"] = GetNullOrData.GetDbDecimal(reader, "prum_dov");
                    row["smluv_pom_uv"] = GetNullOrData.GetDbDecimal(reader, "smluv_pom_uv");

                    // Tariff, zak_uvazek and hod_uvazek default to 0 when null, which the scaling
                    // condition below relies on to avoid division by zero.
                    decimal tarifM = GetNullOrData.GetCastka(reader, 8, 0);
                    decimal akademickyRok = GetNullOrData.GetDecimal(reader, "zak_uvazek", 0);
                    decimal pracDobaSazba = GetNullOrData.GetDecimal(reader, "hod_uvazek", 0);
                    // The tariff is scaled by hod_uvazek divided by zak_uvazek only when the
                    // parameter is "a", zak_uvazek is not 0 and is at least hod_uvazek. Example:
                    // tarif 20000, zak_uvazek 40, hod_uvazek 30 gives 20000 * 30 / 40 = 15000;
                    // with zak_uvazek 0, or 20 against hod_uvazek 30, the tariff stays 20000.
                    row["tarif"] = (stringKracCastekTabulka == "a" && (akademickyRok >= pracDobaSazba && akademickyRok != 0)) ?
                         (tarifM) * pracDobaSazba / akademickyRok : tarifM;

                    result.Rows.Add(row);
                }
                // The reader is closed explicitly once all rows are read, before the using block
                // disposes it.
                reader.Close();
            }
            return result;
        }
    }
}
