using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Web;
using AlriDor.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace AlriDor
{
    /// <summary>
    /// Static lookups against the database configured as "hidden_eos". The private constructor
    /// prevents instances.
    /// </summary>
    public class Eos4
    {
        private static readonly Database _eosDB;

        private Eos4()
        {
            // nemáme v úmyslu nikam dìdit a získávat další instanci této tøídy
        }

        static Eos4()
        {
            // Runs once per application domain. If this fails, every later use of Eos4 throws
            // TypeInitializationException.
            _eosDB = DatabaseFactory.CreateDatabase("hidden_eos");
        }

        private static string UpravaLoginu(string login)
        {
            // Nacte z textu logu pouze rozsah od znaku zpetneho lomitka
            int posOfWinUserChar = login.IndexOf(@"\");
            if (posOfWinUserChar > 0 && posOfWinUserChar < login.Length)
                login = login.Substring(posOfWinUserChar + 1);

            return login;
        }

        /// <summary>
        /// Nacte value z db EOS podle value login a column Login
        /// "value" = osCislo podle Login z tabulky pis_role_portal v Eos4.
        /// </summary>
        /// <returns>Hodnota z databaze EOS dotazu_login</returns>
        public static decimal GetOsCislo(string login)
        {
            // Only the first matching row is used. No row or an empty number throws
            // SecurityException. decimal.Parse uses the current culture and throws FormatException
            // on non-numeric text.
            decimal value = new decimal();
            login = UpravaLoginu(login);
            string cmdText = "SELECT osobni_cislo FROM pis_role_portal WHERE login = " + _eosDB.BuildParameterName("login");
            System.Data.Common.DbCommand cmd = _eosDB.GetSqlStringCommand(cmdText);
            _eosDB.AddInParameter(cmd, "login", DbType.String, login);

            using (IDataReader dataReader = _eosDB.ExecuteReader(cmd))
            {
                if (dataReader.Read())
                {
                    string osobniCislo = dataReader.GetString(0);

                    if (string.IsNullOrEmpty(osobniCislo))
                        throw new SecurityException("K uživateli " + login + " nebylo v EOSu nalezeno osobní číslo. Přístup byl zamítnut.");

                    value = decimal.Parse(osobniCislo);
                }
                else
                {
                    throw new SecurityException("Neplatný uživatel " + login + ", uživatel nenalezen v EOSu. Přístup byl zamítnut.");
                }
                dataReader.Close();
            }
            return value;
        }

        /// <summary>
        /// Nacte value (login) z db EOS podle value OsCislo a column Login
        /// "value" = Login.
        /// </summary>
        /// <returns>Hodnota z databaze EOS dotazu_login</returns>
        public static string GetLogin(decimal osCislo)
        {
            string login = "";
            string cmdText = "SELECT login FROM pis_role_portal WHERE osobni_cislo = " + _eosDB.BuildParameterName("osobni_cislo");
            System.Data.Common.DbCommand cmd = _eosDB.GetSqlStringCommand(cmdText);
            // The number is compared as its ToString text, for example 1234 becomes "1234".
            // Returns "" when no row matches.
            _eosDB.AddInParameter(cmd, "osobni_cislo", DbType.String, osCislo.ToString());

            using (IDataReader dataReader = _eosDB.ExecuteReader(cmd))
            {
                if (dataReader.Read())
                {
                    login = dataReader.GetString(0);

                    if (login == null)
                    {
                        login = "";
                    }
                }

                dataReader.Close();
            }

            return login;
        }

        /// <summary>
        /// Nacte z db EOS vsechny uzivatelske role dle lognu z tabulky pis_role_portal.
        /// </summary>
        /// <returns>Uzivatelske role uzivatele</returns>
        public static string[] GetRolesForUser(string login)
        {
            // Roles are trimmed, blanks are dropped and duplicates are removed case-sensitively,
            // keeping first-seen order. An unknown login returns an empty array rather than
            // throwing.
            List<string> roles = new List<string>();
            login = UpravaLoginu(login);

            string cmdText = "SELECT role FROM pis_role_portal WHERE login = " + _eosDB.BuildParameterName("login");
            System.Data.Common.DbCommand cmd = _eosDB.GetSqlStringCommand(cmdText);
            _eosDB.AddInParameter(cmd, "login", DbType.String, login);

            using (IDataReader dataReader = _eosDB.ExecuteReader(cmd))
            {
                while (dataReader.Read())
                {
                    string role = GetNullOrData.GetString(dataReader, 0);

                    if (!string.IsNullOrEmpty(role))
                    {
                        role = role.Trim();

                        if (!roles.Contains(role))
                        {
                            roles.Add(role);
                        }
                    }
                }

                dataReader.Close();
            }

            return roles.ToArray();
        }
    }
}
