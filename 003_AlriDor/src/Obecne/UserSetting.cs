/*
 * Stores and reads per-user settings in the prtl_user_setting table, keyed by the current login
 * from Globals.User, a page name, an object name and an optional item. The Control overloads take
 * the page key from the page's string form and the object key from the control ID. Two of them
 * extend that ID with the container and row index when the control sits inside a data-bound row,
 * so each row keeps its own value. Saving is a delete followed by an insert.
 */
using System;

using System.Data.Common;
using AlriDor.Data;

using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.Obecne
{
public class UserSetting
{
	public static string LoadUserSetting(string stranka, string objekt)
	{
        AlriDor.Data.ParametryPrikazu prm = new ParametryPrikazu();
        prm.Add(new VelmeZo("u", System.Data.DbType.String, Globals.User));
        prm.Add(new VelmeZo("s", System.Data.DbType.String, stranka));
        prm.Add(new VelmeZo("o", System.Data.DbType.String, objekt));
        // The item column is not part of this filter, so rows saved under any item match the page
        // and object.
        string result = SqlPrikaz.ExecuteScalarString("select nastaveni from prtl_user_setting where login=@u and stranka=@s and objekt=@o", prm, "").Trim();

		return result;
	}

	public static string LoadUserSetting(string stranka, string objekt, string polozka)
	{
        AlriDor.Data.ParametryPrikazu prm = new ParametryPrikazu();
        prm.Add(new VelmeZo("u", System.Data.DbType.String, Globals.User));
        prm.Add(new VelmeZo("s", System.Data.DbType.String, stranka));
        prm.Add(new VelmeZo("o", System.Data.DbType.String, objekt));
        prm.Add(new VelmeZo("p", System.Data.DbType.String, polozka));
        string result = SqlPrikaz.ExecuteScalarString("select nastaveni from prtl_user_setting where login=@u and stranka=@s and objekt=@o and polozka=@p", prm, "").Trim();
		return result;
	}
	//pokud má objekt nadřazený Repeater nebo GridView tak se Id odvozuje  jako  ID prvku + ID kontejneru + radka

	public static string LoadUserSetting(Control control)
	{
		string id = getParentRowIndexId(control);
		return LoadUserSetting(control.Page.ToString(), id);
	}

	/// <summary>
	/// This overload uses the plain control ID, unlike the single-argument one, so controls
	/// repeated across rows share one key here.
	/// </summary>
	public static string LoadUserSetting(Control control, string polozka)
	{
		return LoadUserSetting(control.Page.ToString(), control.ID, polozka);
	}

	/// <summary>
	/// A null or whitespace page or object leaves that column unfiltered; with both omitted, every
	/// setting of the current login is deleted.
	/// </summary>
	public static void DeleteUserSetting(string stranka = null, string objekt = null)
	{
		string prikaz = "delete from prtl_user_setting where login=@u";
        AlriDor.Data.ParametryPrikazu prm = new ParametryPrikazu();
        prm.Add(new VelmeZo("u", System.Data.DbType.String, Globals.User));
        if (!string.IsNullOrWhiteSpace(stranka))
        {
            prm.Add(new VelmeZo("s", System.Data.DbType.String, stranka));
            prikaz += " and stranka=@s";
        }
        if (!string.IsNullOrWhiteSpace(objekt))
        {
            prm.Add(new VelmeZo("o", System.Data.DbType.String, objekt));
            prikaz += " and objekt=@o";
        }
        SqlPrikaz.ExecuteNonQuery(prikaz, ref prm, false);
	}

	public static void SaveUserSetting(string stranka, string objekt, string polozka, string hodnota)
	{
		if (!String.IsNullOrEmpty(Globals.User))
		{
			// The delete matches only login, page and object, so saving one item also removes
			// every other item stored for the same page and object.
			DeleteUserSetting(stranka, objekt); // vymaže na login,strankekobjekt - polozka není přístupna v delete
			// This check runs after the delete, so an empty value clears the setting without
			// storing a new row.
			if (string.IsNullOrEmpty(stranka) || string.IsNullOrEmpty(objekt) || string.IsNullOrEmpty(hodnota))
				return;
			AlriDor.Data.ParametryPrikazu prm = new ParametryPrikazu();
			prm.Add(new VelmeZo("u", System.Data.DbType.String, Globals.User));
			prm.Add(new VelmeZo("s", System.Data.DbType.String, stranka));
			prm.Add(new VelmeZo("o", System.Data.DbType.String, objekt));
			// A null item is written as DBNull.
			prm.Add(new VelmeZo("p", System.Data.DbType.String, (object)polozka ?? DBNull.Value));
			prm.Add(new VelmeZo("n", System.Data.DbType.String, hodnota));
			SqlPrikaz.ExecuteNonQuery("insert into prtl_user_setting(login,stranka,objekt, polozka,nastaveni) values(@u,@s,@o,@p,@n)", ref prm, false);
		}
	}

	public static void SaveUserSetting(string stranka, string objekt, string hodnota)
	{
		string polozka = null;
		SaveUserSetting(stranka, objekt, polozka, hodnota);
	}

	public static void SaveUserSetting(Control control, string polozka, string hodnota)
	{
		SaveUserSetting(control.Page.ToString(), control.ID, polozka, hodnota);
	}

	public static void SaveUserSetting(Control control, string hodnota)
	{
		string id = getParentRowIndexId(control);
		SaveUserSetting(control.Page.ToString(), id, hodnota);
	}
	//pokud má objekt nadřazený Repeater nebo GridView tak se Id odvozuje  jako  ID prvku + ID kontejneru + radka
	private static string getParentRowIndexId(Control control)
	{
		// Example: control "txt" in GridView "gv" at row 3 gives "txt_gv_3"; any container type
		// other than the three handled leaves the plain ID.
		string id = control.ID;
		Control cCont = getParentIDataItemContainer(control);
		if (cCont != null)
		{
			switch (cCont.GetType().Name)
			{
				case "RepeaterItem":
					id += "_" + cCont.Parent.ID + "_" + ((RepeaterItem)cCont).ItemIndex;
					break;

				case "GridViewRow":
					id += "_" + cCont.Parent.ID + "_" + ((GridViewRow)cCont).RowIndex;
					break;

				case "DataListItem":
					id += "_" + cCont.Parent.ID + "_" + ((DataListItem)cCont).ItemIndex;
					break;
			}
		}
		return id;
	}


	/// <summary>
	/// Walks up the Parent chain recursively and returns the nearest ancestor implementing
	/// IDataItemContainer, or null once the top is reached.
	/// </summary>
	private static Control getParentIDataItemContainer(Control c)
	{
		if (c.Parent == null)
			return null;
		if (c.Parent is IDataItemContainer)
			return (c.Parent as Control);
		return getParentIDataItemContainer(c.Parent);
	}
}
}
