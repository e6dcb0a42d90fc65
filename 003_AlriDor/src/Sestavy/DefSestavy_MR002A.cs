/*
 * Produces a report of sickness and injury absences for employees of chosen home cost centres,
 * plus small lookup tables that filter controls can bind to. DataBind reads absence rows joined to
 * pracovnici and filters each row by the sex derived from the birth number. It sorts each absence
 * code into OŠ, PÚ, OÚ or PN and counts calendar days and working days using the employment's
 * calendar settings from prac_pom. The eleven-argument Retrieve passes its filter strings through
 * RetrieveArgs to the base Retrieve. Unless Souctovat is "n", it then folds the detail rows into a
 * five-row summary by category. GetSloupce declares the detail columns whose names and types
 * DataBind and that summary rely on.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using System;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Marked [DataObject] so that designer data sources list the Select methods below; each of
    /// them returns either a new DataTable or the inherited Table.
    /// </summary>
    [DataObject]
    public class DefSestavy_MR002A : SestavaParent
    {
        public DefSestavy_MR002A()
        {
            Nadpis = "Výkaz práce neschopných zaměstnanců pro nemoc a úraz";
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve()
        {
            // Uses default RetrieveArgs, so no period, centre list or other filter is set.
            return Retrieve(new RetrieveArgs());
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string DatOd, string DatDo)
        {
            // Only the reporting period is filled in; every other filter keeps its default value.
            RetrieveArgs x = new RetrieveArgs();
            x.OdObdobi = DatOd;
            x.DoObdobi = DatDo;
            return Retrieve(x);
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(string DatOd, string DatDo, string str, string Ocr, string Och, string JenSoucty, string PoDivizich, string CasovyFond, string CelkovyPocet, string Pohlavi, string Souctovat)
        {
            // DataBind reads OAS0 as the switch that adds codes 512, 842 and 843 when it equals
            // "True", and OAS6 as the sex filter. KmenStr is pasted verbatim into an SQL IN list,
            // so it must already be list text.
            RetrieveArgs args = new RetrieveArgs();
            args.OdObdobi = DatOd;
            args.DoObdobi = DatDo;
            args.KmenStr = str;
            args.OAS0 = Ocr;
            args.OAS1 = Och;
            args.OAS2 = JenSoucty;
            args.OAS3 = PoDivizich;
            args.OAS4 = CasovyFond;
            args.OAS5 = CelkovyPocet;
            args.OAS6 = Pohlavi;
            args.OAS7 = Souctovat;

            DataTable Tbl = Retrieve(args);

            // Souctovat must not be null because Trim is called on it. Only "n" after trimming
            // returns the detail rows; "N", "" or any other value produces the summary.
            if (Souctovat.Trim() == "n")
            {
                return Tbl;
            }
            else
            {
                // Index 0 is OŠ, 1 is PÚ, 2 is OÚ and 3 is PN. A row whose nazev_nesch is none of
                // these four is ignored.
                decimal[] soucty = new decimal[4];
                short[] pr_dny = new short[4];

                foreach (DataRow rw in Tbl.Rows)
                {
                    // These casts need nazev_nesch as string, poc_dnu as decimal and prac_dny as
                    // short, matching GetSloupce. A DBNull in any of these columns throws
                    // InvalidCastException.
                    string nazev_nesch = (string)rw["nazev_nesch"];
                    decimal poc_dnu = (decimal)rw["poc_dnu"];
                    short prac_dny = (short)rw["prac_dny"];
                    switch (nazev_nesch)
                    {
                        case "OŠ":
                            soucty[0] += poc_dnu;
                            pr_dny[0] += prac_dny;
                            break;
                        case "PÚ":
                            soucty[1] += poc_dnu;
                            pr_dny[1] += prac_dny;
                            break;
                        case "OÚ":
                            soucty[2] += poc_dnu;
                            pr_dny[2] += prac_dny;
                            break;
                        case "PN":
                            soucty[3] += poc_dnu;
                            pr_dny[3] += prac_dny;
                            break;
                    }
                }
                if (soucty[0].Equals(null))
                    soucty[0] = 0;
                if (soucty[1].Equals(null))
                    soucty[1] = 0;
                if (soucty[2].Equals(null))
                    soucty[2] = 0;
                if (soucty[3].Equals(null))
                    soucty[3] = 0;

                // Every summary column is typed string, so the decimal and short sums assigned
                // below are stored as their text form.
                DataTable dst = new DataTable
                {
                    Columns =
                    {
                        {"popis", typeof (string)},
                        {"nove_pripady", typeof (string)},
                        {"poc_dnu", typeof (string)},
                        {"prac_dny", typeof(string)},
                        {"prac_dny_proc", typeof(string)}
                    }
                };

                DataRow dstrw0 = dst.Rows.Add();
                dstrw0["popis"] = "OŠ - oš.člena rodiny";
                dstrw0["nove_pripady"] = "1";
                dstrw0["poc_dnu"] = soucty[0];
                dstrw0["prac_dny"] = pr_dny[0];
                dstrw0["prac_dny_proc"] = "1.1";

                DataRow dstrw1 = dst.Rows.Add();
                dstrw1["popis"] = "PÚ - pracovní úrazy :";
                dstrw1["nove_pripady"] = "2";
                dstrw1["poc_dnu"] = soucty[1];
                dstrw1["prac_dny"] = pr_dny[1];
                dstrw1["prac_dny_proc"] = "2.2";

                DataRow dstrw2 = dst.Rows.Add();
                dstrw2["popis"] = "OÚ - ostatní úrazy :";
                dstrw2["nove_pripady"] = "3";
                dstrw2["poc_dnu"] = soucty[2];
                dstrw2["prac_dny"] = pr_dny[2];
                dstrw2["prac_dny_proc"] = "3.3";

                DataRow dstrw3 = dst.Rows.Add();
                dstrw3["popis"] = "PN - pracovní neschopnost :";
                dstrw3["nove_pripady"] = "4";
                dstrw3["poc_dnu"] = soucty[3];
                dstrw3["prac_dny"] = pr_dny[3];
                dstrw3["prac_dny_proc"] = "4.4";


                // The total adds the four buckets. For example, poc_dnu sums of 2, 3, 0 and 10
                // give 15. The short working-day sums are added as int before being stored as
                // text.
                DataRow dstrw4 = dst.Rows.Add();
                dstrw4["popis"] = "     Součet :";
                dstrw4["nove_pripady"] = "10";
                dstrw4["poc_dnu"] = (soucty[0] + soucty[1] + soucty[2] + soucty[3]);
                dstrw4["prac_dny"] = (pr_dny[0] + pr_dny[1] + pr_dny[2] + pr_dny[3]);
                dstrw4["prac_dny_proc"] = "11,0";

                return dst;
            }
        }

        /// <summary>
        /// Lists centres valid at some point within platiOd–platiDo, where a NULL plati_od or
        /// plati_do counts as open on that side. Only centres that appear as kmen_str of some
        /// employee are listed.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Strediska(DateTime platiOd, DateTime platiDo)
        {

            DataTable dt = new DataTable();
            dt.Columns.Add("str", typeof(string));
            dt.Columns.Add("cely_nazev", typeof(string));


            // distinct removes the repeated rows produced by the join, and order by 1 sorts by
            // centre code.
            IDataReader rdr = SqlPrikaz.ExecuteReader
            ("select distinct str, nazev  from stred, pracovnici, absence  where (stred.plati_od <= " +
                SqlPrikaz.DateTimeToString(platiDo) +
                " or stred.plati_od IS NULL)" +
                " and (stred.plati_do >= " +
                SqlPrikaz.DateTimeToString(platiOd) +
                " or stred.plati_do IS NULL) and pracovnici.kmen_str=stred.str " + "" +
                " order by 1", null);

            while (rdr.Read())
            {
                DataRow drw = dt.Rows.Add();
                // Both values are trimmed before they are joined. For example, str "120" and nazev
                // "Sklad" give cely_nazev "120-Sklad".
                string str = rdr.GetString(0).Trim();
                string nazev = rdr.GetString(1).Trim();
                drw["str"] = str;
                drw["cely_nazev"] = str + "-" + nazev;
            }

            // The reader is closed only after every row has been copied into dt.
            rdr.Close();
            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable MuziZeny()
        {

            // These two strings must stay identical, diacritics included, to the literals DataBind
            // compares the sex filter against. Otherwise a selection would match neither branch.
            DataTable dt = new DataTable
            {
                Columns = { { "muzi_zeny", typeof(string) } }
            };

            DataRow drw1 = dt.Rows.Add();
            drw1["muzi_zeny"] = "MUŽI";

            DataRow drw2 = dt.Rows.Add();
            drw2["muzi_zeny"] = "ŽENY";

            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Soucty()
        {
            // Builds five rows with the summary layout. Each row sets just one column, and the
            // rest stay DBNull.
            DataTable dt = new DataTable
            {
                Columns =
                {
                    { "popis", typeof (string) },
                    { "nove_pripady", typeof (string) },
                    { "poc_dnu", typeof (string) },
                    { "prac_dny", typeof (string) },
                    { "prac_dny_proc", typeof (string) }
                }
            };

            DataRow drw1 = dt.Rows.Add();
            drw1["popis"] = "První řádek";

            DataRow drw2 = dt.Rows.Add();
            drw2["nove_pripady"] = "6";

            DataRow drw3 = dt.Rows.Add();
            drw3["poc_dnu"] = "7";

            DataRow drw4 = dt.Rows.Add();
            drw4["prac_dny"] = "8";

            DataRow drw5 = dt.Rows.Add();
            drw5["prac_dny_proc"] = "9";


            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // With no centre list, Table is returned as it stands and no query runs.
            if (string.IsNullOrEmpty(args.KmenStr))
            {
                return Table;
            }

            string cmd;
            string lekar = "";

            // Only the exact, case-sensitive string "True" enables the extra codes; any other
            // value leaves lekar inactive.
            if (args.OAS0 != null)
                lekar = args.OAS0;

            string pohlavi = "";
            if (args.OAS6 != null)
            {
                pohlavi = args.OAS6.Trim();
            }

            // When this parameter is not null, its trimmed text is appended to the code list and
            // later compared with each row's kod. A null value adds nothing.
            string koncNem = Funkce.Parametr_cti.Get("NEM_Z_POVOLANI");

            // Both dates are computed before the null check below. kdo is also the end used for
            // absences that have no dat_do.
            DateTime od = AlriDor.Funkce.F_DateTime.ZTextuMesicARok(args.OdObdobi);
            DateTime kdo = AlriDor.Funkce.F_DateTime.ZTextuMesicARok(args.DoObdobi).PosledniDen();

            if (args.OdObdobi != null && args.DoObdobi != null)
            {
                // Selects absences that overlap the period: they start no later than kdo and are
                // either open or end no earlier than od. With od 1.1. and kdo 31.3., an absence
                // from 20.12. to 5.1. is included, and one starting 1.4. is not.
                cmd =
                    "select pracovnici.prijmeni, pracovnici.jmeno, pracovnici.titul, absence.os_cislo, pracovnici.rodne_cislo, pracovnici.kmen_str, absence.cislo_pom, " +
                    "absence.kod, absence.dat_od, absence.dat_do, absence.dny, absence.hodiny, absence.c_dokladu, absence.cislo_pom, pracovnici.datum_vystupu " +
                    "from absence, pracovnici where absence.kod in (508,509,511";
                if (koncNem != null)
                {
                    cmd = cmd + "," + koncNem.Trim();
                }
                if (lekar == "True")
                {
                    cmd += ",512,842,843";
                }
                // Rows whose zpet_propl is 's' are excluded, and a NULL zpet_propl is kept. The
                // condition datum_nastupu <= dat_od drops absences that start before the
                // employee's entry date.
                cmd = cmd + " ) and (absence.zpet_propl <> 's' or absence.zpet_propl is NULL) and absence.dat_od <= " + SqlPrikaz.DateTimeToString(kdo) +
                      " and (absence.dat_do is NULL or absence.dat_do >= " + SqlPrikaz.DateTimeToString(od) +
                      " ) and pracovnici.os_cislo = absence.os_cislo and pracovnici.kmen_str in ( " +
                      args.KmenStr + " ) and pracovnici.datum_nastupu <= absence.dat_od " +
                      "order by pracovnici.prijmeni, absence.dat_od, absence.cislo_pom";
            }
            else
            {
                // Without a full period, only codes 508, 509 and 511 are read, limited to os_cislo
                // below 50 and with no date bounds. lekar and koncNem are ignored here.
                cmd = "select pracovnici.prijmeni, pracovnici.jmeno, pracovnici.titul, absence.os_cislo, pracovnici.rodne_cislo, pracovnici.kmen_str, absence.cislo_pom, absence.kod, " +
                      "absence.dat_od, absence.dat_do, absence.dny, absence.hodiny, absence.c_dokladu, absence.cislo_pom, pracovnici.datum_vystupu " +
                      "from absence, pracovnici where absence.kod in (508,509,511) and pracovnici.os_cislo < 50" +
                      " and (absence.zpet_propl <> 's' or absence.zpet_propl is NULL) and pracovnici.os_cislo = absence.os_cislo and pracovnici.kmen_str in ( " +
                      args.KmenStr + " ) and pracovnici.datum_nastupu <= absence.dat_od" +
                      " order by pracovnici.prijmeni, absence.dat_od, absence.cislo_pom";
            }

            // These separate counters for men and women give each sex its own running sequence.
            // pomocna carries the current counter into porad_c.
            int muzi = 0;
            int zeny = 0;
            int pomocna = 0;

            IDataReader rdr = SqlPrikaz.ExecuteReader(cmd, null);
            while (rdr.Read())
            {
                // Column 4 is rodne_cislo, and F_RodneCislo.Zena decides from it whether the row
                // counts as a woman.
                object data2 = GetNullOrData.GetDbString(rdr, 4);
                string pohlav;
                if (F_RodneCislo.Zena(data2.ToString()))
                {
                    // "MUŽI" keeps men only and "ŽENY" keeps women only. An empty filter skips
                    // both branches, so no rows are added. Any other text, for example "X", keeps
                    // both sexes.
                    if ((pohlavi.Trim() == "MUŽI") || (pohlavi.Trim() == ""))
                    {
                        continue;
                    }
                    pohlav = "ŽENY";
                    zeny += 1;
                    // For rows arriving as woman, man, woman, porad_c is 1, 1 and 2.
                    pomocna = zeny;
                }
                else
                {
                    if ((pohlavi.Trim() == "ŽENY") || (pohlavi.Trim() == ""))
                    {
                        continue;
                    }
                    pohlav = "MUŽI";
                    muzi += 1;
                    pomocna = muzi;
                }


                DataRow row = Table.Rows.Add();
                row["rodne_cislo"] = data2.ToString();
                row["pohlavi"] = pohlav;
                row["porad_c"] = pomocna;

                // id is the row count after the add. For a Table that starts empty, ids run 1, 2,
                // 3 in output order.
                row["id"] = Table.Rows.Count;
              

                    // Builds "surname given title" from columns 0, 1 and 2, with single spaces
                    // between them.
                    string str_jme = "";
                    object data4 = GetNullOrData.GetDbString(rdr, 0);
                    str_jme = str_jme + data4;
                    data4 = GetNullOrData.GetDbString(rdr, 1);
                    str_jme = str_jme + " " + data4 + " ";
                    data4 = GetNullOrData.GetDbString(rdr, 2);
                    str_jme += data4;
                    row["str_jme"] = str_jme;

                    data4 = GetNullOrData.GetDbDecimal(rdr, 3);
                    decimal os_cislo_ = (decimal) data4;
                    row["os_cislo"] = os_cislo_;

                    row["kmen_str"] = GetNullOrData.GetDbString(rdr,5);

                    row["kod_nesch"] = GetNullOrData.GetDbInt16(rdr,6);

                    data4 = GetNullOrData.GetDbInt16(rdr,7);
                    short kod = (short) data4;

                    // Code 508 maps to PÚ, 509 to OÚ and 511 to PN. Every other code read, such as
                    // 512, 842, 843 or the parameter code, falls to OŠ.
                    switch (kod)
                    {
                        case 508:
                            row["nazev_nesch"] = "PÚ";
                            break;
                        case 509:
                            row["nazev_nesch"] = "OÚ";
                            break;
                        case 511:
                            row["nazev_nesch"] = "PN";
                            break;
                        default:
                            row["nazev_nesch"] = "OŠ";
                            break;
                    }

                    // The parameter code overrides the switch. If koncNem is "520", for example,
                    // kod 520 becomes PN instead of OŠ.
                    if (koncNem != null && kod.ToString().Trim() == koncNem.Trim()) row["nazev_nesch"] = "PN";

                    data4 = GetNullOrData.GetDbDateTime(rdr,8);
                    DateTime dat_od;
                    // A NULL start is stored as DateTime's default value.
                    if (data4 != DBNull.Value)
                        dat_od = (DateTime) data4;
                    else
                        dat_od = new DateTime();

                    row["d_od"] = dat_od;

                    data4 = GetNullOrData.GetDbDateTime(rdr,9);
                    DateTime dat_do;
                    if (data4 != DBNull.Value)
                        dat_do = (DateTime) data4;
                    else
                        dat_do = new DateTime();

                    // An open absence is counted up to kdo in the calculations below. d_do is then
                    // left unset, so the row shows no end date.
                    if (dat_do == new DateTime())
                        dat_do = kdo;
                    else
                        row["d_do"] = dat_do;




                    // hodiny1 is 0 when NULL and feeds only the full-load check below.
                    data4 = GetNullOrData.GetDbDecimal(rdr,11);
                    decimal hodiny1;
                    if (data4 != DBNull.Value)
                        hodiny1 = (decimal) data4;
                    else
                        hodiny1 = new decimal(0);

                    // pomer, together with os_cislo, selects the employment row in prac_pom.
                    data4 = GetNullOrData.GetDbInt16(rdr,13);
                    short pomer = (short) data4;
                    row["pomer"] = pomer;

                    data4 = GetNullOrData.GetDbDateTime(rdr,14);
                    DateTime dat_vystupu;
                    if (data4 != DBNull.Value)
                        dat_vystupu = (DateTime) data4;
                    else
                        dat_vystupu = new DateTime();

                    // When there is no exit date, dat_vyst holds DateTime's default value.
                    row["dat_vyst"] = dat_vystupu;




                    decimal prac_dnu = 0;
                    decimal poc_dnu = 0;
                    data4 = GetNullOrData.GetDbDecimal(rdr,10);
                    decimal dny1 = (decimal) data4;

                    // For code 508 with negative days, the value is copied into both counts
                    // without any prac_pom lookup. For example, dny -3 gives poc_dnu -3 and
                    // prac_dny -3.
                    if (kod == 508 && dny1 < new decimal(0))
                    {
                        poc_dnu = dny1;
                        prac_dnu = dny1;
                    }
                    else
                    {
                        // Fetches the calendar type, shift and load values of this employment.
                        // Only the first row read is used.
                        IDataReader rdr_pp = SqlPrikaz.ExecuteReader(" SELECT typ_kal, smena, zak_uvazek, hod_uvazek " +
                                                                     " FROM prac_pom " +
                                                                     " WHERE os_cislo = " + os_cislo_.ToString() +
                                                                     " and cislo_pom = " + pomer.ToString(), null);

                        rdr_pp.Read();

                        data4 = GetNullOrData.GetDbInt16(rdr_pp,0);
                        short typ_kal = (short) data4;

                        data4 = GetNullOrData.GetDbInt16(rdr_pp,1);
                        short smena = (short) data4;

                        data4 = GetNullOrData.GetDbDecimal(rdr_pp,2);
                        decimal zak_uvazek = (decimal) data4;

                        data4 = GetNullOrData.GetDbDecimal(rdr_pp,3);
                        decimal hod_uvazek = (decimal) data4;

                        // Hours at or above a positive hod_uvazek count as one more day. For
                        // example, hod_uvazek 8 with hodiny 8 moves dat_do one day later.
                        if (hodiny1 >= hod_uvazek && hod_uvazek > 0)
                        {
                            dat_do = dat_do.AddDays(1.0);
                            hodiny1 = 0;
                        }

                        DateTime prirustkova_od = dat_od;
                        // When DaysAfter reports a positive count from dat_od to od, the start is
                        // moved to od, so days before the period are not counted.
                        if (F_DateTime.DaysAfter(prirustkova_od, od) > 0)
                            prirustkova_od = od;

                        // The end is not clamped to kdo. Only open absences received kdo as their
                        // end above.
                        DateTime prirustkova_do = dat_do;

                        // The end is passed as the following day, so both endpoints count. With a
                        // plain day difference, a span from the 3rd to the 5th gives 3.
                        poc_dnu = (decimal) F_DateTime.DaysAfter(prirustkova_od, prirustkova_do.AddDays(1));
                        prac_dnu = 0;

                        StrPracdnySvatky prac_dny_j = new StrPracdnySvatky();

                        // Working days plus holidays come from PracdnySvatky over the whole span.
                        // They are counted when there is no exit date or the exit falls after the
                        // start. Someone who left on or before the start gets 0.
                        if (dat_vystupu == new DateTime() || dat_vystupu > prirustkova_do)
                        {
                            prac_dny_j = PracdnySvatky.Get(prirustkova_od, prirustkova_do, typ_kal, smena, zak_uvazek, hod_uvazek);
                            prac_dnu += (decimal) prac_dny_j.Prac.Value + (decimal) prac_dny_j.Svat.Value;
                        }
                        else if (dat_vystupu > prirustkova_od)
                        {
                            prac_dny_j = PracdnySvatky.Get(prirustkova_od, prirustkova_do, typ_kal, smena, zak_uvazek, hod_uvazek);
                            prac_dnu += (decimal) prac_dny_j.Prac.Value + (decimal) prac_dny_j.Svat.Value;
                        }

                        // Closed here because this reader is opened only in this branch.
                        rdr_pp.Close();
                    }

                    // poc_hod takes the value GetDbDecimal returns for column 11 rather than
                    // hodiny1. The one-day extension above therefore does not reset it.
                    row["poc_dnu"] = poc_dnu;
                    row["poc_hod"] = GetNullOrData.GetDbDecimal(rdr,11);
                    row["prac_dny"] = prac_dnu;
                    row["c_novy"] = 222;
                    row["mladistvy"] = 333;
                    row["zobr"] = 444;
                    row["celk_pr_dny"] = 555;
                    row["ind_o1"] = "aaa";
            }
            // The main reader is closed after all rows have been appended, and Table is returned
            // with them.
            rdr.Close();

            return Table;
        }

        public override SestavaSloupce GetSloupce()
        {
            // Each entry gives a column name, a header and a type. The names must match the keys
            // DataBind writes. poc_dnu as decimal and prac_dny as short must match the casts in
            // the summarising Retrieve.
            SestavaSloupce sloupce = new SestavaSloupce();

            SestavaSloupec s;

            s = new SestavaSloupec();
            s.Nazev = "id";
            s.Hlavicka = "Id";
            s.Typ = typeof(int);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "porad_c";
            s.Hlavicka = "Poř.číslo";
            s.Typ = typeof(int);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "str_jme";
            s.Hlavicka = "Příjmení,jméno,titul";
            s.Typ = typeof(string);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "os_cislo";
            s.Hlavicka = "Os.číslo";
            s.Typ = typeof(decimal);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "rodne_cislo";
            s.Hlavicka = "Rodné číslo";
            s.Typ = typeof(string);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "kmen_str";
            s.Hlavicka = "Kmen.středisko";
            s.Typ = typeof(string);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "pomer";
            s.Hlavicka = "Pr.poměr";
            s.Typ = typeof(int);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "kod_nesch";
            s.Hlavicka = "Kód neschopnosti";
            s.Typ = typeof(int);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "nazev_nesch";
            s.Hlavicka = "Kód neschopnosti";
            s.Typ = typeof(string);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "d_od";
            s.Hlavicka = "Datum od";
            s.Typ = typeof(DateTime);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "d_do";
            s.Hlavicka = "Datum do";
            s.Typ = typeof(DateTime);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "poc_dnu";
            s.Hlavicka = "Počet dnů";
            s.Typ = typeof(decimal);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "poc_hod";
            s.Hlavicka = "Počet hodin";
            s.Typ = typeof(decimal);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "prac_dny";
            s.Hlavicka = "Pracovní dny";
            // Declared short even though DataBind assigns a decimal value; the summary's (short)
            // cast relies on this type.
            s.Typ = typeof(short);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "c_novy";
            s.Hlavicka = "Nový";
            s.Typ = typeof(short);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "mladistvy";
            s.Hlavicka = "Mladiství";
            s.Typ = typeof(short);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "zobr";
            s.Hlavicka = "Zobrazení";
            s.Typ = typeof(short);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "celk_pr_dny";
            s.Hlavicka = "Celkem pr.dny";
            s.Typ = typeof(short);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "dat_vyst";
            s.Hlavicka = "Datum výstupu";
            s.Typ = typeof(DateTime);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "ind_o1";
            s.Hlavicka = "Indikace";
            s.Typ = typeof(string);
            sloupce.Add(s);

            s = new SestavaSloupec();
            s.Nazev = "pohlavi";
            s.Hlavicka = "Pohlaví";
            s.Typ = typeof(string);
            sloupce.Add(s);

            return sloupce;
        }
    }
}
