namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Pair of a type code and its text (Pozadavekdlouzapvoz: the check-up types of LekProhlidky.TypLekProhl).
    /// </summary>
    public class gf<T1, T2>
    {
        public T1 Zkratka { get; set; }
        public T2 Text { get; set; }

        public gf(T1 zkratka, T2 text)
        {
            this.Zkratka = zkratka;
            this.Text = text;
        }
    }

    /// <summary>
    /// Group of compared fields (Pozadavekzmppv.GetOldOsCisloCompare): name, sort order, caption resource.
    /// </summary>
    public class iz<T1, T2, T3>
    {
        public T1 grupa { get; set; }
        public T2 g { get; set; }
        public T3 nazev { get; set; }

        public iz(T1 grupa, T2 g, T3 nazev)
        {
            this.grupa = grupa;
            this.g = g;
            this.nazev = nazev;
        }
    }

    /// <summary>
    /// One compared field (Pozadavekzmppv.GetOldOsCisloCompare); its members are the columns of the
    /// resulting table: group order, group caption, field caption, field name, old and new value.
    /// </summary>
    public class jb<T1, T2, T3, T4, T5, T6>
    {
        public T1 poradi { get; set; }
        public T2 skupina { get; set; }
        public T3 nadpis { get; set; }
        public T4 data_field { get; set; }
        public T5 puvodni { get; set; }
        public T6 nova { get; set; }

        public jb(T1 poradi, T2 skupina, T3 nadpis, T4 data_field, T5 puvodni, T6 nova)
        {
            this.poradi = poradi;
            this.skupina = skupina;
            this.nadpis = nadpis;
            this.data_field = data_field;
            this.puvodni = puvodni;
            this.nova = nova;
        }
    }
}
