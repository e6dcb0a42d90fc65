/*
 * Stores an optional code and reports the setting enabled only when that code is present and the
 * global PELBEREX_VARIANTA flag is set.
 */
namespace AlriDor.Dochazka
{
    public class MimoradnaOdmenaMistoPrescasuSettingsD4
    {
        public int? KodMimorOdmeny { get; internal set; }
        public bool Enabled
        {
            get
            {
                // The global flag is read on every access rather than captured at construction.
                return KodMimorOdmeny != null && ParametryDochazky.PELBEREX_VARIANTA;
            }
        }

        public MimoradnaOdmenaMistoPrescasuSettingsD4(int? kod_mimor_odmeny)
        {
            KodMimorOdmeny = kod_mimor_odmeny;
        }
    }
}
