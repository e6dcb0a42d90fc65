/*
 * Groups cached SestPritomnost rows by a key chosen in a combo box and binds the rows that
 * GetSumyZaJednotku builds to a grid. The grid has day columns d0 to d27, labelled with today and
 * the following 27 days. The combo choice is saved per user when it changes, which also triggers a
 * rebind, and it is restored in the combo's Init handler. TRG_Pritomnost_NeedDataSource then maps
 * the chosen value to a grouping key.
 */
using Itenso.TimePeriod;
using AlriDor;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Obecne;
using AlriDor.WebControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Caching;
using Telerik.Web.UI;
using static AlriDor.Dochazka.SestPritomnost;

namespace ObveRia.Dochazka
{
	public class PritomnostNaJednotce : TPage
	{
		protected Telerik.Web.UI.RadAjaxManagerProxy ramp_pritomnost;
		protected Telerik.Web.UI.RadPersistenceManagerProxy rpmp_pritomnost;
		protected AlriDor.WebControls.TRadGrid TRG_Pritomnost;

		public PritomnostNaJednotce()
		{
			IdPrava = 471;
			AutomatickyUlozitNastaveni = true;
			HelpURL = "Port%C3%A1l-Doch%C3%A1zka-Sestavy";
		}

		/// <summary>
		/// Reads the report from the cache under a fixed key, so every request that uses this
		/// property shares one object while it stays cached. On a miss, a new SestPritomnost is
		/// created, stored with the value 15 and Normal priority, and returned.
		/// </summary>
		SestPritomnost data
		{
			get
			{
				object o = AlriDor.Data.CacheInfo.GetItemFromCache("SestavaPritomnostNaJednotce");
				if (o == null)
				{
					// předhřátí cache
					SestPritomnost data = new SestPritomnost();

					AlriDor.Data.CacheInfo.AddItemToCache("SestavaPritomnostNaJednotce", data, 15, CacheItemPriority.Normal);
					return data;
				}
				else
				{
					return (SestPritomnost)o;
				}
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		protected void TRG_Pritomnost_Init(object sender, EventArgs e)
		{
			// Column d0 gets today's date and d27 gets the date 27 days later. A column that is
			// missing or isn't a GridNumericColumn is skipped.
			for (int i = 0; i < 28; i++)
			{
				RadGrid grid = sender as RadGrid;
				GridNumericColumn item = grid.MasterTableView.GetColumn("d" + i.ToString()) as GridNumericColumn;

				if (item != null)
				{
					// Datum na hlavičku sloupečku
					DateTime dtTmp = DateTime.Now.Date.AddDays(i);
					bool bCheckSobotaNeboNedele = dtTmp.DayOfWeek == DayOfWeek.Saturday || dtTmp.DayOfWeek == DayOfWeek.Sunday;
					// The format string puts a literal <br> between the day-and-month part and the
					// weekday, so the header text contains HTML markup.
					string sHlavicka = dtTmp.ToString("d.M.<br>ddd");
					item.HeaderText = sHlavicka;

					if (bCheckSobotaNeboNedele)
					{
						item.HeaderStyle.CssClass = "isWeek";
						item.ItemStyle.CssClass = "isWeek";
						item.FooterStyle.CssClass = "isWeek";
					}

					// isLast is appended rather than assigned, so a weekend column that also falls
					// on the PosledniDen date keeps isWeek too.
					if (dtTmp.Date == dtTmp.PosledniDen())
					{
						item.HeaderStyle.CssClass = item.HeaderStyle.CssClass + " isLast";
						item.ItemStyle.CssClass = item.ItemStyle.CssClass + " isLast";
						item.FooterStyle.CssClass = item.FooterStyle.CssClass + " isLast";
					}
				}
			}
		}

		protected void TRG_Pritomnost_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
		{
			// výchozí prázdný výstup
			List<pritonost_row> output = new List<pritonost_row>();

			// If the command item or the combo is missing, the switch gets "nic", which matches no
			// case, and the empty list is bound.
			TRadComboBox tcb_jednotky = this.TRG_Pritomnost.GetGridCommandItemControl?.FindControlRecursive<TRadComboBox>("TRCB_jednotky");

			if (tcb_jednotky != null)
			{
				this.TRG_Pritomnost.MasterTableView.ColumnGroups.First().HeaderText = tcb_jednotky.SelectedItem.Text;
			}

			// Every branch groups by a group_key of cislo and nazev using this comparer. Nullable
			// numbers become a null cislo through ?.ToString.
			group_key_Comparer keyComparer = new group_key_Comparer();
			switch (tcb_jednotky?.SelectedValue ?? "nic")
			{
				case "prac_misto":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.cis_pracmist,
						nazev = x.naz_pracmist
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "prac_str":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.prac_str,
						nazev = x.prac_str_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "divize":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.cis_divize?.ToString(),
						nazev = x.divize_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "skup_str":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.skup_str?.ToString(),
						nazev = x.skup_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "pobocka":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.pobocka?.ToString(),
						nazev = x.pobocka_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "kmen_str":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.kmen_str,
						nazev = x.kmen_str_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "k_divize":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.ks_cis_divize?.ToString(),
						nazev = x.ks_divize_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "k_skup_str":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.ks_skup_str?.ToString(),
						nazev = x.ks_skup_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "k_pobocka":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.ks_pobocka?.ToString(),
						nazev = x.ks_pobocka_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
				case "podnik":
					output = this.data.Sestava.GroupBy(x => new group_key
					{
						cislo = x.id_podniku.ToString(),
						nazev = x.podnik_nazev
					}, keyComparer)
						.GetSumyZaJednotku();
					break;
			}

			this.TRG_Pritomnost.DataSource = output;
		}

		protected void TRCB_jednotky_SelectedIndexChanged(object sender, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
		{
			string tmp = (sender as TRadComboBox).SelectedValue;

			// The value is saved under the current user, this page name and this key, the same
			// three values TRCB_jednotky_Init loads.
			AlriDor.Obecne.ObjSetting.SaveValue(Globals.OsCisloAktUser, "PritomnostNaJednotce.aspx", "TRCB_jednotky_Selected", tmp);

			this.TRG_Pritomnost.Rebind();
		}

		protected void TRCB_jednotky_Init(object sender, EventArgs e)
		{
			string sVal = AlriDor.Obecne.ObjSetting.LoadValue(Globals.OsCisloAktUser, "PritomnostNaJednotce.aspx", "TRCB_jednotky_Selected");
			// With no saved value, the default is "pobocka" when Zakaznik.IsCurrent returns true
			// for the given identifier and "prac_str" otherwise. A saved value is used as it is.
			sVal = String.IsNullOrEmpty(sVal) ? Zakaznik.IsCurrent("ELTAVEL_ZENDERA") ? "pobocka" : "prac_str" : sVal;
			(sender as TRadComboBox).SelectedValue = sVal;
		}
	}
}
