/*
 * Maps personal numbers to parafa strings, using the OsCisloParafa parameter. The parameter is
 * parsed into ParafaMap once per instance, in the parameterless constructor, which the other
 * constructor chains to. A lookup returns the first matching entry's string, or an empty string
 * when nothing matches or no number is set.
 */
using AlriDor.Extensions;
using AlriDor.Obecne;
using System.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
    /// <summary>
    /// Logika parafy pro ptacka
    /// </summary>
    public class ParafaPT
    {
        #region Properties

        public decimal? OsCislo
        {
            get;
            set;
        }

        public List<ParafaMapItemPT> ParafaMap
        {
            get;private set;
        }

        #endregion Properties

        #region Ctors

        public ParafaPT(decimal os_cislo)
            : this()
        {
            this.OsCislo = os_cislo;
        }

        public ParafaPT()
        {
            ParafaMap = new List<ParafaMapItemPT>();
            // With OsCislo null, GetParafa() returns an empty string without searching the map.
            OsCislo = null;
            _parseOsCisloParafa();
        }

        #endregion Ctors

        #region Public Methods

        /// <summary>
        /// Vrati parafu pro nastavene osobni cislo
        /// </summary>
        public string GetParafa()
        {
            if (!OsCislo.HasValue)
                return string.Empty;

            return _getParafa(OsCislo.Value);
        }

        /// <summary>
        /// Vrati parafu pro zadane osobni cislo
        /// </summary>
        public string GetParafa(decimal os_cislo)
        {
            return _getParafa(os_cislo);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Naparsuje promennou vlastnost OsCislaParafa do obektove struktury v this.ParafaMap
        /// </summary>
        private void _parseOsCisloParafa()
        {
            string osCisloParser = Parametry.ParametrCti("OsCisloParafa");

            // A missing or empty parameter leaves ParafaMap as the empty list created in the
            // constructor.
            if (String.IsNullOrEmpty(osCisloParser))
                return;

            // The text is split by ',' and '=' into (decimal, string) pairs. This replaces the
            // empty list with a new one.
            var parsedData = osCisloParser.SplitTwoDimensional<decimal,string>(new[] { ',' }, new[] {'='});

            this.ParafaMap = parsedData.Select(item=>new ParafaMapItemPT { OsCislo = item.Item1, Parafa = item.Item2 }).ToList();
        }

        private string _getParafa(decimal os_cislo)
        {
            // If a number appears more than once, the first entry wins. A missing number gives the
            // same empty string as an unset OsCislo, so callers cannot tell the two apart.
            var item = ParafaMap.FirstOrDefault(aa => aa.OsCislo == os_cislo);
            if (item == null)
                return string.Empty;

            return item.Parafa;
        }

        #endregion Private Methods
    }
}
