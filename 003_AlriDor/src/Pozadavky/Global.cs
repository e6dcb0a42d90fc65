/*
 * Reads workflow validation strings attached to workflow states, and stores typed per-request
 * values and vacation-plan days in database tables. GetValidace and Parse split bracketed
 * validation text into action items or expression and message pairs. The workfl_hodnoty Save
 * overloads turn each value into a string and pass it to _save, which skips an unchanged value,
 * deletes the old row for the key and inserts the new one. The Get overloads read that string back
 * through _read and convert it, mapping an empty value to 0, null or DBNull depending on the
 * variant. workfl_plandov first checks that all plan days fall in one year, then deletes and
 * reinserts the days for a request, personal number and relation number.
 */
using System.Collections.Generic;
using System;
using System.Data;
using AlriDor.Data;
using AlriDor.Security;
using AlriDor.Funkce;
using AlriDor.Extensions;

namespace AlriDor.Pozadavky
{
    #region Workflow
    /// <summary>
    /// Static helpers that turn the validace text of a workflow state into lists of actions or
    /// expression checks; it holds no state of its own.
    /// </summary>
    [AuthorAttribute("AB", "2014-11-05")]
    public class WorkflowValidace
    {
        #region Workflow Validace
        public struct ValidaceError
        {
            public bool Success;
            public string ErrorMessage;
            public string TypWorkflow;
        }
        /// <summary>
        /// Every state whose stav and faze both match adds its actions to one list. For example
        /// "[exe:A][prop:B]" loses its outer brackets to become "exe:A][prop:B", splits on "]["
        /// into "exe:A" and "prop:B", and yields an exe action A and a prop action B.
        /// </summary>
        public static List<Str_workfl_akce> GetValidace(List<Str_workfl_stavy> _str_stavy, string stav, int faze)
        {

            List<Str_workfl_akce> _Str_WorkflAkce = new List<Str_workfl_akce>();

            foreach (var _stavy in _str_stavy)
            {
                if (_stavy.stav == stav && _stavy.faze == faze)
                {
                    // A matching state with a null validace throws a NullReferenceException at
                    // StartsWith.
                    string validace = _stavy.validace;
                    if (validace.StartsWith("["))
                    {
                        validace = validace.Substring(1);
                    }

                    if (validace.EndsWith("]"))
                    {
                        validace = validace.Substring(0, validace.Length - 1);
                    }

                    string[] _lst_valid = validace.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string err_member in _lst_valid)
                    {
                        string[] err = err_member.Split(':');
                        // A piece that does not split into exactly two parts stops all parsing and
                        // returns only what was collected so far, even from earlier states. An
                        // action text with its own colon, such as "prop:a:b", gives three parts
                        // and stops parsing in the same way.
                        if (err.Length != 2) { return _Str_WorkflAkce; }
                        var myValidace = new Str_workfl_akce();
                        myValidace.Akce = err[1];
                        // A prefix other than exe or prop leaves Typ at the enum's default value,
                        // and the action is still added.
                        if (err[0] == "exe")
                        {
                            myValidace.Typ = Workfl_akce_typy.exe;
                        }
                        else  if (err[0]== "prop")
                        {
                            myValidace.Typ = Workfl_akce_typy.prop;
                        }

                        _Str_WorkflAkce.Add(myValidace);
                    }


                }

            }
            return _Str_WorkflAkce;
        }
        #endregion

