using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Ciselniky;

namespace AlriDor.CSSZ.Ednp
{
    /// <summary>
    /// Data object for the detail rows of one sickness, caregiving or paternity application. Each
    /// detail row carries up to five care periods, which are stored in a separate table through
    /// EdnpZadostPece.
    /// </summary>
    [DataObject]
    public class EdnpZadostUdaje
    {
        /// <summary>
        /// Select - načítá data z DB
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTableEdnpZadostUdaje Select(int id_zadosti, bool prazdny_radek)
        {
            DataTableEdnpZadostUdaje tabulka = new DataTableEdnpZadostUdaje();

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("id_zadosti", id_zadosti, DbType.Int32));

            // Only the first row's nepritomen_od comes from the application header. Each later row
            // starts on the day after the previous row's nepritomen_do, so the rows must be read
            // in poradi order.
            DateTime? od = SqlPrikaz.ExecuteScalar<DateTime?>("select nepritomen_od from ednp_zadost WHERE id_zadosti = @id_zadosti", DateTime.MinValue, ref parametry);

            // The spolecna_kod_vztah column is listed twice in this select. Only the first copy is
            // read by name below.
            string sql = "SELECT id_zadost_detail, id_zadosti, poradi, nepritomen_do," +
                "akce_vznik, akce_trvani, akce_ukonceni, zdroj, vyplneno_dne, obdobi, davka_od, davka_do, vztah_k_osetrovane, duvod_osetrovani, ic_zarizeni, nazev_zarizeni,spolecna_domacnost, spolecna_kod_vztah, je_osamely,v_peci_dite, jinaos_ppm_rp, jinaos_ppm_nec_vol, jinaos_ppm_nemoc, pecoval_celoudobu, spolecna_kod_vztah, stridani, duvod_pece_ppm, dat_predp_porodu, hospital_dite, duvod_otcovske " +
                " FROM ednp_zadost_udaje WHERE id_zadosti = @id_zadosti ORDER BY poradi";

