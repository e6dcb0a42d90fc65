/*
 * Supplies the value sources that Pickslist.IsValid checks input against. When DbDataColumn is not
 * empty, IsValid counts rows of DbTable whose column equals the value, adds DbSqlCondition with
 * AND when that is not empty, and accepts on a count above zero; if that fails it tests the
 * value's ToString() against ListOfValues. Most classes here are table-backed, with ListOfValues
 * null. Others leave the three database strings empty and give a list that is either fixed or
 * loaded by a query on each read; IsValid reads ListOfValues up to three times per value. Smena
 * builds its list from the row and the operation, and PracovniPomer checks an employee key pair on
 * its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlriDor.Data;
using AlriDor.Ciselniky;
using AlriDor.PriveNor.Options;
using DataRow = AlriDor.PriveNor.InputData.DataRow;

namespace AlriDor.PriveNor.Pickslist
{

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class KontaktSpecifikace : Pickslist
    {
        /// <summary>
        /// An empty column makes Pickslist.IsValid skip the table lookup, so a value passes only if
        /// it is in ListOfValues.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                // Starts from thirteen fixed labels and then adds each distinct tel_kam already
                // stored in telefony, so labels users typed earlier are also accepted; a stored
                // "Telefon domů" is not added twice.
                List<string> cislaPopisy = new List<string>(){
                    "Telefon do práce",
                    "Telefon domů",
                    "Mobilní telefon",
                    "Mobil do práce",
                    "Mobil domů",
                    "E-mail do práce",
                    "E-mail domů",
                    "E-mail výpl.lístek",
                    "E-mail výpl.lístek (AJ)",
                    "E-mail výpl.lístek (NJ)",
                    "Fax do práce",
                    "Fax domů",
                    "Naléhavý případ"};

                using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader("SELECT DISTINCT tel_kam FROM telefony WHERE tel_kam IS NOT NULL"))
                {
                    while (dr.Read())
                    {
                        string s = GetNullOrData.GetString(dr, "tel_kam", string.Empty, true);
                        // The query already leaves out NULL; this check also drops blank strings,
                        // and Contains (exact, case-sensitive) keeps each label once in the list.
                        if (string.IsNullOrEmpty(s) == false && cislaPopisy.Contains(s) == false)
                        {
                            cislaPopisy.Add(s);
                        }
                    }
                }
                return cislaPopisy;
            }
        }
    }

    /// <summary>
    /// Table-backed: a value is valid when some lektori row holds it in cislo_lek. A null
    /// DbSqlCondition adds no filter, just like an empty one, because IsValid tests it with
    /// IsNullOrEmpty.
    /// </summary>
    class Lektori : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "cislo_lek";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
             get
            {
                return "lektori";
             }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }
    /// <summary>
    /// Accepts any id present in model_pd, with no extra filter.
    /// </summary>
    class ModelPD : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "id";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "model_pd";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class MzdovePolozky : Pickslist
    {
        /// <summary>
        /// Accepts any kod in ciselnik with no filter, unlike PlatbyKod, which checks the same
        /// table and column but narrows the rows by cis_alg.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "kod";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
            get
            {
                return "ciselnik";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Checks cis_obce against cis_obci; OkresLAU uses the same table through its nuts4 column.
    /// </summary>
    class Obce : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "cis_obce";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
            get
            {
                return "cis_obci";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class OborVzdelani : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against obory.obor.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "obor";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "obory";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class OdborneCinnosti : UnivCisel
    {
        /// <summary>
        /// Fixes the univ_cisel group to 44, so IsValid runs "SELECT count(*) FROM univ_cisel WHERE
        /// cislo = &lt;value&gt; AND id = 44".
        /// </summary>
        public OdborneCinnosti()
            : base(44)
        {
        }
    }
    
    /// <summary>
    /// Compares the value with the nuts4 column of cis_obci, so any nuts4 that appears on at least
    /// one row is accepted.
    /// </summary>
    class OkresLAU : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "nuts4";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
            get
            {
                return "cis_obci";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Kódy plateb
    /// </summary>
    /// <remarks>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </remarks>
    public class PlatbyKod : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "kod";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                // Appended after AND, so the outer parentheses keep the OR inside the filter. A
                // kod row with cis_alg 150 and cis_alg2 NULL passes; a row with both outside
                // 120–199 does not, even if the kod matches.
                return "((cis_alg >= 120 AND cis_alg <= 199) OR (cis_alg2 >= 120 AND cis_alg2 <= 199))";
            }
        }

        public override string DbTable
        {
            get
            {
                return "ciselnik";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class Kzam : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against cis_kzam.kzam.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "kzam";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "cis_kzam";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class Pobocky : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against pobocky.pobocka.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "pobocka";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "pobocky";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class Podniky : Pickslist
    {
        public override List<string> ListOfValues
        {
            get
            {
                // Rebuilt on each read from CisPodniky.VsechnyPodniky(false), with every
                // id_podniku turned into a string. IsValid compares aValue.ToString(), so a
                // numeric 12 matches "12".
                List<string> podnikyKodyList = new List<string>();
                foreach (str_podnik p in CisPodniky.VsechnyPodniky(false))
                {
                    podnikyKodyList.Add(p.id_podniku.ToString());
                }
                return podnikyKodyList;
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class PracKateg : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against p_kateg.cis_kat.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "cis_kat";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "p_kateg";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class PracMist : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against prac_mist.id_pracmist.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "id_pracmist";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "prac_mist";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Table-backed check of the value against pracovnici.os_cislo.
    /// </summary>
    class Pracovnici : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "os_cislo";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "pracovnici";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Pro kontrolu existence pracovního poměru v číselníku pracovních poměrů.
    /// </summary>
    /// <remarks>
    /// Nelze definovat jako <see cref="Pickslist"/>, povaha není Osoby. Zároveň ani jako exteální
    /// validace, protože FieldName může být "OsCislo" nebo "NewOsCislo".
    /// </remarks>
    public class PracovniPomer
    {
        /// <summary>
        /// Both key parts are required; a missing one throws a plain Exception before any query
        /// runs, so CheckValidity reaches its RowException only for a complete key that is not
        /// found.
        /// </summary>
        private bool _IsValid(DataRow aRow, decimal? aOsCislo, short? aCisloPom)
        {
            if (aOsCislo.HasValue == false)
            {
                throw new Exception(string.Format("Nelze ověřit číselníkovou hodnotu pracovního poměru. OsCislo=NULL"));
            }

            if (aCisloPom.HasValue == false)
            {
                throw new Exception(string.Format("Nelze ověřit číselníkovou hodnotu pracovního poměru. CisloPom=NULL"));
            }

            // Counts prac_pom rows that match both os_cislo and cislo_pom; any count above zero
            // means the pair exists. For example, os_cislo 1234 with cislo_pom 1 builds "WHERE
            // os_cislo = 1234 AND cislo_pom = 1".
            if (SqlPrikaz.ExecuteScalarInt32("SELECT count(os_cislo) FROM prac_pom" +
                                              string.Format(" WHERE os_cislo = {0}", aOsCislo.Value) +
                                              string.Format(" AND cislo_pom = {0}", aCisloPom.Value), 0) > 0)
            {
                return true;
            }
            
            return false;
        }

        public void CheckValidity(DataRow aRow, decimal? aOsCislo, short? aCisloPom)
        {
            string osCislo = aOsCislo.HasValue ? aOsCislo.Value.ToString() : "NULL";
            string cisloPom = aCisloPom.HasValue ? aCisloPom.Value.ToString() : "NULL";

            if (!_IsValid(aRow, aOsCislo, aCisloPom))
            {
                // The RowException carries aRow.RowNumber so the error points at the input row,
                // and it uses ErrCode.DataException just as Pickslist.CheckValidity does for item
                // values.
                throw new RowException(aRow.RowNumber, "Záznam pro OsCislo=" + osCislo + " a CisloPom=" + cisloPom + " neexistuje v číselníku pracovních poměrů.", ErrCode.DataException);
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class PracPomucky : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against pomucky.id_pomucky.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "id_pomucky";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "pomucky";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class PracPomuckyStare : Pickslist
    {
        /// <summary>
        /// Same shape as PracPomucky, but checks the cis_pomucky column of the pomu table.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "cis_pomucky";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "pomu";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class PracStr : Pickslist
    {
        public override List<string> ListOfValues
        {
            get
            {
                // Runs on each read and returns the str codes of stred rows joined to par_map by
                // id_podniku. It keeps rows whose typ is 'P' or NULL and whose plati_do is NULL or
                // not earlier than par_map.datum_prvni. If nothing matches, the empty database
                // strings mean every non-null value is rejected.
                return SqlPrikaz.ExecuteScalarList<string>("SELECT stred.str FROM stred, par_map WHERE stred.id_podniku = par_map.id_podniku AND (stred.typ = 'P' OR stred.typ IS NULL) AND (stred.plati_do IS NULL OR par_map.datum_prvni <= stred.plati_do)", null, true);
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }
    }

    class Priplatky : Pickslist
    {
        public override List<string> ListOfValues
        {
            get
            {
                //viz dokumentace TSK351825
                return SqlPrikaz.ExecuteScalarList<short>("SELECT kod FROM ciselnik " +
                    "WHERE ((kod > 169 and kod < 900 or kod between 2800 and 2900 or kod between 3000 and 8999) " +
                    " and " +
                    " cis_alg is not NULL and (cis_alg between 10 and 14 or cis_alg between 6000 and 6999 or cis_alg between 61 and 69 or cis_alg between 98 and 99 " +
                    " or cis_alg in (-80, -59, -40, 16, 31, 32, 33, 40, 50, 53, 55, 56, 57, 58, 59, 81, 83, 84, 85, 87, 88, 89))) " +
                    "or (kod < 100 and cis_alg in (-80, 16 ,81)) " +
                    "or ((kod = 171 or kod = 175) and cis_alg = 81) " +
                    "or ((kod > 900 and kod < 1000 or kod between 9000 and 9999) and cis_alg = 85) " +
                    "or (cis_alg between 44 and 49) " +
                    "or (cis_alg between 90 and 95) " +
                    "or (cis_alg between -16 and -11) " +
                    "or (cis_alg between -24 and -21) " +
                    "or (cis_alg between -299 and -210) " +
                    "or (cis_alg in (-82)) " +
                    "ORDER BY kod ASC",default(Int16), true).Select(x => x.ToString()).ToList();

            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Accepts any id present in cis_projekty.
    /// </summary>
    class CisProjekty : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "id";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
            get
            {
                return "cis_projekty";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class Psc : Pickslist
    {
        /// <summary>
        /// Checks the value against the psc column of the psc table.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "psc";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
            get
            {
                return "psc";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class RodinStav : Pickslist
    {
        public override List<string> ListOfValues
        {
            get
            {
                // Fixed codes compared as strings: 9 passes, while 6 or 0 fails.
                return new List<string>() { "1", "2", "3", "4", "5", "9" };
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class RodinVztah : Pickslist
    {
        public override List<string> ListOfValues
        {
            get
            {
                // The default is the Czech set. When Zakaznik.IsSR() is true the list is replaced,
                // not merged, so "dítě", "v péči", "partner" and "partnerka" are then rejected,
                // and "dcéra" takes the place of "dcera".
                List<string> codes = new List<string>() { "syn", "dcera", "dítě", "vnuk", "vnučka", "v péči", "manžel", "manželka", "druh", "družka", "partner", "partnerka", "matka", "otec" };

                if (Zakaznik.IsSR())
                {
                    codes = new List<string>() { "syn", "dcéra", "vnuk", "vnučka", "manžel", "manželka", "druh", "družka", "matka", "otec" };
                }

                return codes;
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Validates against a list the caller supplies. The field holds that same list object, so
    /// later changes to it change what passes. A null or empty list makes IsValid reject every
    /// non-null value.
    /// </summary>
    class SeznamHodnot : Pickslist
    {
        private List<string> _values;

        public SeznamHodnot(List<string> aValues)
        {
            _values = aValues;
        }
        public override List<string> ListOfValues
        {
            get
            {
                return _values;
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class Sklady : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against cis_sklad.sklad.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "sklad";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "cis_sklad";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class SkupinyPrukazu : UnivCisel
    {
        /// <summary>
        /// Uses UnivCisel with group 104, so the lookup is cislo in univ_cisel limited by "id =
        /// 104".
        /// </summary>
        public SkupinyPrukazu()
            : base(104)
        {
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class SkupStred : Pickslist
    {
        /// <summary>
        /// Table-backed check of the value against skup_stred.skup_str.
        /// </summary>
        public override string DbDataColumn
        {
            get
            {
                return "skup_str";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "skup_stred";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Allowed schedule numbers depend on the calendar type of the record being written. On an
    /// update, missing data is read back from the target table through the JSON search condition,
    /// so the constructor's table, item group and condition must describe the same record as the
    /// operation.
    /// </summary>
    public class Smena : Pickslist
    {
        OperationType _operationType;
        DataRow _row;
        /// <summary>
        /// The JSON condition that identifies the stored record on update; it is parsed with
        /// _APIType and _itemGroup into a WHERE clause for _table.
        /// </summary>
        string _jsonCondition;
        APIType _APIType;
        string _itemGroup;
        string _table;

        public Smena(APIType aAPIType, OperationType aOperationType, string aItemGroup, string aTable, DataRow aRow, string aJsonUpdateConditon)
        {
            _operationType = aOperationType;
            _row = aRow;
            _jsonCondition = aJsonUpdateConditon;
            _APIType = aAPIType;
            _itemGroup = aItemGroup;
            _table = aTable;
        }
        public override string DbDataColumn
        {
             get
            {
                return string.Empty;
             }
        }

        public override string DbSqlCondition
        {
             get
            { 
                return string.Empty;
             }
        }

        public override string DbTable
        {
             get
            {
                 return string.Empty;
             }
        }

        public override List<string> ListOfValues
        {
            get
            {
                List<string> cislaRozvrhov = new List<string>();

                // Takes TypKal from the incoming row, null when absent. On insert this is the only
                // source, so a row without TypKal gets an empty list and every non-null value
                // fails.
                short? typKal = _row.GetItemValue("TypKal", (short?)null, false);

                if (_operationType == OperationType.Update)
                {
                    // The stored typ_kal is read only when the update row does not set it, so an
                    // update that changes the type is checked against the new type.
                    if (_row.Items.Exists(x => x.DbColumn == "typ_kal" ) == false)
                    {
                        SearchConditionParser p = new SearchConditionParser(_APIType, null, null);
                        SearchCondition scData = p.GetSearchConditionData(_jsonCondition, _itemGroup);
                        typKal = SqlPrikaz.ExecuteScalarInt16("SELECT typ_kal FROM " + _table + " WHERE " + scData.SQlWhereClauseWithoutParams);
                    }
                }

                // Types 1, 2 and 6, and 3 in the next branch, allow schedules 1–4 without a
                // lookup; for example, typKal 6 accepts 3 and rejects 5.
                if (typKal == 1 || typKal == 2 || typKal == 6)
                {
                    cislaRozvrhov = new List<string>() { "1", "2", "3", "4" };
                }
                else if (typKal == 3)
                {
                    cislaRozvrhov = new List<string>() { "1", "2", "3", "4" };
                }
                else if (typKal == 4)
                {
                    // For type 4 the allowed numbers are the distinct cis_roz values in mes_fondy;
                    // when none are found, "0" is the only accepted value.
                    List<short> cisRoz = SqlPrikaz.ExecuteScalarList<short>("SELECT DISTINCT cis_roz FROM mes_fondy", -1, true);

                    if (cisRoz.Count > 0)
                    {
                        foreach (short s in cisRoz)
                        {
                            cislaRozvrhov.Add(s.ToString());
                        }
                    }
                    else 
                    {
                        cislaRozvrhov.Add("0");
                    }
                }
                else if (typKal == 5)
                {
                    // Type 5 takes its numbers from tyd_rozvrhy.cis_roz, with the same "0"
                    // fallback when none are read.
                    List<short> cisRoz = SqlPrikaz.ExecuteScalarList<short>("SELECT cis_roz, naz_roz FROM tyd_rozvrhy", -1, true);

                    if (cisRoz.Count > 0)
                    {
                        foreach (short s in cisRoz)
                        {
                            cislaRozvrhov.Add(s.ToString());
                        }
                    }
                    else
                    {
                        cislaRozvrhov.Add("0");
                    }
                }
                else if (typKal == 7)
                {
                    // Type 7 keeps only cykl_rozvrhy rows whose dat_do is NULL or not earlier than
                    // Globals.AktObdobi, again with "0" as the fallback.
                    List<short> cisRoz = SqlPrikaz.ExecuteScalarList<short>("SELECT cis_roz FROM cykl_rozvrhy WHERE (dat_do >= " + SqlPrikaz.ValueToString(Globals.AktObdobi) + " OR dat_do IS NULL)", -1, true);

                    if (cisRoz.Count > 0)
                    {
                        foreach (short s in cisRoz)
                        {
                            cislaRozvrhov.Add(s.ToString());
                        }
                    }
                    else
                    {
                        cislaRozvrhov.Add("0");
                    }
                }
                else if (typKal == 8 || typKal == 9)
                {
                    // Types 8 and 9 use the employee's individual calendar. The employee key comes
                    // from the row on insert and from the stored record on update.
                    decimal? osCislo = null;
                    short? cisloPom = null;
                    if (_operationType == OperationType.Insert)
                    {
                        osCislo = _row.GetItemValue<decimal?>("OsCislo", null, true);
                        cisloPom = _row.GetItemValue<short?>("CisloPom", null, true);                
                    }
                    else if (_operationType == OperationType.Update)
                    {
                        SearchConditionParser p = new SearchConditionParser(_APIType, null, null);
                        SearchCondition scData = p.GetSearchConditionData(_jsonCondition, _itemGroup);
                        using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader("SELECT os_cislo, cislo_pom FROM " + _table + " WHERE " + scData.SQlWhereClauseWithoutParams))
                        {

                            // Only the first matching record is read; if none matches, both keys
                            // stay null.
                            if (dr.Read())
                            {
                                osCislo = GetNullOrData.GetDecimal(dr, "os_cislo");
                                cisloPom = GetNullOrData.GetInt16(dr, "cislo_pom");
                            }
                        }
                    }

                    // Without both keys the list stays empty and every non-null value fails;
                    // unlike the branches above, there is no "0" fallback. The typ filter uses
                    // typKal itself, so type 8 and type 9 calendars are kept apart.
                    if (osCislo.HasValue && cisloPom.HasValue)
                    {

                        string cs = string.Format("SELECT cis_rozvrhu FROM indiv_kal WHERE os_cislo = {0} AND cislo_pom = {1} AND typ = {2}", 
                                                    osCislo.Value, 
                                                    cisloPom.Value,
                                                    typKal);

                        List<short> cisRoz= SqlPrikaz.ExecuteScalarList<short>(cs, -1, true);

                        if (cisRoz.Count > 0)
                        {
                            foreach (short s in cisRoz)
                            {
                                cislaRozvrhov.Add(s.ToString());
                            }
                        }
                    }                  
                }

                // Any other typKal, including null, falls through to an empty list.
                return cislaRozvrhov;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class StPrisl : Pickslist
    {
        /// <summary>
        /// Set only by the constructor. For a CodeType outside the three branches it stays empty,
        /// which makes IsValid skip the lookup and, with ListOfValues null, reject every non-null
        /// value.
        /// </summary>
        private string _dbDataColumn = string.Empty;

        /// <summary>
        /// Určení kódu státní příslušnosti u kterého se budou provádět kontroly.
        /// </summary>
        ///<seealso cref="StPrisl(CodeType)"/>
        public enum CodeType
        {
            NumericCode,
            TwoCharacterCode,
            ThreeCharacterCode
        }

        /// <summary>
        /// Inicializuje nový objekt třídy <see cref="StPrisl"/>.
        /// </summary>
        /// <param name="aCodeType">Definuje atribut <see cref="Pickslist.DbDataColumn"/>.</param>
        public StPrisl(CodeType aCodeType)
        {
            // Chooses which cis_st_prisl column the value is compared with; for example,
            // TwoCharacterCode checks kod_znakovy2 and NumericCode checks kod_ciselny.
            if (aCodeType == CodeType.NumericCode)
                _dbDataColumn = "kod_ciselny";
            else if (aCodeType == CodeType.TwoCharacterCode)
                _dbDataColumn = "kod_znakovy2";
            else if (aCodeType == CodeType.ThreeCharacterCode)
                _dbDataColumn = "kod_znakovy";
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
            get
            {
                return "cis_st_prisl";
            }
        }

        public override string DbDataColumn
        {
            get
            {
                return _dbDataColumn;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class StupenJazykZnal : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "cislo";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                // Gives the same query as a UnivCisel subclass with group 43, with the condition
                // written out here instead.
                return "id = 43";
            }
        }

        public override string DbTable
        {
            get
            {
                return "univ_cisel";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class StupenVzdelani : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "stupen";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                // Only rows with archiv NULL count, so a stupen that exists only on archived rows
                // is rejected.
                return "archiv IS NULL";
            }
        }

        public override string DbTable
        {
            get
            {
                return "st_vzdel";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class Titul : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "vyznam";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                // Within univ_cisel group 19 this compares against the vyznam column, not cislo as
                // UnivCisel does.
                return "id = 19";
            }
        }

        public override string DbTable
        {
            get
            {
                return "univ_cisel";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class TypKal : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                // A fixed set compared as strings; 3 and 8 are not in it, although Smena has
                // branches for those types.
                return new List<string>() { "1", "2", "4", "5", "6", "7", "9" };
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class TypMzdy : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                // A fixed set compared as strings, so "0" passes but "00" does not.
                return new List<string>() { "0", "1", "2", "6", "7" };
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class UnivCisel : Pickslist
    {
        /// <summary>
        /// The group id appended as "id = {0}" to every lookup; for example, 52 gives "id = 52".
        /// The protected constructor means only subclasses can create it, and each one fixes its
        /// group.
        /// </summary>
        short _id;

        protected UnivCisel(short aId)
        {
            _id = aId;
        }

        public override string DbDataColumn
        {
            get
            {
                return "cislo";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Format("id = {0}", _id);
            }
        }

        public override string DbTable
        {
            get
            {
                return "univ_cisel";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </summary>
    public class VyplStr : UnivCisel
    {
        /// <summary>
        /// Uses UnivCisel with group 52.
        /// </summary>
        public VyplStr()
            : base(52)
        {
        }
    }

    public class VzdelavaciAktivity : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                // Table-backed check of the value against sko_cisl.cislo.
                return "cislo";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return "sko_cisl";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Accepts any id present in cis_zakazky.
    /// </summary>
    class CisZakazky : Pickslist
    {
        public override string DbDataColumn
        {
            get
            {
                return "id";
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return null;
            }
        }

        public override string DbTable
        {
            get
            {
                return "cis_zakazky";
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Čísla pojišťoven na zaměstnavateli.
    /// </summary>
    /// <remarks>
    /// <see cref="AlriDor.PriveNor.Pickslist"/>
    /// </remarks>
    public class ZdravPoj : Pickslist
    {
        /// <summary>
        /// The company id is fixed at construction; every read of ListOfValues reruns the query for
        /// it.
        /// </summary>
        int _idPodniku = 0;

        public ZdravPoj(int aIdPodniku)
        {
            _idPodniku = aIdPodniku;
        }

        public override string DbDataColumn
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbSqlCondition
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DbTable
        {
            get
            {
                return string.Empty;
            }
        }

        public override List<string> ListOfValues
        {
            get
            {
                return _GetValues();
            }
        }

        private List<string> _GetValues() 
        {
            List<string> s = new List<string>();

            // Selects n_pole1 of persons whose osoby_typ row has typ 'zp' and who belong to the
            // given company; with _idPodniku 3 the WHERE clause ends in "osoby.id_podniku = 3".
            string select = "SELECT osoby_typ.n_pole1 " +
                            "FROM osoby, osoby_typ " +
                            "WHERE osoby.id_osoby = osoby_typ.id_osoby AND osoby_typ.typ = 'zp' AND osoby.id_podniku = " + _idPodniku;

            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(select))
            {
                while (dr.Read())
                {
                    // -1 is passed as the fallback value and anything below zero is skipped, so
                    // only non-negative numbers enter the list. Duplicates stay in, which does not
                    // change the Contains check in IsValid.
                    int np1 = GetNullOrData.GetInt32(dr, "n_pole1", -1);
                    if (np1 > -1)
                    {
                        s.Add(np1.ToString());
                    }
                }
            }

            return s;
        }
    }
}
