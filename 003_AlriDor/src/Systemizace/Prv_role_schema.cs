using System;
using System.Collections.Generic;
using System.Text;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Extensions;
using System.Data;

namespace AlriDor.Systemizace
{
    /// <summary>
    /// Role k prav. akcím, pro které je dané schéma dostupné.
    /// </summary>
    [Author("XY", "2015-03-16")]
    public class Prv_role_schema
    {
        /// <summary>
        /// Načte role pro dané schéma.
        /// </summary>
        /// <param name="id_schema"></param>
        /// <returns></returns>
        public static List<Str_prv_role_schema> Retrieve(int id_schema)
        {
            List<Str_prv_role_schema> retVal = new List<Str_prv_role_schema>();
            // Inner join on prv_role_cisel, so a role assignment whose role_id has no matching row
            // there is not returned.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select A.id, A.id_schema, A.role_id, A.uzivatel, A.datum_cas, B.role1 " +
                                                                " from prv_role_schema A, prv_role_cisel B " +
                                                                " where A.id_schema=" + SqlPrikaz.ValueToString(id_schema) +
                                                                " and A.role_id=B.role_id", null))
            {
                while (dr.Read())
                {
                    Str_prv_role_schema str = new Str_prv_role_schema();
                    str.id = GetNullOrData.GetInt32(dr, 0, 0);
                    // id_schema is taken from the argument rather than the reader, since the query
                    // already filters on it.
                    str.id_schema = id_schema;
                    str.role_id = GetNullOrData.GetInt32(dr, 2, 0);
                    str.uzivatel = GetNullOrData.GetString(dr, 3, "").Trim();
                    // datum_cas is stored as a 17-character string and converted here.
                    str.datum_cas = (DateTime)GetNullOrData.GetDateTimeFromString17(dr, 4);
                    str.popisek_role = GetNullOrData.GetString(dr, 5, "").Trim();
                    retVal.Add(str);
                }

            }

            return retVal;
        }

        /// <summary>
        /// Založí v databázi roli schématu
        /// </summary>
        /// <param name="it"></param>
        public static void Insert(Str_prv_role_schema it)
        {
            // The {0} placeholder receives the next serial for prv_role_schema.id; the author and
            // timestamp are always the current user and time, not the values in the item.
            SqlPrikaz.InsertWithSerial("insert into prv_role_schema (id, id_schema, role_id, uzivatel, datum_cas) " +
                                        " values ({0}, " +
                                        SqlPrikaz.ValueToString(it.id_schema) + "," +
                                        SqlPrikaz.ValueToString(it.role_id) + "," +
                                        SqlPrikaz.ValueToString(Globals.User) + "," +
                                        SqlPrikaz.ValueToString(Funkce.F_DateTime.DateTimeToString17(DateTime.Now)) + ")", "prv_role_schema", "id", true);
        }

        /// <summary>
        /// Smaže role pro dané schéma
        /// </summary>
        /// <param name="id_schemata"></param>
        public static void Delete(int id_schemata)
        {
            // Removes every role of the schema; saving relies on this before reinserting the
            // selected roles.
            SqlPrikaz.ExecuteNonQuery("delete from prv_role_schema where id_schema=" + SqlPrikaz.ValueToString(id_schemata), true);
        }

        /// <summary>
        /// Založí v databázi role
        /// </summary>
        /// <param name="list"></param>
        public static void Insert(List<Str_prv_role_schema> list)
        {
            // Each role is a separate insert; a failure partway leaves earlier rows written.
            foreach (Str_prv_role_schema it in list)
            {
                Prv_role_schema.Insert(it);
            }
        }
    }


    /// <summary>
    /// Struktura tabulky prv_role_schema
    /// </summary>
    public class Str_prv_role_schema
    {
        /// <summary>
        /// id záznamu
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// id_schema
        /// </summary>
        public int id_schema { get; set; }

        /// <summary>
        /// id roli
        /// </summary>
        public int role_id { get; set; }

        /// <summary>
        /// Popisek role
        /// </summary>
        public string popisek_role { get; set; }

        /// <summary>
        /// zalozil
        /// </summary>
        public string uzivatel { get; set; }
        /// <summary>
        ///datum a cas zalozeni
        /// </summary>
        public DateTime datum_cas { get; set; }
    }
}
