/*
 * Returns the individual calendar number (cis_rozvrhu in indiv_kal) for one employee, employment
 * record and calendar type, and inserts the indiv_kal row first when none exists. In both cases,
 * pom_zal rows for the same employee, record and type whose smena differs from that number are
 * then set to it. A new number that is not positive gives -1 instead. Only types 8 and 9 are
 * handled. Any other type, a non-positive aOsCislo or a negative aCisloPom ends in the exception
 * at the bottom.
 */
using System;
using System.Data;
using AlriDor.Data;

namespace AlriDor.Funkce
{
  public class IndividualniKalendar
  {
    public static short GetCislo(decimal aOsCislo, short aCisloPom, short aTypKal)
    {
      if (aOsCislo > decimal.Zero && aCisloPom >= 0)
      {
        if (aTypKal == 8 || aTypKal == 9)
        {
          string sqlCommand1 = "SELECT cis_rozvrhu FROM indiv_kal WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND typ = @typ";
          ParametryPrikazu parameters = new ParametryPrikazu()
          {
            new VelmeZo("os_cislo", DbType.Decimal, aOsCislo),
            new VelmeZo("cislo_pom", DbType.Int16, aCisloPom),
            new VelmeZo("typ", DbType.Int16, aTypKal)
          };
          // A row that already exists short-circuits everything below: its number is synced into
          // pom_zal and returned, and no insert happens.
          short? nullable = SqlPrikaz.ExecuteScalar<short?>(sqlCommand1, ref parameters);
          if (nullable.HasValue)
          {
            string sqlCommand2 = "SELECT count(*) FROM pom_zal WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND typ_kal = @typ AND smena <> @smena";
            // The number just found joins the three key parameters as @smena, and this one list
            // then serves both the count and the UPDATE.
            parameters.Add(new VelmeZo("smena", DbType.Int16, nullable));
            // The UPDATE runs only when at least one pom_zal row holds a different smena, so rows
            // that already agree are not rewritten.
            if (SqlPrikaz.ExecuteScalar<int>(sqlCommand2, 0, ref parameters) > 0)
              SqlPrikaz.ExecuteNonQuery("UPDATE pom_zal SET smena = @smena WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND typ_kal = @typ", ref parameters, true);
            return nullable.Value;
          }
          string svatky = null;
          // Holiday generation is marked only for type 9, when parameter gen_svat_vikend is "a"
          // and the current customer is OBVORO_GROUP; otherwise svatky is stored as null.
          if ((Parametr_cti.Get("gen_svat_vikend", Globals.AktObdobi, 0) ?? "n")?.Trim() == "a" && aTypKal == 9 && Zakaznik.IsCurrent("OBVORO_GROUP"))
            svatky = "a";
          // svatky goes into the insert as either "a" or null.
          parameters.Add(new VelmeZo("svatky", DbType.String, svatky));
          // The value InsertWithSerial returns is taken as the new cis_rozvrhu and narrowed to
          // short.
          nullable = new short?((short)SqlPrikaz.InsertWithSerial("INSERT INTO indiv_kal (cis_rozvrhu, os_cislo, cislo_pom, typ, svatky) VALUES ({0}, @os_cislo, @cislo_pom, @typ, @svatky)", "indiv_kal", "cis_rozvrhu", ref parameters, true));
          int? cisRozvrhu = nullable.HasValue ? new int?((int)nullable.GetValueOrDefault()) : new int?();
          int num = 0;
          // Only a positive new number counts as success; zero or a negative value skips the sync
          // and falls through to -1.
          if (cisRozvrhu.GetValueOrDefault() > num & cisRozvrhu.HasValue)
          {
            string sqlCommand2 = "SELECT COUNT(*) FROM pom_zal WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND typ_kal = @typ AND smena <> @smena";
            // A fresh list holds only the four parameters the count and UPDATE use, with @smena
            // set to the newly created number.
            ParametryPrikazu parametryPrikazu1 = new ParametryPrikazu()
            {
              new VelmeZo("os_cislo", DbType.Decimal, aOsCislo),
              new VelmeZo("cislo_pom", DbType.Int16, aCisloPom),
              new VelmeZo("typ", DbType.Int16, aTypKal),
              new VelmeZo("smena", DbType.Int16, nullable)
            };
            ParametryPrikazu parameters1 = parametryPrikazu1;
            if (SqlPrikaz.ExecuteScalar<int>(sqlCommand2, 0, ref parameters1) > 0)
              SqlPrikaz.ExecuteNonQuery("UPDATE pom_zal SET smena = @smena WHERE os_cislo = @os_cislo AND cislo_pom = @cislo_pom AND typ_kal = @typ", ref parameters1, true);
            return nullable.Value;
          }
          return -1;
        }
      }
      // Reached both for invalid key values and for a calendar type other than 8 or 9.
      throw new Exception("Funkce pro zjištění čísla individuálního kalendáře byla spuštěna s chybnými parametry.");
    }
  }
}
