/*
 * Reads absence records, leaving out rows whose zpet_propl is 's' and keeping rows where
 * zpet_propl is null.
 */
using AlriDor.Data;

namespace AlriDor.PriveNor.DataGroups
{
    internal class Nepritomnosti : DataRead
    {
        public Nepritomnosti(APIType aAPIType) : base(aAPIType)
        { }
        public override string ItemGroup
        {
            get { return "Nepritomnosti"; }
        }
        protected override void PreGetData()
        {
            Options.AddSQLCondition("zpet_propl <> 's' OR zpet_propl IS NULL ");
        }


    }
}
