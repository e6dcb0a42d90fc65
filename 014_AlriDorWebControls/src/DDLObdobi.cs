/*
 * Drop-down list of months, each item shown and valued as a two-digit month, a hyphen and the
 * year. On the first load OnLoad calls _naplnPolozky, which adds either the single month of
 * Globals.AktObdobi or every month from MinObdobi to MaxObdobi. It then stores the InitObdobi flag
 * in ViewState, so later postbacks keep the items the list already holds and do not fill it again.
 * SetObdobi selects a month by its text, and GetObdobi and GetRokMes parse the selected text back
 * into the first day of that month.
 */
using AlriDor.Data;
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    public class DDLObdobi : DropDownList
    {
        /// <summary>
        /// DateTime.MinValue means unset, and _naplnPolozky then replaces it with its computed
        /// default.
        /// </summary>
        private DateTime _maxObdobi;
        private DateTime _minObdobi;

        /// <summary>
        /// defaultni hodnota je aktualni obdobi + 2 mesice
        /// </summary>
        public DateTime MaxObdobi
        {
            get
            {
                return _maxObdobi;
            }
            set
            {
                _maxObdobi = value;
            }
        }
        /// <summary>
        /// defaultni hodnota je aktualni obdobi -1 rok
        /// </summary>
        public DateTime MinObdobi
        {
            get
            {
                return _minObdobi;
            }
            set
            {
                _minObdobi = value;
            }
        }

        protected bool InitObdobi
        {
            get
            {
                // Becomes true once any value is stored under the key, which _naplnPolozky does
                // after adding the items.
                return ViewState["InitObdobi"] != null;
            }
            set
            {
                ViewState["InitObdobi"] = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);



            // Skipped on postbacks after the first fill, so items are not added a second time.
            if (!InitObdobi)
                _naplnPolozky();
        }

        [DefaultValue(false)]
        public bool JenAktualniMzdove
        {
            get
            {
                object rv = ViewState["JenAktualniMzdove"];
                return rv != null && Convert.ToBoolean(rv);
            }
            set
            {
                ViewState["JenAktualniMzdove"] = value;
            }
        }

        /// <summary>
        /// naplneni obsahu dropdown menu
        /// </summary>
        private int _naplnPolozky()
        {

            int pocet = 0;

            // In this mode the range properties are ignored and only the month of
            // Globals.AktObdobi is offered.
            if (JenAktualniMzdove)
            {
                string aktObd = _dateTimeToObdobi(Globals.AktObdobi);
                ListItem li = new ListItem(aktObd, aktObd);


                Items.Add(li);
                pocet = 1;

            }
            else
            {
                // Example: in month 3 of year Y the defaults run from the first of month 3 of Y-1
                // to the first of month 5 of Y, so the loop adds 15 items.
                if (_maxObdobi == DateTime.MinValue)
                {
                    _maxObdobi = DateTime.Now.AddMonths(2);
                    // podtrhnuti na prvni den v mesici
                    _maxObdobi = new DateTime(_maxObdobi.Year, _maxObdobi.Month, 1);
                }
                if (_minObdobi == DateTime.MinValue)
                {
                    _minObdobi = DateTime.Now.AddMonths(-12);

                    // podrtrhnuti na prvni den v mesici
                    _minObdobi = new DateTime(_minObdobi.Year, _minObdobi.Month, 1);
                }


                // Steps one month at a time from MinObdobi up to and including MaxObdobi; if
                // MinObdobi is later than MaxObdobi, no items are added.
                for (DateTime dat = MinObdobi; dat <= MaxObdobi; dat = dat.AddMonths(1))
                {
                    string aktObd = _dateTimeToObdobi(dat);
                    ListItem li = new ListItem(aktObd, aktObd);

                    Items.Add(li);
                    pocet++;

                }


            }


            InitObdobi = true;

            return pocet;


        }

        private string _dateTimeToObdobi(DateTime dat)
        {
            int mesic = dat.Month;
            int rok = dat.Year;
            string strMesic = "";
            // Pads single-digit months to two characters, so month 7 becomes "07"; GetRokMes
            // relies on this fixed width.
            if (mesic < 10)
            {
                strMesic = "0" + mesic.ToString();
            }
            else
            {
                strMesic = mesic.ToString();
            }


            return strMesic + "-" + rok.ToString();
        }



        public void SetObdobi(DateTime obd)
        {
            Text = _dateTimeToObdobi(obd);
        }

        public DateTime GetObdobi()
        {
            int rok;
            int mes;
            return GetRokMes(out rok, out mes);
        }

        public DateTime GetRokMes(out int rok, out int mes)
        {
            rok = 0;
            mes = 0;
            // With nothing selected, returns the default DateTime and leaves both out values at 0.
            if (Text == "")
            {
                return new DateTime();
            }
            // Reads characters 0 and 1 as the month and everything after the hyphen at index 3 as
            // the year.
            mes = Convert.ToInt32(Text.Substring(0, 2));
            rok = Convert.ToInt32(Text.Substring(3));

            return new DateTime(rok, mes, 1);
        }
    }
}
