/*
 * Reads the permission entries of stromevpol_cis and their four kinds of binding (stromevpol_osoby
 * for single people, stromevpol_skup_os for employee groups, stromevpol_pm for work positions,
 * stromevpol_skup_pm for position groups), and returns them as DataTables for data-bound controls.
 * EvidenceOpravneni works in two directions: from Globals.OsCislo to the entries that reach it,
 * and from one entry id to the people it reaches. Each row is tagged Z, SZ, M or SM. Its public
 * overloads first set _jenPlatne and _datum, which the private queries then read. PracPomery lists
 * prac_pom rows filtered by state and by row rights, each with its direct superiors.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections.Generic;
using AlriDor.Funkce;
using AlriDor.Data;

namespace AlriDor.ZakSpec
{
    /// <summary>
    /// Objekt pro zapouzdření oprávnění
    /// </summary>
    [AuthorAttribute("AB", "2009-01-19")]
    [DataObject]
    public class EvidenceOpravneni
    {
        /// <summary>
        /// When true, the binding and membership queries keep only rows whose plati_od/plati_do
        /// window contains _datum, and a null bound counts as open; each public method sets it
        /// before calling OpravneniZam or Vlastnici, so the value is shared by every helper during
        /// that call and stays on the instance afterwards.
        /// </summary>
        private bool _jenPlatne;
        /// <summary>
        /// Day the validity window is tested against; it is read only while _jenPlatne is true, and
        /// the unfiltered overloads leave it at whatever an earlier call stored.
        /// </summary>
        private DateTime _datum;

        /// <summary>
        /// Collects the id_skup_zam values from skup_zam rows whose os_cislo equals
        /// Globals.OsCislo, limited to memberships valid on _datum when _jenPlatne is set; an empty
        /// array comes back when no row matches.
        /// </summary>
        private int[] SkupinyZamestnance(Decimal osCislo)
        {
            List<int> vratit = new List<int>();
            string prikaz = "select id_skup_zam from skup_zam where os_cislo = " + Globals.OsCislo.ToString();
            if (_jenPlatne)
            {
                // Both bounds are optional: a row with plati_od null and plati_do the day before
                // _datum is dropped, while a row with both bounds null is always kept.
                prikaz = prikaz + " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }

            // Declared outside the try and set to null so that finally can tell whether
            // ExecuteReader returned a reader at all; the reader is then closed and disposed even
            // when reading throws.
            System.Data.IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    int idSkupiny = GetNullOrData.GetInt32(dr, 0, 0);
                    vratit.Add(idSkupiny);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vratit.ToArray();
        }
        /// <summary>
        /// Same pattern as SkupinyZamestnance for one work position: returns the id_skup_pm groups
        /// in skup_pm that contain idPracMista, date-filtered when _jenPlatne is set; OpravneniZam
        /// calls it once for each position of the logged-in employee.
        /// </summary>
        private int[] SkupinyPM(int idPracMista)
        {
            List<int> vratit = new List<int>();
            string prikaz = "select id_skup_pm from skup_pm where id_pracmist = " + idPracMista.ToString();
            if (_jenPlatne)
            {
                prikaz = prikaz + " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }

            System.Data.IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    int idSkupiny = GetNullOrData.GetInt32(dr, 0, 0);
                    vratit.Add(idSkupiny);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vratit.ToArray();
        }
        /// <summary>
        /// Inverse of SkupinyZamestnance: returns the os_cislo members of one employee group under
        /// the same optional date window, but keeps a member only when rp.OsCislo returns true for
        /// it, so the result can be shorter than the group; Vlastnici calls it once per group
        /// binding it reads.
        /// </summary>
        private Decimal[] ClenoveSZ(int idSkupiny)
        {
            List<Decimal> vratit = new List<decimal>();
            Prava.RadkovePrava rp = Globals.RadkovePrava;
            string prikaz = "select os_cislo from skup_zam where id_skup_zam = " + idSkupiny.ToString();
            if (_jenPlatne)
            {
                prikaz = prikaz + " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }

            System.Data.IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    Decimal osCislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    if (rp.OsCislo(osCislo))
                    {
                        vratit.Add(osCislo);
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return vratit.ToArray();
        }
        /// <summary>
        /// Returns the personal numbers on work position idPracMista, keeping a row only when
        /// rp.OsCislo accepts its os_cislo and cislo_pom pair; unlike the other helpers it has no
        /// plati_od/plati_do window, and the date chooses the source table instead.
        /// </summary>
        private Decimal[] ZamestnanciNaPM(int idPracMista)
        {
            List<Decimal> vratit = new List<decimal>();
            Prava.RadkovePrava rp = Globals.RadkovePrava;
            string prikaz;
            // A filtered date before Globals.AktObdobi is answered from pom_zal rows stored under
            // the first day of the month of _datum, so any day inside a month maps to day 1 of
            // that month; otherwise, and in every unfiltered call, the current prac_pom rows are
            // read and _datum has no effect.
            if (_jenPlatne && _datum < Globals.AktObdobi)
            {
                DateTime mesic = new DateTime(_datum.Year, _datum.Month, 1);
                prikaz = "select os_cislo, cislo_pom from pom_zal where id_pracmist = " + idPracMista.ToString() + " and datum = " + Data.SqlPrikaz.DateTimeToString(mesic);
            }
            else
            {
                prikaz = "select os_cislo, cislo_pom from prac_pom where id_pracmist = " + idPracMista.ToString();
            }

            System.Data.IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    // Columns are read by name because the select returns two; a person with two
                    // relationships on the same position is added once for each relationship.
                    Decimal osCislo = GetNullOrData.GetDecimal(dr, "os_cislo", 0);
                    Int16 cisloPomeru = GetNullOrData.GetInt16(dr, "cislo_pom", 0);
                    if (rp.OsCislo(osCislo, cisloPomeru))
                    {
                        vratit.Add(osCislo);
                    }
                }
            }
            finally
            {
                if (!dr.IsClosed) dr.Close();
                dr.Dispose();
            }

            return vratit.ToArray();
        }
        /// <summary>
        /// Inverse of SkupinyPM: lists the id_pracmist members of one position group from skup_pm
        /// with the same optional date window; Vlastnici passes each result on to ZamestnanciNaPM.
        /// </summary>
        private int[] ClenoveSM(int idSkupiny)
        {
            List<int> vratit = new List<int>();
            string prikaz = "select id_pracmist from skup_pm where id_skup_pm = " + idSkupiny.ToString();
            if (_jenPlatne)
            {
                prikaz = prikaz + " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }

            System.Data.IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    int idPracMista = GetNullOrData.GetInt32(dr, 0, 0);
                    vratit.Add(idPracMista);
                }
            }
            finally
            {
                if (!dr.IsClosed) dr.Close();
                dr.Dispose();
            }

            return vratit.ToArray();
        }

        /// <summary>
        /// Builds the permission list for Globals.OsCislo in four passes in a fixed order: direct
        /// bindings, employee groups, work positions, then the groups of those positions. Each pass
        /// joins its binding table to stromevpol_cis on id_opr and fills the same six columns, so
        /// only typ_vazby tells the rows apart. No rows are merged, so a permission reached by two
        /// paths appears twice.
        /// </summary>
        private DataTable OpravneniZam()
        {
            DataTable vratit = new DataTable();
            vratit.Columns.Add("id", typeof(int));
            vratit.Columns.Add("nazev", typeof(string));
            vratit.Columns.Add("popis", typeof(string));
            vratit.Columns.Add("plati_od", typeof(DateTime));
            vratit.Columns.Add("plati_do", typeof(DateTime));
            vratit.Columns.Add("typ_vazby", typeof(string));

            string prikaz;
            System.Data.IDataReader dr;
            // polozka is stored as nazev; the o. prefix in the date filter below means the
            // validity of the binding row is tested, not anything on stromevpol_cis.
            prikaz = "select o.id_opr, o.plati_od, o.plati_do, c.polozka, c.popis from stromevpol_osoby o, stromevpol_cis c where o.os_cislo = " +
                Globals.OsCislo.ToString() + " and o.id_opr = c.id_opr";
            if (_jenPlatne)
            {
                prikaz += " and (o.plati_od is null or o.plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (o.plati_do is null or o.plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }
            dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    // Rows.Add() with no values appends an empty row at once, and its cells are
                    // then set by column name, so the select list does not have to follow the
                    // table's column order.
                    DataRow newRow = vratit.Rows.Add();
                    newRow["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                    newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                    newRow["nazev"] = GetNullOrData.GetDbString(dr, 3);
                    newRow["popis"] = GetNullOrData.GetDbString(dr, 4);
                    // Z marks a binding made directly to the employee, with no group or position
                    // in between.
                    newRow["typ_vazby"] = "Z";
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            //  oprávnìní pøed skupiny zamìstnance
            foreach (int idSkupZam in SkupinyZamestnance(Globals.OsCislo))
            {
                // The group name is looked up once per group, before its bindings are read; when
                // ExecuteScalarString gives null the tag is plain SZ, otherwise SZ: followed by
                // that name.
                string nazevSkup = SqlPrikaz.ExecuteScalarString("select nazev from cis_skup_zam where id_skup_zam = " + idSkupZam.ToString());
                prikaz = "select o.id_opr, o.plati_od, o.plati_do, c.polozka, c.popis from stromevpol_skup_os o, stromevpol_cis c where o.id_skup_zam = " +
                    idSkupZam.ToString() + " and o.id_opr = c.id_opr";
                if (_jenPlatne)
                {
                    prikaz += " and (o.plati_od is null or o.plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (o.plati_do is null or o.plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
                }
                dr = null;
                try
                {
                    dr = SqlPrikaz.ExecuteReader(prikaz);
                    while (dr.Read())
                    {
                        DataRow newRow = vratit.Rows.Add();
                        newRow["id"] = GetNullOrData.GetDbInt32(dr, 0);
                        newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                        newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                        newRow["nazev"] = GetNullOrData.GetDbString(dr, 3);
                        newRow["popis"] = GetNullOrData.GetDbString(dr, 4);
                        newRow["typ_vazby"] = (nazevSkup == null) ? "SZ" : "SZ: " + nazevSkup;
                    }
                }
                finally
                {
                    if (dr != null)
                    {
                        if (!dr.IsClosed) dr.Close();
                        dr.Dispose();
                    }
                }
            }

            //  oprávìní pøedávaná na pracovní místo
            int[] idMista;
            // Position ids come from PracovniMista.PracMista.ZamPM, and _datum is passed only in
            // the filtered case; the array is kept in idMista because both the position pass and
            // the position-group pass below walk it.
            if (_jenPlatne)
            {
                idMista = PracovniMista.PracMista.ZamPM(Globals.OsCislo, _datum);
            }
            else
            {
                idMista = PracovniMista.PracMista.ZamPM(Globals.OsCislo);
            }
            foreach (int idPracMista in idMista)
            {
                // CelyNazev is fetched once per position and gives the tag M, or M: followed by
                // the name when one is returned.
                string nazevMista = PracovniMista.PracMisto.CelyNazev(idPracMista);
                prikaz = "select o.id_opr, o.plati_od, o.plati_do, c.polozka, c.popis from stromevpol_pm o, stromevpol_cis c where o.id_pracmist = " +
                    idPracMista.ToString() + " and o.id_opr = c.id_opr";
                if (_jenPlatne)
                {
                    prikaz += " and (o.plati_od is null or o.plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (o.plati_do is null or o.plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
                }
                dr = null;
                try
                {
                    dr = SqlPrikaz.ExecuteReader(prikaz);
                    while (dr.Read())
                    {
                        DataRow newRow = vratit.Rows.Add();
                        newRow["id"] = GetNullOrData.GetDbInt32(dr, 0);
                        newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                        newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                        newRow["nazev"] = GetNullOrData.GetDbString(dr, 3);
                        newRow["popis"] = GetNullOrData.GetDbString(dr, 4);
                        newRow["typ_vazby"] = (nazevMista == null) ? "M" : "M: " + nazevMista;
                    }
                }
                finally
                {
                    if (dr != null)
                    {
                        if (!dr.IsClosed) dr.Close();
                        dr.Dispose();
                    }
                }
            }

            //  oprávìní pøedávaná na skupiny pracovních míst
            foreach (int idPracMista in idMista)
            {
                // Groups are looked up per position, so a group containing two of the employee's
                // positions is queried, and its permissions added, once for each of them.
                foreach (int idSkupPM in SkupinyPM(idPracMista))
                {
                    string nazevSkup = SqlPrikaz.ExecuteScalarString("select nazev from cis_skup_pm where id_skup_pm = " + idSkupPM.ToString());
                    prikaz = "select o.id_opr, o.plati_od, o.plati_do, c.polozka, c.popis from stromevpol_skup_pm o, stromevpol_cis c where o.id_skup_pm = " +
                        idSkupPM.ToString() + " and o.id_opr = c.id_opr";
                    if (_jenPlatne)
                    {
                        prikaz += " and (o.plati_od is null or o.plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (o.plati_do is null or o.plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
                    }
                    dr = null;
                    try
                    {
                        dr = SqlPrikaz.ExecuteReader(prikaz);
                        while (dr.Read())
                        {
                            DataRow newRow = vratit.Rows.Add();
                            newRow["id"] = GetNullOrData.GetDbInt32(dr, 0);
                            newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                            newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                            newRow["nazev"] = GetNullOrData.GetDbString(dr, 3);
                            newRow["popis"] = GetNullOrData.GetDbString(dr, 4);
                            // SM tags the rows of this last pass, with the cis_skup_pm name
                            // appended when the lookup found one.
                            newRow["typ_vazby"] = (nazevSkup == null) ? "SM" : "SM: " + nazevSkup;
                        }
                    }
                    finally
                    {
                        if (dr != null)
                        {
                            if (!dr.IsClosed) dr.Close();
                            dr.Dispose();
                        }
                    }
                }
            }

            // Rows stay in insertion order, Z rows first, then SZ, M and SM; no sorting is done
            // here.
            return vratit;
        }
        /// <summary>
        /// Opposite direction of OpravneniZam: for one id_opr it expands each of the four binding
        /// kinds into single people, and each row carries os_cislo, the Pracovnik.CeleJmeno result,
        /// the binding's validity and the typ_vazby tag. Rows are not merged, so a person covered
        /// directly and through a group gets two rows.
        /// </summary>
        private DataTable Vlastnici(int idOpravneni)
        {
            DataTable vratit = new DataTable();
            vratit.Columns.Add("os_cislo", typeof(Decimal));
            vratit.Columns.Add("jmeno", typeof(string));
            vratit.Columns.Add("plati_od", typeof(DateTime));
            vratit.Columns.Add("plati_do", typeof(DateTime));
            vratit.Columns.Add("typ_vazby", typeof(string));
            Prava.RadkovePrava rp = Globals.RadkovePrava;

            //  zamìstnanci
            string prikaz = "select os_cislo, plati_od, plati_do from stromevpol_osoby where id_opr = " + idOpravneni.ToString();
            if (_jenPlatne)
            {
                prikaz += " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }
            System.Data.IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    Decimal osCislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    // Direct bindings also go through rp.OsCislo, so people rejected there are
                    // left out just like filtered group members.
                    if (rp.OsCislo(osCislo))
                    {
                        DataRow newRow = vratit.Rows.Add();
                        newRow["os_cislo"] = osCislo;
                        newRow["jmeno"] = Pracovnik.CeleJmeno(osCislo);
                        newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                        newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                        newRow["typ_vazby"] = "Z";
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            //  skupiny zamìstnancù
            prikaz = "select id_skup_zam, plati_od, plati_do from stromevpol_skup_os where id_opr = " + idOpravneni.ToString();
            if (_jenPlatne)
            {
                prikaz += " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }
            dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    // Each group binding row becomes one row per member returned by ClenoveSZ,
                    // while the outer reader stays open; plati_od and plati_do still come from
                    // that outer reader.
                    int idSkupZam = GetNullOrData.GetInt32(dr, 0, 0);
                    string nazevSkup = SqlPrikaz.ExecuteScalarString("select nazev from cis_skup_zam where id_skup_zam = " + idSkupZam.ToString());
                    foreach (Decimal osCislo in ClenoveSZ(idSkupZam))
                    {
                        DataRow newRow = vratit.Rows.Add();
                        newRow["os_cislo"] = osCislo;
                        newRow["jmeno"] = Pracovnik.CeleJmeno(osCislo);
                        // The dates are those of the group binding, not of the membership: a group
                        // with three accepted members bound once yields three rows sharing the
                        // same plati_od and plati_do.
                        newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                        newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                        newRow["typ_vazby"] = (nazevSkup == null) ? "SZ" : "SZ: " + nazevSkup;
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            //  prac. místa
            prikaz = "select id_pracmist, plati_od, plati_do from stromevpol_pm where id_opr = " + idOpravneni.ToString();
            if (_jenPlatne)
            {
                prikaz += " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }
            dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    // The position name is read once per binding row and reused for every person
                    // on that position.
                    int idPracMista = GetNullOrData.GetInt32(dr, 0, 0);
                    string nazevPracMista = PracovniMista.PracMisto.CelyNazev(idPracMista);
                    // Each position binding expands to the people ZamestnanciNaPM returns, whose
                    // source table depends on whether _datum is before Globals.AktObdobi.
                    foreach (Decimal osCislo in ZamestnanciNaPM(idPracMista))
                    {
                        DataRow newRow = vratit.Rows.Add();
                        newRow["os_cislo"] = osCislo;
                        newRow["jmeno"] = Pracovnik.CeleJmeno(osCislo);
                        newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                        newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                        newRow["typ_vazby"] = (nazevPracMista == null) ? "M" : "M: " + nazevPracMista;
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            //  skup. prac. míst
            prikaz = "select id_skup_pm, plati_od, plati_do from stromevpol_skup_pm where id_opr = " + idOpravneni.ToString();
            if (_jenPlatne)
            {
                prikaz += " and (plati_od is null or plati_od <= " + Data.SqlPrikaz.DateTimeToString(_datum) + ") and (plati_do is null or plati_do >= " + Data.SqlPrikaz.DateTimeToString(_datum) + ")";
            }
            dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    // Two-level expansion: group to positions through ClenoveSM, then positions to
                    // people through ZamestnanciNaPM; with two positions of two people each, one
                    // binding row gives four SM rows.
                    int idSkupPM = GetNullOrData.GetInt32(dr, 0, 0);
                    string nazevSkup = SqlPrikaz.ExecuteScalarString("select nazev from cis_skup_pm where id_skup_pm = " + idSkupPM.ToString());
                    foreach (int idMista in ClenoveSM(idSkupPM))
                    {
                        foreach (Decimal osCislo in ZamestnanciNaPM(idMista))
                        {
                            DataRow newRow = vratit.Rows.Add();
                            newRow["os_cislo"] = osCislo;
                            newRow["jmeno"] = Pracovnik.CeleJmeno(osCislo);
                            newRow["plati_od"] = GetNullOrData.GetDbDateTime(dr, 1);
                            newRow["plati_do"] = GetNullOrData.GetDbDateTime(dr, 2);
                            newRow["typ_vazby"] = (nazevSkup == null) ? "SM" : "SM: " + nazevSkup;
                        }
                    }
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            // Rows are in the order Z, SZ, M, SM, each block in reader order; no sorting is done
            // here.
            return vratit;
        }

        /// <summary>
        /// Výpis všech oprávnìní, které jsou pøiøazeny pøímo nebo nepøímo pøihlášenému zamìstnanci
        /// </summary>
        /// <returns>DataTable:
        /// id oprávnìní,
        /// název,
        /// popis,
        /// typ vazby (Z/SZ/M/SM),
        /// plati_od,
        /// plati_do</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable OpravneniZamestnance()
        {
            // Clears the filter so every binding and membership is listed whatever its validity;
            // _datum is not changed.
            _jenPlatne = false;
            return OpravneniZam();
        }
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable OpravneniZamestnance(DateTime keDni)
        {
            // The flag and the day must both be set before OpravneniZam runs, because every helper
            // reads them from the instance rather than taking them as arguments.
            _jenPlatne = true;
            _datum = keDni;
            return OpravneniZam();
        }
        /// <summary>
        /// tabulka oprávnìní
        /// </summary>
        /// <returns>NVTree:
        /// id,
        /// nadrizene_id,
        /// nazev</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public AlriDor.Data.NVTree StromOpravneni()
        {
            // Loads every stromevpol_cis row, with no date filter, into an id/nadrizene_id/nazev
            // table and then hands it to NVTree.Fill.
            DataTable strom = new DataTable();
            strom.Columns.Add("id", typeof(int));
            strom.Columns.Add("nadrizene_id", typeof(int));
            strom.Columns.Add("nazev", typeof(String));

            System.Data.IDataReader dr = null;
            string prikaz = "select id_opr, nadrizene_id, polozka from stromevpol_cis";
            try
            {
                dr = SqlPrikaz.ExecuteReader(prikaz);
                while (dr.Read())
                {
                    DataRow newRow = strom.Rows.Add();
                    newRow["id"] = GetNullOrData.GetDbInt32(dr, 0);
                    newRow["nadrizene_id"] = GetNullOrData.GetDbInt32(dr, 1);
                    newRow["nazev"] = GetNullOrData.GetString(dr, 2);
                }
            }
            finally
            {
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            AlriDor.Data.NVTree vratit = new AlriDor.Data.NVTree();
            // Fill gets the key column names and the row filter nadrizene_id = 0 as strings, so
            // renaming the id or nadrizene_id columns above also means changing these arguments.
            vratit.Fill(strom, "id", "nadrizene_id", "nadrizene_id = 0");

            return vratit;
        }

        /// <summary>
        /// Výpis všech zamìstnancù i skupin zamìstnancù, kterým bylo pøidìleno tohle oprávnìní
        /// </summary>
        /// <param name="id">id oprávnìní</param>
        /// <returns>DataTable:
        /// os_cislo,
        /// jmeno,
        /// typ_vazby (Z/SZ/M/SM),
        /// plati_od,
        /// plati_do</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable VlastniciOpravneni(int id)
        {
            // Unfiltered lookup: every binding and membership of this id_opr is expanded, whatever
            // its validity.
            _jenPlatne = false;
            return Vlastnici(id);
        }
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable VlastniciOpravneni(int id, DateTime keDni)
        {
            // Limits bindings, memberships and the choice of position table to keDni; the order
            // matters because Vlastnici and its helpers read both fields.
            _jenPlatne = true;
            _datum = keDni;
            return Vlastnici(id);
        }
    }    //  class EvidenceOpravneni


    /// <summary>
    /// Objekt pro zapouzdøení pracovního pomìru
    /// </summary>
    [DataObject]
    public class PracPomery
    {
        /// <summary>
        /// Lists employment relationships from prac_pom, narrowed by vyber, drops the rows rp.Pravo
        /// rejects, and adds to each kept row the person's name, the full position name and the
        /// direct superiors.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable SeznamSNadrizenym(string vyber)
        {
            Prava.RadkovePrava rp = Globals.RadkovePrava;
            Obecne.StrukturaOrganizace stroKomp = new AlriDor.Obecne.StrukturaOrganizace();

            //  deklarace tabulky wyniku a jejich položky
            DataTable tabulka = new DataTable();
            // The table holds twelve columns; prac_misto and nadrizeny are computed per row rather
            // than read straight from prac_pom.
            tabulka.Columns.Add("os_cislo", typeof(decimal));
            tabulka.Columns.Add("cislo_pom", typeof(short));
            tabulka.Columns.Add("zamestnanec", typeof(string));
            tabulka.Columns.Add("prac_str", typeof(string));
            tabulka.Columns.Add("druh_pom", typeof(string));
            tabulka.Columns.Add("prac_misto", typeof(string));
            tabulka.Columns.Add("prac_kateg", typeof(short));
            tabulka.Columns.Add("trida", typeof(short));
            tabulka.Columns.Add("tarif", typeof(decimal));
            tabulka.Columns.Add("datum_nastupu", typeof(DateTime));
            tabulka.Columns.Add("datum_ukonc", typeof(DateTime));
            tabulka.Columns.Add("nadrizeny", typeof(string));

            // id_pracmist is selected so it can be turned into a position name below; it is not
            // copied into the table.
            string prikaz = "select os_cislo, cislo_pom, prac_str, druh_pom_j, id_pracmist, prac_kateg, trida, tarif, datum_nastupu, datum_ukonc from prac_pom";

            //  zúžení výbìru na aktivní pomìry
            if (vyber == "aktivni")
            {
                // aktivni keeps relationships started on or before today and not yet ended: an end
                // date equal to today still counts as active, and a missing end date means open.
                prikaz = prikaz + " where datum_nastupu <= " + Data.SqlPrikaz.DateTimeToString(DateTime.Today);
                prikaz = prikaz + " and (datum_ukonc >= " + Data.SqlPrikaz.DateTimeToString(DateTime.Today) + " or datum_ukonc is null)";
            }
            //  zúžení výbìru na ukonèené pomìry
            else if (vyber == "ukoncene")
            {
                // ukoncene keeps only end dates strictly before today, so a relationship ending
                // today falls under aktivni, not here; any other vyber value, null included, adds
                // no where clause and lists every row.
                prikaz = prikaz + " where datum_ukonc < " + Data.SqlPrikaz.DateTimeToString(DateTime.Today);
            }
            // Rows are added in reader order, so sorting by os_cislo and then cislo_pom keeps all
            // relationships of one person together in the output.
            prikaz = prikaz + " order by os_cislo, cislo_pom";

            // The using block disposes the reader even when a name lookup or superior search
            // throws partway through.
            using (System.Data.IDataReader dr = SqlPrikaz.ExecuteReader(prikaz))
            {
                while (dr.Read())
                {
                    //  naètení hodnot o osobním èísle, èísle pomìru a název organizace
                    decimal osCislo = GetNullOrData.GetDecimal(dr, "os_cislo", 0);
                    // prac_str is trimmed before both the rights check and storage, so surrounding
                    // spaces in the stored value reach neither rp.Pravo nor the table.
                    string prac_str = GetNullOrData.GetString(dr, "prac_str", "").Trim();
                    Int16 cisloPomeru = GetNullOrData.GetInt16(dr, "cislo_pom", 0);

                    //  kontrola, zda mìm opravnìní vidìt organizaci tohoto pomìru
                    if (rp.Pravo(osCislo, cisloPomeru, prac_str))
                    {
                        //  pøidání do tabulky
                        DataRow newRow = tabulka.Rows.Add();
                        newRow["os_cislo"] = osCislo;
                        newRow["cislo_pom"] = cisloPomeru;
                        newRow["zamestnanec"] = Funkce.Pracovnik.CeleJmeno(osCislo);
                        newRow["prac_str"] = prac_str;
                        newRow["druh_pom"] = GetNullOrData.GetDbString(dr, "druh_pom_j");
                        // -1 is passed as the last argument and tested afterwards; when it comes
                        // back, prac_misto is left unset and CelyNazev is not called.
                        int idPracMista = GetNullOrData.GetInt32(dr, "id_pracmist", -1);
                        if (idPracMista != -1)
                            newRow["prac_misto"] = PracovniMista.PracMisto.CelyNazev(idPracMista);
                        newRow["prac_kateg"] = GetNullOrData.GetDbInt16(dr, "prac_kateg");
                        newRow["trida"] = GetNullOrData.GetDbInt16(dr, "trida");
                        newRow["tarif"] = GetNullOrData.GetDbDecimal(dr, "tarif");
                        newRow["datum_nastupu"] = GetNullOrData.GetDbDateTime(dr, "datum_nastupu");
                        newRow["datum_ukonc"] = GetNullOrData.GetDbDateTime(dr, "datum_ukonc");

                        // StrukturaOrganizace is created once before the loop and reused for every
                        // kept relationship, one superior search per row.
                        List<Funkce.OSC_POMER> nad = stroKomp.NajdiPrimeNadrizene(new OSC_POMER() { Os_cislo = osCislo, Cislo_pom = cisloPomeru });
                        nad.Sort();
                        // The sorted list is joined with a comma and a space: superiors A and B
                        // give A, B, and no superiors give an empty string rather than an unset
                        // cell.
                        string nadStr = "";
                        foreach (Funkce.OSC_POMER oPom in nad)
                        {
                            // Each superior is shown through Pracovnik.OsCisloCeleJmeno for its
                            // os_cislo, so two superior relationships of one person add that
                            // person twice.
                            string nadrizeny = Funkce.Pracovnik.OsCisloCeleJmeno(oPom.Os_cislo);
                            if (nadStr.Length > 0)
                                nadStr += ", ";
                            nadStr += nadrizeny.ToString();
                        }
                        newRow["nadrizeny"] = nadStr;
                    }
                }
                dr.Close(); dr.Dispose();
            }
            // Relationships the rights check rejected are simply missing; the table gives no count
            // or marker for them.
            return tabulka;
        }
    }    //  class PracPomery

}    //  namespace AlriDor.ZakSpec
