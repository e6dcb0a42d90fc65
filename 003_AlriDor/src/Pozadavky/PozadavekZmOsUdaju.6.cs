/*
 * Keeps the records of one request (id_poz) in the generic workfl_zazn table and in session lists,
 * and turns the session lists into DataTables for display. Each record kind is told apart by its
 * klic value and spread over generic columns such as string1, datum1, celcislo1, decimal1 and
 * castka1, so each Insert method must write the same column layout that its Get method reads back.
 * The Save methods change the session lists, and the Get…Mem methods later read those same session
 * keys and build rows from them. A second copy of a list lives under the same key with "_p"
 * appended and is picked when puvodni is true.
 */
using AlriDor.Funkce;
using AlriDor.Obecne;



using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using AlriDor.Ciselniky;
using AlriDor.Data;

namespace AlriDor.Pozadavky
{
    public partial class Pozadavekzmosudaju : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// Writes one row of the "prubeh" kind. naz_org goes to string10, duvod to string1, pozice
        /// to string2, id_prubeh_zam to celcislo1, obor to celcislo2, pocet_podriz to decimal1,
        /// popis to string11, and the deleted flag goes to castka1 as 1 or 0. Nullable arguments
        /// are passed to VelmeZo as they are.
        /// </summary>
        public static void InsertPrubehZam(int id_poz, string klic, string naz_org, string pozice, DateTime? datum_nastupu, DateTime? datum_ukonc, string duvod, int id_prubeh_zam, int? obor, int? pocet_podriz, string popis, bool smazano)
        {
            // The {0} in the id position is left for InsertWithSerial, which gets the table and
            // the id column name. The values list has to stay in the same order as the column
            // list. The @smazano value lands in castka1.
            string sqlWf = "insert into workfl_zazn ( id, id_poz, klic, string10, datum1, datum2, string1, string2, celcislo1, celcislo2, decimal1, string11, castka1) values ({0}, @id_poz, @klic, @string10, @datum1, @datum2, @string1, @string2, @celcislo1, @celcislo2, @decimal1, @string11, @smazano)";

            ParametryPrikazu paramSqlWf = new ParametryPrikazu {
            new VelmeZo("id_poz", DbType.Int32, id_poz), 
                new VelmeZo("klic", DbType.String, klic),
                new VelmeZo ("string10", DbType.String, naz_org),
                new VelmeZo ("datum1", DbType.DateTime, datum_nastupu),
                new VelmeZo ("datum2", DbType.DateTime, datum_ukonc),
                new VelmeZo ("string1", DbType.String, duvod),
                new VelmeZo ("string2", DbType.String, pozice),
                new VelmeZo ("celcislo1", DbType.Int32, id_prubeh_zam),
                new VelmeZo ("celcislo2", DbType.Int32, obor),
                new VelmeZo ("decimal1", DbType.Decimal, pocet_podriz),
                new VelmeZo ("string11", DbType.String, popis),
                new VelmeZo ("smazano", DbType.Int32, smazano ? 1 : 0) };

            SqlPrikaz.InsertWithSerial(sqlWf, "workfl_zazn", "id", true, paramSqlWf);
        }

