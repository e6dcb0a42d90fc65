/*
 * Extends SazbyStravneho with an optional KodMimoSmenu. The full constructor assigns that code and
 * then calls Load, while the short constructor leaves the code null and does not call Load here.
 * GetSazbu defers to the base rate lookup, and LzeAplikovatMimoSmenu reports whether a positive
 * code is set.
 */
using AlriDor.Sluzebky;
using System;

namespace AlriDor.Dochazka
{
    public class SazbyStravnehoDochazkaD4 : SazbyStravneho
    {
        public int? KodMimoSmenu { get; internal set; }

        public SazbyStravnehoDochazkaD4(DateTime platnost_od, DateTime platnost_do) : base(platnost_od, platnost_do) { }
        public SazbyStravnehoDochazkaD4(DateTime platnost_od, DateTime platnost_do, bool tuzemsko, SazbyStravenehoZahraniciParams zahr, int kod_stravne_mimo_smenu, bool cachovani)
            : base(platnost_od, platnost_do, tuzemsko, zahr, cachovani)
        {
            KodMimoSmenu = kod_stravne_mimo_smenu;
            // Called only after KodMimoSmenu has been assigned.
            this.Load();
        }

        public override decimal GetSazbu(DateTime datum, string zeme, decimal hod, out string mena, bool ab_naroknatuzstr)
        {
            // The out parameter is assigned first to satisfy the compiler; the base call then sets
            // it.
            mena = null;
            return base.GetSazbu(datum, zeme, hod, out mena, ab_naroknatuzstr);
        }

        /// <summary>
        /// Pokud je nastaven kód pro stravné mimo směnu, pak se po něm může natahat
        /// </summary>
        public bool LzeAplikovatMimoSmenu()
        {
            // A null code makes the lifted comparison false, so null, zero and negative codes all
            // return false.
            return this.KodMimoSmenu > 0;
        }
    }
}
