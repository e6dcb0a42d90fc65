/*
 * Reads and writes request header rows in ednp_zadost through SqlPrikaz, passing named parameters
 * in a ParametryPrikazu collection. The class is marked as a data object, so a data-source control
 * can bind to its Select, Insert, Update and Delete methods. Insert first works out the variable
 * symbol through VarSymbol, then stores the row and returns the new serial id. Delete removes the
 * request's detail and multi rows before the header. Exists and DuplicateIndex ask whether another
 * row with the same values exists and leave out one given id, so an edited row is not counted
 * against itself.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Exceptions;


namespace AlriDor.CSSZ.Ednp
{
	/// <summary>
	/// Marks the type so design-time tools list it as a data source for object binding.
	/// </summary>
	[System.ComponentModel.DataObject]
	public class EdnpZadost
	{
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
		public static DataTableEdnpZadost Select(int id_zadosti)
		{
			DataTableEdnpZadost _data = new DataTableEdnpZadost();
			
			// The inner join to pracovnici on os_cislo means a request whose os_cislo has no
			// employee row returns an empty table.
			const string strCommand = "SELECT ednp_zadost.id_zadosti, ednp_zadost.varsymb_podniku, ednp_zadost.os_cislo, ednp_zadost.cislo_rozhodnuti, ednp_zadost.druh, ednp_zadost.id_rod_prisl, ednp_zadost.rodne_cislo, ednp_zadost.datum_narozeni, ednp_zadost.prijmeni, ednp_zadost.jmeno, ednp_zadost.nepritomen_od, ednp_zadost.pozdeji, ednp_zadost.sluzebni, ednp_zadost.poznamka, pracovnici.prijmeni, pracovnici.jmeno, ednp_zadost.porizeno, pracovnici.id_podniku FROM ednp_zadost, pracovnici WHERE ednp_zadost.os_cislo = pracovnici.os_cislo and id_zadosti = @id_zadosti";
			
			ParametryPrikazu _params = new ParametryPrikazu();
			
			_params.Add(new VelmeZoInt32("id_zadosti", id_zadosti));
			
			using (IDataReader _reader = SqlPrikaz.ExecuteReader(strCommand, _params))
			{
				while (_reader.Read())
				{
					DataRow _row = _data.NewRow();
					
					_row["id_zadosti"] = id_zadosti;
					_row["varsymb_podniku"] = GetNullOrData.GetDbString(_reader, "varsymb_podniku", true);
					_row["os_cislo"] = GetNullOrData.GetDbDecimal(_reader, "os_cislo");
					_row["cislo_rozhodnuti"] = GetNullOrData.GetDbString(_reader, "cislo_rozhodnuti", true);
					// bez_cr is true when the decision number is DBNull or an empty string. For
					// example, a stored "" gives true, and any non-empty number gives false.
					_row["bez_cr"] = (_row["cislo_rozhodnuti"].Equals(DBNull.Value) || string.IsNullOrEmpty(_row["cislo_rozhodnuti"].ToString()));
					// A null druh becomes an empty string, so both the stored code and the display
					// lookup get "" rather than DBNull.
					string _druh = GetNullOrData.GetString(_reader, "druh", string.Empty, true);
					_row["druh"] = _druh;
					_row["druh_display"] = CisDruhDavky.Nazev(_druh);
					_row["id_rod_prisl"] = GetNullOrData.GetDbInt32(_reader, "id_rod_prisl");
					_row["rodne_cislo"] = GetNullOrData.GetDbString(_reader, "rodne_cislo", true);
					_row["datum_narozeni"] = GetNullOrData.GetDbDateTime(_reader, "datum_narozeni");
					_row["prijmeni"] = GetNullOrData.GetDbString(_reader, "prijmeni", true);
					_row["jmeno"] = GetNullOrData.GetDbString(_reader, "jmeno", true);
					_row["nepritomen_od"] = GetNullOrData.GetDbDateTime(_reader, "nepritomen_od");
					// Stored as a bool that is true only when the text is exactly lowercase "a".
					// Convert.ToString turns DBNull into an empty string, so a null value and an
					// "A" both give false.
					_row["sluzebni"] = "a" == Convert.ToString(GetNullOrData.GetDbString(_reader, "sluzebni", true));
					_row["poznamka"] = GetNullOrData.GetDbString(_reader, "poznamka", true);
					
					_data.Rows.Add(_row);
				}
				
				_reader.Close();
			}
			
			return _data;
		}
		
		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static void Insert(
			out int id_zadosti, 
			decimal os_cislo, 
			string cislo_rozhodnuti, 
			string druh, 
			DateTime? nepritomen_od, 
			int? id_rod_prisl, 
			string rodne_cislo, 
			DateTime? datum_narozeni, 
			string prijmeni, 
			string jmeno
		)
		{
			// The {0} slot in the id position is not a parameter. It is passed to InsertWithSerial
			// together with the table and key column names, and that call returns the new id.
			const string strCommand = "INSERT INTO ednp_zadost(id_zadosti, varsymb_podniku, os_cislo, cislo_rozhodnuti, druh, nepritomen_od, id_rod_prisl, rodne_cislo, datum_narozeni, prijmeni, jmeno, porizeno)VALUES({0}, @varsymb_podniku, @os_cislo, @cislo_rozhodnuti, @druh, @nepritomen_od, @id_rod_prisl, @rodne_cislo, @datum_narozeni, @prijmeni, @jmeno, @porizeno)";
			
			// Runs before any parameter is built. It throws NoticeException when no variable
			// symbol can be found, and in that case no row is inserted.
			string varsymb = VarSymbol(os_cislo);
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			
			_params.Add(new VelmeZo("varsymb_podniku", varsymb, DbType.String));
			_params.Add(new VelmeZo("os_cislo", os_cislo, DbType.Decimal));
			_params.Add(new VelmeZo("cislo_rozhodnuti", cislo_rozhodnuti, DbType.String));
			_params.Add(new VelmeZo("druh", druh, DbType.String));
			_params.Add(new VelmeZo("nepritomen_od", nepritomen_od, DbType.DateTime));
			_params.Add(new VelmeZo("id_rod_prisl", id_rod_prisl, DbType.Int32));
			_params.Add(new VelmeZo("rodne_cislo", rodne_cislo, DbType.String));
			_params.Add(new VelmeZo("datum_narozeni", datum_narozeni, DbType.DateTime));
			_params.Add(new VelmeZo("prijmeni", prijmeni, DbType.String));
			_params.Add(new VelmeZo("jmeno", jmeno, DbType.String));
			// The creation time is sent as a local-time string in 24-hour yyyy-MM-dd HH:mm:ss
			// form, not as a DateTime parameter.
			_params.Add(new VelmeZo("porizeno", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), DbType.String));
			
			id_zadosti = SqlPrikaz.InsertWithSerial(strCommand, "ednp_zadost", "id_zadosti", true, _params);
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
		public static void Update(
			int original_id_zadosti, 
			string cislo_rozhodnuti, 
			string druh, 
			DateTime? nepritomen_od, 
			int? id_rod_prisl, 
			string rodne_cislo, 
			DateTime? datum_narozeni, 
			string prijmeni, 
			string jmeno
		)
		{
			// os_cislo, varsymb_podniku and porizeno are not in the SET list, so they keep the
			// values they were given at insert.
			const string strCommand = "UPDATE ednp_zadost SET cislo_rozhodnuti = @cislo_rozhodnuti , druh = @druh , nepritomen_od = @nepritomen_od , id_rod_prisl = @id_rod_prisl , rodne_cislo = @rodne_cislo , datum_narozeni = @datum_narozeni , prijmeni = @prijmeni , jmeno = @jmeno  WHERE id_zadosti = @original_id_zadosti";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			_params.Add(new VelmeZo("original_id_zadosti", original_id_zadosti, DbType.Int32));
			_params.Add(new VelmeZo("cislo_rozhodnuti", cislo_rozhodnuti, DbType.String));
			_params.Add(new VelmeZo("druh", druh, DbType.String));
			_params.Add(new VelmeZo("nepritomen_od", nepritomen_od, DbType.DateTime));
			_params.Add(new VelmeZo("id_rod_prisl", id_rod_prisl, DbType.Int32));
			_params.Add(new VelmeZo("rodne_cislo", rodne_cislo, DbType.String));
			_params.Add(new VelmeZo("datum_narozeni", datum_narozeni, DbType.DateTime));
			_params.Add(new VelmeZo("prijmeni", prijmeni, DbType.String));
			_params.Add(new VelmeZo("jmeno", jmeno, DbType.String));
			
			SqlPrikaz.ExecuteNonQuery(strCommand, true, _params);
		}

		[System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Delete)]
		public static void Delete(int original_id_zadosti)
		{
			// Child rows are removed before the header, so none are left pointing to a deleted
			// id_zadosti. Swapping this order with the header delete would leave them orphaned, or
			// make the delete fail where the database enforces the link.
			EdnpZadostUdaje.DeleteAll(original_id_zadosti);
			EdnpZadostMulti.DeleteAll(original_id_zadosti);
			
			const string strCommand = "DELETE FROM ednp_zadost WHERE id_zadosti = @original_id_zadosti";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			_params.Add(new VelmeZo("original_id_zadosti", original_id_zadosti, DbType.Int32));
			
			SqlPrikaz.ExecuteNonQuery(strCommand, true, _params);
		}
		
		public static bool Exists(int not_id_zadosti, string cislo_rozhodnuti, decimal os_cislo)
		{ 
			// min() yields NULL when no row matches, which maps to an int? without a value. With
			// cislo_rozhodnuti null, the "=" comparison is never true in SQL, so the result is
			// always false.
			const string strCommand = "SELECT min(id_zadosti) FROM ednp_zadost WHERE id_zadosti <> @not_id_zadosti and os_cislo = @os_cislo and cislo_rozhodnuti = @cislo_rozhodnuti";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			
			_params.Add(new VelmeZo("not_id_zadosti", not_id_zadosti, DbType.Int32));
			_params.Add(new VelmeZo("os_cislo", os_cislo, DbType.Decimal));
			_params.Add(new VelmeZo("cislo_rozhodnuti", cislo_rozhodnuti, DbType.String));
			
			return SqlPrikaz.ExecuteScalar<int?>(strCommand, ref _params).HasValue;
		}

		/// <summary>
		/// Same pattern as Exists, with druh and nepritomen_od added. A null nepritomen_od or null
		/// cislo_rozhodnuti never matches, so no duplicate is reported for it.
		/// </summary>
		public static bool DuplicateIndex(int not_id_zadosti, decimal os_cislo, string druh, DateTime? nepritomen_od, string cislo_rozhodnuti)
		{ 
			const string strCommand = "SELECT min(id_zadosti) FROM ednp_zadost WHERE id_zadosti <> @not_id_zadosti and os_cislo = @os_cislo and druh = @druh and nepritomen_od = @nepritomen_od and cislo_rozhodnuti = @cislo_rozhodnuti";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			
			_params.Add(new VelmeZo("not_id_zadosti", not_id_zadosti, DbType.Int32));
			_params.Add(new VelmeZo("os_cislo", os_cislo, DbType.Decimal));
			_params.Add(new VelmeZo("druh", druh, DbType.String));
			_params.Add(new VelmeZo("nepritomen_od", nepritomen_od, DbType.DateTime));
			_params.Add(new VelmeZo("cislo_rozhodnuti", cislo_rozhodnuti, DbType.String));
			
			return SqlPrikaz.ExecuteScalar<int?>(strCommand, ref _params).HasValue;
		}
		
		/// <summary>
		/// Finds the employee's company through the join and reads its variable symbol from
		/// c_pole1. It first tries the owner row typed 'vl'. Only when nothing is found and
		/// Globals.IsViceIco is set does it retry with 'sh'. If neither query finds a row, it
		/// throws.
		/// </summary>
		private static string VarSymbol(decimal os_cislo)
		{
			string var_symb = "";
			string strCommand;
			// These start at 0 and take the values read from the database. id_podniku is used only
			// in the final error text.
			int? id_podniku = 0;
			int? pobocka = 0;
			// ToLower makes the switch case-insensitive, so both "a" and "A" turn on branch-level
			// lookup.
			bool ext_evid_pobočky = Parametr_cti.Get("evid_pobocky").ToLower() == "a";
			
			ParametryPrikazu _params = new ParametryPrikazu(); 
			_params.Add(new VelmeZo("os_cislo", os_cislo, DbType.Decimal));
			IDataReader myReader = SqlPrikaz.ExecuteReader("select pracovnici.id_podniku, osoby_typ.c_pole1, stred.pobocka from pracovnici, osoby, osoby_typ, stred where os_cislo = @os_cislo and pracovnici.id_podniku = osoby.id_podniku and stred.str = pracovnici.kmen_str and osoby.id_osoby = osoby_typ.id_osoby and osoby_typ.typ = 'vl'", ref _params);
			
			bool reader_filled = myReader.Read ();
			if (!reader_filled && Globals.IsViceIco)
			{
				myReader = SqlPrikaz.ExecuteReader("select pracovnici.id_podniku, osoby_typ.c_pole1, stred.pobocka from pracovnici, osoby, osoby_typ, stred where os_cislo = @os_cislo and pracovnici.id_podniku = osoby.id_podniku and stred.str = pracovnici.kmen_str and osoby.id_osoby = osoby_typ.id_osoby and osoby_typ.typ = 'sh'", ref _params);		
				reader_filled = myReader.Read ();
			}
			
			if (!reader_filled)
			{
				throw new NoticeException("Pro osobní číslo: " + os_cislo.ToString() + " se nepodařilo zjistit ID podniku");
			}
			
			if (reader_filled)
			{
				id_podniku = GetNullOrData.GetInt32(myReader, 0);
				var_symb = GetNullOrData.GetString(myReader, 1, true);
				pobocka = GetNullOrData.GetInt32(myReader, 2);
				
				myReader.Close();
			}
			
			// A branch symbol is used only when the branch number is above 0 and the branch
			// setting is on. For example, with pobocka 3 and the setting "a", a non-empty var_symb
			// in pobocky row 3 replaces the company symbol, while an empty one keeps it.
			if ((pobocka ?? 0) > 0 && ext_evid_pobočky)
			{
				// The same parameter collection is reused, so it still holds os_cislo next to the
				// new pobocka.
				_params.Add(new VelmeZo("pobocka", pobocka, DbType.Int32));
				strCommand = "SELECT var_symb " +
					"FROM pobocky " +
					"WHERE pobocky.pobocka = @pobocka";
				
				string varSymbPobocka = SqlPrikaz.ExecuteScalarString(strCommand, _params);
				if (!string.IsNullOrEmpty(varSymbPobocka))
				{
					var_symb = varSymbPobocka;
				}
			}
			
			// The method never returns an empty symbol. If neither the company nor the branch
			// supplied one, it throws with both ids in the message.
			if (string.IsNullOrEmpty(var_symb))
			{
				throw new NoticeException("Není vyplněn variabilní symbol ČSSZ pro pobočku číslo = " + pobocka + " ani pro podniku s ID = " + id_podniku);
			}
			
			return var_symb;
		}
	}
}
