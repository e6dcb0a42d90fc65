/*
 * Declares a two-member enum whose members have the explicit values 0 and 1.
 */
namespace AlriDor.Dochazka.D4
{
	public enum PriplatekSvatekVariantaZprac
	{
		CelyVykazPodleKalendarnihoDne=0,
		CelyVykazPodleKonceSmeny=1
	}
}
