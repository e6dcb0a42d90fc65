namespace AlriDor
{
    /// <summary>Values of the attendance parameters that are yes, no, only for agreements, or by the attendance item.</summary>
    public enum AnoNe
    {
        No = 0,
        Yes = 1,
        GPP = 2,
        Podle_polozka = 3
    }
}
