/*
 * Loads the report rows for one period from twelve pt_s_* tables and marks which rows the current
 * user may edit. GetData builds one UNION query whose branches share a single column layout, runs
 * it with bound parameters, and keeps only rows whose personal number passes the
 * Globals.RadkovePrava check. Each kept row becomes a PTSestavaItem, and its bgcolor is parsed
 * from a per-user mark string stored in the row. After the reader is closed, a second pass sets
 * povoledit from the user's roles, the superuser flag and the row's sys_stav. Any failure is
 * rethrown as one wrapped Exception.
 */
using ExpressionEvaluator;
using AlriDor.Data;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace AlriDor.ZakSpec.OdmenyJalritor
{
  /// <summary>
  /// Holds no fields, so every call queries the database anew and returns a fresh list.
  /// </summary>
  public class PTDataProSestavu
  {


    /// <summary>
    /// Z výsledku je třeba odstranit pracovníky na které nemám právo
    /// </summary>
    /// <summary>
    /// Všechny řádky období, bez filtru kategorií a střediska.
    /// </summary>
    public List<PTSestavaItem> GetData(DateTime obdobi)
    {
      // Passing null for all four filters makes the local clause builder add no category or centre
      // condition. The result is then limited only by the date, potvrzeno=1 and row rights.
      return GetData(obdobi, null, null, null, null);
    }

    /// <summary>
    /// red, stred, zam and pt filter kat_red, kmen_str, kat_zam and kat_pt of every branch table,
    /// and null or empty means no filter on that column. Returns an empty list when nothing matches
    /// or passes row rights. The check for today's valid employment still runs after an empty query
    /// and can throw.
    /// </summary>
    public List<PTSestavaItem> GetData(DateTime obdobi, string red, string stred, string zam, string pt)
    {
      // Builds the FROM/JOIN/WHERE tail for one branch table. Only the table name is concatenated
      // into the text, and filter values go in as @aRed, @aStred, @aZam and @aPt placeholders.
      // Example: sTable "pt_s_vo", aRed "X" and the rest null give "... where datum=@obdobi and
      // potvrzeno=1 and pt_s_vo.kat_red=@aRed".
      string _poznamkaAInnerJoin(string sTable, string aRed, string aStred, string aZam, string aPt)
      {
        // Branch rows are matched to prac_pom on both os_cislo and cislo_pom, then to pracovnici,
        // then to stred through the employee's own kmen_str. The joins are inner, so a row missing
        // in any of these tables is dropped.
        string join = " from " + sTable + " inner join prac_pom R on R.os_cislo = " + sTable + ".os_cislo and R.cislo_pom = " + sTable + ".cislo_pom  inner join pracovnici P on R.os_cislo = P.os_cislo  inner join stred S on P.kmen_str=S.str  where datum=@obdobi and  potvrzeno=1 ";
        // The filters test the branch table's own kat_* and kmen_str columns, not the employee
        // record used in the stred join.
        if (!string.IsNullOrEmpty(aRed)) join = join + " and " + sTable + ".kat_red=@aRed";
        if (!string.IsNullOrEmpty(aStred)) join = join + " and " + sTable + ".kmen_str=@aStred";
        if (!string.IsNullOrEmpty(aZam)) join = join + " and " + sTable + ".kat_zam=@aZam";
        if (!string.IsNullOrEmpty(aPt)) join = join + " and " + sTable + ".kat_pt=@aPt";
        return join;
      }

      var user = Globals.User;
      List<AlriDor.ZakSpec.OdmenyJalritor.PTSestavaItem> data = new List<PTSestavaItem>();

      // All twelve branches must keep exactly the same column count and order, because the loop
      // below reads by position. The positions are: 0-1 names, 2 os_cislo, 15-45 amounts, hours,
      // dates and osoh_info, 46 sablona, 47 datum_ukonc, 48 oznaceno, 49 poznamkampt, 50-52
      // categories, 53 osohkorekce, 54 sablonakey, 55 stred name, 56 parafa, 57 premie. A column
      // that a template lacks is filled with null in its slot. UNION merges fully identical rows,
      // and with no ORDER BY the row order is left to the database.
      var sql = @"select
                          P.prijmeni,P.jmeno,
                          P.os_cislo,pt_s_ic.cislo_pom,pt_s_ic.prac_str,pt_s_ic.kmen_str, pt_s_ic.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava, priplateksvatek,    priplateksvateksobota,    priplateksone,           null,          prispevekopo,           null,                null,               aktivitacastka,     odmenysobotacastka,inventury,  null,               premiekorekce,    mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_ic.datum_nastupu,garancedatdo,garancedopocet, null, aktivitahodiny, odmenysobotahodiny, osoh_info, 'IC' as sablona,
                          R.datum_ukonc,  pt_s_ic.oznaceno, pt_s_ic.poznamkampt, pt_s_ic.kat_red, pt_s_ic.kat_zam, pt_s_ic.kat_pt, osohkorekce,
                          'ic' as sablonakey, S.nazev, pt_s_ic.parafa, pt_s_ic.premie " + _poznamkaAInnerJoin("pt_s_ic", red, stred, zam, pt) + @"
                    union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_is.cislo_pom,pt_s_is.prac_str,pt_s_is.kmen_str,pt_s_is.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,           null,                  null,               null,               null,               null,               inventury,  ciloveodmeny,       premiekorekce,      mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_is.datum_nastupu,garancedatdo,garancedopocet, null, null, null, osoh_info, 'IS' as sablona,
                          R.datum_ukonc,  pt_s_is.oznaceno, pt_s_is.poznamkampt, pt_s_is.kat_red, pt_s_is.kat_zam, pt_s_is.kat_pt, osohkorekce,
                          'is' as sablonakey, S.nazev, pt_s_is.parafa, pt_s_is.premie" + _poznamkaAInnerJoin("pt_s_is", red, stred, zam, pt) + @"
                    union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_ks.cislo_pom,pt_s_ks.prac_str,pt_s_ks.kmen_str,pt_s_ks.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,           null,                  null,               null,               null,               odmenysobotacastka, inventury,  null,               null,               mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_ks.datum_nastupu,garancedatdo,garancedopocet, null, null, odmenysobotahodiny, osoh_info, 'KS' as sablona,
                          R.datum_ukonc, pt_s_ks.oznaceno, pt_s_ks.poznamkampt, pt_s_ks.kat_red, pt_s_ks.kat_zam, pt_s_ks.kat_pt, osohkorekce,
                          'ks' as sablonakey, S.nazev, pt_s_ks.parafa, null" + _poznamkaAInnerJoin("pt_s_ks", red, stred, zam, pt) + @"
                    union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_orr_ror.cislo_pom,pt_s_orr_ror.prac_str,pt_s_orr_ror.kmen_str,pt_s_orr_ror.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,           null,                  null,               null,               null,               null,               inventury,  ciloveodmeny,       premiekorekce,      mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_orr_ror.datum_nastupu,garancedatdo,garancedopocet, null, null, null, osoh_info, 'ORR_ROR' as sablona,
                          R.datum_ukonc, pt_s_orr_ror.oznaceno, pt_s_orr_ror.poznamkampt, pt_s_orr_ror.kat_red, pt_s_orr_ror.kat_zam, pt_s_orr_ror.kat_pt, osohkorekce,
                          'orr_ror' as sablonakey, S.nazev, pt_s_orr_ror.parafa, pt_s_orr_ror.premie " + _poznamkaAInnerJoin("pt_s_orr_ror", red, stred, zam, pt) + @"
                    union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_oz.cislo_pom,pt_s_oz.prac_str,pt_s_oz.kmen_str,pt_s_oz.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,           null,                  null,               null,               null,               null,               inventury,  ciloveodmeny,       premiekorekce,      mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_oz.datum_nastupu,garancedatdo,garancedopocet, null, null, null, osoh_info, 'OZ' as sablona,
                          R.datum_ukonc, pt_s_oz.oznaceno, pt_s_oz.poznamkampt, pt_s_oz.kat_red, pt_s_oz.kat_zam, pt_s_oz.kat_pt, osohkorekce,
                          'oz' as sablonakey, S.nazev, pt_s_oz.parafa, pt_s_oz.premie " + _poznamkaAInnerJoin("pt_s_oz", red, stred, zam, pt) + @"
                  union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_produkt.cislo_pom,pt_s_produkt.prac_str,pt_s_produkt.kmen_str,pt_s_produkt.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,           null,                  null,               null,               null,               null,               inventury,  ciloveodmeny,       premiekorekce,      mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_produkt.datum_nastupu,garancedatdo,garancedopocet, null, null, null, osoh_info, 'Produkt' as sablona,
                          R.datum_ukonc, pt_s_produkt.oznaceno, pt_s_produkt.poznamkampt, pt_s_produkt.kat_red, pt_s_produkt.kat_zam, pt_s_produkt.kat_pt, osohkorekce,
                          'produkt' as sablonakey, S.nazev, pt_s_produkt.parafa, pt_s_produkt.premie " + _poznamkaAInnerJoin("pt_s_produkt", red, stred, zam, pt) + @"
                  union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_projekt.cislo_pom,pt_s_projekt.prac_str,pt_s_projekt.kmen_str,pt_s_projekt.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,           null,                  null,               null,               null,               null,               inventury,  ciloveodmeny,       premiekorekce,      mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_projekt.datum_nastupu,garancedatdo,garancedopocet,null, null, null, osoh_info, 'Projekt' as sablona,
                          R.datum_ukonc, pt_s_projekt.oznaceno, pt_s_projekt.poznamkampt, pt_s_projekt.kat_red, pt_s_projekt.kat_zam, pt_s_projekt.kat_pt, osohkorekce,
                          'projekt' as sablonakey, S.nazev, pt_s_projekt.parafa, pt_s_projekt.premie " + _poznamkaAInnerJoin("pt_s_projekt", red, stred, zam, pt) + @"
                  union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_ridici.cislo_pom,pt_s_ridici.prac_str,pt_s_ridici.kmen_str,pt_s_ridici.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,    priplateknoc,   prispevekopo,    priplatekodbornost, priplatekvernostni, aktivitacastka,     odmenysobotacastka, inventury,  null,               null,               mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_ridici.datum_nastupu,garancedatdo,garancedopocet,null, aktivitahodiny, odmenysobotahodiny, osoh_info, 'Řidiči' as sablona,
                          R.datum_ukonc, pt_s_ridici.oznaceno, pt_s_ridici.poznamkampt, pt_s_ridici.kat_red, pt_s_ridici.kat_zam, pt_s_ridici.kat_pt, osohkorekce,
                          'ridici' as sablonakey, S.nazev, pt_s_ridici.parafa, null" + _poznamkaAInnerJoin("pt_s_ridici", red, stred, zam, pt) + @"
                  union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_rmks.cislo_pom,pt_s_rmks.prac_str,pt_s_rmks.kmen_str,pt_s_rmks.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,           null,                  null,               null,               aktivitacastka,     null,               inventury,  null,               premiekorekce,      mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_rmks.datum_nastupu,garancedatdo,garancedopocet, null, aktivitahodiny, null, osoh_info, 'RMKS' as sablona,
                          R.datum_ukonc, pt_s_rmks.oznaceno, pt_s_rmks.poznamkampt, pt_s_rmks.kat_red, pt_s_rmks.kat_zam, pt_s_rmks.kat_pt, osohkorekce,
                          'rmks' as sablonakey, S.nazev, pt_s_rmks.parafa, pt_s_rmks.premie " + _poznamkaAInnerJoin("pt_s_rmks", red, stred, zam, pt) + @"
                    union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_sklad.cislo_pom,pt_s_sklad.prac_str,pt_s_sklad.kmen_str,pt_s_sklad.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  osohporadek,    priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,    priplateknoc,   prispevekopo,   priplatekodbornost, priplatekvernostni, aktivitacastka,     odmenysobotacastka, inventury,  null,               null,               mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_sklad.datum_nastupu,garancedatdo,garancedopocet, null, aktivitahodiny, odmenysobotahodiny, osoh_info, 'Sklad' as sablona,
                          R.datum_ukonc, pt_s_sklad.oznaceno, pt_s_sklad.poznamkampt, pt_s_sklad.kat_red, pt_s_sklad.kat_zam, pt_s_sklad.kat_pt, osohkorekce,
                          'sklad' as sablonakey, S.nazev, pt_s_sklad.parafa, null" + _poznamkaAInnerJoin("pt_s_sklad", red, stred, zam, pt) + @"
                  union
                        select
                          P.prijmeni, P.jmeno, P.os_cislo,pt_s_thp.cislo_pom,pt_s_thp.prac_str,pt_s_thp.kmen_str,pt_s_thp.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,    prispevekopo,                 null,               null,               aktivitacastka,     null,               inventury,  null,               null,               mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_thp.datum_nastupu,garancedatdo,garancedopocet, odmenynabidkove, aktivitahodiny, null, osoh_info, 'THP' as sablona,
                          R.datum_ukonc,pt_s_thp.oznaceno, pt_s_thp.poznamkampt, pt_s_thp.kat_red, pt_s_thp.kat_zam, pt_s_thp.kat_pt, osohkorekce,
                          'thp' as sablonakey, S.nazev, pt_s_thp.parafa, null" + _poznamkaAInnerJoin("pt_s_thp", red, stred, zam, pt) + @"
                   union
                        select P.prijmeni, P.jmeno, P.os_cislo,pt_s_vo.cislo_pom,pt_s_vo.prac_str,pt_s_vo.kmen_str,pt_s_vo.id_pracmist,naz_pracmist,id_poz,stav,stav_text,sys_stav,adresat,oznam,faze,
                          zakladnimzda,osohsmlouva,osohvypocteny,osohsrazky,  null,           priplatekdoprava,   priplateksvatek,    priplateksvateksobota,    priplateksone,           null,     prispevekopo,                null,               null,               null,               odmenysobotacastka, inventury,  null,               premiekorekce,      mimorodmena340a,mimorodmena340b,mimorodmenacelkem,hrubamzdacelkem,hrubamzdafinal,garancecastka,pt_s_vo.datum_nastupu,garancedatdo,garancedopocet, null, null, odmenysobotahodiny, osoh_info, 'VO' as sablona,
                          R.datum_ukonc, pt_s_vo.oznaceno, pt_s_vo.poznamkampt, pt_s_vo.kat_red, pt_s_vo.kat_zam, pt_s_vo.kat_pt, osohkorekce,
                          'vo' as sablonakey, S.nazev, pt_s_vo.parafa, pt_s_vo.premie " + _poznamkaAInnerJoin("pt_s_vo", red, stred, zam, pt);

      // All five parameters are bound even when their clause was not added, in which case the SQL
      // simply does not reference them. obdobi is bound as DbType.Date and compared with =, so
      // only rows stored under exactly that date match.
      AlriDor.Data.ParametryPrikazu p = new ParametryPrikazu();
      p.Add(new VelmeZo("obdobi", DbType.Date, obdobi));
      p.Add(new VelmeZoString("aRed", red));
      p.Add(new VelmeZoString("aStred", stred));
      p.Add(new VelmeZoString("aZam", zam));
      p.Add(new VelmeZoString("aPt", pt));

      sql = sql.MinifySql();
      try
      {

        // The reader is disposed before the editability pass, so the second loop works only on the
        // collected list.
        using (IDataReader dr = AlriDor.Data.SqlPrikaz.ExecuteReader(sql, p))
        {
          while (dr.Read())
          {
            // The personal number at position 2 is read first, because the row-rights check needs
            // it before the item is built.
            decimal os_cislo_from_db = GetNullOrData.GetDecimal(dr, 2, 0);
            // Rows for which Globals.RadkovePrava.OsCislo returns false are skipped entirely, and
            // they never reach the list or the editability pass.
            if (Globals.RadkovePrava.OsCislo(os_cislo_from_db))
            {
              AlriDor.ZakSpec.OdmenyJalritor.PTSestavaItem item = new PTSestavaItem();
              // sablona at position 46 is the branch's display label, e.g. 'Řidiči' for
              // pt_s_ridici. sablonakey at 54 is its lower-case ASCII key, e.g. 'ridici'.
              item.sablona = GetNullOrData.GetString(dr, 46);
              item.prijmeni = GetNullOrData.GetString(dr, 0).SafeTrim();
              item.jmeno = GetNullOrData.GetString(dr, 1).SafeTrim();
              item.os_cislo = os_cislo_from_db;
              item.cislo_pom = GetNullOrData.GetInt16(dr, 3, 0);
              // Joins the branch's kmen_str with the stred name found through the employee's
              // kmen_str. Example: '0150' and 'Sklad' give '0150 Sklad'.
              item.kmen_str = GetNullOrData.GetString(dr, 5).SafeTrim() + " " + GetNullOrData.GetString(dr, 55).Trim();
              item.naz_pracmist = GetNullOrData.GetString(dr, 7).SafeTrim();
              item.id_poz = GetNullOrData.GetInt32(dr, 8, 0);
              item.stav = GetNullOrData.GetString(dr, 9).SafeTrim();
              item.stav_text = GetNullOrData.GetString(dr, 10).SafeTrim();
              item.sys_stav = GetNullOrData.GetString(dr, 11).SafeTrim();
              item.adresat = GetNullOrData.GetString(dr, 12).SafeTrim();
              item.oznam = GetNullOrData.GetString(dr, 13).SafeTrim();
              item.faze = GetNullOrData.GetInt16(dr, 14, 0);
              item.zakladnimzda = GetNullOrData.GetDecimal(dr, 15);
              item.osohsmlouva = GetNullOrData.GetDecimal(dr, 16);
              item.osohvypocteny = GetNullOrData.GetDecimal(dr, 17);
              item.osohsrazky = GetNullOrData.GetDecimal(dr, 18);
              // Position 19 holds osohporadek only in the pt_s_sklad branch. Every other branch
              // supplies null there, so the property stays null for them.
              item.osohporadek = GetNullOrData.GetDecimal(dr, 19);
              item.priplatekdoprava = GetNullOrData.GetDecimal(dr, 20);
              item.priplateksvatek = GetNullOrData.GetDecimal(dr, 21);
              item.priplateksone = GetNullOrData.GetDecimal(dr, 23);
              item.priplateknoc = GetNullOrData.GetDecimal(dr, 24);
              item.prispevekopo = GetNullOrData.GetDecimal(dr, 25);
              item.priplatekodbornost = GetNullOrData.GetDecimal(dr, 26);
              item.priplatekvernostni = GetNullOrData.GetDecimal(dr, 27);
              item.aktivitacastka = GetNullOrData.GetDecimal(dr, 28);
              item.odmenysobotacastka = GetNullOrData.GetDecimal(dr, 29);
              item.inventury = GetNullOrData.GetDecimal(dr, 30);
              item.ciloveodmeny = GetNullOrData.GetDecimal(dr, 31);
              item.premiekorekce = GetNullOrData.GetDecimal(dr, 32);
              item.mimorodmena340a = GetNullOrData.GetDecimal(dr, 33);
              item.mimorodmena340b = GetNullOrData.GetDecimal(dr, 34);
              item.mimorodmenacelkem = GetNullOrData.GetDecimal(dr, 35);
              // hrubamzdacelkem is a non-nullable decimal on the item, hence the extra 0 argument,
              // as for os_cislo and cislo_pom.
              item.hrubamzdacelkem = GetNullOrData.GetDecimal(dr, 36, 0);
              item.garancecastka = GetNullOrData.GetDecimal(dr, 38);
              // datum_nastupu is non-nullable too and gets default(DateTime), i.e.
              // DateTime.MinValue, as its fallback.
              item.datum_nastupu = GetNullOrData.GetDateTime(dr, 39, default(DateTime));
              item.garancedatdo = GetNullOrData.GetDateTime(dr, 40);
              item.garancedopocet = GetNullOrData.GetDecimal(dr, 41);
              // odmenynabidkove is selected only by the pt_s_thp branch, and every other branch
              // puts null at position 42.
              item.odmenynabidkove = GetNullOrData.GetDecimal(dr, 42);
              item.aktivitahodiny = GetNullOrData.GetDecimal(dr, 43);
              item.odmenysobotahodiny = GetNullOrData.GetDecimal(dr, 44);
              item.osoh_info = GetNullOrData.GetString(dr, 45);
              item.datum_ukonc = GetNullOrData.GetDateTime(dr, 47);
              // poznamkapt is read from position 48, the branch's oznaceno column, and is the text
              // parsed below for bgcolor. Missing values become an empty string, so the parse
              // block is skipped for them.
              string poznamkapt = GetNullOrData.GetString(dr, 48, "").Trim();
              item.poznamkampt = GetNullOrData.GetString(dr, 49, "").Trim();
              item.kat_red = GetNullOrData.GetString(dr, 50, "").Trim();
              item.kat_zam = GetNullOrData.GetString(dr, 51, "").Trim();
              item.kat_pt = GetNullOrData.GetString(dr, 52, "").Trim();
              item.osohkorekce = GetNullOrData.GetDecimal(dr, 53);
              item.sablonakey = GetNullOrData.GetString(dr, 54).Trim();
              item.parafa = GetNullOrData.GetString(dr, 56, "").Trim();
              item.premie = GetNullOrData.GetDecimal(dr, 57);

              // Only rows with a non-empty mark string can get a bgcolor; all others keep null.
              if (poznamkapt.Length > 0)
              {
                //Musíme zkontrolovat, že je v poznámce evidován můj stav
                //Musíme rozdělit poznámky na jednotlivé dle separátoru (čárka) a potom podle '='
                string[] poznamky_radky = poznamkapt.Split(',').ToList().ToArray();
                // The expected format is comma-separated os_cislo=value pairs. Example:
                // '101=A,205=B' with Globals.OsCisloAktUser 205 splits into '101=A' and '205=B'.
                // Key 101 does not match, 205 does, so bgcolor becomes 'B'. If no key matches,
                // color stays null.
                string color = null;
                foreach (string radek in poznamky_radky)
                {
                  // Splitting on '=' yields the key and the value. A matching pair with no '=' has
                  // no element 1, and indexing it throws.
                  string[] poznamky_radek = radek.Split('=').ToArray();
                  string key = poznamky_radek[0];
                  // Keys are parsed with Convert.ToDecimal in the current culture, so a
                  // non-numeric or empty key throws FormatException. The outer catch wraps that,
                  // and one bad mark string aborts the whole load. The comparison uses the
                  // logged-in user, not the OsCisloAktUserNeboZastupovany used later for roles.
                  if (Convert.ToDecimal(key) == Globals.OsCisloAktUser) //máme shodu?
                  {
                    // The value part is stored unchanged and untrimmed, and the break makes the
                    // first matching pair win.
                    color = poznamky_radek[1];
                    break;
                  }
                }
                item.bgcolor = color;
              }


              data.Add(item);
            }
          }
        }

        //Doplnit editovatelnost dle Adresáta

        decimal os_cislo = Globals.OsCisloAktUserNeboZastupovany;
        // Editability is decided for Globals.OsCisloAktUserNeboZastupovany and the employment that
        // is valid today. If none is found, a NoticeException is thrown, and the outer catch turns
        // it into a plain Exception.
        short cislo_pom = -1;
        if (AlriDor.Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, DateTime.Now.Date, out short cislo_pom_out))
        {
          cislo_pom = cislo_pom_out;
        }
        else throw new NoticeException($"Nelze zjistit platný poměr pro uživatele {os_cislo} pro dnešní den {DateTime.Now.Date.ToShortDateString()}. Nelze určit editovatelnost záznamů.");
        var ret = AlriDor.Funkce.Prac_pom.Get_id_mista_den(os_cislo, cislo_pom, DateTime.Today.Date);

        // These four values are passed by ref to HodnotyProUrceniEditovatelnosti. Whatever they
        // hold after that call drives the loop below.
        List<string> normalni_neopo_roli = new List<string>() { };
        string hlavni_uzivatel_organizace_role = string.Empty;
        string normalni_neopo_roli1 = string.Empty;
        string normalni_neopo_roli2 = string.Empty;

        // Called with null as the first argument and today's employment number resolved above, so
        // it must run after cislo_pom is set.
        AlriDor.ZakSpec.OdmenyJalritor.Funkce.HodnotyProUrceniEditovatelnosti(null, os_cislo, cislo_pom, ref normalni_neopo_roli, ref hlavni_uzivatel_organizace_role, ref normalni_neopo_roli1, ref normalni_neopo_roli2);
        //
        // Nastavíme Editovatelnost - POUŽÍVÁ SE PŘI EDITACI
        foreach (var item in data)
        {
          // Rows with sys_stav 'o' or 's' are never editable, not even for a superuser, because
          // this branch leaves povoledit at false. The test is case-sensitive.
          if (item.sys_stav == "o" || item.sys_stav == "s")
          { }//výchozí hodnota je false! a nedá se nijak editovat
          else
          {
            // Globals.SuperUser makes every other row editable without looking at adresat.
            if (Globals.SuperUser)
            {
              item.povoledit = true;
            }
            else
            {
              // A row becomes editable when its adresat contains any listed role, or contains
              // normalni_neopo_roli1 or normalni_neopo_roli2. Contains is an ordinal substring
              // test, so a role embedded in a longer text also matches. An empty role string
              // matches every adresat, because Contains("") is true.
              foreach (string st_org_role in normalni_neopo_roli)
              {
                if (item.adresat.Contains(st_org_role)) item.povoledit = true;
              }

              //Mám mínit roli v adresátu pro jehož organizaci je záznam?
              if (item.adresat.Contains(normalni_neopo_roli1))
              { item.povoledit = true; }
              else if (item.adresat.Contains(normalni_neopo_roli2))
              { item.povoledit = true; }
            }
          }
        }

        // Rows are returned in reader order, with no sorting here.
        return data;

      }
      catch (Exception ex)
      {
        // Every exception is rethrown as a plain Exception whose message gets this prefix,
        // including the NoticeException above and mark-parsing errors. The original stays in
        // InnerException, so callers catching NoticeException by type will not catch it here.
        throw new Exception("Chyba při načítání dat pro sestavu pro Ptáčky: " + ex.Message, ex);
      }
    }

  }



  /// <summary>
  /// One report row as GetData fills it. Most values come straight from the query by position,
  /// while kmen_str, bgcolor and povoledit are derived in code.
  /// </summary>
  public class PTSestavaItem
  {

    public decimal os_cislo { set; get; }
    public short cislo_pom { set; get; }
    public string prijmeni { set; get; }
    public string jmeno { set; get; }
    public string kmen_str { set; get; }
    public string naz_pracmist { set; get; }
    public decimal? zakladnimzda { set; get; }
    public decimal? osohsmlouva { set; get; }
    public decimal? osohvypocteny { set; get; }
    public decimal? osohsrazky { set; get; }
    public decimal? osohporadek { set; get; }
    public Nullable<decimal> priplatekvernostni { set; get; }
    public Nullable<decimal> prispevekopo { set; get; }
    public decimal? priplatekdoprava { set; get; }
    public decimal? priplatekodbornost { set; get; }
    public decimal? premie { set; get; }
    public decimal? premiekorekce { set; get; }
    public decimal? mimorodmena340a { set; get; }
    public decimal? mimorodmena340b { set; get; }
    public decimal? mimorodmenacelkem { set; get; }
    public decimal? aktivitacastka { set; get; }
    public decimal? odmenysobotacastka { set; get; }
    public decimal? inventury { set; get; }
    public decimal? beznemoc { set; get; }
    public decimal? ciloveodmeny { set; get; }
    public decimal? priplateknoc { set; get; }
    public decimal? priplateksone { set; get; }
    public decimal? priplateksvatek { set; get; }
    /// <summary>
    /// Non-nullable, unlike the other amounts, and GetData passes 0 as the fallback when reading
    /// it.
    /// </summary>
    public decimal hrubamzdacelkem { set; get; }
    public decimal? garancecastka { set; get; }
    public DateTime? garancedatdo { set; get; }
    public DateTime datum_nastupu { set; get; }
    /// <summary>
    /// garancedopocet, odmenynabidkove, aktivitahodiny and odmenysobotahodiny are public fields,
    /// not properties. Code that enumerates properties by reflection does not find them.
    /// </summary>
    public decimal? garancedopocet;
    public decimal? odmenynabidkove;
    public DateTime? datum_ukonc { set; get; }
    public int id_poz { get; set; }
    public string stav { get; set; }
    public string stav_text { get; set; }
    public string sys_stav { get; set; }
    public string adresat { set; get; }
    public string oznam { set; get; }
    public Int16 faze { set; get; }
    public string osoh_info { set; get; }
    public string sablona { set; get; }
    public decimal? aktivitahodiny;
    public decimal? odmenysobotahodiny;
    public string poznamkampt { set; get; }
    /// <summary>
    /// Holds the value part of the current user's os_cislo=value pair from the row's marks, or null
    /// when there is no such pair.
    /// </summary>
    public string bgcolor { set; get; }
    /// <summary>
    /// Set only by GetData's second pass, after all rows have been read.
    /// </summary>
    public bool povoledit { set; get; } //Zde je výchozí stav  - false => Nedá se editovat
    public string kat_red { set; get; }
    public string kat_zam { set; get; }
    public string kat_pt { set; get; }
    public decimal? osohkorekce { set; get; }
    /// <summary>
    /// Lower-case key of the source template, such as 'orr_ror', fixed per UNION branch.
    /// </summary>
    public string sablonakey { set; get; }
    public string parafa { set; get; }


  }

}
