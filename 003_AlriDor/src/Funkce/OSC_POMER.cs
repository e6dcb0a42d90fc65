using System;

namespace AlriDor.Funkce
{
    /// <summary>
    /// Osobní číslo a číslo pracovního poměru (případně pracovní místo, přes které byl nalezen).
    /// Dvě instance jsou si rovny při shodném os. čísle a čísle poměru; řadí se podle os. čísla a
    /// čísla poměru.
    /// </summary>
    [Serializable]
    public class OSC_POMER : IComparable<OSC_POMER>, IComparable
    {
        public decimal Os_cislo { get; set; }

        public short? Cislo_pom { get; set; }

        public int? IdPracmista { get; set; }

        public DateTime DatumNastupu { get; set; }

        public DateTime? DatumUkonc { get; set; }

        public int CompareTo(OSC_POMER other)
        {
            if (other == null)
                return 1;
            int c = Os_cislo.CompareTo(other.Os_cislo);
            return c != 0 ? c : Nullable.Compare(Cislo_pom, other.Cislo_pom);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as OSC_POMER);
        }

        public override bool Equals(object obj)
        {
            OSC_POMER other = obj as OSC_POMER;
            return other != null && other.Os_cislo == Os_cislo && other.Cislo_pom == Cislo_pom;
        }

        public override int GetHashCode()
        {
            return Os_cislo.GetHashCode() ^ Cislo_pom.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Os_cislo}_{Cislo_pom}";
        }
    }
}
