/*
 * Counts the employees active in the requested month by sex and returns two rows, one for men and
 * one for women, with GetSloupce marking the label and value columns for a chart.
 */
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Sestavy
{
    public class DefSestavy_per005 : SestavaParent
    {
        protected override DataTable DataBind(RetrieveArgs args)
        {
            int month, year;
            // The period text gives the first day of the month, and PosledniDen gives its last
            // day, so the query covers the whole month.
            DateTime dateSince = F_DateTime.ZTextuMesicARok(args.Obdobi, out month, out year);
            DateTime dateUntil = dateSince.PosledniDen();
            int men = 0;
            int women = 0;

            // An employee counts when they started by the month end and had not left before the
            // month start, and a null leave date means they are still employed.
            string sql = "select pracovnici.rodne_cislo  from pracovnici  where pracovnici.datum_nastupu<=" + SqlPrikaz.DateTimeToString(dateUntil) +
                   " and (pracovnici.datum_vystupu>=" + SqlPrikaz.DateTimeToString(dateSince) + " or pracovnici.datum_vystupu is null)";
            IDataReader rdr = SqlPrikaz.ExecuteReader(sql);
            while (rdr.Read())
            {
                // Sex is taken from the birth number, and every employee that F_RodneCislo.Zena
                // does not report as a woman is counted as a man.
                if (F_RodneCislo.Zena(rdr.GetString(0)))
                    women += 1;
                else
                    men += 1;
            }
            rdr.Close();

            // Both rows are always added, even when a count is zero.
            DataRow rowm = this.Table.Rows.Add();
            rowm["pohlavi"] = "muži";
            rowm["pocet"] = men;
            DataRow roww = this.Table.Rows.Add();
            roww["pohlavi"] = "ženy";
            roww["pocet"] = women;

            return this.Table;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public override SestavaSloupce GetSloupce()
        {
            // Název musi být 'Label' a 'Hodnota'
            var defSpolu = new SestavaSloupce();

            // GrafColumnType tags pohlavi as the chart label and pocet as the plotted value.
            SestavaSloupec nazev = new SestavaSloupec
            {
                Nazev = "pohlavi",
                Hlavicka = "Pohlaví",
                Typ = typeof(string),
                GrafColumnType = GrafColumn.Label
            };
            SestavaSloupec hodnota = new SestavaSloupec
            {
                Nazev = "pocet",
                Hlavicka = "Počet",
                Typ = typeof(Int32),
                GrafColumnType = GrafColumn.Hodnota
            };

            defSpolu.Add(nazev);
            defSpolu.Add(hodnota);

            return defSpolu;
        }
    }
}
