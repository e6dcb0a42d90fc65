/*
 * Collects the work positions subordinate to a given position or employee in the live
 * systemization valid on a date. GetJenPrimePodrizene reads the database directly. It finds the
 * systemization that holds the position, then reads the rows directly below it, and expands each
 * tree-type row into that tree's top-level positions. The first Get overload builds the whole
 * systemization tree, or reuses it from the cache, and walks its MistoVSystemizaci nodes,
 * appending to a list and a node collection the caller owns and passes by ref. The second Get
 * overload resolves an employee's own positions and permitted positions and feeds each into the
 * first, so results accumulate across calls.
 */
using System;
using System.Collections.Generic;
using System.Web.Caching;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.PracovniMista;
using AlriDor.Pozadavky;

namespace AlriDor.Systemizace
{
    /// <summary>
    /// Holds no state; every member is static and writes only into what the caller passes in.
    /// </summary>
    public class NajdiPodrizeneMista
    {
        /// <summary>
        ///     Vrací přímo podřízená místa od předané pracovní pozice.
        ///     (na předané pracovní pozici musí jít o TypPolozky=1, nikoliv o místo v rámci rozpracované struktury)
        /// </summary>
        /// <param name="al_id">id pracovní pozice</param>
        /// <param name="adatum">pracujeme s datem - podřízenost se v čase mění</param>
        /// <returns>pole id_pracmist podřízených míst</returns>
        public static int[] GetJenPrimePodrizene(int al_id, DateTime adatum)
        {
            // Keeps first-seen order; the Contains checks below make an id that is reached both
            // directly and through a tree appear only once.
            var reti = new List<int>();

            // Stays 0 when the position has no row in a live systemization valid on adatum, and
            // the child query below then filters on id_systemizace = 0.
            long idsys = 0;
            // Matches the PracPoz row of al_id in a systemization marked Ostrá, where both the
            // systemization and the row are valid on adatum; a null datum_od or datum_do counts as
            // an open bound.
            var qs1 =
                "select systemizace.id_stromu, systemizace.id_systemizace " +
                " from systemizace, system_stromy, systemiz_podnik " +
                " where systemizace.id_pracmist = " + al_id +
                " and typ_polozky = " + (int)enTypPolozkyPS.PracPoz +
                " and system_stromy.id_stromu = systemizace.id_stromu  " +
                "  and systemiz_podnik.id_systemizace = systemizace.id_systemizace " +
                "and navrh = " + (int)enVerzeSystemizacePod.Ostrá +
                " and (systemiz_podnik.datum_od is null or systemiz_podnik.datum_od <=" + SqlPrikaz.DateTimeToString(adatum) + ") " +
                " and (systemiz_podnik.datum_do is null or systemiz_podnik.datum_do >=" + SqlPrikaz.DateTimeToString(adatum) + ") " +
                " and (systemizace.datum_od is null or systemizace.datum_od <=" + SqlPrikaz.DateTimeToString(adatum) + ") " +
                " and (systemizace.datum_do is null or systemizace.datum_do >=" + SqlPrikaz.DateTimeToString(adatum) + ")";
            using (var reader = SqlPrikaz.ExecuteReader(qs1))
            {
                // Only the first returned row is used, so if several systemizations match, the
                // database's row order decides which one is taken.
                if (reader.Read())
                {
                    reader.GetInt32(0);
                    idsys = reader.GetInt32(1);
                }

                reader.Close();
            }

            // Reads every row whose direct superior is al_id in that systemization and is valid on
            // adatum, whatever tree it lies in.
            var qs2 = "select id_pracmist, typ_polozky from systemizace " +
                               " where id_nadrizeny =" + al_id + " and id_systemizace = " + idsys +
                               " and (datum_od is null or datum_od <=" + SqlPrikaz.DateTimeToString(adatum) + ")" +
                               " and (datum_do is null or datum_do >=" + SqlPrikaz.DateTimeToString(adatum) + ")";
            using (var reader = SqlPrikaz.ExecuteReader(qs2))
            {
                while (reader.Read())
                {
                    Int32 id_pmist = reader.GetInt32(0);
                    // A null typ_polozky reads as 0, which matches neither branch below, so such
                    // rows are skipped.
                    Int16 typ = GetNullOrData.GetInt16(reader, 1, 0);
                    if (typ == (int)enTypPolozkyPS.PracPoz)
                    {
                        if (!reti.Contains(id_pmist))
                            reti.Add(id_pmist);
                    }
                    else if (typ == (int)enTypPolozkyPS.PracStrom)
                    {
                        // For a PracStrom row, id_pracmist holds a tree id; this query returns
                        // that tree's top-level positions (id_nadrizeny = 0) that also exist in
                        // prac_mist and are valid on adatum.
                        var rdr = SqlPrikaz.ExecuteReader(
                            "select prac_mist.id_pracmist " +
                            "from systemizace, prac_mist where systemizace.id_nadrizeny = 0 and systemizace.typ_polozky = " +
                            (int)enTypPolozkyPS.PracPoz + " and systemizace.id_stromu = " + id_pmist +
                            " and systemizace.id_pracmist = prac_mist.id_pracmist " +
                            " and (systemizace.datum_od is null or systemizace.datum_od <=" + SqlPrikaz.DateTimeToString(adatum) + ")" +
                            " and (systemizace.datum_do is null or systemizace.datum_do >=" + SqlPrikaz.DateTimeToString(adatum) + ")");

                        while (rdr.Read())
                        {
                            // Reuses id_pmist for the expanded position; the outer row's value is
                            // no longer needed once its tree has been opened.
                            id_pmist = rdr.GetInt32(0);
                            if (!reti.Contains(id_pmist))
                                reti.Add(id_pmist);
                        }
                        rdr.Close();
                    }
                }

                reader.Close();
            }

            // Example: if al_id has child position 10 and child tree 5 whose roots are 20 and 10,
            // the result is [10, 20].
            return reti.ToArray();
        }

