/*
 * Reads, inserts, updates and deletes the expense rows of one business trip in the slc_nahrady
 * table, each row tied to the trip by ev_cislo. Reads fill a DataTableSlcNahrady, adding display
 * names looked up from the kind and payment codebooks, and can append blank rows for entry in a
 * grid. Update sends rows with id 0 to InsertEx, rows with id above zero and no date or kind to
 * Delete, and other rows to an SQL UPDATE. Insert derives the compensation, VAT and cost amounts
 * from the expense before calling InsertEx. For some customers, inserts and updates also write a
 * 100 percent cost-centre split through SlcNahradyRozp.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Data;
using AlriDor.Ciselniky;
using AlriDor.Data;

namespace AlriDor.Sluzebky
{
    #region SlcNahrady
    /// <summary>
    /// Static data-object class, so a data-bound control can call its Select, Insert, Update and
    /// Delete methods without an instance.
    /// </summary>
    [DataObject]
    public class SlcNahrady
    {
        /// <summary>
        /// Looks up the scanned-document references of the first row matching the trip, expense
        /// kind and currency. Returns true and fills the four out values from that row. Otherwise
        /// returns false with all four set to null, which also happens when ev_cislo is zero or
        /// negative or the business-trip module is not enabled.
        /// </summary>
        public static bool SelectDokladProDruh(int ev_cislo, string druh, string mena, out int? blobid1, out string blobid1n, out int? blobid2, out string blobid2n)
        {
            DataTableSlcNahrady dtSlcNahrady = new DataTableSlcNahrady();
            if (ev_cislo > 0 &&
                AlriDor.Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                // hledat podle čísla cesty, druhu a měny
                AlriDor.Data.ParametryPrikazu parametry = new AlriDor.Data.ParametryPrikazu() {
                    new AlriDor.Data.VelmeZo("ev_cislo", ev_cislo),
                    new AlriDor.Data.VelmeZo("druh", druh),
                    new AlriDor.Data.VelmeZo("mena", mena)
                    };

                // přidat data z DB
                string sql = "select blobid1,blobid2,blobid1n,blobid2n from slc_nahrady" +
                    " where ev_cislo=@ev_cislo" +
                    " and druh=@druh and vydaj_mena=@mena";

                // Only the first matching row is read; any further rows with the same trip, kind
                // and currency are ignored.
                using (System.Data.IDataReader reader =
                    AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref parametry))
                {
                    if (reader.Read())
                    {
                        // The blob ids are read as nullable ints, so a NULL column gives null
                        // rather than zero.
                        blobid1 = AlriDor.Data.GetNullOrData.GetInt32(reader, "blobid1");
                        blobid2 = AlriDor.Data.GetNullOrData.GetInt32(reader, "blobid2");
                        blobid1n = AlriDor.Data.GetNullOrData.GetString(reader, "blobid1n", true);
                        blobid2n = AlriDor.Data.GetNullOrData.GetString(reader, "blobid2n", true);
                        reader.Close();
                        return true;
                    }
                }
            }
            // Reached when the module check fails or no row matched; every out parameter must be
            // assigned before returning.
            blobid1 = null;
            blobid2 = null;
            blobid1n = null;
            blobid2n = null;
            return false;
        }

        /// <summary>
        /// Short form for grids: all rows of the trip, no id filter, no kind filter, plus the
        /// requested number of blank rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTableSlcNahrady Select(int ev_cislo, int pocetPrazdnychRadku)
        {
            return Select(ev_cislo, pocetPrazdnychRadku, 0, new string[0]);
        }

        /// <summary>
        /// Returns the trip's rows ordered by date and then id, optionally narrowed to one id (when
        /// id is above zero) and to a set of kinds (when druhy is not empty), followed by
        /// pocetPrazdnychRadku blank rows. Returns an empty table when ev_cislo is not positive or
        /// the module is not enabled, and then adds no blank rows either.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select, false)]
        public static DataTableSlcNahrady Select(int ev_cislo, int pocetPrazdnychRadku, int id, string[] druhy)
        {
            DataTableSlcNahrady dtSlcNahrady = new DataTableSlcNahrady();

            if (ev_cislo > 0 && AlriDor.Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                // hledat podle čísla cesty 
                AlriDor.Data.ParametryPrikazu parametry = new AlriDor.Data.ParametryPrikazu() {
                    new AlriDor.Data.VelmeZo("ev_cislo", ev_cislo),
                    new AlriDor.Data.VelmeZo("id", id),
                    new AlriDor.Data.VelmeZo("druh", druhy)
                    };

                // The doklad and schvalil columns of the table are not in this select list, so
                // they stay empty in the returned rows.
                string sql = "select id,ev_cislo,datum,druh,pl,pozn,vydaj,vydaj_mena,nahrada,nahrada_zvys,dphkod,naklad,dph,blobid1,blobid2,blobid1n,blobid2n,cis_bk from slc_nahrady";
                sql += " where ev_cislo=@ev_cislo";

                // The id and druh parameters are always bound, but the SQL uses them only when
                // these conditions add their clauses.
                if (id > 0)
                {
                    sql += " and id=@id";
                }

                if (druhy.Length > 0)
                {
                    sql += " and druh IN (@druh)";
                }

                // Rows with the same date keep the order in which they were inserted, by id.
                sql += " order by datum, id";

                // přidat data z DB
                using (System.Data.IDataReader reader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref parametry))
                {
                    while (reader.Read())
                    {
                        DataRow dr = dtSlcNahrady.NewRow();

                        dr["id"] = AlriDor.Data.GetNullOrData.GetDbInt32(reader, "id");
                        // ev_cislo comes from the argument, which equals the column value because
                        // of the WHERE clause.
                        dr["ev_cislo"] = ev_cislo;
                        dr["datum"] = AlriDor.Data.GetNullOrData.GetDbDateTime(reader, "datum");

                        string druh = AlriDor.Data.GetNullOrData.GetString(reader, "druh", true);
                        dr["druh"] = druh;
                        // The display columns hold names looked up from the kind and payment
                        // codebooks; the raw codes stay in druh and pl for saving back.
                        dr["druh_display"] = SlcCisCn.Nazev(druh);

                        string pl = AlriDor.Data.GetNullOrData.GetString(reader, "pl", true);
                        dr["pl"] = pl;
                        dr["pl_display"] = SlcCisZpusPlat.Nazev(pl);

                        dr["pozn"] = AlriDor.Data.GetNullOrData.GetDbString(reader, "pozn", true);
                        dr["vydaj"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, "vydaj");
                        dr["vydaj_mena"] = AlriDor.Data.GetNullOrData.GetDbString(reader, "vydaj_mena", true);
                        dr["nahrada"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, "nahrada");
                        dr["nahrada_zvys"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, "nahrada_zvys");

                        dr["dphkod"] = AlriDor.Data.GetNullOrData.GetDbString(reader, "dphkod", true);
                        dr["naklad"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, "naklad");
                        dr["dph"] = AlriDor.Data.GetNullOrData.GetDbDecimal(reader, "dph");

                        dr["blobid1"] = AlriDor.Data.GetNullOrData.GetDbInt32(reader, "blobid1");
                        dr["blobid2"] = AlriDor.Data.GetNullOrData.GetDbInt32(reader, "blobid2");
                        dr["blobid1n"] = AlriDor.Data.GetNullOrData.GetDbString(reader, "blobid1n", true);
                        dr["blobid2n"] = AlriDor.Data.GetNullOrData.GetDbString(reader, "blobid2n", true);
                        dr["cis_bk"] = AlriDor.Data.GetNullOrData.GetDbString(reader, "cis_bk", true);

                        dtSlcNahrady.Rows.Add(dr);
                    }
                    reader.Close();
                }

                // Blank rows get id 0 and only the trip number; Update treats original_id 0 as a
                // new row and inserts it only if a date is filled in, so unused blank rows are
                // never saved.
                if (pocetPrazdnychRadku > 0)
                {
                    while (pocetPrazdnychRadku > 0)
                    {
                        pocetPrazdnychRadku--;
                        DataRow dr = dtSlcNahrady.NewRow();
                        dr["id"] = 0;
                        dr["ev_cislo"] = ev_cislo;
                        dtSlcNahrady.Rows.Add(dr);
                    }
                }
            }
            return dtSlcNahrady;
        }

        /// <summary>
        /// Insert for a new expense entered with only an amount: derives compensation, raised-limit
        /// compensation, VAT and cost before passing everything to InsertEx, which adds no scanned
        /// documents and no card number. An empty or blank currency is replaced by the domestic
        /// currency code.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(out int id, int ev_cislo, DateTime datum, string druh, string pl, string pozn, Nullable<decimal> vydaj, string vydaj_mena, string dphKod)
        {
            // pro tuzemsky doklad ma vydaj nahrada zvys nulu
            // pro zahranicni doklad se doda jen vydaj
            // dalsi hodnoty se pocitají externe

            if (Funkce.F_String.TrimNoNull(vydaj_mena) == "")
            {
                vydaj_mena = Globals.KodMeny;
            }

            // Defaults: compensation equals the expense, raised-limit part and VAT are zero, and
            // cost equals the expense; when vydaj is null these stay as they are and InsertEx
            // turns the null compensation and cost into zero.
            decimal? vydaj_nahrada = vydaj;
            decimal? vydaj_nahrada_zvys = 0;
            decimal? dphCastka = 0;
            decimal? naklad = vydaj; // defaultně je náklad rovný vydáno

            if (vydaj != null)
            {
                vydaj_nahrada = vydaj;
                
                // For payment code "V" the amount is forced negative whatever sign was entered,
                // e.g. 250 or -250 both become -250, and compensation follows it. Cost is still
                // -250 unless VAT is computed below.
                if (pl != null && pl == "V") // VRÁCENO
                {
                    vydaj = -1 * Math.Abs((decimal)vydaj);
                    vydaj_nahrada = vydaj;
                }
                else if (!SlcCisZpusPlat.NahradaAno(pl))
                {
                    vydaj_nahrada = 0;
                }

                // Kinds flagged in the codebook copy the whole compensation into nahrada_zvys,
                // e.g. compensation 300 gives nahrada_zvys 300; other kinds get 0.
                if (SlcCisCn.JinaCiVyssiNahrada(druh))
                {
                    vydaj_nahrada_zvys = vydaj_nahrada;
                }
                else
                {
                    vydaj_nahrada_zvys = 0;
                }

                // A VAT code is derived from the expense kind only when the caller passed null and
                // the expense is in the domestic currency; an empty string passed in is not
                // replaced, and then no VAT is computed.
                if (dphKod == null && vydaj_mena == AlriDor.Globals.KodMeny)
                {
                    dphKod = SlcCisCn.DPHKod(druh);
                }

                // With a VAT code, cost is the expense minus the VAT that CisDPH.DPH computes from
                // it; e.g. if it returned 21 for an expense of 121, cost would be 100.
                // Foreign-currency rows without an explicit code keep VAT 0 and cost equal to the
                // expense.
                if (!string.IsNullOrEmpty(dphKod))
                {
                    dphCastka = CisDPH.DPH(dphKod, vydaj, false);
                    naklad = vydaj - dphCastka;
                }
            }

            InsertEx(out id, ev_cislo, datum, druh, pl, pozn, vydaj, vydaj_mena, vydaj_nahrada, vydaj_nahrada_zvys, dphKod, naklad, dphCastka, null, null, null, null, null);
        }

        /// <summary>
        /// Writes one row with all values given, normalising them first, and returns the new id
        /// through the out parameter. After the insert, for some customers it also writes a 100
        /// percent cost-centre split for the new row; failures in those extra steps are caught and
        /// dropped, so the inserted row remains.
        /// </summary>
        public static void InsertEx(out int id, int ev_cislo, DateTime datum, string druh, string pl, string pozn, Nullable<decimal> vydaj, string vydaj_mena, Nullable<decimal> nahrada, Nullable<decimal> nahrada_zvys, string dphkod, Nullable<decimal> naklad, Nullable<decimal> dph, Nullable<int> blobid1, Nullable<int> blobid2, string blobid1n, string blobid2n, string cis_bk)
        {
            if (Funkce.F_String.TrimNoNull(vydaj_mena) == "")
            {
                // Unlike Insert, an empty currency here is filled from the payroll parameter
                // "mena", trimmed and upper-cased.
                vydaj_mena = Funkce.ZjistiParMzdy.Get("mena").Trim().ToUpper();
            }

            // The four amount columns are stored as zero rather than NULL when no value is
            // supplied.
            if (nahrada == null)
            {
                nahrada = 0; // taky musí být nula
            }

            if (nahrada_zvys == null)
            {
                nahrada_zvys = 0; // taky musí být nula
            }

            if (naklad == null)
            {
                naklad = 0; // taky musí být nula
            }

            if (dph == null)
            {
                dph = 0; // taky musí být nula
            }

            // The note is cut to its first 45 characters, e.g. a 60-character note loses its last
            // 15.
            if (pozn != null && pozn.Length > 45)
            {
                pozn = pozn.Substring(0, 45);
            }

            // A document name is kept only together with its blob id; a name without an id is
            // dropped.
            if (blobid1 == null)
            {
                blobid1n = null;
            }

            if (blobid2 == null)
            {
                blobid2n = null;
            }

            // Document names are cut to 50 characters.
            if (blobid1n != null && blobid1n.Length > 50)
            {
                blobid1n = blobid1n.Substring(0, 50);
            }

            if (blobid2n != null && blobid2n.Length > 50)
            {
                blobid2n = blobid2n.Substring(0, 50);
            }

            // The {0} slot in VALUES is not bound as a parameter; the SQL goes to InsertWithSerial
            // together with the table and key column names, and the id it returns becomes the out
            // value.
            string sql = "INSERT INTO slc_nahrady(id, ev_cislo, datum, druh, pl, pozn, vydaj, vydaj_mena, nahrada, nahrada_mena, nahrada_zvys, dphkod, naklad, dph, blobid1, blobid2, blobid1n, blobid2n, cis_bk)" +
                        "VALUES({0}, @ev_cislo, @datum, @druh, @pl, @pozn, @vydaj, @vydaj_mena, @nahrada, @nahrada_mena, @nahrada_zvys, @dphkod, @naklad, @dph, @blobid1, @blobid2, @blobid1n, @blobid2n, @cis_bk)";
            // nahrada_mena is bound to the same value as vydaj_mena, so compensation is always
            // stored in the expense currency.
            AlriDor.Data.ParametryPrikazu parametry = new AlriDor.Data.ParametryPrikazu() {
                new AlriDor.Data.VelmeZo("ev_cislo", System.Data.DbType.Int32, ev_cislo),
                new AlriDor.Data.VelmeZo("datum", System.Data.DbType.DateTime, datum),
                new AlriDor.Data.VelmeZo("druh", System.Data.DbType.String, druh),
                new AlriDor.Data.VelmeZo("pl", System.Data.DbType.String, pl),
                new AlriDor.Data.VelmeZo("pozn", System.Data.DbType.String, pozn),
                new AlriDor.Data.VelmeZo("vydaj_mena", System.Data.DbType.String, vydaj_mena),

                new AlriDor.Data.VelmeZo("vydaj", System.Data.DbType.Decimal, vydaj),
                new AlriDor.Data.VelmeZo("nahrada_zvys", System.Data.DbType.Decimal, nahrada_zvys),

                new AlriDor.Data.VelmeZo("nahrada_mena", System.Data.DbType.String, vydaj_mena),
                new AlriDor.Data.VelmeZo("nahrada", System.Data.DbType.Decimal, nahrada),

                new AlriDor.Data.VelmeZo("dphkod", System.Data.DbType.String, dphkod),
                new AlriDor.Data.VelmeZo("naklad", System.Data.DbType.Decimal, naklad),
                new AlriDor.Data.VelmeZo("dph", System.Data.DbType.Decimal, dph),

                new AlriDor.Data.VelmeZo("blobid1n", System.Data.DbType.String, blobid1n),
                new AlriDor.Data.VelmeZo("blobid2n", System.Data.DbType.String, blobid2n),
                new AlriDor.Data.VelmeZo("blobid1", System.Data.DbType.Int32, blobid1),
                new AlriDor.Data.VelmeZo("blobid2", System.Data.DbType.Int32, blobid2),
                new AlriDor.Data.VelmeZo("cis_bk", System.Data.DbType.String, cis_bk)
            };

            // The new id is needed below as the parent id of the cost-centre split rows.
            id = AlriDor.Data.SqlPrikaz.InsertWithSerial(sql, "slc_nahrady", "id", ref parametry, true);

            // Only these four expense kind codes, and only for two specific customers, get an
            // automatic split taken from the trip's vehicle.
            if (druh == "0ph" || druh == "0dz" || druh == "0ns" || druh == "0pn")
            {
                if (Zakaznik.IsCurrent("JALLEREX") || Zakaznik.IsCurrent("DALRANIA"))
                {
                    try
                    {
                        AlriDor.Data.ParametryPrikazu paramatry2 = new ParametryPrikazu() {
                            new VelmeZo("ev_cislo", System.Data.DbType.Int32, ev_cislo),
                            new VelmeZo("druh", "AUS")
                            };

                        // Joins the trip to its vehicle by registration plate and takes the
                        // vehicle's cost centre, pp and order from the first row whose kind is
                        // "AUS".
                        sql = "select v.nakl_str, v.pp, v.zakazka from slc_vozidla v, sluz_cesty s where s.spz=v.spz and s.ev_cislo=@ev_cislo and v.druh=@druh";
                        using (System.Data.IDataReader rdr = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref paramatry2))
                        {
                            if (rdr.Read())
                            {
                                string nakl_str = AlriDor.Data.GetNullOrData.GetString(rdr, 0, true);
                                string pp = AlriDor.Data.GetNullOrData.GetString(rdr, 1, true);
                                string zakazka = AlriDor.Data.GetNullOrData.GetString(rdr, 2, true);

                                // No split is written when the vehicle has no cost centre; when
                                // one is written it carries 100 percent of the new row.
                                if (!string.IsNullOrEmpty(nakl_str))
                                {
                                    // natlacit nakladove strediska
                                    Sluzebky.SlcNahradyRozp.Insert(out int id2, id, 100, nakl_str, zakazka, pp);
                                }
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            }

            // For one customer, domestic trips get a 100 percent split to the employee's cost
            // centre and order taken from the employment valid on the trip's start date.
            if (Zakaznik.IsCurrent("RALSAFEN"))
            {
                try
                {
                    DataTableSlcHlavicka dtSlcHlavicka = SlcHlavicka.Select("sluz_cesty", ev_cislo);
                    if (SlcHlavicka.JeTuzemska(dtSlcHlavicka))
                    {
                        decimal os_cislo = SlcHlavicka.OsCislo(dtSlcHlavicka);
                        short poradi = 0;
                        // Platny_Pomer_Den returns the sequence number of the employment valid on
                        // that day in poradi, which selects the record for GetPolozky.
                        if (Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, SlcHlavicka.DatOd(dtSlcHlavicka), out poradi))
                        {
                            // získat středisko a zakázku
                            string[] polozky = { "prac_str", "rez_zakazka" };
                            object[] pol;
                            Funkce.Prac_pom.GetPolozky(os_cislo, poradi, polozky, out pol);

                            string prac_str = ((string)pol[0]).TrimEnd();
                            // The split is written only when the employment has a non-empty order
                            // value; a missing order means no split.
                            if (pol[1] != null && pol[1] != DBNull.Value && !string.IsNullOrEmpty((string)pol[1]))
                            {
                                string zakazka = ((string)pol[1]).TrimEnd();
                                // natlacit nakladove strediska
                                Sluzebky.SlcNahradyRozp.Insert(out int id2, id, 100, prac_str, zakazka);
                            }
                        }

                    }
                }
                catch(Exception)
                {
                }
            }
        }



        /// <summary>
        /// Updates only the two scanned-document references of a row, matched by both id and trip
        /// number. A negative blob id means the document is to be removed: e.g. -17 deletes blob 17
        /// from the scanned-document store and stores NULL, and with it a NULL name.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void UpdateDokladu(int original_id, int ev_cislo, int? blobid1, int? blobid2, string blobid1n, string blobid2n)
        {
            if (blobid1 != null && blobid1 < 0)
            {
                blobid1 = -1 * blobid1;
                AlriDor.Data.SqlPrikaz.DeleteInfoBlob((int)AlriDor.Data.Aplikace.InfoBlobyScannedModul.SluzCesty, (int)blobid1);
                blobid1 = null;
            }

            if (blobid2 != null && blobid2 < 0)
            {
                blobid2 = -1 * blobid2;
                AlriDor.Data.SqlPrikaz.DeleteInfoBlob((int)AlriDor.Data.Aplikace.InfoBlobyScannedModul.SluzCesty, (int)blobid2);
                blobid2 = null;
            }

            // The name of a document that no longer has an id is cleared, and remaining names are
            // cut to 50 characters, as in InsertEx.
            if (blobid1 == null)
            {
                blobid1n = null;
            }

            if (blobid2 == null)
            {
                blobid2n = null;
            }

            if (blobid1n != null && blobid1n.Length > 50)
            {
                blobid1n = blobid1n.Substring(0, 50);
            }

            if (blobid2n != null && blobid2n.Length > 50)
            {
                blobid2n = blobid2n.Substring(0, 50);
            }

            string sql = "UPDATE slc_nahrady SET blobid1 = @blobid1, blobid2 = @blobid2, blobid1n = @blobid1n, blobid2n = @blobid2n " +
                            " WHERE id=@original_id and ev_cislo=@ev_cislo";
            AlriDor.Data.ParametryPrikazu parametry = new AlriDor.Data.ParametryPrikazu() {
                new AlriDor.Data.VelmeZo("original_id", System.Data.DbType.Int32, original_id),
                new AlriDor.Data.VelmeZo("ev_cislo", System.Data.DbType.Int32, ev_cislo),
                new AlriDor.Data.VelmeZo("blobid1n", System.Data.DbType.String, blobid1n),
                new AlriDor.Data.VelmeZo("blobid2n", System.Data.DbType.String, blobid2n),
                new AlriDor.Data.VelmeZo("blobid1", System.Data.DbType.Int32, blobid1),
                new AlriDor.Data.VelmeZo("blobid2", System.Data.DbType.Int32, blobid2)
            };
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
        }

        /// <summary>
        /// Saves one grid row and picks the action from the arguments: original_id 0 with a date
        /// inserts through InsertEx; original_id 0 without a date does nothing and returns id 0;
        /// original_id above zero with both date and kind null deletes; any other case updates the
        /// row in place. The out id is original_id except after an insert.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int original_id, out int id, int ev_cislo, Nullable<DateTime> datum, string druh, string druh_display, string pl, string pl_display, string pozn,
            Nullable<decimal> vydaj, string vydaj_mena, Nullable<decimal> nahrada, Nullable<decimal> nahrada_zvys, string dphkod, Nullable<decimal> naklad, Nullable<decimal> dph, 
            Nullable<int> blobid1, Nullable<int> blobid2, string blobid1n, string blobid2n, string cis_bk)
        {
            id = original_id;

            bool jeNovyRadek = (original_id == 0 && datum != null && druh != null);
            bool jdeDoplnitRadek = (original_id > 0 && datum != null && druh != null);
            bool jeSmazRadek = (original_id > 0 && datum == null && druh == null);

            // New or completed rows must arrive with all four amounts computed; a null amount
            // throws before anything is written.
            if (jeNovyRadek || jdeDoplnitRadek)
            {
                if (nahrada == null)
                {
                    throw new Exception("Argument nahrada nemůže být NULL!");
                }
                if (nahrada_zvys == null)
                {
                    throw new Exception("Argument nahrada_zvys nemůže být NULL!");
                }
                if (naklad == null)
                {
                    throw new Exception("Argument naklad nemůže být NULL!");
                }
                if (dph == null)
                {
                    throw new Exception("Argument dph nemůže být NULL!");
                }
                // pro stare návrhy, reportboss
                if (pl != null)
                {
                    // A row whose payment method is not compensated has both compensation values
                    // set to zero; if the codebook lookup fails, the values are kept as passed in.
                    try
                    {
                        if (!SlcCisZpusPlat.NahradaAno(pl))
                        {
                            nahrada = 0;
                            nahrada_zvys = 0;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (original_id == 0)
            {
                if (datum != null)
                {
                    InsertEx(out id, ev_cislo, (DateTime)datum, druh, pl, pozn, vydaj, vydaj_mena, nahrada, nahrada_zvys, dphkod, naklad, dph, blobid1, blobid2, blobid1n, blobid2n, cis_bk);
                }
            }
            else
            {
                // This condition repeats the delete case from above: an existing row cleared of
                // both date and kind is removed with its documents and splits.
                if (original_id > 0 && datum == null && druh == null)
                {
                    Delete(original_id, ev_cislo);
                }
                else
                {
                    // An empty currency is replaced from the payroll parameter "mena", as in
                    // InsertEx.
                    string mzda_kod = Funkce.ZjistiParMzdy.Get("mena").Trim().ToUpper();

                    if (vydaj_mena == null || vydaj_mena.Trim() == "")
                    {
                        vydaj_mena = mzda_kod;
                    }

                    // Negative blob ids are handled as in UpdateDokladu: the document is deleted
                    // and the reference cleared.
                    if (blobid1 != null && blobid1 < 0)
                    {
                        blobid1 = -1 * blobid1;
                        AlriDor.Data.SqlPrikaz.DeleteInfoBlob((int)AlriDor.Data.Aplikace.InfoBlobyScannedModul.SluzCesty, (int)blobid1);
                        blobid1 = null;
                    }

                    if (blobid2 != null && blobid2 < 0)
                    {
                        blobid2 = -1 * blobid2;
                        AlriDor.Data.SqlPrikaz.DeleteInfoBlob((int)AlriDor.Data.Aplikace.InfoBlobyScannedModul.SluzCesty, (int)blobid2);
                        blobid2 = null;
                    }

                    if (blobid1 == null)
                    {
                        blobid1n = null;
                    }

                    if (blobid2 == null)
                    {
                        blobid2n = null;
                    }

                    if (blobid1n != null && blobid1n.Length > 50)
                    {
                        blobid1n = blobid1n.Substring(0, 50);
                    }

                    if (blobid2n != null && blobid2n.Length > 50)
                    {
                        blobid2n = blobid2n.Substring(0, 50);
                    }

                    // uloz
                    string sql = "UPDATE slc_nahrady SET datum = @datum , druh = @druh , pl=@pl, pozn = @pozn , vydaj = @vydaj , vydaj_mena = @vydaj_mena , " +
                                    " nahrada = @nahrada, nahrada_zvys = @nahrada_zvys, nahrada_mena = @nahrada_mena, dphkod = @dphkod, naklad = @naklad, dph = @dph, " +
                                   " blobid1 = @blobid1, blobid2 = @blobid2, blobid1n = @blobid1n, blobid2n = @blobid2n, " +
                                    " cis_bk = @cis_bk WHERE id=@original_id and ev_cislo=@ev_cislo";
                    AlriDor.Data.ParametryPrikazu parametry = new AlriDor.Data.ParametryPrikazu() {
                        new AlriDor.Data.VelmeZo("original_id", System.Data.DbType.Int32, original_id),
                        new AlriDor.Data.VelmeZo("ev_cislo", System.Data.DbType.Int32, ev_cislo),
                        new AlriDor.Data.VelmeZo("datum", System.Data.DbType.DateTime, datum),
                        new AlriDor.Data.VelmeZo("druh", System.Data.DbType.String, druh),
                        new AlriDor.Data.VelmeZo("pl", System.Data.DbType.String, pl),
                        new AlriDor.Data.VelmeZo("pozn", System.Data.DbType.String, pozn),
                        new AlriDor.Data.VelmeZo("vydaj_mena", System.Data.DbType.String, vydaj_mena),
                        new AlriDor.Data.VelmeZo("vydaj", System.Data.DbType.Decimal, vydaj),
                        new AlriDor.Data.VelmeZo("nahrada_mena", System.Data.DbType.String, vydaj_mena),
                        new AlriDor.Data.VelmeZo("nahrada_zvys", System.Data.DbType.Decimal, nahrada_zvys),
                        new AlriDor.Data.VelmeZo("nahrada", System.Data.DbType.Decimal, nahrada),
                        new AlriDor.Data.VelmeZo("dphkod", System.Data.DbType.String, dphkod),
                        new AlriDor.Data.VelmeZo("naklad", System.Data.DbType.Decimal, naklad),
                        new AlriDor.Data.VelmeZo("dph", System.Data.DbType.Decimal, dph),
                        new AlriDor.Data.VelmeZo("blobid1n", System.Data.DbType.String, blobid1n),
                        new AlriDor.Data.VelmeZo("blobid2n", System.Data.DbType.String, blobid2n),
                        new AlriDor.Data.VelmeZo("blobid1", System.Data.DbType.Int32, blobid1),
                        new AlriDor.Data.VelmeZo("blobid2", System.Data.DbType.Int32, blobid2),
                        new AlriDor.Data.VelmeZo("cis_bk", System.Data.DbType.String, cis_bk)
                    };

                    AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);

                    // For the same customer as in InsertEx, the row's existing splits are removed
                    // and replaced by one 100 percent split to the employee's cost centre and
                    // order; failures are caught and dropped after the row is already saved.
                    if (Zakaznik.IsCurrent("RALSAFEN"))
                    {
                        try
                        {
                            DataTableSlcHlavicka dtSlcHlavicka = SlcHlavicka.Select("sluz_cesty", ev_cislo);
                            if (SlcHlavicka.JeTuzemska(dtSlcHlavicka))
                            {
                                decimal os_cislo = SlcHlavicka.OsCislo(dtSlcHlavicka);
                                short poradi = 0;
                                if (Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, SlcHlavicka.DatOd(dtSlcHlavicka), out poradi))
                                {
                                    // získat středisko a zakázku
                                    string[] polozky = { "prac_str", "rez_zakazka" };
                                    object[] pol;
                                    Funkce.Prac_pom.GetPolozky(os_cislo, poradi, polozky, out pol);

                                    string prac_str = ((string)pol[0]).TrimEnd();
                                    if (pol[1] != null && pol[1] != DBNull.Value && !string.IsNullOrEmpty((string)pol[1]))
                                    {
                                        string zakazka = ((string)pol[1]).TrimEnd();
                                        // nastavit rozpad 100% do toho prvního střediska
                                        Sluzebky.SlcNahradyRozp.DeleteWhereParentId(original_id);
                                        // id equals original_id here, so the new split belongs to
                                        // the updated row.
                                        Sluzebky.SlcNahradyRozp.Insert(out int id2, id, 100, prac_str, zakazka);
                                    }
                                }

                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes one row together with what it references: first the scanned documents, then its
        /// cost-centre split rows, then the row itself. The blob ids must be read before the
        /// DELETE, since afterwards they cannot be found; the same parameter set serves both the
        /// select and the delete.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int original_id, int ev_cislo)
        {
            AlriDor.Data.ParametryPrikazu parametry = new AlriDor.Data.ParametryPrikazu() {
                new AlriDor.Data.VelmeZo("id", original_id),
                new AlriDor.Data.VelmeZo("ev_cislo", ev_cislo)
                };

            string sql = "select blobid1,blobid2 from slc_nahrady where id=@id and ev_cislo=@ev_cislo";

            using (System.Data.IDataReader reader = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                // If no row matches id and trip, no document is deleted, and the DELETE below
                // removes nothing.
                if (reader.Read())
                {
                    int? blobid1 = AlriDor.Data.GetNullOrData.GetInt32(reader, "blobid1");
                    int? blobid2 = AlriDor.Data.GetNullOrData.GetInt32(reader, "blobid2");

                    if (blobid1 != null)
                    {
                        AlriDor.Data.SqlPrikaz.DeleteInfoBlob((int)AlriDor.Data.Aplikace.InfoBlobyScannedModul.SluzCesty, (int)blobid1);
                    }

                    if (blobid2 != null)
                    {
                        AlriDor.Data.SqlPrikaz.DeleteInfoBlob((int)AlriDor.Data.Aplikace.InfoBlobyScannedModul.SluzCesty, (int)blobid2);
                    }
                }
                reader.Close();
            }

            // A failure while deleting the split rows is caught and dropped, so the row is still
            // deleted.
            try
            {
                Sluzebky.SlcNahradyRozp.DeleteWhereParentId(original_id);
            }
            catch (Exception )
            {
            }

            // uplně smaž
            sql = "DELETE FROM slc_nahrady WHERE id=@id and ev_cislo=@ev_cislo";
            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(sql, ref parametry, true);
        }

        /// <summary>
        /// Deletes every row of a trip one by one through Delete, so each row's documents and
        /// splits go as well. Calls Select without blank rows, so only stored rows with real ids
        /// are visited; nothing happens when the module is not enabled.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void DeleteAll(int ev_cislo)
        {
            if (AlriDor.Zakaznik.HasModul(AppModul.SluzebniCesty))
            {
                foreach (DataRow item in Select(ev_cislo, 0).Rows)
                {
                    Delete((int)item["id"], ev_cislo);
                }
            }
        }        


    }
    #endregion

    #region DataTableNahrady

    /// <summary>
    /// Typed table with the columns that Select fills, plus display names for the codes and
    /// captions for grid headings.
    /// </summary>
    [Serializable()]
    [System.ComponentModel.DesignerCategoryAttribute("Code")]
    public class DataTableSlcNahrady : DataTable
    {
        public DataTableSlcNahrady()
            : base()
        {
            // Select fills every column except doklad and schvalil, which are left for the caller.
            Columns.Add("id", typeof(Int32)).Caption = "ID";
            Columns.Add("ev_cislo", typeof(Int32)).Caption = "ev_cislo";
            Columns.Add("datum", typeof(DateTime)).Caption = "Datum";
            Columns.Add("druh", typeof(string)).Caption = "Druh výdaje";
            Columns.Add("druh_display", typeof(string)).Caption = "Druh výdaje";
            Columns.Add("vydaj", typeof(decimal)).Caption = "Částka";
            Columns.Add("vydaj_mena", typeof(string)).Caption = "Měna";
            Columns.Add("pl", typeof(string)).Caption = "Způsob platby";
            Columns.Add("pl_display", typeof(string)).Caption = "Způsob platby";
            Columns.Add("cis_bk", typeof(string)).Caption = "Platební karta";
            Columns.Add("pozn", typeof(string)).Caption = "Poznámka";
            Columns.Add("doklad", typeof(string)).Caption = "Č. dokladu";
            Columns.Add("nahrada", typeof(decimal)).Caption = "Náhrada";
            Columns.Add("nahrada_zvys", typeof(decimal)).Caption = "Nadlimit";
            Columns.Add("dphkod", typeof(string)).Caption = "Kód DPH";
            Columns.Add("naklad", typeof(decimal)).Caption = "Náklad (bez DPH)";
            Columns.Add("dph", typeof(decimal)).Caption = "DPH";
            // The blob columns have no caption; they hold references to scanned documents and
            // their file names.
            Columns.Add("blobid1", typeof(int));
            Columns.Add("blobid2", typeof(int));
            Columns.Add("blobid1n", typeof(string));
            Columns.Add("blobid2n", typeof(string));
            Columns.Add("schvalil", typeof(string)).Caption = "schvalil";
            
        }

        /// <summary>
        /// Serialization constructor; a serializable DataTable subclass needs it so it can be
        /// rebuilt from SerializationInfo.
        /// </summary>
        protected DataTableSlcNahrady(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        
    }

    #endregion
}
