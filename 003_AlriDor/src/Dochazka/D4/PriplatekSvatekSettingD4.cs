/*
 * Holds the holiday-surcharge settings for one attendance instance. The pay code and both variants
 * come from the constructor, while the substitute-leave code is looked up once among the
 * attendance codes.
 */
using System.Linq;
using System.Web;

namespace AlriDor.Dochazka.D4 {
    public class PriplatekSvatekSettingD4 {
        private IDochazkaD4 _doch;

        public int? KodPriplatkuSvatek { get; private set; }
        public int? KodNahradniVolnoZaSvatek { get; private set; }
        public PriplatekSvatekVariantaPrirazovaniKeDni VariantaPrirazeniKeDni { get; private set; }
        public NarokZaPraciVeSvatek VariantaZpracovani { get; private set; }
        /// <summary>
        /// Fixed at 3; no constructor argument or setter changes it.
        /// </summary>
        public int PoMesicichProplatit => 3;

        public PriplatekSvatekSettingD4(IDochazkaD4 doch, int? mzd_kod, PriplatekSvatekVariantaPrirazovaniKeDni varianta_nocni, NarokZaPraciVeSvatek varianta) {
            _doch = doch;
            this.KodPriplatkuSvatek = mzd_kod;
            // Takes the Vyr_kod of the first code with Ident 522, and stays null when no such code
            // exists.
            this.KodNahradniVolnoZaSvatek = _doch.DchKody.FirstOrDefault(aa => aa.Ident == 522)?.Vyr_kod;
            this.VariantaPrirazeniKeDni = varianta_nocni;
            this.VariantaZpracovani = varianta;
        }
    }
}
