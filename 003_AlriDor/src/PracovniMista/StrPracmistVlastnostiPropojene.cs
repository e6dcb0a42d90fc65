namespace AlriDor.PracovniMista
{
    using System.Dynamic;
    using System.Data.Common;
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
