/*
 * Maps prac_mist columns onto a JobTitle, reads place ids and numbers from prac_mist, and collects
 * subordinate work places. The subordinate search starts from today's direct subordinates. It goes
 * further down only through places that are not head places, so a head place ends its own branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using VelreLia.VIV.Core.Service;
using AlriDor.Systemizace;

namespace BelnoTro
{
    public class PracovniMisto
    {
        public JobTitle SetData(string dbSloupec, string hodnota, JobTitle pracMisto)
        {
            // Values are trimmed before they are assigned, so padded database text is stored
            // without trailing spaces.
            hodnota = hodnota.Trim();
            switch (dbSloupec)
            {
                case "naz_pracmist":
                    pracMisto.JobTitleName = hodnota;
                    break;
                case "id_pracmist":
                    pracMisto.JobTitleExtCode = hodnota;
                    break;
            }
            return pracMisto;
        }

        public int GetID(string podminka)
        {
            return (int) SqlPrikaz.ExecuteScalar("SELECT id_pracmist FROM prac_mist WHERE " + podminka);
        }
        public string GetIDFromPodminka(string podminka)
        {
            // This only removes the text "id_pracmist=". For a condition like "id_pracmist=42" it
            // returns "42".
            return podminka.Replace("id_pracmist=", "");
        }

        public string GetCislo(int id_pracmist)
        {
            string cislo = "";
            object o = SqlPrikaz.ExecuteScalar("SELECT cis_pracmist FROM prac_mist WHERE id_pracmist = " + id_pracmist);
            if (o != null)
            {
                cislo = (string) o;
            }
            // When no row matches, an empty string is returned.
            return cislo.Trim();
        }

        public List<int> GetSubordinatePMForUpdateHeadEmployee(int aIDPracMist)
        {
            List<int> idListPracMist = NajdiPodrizeneMista.GetJenPrimePodrizene(aIDPracMist, DateTime.Today).ToList<int>();
            // Count is read on every pass, so ids appended inside the loop are visited as well.
            for (int i = 0; i < idListPracMist.Count; i++)
            {
                int id = idListPracMist[i];
                if (!ZdrojZprac.JeVedouciMisto(id))
                {
                    List<int> tempList = GetSubordinatePMForUpdateHeadEmployee(id);
                    if (tempList.Count > 0)
                    {
                        foreach (int item in tempList)
                        {
                            idListPracMist.Add(item);
                        }
                    }
                }
            }
            return idListPracMist;
        }
    }
}
