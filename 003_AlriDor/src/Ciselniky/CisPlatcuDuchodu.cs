/*
 * Fixed in-memory code list of pension payers: SetData registers an empty entry followed by four
 * numbered payers through Add.
 */
using AlriDor.Obecne;
namespace AlriDor.Ciselniky
{
    public class CisPlatcuDuchodu : CisBaseNonDb
    {
        public override void SetData()
        {
            Add("", "");
            Add("1", "Česká správa soc. zabezpečení");
            Add("2", "Vojenský úřad soc. zabezpečení");
            Add("3", "Odbor soc. zabezpečení MVČR");
            Add("5", "Vězenská služba");
        }

    }
}
