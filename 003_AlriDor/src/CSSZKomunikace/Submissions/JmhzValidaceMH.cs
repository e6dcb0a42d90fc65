/*
 * Validates one stored monthly report form, identified by id_formulare, against cross-field rules
 * and collects Czech error messages instead of throwing. Validate first reads the form header
 * (InitForm). It then loads every stored item value of the form into a lookup keyed by item number
 * (NactiUdaje) and dispatches on the data scenario. Per-person scenarios also load the employment
 * record (InitPracovnik) and run the ValidateFormOsoby family; "souhrn" runs ValidateSouhrn and
 * "PVPOJ" runs ValidatePVPOJ. All checks share instance fields filled by these loaders, so the
 * state describes only the form most recently passed to Validate. The result is true exactly when
 * no error was added.
 */
using AlriDor.Dochazka;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AlriDor.CSSZKomunikace.Submissions
{
    /// <summary>
    /// Among the methods, only ValidateForm is marked with PBProxyMethod, so it is the one the
    /// PBProxy layer exposes; ValidateFormDebug returns only the boolean and leaves the messages in
    /// _errors.
    /// </summary>
    [PBProxyClass(DbConnectionNeeded = true, AutoInstantiate = true, AllProperties = false, AllMethods = false, ShowErrors = false)]
    public class JmhzValidaceMH : IDisposable
    {
        private bool _disposed = false;

        /// <summary>
        /// Item values of the current form grouped by item number (cis_polozky); a key holds
        /// several entries when the item repeats in numbered sets (sada). Indexing a Lookup with an
        /// absent key yields an empty sequence, so _udaje[n].FirstOrDefault() gives default(Udaj)
        /// for a missing item: hodnota null, hodnotaDecimal and hodnotaInt32 0, hodnotaDecimalN and
        /// hodnotaDateTime null. Most checks therefore treat a missing item exactly like an empty
        /// or zero one.
        /// </summary>
        private ILookup<int, Udaj> _udaje;

        /// <summary>
        /// Header values of the current form set by InitForm: batch, form type, person and relation
        /// number, primary flag, scenario and reporting month, plus the submission type and guid
        /// from jmhz_podani.
        /// </summary>
        private int _id_formulare;
        private int _id_baliku;
        private string _typ_formulare;
        private decimal _os_cislo;
        private short _cislo_pom;
        /// <summary>
        /// Worker values set by InitPracovnik, partly overridden by form items; the person rules
        /// read these fields instead of querying the database again.
        /// </summary>
        private string _kod_statu_rezidenstvi;
        private string _druh_cin;
        private bool _primarni_ppv;
        private int _blizsi_urc_ppv;
        private bool _maly_rozsah;
        private DateTime _datum_nastupu_pp;
        private DateTime? _datum_ukonc_pp;
        private string _datovy_scenar;
        private string _typ_podani;
        private string _guid_podani;
        private DateTime _obdobi;
        /// <summary>
        /// Messages in the order the checks add them; InitForm clears the list at the start of each
        /// validation, so it only ever describes the latest form.
        /// </summary>
        private List<string> _errors;
        /// <summary>
        /// The declaration flag and the two tax bases are assigned only in InitPracovnik's
        /// primary-relation branch; they drive the withholding-tax thresholds in rules 245 and 325
        /// and the declaration rules.
        /// </summary>
        private bool _podepsalProhlaseni;
        private int _zakladDaneDPP;
        private int _zakladDaneNeDPP;

        /// <summary>
        /// Activity codes treated as an employment relation; druhCinnostiJePomer tests membership,
        /// and combined with _blizsi_urc_ppv they decide between bezPriznaku, cinnostKS and vezen.
        /// </summary>
        private static string[] _druhyCinnostiPomer = new string[] { "1", "2", "3", "4", "5", "6", "7", "8", "9" };
        private static string[] _druhyCinnostiDPC = new string[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" };
        /// <summary>
        /// DPP activity codes; also passed to SumaPolozek to split the tax base into DPP and
        /// non-DPP parts, and used by the ELDP small-scope rule 133.
        /// </summary>
        private static string[] _druhyCinnostiDPP = new string[] { "T", "U", "V", "W", "X", "Y", "Z", "ZA", "ZB", "ZC" };
        /// <summary>
        /// Used only by ValidniDruhCinnosti, so these codes count as a valid activity part in an
        /// ELDP code but match none of the helper predicates.
        /// </summary>
        private static string[] _druhyCinnostiSpecificke = new string[] { "10", "11", "12", "13", "14", "15", "16", "K", "M", "N", "O", "P", "Q", "R", "S" };

        #region vnitrni strukturka

        /// <summary>
        /// Compared with the integer _blizsi_urc_ppv read from cis_druh_pom or overridden by item
        /// 10502; InitPracovnik passes 1 (Zadne) as the default when the column is null.
        /// </summary>
        private enum BlizsiUrcPPV
        {
            Zadne = 1,
            Vezen = 2,
            PracovniVztahSpecifickeSkupiny = 3
        }

        /// <summary>
        /// Stukrura z jmhz_udaje
        /// </summary>
        private struct Udaj
        {
            /// <summary>
            /// Trimmed raw value; every typed getter parses from this field, so none of them sees
            /// surrounding whitespace.
            /// </summary>
            private string _h;

            /// <summary>
            /// Číslo položky
            /// </summary>
            public int cis_polozky { get; set; }

            /// <summary>
            /// Číslo sady položek
            /// </summary>
            public short sada { get; set; }

            /// <summary>
            /// The setter trims and keeps null as null; most emptiness checks test this string with
            /// string.IsNullOrEmpty, so a value made only of spaces counts as empty.
            /// </summary>
            public string hodnota
            {
                get
                {
                    return _h;
                }
                set
                {
                    _h = value?.Trim();
                }
            }

            /// <summary>
            /// Parses with NumberStyles.Any and the invariant culture, so "1,234.5" gives 1234.5
            /// with the comma as a thousands separator. Empty, null or unparsable text yields 0,
            /// making a missing amount indistinguishable from zero in every rule that uses this
            /// getter.
            /// </summary>
            public decimal hodnotaDecimal
            {
                get
                {
                    if (decimal.TryParse(_h, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal tmp))
                        return tmp;
                    else
                        return 0;
                }
            }

            /// <summary>
            /// Nullable variant: null for empty or unparsable text, otherwise the same invariant
            /// parse; it lets the 10535 rule tell a missing value from a real zero.
            /// </summary>
            public decimal? hodnotaDecimalN
            {
                get
                {
                    if (string.IsNullOrEmpty(_h))
                        return null;
                    if (decimal.TryParse(_h, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal tmp))
                        return tmp;
                    else
                        return null;
                }
            }

            /// <summary>
            /// DateTime.TryParse without a culture argument uses the current thread culture, so
            /// accepted date formats follow the machine's settings; empty or unparsable text gives
            /// null, which makes the date-range rules skip that comparison.
            /// </summary>
            public DateTime? hodnotaDateTime
            {
                get
                {
                    if (DateTime.TryParse(_h, out DateTime tmp))
                        return tmp;
                    else
                        return null;
                }
            }

            /// <summary>
            /// int.TryParse with the current culture and integer style: "12" gives 12, while "12.5"
            /// or empty text give 0. Day counts, months and insurance amounts read through this
            /// getter treat bad input as 0.
            /// </summary>
            public int hodnotaInt32
            {
                get
                {
                    if (int.TryParse(_h, out int tmp))
                        return tmp;
                    else
                        return 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the error list is created here; all other state is filled by InitForm and the
        /// loaders during Validate.
        /// </summary>
        public JmhzValidaceMH()
        {
            _errors = new List<string>();
        }

        /// <summary>
        /// Dispose pattern: managed references are dropped only when called with disposing true;
        /// afterwards _errors is null, so the instance cannot run another validation.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _udaje = null;
                    _errors.Clear();
                    _errors = null;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Explicit interface implementation, reachable through an IDisposable reference or a using
        /// statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs Validate and returns the messages joined with CRLF, one per line; on success chyby
        /// is the empty string.
        /// </summary>
        [PBProxyMethod()]
        public bool ValidateForm(int id_formulare, out string chyby)
        {
            bool Result = Validate(id_formulare);
            if (Result)
                chyby = string.Empty;
            else
                chyby = string.Join("\r\n", _errors);

            _errors.ForEach(x => { });

            return Result;
        }

        /// <summary>
        /// Runs the same validation without formatting; the messages stay in _errors until the next
        /// call.
        /// </summary>
        public bool ValidateFormDebug(int id_formulare)
        {
            bool Result = Validate(id_formulare);

            _errors.ForEach(x => { });

            return Result;
        }


        /// <summary>
        /// Order matters: InitForm resets state and reads the header, NactiUdaje must run before
        /// any rule because all of them read _udaje, and InitPracovnik must run before
        /// ValidateFormOsoby because the person rules need _druh_cin, _blizsi_urc_ppv,
        /// _maly_rozsah, the relation dates and the tax-base split it computes.
        /// </summary>
        private bool Validate(int id_formulare)
        {
            if (!InitForm(id_formulare))
                return false;

            NactiUdaje();

            // Scenario strings are compared case-sensitively; InitForm normalises only the
            // capitalised OdlozenyPrijem spelling, so any other variant reaches the default branch
            // as an unknown scenario.
            switch (_datovy_scenar)
            {
                case "bezPriznaku":
                case "pestoun":
                case "cinnostKS":
                case "vezen":
                case "mezinarodniPronajemSily":
                case "jinyPrijem":
                case "ozpTpp":
                case "odlozenyPrijem":
                    // When the employment row is missing, InitPracovnik has already recorded an
                    // error, so the person rules are skipped and Validate still returns false.
                    if (InitPracovnik())
                        ValidateFormOsoby();
                    break;
                case "souhrn":
                    ValidateSouhrn();
                    break;
                case "PVPOJ":
                    ValidatePVPOJ();
                    break;
                default:
                    Err("Neznámý datový scénář: " + _datovy_scenar);
                    break;

            }

            // The outcome is decided only by the error count, so any Err call anywhere in the
            // chain makes the form invalid.
            return _errors.Count() == 0;
        }

        /// <summary>
        /// Resets header fields and the item lookup before querying, so a form whose header row is
        /// missing cannot be judged with values left from the previous form. The worker fields are
        /// reset separately at the start of InitPracovnik.
        /// </summary>
        private bool InitForm(int id_formulare)
        {
            this._id_formulare = id_formulare;
            _typ_formulare = string.Empty;
            this._os_cislo = 0;
            this._cislo_pom = 0;
            this._primarni_ppv = false;
            this._datovy_scenar = string.Empty;
            this._obdobi = DateTime.MinValue;
            this._id_baliku = 0;
            this._typ_podani = string.Empty;
            this._guid_podani = string.Empty;
            _udaje = null;
            _errors.Clear();

            var Parametry = new ParametryPrikazu { new VelmeZo("id_formulare", this._id_formulare) };
            // Inner join between form and submission on id_baliku, so a form whose batch has no
            // jmhz_podani row is reported as not found.
            const string SQL = @"SELECT f.os_cislo, f.cislo_pom, f.primarni_ppv, f.datovy_scenar, f.obdobi, f.id_baliku, f.typ_formulare, p.typ_podani, p.guid_podani FROM jmhz_formulare f, jmhz_podani p WHERE f.id_baliku = p.id_baliku and f.id_formulare = @id_formulare";
            using (System.Data.IDataReader dataReader = SqlPrikaz.ExecuteReader(SQL, ref Parametry))
                if (dataReader.Read())
                {
                    _os_cislo = dataReader.GetDecimal(0);
                    _cislo_pom = dataReader.GetInt16(1);
                    // Only the stored value 1 marks the primary relation; null (read as 0) or any
                    // other number means non-primary.
                    _primarni_ppv = (1 == (int)GetNullOrData.GetInt32(dataReader, 2, 0));
                    _datovy_scenar = GetNullOrData.GetString(dataReader, 3, string.Empty).Trim();
                    // _obdobi serves later as the first day of the reported month: range checks
                    // use it as the lower bound and PosledniDen() of it as the upper bound.
                    this._obdobi = (DateTime)GetNullOrData.GetDateTime(dataReader, 4);
                    this._id_baliku = (int)dataReader.GetInt32(5);
                    _typ_formulare = GetNullOrData.GetString(dataReader, 6, string.Empty).Trim();
                    _typ_podani = GetNullOrData.GetString(dataReader, 7, string.Empty).Trim();
                    _guid_podani = GetNullOrData.GetString(dataReader, 8, string.Empty).Trim();
                    // Normalises this one capitalised spelling so the switch in Validate and the
                    // scenario comparisons elsewhere only need the lower-camel form.
                    if (_datovy_scenar == "OdlozenyPrijem")
                        _datovy_scenar = "odlozenyPrijem";
                }
                else
                {
                    // Returning false stops Validate before NactiUdaje, so no rule runs and the
                    // single message is the result.
                    Err("Nebyl nalezen záznam v tabulce jmhz_formulare pro id_formulare = " + _id_formulare);
                    return false;
                }
            return true;
        }

        /// <summary>
        /// Loads residence state, activity code, PPV detail, small-scope flag and relation dates
        /// for the form's os_cislo and cislo_pom, then lets form items override the activity code
        /// and PPV detail. The defaults set first mean a missing row leaves neutral values: empty
        /// activity, start date equal to _obdobi, no end date.
        /// </summary>
        private bool InitPracovnik()
        {
            _kod_statu_rezidenstvi = string.Empty;
            _druh_cin = string.Empty;
            _blizsi_urc_ppv = 0;
            _maly_rozsah = false;
            // The start date defaults to _obdobi so rule 340 in ValidateFormOsoby_OdlozenyPrijem
            // always has a value to compare.
            _datum_nastupu_pp = _obdobi;
            _datum_ukonc_pp = null;
            _podepsalProhlaseni = false;

            var Parametry = new ParametryPrikazu
            {
                new VelmeZoOsCislo(_os_cislo),
                new VelmeZoCisloPom(_cislo_pom),
            };

            // Joins three tables; a relation whose druh_pom_j has no matching cis_druh_pom row
            // yields no row and an error even when pracovnici and prac_pom rows exist.
            const string SQL = @"SELECT pracovnici.statdcis_nerezid, prac_pom.druh_cinnosti, cis_druh_pom.blizsi_urc_ppv, prac_pom.maly_rozsah, prac_pom.datum_nastupu, prac_pom.datum_ukonc FROM pracovnici, prac_pom, cis_druh_pom WHERE pracovnici.os_cislo = prac_pom.os_cislo and prac_pom.druh_pom_j = cis_druh_pom.uziv_druh and pracovnici.os_cislo = @os_cislo and prac_pom.cislo_pom = @cislo_pom";
            using (System.Data.IDataReader dataReader = SqlPrikaz.ExecuteReader(SQL, ref Parametry))
                if (dataReader.Read())
                {
                    // "CZ" is given as the default value for a null residence column, which puts
                    // the worker in the resident branch of the declaration rules.
                    _kod_statu_rezidenstvi = GetNullOrData.GetString(dataReader, 0, "CZ");
                    _druh_cin = GetNullOrData.GetString(dataReader, 1, string.Empty).Trim();
                    _blizsi_urc_ppv = GetNullOrData.GetInt32(dataReader, 2, 1);
                    // Only the exact lower-case "a" after trimming sets the small-scope flag; "A"
                    // or "ano" leave it false.
                    _maly_rozsah = "a" == GetNullOrData.GetString(dataReader, 3, string.Empty).Trim();
                    _datum_nastupu_pp = GetNullOrData.GetDateTime(dataReader, 4, _obdobi);
                    // A null end date means an open relation, which rules 336 and 337 treat as not
                    // terminated.
                    _datum_ukonc_pp = GetNullOrData.GetDateTime(dataReader, 5);
                }
                else
                {
                    Err(string.Format("Při načítání prac_pom.druh_cinnosti a cis_druh_pom.blizsi_urc_ppv pro os_cislo {0} a cislo_pom {1} nevrátil DB server žádný záznam.", _os_cislo, _cislo_pom));
                    return false;
                }
            //
            // přiřadit z jmhz_udaje
            //
            if (_udaje.Contains(10239))
                _druh_cin = _udaje[10239].First().hodnota;
            // Form items take precedence over the database: when 10239 or 10502 is present, its
            // first value (lowest sada after the ORDER BY in NactiUdaje) replaces _druh_cin or
            // _blizsi_urc_ppv. An unparsable 10502 becomes 0, which matches no BlizsiUrcPPV value.
            if (_udaje.Contains(10502))
                _blizsi_urc_ppv = _udaje[10502].First().hodnotaInt32;
            //
            if (_primarni_ppv)
            {
                // A missing 10419 gives a null value, for which isANO returns false, so the
                // declaration counts as not signed.
                _podepsalProhlaseni = isANO(_udaje[10419].FirstOrDefault().hodnota);
                // Both sums cover item 10535 across this person's forms in the batch and linked
                // batches; the second keeps only relations with a DPP activity code. Example: a
                // total of 20000 with 15000 from DPP relations gives _zakladDaneDPP 15000 and
                // _zakladDaneNeDPP 5000. The int casts truncate any fractional part toward zero.
                var ZdanitelnyPrijemCelkem = SumaPolozek(10535, 0, this._os_cislo);
                this._zakladDaneDPP = (int)SumaPolozek(10535, 0, this._os_cislo, _druhyCinnostiDPP);
                this._zakladDaneNeDPP = (int)ZdanitelnyPrijemCelkem - this._zakladDaneDPP;
            }
            return true;
        }

        /// <summary>
        /// Sums one item number over the forms that make up the current batch's submission,
        /// optionally limited to one person and to relations with given activity codes.
        /// poc_deset_mist sets how many decimals the database cast keeps; 0 casts to an integer.
        /// </summary>
        private decimal SumaPolozek(int cis_polozky, byte poc_deset_mist, decimal? os_cislo, string[] druhy_cinnosti = null)
        {
            decimal Result = 0;
            decimal value;

            string join = "";
            string filtrOsCislo = "";
            string where = "";

            var Parametry = new ParametryPrikazu();
            Parametry.Add(new VelmeZo("cis_polozky", cis_polozky));
            Parametry.Add(new VelmeZo("id_baliku", this._id_baliku));

            // The activity filter joins prac_pom on the form's os_cislo and cislo_pom; the array
            // travels as one parameter named druhy_cin, and its expansion inside IN is left to
            // VelmeZo and the command layer.
            if (druhy_cinnosti != null && druhy_cinnosti.Length > 0)
            {
                Parametry.Add(new VelmeZo("druhy_cin", druhy_cinnosti));
                join += ", prac_pom";
                where += " and prac_pom.druh_cinnosti IN (@druhy_cin)";
                where += " and prac_pom.os_cislo = f.os_cislo and prac_pom.cislo_pom = f.cislo_pom";
            }

            // A null os_cislo adds no person filter, so the sum spans every person in the form
            // set.
            if (os_cislo != null)
            {
                Parametry.Add(new VelmeZo("os_cislo", os_cislo));
                filtrOsCislo += " and f.os_cislo = @os_cislo";
            }
            

            // The form set is a union: forms of this batch, plus forms of other batches with the
            // same guid_podani that are not replaced (nahrazen is null) and whose guid_formulare
            // does not appear in this batch. Both parts drop typ_formulare 'S' and os_cislo not
            // above 0, so a form resent in this batch is counted once, from this batch.
            string subSelect = "SELECT id_formulare";
            subSelect += " FROM jmhz_formulare where id_baliku = @id_baliku";
            subSelect += " AND typ_formulare <> 'S' and os_cislo > 0";
            subSelect += " UNION";
            subSelect += " SELECT id_formulare from jmhz_formulare";
            subSelect += " WHERE os_cislo > 0 and nahrazen is null and typ_formulare <> 'S' and guid_formulare";
            subSelect += " IN (SELECT DISTINCT d.guid_formulare from jmhz_podani b, jmhz_podani c, jmhz_formulare d";
            subSelect += " WHERE b.id_baliku = @id_baliku AND b.guid_podani = c.guid_podani";
            subSelect += " AND c.id_baliku <> @id_baliku and c.id_baliku = d.id_baliku)";
            subSelect += " AND guid_formulare not in (select guid_formulare from jmhz_formulare where id_baliku = @id_baliku)";

            // The aggregate depends on the platform string: SQL Server and Oracle cast and sum in
            // the database and return one row; any other platform returns every raw value and the
            // loop below adds them in C#.
            string SQL = "SELECT ";

            if (Globals.DbPlatformaString == "SQLCLIENT")
            {
                SQL += "SUM(";
                // Precision is 18 minus the decimals, so poc_deset_mist 2 gives DECIMAL(16, 2).
                if (poc_deset_mist > 0)
                    SQL += string.Format("CAST(RTRIM(u.hodnota) AS DECIMAL({0}, {1}))", 18 - poc_deset_mist, poc_deset_mist);
                else
                    SQL += "CAST(RTRIM(u.hodnota) AS INT)";
                SQL += ")";
            }
            else if (Globals.DbPlatformaString == "ORACLECLIENT")
            {
                SQL += "SUM(";
                // The Oracle mask has 18 minus poc_deset_mist nines, a dot and poc_deset_mist
                // nines, with '.' set as the decimal separator through NLS_NUMERIC_CHARACTERS; 2
                // decimals give sixteen nines, a dot and two nines.
                if (poc_deset_mist > 0)
                    SQL += "TO_NUMBER(TRIM(u.hodnota), '" + new string('9', 18 - poc_deset_mist) + "." + new string('9', poc_deset_mist) + "', 'NLS_NUMERIC_CHARACTERS = ''.,'''" + ")";
                else
                    SQL += "TO_NUMBER(TRIM(u.hodnota))";
                SQL += ")";
            }
            else
                SQL += "u.hodnota";
            
                // Null and empty values are excluded here, so the numeric casts never receive
                // empty text.
                SQL += " FROM jmhz_formulare f, jmhz_udaje u " + join + " WHERE f.id_formulare = u.id_formulare and f.id_formulare IN (" + subSelect + ") " + filtrOsCislo + where + " and u.cis_polozky = @cis_polozky and u.hodnota is not null and u.hodnota <> '' ";

            using (System.Data.IDataReader myReader = SqlPrikaz.ExecuteReader(SQL, ref Parametry))
            {
                while (myReader.Read())
                {
                    value = 0;

                    // The column type depends on the platform branch and driver, so each listed
                    // CLR type is converted to decimal; text is parsed with the invariant culture,
                    // and unparsable text or an unlisted type adds 0. 0 is passed as the default
                    // when the SUM over no rows returns NULL.
                    Type fieldType = myReader.GetFieldType(0);

                    if (typeof(string).Equals(fieldType))
                    {
                        var sText = (string)GetNullOrData.GetString(myReader, 0, string.Empty).Trim();
                        if (!string.IsNullOrEmpty(sText))
                            decimal.TryParse(sText, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
                    }
                    else if (typeof(decimal).Equals(fieldType))
                        value = (decimal)GetNullOrData.GetDecimal(myReader, 0, 0.0M);
                    else if (typeof(System.Int16).Equals(fieldType))
                        value = (decimal)GetNullOrData.GetInt16(myReader, 0, 0);
                    else if (typeof(System.Int32).Equals(fieldType))
                        value = (decimal)GetNullOrData.GetInt32(myReader, 0, 0);
                    else if (typeof(System.Int64).Equals(fieldType))
                        value = (decimal)GetNullOrData.GetInt64(myReader, 0, 0);
                    else if (typeof(double).Equals(fieldType))
                        value = (decimal)GetNullOrData.GetDouble(myReader, 0, 0);
                    else if (typeof(System.Single).Equals(fieldType))
                        value = (decimal)GetNullOrData.GetFloat(myReader, 0, 0);

                    // One row on the database-sum branches, many on the raw-value branch; either
                    // way the total ends here.
                    Result += value;
                }
            }
            return Result;
        }

        /// <summary>
        /// Counts entries of one item whose value is exactly '1' or 'A' over the same form set as
        /// SumaPolozek, for the whole batch without a person filter; join and where stay empty.
        /// Matching is exact, unlike isANO, so 'a' or 'ANO' are not counted.
        /// </summary>
        private int PocetPolozekANO(int cis_polozky)
        {
            string join = "";
            string where = "";
            string SQL;

            var Parametry = new ParametryPrikazu();
            Parametry.Add(new VelmeZo("cis_polozky", cis_polozky));
            Parametry.Add(new VelmeZo("id_baliku", this._id_baliku));

            string subSelect = "SELECT id_formulare";
            subSelect += " FROM jmhz_formulare where id_baliku = @id_baliku";
            subSelect += " AND typ_formulare <> 'S' and os_cislo > 0";
            subSelect += " UNION";
            subSelect += " SELECT id_formulare from jmhz_formulare";
            subSelect += " WHERE os_cislo > 0 and nahrazen is null and typ_formulare <> 'S' and guid_formulare";
            subSelect += " IN (SELECT DISTINCT d.guid_formulare from jmhz_podani b, jmhz_podani c, jmhz_formulare d";
            subSelect += " WHERE b.id_baliku = @id_baliku AND b.guid_podani = c.guid_podani";
            subSelect += " AND c.id_baliku <> @id_baliku and c.id_baliku = d.id_baliku)";
            subSelect += " AND guid_formulare not in (select guid_formulare from jmhz_formulare where id_baliku = @id_baliku)";

            SQL = "SELECT count(*) FROM jmhz_formulare f, jmhz_udaje u " + join + " WHERE f.id_formulare = u.id_formulare and f.id_formulare IN (" + subSelect + ") " + where + " and u.cis_polozky = @cis_polozky and (u.hodnota = '1' or u.hodnota = 'A')";

            // ExecuteScalar<int> receives 0 as its default argument.
            return SqlPrikaz.ExecuteScalar<int>(SQL, 0, ref Parametry);
        }

        /// <summary>
        /// Every rule reports through this method; Validate's result is true only while the list
        /// stays empty.
        /// </summary>
        private void Err(string e)
        {
            _errors.Add(e);
        }

        /// <summary>
        /// Runs person-level rules in a fixed order: submission type, scenario consistency, IK
        /// MPSV, study dates, tax base, then the sub-validators. These sub-validators run
        /// regardless of earlier errors. Only ValidateFormOsoby_SouhrnDataZec can return early, and
        /// then it also skips the declaration and annual-settlement rules it calls itself.
        /// </summary>
        private void ValidateFormOsoby()
        {
            // Per message 236, type "R" is the regular submission, and within it form types O and
            // S are rejected.
            if (_typ_podani == "R")
            {
                if (_typ_formulare == "O" || _typ_formulare == "S") //OPRAVNÝ NEBO STORNOVACÍ
                    Err("(236) Řádné měsíční hlášení nesmí obsahovat formuláře typu opravna nebo storno.");
            }

            // For deferred income only activity code 10 is forbidden; every other scenario is
            // recomputed below from the activity code and PPV detail and must match the stored
            // one.
            if (_datovy_scenar == "odlozenyPrijem")
            {
                if (_druh_cin == "10")
                {
                    Err("(343) Typ individuálního formuláře (datový scénář) odložený příjem není povoleno zadávat pro druh činnosti 10 (odlozenyPrijem vs ozpTpp).");
                }
            }
            else
            {
                string x = null;

                // Branches are tried top to bottom and the first match wins. Example: _druh_cin
                // "3" with _blizsi_urc_ppv 2 fails the first three tests and yields "vezen"; with
                // 1 it yields "bezPriznaku", with 3 "cinnostKS". If no branch matches, x stays
                // null and any stored scenario is reported as a mismatch.
                if (druhCinnostiJeDPP() || _druh_cin == "15" || _druh_cin == "16" || druhCinnostiJeDPC() || druhCinnostiJePomerAndBlizsiUrcPpvZadne())
                {
                    x = "bezPriznaku";
                }
                else if (_druh_cin == "M")
                {
                    x = "pestoun";
                }
                else if ("K,N,O,P,Q,R,S".Contains(_druh_cin) || druhCinnostiJePomerAndPracovniVztahSpecifickeSkupiny())
                {
                    x = "cinnostKS";
                }
                else if (druhCinnostiJePomer() && _blizsi_urc_ppv == (int)BlizsiUrcPPV.Vezen)
                {
                    x = "vezen";
                }
                else if (_druh_cin == "10")
                {
                    x = "ozpTpp";
                }
                else if (_druh_cin == "11" || _druh_cin == "13" || _druh_cin == "14")
                {
                    x = "jinyPrijem";
                }
                else if (_druh_cin == "12")
                {
                    x = "mezinarodniPronajemSily";
                }
                if (_datovy_scenar != x)
                    Err("(343) Typ individuálního formuláře (datový scénář) neodpovídá druhu činnosti a bližšímu určení PPV (" + _datovy_scenar + " vs " + x + ").");
            }

            #region IKMPSV
            // Checked only when present; the message separates a wrong length from a failed check,
            // and a ten-character value containing non-digits is reported under the modulo
            // message.
            string ikmpsv = _udaje[10051].FirstOrDefault().hodnota;

            if (!string.IsNullOrEmpty(ikmpsv))
                if (!ValidujModulo11(ikmpsv))
                {
                    if (ikmpsv.Length != 10)
                        Err("(37) IK MPSV (10051) neodpovídá formátu (nemá 10 číslic)");
                    else
                        Err("(37) IK MPSV (10051) neodpovídá formátu (modulo 11)");
                }

            #endregion

            #region case 130 :: datum do od
            // The order check needs both dates to parse; a missing or unparsable one skips it.
            DateTime? datumOd = _udaje[10263].FirstOrDefault().hodnotaDateTime;
            DateTime? datumDo = _udaje[10264].FirstOrDefault().hodnotaDateTime;

            if (datumOd.HasValue && datumDo.HasValue && datumOd.Value > datumDo.Value)
                Err("(130) Průběh studia - Datum od (10263) je větší než Datum do (10264).");

            #endregion

            // hodnotaDecimalN maps a missing or unparsable 10535 to -1, so the item is in effect
            // mandatory: absent, empty or non-numeric values raise 304, while "0" passes.
            decimal ZavDan = _udaje[10535].FirstOrDefault().hodnotaDecimalN ?? -1;
            if (ZavDan < 0)
                Err("(304) Základ pro výpočet daně (10535) musí být nula nebo kladné číslo.");

            ValidateFormOsoby_VykonavanaPozice();
            ValidateFormOsoby_PrubehZamestnani();
            ValidateFormOsoby_SouhrnDataZec();
            ValidateFormOsoby_Pojisteni();
            ValidateFormOsoby_Mzda();
            ValidateFormOsoby_ELDP();
            if (_datovy_scenar == "odlozenyPrijem")
                ValidateFormOsoby_OdlozenyPrijem();
        }

        /// <summary>
        /// Rules for the deferred-income type 10548 measured against the relation dates loaded by
        /// InitPracovnik.
        /// </summary>
        private void ValidateFormOsoby_OdlozenyPrijem()
        {
            string typOdlozPrij = _udaje[10548].FirstOrDefault().hodnota;
            if (!"123456".Contains(typOdlozPrij))
                Err("(331) Hodnota Typ Odloženého příjmu (10548) neodpovídá číselníku.");

            // Types 1, 2, 4, 5 and 6 need a relation that ended before the reported month began;
            // an open relation or one ending on or after _obdobi raises 336.
            if (typOdlozPrij == "1" || typOdlozPrij == "2" || typOdlozPrij == "4" || typOdlozPrij == "5" || typOdlozPrij == "6")
                if (!_datum_ukonc_pp.HasValue || _datum_ukonc_pp.Value >= _obdobi)
                    Err("(336) Daný typ odloženého příjmu (10548) je možné navázat pouze na ukončený pracovněprávní vztah.");

            // Type 3 needs the relation to stay open beyond the reported month: an end date on or
            // before PosledniDen() of _obdobi raises 337.
            if (typOdlozPrij == "3" && _datum_ukonc_pp.HasValue && _datum_ukonc_pp.Value <= _obdobi.PosledniDen())
                Err("(337) Daný typ odloženého příjmu (10548) je možné navázat pouze na otevřený pracovněprávní vztah.");

            // Types 4 to 6 need a relation that started no later than 31 December of the year
            // before _obdobi; for a report in year Y, a start anywhere in year Y raises 340.
            if (typOdlozPrij == "4" || typOdlozPrij == "5" || typOdlozPrij == "6")
                if (_datum_nastupu_pp > new DateTime(_obdobi.Year - 1, 12, 31))
                    Err("(340) Typ odloženého příjmu (10548) s výsledky ročního zúčtování nelze použít - zadaný pracovněprávní vztah nebyl v předcházejícím roce u zaměstnavatele aktivní.");
        }

        private void ValidateFormOsoby_VykonavanaPozice()
        {
            string rodneCislo = _udaje[10457].FirstOrDefault().hodnota;
            if (!string.IsNullOrEmpty(rodneCislo))
                if (!Validatory.ValidateRodneCislo(rodneCislo))
                    Err("(81) Chybně uvedené rodné číslo (10457)");

            // Fund and weekly-hour values only fail when negative; a missing or unparsable value
            // reads as 0 and passes.
            decimal stanFPrac = _udaje[10259].FirstOrDefault().hodnotaDecimal;
            if (stanFPrac < 0)
                Err("(94) Stanovený fond pro danou profesi (10259) musí být kladná nebo nulová hodnota.");

            decimal sjedFondPrac = _udaje[10260].FirstOrDefault().hodnotaDecimal;
            if (sjedFondPrac < 0)
                Err("(95) Sjednaný fond pracovní doby (10260) musí být kladná nebo nulová hodnota.");

            decimal tydPrac = _udaje[10261].FirstOrDefault().hodnotaDecimal;
            if (tydPrac < 0)
                Err("(96) Stanovená týdenní pracovní doba (10261) musí být kladná hodnota.");

            string mzPrispNasAPZ = _udaje[10232].FirstOrDefault().hodnota;
            string nastrojAZP = _udaje[10233].FirstOrDefault().hodnota;

            // Item 10232 answered ANO (per isANO) requires a non-empty 10233.
            if (isANO(mzPrispNasAPZ) && string.IsNullOrEmpty(nastrojAZP))
                Err("(159) Pokud je Mzdový příspěvek v rámci nástrojů APZ (10232) = ANO, potom musí být vyplněn Nástroj opatření (10233).");

            string osebyVe = _udaje[10229].FirstOrDefault().hodnota;

            if (!string.IsNullOrEmpty(osebyVe))
            {
                var Parametry = new ParametryPrikazu { new VelmeZo("naz_obce", osebyVe) };
                // The municipality name must match a row in cis_obci; SqlPrikaz.TrimStart and
                // TrimEnd wrap both the column and the parameter, so both sides go through the
                // same expression.
                string SQL = "SELECT count(*) FROM cis_obci WHERE " + SqlPrikaz.TrimStart + "naz_obce" + SqlPrikaz.TrimEnd + " = " + SqlPrikaz.TrimStart + "@naz_obce" + SqlPrikaz.TrimEnd;
                if (SqlPrikaz.ExecuteScalar<int>(SQL, 0, ref Parametry) == 0)
                    Err("(335) Hodnota atributu Obec (10229) musí být z číselníku CISOB.");
            }
        }

        /// <summary>
        /// Hour values are read as decimals with 0 for missing ones, so each rule passes when both
        /// of its items are absent.
        /// </summary>
        private void ValidateFormOsoby_PrubehZamestnani()
        {
            decimal odprHod = (decimal)_udaje[10268].FirstOrDefault().hodnotaDecimal;
            decimal presHod = (decimal)_udaje[10269].FirstOrDefault().hodnotaDecimal;
            if (odprHod < presHod)
                Err("(20) Přesčasové hodiny (10269) převyšují odpracované hodiny (10268).");

            decimal odprDov = _udaje[10276].FirstOrDefault().hodnotaDecimal;
            decimal odprDovPla = _udaje[10279].FirstOrDefault().hodnotaDecimal;
            if (odprDov < odprDovPla)
                Err("(23) Počet neodpr. hodin s náhradou či nekrácením mzdy (1027) < počet hodin dovolené (10279).");


            // The exposure date is compared with today's date, not with the reported month.
            DateTime? date = _udaje[10272].FirstOrDefault().hodnotaDateTime;
            DateTime dnesniDatum = DateTime.Today;
            if (date.HasValue && date.Value > dnesniDatum)
            {
                Err("(56) Datum dosažení expozice NPE (10272) musí být nižší než datum vyplnění podání (10005).");
            }

            decimal odprHodRiz = _udaje[10273].FirstOrDefault().hodnotaDecimal;
            // Worked hours pass through TCastka.Nahoru before the comparison; the risky-work hours
            // are compared as stored.
            decimal odprHodAct = TCastka.Nahoru(odprHod);
            if (odprHodRiz > odprHodAct)
                Err("(57) Počet odpracovaných hodin rizikové práce (10273) je větší než počet odpracovaných hodin (10268).");

            decimal pracDobaSjednana = _udaje[10260].FirstOrDefault().hodnotaDecimal;
            decimal prekazkyNahPZ = (decimal)_udaje[10471].FirstOrDefault().hodnotaDecimal;
            decimal prekazkyNahPZam = _udaje[10472].FirstOrDefault().hodnotaDecimal;
            if (prekazkyNahPZ > pracDobaSjednana)
                Err("(144) Počet hodin v Překážky na straně zaměstnance s náhradou mzdy/platu (10471) nesmí být vyšší než Pracovní doba sjednaná (10260).");

            if (prekazkyNahPZam > pracDobaSjednana)
                Err("(145) Počet hodin v  Překážky na straně zaměstnavatele (10472) nesmí být vyšší než Pracovní doba sjednaná (10260).");

            // When total non-worked hours 10275 read as 0, including missing or unparsable, each
            // filled detail item raises its own 286 message, so several can appear for one form.
            if (_udaje[10275].FirstOrDefault().hodnotaDecimal == 0)
            {
                int[] pocDnu = new int[] { 10276, 10278, 10277, 10279, 10280, 10471, 10472 };
                for (int i = 0; i < pocDnu.Length; i++)
                {

                    if (!string.IsNullOrEmpty(_udaje[pocDnu[i]].FirstOrDefault().hodnota))
                        Err("(286) Při nulovém celkovém počtu neodpracovaných hodin (10275) se nevyplňují dílčí atributy neodpracovaných hodin: 10276, 10278, 10277, 10279, 10280, 10471, 10472" +
                                string.Format(" (atribut {0}  nesmí být vyplněn)",
                                    pocDnu[i]));
                }
            }
        }

        /// <summary>
        /// Summary-layer rules. For a non-primary relation, any filled 10286, 10419 or 10297 raises
        /// 248 and returns, skipping every later check here plus the declaration and
        /// annual-settlement rules. For a primary relation, 10286, 10419 and 10344 must all be
        /// filled.
        /// </summary>
        private void ValidateFormOsoby_SouhrnDataZec()
        {
            if (!_primarni_ppv)
            {
                if (!string.IsNullOrEmpty(_udaje[10286].FirstOrDefault().hodnota) ||
                    !string.IsNullOrEmpty(_udaje[10419].FirstOrDefault().hodnota) ||
                    !string.IsNullOrEmpty(_udaje[10297].FirstOrDefault().hodnota))
                {
                    Err("(248) Atributy souhrnné vrstvy (10286, 10419, 10297, ...) za zaměstnance mohou být vyplněny pouze u primárního pracovněprávního vztahu.");
                    return;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(_udaje[10286].FirstOrDefault().hodnota) ||
                    string.IsNullOrEmpty(_udaje[10419].FirstOrDefault().hodnota) ||
                    string.IsNullOrEmpty(_udaje[10344].FirstOrDefault().hodnota))
                    Err("(321) Pokud je vyplněn primární pracovněprávní vztah zaměstnance, je nutné dle příslušných povinností doplnit hodnoty z oblasti: Souhrnná data zaměstnance (10286, 10419, 10344, ...).");
            }

            decimal celkemPrij = _udaje[10286].FirstOrDefault().hodnotaDecimal;
            if (celkemPrij < 0)
                Err("(72) Zúčtovaný příjem - celkem (10286) nesmí být záporné číslo.");

            // The monthly bonus must be 0 or at least 50: 30 fails, 0 and 50 pass, any negative
            // amount fails.
            decimal vyplatDanBonus = _udaje[10306].FirstOrDefault().hodnotaDecimal;
            if (vyplatDanBonus < 0 || (vyplatDanBonus > 0 && vyplatDanBonus < 50))
                Err("(74) Výše vyplaceného měsíčního daňového bonusu (10306) musí být rovna nule nebo větší rovno než 50 Kč.");


            decimal neplatPrij = _udaje[10289].FirstOrDefault().hodnotaDecimal;
            if (neplatPrij > celkemPrij)
                Err("(96) Hodnota osvobozených příjmů (10289) nesmí být vyšší než zúčtovaný příjem - celkem (10286).");

            decimal odmCPOPPV = _udaje[10416].FirstOrDefault().hodnotaDecimal;
            if (odmCPOPPV > celkemPrij)
                Err("(109) Odměna člena orgánu právnických osob (10416) je vyšší než zúčtovaný příjem (10286).");

            string vyseSrazek = _udaje[10349].FirstOrDefault().hodnota;
            decimal srazkySalda = _udaje[10350].FirstOrDefault().hodnotaDecimal;
            decimal srazkyMzdaPlat = _udaje[10351].FirstOrDefault().hodnotaDecimal;
            decimal srazkyEED = _udaje[10352].FirstOrDefault().hodnotaDecimal;
            decimal srazkyKZamBlizOsoba = _udaje[10353].FirstOrDefault().hodnotaDecimal;

            if (isANO(vyseSrazek) && (srazkySalda + srazkyMzdaPlat + srazkyEED + srazkyKZamBlizOsoba) == 0)
                Err("(258) Pokud jsou provedeny srážky ze mzdy nebo platu určené k uspokojení plnění zaměstnavatele (10349) = ANO, pak musí být uvedena alespoň jedna hodnota z: 10350, 10351, 10352, 10353.");

            // A zero or missing total income forbids each listed item, with one message per filled
            // item.
            if (celkemPrij == 0)
            {
                int[] pocDnu = new int[] { 10289, 10417, 10292, 10293, 10294, 10295, 10296, 10418, 10308, 10309, 10310, 10416 };
                for (int i = 0; i < pocDnu.Length; i++)
                {
                    if (!string.IsNullOrEmpty(_udaje[pocDnu[i]].FirstOrDefault().hodnota))
                        Err("(283) Při nulovém zúčtovaném příjmu - celkem se nevyplňují atributy: 10289, 10417, 10292, 10293, 10294, 10295, 10296, 10418, 10308, 10309, 10310, 10416" +
                                    string.Format(" (atribut {0}  nesmí být vyplněn)",
                                        pocDnu[i]));
                }
            }

            // Tests item presence, not value, so even an empty 10307 or 10309 entry counts when
            // 10416 reads 0, the DPP base is at least 12000 and the non-DPP base at least 4500.
            if (odmCPOPPV == 0 && _zakladDaneDPP >= 12000 && _zakladDaneNeDPP >= 4500
                && (_udaje.Contains(10307) || _udaje.Contains(10309)))
            {
                Err("(325) Pro scénář, kdy je vybírána daň zálohou, nelze vyplnit atribut(y) související se srážkovou daní(10307), (10309).");
            }
            // Both run only when the early return for a non-primary relation was not taken.
            ValidateFormOsoby_Prohlaseni();
            ValidateFormOsoby_RZ();
        }

        private void ValidateFormOsoby_Pojisteni()
        {
            DateTime dnesniDatum = DateTime.Today;

            string slevaNaPojZ = _udaje[10372].FirstOrDefault().hodnota;

            // The employer discount needs an employment code with PPV detail 1; 10372 answered ANO
            // with any other combination raises 42.
            if (isANO(slevaNaPojZ) && !druhCinnostiJePomerAndBlizsiUrcPpvZadne())
                Err("(42) Slevu na pojistném zaměstnavatele lze uplatnit(uvést ANO v atributu 10372) pouze za zaměstnance s druhem činnosti 1 až 9 (bez bližšího určení PPV).");

            // Each date is compared with the other and with today; when only one exists, the
            // cross-check is skipped.
            DateTime? PojisteniOd = _udaje[10354].FirstOrDefault().hodnotaDateTime;
            DateTime? PojisteniDo = _udaje[10355].FirstOrDefault().hodnotaDateTime;

            if (PojisteniOd.HasValue)
            {
                if (PojisteniDo.HasValue && PojisteniOd > PojisteniDo)
                    Err("(43) Chybné datum - Pojištění od (10354) je větší než Pojištění do (10355).");

                if (PojisteniOd > dnesniDatum)
                    Err("(43) Chybné datum - Pojištění od (10354) je větší než Datum vyplnění formuláře (10005).");
            }

            if (PojisteniDo.HasValue)
            {
                if (PojisteniOd.HasValue && PojisteniDo < PojisteniOd)
                    Err("(44) Chybné datum do - Pojištění do (10355) je menší než Pojištění od (10354).");

                if (PojisteniDo > dnesniDatum)
                    Err("(44) Chybné datum do - Pojištění do (10355) je větší než Datum vyplnění formuláře (10005).");
            }

            // Lifted comparisons with a null PojisteniDo are false, so when only 10354 is present
            // just that date must lie between _obdobi and PosledniDen(); a 10355 without 10354 is
            // not range-checked here.
            if (PojisteniOd.HasValue)
            {
                if (PojisteniOd < this._obdobi || PojisteniOd > this._obdobi.PosledniDen()
                    || PojisteniDo < this._obdobi || PojisteniDo > this._obdobi.PosledniDen())
                {
                    Err("(299) Atributy pojištění od (10354) a pojištění do (10355) musí být v rámci vykazovaného rozhodného období určeného atributy Měsíc a Rok.");
                }
            }

            string pocHodVysl = _udaje[10373].FirstOrDefault().hodnota;

            if (!string.IsNullOrEmpty(pocHodVysl))
            {
                // A present value above 30 hours raises 45; a present but unparsable value reads 0
                // and passes.
                if (_udaje[10373].FirstOrDefault().hodnotaDecimal > 30)
                {
                    Err("(45) Počet hodin v 10373 překračuje limit stanovený právní úpravou (30 hodin).");
                }
            }

            string dovodVysl = _udaje[10374].FirstOrDefault().hodnota;

            if (isANO(slevaNaPojZ) && string.IsNullOrEmpty(dovodVysl))
                Err("(137) Důvod uplatnění slevy (10374) musí být vyplněn, pokud je za zaměstnance uplatněna sleva na pojistném zaměstnavatele (10372).");

            if (isANO(slevaNaPojZ) && "ABCDEF".Contains(dovodVysl) && string.IsNullOrEmpty(pocHodVysl))
                Err("(138) Kratší rozsah služební doby (10373) musí být vyplněn, pokud je důvod uplatnění slevy (10374) A až F.");

            string slevaNaPojZNQ = _udaje[10490].FirstOrDefault().hodnota;
            string vyslevaNaPojZNQ = _udaje[10491].FirstOrDefault().hodnota;

            if (!isANO(slevaNaPojZNQ) && !string.IsNullOrEmpty(vyslevaNaPojZNQ))
                Err("(208) Výše slevy na pojistném zaměstnance (10491) musí být vyplněna jen v případě, že je v poli Sleva na pojistném zaměstnance (10490) uvedeno ANO.");

            decimal pojPox = _udaje[10370].FirstOrDefault().hodnotaDecimal;
            decimal zakPojPoxCelkem = _udaje[10477].FirstOrDefault().hodnotaDecimal;
            decimal zakPojPoxNemoc = _udaje[10478].FirstOrDefault().hodnotaDecimal;
            decimal zakPojPoxStaraPen = _udaje[10479].FirstOrDefault().hodnotaDecimal;
            decimal zakPojPoxNemStaraPen = _udaje[10480].FirstOrDefault().hodnotaDecimal;
            decimal pojPoxCelkem = _udaje[10481].FirstOrDefault().hodnotaDecimal;

            // The employee contribution 10370 must equal TCastka.Nahoru of 0.071 times 10477
            // exactly; with 10477 = 20000 the product is 1420.000.
            if (pojPox != TCastka.Nahoru(0.071M * zakPojPoxCelkem))
                Err("(118) Pojistné na sociální zabezpečení za zaměstnance (10370) neodpovídá vyměřovacímu základu zaměstnance (10477), (10370) = 0,071 z (10477).");

            // Outside cinnostKS and pestoun, 10477 must be split into 10478 to 10480: a non-zero
            // total with all parts 0 gives 284, otherwise a sum mismatch gives 216. 10481 is then
            // the sum of each part times its rate, rounded separately: parts 10000, 0 and 5000
            // require Nahoru(2480) + Nahoru(0) + Nahoru(1390).
            if (_datovy_scenar != "cinnostKS" && _datovy_scenar != "pestoun")
            {
                if (zakPojPoxCelkem != 0 && zakPojPoxNemoc == 0 && zakPojPoxStaraPen == 0 && zakPojPoxNemStaraPen == 0)
                    Err("(284) Pokud částka vyměřovacího základu zaměstnance (10477), ze které je placeno pojistné, nabývá hodnoty pak musí být vyplněn alespoň jeden z dílčích částek vyměřovacího základu zaměstnance (10478, 10479, 10480).");
                else if (zakPojPoxCelkem != (zakPojPoxNemoc + zakPojPoxStaraPen + zakPojPoxNemStaraPen))
                    Err("(216) Částka vyměřovacího základu zaměstnance (10477), ze které je placeno pojistné, neodpovídá součtu dílčích částek vyměřovacího základu zaměstnance (10478, 10479, 10480).");

                if (pojPoxCelkem != TCastka.Nahoru((0.248M * zakPojPoxNemoc)) + TCastka.Nahoru((0.298M * zakPojPoxStaraPen)) + TCastka.Nahoru((0.278M * zakPojPoxNemStaraPen)))
                    Err("(315) Pojistné na sociální zabezpečení (10481) neodpovídá vyměřovacímu základu zaměstnance: (10481) = (10478 * 0,248) + (10479 * 0.298 ) + (10480 * 0,278).");
            }
            else
            {
                // These two scenarios apply one rate to the whole base: 10477 = 10000 requires
                // 10481 = Nahoru(2480).
                if (pojPoxCelkem != TCastka.Nahoru((0.248M * zakPojPoxCelkem)))
                    Err("(315) Pojistné na sociální zabezpečení (10481) neodpovídá vyměřovacímu základu zaměstnance: (10481) = (10477 * 0,248).");
            }
        }

        /// <summary>
        /// The wage total must be at least the sum of its parts, not equal to it, and the same
        /// holds for the bonuses against their split.
        /// </summary>
        private void ValidateFormOsoby_Mzda()
        {
            decimal mzdaZaPraciCelkem = _udaje[10328].FirstOrDefault().hodnotaDecimal;
            decimal mzdyZaPraci = _udaje[10329].FirstOrDefault().hodnotaDecimal;
            decimal OdmOstanichDPNepr = _udaje[10330].FirstOrDefault().hodnotaDecimal;
            decimal OdmKonkurDoPrac = _udaje[10331].FirstOrDefault().hodnotaDecimal;
            decimal Prepl = _udaje[10332].FirstOrDefault().hodnotaDecimal;
            decimal Prescas = _udaje[10333].FirstOrDefault().hodnotaDecimal;

            // Example: parts 10000 + 0 + 0 + 1500 + 500 = 12000, so 10328 of 11999 raises 28 and
            // 12000 or more passes.
            if (mzdaZaPraciCelkem < mzdyZaPraci + OdmOstanichDPNepr + OdmKonkurDoPrac + Prepl + Prescas)
                Err("(28) Mzda zúčtovaná (10328) je menší než součet jejích složek (10329 + 10330 + 10331 + 10332 + 10333).");

            decimal PrepNed = _udaje[10334].FirstOrDefault().hodnotaDecimal;
            decimal PrepSob = _udaje[10335].FirstOrDefault().hodnotaDecimal;
            decimal PrepOstat = _udaje[10336].FirstOrDefault().hodnotaDecimal;

            if (Prepl < PrepNed + PrepSob + PrepOstat)
                Err("(29) Příplatky (10332) jsou nižší než součet jednotlivých příplatků (10334 + 10335 + 10336).");

            // Any positive overtime hours require a positive overtime bonus 10333; 0 or a missing
            // amount raises 36.
            decimal pocetPrescas = _udaje[10269].FirstOrDefault().hodnotaDecimal;
            if (pocetPrescas > 0)
                if (Prescas <= 0)
                    Err("(36) Pokud Počet přesčasových hodin (10269) > 0, pak Příplatky za práci přesčas (10333) musí být >= 0.");

            // With a zero or missing total, any positive component produces a single 267 message.
            if (mzdaZaPraciCelkem == 0)
            {
                if (mzdyZaPraci > 0 || OdmOstanichDPNepr > 0 || OdmKonkurDoPrac > 0 || Prepl > 0 || Prescas > 0 || PrepNed > 0 || PrepSob > 0 || PrepOstat > 0)
                    Err("(267) Pokud je Mzda za práci zúčtovaná (10328) nulová, pak pak atributy 10329, 10330, 10331, 10332, 10333, 10334, 10335, 10336 nesmí nabývat hodnot.");
            }
        }

        /// <summary>
        /// Declaration and tax-credit rules, only for the primary relation; they rely on
        /// _podepsalProhlaseni, _kod_statu_rezidenstvi and the two tax bases from InitPracovnik.
        /// </summary>
        private void ValidateFormOsoby_Prohlaseni()
        {
            if (!_primarni_ppv)
                return;

            decimal szPSZdana;

            // A resident with a signed declaration may not have special-rate withholding amounts;
            // the four values are summed, so a positive total from any of them raises 242.
            if (_podepsalProhlaseni && _kod_statu_rezidenstvi == "CZ")
            {
                szPSZdana = _udaje[10307].FirstOrDefault().hodnotaDecimal;
                decimal zkap = _udaje[10416].FirstOrDefault().hodnotaDecimal;
                decimal szsz = _udaje[10309].FirstOrDefault().hodnotaDecimal;
                decimal szszm = _udaje[10310].FirstOrDefault().hodnotaDecimal;

                if (szPSZdana + zkap + szsz + szszm > 0)
                    Err("(242) Pokud je učiněno prohlášení poplatníka k dani (10419), pak nelze uplatnit srážkovou daň podle zvláštní sazby daně (10307), (10416), (10309) a (10310).");
            }

            // A signed declaration by a non-resident allows none of the listed items, each filled
            // one getting its own 243 message; an empty residence code skips both residence
            // branches.
            if (_podepsalProhlaseni && !string.IsNullOrEmpty(_kod_statu_rezidenstvi) && _kod_statu_rezidenstvi != "CZ")
            {
                int[] pocDnu1 = new int[] { 10300, 10301, 10302, 10303, 10453, 10431, 10432, 10433, 10434, 10435, 10436, 10437, 10438, 10439, 10440, 10304, 10306, 10307, 10309, 10310 };
                for (int i = 0; i < pocDnu1.Length; i++)
                {
                    if (!string.IsNullOrEmpty(_udaje[pocDnu1[i]].FirstOrDefault().hodnota))
                        Err("(243) U daňového nerezidenta, který podepsal prohlášení poplatníka, lze uplatnit pouze základní slevu na poplatníka, " +
                            string.Format("a nelze uplatnit zvláštní sazbu daně (atribut {0} nesmí být vyplněn)",
                            pocDnu1[i]));
                }
            }

            #region Povinnost vazby PR pro pripad nevyplneni prohlaseni poplatnika
            // Without a declaration, the first filled item of this list raises 244 and returns, so
            // the withholding, children and dependent-person rules below are not reached for this
            // form.
            if (!_podepsalProhlaseni)
            {
                int[] pocDnu2 = new int[] { 10299, 10300, 10301, 10302, 10303, 10453, 10431, 10432, 10433, 10434, 10435, 10436, 10437, 10438, 10439, 10440, 10304, 10306 };
                for (int i = 0; i < pocDnu2.Length; i++)
                {
                    if (!string.IsNullOrEmpty(_udaje[pocDnu2[i]].FirstOrDefault().hodnota))
                    {
                        Err("(244) Nebylo-li učiněno prohlášení poplatníka, nelze vyplnit atribut(y) související s daňovými slevami a daňovým zvýhodněním " +
                            string.Format(" (atribut {0}  nesmí být vyplněn)",
                                pocDnu2[i]));
                        return;
                    }
                }
            }
            #endregion

            // Reached without a declaration only when no 244 item was filled; then, with the DPP
            // base below 12000 and the non-DPP base below 4500, each filled item of the wider list
            // raises 245.
            if (!_podepsalProhlaseni && _zakladDaneDPP < 12000 && _zakladDaneNeDPP < 4500)
            {
                int[] pocDnu3 = new int[] { 10297, 10298, 10299, 10300, 10301, 10302, 10303, 10453, 10431, 10432, 10433, 10434, 10435, 10436, 10437, 10438, 10439, 10440, 10304, 10305, 10306 };
                for (int i = 0; i < pocDnu3.Length; i++)
                {
                    if (!string.IsNullOrEmpty(_udaje[pocDnu3[i]].FirstOrDefault().hodnota))
                        Err("(245) Nebylo-li učiněno prohlášení poplatníka a příjem podléhá srážkové dani, nelze vyplnit atribut(y) související se zálohovou daní " +
                            string.Format(" (atribut {0}  nesmí být vyplněn)",
                                pocDnu3[i]));
                }
            }

            szPSZdana = _udaje[10303].FirstOrDefault().hodnotaDecimal;
            // A positive child credit 10303 needs at least one entry of 10435, 10436 or 10440,
            // whatever its content.
            if (szPSZdana > 0 && _udaje[10435].Count() == 0 && _udaje[10436].Count() == 0 && _udaje[10440].Count() == 0)
                Err("(128) Při uplatnění daňového zvýhodnění na děti (10303) musí být vyplněno alespoň 1 dítě (10436)");

            string vyzivJVzapoceti = _udaje[10453].FirstOrDefault().hodnota;

            // When another dependent person is flagged, its identifier and period are required,
            // plus a birth number or a birth date.
            if (isANO(vyzivJVzapoceti))
            {
                string datumNarVyzivOsoby = _udaje[10433].FirstOrDefault().hodnota;
                string rodneCisloVyzivOsoby = _udaje[10434].FirstOrDefault().hodnota;
                string identifVyzivOsoby = _udaje[10431].FirstOrDefault().hodnota;
                string rozhoduciObdVyzivOsoby = _udaje[10432].FirstOrDefault().hodnota;

                if (string.IsNullOrEmpty(identifVyzivOsoby) || string.IsNullOrEmpty(rozhoduciObdVyzivOsoby) ||
                   (string.IsNullOrEmpty(rodneCisloVyzivOsoby) && string.IsNullOrEmpty(datumNarVyzivOsoby)))
                {
                    Err("(127) Nejsou vyplněny údaje za další vyživující osobu.");
                }
                else if (string.IsNullOrEmpty(rodneCisloVyzivOsoby) && string.IsNullOrEmpty(datumNarVyzivOsoby))
                {
                    Err("(113) Chybí rodné číslo (10434) nebo datum narození (10433) jiné vyživující osoby ve společně hospodařící domácnosti.");
                }
            }

            // Each 10440 entry is one child's order (N, 1, 2 or 3) in its own sada. Orders 1 and 2
            // may not repeat; order 2 needs another child with 1 or N, order 3 another with 2 or
            // N. Example: orders 1 and 3 raise 110 for the 3, while 1, 2 and 3 pass. ElementAt
            // relies on the sada order kept from NactiUdaje.
            if (_udaje.Contains(10440))
            {
                int PocetDeti = _udaje[10440].Count();

                for (int i = 0; i < PocetDeti; i++)
                {
                    Udaj dite = _udaje[10440].ElementAt(i);
                    short poradiSady = dite.sada;
                    // A set number of 0 adds no suffix to the messages.
                    string probublavaciInfo = poradiSady > 0 ? $"(sada {poradiSady})" : string.Empty;
                    string poradiDitete = dite.hodnota;

                    if (string.IsNullOrEmpty(poradiDitete) || (poradiDitete != "N" && poradiDitete != "1" && poradiDitete != "2" && poradiDitete != "3"))
                    {
                        Err("(265) Dítě" + probublavaciInfo + " - Hodnota Pořadí pro určení výše daňového zvýhodnění neodpovídá číselníku.");
                    }
                    else
                    {
                        string pouzitePoradi = null;
                        string pouzitehoPoradi2 = null;
                        bool jeCislo = false;
                        if (poradiDitete == "2")
                        {
                            pouzitePoradi = "1";
                            pouzitehoPoradi2 = "N";
                        }
                        else if (poradiDitete == "3")
                        {
                            pouzitePoradi = "2";
                            pouzitehoPoradi2 = "N";
                        }

                        // Every pair is compared from both sides, so two children with order 1
                        // produce one 229 message each.
                        for (int j = 0; j < PocetDeti; j++)
                        {
                            if (j != i)
                            {
                                string poradiJinehoDitete = _udaje[10440].ElementAt(j).hodnota;
                                if (poradiDitete == "1" || poradiDitete == "2")
                                {
                                    if (poradiDitete == poradiJinehoDitete)
                                        Err("(229) Dítě" + probublavaciInfo + " - Uvedému pořadí dítěte odpovídá stejné pořadí u jiného dítěte.");
                                }

                                if (pouzitePoradi != null)
                                    if (pouzitePoradi == poradiJinehoDitete || pouzitehoPoradi2 == poradiJinehoDitete)
                                        jeCislo = true;
                            }
                        }

                        if (pouzitePoradi != null && !jeCislo)
                            Err("(110) Nelze uplatnit dítě s vyšším pořadím, pokud v daném měsíci nejsou uvedeny děti s nižším pořadím nebo s N.");

                        if (string.IsNullOrEmpty(_udaje[10437].FirstOrDefault().hodnota) && string.IsNullOrEmpty(_udaje[10438].FirstOrDefault().hodnota))
                            Err("(114) Chybí rodné číslo (10438) nebo datum narození (10437) vyživovaného dítěte.");
                    }
                }
            }
        }

        /// <summary>
        /// Pension-record rules per set: one sada number ties together items such as 10240, 10241,
        /// 10245 and 10356, and udajSady reads an item from the current set.
        /// </summary>
        private void ValidateFormOsoby_ELDP()
        {
            DateTime? pojisteniOd = _udaje[10354].FirstOrDefault().hodnotaDateTime;
            DateTime? pojisteniDo = _udaje[10355].FirstOrDefault().hodnotaDateTime;
            int pocetDnuPojisteni = 0;
            // Insured days count both ends: 10354 on the 1st and 10355 on the 30th give 30.
            // Without both dates the count stays 0, so rule 134 rejects any positive 10356 in a
            // set whose validity dates are present.
            if (pojisteniOd.HasValue && pojisteniDo.HasValue)
                pocetDnuPojisteni = (pojisteniDo.Value - pojisteniOd.Value).Days + 1;

            // Any positive day count in a set needs a non-empty 10240 in the same sada; a set
            // without a code yields default(Udaj), whose hodnota is null.
            if (_udaje.Contains(10356))
            {
                foreach (Udaj zapocteneDny in _udaje[10356])
                {
                    if (zapocteneDny.hodnotaInt32 > 0)
                    {
                        short sada = zapocteneDny.sada;
                        string infoSada = sada > 0 ? $"(sada {sada})" : string.Empty;
                        if (string.IsNullOrEmpty(_udaje[10240].Where(x => x.sada == sada).FirstOrDefault().hodnota))
                            Err("(330) ELDP" + infoSada + " - Pokud jsou vyplněny započtené dny důchodového pojištění (10356), musí být uveden i kód ELDP (10240).");
                    }
                }
            }

            // Without any 10240 entry the per-code rules below do not apply.
            if (!_udaje.Contains(10240))
                return;

            DateTime obdobi = _obdobi;
            // dnuVMesici counts the days from _obdobi through PosledniDen() inclusive; the
            // deferred-income branch reassigns both locals, and the new values stay for later sets
            // in the loop.
            int dnuVMesici = (obdobi.PosledniDen() - obdobi).Days + 1;

            foreach (Udaj kodEldp in _udaje[10240])
            {
                short sada = kodEldp.sada;
                string infoSada = sada > 0 ? $"(sada {sada})" : string.Empty;
                // Reads the entry of item cis in the current set; a missing one is default(Udaj),
                // so strings read null and numbers 0.
                Func<int, Udaj> udajSady = cis => _udaje[cis].Where(x => x.sada == sada).FirstOrDefault();

                string kod = udajSady(10240).hodnota ?? string.Empty;
                string druhCinnosti = string.Empty;
                string druhaPozice = string.Empty;
                string tretiPozice = string.Empty;
                // The code is split by length: four characters give a two-character activity part,
                // e.g. "12AB" gives "12", "A" and "B"; three characters give one, e.g. "3CD" gives
                // "3", "C" and "D". Other lengths leave all parts empty, so the activity check is
                // skipped and position rules compare against "".
                if (kod.Length == 4)
                {
                    druhCinnosti = kod.Substring(0, 2);
                    druhaPozice = kod.Substring(2, 1);
                    tretiPozice = kod.Substring(3, 1);
                }
                else if (kod.Length == 3)
                {
                    druhCinnosti = kod.Substring(0, 1);
                    druhaPozice = kod.Substring(1, 1);
                    tretiPozice = kod.Substring(2, 1);
                }

                decimal vymZaklad = udajSady(10245).hodnotaDecimal;
                int zapoctenoDnu = udajSady(10356).hodnotaInt32;
                int vylouceneDobyCelkem = udajSady(10357).hodnotaInt32;
                int vyloucene1 = udajSady(10358).hodnotaInt32;
                int vyloucene2 = udajSady(10359).hodnotaInt32;
                int vyloucene3 = udajSady(10360).hodnotaInt32;
                int vyloucene4 = udajSady(10362).hodnotaInt32;
                int vyloucene5 = udajSady(10536).hodnotaInt32;
                int vyloucenePar18 = udajSady(10366).hodnotaInt32;
                int vyloucenePar18Typ1 = udajSady(10473).hodnotaInt32;
                int vyloucenePar18Typ2 = udajSady(10474).hodnotaInt32;
                int vyloucenePar18Typ3 = udajSady(10475).hodnotaInt32;
                int odecitaneDobyCelkem = udajSady(10375).hodnotaInt32;
                int odecitane1 = udajSady(10462).hodnotaInt32;
                int odecitane2 = udajSady(10463).hodnotaInt32;
                int odecitane3 = udajSady(10464).hodnotaInt32;
                int odecitane4 = udajSady(10465).hodnotaInt32;
                int odecitane5 = udajSady(10466).hodnotaInt32;
                int odecitane6 = udajSady(10468).hodnotaInt32;
                int odecitane7 = udajSady(10469).hodnotaInt32;
                DateTime? platnostOd = udajSady(10241).hodnotaDateTime;
                DateTime? platnostDo = udajSady(10242).hodnotaDateTime;

                // For deferred income the period comes from the set's 10537 (month) and 10538
                // (year) instead of _obdobi, and the day limit follows that month.
                if (_datovy_scenar == "odlozenyPrijem")
                {
                    int mesic = udajSady(10537).hodnotaInt32;
                    int rok = udajSady(10538).hodnotaInt32;
                    obdobi = new DateTime(rok, mesic, 1);
                    dnuVMesici = (obdobi.PosledniDen() - obdobi).Days + 1;
                    if (udajSady(10548).hodnota == "1" && druhaPozice != "P")
                        Err("(338) ELDP" + infoSada + " - Pro daný typ odloženého příjmu (10548) musí být na druhé pozici kódu ELDP (10240) znak P.");
                }

                // The activity part must appear in one of the four code arrays: "ZA" passes
                // through the DPP list, "Z1" fails.
                if (!string.IsNullOrEmpty(druhCinnosti) && !ValidniDruhCinnosti(druhCinnosti))
                    Err("(87) ELDP" + infoSada + " - První pozice kódu ELDP (10240) neodpovídá číselníku Druh činnosti.");

                // A set whose 10240 entry is empty may not carry the listed time items; each
                // filled one raises its own 307 message.
                if (string.IsNullOrEmpty(kod))
                {
                    foreach (int cis in new int[] { 10241, 10242, 10245, 10357, 10358, 10359, 10360, 10362, 10536, 10375, 10462, 10463, 10464, 10465, 10466, 10468, 10469 })
                    {
                        if (!string.IsNullOrEmpty(udajSady(cis).hodnota))
                            Err(string.Format("(307) ELDP{0} - Pokud není uveden kód ELDP, nelze vyplňovat údaje o době důchodového pojištění ({1}).", infoSada, cis));
                    }
                }

                if (platnostOd.HasValue)
                {
                    if (platnostOd.Value < obdobi || platnostOd.Value > obdobi.PosledniDen())
                        Err("(99) ELDP" + infoSada + " - Platnost od (10241) je mimo období");
                }

                if (platnostDo.HasValue)
                {
                    if (platnostDo.Value < obdobi || platnostDo.Value > obdobi.PosledniDen())
                        Err("(99) ELDP" + infoSada + " - Platnost do (10242) je mimo období");
                }

                if (platnostOd.HasValue && platnostDo.HasValue && platnostOd.Value > platnostDo.Value)
                    Err("(100) ELDP" + infoSada + " - Platnost od (10241) je větší než Platnost do (10242).");

                // Compares with the day count from the insurance dates 10354 and 10355, not from
                // the set's validity dates 10241 and 10242.
                if (platnostOd.HasValue && platnostDo.HasValue && zapoctenoDnu > pocetDnuPojisteni)
                    Err("(134) ELDP" + infoSada + " - Počet započtených dnů (10356) je větší počet dnů v intervalu Pojištění od (10354) - Pojištění do (10355).");

                if (druhaPozice == "P" && zapoctenoDnu != 0)
                    Err("(135) ELDP" + infoSada + " - počet započtených dnů (10356) musí být 0 pokud druhá pozice kódu ELDP = P.");

                // With third position T and deducted days, counted days must equal insured days
                // minus deducted days: 30 insured and 5 deducted require 25. Second positions P
                // and V are exempt. Rule 309 below applies the same formula for other third
                // positions, but only to small-scope or DPP relations.
                if (druhaPozice != "P" && druhaPozice != "V" && tretiPozice == "T" && odecitaneDobyCelkem > 0 && zapoctenoDnu != pocetDnuPojisteni - odecitaneDobyCelkem)
                    Err("(135) ELDP" + infoSada + " - pro uvedený kód se musí započtené dny (10356) rovnat součtu dnů z intervalu (pojištění od (10354) – pojištění do (10355)) - Odečtené doby (10375).");

                if (druhaPozice != "P" && druhaPozice != "V" && tretiPozice != "T")
                {
                    if (_maly_rozsah || druhCinnostiJeDPP())
                    {
                        if (odecitaneDobyCelkem > 0 && zapoctenoDnu != pocetDnuPojisteni - odecitaneDobyCelkem)
                            Err("(309) ELDP" + infoSada + " - pro uvedený kód se musí započtené dny (10356) rovnat součtu dnů z intervalu (pojištění od (10354) – pojištění do (10355)) - Odečtené doby (10375).");
                    }
                }

                // No day count may exceed the days of the period's month: in a 28-day month, 29
                // fails. Unparsable counts read 0 and pass.
                foreach (int cis in new int[] { 10356, 10357, 10358, 10359, 10360, 10362, 10536, 10366, 10473, 10474, 10475, 10375, 10462, 10463, 10464, 10465, 10466, 10468, 10469 })
                {
                    if (udajSady(cis).hodnotaInt32 > dnuVMesici)
                        Err(string.Format("(98) ELDP{0} - Počet kalendářních dnů v položce ({1}) je větší než možný počet dnů v kalendářním měsíci.", infoSada, cis));
                }

                if (vymZaklad < 0)
                    Err("(50) ELDP" + infoSada + " - Vyměřovací základ (10245) nesmí být záporný.");

                // For P the base must exist as an entry in the set; a present value of 0 satisfies
                // this rule.
                if (druhaPozice == "P" && !_udaje[10245].Any(x => x.sada == sada))
                    Err("(59:1) ELDP" + infoSada + " - Vyměřovací základ (10245) musí být uveden, je-li druhá pozice údaje Kód ELDP = P");

                // The 59 rules tie the base to the day counts: second position not D with days
                // equal to excluded days (above 0) requires base 0; D with zero days and deducted
                // equal to excluded requires base 0; positions other than D or P with zero days
                // require base 0.
                if (druhaPozice != "D" && zapoctenoDnu == vylouceneDobyCelkem && vymZaklad != 0 && zapoctenoDnu > 0)
                    Err("(59:2) ELDP" + infoSada + " - Vyměřovací základ (10245) musí být 0, je-li pocetDnu = vylouceneDobyCelkem a druhá pozice údaje Kód ELDP != D");

                if (druhaPozice == "D" && zapoctenoDnu == 0 && odecitaneDobyCelkem == vylouceneDobyCelkem && vymZaklad != 0)
                    Err("(59:4) ELDP" + infoSada + " - Vyměřovací základ (10245) musí být 0, je-li pocetDnu = 0 a odecitaneDobyCelkem = vylouceneDobyCelkem a druhá pozice údaje Kód ELDP = D");

                if (druhaPozice != "D" && druhaPozice != "P" && zapoctenoDnu == 0 && vymZaklad != 0)
                    Err("(59:5) ELDP" + infoSada + " - Vyměřovací základ (10245) musí být 0, je-li pocetDnu = 0 a druhá pozice údaje Kód ELDP není D nebo P");

                // The five partial excluded counts must add up to 10357 when it is positive; when
                // it is 0, their sum must not be positive.
                int vylouceneSoucet = vyloucene1 + vyloucene2 + vyloucene3 + vyloucene4 + vyloucene5;

                if (vylouceneDobyCelkem > 0 && vylouceneDobyCelkem != vylouceneSoucet)
                    Err("(121) ELDP" + infoSada + " - Součet vyloučených dob (10358 + 10359 + 10360 + 10362 + 10536) neodpovídá celkové sumě (10357).");

                if (vylouceneDobyCelkem == 0 && vylouceneSoucet > 0)
                    Err("(329) ELDP" + infoSada + " - Pokud nejsou vykázány žádné vyloučené doby (10357), pak se údaje o omluvných důvodech nevyplňují (10358, 10359, 10360, 10362, 10536).");

                // The §18 split is checked only in these four scenarios and only when 10366 is
                // positive.
                if (_datovy_scenar == "bezPriznaku" || _datovy_scenar == "pestoun" || _datovy_scenar == "cinnostKS" || _datovy_scenar == "odlozenyPrijem")
                {
                    if (vyloucenePar18 > 0 && vyloucenePar18 != vyloucenePar18Typ1 + vyloucenePar18Typ2 + vyloucenePar18Typ3)
                        Err("(Vyloučené dny podle § 18 (10366) musí být součtem jednotlivých typů (10473 + 10474 + 10475))");
                }

                if (odecitaneDobyCelkem > 0 && odecitaneDobyCelkem != odecitane1 + odecitane2 + odecitane3 + odecitane4 + odecitane5 + odecitane6 + odecitane7)
                    Err("(166) Doby odečítané po důchodovém věku (10375) musí být součtem jednotlivých typů (10462 + 10463 + 10464 + 10465 + 10466 + 10468 + 10469).");

                // Only an explicit "0" in 10375 forbids the detail items, and presence is tested
                // with Any on the set, so even an empty entry counts; an absent 10375 forbids
                // nothing.
                if (udajSady(10375).hodnota == "0")
                {
                    foreach (int cis in new int[] { 10462, 10463, 10464, 10465, 10466, 10468, 10469 })
                    {
                        if (_udaje[cis].Any(x => x.sada == sada))
                            Err(string.Format("(328) ELDP{0} - Pokud je počet kalendářních dnů doby odečítané po dosažení důchodového věku (10375) v měsíci nulový, pak se dílčí atributy o této době nevyplňují ({1}).", infoSada, cis));
                    }
                }

                // For small-scope employment the code may not carry a DPP activity, one of the
                // listed third positions, or second position P; each case raises its own 133
                // message.
                if (_maly_rozsah)
                {
                    if (_druhyCinnostiDPP.Contains(druhCinnosti))
                        Err("(133) ELDP " + infoSada + " - Kód (10240) s činností DPP není platný u zaměstnání malého rozsahu.");
                    if (new string[] { "B", "F", "J", "V", "T" }.Contains(tretiPozice))
                        Err("(133) ELDP " + infoSada + " - Kód (10240) s příznakem pro ozbrojené složky není platný u zaměstnání malého rozsahu.");
                    if (druhaPozice == "P")
                        Err("(133) ELDP " + infoSada + " - Kód (10240) s druhým příznakem - dodatečně zúčtovaný příjem po skončení zaměstnání - není platný u zaměstnání malého rozsahu.");
                }
            }
        }

        /// <summary>
        /// Annual tax settlement rules. Settlement items may appear only in reports for months 1 to
        /// 3 and the 10319 request only in months 1 and 2; 10321 must then equal 10322 + 10323,
        /// with missing values as 0.
        /// </summary>
        private void ValidateFormOsoby_RZ()
        {
            if (_obdobi.Month > 3)
            {
                foreach (int cis in new int[] { 10036, 10037, 10320, 10321, 10322, 10323, 10420, 10421, 10422, 10423, 10424, 10425, 10426, 10430, 10454, 10455, 10441, 10442, 10443, 10444, 10445, 10446, 10447, 10448, 10449, 10450, 10451 })
                {
                    if (_udaje.Contains(cis))
                        Err(string.Format("(191) RZD - Atribut ročního zúčtování ({0}) může být uveden jen v lednovém, únorovém nebo březnovém podání.", cis));
                }
            }

            if (_obdobi.Month > 2 && _udaje.Contains(10319))
                Err("(192) RZD - Atribut Zaměstnanec požádal o provedení ročního zúčtování (10319) může být uveden jen v lednovém nebo únorovém podání.");

            decimal preplatekNedoplatek = _udaje[10321].FirstOrDefault().hodnotaDecimal;
            decimal dilciPolozka1 = _udaje[10322].FirstOrDefault().hodnotaDecimal;
            decimal dilciPolozka2 = _udaje[10323].FirstOrDefault().hodnotaDecimal;
            if (preplatekNedoplatek != dilciPolozka1 + dilciPolozka2)
                Err("(78) RZD - Přeplatek nebo nedoplatek z ročního zúčtování (10321) neodpovídá součtu dílčích položek (10322, 10323).");

            string provedenoRZ = _udaje[10320].FirstOrDefault().hodnota;
            // When settlement is flagged, the listed items must be filled. When it is not, any
            // present settlement item raises 310 and the method returns, so the spouse and child
            // rules only run for a performed settlement.
            if (isANO(provedenoRZ))
            {
                foreach (int cis in new int[] { 10321, 10322, 10323, 10420, 10454 })
                {
                    if (string.IsNullOrEmpty(_udaje[cis].FirstOrDefault().hodnota))
                        Err("(79) RZD - Není uvedena hodnota (" + cis + ") pro roční zúčtování záloh.");
                }
            }

            if (!isANO(provedenoRZ))
            {
                foreach (int cis in new int[] { 10321, 10322, 10323, 10420, 10421, 10422, 10423, 10424, 10425, 10426, 10430, 10441, 10442, 10443, 10444, 10445, 10446, 10447, 10448, 10449, 10450, 10451, 10454, 10455, 10539, 10540, 10541, 10542 })
                {
                    if (_udaje.Contains(cis))
                        Err(string.Format("(310) RZD - Nebylo-li provedeno roční zúčtování záloh, pak nesmí být vyplněny atribut(y) výsledku ročního zúčtování ({0}).", cis));
                }
                return;
            }

            // Spouse discount: names, birth number or date, the ZTP/P answer and a non-zero month
            // count are required, the month count must lie in 1 to 12, and so must the ZTP/P count
            // when flagged.
            if (isANO(_udaje[10420].FirstOrDefault().hodnota))
            {
                string manzelJmeno = _udaje[10421].FirstOrDefault().hodnota;
                string manzelPrijmeni = _udaje[10422].FirstOrDefault().hodnota;
                string manzelRodneCislo = _udaje[10423].FirstOrDefault().hodnota;
                string manzelDatumNarozeni = _udaje[10424].FirstOrDefault().hodnota;
                string manzelZTPP = _udaje[10425].FirstOrDefault().hodnota;
                int pocetMesicuSlevy = _udaje[10426].FirstOrDefault().hodnotaInt32;
                int pocetMesicuSlevyZTPP = _udaje[10430].FirstOrDefault().hodnotaInt32;

                if (string.IsNullOrEmpty(manzelJmeno) || string.IsNullOrEmpty(manzelPrijmeni) ||
                    (string.IsNullOrEmpty(manzelRodneCislo) && string.IsNullOrEmpty(manzelDatumNarozeni)) ||
                    string.IsNullOrEmpty(manzelZTPP) || pocetMesicuSlevy == 0)
                    Err("(124) RZD - Nejsou uvedena všechna povinná pole pro uplatnění slevy za manžela/manželku.");

                if (string.IsNullOrEmpty(manzelRodneCislo) || string.IsNullOrEmpty(manzelDatumNarozeni))
                    Err("(115) RZD - Chybí rodné číslo (10423) nebo datum narození (10424) manžela/manželky.");

                if (pocetMesicuSlevy < 1 || pocetMesicuSlevy > 12)
                    Err("(276) RZD - Chybný počet měsíců uplatnění slevy na manželku (10426).");

                if (isANO(manzelZTPP))
                {
                    if (pocetMesicuSlevyZTPP < 1 || pocetMesicuSlevyZTPP > 12)
                        Err("(111) RZD - Chybný počet měsíců uplatnění slevy na manželku ve dvojnásobné výši (ZTP/P) (10430).");
                }

                // Months of the year before _obdobi in which some listed child was under three;
                // 10426 may not exceed their count. A month counts when the child was born on or
                // before its first day and that day precedes the third birthday. Example: a birth
                // on the 15th of March counts April to December, 9 months, so claiming 12 raises
                // 292.
                List<int> mesiceSlevy = new List<int>();
                foreach (Udaj dite in _udaje[10539])
                {
                    short sada = dite.sada;
                    string infoSada = sada > 0 ? $"(sada {sada}) " : string.Empty;
                    DateTime? datumNarozeni = _udaje[10541].Where(x => x.sada == sada).FirstOrDefault().hodnotaDateTime;
                    string rodneCislo = _udaje[10542].Where(x => x.sada == sada).FirstOrDefault().hodnota;

                    if (!datumNarozeni.HasValue && string.IsNullOrEmpty(rodneCislo))
                        Err("(277) RZD - " + infoSada + "Chybí rodné číslo (10542) nebo datum narození dítěte (10542) v rámci uplatnění slevy na manželku.");

                    // With only a birth number, the date comes from F_RodneCislo.DatumNarozeni;
                    // with neither, error 277 is raised and the child is skipped.
                    if (!datumNarozeni.HasValue && !string.IsNullOrEmpty(rodneCislo))
                        datumNarozeni = F_RodneCislo.DatumNarozeni(rodneCislo);

                    if (!datumNarozeni.HasValue)
                        continue;

                    // Compares calendar years only: for _obdobi in year Y, a child born in Y-5 or
                    // earlier raises 278.
                    if (datumNarozeni.Value.Year <= _obdobi.Year - 5)
                        Err("(278) RZD - " + infoSada + "Nelze uvést dítě po dovršení tří let věku (uplatnění slevy na manželku).");

                    DateTime vek3Roky = datumNarozeni.Value.AddYears(3);
                    for (int mesic = 1; mesic <= 12; mesic++)
                    {
                        DateTime zacatekMesice = new DateTime(_obdobi.Year - 1, mesic, 1);
                        if (datumNarozeni.Value <= zacatekMesice && zacatekMesice < vek3Roky && !mesiceSlevy.Contains(mesic))
                            mesiceSlevy.Add(mesic);
                    }
                }

                if (pocetMesicuSlevy > mesiceSlevy.Count)
                    Err("(292) RZD - Hodnota pro Počet měsíců uplatnění slevy na manželku (10426) neodpovídá maximálnímu možnému počtu měsíců " +
                        string.Format("stanovenému podle data narození dítěte v roce podání ({0} vs {1}).", pocetMesicuSlevy, mesiceSlevy.Count));
            }

            // When 10455 is answered ANO, the child's identifier, period, order and a birth date
            // or birth number are required.
            if (isANO(_udaje[10455].FirstOrDefault().hodnota))
            {
                string identifDite = _udaje[10441].FirstOrDefault().hodnota;
                string rozhObdDite = _udaje[10442].FirstOrDefault().hodnota;
                string datNarDite = _udaje[10443].FirstOrDefault().hodnota;
                string rodCisDite = _udaje[10444].FirstOrDefault().hodnota;
                string poradiDite = _udaje[10445].FirstOrDefault().hodnota;

                if (string.IsNullOrEmpty(identifDite) || string.IsNullOrEmpty(rozhObdDite) ||
                    (string.IsNullOrEmpty(datNarDite) && string.IsNullOrEmpty(rodCisDite)) ||
                    string.IsNullOrEmpty(poradiDite))
                    Err("(112) RZD - Nejsou vyplněny údaje za dítě, na které je uplatňováno zvýhodnění.");
            }

            // Each 10451 entry holds one order character per month of the previous year, read by
            // SafeSubstring at index month-1. The 26th birthday (AddYears(26)) must fall after
            // each month's first day, else 214 for that month. Per month the 10440 ordering rules
            // apply across children. Example: "111111111111" beside "222222222222" passes; a lone
            // "222222222222" raises 312 in all twelve months.
            bool vyzivDitVzapocetiRZ = isANO(_udaje[10454].FirstOrDefault().hodnota);

            if (vyzivDitVzapocetiRZ && !_udaje.Contains(10451))
                Err("(112) RZD - Nejsou vyplněny údaje za dítě, na které je uplatňováno zvýhodnění.");

            if (vyzivDitVzapocetiRZ && _udaje.Contains(10451))
            {
                int PocetOpakovaniAtribut = _udaje[10451].Count();

                for (int i = 0; i < PocetOpakovaniAtribut; i++)
                {
                    //Zjistíme sadu do probublávacích zpráv
                    Udaj hodnotyUdaje = _udaje[10451].ElementAt(i);
                    short poradiSady = hodnotyUdaje.sada;
                    string probublavaciInfo = poradiSady > 0 ? $"(sada {poradiSady})" : string.Empty;
                    string poradiVyzivDit = hodnotyUdaje.hodnota;
                    string identifDetiVyzivRZ = _udaje[10446].Where(x => x.sada == poradiSady).FirstOrDefault().hodnota;
                    string rozhObdDetiVyzivRZ = _udaje[10447].Where(x => x.sada == poradiSady).FirstOrDefault().hodnota;
                    string datNarDetiVyzivRZ = _udaje[10448].Where(x => x.sada == poradiSady).FirstOrDefault().hodnota;
                    string rodCisDetiVyzivRZ = _udaje[10449].Where(x => x.sada == poradiSady).FirstOrDefault().hodnota;

                    if (string.IsNullOrEmpty(identifDetiVyzivRZ) || string.IsNullOrEmpty(rozhObdDetiVyzivRZ) ||
                        (string.IsNullOrEmpty(datNarDetiVyzivRZ) && string.IsNullOrEmpty(rodCisDetiVyzivRZ)) ||
                        string.IsNullOrEmpty(poradiVyzivDit))
                    {
                        Err("(112) RZD - Dítě" + probublavaciInfo + " - Nejsou vyplněny údaje za dítě, na které je uplatňováno zvýhodnění.");
                        continue;
                    }
                    else
                    {
                        // The birth date comes from 10448 when given, parsed with the current
                        // culture, and a failed parse raises 112 and skips the child; otherwise it
                        // is derived from the birth number.
                        DateTime datumNarozeni;
                        if (!string.IsNullOrEmpty(datNarDetiVyzivRZ))
                        {
                            if (!DateTime.TryParse(datNarDetiVyzivRZ, out datumNarozeni))
                            {
                                Err("(112) RZD - Dítě" + probublavaciInfo + " - Datum narození dítěte není validní.");
                                continue;
                            }
                        }
                        else
                            datumNarozeni = F_RodneCislo.DatumNarozeni(rodCisDetiVyzivRZ);

                        DateTime? vek25Let = datumNarozeni.AddYears(26);

                        for (int mesic = 1; mesic <= 12; mesic++)
                        {
                            string porRZ = poradiVyzivDit.SafeSubstring(mesic - 1, 1);
                            DateTime aktualniMesic = new DateTime(_obdobi.Year - 1, mesic, 1);

                            //Kontrola věk dítěte
                            if (vek25Let <= aktualniMesic)
                                Err("(214) RZD - Dítě" + probublavaciInfo + " - Věk dítěte již neumožňuje uplatnění daňového zvýhodnění.");

                            string pouzitePoradi = null;
                            string pouzitehoPoradi2 = null;
                            bool jeCislo = false;
                            if (porRZ == "2")
                            {
                                pouzitePoradi = "1";
                                pouzitehoPoradi2 = "N";
                            }
                            else if (porRZ == "3")
                            {
                                pouzitePoradi = "2";
                                pouzitehoPoradi2 = "N";
                            }

                            for (int j = 0; j < PocetOpakovaniAtribut; j++)
                            {
                                if (j != i)
                                {
                                    string porRZJinyAtr = _udaje[10451].ElementAt(j).hodnota.SafeSubstring(mesic - 1, 1);
                                    if (porRZ == "1" || porRZ == "2")
                                    {
                                        if (porRZ == porRZJinyAtr)
                                            Err(string.Format("(230) RZD - Dítě{0} - Pořadí dítěte {1} v {2}. měsíci koliduje s totožným nastavením pro jiné dítě.", probublavaciInfo, porRZ, mesic));
                                    }

                                    if (pouzitePoradi != null)
                                        if (pouzitePoradi == porRZJinyAtr || pouzitehoPoradi2 == porRZJinyAtr)
                                            jeCislo = true;
                                }
                            }

                            if (pouzitePoradi != null && !jeCislo)
                                Err(string.Format("(312) RZD - Dítě{0} - Nelze uplatnit dítě s vyšším pořadím {1}, pokud v {2}. měsíci nejsou uvedeny děti s nižším pořadím nebo s N.", probublavaciInfo, porRZ, mesic));
                        }
                    }
                }
            }
        }

        private void ValidateAllFormOsob()
        {
        }

        /// <summary>
        /// Summary-form rules: the specific legal fact date and code, the ranges of collective
        /// agreement type and ownership form, and items allowed only in the December report.
        /// </summary>
        private void ValidateSouhrn()
        {
            ValidateAllFormOsob();

            string s;

            DateTime? datumNastal = _udaje[10409].FirstOrDefault().hodnotaDateTime;
            if (datumNastal.HasValue && datumNastal.Value > DateTime.Today)
                Err("(60) Datum nastání specifické právní skutečnosti (10409) musí být menší než datum podání (10005).");

            s = _udaje[10408].FirstOrDefault().hodnota;
            if (!string.IsNullOrEmpty(s) && !datumNastal.HasValue)
                Err("(123) Není vyplněno datum nastání specifické právní skutečnosti (10409).");

            if (!string.IsNullOrEmpty(s))
            {
                byte chislo = 0;
                // byte.TryParse rejects negative and non-numeric text; 10408 must be 1 to 12,
                // 10214 0 to 5 and 10220 1 to 4.
                if (!byte.TryParse(s, out chislo) || chislo < 1 || chislo > 12)
                    Err("(148) Hodnota Specifická právní skutečnost neodpovídá číselníku (10408).");
            }

            s = _udaje[10214].FirstOrDefault().hodnota;
            if (!string.IsNullOrEmpty(s))
            {
                byte chislo = 0;
                if (!byte.TryParse(s, out chislo) || chislo < 0 || chislo > 5)
                    Err("(150) Hodnota Typ kolektivní smlouvy/dohody neodpovídá číselníku (10214).");
            }

            s = _udaje[10220].FirstOrDefault().hodnota;
            if (!string.IsNullOrEmpty(s))
            {
                byte chislo = 0;
                if (!byte.TryParse(s, out chislo) || chislo < 1 || chislo > 4)
                    Err("(151) Hodnota Forma vlastnictví neodpovídá číselníku (10220).");
            }

            // Any of these items in a report for a month other than December raises 194, one
            // message per item.
            int[] tmp = new int[] { 10452, 10038, 10039, 10220, 10214 };

            if (this._obdobi.Month != 12)
            {

                for (int i = 0; i < tmp.Length; i++)
                {
                    if (_udaje.Contains(tmp[i]))
                        Err("(194) Atribut (" + tmp[i] + ") může být uveden jen v prosincovém podání.");
                }
            }
        }

        /// <summary>
        /// Insurance summary rules: each contribution must equal its base times its rate passed
        /// through TCastka.Nahoru, and the totals must add up. All values are read as integers, so
        /// decimal or unparsable text counts as 0 and a missing item as 0.
        /// </summary>
        private void ValidatePVPOJ()
        {
            int SUM;
            int vyseniPojistnehoVZJeCV = _udaje[10023].FirstOrDefault().hodnotaInt32;
            int vyseniPojistnehoVZJeCV2 = _udaje[10024].FirstOrDefault().hodnotaInt32;
            int vyseniPojistnehoVZJeCV3 = _udaje[10025].FirstOrDefault().hodnotaInt32;
            int vyseniPojistnehoVZJeCV4 = _udaje[10026].FirstOrDefault().hodnotaInt32;
            int vyseniPojistnehoVZJeCV5 = _udaje[10483].FirstOrDefault().hodnotaInt32;
            int vyseniPojistnehoVZJeCV6 = _udaje[10484].FirstOrDefault().hodnotaInt32;

            int vySlevaNaPojZ = _udaje[10027].FirstOrDefault().hodnotaInt32;
            int vyPojPojistnehoZ = _udaje[10028].FirstOrDefault().hodnotaInt32;

            int VypojCelkem = _udaje[10029].FirstOrDefault().hodnotaInt32;
            int vyseUhrZapoc = _udaje[10031].FirstOrDefault().hodnotaInt32;
            int vySlevaNaPojZam = _udaje[10032].FirstOrDefault().hodnotaInt32;

            int VZAktivni = _udaje[10486].FirstOrDefault().hodnotaInt32;
            int slevyNaPojZnqV = _udaje[10487].FirstOrDefault().hodnotaInt32;
            int vzNPOZAktivniSniKVZ = _udaje[10544].FirstOrDefault().hodnotaInt32;
            int slevyNaPojSniKVZ = _udaje[10545].FirstOrDefault().hodnotaInt32;
            int zakladVeCeleKc = _udaje[10033].FirstOrDefault().hodnotaInt32;

            // Example: 10031 = 100000 gives 5 % = 5000, so 10032 must equal the Nahoru result for
            // 5000.
            SUM = (int)TCastka.Nahoru((vyseUhrZapoc * 0.05M));
            if (vySlevaNaPojZam != SUM)
                Err("(3) Sleva na pojistném (10032) neodpovídá 5% z úhrnu vyměřovacích základů zaměstnanců (10031), za které je uplatňována (" + vySlevaNaPojZam.ToString("N0") + " <> " + SUM.ToString("N0") + ").");

            // Payable 10033 = 10029 - 10032 - 10487 - 10545: 50000 - 5000 - 1000 - 0 requires
            // 44000.
            SUM = VypojCelkem - vySlevaNaPojZam - slevyNaPojZnqV - slevyNaPojSniKVZ;
            if (zakladVeCeleKc != SUM)
                Err("(4) Pojistné k úhradě (10033) neodpovídá vykázánému pojistnému celkem (10029) a případně odečítané slevě na pojistném zaměstnavatele (10032) či odečítaným úhrnům slev na pojistném zaměstnanců (pracujících důchodců a ovocnářů včetně) (10487, 10545) ((10033) = (10029 - 10032 - 10487 - 10545), " + zakladVeCeleKc.ToString("N0") + " <> " + SUM.ToString("N0") + ").");

            // Three rates pair bases with contributions: 10023 to 10024 at 0.248, 10025 to 10026
            // at 0.298, 10483 to 10484 at 0.278; then 10027 must be their sum and 10029 must equal
            // 10027 + 10028.
            SUM = (int)TCastka.Nahoru(0.248M * vyseniPojistnehoVZJeCV);
            if (vyseniPojistnehoVZJeCV2 != SUM)
                Err("(8) Vykázané pojistné (10024) neodpovídá vykázánému úhrnu vyměřovacích základů zaměstnanců, kteří nevykonávají činnost v rizikovém zaměstnání nebo činnost zdravotnického záchranáře nebo člena jednotky HZS podniku (10023) ((10024) = 0,248 * (10023), " + vyseniPojistnehoVZJeCV2.ToString("N0") + " <> " + SUM.ToString("N0") + ").");

            SUM = (int)TCastka.Nahoru(0.298M * vyseniPojistnehoVZJeCV3);
            if (vyseniPojistnehoVZJeCV4 != SUM)
                Err("(10) Vykázané pojistné (10026) neodpovídá vykázanému úhrnu vyměřovacích základů zaměstnanců, kteří jsou zdravotnickými záchranáři nebo členy HZS podniku (10025) ((10026) = 0.298 * (10025), " + vyseniPojistnehoVZJeCV4.ToString("N0") + " <> " + SUM.ToString("N0") + ").");

            SUM = (int)TCastka.Nahoru(0.278M * vyseniPojistnehoVZJeCV5);
            if (vyseniPojistnehoVZJeCV6 != SUM)
                Err("(167) Vykázané pojistné (10484) neodpovídá vykázánému úhrnu vyměřovacích základů zaměstnanců, kteří vykonávají rizikové zaměstnání (10483) ((10484) = 0,278 * (10483), " + vyseniPojistnehoVZJeCV6.ToString("N0") + " <> " + SUM.ToString("N0") + ").");

            SUM = vyseniPojistnehoVZJeCV2 + vyseniPojistnehoVZJeCV4 + vyseniPojistnehoVZJeCV6;
            if (vySlevaNaPojZ != SUM)
                Err("(11) Vykázané pojistné za zaměstnavatele neodpovídá vykázaným dílčím hodnotám ((10027) = (10024 + 10026 + 10484), " + vySlevaNaPojZ.ToString("N0") + " <> " + SUM.ToString("N0") + ").");

            SUM = vySlevaNaPojZ + vyPojPojistnehoZ;
            if (VypojCelkem != SUM)
                Err("(13) Vykázané pojistné celkem neodpovídá vykázanému pojistnému za zaměstnance a pojistnému za zaměstnavatele ((10029) = (10027 + 10028), " + VypojCelkem.ToString("N0") + " <> " + SUM.ToString("N0") + ").");

            // All three base items must be present, zero allowed, and none may be negative.
            if (!_udaje.Contains(10023) || !_udaje.Contains(10025) || !_udaje.Contains(10483) || vyseniPojistnehoVZJeCV < 0
                || vyseniPojistnehoVZJeCV3 < 0 || vyseniPojistnehoVZJeCV5 < 0)
                Err("(162) Je potřeba vyplnit alespoň jednu částku vyměřovacího základu zaměstnavatele nebo nuly (10023, 10025, 10483).");

            // Outside the hard-coded first-quarter exception, an employer discount in a form of
            // type R is late when today is past the due date: 20 days after PosledniDen() of
            // _obdobi, moved by PlanovaciKalendar to the next working day when that day is not
            // one.
            if (_typ_formulare == "R" && vySlevaNaPojZam > 0)
            {
                if (!(_obdobi.Year == 2026 && _obdobi.Month >= 1 && _obdobi.Month <= 3 && DateTime.Today <= new DateTime(2026, 6, 30)))
                {
                    DateTime LimitDatum1 = DateTimeExtensions.PosledniDen(_obdobi).AddDays(20);
                    var calendar = new AlriDor.Dochazka.PlanovaciKalendar(_obdobi);
                    if (!calendar.JePracovniDen(LimitDatum1))
                        LimitDatum1 = calendar.NejblizsiPracovniDenPo(LimitDatum1);

                    if (DateTime.Today > LimitDatum1)
                        Err("(164) Slevu na pojistném zaměstnavatele (10032) nelze uplatnit po lhůtě splatnosti pojistného " + LimitDatum1.ToShortDateStringCZ() + ".");
                }
            }

            // Within that quarter, the discount is rejected only once today passes the fixed
            // cut-off in the condition.
            if (_typ_formulare == "R" && vySlevaNaPojZam > 0 && _obdobi.Year == 2026 && _obdobi.Month >= 1 && _obdobi.Month <= 3 && DateTime.Today > new DateTime(2026, 6, 30))
                Err("(333) Slevu na pojistném zaměstnavatele (10032) za měsíce leden, únor a březen 2026 uplatňuje zaměstnavatel jejím odečtením od pojistného. Nedílnou součástí je však vykázání uplatněné slevy v měsíčním hlášení za tyto měsíce v souladu s platnou právním úpravou, tj. tato měsíční hlášení měla být podána nejpozději do 30. 6. 2026. Vykázání slevy na pojistném zaměstnavatele po uplynutí této lhůty nelze považovat za její řádné uplatnění.");

            string chyba;
            // Employee contributions 10028 are checked at 7.1 % of the three bases together,
            // discounts 10487 at 6.5 % of 10486 and 10545 at 7.1 % of 10544, each with the
            // tolerances of ValidatePojistneOdchylka.
            if (!ValidatePojistneOdchylka(vyseniPojistnehoVZJeCV + vyseniPojistnehoVZJeCV3 + vyseniPojistnehoVZJeCV5, vyPojPojistnehoZ, 7.1M, out chyba))
                Err("(168) Vykázané pojistné za zaměstnance (10028) neodpovídá celkové částce vykázaných úhrnů vyměřovacích základů zaměstnanců (10023 + 10025 + 10483), " + chyba + ".");

            if (!ValidatePojistneOdchylka(VZAktivni, slevyNaPojZnqV, 6.5M, out chyba))
                Err("(170) Úhrn slev na pojistném zaměstnanců (10487) neodpovídá vykázanému úhrnu vyměřovacích základů těchto zaměstnanců (10486), " + chyba + ".");

            if (!ValidatePojistneOdchylka(vzNPOZAktivniSniKVZ, slevyNaPojSniKVZ, 7.1M, out chyba))
                Err("(270) Úhrn slev na pojistném zaměstnanců (10545) neodpovídá vykázanému úhrnu vyměřovacích základů těchto zaměstnanců (10544), " + chyba + ".");
        }

        /// <summary>
        /// Accepts pojistne when it is within 1 % relative or 100 absolute of zaklad times procento
        /// percent and is at least zaklad times (procento + procento/100) percent. Example with
        /// 10000 and 7.1: expected 710, floor 717.1; 720 passes, 700 fails the floor. Zero base
        /// with zero contribution passes. chyba names the floor failure first, otherwise the
        /// tolerance failure.
        /// </summary>
        private bool ValidatePojistneOdchylka(decimal zaklad, decimal pojistne, decimal procento, out string chyba)
        {
            // zaklad * (procento / 100) == pojistne
            procento = procento / 100;

            decimal specPojisteni = zaklad * procento;

            bool cond1 = false;
            if (pojistne != 0)
            {
                // The relative test is skipped for a zero contribution, which avoids dividing by
                // zero; then only the 100 tolerance can hold.
                cond1 = Math.Abs(1 - (specPojisteni / pojistne)) <= 0.01M; // tolerance 1%
            }

            bool cond2 = Math.Abs(specPojisteni - pojistne) <= 100; // tolerance 100 Kč
            decimal rozmezi = zaklad * ((procento + (procento / 100M)));
            bool cond3 = pojistne >= rozmezi; // musí to být alespoň toto spočítané rozmezí

            bool my = (cond1 || cond2) & cond3;

            chyba = string.Empty;

            if (!my)
            {
                if (!cond3)
                    chyba = pojistne.ToString("N2") + " je pod min. hranicí " + (((procento + (procento / 100M)) * 100M).ToString("N3") + " % z " + zaklad.ToString("N2") + " = " + rozmezi.ToString("N2"));
                else if (!cond1)
                    chyba = pojistne.ToString("N2") + " vs " + (procento * 100M) + " % z " + zaklad.ToString("N2") + " = " + specPojisteni.ToString("N2") + " - odchylka nad 1% ";
                else if (!cond2)
                    chyba = pojistne.ToString("N2") + " vs " + (procento * 100M) + " % z " + zaklad.ToString("N2") + " = " + specPojisteni.ToString("N2") + " - odchylka nad 100 Kč ";
            }


            return my;
        }

        /// <summary>
        /// Requires exactly ten digits, and the first nine read as one number modulo 11 must equal
        /// the last digit. Example: 123456789 mod 11 is 5, so "1234567895" passes and "1234567890"
        /// fails; a remainder of 10 matches no digit.
        /// </summary>
        private bool ValidujModulo11(string hodnota)
        {
            if (string.IsNullOrWhiteSpace(hodnota) || hodnota.Length != 10 || !hodnota.All(char.IsDigit))
                return false;

            // první 9 číslic
            string prvni9Cislic = hodnota.Substring(0, 9);

            // poslední číslice
            int posledniCislice = int.Parse(hodnota[9].ToString());

            // spočítáme modulo 11
            long prvni9CislicAsLong = long.Parse(prvni9Cislic);
            int moduloResult = (int)(prvni9CislicAsLong % 11);

            // porovnáme s poslední číslicí
            return moduloResult == posledniCislice;
        }

        /// <summary>
        /// Only the first letter is compared case-insensitively: "ano", "A" and "1" give true;
        /// "true" must match exactly, so "True" and "Ne" give false, as do null and empty values.
        /// </summary>
        private bool isANO(string value) // začíná na A (bez ohledu na velikost), nebo je 1 či true
        {
            if (string.IsNullOrEmpty(value))
                return false;
            if (value.Substring(0, 1).ToUpper() == "A" || value == "1" || value == "true")
                return true;
            else
                return false;
        }

        /// <summary>
        /// These predicates test _druh_cin, which item 10239 may already have overridden.
        /// </summary>
        private bool druhCinnostiJePomer()
        {
            return _druhyCinnostiPomer.Contains(_druh_cin);
        }

        private bool druhCinnostiJeDPC()
        {
            return _druhyCinnostiDPC.Contains(_druh_cin);
        }

        private bool druhCinnostiJeDPP()
        {
            return _druhyCinnostiDPP.Contains(_druh_cin);
        }

        /// <summary>
        /// Tests an activity part parsed from an ELDP code rather than _druh_cin, across all four
        /// code arrays.
        /// </summary>
        private bool ValidniDruhCinnosti(string druhCinnosti)
        {
            return _druhyCinnostiPomer.Contains(druhCinnosti) || _druhyCinnostiDPC.Contains(druhCinnosti) || _druhyCinnostiDPP.Contains(druhCinnosti) || _druhyCinnostiSpecificke.Contains(druhCinnosti);
        }

        /// <summary>
        /// Employment code with PPV detail 1, used for scenario derivation and rule 42; the next
        /// helper requires detail 3 instead.
        /// </summary>
        private bool druhCinnostiJePomerAndBlizsiUrcPpvZadne()
        {
            return druhCinnostiJePomer()
            && _blizsi_urc_ppv == (int)BlizsiUrcPPV.Zadne;
        }

        private bool druhCinnostiJePomerAndPracovniVztahSpecifickeSkupiny()
        {
            return druhCinnostiJePomer()
            && _blizsi_urc_ppv == (int)BlizsiUrcPPV.PracovniVztahSpecifickeSkupiny;
        }

        /// <summary>
        /// Loads every item row of the current form; the ORDER BY sorts each item's entries by
        /// sada, which the positional ElementAt loops rely on and which makes First() return the
        /// lowest set.
        /// </summary>
        private void NactiUdaje()
        {
            var Parametry = new ParametryPrikazu { new VelmeZo("id_formulare", this._id_formulare) };
            const string SQL = @"SELECT cis_polozky, sada, hodnota FROM jmhz_udaje WHERE id_formulare = @id_formulare ORDER BY cis_polozky, sada";
            var Zaznamy = SqlPrikaz.ExecuteCommand(SQL, ref Parametry).ToList<Udaj>(default(Udaj));
            // ToLookup keeps source order inside each group, so the sada order from the query
            // survives the grouping.
            this._udaje = Zaznamy.ToLookup(x => x.cis_polozky);
        }
    }
}
