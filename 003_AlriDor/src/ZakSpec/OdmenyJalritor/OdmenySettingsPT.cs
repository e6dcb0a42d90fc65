/*
 * Gives the reward module its settings, read from named parameters. Most properties read their
 * parameter again on every access. The Cislo… attribute numbers go through Convert.ToInt16, which
 * gives 0 for null, throws FormatException on non-numeric text and throws OverflowException above
 * 32767. The two customer-specific amounts return null or 0 unless the current customer is
 * JALRITOR. PPKody is built once and then cached in the session.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.ZakSpec.OdmenyJalritor;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    public class OdmenySettingsPT
    {
        /// <summary>
        /// Stays null with the parameterless constructor. PPKody then throws
        /// InvalidOperationException at Obdobi.Value if the session cache is empty.
        /// </summary>
        private DateTime? _obdobi;

        #region Ctor

        public OdmenySettingsPT(DateTime obdobi)
        {
            _obdobi = obdobi;
        }

        public OdmenySettingsPT()
        {
        }

        #endregion Ctor

        #region Public Properties

        public DateTime? Obdobi
        {
            get
            { return _obdobi; }
        }

        /// <summary>
        /// Null for customers other than JALRITOR, and also when the parameter text is not a number.
        /// </summary>
        public decimal? Pausalnikompenzodecet
        {
            get { return IsJalritor ? AlriDor.Funkce.F_String.StrDecNum(Parametry.ParametrCti("PausalniKompenzOdecet")) : (decimal?)null; }
        }
        public decimal OsohPoradekSrazka
        {
            // A missing or non-numeric value becomes 0 through GetValueOrDefault, unlike
            // Pausalnikompenzodecet, which stays null.
            get { return IsJalritor ? AlriDor.Funkce.F_String.StrDecNum(Parametry.ParametrCti("OsohPoradekSrazka")).GetValueOrDefault() : 0; }
        }

        public List<int> PPKody
        {
            get
            {
                var res = new List<int>();
                // The cache key does not include the period. Once the list is stored, every later
                // read in the session gets that same list object, whatever Obdobi is.
                object o = SessionInfo.GetVariable("pp_kody_list");
                if (o == null)
                {
                    // Reads pp_kod1 through pp_kod20 and keeps only values that parse as integers.
                    // For example, pp_kod1 = "12" and an empty pp_kod2 give [12].
                    for (int i = 1; i <= 20; i++)
                    {
                        string pp_kod_s = AlriDor.Funkce.Parametr_cti.Get(String.Format("pp_kod{0}", i), Obdobi.Value, 0).SafeTrim();
                        int pp_kod;
                        if (Int32.TryParse(pp_kod_s, out pp_kod)) //je to cislo
                            res.Add(pp_kod);
                    }
                    // An empty list is cached as well, so the parameters are not read again in the
                    // same session.
                    SessionInfo.SetVariable("pp_kody_list", res);
                }
                else
                    res = (List<int>)o;
                return res;
            }
        }

        public static string NumericFormat
        {
            // Group separators and two decimals. For example, 1234.5 is shown as 1,234.50 under
            // the invariant culture.
            get { return "###,##0.00"; }
        }

        public static bool IsJalritor
        {
            get { return Zakaznik.IsCurrent("JALRITOR"); }
        }

        public static bool ShowInfoIconProcess
        {
            get { return Prava.PravaAkce.PristupPovolen((int)Obecne.Modulenum.jalritor_zobrazitinfoikonucoudelat); }
        }

        public short CisloVlastnostiProSablonu
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("SablCisloAtrVed"));
            }
        }

        public short CisloVlastnostiProSablonuZamestnance
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("SablCisloAtrZam"));
            }
        }

        /// <summary>
        /// VychoziMistoCisloAtr od parametr navigace OdmenySablonaPage.aspx
        /// </summary>
        public short CisloVlastnostiProSpusteniWF
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("VychoziMistoCisloAtr"));
            }
        }

        public short CisloVlastnostiTarifSobota
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("CisloVlTarifSobota"));
            }
        }

        /// <summary>
        /// Tato vlastost rika, ze cely tarif je SCHVALENA AKTIVITA = nema sanci mit novemu zamestnanci
        /// </summary>
        public short CisloVlastnostiTarifAktivita
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("CisloVlTarifAktivita"));
            }
        }

        public short CisloVlastnostiKategoriReditelu
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("CisloVlKatRed"));
            }
        }
        
        public short CisloVlastnostiKategoriZamestnancu
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("CisloVlKatZam"));
            }
        }

        public short CisloVlastnostiPtackove
        {
            get
            {
                return Convert.ToInt16(Parametry.ParametrCti("CisloVlKatPt"));
            }
        }

        public string AdresarImportnichSouboru
        {
            get
            {
                return Parametry.ParametrCti("AdresarImportu");
            }
        }

        public DateTime VyresitDoPrvniFaze(DateTime obdobi)
        {
            // Uses neither the instance nor its period. It returns the last day of the given
            // month.
            return obdobi.PosledniDen();
        }

        #endregion Public Properties
    }
}