            using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                while (dr.Read())
                {
                    DataRow novy_radek = tabulka.NewRow();
                    novy_radek["id_zadost_detail"] = GetNullOrData.GetDbInt32(dr, "id_zadost_detail");
                    novy_radek["id_zadosti"] = GetNullOrData.GetDbInt32(dr, "id_zadosti");
                    novy_radek["poradi"] = GetNullOrData.GetDbInt32(dr, "poradi");

                    // Flags are stored as "a" for yes and NULL for no. Any value other than "a",
                    // including NULL, becomes false.
                    novy_radek["akce_vznik"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "akce_vznik", true)); ;
                    novy_radek["akce_trvani"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "akce_trvani", true));
                    novy_radek["akce_ukonceni"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "akce_ukonceni", true));

                    novy_radek["nepritomen_od"] = od;
                    novy_radek["nepritomen_do"] = GetNullOrData.GetDbDateTime(dr, "nepritomen_do");
                    // The start date moves on only when the row is a continuation or an ending and
                    // it has an end date. Example: nepritomen_do 10 March gives the next row a
                    // nepritomen_od of 11 March. Otherwise the next row reuses the same start
                    // date.
                    if ((bool)novy_radek["akce_trvani"] || (bool)novy_radek["akce_ukonceni"])
                    {
                        if (novy_radek["nepritomen_do"] is DateTime)
                        {
                            DateTime dat = (DateTime)novy_radek["nepritomen_do"];
                            od = dat.AddDays(1);
                        }
                    }

                    novy_radek["davka_od"] = GetNullOrData.GetDbDateTime(dr, "davka_od");
                    novy_radek["davka_do"] = GetNullOrData.GetDbDateTime(dr, "davka_do");

                    string s = GetNullOrData.GetString(dr, "vztah_k_osetrovane", string.Empty, true);
                    novy_radek["vztah_k_osetrovane"] = s;
                    novy_radek["vztah_k_osetrovane_display"] = CisOseVztahkOsetrovane.Nazev(s);

                    s = GetNullOrData.GetString(dr, "duvod_osetrovani", string.Empty, true);
                    novy_radek["duvod_osetrovani"] = s;
                    novy_radek["duvod_osetrovani_display"] = CisOseDuvodOsetrovani.Nazev(s);

                    novy_radek["ic_zarizeni"] = GetNullOrData.GetDbString(dr, "ic_zarizeni", true);
                    novy_radek["nazev_zarizeni"] = GetNullOrData.GetDbString(dr, "nazev_zarizeni", true);
                    novy_radek["spolecna_domacnost"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "spolecna_domacnost", true));
                    novy_radek["je_osamely"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "je_osamely", true));
                    novy_radek["v_peci_dite"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "v_peci_dite", true));
                    novy_radek["jinaos_ppm_rp"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "jinaos_ppm_rp", true));
                    novy_radek["jinaos_ppm_nec_vol"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "jinaos_ppm_nec_vol", true));
                    novy_radek["jinaos_ppm_nemoc"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "jinaos_ppm_nemoc", true));
                    novy_radek["pecoval_celoudobu"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "pecoval_celoudobu", true));
                    novy_radek["spolecna_kod_vztah"] = GetNullOrData.GetDbInt16(dr, "spolecna_kod_vztah");
                    // The display name is looked up with 0 when the code is NULL, while the stored
                    // value keeps the NULL.
                    novy_radek["spolecna_kod_vztah_display"] = CisDloSpolecnaKodVztah.Nazev(GetNullOrData.GetInt16(dr, "spolecna_kod_vztah", 0));
                    novy_radek["stridani"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "stridani", true));

                    s = GetNullOrData.GetString(dr, "duvod_pece_ppm", string.Empty, true);
                    novy_radek["duvod_pece_ppm"] = s;
                    novy_radek["duvod_pece_ppm_display"] = CisPpmDuvodPece.Nazev(s);
                    novy_radek["dat_predp_porodu"] = GetNullOrData.GetDbDateTime(dr, "dat_predp_porodu");
                    novy_radek["hospital_dite"] = "a" == Convert.ToString(GetNullOrData.GetDbString(dr, "hospital_dite", true));

                    s = GetNullOrData.GetString(dr, "duvod_otcovske", string.Empty, true);
                    novy_radek["duvod_otcovske"] = s;
                    novy_radek["duvod_otcovske_display"] = CisOppDuvodOtcovske.Nazev(s);

                    novy_radek["zdroj"] = GetNullOrData.GetDbString(dr, "zdroj", true);
                    novy_radek["vyplneno_dne"] = GetNullOrData.GetDbDateTime(dr, "vyplneno_dne");
                    tabulka.Rows.Add(novy_radek);
                }
                dr.Close();
            }

            // The care periods are copied into the fixed columns 1 to 5. Any periods beyond the
            // fifth are not shown, and they are lost on the next save, because Insert and Update
            // delete all periods and write back at most five.
            foreach (DataRow row in tabulka.Rows)
            {
                DataTable pece = EdnpZadostPece.Select((int)row["id_zadost_detail"]);
                for (int i = 0; i < pece.Rows.Count && i < 5; i++)
                {
                    row["id_pece" + (i + 1)] = pece.Rows[i]["id"];
                    row["pece_od" + (i + 1)] = pece.Rows[i]["pece_od"];
                    row["pece_do" + (i + 1)] = pece.Rows[i]["pece_do"];
                }
            }

            // The blank row uses id_zadost_detail 0, which InsertOrUpdate treats as a new record.
            // Boolean columns are set to false so the bound controls do not get DBNull.
            if (prazdny_radek)
            {
                DataRow novy_radek = tabulka.NewRow();
                novy_radek["id_zadost_detail"] =0;
                novy_radek["id_zadosti"] = id_zadosti;
                foreach (DataColumn col in tabulka.Columns)
                {
                    // Only Boolean columns get a default value. Every other column stays DBNull.
                    if (col.DataType == typeof(Boolean))
                        novy_radek[col.ColumnName] = false;
                }
                tabulka.Rows.Add(novy_radek);
            }

            return tabulka;
        }

        /// <summary>
        /// Insert - vkládá data do DB
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(out int id_zadost_detail, int id_zadosti, DateTime? nepritomen_do, bool akce_vznik, bool akce_trvani, bool akce_ukonceni, DateTime? davka_od, DateTime? davka_do, string vztah_k_osetrovane, string duvod_osetrovani, string ic_zarizeni, string nazev_zarizeni, bool spolecna_domacnost, bool je_osamely, bool v_peci_dite, bool jinaos_ppm_rp, bool jinaos_ppm_nec_vol, bool jinaos_ppm_nemoc, bool pecoval_celoudobu, short spolecna_kod_vztah, bool stridani, string duvod_pece_ppm, DateTime? dat_predp_porodu, bool hospital_dite, string duvod_otcovske, DateTime? pece_od1, DateTime? pece_do1, DateTime? pece_od2, DateTime? pece_do2, DateTime? pece_od3, DateTime? pece_do3, DateTime? pece_od4, DateTime? pece_do4, DateTime? pece_od5, DateTime? pece_do5)
        {
            // "w" marks the row's source, and vyplneno_dne is reset to today on every save.
            string zdroj = "w";
            DateTime vyplneno_dne = DateTime.Today;

            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("id_zadosti", id_zadosti, DbType.Int32));
            // The next poradi is MAX + 1 and starts at 1 for an application with no rows. Two
            // concurrent inserts can read the same maximum.
            int poradi = SqlPrikaz.ExecuteScalar<int>("SELECT MAX(poradi) FROM ednp_zadost_udaje WHERE id_zadosti = @id_zadosti", 0, ref parametry);
            poradi++;

            // {0} is left for InsertWithSerial to fill with the generated key value.
            string sql = @"INSERT INTO ednp_zadost_udaje(id_zadost_detail, id_zadosti, poradi, nepritomen_do,
