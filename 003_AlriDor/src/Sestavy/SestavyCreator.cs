using System;
using System.Data;
using System.ComponentModel;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Vytváří data pro ObjectDataSource
    /// </summary>
    [DataObject]
    public class SestavyCreator
    {
        /// <summary>
        /// Supplies the report list for an ObjectDataSource select. skupiny is a comma-separated
        /// list of id prefixes; jenJedna, when given, replaces it with one exact id. The catalogue
        /// of eight reports is fixed in code, with viewIndex 1 for per004 and sip001 and 0 for the
        /// rest. Example: skupiny "dch,sip" returns dch001, dch002 and sip001 in that order.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamSestav(string skupiny, string jenJedna)
        {
            string[] skupiny_kus = new string[] { };
            if (skupiny != null) skupiny_kus = skupiny.Split(',');
            if (!string.IsNullOrEmpty(jenJedna))
            {
                skupiny_kus = new string[1];
                skupiny_kus[0] = jenJedna;
            }
            DataTable dtSestavy = new DataTable();
            dtSestavy.Columns.Add("id", typeof (string));
            dtSestavy.Columns.Add("nazev", typeof (string));
            dtSestavy.Columns.Add("viewIndex", typeof (Int32));
            // Clone copies the columns but no rows, so the filtered result keeps the same schema.
            DataTable dtSestavyBunka = dtSestavy.Clone();
            DataRow rNepriomenova_prit = dtSestavy.Rows.Add();
            rNepriomenova_prit["id"] = "dch001";
            rNepriomenova_prit["nazev"] = "Plánované směny";
            rNepriomenova_prit["viewIndex"] = 0;
            DataRow rNastaveneSmOsoby = dtSestavy.Rows.Add();
            rNastaveneSmOsoby["id"] = "dch002";
            rNastaveneSmOsoby["nazev"] = "Zaměstnanci - kalendáře";
            rNastaveneSmOsoby["viewIndex"] = 0;
            DataRow rZbyvajiciDov = dtSestavy.Rows.Add();
            rZbyvajiciDov["id"] = "per001";
            rZbyvajiciDov["nazev"] = "Zbývající dovolená";
            rZbyvajiciDov["viewIndex"] = 0;
            DataRow rPrehledNepritom = dtSestavy.Rows.Add();
            rPrehledNepritom["id"] = "per002";
            rPrehledNepritom["nazev"] = "Přehled nepřítomností";
            rPrehledNepritom["viewindex"] = 0;
            DataRow rPrehledTarifu = dtSestavy.Rows.Add();
            rPrehledTarifu["id"] = "per003";
            rPrehledTarifu["nazev"] = "Přehled tarifů";
            rPrehledTarifu["viewindex"] = 0;
            DataRow rSouhrnNakladu = dtSestavy.Rows.Add();
            rSouhrnNakladu["id"] = "per004";
            rSouhrnNakladu["nazev"] = "Souhn nákladů na zam.";
            rSouhrnNakladu["viewindex"] = 1;
            DataRow rPodilMuzuZen = dtSestavy.Rows.Add();
            rPodilMuzuZen["id"] = "per005";
            rPodilMuzuZen["nazev"] = "Podíl mužů a žen.";
            rPodilMuzuZen["viewindex"] = 0;
            DataRow rPerNakladyJednotlvaci = dtSestavy.Rows.Add();
            rPerNakladyJednotlvaci["id"] = "sip001";
            rPerNakladyJednotlvaci["nazev"] = "Souhrn nákladů na jednotlivé zaměstnance";
            rPerNakladyJednotlvaci["viewindex"] = 1;
            // There are no group names only when skupiny is null and jenJedna is empty; the full
            // catalogue is then returned.
            if (skupiny_kus.Length == 0) return dtSestavy;
            foreach (string skupina in skupiny_kus)
            {
                DataRow[] drSestava;
                // Group names become id prefixes with the '*' wildcard of DataTable.Select and are
                // not trimmed: "dch, per" matches the dch rows but nothing for " per". An empty
                // skupiny string yields one empty name, which matches every row.
                if (string.IsNullOrEmpty(jenJedna)) drSestava = dtSestavy.Select("id LIKE '" + skupina + "*'");
                else drSestava = dtSestavy.Select("id='" + skupina + "'");
                // Rows are copied value by value, so a group listed twice, or overlapping
                // prefixes, add the same report more than once.
                foreach (DataRow dRow in drSestava)
                {
                    DataRow drBunka = dtSestavyBunka.NewRow();
                    drBunka.ItemArray = dRow.ItemArray;
                    dtSestavyBunka.Rows.Add(drBunka);
                }
            }
            return dtSestavyBunka;
        }
    }
}
