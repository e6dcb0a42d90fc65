/*
 * Answers questions about the organisational structure held in systemizace: a unit's name and
 * type, a place's superior place, and the head employee or head place for a středisko. The head
 * searches take the first head place among the places listed for a středisko. If there is no head
 * place, or no employee is assigned to it, they climb through PrvniIdPracMistStrediska and
 * IDNadrizPM to the superior place and repeat the search for its středisko. IDNadrizPM throws when
 * a place has more than one superior, which ends these upward walks.
 */
using System;
using System.Collections.Generic;
using VelreLia.VIV.Core.Service;
using AlriDor.Systemizace;
using AlriDor.Data;
using VelreLia.VIV.Core;
using System.Collections;
using ServiceUtils.ServiceSource.MIVARIX_CORE;
using ksp = AlriDor.PracovniMista;

namespace BelnoTro
{
    public class Systemizace
    {

        public string NazevOrgJednotky(int id_pracmist)
        {
            string nazev = "";
            // Attribute number 1 of the place holds the středisko code, which is joined to stred
            // to get the name. If nothing matches, an empty string is returned.
            object o = SqlPrikaz.ExecuteScalar("SELECT nazev FROM stred A, prac_mist_atrib B WHERE B.id_pracmist = " + id_pracmist + " AND B.cis_atributu = 1 AND A.str = B.hodnota");
            if (o != null)
            {
                nazev = o.ToString().Trim();
            }
            return nazev;
        }

        /// <summary>
        /// Vraci typ orgajednotky dle kodu: 0 - korenova OJ 1 - fakulta, lk 2 - katedra, 3- oddeleni/odbor 4- ostatni
        /// </summary>
        public int TypOrgJednotky(string cisloOJ)
        {
            // The length is checked before trimming, so a padded code of any other length is
            // rejected with wcfException.
            if (cisloOJ.Length != 7)
            {
                throw new wcfException("Chybná délka střediska pro středisko: " + cisloOJ);
            }
            string patternOJ = cisloOJ.Trim();
            // Examples: "1000000" gives 1, "1230000" gives 2 because its last four characters are
            // zeros, "1234560" gives 3, and "1234567" gives 4.
            if (patternOJ.Substring(0, 7) == "0000000")
                return 0;
            else if (patternOJ.Substring(1, 6) == "000000")
                return 1;
            else if (patternOJ.Substring(3, 4) == "0000")
                return 2;
            else if (patternOJ.Substring(6, 1) == "0")
                return 3;
            else return 4;
        }

        public int? IDNadrizPM(int id_pracmist)
        {
            int? id_nadr = null;
            ArrayList nadrizenaMista = new ArrayList();
            // The superior is looked up as of today. None gives null, exactly one is returned, and
            // more than one raises an exception.
            int cnt = NajdiNadrizenaMista.Get(id_pracmist, DateTime.Today, ref nadrizenaMista);
            if (cnt == 1)
                id_nadr = (int)nadrizenaMista[0];
            else if (cnt > 1)
                throw new Exception("Bylo nalezeno více nadřazených organizačních jednotek! Nelze pokračovat.");
            return id_nadr;
        }

        public int? GetIDpracMist(string podminka)
        {
            int? ret = null;
            object o = SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM systemizace WHERE " + podminka);
            // A missing row leaves o null, and the cast turns that into null as well. A database
            // NULL is filtered out here.
            if (o != System.DBNull.Value)
            {
                ret = (int?)o;
            }
            return ret;
        }

        /// <summary>
        /// Walks upward while the superior place has the same středisko, and returns the highest
        /// place still in it. For example, if place 10's superior is 7 with the same středisko, and
        /// 7's superior is 3 with a different one, passing 10 returns 7. aIdPracMist must not be
        /// null.
        /// </summary>
        private int? PrvniIdPracMistStrediska(string aStredisko, int? aIdPracMist)
        {
            int? idStr = aIdPracMist;
            int? nextIdStr = IDNadrizPM((int)aIdPracMist);
            if (nextIdStr != null)
            {
                string sStr = ZdrojZprac.StrediskoFromPracMistAtrib((int)nextIdStr);
                if (sStr == aStredisko)
                {
                    idStr = PrvniIdPracMistStrediska(sStr, nextIdStr);
                }
            }
            return idStr;
        }