        /// <summary>
        /// Returns the people records for a request. puvodni picks the key "rod_prisl_p" instead of
        /// "rod_prisl". For a saved request the key and id_poz filter the database rows. Each row
        /// is mapped back by column index, in the layout that InsertRodPrisl writes.
        /// </summary>
        public static List<StrRodPrisl> GetRodPrisl(int id_poz, bool puvodni)
        {
            string klic = "rod_prisl";

            if (puvodni == true)
            {
                klic = "rod_prisl_p";
            }

            // An id_poz of 0 reads the session list instead of the database. The as-cast returns
            // null when the key is missing or holds another type, so callers must handle null
            // here, while the database branch always returns a list, which may be empty.
            if (id_poz == 0)
            {
                return SessionInfo.GetVariable(klic) as List<StrRodPrisl>;
            }

            List<StrRodPrisl> ret = new List<StrRodPrisl>();
            // The indices 0 to 13 used below depend on this column order. Reordering the select
            // means renumbering every GetNullOrData call.
            string sqlLhuta = "select string1,string2, string3, string4, string5, string6, string7, string8, celcislo1, datum1, decimal1, string9, datum2, datum3  from workfl_zazn  where id_poz=@id_poz and klic=@klic";

            ParametryPrikazu paramSqlLhuta = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_poz), new VelmeZo("klic", DbType.String, klic) };
            using (IDataReader readerLhuta = SqlPrikaz.ExecuteReader(sqlLhuta, ref paramSqlLhuta))
            {
                while (readerLhuta.Read())
                {
                    StrRodPrisl str;
                    str = new StrRodPrisl();
                    str.vztah = GetNullOrData.GetString(readerLhuta, 0);
                    str.jmeno = GetNullOrData.GetString(readerLhuta, 1);
                    str.prijmeni = GetNullOrData.GetString(readerLhuta, 2);
                    str.rodne_cislo = GetNullOrData.GetString(readerLhuta, 3);
                    str.ulice_trv = GetNullOrData.GetString(readerLhuta, 4);
                    str.misto_trv = GetNullOrData.GetString(readerLhuta, 5);
                    str.psc_trv = GetNullOrData.GetString(readerLhuta, 6);
                    str.rodne_jmeno = GetNullOrData.GetString(readerLhuta, 7);
                    str.id_rod_prisl = GetNullOrData.GetInt32(readerLhuta, 8);
                    str.datum_narozeni = GetNullOrData.GetDateTime(readerLhuta, 9);
                    // decimal1 holds the deleted flag as 1 or 0. Any other value, and a null read
                    // with the default of 0, gives false.
                    str.smazano = GetNullOrData.GetDecimal(readerLhuta, 10, 0) == 1;
                    // Only the text "a" sets the flag. Any other value leaves spol_vyziv as new
                    // StrRodPrisl() set it.
                    if (GetNullOrData.GetString(readerLhuta, 11) == "a")
                    {
                        str.spol_vyziv = true;
                    }
                    str.spol_vyziv_od = GetNullOrData.GetDateTime(readerLhuta, 12);
                    str.spol_vyziv_do = GetNullOrData.GetDateTime(readerLhuta, 13);

                    ret.Add(str);
                }

                readerLhuta.Close();
            }

            return ret;
        }

        /// <summary>
        /// Reads the current list, not the "_p" copy.
        /// </summary>
        public static List<StrRodPrisl> GetRodPrisl(int id_poz)
        {
           return  GetRodPrisl(id_poz, false);
        }

        /// <summary>
        /// spol_vyziv is stored as "a" only when it is true. False and null are both stored as
        /// null, so a round trip through GetRodPrisl cannot tell them apart.
        /// </summary>
        public static void InsertRodPrisl(int id_poz, string klic, int id_rod_prisl, string vztah, string jmeno, string prijmeni, string rodne_cislo, DateTime? datum_narozeni, string ulice_trv, string misto_trv, string psc_trv, string rodne_jmeno, bool? spol_vyziv, DateTime? spol_vyziv_od, DateTime? spol_vyziv_do, bool smazano)
        {
            // Values map to columns by position. id_rod_prisl goes to celcislo1, vztah to string1,
            // jmeno to string2, prijmeni to string3, rodne_cislo to string4, ulice_trv to string5,
            // misto_trv to string6, psc_trv to string7, rodne_jmeno to string8, datum_narozeni to
            // datum1, smazano to decimal1, spol_vyziv to string9, and the two dates to datum2 and
            // datum3. GetRodPrisl reads exactly this layout.
            string sqlWf = "insert into workfl_zazn ( id, id_poz, klic, celcislo1, string1,string2, string3, string4, string5, string6, string7, string8, datum1, decimal1, string9, datum2, datum3) values ({0},@id_poz, @klic, @id_rod_prisl,@vztah,@jmeno,@prijmeni,@rodne_cislo,@ulice_trv, @misto_trv,@psc_trv,@rodne_jmeno, @datum_narozeni, @smazano,@spol_vyziv, @spol_vyziv_od, @spol_vyziv_do)";

            var paramSqlWf = new ParametryPrikazu();
            paramSqlWf.Add(new VelmeZo("id_poz", System.Data.DbType.Int32, id_poz));
            paramSqlWf.Add(new VelmeZo("klic", System.Data.DbType.String, klic));
            paramSqlWf.Add(new VelmeZo("id_rod_prisl", System.Data.DbType.Int32, id_rod_prisl));
            paramSqlWf.Add(new VelmeZo("vztah", DbType.String, vztah));
            paramSqlWf.Add(new VelmeZo("jmeno", DbType.String, jmeno));
            paramSqlWf.Add(new VelmeZo("prijmeni", DbType.String, prijmeni));
            paramSqlWf.Add(new VelmeZo("rodne_cislo", DbType.String, rodne_cislo));
            paramSqlWf.Add(new VelmeZo("ulice_trv", DbType.String, ulice_trv));
            paramSqlWf.Add(new VelmeZo("misto_trv", DbType.String, misto_trv));
            paramSqlWf.Add(new VelmeZo("psc_trv", DbType.String, psc_trv));
            paramSqlWf.Add(new VelmeZo("rodne_jmeno", DbType.String, rodne_jmeno));
            paramSqlWf.Add(new VelmeZo("datum_narozeni", DbType.Date, datum_narozeni));
            paramSqlWf.Add(new VelmeZo("smazano", DbType.Int32, smazano ? 1 : 0));
            paramSqlWf.Add(new VelmeZo("spol_vyziv", System.Data.DbType.String, spol_vyziv == true ? "a" : null));
            paramSqlWf.Add(new VelmeZo("spol_vyziv_od", System.Data.DbType.Date, spol_vyziv_od ));
            paramSqlWf.Add(new VelmeZo("spol_vyziv_do", System.Data.DbType.Date, spol_vyziv_do));

            SqlPrikaz.InsertWithSerial(sqlWf, "workfl_zazn", "id", ref paramSqlWf,true);
        }

        /// <summary>
        /// Reads at most one row, the first one returned. With no matching row the freshly built
        /// StrDuchod is returned unchanged. The key is fixed to "duchod", so rows that InsertDuchod
        /// wrote under any other klic are not found here.
        /// </summary>
        public static StrDuchod GetDuchod(int id_poz)
        {
            StrDuchod str;
            str = new StrDuchod();

            string sqlLhuta = "select string1,string2, string3, castka1, datum1  from workfl_zazn  where id_poz=@id_poz and klic=@klic";

            ParametryPrikazu paramSqlLhuta = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_poz), new VelmeZoString("klic", "duchod") };
            using (IDataReader readerLhuta = SqlPrikaz.ExecuteReader(sqlLhuta, paramSqlLhuta))
            {
                if (readerLhuta.Read())
                {
                    string duchod = GetNullOrData.GetString(readerLhuta, 0);

                    // "a" gives true. "n", null or any other text gives false.
                    str.duchod = (duchod == "a" ? true : false);
                    str.druh_duchodu = GetNullOrData.GetString(readerLhuta, 1);
                    str.platce_duchodu = GetNullOrData.GetString(readerLhuta, 2);
                    str.duchod_kc = GetNullOrData.GetDecimal(readerLhuta, 3);
                    str.duchod_od = GetNullOrData.GetDateTime(readerLhuta, 4);
                }

                readerLhuta.Close();
            }

            return str;
        }

        /// <summary>
        /// The bool is stored as the text "a" or "n" in string1, which is the value GetDuchod
        /// checks.
        /// </summary>
        public static void InsertDuchod(int id_poz, string klic, bool duchod, string druh_duchodu, string platce_duchodu, decimal? duchod_kc,DateTime? duchod_od)
        {
            string duch = duchod ? "a" : "n";

            string sqlWf = "insert into workfl_zazn ( id, id_poz, klic, string1,string2, string3, castka1, datum1 ) values ({0},@id_poz, @klic, @string1,@string2, @string3, @castka1, @datum1 )";

            ParametryPrikazu paramSqlWf = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_poz), 
                new VelmeZo("klic", DbType.String, klic),
                new VelmeZo ("string1", DbType.String, duch),
                new VelmeZo ("string2", DbType.String, druh_duchodu),
                new VelmeZo ("string3", DbType.String, platce_duchodu),
                new VelmeZo ("castka1", DbType.Decimal, duchod_kc),
                new VelmeZo ("datum1", DbType.Date, duchod_od)};

            SqlPrikaz.InsertWithSerial(sqlWf, "workfl_zazn", "id", true, paramSqlWf);
        }

        /// <summary>
        /// Reads only the first matching row under the fixed key "zps". zmen_prac_sch is not among
        /// the columns read, so it stays as new StrZps() set it.
        /// </summary>
        public static StrZps GetZps(int id_poz)
        {
            StrZps str;
            str = new StrZps();

            string sqlLhuta = "select string1, datum1, datum2, string2  from workfl_zazn  where id_poz=@id_poz and klic=@klic";

            ParametryPrikazu paramSqlLhuta = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_poz), new VelmeZoString("klic", "zps") };
            using (IDataReader readerLhuta = SqlPrikaz.ExecuteReader(sqlLhuta, paramSqlLhuta))
            {
                if (readerLhuta.Read())
                {
                    string zps = GetNullOrData.GetString(readerLhuta, 0);

                    str.zps = (zps == "a" ? true : false);
                    str.zps_od = GetNullOrData.GetDateTime(readerLhuta, 1);
                    str.zps_do = GetNullOrData.GetDateTime(readerLhuta, 2);
                    str.zps_vymer = GetNullOrData.GetString(readerLhuta, 3);
                }

                readerLhuta.Close();
            }

            return str;
        }


        /// <summary>
        /// zps is stored as "a" or "n" in string1, and the dates go to datum1 and datum2, matching
        /// the indices that GetZps reads.
        /// </summary>
        public static void InsertZps(int id_poz, string klic, bool zps, DateTime? zps_od, DateTime? zps_do, string zps_vymer)
        {
            string zpsStr = zps ? "a" : "n";

            string sqlWf = "insert into workfl_zazn ( id, id_poz, klic, string1, datum1, datum2, string2 ) values ({0},@id_poz, @klic, @string1, @datum1, @datum2, @string2)";

            ParametryPrikazu paramSqlWf = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_poz), 
                new VelmeZo("klic", DbType.String, klic),
                new VelmeZo ("string1", DbType.String, zpsStr),
                new VelmeZo ("datum1", DbType.Date, zps_od),
                new VelmeZo ("datum2", DbType.Date, zps_do),
                new VelmeZo ("string2", DbType.String, zps_vymer)
                };

            SqlPrikaz.InsertWithSerial(sqlWf, "workfl_zazn", "id", true, paramSqlWf);
        }

        /// <summary>
        /// Builds the table from the session list under "vzdelani" or "vzdelani_p". A missing list
        /// gives a table with no rows.
        /// </summary>
        public static DataTable GetVzdelaniMem(bool puvodni)
        {
            string klic = "vzdelani";
            if (puvodni == true)
            {
                klic = klic + "_p";
            }

            List<StrVzdelani> kont = SessionInfo.GetVariable(klic) as List<StrVzdelani>;

            DataTable viewMtKont = CreateTableVzdelani();

            if (kont == null)
            {
                kont = new List<StrVzdelani>();
            }

            foreach (StrVzdelani kontTmp in kont)
            {
                StrVzdelani kont2 = kontTmp;
                // The current view hides entries flagged as deleted. The "_p" view keeps them, so
                // the two views can differ in row count.
                if (puvodni == false && kont2.smazano == true) { continue; }

                System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();

                viewMtKontRow["stupen"] = kont2.stupen;
                viewMtKontRow["obor"] = kont2.obor;
                viewMtKontRow["ved_kval"] = kont2.ved_kval;
                viewMtKontRow["druh_zkousky"] = kont2.druh_zkousky;
                // A missing year is written as DBNull explicitly. The other optional fields are
                // just skipped, which leaves the cell as Rows.Add() created it.
                if (!kont2.rok_ukonc.HasValue) { viewMtKontRow["rok_ukonc"] = System.DBNull.Value; }
                else { viewMtKontRow["rok_ukonc"] = kont2.rok_ukonc;   };
                viewMtKontRow["titul"] = kont2.titul;
                viewMtKontRow["skola"] = kont2.skola;
                viewMtKontRow["zamereni"] = kont2.zamereni;
                if (kont2.id_vzdelani != null) { viewMtKontRow["id_vzdelani"] = kont2.id_vzdelani; }
                if (kont2.kod_oboru_trex != null) { viewMtKontRow["kod_oboru_trex"] = kont2.kod_oboru_trex; }
            }

            return viewMtKont;
        }

        public static DataTable GetVzdelaniMem()
        {
            return GetVzdelaniMem(false);
        }


        /// <summary>
        /// Unlike the other lists, every entry is shown here, whatever its state.
        /// </summary>
        public static DataTable GetJazykyMem(bool puvodni)
        {
            string klic = "jazyky";
            if (puvodni == true)
            {
                klic = klic + "_p";
            }

            List<StrJazyky> kont = SessionInfo.GetVariable(klic) as List<StrJazyky>;
            if (kont == null)
            {
                kont = new List<StrJazyky>();
            }

            DataTable viewMtKont = CreateTableJazyky();
          

            foreach (StrJazyky kontTmp in kont)
            {
                StrJazyky kont2 = kontTmp;

                System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();
                viewMtKontRow["jazyk"] = kont2.jazyk;
                viewMtKontRow["stupen"] = kont2.stupen;
                viewMtKontRow["druh_zkousky"] = kont2.druh_zkousky;
                if (kont2.id_jaz_znal != null) { viewMtKontRow["id_jaz_znal"] = kont2.id_jaz_znal; }

                
            }

            return viewMtKont;
        }

        public static DataTable GetJazykyMem()
        {
            return GetJazykyMem(false);
        }

        /// <summary>
        /// Works like GetVzdelaniMem for the "prubeh" list and also skips deleted entries in the
        /// current view. id is always copied, while the optional fields are copied only when set.
        /// </summary>
        public static DataTable GetPrubehMem(bool puvodni)
        {
            string klic = "prubeh";
            if (puvodni == true)
            {
                klic = klic + "_p";
            }

            List<StrPrubehZam> kont = SessionInfo.GetVariable(klic) as List<StrPrubehZam>;
            if (kont == null)
            {
                kont = new List<StrPrubehZam>();
            }

            DataTable viewMtKont = CreateTablePrubehZam();

            foreach (StrPrubehZam kontTmp in kont)
            {
                StrPrubehZam kont2 = kontTmp;
                if (puvodni == false && kont2.smazano == true) { continue; }

                System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();
                viewMtKontRow["naz_org"] = kont2.naz_org;
                if (kont2.pozice != null) { viewMtKontRow["pozice"] = kont2.pozice; }
                if (kont2.datum_nastupu != null) { viewMtKontRow["datum_nastupu"] = kont2.datum_nastupu; }
                if (kont2.datum_ukonc != null) { viewMtKontRow["datum_ukonc"] = kont2.datum_ukonc; }
                if (kont2.duvod != null) { viewMtKontRow["duvod"] = kont2.duvod; }
                viewMtKontRow["id"] = kont2.id;
                // When obor is set, cislo_skupina is filled from CisVzdelani.SkupinaOboru using
                // obor's string form. An entry without obor leaves both cells unset.
                if (kont2.obor != null) { viewMtKontRow["obor"] = kont2.obor;
                    viewMtKontRow["cislo_skupina"] = CisVzdelani.SkupinaOboru(kont2.obor.ToString());
                }
                if (kont2.pocet_podriz != null) { viewMtKontRow["pocet_podriz"] = kont2.pocet_podriz; }
                if (kont2.popis != null) { viewMtKontRow["popis"] = kont2.popis; }
            }

            return viewMtKont;
        }

        public static DataTable GetPrubehMem()
        {
            return GetPrubehMem(false);
        }

        /// <summary>
        /// Builds the people table from "rod_prisl" or "rod_prisl_p" and skips deleted entries in
        /// the current view. spol_vyziv becomes three cells: spol_vyziv2 keeps the nullable value,
        /// spol_vyziv is a plain bool, and spol_vyziv_text is display text.
        /// </summary>
        public static DataTable GetRodPrislMem(bool puvodni)
        {
            string klic = "rod_prisl";
            if (puvodni == true)
            {
                klic = klic + "_p";
            }

            List<StrRodPrisl> kont = SessionInfo.GetVariable(klic) as List<StrRodPrisl>;
            DataTable viewMtKont = CreateTableRodPrisl();

            if (kont == null)
            {
                kont = new List<StrRodPrisl>();
            }

            foreach (StrRodPrisl kontTmp in kont)
            {
                StrRodPrisl kont2 = kontTmp;
                if (puvodni == false && kont2.smazano == true) { continue; }

                System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();
                if (kont2.id_rod_prisl != null) { viewMtKontRow["id_rod_prisl"] = kont2.id_rod_prisl; }
                viewMtKontRow["vztah"] = kont2.vztah;
                if (kont2.jmeno != null) { viewMtKontRow["jmeno"] = kont2.jmeno; }
                if (kont2.prijmeni != null) { viewMtKontRow["prijmeni"] = kont2.prijmeni; }
                if (kont2.rodne_cislo != null) { viewMtKontRow["rodne_cislo"] = kont2.rodne_cislo; }
                if (kont2.ulice_trv != null) { viewMtKontRow["ulice_trv"] = kont2.ulice_trv; }
                if (kont2.misto_trv != null) { viewMtKontRow["misto_trv"] = kont2.misto_trv; }
                if (kont2.psc_trv != null) { viewMtKontRow["psc_trv"] = kont2.psc_trv; }
                if (kont2.ulice_trv != null) { viewMtKontRow["ulice_trv"] = kont2.ulice_trv; }
                if (kont2.rodne_jmeno != null) { viewMtKontRow["rodne_jmeno"] = kont2.rodne_jmeno; }
                if (kont2.datum_narozeni != null) { viewMtKontRow["datum_narozeni"] = kont2.datum_narozeni; }
                if (kont2.spol_vyziv != null) { viewMtKontRow["spol_vyziv2"] = kont2.spol_vyziv; }
                // The bool cell is true only for true. Null and false both give false, so
                // spol_vyziv2 is the only cell that shows whether a value was given.
                viewMtKontRow["spol_vyziv"] = kont2.spol_vyziv == true;
                // The text is set only when spol_vyziv2 was filled. For example, null leaves
                // spol_vyziv false with no text, while false gives false with the ZmenaTextu
                // result for the [%Ne%] token.
                if (viewMtKontRow["spol_vyziv2"] != DBNull.Value)
                {
                    viewMtKontRow["spol_vyziv_text"] = (kont2.spol_vyziv == true ? WebControlHelperProxy.ZmenaTextu("[%Ano%]") : WebControlHelperProxy.ZmenaTextu("[%Ne%]"));
                }
                if (kont2.spol_vyziv_od != null) { viewMtKontRow["spol_vyziv_od"] = kont2.spol_vyziv_od; }
                if (kont2.spol_vyziv_do != null) { viewMtKontRow["spol_vyziv_do"] = kont2.spol_vyziv_do; }
            }

            return viewMtKont;
        }

        public static DataTable GetRodPrislMem()
        {
            return GetRodPrislMem(false);
        }
    
        /// <summary>
        /// Reads the single key "zahr_poj", which has no "_p" variant, and adds one row per entry,
        /// copying only the fields that are set.
        /// </summary>
        public static DataTable GetZahrPojMem()
        {
            List<StrZahrPoj> kont = SessionInfo.GetVariable("zahr_poj") as List<StrZahrPoj>;
            if (kont == null)
            {
                kont = new List<StrZahrPoj>();
            }

            DataTable viewMtKont = CreateTableZahrPoj();

            foreach (StrZahrPoj kontTmp in kont)
            {
                StrZahrPoj kont2 = kontTmp;

                System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();
                if (kont2.stat != null) { viewMtKontRow["stat"] = kont2.stat; }
                if (kont2.instituce != null) { viewMtKontRow["instituce"] = kont2.instituce; }
                if (kont2.cislo_poj != null) { viewMtKontRow["cislo_poj"] = kont2.cislo_poj; }
                if (kont2.datum_od != null) { viewMtKontRow["datum_od"] = kont2.datum_od; }
                if (kont2.datum_do != null) { viewMtKontRow["datum_do"] = kont2.datum_do; }
            }

            return viewMtKont;
        }

        /// <summary>
        /// Always returns exactly one row. With nothing in the session under "duchod", the row has
        /// duchod false and every other cell unset.
        /// </summary>
        public static DataTable GetDuchodMem()
        {
            DataTable viewMtKont = CreateTableDuchod();
            object kontTmp = SessionInfo.GetVariable("duchod");

            if (kontTmp == null)
            {
                viewMtKont.Rows.Add()["duchod"] = false;
                return viewMtKont;
            }

            // The session value under "duchod" must be a StrDuchod, because the direct cast throws
            // for any other type.
            StrDuchod kont = (StrDuchod)kontTmp;

            System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();
            viewMtKontRow["duchod"] = kont.duchod;
            if (kont.druh_duchodu != null) { viewMtKontRow["druh_duchodu"] = kont.druh_duchodu; }
            if (kont.platce_duchodu != null) { viewMtKontRow["platce_duchodu"] = kont.platce_duchodu; }
            if (kont.duchod_kc != null) { viewMtKontRow["duchod_kc"] = kont.duchod_kc; }
            if (kont.duchod_od != null) { viewMtKontRow["duchod_od"] = kont.duchod_od; }
            

            return viewMtKont;
        }

        /// <summary>
        /// Only entries whose tel_kam and tel_cislo are both non-empty become rows. An entry
        /// missing either one is left out of the table but stays in the session list.
        /// </summary>
        public static DataTable GetKontaktyMem(bool puvodni)
        {
            DataTable viewMtKont = CreateTableKontakty();
            string klic = "kontakty";
            if (puvodni == true)
            {
                klic = klic + "_p";
            }

             List<StrKontakt> kont = SessionInfo.GetVariable(klic) as List<StrKontakt>;
             if (kont == null)
             {
                 kont = new List<StrKontakt>();
             }

            foreach (StrKontakt kontTmp in kont)
            {
                StrKontakt kont2 = kontTmp;

                if (string.IsNullOrEmpty(kont2.tel_cislo) || (string.IsNullOrEmpty(kont2.tel_kam) ))
                {
                    continue;
                }

                System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();
                viewMtKontRow["tel_kam"] = kont2.tel_kam;
                viewMtKontRow["tel_cislo"] = kont2.tel_cislo;
            }

            return viewMtKont;
        }

        /// <summary>
        /// Same single-row rule as GetDuchodMem, for the "zps" key. A missing value gives one row
        /// with zps false, and a value of another type makes the cast throw.
        /// </summary>
        public static DataTable GetZpsMem()
        {
            DataTable viewMtKont = CreateTableZps();
            object kontTmp = SessionInfo.GetVariable("zps");

            if (kontTmp == null)
            {
                viewMtKont.Rows.Add()["zps"] = false;
                return viewMtKont;
            }

            StrZps kont = (StrZps)kontTmp;

            System.Data.DataRow viewMtKontRow = viewMtKont.Rows.Add();
            viewMtKontRow["zps"] = kont.zps;
            if (kont.zps_od != null) { viewMtKontRow["zps_od"] = kont.zps_od; }
            if (kont.zps_do != null) { viewMtKontRow["zps_do"] = kont.zps_do; }
            if (kont.zps_vymer != null) { viewMtKontRow["zps_vymer"] = kont.zps_vymer; }
            if (kont.zmen_prac_sch != null) { viewMtKontRow["zmen_prac_sch"] = kont.zmen_prac_sch; }


            return viewMtKont;
        }

        /// <summary>
        /// Calls the full overload with a null original id, so the record is always appended as a
        /// new entry with an id taken from GetMinId.
        /// </summary>
        public static void SaveVzdelani(string stupen, string obor, bool ved_kval, string druh_zkousky, int? rok_ukonc, string titul, string skola, string zamereni,  string kod_oboru_trex, int id_vzdelani)
        {
            SaveVzdelani(stupen, obor, ved_kval, druh_zkousky, rok_ukonc, titul, skola, zamereni, kod_oboru_trex, null);
        }


        /// <summary>
        /// Edits or adds an entry in the session list under "vzdelani". A non-null original id that
        /// matches an entry replaces that entry at the same index and keeps its id. For example,
        /// with ids [-1, 5] and original 5, index 1 is replaced. With original 7, nothing matches,
        /// so a new entry is appended with a GetMinId id, not 7.
        /// </summary>
        public static void SaveVzdelani(string stupen, string obor, bool ved_kval, string druh_zkousky, int? rok_ukonc, string titul, string skola, string zamereni, string kod_oboru_trex, int? original_id_vzdelani)
        {
            List<StrVzdelani> lstfp = SessionInfo.GetVariable("vzdelani") as List<StrVzdelani>;
            if (lstfp == null)
            {
                lstfp = new List<StrVzdelani>();
            }

            // A fresh object is built even when editing. Any field not set below, such as smazano,
            // therefore takes its value from new StrVzdelani() and not from the replaced entry.
            StrVzdelani fp = new StrVzdelani();

            int nr = -1;
            // pokud jde o editaci existujiciho zaznamu
            if (original_id_vzdelani != null)
            {
                for (int idx = 0; idx < lstfp.Count; idx++)
                {
                    if (lstfp[idx].id_vzdelani == original_id_vzdelani)
                    {
                        nr = idx;
                        break;
                    }
                }
            }

            if (nr > -1)
            {
                fp.id_vzdelani = original_id_vzdelani;
            }
            else
            {
                fp.id_vzdelani = GetMinId(lstfp);
            }
            fp.stupen = stupen;
            fp.obor = obor;
            fp.ved_kval = ved_kval;
            fp.druh_zkousky = druh_zkousky;
            fp.rok_ukonc = rok_ukonc;
            fp.titul = titul;
            fp.skola = skola;
            fp.zamereni = zamereni;
            fp.kod_oboru_trex = kod_oboru_trex;

            if (nr > -1)
            {
                lstfp[nr] = fp;
            }
            else
            {
                lstfp.Add(fp);
            }

            // Only the current key is written, so the "_p" copy stays as it was. When the session
            // had no list, this is what makes the new list visible to GetVzdelaniMem.
            SessionInfo.SetVariable("vzdelani", lstfp);
            

        }

        /// <summary>
        /// Adds a new language entry. With no original id, no existing entry is matched.
        /// </summary>
        public static void SaveJazyky(string jazyk, string stupen, string druh_zkousky)
        {
            SaveJazyky(jazyk, stupen, druh_zkousky, null);
        }
        /// <summary>
        /// Same edit-or-append rule as SaveVzdelani, matched on id_jaz_znal and stored under
        /// "jazyky". The replacing entry is built fresh, with only jazyk, stupen and druh_zkousky
        /// set.
        /// </summary>
        public static void SaveJazyky(string jazyk, string stupen, string druh_zkousky, int? original_id_jaz_znal)
        {
            List<StrJazyky> lstfp = SessionInfo.GetVariable("jazyky") as List<StrJazyky>;
            if (lstfp == null)
            {
                lstfp = new List<StrJazyky>();
            }

            StrJazyky fp = new StrJazyky();

            int nr = -1;
            // pokud jde o editaci existujiciho zaznamu
            if (original_id_jaz_znal != null)
            {
                for (int idx = 0; idx < lstfp.Count; idx++)
                {
                    if (lstfp[idx].id_jaz_znal == original_id_jaz_znal)
                    {
                        nr = idx;
                        break;
                    }
                }
            }

            if (nr > -1)
            {
                fp.id_jaz_znal = original_id_jaz_znal;
            }
            else
            {
                fp.id_jaz_znal = GetMinId(lstfp);
            }
            fp.jazyk = jazyk;
            fp.stupen = stupen;
            fp.druh_zkousky = druh_zkousky;
           
            if (nr > -1)
            {
                lstfp[nr] = fp;
            }
            else
            {
                lstfp.Add(fp);
            }

            SessionInfo.SetVariable("jazyky", lstfp);


        }

        /// <summary>
        /// Contacts are matched by their tel_kam value instead of an id. The fields of the found
        /// entry are assigned through the list indexer, which compiles only for a reference type,
        /// so the stored object itself changes.
        /// </summary>
        public static void SaveKontakty(string tel_kam, string tel_cislo, string original_tel_kam)
        {
            List<AlriDor.Ciselniky.StrKontakt> lstfp = SessionInfo.GetVariable("kontakty") as List<AlriDor.Ciselniky.StrKontakt>;
            if (lstfp == null)
            {
                lstfp = new List<AlriDor.Ciselniky.StrKontakt>();
            }
         
            // FindIndex returns the first entry whose tel_kam equals original_tel_kam. A null
            // original matches an entry whose tel_kam is null.
            int idx = lstfp.FindIndex(aa => aa.tel_kam == original_tel_kam);
             
            if (idx > -1)
            {
                lstfp[idx].tel_kam = tel_kam;
                lstfp[idx].tel_cislo = tel_cislo;
            }
            else
            {
                StrKontakt fp = new StrKontakt();

                fp.tel_cislo = tel_cislo;
                fp.tel_kam = tel_kam;
              
                lstfp.Add(fp);
            }

            SessionInfo.SetVariable("kontakty", lstfp);
        }

        /// <summary>
        /// Passes tel_kam as its own original, so a second save with the same tel_kam overwrites
        /// the number and adds no duplicate. For example, an entry ("X", "123") saved again as
        /// ("X", "456") ends up as ("X", "456").
        /// </summary>
        public static void SaveKontakty(string tel_kam, string tel_cislo)
        {
            SaveKontakty(tel_kam, tel_cislo, tel_kam);
        }
    }
}
