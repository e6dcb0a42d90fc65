/*
 * Maps employee import values to target codes: marital status through a fixed letter-to-digit
 * table, other columns through a database lookup under the key "EmpImport_" plus the column name.
 * Both methods pass null or empty input back unchanged and throw InvalidItemException, naming the
 * column and value, when no mapping exists.
 */
using System;
using AlriDor.Data;


#pragma warning disable CS1591
namespace AlriDor.Prenosy.SAP.Jalrebex
{
    public class JalrebexWayEmpConversions
    {
        public static string ConvertMaritalStatus(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // The match is case-sensitive. For example "M" becomes "2"; "U" and "E" both become
            // "9"; "FP", "DP" and "L" all become "5".
            switch (value)
            {
                case "D":
                    value = "3";
                    break;
                case "M":
                    value = "2";
                    break;
                case "S":
                    value = "1";
                    break;
                case "U":
                    value = "9";
                    break;
                case "W":
                    value = "4";
                    break;
                case "E":
                    value = "9";
                    break;
                case "FP":                        
                case "DP":                        
                case "L":
                    value = "5";
                    break;

                // Any other code, including lowercase "m", is rejected rather than passed through.
                default:
                    throw new InvalidItemException("Unknown value | Neznámá hodnota", "MaritalStatus", value);
            }

            return value;
        }

        public static string ConvertUserDefined(string colName, string puvodni_hodnota)
        {
            if (string.IsNullOrEmpty(puvodni_hodnota))
                return puvodni_hodnota;

            // For colName "Gender" the lookup key is "EmpImport_Gender".
            string klic = "EmpImport_" + colName;
            // Finds the key row by name, joins its data rows on id_klice, and picks the one whose
            // original value matches.
            string nova_hodnota = SqlPrikaz.ExecuteScalarString(
                "SELECT B.nova_hodnota FROM konverze_klic A, konverze_data B WHERE A.klic = "
                + SqlPrikaz.ValueToString(klic) + " AND A.id = B.id_klice AND B.puvodni_hodnota = " + SqlPrikaz.ValueToString(puvodni_hodnota), true);

            // A null result means no conversion row matched.
            if (nova_hodnota == null)
                throw new InvalidItemException("No record found in conversion table | Nenalezen záznam v konverzní tabulce", colName, puvodni_hodnota);

            return nova_hodnota;
        }
    }
    /// <summary>
    /// Same shape as the GalviRa exception but a separate type, so a catch must name the right
    /// namespace.
    /// </summary>
    public class InvalidItemException : AlriDor.PriveNor.DataAPIException
    {
        public string Attribute;
        public string Value;

        public InvalidItemException(string aMessage, string aAttribute, string aValue, AlriDor.PriveNor.ErrCode aErrCode = AlriDor.PriveNor.ErrCode.None)
            : base(aMessage, aErrCode)
        {
            Attribute = aAttribute;
            Value = aValue;
        }
    }
}
