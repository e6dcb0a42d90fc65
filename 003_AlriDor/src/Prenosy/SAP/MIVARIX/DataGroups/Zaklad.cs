/*
 * Builds the Zaklad group (number 1) of basic personal data: one row per employment relationship
 * from GetSpolecnaDataPPV, with no further queries. Most columns are copied from the row, and
 * MASSG and PERSG are constants. TITEL, NAMZU and FAMST pass through GetValue with their
 * TypCiselniku tables, and ANRED and GBDAT are derived from rodne_cislo through
 * Funkce.F_RodneCislo. PERSK comes from the rule chain in _GetOkruhPracovniku.
 */
using System;
using System.Text;
using System.Data;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Prenosy.SAP.MIVARIX.DataGroups
{
    /// <summary>
    /// Základní údaje
    /// </summary>
    public class Zaklad : ExportData
    {
        public Zaklad(string aExportDirectory, string aLogFileName)
            : base(aExportDirectory, aLogFileName)
        {
        }

        /// <summary>Číslo skupiny datových souborů z aplikace GetMIVARIX</summary>
        public override short CisloSkupiny
        {
            get { return 1; }
        }

        /// <summary>Název skupiny datových souborů</summary>
        public override string NazevSkupiny
        {
            get { return "Zaklad"; }
        }

        /// <summary>Získá data pro export</summary>
        public override DataTable GetData()
        {
            DataTable lData = new DataTable("Zaklad");
            lData.Columns.Add("PERNR", typeof(decimal));
            lData.Columns.Add("CIPPV", typeof(short));
            lData.Columns.Add("BEGDA", typeof(DateTime));
            lData.Columns.Add("MASSG", typeof(string));
            lData.Columns.Add("KOSTL", typeof(string));
            lData.Columns.Add("PERSG", typeof(string));
            lData.Columns.Add("PERSK", typeof(string));
            lData.Columns.Add("ANRED", typeof(string));
            lData.Columns.Add("NACHN", typeof(string));
            lData.Columns.Add("VORNA", typeof(string));
            lData.Columns.Add("NAME2", typeof(string));
            lData.Columns.Add("TITEL", typeof(string));
            lData.Columns.Add("NAMZU", typeof(string));
            lData.Columns.Add("PERID", typeof(string));
            lData.Columns.Add("GBDAT", typeof(DateTime));
            lData.Columns.Add("GBORT", typeof(string));
            lData.Columns.Add("NATIO", typeof(string));
            lData.Columns.Add("FAMST", typeof(string));
            lData.Columns.Add("GBLND", typeof(string));
            lData.Columns.Add("ANZKD", typeof(int));
            lData.Columns.Add("ACTIV", typeof(short));
            // načtu data
            //inicializace
            DataTable lSpolecnaDataPPV = GetSpolecnaDataPPV();
            foreach (DataRow _RowPPV in lSpolecnaDataPPV.Rows)
            {
                DataRow lDataRow = lData.NewRow();
                string lRodneCislo = GetNullOrData.GetString(_RowPPV["rodne_cislo"]);
                decimal lOsCislo = GetNullOrData.GetDecimal(_RowPPV["os_cislo"], 0);
                short lCisloPom = GetNullOrData.GetInt16(_RowPPV["cislo_pom"], -1);
                DateTime lDatumVystupu = GetNullOrData.GetDateTime(_RowPPV["datum_vystupu"], DateTime.MinValue);

                string lOkruhPracovniku = _GetOkruhPracovniku(_RowPPV);

                lDataRow["PERNR"] = lOsCislo;
                lDataRow["CIPPV"] = lCisloPom;
                lDataRow["BEGDA"] = _RowPPV["datum_zahajeni"];
                // MASSG "90" and PERSG "K" are the same for every row.
                lDataRow["MASSG"] = "90";
                lDataRow["KOSTL"] = _RowPPV["prac_str"];
                lDataRow["PERSG"] = "K";
                lDataRow["PERSK"] = lOkruhPracovniku;
                lDataRow["ANRED"] = _GetOsloveni(lRodneCislo);
                lDataRow["NACHN"] = _RowPPV["prijmeni"];
                lDataRow["VORNA"] = _RowPPV["jmeno"];
                lDataRow["NAME2"] = _RowPPV["rodne_jmeno"];
                // Each GetValue call gets the raw value, the person keys, a TypCiselniku table and
                // the target column name.
                lDataRow["TITEL"] = GetValue(_RowPPV["titul"], lOsCislo, lCisloPom, TypCiselniku.C4, "TITEL");
                lDataRow["NAMZU"] = GetValue(_RowPPV["titul_za"], lOsCislo, lCisloPom, TypCiselniku.C5, "NAMZU");
                // The same rodne_cislo feeds PERID, ANRED and GBDAT.
                lDataRow["PERID"] = lRodneCislo;
                lDataRow["GBDAT"] = _GetDatumNarozeni(lRodneCislo);
                lDataRow["GBORT"] = _RowPPV["misto_narozeni"];
                lDataRow["NATIO"] = _RowPPV["st_obcanstvi"];
                lDataRow["FAMST"] = GetValue(_RowPPV["rodin_stav"], lOsCislo, lCisloPom, TypCiselniku.C6, "FAMST");
                lDataRow["GBLND"] = _RowPPV["stat_nar"];
                lDataRow["ANZKD"] = _RowPPV["deti_pro_duch"];
                lDataRow["ACTIV"] = _RowPPV["stav"];



                lData.Rows.Add(lDataRow);
            }

            return lData;
        }

        /// <summary>Oslovení zaměstnance</summary>
        private string _GetOsloveni(string aRodneCislo)
        {
            string lOsloveni = string.Empty;
            // A null or empty rodne_cislo yields an empty salutation; otherwise F_RodneCislo.Zena
            // chooses "Paní" or "Pan".
            if (!string.IsNullOrEmpty(aRodneCislo))
            {
                lOsloveni = Funkce.F_RodneCislo.Zena(aRodneCislo) ? "Paní" : "Pan";
            }
            return lOsloveni;
        }

        /// <summary>Datum narození</summary>
        private DateTime _GetDatumNarozeni(string aRodneCislo)
        {
            // Unlike _GetOsloveni, this passes the value on without an empty check.
            return Funkce.F_RodneCislo.DatumNarozeni(aRodneCislo);
        }
        /// <summary>
        /// Derives PERSK by applying rules in order, starting from "01", with each later match
        /// overwriting the earlier one. The resulting precedence is prac_kateg 42 giving "03", then
        /// the typ_mzdy and druh_pom pairs, then a druh_duchodu ending in "13" giving "07", then
        /// skup_prac "14" giving "13" or "16". Example: skup_prac "14", typ_mzdy 1 and druh_pom "5"
        /// give "13" and then "62", and adding prac_kateg 42 makes it "03".
        /// </summary>
        public string _GetOkruhPracovniku(DataRow aRow)
        {
            string lSkupPrac = GetNullOrData.GetString(aRow["skup_prac"]);
            // A null prac_kateg or typ_mzdy falls back to -1, which triggers none of the rules
            // below.
            int lPracKategorie = GetNullOrData.GetInt32(aRow["prac_kateg"], -1);
            string lDruhDuchodu = GetNullOrData.GetString(aRow["druh_duchodu"]);
            string lPracStr = GetNullOrData.GetString(aRow["prac_str"]);
            string lDruhPom = GetNullOrData.GetString(aRow["druh_pom"]);
            int lTypMzdy = GetNullOrData.GetInt32(aRow["typ_mzdy"], -1);

            string lOkruhPracovniku = "01"; // default

            // prac_str "9999999" splits skup_prac "14" between "16" and "13".
            if ((lSkupPrac == "14") && (lPracStr != "9999999"))
                lOkruhPracovniku = "13";
            if ((lSkupPrac == "14") && (lPracStr == "9999999"))
                lOkruhPracovniku = "16";

            // The null-conditional operator lets a null druh_duchodu skip this rule, since the
            // comparison then sees null.
            if (lDruhDuchodu?.Right(2) == "13")
                lOkruhPracovniku = "07";
            // typ_mzdy 0 or 7 maps druh_pom 5 or 7 to "60" and 4 or 6 to "61", while typ_mzdy 1 or
            // 6 gives "62" and "63". Other druh_pom values keep the earlier result.
            if (lTypMzdy == 0 || lTypMzdy == 7)
            {
                if (lDruhPom == "5" || lDruhPom == "7") lOkruhPracovniku = "60";
                if (lDruhPom == "4" || lDruhPom == "6") lOkruhPracovniku = "61";
            }
            else if (lTypMzdy == 1 || lTypMzdy == 6)
            {
                if (lDruhPom == "5" || lDruhPom == "7") lOkruhPracovniku = "62";
                if (lDruhPom == "4" || lDruhPom == "6") lOkruhPracovniku = "63";
            }
            // prac_kateg 42 is checked last and so overrides every earlier rule.
            if (lPracKategorie == 42)
                lOkruhPracovniku = "03";

            return lOkruhPracovniku;
        }
    }
}
