/*
 * Writes, invalidates, confirms and reads entered item values in table pt_s_porizovani.
 * str_pt_s_porizovani mirrors one row, and one of its constructors turns an import model into a
 * row. DbInsert and DbZneplatnit both finish in _zmenaHodnoty. That method creates the template by
 * name, recalculates the item for the request and period, and raises the template's change
 * notification with a flag telling an invalidation from a new value. ZneplatnitDavku first
 * collects matching ids, then invalidates them one at a time, so each one triggers its own
 * recalculation. The shown methods change rows by setting zneplatneno or potvrzeno instead of
 * deleting them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Jeden pořízený záznam hodnoty položky šablony (tabulka pt_s_porizovani).
    /// </summary>
    public class str_pt_s_porizovani
    {
        public str_pt_s_porizovani()
        {
        }

        public str_pt_s_porizovani(SablonaPTCollection.PolozkaDataProImportModel data)
        {
            sablona = data.Sablona;
            polozka = data.Polozka;
            // Missing personal number, employment number, request and phase all become 0. A
            // request of 0 later makes _zmenaHodnoty skip the recalculation.
            os_cislo = data.OsCislo.GetValueOrDefault();
            cislo_pom = data.CisloPom.GetValueOrDefault();
            id_poz = data.IdPoz.GetValueOrDefault();
            faze = data.Faze.GetValueOrDefault();
            datum = data.Obdobi;
            // The amount stays nullable. Hours, text, mpt and potvrzeno are not set by an import,
            // so potvrzeno starts as 0.
            castka = data.Castka;
            duvod = data.Duvod;
            davka = data.Davka;
            imp_soubor = data.File;
            user = data.User;
            // Stamps the time the record object is built, not the time of the insert. DbInsert
            // stores it as text via DateTimeToString17.
            datum_cas = DateTime.Now;
        }

        /// <summary>
        /// Filled by DbInsert from the generated serial value; stays 0 until then.
        /// </summary>
        public int id { get; set; }
        public decimal os_cislo { get; set; }
        public short cislo_pom { get; set; }
        public DateTime datum { get; set; }
        public string sablona { get; set; }
        public string sablona_db_name { get; set; }
        public string polozka { get; set; }
        public decimal? castka { get; set; }
        public decimal? hodiny { get; set; }
        public string text { get; set; }
        public string duvod { get; set; }
        public string user { get; set; }
        public DateTime datum_cas { get; set; }
        public int id_poz { get; set; }
        public short faze { get; set; }
        public short potvrzeno { get; set; }
        public string mpt { get; set; }
        public bool zneplatneno { get; set; }
        public short? davka { get; set; }
        public string imp_soubor { get; set; }
        public string zdroj { get; set; }
        public bool delete_enabled { get; set; }
    }

    /// <summary>
    /// Pořizování hodnot položek šablon: každý zápis a zneplatnění přepočte položku v řádcích požadavku.
    /// </summary>
    public class pt_s_porizovani
    {
        public static int DbInsert(pt_s_porizovani_zdroj zdroj, str_pt_s_porizovani z)
        {
            // Parameter names must match the @ placeholders of the insert. The user goes into
            // column uzivatel, and zdroj is stored as its ToString() text.
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoOsCislo("os_cislo", z.os_cislo),
                new VelmeZoCisloPom("cislo_pom", z.cislo_pom),
                new VelmeZoDatum("datum", z.datum),
                new VelmeZoString("sablona", z.sablona),
                new VelmeZoString("polozka", z.polozka),
                new VelmeZoDecimal("castka", z.castka),
                new VelmeZoDecimal("hodiny", z.hodiny),
                new VelmeZoString("text", z.text),
                new VelmeZoString("duvod", z.duvod),
                new VelmeZoString("uzivatel", z.user),
                new VelmeZoString("datum_cas", AlriDor.Funkce.F_DateTime.DateTimeToString17(z.datum_cas)),
                new VelmeZoInt32("id_poz", z.id_poz),
                new VelmeZo("faze", DbType.Int16, z.faze),
                new VelmeZo("potvrzeno", DbType.Int16, z.potvrzeno),
                new VelmeZoString("mpt", z.mpt),
                new VelmeZo("davka", DbType.Int16, z.davka),
                new VelmeZoString("imp_soubor", z.imp_soubor),
                new VelmeZoString("zdroj", zdroj.ToString())
            };
            // The {0} in the id position is left to InsertWithSerial, which receives the table and
            // column name; its return value becomes the record's id. zneplatneno is written as
            // literal 0, so every new row starts valid whatever z.zneplatneno holds.
            z.id = SqlPrikaz.InsertWithSerial("insert into pt_s_porizovani (id, os_cislo, cislo_pom, datum, sablona, polozka, castka, hodiny, text, duvod, uzivatel, datum_cas, " +
                "id_poz, faze, potvrzeno, mpt, davka, imp_soubor, zdroj, zneplatneno) values ({0}, @os_cislo, @cislo_pom, @datum, @sablona, @polozka, @castka, @hodiny, @text, " +
                "@duvod, @uzivatel, @datum_cas, @id_poz, @faze, @potvrzeno, @mpt, @davka, @imp_soubor, @zdroj, 0)", "pt_s_porizovani", "id", true, par);

            // Runs after the insert so the recalculated item includes the new row.
            _zmenaHodnoty(z.sablona, z.id_poz, z.datum, z.polozka, false);
            return z.id;
        }

        public static void DbZneplatnit(pt_s_porizovani_zdroj zdroj, int id)
        {
            // Records the logged-in user as the one who invalidated the row.
            DbZneplatnit(zdroj, id, Globals.User);
        }

        public static void DbZneplatnit(pt_s_porizovani_zdroj zdroj, int id, string user)
        {
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoInt32("id", id),
                new VelmeZoString("zn_uzivatel", user)
            };
            // Updates first and reads afterwards. The same parameter set is reused for the select,
            // which needs only @id.
            SqlPrikaz.ExecuteNonQuery("update pt_s_porizovani set zneplatneno=1, zn_uzivatel=@zn_uzivatel where id=@id", true, par);

            using (IDataReader dr = SqlPrikaz.ExecuteReader("select sablona, id_poz, datum, polozka from pt_s_porizovani where id=@id", par))
            {
                // For an unknown id the update changes nothing and no recalculation runs.
                if (!dr.Read())
                    return;
                string sablona = GetNullOrData.GetString(dr, 0).SafeTrim();
                int id_poz = GetNullOrData.GetInt32(dr, 1, 0);
                // A null date becomes DateTime.MinValue and is passed on to the recalculation as
                // is.
                DateTime datum = GetNullOrData.GetDateTime(dr, 2, DateTime.MinValue);
                string polozka = GetNullOrData.GetString(dr, 3).SafeTrim();
                // The reader is closed before the recalculation starts, so it is not still open
                // while _zmenaHodnoty works.
                dr.Close();
                _zmenaHodnoty(sablona, id_poz, datum, polozka, true);
            }
        }

        /// <summary>
        /// Zneplatní záznamy dřívějšího importu téhož souboru (téže šablony, importu a střediska) v období.
        /// </summary>
        public static void ZneplatnitDavku(FileNameAtributy fatr, string user, DateTime obdobi)
        {
            // All ids are read into memory first, so the reader is finished before DbZneplatnit
            // starts its own commands.
            List<int> ids = new List<int>();
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoDatum("datum", obdobi),
                new VelmeZoString("imp_soubor", fatr.FileName)
            };
            // Matches only by period and file name among still-valid rows. Already invalidated
            // rows are not touched again, and a repeated call finds nothing new.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select id from pt_s_porizovani where datum=@datum and imp_soubor=@imp_soubor and zneplatneno=0", par))
                while (dr.Read())
                    ids.Add(GetNullOrData.GetInt32(dr, 0, 0));

            foreach (int id in ids)
                DbZneplatnit(pt_s_porizovani_zdroj.import, id, user);
        }

        /// <summary>
        /// Schválením požadavku se jeho pořízené záznamy stanou potvrzenými.
        /// </summary>
        public static void NepotvrzeneToPotvrzene(int id_poz, string dbName)
        {
            ParametryPrikazu par = new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) };
            // Only rows still at potvrzeno=0 change, so a repeated call has no effect. Unlike
            // insert and invalidation, no recalculation follows.
            SqlPrikaz.ExecuteNonQuery("update pt_s_porizovani set potvrzeno=1 where id_poz=@id_poz and potvrzeno=0", true, par);
        }

        /// <summary>
        /// Záznamy položky požadavku v období, nejnovější první; potvrzene jen potvrzené.
        /// </summary>
        public List<str_pt_s_porizovani> Retrieve(DateTime obdobi, string sablona, string polozka, int id_poz, bool potvrzene, string zdroj)
        {
            List<str_pt_s_porizovani> res = new List<str_pt_s_porizovani>();
            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoDatum("datum", obdobi),
                new VelmeZoString("polozka", polozka),
                new VelmeZoInt32("id_poz", id_poz)
            };
            // Filters by period, item and request. Invalidated rows are returned too, with their
            // zneplatneno flag set, and the highest id comes first.
            string sql = "select id, os_cislo, cislo_pom, datum, sablona, polozka, castka, hodiny, text, duvod, uzivatel, datum_cas, id_poz, faze, potvrzeno, mpt, " +
                "zneplatneno, davka, imp_soubor, zdroj from pt_s_porizovani where datum=@datum and polozka=@polozka and id_poz=@id_poz" +
                (potvrzene ? " and potvrzeno=1" : "") + " order by id desc";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
            {
                while (dr.Read())
                {
                    res.Add(new str_pt_s_porizovani
                    {
                        id = GetNullOrData.GetInt32(dr, 0, 0),
                        os_cislo = GetNullOrData.GetDecimal(dr, 1, 0),
                        cislo_pom = GetNullOrData.GetInt16(dr, 2, 0),
                        datum = GetNullOrData.GetDateTime(dr, 3, DateTime.MinValue),
                        sablona = GetNullOrData.GetString(dr, 4).SafeTrim(),
                        polozka = GetNullOrData.GetString(dr, 5).SafeTrim(),
                        castka = GetNullOrData.GetDecimal(dr, 6),
                        hodiny = GetNullOrData.GetDecimal(dr, 7),
                        text = GetNullOrData.GetString(dr, 8).SafeTrim(),
                        duvod = GetNullOrData.GetString(dr, 9).SafeTrim(),
                        user = GetNullOrData.GetString(dr, 10).SafeTrim(),
                        datum_cas = GetNullOrData.GetDateTimeFromString17(dr, 11, DateTime.MinValue),
                        id_poz = GetNullOrData.GetInt32(dr, 12, 0),
                        faze = GetNullOrData.GetInt16(dr, 13, 0),
                        potvrzeno = GetNullOrData.GetInt16(dr, 14, 0),
                        mpt = GetNullOrData.GetString(dr, 15).SafeTrim(),
                        zneplatneno = GetNullOrData.GetInt16(dr, 16, 0) > 0,
                        davka = GetNullOrData.GetInt16(dr, 17),
                        imp_soubor = GetNullOrData.GetString(dr, 18).SafeTrim(),
                        zdroj = GetNullOrData.GetString(dr, 19).SafeTrim()
                    });
                }
            }
            return res;
        }

        private static void _zmenaHodnoty(string sablona, int id_poz, DateTime datum, string polozka, bool zneplatneno)
        {
            // Without a template name or with a request id of 0 or less, for example an import row
            // without IdPoz, nothing is recalculated or notified.
            if (string.IsNullOrEmpty(sablona) || id_poz <= 0)
                return;
            SablonaPT s = SablonaPT.Create(sablona);
            // The item is recalculated before the change notification is raised.
            s.PrepocetPolozky(id_poz, datum, polozka);
            // The sender type is pt_s_porizovani, the template passes itself, and the item is
            // looked up by name. The last argument tells an invalidation from a new value.
            s.TriggerChangeValue(typeof(pt_s_porizovani), id_poz, s, s.Polozky.Find(polozka), zneplatneno);
        }
    }
}
