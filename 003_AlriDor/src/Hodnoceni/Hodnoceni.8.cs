/*
 * Loads, recomputes and stores the values of SluzebniHodnoceni, kept as four hz_hod_slo rows (druh
 * = 3, pozadavek 1 to 4) under one hz_hod_hla id. nacist reads the rows into fields by pozadavek,
 * and opravaHodnot overwrites the scores and proposals from payroll data and PrenosMzdy.Vypocet.
 * Save deletes the rows and writes them back in the layout nacist expects, so the pozadavek
 * numbering and the druh and sta_edt values must match between insert and nacist. The idp field
 * that nacist sets is the key both later methods use.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using AlriDor.Data;
using AlriDor;
using AlriDor.Extensions;

namespace AlriDor.Hodnoceni
{
    public partial class Hodnoceni
    {
        #region enums
        /// <summary>
        /// Values are explicit and skip 7 to 9, 11, 13 and 14.
        /// </summary>
        public enum StavHodnoceni
        {
            Prihlasen = 1,
            Zalozeno = 2,
            Sebehodnoceni = 3,
            Rozpracovano = 4,
            Spusteno = 5,
            Hodnoceno = 6,
            Ukonceno = 10,
            Zamknuto = 12,
            Vyplaceno = 15
        }
        #endregion

        #region SluzebniHodnoceni
        public partial class SluzebniHodnoceni
        {
            /// <summary>
            /// Sets idp first because opravaHodnot and Save read it later. Each row's pozadavek
            /// selects the fields it fills, and a missing row leaves those fields unchanged.
            /// </summary>
            private void nacist(int Idp)
            {
                idp = Idp;
                // The sta_edt = 2 and druh = 3 filters match what insert writes. The left join
                // keeps rows without a blob, and only blobs with pouziti = 10 match, the usage
                // insert passes to SaveTextToInfoBlob.
                string sqlHodnoceni = "SELECT " +
                        "h.idp, h.pc, h.pozadavek, h.id_blobu, b.informace, h.poznamka, h.hodnoceni, h.termin, p.termin_od " +
                    "FROM " +
                        "hz_hod_slo h INNER JOIN " +
                        "hz_hod_hla hla ON hla.id = h.idp inner join " +
                        "hz_akce_plan p on p.id = hla.id_ha left outer join " +
                        "info_blob b ON h.id_blobu = b.id AND (b.pouziti = 10) " +
                    "WHERE " +
                        "idp = " + idp.ToString() + " AND " +
                        "h.sta_edt = 2 AND " +
                        "h.druh=3 " +
                    "ORDER BY h.pc ";

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlHodnoceni))
                {
                    while (dr.Read())
                    {
                        int radek = GetNullOrData.GetInt32(dr, "pozadavek", 0);

                        if (radek == 1)
                        {
                            hodnoceni = GetNullOrData.GetInt16(dr, "hodnoceni");
                            datum = GetNullOrData.GetDateTime(dr, "termin");
                            hod_termin_od = GetNullOrData.GetDateTime(dr, "termin_od", DateTimeExtensions.PrvniDen(DateTime.Now));
                        }

                        if (radek == 2)
                        {
                            navrh = GetNullOrData.GetInt16(dr, "hodnoceni");
                            decimal value;
                            // The supplement is stored as text in poznamka. Anything
                            // decimal.TryParse rejects under the current culture, null or empty
                            // included, becomes null; Save writes it back with ToString under the
                            // same culture.
                            if (decimal.TryParse(GetNullOrData.GetString(dr, "poznamka", null, true), out value))
                                navrh_pripl = value;
                            else
                                navrh_pripl = null;
                        }

                        if (radek == 3)
                        {
                            navrh_odb = (GetNullOrData.GetInt16(dr, "hodnoceni", 0) != 0) ? true : false;
                            odb_duvod_id = GetNullOrData.GetInt32(dr, "id_blobu");
                            odb_duvod = GetNullOrData.GetBlobString(dr, dr.GetOrdinal("informace"));
                        }

                        if (radek == 4)
                        {
                            odb = (GetNullOrData.GetInt16(dr, "hodnoceni", 0) != 0) ? true : false;
                        }
                    }
                }

                // Without a pozadavek 1 row, datum is still null here and becomes today's date.
                datum = (datum == null) ? DateTime.Now.Date : datum;
            }
            /// <summary>
            /// Needs idp already set and saves nothing itself. It recomputes os_hodn, vypoc_pripl,
            /// vypoc_koef, hodnoceni and navrh, and may clear navrh_odb and odb.
            /// </summary>
            public void opravaHodnot()
            {
                // sebehodnoceni se bere ze stavu mzdy k datu od ktereho se ma hodnotit
                // pokud je toto datum v aktualnim obdobi pak se pouzije datum prav. vztahu 
                string sqlAktualniMzda = "SELECT p.os_hodn FROM hz_hod_hla h INNER JOIN prac_pom p ON p.os_cislo = h.os_cislo AND p.cislo_pom = h.cislo_pom WHERE h.id = @id";
                string sqlArchivniMzda = "SELECT p.os_hodn FROM hz_hod_hla h INNER JOIN pom_zal p ON p.os_cislo = h.os_cislo AND p.cislo_pom = h.cislo_pom AND p.datum = @datum WHERE h.id = @id";
                hod_termin_od = SqlPrikaz.ExecuteScalar<DateTime>("SELECT p.termin_od FROM hz_hod_hla hla INNER JOIN hz_akce_plan p ON p.id = hla.id_ha WHERE hla.id = " + SqlPrikaz.ValueToString(idp));
                DateTime datum_nastupu = SqlPrikaz.ExecuteScalar<DateTime>("SELECT p.datum_nastupu FROM hz_hod_hla h INNER JOIN prac_pom p ON p.os_cislo = h.os_cislo AND p.cislo_pom = h.cislo_pom WHERE h.id = " + SqlPrikaz.ValueToString(idp)).PrvniDen();
                // The wage date is the PrvniDen of whichever is later, the plan's termin_od or the
                // start date. For example, termin_od in March and a start in May give the May
                // date.
                ParametryPrikazu param = new ParametryPrikazu { new VelmeZo("id", DbType.Int32, idp), new VelmeZo("datum", DbType.DateTime, (hod_termin_od >= datum_nastupu) ? hod_termin_od.PrvniDen() : datum_nastupu.PrvniDen()) };
                // When termin_od falls in or after Globals.AktObdobi, the live prac_pom value is
                // read; otherwise the pom_zal snapshot at that date is used. A missing or null
                // value gives os_hodn = 0.
                decimal? Os_cislo = SqlPrikaz.ExecuteScalar<decimal?>((hod_termin_od.PrvniDen() >= Globals.AktObdobi) ? sqlAktualniMzda : sqlArchivniMzda, ref param);
                os_hodn = Os_cislo == null ? decimal.Zero : Os_cislo.Value;
                decimal Koef;
                Koef = 0;
                decimal BonusA;
                BonusA = 0;
                decimal BonusB;
                BonusB = 0;
                // This local shadows the field, so the result is assigned through this.hodnoceni.
                short hodnoceni = 3;
                PrenosMzdy mzda = new PrenosMzdy();
                mzda.Vypocet(idp, "komp", "CSI", out Koef, out BonusA, out BonusB);
                vypoc_pripl = BonusB;
                vypoc_koef = Koef;
                // Only exact matches map BonusA to a grade: 0 gives 3, 0.1 gives 2, 0.3 gives 1,
                // and 0.5 or more gives 0. Any other value, such as 0.2, keeps the initial 3.
                if (BonusA == decimal.Zero)
                    hodnoceni = 3;
                else
                    if (BonusA == 0.1M)
                        hodnoceni = 2;
                    else
                        if (BonusA == 0.3M)
                            hodnoceni = 1;
                        else
                            if (BonusA >= 0.5M)
                                hodnoceni = 0;
                this.hodnoceni = hodnoceni;
                // Caps the proposal at the computed supplement: a null or larger navrh_pripl
                // becomes vypoc_pripl, and a smaller one is kept.
                navrh_pripl = ((navrh_pripl == null) || (navrh_pripl > vypoc_pripl)) ? vypoc_pripl : navrh_pripl;
                // Equal values give 4. A higher os_hodn gives 2, or 3 when the supplement is 0. A
                // lower one gives 1, or 0 when os_hodn is 0. For example, os_hodn 500 and
                // supplement 300 give 2.
                if (os_hodn == navrh_pripl)
                    navrh = 4;
                else if (os_hodn > navrh_pripl)
                        navrh = (navrh_pripl == 0) ? (short)3 : (short)2;
                    else
                        navrh = (os_hodn == decimal.Zero) ? (short)0 : (short)1;

                // A trida below 10 (0 when no row is found) or a Koef below 0.56 clears both
                // navrh_odb and odb.
                if ((SqlPrikaz.ExecuteScalar<short>("SELECT p.trida FROM prac_pom p INNER JOIN hz_hod_hla h ON h.os_cislo = p.os_cislo AND h.cislo_pom = p.cislo_pom WHERE h.id = " + SqlPrikaz.ValueToString(idp), (short)0) < 10) ||
                    (Koef < 0.56M))
                {
                    navrh_odb = false;
                    odb = false;
                }
            }
            /// <summary>
            /// Does nothing for idp 0 or when GetZamknuto reports a lock. stary is built from idp
            /// before Delete runs, and its odb_duvod_id goes to the pozadavek 3 insert. Only for
            /// the current customer CSI are the values also passed to PrenosMzdy.SaveToH2M.
            /// </summary>
            public void Save()
            {
                if ((idp != 0) && (!GetZamknuto(idp)))
                {
                    SluzebniHodnoceni stary = new SluzebniHodnoceni(idp);
                    Delete(idp);
                    insert(idp, 1, null, null, hodnoceni, null, datum);
                    insert(idp, 2, navrh_pripl.ToString(), null, navrh, null, null);
                    insert(idp, 3, null, odb_duvod, (navrh_odb) ? 1 : 0, stary.odb_duvod_id, null);
                    insert(idp, 4, null, null, (odb) ? 1 : 0, null, null);
                    if (Zakaznik.IsCurrent("CSI"))
                        PrenosMzdy.SaveToH2M(idp, vypoc_koef, vypoc_koef, vypoc_pripl, navrh_pripl);
                }
            }
            /// <summary>
            /// Removes every druh = 3 row of the header, whatever its sta_edt.
            /// </summary>
            public static void Delete(int Idp)
            {
                SqlPrikaz.ExecuteNonQuery("DELETE FROM hz_hod_slo WHERE idp = " + Idp.ToString() + " AND druh = 3");
            }

            /// <summary>
            /// Reads the header's os_cislo and cislo_pom (0 if not found) and stores Blob with
            /// usage 10, which may update BlobId by ref. It then inserts the row with pc equal to
            /// Pozadavek, druh 3 and sta_edt 2.
            /// </summary>
            private void insert(int Idp, int Pozadavek, string Poznamka, string Blob, int? Hodnoceni, int? BlobId, DateTime? termin)
            {
                decimal os_cislo = SqlPrikaz.ExecuteScalar<decimal>("SELECT os_cislo FROM hz_hod_hla WHERE id=" + Idp.ToString(), decimal.Zero);
                short cislo_pom = SqlPrikaz.ExecuteScalar<short>("SELECT cislo_pom FROM hz_hod_hla WHERE id=" + Idp.ToString(), (short)0);
                SqlPrikaz.SaveTextToInfoBlob(ref BlobId, os_cislo, cislo_pom, 10, null, null, Blob, true);
                SqlPrikaz.ExecuteNonQuery("INSERT INTO hz_hod_slo(idp, druh, pc, pozadavek, sta_edt, poznamka, id_blobu, hodnoceni, termin) VALUES(" +
                                                        Idp.ToString() + ", 3, " +
                                                        SqlPrikaz.ValueToString(Pozadavek) + ", " +
                                                        SqlPrikaz.ValueToString(Pozadavek) + ", 2, " +
                                                        SqlPrikaz.ValueToString(Poznamka) + ", " +
                                                        SqlPrikaz.ValueToString(BlobId) + ", " +
                                                        SqlPrikaz.ValueToString(Hodnoceni) + ", " +
                                                        SqlPrikaz.ValueToString(termin) + ")");
            }
        }
        #endregion
    }
}
