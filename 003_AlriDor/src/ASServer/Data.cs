/*
 * Reads notification data. Data.GetLastNotice loads the newest message of the most recent
 * notification record of a given type. Zastupy.Ulohy builds the list of notification tasks: six
 * fixed codes first, then the codes stored in cis_notifikaci. Each task is an Uloha with a fixed
 * code and name and a settable notice text.
 */
using System;
using System.Collections.Generic;

using AlriDor.Data;
using AlriDor.Zpravy;

namespace AlriDor.ASServer
{
    public class Data
    {
        public static Zprava GetLastNotice(int aKod)
        {
            Zprava retval = null;

            // The subquery picks the highest zpr_notif id of type aKod, and the descending order
            // puts that notification's newest message first. For example, with notifications 7 and
            // 9 of that type and messages 20 and 21 on notification 9, zpr_id becomes 21. 0 is the
            // fallback when nothing matches, and the method then returns null.
            int zpr_id = SqlPrikaz.ExecuteScalarInt32("SELECT z.id FROM zpravy z, zpr_notif n WHERE z.notif_id = n.id" +
                    String.Format(" AND n.id = (SELECT MAX(id) FROM zpr_notif WHERE typ = {0})", aKod) +
                    " ORDER BY z.id DESC", 0);

            if (zpr_id > 0)
            {
                retval = new Zprava(zpr_id);
            }
            return retval;
        }

    }

    public class Zastupy
    {
        public List<Uloha> Ulohy()
        {
            var uloha = new List<Uloha>
            {
                new Uloha(34, "Končí platnost vzdělávací aktivity"),
                new Uloha(35, "Končí platnost požadované vzdělávací aktivity"),
                new Uloha(36, "Končí platnost lékařských prohlídek podřízeným"),
                new Uloha(65, "Ukončení zkušební doby podřízeného"),
                new Uloha(66, "Nástup nového podřízeného zaměstnance"),
                new Uloha(85, "Ukončení pracovních poměrů")
            };

            // Only codes of 1000 and above are read, and they are appended after the fixed entries
            // in ascending order.
            using (var dr = SqlPrikaz.ExecuteReader("SELECT kod, nazev FROM cis_notifikaci WHERE kod >= 1000 ORDER BY kod", null))
            {
                while (dr.Read())
                {
                    int kod = (int)dr.GetInt32("kod");
                    string nazev = dr.GetString("nazev");
                    uloha.Add(new Uloha(kod, nazev));
                }
            }

            return uloha;
        }
    }
    public class Uloha
    {
        private readonly int _kod;
        private readonly string _nazev;
        private string _oznameni;
        public Uloha(int aKod, string aNazev)
        {
            _kod = aKod;
            _nazev = aNazev;
        }
        public int Kod
        {
            get { return _kod; }
        }
        public string Nazev
        {
            get { return _nazev; }
        }
        public string Oznameni
        {
            get { return _oznameni; }
            set { _oznameni = value; }
        }
    }
}
