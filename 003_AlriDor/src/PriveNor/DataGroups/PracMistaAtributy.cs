/*
 * Reads and writes workplace attribute values for the PracovniMistaAtributy group on top of
 * DataWrite. GetData takes the distinct workplace and attribute pairs stored in prac_mist_atrib.
 * It expands each pair through PracMistAtrib into one row per entry of its AtributyList.
 * InsertData and UpdateData validate the row and hand the write to AtributyPM through the private
 * _AtributyPM_Insert and _AtributyPM_Update helpers, then store id_provazani with a separate
 * parameterized UPDATE. ItemCheck verifies that a requested IdProvazani points at an existing row
 * whose attribute atributy lists as propojeno_s for the row's own attribute, and InitialSettings
 * reads the PM_EditHist parameter that UpdateData consults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor;
using AlriDor.PracovniMista;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro přístup k datům skupiny PracovniMistaAtributy.
    /// </summary>
    /// <remarks>
    /// DataAPIv1: knihovna F_AtributyPracMistProExt.
    /// </remarks>
    public class PracMistaAtributy : DataWrite
    {
        #region Proměnné
        /// <summary>
        /// API type given to the constructor; InsertData passes it to DataParser when it adds the
        /// generated Id item to the row.
        /// </summary>
        private APIType _APIType;
        /// <summary>
        /// True only when parameter PM_EditHist equals "a"; set in InitialSettings. While false,
        /// UpdateData refuses to move PlatnostDo to a date before today.
        /// </summary>
        private bool _rp_PMEditHist;
        #endregion

        #region Konstruktory
        /// <summary>
        /// Konstruktor.
        /// </summary>
        public PracMistaAtributy(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
        }
        #endregion

        #region Vlastnosti

        /// <summary>
        /// Hodnota atributu PracovniMistaAtributy.
        /// </summary>
        public override string ItemGroup
        {
            get { return "PracovniMistaAtributy"; }
        }

        /// <summary>
        /// Hodnota atributu KeyColumns.
        /// </summary>
        public override List<string> KeyColumns
        {
            // id is the only key column and also the only serial column; InsertData writes the
            // generated value back into the row as item Id.
            get { return new List<string> { "id" }; }
        }

        /// <summary>
        /// Hodnota atributu SerialColumns.
        /// </summary>
        public override List<string> SerialColumns
        {
            get { return new List<string> { "id" }; }
        }

        /// <summary>
        /// Hodnota atributu InitialValues.
        /// </summary>
        public override List<string> InitialValues
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Hodnota atributu NoUpdateColumns.
        /// </summary>
        public override List<string> NoUpdateColumns
        {
            // These three columns cannot be changed by an update; UpdateData reads them from the
            // stored row instead of the input.
            get { return new List<string> { "id", "id_pracmist", "cis_atributu"}; }
        }
        #endregion

        #region Metody

        /// <summary>
        /// Počáteční nastavení.
        /// </summary>
        protected override void InitialSettings()
        {
            // The comparison is exact, so any other value, including an empty one, leaves the
            // PlatnostDo check in UpdateData active.
            _rp_PMEditHist = Parametry.ParametrCti("PM_EditHist") == "a";

            // Musi se kvuli nacitani dat promazat cache
            CacheInfo.RemoveItemStartWithFromCache("Service_CislHodAtribPracMist_");
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable wResultTable = new DataTable(ItemGroup);
            wResultTable.Columns.Add("Id", typeof(Int32));
            wResultTable.Columns.Add("IdPracmist", typeof(Int32));
            wResultTable.Columns.Add("ZdedenoZPredka", typeof(Int32));
            wResultTable.Columns.Add("CisAtributu", typeof(Int16));
            wResultTable.Columns.Add("Nazev", typeof(String));
            wResultTable.Columns.Add("Hodnota", typeof(String));
            wResultTable.Columns.Add("HodnotaText", typeof(String));
            wResultTable.Columns.Add("PlatnostOd", typeof(DateTime));
            wResultTable.Columns.Add("PlatnostDo", typeof(DateTime));
            wResultTable.Columns.Add("CisSkupAtr", typeof(Int16));
            wResultTable.Columns.Add("Opakovani", typeof(Int16));
            wResultTable.Columns.Add("Propojovaci", typeof(String));
            wResultTable.Columns.Add("IdProvazani", typeof(Int32));

            // When any item of the search condition is marked Pseudo, the WHERE clause is left out
            // and every pair in prac_mist_atrib is read.
            bool vSearchContidtionWithPseudoItem = SearchCondition.ItemList.Exists(x => x.Pseudo == true);

            // DISTINCT yields one row per workplace and attribute number: three stored values of
            // attribute 4 on workplace 10 give the single pair (10, 4). The individual values are
            // then loaded through PracMistAtrib.
            string vSql = "SELECT DISTINCT id_pracmist, cis_atributu FROM prac_mist_atrib";

            if (IsSearchCondition & !vSearchContidtionWithPseudoItem)
            {
                vSql += $" WHERE {SearchCondition.SQlWhereClauseWithoutParams}";
            }

            IDataReader wreader = null;
            try
            {
                wreader = SqlPrikaz.ExecuteReader(vSql, null);
                while (wreader.Read())
                {
                    int vidPracMist = GetNullOrData.GetInt32(wreader, "id_pracmist").Value;
                    short vcisAtribut = GetNullOrData.GetInt16(wreader, "cis_atributu").Value;

                    // A separate PracMistAtrib object is built for each pair, limited to that one
                    // workplace and one attribute number.
                    PracMistAtrib oAtributyPM = new PracMistAtrib(new List<int> { vidPracMist }, new List<short> { vcisAtribut }, null, null, null, true);
                    oAtributyPM.NactiTextyZCiselniku("{text}");

                    foreach (StrPracmistoVlastnost Atribut in oAtributyPM.AtributyList)
                    {
                        DataRow wRow = wResultTable.NewRow();
                        // When IdOriginal is set, Id shows that value and ZdedenoZPredka shows the
                        // entry's own Id; otherwise both columns hold the same Id.
                        wRow["Id"] = (Atribut.IdOriginal == null ? Atribut.Id : Atribut.IdOriginal);
                        wRow["IdPracmist"] = Atribut.IdPracmist;
                        wRow["ZdedenoZPredka"] = Atribut.Id;
                        wRow["CisAtributu"] = Atribut.Cislo;
                        wRow["Nazev"] = Atribut.Nazev;
                        wRow["Hodnota"] = Atribut.Hodnota;
                        wRow["HodnotaText"] = Atribut.HodnotaText;
                        // Nullable values are turned into DBNull so the typed columns of the
                        // DataTable accept them.
                        wRow["PlatnostOd"] = Atribut.PlatnostOd ?? (object)DBNull.Value;
                        wRow["PlatnostDo"] = Atribut.PlatnostDo ?? (object)DBNull.Value;
                        wRow["CisSkupAtr"] = Atribut.Skupina;
                        wRow["Opakovani"] = Atribut.Opakovani;
                        wRow["Propojovaci"] = Atribut.Propojovaci ?? (object)DBNull.Value;
                        wRow["IdProvazani"] = Atribut.IdProvazani ?? (object)DBNull.Value;

                        wResultTable.Rows.Add(wRow);
                    }
                }
            }
            finally
            {
                // Runs on success and on failure, so the reader is closed and disposed before any
                // exception leaves the method.
                if (wreader != null)
                {
                    if (!wreader.IsClosed) { wreader.Close(); }
                    wreader.Dispose();
                }
            }

            return wResultTable;
        }

        /// <summary>
        /// Only IdProvazani is checked, and a null value passes without any query.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            switch (aItem.ItemName)
            {
                case "IdProvazani":
                    int? vidProvazani = aItem.GetValue<int?>();

                    if (vidProvazani != null)
                    {
                        // Reads the attribute number of the row being linked to; a result of 0 is
                        // treated as no such row.
                        string vSql = string.Format("SELECT cis_atributu FROM prac_mist_atrib WHERE id = {0}", vidProvazani);
                        Int16 vCisAtributu = SqlPrikaz.ExecuteScalarInt16(vSql, 0);

                        if (vCisAtributu == 0)
                            throw new ItemException(aItem, string.Format("Vlastnost s Id={0} pro provázání nebyla nalezena.", vidProvazani), ErrCode.DataException);

                        // Vlastnost, ke ktere se provazava
                        Int16 vCisAtributu_Hlavni = 0;

                        // Vlastnost, ktera se provazuje
                        Int16 vCisAtributu_Prov = 0;

                        // The attribute number of the row itself comes from the input on insert
                        // and from the stored cis_atributu column on update; for any other
                        // operation it stays 0.
                        if (Operation == OperationType.Insert)
                            vCisAtributu_Prov = aRow.GetItemValue<Int16>("CisAtributu");

                        if (Operation == OperationType.Update)
                        {
                            Item vItem = aRow.GetItem(ItemGroup, Table, "cis_atributu", SearchCondition);
                            if (vItem != null)
                                vCisAtributu_Prov = vItem.GetValue<Int16>();
                        }

                        // Vlastnost k provazani musi mit nastaveno propojeno_s
                        vSql = string.Format("SELECT COUNT(*) FROM atributy WHERE cis_atributu = {0} AND propojeno_s = {1}", vCisAtributu_Prov, vCisAtributu);
                        // Example: linking a row of attribute 12 to Id 500, whose attribute is 7,
                        // passes only if atributy holds a row with cis_atributu 12 and propojeno_s
                        // 7.
                        if (SqlPrikaz.ExecuteScalarInt32(vSql, 0) == 0)
                            throw new RowException(aRow.RowNumber, string.Format("Vlastnost s CisAtributu={0} není propojena s vlastností pracovního místa s Id={1}.", vCisAtributu_Prov, vidProvazani), ErrCode.DataException);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns 1 when AtributyPM produced a positive id and 0 otherwise. Any failure during the
        /// write is rethrown as a RowException that carries the row number.
        /// </summary>
        protected override int InsertData(InputData.DataRow aRow)
        {
            int vWriteRows = 0;
            int vIdAtributu = 0;

            int vIdPracmist = aRow.GetItemValue<Int32>("IdPracmist");
            Int16 vCisAtributu = aRow.GetItemValue<Int16>("CisAtributu");
            string vHodnota = aRow.GetItemValue<String>("Hodnota");
            string vHodnotaText = aRow.GetItemValue<String>("HodnotaText");
            DateTime? vPlatnostOd = aRow.GetItemValue<DateTime?>("PlatnostOd");
            DateTime? vPlatnostDo = aRow.GetItemValue<DateTime?>("PlatnostDo");
            int? vidProvazani = aRow.GetItemValue<int?>("IdProvazani");

            // Data type of the attribute. Per the helper's message, type 5 is the text-field type
            // that stores HodnotaText, and a missing atributy row gives 0.
            Int16 vDatovyTyp = SqlPrikaz.ExecuteScalarInt16("SELECT dat_typ_atr FROM atributy WHERE cis_atributu = " + vCisAtributu, 0);

            // True when the parent of the workplace (prac_mist.id_predka) already stores this
            // attribute number; in that case neither value is required here.
            bool vVycet = SqlPrikaz.ExecuteScalarInt16("SELECT COUNT(*) FROM prac_mist m, prac_mist_atrib a" +
                                                       " WHERE a.cis_atributu = " + vCisAtributu +
                                                       " AND m.id_predka = a.id_pracmist" +
                                                       " AND m.id_pracmist = " + vIdPracmist, 0) > 0;

            if (!vVycet)
            {
                // Without such a parent value, type 5 requires HodnotaText and every other type
                // requires Hodnota. For example, type 5 sent with only Hodnota is rejected.
                if (vHodnota == null & vDatovyTyp != 5)
                    throw new RowException(aRow.RowNumber, "Není zadána hodnota atributu v položce 'Hodnota'.", ErrCode.DataException);
    
                if (vHodnotaText == null & vDatovyTyp == 5)
                    throw new RowException(aRow.RowNumber, "Není zadána hodnota atributu v položce 'HodnotaText'.", ErrCode.DataException);
            }

            try
            {
                // ZPredka and Pripojit are always passed as 0 on insert.
                vIdAtributu = _AtributyPM_Insert(vIdPracmist, vCisAtributu, vDatovyTyp, vHodnota, vPlatnostOd, vPlatnostDo, 0, 0, vidProvazani, vHodnotaText);
            }

            catch (Exception Ex)
            {
                throw new RowException(aRow.RowNumber, Ex.Message, ErrCode.DataException);
            }

			// DataParser builds the Id item, so after the insert the row itself holds the
			// generated key.
			if (vIdAtributu > 0)
			{
			    // Pridani polozky Id do aRow                
                DataParser vDataParser = new DataParser(_APIType, AreNotPseudoItems);
                Item vNewItem = vDataParser.GetItemByItemName(ItemGroup, "Id", vIdAtributu, aRow.RowNumber);
                aRow.Items.Add(vNewItem);

                vWriteRows = 1;
            }

            return vWriteRows;
        }

        /// <summary>
        /// Resolves the search condition to exactly one stored row. Zero matches return 0 without
        /// writing, and more than one match throws DataException.
        /// </summary>
        protected override int UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
        {
            int vWriteRows = 0;
            bool vUpdateProvazani = false;

            string[] vColumns = { "Id", "IdPracmist", "CisAtributu" };

            BelvaRia vBelvaRia = new BelvaRia(APIType.PriveNor);
            // Reads the current Id, IdPracmist and CisAtributu of the matched rows through
            // BelvaRia, using the JSON form of the search condition.
            DataTable vDataTable = (DataTable)vBelvaRia.GetData("PracovniMistaAtributy", vColumns, aSearchCondition.JsonSearchCondition, null);

            if (vDataTable.Rows.Count == 1)
            {
                int vIdAtributu = GetNullOrData.GetInt32(vDataTable.Rows[0]["Id"], 0);
                int vIdPracMist = GetNullOrData.GetInt32(vDataTable.Rows[0]["IdPracmist"], 0);
                Int16 vCisAtributu = GetNullOrData.GetInt16(vDataTable.Rows[0]["CisAtributu"], 0);
                int? vidProvazani = null;

                // A row that carries only IdProvazani skips the attribute write and reports 1
                // written row, so the id_provazani UPDATE below still runs.
                if (aRow.Items.Count == 1 && aRow.Items[0].ItemName == "IdProvazani")
                {
                    vUpdateProvazani = true;
                    vidProvazani = aRow.GetItemValue<int>("IdProvazani");
                    vWriteRows = 1;
                }

                else
                {
                    PracMistAtrib oAtributyPM = new PracMistAtrib(new List<int> { vIdPracMist }, new List<short> { vCisAtributu }, null, null, null, true);
                    // StrPMAtribut is the stored entry with the matched Id; its values fill in
                    // every item the input row omits.
                    StrPracmistoVlastnost StrPMAtribut = oAtributyPM.AtributyList.Find(x => x.Id == vIdAtributu);

                    Item vPlatnostOd_Item = aRow.GetItem("PlatnostOd", true);
                    // An item present in the row takes precedence even when its value is null, so
                    // sending PlatnostDo as null passes null on, while omitting it keeps the
                    // stored date.
                    DateTime? vPlatnostOd = (vPlatnostOd_Item != null ? vPlatnostOd_Item.GetValue<DateTime?>() : StrPMAtribut.PlatnostOd);
                    Item vPlatnostDo_Item = aRow.GetItem("PlatnostDo", true);
                    DateTime? vPlatnostDo = (vPlatnostDo_Item != null ? vPlatnostDo_Item.GetValue<DateTime?>() : StrPMAtribut.PlatnostDo);
                    Item vHodnota_Item = aRow.GetItem("Hodnota", true);
                    string vHodnota = (vHodnota_Item != null ? vHodnota_Item.GetValue<string>() : StrPMAtribut.Hodnota);
                    Item vHodnotaText_Item = aRow.GetItem("HodnotaText", true);
                    string vHodnotaText = (vHodnotaText_Item != null ? vHodnotaText_Item.GetValue<string>() : StrPMAtribut.HodnotaText);
                    // IdProvazani is optional here; only a non-null value triggers the
                    // id_provazani UPDATE after the write.
                    vidProvazani = aRow.GetItemValue<int?>("IdProvazani", null, true);
                    vUpdateProvazani = vidProvazani.HasValue;

                    // While PM_EditHist is not "a", a changed PlatnostDo must be null, today or
                    // later. Setting it to yesterday throws, while leaving an already past stored
                    // date unchanged passes.
                    if (_rp_PMEditHist == false)
                    {
                        if (StrPMAtribut.PlatnostDo != vPlatnostDo)
                        {
                            if (vPlatnostDo != null)
                            {
                                if (vPlatnostDo < DateTime.Today.Date)
                                    throw new RowException(aRow.RowNumber, "Platnost do nesmí být změněna na menší hodnotu než dnešní datum", ErrCode.DataException);
                            }
                        }
                    }

                    // Same parent check as in InsertData, using the stored workplace and attribute
                    // number.
                    bool vVycet = SqlPrikaz.ExecuteScalarInt16("SELECT COUNT(*) FROM prac_mist m, prac_mist_atrib a" +
                                                               " WHERE a.cis_atributu = " + vCisAtributu +
                                                               " AND m.id_predka = a.id_pracmist" +
                                                               " AND m.id_pracmist = " + vIdPracMist, 0) > 0;
        
                    if (!vVycet)
                    {
                        if (vHodnota == null & StrPMAtribut.DatovyTyp != 5)
                            throw new RowException(aRow.RowNumber, "Není zadána hodnota atributu v položce 'Hodnota'.", ErrCode.DataException);

                        if (vHodnotaText == null & StrPMAtribut.DatovyTyp == 5)
                            throw new RowException(aRow.RowNumber, "Není zadána hodnota atributu v položce 'HodnotaText'.", ErrCode.DataException);
                    }

                    try
                    {
                        // Pripojit comes from the stored entry and defaults to 0 when that entry
                        // has none; ZPredka is passed as 0.
                        vWriteRows = _AtributyPM_Update(vIdPracMist, vCisAtributu, vIdAtributu, StrPMAtribut.DatovyTyp, vHodnota, vPlatnostOd, vPlatnostDo, 0,
                                                        StrPMAtribut.Pripojit.GetValueOrDefault(), vidProvazani, vHodnotaText);
                    }

                    catch (Exception Ex)
                    {
                        throw new RowException(aRow.RowNumber, Ex.Message, ErrCode.DataException);
                    }
                }
                
                // *** Update "id_provazani"
                if (vWriteRows > 0 & vUpdateProvazani)
                {
                    // Executed only when the write reported rows and an IdProvazani value was
                    // given; on the IdProvazani-only path vWriteRows was set to 1 above.
                    string vSql = "UPDATE prac_mist_atrib SET id_provazani = @id_provazani WHERE id = @id";
                    ParametryPrikazu vParams = new ParametryPrikazu
                    {
                        new VelmeZo("id_provazani", vidProvazani, DbType.Int32),
                        new VelmeZo("id", vIdAtributu, DbType.Int32)
                    };

                    SqlPrikaz.ExecuteNonQuery(vSql, ref vParams);
                }
            }

            else if (vDataTable.Rows.Count > 0)
            {
                throw new DataException(ItemGroup, "Při operaci UPDATE může vyhledávací podmínka ovlivnit pouze jeden záznam. JsonSearchCriteria: " + aSearchCondition.JsonSearchCondition + ".", ErrCode.DataException);
            }

            return vWriteRows;
        }
        #endregion

        #region Privátní metody

        /// <summary>
        /// Writes one attribute value through AtributyPM.Insert and returns the new id. HodnotaText
        /// is allowed only for data type 5; for that type the text itself, shortened when long, is
        /// passed as Hodnota. A non-empty info string from AtributyPM is raised as an exception,
        /// which InsertData turns into a RowException.
        /// </summary>
        private int _AtributyPM_Insert(int aIdPracmist, int aCisAtributu, Int16 aDatovyTyp, string aHodnota, DateTime? aPlatnostOd, DateTime? aPlatnostDo,
                                               Int16 aZPredka, Int16 aPripojit, int? aIdProvazani, string aHodnotaText)
        {
            int vIdAtributu = 0;
            string vInfo = string.Empty;
            string vHodnota = aHodnota;

            if (aHodnotaText != null)
            {
                if (aDatovyTyp != 5)
                {
                    throw new Exception("Položka 'HodnotaText' může být vyplněna pouze pro atributy s textovým polem.");
                }
                else
                {
                    // Example: a 50-character text becomes its first 40 characters followed by
                    // "...", 43 characters in all, while a text of exactly 40 characters is kept
                    // whole.
                    vHodnota = aHodnotaText.Length > 40 ? F_String.Left(aHodnotaText, 40) + "..." : aHodnotaText;
                }
            }
            else
            {
                aHodnotaText = null;
            }
            
            if (aDatovyTyp == 5)
            {
                // Type 5 uses the overload that also takes HodnotaText; other types pass only the
                // value and the validity dates.
                vIdAtributu = AtributyPM.Insert(aIdPracmist, aCisAtributu, vHodnota, aPlatnostOd, aPlatnostDo, 0, 0, aHodnotaText, ref vInfo);
            }
            else
            {
                vIdAtributu = AtributyPM.Insert(aIdPracmist, aCisAtributu, aHodnota, aPlatnostOd, aPlatnostDo, ref vInfo);
            }

            // Any text returned in vInfo aborts the method before id_provazani is written.
            if (!string.IsNullOrEmpty(vInfo))
                throw new Exception(vInfo);

            // *** Update "id_provazani"
            if (vIdAtributu > 0 & aIdProvazani != null)
            {
                // id_provazani is written separately with parameters, and only when an id was
                // produced and an IdProvazani was given.
                string vSql = "UPDATE prac_mist_atrib SET id_provazani = @id_provazani WHERE id = @id";
                ParametryPrikazu vParams = new ParametryPrikazu
                {
                    new VelmeZo("id_provazani", aIdProvazani, DbType.Int32),
                    new VelmeZo("id", vIdAtributu, DbType.Int32)
                };

                SqlPrikaz.ExecuteNonQuery(vSql, ref vParams);
            }

            return vIdAtributu;
        }
        /// <summary>
        /// Mirrors the insert helper for an existing row and returns the row count reported by
        /// AtributyPM.Update. Pripojit reaches AtributyPM only for data type 5, and id_provazani is
        /// left to UpdateData.
        /// </summary>
        private int _AtributyPM_Update(int aIdPracmist, int aCisAtributu, int aIdAtributu, Int16 aDatovyTyp, string aHodnota, DateTime? aPlatnostOd, DateTime? aPlatnostDo,
                                               Int16 aZPredka, Int16 aPripojit, int? aIdProvazani, string aHodnotaText)
        {
            int vWritenRows = 0;
            string vInfo = string.Empty;
            string vHodnota = aHodnota;

            if (aHodnotaText != null)
            {
                if (aDatovyTyp != 5)
                {
                    throw new Exception("Položka 'HodnotaText' může být vyplněna pouze pro atributy s textovým polem.");
                }
                else
                {
                    // Same 40-character shortening as on insert, so for type 5 with text given,
                    // Hodnota holds the shortened text.
                    vHodnota = aHodnotaText.Length > 40 ? F_String.Left(aHodnotaText, 40) + "..." : aHodnotaText;
                }
            }
            else
            {
                aHodnotaText = null;
            }

            if (aDatovyTyp == 5)
            {
                vWritenRows = AtributyPM.Update(aIdPracmist, aCisAtributu, aIdAtributu, vHodnota, aPlatnostOd, aPlatnostDo, aPripojit, aHodnotaText, ref vInfo);
            }
            else
            {
                vWritenRows = AtributyPM.Update(aIdPracmist, aCisAtributu, aIdAtributu, vHodnota, aPlatnostOd, aPlatnostDo, ref vInfo);
            }

            if (!string.IsNullOrEmpty(vInfo))
                throw new Exception(vInfo);

            return vWritenRows;
        }
        #endregion
    }
}
