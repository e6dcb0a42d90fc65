/*
 * Declares picklist classes, each naming the table, value column and optional SQL filter that a
 * list of allowed values comes from, or else supplying the value list itself. Some tables serve
 * several lists told apart only by DbSqlCondition, such as kod_nv with indikace 1 or 2 and
 * univ_cisel with id 22 or 81. Some classes return null for the condition and others an empty
 * string.
 */
namespace AlriDor.PriveNor
{ 
    using System.Collections.Generic;
    using AlriDor.Data;

        namespace Pickslist
    {
        /// <summary>
        /// Values come from column cislo of cis_cinnosti with no filter and no fixed list.
        /// </summary>
        internal class CisCinnosti : Pickslist
        {
            public override string DbTable => "cis_cinnosti";
            public override string DbDataColumn => "cislo";
            public override string DbSqlCondition => null;
            public override List<string> ListOfValues => null;
        }

        public class CZ_ICSE : Pickslist
        {
            public override string DbTable => "cis_kl_po_zam";
            public override string DbDataColumn => "kod";
            public override string DbSqlCondition => string.Empty;
            public override List<string> ListOfValues => null;
        }

        public class Divize : Pickslist
        {
            public override string DbTable => "divize";
            public override string DbDataColumn => "cis_divize";
            public override string DbSqlCondition => string.Empty;
            public override List<string> ListOfValues => null;
        }

        public class DobaUvazku : Pickslist
        {
            public override string DbTable => "univ_cisel";
            public override string DbDataColumn => "cislo";
            /// <summary>
            /// Shares univ_cisel and column cislo with DuvodVraceni; only the id filter, 22 here
            /// and 81 there, separates the two lists.
            /// </summary>
            public override string DbSqlCondition => "id = 22";
            public override List<string> ListOfValues => null;
        }

        internal class DoplnCiselnik : Pickslist
        {
            public override string DbTable => "dopln_ciselnik";
            public override string DbDataColumn => "kod";
            public override string DbSqlCondition => null;
            public override List<string> ListOfValues => null;

            /// <summary>
            /// Any value is accepted while dopln_ciselnik has no rows; once it has at least one row
            /// the base check decides, so a count of 0 returns true without calling base.IsValid.
            /// </summary>
            protected override bool IsValid(Item aItem)
            {
                return (SqlPrikaz.ExecuteScalarInt32($@"SELECT count({DbDataColumn}) FROM {DbTable}", 0) <= 0) || base.IsValid(aItem);
            }
        }

        public class DruhPomJ : Pickslist
        {
            public override string DbTable => "cis_druh_pom";
            public override string DbDataColumn => "uziv_druh";
            public override string DbSqlCondition => string.Empty;
            public override List<string> ListOfValues => null;
        }

        internal class DuvodNastupu : Pickslist
        {
            public override string DbTable => "kod_nv";
            public override string DbDataColumn => "cis_kodu";
            /// <summary>
            /// indikace = 1 picks the rows for this list; DuvodUkonceni reads the same table and
            /// column with indikace = 2.
            /// </summary>
            public override string DbSqlCondition => "indikace = 1";
            public override List<string> ListOfValues => null;
        }

        public class DuvodUkonceni : Pickslist
        {
            public override string DbTable => "kod_nv";
            public override string DbDataColumn => "cis_kodu";
            public override string DbSqlCondition => "indikace = 2";
            public override List<string> ListOfValues => null;
        }

        public class DuvodVraceni : Pickslist
        {
            public override string DbTable => "univ_cisel";
            public override string DbDataColumn => "cislo";
            public override string DbSqlCondition => "id=81";
            public override List<string> ListOfValues => null;
        }

        public class Jazyky : Pickslist
        {
            public override string DbTable => "jazyky";
            public override string DbDataColumn => "jazyk";
            public override string DbSqlCondition => string.Empty;            
            public override List<string> ListOfValues => null;
        }

        /// <summary>
        /// Leaves the table properties empty and computes the list in the getter, so every read of
        /// ListOfValues runs a query.
        /// </summary>
        public class KmenStr : Pickslist
        {
            public override string DbTable => string.Empty;
            public override string DbDataColumn => string.Empty;
            public override string DbSqlCondition => string.Empty;
            public override List<string> ListOfValues {
                get {
                    // The default query keeps centers of type K or with no type that belong to the
                    // par_map company and whose plati_do is unset or not before
                    // par_map.datum_prvni.
                    string sql = "SELECT stred.str FROM stred, par_map WHERE stred.id_podniku = par_map.id_podniku AND (stred.typ = 'K' OR stred.typ IS NULL) AND (stred.plati_do IS NULL OR par_map.datum_prvni <= stred.plati_do)";
                    // For the customer checked here every str in stred is listed, with no type,
                    // company or date filter.
                    if (Zakaznik.IsCurrent("ELTAVEL_GROUP")) {
                        sql = "SELECT str FROM stred";
                    }
                    return SqlPrikaz.ExecuteScalarList<string>(sql, null, true);
                }
            }
        }
    }
}
