/*
 * Three response wrappers, each pairing a Data list with a Count that reads its size, plus extra
 * fields. The constructors create the lists, so Count returns 0 on a fresh instance.
 */
namespace ObveRia.ZakSpec.OdmenyJalritor
{
    #region DuvodValidation
    public class ResultStavyPozPT
    {
        public ResultStavyPozPT()
        {
            Data = new System.Collections.Generic.List<AlriDor.Pozadavky.Str_workfl_stavy>();

            // -1 lies outside any zero-based index and stands for no item.
            DataItemIndex = -1;
        }

        public int Count
        {
            get
            {
                return Data.Count;
            }
        }

        public int DataItemIndex { get; set; }

        public System.Collections.Generic.List<AlriDor.Pozadavky.Str_workfl_stavy> Data { get; set; }
    }


    public class ResultGarancePT
    {
        /// <summary>
        /// Data is a public field rather than a property. The constructor replaces the list created
        /// by this initializer with a new empty one.
        /// </summary>
        public System.Collections.Generic.List<System.Tuple<int, int, string>> Data = new System.Collections.Generic.List<System.Tuple<int, int, string>>();

        public ResultGarancePT()
        {
            Data = new System.Collections.Generic.List<System.Tuple<int, int, string>>();
            // Message starts empty and Provedeno false until a caller sets them.
            Message = string.Empty;
            Provedeno = false;
        }

        public int Count
        {
            get
            {
                return Data.Count;
            }
        }

        public string Message { get; set; }

        public bool Provedeno { get; set; }
    }

    public class ResultEditacePT
    {
        public ResultEditacePT()
        {
            Data = new System.Collections.Generic.List<AlriDor.ZakSpec.OdmenyJalritor.str_pt_s_porizovani>();
            // Only the two lists are created here. OsCislPrijmeniJmeno, PolozkaPopisek and both
            // validation objects stay null, and DeleteEnabled stays false, until assigned.
            Duvody = new System.Collections.Generic.List<string>();
        }

        public int Count
        {
            get
            {
                return Data.Count;
            }
        }

        public System.Collections.Generic.List<AlriDor.ZakSpec.OdmenyJalritor.str_pt_s_porizovani> Data { get; set; }

        public System.Collections.Generic.List<string> Duvody { get; set; }

        public string OsCislPrijmeniJmeno { get; set; }

        public string PolozkaPopisek { get; set; }

        public AlriDor.ZakSpec.OdmenyJalritor.DuvodValidationPT DuvodValidation { get; set; }

        public AlriDor.ZakSpec.OdmenyJalritor.NumericValidationPT NumericValidation { get; set; }

        public bool DeleteEnabled { get; set; }
    }
	#endregion
}