akce_vznik, akce_trvani, akce_ukonceni, davka_od, davka_do, vztah_k_osetrovane, duvod_osetrovani, ic_zarizeni, nazev_zarizeni, spolecna_domacnost, je_osamely, v_peci_dite, jinaos_ppm_rp, jinaos_ppm_nec_vol, jinaos_ppm_nemoc, pecoval_celoudobu, spolecna_kod_vztah, stridani, duvod_pece_ppm, dat_predp_porodu, hospital_dite, duvod_otcovske,zdroj, vyplneno_dne)VALUES({0}, @id_zadosti, @poradi, @nepritomen_do, @akce_vznik, @akce_trvani, @akce_ukonceni, @davka_od, @davka_do, @vztah_k_osetrovane, @duvod_osetrovani, @ic_zarizeni, @nazev_zarizeni,  @spolecna_domacnost, @je_osamely, @v_peci_dite, @jinaos_ppm_rp, @jinaos_ppm_nec_vol, @jinaos_ppm_nemoc, @pecoval_celoudobu, @spolecna_kod_vztah, @stridani, @duvod_pece_ppm, @dat_predp_porodu, @hospital_dite, @duvod_otcovske,@zdroj, @vyplneno_dne)";

            parametry.Add(new VelmeZo("poradi", poradi, DbType.Int32));
            parametry.Add(new VelmeZo("nepritomen_do", nepritomen_do, DbType.DateTime));
            parametry.Add(new VelmeZo("akce_vznik", (akce_vznik ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("akce_trvani", (akce_trvani ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("akce_ukonceni", (akce_ukonceni ? "a" : null), DbType.String));

            parametry.Add(new VelmeZo("davka_od", davka_od, DbType.DateTime));
            parametry.Add(new VelmeZo("davka_do", davka_do, DbType.DateTime));
            parametry.Add(new VelmeZo("vztah_k_osetrovane", vztah_k_osetrovane, DbType.String));
            parametry.Add(new VelmeZo("duvod_osetrovani", duvod_osetrovani, DbType.String));
            parametry.Add(new VelmeZo("ic_zarizeni", ic_zarizeni, DbType.String));
            parametry.Add(new VelmeZo("nazev_zarizeni", nazev_zarizeni, DbType.String));
            parametry.Add(new VelmeZo("spolecna_domacnost", (spolecna_domacnost ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("je_osamely", (je_osamely ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("v_peci_dite", (v_peci_dite ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("jinaos_ppm_rp", (jinaos_ppm_rp ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("jinaos_ppm_nec_vol", (jinaos_ppm_nec_vol ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("jinaos_ppm_nemoc", (jinaos_ppm_nemoc ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("pecoval_celoudobu", (pecoval_celoudobu ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("spolecna_kod_vztah", spolecna_kod_vztah, DbType.Int16));
            parametry.Add(new VelmeZo("stridani", (stridani ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("duvod_pece_ppm", duvod_pece_ppm, DbType.String));
            parametry.Add(new VelmeZo("dat_predp_porodu", dat_predp_porodu, DbType.DateTime));
            parametry.Add(new VelmeZo("hospital_dite", (hospital_dite ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("duvod_otcovske", duvod_otcovske, DbType.String));
            parametry.Add(new VelmeZo("zdroj", zdroj, DbType.String));
            parametry.Add(new VelmeZo("vyplneno_dne", vyplneno_dne, DbType.DateTime));

            // The new key is returned through the out parameter before the care periods are
            // written, because they are linked to it.
            id_zadost_detail=SqlPrikaz.InsertWithSerial(sql, "ednp_zadost_udaje", "id_zadost_detail", true, parametry);
            // The care periods are replaced as a whole set. All five slots are passed on,
            // including empty ones, and EdnpZadostPece.Insert decides what to do with null dates.
            EdnpZadostPece.Delete(id_zadost_detail);
            int pece_id;
            EdnpZadostPece.Insert(out pece_id, id_zadost_detail, pece_od1, pece_do1);
            EdnpZadostPece.Insert(out pece_id, id_zadost_detail, pece_od2, pece_do2);
            EdnpZadostPece.Insert(out pece_id, id_zadost_detail, pece_od3, pece_do3);
            EdnpZadostPece.Insert(out pece_id, id_zadost_detail, pece_od4, pece_do4);
            EdnpZadostPece.Insert(out pece_id, id_zadost_detail, pece_od5, pece_do5);
        }

        /// <summary>
        /// Update - aktualizuje data v DB
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void Update(int original_id_zadost_detail, DateTime? nepritomen_do, bool akce_vznik, bool akce_trvani, bool akce_ukonceni, DateTime? davka_od, DateTime? davka_do, string vztah_k_osetrovane, string duvod_osetrovani, string ic_zarizeni, string nazev_zarizeni, bool spolecna_domacnost, bool je_osamely, bool v_peci_dite, bool jinaos_ppm_rp, bool jinaos_ppm_nec_vol, bool jinaos_ppm_nemoc, bool pecoval_celoudobu, short spolecna_kod_vztah, bool stridani, string duvod_pece_ppm, DateTime? dat_predp_porodu, bool hospital_dite, string duvod_otcovske, DateTime? pece_od1, DateTime? pece_do1, DateTime? pece_od2, DateTime? pece_do2, DateTime? pece_od3, DateTime? pece_do3, DateTime? pece_od4, DateTime? pece_do4, DateTime? pece_od5, DateTime? pece_do5)
        {
            string zdroj = "w";
            DateTime vyplneno_dne = DateTime.Today;

            string sql = "UPDATE ednp_zadost_udaje SET " +
                "nepritomen_do = @nepritomen_do " +
                ", akce_vznik = @akce_vznik " +
                ", akce_trvani = @akce_trvani " +
                ", akce_ukonceni = @akce_ukonceni " +
                ", davka_od = @davka_od " +
                ", davka_do = @davka_do " +
                ", vztah_k_osetrovane = @vztah_k_osetrovane " +
                ", duvod_osetrovani = @duvod_osetrovani " +
                ", ic_zarizeni = @ic_zarizeni " +
                ", nazev_zarizeni = @nazev_zarizeni " +
                ", spolecna_domacnost = @spolecna_domacnost " +
                ", je_osamely = @je_osamely " +
                ", v_peci_dite = @v_peci_dite " +
                ", jinaos_ppm_rp = @jinaos_ppm_rp " +
                ", jinaos_ppm_nec_vol = @jinaos_ppm_nec_vol " +
                ", jinaos_ppm_nemoc = @jinaos_ppm_nemoc " +
                ", pecoval_celoudobu = @pecoval_celoudobu" +
                ", spolecna_kod_vztah = @spolecna_kod_vztah" +
                ", stridani = @stridani" +
                ", duvod_pece_ppm = @duvod_pece_ppm" +
                ", dat_predp_porodu = @dat_predp_porodu" +
                ", hospital_dite = @hospital_dite" +
                ", duvod_otcovske = @duvod_otcovske" +
                ",zdroj = @zdroj " +
                ", vyplneno_dne = @vyplneno_dne " +
                "WHERE id_zadost_detail = @original_id_zadost_detail ";

            ParametryPrikazu parametry = new ParametryPrikazu();

            parametry.Add(new VelmeZo("original_id_zadost_detail", original_id_zadost_detail, DbType.Int32));
            parametry.Add(new VelmeZo("nepritomen_do", nepritomen_do, DbType.DateTime));
            parametry.Add(new VelmeZo("akce_vznik", (akce_vznik ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("akce_trvani", (akce_trvani ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("akce_ukonceni", (akce_ukonceni ? "a" : null), DbType.String));

            parametry.Add(new VelmeZo("davka_od", davka_od, DbType.DateTime));
            parametry.Add(new VelmeZo("davka_do", davka_do, DbType.DateTime));
            parametry.Add(new VelmeZo("vztah_k_osetrovane", vztah_k_osetrovane, DbType.String));
            parametry.Add(new VelmeZo("duvod_osetrovani", duvod_osetrovani, DbType.String));
            parametry.Add(new VelmeZo("ic_zarizeni", ic_zarizeni, DbType.String));
            parametry.Add(new VelmeZo("nazev_zarizeni", nazev_zarizeni, DbType.String));
            parametry.Add(new VelmeZo("spolecna_domacnost", (spolecna_domacnost ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("je_osamely", (je_osamely ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("v_peci_dite", (v_peci_dite ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("jinaos_ppm_rp", (jinaos_ppm_rp ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("jinaos_ppm_nec_vol", (jinaos_ppm_nec_vol ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("jinaos_ppm_nemoc", (jinaos_ppm_nemoc ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("pecoval_celoudobu", (pecoval_celoudobu ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("spolecna_kod_vztah", spolecna_kod_vztah, DbType.Int16));
            parametry.Add(new VelmeZo("stridani", (stridani ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("duvod_pece_ppm", duvod_pece_ppm, DbType.String));
            parametry.Add(new VelmeZo("dat_predp_porodu", dat_predp_porodu, DbType.DateTime));
            parametry.Add(new VelmeZo("hospital_dite", (hospital_dite ? "a" : null), DbType.String));
            parametry.Add(new VelmeZo("duvod_otcovske", duvod_otcovske, DbType.String));
            parametry.Add(new VelmeZo("zdroj", zdroj, DbType.String));
            parametry.Add(new VelmeZo("vyplneno_dne", vyplneno_dne, DbType.DateTime));

            SqlPrikaz.ExecuteNonQuery(sql, true, parametry);

            // The care periods are rewritten after the row update. They are deleted and then
            // re-inserted from the five slots, so any slot not passed in is removed.
            EdnpZadostPece.Delete(original_id_zadost_detail);
            int pece_id;
            EdnpZadostPece.Insert(out pece_id, original_id_zadost_detail, pece_od1, pece_do1);
            EdnpZadostPece.Insert(out pece_id, original_id_zadost_detail, pece_od2, pece_do2);
            EdnpZadostPece.Insert(out pece_id, original_id_zadost_detail, pece_od3, pece_do3);
            EdnpZadostPece.Insert(out pece_id, original_id_zadost_detail, pece_od4, pece_do4);
            EdnpZadostPece.Insert(out pece_id, original_id_zadost_detail, pece_od5, pece_do5);
        }

        /// <summary>
        /// InsertOrUpdate -POZOR!!! při nového záznamu se do parametru id_zadost_detail uloží vygenerované ID
        /// při tvorbě - se zadaným id_zadost_detail se použije metoda update()
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Update)]
        public static void InsertOrUpdate (ref int id_zadost_detail, ref int id_zadosti, DateTime? nepritomen_do, bool akce_vznik, bool akce_trvani, bool akce_ukonceni, DateTime? davka_od, DateTime? davka_do, string vztah_k_osetrovane, string duvod_osetrovani, string ic_zarizeni, string nazev_zarizeni, bool spolecna_domacnost, bool je_osamely, bool v_peci_dite, bool jinaos_ppm_rp, bool jinaos_ppm_nec_vol, bool jinaos_ppm_nemoc, bool pecoval_celoudobu, short spolecna_kod_vztah, bool stridani, string duvod_pece_ppm, DateTime? dat_predp_porodu, bool hospital_dite, string duvod_otcovske, DateTime? pece_od1, DateTime? pece_do1, DateTime? pece_od2, DateTime? pece_do2, DateTime? pece_od3, DateTime? pece_do3, DateTime? pece_od4, DateTime? pece_do4, DateTime? pece_od5, DateTime? pece_do5)
        {
            // A value of 0 means a new row, and the generated id is written back through the ref
            // parameter. id_zadosti is passed by ref but is never changed here.
            if (id_zadost_detail == 0)
                Insert(out id_zadost_detail, id_zadosti, nepritomen_do, akce_vznik, akce_trvani, akce_ukonceni, davka_od, davka_do, vztah_k_osetrovane, duvod_osetrovani, ic_zarizeni, nazev_zarizeni, spolecna_domacnost, je_osamely,  v_peci_dite, jinaos_ppm_rp, jinaos_ppm_nec_vol, jinaos_ppm_nemoc, pecoval_celoudobu, spolecna_kod_vztah, stridani, duvod_pece_ppm, dat_predp_porodu, hospital_dite, duvod_otcovske, pece_od1, pece_do1, pece_od2, pece_do2, pece_od3, pece_do3, pece_od4, pece_do4, pece_od5, pece_do5);
            else
                Update(id_zadost_detail, nepritomen_do, akce_vznik, akce_trvani, akce_ukonceni, davka_od, davka_do, vztah_k_osetrovane, duvod_osetrovani, ic_zarizeni, nazev_zarizeni, spolecna_domacnost, je_osamely,  v_peci_dite, jinaos_ppm_rp, jinaos_ppm_nec_vol, jinaos_ppm_nemoc, pecoval_celoudobu, spolecna_kod_vztah, stridani, duvod_pece_ppm, dat_predp_porodu, hospital_dite, duvod_otcovske, pece_od1, pece_do1, pece_od2, pece_do2, pece_od3, pece_do3, pece_od4, pece_do4, pece_od5, pece_do5);
        }

        /// <summary>
        /// Delete - maže data z DB
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int original_id_zadosti, int original_id_zadost_detail)
        {
            // The care periods are deleted before the detail row that they belong to.
            EdnpZadostPece.Delete(original_id_zadost_detail);
            string sql = "DELETE FROM ednp_zadost_udaje WHERE id_zadosti = @original_id_zadosti and id_zadost_detail = @original_id_zadost_detail"; 
            ParametryPrikazu parametry = new ParametryPrikazu();
            parametry.Add(new VelmeZo("original_id_zadosti", original_id_zadosti , DbType.Int32));
            parametry.Add(new VelmeZo("original_id_zadost_detail", original_id_zadost_detail, DbType.Int32));

            SqlPrikaz.ExecuteNonQuery(sql, true, parametry);
        }

        /// <summary>
        /// Deletes every detail row of the application one at a time, together with their care
        /// periods. The rows are read without the blank row so that no delete is issued for id 0.
        /// </summary>
        public static void DeleteAll(int id_zadosti)
        {
            DataTable tabulka = Select(id_zadosti, false);

            foreach (DataRow row in tabulka.Rows)
            {
                int id_zadost_detail = (int)row["id_zadost_detail"];
                Delete(id_zadosti, id_zadost_detail);
            }
        }
    }
}
