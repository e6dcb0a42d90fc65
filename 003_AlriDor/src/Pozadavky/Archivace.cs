/*
 * Keeps a list of pending change records and writes them into the archiv table, and reads one
 * workflow-tagged record back. MzdovyBuff only adds to the in-memory list. FlashMzdovyBuff walks
 * that list in insertion order and inserts each entry through MzdovyZapis, then clears it. Each
 * row holds the old and new value, the user string, the date, the time as text and
 * Globals.AktObdobi. GetValues reads back a record whose user string has the "workfl:<id>:" prefix
 * that the idPozadavku overload of MzdovyBuff writes.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace AlriDor.Pozadavky
{

	[Author("AN", "2010-12-06")]
	public class Archivace
	{
		private List<str_archiv> _buff;
	
		public Archivace() 
		{
			_buff = new List<str_archiv>();
		}


		/// <summary>
		/// Takes the user from Globals.User at the moment of writing, while the six-argument
		/// overload takes the user stored in the buffered entry.
		/// </summary>
		private void MzdovyZapis(decimal os_cislo, string tabulka, string sloupec, string stare, string nove)
		{
			DateTime datum = DateTime.Now.Date;                                                     // datum zápisu
			string cas = DateTime.Now.ToString("HH:mm:ss");      // čas zápisu

			// Empty old or new values are changed to null before they go to ValueToString.
			if (stare == "")
			{
				stare = null;
			}
			if (nove == "")
			{
				nove = null;
			}

			// The same date goes into both datum and datum_zapisu, and the time goes into cas as
			// an "HH:mm:ss" string.
			SqlPrikaz.ExecuteNonQuery(" INSERT INTO archiv(uzivatel, tabulka, os_cislo, vyznam, stare, nove, datum, cas, v_obdobi, datum_zapisu) " +
											" VALUES(" + SqlPrikaz.ValueToString(Globals.User) + "," + SqlPrikaz.ValueToString(tabulka) + "," + SqlPrikaz.ValueToString(os_cislo) + "," +
											SqlPrikaz.ValueToString(sloupec) + "," + SqlPrikaz.ValueToString(stare) + "," + SqlPrikaz.ValueToString(nove) + "," + SqlPrikaz.ValueToString(datum) + "," + SqlPrikaz.ValueToString(cas) + "," + SqlPrikaz.ValueToString(Globals.AktObdobi) + "," + SqlPrikaz.ValueToString(datum) + ")", true, null);
		}

		private void MzdovyZapis(decimal os_cislo, string tabulka, string sloupec, string stare, string nove, string uziv)
		{
			DateTime datum = DateTime.Now.Date;                                                     // datum zápisu
			string cas = DateTime.Now.ToString("HH:mm:ss");      // čas zápisu

			if (stare == "")
			{
				stare = null;
			}
			if (nove == "")
			{
				nove = null;
			}

			SqlPrikaz.ExecuteNonQuery(" INSERT INTO archiv(uzivatel, tabulka, os_cislo, vyznam, stare, nove, datum, cas, v_obdobi, datum_zapisu) " +
											" VALUES(" + SqlPrikaz.ValueToString(uziv) + "," + SqlPrikaz.ValueToString(tabulka) + "," + SqlPrikaz.ValueToString(os_cislo) + "," +
											SqlPrikaz.ValueToString(sloupec) + "," + SqlPrikaz.ValueToString(stare) + "," + SqlPrikaz.ValueToString(nove) + "," + SqlPrikaz.ValueToString(datum) + "," + SqlPrikaz.ValueToString(cas) + "," + SqlPrikaz.ValueToString(Globals.AktObdobi) + "," + SqlPrikaz.ValueToString(datum) + ")", true, null);
		}

		/// <summary>
		/// Clear runs only after every insert has returned, so if one insert throws, all entries
		/// stay in the buffer, including those already written.
		/// </summary>
		public void FlashMzdovyBuff()
		{
			foreach (str_archiv st in _buff)
			{
				MzdovyZapis(st.os_cislo, st.tabulka, st.sloupec, st.stare, st.nove, st.uzivatel);
			}
			_buff.Clear();
		}


		/// <summary>
		/// Stores the user when the entry is buffered, so later changes to Globals.User do not
		/// affect rows written by FlashMzdovyBuff.
		/// </summary>
		public void MzdovyBuff(decimal os_cislo, string tabulka, string sloupec, string stare, string nove)
		{
			if (_buff == null)
			{
				_buff = new List<str_archiv>();
			}

			str_archiv st = new str_archiv();
			st.os_cislo = os_cislo;
			st.tabulka = tabulka;
			st.sloupec = sloupec;
			st.stare = stare;
			st.nove = nove;
			st.uzivatel = Globals.User;
			_buff.Add(st);
		}

		// zaznamenání zápisu workflow:číslo_poz:uživatel
		public void MzdovyBuff(decimal os_cislo, string tabulka, string sloupec, string stare, string nove, int idPozadavku)
		{
			if (_buff == null)
			{
				_buff = new List<str_archiv>();
			}

			str_archiv st = new str_archiv();
			st.os_cislo = os_cislo;
			st.tabulka = tabulka;
			st.sloupec = sloupec;
			st.stare = stare;
			st.nove = nove;
			// For example, idPozadavku 42 and user "X" give "workfl:42:X", which matches the LIKE
			// 'workfl:42:%' filter in GetValues.
			st.uzivatel = "workfl:" + idPozadavku + ":" + Globals.User;
			_buff.Add(st);
		}

		/// <summary>
		/// Reads only the first matching row. Null columns become "" and all values are trimmed.
		/// With no match it returns false and st is a new, unfilled str_archiv.
		/// </summary>
		public bool GetValues(decimal os_cislo, string tabulka, string sloupec, int idPozadavku, out str_archiv st)
		{
			bool ok = false;

			st = new str_archiv();
			using (IDataReader rdr = SqlPrikaz.ExecuteReader("select stare, nove, uzivatel from archiv " +
								" where os_cislo=" + os_cislo +
								" and tabulka=" + SqlPrikaz.ValueToString(tabulka) + " " +
								" and vyznam=" + SqlPrikaz.ValueToString(sloupec) +
								" and uzivatel LIKE ('workfl:" + idPozadavku + ":%')", null))
			{
				if (rdr.Read())
				{
					st.os_cislo = os_cislo;
					st.tabulka = tabulka;
					st.sloupec = sloupec;
					st.stare = GetNullOrData.GetString(rdr, 0, "").Trim();
					st.nove = GetNullOrData.GetString(rdr, 1, "").Trim();
					st.uzivatel = GetNullOrData.GetString(rdr, 2, "").Trim();
					ok = true;
				}
			}

			return ok;
		}

	}
}