        /// <summary>
        ///     Doplní do seznamu podřízená místa zadaného místa v systemizaci.
        /// </summary>
        /// <param name="idSystemizace">Id systemizace v provozu od data</param>
        /// <param name="aidPracMista">id pracovního místa</param>
        /// <param name="adatum">datum pro které systemizace platí</param>
        /// <param name="apodrizene">doplňovaný seznam podřízených míst</param>
        /// <param name="jenPrimePodriz">jen přímo podřízená místa</param>
        /// <param name="amista">doplňovaná kolekce uzlů podřízených míst</param>
        /// <returns>počet položek seznamu podřízených míst</returns>
        public static int Get(int idSystemizace, int aidPracMista, DateTime adatum,
            ref List<StrPracMisto> apodrizene, Boolean jenPrimePodriz, ref MistaVSystemizaci amista)
        {
            // The key joins the systemization id with the date formatted by the current culture's
            // short date, so trees for different dates or systemizations are cached separately.
            var z = "syst_strom_" + idSystemizace + "_" + adatum.Date.ToShortDateString();
            var strom = CacheInfo.GetItemFromCache(z) as SystemizacniStrom;
            if (strom == null)
            {
                var sys_pod = new SystemizacePodniku();
                // Builds the tree with employee leaf nodes and without full position names; this
                // call also overwrites the static SystemizacePodniku.StavStr.
                strom = sys_pod.SystemizaceStrom(idSystemizace, adatum, new StavStromu {Zamestnanci = true, CelyNazevMista = false});
                CacheInfo.AddItemToCache(z, strom, 5d, CacheItemPriority.Normal);
            }

            // jenPrimePodriz picks PrimoPodrizena (direct child positions plus roots of directly
            // attached trees) over Podrizena (every descendant position); pom is null when no tree
            // was built or the position is not in it.
            var pom = jenPrimePodriz ? strom?.GetMistoVSystemizaci(aidPracMista)?.PrimoPodrizena() : strom?.GetMistoVSystemizaci(aidPracMista)?.Podrizena();

            if (pom != null)
                foreach (var itm_pod in pom)
                {
                    var itm = default(StrPracMisto);
                    itm.IdMista = (Int32) itm_pod.Data["id_pracmist"];
                    // Takes the id of the nearest superior position, or 0 when the node has none.
                    itm.IdNadriz = (Int32) (itm_pod.PrimoNadrizene()?.Data["id_pracmist"] ?? 0);
                    itm.Typ = (Int32) enPodrizMisto.PraMisto;
                    // A new position goes into both collections; amista grows only in this branch.
                    if (!apodrizene.Exists(x => x.IdMista == itm.IdMista))
                    {
                        apodrizene.Add(itm);
                        amista.Add(itm_pod);
                    }
                    else if (apodrizene.Exists(x => (x.IdMista == itm.IdMista) && (x.IdNadriz == 0)))
                    {
                        var pos = apodrizene.FindIndex(x => (x.IdMista == itm.IdMista) && (x.IdNadriz == 0));
                        if (pos > -1)
                        {
                            apodrizene.RemoveAt(pos);
                            apodrizene.Add(itm);
                        }
                    }
                }

            // Counts everything in the list, including entries that were there before the call.
            return apodrizene.Count;
        }