        /// <summary>
        /// Returns the personal number of the head employee found for this středisko or a superior
        /// one. If none is found, aOsCislo is returned unchanged.
        /// </summary>
        public decimal? VedouciZamestnanec(string aStredisko, decimal? aOsCislo, int? aIdPracMist)
        {
            StructPracPom PP = new StructPracPom();
            if (VedouciZamestnanec(aStredisko, aIdPracMist, ref PP))
            {
                return PP.OsCislo;
            }
            else
                return aOsCislo;
        }

        public bool VedouciZamestnanec(string aStredisko, int? aIdPracMist, ref StructPracPom aData)
        {
            bool bVedouciAktualni = false;

            if (aStredisko == null)
            {
                throw new wcfException("Číslo střediska nemůže být NULL!");
            }

            StructPracPom PPret = new StructPracPom();
            PPret = aData;
            int? idCurrPracMisto = aIdPracMist;
            int? nextIdStr = null;
            bool bVedouci = false;
            // If the středisko has no places, aData is left untouched and false is returned.
            List<int> ppListPracMist = ZdrojZprac.ListPracMistFromSystemizace_Stredisko(aStredisko.Trim());
            if (ppListPracMist.Count == 0)
                return bVedouciAktualni;

            // When no place is a head place, the loop leaves idCurrPracMisto on the last place in
            // the list, and the climb below starts from that place.
            for (int i = 0; i < ppListPracMist.Count; i++)
            {
                idCurrPracMisto = ppListPracMist[i];
                if (ZdrojZprac.JeVedouciMisto(ppListPracMist[i]))
                {
                    bVedouci = true;
                    break;
                }
            }

            if (bVedouci)
            {
                //zkontoluji, jestli je přiřazen nějaký zaměstnanec
                string sErr = "";
                // Any multiple-assignment message collected by the helper stops the search with an
                // exception.
                VedouciZamestnanecStredisko((int)idCurrPracMisto, ref aData, ref sErr);
                if (!string.IsNullOrEmpty(sErr))
                    throw new Exception(sErr);
                if (aData.OsCislo > 0)
                {
                    bVedouciAktualni = true;
                    PPret = aData;
                }
            }
            // If there is no head place, or the head place has no assigned employee, the search
            // moves to the superior of the středisko's topmost place. It then recurses with that
            // place's středisko, carrying PPret so that a contract found higher up is passed back.
            if (!bVedouci || PPret.OsCislo == 0)
            {
                idCurrPracMisto = PrvniIdPracMistStrediska(aStredisko, idCurrPracMisto);
                nextIdStr = IDNadrizPM((int)idCurrPracMisto);
                if (nextIdStr != null)
                {
                    string nextStr = ZdrojZprac.StrediskoFromPracMistAtrib((int)nextIdStr);
                    if (!string.IsNullOrEmpty(nextStr))
                    {
                        if (VedouciZamestnanec(nextStr, nextIdStr, ref PPret))
                        {
                            bVedouciAktualni = true;
                        }
                    }
                }
            }
            // aData always receives PPret, so anything the helper wrote without finding an
            // employee is discarded.
            aData = PPret;

            return bVedouciAktualni;
        }

