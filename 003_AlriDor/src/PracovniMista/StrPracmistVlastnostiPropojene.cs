namespace AlriDor.PracovniMista
{
    using DORDEREN.Classes;
    using DORDEREN.Report;
    using static DORDEREN.Report.RptUtils;
    using DORDEREN.Interface;
    using System.Dynamic;
    using System.Data.Common;
    using static DORDEREN.Util;
    using static DORDEREN.Classes.DAL;
    using AlriDor.Prava;
    //Vlastnost pracovniho mista a s ni propojena vlastnost
    public struct StrPracmistVlastnostiPropojene
    {
        /// <summary>
        /// Pairs a property with one linked property.
        /// </summary>
        public StrPracmistoVlastnost Vlastnost;
        public StrPracmistoVlastnost Propojena1;
    }
}
