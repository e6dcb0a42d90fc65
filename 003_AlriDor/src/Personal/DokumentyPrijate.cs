/*
 * Stores and lists received documents for employees. Each document row in dok_prijate points
 * either to a stored binary in info_blob or to a path in shared storage. The read methods fill
 * DataTables with fixed column sets for data-bound display: type lookups, the current employee's
 * portal documents, and the binary of a single blob. The insert methods shorten and check the text
 * inputs and split the file name into base and extension. One overload first saves the bytes as a
 * new blob, and the other links an existing blob and then sets its usage code to 13.
 */
using System;
using System.ComponentModel;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Security;

namespace AlriDor.Personal;

[DataObject(true)]
public class DokumentyPrijate
{
	/// <summary>
	/// Returns an empty string without querying when no type id is given; otherwise returns the
	/// type's name, with an empty string as the fallback passed to the scalar call.
	/// </summary>
	public static string NazevTypu(string idTypu)
	{
		if (string.IsNullOrEmpty(idTypu))
		{
			return string.Empty;
		}
		return SqlPrikaz.ExecuteScalarString("select nazev from dok_druhy_prijat where id_druhu = " + SqlPrikaz.ValueToString(idTypu), string.Empty, true);
	}

	/// <summary>
	/// Lists every type that has a name, without the portal filter.
	/// </summary>
	[DataObjectMethod(DataObjectMethodType.Select)]
	public static DataTable TypyDokumentu()
	{
		return TypyDokumentu(null);
	}

	[DataObjectMethod(DataObjectMethodType.Select)]
	public static DataTable TypyDokumentu(short? vych_hodn_portal)
	{
		DataTable dataTable = new DataTable();
		dataTable.Columns.Add("id", typeof(string));
		dataTable.Columns.Add("nazev", typeof(string));
		string cmdText = "SELECT id_druhu, nazev FROM dok_druhy_prijat WHERE nazev IS NOT NULL " + ((!vych_hodn_portal.HasValue) ? "" : "AND vych_hodn_portal = @vych_hodn_portal ") + "ORDER BY nazev";
		// The parameter is added even when the value is null. In that case the command text
		// contains no placeholder for it.
		ParametryPrikazu parametryPrikazu = new ParametryPrikazu
		{
			new VelmeZo("vych_hodn_portal", DbType.Int16, vych_hodn_portal)
		};
		using (IDataReader dataReader = SqlPrikaz.ExecuteReader(cmdText, parametryPrikazu))
		{
			while (dataReader.Read())
			{
				DataRow dataRow = dataTable.Rows.Add();
				dataRow["id"] = GetNullOrData.GetDbString(dataReader, "id_druhu");
				dataRow["nazev"] = GetNullOrData.GetDbString(dataReader, "nazev");
			}
			dataReader.Close();
			return dataTable;
		}
	}

