/*
 * "Dovolena" data group for holiday records stored in dovolena21. InitialSettings loads three
 * extended parameters at the start of each operation, and ItemCheck uses them to decide whether
 * hour fields are allowed and what the weekly figures must equal. GetData reads keys and stored
 * values from dovolena21 and gets computed entitlement and usage per row from
 * AlriDor.Funkce.Dovolena. It can also take pending amounts from DovolenaNaZotav when the
 * ZdrojDovolenaNaZotav option is on. Finally it renames every column to its item name. Deletes
 * need datum, os_cislo and cislo_pom in the condition, and they must touch a single period that is
 * not closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using AlriDor.Funkce;
using AlriDor.Data;
using AlriDor.Personal;
using AlriDor.PriveNor.Options;

namespace AlriDor.PriveNor.DataGroups
{
    public class Dovolena : DataWrite
    {
        #region Privates
        /// <summary>
        /// Holds the API type passed to the constructor, which also passes it on to the base class.
        /// </summary>
        private APIType _APIType;
        /// <summary>
        /// These three values are filled by InitialSettings and read only in ItemCheck. They hold
        /// the raw parameter strings, which are compared with "r", "n", "d" and "p".
        /// </summary>
        private string _rp_Dov21DodatVyp;
        private string _rp_Dov21SledSone;
        private string _rp_Dov21TypVyp;        

        #endregion Privates

        public Dovolena(APIType aAPIType) : base(aAPIType)
        {
            _APIType = aAPIType;
            CanBeDelete = true;
            // GetData reads only this option and looks for nothing else.
            AllowedOptionsForGetData = new List<string>() { "ZdrojDovolenaNaZotav" };
        }

        public override string ItemGroup
        {
            get
            {
                return "Dovolena";
            }
        }

        public override List<string> InitialValues
        {
            get
            {
                // Each entry has the form column=value. These five numeric columns start at 0 when
                // a row omits them, and odprac_hod at 0 passes the dov21_dodat_vyp check in
                // ItemCheck.
                return new List<string>()
                    {
                        "fond_plan=0",
                        "cast_zap_plan=0",
                        "dodatkova_podzem=0",
                        "dodatkova_tropy=0",
                        "odprac_hod=0"
                    };
            }
        }

        public override List<string> KeyColumns
        {
            get
            {
                // The same three columns form the key and are also not updatable, so a record's
                // employee, relation and period are fixed once it is written.
                return new List<string>()
                {
                    "os_cislo",
                    "cislo_pom",
                    "datum"
                };
            }
        }

        public override List<string> NoUpdateColumns
        {
            get
            {
                return new List<string>()
                    {
                        "os_cislo",
                        "cislo_pom",
                        "datum"
                    };
            }
        }

        public override List<string> SerialColumns
        {
            get
            {
                return new List<string>()
                    {
                    };
            }
        }

        public override void AddingInitialValue(InputData.DataRow aRow, ref Item aItem)
        {
        }

        /// <summary>
        /// Inicializace hodnot na začátku každé operace
        /// </summary>
        protected override void InitialSettings()
        {
            _rp_Dov21DodatVyp = Parametr_cti.Get("dov21_dodat_vyp");
            _rp_Dov21SledSone = Parametr_cti.Get("dov21_sled_sone");
            _rp_Dov21TypVyp = Parametr_cti.Get("dov21_typ_vyp");

            // smazání období udržovaného v cache
            if (Operation != OperationType.Select)
            {
                AlriDor.Data.CacheInfo.RemoveItemFromCache("AktObdobi");
            }
        }

        /// <summary>
        /// Each item is checked on its own, dispatched by its DbColumn. The direct casts of DbValue
        /// assume it is already a non-null value of the cast type, DateTime or decimal.
        /// </summary>
        protected override void ItemCheck(InputData.DataRow aRow, Item aItem)
        {
            //datum
            if (aItem.DbColumn == "datum")
            {
                // A datum equal to the current period is accepted. Only earlier periods are
                // rejected.
                if ((DateTime)aItem.DbValue < Globals.AktObdobi)
                {
                    throw new ItemException(aItem, "Datum nemůže být menší než aktuální období.", ErrCode.DataException);
                }
            } 
            // dov21_hod
            else if (aItem.DbColumn == "dov21_hod")
            {
                // The comparison ignores case, so "A" is accepted. A null value becomes null,
                // never equals "a", and is rejected.
                if (aItem.DbValue?.ToString().ToLower() != "a")
                {
                    throw new ItemException(aItem, "Je umožněno přenášet pouze dovolenou v hodinách. Položka musí být nastavena na hodnotu 'a'.", ErrCode.DataException);
                }
            }
           // odprac_hod,
            else if (aItem.DbColumn == "odprac_hod")
            {
                // A zero value always passes. A positive value passes only when the parameter is
                // exactly "r".
                if (_rp_Dov21DodatVyp != "r" && (decimal)aItem.DbValue > decimal.Zero)
                {
                    throw new ItemException(aItem, "Pokud není nastaven rozšiřující parametr 'dov21_dodat_vyp' na hodnotu 'r' nesmí být hodnota vyplněna!", ErrCode.DataException);
                }
            }            
            // cerpana_sone
            else if (aItem.DbColumn == "cerpana_sone")
            {
                // A positive value is blocked only when the parameter is exactly "n". Any other
                // value, including an empty one, allows it.
                if (_rp_Dov21SledSone == "n" && (decimal)aItem.DbValue > decimal.Zero) 
                {
                    throw new ItemException(aItem, "Pokud je nastaven rozšiřující parametr 'dov21_sled_sone' na hodnotu 'Ne' nesmí být hodnota vyplněna!", ErrCode.DataException);
                }
            }
            
            // zap_tyd
            else if (aItem.DbColumn =="zap_tyd")
            {
                // In mode "d" the expected weekly value is zap_hod / tpd, and in mode "p" it is
                // zap_hod / prum_tpd. The match must be exact. For example, zap_hod 40 with tpd 8
                // expects 5, and 5.0 also passes because decimal equality ignores trailing zeros.
                // A divisor of 0, or any other mode, skips the check.
                decimal zap_hod = aRow.GetItemValueByDbColumn<decimal>("zap_hod", 0, true);
                decimal zap_tyd = (decimal)aItem.DbValue;
                if (_rp_Dov21TypVyp == "d")
                {
                    decimal tpd = aRow.GetItemValueByDbColumn<decimal>("tpd", 0, true);
                    if (tpd > decimal.Zero)
                    {
                        decimal zap_tyd_auto = zap_hod / tpd;
                        if (zap_tyd != zap_tyd_auto)
                        {
                            // With "##0.0####", an expected value of 5 prints as "5.0", while the
                            // "###.#####" format used in the other messages prints "5".
                            throw new ItemException(aItem, "Chybná hodnota! Očekávaná hodnota: " + zap_tyd_auto.ToString("##0.0####") + "!", ErrCode.DataException);
                        }
                    }
                }
                else if (_rp_Dov21TypVyp == "p")
                {
                    decimal prum_tpd = aRow.GetItemValueByDbColumn<decimal>("prum_tpd", 0, true);
                    if (prum_tpd > decimal.Zero)
                    {
                        decimal zap_tyd_auto = zap_hod / prum_tpd;
                        if (zap_tyd != zap_tyd_auto)
                        {
                            throw new ItemException(aItem, "Chybná hodnota! Očekávaná hodnota: " + zap_tyd_auto.ToString("###.#####") + "!", ErrCode.DataException);
                        }
                    }
                }
            }

            //cast_zap_tyd,
            else if (aItem.DbColumn == "cast_zap_tyd")
            {
                // This applies the same rule to the partial figure: cast_zap_hod divided by tpd in
                // mode "d", or by prum_tpd in mode "p". The quotient is kept to full decimal
                // precision, so 10 / 3 expects 3.3333333333333333333333333333, although the
                // message shows 3.33333.
                decimal cast_zap_tyd = (decimal)aItem.DbValue;
                decimal cast_zap_hod = aRow.GetItemValueByDbColumn<decimal>("cast_zap_hod", 0, true);
                if (_rp_Dov21TypVyp == "d")
                {
                    decimal tpd = aRow.GetItemValueByDbColumn<decimal>("tpd", 0, true);
                    if(tpd > decimal.Zero)
                    {
                        decimal cas_zap_tyd_auto = cast_zap_hod / tpd;
                        if(cast_zap_tyd != cas_zap_tyd_auto)
                        {
                            throw new ItemException(aItem, "Chybná hodnota! Očekávaná hodnota: " + cas_zap_tyd_auto.ToString("###.#####") + "!", ErrCode.DataException);
                        }
                    }
                }
                else if (_rp_Dov21TypVyp == "p")
                {
                    decimal prum_tpd = aRow.GetItemValueByDbColumn<decimal>("prum_tpd", 0, true);
                    if (prum_tpd > decimal.Zero)
                    {
                        decimal cas_zap_tyd_auto = cast_zap_hod / prum_tpd;
                        if (cast_zap_tyd != cas_zap_tyd_auto)
                        {
                            throw new ItemException(aItem, "Chybná hodnota! Očekávaná hodnota: " + cas_zap_tyd_auto.ToString("###.#####") + "!", ErrCode.DataException);
                        }
                    }
                }
            }


            //odprac_tyd,
            else if (aItem.DbColumn ==  "odprac_tyd")
            {
                // This applies the same rule to worked time: odprac_hod divided by tpd in mode
                // "d", or by prum_tpd in mode "p". A zero divisor skips the check.
                decimal odprac_tyd = (decimal) aItem.DbValue;
                decimal odprac_hod = aRow.GetItemValueByDbColumn<decimal>("odprac_hod", 0, true);

                if (_rp_Dov21TypVyp == "d")
                {
                    decimal tpd = aRow.GetItemValueByDbColumn<decimal>("tpd", 0, true);
                    if (tpd > decimal.Zero)
                    {
                        decimal odprac_tyd_auto = odprac_hod / tpd;
                        if (odprac_tyd != odprac_tyd_auto)
                        {
                            throw new ItemException(aItem, "Chybná hodnota! Očekávaná hodnota: " + odprac_tyd_auto.ToString("###.#####") + "!", ErrCode.DataException);
                        }
                    }
                }
                else if (_rp_Dov21TypVyp == "p")
                {
                    decimal prum_tpd = (decimal)aRow.GetItemValueByDbColumn<int>("prum_tpd", 0, true);
                    if (prum_tpd > decimal.Zero) 
                    {
                        decimal odprac_tyd_auto = odprac_hod / prum_tpd;
                        if (odprac_tyd != odprac_tyd_auto) 
                        {
                            throw new ItemException(aItem, "Chybná hodnota! Očekávaná hodnota: " + odprac_tyd_auto.ToString("###.#####") + "!", ErrCode.DataException);
                        }
                    }
                }
            }

        }

        protected override void DeleteSearchConditionCheck(SearchCondition aSearchCondition)
        {
            // All three identifying items must appear in the condition, and each missing item
            // raises the same message.
            if (aSearchCondition.GetItems("datum").Count==0)
            {
                throw new DataException(ItemGroup, "Ve vyhledávací podmínce pro operaci DELETE musí být uvedeno datum, os. číslo, číslo poměru.", ErrCode.DataException);
            }
            if (aSearchCondition.GetItems("os_cislo").Count == 0)
            {
                throw new DataException(ItemGroup, "Ve vyhledávací podmínce pro operaci DELETE musí být uvedeno datum, os. číslo, číslo poměru.", ErrCode.DataException);
            }
            if (aSearchCondition.GetItems("cislo_pom").Count == 0)
            {
                throw new DataException(ItemGroup, "Ve vyhledávací podmínce pro operaci DELETE musí být uvedeno datum, os. číslo, číslo poměru.", ErrCode.DataException);
            }

            //Kontrola jestli se nemazají data už uzavřených období
            string sql = "SELECT datum FROM " + "dovolena21" + " WHERE " + aSearchCondition.SQlWhereClauseWithoutParams + " GROUP BY datum";
            ParametryPrikazu param = aSearchCondition.CommandParameters;
            DataTable dt = SqlPrikaz.ExecuteCommand(sql, ref param);
            // No matching rows means nothing will be deleted, so there is no period to check.
            if (dt.Rows.Count == 0)
            {
                return;
            }


            if (dt.Rows.Count > 1)
            {
                throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Operací DELETE mohou být smazána data pouze jednoho období.", ErrCode.DataException);
            }
            if (dt.Rows.Count == 1)
            {
                // If the DateTime.MinValue fallback is used, it is earlier than any real period,
                // so such a row is treated as closed.
                DateTime aktobdobi = GetNullOrData.GetDateTime(dt.Rows[0]["datum"], DateTime.MinValue);
                if (aktobdobi < Globals.AktObdobi)
                {
                    throw new DataException(ItemGroup, "Chybné zadání vyhledávací podmínky. Operací DELETE nemohou být smazána data uzavřeného období'.", ErrCode.DataException);
                }
            }
        }        

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            bool useDovolenaNaZotav = false;
            // The option is read without requiring it. When it is absent, useDovolenaNaZotav stays
            // false and the pending amounts come from AlriDor.Funkce.Dovolena.
            ZdrojDovolenaNaZotav optionZdrojDovolenaNaZotav = (ZdrojDovolenaNaZotav)Options.GetOption("ZdrojDovolenaNaZotav", false);
            if (optionZdrojDovolenaNaZotav != null)
            {
                useDovolenaNaZotav = optionZdrojDovolenaNaZotav.GetValue<bool>();
            }

            // The table is named after the item group. These fifteen columns are always present,
            // whatever the customer or the requested items.
            DataTable dt = new DataTable(ItemGroup);
            dt.Columns.Add("os_cislo", typeof(decimal));
            dt.Columns.Add("cislo_pom", typeof(short));
            dt.Columns.Add("narok_zakonny", typeof(decimal));
            dt.Columns.Add("narok_letos", typeof(decimal));
            dt.Columns.Add("zust_minul", typeof(decimal));
            dt.Columns.Add("zust_minul_dny", typeof(decimal));
            dt.Columns.Add("cerpana", typeof(decimal));
            dt.Columns.Add("cerp_dny", typeof(decimal));
            dt.Columns.Add("cerpana_akt", typeof(decimal));
            dt.Columns.Add("cerp_dny_akt", typeof(decimal));
            dt.Columns.Add("kracena", typeof(decimal));
            dt.Columns.Add("zustatek", typeof(decimal));
            dt.Columns.Add("zust_dny", typeof(decimal));
            dt.Columns.Add("datum", typeof(DateTime));
            dt.Columns.Add("dov21_hod", typeof(string));

            // The extra hour-based columns exist only for the two customers checked here. The same
            // check later decides whether they are filled, so the schema and the row contents stay
            // in step.
            if (Zakaznik.IsCurrent("BRANEREX_CONSTRUCTION") || Zakaznik.IsCurrent("BLANKYT"))
            {
                dt.Columns.Add("kal_dny", typeof(short));
                dt.Columns.Add("tpd", typeof(decimal));
                dt.Columns.Add("prum_tpd", typeof(decimal));
                dt.Columns.Add("zap_hod", typeof(decimal));
                dt.Columns.Add("cast_zap_hod", typeof(decimal));
                dt.Columns.Add("odprac_hod", typeof(decimal));
                dt.Columns.Add("zap_tyd", typeof(decimal));
                dt.Columns.Add("cast_zap_tyd", typeof(decimal));
                dt.Columns.Add("odprac_tyd", typeof(decimal));
                dt.Columns.Add("krac_hod", typeof(decimal));
                dt.Columns.Add("krac_dny", typeof(decimal));
                dt.Columns.Add("vymera", typeof(decimal));
                dt.Columns.Add("vymera_navys", typeof(decimal));
                dt.Columns.Add("narok_navys", typeof(decimal));
                dt.Columns.Add("narok_konst", typeof(decimal));
                dt.Columns.Add("zust_min_zam", typeof(decimal));
                dt.Columns.Add("dodatkova_riziko", typeof(decimal));
                dt.Columns.Add("cerpana_sone", typeof(decimal));
                dt.Columns.Add("aut_vymera", typeof(string));
            }
            

            // Each pending-amount column is added only if it was requested. Its value is computed
            // only if the column exists, so Schvalena and Zazadana are not called for requests
            // that don't need them.
            if (ReadItems.FirstOrDefault(aa => aa.DbColumn == "poz_schvaleno") != null)
            {
                dt.Columns.Add("poz_schvaleno", typeof(decimal));
            }
            if (ReadItems.FirstOrDefault(aa => aa.DbColumn == "poz_zazadano") != null)
            {
                dt.Columns.Add("poz_zazadano", typeof(decimal));
            }
            if (ReadItems.FirstOrDefault(aa => aa.DbColumn == "poz_zustatek") != null)
            {
                dt.Columns.Add("poz_zustatek", typeof(decimal));
            }

            // Pokud je daný Item "pseudo", pak se v SQL nepoužívá
            bool isPseudoItemInSearchCondition = this.SearchCondition.ItemList.Exists(x => x.Pseudo == true);

            // The query reads only keys and stored inputs. Entitlement, usage and balance columns
            // are computed per row below, and tpd comes from dovInfo rather than from SQL.
            string cmdText = "SELECT os_cislo, cislo_pom, datum, kal_dny, prum_tpd, zap_hod, cast_zap_hod, odprac_hod, zap_tyd, cast_zap_tyd, odprac_tyd, krac_hod, krac_dny, vymera, vymera_navys, cerpana_sone, aut_vymera FROM dovolena21";
            // As in DchPlan, one pseudo item drops the whole WHERE clause, and every dovolena21
            // row is then read.
            if (IsSearchCondition && (isPseudoItemInSearchCondition == false))
            {
                cmdText = cmdText + " WHERE " + this.SearchCondition.SQlWhereClauseWithoutParams;
            }
            using (IDataReader sqDr = SqlPrikaz.ExecuteReader(cmdText))
            {
                while (sqDr.Read())
                {
                    DataRow newRow = dt.NewRow();
                    // Null keys fall back to 0, -1 and DateTime.MinValue. These values are passed
                    // on unchanged to the per-row calculation.
                    decimal osCislo = GetNullOrData.GetDecimal(sqDr, "os_cislo", 0);
                    short cisloPom = GetNullOrData.GetInt16(sqDr, "cislo_pom", -1);
                    DateTime datum = GetNullOrData.GetDateTime(sqDr, "datum", DateTime.MinValue);
                    // Every row gets its own calculation object, DovInfo result and
                    // DovolenaNaZotav.Pomer lookup, so the cost grows with the number of rows
                    // read.
                    AlriDor.Funkce.Dovolena dovolena = new AlriDor.Funkce.Dovolena(osCislo, cisloPom, datum);
                    StrDovolena dovInfo = dovolena.DovInfo();
                    DovolenaNaZotav dov21NaZotav = new DovolenaNaZotav();
                    DataTable dt1 = dov21NaZotav.Pomer(cisloPom);

                    newRow["os_cislo"] = osCislo;
                    newRow["cislo_pom"] = cisloPom;
                    newRow["narok_zakonny"] = dovInfo.NarokZakonny;
                    newRow["narok_letos"] = dovInfo.NarokLetos;
                    newRow["zust_minul"] = dovInfo.NarokMin;
                    newRow["zust_minul_dny"] = dovInfo.NarokMinDny;
                    newRow["cerpana"] = dovInfo.Cerpana;
                    newRow["cerp_dny"] = dovInfo.CerpanaDny;
                    newRow["cerpana_akt"] = dovInfo.CerpanaAktualne;
                    newRow["cerp_dny_akt"] = dovInfo.CerpanaAktualneDny;
                    newRow["kracena"] = dovInfo.Kracena;
                    newRow["zustatek"] = dovInfo.Zustatek;
                    newRow["zust_dny"] = dovInfo.ZustatekDny;
                    newRow["datum"] = datum;
                    newRow["dov21_hod"] = dovInfo.Dov21Hod;

                    //pokud je dovolená v hodinách – budou se brát pooze hodiny, pokud v dnech, budou se brát pouze dny 
                    string popis = string.Empty;
                    // popis comes from the first row of the lookup and stays empty when that
                    // result is null or empty.
                    if (dt1?.Rows.Count > 0 )
                    {
                        popis = Convert.ToString(dt1.Rows[0]["dov21popis"]).Trim();
                    }
                    decimal? poz_schvaleno = null;
                    decimal? poz_zazadano = null;
                    decimal? poz_zustatek = null;
                    // Uložení atributu poz_schvaleno
                    if (dt.Columns.Contains("poz_schvaleno"))
                    {
                        if (useDovolenaNaZotav)
                        {
                            // This branch reads dt1.Rows[0] without the count check used for
                            // popis, so with the option on the lookup must return at least one
                            // row.
                            string schvaleno = Convert.ToString(dt1.Rows[0]["poz_schvaleno21"]);
                            // For the "hod/dny" description, only the part before the first slash
                            // is kept. For example, "16/2" becomes "16" and is parsed as 16. An
                            // empty value falls back to the computed Schvalena().
                            if (popis == "hod/dny")
                            {
                                int lomitko = schvaleno.IndexOf('/');
                                schvaleno = lomitko >= 0 ? schvaleno.Substring(0, lomitko) : schvaleno;
                            }
                            poz_schvaleno = schvaleno.Length != 0 ? decimal.Parse(schvaleno) : dovolena.Schvalena();
                        }
                        else
                        {
                            poz_schvaleno = dovolena.Schvalena();
                        }
                        newRow["poz_schvaleno"] = poz_schvaleno;

                    }
                    // Uložení atributu poz_zazadano
                    if (dt.Columns.Contains("poz_zazadano"))
                    {
                        if (useDovolenaNaZotav)
                        {
                            string zazadano = Convert.ToString(dt1.Rows[0]["poz_zazadano21"]);
                            if (popis == "hod/dny")
                            {
                                int lomitko = zazadano.IndexOf('/');
                                zazadano = lomitko >= 0 ? zazadano.Substring(0, lomitko) : zazadano;
                            }
                            // This uses the same slash handling as the approved amount, falling
                            // back to Zazadana() when the stored text is empty.
                            poz_zazadano = zazadano.Length != 0 ? decimal.Parse(zazadano) : dovolena.Zazadana();
                        }
                        else
                        {
                            poz_zazadano = dovolena.Zazadana();
                        }
                        newRow["poz_zazadano"] = poz_zazadano;
                    }
                    // Uložení atributu poz_zustatek
                    if (dt.Columns.Contains("poz_zustatek"))
                    {

                        if (useDovolenaNaZotav)
                        {
                            // Unlike the two values above, this text is trimmed before it is
                            // parsed. When it is empty, the fallback is the computed
                            // dovInfo.Zustatek.
                            string zustatek = Convert.ToString(dt1.Rows[0]["poz_zustatek21"]).Trim();
                            if (popis == "hod/dny")
                            {
                                int lomitko = zustatek.IndexOf('/');
                                zustatek = lomitko >= 0 ? zustatek.Substring(0, lomitko) : zustatek;
                            }
                            poz_zustatek = zustatek.Length !=0 ? decimal.Parse(zustatek) : dovInfo.Zustatek;
                        }
                        else
                        {
                            // Values already computed for the other two columns are reused, and
                            // missing ones are fetched only now. For example, a Zustatek of 20
                            // with 5 approved and 3 requested gives a pending balance of 12.
                            if (poz_schvaleno == null) poz_schvaleno = dovolena.Schvalena();
                            if (poz_zazadano == null) poz_zazadano = dovolena.Zazadana();

                            poz_zustatek = dovInfo.Zustatek - poz_schvaleno - poz_zazadano;
                        }
                        newRow["poz_zustatek"] = poz_zustatek;
                    }

                    if (Zakaznik.IsCurrent("BRANEREX_CONSTRUCTION") || Zakaznik.IsCurrent("BLANKYT"))
                    {

                        newRow["kal_dny"] = GetNullOrData.GetInt16(sqDr, "kal_dny", (short)0);
                        newRow["tpd"] = dovInfo.Dov21TPD;
                        newRow["prum_tpd"] = GetNullOrData.GetDecimal(sqDr, "prum_tpd", 0);
                        newRow["zap_hod"] = GetNullOrData.GetDecimal(sqDr, "zap_hod", 0);
                        newRow["cast_zap_hod"] = GetNullOrData.GetDecimal(sqDr, "cast_zap_hod", 0);
                        newRow["odprac_hod"] = GetNullOrData.GetDecimal(sqDr, "odprac_hod", 0);
                        newRow["zap_tyd"] = GetNullOrData.GetDecimal(sqDr, "zap_tyd", 0);
                        newRow["cast_zap_tyd"] = GetNullOrData.GetDecimal(sqDr, "cast_zap_tyd", 0);

                        newRow["odprac_tyd"] = GetNullOrData.GetDecimal(sqDr, "odprac_tyd", 0);
                        newRow["krac_hod"] = GetNullOrData.GetDecimal(sqDr, "krac_hod", 0);
                        newRow["krac_dny"] = GetNullOrData.GetDecimal(sqDr, "krac_dny", 0);
                        newRow["vymera"] = GetNullOrData.GetDecimal(sqDr, "vymera", 0);
                        newRow["vymera_navys"] = GetNullOrData.GetDecimal(sqDr, "vymera_navys", 0);
                        newRow["narok_navys"] = dovInfo.Dov21NarokNavys;
                        newRow["narok_konst"] = dovInfo.Dov21NarokKonst;
                        newRow["zust_min_zam"] = dovInfo.Dov21ZustMinZam;
                        newRow["dodatkova_riziko"] = dovInfo.Dov21DodatkovaRiziko;
                        // cerpana_sone stays DBNull when the stored value is null, unlike the
                        // neighbouring columns, which default to 0.
                        newRow["cerpana_sone"] = GetNullOrData.GetDecimal(sqDr, "cerpana_sone") == null ? DBNull.Value : (object)GetNullOrData.GetDecimal(sqDr, "cerpana_sone");
                        newRow["aut_vymera"] = GetNullOrData.GetString(sqDr, "aut_vymera", "a", true);
                    }
                    dt.Rows.Add(newRow);
                }
            }
            // Every column is renamed from its database name to the item name registered in
            // webapi_items for this group and for table dovolena21. A column without a registered
            // name raises a DataException, so optional columns such as poz_schvaleno also need an
            // entry. One lookup query runs per column.
            foreach(DataColumn dc in dt.Columns)
            {
                // pokud je sloupec 'narok_zakonny' volan v obou verzích, pak se musí změnit název atributu
                if (dc.ColumnName == "narok_zakonny")
                {
                    // narok_zakonny is renamed directly, and continue skips the webapi_items
                    // lookup for it.
                    dc.ColumnName = "NarokZakonny";
                    continue;
                }
                string cb_polozka = SqlPrikaz.ExecuteScalarString(
                    "SELECT polozka FROM webapi_items WHERE skupina_udaju = '" + ItemGroup +
                    "' AND db_t = 'dovolena21' AND db_c = '" + dc.ColumnName + "'", String.Empty, true);
                if(string.IsNullOrEmpty(cb_polozka))
                {
                    throw new DataException(ItemGroup, "Nepodařilo se provést převod db sloupce '" + dc.ColumnName + "' na odpovídající název položky!", ErrCode.DataException);
                }
                dc.ColumnName = cb_polozka;
            }
            return dt;
        }      
    }
}
