using System;
using System.Collections.Generic;

using AlriDor;
using System.Linq;

namespace AlriDor.Mathematics
{
    /// <summary>
    /// Slouzi k vypoctu prumeru sady vstupnich hodnot.
    /// Trida s jejimi metodami osetruje chybova stav vstupu
    /// tak, ze nezapocita prazdne (null) hodnoty.
    /// </summary>
    public class Prumer
    {
        /// <summary>
        /// Nuluj sets the sum to 0 in both constructors, so the sum is never null after
        /// construction and adding to it stays non-null.
        /// </summary>
        private decimal? suma = null;
        private long i = 0;
        private long nulls = 0;
        private short decimals = 0;

        /// <summary>
        /// Katructor tridy pro vypocet prumeru
        /// </summary>
        public Prumer()
        {
            Nuluj();
            decimals = 2;
        }

        public Prumer(short Decimals)
        {
            Nuluj();
            decimals = Decimals;
        }

        /// <summary>
        /// Vraci suma vstupnich hodnot
        /// </summary>
        public decimal? Suma
        {
            get { return suma; }
        }

        /// <summary>
        /// Pocet validnich hodnot uzitom pro prumer.
        /// </summary>
        public long Pocet
        {
            get { return i; }
        }

        /// <summary>
        /// Vraci pocet hodnot nevalidnich hodnot, ktere nebyly pouzity
        /// pro vypocet prumeru.
        /// </summary>
        public long Nulls
        {
            get { return nulls; }
        }

        public short Decimals
        {
            get { return decimals; }
            set { decimals = value; }
        }

        /// <summary>
        /// Vraci hodnotu prumeru sady Pocet hodnot.
        /// </summary>
        public decimal? Value
        {
            get
            {
                decimal? result = null;
                if ((i != 0) && (suma != null))
                {
                    // decimal Math.Round uses banker's rounding, and decimals must be 0 to 28 or
                    // it throws. Example: 1, 2, 2 gives 5 / 3 = 1.6666…, shown as 1.67 with 2
                    // decimals.
                    result = Math.Round((decimal)suma / i, decimals);
                }
                // Returns null until at least one non-null value has been added. The null values
                // counted in Nulls never reach the divisor.
                return result;
            }
        }

        /// <summary>
        /// Pridani nove hodnoty do prumeru.
        /// </summary>
        /// <param name="hodnota">Hodnota, ktera se prida do sady pro vypocet prumeru.</param>
        public void Add(decimal? hodnota)
        {
            if (hodnota != null)
            {
                suma = suma + hodnota;
                i++;
            }
            else
            {
                // Nulls are counted only, so they affect neither the sum nor the divisor.
                nulls++;
            }
        }

        /// <summary>
        /// Iniciace vypocitavace prumeru
        /// </summary>
        public void Nuluj()
        {
            // decimals is not reset here, so the chosen precision survives a reset.
            suma = 0;
            i = 0;
            nulls = 0;
        }

    } //end of class of prumer

    /// <summary>
    /// Slouzi k vypoctu vazeneho prumeru sady vstupni dat s ulozenymi vahami
    /// hodnoty.
    /// </summary>
    public class VazenyPrumer
    {
        private double sumaVah = 0;
        private long vals = 0;
        private long nulls = 0;
        private double sumaVahDec = 0;
        private short decimals = 0;

        public struct ClenPrumeru
        {
            public string Id;
            public double Vaha;
            public double Hodnota;
            public double VahaDec;

            public double VahaProc;
            public double Vysledek;
        }

        private List<ClenPrumeru> _cleny = new List<ClenPrumeru>();

        /// <summary>
        /// Konstruktor prumeru
        /// </summary>
        public VazenyPrumer()
        {
            Nuluj();
            decimals = 2;
        }

        public VazenyPrumer(short Decimals)
        {
            Nuluj();
            decimals = Decimals;
        }

        /// <summary>
        /// Prida prvek do seznamu clenu vazeneho prumeru
        /// </summary>
        /// <param name="vaha"></param>
        /// <param name="hodnota"></param>
        /// <param name="maxVaha"></param>
        public void Add(double? vaha, double? hodnota, double? maxVaha)
        { Add(null, vaha, hodnota, maxVaha); }

        public void Add(string Id, double? vaha, double? hodnota, double? maxVaha)
        {
            ClenPrumeru clen = new ClenPrumeru();

            if ((vaha != null) && (hodnota != null))
            {
                if (maxVaha == null) { maxVaha = 0; }
                // The weight is truncated to an int before use. Example: 2.7 counts as 2 and 0.9
                // counts as 0. A weight above the int range is not kept as given.
                sumaVah = sumaVah + (int)vaha;
                clen.Vaha = (int)vaha;
                // The normalised weight is weight / maxVaha, or the weight itself when maxVaha is
                // null or 0. Example: weight 3 with maxVaha 4 gives 0.75.
                sumaVahDec = sumaVahDec + (clen.Vaha / ((maxVaha == 0) ? 1 : (double)maxVaha));
                clen.VahaDec = clen.Vaha / ((maxVaha == 0) ? 1 : (double)maxVaha);
                clen.Hodnota = (double)hodnota;
                clen.Id = Id;
                _cleny.Add(clen);
                vals++;
            }
            else
            {
                // A member needs both a weight and a value. Otherwise it is only counted in
                // CountNulls and never listed.
                nulls++;
            }
        }

