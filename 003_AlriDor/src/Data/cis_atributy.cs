/*
 * Caches the full prac_mist_atrib table through CachedTable under the name prac_mist_atrib,
 * unfiltered unlike the attribute-1 variant. Str_prac_mist_atrib is its row shape, with property
 * names equal to the selected columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlriDor.Extensions;

namespace AlriDor.Data
{
    public class CachedTablePrac_mist_atrib : CachedTable
    {
        public CachedTablePrac_mist_atrib() : base("prac_mist_atrib") { }

        /// <summary>
        /// Here too Str_prac_mist_atrib is the method's type parameter, so the row type is whatever
        /// T the caller gives Retrieve.
        /// </summary>
        public override List<Str_prac_mist_atrib> RetrieveFromDb<Str_prac_mist_atrib>()
        {
            DataTable data = SqlPrikaz.ExecuteCommand(@"select id, id_pracmist, cis_atributu, hodnota, platnost_od, platnost_do, pripojit, id_provazani  from prac_mist_atrib");
            return data.ToList<Str_prac_mist_atrib>();
        }
    }



    /// <summary>
    /// The properties follow the column order of the select statements that load this table.
    /// </summary>
    public class Str_prac_mist_atrib

    {
        public Int32 id { get; set; }
        public Int32 id_pracmist { get; set; }
        public Int32 cis_atributu { get; set; }
        public String hodnota { get; set; }
        public DateTime? platnost_od { get; set; }
        public DateTime? platnost_do { get; set; }
        public Int32 pripojit { get; set; }
        public Int32? id_provazani { get; set; }
    }



}