        /// <summary>
        ///     funkce naplní seznam podřízených míst zaměstnance v systemizaci,
        ///     případně včetně jeho vlastních míst.
        /// </summary>
        /// <param name="aos_cislo">osobní číslo zaměstnance</param>
        /// <param name="adatum">datum pro které systemizace platí</param>
        /// <param name="apodrizene">doplňovaný seznam podřízených míst</param>
        /// <param name="mista">doplňovaná kolekce uzlů podřízených míst</param>
        /// <param name="vcetneBoss">včetně vlastního místa zaměstnance</param>
        /// <param name="jenPrimePodriz">jen přímo podřízená místa</param>
        /// <returns>počet položek seznamu podřízených míst</returns>
        public static int Get(decimal aos_cislo, DateTime adatum, ref List<StrPracMisto> apodrizene, ref MistaVSystemizaci mista , bool vcetneBoss,bool jenPrimePodriz)
        {
            // Id of the live systemization (navrh = 0) valid on adatum, or 0 when there is none.
            var idsys = SqlPrikaz.ExecuteScalarInt32("select id_systemizace from systemiz_podnik " +
                                                     "where navrh = 0 and (datum_od is null or datum_od <= " + SqlPrikaz.DateTimeToString(adatum) + ") " +
                                                     "and (datum_do is null or datum_do >= " + SqlPrikaz.DateTimeToString(adatum) + ")", 0);

            string QS;
            // With Prac_postup activated, positions come from prac_postup records valid on adatum
            // within an employment relation valid on that date; otherwise they come from
            // prac_pom.id_pracmist.
            if (Prac_postup.JeAktivovan)
                QS = "select prac_postup.id_pracmist " +
                     "from prac_pom, prac_postup " +
                     "where prac_pom.os_cislo=prac_postup.os_cislo and prac_pom.cislo_pom=prac_postup.cislo_pom " +
                     "and prac_pom.os_cislo = " + aos_cislo + " " +
                     "and prac_postup.platnost_od<=" + SqlPrikaz.DateTimeToString(adatum) + " and (platnost_do is null or platnost_do>=" + SqlPrikaz.DateTimeToString(adatum) + ") and prac_pom.datum_nastupu <= " + SqlPrikaz.DateTimeToString(adatum) + " and ( prac_pom.datum_ukonc is null or prac_pom.datum_ukonc >= " + SqlPrikaz.DateTimeToString(adatum) + ")";
            else
                QS = "select id_pracmist from prac_pom " +
                     "where os_cislo = " + aos_cislo +
                     " and datum_nastupu <= " +
                     SqlPrikaz.DateTimeToString(adatum) + " and ( datum_ukonc is null or datum_ukonc >= " + SqlPrikaz.DateTimeToString(adatum) + ")";
            using (var reader = SqlPrikaz.ExecuteReader(QS))
            {
                while (reader.Read())
                {
                    var pmist = GetNullOrData.GetInt32(reader, 0, 0);
                    // Null ids read as 0 and are skipped together with non-positive ones.
                    if (pmist > 0)
                    {
                        // The own position is stored with IdNadriz 0 so that a later Get can
                        // replace it once it is found below another position; nothing checks it
                        // for duplicates here.
                        if (vcetneBoss) //abych pripocetl i jeho vlastni misro a není z podrizenosti
                        {
                            var itm = new StrPracMisto {IdMista = pmist, IdNadriz = 0, Typ = (int) enPodrizMisto.PraMisto};
                            apodrizene.Add(itm);
                        }
                        // With the profiles module, a profile value of -2 expands each of the
                        // employee's positions, and any other value expands that single profile
                        // position once for every position the employee holds.
                        if (UzivProfily.ModulProfily())
                        {
                            if (UzivProfily.Systemizace == -2) // vsechny profily ve skupine PM
                                Get(idsys, pmist, adatum, ref apodrizene, jenPrimePodriz, ref mista);
                            else
                                Get(idsys, UzivProfily.Systemizace, adatum, ref apodrizene, jenPrimePodriz, ref mista);
                        }
                        else
                        {
                            Get(idsys, pmist, adatum, ref apodrizene, jenPrimePodriz, ref mista);
                        }
                    }
                }
            }

            // Positions returned for this personal number by RetrievePovoleniPMList are expanded
            // the same way, but they themselves are never added, even when vcetneBoss is set.
            var zastup = new Prtl_zastup();
            var seznamPM = zastup.RetrievePovoleniPMList(aos_cislo);
            foreach (var pm in seznamPM)
            {
                Get(idsys, pm, adatum, ref apodrizene, jenPrimePodriz, ref mista);
            }

            return apodrizene.Count;
        }
    }
}
