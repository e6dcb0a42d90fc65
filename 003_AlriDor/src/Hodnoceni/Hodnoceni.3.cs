/*
 * Builds in-memory tables of an employee evaluation's goals and of the grade list for a goal type,
 * each read from SQL and kept as the last result for reuse. Cile runs the bonus computation for
 * the record first and then reads the goal rows. For each row it derives a fulfilment value,
 * optionally reshapes it through a payout curve, and adds the weight, the bonus amounts and the
 * weighted averages to a single DataTable. Cisel_Cile reads the grade rows for one goal type and
 * version and orders them. Each method compares its cached table's TableName with a key built from
 * its arguments and the current user's number, and returns the cached table when they match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;

using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Mathematics;
using AlriDor.Security;
using AlriDor.Hodnoceni;

namespace AlriDor.Hodnoceni
{
    public partial class Hodnoceni
    {
        /// <summary>
        /// Returns one row per goal of evaluation Id with stored sta_edt 2, joined to the sta_edt 1
        /// copy of the same goal. Per-row values are computed inside the reader loop, and
        /// table-wide totals are written into every row afterwards. When no goal matches, a single
        /// placeholder row is returned. The result is stored in zalCile before it is returned.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static System.Data.DataTable Cile(int Id, int? Druh, short sta_edt, short? typ_cile)
        {

            // Scales a ratio of rating to target value into percent, so rating 80 against value
            // 100 gives 0.8 * 100 = 80.
            int NasobicVelkyFloat = 100;
            int NasobicVelkyFloatDefault = 1;
            // Cache key such as "hz_hod_cil_5_null_2_<user>" for Id 5, no Druh and goal type 2.
            // sta_edt is not part of the key.
            string sZalCile = "hz_hod_cil_" + Id.ToString() + "_" + ((Druh != null) ? Druh.ToString() : "null") + "_" + ((typ_cile != null) ? typ_cile.ToString() : "null") + "_" + Globals.OsCisloAktUser.ToString();
            // A cached table is reused only when every part of the key matches, including the
            // current user's number.
            if (zalCile != null && zalCile.TableName == sZalCile)
                return zalCile;

            // The bonus computation must run before the reader loop, because the H2M amounts are
            // looked up in Vypocty.TabulkaCilu. It uses the customer group when one is set and the
            // customer code otherwise.
            PrenosMzdy Vypocty = new PrenosMzdy();
            Vypocty.InitBuffers(0, Id, Globals.AktObdobi);
            Vypocty.VypocetAll("cile", string.IsNullOrEmpty(Zakaznik.GetGroup()) ? Zakaznik.GetCustomer() : Zakaznik.GetGroup(), KSLogPro.SeznamLogProcesu.NoLog);
            ParamsH par_hod = new ParamsH();

            VazenyPrumer Vprumer = new VazenyPrumer();
            VazenyPrumer Vprumer_join = new VazenyPrumer();
            Prumer Prumer = new Prumer();
            Prumer Prumer_join = new Prumer();

            List<DataRow> odmeny = new List<DataRow>();

            int iSoucetVah = 0;
            // Later code reads several columns by ordinal: 10 is termin, 11 hodnota, 12 k.popis,
            // 13 b_popis, 14 poznamka, 15 b_poznamka and 16 ocek_vystup. Any change to the column
            // order here must keep those positions. The join alias cj is the sta_edt 1 copy of the
            // same goal, matched on druh, idp, cil and text.
            string vypr = @"SELECT c.id, c.idp, c.druh, c.pc, c.cil, c.text, k.nazev, c.vaha, c.hodnoceni, c.zdroj, c.termin, c.hodnota, k.popis, b.informace AS b_popis, c.poznamka, bb.informace AS b_poznamka, c.ocek_vystup, cj.hodnoceni AS hodnoceni_join, cj.poznamka AS poznamka_join, 
                      bbj.informace AS b_poznamka_join, cj.pc AS pc_join, bkr.informace AS b_kroky, k.typ_cilu, typy.nazev_typu, typy.skupina AS skupina_typu, typy.vaha AS vaha_typu, k.id_krivky, krv.cislo AS cislo_krivky, krv.nazev AS nazev_krivky, 
                      krv.popis AS popis_krivky
FROM         hz_hod_cil c LEFT OUTER JOIN
             hz_hod_cil cj ON cj.sta_edt = 1 AND cj.druh = c.druh AND cj.idp = c.idp AND cj.cil = c.cil AND cj.text = c.text LEFT OUTER JOIN
             info_blob bb ON c.id_poznamky = bb.id AND (bb.pouziti = 7) LEFT OUTER JOIN
             info_blob bbj ON cj.id_poznamky = bbj.id AND (bbj.pouziti = 7) LEFT OUTER JOIN
             info_blob bkr ON c.id_kroky = bkr.id AND (bkr.pouziti = 60) LEFT OUTER JOIN
             hod_krit k ON c.cil = k.cislo LEFT OUTER JOIN
             info_blob b ON k.id_blobu = b.id AND (b.pouziti = 8) LEFT OUTER JOIN
             cile_typy typy ON typy.typ_cilu = k.typ_cilu LEFT OUTER JOIN 
             hz_cis_krivek krv ON krv.id = k.id_krivky
WHERE     (c.idp = " + Id.ToString() + ") AND (c.sta_edt = 2)";
            // Filters are appended to the text, and Id, Druh and typ_cile are formatted straight
            // into the SQL. This is possible because they are numeric.
            if (Druh != null)
                vypr += " AND (c.druh = " + Druh.ToString() + ")";
            // A parameter value of "0" keeps only goals with a catalogue number in cil. Any other
            // value keeps only goals with free text.
            if (par_hod["cile_cil_dddw", GetIdHa(Id)] == "0")
                vypr += " AND (c.cil IS NOT NULL)";
            else
                vypr += " AND (c.text IS NOT NULL)";
            // Matches on the criterion's type. The LEFT JOIN to hod_krit therefore effectively
            // becomes required whenever this filter is given.
            if (typ_cile != null)
                vypr += " AND (k.typ_cilu = " + typ_cile.ToString() + ")";

            vypr += " ORDER BY c.pc";

            // The table is named with the cache key, which is the value the check at the top
            // compares against.
            DataTable dtCile = new DataTable(sZalCile);
            // Loads the payout curves once per call, so that PrepocetKrivkou can be applied to
            // every row.
            VyplatniKrivky vyplatniKrivky= new VyplatniKrivky();
            vyplatniKrivky.naplnVyplatniKrivky();

            dtCile.Columns.Add("idp", typeof(int));
            dtCile.Columns.Add("druh", typeof(int));
            dtCile.Columns.Add("pc", typeof(int));
            dtCile.Columns.Add("pc_join", typeof(int));
            dtCile.Columns.Add("cil", typeof(int));
            dtCile.Columns.Add("cil_nazev", typeof(string));
            dtCile.Columns.Add("text", typeof(string));
            dtCile.Columns.Add("popis", typeof(string));
            dtCile.Columns.Add("vaha", typeof(int));
            dtCile.Columns.Add("vaha_proc", typeof(decimal));
            dtCile.Columns.Add("hodnoceni", typeof(int));
            dtCile.Columns.Add("hodnoceni_join", typeof(int));
            dtCile.Columns.Add("termin", typeof(DateTime));
            dtCile.Columns.Add("hodnota", typeof(decimal));
            dtCile.Columns.Add("poznamka", typeof(string));
            dtCile.Columns.Add("poznamka_join", typeof(string));
            dtCile.Columns.Add("ocek_vystup", typeof(string));
            dtCile.Columns.Add("kroky", typeof(string));
            dtCile.Columns.Add("zdroj", typeof(string));
            dtCile.Columns.Add("prumer", typeof(decimal));
            dtCile.Columns.Add("prumer_join", typeof(decimal));
            dtCile.Columns.Add("soucet_vah", typeof(Int64));
            dtCile.Columns.Add("soucet_vah_obd", typeof(Int64));
            dtCile.Columns.Add("soucet_vah_join", typeof(Int64));
            dtCile.Columns.Add("empty", typeof(bool));
            dtCile.Columns.Add("typ_cilu", typeof(short));
            dtCile.Columns.Add("nazev_typu", typeof(string));
            dtCile.Columns.Add("skupina_typu", typeof(short));
            dtCile.Columns.Add("vaha_typu", typeof(short));
            dtCile.Columns.Add("id_krivky", typeof(int));
            dtCile.Columns.Add("cislo_krivky", typeof(int));
            dtCile.Columns.Add("nazev_krivky", typeof(string));
            dtCile.Columns.Add("popis_krivky", typeof(string));
            dtCile.Columns.Add("plneni", typeof(decimal));
            dtCile.Columns.Add("vysledne_hodnoceni", typeof(decimal));
            dtCile.Columns.Add("plneni_join", typeof(decimal));
            dtCile.Columns.Add("vysledne_hodnoceni_join", typeof(decimal));
            dtCile.Columns.Add("h2m_max_castka", typeof(decimal));
            dtCile.Columns.Add("h2m_castka", typeof(decimal));
            dtCile.Columns.Add("h2m_max_castka_sum", typeof(decimal));
            dtCile.Columns.Add("h2m_castka_sum", typeof(decimal));

            #region signal
            // Extra columns that this method adds but never fills. They stay DBNull in every row.
            dtCile.Columns.Add("s_id", typeof(int));
            dtCile.Columns.Add("s_id_ha", typeof(int));
            dtCile.Columns.Add("s_typ", typeof(short));
            dtCile.Columns.Add("s_poradi", typeof(short));
            dtCile.Columns.Add("s_nazev", typeof(string));
            dtCile.Columns.Add("s_vaha", typeof(short));
            dtCile.Columns.Add("s_d_limit", typeof(short));
            dtCile.Columns.Add("s_a_limit", typeof(short));
            dtCile.Columns.Add("s_h_limit", typeof(short));
            dtCile.Columns.Add("s_zadrzne", typeof(short));
            dtCile.Columns.Add("s_id_adresati", typeof(int));
            dtCile.Columns.Add("s_adresati", typeof(int));
            dtCile.Columns.Add("s_datum", typeof(DateTime));


            #endregion
            // The reader is closed and disposed in finally, even if building a row throws.
            IDataReader dr = null;
            try
            {

                dr = SqlPrikaz.ExecuteReader(vypr, (ParametryPrikazu)null);
                while (dr.Read())
                {
                    DataRow drDTrec = dtCile.NewRow();

                    // The goal's own id is kept only for the H2M lookup in the bonus table. It is
                    // not stored in the row.
                    int? id_cile = GetNullOrData.GetInt32(dr, "id");
                    drDTrec["idp"] = GetNullOrData.GetDbInt32(dr, "idp");
                    drDTrec["druh"] = GetNullOrData.GetDbInt16(dr, "druh");
                    // A missing order number becomes -1 rather than DBNull. pc and pc_join
                    // therefore always hold an int.
                    drDTrec["pc"] = GetNullOrData.GetInt32(dr, "pc", -1);
                    drDTrec["pc_join"] = GetNullOrData.GetInt32(dr, "pc_join", -1);
                    drDTrec["cil"] = GetNullOrData.GetDbInt32(dr, "cil");
                    drDTrec["cil_nazev"] = GetNullOrData.GetString(dr, "nazev", string.Empty, true);
                    drDTrec["text"] = GetNullOrData.GetDbString(dr, "text", true);

                    // Criterion description at ordinal 12, and blob description at ordinal 13.
                    string sPopis = GetNullOrData.GetString(dr, 12, true);
                    string sBlobPopis = GetNullOrData.GetBlobString(dr, 13, true);
                    // With "1" or "2" one source is used. With "0" the blob text overrides the
                    // plain text whenever both are present. Any other value leaves popis DBNull.
                    switch (par_hod["cile_popis_v"])
                    {
                        case "1":
                            drDTrec["popis"] = sPopis;
                            break;
                        case "2":
                            drDTrec["popis"] = sBlobPopis;
                            break;
                        case "0":
                            if (sPopis != null)
                                drDTrec["popis"] = sPopis;
                            if (sBlobPopis != null)
                                drDTrec["popis"] = sBlobPopis;
                            break;
                    }

                    // Goal type defaults to 0 when the criterion is missing.
                    drDTrec["typ_cilu"] = GetNullOrData.GetInt16(dr, "typ_cilu", 0);
                    drDTrec["nazev_typu"] = GetNullOrData.GetDbString(dr, "nazev_typu", true);
                    drDTrec["skupina_typu"] = GetNullOrData.GetDbInt16(dr, "skupina_typu");
                    drDTrec["vaha_typu"] = GetNullOrData.GetDbInt16(dr, "vaha_typu");
                    int? id_krivky = GetNullOrData.GetInt32(dr, "id_krivky");
                    if (id_krivky != null)
                    {
                        drDTrec["id_krivky"] = id_krivky;
                    }
                    drDTrec["cislo_krivky"] = GetNullOrData.GetDbInt32(dr, "cislo_krivky");
                    drDTrec["nazev_krivky"] = GetNullOrData.GetDbString(dr, "nazev_krivky", true);
                    drDTrec["popis_krivky"] = GetNullOrData.GetDbString(dr, "popis_krivky", true);

                    // hodnota is the goal's target value. It is also used below as the divisor for
                    // the fulfilment ratio.
                    decimal? hodnota = GetNullOrData.GetDecimal(dr, 11);
                    if (hodnota != null)
                        drDTrec["hodnota"] = hodnota;

                    int? dHodnoceni = GetNullOrData.GetInt32(dr, dr.GetOrdinal("hodnoceni"));
                    if (dHodnoceni != null)
                        drDTrec["hodnoceni"] = dHodnoceni;
                    int? dHodnoceniJoin = GetNullOrData.GetInt32(dr, dr.GetOrdinal("hodnoceni_join"));
                    if (dHodnoceniJoin != null)
                        drDTrec["hodnoceni_join"] = dHodnoceniJoin;

                    // The weight is read as Int16 and widened into a nullable int.
                    int? vaha = GetNullOrData.GetInt16(dr, dr.GetOrdinal("vaha"));
                    if (vaha != null)
                        drDTrec["vaha"] = vaha;

                    // Running weight total for the whole table, with a missing weight counted as
                    // 0.
                    iSoucetVah += vaha != null ? vaha.Value : 0;
                    decimal? dec_hodnoceni;
                    // A null Druh also takes this branch, because null != 2 is true. For Druh 2
                    // the fulfilment is fixed at 1. Otherwise it is the rating over the target
                    // value times 100, or the raw rating when there is no target or it is 0, or
                    // the value of the rating grade when cile_hod_dddw is "1". A null rating gives
                    // a null result.
                    if (Druh != 2)
                    {
                        if (!(par_hod["cile_hod_dddw", GetIdHa(Id)] == "1"))
                        {

                            if (hodnota != null && hodnota != 0)
                                dec_hodnoceni = ((dHodnoceni / hodnota) * NasobicVelkyFloat);
                            else
                                dec_hodnoceni = dHodnoceni;
                        }
                        else
                            dec_hodnoceni = GetHodnotaCileStupne(dHodnoceni);
                    }
                    else
                        dec_hodnoceni = NasobicVelkyFloatDefault;
                    decimal? dec_hodnoceni_join;
                    if (Druh != 2)
                    {
                        if (!(par_hod["cile_hod_dddw", GetIdHa(Id)] == "1"))
                        {

                            if (hodnota != null && hodnota != 0)
                                dec_hodnoceni_join = ((dHodnoceniJoin / hodnota) * NasobicVelkyFloat);
                            else
                                dec_hodnoceni_join = dHodnoceniJoin;
                        }
                        else
                            dec_hodnoceni_join = GetHodnotaCileStupne(dHodnoceniJoin);
                    }
                    else
                        dec_hodnoceni_join = NasobicVelkyFloatDefault;
                    // plneni is the raw fulfilment. vysledne_hodnoceni receives the curve value
                    // when the curve parameter is "1" and a curve id is set. In every other case
                    // it receives the raw value.
                    decimal? plneni = dec_hodnoceni;
                    decimal? plneni_join = dec_hodnoceni_join;

                    decimal? plneni_krivka = plneni;
                    decimal? plneni_join_krivka = plneni_join;

                    // The curve is applied separately to the sta_edt 2 value and to the joined
                    // sta_edt 1 value, using the same curve id.
                    if (id_krivky != null && plneni != null)
                    {
                        if (par_hod["cile_krivky_v"] == "1")
                        {
                            plneni_krivka = vyplatniKrivky.PrepocetKrivkou(id_krivky.Value, Convert.ToDouble(plneni.Value));
                        }
                    }

                    if (id_krivky != null && plneni_join != null)
                    {
                        if (par_hod["cile_krivky_v"] == "1")
                        {
                            plneni_join_krivka = vyplatniKrivky.PrepocetKrivkou(id_krivky.Value, Convert.ToDouble(plneni_join.Value));
                        }
                    }

                    if (plneni != null)
                        drDTrec["plneni"] = plneni;
                    if (plneni_join != null)
                        drDTrec["plneni_join"] = plneni_join;
                    if (plneni_krivka != null)
                        drDTrec["vysledne_hodnoceni"] = plneni_krivka;
                    if (plneni_join_krivka != null)
                        drDTrec["vysledne_hodnoceni_join"] = plneni_join_krivka;

                    // For H2M, the maximum bonus amounts are summed through Prumer_join and the
                    // resulting amounts through Prumer. These sums become the _sum columns after
                    // the loop.
                    if (ZobrazujeSeH2M)
                    {
                        // Finds the computed bonus row whose id_hla is this evaluation and whose
                        // id is this goal. When no row matches, the amounts stay DBNull.
                        DataRow drCil = Vypocty.TabulkaCilu.AsEnumerable().FirstOrDefault(c => GetNullOrData.GetInt32(c["id_hla"]) == Id && GetNullOrData.GetInt32(c["id"]) == id_cile);
                        if (drCil != null)
                        {
                            drDTrec["h2m_max_castka"] = drCil["max_premie_kc"];
                            Prumer_join.Add(GetNullOrData.GetDecimal(drCil["max_premie_kc"]));
                            drDTrec["h2m_castka"] = drCil["vysl_premie_kc"];
                            Prumer.Add(GetNullOrData.GetDecimal(drCil["vysl_premie_kc"]));
                            // For one specific customer code the matched bonus rows are collected,
                            // and the total is then recomputed from them after the loop.
                            if (Zakaznik.IsCurrent("QUAVEZA"))
                            {
                                odmeny.Add(drCil);
                            }
                        }
                    }

                    Vprumer.Add(vaha, Convert.ToDouble(plneni_krivka));
                    Vprumer_join.Add(vaha, Convert.ToDouble(plneni_join_krivka));

                    // Deadline at ordinal 10.
                    drDTrec["termin"] = GetNullOrData.GetDbTDate(dr, 10);
                    int zdroj = (int)GetNullOrData.GetDbInt32(dr, "zdroj");
                    // Source codes 1 to 6 map to short labels. Any other code leaves zdroj DBNull.
                    switch (zdroj)
                    {
                        case 1:
                            drDTrec["zdroj"] = "PPM."; break;
                        case 2:
                            drDTrec["zdroj"] = "Šab."; break;
                        case 3:
                            drDTrec["zdroj"] = "Ind."; break;
                        case 4:
                            drDTrec["zdroj"] = "Nás."; break;
                        case 5:
                            drDTrec["zdroj"] = "AP."; break;
                        case 6:
                            drDTrec["zdroj"] = "Imp."; break;
                    }
                    // "1" takes plain note text and "2" takes blob note text, for both versions.
                    // Any other value leaves both notes DBNull.
                    switch (par_hod["cile_poznamka_v"])
                    {
                        case "1":
                            drDTrec["poznamka"] = GetNullOrData.GetDbString(dr, 14, true);
                            drDTrec["poznamka_join"] = GetNullOrData.GetDbString(dr, "poznamka_join", true);
                            break;
                        case "2":
                            drDTrec["poznamka"] = GetNullOrData.GetDbBlobString(dr, 15, true);
                            drDTrec["poznamka_join"] = GetNullOrData.GetDbBlobString(dr, dr.GetOrdinal("b_poznamka_join"), true);
                            break;
                    }


                    drDTrec["ocek_vystup"] = GetNullOrData.GetDbString(dr, 16, true);
                    drDTrec["kroky"] = GetNullOrData.GetDbBlobString(dr, dr.GetOrdinal("b_kroky"), true);
                    drDTrec["empty"] = false;
                    // For this combination the row swaps its own and joined notes, ratings,
                    // fulfilment values and order numbers. The sta_edt 1 values then appear in the
                    // main columns.
                    if (sta_edt == 1 && Druh == 1)
                    {
                        object dec_ocek_vystup = drDTrec["poznamka"];
                        drDTrec["poznamka"] = drDTrec["poznamka_join"];
                        drDTrec["poznamka_join"] = dec_ocek_vystup;

                        object dec_Join = drDTrec["hodnoceni"];
                        drDTrec["hodnoceni"] = drDTrec["hodnoceni_join"];
                        drDTrec["hodnoceni_join"] = dec_Join;

                        object dec_plneni_Join = drDTrec["plneni"];
                        drDTrec["plneni"] = drDTrec["plneni_join"];
                        drDTrec["plneni_join"] = dec_plneni_Join;

                        object dec_vysledne_hodnoceni_Join = drDTrec["vysledne_hodnoceni"];

                        drDTrec["vysledne_hodnoceni"] = drDTrec["vysledne_hodnoceni_join"];
                        drDTrec["vysledne_hodnoceni_join"] = dec_vysledne_hodnoceni_Join;

                        object dec_pc = drDTrec["pc"];
                        drDTrec["pc"] = drDTrec["pc_join"];
                        drDTrec["pc_join"] = dec_pc;
                    }
                    dtCile.Rows.Add(drDTrec);
                }
            }
            finally
            {
                // The reader is closed only if it is still open, and is then always disposed.
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }

            // The default total is the sum of the resulting amounts. For the specific customer
            // code, a customer-specific sum over the collected bonus rows replaces it, provided at
            // least one amount was summed.
            decimal? celkem_odmen = Prumer.Suma;
            if (celkem_odmen != null && Zakaznik.IsCurrent("QUAVEZA"))
                celkem_odmen = Vypocty.SoucetOdmenQuaveza(Id, odmeny);

            // The totals are the same for every row, so each row carries the table-wide averages
            // and weight sums.
            foreach (DataRow drow in dtCile.Rows)
            {
                // When sta_edt is 1, the joined average becomes prumer and the own average becomes
                // prumer_join. This mirrors the per-row swap, but here Druh is not considered. A
                // null average is stored as 0.
                if (sta_edt == 1)
                {
                    drow["prumer"] = (Vprumer_join.Value == null ? 0 : Vprumer_join.Value);
                    drow["prumer_join"] = (Vprumer.Value == null ? 0 : Vprumer.Value);
                    drow["soucet_vah_obd"] = Vprumer_join.SumaVah;
                    drow["soucet_vah_join"] = Vprumer.SumaVah;
                }
                else
                {
                    drow["prumer"] = (Vprumer.Value == null ? 0 : Vprumer.Value);
                    drow["prumer_join"] = (Vprumer_join.Value == null ? 0 : Vprumer_join.Value);
                    drow["soucet_vah_obd"] = Vprumer.SumaVah;
                    drow["soucet_vah_join"] = Vprumer_join.SumaVah;
                }
                // A null sum is stored as DBNull rather than as 0.
                drow["h2m_max_castka_sum"] = Prumer_join.Suma.HasValue ? Prumer_join.Suma.Value : (object)DBNull.Value;
                drow["h2m_castka_sum"] = celkem_odmen.HasValue ? celkem_odmen.Value : (object)DBNull.Value;
                drow["soucet_vah"] = iSoucetVah;
            }

            // Skipped when the weights add up to 0, which avoids a division by zero.
            if (iSoucetVah != 0)
            {
                foreach (DataRow drow in dtCile.Rows)
                {
                    decimal procento_cilu;
                    // The share of the weight is scaled to the configured total. Weights 30 and 70
                    // with a total of 100 give 30 / 100 * 100 = 30 and 70. If the parameter does
                    // not parse, vaha_proc stays DBNull.
                    if (decimal.TryParse(par_hod["cile_cil_suma_vah"], out procento_cilu))
                        drow["vaha_proc"] = ((decimal)GetNullOrData.GetInt32(drow["vaha"], 0) / iSoucetVah) * (procento_cilu);
                }
            }

            // Rows built from data have empty set to false, so this placeholder row, with every
            // other column DBNull, can be told apart.
            if (dtCile.Rows.Count == 0)
            {
                DataRow drTempS = dtCile.NewRow();
                drTempS["empty"] = true;
                dtCile.Rows.Add(drTempS);
            }
            // The placeholder table is cached too. The next identical call then returns it without
            // querying again.
            zalCile = dtCile;
            return dtCile;
        }

        /// <summary>
        /// Lists the rating grades of one goal type in one grade version. Each grade becomes a row
        /// with its id, its order and a display text, and the table is sorted by order and cached
        /// in zalCiselCile.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public System.Data.DataTable Cisel_Cile(int Id, short typ_cile, int verze_stupnu)
        {

            // The cache key includes the type, the version and the current user's number.
            string sZalCiselCile = "cisel_cile_" + Id.ToString() + "_" + typ_cile.ToString() + "_" + verze_stupnu.ToString() + "_" + Globals.OsCisloAktUser.ToString();
            if (zalCiselCile != null && zalCiselCile.TableName == sZalCiselCile)
                return zalCiselCile;

            // The numeric arguments are formatted straight into the SQL, and the rows arrive
            // already ordered by poradi_stupne.
            string vypr = @"SELECT id_stupne_cile, poradi_stupne, popis_stupne FROM cile_stupne WHERE typ_cilu = " + typ_cile.ToString() + " and verze_stupnu = " + verze_stupnu.ToString() + "  ORDER BY poradi_stupne";


            DataTable dtCiselCile = new DataTable(sZalCiselCile);
            dtCiselCile.Columns.Add("cislo", typeof(int));
            dtCiselCile.Columns.Add("poradi", typeof(short));
            dtCiselCile.Columns.Add("vyznam", typeof(string));
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(vypr, (ParametryPrikazu)null);
                while (dr.Read())
                {
                    DataRow drDTrec = dtCiselCile.NewRow();
                    drDTrec["cislo"] = GetNullOrData.GetDbInt32(dr, "id_stupne_cile");
                    // A missing order number becomes 0.
                    short smer_pc = GetNullOrData.GetInt16(dr, "poradi_stupne", 0);
                    drDTrec["poradi"] = smer_pc;
                    string popis_stupne = GetNullOrData.GetString(dr, "popis_stupne", string.Empty, true);
                    // A grade without a description shows its order number instead. For example,
                    // order 3 is displayed as "3".
                    if (popis_stupne == string.Empty)
                        drDTrec["vyznam"] = smer_pc.ToString();
                    else
                        drDTrec["vyznam"] = popis_stupne;

                    dtCiselCile.Rows.Add(drDTrec);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed)
                        dr.Close();
                    dr.Dispose();
                }
            }

            // Sorting through DefaultView and ToTable produces a new table, and that new table is
            // what gets cached and returned.
            dtCiselCile.DefaultView.Sort = "poradi asc";
            dtCiselCile = dtCiselCile.DefaultView.ToTable();
            zalCiselCile = dtCiselCile;
            return dtCiselCile;
        }

        /// <summary>
        /// Forwards to the three-argument overload with false for its last argument.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public System.Data.DataTable Cisel_Cile_Krit(int Id, int? Druh)
        {
            return this.Cisel_Cile_Krit(Id, Druh, false);
        }
    }
}
