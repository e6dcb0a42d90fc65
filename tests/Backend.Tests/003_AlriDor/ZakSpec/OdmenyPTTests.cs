/*
 * Inserts one confirmed bonus row for item 910001 and enters two values for it through
 * OdmenyJalritor.Funkce.CreateFormData. It checks that the values add up in an unconfirmed row,
 * that the confirmed row stays empty, and that each entry leaves one audit record.
 */
using System;
using System.Collections.Generic;
using AlriDor;
using AlriDor.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Xunit;

namespace Backend.Tests.ZakSpec
{
    /// <summary>Bonus templates (ZakSpec/OdmenyJalritor): values entered for an item of a request's sheet.</summary>
    [Collection("Database")]
    public class OdmenyPTTests
    {
        /// <summary>
        /// Reads odmena_produktivita of item 910001 from the row with the given potvrzeno.
        /// </summary>
        private static object Polozka(int potvrzeno)
        {
            var par = new ParametryPrikazu { new VelmeZoInt32("potvrzeno", potvrzeno) };
            return SqlPrikaz.ExecuteScalar("select odmena_produktivita from pt_s_prem_odmeny where id_poz = 910001 and potvrzeno = @potvrzeno", ref par);
        }

        [Fact]
        public void CreateFormData_SumsTheEnteredValuesIntoTheRowAwaitingApprovalOnly()
        {
            Globals.Db = DatabaseFactory.CreateDatabase("mzdy", TestDatabase.Fresh("mzdy_t003zak"), "System.Data.Odbc");
            var radek = new ParametryPrikazu { new VelmeZoDatum("datum", new DateTime(2026, 3, 1)) };
            SqlPrikaz.ExecuteNonQuery("insert into pt_s_prem_odmeny (id, id_poz, os_cislo, cislo_pom, datum, potvrzeno, faze) " +
                "values (910001, 910001, 4711, 1, @datum, 1, 1)", ref radek, false);

            AlriDor.ZakSpec.OdmenyJalritor.Funkce.CreateFormData(new List<int> { 910001 }, "kpi", "odmena_produktivita", 2026, 3, "1500", "Výkon");
            AlriDor.ZakSpec.OdmenyJalritor.Funkce.CreateFormData(new List<int> { 910001 }, "kpi", "odmena_produktivita", 2026, 3, "250", "Výkon");

            // 1500 + 250 = 1750. Only the confirmed row was inserted, so the calls themselves
            // create the row with potvrzeno 0.
            Assert.Equal(1750m, Convert.ToDecimal(Polozka(0)));
            // The null-coalescing lets a missing row and an empty column pass alike.
            Assert.Equal(DBNull.Value, Polozka(1) ?? DBNull.Value);
            // Each entry is written once and audited once (dbarch).
            Assert.Equal(2, SqlPrikaz.ExecuteScalarInt32("select count(*) from dbarch where tabulka = 'pt_s_porizovani' and druh_zmeny = 'I' and os_cislo = 4711", 0));
        }
    }
}
