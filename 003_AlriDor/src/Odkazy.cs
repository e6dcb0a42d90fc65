using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using AlriDor.Data;
using AlriDor.Obecne;

namespace AlriDor
{
	/// <summary>
	/// Operace pro ruční správu databáze odkazů
	/// </summary>
	[DataObject]
	public class Odkazy
	{
		/// <summary>
		/// Vrací seznam všech odkazů
		/// </summary>
		/// <returns></returns>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public DataTable Seznam()
		{
			DataTable seznam = new DataTable();
			seznam.Columns.Add("nazev", typeof(string));
			seznam.Columns.Add("url", typeof(string));
			seznam.Columns.Add("cil", typeof(string));
			seznam.Columns.Add("ikona", typeof(string));

			using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT nazev, url, cil, ikona FROM prtl_odkazy ORDER BY nazev"))
			{
				while (reader.Read())
				{
					DataRow radek = seznam.NewRow();
					radek["nazev"] = GetNullOrData.GetString(reader, 0).Trim();
					radek["url"] = GetNullOrData.GetString(reader, 1).Trim();
					radek["cil"] = GetNullOrData.GetString(reader, 2).Trim();
					string sIkona = GetNullOrData.GetString(reader, 3).Trim();
					if (string.IsNullOrEmpty(sIkona)) { sIkona = "fi-globe"; }
					radek["ikona"] = sIkona;
					seznam.Rows.Add(radek);
				}
				reader.Close();
			}
			return seznam;
		}

		/// <summary>
		/// Vloží nový odkaz
		/// </summary>
		/// <param name="nazev">Název</param>
		/// <param name="url">Adresa</param>
		/// <param name="cil">Cíl odkazu
		/// <list type="bullet">
		/// <item><description><b>_blank</b> - nové okno</description></item>
		/// <item><description><b>prázdný řetezec</b> - aktuální okno</description></item>
		/// </list>
		/// </param>
		[DataObjectMethod(DataObjectMethodType.Insert)]
        public void Vloz(string nazev, string url, string cil, string ikona)
        {
			if (nazev == null) { throw new System.ArgumentNullException("nazev"); }
			if (url == null) { throw new System.ArgumentNullException("url"); }

            if (!string.IsNullOrEmpty(ikona))
            {
                if (ikona.Contains("fi") == false)
                {
                    ikona = null;
                }
            }

            ParametryPrikazu parametry = new ParametryPrikazu() {
				new VelmeZo("nazev", DbType.String, nazev),
				new VelmeZo("url", DbType.String, url),
				new VelmeZo("cil", DbType.String, cil),
                new VelmeZo("ikona", DbType.String, ikona)
            };

            SqlPrikaz.ExecuteNonQuery("INSERT INTO prtl_odkazy(nazev, url, cil, ikona) VALUES(@nazev, @url, @cil, @ikona)", ref parametry, true);
		}

		/// <summary>
		/// Smaže jeden existující odkaz
		/// </summary>
		/// <param name="original_nazev">Názvpůvodní</param>
		[DataObjectMethod(DataObjectMethodType.Delete)]
		public void Smaz(string original_nazev)
		{
			if (original_nazev == null) { throw new System.ArgumentNullException("original_nazev"); }
			ParametryPrikazu parametry = new ParametryPrikazu() { new VelmeZo("original_nazev", DbType.String, original_nazev) };

			SqlPrikaz.ExecuteNonQuery("DELETE FROM prtl_odkazy WHERE nazev = @original_nazev", ref parametry, true);
		}

		/// <summary>
		/// Uloží změněný odkaz
		/// </summary>
		/// <param name="original_nazev">Původní název</param>
		/// <param name="nazev">Nový a případně původní název</param>
		/// <param name="url">Nová adresa</param>
		/// <param name="cil">Nový cíl odkazu
		/// <list type="bullet">
		/// <item><description><b>_blank</b> - nové okno</description></item>
		/// <item><description><b>prázdný řetezec</b> - aktuální okno</description></item>
		/// </list>
		/// </param>
		[DataObjectMethod(DataObjectMethodType.Update)]
		public void Uprav(string original_nazev, string nazev, string url, string cil, string ikona)
		{
			Smaz(original_nazev);
			Vloz(nazev, url, cil,ikona);
		}

		/// <summary>
		/// Vrací dostupné cíle odkazu
		/// </summary>
		/// <returns></returns>
		/// <list type="datatable">
		/// <item><term>key</term><description>příslušný
		///					<list type="bullet">
		///						<item><description><b>_blank</b> - nové okno</description></item>
		///						<item><description><b>prázdný řetezec</b> - aktuální okno</description></item></list>
		///					</description>
		/// </item>
		/// </list>
		[DataObjectMethod(DataObjectMethodType.Select)]
		public Dictionary<string, string> Targets()
		{
			return new Dictionary<string, string> { { "", ReadGlobalResource.ZmenaTextu("[%Původní okno%]") }, { "_blank", ReadGlobalResource.ZmenaTextu("[%Nové okno%]") } };
		}

		/// <summary>
		/// Test dostupnoti názvu pro nový odkaz
		/// </summary>
		/// <param name="nazev">název</param>
		/// <returns></returns>
		public bool Dostupny(string nazev)
		{
			foreach (DataRow r in this.Seznam().Rows)
			{
				if (((string)r["nazev"]).ToLower() == nazev.ToLower())
				{
					return false;
				}
			}
			return true;
		}
	}
}
