/*
 * Describes one report column: name, header, data type, expression, chart role, alignment and
 * visibility. Alignment not set explicitly is derived from the data type on each read, and
 * visibility defaults to true.
 */
using System;
namespace AlriDor.Sestavy
{
    public struct SestavaSloupec
    {
        #region Nested Types

        public enum Zarovnat
        {
            Left,
            Center,
            Right
        }

        #endregion

        #region Private fields

        private bool _zarovnano;
        private Zarovnat _zarovnani;
        private bool? _visible;

        #endregion

        #region Public members

        public string Nazev;
        public string Hlavicka;
        public Type Typ;
        public string Expression;
        [System.ComponentModel.DefaultValue(GrafColumn.None)]
        public GrafColumn GrafColumnType;

        /// <summary>
        /// Zarovnani sloupce
        /// </summary>
        public Zarovnat Zarovnani
        {
            get
            {
                // The automatic choice does not set _zarovnano, so each read recomputes it from
                // Typ until a value is assigned; Typ must then be non-null.
                if (!_zarovnano) AutomatickeZarovnani();
                return _zarovnani;
            }
            set
            {
                _zarovnani = value;
                _zarovnano = true;
            }
        }

        /// <summary>
        /// Viditelnost sloupce
        /// </summary>
        public bool Visible
        {
            // A value never set, as in a default struct, counts as visible.
            get { return (!_visible.HasValue || _visible.Value); }
            set { _visible = value; }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Automaticky určí zarovnání sloupce podle jeho datového typu
        /// </summary>
        private void AutomatickeZarovnani()
        {
            // Matches on the simple type name: typeof(decimal) gives Right, any type named TDate
            // gives Center, and every other type is left-aligned.
            switch (Typ.Name)
            {
                case "Int16":
                case "Int32":
                case "Int64":
                case "Decimal":
                    _zarovnani = Zarovnat.Right;
                    break;
                case "TDate":
                    _zarovnani = Zarovnat.Center;
                    break;
                default:
                    _zarovnani = Zarovnat.Left;
                    break;
            }
        }

        #endregion
    }
}
