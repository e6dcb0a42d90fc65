/*
 * Stores and reads per-role action states in the prtl_role_akce table as time-bounded rows whose
 * dat_od and dat_do are written as 17-character date strings. UpdateAkce closes the rows for a
 * role and action one second before now, then inserts an open-ended row only for a nonzero state,
 * so state 0 means no valid row. AkceProRoli lists every offered action from PravaAkce.NabidkaAkci
 * at state 0 and overlays the rows valid at a given moment. StromAkciProRoli turns that list into
 * a parent/child tree built from semicolon-separated descriptions, adding display text and an
 * image per state.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace AlriDor.Prava
{
    [System.ComponentModel.DataObject()]
    public class Prtl_role_akce
    {

     

        public static void UpdateAkce(int idRole, int akce, int stav)
        {
            // Closing first keeps the old row's period from overlapping the new one; with stav 0
            // nothing is inserted, so lookups then find no valid row.
            Ukoncit(idRole, akce);
            if (stav != 0)
            {
                Vlozit(idRole,akce,stav, DateTime.Now);
            }
          
        }

        public static void Vlozit(int idRole, int akce, int stav, DateTime cas)
        {
          
            // The new row starts at the current time and leaves dat_do NULL, which the readers
            // treat as open-ended.
            string cas_ = F_DateTime.DateTimeToString17(DateTime.Now);
            SqlPrikaz.ExecuteNonQuery("insert into prtl_role_akce (akce, role_id, stav, dat_od) values(" + akce.ToString() + ", "+ idRole.ToString() +","+stav.ToString()+",'"+ cas_ + "')");
        }

        public static void Ukoncit(int idRole, int akce)
        {
            // With dat_do one second before the new dat_od, a lookup at the insertion moment
            // (dat_od <= now <= dat_do) can match only the new row.
            string cas_ = F_DateTime.DateTimeToString17(DateTime.Now.AddSeconds(-1)); //Ukončit o jednu sekundu dříve 
            SqlPrikaz.ExecuteNonQuery("update prtl_role_akce set dat_do='" + cas_ + "' where role_id="+ idRole.ToString() +" and akce=" + akce.ToString());
        }

        public static Int16 getStav(int roleId, int akce)
        {
            string cas_ = F_DateTime.DateTimeToString17(DateTime.Now);
            // Matches only a row whose period contains the current moment; the result when none
            // matches is whatever ExecuteScalarInt16 returns.
            return (short)SqlPrikaz.ExecuteScalarInt16(" select stav from prtl_role_akce "
                + " where role_id=" + roleId.ToString() + " and akce=" + akce.ToString() + " and dat_od<='" + cas_ + "' and (dat_do>='" + cas_ + "' or dat_do IS NULL)");
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable AkceProRoli(int roleId, DateTime datum)
        {
            // dat_od and dat_do stay DBNull for actions that have no valid row at the given
            // moment.
            DataTable ret = new System.Data.DataTable();
            ret.Columns.Add("akce", typeof(int));
            ret.Columns.Add("popis", typeof(string));
            ret.Columns.Add("stav", typeof(int));
            ret.Columns.Add("dat_od", typeof(DateTime));
            ret.Columns.Add("dat_do", typeof(DateTime));

            DataTable vsechny = PravaAkce.NabidkaAkci();
            for (int i = 0; i < vsechny.Rows.Count; i++)
            {
                DataRow row =  ret.Rows.Add();
                row["akce"] = vsechny.Rows[i]["akce"];
                row["popis"] = vsechny.Rows[i]["popis"];
                // Every offered action starts as 0, so an action with no valid row reads as 0.
                row["stav"] = 0;
               
            }
            string cas_ = F_DateTime.DateTimeToString17(datum);
            using (IDataReader dr = SqlPrikaz.ExecuteReader(" select akce, stav, dat_od, dat_do "
                + " from prtl_role_akce "
                + " where role_id=" + roleId.ToString() + " and akce IS NOT NULL "
                + " and dat_od<='" + cas_ + "' and (dat_do>='" + cas_ + "' or dat_do IS NULL)"))
            {
                while (dr.Read())
                {
                    Int16 akce = GetNullOrData.GetInt16(dr, 0, 0);
                    Int16 stav = GetNullOrData.GetInt16(dr, 1, 0);
                    DateTime dat_od = GetNullOrData.GetDateTimeFromString17(dr, 2, new DateTime());
                    DateTime? dat_do = GetNullOrData.GetDateTimeFromString17(dr, 3);
                    // Rows for actions missing from the offer list match nothing and are dropped;
                    // if several valid rows share an action, the last one read wins.
                    DataRow[] r = ret.Select("akce=" + akce.ToString());
                    if (r.Length > 0)
                    {
                        r[0]["stav"] = stav;
                        r[0]["dat_od"] = dat_od;
                        if (dat_do.HasValue)
                        {
                            r[0]["dat_do"] = dat_do;
                        }
                    }
                }
                dr.Close();
            }


            // Only the default view is sorted; Rows keeps the offer order.
            ret.DefaultView.Sort = "popis ASC";
            return ret;



        }


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataTable AkceProRoli(int roleId)
        {
            return AkceProRoli(roleId, DateTime.Now);
        }


        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public System.Data.DataTable StromAkciProRoli(int roleId)
        {
            NVTree NVT = new NVTree();

            System.Data.DataTable t = AkceProRoli(roleId);
            t.Columns.Add("id", typeof(int));
            t.Columns.Add("parent_id", typeof(int));
            t.Columns.Add("short_name", typeof(string));
            t.Columns.Add("type", typeof(string));
            t.Columns.Add("stav_popis", typeof(string));
            t.Columns.Add("img", typeof(string));
            DataView dv = t.DefaultView;
            dv.Sort = "popis ASC";
            // ToTable copies the rows in popis order, so the row index used as id below follows
            // that order.
            t = dv.ToTable();
                
            for (int Row = 0; Row < t.Rows.Count; Row++)
            {
                DataRow r = t.Rows[Row];
                if (r.IsNull("id"))
                {
                    // The id is the row's position, e.g. the third sorted row gets id 2.
                    r["id"] = Row;
                }

                string popis = r["popis"].ToString();
                int index = popis.LastIndexOf(';');
                // For "A;B;C" the prefix is "A;B"; a description with no ';' gets no prefix and no
                // parent, and neither does one whose only ';' is its first character.
                string prefix = (index > 0) ? popis.Substring(0, index) : null;
                if (prefix != null)
                {
                    List<int> found = new System.Collections.Generic.List<int>(from myRow in t.AsEnumerable()
                                                                                where myRow.Field<string>("popis") == prefix
                                                                                select myRow.Field<int>("id"));
                    if (found.Count > 0)
                    {
                        r["parent_id"] = found[0];
                    }
                    else
                    {
                        // No row has this prefix, so a placeholder row is appended. Because the
                        // loop re-reads Rows.Count, the placeholder is processed later, finding
                        // its own parent. For example, with 5 rows the placeholder is the sixth
                        // and gets id 6.
                        DataRow r1 = t.Rows.Add();
                        r1["popis"] = prefix;
                        r1["id"] = t.Rows.Count;
                        r["parent_id"] = t.Rows.Count;
                    }

                }

                // Only the part after the last ';' is split on ':', so "A;Users:edit" gives
                // short_name "Users" and type "edit".
                var Links =( index > 0) ? popis.Substring(index + 1).Split(new string[] { ":"}, StringSplitOptions.RemoveEmptyEntries) : popis.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

                r["short_name"] = (Links.Length > 0) ? Links[0] : string.Empty;
                r["type"] = (Links.Length > 1) ? Links[1] : string.Empty;
                // Only rows with no stav, such as appended placeholders, get -1 and therefore a
                // transparent image without a state text.
                Int32 stav = AlriDor.Data.GetNullOrData.GetInt32(r["stav"], -1);
                if (stav == -1)
                {
                    r["img"] = "~/Images/TransparentDot.png";
                }
                if (stav == 0)
                {
                    r["stav_popis"] = "Zakázáno";
                    r["img"] = "~/ImagesN/AccessRed.png";
                }
                if (stav == 1)
                {
                    r["stav_popis"] = "Povoleno";
                    r["img"] = "~/ImagesN/AccessAllow.png";
                }
                if (stav == 2)
                {
                    r["stav_popis"] = "Povoleno, pokud je vybrán přihlášený uživatel";
                    r["img"] = "~/ImagesN/AccessCond.png";
                }

            }

            


            return t;
        }

    }
}
