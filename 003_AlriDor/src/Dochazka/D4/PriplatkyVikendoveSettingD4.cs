
/*
 * Bundles the Saturday and Sunday surcharge settings with the SlouceniZobrvMS flag; the
 * constructor sets all three, and only code in the same assembly can replace them later.
 */
namespace AlriDor.Dochazka.D4 {
    public class PriplatkyVikendoveSettingD4 {

        public PriplatekSobotaSettingD4 PriplatekSobotaSettings { get; internal set; }
        public PriplatekNedeleSettingD4 PriplatekNedeleSettings { get; internal set; }
        public bool SlouceniZobrvMS { get; internal set; }

        public PriplatkyVikendoveSettingD4(PriplatekSobotaSettingD4 sett_sobota, PriplatekNedeleSettingD4 sett_nedele, bool slouceni_v_ms) {
            this.PriplatekSobotaSettings = sett_sobota;
            this.PriplatekNedeleSettings = sett_nedele;
            this.SlouceniZobrvMS = slouceni_v_ms;
        }
    }
}
