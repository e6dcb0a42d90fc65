/*
 * Reads, writes and deletes project-hour records (table projekty_hod) together with their activity
 * rows (projekty_cinn), and computes project hours from assignment data for import and comparison.
 * DobaNaProjektech turns one joined result set into records, each holding its list of activities.
 * GetDataFromImport derives hours per project from each employment's working-hours fund, less
 * absence hours from getHodFromAbsence, split by assignment share.
 * InsertProjektyFrom_Prac_projekty replaces a request's records with those computed rows.
 * SestavaRozdilu puts stored and computed hours side by side, with employee details.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Pozadavky;

namespace AlriDor.Projekty
{
    /// <summary>
    /// Marks the class as a data object for design-time data-binding tools such as
    /// ObjectDataSource, which can then find its static select, insert, update and delete methods.
    /// </summary>
    [System.ComponentModel.DataObject]
    public class Projekty
    {
        #region Subclasses

        /// <summary>
        /// A generic clone contract, so Clone returns the concrete type instead of the object that
        /// System.ICloneable returns.
        /// </summary>
        public interface ICloneable<T>
        {
            T Clone();
        }

        /// <summary>
        /// One projekty_hod row, plus the project number and name read from cis_projekty and the
        /// activities whose IdProjHod equals its Id.
        /// </summary>
        public class DobaNaProj : ICloneable<DobaNaProj>
        {
            public DobaNaProj()
            {
                // Starts Cinn as an empty list, so Add and Clone work on a new instance without a
                // null check.
                Cinn = new List<CinnNaProj>();
            }
            
            public int Id { get; set; }
            public DateTime Datum { get; set; }
            public decimal OsCislo { get; set; }
            public short CisloPom { get; set; }
            public int IdProj { get; set; }
            public string CisProj { get; set; }
            public string NazevProj { get; set; }
            public int? IdPoz { get; set; }
            /// <summary>
            /// Null means not approved; the schvaleno filter of DobaNaProjektech maps true to IS
            /// NOT NULL and false to IS NULL.
            /// </summary>
            public DateTime? Schvaleno { get; set; }
            public decimal? Hod { get; set; }
            public string Poz { get; set; }
            public bool Deleted { get; set; }
            public List<CinnNaProj> Cinn { get; set; }

            /// <summary>
            /// Copies the scalar fields assigned below and builds a new Cinn list of cloned
            /// activities, so changing the copy's activities leaves the original untouched. Cinn
            /// must not be null, or the query over it throws.
            /// </summary>
            public DobaNaProj Clone()
            {
                return new DobaNaProj
                {
                    Id = this.Id,
                    Datum = this.Datum,
                    OsCislo = this.OsCislo,
                    CisloPom = this.CisloPom,
                    IdProj = this.IdProj,
                    IdPoz = this.IdPoz,
                    Schvaleno = this.Schvaleno,
                    Hod = this.Hod,
                    Poz = this.Poz,
                    Deleted = this.Deleted,
                    Cinn = (from x in this.Cinn
                            select x.Clone()).ToList()
                };
            }
        }

        /// <summary>
        /// One projekty_cinn row; IdProjHod holds the Id of the owning DobaNaProj.
        /// </summary>
        public class CinnNaProj : ICloneable<CinnNaProj>
        {
            public int Id { get; set; }
            public int IdProjHod { get; set; }
            public decimal? Hod { get; set; }
            public string Nazev { get; set; }
            public string Popis { get; set; }
            public bool Deleted { get; set; }

            public CinnNaProj Clone()
            {
                return new CinnNaProj
                {
                    Id = this.Id,
                    IdProjHod = this.IdProjHod,
                    Hod = this.Hod,
                    Nazev = this.Nazev,
                    Popis = this.Popis,
                    Deleted = this.Deleted
                };
            }
        }

        #endregion

        #region Select

        /// <summary>
        /// Single-employee form of the list overload. One os_cislo becomes a one-item list, and
        /// cislo_pom is filtered in memory afterwards because the list overload has no such filter.
        /// Example: os_cislo 123 and cislo_pom 2 query every record of 123, then keep those with
        /// CisloPom 2.
        /// </summary>
        public static List<DobaNaProj> DobaNaProjektech(
            int? id,
            DateTime? obdobi,
            decimal? os_cislo,
            short? cislo_pom,
            int? id_proj,
            int? id_poz,
            bool? schvaleno,
            bool prava_oc)
        {
            // Stays null when no os_cislo is given, which tells the list overload to add no
            // os_cislo condition.
            List<decimal> oc = null;

            if (os_cislo.HasValue)
            {
                oc = new List<decimal>();
                oc.Add(os_cislo.Value);
            }

            var objdobi = DobaNaProjektech(id, obdobi, oc, id_proj, id_poz, schvaleno, prava_oc);

            if (cislo_pom.HasValue)
            {
                var list = objdobi.FindAll(x => x.CisloPom == cislo_pom);
                return list;
            }

            return objdobi;
        }

        /// <summary>
        /// Builds the WHERE clause from the arguments: each null argument leaves its condition out,
        /// and the leading "1 = 1" lets every added condition begin with AND. The LEFT joins keep a
        /// record with no activities as one row whose c columns are null. The reader loop then
        /// folds the rows of each p.id into one DobaNaProj.
        /// </summary>
        public static List<DobaNaProj> DobaNaProjektech(
            int? id,
            DateTime? obdobi,
            List<decimal> os_cislo,
            int? id_proj,
            int? id_poz,
            bool? schvaleno,
            bool prava_oc)
        {
            List<DobaNaProj> result = new List<DobaNaProj>();
            string cmd = "SELECT p.id, p.datum, p.os_cislo, p.cislo_pom, p.id_proj, p.id_poz, p.schvaleno, p.hod, p.poz, c.id AS c_id, c.hod AS c_hod, c.nazev, c.popis, cp.cislo, cp.nazev AS nazev_proj ";
            cmd += " FROM projekty_hod p LEFT OUTER JOIN projekty_cinn c ON c.id_proj_hod = p.id LEFT OUTER JOIN cis_projekty cp ON cp.id = p.id_proj WHERE 1 = 1";
            cmd += id == null ? "" : " AND p.id = @id";
            // obdobi is never compared directly; it only supplies the PrvniDen and PosledniDen
            // bounds passed as @prvni_den and @posledni_den.
            cmd += obdobi == null ? "" : " AND p.datum >= @prvni_den AND p.datum <= @posledni_den";
            cmd += os_cislo == null ? "" : " AND p.os_cislo IN (@os_cislo)";
            cmd += id_proj == null ? "" : " AND p.id_proj = @id_proj";
            cmd += id_poz == null ? "" : " AND p.id_poz = @id_poz";
            // Three states: null adds no filter, true keeps approved records only, false keeps
            // unapproved ones. No parameter is needed for this condition.
            cmd += !schvaleno.HasValue ? "" : schvaleno.Value ? " AND p.schvaleno IS NOT NULL" : " AND p.schvaleno IS NULL";
            cmd += " ORDER BY p.datum, p.os_cislo, p.cislo_pom, p.id_proj, c.id";

            // Every parameter is added even when its condition was left out of the SQL; those
            // carry null. The os_cislo list itself is given as the value of @os_cislo.
            var param = new ParametryPrikazu()
            {
                new VelmeZo("id", DbType.Int32, id),
                new VelmeZo("prvni_den", DbType.DateTime, obdobi == null ? (DateTime?)null : obdobi.GetValueOrDefault().PrvniDen()),
                new VelmeZo("posledni_den", DbType.DateTime, obdobi == null ? (DateTime?)null : obdobi.GetValueOrDefault().PosledniDen()),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("id_proj", DbType.Int32, id_proj),
                new VelmeZo("id_poz", DbType.Int32, id_poz)
            };

            // Starts as null so the finally block can tell whether ExecuteReader returned a reader
            // at all.
            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd, ref param);

                // The two starting values differ, so the first accepted row can never be taken as
                // a continuation of an earlier record.
                int p_id = -1;
                int last_id = -2;

                while (dr.Read())
                {
                    var os_c = GetNullOrData.GetDecimal(dr, "os_cislo", (decimal)0);
                    var c_pom = GetNullOrData.GetInt16(dr, "cislo_pom", (short)0);

                    // With prava_oc false every row is used; with true, only rows for which
                    // Globals.RadkovePrava.OsCislo accepts the employee number and relationship.
                    // Rejected rows leave last_id unchanged.
                    if (!prava_oc || Globals.RadkovePrava.OsCislo(os_c, c_pom))
                    {
                        p_id = GetNullOrData.GetInt32(dr, "id", 0);

                        // A repeated id means another activity of the record just added, since the
                        // join yields one row per activity. This relies on all rows of one p.id
                        // arriving one after another.
                        if (p_id == last_id)
                        {
                            var c = new CinnNaProj();
                            c.Id = GetNullOrData.GetInt32(dr, "c_id", 0);
                            c.Hod = GetNullOrData.GetDecimal(dr, "c_hod");
                            c.Nazev = GetNullOrData.GetString(dr, "nazev", null, true);
                            c.Popis = GetNullOrData.GetString(dr, "popis", null, true);
                            c.IdProjHod = p_id;
                            c.Deleted = false;
                            result.Find(x => x.Id == p_id).Cinn.Add(c);
                        }
                        else
                        {
                            var d = new DobaNaProj();

                            d.Id = p_id;
                            d.Datum = GetNullOrData.GetDateTime(dr, "datum", new DateTime(1900, 1, 1));
                            d.OsCislo = os_c;
                            d.CisloPom = c_pom;
                            d.IdProj = GetNullOrData.GetInt32(dr, "id_proj", 0);
                            d.CisProj = GetNullOrData.GetString(dr, "cislo", true);
                            d.NazevProj = GetNullOrData.GetString(dr, "nazev_proj", true);
                            d.IdPoz = GetNullOrData.GetInt32(dr, "id_poz");
                            d.Schvaleno = GetNullOrData.GetDateTime(dr, "schvaleno");
                            d.Hod = GetNullOrData.GetDecimal(dr, "hod");
                            d.Poz = GetNullOrData.GetString(dr, "poz", null, true);
                            d.Deleted = false;
                            d.Cinn = new List<CinnNaProj>();

                            // Defaults to -1 so a null c_id, meaning no activity from the LEFT
                            // join, differs from any real id; only c_id >= 0 creates an activity.
                            var c_id = GetNullOrData.GetInt32(dr, "c_id", -1);

                            if (c_id >= 0)
                            {
                                var c = new CinnNaProj();
                                c.Id = c_id;
                                c.Hod = GetNullOrData.GetDecimal(dr, "c_hod");
                                c.Nazev = GetNullOrData.GetString(dr, "nazev", null, true);
                                c.Popis = GetNullOrData.GetString(dr, "popis", null, true);
                                c.IdProjHod = d.Id;
                                c.Deleted = false;
                                d.Cinn.Add(c);
                            }

                            result.Add(d);
                        }

                        // Only accepted rows update last_id, so grouping follows the rows that
                        // were kept.
                        last_id = p_id;
                    }
                }
            }
            finally
            {
                // Closes and disposes the reader even when reading or mapping throws.
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return result;
        }

        #endregion

        #region Insert

        public static int InsertDobaNaProj(DobaNaProj item)
        {
            var param = new ParametryPrikazu()
            {
                new VelmeZo("poz", DbType.String, (object)(item.Poz == null ? item.Poz : item.Poz.Length > 250 ? item.Poz.Substring(0, 250) : item.Poz) ?? DBNull.Value)
            };

            return SqlPrikaz.InsertWithSerial(
                "INSERT INTO projekty_hod( id, datum, os_cislo, cislo_pom, id_proj, id_poz, hod, poz ) VALUES( {0}, " +
                SqlPrikaz.ValueToString(item.Datum) + ", " +
                SqlPrikaz.ValueToString(item.OsCislo) + ", " +
                SqlPrikaz.ValueToString(item.CisloPom) + ", " +
                SqlPrikaz.ValueToString(item.IdProj) + ", " +
                SqlPrikaz.ValueToString(item.IdPoz) + ", " +
                SqlPrikaz.ValueToString(item.Hod) + ", " +
                "@poz" +
                " )", "projekty_hod", "id", true, param);
        }

        /// <summary>
        /// Nazev is cut to 25 characters and Popis to 250, and null in either becomes DBNull. The
        /// row is linked to its parent only through item.IdProjHod, so the parent record must
        /// already have its id.
        /// </summary>
        public static int InsertCinnNaProj(CinnNaProj item)
        {
            var param = new ParametryPrikazu()
            {
                new VelmeZo("nazev", DbType.String, (object)(item.Nazev == null ? item.Nazev : item.Nazev.Length > 25 ? item.Nazev.Substring(0, 25) : item.Nazev) ?? DBNull.Value),
                new VelmeZo("popis", DbType.String, (object)(item.Popis == null ? item.Popis : item.Popis.Length > 250 ? item.Popis.Substring(0, 250) : item.Popis) ?? DBNull.Value)
            };

            return SqlPrikaz.InsertWithSerial(
                "INSERT INTO projekty_cinn( id, id_proj_hod, hod, nazev, popis ) VALUES( {0}, " +
                SqlPrikaz.ValueToString(item.IdProjHod) + ", " +
                SqlPrikaz.ValueToString(item.Hod) + ", " +
                "@nazev, " +
                "@popis" +
                " )", "projekty_cinn", "id", true, param);
        }

        #endregion
        
        #region Update

        /// <summary>
        /// Changes only id_proj, hod and poz of the row whose id is item.Id; datum, the employee
        /// fields, id_poz and schvaleno stay as stored. Activities are not touched. Returns what
        /// ExecuteNonQuery reports.
        /// </summary>
        public static int UpdateDobaNaProj(DobaNaProj item)
        {
            var param = new ParametryPrikazu()
            {
                new VelmeZo("poz", DbType.String, (object)(item.Poz == null ? item.Poz : item.Poz.Length > 250 ? item.Poz.Substring(0, 250) : item.Poz) ?? DBNull.Value)
            };

            return SqlPrikaz.ExecuteNonQuery("UPDATE projekty_hod SET id_proj = " + SqlPrikaz.ValueToString(item.IdProj) +
            " ,hod = " + SqlPrikaz.ValueToString(item.Hod) +
            " ,poz = @poz" +
            " WHERE id = " + SqlPrikaz.ValueToString(item.Id), true, param);
        }

        /// <summary>
        /// Changes only hod, nazev and popis of the activity with item.Id, with the same truncation
        /// and null handling as InsertCinnNaProj; IdProjHod is never moved.
        /// </summary>
        public static int UpdateCinnNaProj(CinnNaProj item)
        {
            var param = new ParametryPrikazu()
            {
                new VelmeZo("nazev", DbType.String, (object)(item.Nazev == null ? item.Nazev : item.Nazev.Length > 25 ? item.Nazev.Substring(0, 25) : item.Nazev) ?? DBNull.Value),
                new VelmeZo("popis", DbType.String, (object)(item.Popis == null ? item.Popis : item.Popis.Length > 250 ? item.Popis.Substring(0, 250) : item.Popis) ?? DBNull.Value)
            };

            return SqlPrikaz.ExecuteNonQuery("UPDATE projekty_cinn SET hod = " + SqlPrikaz.ValueToString(item.Hod) +
            " ,nazev = @nazev" +
            " ,popis = @popis" +
            " WHERE id = " + SqlPrikaz.ValueToString(item.Id), true, param);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Removes the record's activities first, then the record, within one connection opened
        /// with a transaction. The result is the sum of both affected counts: 3 activities plus the
        /// record gives 4. Any failure rolls back both deletes and rethrows, so no activity is left
        /// pointing at a removed record.
        /// </summary>
        public static int DeleteDobaNaProj(DobaNaProj item)
        {
            int result = 0;

            using (
                var conn = SqlPrikaz.CreateConnectionWithTrans()
                )
            {
                try
                {
                    string cmd = "DELETE FROM projekty_cinn WHERE id_proj_hod = " + SqlPrikaz.ValueToString(item.Id);
                    result = SqlPrikaz.ExecuteNonQuery(cmd);

                    cmd = "DELETE FROM projekty_hod WHERE id = " + SqlPrikaz.ValueToString(item.Id);
                    result += SqlPrikaz.ExecuteNonQuery(cmd);

                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    result = 0;
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes one activity by id; its parent record and the other activities stay.
        /// </summary>
        public static int DeleteCinnNaProj(CinnNaProj item)
        {
            string cmd = "DELETE FROM projekty_cinn WHERE id = " + SqlPrikaz.ValueToString(item.Id);
            return SqlPrikaz.ExecuteNonQuery(cmd);
        }

        #endregion
        
        #region chci schválit

        /// <summary>
        /// Stamps schvaleno with the given date on every record of request id_poz, whether or not
        /// it was already set, and returns the number of rows changed.
        /// </summary>
        public static int SchvalitKeDni(int id_poz, DateTime schvaleno)
        {
            var sql = "UPDATE projekty_hod SET schvaleno = " + SqlPrikaz.ValueToString(schvaleno) + " WHERE id_poz = " + SqlPrikaz.ValueToString(id_poz);
            return SqlPrikaz.ExecuteNonQuery(sql);
        }
        #endregion

        #region import

        /// <summary>
        /// Deletes every stored record of request id_poz, read with prava_oc false so row
        /// permissions do not narrow the deletion. It then inserts rows freshly computed for the
        /// employee, relationship and period. Each delete runs DeleteDobaNaProj's own transaction.
        /// The return value is the sum of the InsertWithSerial results.
        /// </summary>
        public static int InsertProjektyFrom_Prac_projekty(decimal os_cislo, short cislo_pom, DateTime obdobi, int id_poz)
        {
            int result = 0;

            DobaNaProjektech(null, null, null, null, null, id_poz, null, false).ForEach(x => DeleteDobaNaProj(x));
            GetDataFromImport(obdobi, os_cislo, cislo_pom, id_poz).ForEach(x => result += InsertDobaNaProj(x));

            return result;      
        }

        /// <summary>
        /// Same wrapping as the single-employee DobaNaProjektech: one os_cislo becomes a list, and
        /// cislo_pom is filtered in memory after the computation.
        /// </summary>
        public static List<DobaNaProj> GetDataFromImport(DateTime obdobi, decimal? os_cislo, short? cislo_pom, int? id_poz)
        {
            List<decimal> listOs_cislo = null;

            if (os_cislo.HasValue)
            {
                listOs_cislo = new List<decimal>();
                listOs_cislo.Add(os_cislo.Value);
            }

            var result = GetDataFromImport(obdobi, listOs_cislo, id_poz);

            if (cislo_pom.HasValue)
            {
                var list = result.FindAll(x => x.CisloPom == cislo_pom);
                return list;
            }

            return result;
        }

        /// <summary>
        /// Reads project assignments of the employees that overlap the period. Each is joined with
        /// the prac_postup row valid in the period to get smluv_pom_uv. For each employee and
        /// relationship, the fund is getFond minus absence hours, floored at 0. Each project gets
        /// fund / smluv_pom_uv * uvazek_proj. Example: fund 160, absences 16, smluv_pom_uv 40,
        /// uvazek_proj 20 gives 144 / 40 * 20 = 72. A zero smluv_pom_uv throws
        /// DivideByZeroException.
        /// </summary>
        public static List<DobaNaProj> GetDataFromImport(DateTime obdobi, List<decimal> os_cisla, int? id_poz)
        {
            var result = new List<DobaNaProj>();

            string cmd = "SELECT p.id, p.uvazek_proj, o.smluv_pom_uv, p.os_cislo, p.cislo_pom ";
            cmd += "FROM prac_projekty p INNER JOIN prac_postup o ON o.os_cislo = p.os_cislo AND o.cislo_pom = p.cislo_pom AND o.platnost_od <= @obdobi_do AND ( o.platnost_do >= @obdobi OR o.platnost_do IS NULL ) ";
            cmd += "WHERE p.os_cislo IN (@os_cislo) AND p.prirazen_od <= @obdobi_do AND p.prirazen_do >= @obdobi";

            var param = new ParametryPrikazu()
            {
                new VelmeZo("os_cislo", DbType.Decimal, os_cisla),
                new VelmeZo("obdobi", DbType.DateTime, obdobi),
                new VelmeZo("obdobi_do", DbType.DateTime, obdobi.PosledniDen())
            };

            var dt = SqlPrikaz.ExecuteCommand(cmd, true, ref param);

            // Groups by os_cislo and cislo_pom, so each employment relationship gets its own fund
            // and its own rounding residue.
            foreach (var item in dt.ToList(new {id = 0, uvazek_proj = 0.0M, smluv_pom_uv = 0.0M, os_cislo = 0.0M, cislo_pom = (short)0}).GroupBy(x => new { os_cislo = x.os_cislo, cislo_pom = x.cislo_pom }))
            {
                // Reset for each group, so a residue from one relationship never moves to another.
                decimal zaokrouhovaci_zbytek = 0;

                // A null fund counts as 0; getFond also yields 0 when its lookup throws.
                var fond = getFond(item.Key.os_cislo, item.Key.cislo_pom, obdobi).GetValueOrDefault();
                fond = fond - getHodFromAbsence(obdobi, item.Key.os_cislo, item.Key.cislo_pom);
                fond = fond < 0 ? 0 : fond;

                // Each project's hours go through MRound with step 0.25M, and all projects of the
                // group share zaokrouhovaci_zbytek by ref. The rows get the PrvniDen of obdobi as
                // date and Id 0 until inserted, and are then sorted by IdProj.
                var projList = item.Select(y => new
                {
                    id = y.id,
                    hod = (fond / y.smluv_pom_uv * y.uvazek_proj).MRound(0.25M, ref zaokrouhovaci_zbytek)
                }).Select(x => new DobaNaProj()
                {
                    Datum = obdobi.PrvniDen(),
                    OsCislo = item.Key.os_cislo,
                    CisloPom = item.Key.cislo_pom,
                    IdProj = x.id,
                    IdPoz = id_poz,
                    Hod = x.hod,
                    Cinn = new List<CinnNaProj>()
                }).OrderBy(x => x.IdProj).ToList();

                // Adds the accumulated residue to the project with the highest IdProj, the last
                // one after sorting.
                if (projList.LastOrDefault() != null)
                {
                    projList.LastOrDefault().Hod += zaokrouhovaci_zbytek;
                }

                result.AddRange(projList);
            }

            return result;
        }

        /// <summary>
        /// Loads the stored records of the period under row permissions (prava_oc true). It
        /// computes import hours for the same employee numbers and loads each employee's name,
        /// workplace and centre. It then pairs every stored record with its computed counterpart.
        /// The result is returned as object; callers get the untyped query.
        /// </summary>
        public static object SestavaRozdilu(DateTime obdobi)
        {
            var dobaNaProj = DobaNaProjektech(null, (DateTime?)obdobi, null, null, null, null, null, true);
            var osCisla = dobaNaProj.Select(x => x.OsCislo).Distinct().ToList();
            var importDobyAll = GetDataFromImport(obdobi, osCisla, null);

            //nacist pracovníky, husky
            var param = new ParametryPrikazu()
            {
                new VelmeZo("os_cisla", DbType.Decimal, osCisla),
                new VelmeZo("obdobi", DbType.DateTime, obdobi)
            };       

            // When the period starts at Globals.AktObdobi the current tables pracovnici and
            // prac_pom are used. Otherwise prac_zal and pom_zal are read, each limited by datum =
            // @obdobi in the SQL below.
            var krit_datum = obdobi.PrvniDen() == Globals.AktObdobi ? "pracovnici" : "prac_zal";
            var krit_pom = obdobi.PrvniDen() == Globals.AktObdobi ? "prac_pom" : "pom_zal";

            var cmd = "SELECT z.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, p.id_pracmist, pm.cis_pracmist, pm.naz_pracmist, p.prac_str, ps.cis_divize, ps.skup_str, ps.pobocka, z.id_podniku, ps.nazev AS prac_str_t, pss.skup_nazev AS skup_str_t, pd.naz_divize AS divize_t, pb.nazev AS pb_nazev ";
            cmd += "FROM " + krit_datum + " z INNER JOIN " + krit_pom + " p ON p.os_cislo = z.os_cislo " + (krit_pom == "pom_zal" ? "AND p.datum = @obdobi " : "")+ "LEFT OUTER JOIN stred ps ON ps.str = p.prac_str LEFT OUTER JOIN divize pd ON pd.cis_divize = ps.cis_divize LEFT OUTER JOIN skup_stred pss ON pss.skup_str = ps.skup_str LEFT OUTER JOIN pobocky pb ON pb.pobocka = ps.pobocka LEFT OUTER JOIN prac_mist pm ON pm.id_pracmist = p.id_pracmist ";
            cmd += "WHERE z.os_cislo IN (@os_cisla) " + (krit_datum == "prac_zal" ? "AND z.datum = @obdobi " : "");

            var dt = SqlPrikaz.ExecuteCommand(cmd, true, ref param);

            var husky = dt.ToList(new
            {
                os_cislo = 0.0M,
                cislo_pom = (short)0,
                jmeno = "",
                prijmeni = "",
                id_pracmist = 0,
                cis_pracmist = "",
                naz_pracmist = "",
                prac_str = "",
                cis_divize = "",
                skup_str = 0,
                pobocka = "",
                id_podniku = 0,
                prac_str_t = "",
                skup_str_t = 0,
                divize_t = "",
                pb_nazev = 0
            });

            // The inner join with husky drops a record that has no matching employee row and
            // repeats it for each extra match. The group join with DefaultIfEmpty keeps a record
            // with no computed counterpart, with hod_imp null. hod_diff is true only when computed
            // hours exist and differ from stored ones, and hod_diff_okay is then stored minus
            // computed, else 0. Example: stored 72 and computed 70 give true and 2; stored null
            // and computed 70 give true and null.
            var joinedAndDefaultIfEmpty = from r in dobaNaProj
                                          join e in husky on new { os_cislo = r.OsCislo, cislo_pom = r.CisloPom } equals new { e.os_cislo, e.cislo_pom }
                                          join i in importDobyAll on new { os_cislo = r.OsCislo, cislo_pom = r.CisloPom, id_proj = r.IdProj } equals new { os_cislo = i.OsCislo, cislo_pom = i.CisloPom, id_proj = i.IdProj } into eri
                                          from i in eri.DefaultIfEmpty()
                                          select new
                                          {
                                              //rozdil dob na projektech
                                              os_cislo = r.OsCislo,
                                              cislo_pom = r.CisloPom,
                                              jmeno = e.jmeno,
                                              prijmeni = e.prijmeni,
                                              cis_pracmist = e.cis_pracmist,
                                              naz_pracmist = e.naz_pracmist,
                                              str = e.prac_str,
                                              str_t = e.prac_str_t,
                                              id_poz = r.IdPoz,
                                              poz_url = r.IdPoz == null ? "" : AlriDor.Pozadavky.Pozadavek.BuildURLPozadavkuDetailInterni(r.IdPoz.Value),
                                              id_proj = r.IdProj,
                                              cis_proj = r.CisProj,
                                              nazev_proj = r.NazevProj,
                                              poz = r.Poz,
                                              deleted = r.Deleted,
                                              schvaleno = r.Schvaleno,
                                              hod_dan = r.Hod,
                                              hod_imp = i == null ? (decimal?)null : i.Hod,
                                              hod_diff = r.Hod != (i == null ? (decimal?)null : i.Hod) && (i == null ? false : i.Hod.HasValue),
                                              hod_diff_okay = r.Hod != (i == null ? (decimal?)null : i.Hod) && (i == null ? false : i.Hod.HasValue) ? r.Hod - (i == null ? (decimal?)null : i.Hod) : (decimal?)0
                                          };

            // The query is deferred, so the joins and BuildURLPozadavkuDetailInterni run only when
            // the caller enumerates the result, and run again on each enumeration.
            return joinedAndDefaultIfEmpty;
        }

        /// <summary>
        /// Sums the hours of absences that touch the period, leaving out rows with zpet_propl 's'.
        /// An absence counts if it starts by the period end and either ends on or after the period
        /// start, or has no end and starts within the period. Each absence is clipped to the period
        /// before PracdnySvatky.Get computes its Prhod.
        /// </summary>
        public static decimal getHodFromAbsence(DateTime obdobi, decimal os_cislo, short cislo_pom)
        {
            var result = 0.0M;

            var prvni_den = obdobi.PrvniDen();
            var posledni_den = obdobi.PosledniDen();

            var cmd = 
                @"SELECT dat_od, dat_do, hodiny, hodiny_posl, kod, c_dokladu FROM absence " +
                "WHERE os_cislo = " + SqlPrikaz.ValueToString(os_cislo) + " " +
                "AND cislo_pom = " + SqlPrikaz.ValueToString(cislo_pom) + " " +
                "AND dat_od <= " + SqlPrikaz.ValueToString(obdobi.PosledniDen()) + " " +
                "AND (zpet_propl <> 's' OR zpet_propl IS NULL) " +
                "AND ( ( dat_do >= " + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + " AND dat_do IS NOT NULL ) OR ( dat_od >= " + SqlPrikaz.ValueToString(obdobi.PrvniDen()) + " AND dat_do IS NULL ) )";

            IDataReader dr = null;
            try
            {
                dr = SqlPrikaz.ExecuteReader(cmd);

                while (dr.Read())
                {
                    var d_od = GetNullOrData.GetDateTime(dr, "dat_od", default(System.DateTime));
                    var d_do = GetNullOrData.GetDateTime(dr, "dat_do");
                    var h_r = GetNullOrData.GetDecimal(dr, "hodiny", (decimal)0);
                    var h_p = GetNullOrData.GetDecimal(dr, "hodiny_posl", (decimal)0);
                    var kod = GetNullOrData.GetInt16(dr, "kod", (Int16)0);

                    var sv = new List<Int16> { 508, 509, 510, 511, 512, 517, 540 };
                    var ot = new List<Int16> { 855, 849 };

                    // Clips the absence to the period: an absence from the 20th of the previous
                    // month starts at the period's first day.
                    var datum_od = d_od >= prvni_den ? d_od : prvni_den;
                    // A missing end date is treated as open, so the absence runs to the period's
                    // last day.
                    var datum_do = d_do != null && d_do.Value <= posledni_den ? d_do.Value : posledni_den;
                    var vypPraco = AlriDor.Funkce.PracdnySvatky.Get(os_cislo, cislo_pom, datum_od, datum_do, datum_od);

                    // For these codes, the hours added are Prhod of the clipped range minus the
                    // summed hod_zam of the same c_dokladu in absence_otcovska. A null sum counts
                    // as 0, and a null Prhod adds nothing.
                    if (ot.Contains(kod)) // otcovská dovolená
                    {
                        var c_dokladu = GetNullOrData.GetInt32(dr, "c_dokladu", (int)0);

                        var par = new ParametryPrikazu()
                        {
                            new VelmeZo("c_dokladu", DbType.Int32, c_dokladu)
                        };

                        var hrazeno_zam = SqlPrikaz.ExecuteScalar<decimal?>("SELECT SUM(hod_zam) FROM absence_otcovska WHERE c_dokladu = @c_dokladu", ref par);

                        result += vypPraco.Prhod == null ? 0 : vypPraco.Prhod.Value - hrazeno_zam.GetValueOrDefault();
                    }
                    else if (sv.Contains(kod)) //svátky
                    {
                        // For these codes, the result is Prhod less hodiny and hodiny_posl, so
                        // Prhod 16 with hodiny 8 adds 8. A contribution can be negative; only the
                        // caller's final fund is floored at 0.
                        result += (vypPraco.Prhod == null ? 0 : vypPraco.Prhod.Value) - (h_r + h_p);
                    }
                    else
                    {
                        // All other codes add the stored hodiny only; Prhod is computed but not
                        // used for them.
                        result += h_r;
                    }
                }
            }
            finally
            {
                // Closes and disposes the reader in every case, including an exception from
                // PracdnySvatky.Get or the scalar query.
                if (dr != null)
                {
                    if (!dr.IsClosed) dr.Close();
                    dr.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Returns Prhod of PracdnySvatky.Get over the whole period, using its PrvniDen and
        /// PosledniDen. Any exception gives 0, while a null Prhod is passed through as null.
        /// </summary>
        public static decimal? getFond(decimal os_cislo, short cislo_pom, DateTime obdobi)
        {
            try
            {
                return AlriDor.Funkce.PracdnySvatky.Get(os_cislo, cislo_pom, obdobi.PrvniDen(), obdobi.PosledniDen(), obdobi.PrvniDen()).Prhod;
            }
            catch
            {
                return (decimal)0;
            }
        }

        #endregion
    }
}
