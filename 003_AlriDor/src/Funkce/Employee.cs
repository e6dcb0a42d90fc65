/*
 * Holds one employee record as plain mutable properties, with no logic beyond storing values for
 * other code to fill and read. Every property except mes wraps a private field, and its setter
 * writes only when the new value differs from the stored one. No state is shared between members
 * and the order of calls does not matter.
 */
using System;
using System.Runtime.CompilerServices;

namespace AlriDor.Funkce
{
    public class Employee
    {
        private int _id_podniku;
        private bool _selected;
        private decimal _os_cislo;
        private string _jmeno;
        private string _prijmeni;
        /// <summary>
        /// Backs datum_nastupu and is separate from _natup, so setting nastup never changes
        /// datum_nastupu; the two can hold different dates.
        /// </summary>
        private DateTime? _datum_natupu;
        private DateTime? _datum_vystupu;
        private string _kmen_str;
        private string _prac_str;
        private int? _cislo_pom;
        private string _druh_nazev;
        private string _naz_mist;
        /// <summary>
        /// Backs nastup; datum_nastupu uses a different field.
        /// </summary>
        private DateTime? _natup;
        /// <summary>
        /// Backs vystup and is separate from _datum_vystupu, so vystup and datum_vystupu are stored
        /// independently.
        /// </summary>
        private DateTime? _vystup;



        /// <summary>
        /// Sets nothing, so numeric fields start at zero, _selected at false, and the string and
        /// nullable fields at null.
        /// </summary>
        public Employee()
        {

        }

        public bool selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;

                }
            }
        }
        public decimal os_cislo
        {
            get { return _os_cislo; }
            set
            {
                // Decimal comparison ignores scale: if 1.0m is stored and 1.00m is assigned, they
                // count as equal, so the field keeps 1.0m.
                if (_os_cislo != value)
                {
                    _os_cislo = value;

                }
            }
        }


        public int id_podniku
        {
            get { return _id_podniku; }
            set
            {
                if (_id_podniku != value)
                {
                    _id_podniku = value;

                }
            }
        }

        public string prijmeni
        {
            get { return _prijmeni; }
            set
            {
                // String inequality compares text, not references, so an equal string from another
                // source leaves the stored instance in place.
                if (_prijmeni != value)
                {
                    _prijmeni = value;

                }
            }
        }

        public string jmeno
        {
            get { return _jmeno; }
            set
            {
                if (_jmeno != value)
                {
                    _jmeno = value;

                }
            }
        }

     
        public string kmen_str
        {
            get { return _kmen_str; }
            set
            {
                if (_kmen_str != value)
                {
                    _kmen_str = value;

                }
            }
        }

    
        public string prac_str
        {
            get { return _prac_str; }
            set
            {
                if (_prac_str != value)
                {
                    _prac_str = value;

                }
            }
        }
        public DateTime? datum_nastupu
        {
            get { return _datum_natupu; }
            set
            {
                // A lifted comparison treats null and a date as different. Assigning null after a
                // date therefore clears the field, while assigning null over null is skipped.
                if (_datum_natupu != value)
                {
                    _datum_natupu = value;

                }
            }
        }
        public DateTime? datum_vystupu
        {
            get { return _datum_vystupu; }
            set
            {
                if (_datum_vystupu != value)
                {
                    _datum_vystupu = value;

                }
            }
        }
        public int? cislo_pom
        {
            get { return _cislo_pom; }
            set
            {
                // The same lifted rule applies to int?: null versus 0 counts as a change, so the
                // field is written.
                if (_cislo_pom != value)
                {
                    _cislo_pom = value;

                }
            }
        }

       
        public string druh_nazev
        {
            get { return _druh_nazev; }
            set
            {
                if (_druh_nazev != value)
                {
                    _druh_nazev = value;

                }
            }
        }
        public string naz_mist
        {
            get { return _naz_mist; }
            set
            {
                if (_naz_mist != value)
                {
                    _naz_mist = value;

                }
            }
        }

        public DateTime? nastup
        {
            get { return _natup; }
            set
            {
                if (_natup != value)
                {
                    _natup= value;

                }
            }
        }

        public DateTime? vystup
        {
            get { return _vystup; }
            set
            {
                if (_vystup != value)
                {
                    _vystup = value;

                }
            }
        }

        /// <summary>
        /// An auto-property with no compare-before-write step, unlike the others; it starts as
        /// null.
        /// </summary>
        public decimal? mes { get; set; }


    }

    
}
