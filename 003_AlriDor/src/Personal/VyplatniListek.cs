/*
 * Supplies the data for the current employee's payslip pages. NabidkaRoku fills a year picker
 * whose hodnota values are the year strings that VyplatniListekZamestnance parses to list the
 * archived payslips of Globals.OsCislo for that year. SeznamOdeslanychVL lists, for one period and
 * without an employee filter in SQL, the payslips that have a notification record. Both listing
 * methods pass each row through Globals.RadkovePrava.OsCislo and keep only the rows it accepts, so
 * the returned tables can be shorter than the query results.
 */
using System;
using System.Data;
using System.ComponentModel;
using AlriDor.Data;

namespace AlriDor.Personal
{
	#region VyplatniListek - seznam výplatních lístků
    /// <summary>
    /// Třída pro práci s Výplatními lístky
    /// </summary>
    [DataObject()]
	public class VyplatniListek
	{
        #region Volání databáze: SeznamVyplatnichListku(rok)
        /// <summary> 
		/// Volá podprogram pro získání seznamu výplatních lístků pro daný rok
		/// </summary> 
		/// <returns>DataTable tabulka zprávami pro zaměstnance</returns>
		/// <param name="Obdobi"> rok, za který se mají lístky vybírat</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable VyplatniListekZamestnance(string Obdobi)
		{
            // A null year falls back to the fixed value "2008"; a non-numeric string makes
            // Convert.ToInt16 throw FormatException, and anything outside the short range throws
            // OverflowException.
            if (Obdobi == null) Obdobi = "2008";

            int nRok = Convert.ToInt16(Obdobi);
		    DateTime rokOd = new DateTime( nRok, 1, 1);
		    // The range is inclusive and ends on December 1, so for year N the query covers obdobi
		    // from January 1 to December 1 of N; an obdobi later in December falls outside it.
		    DateTime rokDo = new DateTime( nRok, 12, 1 );

		    // Only payslips with tisk = 'z' or a PDF or XPS code page are listed; other archived
		    // rows of the employee are not returned.
		    string sel = ""
            + "SELECT archiv_vl.id, "
            + "       archiv_vl.obdobi, " 
            + "       archiv_vl.cislo_pom, "
            + "       archiv_vl.kmen_str, "
            + "       archiv_vl.vypl_str, "
            + "       archiv_vl.tisk, "
            + "       archiv_vl.cislo, "
            + "       archiv_vl.code_page, "
            + "       archiv_vl.zip "
            + "FROM archiv_vl "
            + "WHERE ( archiv_vl.os_cislo = " + Globals.OsCislo.ToString() + ") and " 
            + "      ( archiv_vl.obdobi >= " + SqlPrikaz.DateTimeToString( rokOd) + ") and "
            + "      ( archiv_vl.tisk = 'z'or archiv_vl.code_page = 'PDF'or archiv_vl.code_page = 'XPS') and "
            + "      ( archiv_vl.obdobi <= " + SqlPrikaz.DateTimeToString( rokDo) + ") "
            + "ORDER BY archiv_vl.obdobi";

		    DataTable table = new DataTable();

            table.Columns.Add("id", typeof(int));
            table.Columns.Add("obdobi", typeof(DateTime));
            table.Columns.Add("cislo_pom", typeof(short));
            table.Columns.Add("kmen_str", typeof(string));
            table.Columns.Add("vypl_str", typeof(short));
            table.Columns.Add("tisk", typeof(string));
            table.Columns.Add("cislo", typeof(int));
            table.Columns.Add("code_page", typeof(string));
            table.Columns.Add("zip", typeof(short));
            
            using (IDataReader reader =
                SqlPrikaz.ExecuteReader(sel))
            {
                while (reader.Read())
                {
                    // Column 2 (cislo_pom) is the second argument of the row-rights check, with -1
                    // passed when it is NULL; rows the check rejects are dropped before any column
                    // is copied.
                    short cislo = GetNullOrData.GetInt16(reader, 2, -1);
                    if (Globals.RadkovePrava.OsCislo(Globals.OsCislo, cislo))
                    {
                        //Načítaní datové tabulky z SQL serveru 

                        DataRow row = table.NewRow();

                        row["id"] = GetNullOrData.GetDbInt32(reader, 0);
                        row["obdobi"] = GetNullOrData.GetDbDateTime(reader, 1);
                        row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, 2);
                        row["kmen_str"] = GetNullOrData.GetDbString(reader, 3);
                        row["vypl_str"] = GetNullOrData.GetDbInt16(reader, 4);
                        row["tisk"] = GetNullOrData.GetDbString(reader, 5);
                        row["cislo"] = GetNullOrData.GetDbInt32(reader, 6);
                        row["code_page"] = GetNullOrData.GetDbString(reader, 7);
                        row["zip"] = GetNullOrData.GetDbInt16(reader, 8);

                        table.Rows.Add(row);
                    }//if
                }

                reader.Close();
            }
            return table;
		    
		}
		#endregion

