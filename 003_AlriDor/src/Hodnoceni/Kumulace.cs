/*
 * Reads cumulation settings for plan actions and for rating criteria from two database tables and
 * keeps each as a DataTable in the application cache. A table is loaded on the first read of its
 * buffer property and reused after that. The lookup methods search the cached table by key.
 * kumulovatCil tests whether a criterion's cumulation string appears inside an action's cumulation
 * string.
 */
using AlriDor.Data;

using System;
using System.Data;
using System.Linq;
using System.Web;

namespace AlriDor.Hodnoceni
{
    public class Kumulace
    {

        /// <summary>
        /// Cached table of action cumulations. When the cache has nothing under its key, the getter
        /// loads it with naplnKumulaceAkci and stores it. The setter replaces whatever the cache
        /// holds under that key.
        /// </summary>
        public DataTable buffKumulaceAkci
        {
            get
            {
                object cached = CacheInfo.GetItemFromCache("buffKumulaceAkce");

                if (cached == null)
                {
                    cached = naplnKumulaceAkci();
                    CacheInfo.AddItemToCache("buffKumulaceAkce", cached);
                }
                return (DataTable)cached;
            }
            set
            {
                CacheInfo.AddItemToCache("buffKumulaceAkce", value);
            }
        }


        /// <summary>
        /// Cached table of criterion cumulations, loaded and stored the same way as
        /// buffKumulaceAkci but under its own key.
        /// </summary>
        public DataTable buffKumulaceCilu
        {
            get
            {
                object cached = CacheInfo.GetItemFromCache("buffKumulaceCile");

                if (cached == null)
                {
                    cached = naplnKumulaceCilu();
                    CacheInfo.AddItemToCache("buffKumulaceCile", cached);
                }
                return (DataTable)cached;
            }
            set
            {
                CacheInfo.AddItemToCache("buffKumulaceCile", value);
            }
        }

        public Kumulace()
        {

        }

        /// <summary>
        /// Keeps each action's cumulation twice: as the raw text in retezec_kumulaci and as its
        /// parts split on semicolons. For example, "A;B" is stored as {"A","B"}. A NULL column is
        /// read as "", which splits to a single empty element.
        /// </summary>
        public DataTable naplnKumulaceAkci()
        {
            DataTable dtKumulaceAkci = new DataTable();
            dtKumulaceAkci.Columns.Add("id", typeof(Int32));
            dtKumulaceAkci.Columns.Add("retezec_kumulaci", typeof(String));
            dtKumulaceAkci.Columns.Add("kumulace", typeof(String[]));

            string SqlCommand = "SELECT id,kumulace from hz_akce_plan";

            IDataReader oIDataReader = null;
            try
            {
                oIDataReader = SqlPrikaz.ExecuteReader(SqlCommand, null);
                while (oIDataReader.Read())
                {
                    DataRow datRow = dtKumulaceAkci.NewRow();
                    datRow["id"] = GetNullOrData.GetDbInt32(oIDataReader, "id");
                    String strKumulace = GetNullOrData.GetString(oIDataReader, "kumulace", "");
                    datRow["retezec_kumulaci"] = strKumulace;
                    datRow["kumulace"] = strKumulace.Split(';');
                    dtKumulaceAkci.Rows.Add(datRow);
                }
            }
            finally
            {
                // The reader is closed and disposed even when reading fails, so the connection
                // behind it is released.
                if (oIDataReader != null)
                {
                    if (!(oIDataReader.IsClosed))
                        oIDataReader.Close();
                    oIDataReader.Dispose();
                }
            }
            return dtKumulaceAkci;
        }

        /// <summary>
        /// Loads criterion number and cumulation text. The text is kept unsplit because
        /// kumulovatCil compares it as a whole string.
        /// </summary>
        public DataTable naplnKumulaceCilu()
        {
            DataTable dtKumulaceCile = new DataTable();
            dtKumulaceCile.Columns.Add("cislo", typeof(Int32));
            dtKumulaceCile.Columns.Add("kumulace", typeof(String));

            string SqlCommand = "SELECT cislo,kumulace from hod_krit";

            IDataReader oIDataReader = null;
            try
            {
                oIDataReader = SqlPrikaz.ExecuteReader(SqlCommand, null);
                while (oIDataReader.Read())
                {
                    DataRow datRow = dtKumulaceCile.NewRow();
                    datRow["cislo"] = GetNullOrData.GetDbInt32(oIDataReader, "cislo");
                    datRow["kumulace"] = GetNullOrData.GetString(oIDataReader, "kumulace", "");
                    dtKumulaceCile.Rows.Add(datRow);
                }
            }
            finally
            {
                if (oIDataReader != null)
                {
                    if (!(oIDataReader.IsClosed))
                        oIDataReader.Close();
                    oIDataReader.Dispose();
                }
            }
            return dtKumulaceCile;
        }

        /// <summary>
        /// Looks up the split cumulation list of one action. An unknown id returns a one-element
        /// array holding null rather than an empty array, so callers still get Length 1.
        /// </summary>
        public String[] kumulaceAkce(Int32 parIdAkce)
        {
            DataRow[] dtKumulaceAkci = buffKumulaceAkci.Select("id = " + SqlPrikaz.ValueToString(parIdAkce));
            if (dtKumulaceAkci.Length > 0)
            {
                return GetNullOrData.GetValue<String[]>(dtKumulaceAkci[0]["kumulace"], new String[1]);
            }
            else
            {
                return new String[1];
            }
        }

        /// <summary>
        /// Returns the cumulation text of one criterion, or "" when the number is not in the table.
        /// </summary>
        public String kumulaceCile(Int32 parCisloCile)
        {
            DataRow[] dtKumulaceCile = buffKumulaceCilu.Select("cislo = " + SqlPrikaz.ValueToString(parCisloCile));
            if (dtKumulaceCile.Length > 0)
            {
                return GetNullOrData.GetString(dtKumulaceCile[0]["kumulace"], "", true);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Returns false when either the action or the criterion is missing or has empty cumulation
        /// text. Otherwise it is a substring test of the criterion text within the action's raw
        /// semicolon string, not a match against the split parts. For example, action "A;B" and
        /// criterion "B" give true.
        /// </summary>
        public Boolean kumulovatCil(Int32 parIdAkce, Int32 parCisloCile)
        {

            string kumulaceAkce = "";
            string kumulaceCile = "";

            DataRow[] dtKumulaceAkci = buffKumulaceAkci.Select("id = " + SqlPrikaz.ValueToString(parIdAkce));
            if (dtKumulaceAkci.Length > 0)
            {
                kumulaceAkce = GetNullOrData.GetString(dtKumulaceAkci[0]["retezec_kumulaci"], "", true);
            }

           DataRow[] dtKumulaceCile = buffKumulaceCilu.Select("cislo = " + SqlPrikaz.ValueToString(parCisloCile));
            if (dtKumulaceCile.Length > 0)
            {
                kumulaceCile = GetNullOrData.GetString(dtKumulaceCile[0]["kumulace"], "", true);
            }

            if ((kumulaceAkce == "")
                || (kumulaceCile == ""))
            {
                return false;
            }
            else
            {
                return (kumulaceAkce.Contains(kumulaceCile));
            }
        }


    }
}
