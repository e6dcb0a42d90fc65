/*
 * Lists requests for the SeznamPozadavku group, with insert and update turned off. It builds the
 * result through PozadavekSeznam.Retrieve instead of the base SQL. GetData reads each of the
 * twelve allowed options into a local filter value and keeps a default when an option is absent.
 * It then renames the database columns to API names and adds the computed columns Storno and
 * CelkovaDoba, plus Expiroval when it is needed. Last, it drops the helper column storno_info. The
 * computed columns may cost extra lookups per request row.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PriveNor.Pickslist;
using AlriDor.Pozadavky;
using DataRow = AlriDor.PriveNor.InputData.DataRow;

namespace AlriDor.PriveNor.DataGroups
{
    /// <summary>
    /// Třída reprezentující vstup a výstup dat pro skupinu dat SeznamPozadavku.
    /// Tato skupina zobrazuje seznam žádostí.
    /// 
    /// Při OperationType.Select je výstup Datatable, která obsahuje požadavky, mimo jiné se sloupci
    /// 
    ///         OsCislo, 
    ///         IdPoz, 
    ///         Typ, 
    ///         DatumOd, 
    ///         DatumDo, 
    ///         Typp, 
    ///         Text, 
    ///         Datum,
    ///         VyriditDo, 
    ///         FazePosl,
    ///         FazeAkt,
    ///         ObdobiOd, 
    ///         ObdobiDo,
    /// </summary>
    public class SeznamPozadavku : DataWrite
    {
        private APIType _APIType;

        public SeznamPozadavku(APIType aAPIType) : base(aAPIType)
        {
            this._APIType = aAPIType;
            // These twelve option names are the ones GetData reads below.
            base.AllowedOptionsForGetData = new List<string>() { "IdPozadavku", "OsCisla","PozadavkyTypy", "PozadavkyStavy", "PozadavkyZadatel", "PozadavkyRozsah", "DatumOd", "DatumDo", "ObdobiOd", "ObdobiDo", "PozadavkyOsCisloZpr", "PozadavkySysStavy" };
            this.CanBeInsert = false;
            this.CanBeUpdate = false;
        }

        public override List<string> KeyColumns => new List<string>();

        public override List<string> SerialColumns => new List<string>();

        public override List<string> InitialValues => new List<string>();

        public override string ItemGroup => "SeznamPozadavku";

        public override List<string> NoUpdateColumns => new List<string> { "id_poz", "os_cislo", "cislo_pom" };

        protected override System.Data.DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            // Absent options keep these defaults: 0 for the request id, empty strings for the text
            // filters, 0 for the handler number, and a range from 1900 to 2100 for both date
            // pairs. All of them go to Retrieve unchanged.
            int idPozprav = 0;
            string typyPozadavku = string.Empty;
            string stavyPozadavku = string.Empty;
            string zadatel = string.Empty;
            string rozsah = string.Empty;
            string sysStav = string.Empty;
            DateTime obdobiOd = new DateTime(1900, 1, 1);
            DateTime obdobiDo = new DateTime(2100, 1, 1);
            DateTime datumOd = new DateTime(1900, 1, 1);
            DateTime datumDo = new DateTime(2100, 1, 1);
            string osCisloDefinovana = string.Empty;
            decimal osCisloZpracovatele = 0;


            // Supplies true for the PozadavkySeznamUseExtCall setting when the configuration does
            // not contain it.
            if (ConfigurationManager.AppSettings["PozadavkySeznamUseExtCall"] == null)
            {
                ConfigurationManager.AppSettings.Set("PozadavkySeznamUseExtCall", "true");
            }

            // Casting a null option is allowed, so the null check can come after the cast. The
            // same pattern repeats for each option below.
            object ooOsCisla = Options.GetOption("OsCisla", false);
            Options.OsCisla osCisla = (Options.OsCisla)ooOsCisla;
            if (ooOsCisla != null)
            {
                osCisloDefinovana = osCisla.GetValue<string>();
            }

            Options.IdPozadavku idPozadavku = (Options.IdPozadavku)Options.GetOption("IdPozadavku", false);
            if (idPozadavku != null)
            {
                idPozprav = idPozadavku.GetValue<int>();
            }


            Options.PozadavkyStavy pStavy = (Options.PozadavkyStavy)Options.GetOption("PozadavkyStavy", false);
            if (pStavy != null)
            {
                stavyPozadavku = pStavy.GetValue<string>();
            }


            Options.PozadavkyTypy pTypy = (Options.PozadavkyTypy)Options.GetOption("PozadavkyTypy", false);
            if (pTypy != null)
            {
                typyPozadavku = pTypy.GetValue<string>();
            }


            Options.PozadavkyZadatel pZadatel = (Options.PozadavkyZadatel)Options.GetOption("PozadavkyZadatel", false);
            if (pZadatel != null)
            {
                zadatel = pZadatel.GetValue<string>();
            }



            Options.DatumOd datOd = (Options.DatumOd)Options.GetOption("DatumOd", false);
            if (datOd != null)
            {
                datumOd = datOd.GetValue<DateTime>();
            }


            Options.DatumDo datDo = (Options.DatumDo)Options.GetOption("DatumDo", false);
            if (datDo != null)
            {
                datumDo = datDo.GetValue<DateTime>();
            }


            Options.ObdobiOd obdOd = (Options.ObdobiOd)Options.GetOption("ObdobiOd", false);
            if (obdOd != null)
            {
                obdobiOd = obdOd.GetValue<DateTime>();
            }


            Options.ObdobiDo obdDo = (Options.ObdobiDo)Options.GetOption("ObdobiDo", false);
            if (obdDo != null)
            {
                obdobiDo = obdDo.GetValue<DateTime>();
            }


            Options.PozadavkyRozsah r = (Options.PozadavkyRozsah)Options.GetOption("PozadavkyRozsah", false);
            if (r != null)
            {
                rozsah = r.GetValue<string>();
            }

            Options.PozadavkySysStavy sysStavy = (Options.PozadavkySysStavy)Options.GetOption("PozadavkySysStavy", false);
            if (sysStavy != null)
            {
                sysStav = sysStavy.GetValue<string>();
            }

            Options.PozadavkyOsCisloZpr os_cislo_zpr = (Options.PozadavkyOsCisloZpr)Options.GetOption("PozadavkyOsCisloZpr", false);
            if (os_cislo_zpr != null)
            {
                osCisloZpracovatele = os_cislo_zpr.GetValue<decimal>();
            }

            // Expiration is computed only when Expiroval is read as an input item or appears in
            // the search condition. It needs one request instance per row.
            bool needExpiration = ReadItems.Exists(x => x.ItemName== "Expiroval" && x.IsInputData) || SearchCondition.ItemList.Exists(x => x.ItemName == "Expiroval");

            PozadavekSeznam ps = new PozadavekSeznam();
            // The PozadavkyRozsah option is passed to Retrieve as preferovatT, and changeCharset
            // is passed as an empty string.
            System.Data.DataTable dt = ps.Retrieve(idPozprav, stavyPozadavku, typyPozadavku, zadatel, datumOd, datumDo, obdobiOd, obdobiDo, changeCharset: "", preferovatT : rozsah, sysStav : sysStav, os_cislo_def : osCisloDefinovana, os_cislo_zpr: osCisloZpracovatele);

            // Prejmenovat sloupce
            for (int i = 0; i < dt.Columns.Count; ++i)
            {
                // Columns not listed keep their database names. The obdobi column becomes
                // ObdobiOd. The storno column becomes storno_info, which frees the name Storno for
                // the computed Int16 column added below.
                if (dt.Columns[i].ColumnName == "os_cislo") { dt.Columns[i].ColumnName = "OsCislo"; }
                else if (dt.Columns[i].ColumnName == "id_poz") { dt.Columns[i].ColumnName = "IdPoz"; }
                else if (dt.Columns[i].ColumnName == "prijmeni") { dt.Columns[i].ColumnName = "Prijmeni"; }
                else if (dt.Columns[i].ColumnName == "jmeno") { dt.Columns[i].ColumnName = "Jmeno"; }
                else if (dt.Columns[i].ColumnName == "typ") { dt.Columns[i].ColumnName = "Typ"; }
                else if (dt.Columns[i].ColumnName == "dat_od") { dt.Columns[i].ColumnName = "DatumOd"; }
                else if (dt.Columns[i].ColumnName == "dat_do") { dt.Columns[i].ColumnName = "DatumDo"; }
                else if (dt.Columns[i].ColumnName == "typp") { dt.Columns[i].ColumnName = "Typp"; }
                else if (dt.Columns[i].ColumnName == "text") { dt.Columns[i].ColumnName = "Text"; }
                else if (dt.Columns[i].ColumnName == "datum") { dt.Columns[i].ColumnName = "Datum"; }
                else if (dt.Columns[i].ColumnName == "faze_posl") { dt.Columns[i].ColumnName = "FazePosl"; }
                else if (dt.Columns[i].ColumnName == "stav") { dt.Columns[i].ColumnName = "Stav"; }
                else if (dt.Columns[i].ColumnName == "stav_value") { dt.Columns[i].ColumnName = "StavValue"; }
                else if (dt.Columns[i].ColumnName == "faze_akt") { dt.Columns[i].ColumnName = "FazeAkt"; }
                else if (dt.Columns[i].ColumnName == "obdobi") { dt.Columns[i].ColumnName = "ObdobiOd"; }
                else if (dt.Columns[i].ColumnName == "obdobi_do") { dt.Columns[i].ColumnName = "ObdobiDo"; }
                else if (dt.Columns[i].ColumnName == "vyridit_do") { dt.Columns[i].ColumnName = "VyriditDo"; }
                else if (dt.Columns[i].ColumnName == "uzivatel") { dt.Columns[i].ColumnName = "Uzivatel"; }
                else if (dt.Columns[i].ColumnName == "vyriz_datum") { dt.Columns[i].ColumnName = "VyrizDatum"; }
                else if (dt.Columns[i].ColumnName == "vyriz_cas") { dt.Columns[i].ColumnName = "VyrizCas"; }
                else if (dt.Columns[i].ColumnName == "vyriz_user") { dt.Columns[i].ColumnName = "VyrizUser"; }
                else if (dt.Columns[i].ColumnName == "kmen_str") { dt.Columns[i].ColumnName = "KmenStr"; }
                else if (dt.Columns[i].ColumnName == "adr_ja") { dt.Columns[i].ColumnName = "JaAdresat"; }
                else if (dt.Columns[i].ColumnName == "sys_stav") { dt.Columns[i].ColumnName = "SysStav"; }
                else if (dt.Columns[i].ColumnName == "sys_stav_t") { dt.Columns[i].ColumnName = "SysStavText"; }
                else if (dt.Columns[i].ColumnName == "druh_pom_j") { dt.Columns[i].ColumnName = "DruhPomJ"; }
                else if (dt.Columns[i].ColumnName == "skup_str") { dt.Columns[i].ColumnName = "SkupStr"; }
                else if (dt.Columns[i].ColumnName == "cis_divize") { dt.Columns[i].ColumnName = "CisDivize"; }
                else if (dt.Columns[i].ColumnName == "os_cis_vyriz") { dt.Columns[i].ColumnName = "OsCisloResitele"; }
                else if (dt.Columns[i].ColumnName == "kod") { dt.Columns[i].ColumnName = "Kod"; }
                else if (dt.Columns[i].ColumnName == "pul_den") { dt.Columns[i].ColumnName = "PulDen"; }
                else if (dt.Columns[i].ColumnName == "doba") { dt.Columns[i].ColumnName = "Doba"; }
                else if (dt.Columns[i].ColumnName == "id_vazba") { dt.Columns[i].ColumnName = "IdVazba"; }
                else if (dt.Columns[i].ColumnName == "benefit") { dt.Columns[i].ColumnName = "Benefit"; }
                else if (dt.Columns[i].ColumnName == "id_stabs") { dt.Columns[i].ColumnName = "IdPozStorno"; }
                else if (dt.Columns[i].ColumnName == "storno") { dt.Columns[i].ColumnName = "storno_info"; }
            }



            // Zde je vypocteny pomocny sloupec: Storno, CelkovaDoba
            dt.Columns.Add("Storno", typeof(Int16));
            // CelkovaDoba always exists in the output, even when it is not computed, and then
            // holds 0.
            dt.Columns.Add("CelkovaDoba", typeof(int));

            // prijde-li pozadavek na expiraci, pak ji doplnit
            if (needExpiration)
            {
                dt.Columns.Add("Expiroval", typeof(string));
            }

            foreach (System.Data.DataRow dr in dt.Rows)
            {

                // The loop needs ObdobiOd, ObdobiDo, storno_info, IdPoz, DatumOd and DatumDo in
                // the table, otherwise the indexer throws. A request without a period end gets its
                // start as the end, so a one-period request reads as an equal range.
                DateTime? obdobi_do = GetNullOrData.GetDateTime(dr["ObdobiDo"]);
                if(!obdobi_do.HasValue)
                {
                    dr["ObdobiDo"] = dr["ObdobiOd"];
                }

                #region storno
                // A null storno value counts as false, which gives 0; a true value gives 1.
                bool isStorno = AlriDor.Data.GetNullOrData.GetBool(dr["storno_info"], false);
                dr["Storno"] = isStorno ? (Int16)1 : (Int16)0;
                #endregion

                #region CelkovaDoba

                int celkovouDobou = 0;
                // The sum is computed only when CelkovaDoba is read or filtered. It adds up doba
                // over the workfl_absence rows of this request within its DatumOd and DatumDo. A
                // missing date widens the range to DateTime.MinValue or MaxValue. A null doba
                // counts as 0, so values 4, null and 8 give 12.
                if (ReadItems.Exists(x=>x.ItemName== "CelkovaDoba") || SearchCondition.ItemList.Exists(x => x.ItemName == "CelkovaDoba"))
                {
                    int pozadavekId = AlriDor.Data.GetNullOrData.GetInt32(dr["IdPoz"], 0);
                    DateTime obdobiOdPoz = AlriDor.Data.GetNullOrData.GetDateTime(dr["DatumOd"], DateTime.MinValue);
                    DateTime obdobiDoPoz = AlriDor.Data.GetNullOrData.GetDateTime(dr["DatumDo"], DateTime.MaxValue);

                    List<workfl_absence> wa = AlriDor.Pozadavky.workfl_absence.Retrieve(null, pozadavekId, null, AlriDor.Pozadavky.TypKodu.Nespecifikovano, obdobiOdPoz, obdobiDoPoz, null, null, null, null, null);

                    if (wa != null && wa.Count > 0)
                    {
                        celkovouDobou = wa.AsEnumerable().Sum(absenceRow => absenceRow.doba.GetValueOrDefault());
                    }
                }
                dr["CelkovaDoba"] = celkovouDobou;
                #endregion

                #region Expiroval
                if (needExpiration)
                {
                    // Builds the request's processing object from its IdPoz to read whether it has
                    // expired. The cast assumes the factory returns a PozadavekZpracovaniAbstract.
                    PozadavekZpracovaniAbstract pz = (PozadavekZpracovaniAbstract)PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(Convert.ToInt32(dr["IdPoz"]));
                    bool expiroval = pz.Expirace.Expiroval;
                    dr["Expiroval"] = expiroval ? "a" : "n";
                }
                #endregion
            }

            // storno_info was only needed to compute Storno and is removed from the output.
            dt.Columns.Remove("storno_info");


            return dt;
        }

    }
}