	[DataObjectMethod(DataObjectMethodType.Select)]
	public static DataTable DokumentyPrijateZamestnanec(string docType)
	{
		// Only rows flagged with portal 'p' for the current employee are read, ordered by the date
		// they were received.
		string text = "SELECT dp.id, dp.typ_dokumentu, c.nazev AS nazev_typu, dp.datum_prijeti, dp.nazev_soubor, dp.poznamka, dp.id_blob, dp.sdilene_uloziste, dp.vystavil, dp.datum_vystaveni FROM dok_prijate dp LEFT OUTER JOIN dok_druhy_prijat c ON c.id_druhu = dp.typ_dokumentu WHERE ( dp.os_cislo = " + Globals.OsCislo + " ) AND ( dp.portal = 'p')";
		if (!string.IsNullOrEmpty(docType))
		{
			// An empty or null docType returns all types.
			text = text + " AND dp.typ_dokumentu = " + SqlPrikaz.ValueToString(docType);
		}
		text += " ORDER BY dp.datum_prijeti";
		DataTable dataTable = new DataTable();
		dataTable.Columns.Add("id", typeof(int));
		dataTable.Columns.Add("typ_dokumentu", typeof(string));
		dataTable.Columns.Add("nazev_typu", typeof(string));
		dataTable.Columns.Add("datum_prijeti", typeof(DateTime));
		dataTable.Columns.Add("nazev_souboru", typeof(string));
		dataTable.Columns.Add("poznamka", typeof(string));
		dataTable.Columns.Add("id_blob", typeof(int));
		// The table's columns uloziste and zdroj are named differently from the query's
		// sdilene_uloziste. zdroj has no query column at all and is filled in the loop below.
		dataTable.Columns.Add("uloziste", typeof(string));
		dataTable.Columns.Add("zdroj", typeof(string));
		dataTable.Columns.Add("vystavil", typeof(string));
		dataTable.Columns.Add("datum_vystaveni", typeof(DateTime));
		using (IDataReader dataReader = SqlPrikaz.ExecuteReader(text, null))
		{
			while (dataReader.Read())
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow["id"] = GetNullOrData.GetDbInt32(dataReader, "id");
				dataRow["typ_dokumentu"] = GetNullOrData.GetString(dataReader, "typ_dokumentu");
				dataRow["nazev_typu"] = GetNullOrData.GetString(dataReader, "nazev_typu");
				dataRow["datum_prijeti"] = GetNullOrData.GetDbDateTime(dataReader, "datum_prijeti");
				// A null file name is shown as "neznamy_soubor".
				dataRow["nazev_souboru"] = GetNullOrData.GetString(dataReader, "nazev_soubor", "neznamy_soubor");
				dataRow["datum_vystaveni"] = GetNullOrData.GetDbDateTime(dataReader, "datum_vystaveni");
				dataRow["vystavil"] = GetNullOrData.GetDbString(dataReader, "vystavil");
				dataRow["poznamka"] = GetNullOrData.GetString(dataReader, "poznamka");
				dataRow["id_blob"] = GetNullOrData.GetDbInt32(dataReader, "id_blob");
				string @string = GetNullOrData.GetString(dataReader, "sdilene_uloziste", "");
				dataRow["uloziste"] = @string.Trim();
				// A row with a blob id is labelled as coming from the database, even if it also
				// has a storage path.
				if (GetNullOrData.GetInt32(dataReader, "id_blob").HasValue)
				{
					dataRow["zdroj"] = ReadGlobalResource.ZmenaTextu("[%Databáze%]");
				}
				else
				{
					// A row with neither a blob id nor a storage path is left out of the result
					// entirely.
					if (@string == "")
					{
						continue;
					}
					dataRow["zdroj"] = ReadGlobalResource.ZmenaTextu("[%Sdílené úložiště%]");
				}
				dataTable.Rows.Add(dataRow);
			}
			dataReader.Close();
			return dataTable;
		}
	}

	[DataObjectMethod(DataObjectMethodType.Select)]
	public static DataTable BinaryDokument(int? id_blob)
	{
		DataTable dataTable = new DataTable();
		dataTable.Columns.Add("id_blob", typeof(int));
		dataTable.Columns.Add("blob", typeof(byte[]));
		// A null id returns the empty two-column table without touching the database.
		if (!id_blob.HasValue)
		{
			return dataTable;
		}
		string text = "SELECT b.id, b.informace, b2.komprese FROM info_blob b LEFT OUTER JOIN info_blob2 b2 ON b2.id = b.id WHERE b.id = " + SqlPrikaz.ValueToString(id_blob);
		IDataReader dataReader = null;
		try
		{
			dataReader = SqlPrikaz.ExecuteReader(text, null);
			while (dataReader.Read())
			{
				DataRow dataRow = dataTable.NewRow();
				dataRow["id_blob"] = GetNullOrData.GetDbInt32(dataReader, "id");
				// Index 1 is b.informace by its position in the SELECT. Because of the left join,
				// komprese is null when info_blob2 has no matching row.
				dataRow["blob"] = GetNullOrData.GetBlob(dataReader, 1, GetNullOrData.GetInt32(dataReader, "komprese"));
				dataTable.Rows.Add(dataRow);
			}
		}
		finally
		{
			// The reader is closed and disposed even if reading a blob throws.
			if (dataReader != null)
			{
				if (!dataReader.IsClosed)
				{
					dataReader.Close();
				}
				dataReader.Dispose();
			}
		}
		return dataTable;
	}

	[DataObjectMethod(DataObjectMethodType.Insert)]
	public static void InsertPrijatyDokument(decimal os_cislo, short? cislo_pom, string typ_dokumentu, string vystavil, DateTime? datum_vystaveni, string poznamka, DateTime? datum_prijeti, string nazev_souboru, byte[] data, out int? inserted_id)
	{
		inserted_id = null;
		// Null or empty data inserts nothing and leaves inserted_id null.
		if (data == null || data.Length <= 0)
		{
			return;
		}
		if (!datum_prijeti.HasValue)
		{
			// A missing receipt date defaults to today with the time stripped.
			datum_prijeti = DateTime.Now.Date;
		}
		typ_dokumentu = InputChecker.Text(typ_dokumentu, 7, "typ_dokumentu");
		// vystavil and poznamka are cut to 50 characters before they are checked.
		if (vystavil != null && vystavil.Length > 50)
		{
			vystavil = vystavil.Substring(0, 50);
		}
		vystavil = InputChecker.Text(vystavil, "vystavil");
		if (poznamka != null && poznamka.Length > 50)
		{
			poznamka = poznamka.Substring(0, 50);
		}
		poznamka = InputChecker.Text(poznamka, "poznamka");
		string text = "";
		if (nazev_souboru != null)
		{
			nazev_souboru = nazev_souboru.Trim();
			// The extension starts at the last dot. For "report.final.pdf", text becomes ".pdf"
			// and the base becomes "report.final".
			int num = nazev_souboru.LastIndexOf('.');
			if (num >= 0)
			{
				text = nazev_souboru.Substring(num).Trim();
				nazev_souboru = nazev_souboru.Substring(0, num).Trim();
			}
			// Only the base is shortened, so the extension survives. A 120-character base with
			// ".pdf" is cut to 96 characters, giving 100 in total.
			if (nazev_souboru.Length + text.Length > 100)
			{
				nazev_souboru = nazev_souboru.Substring(0, 100 - text.Length);
			}
			nazev_souboru += text;
			if (num >= 0)
			{
				// A name ending with a bare dot yields an empty extension. Otherwise the leading
				// dot is dropped, so ".pdf" becomes "pdf", the form handed to the blob store.
				if (text.Length == 1)
				{
					text = "";
				}
				else
				{
					text = text.Substring(1);
				}
			}
		}
		nazev_souboru = InputChecker.Text(nazev_souboru, "nazev_souboru");
		// The receiver is the current user or the person they stand in for, with the name cut to
		// 32 characters.
		string text2 = Pracovnik.CeleJmeno(Globals.OsCisloAktUserNeboZastupovany);
		if (text2.Length > 32)
		{
			text2 = text2.Substring(0, 32);
		}
		int? blob_id = null;
		// Saves the bytes as a new blob with usage code 13 and the extension. blob_id is filled by
		// reference.
		SqlPrikaz.SaveByteToInfoBlob(ref blob_id, os_cislo, cislo_pom, 13, null, null, data, true, null, null, text, true);
		// If no blob id came back, no document row is written and inserted_id stays null.
		if (blob_id.HasValue)
		{
			// {0} is left for InsertWithSerial, which is given the table name and the key column
			// "id".
			string cmdText = "INSERT INTO dok_prijate ( id, os_cislo, typ_dokumentu, datum_prijeti, prijal, datum_vystaveni, vystavil, nazev_soubor, poznamka, id_blob, portal ) VALUES ( {0}, @os_cislo, @typ_dokumentu, @datum_prijeti, @prijal, @datum_vystaveni, @vystavil, @nazev_soubor, @poznamka, @id_blob, @portal )";
			ParametryPrikazu parametryPrikazu = new ParametryPrikazu
			{
				new VelmeZo("os_cislo", os_cislo),
				new VelmeZo("typ_dokumentu", typ_dokumentu, DbType.String),
				new VelmeZo("datum_prijeti", datum_prijeti),
				new VelmeZo("prijal", text2, DbType.String),
				new VelmeZo("datum_vystaveni", datum_vystaveni, DbType.DateTime),
				new VelmeZo("vystavil", vystavil, DbType.String),
				new VelmeZo("nazev_soubor", nazev_souboru, DbType.String),
				new VelmeZo("poznamka", poznamka, DbType.String),
				new VelmeZo("id_blob", blob_id, DbType.Int32),
				new VelmeZo("portal", "p")
			};
			inserted_id = SqlPrikaz.InsertWithSerial(cmdText, "dok_prijate", "id", ref parametryPrikazu, true);
		}
	}

	[DataObjectMethod(DataObjectMethodType.Insert)]
	public static void InsertPrijatyDokument(string typ_dokumentu, string vystavil, DateTime? datum_vystaveni, string poznamka, DateTime? datum_prijeti, string nazev_souboru, byte[] data, out int? inserted_id)
	{
		// Takes the employee number and relationship number from the current global context.
		InsertPrijatyDokument(Globals.OsCisloPomer.OsCislo, Globals.OsCisloPomer.CisloPom, typ_dokumentu, vystavil, datum_vystaveni, poznamka, datum_prijeti, nazev_souboru, data, out inserted_id);
	}

	[DataObjectMethod(DataObjectMethodType.Insert)]
	public static void InsertAndAttachToExistingInfoBlob(decimal os_cislo, short? cislo_pom, string typ_dokumentu, string vystavil, DateTime? datum_vystaveni, string poznamka, DateTime? datum_prijeti, string nazev_souboru, int id_blob, out int? inserted_id)
	{
		inserted_id = null;
		// Zero or negative blob ids insert nothing and leave inserted_id null.
		if (id_blob <= 0)
		{
			return;
		}
		if (!datum_prijeti.HasValue)
		{
			datum_prijeti = DateTime.Now.Date;
		}
		// Applies the same input shortening and file name splitting as the first overload. Here
		// the extension ends up unused, because no blob is saved.
		typ_dokumentu = InputChecker.Text(typ_dokumentu, 7, "typ_dokumentu");
		if (vystavil != null && vystavil.Length > 50)
		{
			vystavil = vystavil.Substring(0, 50);
		}
		vystavil = InputChecker.Text(vystavil, "vystavil");
		if (poznamka != null && poznamka.Length > 50)
		{
			poznamka = poznamka.Substring(0, 50);
		}
		poznamka = InputChecker.Text(poznamka, "poznamka");
		string text = "";
		if (nazev_souboru != null)
		{
			nazev_souboru = nazev_souboru.Trim();
			int num = nazev_souboru.LastIndexOf('.');
			if (num >= 0)
			{
				text = nazev_souboru.Substring(num).Trim();
				nazev_souboru = nazev_souboru.Substring(0, num).Trim();
			}
			if (nazev_souboru.Length + text.Length > 100)
			{
				nazev_souboru = nazev_souboru.Substring(0, 100 - text.Length);
			}
			nazev_souboru += text;
			if (num >= 0)
			{
				if (text.Length == 1)
				{
					text = "";
				}
				else
				{
					text = text.Substring(1);
				}
			}
		}
		nazev_souboru = InputChecker.Text(nazev_souboru, "nazev_souboru");
		string text2 = Pracovnik.CeleJmeno(Globals.OsCisloAktUserNeboZastupovany);
		if (text2.Length > 32)
		{
			text2 = text2.Substring(0, 32);
		}
		string cmdText = "INSERT INTO dok_prijate ( id, os_cislo, typ_dokumentu, datum_prijeti, prijal, datum_vystaveni, vystavil, nazev_soubor, poznamka, id_blob, portal ) VALUES ( {0}, @os_cislo, @typ_dokumentu, @datum_prijeti, @prijal, @datum_vystaveni, @vystavil, @nazev_soubor, @poznamka, @id_blob, @portal )";
		ParametryPrikazu parametryPrikazu = new ParametryPrikazu
		{
			new VelmeZo("os_cislo", os_cislo),
			new VelmeZo("typ_dokumentu", typ_dokumentu, DbType.String),
			new VelmeZo("datum_prijeti", datum_prijeti),
			new VelmeZo("prijal", text2, DbType.String),
			new VelmeZo("datum_vystaveni", datum_vystaveni, DbType.DateTime),
			new VelmeZo("vystavil", vystavil, DbType.String),
			new VelmeZo("nazev_soubor", nazev_souboru, DbType.String),
			new VelmeZo("poznamka", poznamka, DbType.String),
			new VelmeZo("id_blob", id_blob, DbType.Int32),
			new VelmeZo("portal", "p")
		};
		// The document row is inserted before the blob's usage is changed. If the insert throws,
		// the blob stays as it was.
		inserted_id = SqlPrikaz.InsertWithSerial(cmdText, "dok_prijate", "id", ref parametryPrikazu, true);
		// Sets the linked blob's usage to 13, the code the first overload gives new blobs. Rows
		// that already have 13 are not touched.
		SqlPrikaz.ExecuteNonQuery("update info_blob set pouziti=13 where id=@id_blob and pouziti<>13", true, new ParametryPrikazu
		{
			new VelmeZo("id_blob", id_blob, DbType.Int32)
		});
	}
}
