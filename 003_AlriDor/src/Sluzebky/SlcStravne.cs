/*
 * Static data access for the slc_stravne table, marked with DataObject attributes so data-bound
 * controls can call it for select, insert, update and delete. Select reads all rows of one
 * ev_cislo into a DataTableSlcStravne, fills the extra display columns for country and currency,
 * and turns the three stored integer flags into booleans. Insert, UpdateAll and UpdateKraceni
 * write the flags kraceni_s, kraceni_o and kraceni_v as 0 or 1, and store their count in kraceni.
 * Rows are located by ev_cislo, datum and zeme. UpdateKraceni and Delete treat a blank original
 * zeme as matching NULL or empty values. Select, DeleteAll and DnyNarokuNaStravnym do nothing
 * unless ev_cislo is valid where checked and Zakaznik.HasModul(AppModul.SluzebniCesty) passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using AlriDor.Data;
using AlriDor.Obecne;
using AlriDor.Funkce;

namespace AlriDor.Sluzebky
{
    #region Data
    /// <summary>
    /// Trida obsahuje metody pro vytvoreni a manipulaci s daty v databazi tabulky
    /// Nazev tabulky: slc_stravne
    /// </summary>
    [DataObject]
    public class SlcStravne
    {
        /// <summary>
		/// Select statement for SlcStravne table.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
		public static DataTableSlcStravne Select(int ev_cislo)
        {
            DataTableSlcStravne tabulka = new DataTableSlcStravne();
            // If ev_cislo is zero or negative, or the module check fails, no query runs. The
            // caller then gets a table with all columns defined and no rows, never null.
            if (ev_cislo > 0 && Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                // The zap_do_cp column of the table is not selected, so it stays DBNull in every
                // row. Rows of the same day are ordered by pozn.
                string command = "SELECT ev_cislo, datum, hodin, zeme, mena, "
                                 +"strav_pred_krac, kraceni_s, kraceni_o, kraceni_v, kraceni, strav_po_krac, strav_zvys, kapesne, kapes_zvys, pozn "
                                 + "FROM slc_stravne WHERE ( ev_cislo = @ev_cislo ) ORDER BY datum, pozn";
                ParametryPrikazu prikazy = new ParametryPrikazu();
                prikazy.Add(new VelmeZo("ev_cislo", ev_cislo));
                using (IDataReader dr = SqlPrikaz.ExecuteReader(command,ref prikazy))
                {
                    while (dr.Read())
                    {
                        DataRow radka = tabulka.NewRow();
                        // The value comes from the parameter, not the reader. It is equal anyway
                        // because the WHERE clause filters on it.
                        radka["ev_cislo"] = ev_cislo;
                        radka["datum"] = GetNullOrData.GetDbDateTime(dr, "datum");
                        radka["hodin"] = GetNullOrData.GetDbDecimal(dr, "hodin");
                        radka["zeme"] = GetNullOrData.GetDbString(dr, "zeme", true);
                        // Null, DBNull and the empty string are all treated as no country. A
                        // string of spaces is not, because it is not trimmed here, unlike the
                        // checks in UpdateKraceni and Delete.
                        if (radka["zeme"] == null || radka["zeme"] == DBNull.Value || radka["zeme"].ToString() == "")
                        {
                            // With no stored country, the display column shows the text for
                            // SlcCisZemi.TUZEMSKO(). The zeme column itself keeps the empty value
                            // that was read.
                            radka["zeme_display"] = Slovnik.GetPreklad(SlcCisZemi.TUZEMSKO());
                        }
                        else
                        {
                            radka["zeme_display"] = Slovnik.GetPreklad(radka["zeme"].ToString());
                        }
                        radka["mena"] = GetNullOrData.GetDbString(dr, "mena", true);
                        if (radka["mena"] == null || radka["mena"] == DBNull.Value || radka["mena"].ToString() == "")
                        {
                            // With no stored currency, the display falls back to the value
                            // ZjistiParMzdy returns for the key mena, while mena itself stays
                            // empty.
                            radka["mena_display"] = ZjistiParMzdy.Get("mena");
                        }
                        else
                        {
                            radka["mena_display"] = radka["mena"];
                        }
                        radka["strav_pred_krac"] = GetNullOrData.GetDbDecimal(dr, "strav_pred_krac");
                        // The flags are stored as integers. GetInt32 supplies 0 when the value is
                        // missing, so NULL becomes false. Convert.ToBoolean makes any nonzero
                        // value true, so a stored 2 would also read as true.
                        radka["kraceni_s"] = Convert.ToBoolean(GetNullOrData.GetInt32(dr, "kraceni_s", 0));
                        radka["kraceni_o"] = Convert.ToBoolean(GetNullOrData.GetInt32(dr, "kraceni_o", 0));
                        radka["kraceni_v"] = Convert.ToBoolean(GetNullOrData.GetInt32(dr, "kraceni_v", 0));
                        // kraceni is read as stored and is not recomputed from the three flags
                        // here. It agrees with them only if every writer kept them in step.
                        radka["kraceni"] = GetNullOrData.GetDbInt32(dr, "kraceni");
                        radka["strav_po_krac"] = GetNullOrData.GetDbDecimal(dr, "strav_po_krac");
                        radka["strav_zvys"] = GetNullOrData.GetDbDecimal(dr, "strav_zvys");
                        radka["kapesne"] = GetNullOrData.GetDbDecimal(dr, "kapesne");
                        radka["kapes_zvys"] = GetNullOrData.GetDbDecimal(dr, "kapes_zvys");
                        radka["pozn"] = GetNullOrData.GetDbString(dr, "pozn", true);
                        tabulka.Rows.Add(radka);
                    }
                    // The reader is closed explicitly before the using block disposes it.
                    dr.Close();
                }
            }
            return tabulka;
        }

        /// <summary>
		/// Insert statement for SlcStravne table.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(Nullable<int> ev_cislo, Nullable<DateTime> datum, Nullable<decimal> hodin, string zeme, string mena,
                                  Nullable<decimal> strav_pred_krac, bool kraceni_s, bool kraceni_o, bool kraceni_v, Nullable<decimal> strav_po_krac, Nullable<decimal> strav_zvys, 
                                  Nullable<decimal> kapesne, Nullable<decimal> kapes_zvys, string pozn)
        {
            // kraceni is not a parameter of this method. It is derived below from the three flags,
            // so callers cannot set it inconsistently.
            string command = "INSERT INTO slc_stravne(ev_cislo, datum, hodin, zeme, mena, strav_pred_krac, kraceni, kraceni_s, kraceni_o, kraceni_v, strav_po_krac, strav_zvys, kapesne, kapes_zvys, pozn)" 
                             +"VALUES(@ev_cislo, @datum, @hodin, @zeme, @mena, @strav_pred_krac, @kraceni, @kraceni_s, @kraceni_o, @kraceni_v, @strav_po_krac, @strav_zvys, @kapesne, @kapes_zvys, @pozn)";
            ParametryPrikazu prikazy = new ParametryPrikazu();
            prikazy.Add(new VelmeZo("ev_cislo", DbType.Int32, ev_cislo));
            prikazy.Add(new VelmeZo("datum", DbType.DateTime, datum));
            prikazy.Add(new VelmeZo("hodin", DbType.Decimal, hodin));
            prikazy.Add(new VelmeZo("zeme", System.Data.DbType.String, zeme));
            prikazy.Add(new VelmeZo("mena", System.Data.DbType.String, mena));
            prikazy.Add(new VelmeZo("strav_pred_krac", DbType.Decimal, strav_pred_krac));
            // Each true flag adds 1, so the value ranges from 0 to 3. For example, s true, o false
            // and v true gives 1 + 0 + 1 = 2.
            int kraceni = Convert.ToInt32(kraceni_s) + Convert.ToInt32(kraceni_o) + Convert.ToInt32(kraceni_v);
            prikazy.Add(new VelmeZo("kraceni_s", DbType.Int32, Convert.ToInt32(kraceni_s)));
            prikazy.Add(new VelmeZo("kraceni_o", DbType.Int32, Convert.ToInt32(kraceni_o)));
            prikazy.Add(new VelmeZo("kraceni_v", DbType.Int32, Convert.ToInt32(kraceni_v)));
            prikazy.Add(new VelmeZo("kraceni", DbType.Int32, kraceni));
            prikazy.Add(new VelmeZo("strav_po_krac", DbType.Decimal, strav_po_krac));
            prikazy.Add(new VelmeZo("kapesne", DbType.Decimal, kapesne));
            prikazy.Add(new VelmeZo("strav_zvys", DbType.Decimal, strav_zvys));
            prikazy.Add(new VelmeZo("kapes_zvys", DbType.Decimal, kapes_zvys));
            prikazy.Add(new VelmeZo("pozn", DbType.String, pozn));
            SqlPrikaz.ExecuteNonQuery(command, ref prikazy, true);
        }

        /// <summary>
		/// Update Statement for SlcStravne table.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateAll(Nullable<int> original_ev_cislo, Nullable<System.DateTime> original_datum,
                                    Nullable<System.DateTime> datum, Nullable<decimal> hodin, string original_zeme, 
                                    string zeme, string mena, Nullable<decimal> strav_pred_krac, 
                                    Nullable<bool> kraceni_s, Nullable<bool> kraceni_o, Nullable<bool> kraceni_v, Nullable<decimal> strav_po_krac, Nullable<decimal> strav_zvys, 
                                    Nullable<decimal> kapesne, Nullable<decimal> kapes_zvys, string pozn)
        {
            // The row is located by the original ev_cislo, datum and zeme, so datum and zeme may
            // be changed to new values but ev_cislo cannot. The zeme condition is plain equality,
            // without the NULL or empty handling that UpdateKraceni and Delete build.
            string command = "UPDATE slc_stravne SET datum = @datum , hodin = @hodin , zeme = @zeme , mena = @mena , strav_pred_krac = @strav_pred_krac , "
                             +" kraceni_s = @kraceni_s , kraceni_o = @kraceni_o , kraceni_v = @kraceni_v, kraceni = @kraceni , strav_po_krac = @strav_po_krac , strav_zvys = @strav_zvys , kapesne = @kapesne, kapes_zvys = @kapes_zvys, pozn = @pozn " 
                             +" WHERE ev_cislo = @original_ev_cislo " 
                             +" AND datum = @original_datum " 
                             +" AND zeme = @original_zeme";
            ParametryPrikazu prikazy = new ParametryPrikazu();
            prikazy.Add(new VelmeZo("original_ev_cislo", DbType.Int32, original_ev_cislo));
            prikazy.Add(new VelmeZo("original_datum", DbType.DateTime, original_datum));
            prikazy.Add(new VelmeZo("datum", DbType.DateTime, datum));
            prikazy.Add(new VelmeZo("hodin", DbType.Decimal, hodin));
            prikazy.Add(new VelmeZo("original_zeme", System.Data.DbType.String, original_zeme));
            prikazy.Add(new VelmeZo("zeme", System.Data.DbType.String, zeme));
            prikazy.Add(new VelmeZo("mena", System.Data.DbType.String, mena));
            prikazy.Add(new VelmeZo("strav_pred_krac", DbType.Decimal, strav_pred_krac));
            // Unlike Insert, the flags here are nullable, and a null counts the same as false. For
            // example, s null, o true and v true gives k1 = 0, k2 = 1, k3 = 1 and kraceni = 2.
            int kraceni = 0;
            int k1, k2, k3;
            if (kraceni_s == null || kraceni_s == false) { k1 = 0; } else { k1 = 1; kraceni++; }
            if (kraceni_o == null || kraceni_o == false) { k2 = 0; } else { k2 = 1; kraceni++; }
            if (kraceni_v == null || kraceni_v == false) { k3 = 0; } else { k3 = 1; kraceni++; }
            prikazy.Add(new VelmeZo("kraceni_s", DbType.Int32, k1));
            prikazy.Add(new VelmeZo("kraceni_o", DbType.Int32, k2));
            prikazy.Add(new VelmeZo("kraceni_v", DbType.Int32, k3));
            prikazy.Add(new VelmeZo("kraceni", DbType.Int32, kraceni));
            prikazy.Add(new VelmeZo("strav_po_krac", DbType.Decimal, strav_po_krac));
            prikazy.Add(new VelmeZo("kapesne", DbType.Decimal, kapesne));
            prikazy.Add(new VelmeZo("strav_zvys", DbType.Decimal, strav_zvys));
            prikazy.Add(new VelmeZo("kapes_zvys", DbType.Decimal, kapes_zvys));
            prikazy.Add(new VelmeZo("pozn", DbType.String, pozn));
            SqlPrikaz.ExecuteNonQuery(command, ref prikazy, true);
        }

        /// <summary>
		/// Update Statement for SlcStravne table.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateKraceni(Nullable<int> original_ev_cislo, Nullable<System.DateTime> original_datum, 
                                        Nullable<System.DateTime> datum, string original_zeme, string zeme, 
                                        Nullable<bool> kraceni_s, Nullable<bool> kraceni_o, Nullable<bool> kraceni_v)
        {
            // Only the four reduction columns change. The datum and zeme parameters are never
            // bound, and the row is found through the original values alone.
            int k1, k2, k3, kraceni;
            string command = "UPDATE slc_stravne SET kraceni_s = @kraceni_s , kraceni_o = @kraceni_o , kraceni_v = @kraceni_v, kraceni = @kraceni "
                             + "WHERE ev_cislo = @ev_cislo AND datum = @datum AND ";
            // The null test comes first, so TrimEnd is never called on null. A value of only
            // whitespace trims to empty and takes the blank branch.
            if (original_zeme == null || String.Empty.Equals(original_zeme) || String.Empty.Equals(original_zeme.TrimEnd()))
            {
                // A blank original country matches rows whose zeme is NULL or empty. The OR with
                // @zeme also matches a row stored with exactly the same whitespace string.
                command += "(zeme IS NULL OR zeme='' OR zeme = @zeme)";
            }
            else
            {
                command += "zeme = @zeme";
            }

            ParametryPrikazu prikazy = new ParametryPrikazu();
            prikazy.Add(new VelmeZo("ev_cislo", DbType.Int32, original_ev_cislo));
            prikazy.Add(new VelmeZo("datum", DbType.DateTime, original_datum));
            // @zeme is bound to the original value in both branches, not to the new zeme argument.
            prikazy.Add(new VelmeZo("zeme", DbType.String, original_zeme));

            kraceni = 0;
            if (kraceni_s == null || kraceni_s == false) { k1 = 0; } else { k1 = 1; kraceni++; }
            if (kraceni_o == null || kraceni_o == false) { k2 = 0; } else { k2 = 1; kraceni++; }
            if (kraceni_v == null || kraceni_v == false) { k3 = 0; } else { k3 = 1; kraceni++; }
            prikazy.Add(new VelmeZo("kraceni_s", DbType.Int32, k1));
            prikazy.Add(new VelmeZo("kraceni_o", DbType.Int32, k2));
            prikazy.Add(new VelmeZo("kraceni_v", DbType.Int32, k3));
            prikazy.Add(new VelmeZo("kraceni", DbType.Int32, kraceni));
            // ev_cislo, datum and zeme act only as a filter, so every matching row gets the same
            // flags. A row whose zeme is NULL and one whose zeme is empty on the same day would
            // both be updated.
            SqlPrikaz.ExecuteNonQuery(command, ref prikazy, true);
        }

        /// <summary>
		/// Delete Statement for SlcStravne table.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int original_ev_cislo, System.DateTime original_datum, string original_zeme)
        {
            // The key is built the same way as in UpdateKraceni. With a blank original zeme, the
            // statement can remove several rows of that day, for example one with NULL and one
            // with an empty zeme.
            string command = "DELETE FROM slc_stravne WHERE ev_cislo = @ev_cislo AND datum = @datum AND ";
            if (original_zeme == null || String.Empty.Equals(original_zeme) || String.Empty.Equals(original_zeme.TrimEnd()))
            {
                command += "(zeme IS NULL OR zeme='' OR zeme = @zeme)";
            }
            else
            {
                command += "zeme = @zeme";
            }

            ParametryPrikazu prikazy = new ParametryPrikazu();
            prikazy.Add(new VelmeZo("ev_cislo", DbType.Int32, original_ev_cislo));
            prikazy.Add(new VelmeZo("datum", DbType.DateTime, original_datum));
            // The parameter is added even when the condition only needs it for the OR branch. A
            // null original_zeme is passed as given.
            prikazy.Add(new VelmeZo("zeme", DbType.String, original_zeme));
            SqlPrikaz.ExecuteNonQuery(command, ref prikazy, true);
        }

        /// <summary>
		/// Delete Statement for SlcStravne table. Smazani vsech radku s ev_cislo
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void DeleteAll(int original_ev_cislo)
        {
            // Every row of the ev_cislo is removed. Unlike Select, there is no ev_cislo > 0 check
            // here, only the module check.
            if (Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                string command = "DELETE FROM slc_stravne WHERE ev_cislo = @ev_cislo";
                ParametryPrikazu prikazy = new ParametryPrikazu();
                prikazy.Add(new VelmeZo("ev_cislo", DbType.Int32, original_ev_cislo));
                SqlPrikaz.ExecuteNonQuery(command, ref prikazy, true);
            }
        }



        #endregion

        #region Doplnuje metody
        /// <summary>
        /// Select ze stravneho vrati List dat, ktere jsou potrebne pro vypocet naroku na naplatu strav
        /// </summary>
        public static List<DateTime> DnyNarokuNaStravnym(int ev_cislo)
        {
            // Without the module, or with ev_cislo not above zero, the empty list created here is
            // returned.
            List<DateTime> result = new List<DateTime>();
            if (ev_cislo > 0 && Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                // DISTINCT collapses several rows of one day, such as two countries on the same
                // date, into one entry. Rows with a NULL or zero strav_pred_krac are left out,
                // because the comparison is not true for them.
                string command = "SELECT distinct datum FROM slc_stravne WHERE ev_cislo = @ev_cislo and strav_pred_krac > 0 ORDER BY datum";
                ParametryPrikazu prikazy = new ParametryPrikazu();
                prikazy.Add(new VelmeZo("ev_cislo", ev_cislo));

                // The list built by ExecuteScalarList replaces the empty one, in ascending date
                // order as the SQL sorts it.
                result = SqlPrikaz.ExecuteScalarList<DateTime>(command,DateTime.MinValue,ref prikazy, true);
            }
            return result;
        }

        #endregion

    }

    #region DataTable
    /// <summary>
    /// Trida definujici strukturu tabulky SlcStravne
    /// </summary>
    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("Code")]
    public class DataTableSlcStravne : DataTable
    {
        /// <summary>
        /// Definice struktury tabulky
        /// </summary>
        public DataTableSlcStravne()
        {
            // Select writes these columns by name, so a rename here must be matched there. The
            // three flags are Boolean here but integers in the database, and Select, Insert and
            // both updates convert between the two.
            Columns.Add("ev_cislo", typeof(System.Int32)).Caption = "ev_cislo";
            Columns.Add("datum", typeof(System.DateTime)).Caption = "Datum";
            Columns.Add("hodin", typeof(decimal)).Caption = "Počet hodin";
            Columns.Add("zeme", typeof(System.String)).Caption = "Země";
            // This display column has no caption and is filled by Select from zeme, or from the
            // TUZEMSKO text when zeme is empty.
            Columns.Add("zeme_display", typeof(string)); 
            Columns.Add("mena", typeof(System.String)).Caption = "Měna";
            // This display column is filled by Select from mena, or from the ZjistiParMzdy value
            // when mena is empty.
            Columns.Add("mena_display", typeof(string));
            Columns.Add("strav_pred_krac", typeof(decimal)).Caption = "Stravné";
            Columns.Add("kraceni_s", typeof(System.Boolean)).Caption = "kraceni_s";
            Columns.Add("kraceni_o", typeof(System.Boolean)).Caption = "kraceni_o";
            Columns.Add("kraceni_v", typeof(System.Boolean)).Caption = "kraceni_v";
            Columns.Add("kraceni", typeof(System.Int32)).Caption = "Krácení";
            Columns.Add("strav_po_krac", typeof(decimal)).Caption = "Stravné po krácení";
            Columns.Add("strav_zvys", typeof(decimal)).Caption = "Stravné nadlimit";
            Columns.Add("kapesne", typeof(decimal)).Caption = "Kapesné";
            Columns.Add("kapes_zvys", typeof(decimal)).Caption = "Kapesné nadlimit";
            // No method of SlcStravne reads or writes this column, so rows from Select leave it
            // DBNull.
            Columns.Add("zap_do_cp", typeof(decimal));
            Columns.Add("pozn", typeof(System.String)).Caption = "Poznámka";
        }

        /// <summary>
        /// Konstruktor, ktery vyuzivame pri serializaci
        /// </summary>
        protected DataTableSlcStravne(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

    }

    #endregion
}
