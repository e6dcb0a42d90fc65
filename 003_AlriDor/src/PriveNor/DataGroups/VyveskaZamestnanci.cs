using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Bulletin;
using AlriDor.PB.DataStore;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída pro čtení a úpravu dat ze skupiny dat VyveskaZamestnanci.
    /// </summary>
    internal class VyveskaZamestnanci : DataWrite
    {
        // APIType
        private readonly APIType _APIType;

        public VyveskaZamestnanci(APIType aAPIType) : base(aAPIType)
        {
            // The API type is kept so this group can pass it on. Inserts are turned off, so the
            // only changes possible are updates to the seen and read flags.
            _APIType = aAPIType;

            // vložení dat do skupiny není podporováno
            CanBeInsert = false;
            // pro editovatelné UPDATE se nebude vyhledávat
            IgnoreSearchCriteriaUpdate = true;
        }

        /// <summary>
        /// Název skupiny dat.
        /// </summary>
        public override string ItemGroup => "VyveskaZamestnanci";

        /// <summary>
        /// Pole obsahující názvy jedné nebo více položek, které jednoznačně definují jeden řádek. Dle těchto sloupců se rozhodne zda bude prováděna operace INSERT. Položky slouží také pro operaci UPDATE, pokud nejsou uvedeny ve VyhledávacíPodmínce.
        /// </summary>
        public override List<string> KeyColumns => new List<string>() { "id" };

        /// <summary>
        /// Pole obsahující názvy položek seriových sloupců (nebo tabulky.sloupce tabulek ze stejné db a stejného spojení). Hodnoty těchto sloupců budou získány z db po operaci INSERT nebo UPDATE.
        /// </summary>
        public override List<string> SerialColumns => new List<string>() { };

        /// <summary>
        /// Pole obsahující názvy položek se kterými bude zacházeno jako s inicilálními. Tyto položky se mohou zadat jen při vkládáni dat (metoda AddData) a nelze je editovat (metoda UpdateData).
        /// </summary>
        public override List<string> InitialValues => new List<string>() { };

        /// <summary>
        /// Pole obsahující názvy položek, které nebudou při operaci UPDATE upravovány. V podstatě tak nemůže sloupec nikdy obsahovat NULL.
        /// </summary>
        public override List<string> NoUpdateColumns => new List<string>() { "id", "os_cislo" };

        /// <summary>
        /// Metoda se volá při vkládání dat (operace INSERT nebo UPSERT).
        /// </summary>
        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
            // zde nebude nikdy zpracováváno, protože "CanBeInsert = false" a "InitialValues = new List<string>(){ }"
        }

        /// <summary>
        /// Provede načtení dat ze skupiny dat.
        /// </summary>
        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable dataTable = new DataTable(ItemGroup);
            dataTable.Columns.Add("IdVyveska", typeof(int));
            dataTable.Columns.Add("OsCislo", typeof(decimal));
            dataTable.Columns.Add("DatumOd", typeof(DateTime));
            dataTable.Columns.Add("DatumDo", typeof(DateTime));
            dataTable.Columns.Add("Zobrazeno", typeof(string));
            dataTable.Columns.Add("Precteno", typeof(string));
            // typ = NULL nebo typ <> 2 (typ = 2 je informační tabule)
            string sql = $"SELECT b.id, b.datum_od, b.datum_do FROM bulletin b WHERE (b.typ <> 2 OR b.typ IS NULL) AND b.publikovat = 1";
            // pokud není ve skupině dat použit "OsCislo" nebo "Zobrazeno" nebo "Precteno", lze vyhledávat v db
            // nelze to ale provést pro OsCislo, protože to je pseudoitem (OsCislo zde neexistuje v db)
            if (IsSearchCondition && !SearchCondition.ItemList.Exists(x => x.ItemName == "OsCislo") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Zobrazeno") && !SearchCondition.ItemList.Exists(x => x.ItemName == "Precteno"))
            {
                // This is reached only when the condition uses no OsCislo, Zobrazeno or Precteno.
                // Those values are computed per employee after the query, so with any of them the
                // whole filter is left out here and every published notice is read.
                string whereSQL = SearchCondition.SQlWhereClauseWithoutParams;
                // je potřeba přejmenovat položky z databáze, aby fungoval vyhleávací SQL
                whereSQL = whereSQL.Replace("id_vyveska", "id");
                // The Replace turns every occurrence of "id_vyveska" into the bulletin column
                // "id", including occurrences inside longer names or literals.
                sql = $"{sql} AND {whereSQL}";
            }

            // Rows come only from published notices (publikovat = 1) that are not information
            // boards (typ 2).
            using (IDataReader dataReader = Data.SqlPrikaz.ExecuteReader(sql, null))
            {
                while (dataReader.Read())
                {
                    // IdVyveska
                    int iIdVyveska = dataReader.GetInt32("id", 0);
                    // DatumOd
                    object oDatumOd = dataReader.GetDbDateTime("datum_od");
                    // DatumDo
                    object oDatumDo = dataReader.GetDbDateTime("datum_do");

                    // získání seznamu zaměstnanců (OsCisla) pro danou vývěsku (příslušnost do (DatumOd) a (DatumDo))
                    foreach (decimal iOsCislo in Bulletin.Bulletin.GetAdresats(iIdVyveska).GetOsCisla(oDatumOd.GetDateTime(), oDatumDo.GetDateTime()))
                    {
                        // One row is produced for each addressee of the notice whose membership
                        // falls within DatumOd to DatumDo. A notice with no addressees produces no
                        // rows.
                        DataRow dataRow = dataTable.NewRow();
                        // IdVyveska
                        dataRow["IdVyveska"] = iIdVyveska;
                        // OsCislo
                        dataRow["OsCislo"] = iOsCislo;
                        // DatumOd
                        dataRow["DatumOd"] = oDatumOd;
                        // DatumDo
                        dataRow["DatumDo"] = oDatumDo;
                        // Zobrazeno
                        dataRow["Zobrazeno"] = "n";
                        // Precteno
                        dataRow["Precteno"] = "n";

                        // nahrají se hodnoty "Zobrazeno" a "Precteno"
                        string sql2 = "SELECT zobrazeno, precteno FROM bulletin_stats WHERE id_bull = @id_bull AND os_cislo = @os_cislo";
                        // One statistics query runs per notice and employee pair. For example, 10
                        // notices with 200 addressees each make 2 000 queries.
                        Data.ParametryPrikazu parametry2 = new Data.ParametryPrikazu
                        {
                            new Data.VelmeZo("id_bull", DbType.Int32, iIdVyveska),
                            new Data.VelmeZo("os_cislo", DbType.Decimal, iOsCislo)
                        };
                        using (IDataReader dataReader2 = Data.SqlPrikaz.ExecuteReader(sql2, parametry2))
                        {
                            // With no bulletin_stats row, both flags stay "n". Only the first
                            // matching row is used.
                            if (dataReader2.Read())
                            {
                                // Zobrazeno
                                DateTime? dZobrazeno = dataReader2.GetDateTime("zobrazeno");
                                // Any stored timestamp counts as "a", and NULL counts as "n". The
                                // time itself is not returned.
                                dataRow["Zobrazeno"] = dZobrazeno == null ? "n" : "a";
                                // Precteno
                                DateTime? dPrecteno = dataReader2.GetDateTime("precteno");
                                dataRow["Precteno"] = dPrecteno == null ? "n" : "a";
                            }
                        }

                        // Rows are added even when no statistics exist, so every addressee appears
                        // with defaults.
                        dataTable.Rows.Add(dataRow);
                    }
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Provede úpravu dat ze skupiny dat.
        /// </summary>
        protected override int UpdateData(InputData.DataRow aRow, SearchCondition aSearchCondition)
        {
            int iAp = 0;

            // pomocný zdroj dat (ten samý)
            BelvaRia dataSource = new BelvaRia(APIType.PriveNor);
            // načtení dat pouze s položkami KeyColumns a hodnotami ve vyhledávací podmínce "IdVyveska" a "OsCislo" (nemá cenu načítat ostatní data)
            string[] dataKeyColumns = new string[] { "IdVyveska", "OsCislo" };
            // The search condition is resolved through the same group's GetData, so pseudo-items
            // such as OsCislo can be matched against the expanded rows. Only the two key items are
            // read to keep the lookup cheap.
            DataTable dataTable = dataSource.GetData(ItemGroup, dataKeyColumns, SearchCondition.JsonSearchCondition, null);
            // pokud je ovlivněno více záznamů, chyba
            if (dataTable.RowCount() > 1)
            {
                // An update must match exactly one notice and employee pair. Several matches raise
                // an error, and no match returns 0 without changing anything.
                throw new DataException(ItemGroup, $"Při operaci UPDATE může vyhledávací podmínka ovlivnit pouze jeden záznam. JsonSearchCriteria: {SearchCondition.JsonSearchCondition}.", ErrCode.DataException);
            }
            // pokud je ovlivněen pouze jeden záznam proveď se UPDATE
            else if (dataTable.RowCount() == 1)
            {
                // IdVyveska
                int iIdVyveska = dataTable.Rows[0]["IdVyveska"].GetInt32(0);
                // OsCislo
                decimal iOsCislo = dataTable.Rows[0]["OsCislo"].GetDecimal(decimal.Zero);

                // Zobrazeno
                bool bZobrazeno = aRow.GetItemValue<string>("Zobrazeno", "n", true) == "a" ? true : false;
                // Precteno
                bool bPrectano = aRow.GetItemValue<string>("Precteno", "n", true) == "a" ? true : false;

                // nalezení bulletinu s daným IdVyveska
                Bulletin.Bulletin bulletin = Bulletin.Bulletin.GetBulletin(iIdVyveska);
                // uložení statisitiky (BulletinStats) vývěsky (Bulletin) pro jeden OsCislo
                if (new List<Bulletin.Bulletin>() { bulletin }.SaveStats(iOsCislo, bZobrazeno, bPrectano) > 0)
                {
                    // The result reports 1 affected row when SaveStats reports any change.
                    // Otherwise it stays 0.
                    iAp = 1;
                }
            }
            // Only the seen and read flags are written. They are set from "a"; any other value, or
            // a missing value, means false.
            return iAp;
        }
    }
}