		#region Databáze dat pro ObjectDataSource: comboBox -roky, za které se mohou vybírat lístky
        /// <summary> 
		/// Přiřazuje objektu DataSource cout rok určený pro výběr výplatních lístků
		/// </summary> 
		/// <returns>DataTable objekt s daty předcházejícího roku pro comboBox s roky</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable NabidkaRoku()
        {
            DataTable table = new DataTable();

            table.Columns.Add("text", typeof(string));
            table.Columns.Add("hodnota", typeof(string));

            int positionYear = DateTime.Today.Year;

            // Eleven rows, newest first: in year Y the list holds Y, Y-1, down to Y-10.
            for (int i = positionYear; i >= (positionYear - 10); i--)
            {
                DataRow row = table.NewRow();

                // text is the visible Czech label, hodnota the plain year string that
                // VyplatniListekZamestnance converts with Convert.ToInt16.
                row["text"] = "Výplatní lístky roku " + i.ToString() ;
                row["hodnota"] = i.ToString();
                table.Rows.Add(row);
            }
            
            return table;
        }
		#endregion

        #region Stav odeslání VL
        /// <summary> 
		/// Získá seznam už odeslaných VL pro z vybraným GridView
		/// </summary> 
		/// <returns>DataTable Odesílané WV</returns>
		/// <param name="Obdobi"> období, za které se mají lístky vybírat</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SeznamOdeslanychVL(string Obdobi)
		{
            // Convert.ToDateTime parses with the current culture and throws FormatException on
            // text it cannot read; a null string yields DateTime.MinValue.
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZo("obdobi", DbType.DateTime, Convert.ToDateTime(Obdobi))
            };

            // The join on archiv_vl.id = archiv_vl_notif.id_vl keeps only payslips with at least
            // one notification row, and a payslip with several notifications appears once per
            // notification. The period must match @obdobi exactly.
            string sel = ""
            + "SELECT archiv_vl.id, "
            + "       archiv_vl.obdobi, "
            + "       archiv_vl.os_cislo, "
            + "       archiv_vl.cislo_pom, "
            + "       archiv_vl.kmen_str, "
            + "       archiv_vl.vypl_str, "
            + "       archiv_vl.tisk, "
            + "       archiv_vl.cislo, "
            + "       archiv_vl.code_page, "
            + "       archiv_vl.zip, "
            + "       archiv_vl_notif.id_notif  "
            + "FROM archiv_vl, archiv_vl_notif "
            + "WHERE ( archiv_vl.obdobi = @obdobi) and "
            + "      ( archiv_vl.id = archiv_vl_notif.id_vl ) "
            + "ORDER BY archiv_vl.os_cislo";

		    // Only five of the eleven selected columns are copied into the table; the others are
		    // read by the query but not returned.
		    DataTable table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("obdobi", typeof(DateTime));
            table.Columns.Add("os_cislo", typeof(decimal));
            table.Columns.Add("cislo_pom", typeof(short));
            table.Columns.Add("id_notif", typeof(int));

            using (IDataReader reader =
                SqlPrikaz.ExecuteReader(sel, ref param))
            {
                while (reader.Read())
                {
                    // Column 2 here is os_cislo, read as a short for the rights check with -1 when
                    // NULL, while the table stores the same column as decimal.
                    short cislo = GetNullOrData.GetInt16(reader, 2, -1);
                    if (Globals.RadkovePrava.OsCislo(Globals.OsCislo, cislo))
                    {
                        //Načítaní datové tabulky z SQL serveru 
                        DataRow row = table.NewRow();

                        row["id"] = GetNullOrData.GetDbInt32(reader, 0);
                        row["obdobi"] = GetNullOrData.GetDbDateTime(reader, 1);
                        row["os_cislo"] = GetNullOrData.GetDbDecimal(reader, 2);
                        row["cislo_pom"] = GetNullOrData.GetDbInt16(reader, 3);
                        row["id_notif"] = GetNullOrData.GetDbInt32(reader, 10);

                        table.Rows.Add(row);
                    }//if
                }//while

                reader.Close();
            }//using


            return table;
        }
		#endregion

	}//Třída VyplatniListek
#endregion

}//namespace AlriDor.Personal
