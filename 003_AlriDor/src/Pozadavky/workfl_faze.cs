/*
 * Loads and saves the phases of a workflow identified by a master id. NactiFaze reads every phase
 * row with its four per-phase UI settings from workfl_faze and workfl_faze_un, caches the list per
 * master id and can translate descriptions. The constructors pick one phase out of that list by
 * its number, and the properties expose its fields. Insert writes one phase row plus four
 * workfl_faze_un rows encoded by _ValuesToString, then drops the master's cache entry so the next
 * NactiFaze call reads the database again.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Threading;


using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Each instance holds a single phase, resolved once in the constructor and not reloaded
    /// afterwards.
    /// </summary>
    [Author("XY", "2012-12-05")]
    public class workfl_faze
    {
        /// <summary>
        /// Holds the matched phase, or a default-constructed value with zero/null fields when no
        /// phase of the requested number exists.
        /// </summary>
        private Str_workfl_faze _str_faze;

        /// <summary>
        /// Uses translation of the description by default, the same as the one-argument NactiFaze.
        /// </summary>
        public workfl_faze(int id_master, int c_faze)
        {
            _str_faze = _NactiParam(id_master, c_faze, true);
        }

		public workfl_faze(int id_master, int c_faze, bool preklad)
		{
			_str_faze = _NactiParam(id_master, c_faze, preklad);
		}

        public int IdMaster {
            get {
                return _str_faze.id_master;
            }
        }

        public int Faze
        {
            get
            {
                return _str_faze.faze;
            }
        }

        public string Popis
        {
            get
            {
                return _str_faze.popis;
            }
        }


        /// <summary>
        /// A null list yields a fresh empty list so callers can iterate without checks; that list
        /// is not stored, so adding to it does not change the phase.
        /// </summary>
        public List<Str_workfl_UI> UN_Adresat
        {
            get
            {
                if (_str_faze.ui_adresat == null)
                {
                    return new List<Str_workfl_UI>();
                }
                else
                {
                    return _str_faze.ui_adresat;
                }
            }
        }

        public List<Str_workfl_UI> UN_Spravce
        {
            get
            {
                if (_str_faze.ui_spravce == null)
                {
                    return new List<Str_workfl_UI>();
                }
                else
                {
                    return _str_faze.ui_spravce;
                }
            }
        }

        public List<Str_workfl_UI> UN_Ostatni
        {
            get
            {
                if (_str_faze.ui_ostatni == null)
                {
                    return new List<Str_workfl_UI>();
                }
                else
                {
                    return _str_faze.ui_ostatni;
                }
            }
        }

        public List<Str_workfl_UI> UN_Vydavat
        {
            get
            {
                if (_str_faze.ui_vydavat == null)
                {
                    return new List<Str_workfl_UI>();
                }
                else
                {
                    return _str_faze.ui_vydavat;
                }
            }
        }

        /// <summary>
        /// Gives the whole underlying phase value, including the four UI lists as stored (possibly
        /// null), unlike the UN_ properties.
        /// </summary>
        public Str_workfl_faze GetParam()
        {
            return _str_faze;
        }

		public int? GetIdSablony
		{
			get
			{
				return _str_faze.id_sablony;
			}
		}

		/// <summary>
		/// Linear search over all phases of the master, returning the first with a matching number;
		/// e.g. phases 1, 2, 3 and c_faze 3 return the third, while c_faze 5 returns the empty
		/// default.
		/// </summary>
		static Str_workfl_faze _NactiParam(int id_master, int c_faze, bool preklad)
		{
			Str_workfl_faze param = new Str_workfl_faze();
			List<Str_workfl_faze> list = NactiFaze(id_master, preklad);
			foreach (Str_workfl_faze str_faze in list)
			{
				if (str_faze.faze == c_faze)
				{
					return str_faze;
				}
			}
			return param;
		}

		public static List<Str_workfl_faze> NactiFaze(int id_master)
		{
			return NactiFaze(id_master, true);
		}

		public static List<Str_workfl_faze> NactiFaze(int id_master, bool preklad)
		{
			Str_workfl_faze str = new Str_workfl_faze();
			List<Str_workfl_faze> list = new List<Str_workfl_faze>();
			// The cache key is per master, e.g. id_master 42 gives "workfl_faze.42"; a hit skips
			// the database entirely.
			object objekt = AlriDor.Data.CacheInfo.GetItemFromCache("workfl_faze." + id_master.ToString());
			if (objekt != null)
				list = (List<Str_workfl_faze>)objekt;
			else
			{
				IDataReader dr = null;
				try
				{
					ParametryPrikazu parametry = new ParametryPrikazu();
					parametry.Add(new VelmeZo("id_master", System.Data.DbType.Int32, id_master));
					// Result columns 0–3 are the un strings for adresat, ostatni, spravce and
					// vydav, then 4 faze, 5 popis, 6 id_sablony; the index-based reads below
					// depend on this order.
					dr = SqlPrikaz.ExecuteReader("select (select UN.un from workfl_faze_un UN where F.id_master = UN.id_master and F.faze = UN.faze and UN.ident = 'adresat'), (select UN.un from workfl_faze_un UN where F.id_master = UN.id_master and F.faze = UN.faze and UN.ident = 'ostatni'), (select UN.un from workfl_faze_un UN where F.id_master = UN.id_master and F.faze = UN.faze and UN.ident = 'spravce') ,(select UN.un from workfl_faze_un UN where F.id_master = UN.id_master and F.faze = UN.faze and UN.ident = 'vydav'),F.faze, F.popis, F.id_sablony  from workfl_faze F where F.id_master = @id_master order by F.faze", parametry);
					while (dr.Read())
					{
						str.id_master = id_master;
						// A null phase number is read as 0.
						str.faze = GetNullOrData.GetInt32(dr, 4, 0);
						// A missing workfl_faze_un row gives null, read as an empty string before
						// being parsed into a UI list.
						str.ui_adresat = WorkflUISettings.NactiHodnotu(GetNullOrData.GetString(dr, 0, "").Trim());
						str.ui_ostatni = WorkflUISettings.NactiHodnotu(GetNullOrData.GetString(dr, 1, "").Trim());
						str.ui_spravce = WorkflUISettings.NactiHodnotu(GetNullOrData.GetString(dr, 2, "").Trim());
						str.ui_vydavat = WorkflUISettings.NactiHodnotu(GetNullOrData.GetString(dr, 3, "").Trim());
						// A null description falls back to "Krok" plus the number, e.g. phase 2
						// gives "Krok 2", and is trimmed either way.
						str.popis = GetNullOrData.GetString(dr, 5, "Krok " + str.faze.ToString()).Trim();
						str.id_sablony = GetNullOrData.GetInt32(dr, 6);
						list.Add(str);
					}
				}
				finally
				{
					// The reader is closed and disposed even when a read throws; the exception
					// then propagates, so nothing is cached for a failed load.
					if (dr != null)
					{
						if (!dr.IsClosed) dr.Close();
						dr.Dispose();
					}
				}
				// An empty list is cached as well when the master has no phases.
				AlriDor.Data.CacheInfo.AddItemToCache("workfl_faze." + id_master.ToString(), list);
			}
			// Translation runs only when the caller asks for it, Globals.PrekladDat is on, and the
			// UI culture name does not start with "cs"; e.g. "cs-CZ" returns the list unchanged,
			// "en-US" translates each popis into a separately built list.
			if (preklad && Globals.PrekladDat && !System.Threading.Thread.CurrentThread.CurrentUICulture.Name.StartsWith("cs"))
			{
				List<Str_workfl_faze> list_preklad = new List<Str_workfl_faze>();
				for (int i = 0; i < list.Count; i++)
				{
					Str_workfl_faze strtemp = list[i];
					strtemp.popis = AlriDor.Data.GetNullOrData.GetStringPreklad(strtemp.popis);
					list_preklad.Add(strtemp);
				}
				return list_preklad;
			}
			else
				return list;
		}


        /// <summary>
        /// Inserts the phases one by one in list order, each clearing the cache of its own master.
        /// </summary>
        public static void Insert(List<Str_workfl_faze> str)
        {
            foreach (Str_workfl_faze s in str)
            {
                Insert(s);
            }
        }

        public static void Insert(Str_workfl_faze s)
		{
			// Timestamp of the insert, stored as a string in the cas column.
			string cas = AlriDor.Funkce.F_DateTime.DateTimeToString17(DateTime.Now);
			// When the phase refers to a template id greater than zero, the matching info_blob row
			// with pouziti 106 gets os_cislo set to 0 before the phase is written.
			if (s.id_sablony > 0)
			{
				ParametryPrikazu parok = new ParametryPrikazu();
				parok.Add(new VelmeZo("krok", System.Data.DbType.Int32, s.faze));
				parok.Add(new VelmeZo("id_master", System.Data.DbType.Int32, s.id_master));
				parok.Add(new VelmeZo("id", System.Data.DbType.Int32, s.id_sablony));
				AlriDor.Data.SqlPrikaz.ExecuteNonQuery("update info_blob set os_cislo=0 where id=@id and pouziti=106", true, parok);
			}
			ParametryPrikazu parametry = new ParametryPrikazu();
			parametry.Add(new VelmeZo("id_master", System.Data.DbType.Int32, s.id_master));
			parametry.Add(new VelmeZo("faze", System.Data.DbType.Int32, s.faze));
			parametry.Add(new VelmeZo("popis", System.Data.DbType.String, s.popis));
			parametry.Add(new VelmeZo("id_sablony", System.Data.DbType.Int32, s.id_sablony));
			parametry.Add(new VelmeZo("cas", System.Data.DbType.String, cas));
			parametry.Add(new VelmeZo("zapsal", System.Data.DbType.String, AlriDor.Globals.OsCisloAktUser));
			// zapsal records the personal number of the current user.
			AlriDor.Data.SqlPrikaz.ExecuteNonQuery("insert into workfl_faze (id_master, faze, popis, id_sablony, cas, zapsal) values (@id_master, @faze, @popis, @id_sablony, @cas, @zapsal)", true, parametry);
			// Serialising the lists happens before the UI rows are inserted, because Text and Html
			// values are first written to info blobs here.
			string adresat = _ValuesToString(s.id_master, s.ui_adresat);
			string spravce = _ValuesToString(s.id_master, s.ui_spravce);
			string vydavat = _ValuesToString(s.id_master, s.ui_vydavat);
			string ostatni = _ValuesToString(s.id_master, s.ui_ostatni);
			parametry = new ParametryPrikazu();
			parametry.Add(new VelmeZo("id_master", System.Data.DbType.Int32, s.id_master));
			parametry.Add(new VelmeZo("faze", System.Data.DbType.Int32, s.faze));
			parametry.Add(new VelmeZo("ident", System.Data.DbType.String, "adresat"));
			parametry.Add(new VelmeZo("un", System.Data.DbType.String, adresat));
			// One row per ident is always inserted, even with an empty un string; the ident texts
			// must match those the read query in NactiFaze selects.
			AlriDor.Data.SqlPrikaz.ExecuteNonQuery("insert into workfl_faze_un (id_master, faze, ident, un) values(@id_master, @faze, @ident, @un)", true, parametry);
			parametry = new ParametryPrikazu();
			parametry.Add(new VelmeZo("id_master", System.Data.DbType.Int32, s.id_master));
			parametry.Add(new VelmeZo("faze", System.Data.DbType.Int32, s.faze));
			parametry.Add(new VelmeZo("ident", System.Data.DbType.String, "spravce"));
			parametry.Add(new VelmeZo("un", System.Data.DbType.String, spravce));
			AlriDor.Data.SqlPrikaz.ExecuteNonQuery("insert into workfl_faze_un (id_master, faze, ident, un) values(@id_master, @faze, @ident, @un)", true, parametry);
			parametry = new ParametryPrikazu();
			parametry.Add(new VelmeZo("id_master", System.Data.DbType.Int32, s.id_master));
			parametry.Add(new VelmeZo("faze", System.Data.DbType.Int32, s.faze));
			parametry.Add(new VelmeZo("ident", System.Data.DbType.String, "ostatni"));
			parametry.Add(new VelmeZo("un", System.Data.DbType.String, ostatni));
			AlriDor.Data.SqlPrikaz.ExecuteNonQuery("insert into workfl_faze_un (id_master, faze, ident, un) values(@id_master, @faze, @ident, @un)", true, parametry);
			parametry = new ParametryPrikazu();
			parametry.Add(new VelmeZo("id_master", System.Data.DbType.Int32, s.id_master));
			parametry.Add(new VelmeZo("faze", System.Data.DbType.Int32, s.faze));
			parametry.Add(new VelmeZo("ident", System.Data.DbType.String, "vydav"));
			parametry.Add(new VelmeZo("un", System.Data.DbType.String, vydavat));
			AlriDor.Data.SqlPrikaz.ExecuteNonQuery("insert into workfl_faze_un (id_master, faze, ident, un) values(@id_master, @faze, @ident, @un)", true, parametry);
			// Clearing the cache only after all inserts makes the next read see the new phase
			// together with its UI rows.
			AlriDor.Data.CacheInfo.RemoveItemFromCache("workfl_faze." + s.id_master.ToString());
		}

        /// <summary>
        /// Concatenates the settings into bracketed entries, e.g. PageName "P", ControlName "C",
        /// PropertyName "Visible", Value "1" gives "[P.C:Visible=1]", and without a page
        /// "[C:Visible=1]"; a null list gives "".
        /// </summary>
        private static string _ValuesToString(int id_master, List<Str_workfl_UI> UN_list)
        {
            string UN = "";
            if (UN_list != null)
            {
                foreach (Str_workfl_UI U in UN_list)
                {
                    string valueToSave = U.Value;
                    // For Text and Html properties with non-blank content, the text is saved to an
                    // info blob and the id returned through IdRet replaces it, so the entry holds
                    // the blob id instead of the text.
                    if (U.PropertyName == "Text" || U.PropertyName == "Html")
                    {
						if (!string.IsNullOrWhiteSpace(valueToSave))
						{
							int? IdRet = 0;
							AlriDor.Data.SqlPrikaz.SaveTextToInfoBlob(ref IdRet, null, (Int16)id_master, (Int16)AlriDor.Info.InfoUsage.PozadavekWorkflUdalost, null, null, valueToSave, true, null, null, null, true);
							valueToSave = IdRet.ToString();
						}
                    }
                    // Empty values produce no entry at all; whitespace-only Text or Html values
                    // skip the blob save but are non-empty, so they are written as they are.
                    if (!String.IsNullOrEmpty(valueToSave))
                    {
                        if (!String.IsNullOrEmpty(U.PageName))
                            UN += "[" + U.PageName + "." + U.ControlName + ":" + U.PropertyName + "=" + valueToSave + "]";
                        else
                            UN += "[" + U.ControlName + ":" + U.PropertyName + "=" + valueToSave + "]";
                    }
                }
            }
            return UN;
        }
    }
}
