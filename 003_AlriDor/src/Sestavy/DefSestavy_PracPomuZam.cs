/*
 * Builds a report of work-aid entitlements for every employment still open today. One query joins
 * pracovnici with prac_pom and keeps employments with no end date or an end date on or after
 * today, ordered by personal number and then employment number. Employments without a work place
 * are skipped, and the rest must pass a row-rights check. PracovniPomucky.NarokZamestnance then
 * supplies entitlement rows, and each one is copied into the inherited Table together with the
 * employee and work-place columns that GetSloupce declares.
 */
using System;
using System.Data;
using System.Text;
using AlriDor.Data;
using AlriDor.Personal;
using AlriDor.PracovniMista;

namespace AlriDor.Sestavy{
	//Definice objektu datové sady.
		[System.ComponentModel.DataObject] 
		public class DefSestavy_PracPomuZam : SestavaParent{
			//Vybrat data.
			[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
			public System.Data.DataTable Retrieve(){
				// Runs the report with default arguments. DataBind reads nothing from them, so
				// this report has no filter inputs.
				return this.Retrieve(new RetrieveArgs());
			}

			/// <summary>
			/// Reads the open employments through a data reader and fills Table row by row. The
			/// reader is closed in the finally block, so it is released even when a lookup inside
			/// the loop throws.
			/// </summary>
			protected override System.Data.DataTable DataBind(RetrieveArgs args){
				System.Data.DataTable Table2;
				AlriDor.Personal.PracovniPomucky pomucky = new PracovniPomucky();
				AlriDor.Prava.RadkovePrava Prava = AlriDor.Globals.RadkovePrava;

				string retezec;
				string zamestnanec;
				decimal osCislo;
				short cisloPom;
				int idPracMist;
				string cisPracMist;
                string kmenSt;

				// Today's date is written into the SQL text as a literal through
				// SqlPrikaz.DateTimeToString, and the comparison is inclusive, so an employment
				// ending today still counts. The ORDER BY keeps each employee's employments
				// together in the report.
				retezec = @"SELECT z.os_cislo, z.jmeno, z.prijmeni, z.titul, p.cislo_pom, p.id_pracmist, z.kmen_str " +
					@"FROM pracovnici z, prac_pom p " +
					@"WHERE z.os_cislo = p.os_cislo AND ((p.datum_ukonc IS NULL ) OR (p.datum_ukonc >= " + 
					SqlPrikaz.DateTimeToString(DateTime.Today) + @")) ORDER BY z.os_cislo, p.cislo_pom";
				IDataReader prevReader = null;
				try
				{
					prevReader= SqlPrikaz.ExecuteReader(retezec);
					while (prevReader.Read())
					{
						osCislo = prevReader.GetDecimal(0);
						string jmeno = prevReader.GetString(1);
						string prijmeni = prevReader.GetString(2);
						string titul = (GetNullOrData.GetString(prevReader, 3));
                        
						cisloPom = prevReader.GetInt16(4);
						// A null id_pracmist is read as 0, so an employment without a work place
						// falls into the same skip as an explicit 0 below.
						idPracMist = GetNullOrData.GetInt32(prevReader, 5, 0);

                        kmenSt = GetNullOrData.GetString(prevReader, 6);

						if ( idPracMist != 0)
						{
							// The display name is surname, a space and first name, then a comma
							// and the trimmed title only when a title exists. For example, surname
							// "A ", name "B" and title "C" give "A B, C", and a null title gives
							// "A B".
							if (titul == null) titul = "";
							else titul = ", "+titul.Trim();
							zamestnanec = prijmeni.Trim()+" "+jmeno.Trim()+titul;

							// Row rights are checked per employment, so the same employee can
							// appear for one employment and be left out for another.
							if (Prava.OsCislo( osCislo, cisloPom))
							{
								//Pomůcky zaměstnance.
								Table2 = pomucky.NarokZamestnance( osCislo, cisloPom);

								// One report row is added per entitlement row, so an employment
								// with no entitlements contributes nothing. The full work-place
								// name is looked up again for each of these rows.
								foreach (DataRow row in Table2.Rows)
								{
									DataRow newRow = Table.Rows.Add();
									newRow["os_cislo"] = osCislo;
									newRow["zamestnanec"] = zamestnanec;
									newRow["cislo_pom"] = cisloPom;
									newRow["id_pracmist"] = idPracMist;
									cisPracMist = PracMisto.CelyNazev(idPracMist);
									newRow["cis_pracmist"] = cisPracMist;
									newRow["pomucka"] = row["pomucka"];
									newRow["mer_jedn"] = row["mer_jedn"];
									newRow["narok"] = row["narok"];
									newRow["perioda"] = row["perioda"];
									newRow["vel1"] = row["vel1"];
									newRow["vel2"] = row["vel2"];
									newRow["posl_vyd"] = row["posl_vyd"];
									newRow["nasl_vyd"] = row["nasl_vyd"];
								    newRow["kmen_str"] = kmenSt;
								}
								// The entitlement table only serves as a copy source, so it is
								// disposed once its rows are transferred.
								Table2.Dispose();
							}
						}
					}
				}
				finally
				{
					if (prevReader != null)
					{
						prevReader.Close();
						prevReader.Dispose();
					}
				}
				return this.Table;
			}

			/// <summary>
			/// Declares the fourteen report columns with their Czech headers and types. DataBind
			/// writes to exactly these names.
			/// </summary>
			public override SestavaSloupce GetSloupce(){
				SestavaSloupce sloupce = new SestavaSloupce();
                sloupce.Add(new SestavaSloupec() { Nazev = "os_cislo", Hlavicka = "Osobní číslo", Typ = typeof(decimal) });
                sloupce.Add(new SestavaSloupec() { Nazev = "zamestnanec", Hlavicka = "Zaměstnanec", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "cislo_pom", Hlavicka = "Č.P.", Typ = typeof(short) });
                sloupce.Add(new SestavaSloupec() { Nazev = "id_pracmist", Hlavicka = "Prac. místo", Typ = typeof(int) });
                sloupce.Add(new SestavaSloupec() { Nazev = "cis_pracmist", Hlavicka = "Prac. místo", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "pomucka", Hlavicka = "Pomůcka", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "mer_jedn", Hlavicka = "Měr.jedn.", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "narok", Hlavicka = "Nárok", Typ = typeof(decimal) });
                sloupce.Add(new SestavaSloupec() { Nazev = "perioda", Hlavicka = "Perioda", Typ = typeof(short) });
                sloupce.Add(new SestavaSloupec() { Nazev = "vel1", Hlavicka = "Vel.1", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "vel2", Hlavicka = "Vel.2", Typ = typeof(string) });
                sloupce.Add(new SestavaSloupec() { Nazev = "posl_vyd", Hlavicka = "Posl.výd", Typ = typeof(DateTime) });
                sloupce.Add(new SestavaSloupec() { Nazev = "nasl_vyd", Hlavicka = "Násl.výd", Typ = typeof(DateTime) });
                sloupce.Add(new SestavaSloupec() { Nazev = "kmen_str", Hlavicka = "Středisko", Typ = typeof(string) });
                
                return sloupce;
				
			}

			//Konstruktor třídy.
			public DefSestavy_PracPomuZam(){
			}
		}
}
