/*
 * Keeps a per-request list of Str_porizovak rows in session state under a key made of
 * Pozadavekodmenysl.SessionConstanta plus the request id, so instances built with the same id
 * share one stored list. GetData reads the list, SetData stores it and RemoveData clears it. The
 * lookup and removal methods first filter rows by os_cislo and cislo_pom and then search each
 * row's Items. The removal method edits the list it read and then writes the whole list back
 * through SetData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlriDor.Pozadavky
{
    public class OdmenyslDataMem
    {
        private Int32 _id_poz; //Id požadavku

        public Int32 PozId
        {
            get { return _id_poz; }
        }

        public OdmenyslDataMem(Int32 id_poz)
        {
            _id_poz = id_poz;
        }

        /// <summary>
        /// Načte z Session údaje obsahující informace o zadaných
        /// </summary>
        /// <returns>Načtený objekt.</returns>
        public List<Str_porizovak> GetData()
        {
            // The cast throws if another type is stored under this key. A missing value casts to
            // null and becomes a new empty list, which stays unstored until SetData is called.
            var aa = (List<Str_porizovak>)Obecne.SessionInfo.GetVariable(Pozadavekodmenysl.SessionConstanta + PozId.ToString());
            return aa ?? new List<Str_porizovak>();
        }

        public void SetData(List<Str_porizovak> lst_poriz)
        {
            Obecne.SessionInfo.SetVariable(Pozadavekodmenysl.SessionConstanta + PozId.ToString(), lst_poriz);
        }

        /// <summary>
        /// A null or empty guid is rejected before any session access.
        /// </summary>
        public void OdstranZaznamPodleGuid(decimal os_cislo, short cislo_pom, string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentNullException("guid");
            }

            var data = GetData();
            var pp = data.Where(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cislo_pom).ToList();

            foreach (var row in pp)
            {
                // Only the first item with this guid in each matching row is removed. smazPohyb
                // runs for that item before it leaves the list.
                int index = row.Items.FindIndex(aa => aa.Guid == guid);
                if (index > -1)
                {
                    Pozadavekbudget.smazPohyb(row.Os_cislo, row.Cislo_pom, guid);
                    row.Items.RemoveAt(index);
                }
            }

            SetData(data);
        }

        public void RemoveData()
        {
            Obecne.SessionInfo.RemoveVariable(Pozadavekodmenysl.SessionConstanta + PozId.ToString());
        }

        /// <summary>
        /// A zero code or budget id is rejected. Otherwise the method returns the guid of the first
        /// item matching both, or an empty string when none does.
        /// </summary>
        public string NajdiGuidPodleKoduABudgetu(decimal os_cislo, short cislo_pom, int kod, int budget_id)
        {
            if (kod == 0)
            {
                throw new ArgumentException("kod");
            }

            if (budget_id == 0)
            {
                throw new ArgumentException("budget_id");
            }

            var aa = NajdiZaznam(os_cislo, cislo_pom, kod, budget_id);
            if (aa == null)
            {
                return string.Empty;
            }
            return aa.Guid;
        }

        public string NajdiGuidPodleKodu(decimal os_cislo, short cislo_pom, int kod)
        {
            if (kod == 0)
            {
                throw new ArgumentException("kod");
            }

            // Passing null as the budget lets the code alone decide the match.
            var aa = NajdiZaznam(os_cislo, cislo_pom, kod, null);
            if (aa == null)
            {
                return string.Empty;
            }
            return aa.Guid;
        }

        public Str_porizovak_polozky NajdiZaznam(decimal os_cislo, short cislo_pom, int kod, int? budget_id)
        {
            var pp = GetData().Where(aa => aa.Os_cislo == os_cislo && aa.Cislo_pom == cislo_pom).ToList();

            foreach (var row in pp)
            {
                // A null budget_id matches any IdBudgetu. For example, kod 5 with budget 3 skips
                // an item with kod 5 and IdBudgetu 4, while kod 5 with null takes it. Rows are
                // searched in stored order and the first hit wins.
                int index = row.Items.FindIndex(delegate (Str_porizovak_polozky aa) { return aa.Kod == kod && (aa.IdBudgetu == budget_id || !budget_id.HasValue); } );
                if (index > -1)
                {
                    return row.Items[index];
                }
            }
            return null;
        }
    }
}
