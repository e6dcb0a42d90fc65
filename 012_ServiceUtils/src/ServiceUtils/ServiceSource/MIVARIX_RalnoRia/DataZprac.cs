/*
 * Pre-filters export records read from dbarch before they are sent on. Vyjimky applies
 * table-specific checks: it either returns early, or marks the record processed through
 * DbarchSetZprac, or lets it pass with a status of 2. DbarchSetZprac keeps one processed flag per
 * record in dbarch_process for the 'mivarix_okbase' application. Zprac_BudZmeny handles
 * prac_postup records by sending matching timer_data items through RalnoRia.ZpracujZaznam, and
 * throws when that call reports an error. The static helpers build validity intervals of a
 * workplace and of an employment placed on it, combined by PrunikPlatnosti. IDVedoucihoPM climbs
 * the superior-workplace chain recursively.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

/// @file	DataZprac.cs
/// @brief	Soubor obsahuje třídu DataZprac

namespace ServiceUtils.ServiceSource.MIVARIX_RalnoRia {
    /// @brief Zpracování záznamů v tabulce @c dbarch
    public class DataZprac {
        /// @brief Provádí zpracování výjimek tabulek pro přenos zaměstnanců
        ///
        /// Zpracování probíhá následujícím způsobem:
        /// - pokud se tabulka nachází v kolekci data.Tabulka
        /// - kontroluje se platná systemizace a platné systemizační místo v daném období dle tabulky DataTable.systemizace
        /// - kontroluje se platnost atributu pracovního místa v platném období dle tabulky  DataTable.prac_mist_atrib
        ///
        /// @param[in, out]  aData   Záznam exportu osobního čísla
        /// @param[in]       aIdZaznamu   Identifikátor zpracovávaného záznamu
        /// @param[in]       aZpracovano  Hodnota pro administraci v tabulce dbarch (aZpracovano == "1" -> report v RalnoRia)
        /// @param[in, out]  aDBarch_zprac  Hodnota z tabulky dbarch
        public short Vyjimky(ref ExportOsCislo aData, long aIdZaznamu, string aZpracovano, ref string aDBarch_zprac)
        {
            // The default of 2 is what reaches the end when no table branch decides otherwise. A
            // fall-through prac_pom record or a stred record turned into a delete returns it
            // unchanged.
            short lReturn = 2;
            string lFirstKey = aData.Tabulka;
            // The record's SQL condition; only the systemizace branch rewrites it, and it copies
            // the result back into aData.Podminka.
            string lPodminka = aData.Podminka;

            ////Bug 21585
            DateTime lAktObdobi = AlriDor.Globals.AktObdobi;
            // Records of an employment that ended before the active period are rejected with 1
            // before any table check. With a relationship number the end date comes from prac_pom;
            // otherwise the exit date comes from pracovnici.
            if (aData.OsCislo != null)
            {
                if (aData.Cislo_pom != null)
                {
                    DateTime? lDatUkonc = AlriDor.Data.SqlPrikaz.ExecuteScalarDateTime("SELECT datum_ukonc FROM prac_pom WHERE os_cislo = " + aData.OsCislo + " AND cislo_pom = " + aData.Cislo_pom);
                    // A null end date compares as false, so open-ended relationships are let
                    // through.
                    if (lDatUkonc < lAktObdobi)
                        return 1;
                }
                else
                {
                    DateTime? lDatVystupu = AlriDor.Data.SqlPrikaz.ExecuteScalarDateTime("SELECT datum_vystupu FROM pracovnici WHERE os_cislo = " + aData.OsCislo);
                    if (lDatVystupu < lAktObdobi)
                        return 1;
                }
            }

            if (lFirstKey == "prac_postup")
            {
                // Only id_pracmist and hod_uvazek changes, or records with no column, are
                // processed. Other columns set the out flag to "1" and return 1 without writing
                // dbarch_process here.
                if (aData.Polozky.Sloupec != "id_pracmist"&& aData.Polozky.Sloupec != "hod_uvazek" && !String.IsNullOrEmpty(aData.Polozky.Sloupec))
                {
                    aDBarch_zprac = "1"; //Zpracování pouze pro položku Id_pracmist a hod_uvazek
                    return 1;
                }
                // The prac_postup result is returned directly, so no later branch runs for this
                // table.
                lReturn = Zprac_BudZmeny(ref aData, aIdZaznamu, aZpracovano);
                return lReturn;
            }

            
            if (lFirstKey == "systemizace")
            {
                // Systemization validity is compared with today's calendar date, not with the
                // active period used above.
                DateTime lDt = DateTime.Today.Date;
                if (BelnoTro.ZdrojZprac.JeNavrhSystemizace(lPodminka))
                    return 0; // 25873 navrh systemizace se NEPREDAVA

                //25670
                DateTime? lPlatnostSystemizace_Od;
                DateTime? lPlatnostSystemizace_Do;
                // The return value of this first lookup is ignored; only the from-date decides
                // whether the condition is rewritten.
                BelnoTro.ZdrojZprac.PlatnostSystemizace(out lPlatnostSystemizace_Od, out lPlatnostSystemizace_Do, lPodminka);
                // A null from-date compares as false, so no rewrite happens. Once validity has
                // started, the condition is replaced by the current systemization id and, if that
                // changed it, also by the current tree id.
                if (lPlatnostSystemizace_Od <= lDt)
                {
                    //Budouci systemizace se neporovnava
                    lPodminka = BelnoTro.ZdrojZprac.ZmenaPodminky_IDSystemizaceAktualni(lPodminka);
                    if (lPodminka != aData.Podminka)
                    {
                        //Budouci systemizace ma jine IDStromu
                        lPodminka = BelnoTro.ZdrojZprac.ZmenaPodminky_IDStromuAktualni(lPodminka);
                        //Provedena uprava
                        aData.Podminka = lPodminka;
                        MiroRix.InnerAudit(aIdZaznamu, "Byla provedena náhrada v podmínce tabulky <systemizace>: " + lPodminka);
                    }
                }

                // This second lookup uses the possibly rewritten condition. A systemization that
                // starts in the future returns 0 without marking.
                if (BelnoTro.ZdrojZprac.PlatnostSystemizace(out lPlatnostSystemizace_Od, out lPlatnostSystemizace_Do, lPodminka))
                {
                    if (lPlatnostSystemizace_Od > lDt)
                        return 0; //Pokud je systemizace s platnosti do data vetsi nez dnesni zpracujeme zaznam vne rezimu zpracovani
                }
                else {
                    if (aData.Stav != ExportItemStav.Smazat)//V rezimu smazat je podminka vzdy 1=1 a neni provadena zadna kontrola
                    {
                        this.DbarchSetZprac(aIdZaznamu, "1");
                        return 0; //25670 systemizace bez platnosti se negeneruje.
                    }
                }

                if (aData.Stav != ExportItemStav.Smazat)
                {
                    // The record-level validity goes to ArchivZprac.ZpracujPlatnost, which may
                    // change aData.Stav and assigns the out flag. It is called before the found
                    // check, so a missing validity then overrides its result with 1 and "1".
                    bool lIsPlatnostZaznam = BelnoTro.ZdrojZprac.PlatnostZaznamuSystemizace(out lPlatnostSystemizace_Od, out lPlatnostSystemizace_Do, lPodminka);
                    lReturn = ArchivZprac.ZpracujPlatnost(lPlatnostSystemizace_Od, lPlatnostSystemizace_Do, aZpracovano, ref aData.Stav, out aDBarch_zprac);
                    if (lIsPlatnostZaznam)
                    {
                        aData.platnost.isPlatnost = true;
                        aData.platnost.platnost_od = lPlatnostSystemizace_Od;
                        aData.platnost.platnost_do = lPlatnostSystemizace_Do;
                    }
                    if (!lIsPlatnostZaznam)
                    {
                        aDBarch_zprac = "1";
                        lReturn = 1;
                    }

                    // Result 0 returns unmarked, and 1 marks and returns 0. Result 2 continues
                    // only while PlatnaSystemizace accepts the condition; otherwise the record is
                    // marked and 0 is returned.
                    switch (lReturn)
                    {
                        case 0: return 0;
                        case 1:
                            DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                            return 0;
                        case 2: //25670 datum OD v systemizaci
                            if (!BelnoTro.ZdrojZprac.PlatnaSystemizace(lPodminka))
                            {
                                DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                                return 0;
                            }
                            break;
                    }
                }
            }
            // Attribute records follow the same pattern as systemizace, but the found interval is
            // not copied into aData.platnost.
            if (lFirstKey == "prac_mist_atrib" && aData.Stav != ExportItemStav.Smazat)
            {
                // bug 15366 - platnost atributu, viz aData.atributy.platnost_od a aData._atributy.platnost_do
                DateTime? lPlatnostAtributu_Od;
                DateTime? lPlatnostAtributu_Do;
                bool lIsPlatnostAtributu = BelnoTro.ZdrojZprac.PlatnostAtributu(out lPlatnostAtributu_Od, out lPlatnostAtributu_Do, lPodminka);

                lReturn = ArchivZprac.ZpracujPlatnost(lPlatnostAtributu_Od, lPlatnostAtributu_Do, aZpracovano, ref aData.Stav, out aDBarch_zprac);
                if (!lIsPlatnostAtributu)
                {
                    aDBarch_zprac = "1";
                    lReturn = 1;
                }
                switch (lReturn)
                {
                    case 0: return 0;
                    case 1: 
                        DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                        return 0;
                    case 2: break;
                }
            }
            
            // Absence records are checked in order: not an off-register status, employment ended
            // before today, then ArchivZprac.MimoevStav for non-deletes. Each failed check marks
            // the record and returns 0; a record that passes is decided by its validity interval.
            if (lFirstKey == "absence")
            {   
                if (!BelnoTro.ZdrojZprac.MimoevStavKod(lPodminka))
                {
                    // For absence records the out flag still holds the caller's value here,
                    // because no earlier branch assigned it for this table.
                    DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                    MiroRix.InnerAudit(aIdZaznamu, "Nejedná se o mimoevidenční stav. (" + lPodminka + ")");
                    return 0;
                }

                // Both OsCislo and Cislo_pom are read with .Value, so an absence record without
                // them throws InvalidOperationException.
                string lDatUkonc = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aData.OsCislo.Value, aData.Cislo_pom.Value, "datum_ukonc");
                if (lDatUkonc != null)
                {
                    // DateTime.Now.Date is used, so an employment ending today still passes.
                    if (Convert.ToDateTime(lDatUkonc) < DateTime.Now.Date)
                    {
                        DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                        // Start and End audit entries bracket the message, and End records the
                        // flag as "1".
                        MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, aZpracovano, "Start");
                        MiroRix.InnerAudit(aIdZaznamu, "Zaměstnanec má ukončen pracovní poměr, záznam se nepřenese.");
                        MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, "1", "End");
                        return 0;
                    }
                }

                if (!ArchivZprac.MimoevStav(lPodminka) && aData.Stav != ExportItemStav.Smazat)
                {
                    DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                    return 0; 
                }
                DateTime? lPlatnostMimo_Od = null;
                DateTime? lPlatnostMimo_Do = null;
                DateTime lDt = DateTime.Today.Date;
                // MimoStav fills the interval by ref and only a true result stores it on aData.
                // The interval, possibly null, is passed to ZpracujPlatnost either way.
                if (BelnoTro.ZdrojZprac.MimoStav(lPodminka, ref lPlatnostMimo_Od, ref lPlatnostMimo_Do))
                {
                    aData.platnost.isPlatnost = true;
                    aData.platnost.platnost_od = lPlatnostMimo_Od;
                    aData.platnost.platnost_do = lPlatnostMimo_Do;
                }
                switch (ArchivZprac.ZpracujPlatnost(lPlatnostMimo_Od, lPlatnostMimo_Do, aZpracovano, ref aData.Stav,out aDBarch_zprac))
                {
                    case 0: return 0;
                    case 1:
                        DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                        return 0;
                    case 2: break;
                }
            }

            if (lFirstKey == "prac_pom")
            {
                // A non-delete record whose employment is gone from prac_pom is marked "1" with
                // Start and End audit entries. Other columns than hod_uvazek fall through with
                // lReturn still 2.
                if (!BelnoTro.ZdrojZprac.IsPracPom(aData.OsCislo.Value, aData.Cislo_pom.Value) && aData.Stav != ExportItemStav.Smazat)
                {
                    //Bug 25572
                    MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, aZpracovano, "Start");
                    DbarchSetZprac(aIdZaznamu, "1"); 
                    MiroRix.InnerAudit(aIdZaznamu,"Pracovní poměr (" + aData.OsCislo.ToString() + "/" + aData.Cislo_pom.ToString() + ") již není v databázi.");
                    MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, "1", "End");
                    return 0; 
                }
                if (aData.Polozky.Sloupec == "hod_uvazek")
                {
                    aDBarch_zprac = "1"; //Zpracování pouze pro položku Id_pracmist a hod_uvazek
                    DbarchSetZprac(aIdZaznamu, aDBarch_zprac);
                    return 0;
                }
            }

            if (lFirstKey == "stred")
            {
                // Only accepted centre records, or updates of plati_do, are checked; other stred
                // records fall through with 2.
                if (aData.Stav == ExportItemStav.Akceptovat || (aData.Stav == ExportItemStav.Aktualizovat && aData.Polozky.Sloupec == "plati_do"))
                {
                    // The ksps_date parameter goes through DateTime.Parse, so it must hold a date
                    // string the current culture can parse; it is the lower bound for recent past
                    // end dates.
                    DateTime lZacatekObdobiKSPS = DateTime.Parse(AlriDor.Data.SqlPrikaz.ExecuteScalarString("SELECT hodnota FROM e_param WHERE syskod = 1 AND polozka = 'ksps_date'", true));
                    DataTable lDataTable = AlriDor.Data.SqlPrikaz.ExecuteCommand("SELECT str, plati_od, plati_do FROM stred WHERE " + aData.Podminka);
                    // When the condition matches no centre row, nothing is set and 2 is returned.
                    if (lDataTable.Rows.Count > 0)
                    {
                        string ls_str = AlriDor.Data.GetNullOrData.GetString(lDataTable.Rows[0]["str"]);
                        Platnost l_platnost = new Platnost();
                        l_platnost.platnost_od = AlriDor.Data.GetNullOrData.GetDateTime(lDataTable.Rows[0]["plati_od"]);
                        l_platnost.platnost_do = AlriDor.Data.GetNullOrData.GetDateTime(lDataTable.Rows[0]["plati_do"]);
                        // The validity counts as present when either bound exists; it replaces
                        // aData.platnost in full.
                        l_platnost.isPlatnost = l_platnost.platnost_od.HasValue || l_platnost.platnost_do.HasValue;
                        aData.platnost = l_platnost;
                        if (!l_platnost.platnost_do.HasValue)
                        {
                            DbarchSetZprac(aIdZaznamu,"1");
                            return 0; //středisko nemá nastavené plati_do (a zároveň nemusí být involvováno v systemizaci)
                        }
                        else if (l_platnost.platnost_do >= DateTime.Today) return 0; //středisko má plati_do v nejvýše blízké budoucnosti
                        else if(l_platnost.platnost_do < lZacatekObdobiKSPS) // středisko má plati_do v nedávné minulosti (hranici určuje pomocí KSPS)
                        {
                            DbarchSetZprac(aIdZaznamu,"1");
                            return 0;
                        }else if(!BelnoTro.ZdrojZprac.IsStredInSystemizace(ls_str))
                        {
                            // Counts newer stred plati_do rows in dbarch (higher id), over all
                            // centres rather than only this one. Any such row makes this one
                            // marked and skipped.
                            Int16 l_id_max = AlriDor.Data.SqlPrikaz.ExecuteScalarInt16(String.Format("SELECT count(*) FROM dbarch WHERE tabulka = 'stred' AND sloupec = 'plati_do' AND id > {0}", aIdZaznamu), 0);
                            if (l_id_max > 0)
                            {
                                DbarchSetZprac(aIdZaznamu,"1");
                                return 0;
                            }
                            else
                            {
                                // The centre is outside every systemization and has no newer
                                // change, so the record becomes a delete. It falls through and
                                // returns 2.
                                aData.Stav = ExportItemStav.Smazat;
                            }

                        }else
                            return 0;
                    }
                }
            }

            return lReturn;
        }

        /// @brief Nastavuje hodnotu zpracování v DB archivu
        ///
        /// Pokud neexistuje záznam s id_zpracovaný pro aktuální záznam v DB archivu, je aktualizovaná hodnota zpracování uložena do DB v režimu insert.
        /// Pokud záznam pro aktuální záznam v DB archivu existuje, je hodnota zpracování aktualizována v DB v režimu update.
        ///
        /// @param[in]       id_zaznamu   Identifikátor zpracovávaného záznamu
        /// @param[in]       zprac  Hodnota pro administraci v tabulce dbarch (zprac == "1" -> report v RalnoRia)
        public void DbarchSetZprac(Int64? id_zaznamu, string zprac)
        {
            // A null id throws before any database access.
            if (!id_zaznamu.HasValue)
                throw new Exception("Nelze provést update záznamu v dbarch, chybí identifikátor záznamu");

            string lCbilance;
            // Single quotes are doubled so the value fits inside an SQL literal. A null zprac
            // concatenates as an empty string, so '' is written.
            string lZprac = zprac == null ? null : zprac.Replace("'", "''");

            // Keeps at most one dbarch_process row per record for the 'mivarix_okbase'
            // application. It updates when a row exists and inserts otherwise. The count and the
            // write are separate statements.
            Int16 lPocet = AlriDor.Data.SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM dbarch_process WHERE id_dbarch = " + id_zaznamu + " AND aplikace = 'mivarix_okbase'", 0);
            lCbilance = "";
            if (lPocet == 0)
                lCbilance = "INSERT INTO dbarch_process(id_dbarch, zpracovano, aplikace) VALUES(" + id_zaznamu + ", '" + lZprac + "', 'mivarix_okbase')";

            else
                lCbilance = "UPDATE dbarch_process SET zpracovano = '" + lZprac + "' where id_dbarch = " + id_zaznamu + " AND aplikace = 'mivarix_okbase'";

            AlriDor.Data.SqlPrikaz.ExecuteNonQuery(lCbilance, true);
        }

        /// <summary>
        /// Processes a prac_postup record. It returns 0 after marking when the employment is
        /// missing, when there is no matching row, or when ZpracujPlatnost yields 0. For hod_uvazek
        /// it returns 2 with aData retargeted to prac_pom. In all other cases it sends timer_data
        /// items and then marks the row, or throws on a send error.
        /// </summary>
        private short Zprac_BudZmeny(ref ExportOsCislo aData, long aIdZaznamu, string aZpracovano)
        {
            short lReturn = 0;
            string lDbarchZprac = string.Empty;
            string lVetaMOMax = string.Empty;

            // A separate update record whose Stav ZpracujPlatnost decides, so aData.Stav stays
            // untouched. Each timer_data item is copied into it before sending.
            ExportOsCislo lExportOsCislo = new ExportOsCislo();
            lExportOsCislo.Stav = ExportItemStav.Aktualizovat;

            object lObject;
            short lResult = 0;
            DateTime? lPlatnostPostupu_Od = null;
            DateTime? lPlatnostPostupu_Do = null;
            string lSqlPrikaz = "";
            bool lBDataFound = false;

            //Bug 20746 - predzpracovani dat prac_postup je posledni moznost pro zapsani protokolu ke chybe RalnoRiau
            if (!BelnoTro.ZdrojZprac.IsPracPom(aData.OsCislo.Value, aData.Cislo_pom.Value))
            {
                MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, aZpracovano, "Start");
                this.DbarchSetZprac(aIdZaznamu, "1");
                MiroRix.InnerAudit(aIdZaznamu, "Pracovní poměr (" + aData.OsCislo.ToString() + "/" + aData.Cislo_pom.ToString() + ") již není v databázi.");
                MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, "1", "End");
                return 0;
            }

            IDataReader lDataRead = null;
            try
            {
                // This condition-based query is reused below to recheck that the prac_postup row
                // still exists.
                lSqlPrikaz = "SELECT platnost_od, platnost_do FROM prac_postup WHERE " + aData.Podminka;
                lDataRead = AlriDor.Data.SqlPrikaz.ExecuteReader(lSqlPrikaz, null);
                if (lDataRead.Read())
                {
                    lPlatnostPostupu_Od = AlriDor.Data.GetNullOrData.GetDateTime(lDataRead, "platnost_od");
                    lPlatnostPostupu_Do = AlriDor.Data.GetNullOrData.GetDateTime(lDataRead, "platnost_do");
                    aData.platnost.isPlatnost = true;
                    aData.platnost.platnost_od = lPlatnostPostupu_Od;
                    aData.platnost.platnost_do = lPlatnostPostupu_Do;
                    lResult = ArchivZprac.ZpracujPlatnost(lPlatnostPostupu_Od, lPlatnostPostupu_Do, aZpracovano, ref lExportOsCislo.Stav, out lDbarchZprac);
                    // hod_uvazek returns 2 right after the validity is stored, with no dbarch
                    // marking. The finally block still closes the reader.
                    if (aData.Polozky.Sloupec == "hod_uvazek")
                    {
                        aData.Tabulka = "prac_pom";
                        return 2; //jedna se o úvazek
                    }
                }
                else {
                    // A missing prac_postup row leads straight to marking the dbarch row with "1".
                    lResult = 1;
                    lDbarchZprac = "1"; //neplatny zaznam
                }
            }
            finally
            {
                if (lDataRead != null)
                {
                    if (!lDataRead.IsClosed)
                        lDataRead.Close();
                    lDataRead.Dispose();
                    lDataRead = null;
                }
            }

            // Result 0 leaves the dbarch row unmarked.
            if (lResult == 0) return 0;
            switch (lResult)
            {
                case 1:
                    break;
                case 2:
                    // A delete state skips sending, so lVetaMOMax stays empty and the row is
                    // marked with the flag from ZpracujPlatnost.
                    if (lExportOsCislo.Stav != ExportItemStav.Smazat)
                    {
                        #region nacteni dat do mimoradneho odmenovani z pm,ppv
                        lDataRead = null;
                        try
                        {
                            lDataRead = AlriDor.Data.SqlPrikaz.ExecuteReader(lSqlPrikaz, null);
                            if (lDataRead.Read())
                            {
                                // The recheck reader is closed and released before the variable is
                                // reused for the timer_data query.
                                lDataRead.Close(); lDataRead.Dispose(); lDataRead = null;
                                string _polozky = "'id_pracmist', 'hod_uvazek'";
                                // Reads timer_data items id_pracmist and hod_uvazek for this
                                // employment whose plati_od equals the prac_postup start date.
                                lSqlPrikaz = "SELECT timer_sez.polozka, timer_data.hodnota FROM timer_data, timer_sez WHERE timer_data.os_cislo = " + AlriDor.Data.SqlPrikaz.DecimalToDbString(aData.OsCislo) + " AND timer_data.cislo_pom = " + AlriDor.Data.SqlPrikaz.ShortToDbString(aData.Cislo_pom) + " AND timer_data.plati_od = " + AlriDor.Data.SqlPrikaz.DateTimeToString(lPlatnostPostupu_Od) + " AND timer_data.id = timer_sez.id AND timer_sez.polozka IN(" + _polozky + ")";
                                lDataRead = AlriDor.Data.SqlPrikaz.ExecuteReader(lSqlPrikaz, null);
                                // Each item is sent as its own prac_pom update: the old value
                                // comes from prac_pom, the new one from timer_data, and validity
                                // and change date are copied from aData. A result that is
                                // non-empty and not "OK" ends the loop.
                                while (lDataRead.Read())
                                {
                                    lBDataFound = true;
                                    lObject = AlriDor.Data.GetNullOrData.GetDbString(lDataRead, "polozka");
                                    string lPolozka = (lObject == System.DBNull.Value ? null : Convert.ToString(lObject).Trim());
                                    lObject = AlriDor.Data.GetNullOrData.GetDbString(lDataRead, "hodnota");
                                    string lHodnota = (lObject == System.DBNull.Value ? null : Convert.ToString(lObject).Trim());
                                    if (lPolozka == "id_pracmist" || lPolozka == "hod_uvazek")
                                    {
                                        lExportOsCislo.Tabulka = "prac_pom";
                                    }
                                    lExportOsCislo.OsCislo = aData.OsCislo;
                                    lExportOsCislo.Cislo_pom = aData.Cislo_pom;
                                    lExportOsCislo.Polozky = new ExportOsCisloItem();
                                    lExportOsCislo.Polozky.Stare = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(lExportOsCislo.OsCislo.Value, lExportOsCislo.Cislo_pom.Value, lPolozka);
                                    lExportOsCislo.Polozky.Nove = lHodnota;
                                    lExportOsCislo.Polozky.Vyznam = lPolozka;
                                    lExportOsCislo.Polozky.Sloupec = lPolozka;
                                    lExportOsCislo.platnost = new Platnost();
                                    lExportOsCislo.platnost.isPlatnost = aData.platnost.isPlatnost;
                                    lExportOsCislo.platnost.platnost_od = aData.platnost.platnost_od;
                                    lExportOsCislo.platnost.platnost_do = aData.platnost.platnost_do;
                                    lExportOsCislo.DatumZmeny = aData.DatumZmeny;
                                    // A Start audit entry is written for every item sent, while
                                    // the End entry is written once after the loop.
                                    MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, aZpracovano, "Start");
                                    RalnoRia lRalnoRia = new RalnoRia(aIdZaznamu);
                                    lVetaMOMax = lRalnoRia.ZpracujZaznam(lExportOsCislo);
                                    if (!String.IsNullOrEmpty(lVetaMOMax))
                                        if (!lVetaMOMax.Equals("OK"))
                                            break; //narazili jsme na CHYBU
                                }
                            }
                            // On success, finding no timer_data rows sets the flag to "1".
                            // Otherwise the flag from ZpracujPlatnost is kept.
                            if (String.IsNullOrEmpty(lVetaMOMax) || lVetaMOMax.Equals("OK"))
                            {
                                lDbarchZprac = lBDataFound ? lDbarchZprac : "1"; //neplatny zaznam
                                MiroRix.ZapisAuditDbarch(aIdZaznamu, aData, lDbarchZprac, "End");
                            }
                        }
                        finally
                        {
                            if (lDataRead != null)
                            {
                                if (!lDataRead.IsClosed)
                                    lDataRead.Close();
                                lDataRead.Dispose();
                                lDataRead = null;
                            }
                        }
                        #endregion 
                    }
                    break;
            }
            // Success or no send marks the row. An error throws with the dbarch id prefixed,
            // leaving the row unmarked; for example, id 42 with result "ERR" gives " dbarch[42]
            // ERR".
            if (String.IsNullOrEmpty(lVetaMOMax) || lVetaMOMax.Equals("OK"))
            {
                DbarchSetZprac(aIdZaznamu, lDbarchZprac); //neplatny zaznam
            }
            else
            {
                lVetaMOMax = " dbarch[" + aIdZaznamu.ToString() + "] " + lVetaMOMax;
                throw new Exception(lVetaMOMax);
            }

            // lReturn is never reassigned, so this path always returns 0.
            return lReturn;
        }


        #region Pro pracovní místa


        /// @brief Najdi platnost PM od systemizace
        /// @param[in]      aIdPracMist    PracMist.id_pracmist
        /// @param[ou]      aDatOd          Je vracena nejstarší platnost PM z datum_od SystemizacePodnik.
        /// @param[ou]      aDatDo          Platnost systemizace
        public static void PlatnostPM(int aIdPracMist, out DateTime? aDatOd, out DateTime? aDatDo)
        {
            // Both outputs stay null when no row matches.
            aDatOd = null;
            aDatDo = null;
            DateTime? l_datOd, l_datDo;
            String lDt = AlriDor.Data.SqlPrikaz.DateTimeToString(DateTime.Today.Date);
            // Joins the workplace to its non-proposal systemizations (navrh = 0) whose enterprise
            // validity covers today, with null bounds treated as open.
            String lSql = "SELECT S.datum_od, S.datum_do, X.datum_od, X.datum_do FROM prac_mist P, systemizace S, systemiz_podnik X WHERE P.id_pracmist = " + aIdPracMist + " AND X.navrh = 0 AND X.id_systemizace = S.id_systemizace AND S.id_pracmist = P.id_pracmist AND ((X.datum_od <= " + lDt + " OR X.datum_od IS NULL) AND (X.datum_do >= " + lDt + " OR X.datum_do IS NULL))";
            IDataReader lDataRead = null;
            try
            {
                lDataRead = AlriDor.Data.SqlPrikaz.ExecuteReader(lSql, null);
                // Each row overwrites the outputs, so the last row's S.datum_do wins.
                while (lDataRead.Read())
                {
                    l_datOd = AlriDor.Data.GetNullOrData.GetDateTime(lDataRead, 0);
                    l_datDo = AlriDor.Data.GetNullOrData.GetDateTime(lDataRead, 1);
                    AlriDor.Data.GetNullOrData.GetDateTime(lDataRead, 2);
                    AlriDor.Data.GetNullOrData.GetDateTime(lDataRead, 3);
                    aDatOd = l_datOd;
                    aDatDo = l_datDo;
                    // The start is replaced by the earliest datum_od over all non-proposal
                    // systemizations of the workplace, with no date filter. A null result throws.
                    aDatOd = MinPMOdFromSystemizace(aIdPracMist);
                    if (!aDatOd.HasValue)
                        throw new Exception("Datum vzniku pracovního místa nemůže být NULL!");
                }
            }
            finally
            {
                if (lDataRead != null)
                {
                    if (!lDataRead.IsClosed)
                        lDataRead.Close();
                    lDataRead.Dispose();
                    lDataRead = null;
                }
            }
        }

        /// @brief Najdi platnost zařazení PPV na PM od data zařazení a uvolnení
        /// @param[in]      a_OsCislo    Osobni cislo/PPV
        /// @param[in]      a_CisloPom   Cislo pomeru/PPV
        /// @param[in]      a_id_pracmist  Cislo PM z prac_mist
        /// @param[ou]      aDatOd          Je vrácen nejstarší platnost PM z datum_od, datum_nastupu od systemizace_podnik.
        /// @param[out]      aDatDo          Platnost
        public static void GetPlatnostZarazeniPPVnaPM(decimal aOsCislo, short aCisloPom, int aIdPracMist, out DateTime? aDatOd, out DateTime? aDatDo)
        {
            DateTime? l_datNastup = null;
            DateTime? l_datUvolneni = null;
            DateTime? lPMDatOd;
            DateTime? lPMDatDo;
            // Loads the workplace interval first, so its exception can abort before any employment
            // data is read.
            PlatnostPM(aIdPracMist, out lPMDatOd, out lPMDatDo);

            string l_datum = null;
            l_datum = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, "datum_nastupu");
            if (l_datum == null)
                l_datNastup = null;
            else
                l_datNastup = Convert.ToDateTime(l_datum);

            l_datum = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, "datum_ukonc");
            if (l_datum == null)
                l_datUvolneni = null;
            else
                l_datUvolneni = Convert.ToDateTime(l_datum);

            // The start is moved to the workplace start when that is later; for example, entry on
            // day 5 with the workplace from day 12 gives day 12. A null on either side compares as
            // false and leaves the entry date unchanged.
            if (l_datNastup < lPMDatOd)
            {
                l_datNastup = lPMDatOd;
            }
            
            // The end takes the earlier of the employment end and the workplace end. An open
            // employment end takes the workplace end.
            if (lPMDatDo != null)
            {
                if (l_datUvolneni == null)
                {
                    l_datUvolneni = lPMDatDo;
                }
                else if (lPMDatDo < l_datUvolneni)
                {
                    l_datUvolneni = lPMDatDo;
                }
            }

            aDatOd = l_datNastup;
            aDatDo = l_datUvolneni;

        }

        /// @brief Najdi platnost zařazení PPV na PM od data zařazení a uvolnení, při zadané platnosti PM a pracovního postupu
        /// @param[in]      a_OsCislo    Osobni cislo/PPV
        /// @param[in]      a_CisloPom   Cislo pomeru/PPV
        /// @param[in]      a_id_pracmist  Cislo PM z prac_mist
        /// @param[in]      p_Platnost pracovní postup
        /// @param[ou]      aDatOd          Začátek platnosti komunikovaných výmdělků
        /// @param[out]      aDatDo             Platnost 
        public static void GetPlatnostZarazeniPPVnaPM(decimal aOsCislo, short aCisloPom, int aIdPracMist, Platnost aPlatnost, out DateTime? aDatOd, out DateTime? aDatDo)
        {   // bug 15201 TP-NEXT
            Platnost l_return, l_PP, l_PM;
            // The workplace must be in the systemization tree, or the method throws with the
            // workplace number.
            if (!BelnoTro.ZdrojZprac.IsPracMistFromSystemizace(aIdPracMist, true))
            {
                string l_cislo_pm = new AlriDor.PracovniMista.PracMisto(aIdPracMist).Cislo; 
                throw new Exception("Nelze určit platnost zařazení PPV na pracovní místo. Pracovní místo <" + l_cislo_pm + 
                    "> není vloženo do systemizačního stromu nebo v něm není platné!");
            }
            l_return = new Platnost();
            l_PP = new Platnost();
            l_PM = new Platnost();
            String l_datum = null;
            l_datum = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, "datum_nastupu");
            if (l_datum == null)
                l_PP.platnost_od = null;
            else
                l_PP.platnost_od = Convert.ToDateTime(l_datum);

            l_datum = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, "datum_ukonc");
            if (l_datum == null)
                l_PP.platnost_do = null;
            else
                l_PP.platnost_do = Convert.ToDateTime(l_datum);

            // Intersects the employment interval with the workplace interval, then with aPlatnost
            // when its isPlatnost is set. Every from-date must be non-null or PrunikPlatnosti
            // throws.
            PlatnostPM(aIdPracMist, out l_PM.platnost_od, out l_PM.platnost_do);
            l_return = PrunikPlatnosti(l_PP, l_PM);
            if (aPlatnost.isPlatnost)
                l_return = PrunikPlatnosti(l_return, aPlatnost);
        
            aDatOd = l_return.platnost_od;
            aDatDo = l_return.platnost_do;        
        }



        /// <summary>
        /// Returns the later start and the earlier end, where a null end means open. Both starts
        /// are required.
        /// </summary>
        private static Platnost PrunikPlatnosti(Platnost aInt_1, Platnost aInt_2)
        {
            Platnost l_return = new Platnost();

            if (!aInt_1.platnost_od.HasValue || !aInt_2.platnost_od.HasValue)
                throw new Exception("Datum začátku platnosti PM, PPV, PracPostup nemůže být NULL!");
            // Throws when the interval that starts no later than the other has an end before the
            // other's start.
            if ((aInt_1.platnost_do.HasValue || aInt_2.platnost_do.HasValue) && (aInt_1.platnost_od <= aInt_2.platnost_od && (aInt_1.platnost_do < aInt_2.platnost_od && aInt_1.platnost_do != null)) || (aInt_2.platnost_od <= aInt_1.platnost_od && (aInt_2.platnost_do < aInt_1.platnost_od && aInt_2.platnost_do != null)))
                throw new Exception("Mezi intervaly platnosti PM, PPV a PracPostup musí existovat průnik");
            // For example, [day 1, day 20] and [day 10, open] give [day 10, day 20].
            l_return.platnost_od = aInt_1.platnost_od;
            l_return.platnost_do = aInt_1.platnost_do;
            if (l_return.platnost_od < aInt_2.platnost_od)
            {
                l_return.platnost_od = aInt_2.platnost_od;
            }
            if (aInt_2.platnost_do != null)
            {
                if (l_return.platnost_do == null)
                {
                    l_return.platnost_do = aInt_2.platnost_do;
                }
                else if (l_return.platnost_do > aInt_2.platnost_do)
                {
                    l_return.platnost_do = aInt_2.platnost_do;
                }
            }
            return l_return;

        }

        private static DateTime? MinPMOdFromSystemizace(int aIdPracMist)
        {
            // Null when the workplace has no non-proposal systemization.
            return AlriDor.Data.SqlPrikaz.ExecuteScalarDateTime("SELECT min(X.datum_od) FROM systemizace S, systemiz_podnik X WHERE S.id_pracmist = " + aIdPracMist + " AND X.navrh = 0 AND X.id_systemizace = S.id_systemizace");
        }

        /// @brief Vrať true pokud id pm je číslo pm 999999
        /// Pro id pracovního místa identifikuje pracovní místo <999999> se kterým není naloženo při systemizaci.
        /// @brief Administrativní výpomoci se střediskem které si udržují jiný soc. status, a při exportu nebo importu do mezd
        /// platí platné středisko.
        /// 
        /// @param[in]      aIdPracMist  ID PM
        public static bool isAdministrativniVypomoc(int aIdPracMist)
        {
            bool lReturn = false;
            // Loads the workplace just to compare its number with "999999".
            if (new AlriDor.PracovniMista.PracMisto(aIdPracMist).Cislo == "999999")
            {
                lReturn = true;
            }
            return lReturn;
        }

        public static bool isAdministrativniVypomoc(decimal aOsCislo, short aCisloPom)
        {
            bool lReturn = false;
            // A missing id_pracmist in prac_pom gives false.
            string lID = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, "id_pracmist");
            if (lID != null)
                lReturn = isAdministrativniVypomoc(Convert.ToInt32(lID));
            return lReturn;
        }

        /// @brief Vrať true pokud id pm je číslo "0"
        ///
        /// Pro id pracovního místa identifikuje pracovní místo <0> se kterým není naloženo při systemizaci.
        /// 
        /// @param[in]      aIdPracMist  ID PM
        public static bool IsPMNespecifikovano(int aIdPracMist)
        {
            bool lReturn = false;
            if (new AlriDor.PracovniMista.PracMisto(aIdPracMist).Cislo == "0")
            {
                lReturn = true;
            }
            return lReturn;
        }

        public static bool IsPMNespecifikovano(decimal aOsCislo, short aCisloPom)
        {
            bool lReturn = false;
            string lID = BelnoTro.ZdrojZprac.GetHodnotaFromPracPom(aOsCislo, aCisloPom, "id_pracmist");
            // A null or empty id_pracmist gives false without loading a workplace.
            if (!String.IsNullOrEmpty(lID))
                lReturn = IsPMNespecifikovano(Convert.ToInt32(lID));
            return lReturn;
        }

        /// @brief Najdi id vedoucího PM u krajských systemizací
        public Int32? IDVedoucihoPM(int aIdPracMist, string aStredisko)
        {
            // Returns the workplace found through the superior chain. For a leading workplace, a
            // superior in the same centre is resolved recursively first. The current workplace is
            // taken if anyone is active on it. A non-leading workplace, or one with nobody active,
            // is resolved through its superior instead, and a missing superior yields null.
            int lIdPracMist = aIdPracMist;
            Int32? lIdVedouciho = null;
            bool lIsVedouci=false;
            Int32? lIdPracMistZastupce=null; //id pm zastupce
            Int32 lPocetAktivnich = 0;

            BelnoTro.Zamestnanec o = new BelnoTro.Zamestnanec();
            BelnoTro.Systemizace angazma = new BelnoTro.Systemizace();
            lIsVedouci = BelnoTro.ZdrojZprac.JeVedouciMisto(aIdPracMist);
            if (lIsVedouci)
            {
                // The superior is cast from Int32? without a check, so a leading workplace with no
                // superior throws InvalidOperationException.
                lIdVedouciho = angazma.IDNadrizPM(lIdPracMist);
                String l_key_org_line = BelnoTro.ZdrojZprac.StrediskoFromPracMistAtrib((int)lIdVedouciho);
                if (aStredisko == l_key_org_line)
                {
                    lIdPracMistZastupce = IDVedoucihoPM((int)lIdVedouciho, aStredisko);
                    if (lIdPracMistZastupce != null)
                        lIdPracMist = (int)lIdPracMistZastupce;
                }


                List<ServiceUtils.ServiceSource.MIVARIX_CORE.StructPracPom> plist = ServiceUtils.ServiceSource.MIVARIX_CORE.CoreDataContract.GetPracPom(lIdPracMist, false);
                lPocetAktivnich = plist.Count;
                if (lPocetAktivnich > 0)
                {
                    lIdPracMistZastupce = lIdPracMist;
                }
                String l_mnozina = "";
                // Exclusion of ill employees and those on post-maternity leave runs only with two
                // or more actives. A single active employee counts without those checks.
                if (lPocetAktivnich > 1)
                {
                    foreach (ServiceUtils.ServiceSource.MIVARIX_CORE.StructPracPom p in plist)
                    {
                        if (BelnoTro.ZdrojZprac.JeNemoc(p.OsCislo, DateTime.Today))
                        {
                            lPocetAktivnich--;
                            continue;
                        }
                        else if (BelnoTro.ZdrojZprac.JeDovolenaPoMaterske(p.OsCislo, null, DateTime.Today))
                        {
                            lPocetAktivnich--;
                            continue;
                        }
                        else
                        {
                            if (l_mnozina.Length > 0) l_mnozina += ", ";
                            l_mnozina += p.OsCislo.ToString();
                        }

                    }
                    // The message lists the remaining personal numbers but names the workplace
                    // passed in, not the current one.
                    if (lPocetAktivnich > 1)
                    {
                        AlriDor.PracovniMista.PracMisto l_pm = new AlriDor.PracovniMista.PracMisto(aIdPracMist);
                        throw new BelnoTro.wcfException("V aplikaci 'PeltaTix' je přiřazeno více zaměstnanců (" + l_mnozina + ") k pracovnímu místu: " + l_pm.Cislo);
                    }

                }

            }
            // Also reached by a leading workplace with nobody active. A found superior then
            // replaces any earlier result with its own recursive result.
            if ((!lIsVedouci) || lPocetAktivnich == 0)
            {
                lIdVedouciho = angazma.IDNadrizPM(lIdPracMist);
                if (lIdVedouciho != null)
                {
                    lIdPracMistZastupce = IDVedoucihoPM((int)lIdVedouciho, aStredisko);
                }
            }

            return lIdPracMistZastupce;
        }

        /// @brief Vrať kod vedene organizacni jednotky
        public string KodVedeneOJ(int aIdPracMist, string aStredisko)
        {
            String lKodOJ = "";

            // Non-leading workplaces return an empty string without climbing the chain.
            if (!BelnoTro.ZdrojZprac.JeVedouciMisto(aIdPracMist))
                return lKodOJ;

            Int32? ldIDVedouciho =  IDVedoucihoPM(aIdPracMist, aStredisko);
            // The centre code is returned only when the chain resolves back to the same workplace,
            // for example when someone is active on it and no same-centre superior overrides it.
            if (ldIDVedouciho!=null && aIdPracMist == (int)ldIDVedouciho)
                lKodOJ = aStredisko;
                
            return lKodOJ; 
        }


        #endregion
    }
}