        /// <summary>
        /// zjisti, zda je k vedoucimu pracovnimu mistu prirazen zamestnanec v systemizaci, a preda jeho pracovni pomer v aData
        /// </summary>
        private void VedouciZamestnanecStredisko(int aIdPracMist, ref StructPracPom aData, ref string aErr)
        {
            Zamestnanec zam = new Zamestnanec();
            // Only a head place is checked for employees. The upward step below runs in either
            // case.
            if (ZdrojZprac.JeVedouciMisto(aIdPracMist))
            {
                List<StructPracPom> currPP = CoreDataContract.GetPracPom(aIdPracMist, false);
                int cnt = currPP.Count;
                // A single contract on the place is taken as the head. With several, contracts of
                // people who are on sick leave, or on leave after maternity, as of today are
                // skipped and the last remaining one is kept. If more than one remains, an error
                // line naming the place number is appended to aErr.
                if (cnt == 1)
                {
                    aData = currPP[0];
                }
                string sOsCisla = "";
                if (cnt > 1)
                {//vice zamestnancu z daneho PM -> vypisu chybu, zaroven zkontroluji - jestli jsou na nemocence, nebo mateske
                    foreach (StructPracPom iter in currPP)
                    {
                        if (ZdrojZprac.JeNemoc(iter.OsCislo, DateTime.Today))
                        {
                            --cnt;
                            continue;
                        }
                        if (ZdrojZprac.JeDovolenaPoMaterske(iter.OsCislo, null, DateTime.Today))
                        {
                            --cnt;
                            continue;
                        }
                        aData = iter;
                        if (sOsCisla.Length > 0)
                        {
                            sOsCisla += ", ";
                        }
                        sOsCisla += iter.OsCislo;
                    }
                    if (cnt > 1)
                    {
                        ksp.PracMisto PM = new ksp.PracMisto(aIdPracMist);
                        aErr += "V aplikaci 'VALSANO mzdy' je přiřazeno více zaměstnanců (" + sOsCisla + ") k pracovnímu místu: " + PM.Cislo + "\r\n";
                    }
                }
            }
            // The check is then repeated for the superior place while it is in the same středisko,
            // so a higher head place in that středisko can overwrite aData.
            string strCurr = ZdrojZprac.StrediskoFromPracMistAtrib(aIdPracMist);
            int? idNextMist = IDNadrizPM(aIdPracMist);
            if (idNextMist != null)
            {
                string strNext = ZdrojZprac.StrediskoFromPracMistAtrib((int)idNextMist);
                if (strCurr == strNext)
                {
                    VedouciZamestnanecStredisko((int)idNextMist, ref aData, ref aErr);

                }
            }

        }

        private int? VedouciPracMist(string aStredisko, int? aIdPracMist)
        {
            ArrayList alZam = new ArrayList();
            Zamestnanec zam = new Zamestnanec();
            List<int> ppListPracMist = ZdrojZprac.ListPracMistFromSystemizace_Stredisko(aStredisko.Trim());

            return 1;
        }
        /// <summary>
        /// Funkce vyhleda v systemizaci vedouciho pro predane SKUTECNE stredisko
        /// </summary>
        public int? VedouciPracMist(string aStredisko)
        {
            ArrayList alZam = new ArrayList();
            Zamestnanec zam = new Zamestnanec();
            // Returns null when the středisko has no places listed in systemizace.
            List<int> ppListPracMist = ZdrojZprac.ListPracMistFromSystemizace_Stredisko(aStredisko.Trim());
            if (ppListPracMist.Count == 0)
                return null;

            int? idCurrPracMisto = null;
            int? idCurrPracMistoPom = null;
            int? nextIdStr = null;
            bool bVedouci = false;
            for (int i = 0; i < ppListPracMist.Count; i++)
            {
                idCurrPracMisto = ppListPracMist[i];
                if (ZdrojZprac.JeVedouciMisto(ppListPracMist[i]))
                {
                    bVedouci = true;
                    break;
                }
            }
            if (bVedouci)
            {//zkontoluji, jestli je přiřazen nějaký zaměstnanec
                idCurrPracMistoPom = VedouciPracMist(aStredisko, idCurrPracMisto);
                if (idCurrPracMistoPom != null && nextIdStr == null)
                {
                    bVedouci = false;
                }
            }
            if (!bVedouci)
            {
                // Moves from the středisko's topmost place to its superior, and continues the
                // search in that superior's středisko if its code is not empty.
                idCurrPracMisto = PrvniIdPracMistStrediska(aStredisko, idCurrPracMisto);
                nextIdStr = IDNadrizPM((int)idCurrPracMisto);
                if (nextIdStr != null)
                {
                    string nextStr = ZdrojZprac.StrediskoFromPracMistAtrib((int)nextIdStr);
                    if (nextStr != "")
                    {
                        idCurrPracMisto = VedouciPracMist(nextStr, nextIdStr);
                    }
                }

            }
            return idCurrPracMisto;
        }
    }
}
