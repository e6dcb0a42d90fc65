/// <summary>
/// Plain data holder: arrays for the start and end dates and a count.
/// </summary>
public class DataReturn
{
    public int[] datumOd { get; set; }

    public int[] datumDo { get; set; }

    public int pocetKd { get; set; }
}
