/*
 * Lists employees still employed one month before the current period, limited by the user's row
 * rights. For each one it shows the birth date taken from the birth number and the date they reach
 * their retirement age. DataBind streams one query and adds a row only for people the rights
 * allow; GetSloupce declares the matching columns.
 */
using System;
using System.Linq;
using System.Web;
using System.ComponentModel;
using System.Data;
using AlriDor.Prava;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Sestavy
{
    public class DefSestavy_per010 : SestavaParent
    {
        public DefSestavy_per010()
        {
            Nadpis = "Odchody do důchodu";
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve()
        {
            return Retrieve(new RetrieveArgs());
        }

        protected override DataTable DataBind(RetrieveArgs args)
        {
            // Key date is one month before the current period; people with no leaving date or one
            // after it are included.
            DateTime datum = Globals.AktObdobi.AddMonths(-1);
            RadkovePrava rp = Globals.RadkovePrava;

            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("datum", DbType.Date, datum));
            using (IDataReader dr = SqlPrikaz.ExecuteReader(@"select os_cislo, prijmeni, jmeno, titul, kmen_str, rodne_cislo, vek_duchod, mes_duchod from pracovnici where datum_vystupu is null or datum_vystupu > @datum order by os_cislo", par))
            {
                while (dr.Read())
                {
                    var os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    var kmen_str = GetNullOrData.GetString(dr, 4);
                    // Rights are checked on personal number and home centre before any row is
                    // built, so a person who is denied leaves no row.
                    if (rp.Pravo(os_cislo, kmen_str))
                    {
                        DataRow row = Table.NewRow();
                        row["os_cislo"] = os_cislo;
                        row["prijmeni"] = GetNullOrData.GetDbString(dr, 1);
                        row["jmeno"] = GetNullOrData.GetDbString(dr, 2);
                        row["titul"] = GetNullOrData.GetDbString(dr, 3);
                        row["kmen_str"] = kmen_str;

                        string rc = GetNullOrData.GetString(dr, 5, "").Trim();
                        // Stays the default DateTime value, 1 January 0001, when the birth number
                        // is empty.
                        DateTime dat_narozeni = new DateTime();
                        if (!String.IsNullOrEmpty(rc))
                        {
                            dat_narozeni = F_RodneCislo.DatumNarozeni(rc);
                        }
                        row["dat_narozeni"] = dat_narozeni;

                        int duch_vek_roky = GetNullOrData.GetInt32(dr, 6, 0);
                        row["duch_vek_roky"] = duch_vek_roky;
                        int duch_vek_mes = GetNullOrData.GetInt32(dr, 7, 0);
                        row["duch_vek_mes"] = duch_vek_mes;
                        //datum důchodu
                        if (duch_vek_roky != 0)
                        {
                            // Birth date plus the stored years, then the stored months, e.g. 63
                            // years and 4 months; with 0 years the column stays DBNull.
                            DateTime d = dat_narozeni.AddYears(duch_vek_roky).AddMonths(duch_vek_mes);
                            row["dat_duchodu"] = d;
                        }

                        Table.Rows.Add(row);
                    }
                }
                dr.Close();
            }
            return Table;
        }

        /// <summary>
        /// Columns written by DataBind, each with its display caption.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce(){
                {  "os_cislo", "Osobní číslo", typeof(Decimal)},
                {  "prijmeni", "Příjmení", typeof(String)},
                {  "jmeno", "Jméno", typeof(String)},
                {  "titul", "Titul", typeof(String)},
                {  "kmen_str", "Kmen. střed.", typeof(String)},
                {  "dat_narozeni", "Datum narození", typeof(DateTime)},
                {  "duch_vek_roky", "Důch. věk roky", typeof(Int32)},
                {  "duch_vek_mes", "Důch. věk měs.", typeof(Int32)},
                {  "dat_duchodu", "Datum důchodu", typeof(DateTime)}};
        }
    }
}
