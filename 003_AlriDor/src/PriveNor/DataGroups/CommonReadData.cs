
/*
 * A read group whose item group name is supplied by the caller, and which tells the base class it
 * is common read data.
 */
namespace AlriDor.PriveNor.DataGroups
{
    public class CommonReadData : DataRead
    {
        private string _itemGroup;

        public CommonReadData(string aItemGroup, APIType aAPIType): base(aAPIType)
        {
            this._itemGroup = aItemGroup;
            this.IsCommonReadData = true;
        }

        public override string ItemGroup => this._itemGroup;
    }
}
