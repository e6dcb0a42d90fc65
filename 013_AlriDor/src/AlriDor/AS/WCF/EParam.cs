/*
 * Plain settable property bag with nine members: six strings plus a short, a decimal and an int.
 * It has no logic or validation.
 */
namespace AlriDor.AS.WCF
{
    public class EParam
    {
        public string Polozka { get; set; }
        public string Hodnota { get; set; }
        public string PlatiOd { get; set; }
        public string PlatiDo { get; set; }
        public string Uzivatel { get; set; }
        public string Datum { get; set; }
        public short Sysko { get; set; }
        public decimal Skupina { get; set; }
        public int IdPodniku { get; set; }
    }
    
}