        /// <summary>
        /// Prida prvek do seznamu clenu vazeneho prumeru
        /// </summary>
        /// <param name="vaha"></param>
        /// <param name="hodnota"></param>
        public void Add(double? vaha, double? hodnota)
        {
            Add(null, vaha, hodnota, null);
        }

        public void Add(string Id, double? vaha, double? hodnota)
        {
            Add(Id, vaha, hodnota, null);
        }

        /// <summary>
        /// Nuluje hodnoty ciselniku a jmenovatele
        /// </summary>
        public void Nuluj()
        {
            // A new list is made instead of clearing the old one, so a list taken earlier from
            // SeznamClenu keeps the old members.
            _cleny = new List<ClenPrumeru>();
            sumaVah = 0;
            vals = 0;
            nulls = 0;
            sumaVahDec = 0;
        }

        /// <summary>
        /// Vraci vodnotu vazeneho prumeru
        /// </summary>
        public Nullable<double> Value
        {
            get
            {
                double _sumaVahDec = sumaVahDec;

                if (CountVals == 0) { return null; }
                // Each member contributes VahaDec / sum of VahaDec times its value. Example:
                // VahaDec 0.25 and 0.75 with values 10 and 20 give 2.5 + 15 = 17.5.
                if (_sumaVahDec != 0)
                {
                    double vazenyPrumer = 0;
                    foreach (ClenPrumeru clen in _cleny)
                    {
                        vazenyPrumer = vazenyPrumer +
                            ((double)clen.VahaDec / _sumaVahDec) * (double)clen.Hodnota;
                    }
                    // Math.Round for double accepts only 0 to 15 decimals and throws otherwise. It
                    // rounds half to even.
                    return Math.Round(vazenyPrumer, decimals);
                }
                else
                {
                    // When every normalised weight is 0, for example when all weights truncated to
                    // 0, the plain mean of the values is used instead.
                    double soucet = 0;
                    foreach (ClenPrumeru clen in _cleny)
                    {
                        soucet = soucet + clen.Hodnota;
                    }
                    return Math.Round((double)(soucet / CountVals), decimals);
                }
            }
        }

        /// <summary>
        /// Vraci pole clenu a jejich hodnot vypoctu vazeneho prumeru.
        /// </summary>
        public List<ClenPrumeru> SeznamClenu
        {
            get
            {
                // This is the stored list itself, not a copy. The loop writes VahaProc and
                // Vysledek back into the stored members, and the caller gets the same list.
                List<ClenPrumeru> cleny = _cleny;
                for (int i = 0; i < cleny.Count; i++)
                {
                    double dec = sumaVahDec;
                    ClenPrumeru clen = cleny[i];
                    // VahaProc is a fraction from 0 to 1, not a percentage, and it uses the raw
                    // truncated weights. Example: weights 1 and 3 give 0.25 and 0.75.
                    clen.VahaProc = ((sumaVah == 0) ? 0 : (clen.Vaha / SumaVah));
                    if (CountVals != 0)
                    {
                        if (dec != 0)
                        {
                            clen.Vysledek = (clen.VahaDec / dec) * clen.Hodnota;
                        }
                        else
                        {
                            // With no normalised weight, Vysledek is the raw value, matching the
                            // fallback mean in Value only for a single member.
                            clen.Vysledek = clen.Hodnota;
                        }
                    }
                    cleny[i] = clen;
                }
                return cleny;
            }
        }

        /// <summary>
        /// Vraci clen prumeru pro konkretni id
        /// </summary>
        /// <param name="Id">Hodnota Id, ktery ma byt nalezen v seznamu clenu vypoctu
        /// vazeneho prumeru</param>
        /// <returns></returns>
        public Nullable<ClenPrumeru> GetClen(string Id)
        {
            // A null Id matches the members added without an Id. SeznamClenu is recomputed on
            // every call.
            List<ClenPrumeru> clen = SeznamClenu.FindAll(x => string.Equals(x.Id, Id));
            if (clen == null)
            {
                return null;
            }
            // When nothing matches, FirstOrDefault gives a default member (empty Id and zero
            // numbers), not null.
            return clen.FirstOrDefault();
        }

        public short Decimals
        {
            get { return decimals; }
            set { decimals = value; }
        }

        /// <summary>
        /// Vraci soucet vsech vah vstupnich hodnot
        /// </summary>
        public double SumaVah
        {
            get { return sumaVah; }
        }

        /// <summary>
        /// Vraci pocet validnich i nevalidnich hodnot jak bylo předáno do metody Add.
        /// </summary>
        public long Count
        {
            get { return this.vals + this.nulls; }
        }

        /// <summary>
        /// Vraci pocet validnich hodnot jak bylo předáno do metody Add
        /// </summary>
        public long CountVals
        {
            get { return vals; }
        }

        /// <summary>
        /// Vraci pocet nevalidnich hodnot jak bylo predando do metody Add.
        /// </summary>
        public long CountNulls
        {
            get { return nulls; }
        }
    }//end of class of VazenyPrumer
}
