/*
 * Declares, inside the partial PlanovaniSmen class, an enum of ten process kinds and a value
 * struct of per-date fields; neither holds any logic.
 */
namespace AlriDor.Dochazka
{
    using Data;
    using System;
    using System.Web;
    using AlriDor.Extensions;


    public static partial class PlanovaniSmen
    {


        /// <summary>
        /// The members have no explicit values, so they are numbered from zero in declaration
        /// order, and reordering them changes their integer values.
        /// </summary>
        public enum DchPlanProces 
        { 
            import_kalendare,
            export_kalendare,
            export_dochazka,
            export_externi,
            update_plan,
            update_smeny,
            IP_Insert,
            EP_Insert,
            delete_week,
            delete_all,
        }

        public struct StrPracPomValues {
            public decimal os_cislo;
            public Int16 cislo_pom;
            public DateTime datum;
            public Int16 typ_kal;
            /// <summary>
            /// This is the only nullable field, so it can be left without a value.
            /// </summary>
            public Int16? smena;
            public decimal hod_uvazek;
            public decimal zak_uvazek;
        }

      
    }
}
