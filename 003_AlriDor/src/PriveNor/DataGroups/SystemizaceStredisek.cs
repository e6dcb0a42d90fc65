/*
 * Produces a table of organisational units for the API from today's valid company systemization.
 * _OrgUnitList walks the systemization tree and turns each work position that has a center code
 * into a SystData record. It keeps the records whose center differs from their superior's and
 * reduces them to one OrgUnit per center code, preferring a leader position. GetData copies each
 * unit into a row. When a unit has a leader position, GetData asks _GetHeadEmplyee for the
 * personal number of an employee at that position. GetDataExternal exposes the same result to
 * outside callers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.PracovniMista;
using AlriDor.Systemizace;

namespace AlriDor.PriveNor.DataGroups
{
    public class SystemizaceStredisek : DataRead
    {
        public SystemizaceStredisek(APIType aAPIType) : base(aAPIType)
        {
        }
        public override string ItemGroup => "SystemizaceStredisek";

        /// <summary>
        /// Intermediate record for one work position: its id, its own center code, whether it is
        /// flagged as leading, and the center code of its direct superior.
        /// </summary>
        private class SystData
        {
            public int IdWP { get; set; }
            public string CenterCode { get; set; }
            public bool IsLeader { get; set; }
            public string ParentCenterCode { get; set; }
        }

        /// <summary>
        /// One output unit. IdWPLeader is set only when the position chosen for the unit is a
        /// leader position.
        /// </summary>
        public class OrgUnit
        {
            public string Code { get; set; }
            public string Name { get; set; }
            public bool IsLeader { get; set; }
            public int? IdWPLeader { get; set; }
            public string ParentCode { get; set; }
        }

        protected override DataTable GetData(bool aIgnoreSQLSearchCondition = false)
        {
            DataTable result = new DataTable(ItemGroup);
            result.Columns.Add("Kod", typeof(string));
            result.Columns.Add("Nazev", typeof(string));
            result.Columns.Add("KodNadriz", typeof(string));
            result.Columns.Add("VedouciPracMist", typeof(int));
            result.Columns.Add("VedouciZam", typeof(decimal));

            List<OrgUnit> lListOrgUnit = _OrgUnitList();
            foreach (OrgUnit ou in lListOrgUnit)
            {
                DataRow row = result.NewRow();
                row["Kod"] = ou.Code;
                row["Nazev"] = ou.Name;
                row["KodNadriz"] = ou.ParentCode;
                // A unit without a leader position gets DBNull here. VedouciZam is then never
                // assigned and keeps the new row's DBNull.
                row["VedouciPracMist"] = (object)ou.IdWPLeader ?? DBNull.Value;
                if (ou.IdWPLeader != null)
                {
                    decimal? lIdHlavniPomer = _GetHeadEmplyee(ou.IdWPLeader.Value);
                    row["VedouciZam"] = (object)lIdHlavniPomer ?? DBNull.Value;
                }
                result.Rows.Add(row);
            }
            return result;
        }


        /// <summary>
        /// Vrací data pro externí volání
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataExternal()
        {
            return GetData(false);
        }

        /// <summary>
        /// Vrací kolekci se seznamem pracovišť
        /// </summary>
        /// <returns></returns>
        private List<OrgUnit> _OrgUnitList()
        {
            DateTime lDatum = DateTime.Today;
            List<OrgUnit> lStrediska = new List<OrgUnit>();

            /// Platná systemizace - datum bude dnešní datum
            SystemizacePodniku lSys = new SystemizacePodniku();
            // The systemization id and the tree are both taken for the same date, today.
            int currentSystemizaceId = SystemizacePodniku.IdPlatneSystemizace(lDatum);
            StavStromu lStrom = new StavStromu();
            // Employees are switched off in the tree state; only work-position nodes are read
            // below.
            lStrom.Zamestnanci = false;
            // A null tree or an empty node list leaves the list empty, and GetData then returns a
            // table with columns but no rows.
            NVNodeList nodes = lSys.SystemizaceStrom(currentSystemizaceId, lDatum, lStrom)?.Nodes;
            if (nodes != null && nodes.Count > 0)
            {
                List<SystData> lLista = new List<SystData>();
                List<MistoVSystemizaci> currentNodeChildren = nodes[0].AllChildren.ToMista();
                foreach (MistoVSystemizaci nod in currentNodeChildren)
                {
                    // The cast unboxes typ_polozky as a short, and only nodes of type 1 are
                    // processed.
                    if ((short)nod.Data["typ_polozky"] == 1) // Pouze PM
                    {
                        /// Informace o PM
                        SystData lPData = new SystData();
                        lPData.IdWP = (int)nod.Data["id_pracmist"];
                        // Attribute 1 supplies the center code. Attribute 60 is the leader flag:
                        // true for "a" or "ano" in any letter case and with surrounding spaces
                        // trimmed, and false for anything else or null.
                        lPData.CenterCode = PracMisto.AtributPM(lPData.IdWP, 1, lDatum); // Číslo
                        var lSeznam = PracMisto.AtributPM(lPData.IdWP, 60, lDatum); // Vedoucí pracoviště
                        string lsHelp = lSeznam?.Trim()?.ToLower();
                        lPData.IsLeader = (lsHelp == "a" || lsHelp == "ano");

                        int lIdParentWp = 0;
                        // Without a direct superior, lIdParentWp stays 0 and ParentCenterCode
                        // stays null.
                        MistoVSystemizaci currentNodeParent = nod.PrimoNadrizene(); // Nadřízené
                        if (currentNodeParent != null)
                        {
                            lIdParentWp = (int)currentNodeParent.Data["id_pracmist"];
                        }

                        if (lIdParentWp > 0)
                        {
                            lPData.ParentCenterCode = PracMisto.AtributPM(lIdParentWp, 1, lDatum);
                        }

                        // Positions with no center code are dropped.
                        if (!string.IsNullOrEmpty(lPData.CenterCode))
                        {
                            lLista.Add(lPData);
                        }
                    }
                }

                // Sestaví OrgUnit
                List<SystData> lLista2 = lLista
                    .FindAll(x => x.CenterCode != x.ParentCenterCode || string.IsNullOrEmpty(x.ParentCenterCode))
                    .OrderByDescending(o => o.IsLeader)
                    .ToList();

                // The list above keeps only positions whose center differs from their superior's.
                // A position in 110 under a position in 100 stays, while one in 110 under another
                // in 110 is dropped. The stable sort puts leaders first, so the first position
                // seen for a code is a leader position whenever its center has one.
                foreach (SystData lItem in lLista2)
                {
                    OrgUnit ou = new OrgUnit
                    {
                        Code = lItem.CenterCode,
                        Name = CisStredisko.Nazev(lItem.CenterCode),
                        IsLeader = lItem.IsLeader,
                        ParentCode = lItem.ParentCenterCode
                    };
                    if (ou.IsLeader)
                    {
                        ou.IdWPLeader = lItem.IdWP; // Vedoucí - ID pracoviště
                    }

                    // Only the first position for each code creates a unit. For center 110 with a
                    // plain position A listed before leader position B, B still wins because of
                    // the sort, and A is ignored, including its ParentCode.
                    if (!lStrediska.Exists(x => x.Code == ou.Code))
                    {
                        lStrediska.Add(ou);
                    }
                }
            }
            // Codes are already unique, so grouping on all four fields leaves one entry per unit.
            // The net effect is ordering the list by Code.
            lStrediska = lStrediska.GroupBy(x => new
            {
                x.Code,
                x.Name,
                x.IsLeader,
                x.ParentCode
            })
            .Select(g => g.First())
            .OrderBy(x => x.Code)
            .ToList();
            lStrediska.ToDataTable();
            return lStrediska;
        }


        /// <summary>
        /// Hlavní pracovní poměry daného pracoviště, "odfiltrovat" ty se kterými nelze pracovat
        /// </summary>
        /// <returns></returns>
        private decimal? _GetHeadEmplyee(int aIdWorkPosition)
        {
            decimal? lOsCislo = null;
            List<StrPracPom> lPomery = new List<StrPracPom>(); // Osoby podle střediska
            // Takes the employment relations at the position for today and keeps those for which
            // Dny_Mimo.Get reports no days away today (a value of 0 or less).
            var lSeznamPomeru = Prac_pom.GetPomeryPodleMista(aIdWorkPosition, DateTime.Today);
            foreach (StrPracPom x in lSeznamPomeru)
            {
                // Jsou nějaké dny mimo pracoviště pro pracovní poměr?
                var lsPocetDnuMimo = Dny_Mimo.Get(x.OsCislo, (int)x.CisloPom, DateTime.Today, DateTime.Today);
                if (lsPocetDnuMimo <= 0)
                {
                    lPomery.Add(x);
                }
            }

            // Returns the personal number of the first kept relation, in the order
            // GetPomeryPodleMista gives, or null when none remain.
            if (lPomery.Count > 0)
            {
                lOsCislo = lPomery[0].OsCislo;
            }

            return lOsCislo;
        }
    }
}
