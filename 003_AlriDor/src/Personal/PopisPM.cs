/*
 * Serves as a data source for attributes attached to work positions. It reads attribute groups,
 * builds sorted, date-filtered or tree-shaped attribute views for one position, and lists the
 * positions of the employee number captured when the object is created. It passes attribute
 * updates and deletes to AtributyPM after normalising the values and limiting end dates. It also
 * maps a group number to four permission ids, and lists a group's attributes limited to the
 * company of a position. Most public methods carry DataObjectMethod attributes, so data-binding
 * controls can call them directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.PracovniMista;

namespace AlriDor.Personal
{
    /// <summary>
    /// The DataObject attribute lets designer-driven data sources find this class and offer its
    /// Select, Update and Delete methods.
    /// </summary>
    [System.ComponentModel.DataObject()]
    public class PopisPM
    {
        /// <summary>
        /// Copied from Globals.OsCislo once, when the instance is built, so later changes to the
        /// global value do not reach an existing instance.
        /// </summary>
        decimal _osCislo = Globals.OsCislo;

        /// <summary>
        /// A public parameterless constructor lets data-binding controls create the class
        /// themselves.
        /// </summary>
        public PopisPM()
        { }

        #region tabulka atrib_skup

        /// <summary>
        /// vrací skupiny atributů
        /// </summary>       
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable SkupinyAtributu()
        {
            // Ordering by group number fixes the row order here and therefore the order of group
            // nodes built in StromAtributu.
            string prikaz = "SELECT cis_skup_atr, naz_skup_atr FROM atrib_skup ORDER BY cis_skup_atr";
            DataTable tab = new DataTable("skup_atr");
            tab.Columns.Add("cislo", typeof(short));
            tab.Columns.Add("nazev", typeof(string));
            // cely_nazev is display text joining number and name; group 3 named "Xyz" gives "3 -
            // Xyz".
            tab.Columns.Add("cely_nazev", typeof(string));

            using (IDataReader rdr = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (rdr.Read())
                {
                    short cislo = (short)GetNullOrData.GetInt16(rdr, 0);
                    // Trimming keeps stray surrounding spaces out of both nazev and the combined
                    // cely_nazev.
                    string nazev = rdr.GetString(1).Trim();
                    DataRow row = tab.NewRow();
                    row["cislo"] = cislo;
                    row["nazev"] = nazev;
                    row["cely_nazev"] = cislo + " - " + nazev;
                    tab.Rows.Add(row);
                }
                rdr.Close();
            }
            return tab;
        }

        #endregion

        #region tabulka atributy
       
        /// <summary>
        /// pokud casovost_atrib = true zobrazí se i atributy s platnost_do < getdate() (i např. pro účetní období)
        /// </summary>
        /// <param name="idPM"></param>
        /// <param name="skupAtrib"></param>
        /// <param name="casovostAtr"></param>
        /// <returns></returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable Atributy(int idPM, short skupAtrib, bool casovostAtr)
        {
            // The position is loaded as of the current moment, and all attribute selection and
            // filtering is left to PracMisto.Atributy.
            PracMisto pm = new PracMisto(idPM, DateTime.Now, skupAtrib, casovostAtr);
            return pm.Atributy();
        }

        /// <summary>
        /// Loads the sorted attributes with the time flag always false and then reuses casovostAtr
        /// differently: when it is true, rows already ended are dropped. A row whose platnost_do is
        /// yesterday is removed, while one ending today or with no end date stays.
        /// </summary>
        public DataTable AtributySetrizenePlatneABudouci(int idPM, short skupAtrib, bool casovostAtr)
        {
            DataTable tab = AtributySetrizene(idPM, skupAtrib, false);
            if (casovostAtr && tab != null && tab.Rows.Count > 0)
            {
                List<DataRow> platne = tab.AsEnumerable().ToList().FindAll(r => GetNullOrData.GetDateTime(r["platnost_do"]) == null || GetNullOrData.GetDateTime(r["platnost_do"]) >= DateTime.Now.Date);
                // CopyToDataTable throws on an empty sequence, so when nothing remains an empty
                // clone is returned, which keeps the column schema for binding.
                tab = platne.Count > 0 ? platne.CopyToDataTable() : tab.Clone();
            }
            return tab;
        }

        /// <summary>
        /// pokud casovost_atrib = true zobrazí se i atributy s platnost_do < getdate() (i např. pro účetní období)
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable AtributySetrizene(int idPM, short skupAtrib, bool casovostAtr)
        {
            // Rebuilds the table so that each top-level attribute is followed directly by its
            // dependents, which is the order a flat grid needs to show them grouped.
            DataTable atribs = Atributy(idPM, skupAtrib, casovostAtr);
            // Clone copies only the schema, so the result starts empty but accepts the same
            // columns.
            DataTable atribsSetrizene = atribs.Clone();

            // Only rows without a parent are walked here, sorted by name, then start date, then
            // text value. Dependents are pulled in one level deep, so a row whose parent is itself
            // a dependent, or whose parent is not in the table, does not appear in the result.
            foreach (DataRow rowAtrib in atribs.Select("id_nadrizeneho is null", "nazev asc, platnost_od asc, hodnota_text asc"))
            {
                // Values are copied through ItemArray because a DataRow cannot be added to a
                // second table.
                object[] values = rowAtrib.ItemArray;
                atribsSetrizene.Rows.Add(values);
                // A null id means the row can have no dependents in this table, so the lookup
                // below is skipped.
                int? idAtrib = rowAtrib["id"] == DBNull.Value || rowAtrib["id"] == null ? (int?)null : (int?)rowAtrib["id"];
                if (idAtrib.HasValue)
                {
                    // The filter is built by concatenation, for example id 42 gives
                    // "id_nadrizeneho = 42". Dependents come out in Select's default order, with
                    // no explicit sort.
                    foreach (DataRow rowDependent in atribs.Select("id_nadrizeneho = " + idAtrib))
                    {
                        values = rowDependent.ItemArray;
                        atribsSetrizene.Rows.Add(values);
                    }
                }
            }
            return atribsSetrizene;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public NVTree StromAtributu(int idPM, bool casovostAtr)
        {
            // Builds a two-level tree: one node per attribute group, named by cely_nazev, with
            // that group's attributes hung beneath it as a hierarchy linked by id and
            // id_nadrizeneho. Atributy is queried once per group, and a group node is added even
            // when the group contributes no attributes.
            NVTree root = new NVTree();
            foreach (DataRow skupAtr in this.SkupinyAtributu().Rows)
            {
                NVNode child = new NVNode();
                // The direct cast works because SkupinyAtributu creates the cislo column as short.
                short skupAtrib = (short)skupAtr["cislo"];
                child.Data["nazev"] = skupAtr["cely_nazev"];
                NVTree strom = NVTree.TableToHierarchy(Atributy(idPM, skupAtrib, casovostAtr), "id", "id_nadrizeneho", "");
                child.Children.AddRange(strom.Nodes);
                root.Nodes.Add(child);
            }
            return root;
        }

        #endregion

        #region Tabulka prac_mista

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable PracMistaZamestnance()
        {
            // Only id and nazev columns are created, which is the pair a selection list binds to.
            DataTable tab = new DataTable();
            tab.Columns.Add("id", typeof(int));
            tab.Columns.Add("nazev", typeof(string));
            // Positions come from the employee number captured at construction.
            // PracMisto.CelyNazev is called once per position to build its display name.
            foreach (int idPm in PracMista.ZamPM(_osCislo))
            {
                DataRow row = tab.NewRow();
                row["id"] = idPm;
                row["nazev"] = PracMisto.CelyNazev(idPm);
                tab.Rows.Add(row);
            }
            return tab;
        }

        #endregion

        #region Tabulka atributy_pm

        /// <summary>
        /// update atributu, pokud máme PM_EditHist=n omezíme editaci platnosti atributů pro nastavení do minulosti
        /// </summary>       
        /// <param name="original_cislo">číslo atributu</param>
        /// <param name="original_id">identifikační číslo atributu</param>
        /// <param name="idPM">identifikační číslo pracovního místa</param>
        /// <param name="hodnota"></param>
        /// <param name="original_platnost_do">aktualní hodnota platnosti do</param>
        /// <param name="platnost_od"></param>
        /// <param name="platnost_do"></param>
        /// <returns>0 = kód OK</returns>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
        public int UpdateAtribut(int idPM, int original_cislo, int original_id, int original_id_original, DateTime? original_platnost_do, string hodnota, string hodnota_text, DateTime? platnost_od, DateTime? platnost_do, bool pripojit_b, string dedeni, short original_dat_typ_atr, ref string ErrorMessage)
        {
            // The boolean is passed on as a 1/0 flag in the popis argument of AtributyPM.Update.
            short popis = pripojit_b ? (short)1 : (short)0;
            // Null values are turned into empty strings first. The dedeni check below must run
            // after this so that it can still force both values to null.
            hodnota = (hodnota == null ? string.Empty : hodnota);
            hodnota_text = (hodnota_text == null ? string.Empty : hodnota_text);
            // With dedeni "d", both values are sent as null rather than empty strings.
            if (dedeni == "d")
            {
                hodnota = null;
                hodnota_text = null;
            }

            // The end-date limit applies only when parameter PM_EditHist is "n", the end date was
            // actually changed, and the new one is not null. Clearing the end date therefore
            // always passes.
            if (Parametry.ParametrCti("PM_EditHist") == "n" && original_platnost_do != platnost_do && platnost_do != null)
            {
                // Zakázat nastavení platnost do v minulosti než je datum záznamu.
                if (platnost_do < DateTime.Now.Date)
                {
                    // A past end date is not rejected but moved to today: an entry of yesterday is
                    // saved as today. A translated message is appended to ErrorMessage and the
                    // update still goes ahead.
                    platnost_do = DateTime.Now.Date;
                    ErrorMessage += Obecne.ReadGlobalResource.ZmenaTextu("[%Platnost do nesmí být změněna na menší hodnotu než dnešní datum%]");
                }
            }

            // Only for data type 5 is hodnota_text passed to the update; for every other type that
            // argument is null.
            if (original_dat_typ_atr == 5)
            {
                // The row is identified by position, attribute number and original_id_original;
                // the result is the AtributyPM.Update code, where 0 means success.
                return AtributyPM.Update(idPM, original_cislo, original_id_original, hodnota, platnost_od, platnost_do, popis, hodnota_text, ref ErrorMessage);
            }
            return AtributyPM.Update(idPM, original_cislo, original_id_original, hodnota, platnost_od, platnost_do, popis, null, ref ErrorMessage);
        }

        #endregion

        #region update (atribut)

        /// <summary>
        /// pro odstranění atributu z pracovního místa
        /// </summary>       
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
        public int DeleteAtribut(int idPM, int original_cislo, int original_id_original, ref string ErrorMessage)
        {
            // Deletion uses the same key as the update (position, attribute number,
            // original_id_original), and messages come back through ErrorMessage.
            return AtributyPM.Delete(idPM, original_cislo, original_id_original, ref ErrorMessage);
        }

        #endregion


        /// <summary>
        /// Zjistí id práv pro skupinu atributů dle hlášení ZDP0142 BI: Karta zaměstnance - Atributy - Karty
        /// </summary>
        /// <param name="cis_skup_atr">číslo skupiny atributů</param>
        /// <param name="id_prava_prohlizeni">int id práva pro prohlížení</param>
        /// <param name="id_prava_editace">int id práva pro editaci všech zaměstnanců</param>
        /// <param name="id_prava_editace_vlastni">int id práva pro editaci vlastní</param>
        /// <param name="id_prava_sestava">int id práva pro sestavu</param>
        /// <returns>bool se True pokud bylo nalezeno přiřezené id práv</returns>
        public static bool IdPravaSkupinyAtributu(Int16 cis_skup_atr, out Int32 id_prava_prohlizeni, out Int32 id_prava_editace, out Int32 id_prava_editace_vlastni, out Int32 id_prava_sestava)
        {
            // A fixed lookup from attribute group number to the ids of its view, edit-all,
            // edit-own and report permissions; group 14, for example, yields 379, 380, 381 and
            // 382. Numbers without a case, such as 13 or 15 to 19, set all four to 0 and return
            // false, so callers should test the return value before using the ids.
            switch (cis_skup_atr)
            {
                case 1:// Vzdělání
                    id_prava_prohlizeni = 116;
                    id_prava_editace = 132;
                    id_prava_editace_vlastni = 244;
                    id_prava_sestava = 263;
                    return true;
                case 2:// Pracovní úvazek
                    id_prava_prohlizeni = 117;
                    id_prava_editace = 133;
                    id_prava_editace_vlastni = 245;
                    id_prava_sestava = 264;
                    return true;
                case 3:// Odměňování
                    id_prava_prohlizeni = 118;
                    id_prava_editace = 134;
                    id_prava_editace_vlastni = 246;
                    id_prava_sestava = 265;
                    return true;
                case 4:// Fond pracovní doby
                    id_prava_prohlizeni = 119;
                    id_prava_editace = 135;
                    id_prava_editace_vlastni = 247;
                    id_prava_sestava = 266;
                    return true;
                case 5:// Zdravotní pojištění zaměstnance
                    id_prava_prohlizeni = 120;
                    id_prava_editace = 136;
                    id_prava_editace_vlastni = 248;
                    id_prava_sestava = 267;
                    return true;
                case 6:// Zdravotní pojištění zaměstnavatele
                    id_prava_prohlizeni = 121;
                    id_prava_editace = 137;
                    id_prava_editace_vlastni = 249;
                    id_prava_sestava = 268;
                    return true;
                case 7:// Sociální pojištění
                    id_prava_prohlizeni = 122;
                    id_prava_editace = 138;
                    id_prava_editace_vlastni = 250;
                    id_prava_sestava = 269;
                    return true;
                case 8:// Důchodové připojištění a penzijní připojištění
                    id_prava_prohlizeni = 123;
                    id_prava_editace = 139;
                    id_prava_editace_vlastni = 251;
                    id_prava_sestava = 270;
                    return true;
                case 9:// Stravování
                    id_prava_prohlizeni = 124;
                    id_prava_editace = 140;
                    id_prava_editace_vlastni = 252;
                    id_prava_sestava = 271;
                    return true;
                case 10:// Ostatní
                    id_prava_prohlizeni = 125;
                    id_prava_editace = 141;
                    id_prava_editace_vlastni = 253;
                    id_prava_sestava = 272;
                    return true;
                case 11:// Vstup a výstup zaměstnance
                    id_prava_prohlizeni = 126;
                    id_prava_editace = 142;
                    id_prava_editace_vlastni = 254;
                    id_prava_sestava = 273;
                    return true;
                case 12:// Pro ceníky:
                    id_prava_prohlizeni = 127;
                    id_prava_editace = 143;
                    id_prava_editace_vlastni = 255;
                    id_prava_sestava = 274;
                    return true;
                case 14:// HK - Úvazek
                    id_prava_prohlizeni = 379;
                    id_prava_editace = 380;
                    id_prava_editace_vlastni = 381;
                    id_prava_sestava = 382;
                    return true;
                case 20:// Pojištění invalidity:
                    id_prava_prohlizeni = 128;
                    id_prava_editace = 144;
                    id_prava_editace_vlastni = 256;
                    id_prava_sestava = 275;
                    return true;
                case 21:// Uživatelské
                    id_prava_prohlizeni = 129;
                    id_prava_editace = 145;
                    id_prava_editace_vlastni = 257;
                    id_prava_sestava = 276;
                    return true;
                case 22:// Mapování
                    id_prava_prohlizeni = 130;
                    id_prava_editace = 146;
                    id_prava_editace_vlastni = 258;
                    id_prava_sestava = 277;
                    return true;
                case 23:// Uživatelská jednoduchá
                    id_prava_prohlizeni = 131;
                    id_prava_editace = 147;
                    id_prava_editace_vlastni = 259;
                    id_prava_sestava = 278;
                    return true;
                default:// Bez práv
                    id_prava_prohlizeni = 0;
                    id_prava_editace = 0;
                    id_prava_editace_vlastni = 0;
                    id_prava_sestava = 0;
                    return false;
            }
        }


        #region TDD


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<TddAtributy> TDD_insert_artibuty(Int16 cis_skup_atr)
        {
            // Passes a null position id. The company filter below is then applied only if the
            // lookup for that null id still returns a company.
            return TDD_insert_artibuty(cis_skup_atr, null);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public List<TddAtributy> TDD_insert_artibuty(Int16 cis_skup_atr, Int32? id_pracmist)
        {
            // One parameter collection serves both queries; each query uses only the parameters it
            // names.
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("cis_skup_atr", cis_skup_atr));
            par.Add(new VelmeZo("id_pracmist", id_pracmist, DbType.Int32));

            // Attributes with propojeno_s set are left out, so only unlinked attributes of the
            // group are offered.
            System.Data.DataTable tabAtribs = SqlPrikaz.ExecuteCommand("SELECT cis_atributu, naz_atributu, pro_podniky FROM atributy WHERE cis_skup_atr = @cis_skup_atr AND propojeno_s IS NULL", true, ref par);
            // The names are replaced in place with their translations before the rows are turned
            // into objects.
            Obecne.Slovnik.GetPreklad(ref tabAtribs, "naz_atributu");

            // převod na list kvůli omezení zobrazení jen na vybrané podniky
            Int32? id_podniku = SqlPrikaz.ExecuteScalar<Int32?>("SELECT id_podniku FROM prac_mist WHERE id_pracmist = @id_pracmist", ref par);
            // The selected column names match the TddAtributy property names, which is what the
            // conversion to the list relies on.
            List<TddAtributy> lstTddAtributy = tabAtribs.ToList<TddAtributy>();
            if (id_podniku != null)
            {
                // An empty pro_podniky means the attribute is offered to every company. Otherwise
                // it is read as a comma-separated list of ids, and both sides are wrapped in
                // commas so that only whole ids match: company 2 matches "1,2" but not "12,20".
                lstTddAtributy = lstTddAtributy.FindAll(x => string.IsNullOrEmpty(x.pro_podniky) || ("," + x.pro_podniky + ",").Contains("," + id_podniku.ToString() + ","));
            }

            return lstTddAtributy;
        }


        /// <summary>
        /// Row shape returned by TDD_insert_artibuty. Property names and types follow the columns
        /// of its SELECT, and the parameterless constructor allows creation during list conversion.
        /// </summary>
        public class TddAtributy
        {
            public short cis_atributu { get; set; }
            public string naz_atributu { get; set; }
            public string pro_podniky { get; set; }
            public TddAtributy() { }
        }

        #endregion
    }
}