        #region Expression
        /// <summary>
        /// Returns the expression checks in a validace string. Null, empty or any text containing
        /// "exe:" gives an empty list, so action-style strings produce no expressions. For example
        /// "[a&gt;0|Must be positive][b&lt;5|Too big]" yields two items.
        /// </summary>
        internal static List<WorkflowExpressionValidace> Parse(string validace)
        {
            List<WorkflowExpressionValidace> result = new List<WorkflowExpressionValidace>();
            if(string.IsNullOrEmpty(validace))
            {
                return result;
            }
            if(validace.Contains("exe:"))
            {
                return result;
            }
            if (validace.Contains("["))
            {
                var validaces = validace.Split(new string[] { "][" }, StringSplitOptions.RemoveEmptyEntries);
                // The index runs from 1 to Length and reads element i-1, so every piece is visited
                // once.
                for (int i = 1; i <= validaces.Length; i++)
                {
                    // Splitting on "][" still leaves the outer brackets on the first and last
                    // pieces. Replace strips them, but it also strips any bracket inside the
                    // expression text.
                    WorkflowExpressionValidace validace_item = _parseIt(validaces[i - 1].Replace("[", "").Replace("]", ""));
                    if(!string.IsNullOrEmpty(validace_item.Expression))
                    {
                        result.Add(validace_item);
                    }
                }
            }
            else
            {
                // Text without any '[' is treated as a single expression|message pair.
                WorkflowExpressionValidace validace_item = _parseIt(validace);
                if (!string.IsNullOrEmpty(validace_item.Expression))
                {
                    result.Add(validace_item);
                }
            }
            return result;
        }
        /// <summary>
        /// Splits at the last '|', so the expression may contain '|' but the message cannot. For
        /// example "x|y|msg" gives Expression "x|y" and ErrMessage "msg". With no '|', or with '|'
        /// only at position 0, Expression stays null and Parse drops the item.
        /// </summary>
        private static WorkflowExpressionValidace _parseIt(string validace)
        {
            WorkflowExpressionValidace result = new WorkflowExpressionValidace();
            int index = validace.LastIndexOf('|');
              
            if (index > 0)
            {
                result.Expression = validace.Substring(0,index);
                result.ErrMessage = validace.Substring(index + 1);
             
            }
            return result;
        }
        #endregion
    }
    /// <summary>
    /// One parsed check: the expression text and the message that goes with it.
    /// </summary>
    public class WorkflowExpressionValidace
    {
        public string Expression { get; set; }
        public string ErrMessage { get; set; }

    }
    /// <summary>
    /// One stored value of a request. The property names match the columns selected in
    /// GetAllValues, which fills a list of this type.
    /// </summary>
    [AuthorAttribute("AB", "2013-06-04")]
    [System.ComponentModel.DataObject]
    public class workfl_hodnoty
    {

        public int id_poz { get; set; }
        public string klic { get; set; }
        public string hodnota { get; set; }
        public DateTime cas { get; set; }


        #region Save
        /// <summary>
        /// A null or empty string removes any existing value for the key, because _save deletes
        /// before it checks for emptiness.
        /// </summary>
        public static void Save(int id_poz, string klic, string hodnota, bool dbarch = true)
        {
            _save(id_poz, klic, hodnota, dbarch);
        }
        /// <summary>
        /// A default DateTime returns early, so the stored value stays unchanged. For example
        /// 2015-03-07 14:05:00 is stored as "2015-03-07 14:05:00" and midnight as "2015-03-07".
        /// This layout matches the fixed positions that GetDateTime parses.
        /// </summary>
        public static void Save(int id_poz, string klic, DateTime hodnota, bool dbarch = true)
        {
            if (hodnota == default(DateTime)) { return; }
            string _val = F_DateTime.DateTimeToString(hodnota, "yyyy-MM-dd");
            // Any time of day above zero, even a fraction of a second, appends the time part, so
            // 0.5 s past midnight is written as "00:00:00".
            if (hodnota.TimeOfDay.TotalSeconds > 0)
            {
                _val = _val + " " + hodnota.ToString("HH:mm:ss");
            }
            _save(id_poz, klic, _val, dbarch);
        }

        /// <summary>
        /// Both null and default leave the stored date untouched, so this overload cannot clear a
        /// date.
        /// </summary>
        public static void Save(int id_poz, string klic, DateTime? hodnota, bool dbarch = true)
        {

            if (hodnota != null && hodnota != default(DateTime))
            {
                Save(id_poz, klic, hodnota.Value, dbarch);
            }


        }

        /// <summary>
        /// ToString() without a format writes the current culture's decimal separator.
        /// </summary>
        public static void Save(int id_poz, string klic, decimal hodnota, bool dbarch = true)
        {
            _save(id_poz, klic, hodnota.ToString(), dbarch);
        }
        /// <summary>
        /// A null value becomes a null string, which makes _save delete the key.
        /// </summary>
        public static void Save(int id_poz, string klic, decimal? hodnota, bool dbarch = true)
        {

            _save(id_poz, klic, hodnota?.ToString(), dbarch);
        }

        /// <summary>
        /// POZOR  INT POUZIVAS JEN KDYZ SI OPRAVDU JISTY KOSTANTNI DELKOU. 
        ///  UKAZKA - CISLO ZADAVKY ZABERA VICE JAK 22 CIFER. MOZES OTONCIT NULUA A VZPOKEU SE CISLO ZADAVKY NEZAPISE
        /// </summary>
        public static void Save(int id_poz, string klic, int hodnota, bool dbarch = true)
        {

            _save(id_poz, klic, hodnota.ToString(), dbarch);
        }
        /// <summary>
        /// A null value deletes the key, as the nullable decimal overload does.
        /// </summary>
        public static void Save(int id_poz, string klic, short? hodnota, bool dbarch = true)
        {
            _save(id_poz, klic, hodnota?.ToString(), dbarch);
        }
        public static void Save(int id_poz, string klic, short hodnota, bool dbarch = true)
        {
            _save(id_poz, klic, hodnota.ToString(), dbarch);
        }

        /// <summary>
        /// Chooses a typed overload at run time from the actual type of hodnota, and always passes
        /// dbarch as true. With deleteIfNull false, a null value is treated as a string, reaches
        /// the string overload with null, and is deleted there too. So both branches remove the key
        /// when hodnota is null.
        /// </summary>
        public static void Save(int id_poz, string klic, object hodnota, bool deleteIfNull = false)
        {
            Type t = typeof(workfl_hodnoty);
            if (deleteIfNull == false || hodnota != null)
            {
                var dbarch = true;
                // GetMethod needs an exact parameter-type match. A boxed nullable arrives as its
                // underlying type, so an int? with a value picks the int overload. Types with no
                // overload, such as long or bool, leave mi null and lead to the exception below.
                var mi = t.GetMethod("Save", new System.Type[] { typeof(int), typeof(string), hodnota?.GetType() ?? "".GetType(), typeof(bool) });
                if (mi != null)
                {
                    mi.Invoke(null, new object[] { id_poz, klic, hodnota, dbarch });
                }
                else
                {
                    throw new Exception(string.Format("Metoda workfl_hodnoty.Save({0},{1},{2}) není definována pro uložení datového typu {3}. Přetižte metodu workfl_hodnoty.Save()", id_poz.ToString(), klic, hodnota.ToString(), hodnota.GetType().Name));
                }
            }
            else if (deleteIfNull == true)
            {
                Delete(id_poz, klic);
            }
        }

        #endregion Save

         

        #region Get
        /// <summary>
        /// Parses fixed positions of "yyyy-MM-dd[ HH:mm[:ss]]". The time is read only when position
        /// 10 is a space and 13 is a colon, and seconds only when 16 is a colon. For example
        /// "2015-03-07 14:05" gives 14:05:00. Text shorter than 10 characters or with non-digits
        /// there throws. cas_zmeny receives the row's change time from _read.
        /// </summary>
        public static DateTime GetDateTime(int id_poz, string klic, ref DateTime cas_zmeny)
        {
            string _val = _read(id_poz, klic, ref cas_zmeny);
            if (string.IsNullOrEmpty(_val)) { return default(DateTime); }
            int r, m, d, H = 0, i = 0, s = 0;
            r = Convert.ToInt32(_val.Substring(0, 4));
            m = Convert.ToInt32(_val.Substring(5, 2));
            d = Convert.ToInt32(_val.Substring(8, 2));
            if (_val.SafeSubstring( 10, 1) == " " & _val.SafeSubstring( 13, 1) == ":")
            {
                H = Convert.ToInt32(_val.SafeSubstring( 11, 2));
                i = Convert.ToInt32(_val.SafeSubstring( 14, 2));
                if (_val.SafeSubstring( 16, 1) == ":")
                {
                    s = Convert.ToInt32(_val.SafeSubstring( 17, 2));
                }
            }
            DateTime result = new DateTime(r, m, d, H, i, s);
            return result;
        }


        public static DateTime GetDateTime(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            return GetDateTime(id_poz, klic, ref t);
        }
        /// <summary>
        /// A stored value equal to DateTime's default also comes back as null, and so does a
        /// missing row.
        /// </summary>
        public static DateTime? GetDateTimeN(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            DateTime d = GetDateTime(id_poz, klic, ref t);
            if (d == default(DateTime))
            {
                return null;
            }
            else
            {
                return d;
            }

        }
        /// <summary>
        /// Returns DBNull.Value instead of a default date, for use where a database null is
        /// expected.
        /// </summary>
        public static object GetDbDateTime(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            DateTime d = GetDateTime(id_poz, klic, ref t);
            if (d == default(DateTime))
            {
                return DBNull.Value;
            }
            else
            {
                return d;
            }

        }


        public static string GetString(int id_poz, string klic, ref DateTime cas_zmeny)
        {
            return _read(id_poz, klic, ref cas_zmeny);
        }
        public static string GetString(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            return GetString(id_poz, klic, ref t);
        }
        /// <summary>
        /// Only a null from GetString becomes DBNull. An empty string is returned as it is, unlike
        /// the numeric Db getters, which map empty text to DBNull.
        /// </summary>
        public static object GetDbString(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string str = GetString(id_poz, klic, ref t);
            if(str == null)
            {
                return DBNull.Value;
            }
            else
            {
                return str;
            }
        }
        /// <summary>
        /// Missing or empty text gives 0. Otherwise it takes .Value of the nullable result from
        /// StrDecNum, so it throws when that result has no value.
        /// </summary>
        public static decimal GetDecimal(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return 0; }
            return F_String.StrDecNum(hh).Value;
        }

        /// <summary>
        /// Keeps the nullable result, so empty text and text that StrDecNum cannot read both come
        /// back as null rather than throwing.
        /// </summary>
        public static decimal? GetDecimalN(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return null; }
            return F_String.StrDecNum(hh);
        }

        public static decimal? GetDecimalN(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string d = _read(id_poz, klic, ref t);
            if (string.IsNullOrEmpty(d))
            {
                return null;
            }
            else
            {
                return F_String.StrDecNum(d);
            }

        }

        public static object GetDbDecimal(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return DBNull.Value; }
            return F_String.StrDecNum(hh);
        }
        public static object GetDbDecimal(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string d = _read(id_poz, klic, ref t);
            if (string.IsNullOrEmpty(d))
            {
                return DBNull.Value;
            }
            else
            {
                return F_String.StrDecNum(d);
            }

        }

        public static decimal GetDecimal(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            return GetDecimal(id_poz, klic, ref t);
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException for text such as "12.5" and OverflowException
        /// outside the Int32 range.
        /// </summary>
        public static int GetInt32(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return 0; }
            return Convert.ToInt32(hh);
        }

        public static int? GetInt32N(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return null; }
            return Convert.ToInt32(hh);
        }

        public static int? GetInt32N(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string d = _read(id_poz, klic, ref t);
            if (string.IsNullOrEmpty(d))     {        return null;    }
            return Convert.ToInt32(d);
        }

        public static object GetDbInt32(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return DBNull.Value; }
            return Convert.ToInt32(hh);
        }
        public static object GetDbInt32(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string d = _read(id_poz, klic, ref t);
            if (string.IsNullOrEmpty(d)) { return DBNull.Value; }
            return Convert.ToInt32(d);
        }


        /// <summary>
        /// Convert.ToInt16 throws OverflowException for values outside -32768..32767, for example
        /// "40000".
        /// </summary>
        public static short GetInt16(int id_poz, string klic, ref DateTime cas)
        {
            string d = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(d)) { return 0; }
            return Convert.ToInt16(d);
        }

        public static short GetInt16(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string d = _read(id_poz, klic, ref t);
            if (string.IsNullOrEmpty(d)) { return 0; }
            return Convert.ToInt16(d);
        }

        public static short? GetInt16N(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return null; }
            return Convert.ToInt16(hh);
        }

        public static short? GetInt16N(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string d = _read(id_poz, klic, ref t);
            if (string.IsNullOrEmpty(d)) { return null; }
            return Convert.ToInt16(d);
        }

        public static object GetDbInt16(int id_poz, string klic, ref DateTime cas)
        {
            string hh = _read(id_poz, klic, ref cas);
            if (string.IsNullOrEmpty(hh)) { return DBNull.Value; }
            return Convert.ToInt16(hh);
        }
        public static object GetDbInt16(int id_poz, string klic)
        {
            DateTime t = default(DateTime);
            string d = _read(id_poz, klic, ref t);
            if (string.IsNullOrEmpty(d)) { return DBNull.Value; }
            return Convert.ToInt16(d);
        }

        #endregion

        #region Reader write
         /// <summary>
         /// Checks for an identical row first, so an unchanged value keeps its original cas time
         /// and is not rewritten. The check compares the untruncated value, so a value longer than
         /// 400 characters never matches its stored truncated copy and is deleted and reinserted on
         /// every call. dbarch goes to the delete and insert but not to the count query.
         /// </summary>
         private static void _save(int id_poz, string klic, string hodnota, bool dbarch)
        {
               string sSelect = "SELECT COUNT(*) FROM workfl_hodnoty WHERE id_poz=@id_poz " +
                                " AND klic=@klic AND hodnota=@hodnota";
            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)
                ,new VelmeZo("klic", DbType.String, klic)
                ,new VelmeZo("hodnota", DbType.String, hodnota)
            };
            // The count is read as short.
            short i = SqlPrikaz.ExecuteScalar<short>(sSelect, 0, ref oPar);
            if (i > 0)
            {
                return;
            }
            oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)
                ,new VelmeZo("klic", DbType.String, klic)
            };
            // The old row is deleted before the emptiness check, so saving null or empty removes
            // the key.
            SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=@id_poz and klic = @klic", dbarch, oPar);

            if (string.IsNullOrEmpty(hodnota))
            {
                return;
            }
            // Values are cut to their first 400 characters before insert.
            if (hodnota.Length > 400)
            {
                hodnota = hodnota.Substring(0, 400);
            }
            oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)
                ,new VelmeZo("klic", DbType.String, klic)
                ,new VelmeZo("hodnota", DbType.String, hodnota)
                ,new VelmeZo("cas", DbType.String,F_DateTime.DateTimeToString17(DateTime.Now))
            };
            SqlPrikaz.ExecuteNonQuery("insert into workfl_hodnoty (id_poz, klic, hodnota, cas) values(@id_poz, @klic, @hodnota, @cas) ", dbarch, oPar);
        }

        /// <summary>
        /// Returns the trimmed stored text, or an empty string when no row exists. klic first goes
        /// through InputChecker.Text with a limit of 25. cas_zmeny is reset to default before the
        /// query, so callers see default when nothing is found.
        /// </summary>
        private static string _read(int id_poz, string klic, ref DateTime cas_zmeny)
        {
            klic =  InputChecker.Text(klic, 25,"klic");
            cas_zmeny = default(DateTime);
            string _val = "";
            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)
                ,new VelmeZo("klic", DbType.String, klic)
            };

            // Only the first row returned is used. The value is trimmed both in SQL, through the
            // TrimStart/TrimEnd wrappers, and again in code.
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select " + SqlPrikaz.TrimStart + "hodnota" + SqlPrikaz.TrimEnd + ", cas from workfl_hodnoty where id_poz=@id_poz and klic=@klic", oPar))
            {
                if (dr.Read())
                {
                    _val = dr.GetString(0, "").Trim();
                    cas_zmeny = dr.GetDateTimeFromString17(1, default(DateTime));


                    dr.Close();
                }
            }
            return _val.SafeTrim();
        }
        #endregion
        /// <summary>
        /// Returns the keys stored for one request.
        /// </summary>
        public static List<string> GetSavedKeys(int id_poz)
        {
             string _selectCmd = "SELECT klic FROM workfl_hodnoty WHERE id_poz = @id_poz";
              
                    ParametryPrikazu prikaz = new ParametryPrikazu { new VelmeZo("id_poz", DbType.Int32, id_poz) };
                    return SqlPrikaz.ExecuteScalarList<string>(_selectCmd,string.Empty, ref prikaz, true);
                
              
        }
        public static void Delete(int id_poz, string klic, bool dbarch = true)
        {
             
            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)           
                ,new VelmeZo("klic", DbType.String, klic)
            };
            SqlPrikaz.ExecuteNonQuery("delete from workfl_hodnoty where id_poz=@id_poz and klic = @klic", dbarch, oPar);
             
        }
        /// <summary>
        /// Returns the raw rows of one request, with hodnota as stored text and no type conversion.
        /// </summary>
        public static List<workfl_hodnoty> GetAllValues(int id_poz )
        {
            string sSelect = "SELECT id_poz, klic, hodnota, cas FROM workfl_hodnoty" +
                               " WHERE id_poz=@id_poz";
            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)                 
            };
            return SqlPrikaz.ExecuteToList<workfl_hodnoty>(sSelect,false,ref oPar); 
        }
    }
    #endregion

    #region workfl_plandov
    /// <summary>
    /// Stores and reads vacation-plan days for a request, personal number and relation number.
    /// </summary>
    [AuthorAttribute("AB", "2014-01-18")]
    public class workfl_plandov
    {
        #region Save 
        /// <summary>
        /// A null list returns before anything is touched. An empty list still deletes the existing
        /// days and inserts none. The year check runs before the delete, so a plan that spans two
        /// years throws and leaves the table unchanged.
        /// </summary>
        public static void Insert(int id_poz, decimal os_cislo, short cislo_pom, List<Str_plandov> dny)
        {
            if (dny == null) { return; }
            // The days go through a string round trip of DateTime.ToString and Convert.ToDateTime,
            // both using the current culture. The returned year is not used here.
            ProverDnyPlanu(os_cislo, cislo_pom, DnyToString(dny));
            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)
                ,new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
                ,new VelmeZo("cislo_pom", DbType.Int16, cislo_pom)
            };
            SqlPrikaz.ExecuteNonQuery("delete from workfl_plandovol where id_poz=@id_poz and os_cislo=@os_cislo and cislo_pom=@cislo_pom", true, oPar);
            // Each day is inserted with its own Prizn and Hodiny.
            foreach (var den in dny)
            {
                oPar = new ParametryPrikazu()
                {
                    new VelmeZo("id_poz", DbType.Int32, id_poz)
                    ,new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
                    ,new VelmeZo("cislo_pom", DbType.Int16, cislo_pom)
                    ,new VelmeZo("prizn", DbType.String, den.Prizn)
                    ,new VelmeZo("hodiny", DbType.Decimal, den.Hodiny)
                    ,new VelmeZo("datum", DbType.Date, den.Den)
                };
                SqlPrikaz.ExecuteNonQuery("insert into workfl_plandovol (id_poz, os_cislo, cislo_pom, datum, prizn, hodiny) values (@id_poz,@os_cislo," +
                                          " @cislo_pom, @datum, @prizn, @hodiny)", true, oPar);
            }

        }
        /// <summary>
        /// Days parsed from the string get Prizn "c" and Hodiny left at its default value.
        /// </summary>
        public static void Insert(int id_poz, decimal os_cislo, short cislo_pom, string dny)
        {
            Insert(id_poz, os_cislo, cislo_pom, StringToDny(dny));
        }

        public static void Delete(int id_poz)
        {
            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)
            };
            SqlPrikaz.ExecuteNonQuery("delete from workfl_plandovol  where id_poz=@id_poz", true, oPar);
        }
        #endregion
        #region Retrieve
        /// <summary>
        /// Returns the stored days of one request, personal number and relation number, in the
        /// order the reader yields them.
        /// </summary>
        public static List<Str_plandov> Retrieve(int id_poz, decimal os_cislo, short cislo_pom)
        {
            List<Str_plandov> lst = new List<Str_plandov>();
            string sSelect = "select datum, prizn, hodiny from workfl_plandovol where id_poz=@id_poz and os_cislo=@os_cislo and cislo_pom=@cislo_pom";
            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                new VelmeZo("id_poz", DbType.Int32, id_poz)
                ,new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
                ,new VelmeZo("cislo_pom", DbType.Int16, cislo_pom)
            };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sSelect, oPar))
            {
                while (dr.Read())
                {
                    Str_plandov den = new Str_plandov();
                    den.Den = dr.GetDateTime(0,default(DateTime));
                    den.Prizn = dr.GetString(1, "").Trim();
                    den.Hodiny = dr.GetDecimal(2);
                    lst.Add(den);
                }
                dr.Close();
            }
            return lst;
        }

        /// <summary>
        /// Returns plan days with the person's name and the request's current state. The joins
        /// leave out requests with archiv 'a' and match the state on both faze and stav. A null or
        /// empty id or person list turns into an IS NOT NULL condition, so it does not filter. Both
        /// date bounds are inclusive. Hodiny is not selected, so it stays at its default value.
        /// </summary>
        public static List<Str_plandov_full> Retrieve(List<int> id_poz, List<decimal> os_cislo, DateTime d_od, DateTime d_do)
        {

            List<Str_plandov_full> lst = new List<Str_plandov_full>();

            string sSelect = "SELECT " +
                        "   pl.os_cislo " +
                        "   ,z.jmeno " +
                        "   ,z.prijmeni " +
                        "   ,pl.cislo_pom " +
                        "   ,pl.id_poz " +
                        "  ,pl.datum " +
                        "  ,pl.prizn " +
                        "  ,st.stav " +
                        "  ,st.sys_stav " +
                        " ,st.popis " +
                        "	FROM workfl_plandovol pl " +
                        "	INNER JOIN pracovnici z ON pl.os_cislo = z.os_cislo " +
                        "	INNER JOIN workfl_proc pr ON pl.id_poz = pr.id_poz " +
                        "		AND (pr.archiv <> 'a' OR pr.archiv IS NULL) " +
                        "	INNER JOIN workfl_hl hl ON pl.id_poz = hl.id_poz " +
                        "	INNER JOIN workfl_stavy st ON hl.id_master = st.id_master " +
                        "		AND pr.faze = st.faze " +
                        "		AND pr.stav = st.stav " +
                        "WHERE " +
                        (os_cislo == null || os_cislo.Count == 0 ? "pl.os_cislo IS NOT NULL AND " : "pl.os_cislo IN (@os_cislo) AND ") +
                        " pl.cislo_pom IS NOT NULL AND " +
                        (id_poz == null || id_poz.Count == 0 ? "pl.id_poz IS NOT NULL AND " : "pl.id_poz IN (@id_poz) AND ") +
                        "pl.datum >= @d_od AND pl.datum <= @d_do";
                      

            ParametryPrikazu oPar = new ParametryPrikazu()
            {
                  new VelmeZo("d_od", DbType.DateTime,d_od)
                  ,new VelmeZo("d_do",DbType.DateTime,d_do)
                  ,new VelmeZo("id_poz",DbType.Int32, id_poz)
                  ,new VelmeZo("os_cislo",DbType.Decimal,os_cislo)
            };
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sSelect, ref oPar))
            {

                while (dr.Read())
                {
                    var den = new Str_plandov_full();
                    den.OsCislo = dr.GetDecimal("os_cislo", 0);
                    den.Cislo_pom = dr.GetInt16("cislo_pom", 0);
                    den.PozId = dr.GetInt32("id_poz", 0);
                    den.Den = dr.GetDateTime("datum", default(DateTime));
                    den.Prizn = dr.GetString("prizn", "").Trim();
                    den.Jmeno = dr.GetString("jmeno", true);
                    den.Prijmeni = dr.GetString("prijmeni", true);
                    den.Stav = dr.GetString("stav", true);
                    den.StavPopis = dr.GetString("popis", true);
                    den.SysStav = dr.GetString("sys_stav", true);

                    lst.Add(den);
                }

                dr.Close();
            }

            return lst;
        }

        #endregion 
        #region Global
        /// <summary>
        /// Takes the year of the first day and throws as soon as any later day has another year. An
        /// empty or null string returns 1, the year of a default DateTime.
        /// </summary>
        public static int ProverDnyPlanu(decimal os_cislo, short cislo_pom, string dny)
        {
            List<Str_plandov> lst = StringToDny(dny);
            DateTime rok = default(DateTime);
            for (int i = 0; i < lst.Count; i++)
            {
                if (i == 0)
                {
                    rok = lst[i].Den;
                }
                else
                {
                    if (rok.Year != lst[i].Den.Year)
                    {
                        throw new Exception("Všechny dny v rámci plánu dovolené musí být v rámci jednoho roku.");
                    }
                }
            }
            return rok.Year;
        }

        /// <summary>
        /// Joins each day's Den.ToString() with commas and no trailing comma. For example two days
        /// become "d1,d2".
        /// </summary>
        public static string DnyToString(List<Str_plandov> dny)
        {
            string str = "";
            for (int i = 0; i < dny.Count; i++)
            {
                str = str + dny[i].Den.ToString();
                if (i < dny.Count - 1)
                {
                    str = str + ",";
                }
            }
            return str;
        }

        /// <summary>
        /// Null or empty text gives an empty list. Each comma-separated piece goes through
        /// Convert.ToDateTime, which throws on text it cannot read, and gets Prizn "c".
        /// </summary>
        public static List<Str_plandov> StringToDny(string dny)
        {
            List<Str_plandov> lst = new List<Str_plandov>();
            if (string.IsNullOrEmpty(dny)) { return lst; }
            foreach (string day in dny.Split(','))
            {
                Str_plandov den = new Str_plandov();
                den.Den = Convert.ToDateTime(day);
                den.Prizn = "c";
                lst.Add(den);
            }
            return lst;
        }
        #endregion
    }
    #endregion
}
