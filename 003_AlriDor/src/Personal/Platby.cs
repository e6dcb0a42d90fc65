/*
 * Reads, checks and writes an employee's bank-payment rows in the platby table, keyed by os_cislo
 * and bounded by dat_od/dat_do validity dates. There are two lookup paths. The instance GetUcet
 * finds a row tied to the wage codes in the PlatbaKod parameter and to the marker amount 99999.
 * GetHlavniUcet finds the single row flagged vychozi_ucet = 'a', and the static GetUcet tries the
 * first path and falls back to the second. ZmenUcet reads the current row, merges the new bank
 * fields and passes old and new to ZapisZmenuUctu, which edits in place or closes the old row and
 * inserts through NovyUcet. UpdateVychoziUcet checks CanUpdateVychoziUcet and rewrites the default
 * row in one transaction, while KontrolaIban, Kont_uctu and ValidateVarSpecSymbol are standalone
 * input checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;

namespace AlriDor.Personal
{
    /// <summary>
    /// Funkce týkající se bankovních účtů
    /// </summary>
    [Author("XY", "2010-12-08")]
    public class Platby
    {
        /// <summary>
        /// Načti aktuální účet
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="obdobi"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public bool GetUcet(decimal os_cislo, DateTime obdobi, ref Str_platba str)
        {
            // Loads the wage codes from the PlatbaKod parameter; they are bound to @kody, so only
            // rows carrying one of these codes are considered.
            List<int> aai_kody = new List<int>();
            _kodyProPlatby(ref aai_kody);

            // The ref argument is reset before the query, so when no row matches the caller gets a
            // default struct (Id 0, C_dokladu 0, Dat_od null). ZmenUcet and ZapisZmenuUctu rely on
            // exactly these defaults to recognise a brand-new account.
            str = new Str_platba();
            bool lb_ok = false;
            // A row counts as valid if it starts no later than PosledniDen(obdobi) and ends no
            // earlier than obdobi itself; a null on either side means open-ended.
            DateTime datum_na_ucinny_do = obdobi.PosledniDen();

            // Besides the validity window, the join to ciselnik keeps only codes whose cis_alg is
            // above 120, and mes_castka must equal 99999, the value ZmenUcet writes into accounts
            // it creates. There is no ORDER BY, so if several rows match, the database decides
            // which one comes first.
            string sqlQuery = @"select A.id,A.c_dokladu, A.kod, A.c_dokladu, A.mes_castka, A.cislo_platby, A.cislo_banky, A.swift, A.iban, A.var_symb, A.konst_symb, A.spec_symb, A.dat_od,A.dat_do  from platby A, ciselnik B where os_cislo=@os_cislo  and (dat_od<=@ld_do or dat_od is null)  and (dat_do>=@obdobi or dat_do is null)  and A.kod=B.kod  and A.kod in (@kody)  and B.cis_alg>120  and A.mes_castka=99999 ";

            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("os_cislo", DbType.Decimal, os_cislo));
            p.Add(new VelmeZo("ld_do", DbType.Date, datum_na_ucinny_do));
            p.Add(new VelmeZo("obdobi", DbType.Date, obdobi));
            p.Add(new VelmeZo("kody", DbType.Int32, aai_kody));

            using (IDataReader reader = SqlPrikaz.ExecuteReader(sqlQuery, p))
            {
                // Only the first row is read; with no row the method returns false and str stays
                // default.
                if (reader.Read())
                {
                    str.Id = reader.GetInt32(0, 0);
                    str.C_dokladu = reader.GetInt32(1, 0);
                    str.Kod = reader.GetInt32(2, 0);
                    str.C_dokladu = reader.GetInt32(3, 0);
                    str.Mes_castka = GetNullOrData.GetDecimal(reader, 4);
                    str.Cislo_platby = GetNullOrData.GetString(reader, 5);
                    str.Cislo_banky = GetNullOrData.GetString(reader, 6);
                    str.Swift = GetNullOrData.GetString(reader, 7);
                    str.Iban = GetNullOrData.GetString(reader, 8);
                    str.Var_symb = GetNullOrData.GetString(reader, 9);
                    str.Konst_symb = GetNullOrData.GetString(reader, 10);
                    str.Spec_symb = GetNullOrData.GetString(reader, 11);
                    str.Dat_od = GetNullOrData.GetDateTime(reader, 12);
                    str.Dat_do = GetNullOrData.GetDateTime(reader, 13);
                    // os_cislo is not among the selected columns, so it is filled from the
                    // argument.
                    str.Os_cislo = os_cislo;
                    lb_ok = true;
                    reader.Close();
                }
            }
            return lb_ok;
        }

        /// <summary>
        /// Načtení čísla účtu
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="keDni"></param>
        /// <returns></returns>
        public static string GetUcet(decimal os_cislo, DateTime keDni)
        {
            // Stays empty when neither lookup yields a usable account.
            string ucet = "";
            string message;

            Str_platba db;
            db = new Str_platba();

            Platby pl = new Platby();
            // The code-based account for PrvniDen(keDni) is tried first; the default-account
            // lookup runs only when no row is found, not when the found row has empty bank fields.
            if (pl.GetUcet(os_cislo, keDni.PrvniDen(), ref db))
            {
                // Preference order is a non-blank IBAN, otherwise "number/bank" when both parts
                // are present. For example, Cislo_platby "123456789 " and Cislo_banky "0100" give
                // "123456789/0100" after the trim, while a row with only one part yields "".
                if (!string.IsNullOrWhiteSpace(db.Iban))
                    ucet = db.Iban;
                else if (!string.IsNullOrEmpty(db.Cislo_platby) && !string.IsNullOrEmpty(db.Cislo_banky))
                    ucet = (db.Cislo_platby.Trim() + "/" + db.Cislo_banky);
            }
            else if (GetHlavniUcet(os_cislo, out int? id_platby, out db.Cislo_platby, out db.Cislo_banky, out db.Iban, out db.Swift, out db.Var_symb, out db.Spec_symb, out message))
            {
                // The fallback writes the default account straight into db's fields through out
                // arguments and uses its own default date (Globals.AktObdobi), not keDni. Its id
                // and message are discarded, and the same preference order builds the result.
                if(!string.IsNullOrWhiteSpace(db.Iban))
                    ucet = db.Iban;
                else if (!string.IsNullOrEmpty(db.Cislo_platby) && !string.IsNullOrEmpty(db.Cislo_banky))
                    ucet = (db.Cislo_platby.Trim() + "/" + db.Cislo_banky);
            }

            return ucet;
        }

        /// <summary>
        /// Založ nový účet
        /// </summary>
        /// <param name="str">data účtu</param>
        /// <param name="idPozadavku">id požadavku pro archivaci</param>
        /// <param name="obdobi">den od kdy platí účet</param>
        public void NovyUcet(Str_platba str, int idPozadavku, DateTime obdobi)
        {
            // Os_cislo, Kod, C_dokladu and Mes_castka come from str, but the validity start is the
            // obdobi argument rather than str.Dat_od. dat_do is not written, so the new row is
            // open-ended.
            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("os_cislo", DbType.Decimal, str.Os_cislo));
            p.Add(new VelmeZo("kod", DbType.Int32, str.Kod));
            p.Add(new VelmeZo("c_dokladu", DbType.Int32, str.C_dokladu));
            p.Add(new VelmeZo("mes_castka", DbType.Decimal, str.Mes_castka));
            p.Add(new VelmeZo("cislo_platby", DbType.String, str.Cislo_platby));
            p.Add(new VelmeZo("konst_symb", DbType.String, str.Konst_symb));
            p.Add(new VelmeZo("var_symb", DbType.String, str.Var_symb));
            p.Add(new VelmeZo("spec_symb", DbType.String, str.Spec_symb));
            p.Add(new VelmeZo("cislo_banky", DbType.String, str.Cislo_banky));
            p.Add(new VelmeZo("swift", DbType.String, str.Swift));
            p.Add(new VelmeZo("iban", DbType.String, str.Iban));
            p.Add(new VelmeZo("dat_od", DbType.Date, obdobi));
            // The id column takes the {0} slot, which InsertWithSerial fills for table platby,
            // column id; poradi is written as a fixed 0.
            SqlPrikaz.InsertWithSerial("insert into platby (id, os_cislo, kod, c_dokladu, mes_castka, poradi, " + "cislo_platby, konst_symb, var_symb, spec_symb, cislo_banky, swift, iban, dat_od) values({0}," +
                                        "@os_cislo,@kod,@c_dokladu,@mes_castka,0,@cislo_platby,@konst_symb,@var_symb,@spec_symb,@cislo_banky,@swift,@iban,@dat_od)", "platby", "id", ref p, true);
            // After the insert, one archive entry is buffered and flushed. Its new-value text is
            // built like "kód=510/99999 Kč" for Kod 510 and Mes_castka 99999, and a null
            // Mes_castka prints as nothing.
            Pozadavky.Archivace ar = new Pozadavky.Archivace();
            ar.MzdovyBuff(str.Os_cislo, "platby", "nový záznam", "", "kód=" + str.Kod.ToString() + "/" + str.Mes_castka.ToString() + " Kč", idPozadavku);
            ar.FlashMzdovyBuff();
        }

        /// <summary>
        /// Změna účtu
        /// </summary>
        /// <param name="datum">den od kdy platí nový účet</param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_banky"></param>
        /// <param name="cislo_platby"></param>
        /// <param name="swift"></param>
        /// <param name="iban"></param>
        /// <param name="idPozadavku"></param>
        public void ZmenUcet(DateTime datum, decimal os_cislo, string cislo_banky, string cislo_platby, string swift, string iban, int idPozadavku)
        {
            // Marker amount written into rows created below; GetUcet's query finds only rows whose
            // mes_castka equals this value.
            int INT_IDMESKAST = 99999;
            Str_platba str_old;
            str_old = new Str_platba();

            Str_platba str_new;
            str_new = new Str_platba();

            // Archive entries are buffered once per changed field and flushed together.
            Pozadavky.Archivace ar = new Pozadavky.Archivace();

            // When no account is valid at datum, str_old is left as the default struct set inside
            // GetUcet.
            if (GetUcet(os_cislo, datum, ref str_old))
            {
                // str_new starts as a full copy, including Id, Dat_od and C_dokladu, which
                // ZapisZmenuUctu needs to edit or close the old row.
                str_new = new Str_platba(str_old);

                // Only non-empty arguments overwrite, so null or "" keeps the old value and a
                // field cannot be cleared this way. Each overwrite logs the old and new value,
                // even when they are equal.
                if (!string.IsNullOrEmpty(cislo_banky))
                {
                    str_new.Cislo_banky = cislo_banky;
                    ar.MzdovyBuff(os_cislo, "platby", "cislo_banky", str_old.Cislo_banky, str_new.Cislo_banky, idPozadavku);
                }
                if (!string.IsNullOrEmpty(cislo_platby))
                {
                    str_new.Cislo_platby = cislo_platby;
                    ar.MzdovyBuff(os_cislo, "platby", "cislo_platby", str_old.Cislo_platby, str_new.Cislo_platby, idPozadavku);
                }
                if (!string.IsNullOrEmpty(swift))
                {
                    str_new.Swift = swift;
                    ar.MzdovyBuff(os_cislo, "platby", "swift", str_old.Swift, str_new.Swift, idPozadavku);
                }
                if (!string.IsNullOrEmpty(iban))
                {
                    str_new.Iban = iban;
                    ar.MzdovyBuff(os_cislo, "platby", "iban", str_old.Iban, str_new.Iban, idPozadavku);
                }

                // The buffered entries are flushed here, before ZapisZmenuUctu writes the change.
                ar.FlashMzdovyBuff();
            }
            else
            {
                List<int> aai_kody = new List<int>();
                // No account was found, so a new one is built, and that needs at least one
                // configured code; otherwise a NoticeException stops the change.
                if (_kodyProPlatby(ref aai_kody) == 0)
                {
                    throw (new AlriDor.Exceptions.NoticeException("V portálovém parametru 'PlatbaKod' musí být uveden minimálně jeden mzdový kód na který se má zapisovat nový účet"));
                }

                // The document number is the table-wide maximum plus one, e.g. a maximum of 4711
                // gives 4712.
                int c_dokladu = SqlPrikaz.SelectMax("platby", "c_dokladu");
                c_dokladu++;
                str_new.Os_cislo = os_cislo;
                // The first code listed in PlatbaKod is used, e.g. "510,520" gives 510.
                str_new.Kod = aai_kody[0];
                str_new.C_dokladu = c_dokladu;
                // Here the arguments are copied as given, including empty ones. The constant and
                // variable symbols come from the PlatbaKonstSymb and PlatbaVarSymb parameters.
                str_new.Cislo_platby = cislo_platby;
                str_new.Cislo_banky = cislo_banky;
                str_new.Swift = swift;
                str_new.Iban = iban;
                str_new.Konst_symb = Parametry.ParametrCti("PlatbaKonstSymb");
                str_new.Var_symb = Parametry.ParametrCti("PlatbaVarSymb");
                str_new.Mes_castka = INT_IDMESKAST;
            }

            // In the not-found case str_old is still the default struct. Its null Dat_od never
            // equals datum and its C_dokladu is 0, so ZapisZmenuUctu skips closing and only
            // inserts str_new.
            ZapisZmenuUctu(datum, str_old, str_new, idPozadavku);
        }

        /// <summary>
        /// Zapiš změnu účtu
        /// </summary>
        /// <param name="str_old">Starý účet</param>
        /// <param name="obdobi">den od kdy platí nový účet</param>
        /// <param name="str_new">data nového účtu</param>
        /// <param name="idPozadavku">Id požadavku pro archivaci</param>
        public void ZapisZmenuUctu(DateTime obdobi, Str_platba str_old, Str_platba str_new, int idPozadavku)
        {
            // update provádím jen v případě že platnost je od aktuálního data, jinak uzavřu starý účet a založím nový
            if (str_old.Dat_od == obdobi)
            {
                // str_new.Id selects the row, and from ZmenUcet it is the old row's id; only the
                // four bank fields change. Example: an old row from 1 March with obdobi 1 March
                // takes this update. With obdobi 1 April, the else branch sets the old row's
                // dat_do to PosledniDen(obdobi), with the values inlined through ValueToString,
                // and NovyUcet then inserts str_new starting at obdobi.
                ParametryPrikazu p = new ParametryPrikazu();
                p.Add(new VelmeZo("cislo_platby", DbType.String, str_new.Cislo_platby));
                p.Add(new VelmeZo("cislo_banky", DbType.String, str_new.Cislo_banky));
                p.Add(new VelmeZo("swift", DbType.String, str_new.Swift));
                p.Add(new VelmeZo("iban", DbType.String, str_new.Iban));
                p.Add(new VelmeZo("id", DbType.Int32, str_new.Id));
                SqlPrikaz.ExecuteNonQuery("update platby set " +
                                              " cislo_platby=@cislo_platby" +
                                              ", cislo_banky=@cislo_banky" +
                                              ", swift=@swift" +
                                              ", iban=@iban" +
                                              "  where id=@id", ref p, true);
            }
            else
            {
                // starý účet uzavřu
                // pokud jde onový účet pak C_dokladu je 0 a neukládá se první verze
                
                if (str_old.C_dokladu>0)
                    SqlPrikaz.ExecuteNonQuery("update platby set dat_do=" + SqlPrikaz.ValueToString(obdobi.PosledniDen()) + " where id=" + SqlPrikaz.ValueToString(str_old.Id), true);

                // založím nový účet

                NovyUcet(str_new, idPozadavku, obdobi);
            }

            return;
        }

        /// <summary>
        /// Kontrola čísla účtu
        /// </summary>
        /// <param name="as_cislo"></param>
        /// <returns></returns>
        public bool KontrolaIban(string as_cislo)
        {
            // Null or empty input counts as valid. Whitespace-only input is not caught here; it
            // trims to "" below and then fails the length test.
            if (string.IsNullOrEmpty(as_cislo))
                return true;

            as_cislo = as_cislo.Trim();

            int ai;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Inner spaces are removed, so grouped input such as "AB12 3456" is checked as
            // "AB123456".
            as_cislo = as_cislo.Replace(" ", "");
            // Strings under five characters are rejected before the four-character rotation.
            if (as_cislo.Length < 5)
            {
                return false;
            }
            // posunuti prvních čtyř znaků
            as_cislo = as_cislo.Substring(4) + as_cislo.Substring(0, 4);

            // After the first four characters move to the end, each character becomes digits.
            // Digits stay as they are, and uppercase A–Z (codes 65–90) become 10–35, so 'A' gives
            // "10" and 'Z' gives "35"; lowercase letters or punctuation return false. Example:
            // "AB12345" rotates to "345AB12" and expands to "345101112".
            for (int i = 0; i < as_cislo.Length; i++)
            {
                string ch;
                if (!char.IsNumber(as_cislo[i]))
                {
                    ai = Convert.ToInt32(as_cislo[i]);
                    if (ai >= 65 && ai <= 90)
                    {
                        ch = (ai - 55).ToString();
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                    ch = Convert.ToString(as_cislo[i]);
                sb.Append(ch);
            }

            // pokud je zbytek po děleni na 97 roven jedné je IBAN v pořádku
            int zbytek = 0;
            // The remainder is built one digit at a time, so it stays below 97 and the long digit
            // string never has to fit into a numeric type. For "123" the steps give 1, 12, then
            // 123 % 97 = 26. The check passes only when the final remainder is 1.
            foreach (char znak in sb.ToString())
                zbytek = (zbytek * 10 + (int)char.GetNumericValue(znak)) % 97;

            return (zbytek == 1);
        }

        /// <summary>
        /// Kontrola jestli variabilní a specifictký symbol je číslo nebo placeholder
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public bool ValidateVarSpecSymbol(ref string symbol)
        {
            // The uppercased text is written back through ref, so the caller's symbol changes even
            // when validation fails, and placeholder matching ignores case.
            symbol = symbol.ToUpper();
            string variableSymbol = symbol;
            // Patterns are tried longest first, and only the first one found is replaced by nines
            // of the same length. For example, "12ddmm" becomes "12DDMM", matches "DDMM" and is
            // tested as "129999". A symbol with two separate placeholders keeps the second one and
            // fails the number test.
            foreach (string original in new List<string> { "DDMMRRRR", "DDMM", "MMRRRR", "+MRRRR", "-MRRRR", "RRRRMM", "RRRR+M", "RRRR-M", "R+M", "R-M", "RRMM", "MMRR", "RMM", "+M", "-M", "MM", "RRRR" })
            {
                if (variableSymbol.Contains(original))
                {
                    string replacement = new string(original.ToCharArray().ToList().Select(ch => '9').ToArray());
                    variableSymbol = variableSymbol.Replace(original, replacement);
                    break;
                }
            }
            // Valid only if the substituted text parses as a long and the symbol has at most 10
            // characters. Replacement keeps the length, so "RRRRMM01" (tested as "99999901")
            // passes, while any 11-character symbol fails.
            return long.TryParse(variableSymbol, out _) && symbol.Length <= 10;
        }

        /// <summary>
        /// Získej ID účtu pro banku jako hlavní, pokud je nalezen právě jeden
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static int? GetHlavniUcet(decimal os_cislo, out string message, DateTime? platny_ke_dni = null)
        {
            // Returns only the id; null means no default account or several of them, with the
            // reason in message. A null platny_ke_dni makes the full overload use
            // Globals.AktObdobi.
            if (GetHlavniUcet(os_cislo, out int? id_platby, out _, out _, out _, out _, out _, out _, out message, platny_ke_dni))
            {
                return id_platby;
            }
            return null;
        }

        /// <summary>
        /// Získej data účtu hlavního účtu, pokud je nalezen právě jeden
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="id_platby"></param>
        /// <param name="cislo_uctu"></param>
        /// <param name="kod_banky"></param>
        /// <param name="iban"></param>
        /// <param name="swift"></param>
        /// <param name="var_symbol"></param>
        /// <param name="spec_symbol"></param>
        /// <param name="message"></param>
        /// <param name="platny_ke_dni"></param>
        /// <returns></returns>
        public static bool GetHlavniUcet(decimal os_cislo, out int? id_platby, out string cislo_uctu, out string kod_banky, out string iban, out string swift, out string var_symbol, out string spec_symbol, out string message, DateTime? platny_ke_dni = null)
        {
            // All text outputs start as "" and the id as null, so on failure callers get empty
            // strings rather than nulls; message stays null only on success.
            cislo_uctu = ""; kod_banky = ""; iban = ""; swift = ""; var_symbol = ""; spec_symbol = "";
            message = null;
            id_platby = null;

            // Selects rows flagged vychozi_ucet = 'a' that are valid on one day, with null dates
            // counting as unbounded. Unlike GetUcet, there is no wage-code or amount filter.
            string sql = @"SELECT pl.id, pl.cislo_platby, pl.cislo_banky, pl.iban, pl.swift, pl.var_symb, pl.spec_symb FROM platby pl WHERE pl.os_cislo = @os_cislo AND (pl.dat_od <= @obdobi OR pl.dat_od IS NULL) AND (pl.dat_do >= @obdobi OR pl.dat_do IS NULL) AND pl.vychozi_ucet = 'a'";
            ParametryPrikazu p = new ParametryPrikazu
            {
                new VelmeZo("obdobi", DbType.DateTime, platny_ke_dni.HasValue ? platny_ke_dni : Globals.AktObdobi),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo)
            };
            DataTable dt = SqlPrikaz.ExecuteCommand(sql, true, ref p);
            // Exactly one row is a success. More than one row, or none, each produce a message
            // through ZmenaTextu and return false with the outputs still empty.
            if (dt != null && dt.Rows.Count == 1)
            {
                id_platby = dt.Rows[0]["id"].GetInt32();
                cislo_uctu = dt.Rows[0]["cislo_platby"].GetString();
                kod_banky = dt.Rows[0]["cislo_banky"].GetString();
                iban = dt.Rows[0]["iban"].GetString();
                swift = dt.Rows[0]["swift"].GetString();
                var_symbol = dt.Rows[0]["var_symb"].GetString();
                spec_symbol = dt.Rows[0]["spec_symb"].GetString();
                return true;
            }
            else if (dt != null && dt.Rows.Count > 1)
            {
                message = Obecne.ReadGlobalResource.ZmenaTextu("[%Bylo nalezeno více úctů označených jako Výchozí účet%]. [%V aplikaci VALSANO mzdy označte Výchozí účet zaměstnance nebo spusťte jednorázovou funkci '172 - Hromadné nastavení Výchozích účtů v Platbách'%]");
            }
            else
            {
                message = Obecne.ReadGlobalResource.ZmenaTextu("[%Nebyl nalezen Výchozí účet o jehož změnu by bylo možné zažádat%]. [%V aplikaci VALSANO mzdy označte Výchozí účet zaměstnance nebo spusťte jednorázovou funkci '172 - Hromadné nastavení Výchozích účtů v Platbách'%]");
            }
            return false;
        }

        /// <summary>
        /// Nastav Výchozí účet
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_uctu"></param>
        /// <param name="kod_banky"></param>
        /// <param name="iban"></param>
        /// <param name="swift"></param>
        /// <param name="var_symbol"></param>
        /// <param name="spec_symbol"></param>
        /// <param name="plati_od"></param>
        /// <returns></returns>
        public static int UpdateVychoziUcet(decimal os_cislo, string cislo_uctu, string kod_banky, string iban, string swift, string var_symbol, string spec_symbol, DateTime? plati_od)
        {
            // An empty variable symbol is replaced by the PlatbaVarSymb parameter before spaces
            // are stripped; null inputs stay null through the ?. calls.
            var_symbol = string.IsNullOrEmpty(var_symbol) ? Parametry.ParametrCti("PlatbaVarSymb") : var_symbol;
            cislo_uctu = cislo_uctu?.Replace(" ", "");
            kod_banky = kod_banky?.Replace(" ", "");
            iban = iban?.Replace(" ", "");
            swift = swift?.Replace(" ", "");
            var_symbol = var_symbol?.Replace(" ", "");
            spec_symbol = spec_symbol?.Replace(" ", "");

            // The validity start is PrvniDen(plati_od), or AktObdobi when no date is given, and is
            // then raised to AktObdobi if earlier. For example, a plati_od in a past month is
            // moved to AktObdobi.
            DateTime zapis_od = plati_od.HasValue ? plati_od.Value.PrvniDen() : Globals.AktObdobi;
            zapis_od = zapis_od < Globals.AktObdobi ? Globals.AktObdobi : zapis_od;

            // Each value is passed to InputChecker.Text with its limit and label: account 20, bank
            // code 4, IBAN 28, SWIFT 11, and both symbols 10.
            Security.InputChecker.Text(cislo_uctu, 20, "Číslo účtu");
            Security.InputChecker.Text(kod_banky, 4, "Kód banky");
            Security.InputChecker.Text(iban, 28, "Iban");
            Security.InputChecker.Text(swift, 11, "Swift");
            Security.InputChecker.Text(var_symbol, 10, "Variabilní symbol");
            Security.InputChecker.Text(spec_symbol, 10, "Specifický symbol");

            int id_write = 0;
            // The reads and writes below share one transaction; any exception rolls it back and is
            // rethrown.
            using (var conn = SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // id_platby is the default row valid now, which must also be the default row
                    // on zapis_od; otherwise message explains the refusal.
                    if (CanUpdateVychoziUcet(os_cislo, out string message, out int? id_platby, zapis_od))
                    {
                        ParametryPrikazu p_hlavni = new ParametryPrikazu { new VelmeZo("hlavni", DbType.Int32, id_platby.Value) };
                        // The whole current row is loaded so it can be copied; the listed date
                        // columns are declared as DateTime in the result table.
                        DataTable dt = SqlPrikaz.ExecuteCommand(@"SELECT * FROM platby WHERE id = @hlavni", new DataColumn[] { new DataColumn("dat_doruc", typeof(DateTime)), new DataColumn("dat_prmoc", typeof(DateTime)), new DataColumn("dep_odeslano", typeof(DateTime)), new DataColumn("dep_zaplaceno", typeof(DateTime)), new DataColumn("dat_od", typeof(DateTime)), new DataColumn("dat_do", typeof(DateTime)) }, true, ref p_hlavni);
                        if (dt.Rows.Count > 0)
                        {
                            ParametryPrikazu p = new ParametryPrikazu();
                            List<string> columns = new List<string>(), parameters = new List<string>();
                            // Every column gets a parameter. The new bank fields, the flag 'a',
                            // dat_od = zapis_od and a null dat_do replace the stored values, while
                            // the rest (id, os_cislo, code and others) are copied from the
                            // existing row. id stays out of the column list because the insert
                            // supplies it through {0}.
                            foreach (DataColumn column in dt.Columns)
                            {
                                switch (column.ColumnName)
                                {
                                    case "cislo_platby":
                                        p.Add(new VelmeZo(column.ColumnName, cislo_uctu, DbType.String));
                                        break;
                                    case "spec_symb":
                                        p.Add(new VelmeZo(column.ColumnName, spec_symbol, DbType.String));
                                        break;
                                    case "var_symb":
                                        p.Add(new VelmeZo(column.ColumnName, var_symbol, DbType.String));
                                        break;
                                    case "cislo_banky":
                                        p.Add(new VelmeZo(column.ColumnName, kod_banky, DbType.String));
                                        break;
                                    case "iban":
                                        p.Add(new VelmeZo(column.ColumnName, iban, DbType.String));
                                        break;
                                    case "swift":
                                        p.Add(new VelmeZo(column.ColumnName, swift, DbType.String));
                                        break;
                                    case "vychozi_ucet":
                                        p.Add(new VelmeZo(column.ColumnName, "a"));
                                        break;
                                    case "dat_od":
                                        p.Add(new VelmeZo(column.ColumnName, zapis_od));
                                        break;
                                    case "dat_do":
                                        p.Add(new VelmeZo(column.ColumnName, null, typeof(DateTime).ToDbType()));
                                        break;
                                    default:
                                        p.Add(new VelmeZo(column.ColumnName, dt.Rows[0][column.ColumnName], column.DataType.ToDbType()));
                                        break;
                                }
                                if (column.ColumnName != "id")
                                {
                                    columns.Add(column.ColumnName);
                                    parameters.Add("@" + column.ColumnName);
                                }
                            }
                            // Same start date: the existing row's bank fields are edited in place
                            // and its id is returned.
                            if (dt.Rows[0]["dat_od"].GetDateTime() == zapis_od)
                            {
                                SqlPrikaz.ExecuteNonQuery(@"UPDATE platby SET cislo_platby = @cislo_platby, spec_symb = @spec_symb, var_symb = @var_symb, cislo_banky = @cislo_banky, iban = @iban, swift = @swift WHERE id = @id", ref p, true);
                                id_write = dt.Rows[0]["id"].GetInt32(0);
                            }
                            else
                            {
                                // Different start date: the old row ends the day before zapis_od,
                                // any later default rows of this person starting after zapis_od
                                // are deleted, and the copy is inserted. Example with AktObdobi 1
                                // May and zapis_od 1 June: the old row ends 31 May and keeps its
                                // flag, since the periods no longer overlap. If zapis_od were 1
                                // May, the old row's flag is cleared as well.
                                p.Add(new VelmeZo("new_dat_do", zapis_od.AddDays(-1)));
                                SqlPrikaz.ExecuteNonQuery(@"UPDATE platby SET dat_do = @new_dat_do" + (zapis_od == Globals.AktObdobi ? ", vychozi_ucet = NULL " : " ") + @"WHERE id = @id", ref p, true);
                                SqlPrikaz.ExecuteNonQuery(@"DELETE FROM platby WHERE os_cislo = @os_cislo AND dat_od > @dat_od AND vychozi_ucet = 'a'", ref p, true);
                                id_write = SqlPrikaz.InsertWithSerial(@"INSERT INTO platby (id," + string.Join(",", columns) + @") VALUES({0}," + string.Join(",", parameters) + @")", "platby", "id", ref p, true);
                            }
                        }
                        // Commit also runs when the row lookup returned nothing, in which case the
                        // result stays 0.
                        SqlPrikaz.Commit();
                    }
                    else if (!string.IsNullOrEmpty(message))
                    {
                        // A refusal with a message becomes a NoticeException, which the catch
                        // below turns into a rollback before rethrowing.
                        throw (new AlriDor.Exceptions.NoticeException(message));
                    }
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
            // The id of the edited or inserted row, or 0 if nothing was written.
            return id_write;
        }

        /// <summary>
        /// Kontrola jestli nedojde ke konfliktu dvou účtů s indikací "Výchozí účet"
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="message"></param>
        /// <param name="zapis_od"></param>
        /// <returns></returns>
        public static bool CanUpdateVychoziUcet(decimal os_cislo, out string message, out int? id_platby_zapis, DateTime? zapis_od = null)
        {
            // Without zapis_od both lookups below use AktObdobi, so they return the same row.
            id_platby_zapis = null;
            zapis_od = zapis_od ?? Globals.AktObdobi;

            // First the default account valid at AktObdobi; if there is none, or several, the
            // method returns false with GetHlavniUcet's message.
            int? id_platby_don = GetHlavniUcet(os_cislo, out message);
            if (id_platby_don != null)
            {
                // Then the default account at zapis_od; the change is allowed only if it is the
                // same row, e.g. one open-ended row from January serves both dates. A different
                // row gives false, and id_platby_zapis still holds that other id.
                id_platby_zapis = GetHlavniUcet(os_cislo, out message, zapis_od);
                if (id_platby_zapis != null)
                {
                    if (id_platby_don == id_platby_zapis)
                        return true;
                    message =  Obecne.ReadGlobalResource.ZmenaTextu("[%V období, ve kterém chcete změnit výchozí účet, již aktuálně platný výchozí účet neplatí nebo v něm bylo nalezeno více výchozích účtů.%] [%Změnu výchozího účtu v budoucím období lze provést pouze pokud v něm platí aktuální výchozí účet.%]");
                }
                else if(!string.IsNullOrEmpty(message))
                {
                    // No single default account at zapis_od: the lookup's message is replaced by a
                    // more specific explanation.
                    message = Obecne.ReadGlobalResource.ZmenaTextu("[%V období, ve kterém chcete změnit výchozí účet, již platí jiný výchozí účet.%] [%Pokud chcete zapsat změnu nejprve upravte platnost stávajícího účtu a existující budoucí účet smažte.%] [%Změnu výchozího účtu v budoucím období lze provést pouze pokud v něm platí aktuální výchozí účet.%]");
                }
            }
            return false;
        }

        /// <summary>
        /// Kontrola správnosti čísla účtu
        /// </summary>
        /// <param name="ucet"></param>
        /// <param name="chyba">dostane se sem chyba</param>
        /// <returns></returns>
        public bool Kont_uctu(string ucet, ref string chyba)
        {
            // A hyphen third from the end is removed first, e.g. "1234567-89" becomes "123456789".
            // After that, at most one hyphen may remain, separating the prefix from the number.
            ucet = ucet.Trim();
            string link = "-";
            if (ucet.Substring(ucet.Length - 3, 1) == link)
                ucet = ucet.Remove(ucet.Length - 3, 1);
            int li_pos_link = ucet.IndexOf(link);
            if (li_pos_link > -1 && ucet.IndexOf(link, li_pos_link + 1) > -1)
            {
                chyba = "v čísle účtu je mnoho pomlček";
                return false;
            }
            string predcisli;
            decimal valueTestDecimal;
            if (li_pos_link > -1)
            {
                predcisli = ucet.Substring(0, li_pos_link);
                if (!Decimal.TryParse(predcisli, out valueTestDecimal))
                {
                    chyba = "předčíslí obsahuje nepřípustné znaky";
                    return false;
                }
                int a;
                int li_value = 0;
                // Each digit is added and then the running total is doubled, so the last digit
                // weighs 2, the one before 4, and so on; the total must divide by 11. Example:
                // "19" gives (0+1)*2 = 2, then (2+9)*2 = 22, and 22 % 11 = 0 passes, while "12"
                // ends at 8 and fails.
                for (int i = 0; i < predcisli.Length; i++)
                {
                    a = int.Parse(predcisli.Substring(i, 1));
                    li_value += a;
                    li_value *= 2;
                }
                int li_kontrolni = li_value % 11;
                if (li_kontrolni > 0)
                {
                    chyba = "předčíslí nevyhovuje na mod 11";
                    return false;
                }
                // After a valid prefix, only the part after the hyphen is checked as the account
                // number.
                ucet = ucet.Substring(li_pos_link + 1);
            }
            if (!Decimal.TryParse(ucet, out valueTestDecimal))
            {
                chyba = "číslo účtu obsahuje nepřípustné znaky";
                return false;
            }
            int b;
            int li_valu = 0;
            // Same weighting and mod 11 rule as for the prefix, applied to the main number.
            for (int j = 0; j < ucet.Length; j++)
            {
                b = Convert.ToInt32(ucet.Substring(j, 1));
                li_valu += b;
                li_valu *= 2;
            }
            int li_kontro = li_valu % 11;
            if (li_kontro > 0)
            {
                chyba = "číslo účtu nevyhovuje na mod 11";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Seznam mzdových kódů, na které se zapisují platby
        /// </summary>
        /// <param name="aai_kody">sem se předá seznam kódů</param>
        /// <returns></returns>
        private int _kodyProPlatby(ref List<int> aai_kody)
        {
            // The parameter is split on commas with empty entries dropped, and each piece is
            // parsed as an int, so "510,,520" or "510, 520" gives [510, 520]. A non-numeric piece
            // makes int.Parse throw. The returned count is what ZmenUcet checks against zero.
            aai_kody = new List<int>();
            string[] pole = Parametry.ParametrCti("PlatbaKod").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (pole.Length > 0)
                aai_kody = pole.Select(x => int.Parse(x)).ToList();

            return aai_kody.Count;
        }
    }

    /// <summary>
    /// Struktura s daty pro platbu
    /// </summary>
    public struct Str_platba
    {
        /// <summary>
        /// Row id in platby; 0 in a default struct, meaning nothing was loaded.
        /// </summary>
        public int Id;
        public decimal Os_cislo;
        public int Kod;
        /// <summary>
        /// Above 0 only for a row read from the database; ZapisZmenuUctu closes the old row only in
        /// that case.
        /// </summary>
        public int C_dokladu;
        /// <summary>
        /// Nullable amount; rows found by GetUcet carry 99999.
        /// </summary>
        public decimal? Mes_castka;
        public string Cislo_platby;
        public string Cislo_banky;
        public string Swift;
        public string Iban;
        public string Konst_symb;
        public string Var_symb;
        public string Spec_symb;
        /// <summary>
        /// Null in a default struct; ZapisZmenuUctu compares it with the new period to choose
        /// between editing in place and closing plus inserting.
        /// </summary>
        public System.DateTime? Dat_od;
        public System.DateTime? Dat_do;

        /// <summary>
        /// Copies each of the fourteen fields. ZmenUcet uses this so str_new starts as the old
        /// account, including Id, Dat_od and C_dokladu.
        /// </summary>
        public Str_platba(Str_platba s)
        {
            C_dokladu = s.C_dokladu;
            Cislo_banky = s.Cislo_banky;
            Cislo_platby = s.Cislo_platby;
            Dat_do = s.Dat_do;
            Dat_od = s.Dat_od;
            Iban = s.Iban;
            Id = s.Id;
            Kod = s.Kod;
            Konst_symb = s.Konst_symb;
            Mes_castka = s.Mes_castka;
            Os_cislo = s.Os_cislo;
            Spec_symb = s.Spec_symb;
            Swift = s.Swift;
            Var_symb = s.Var_symb;
        }
    }
}
