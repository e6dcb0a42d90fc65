/*
 * DataSet subclass adding no members; the protected constructor lets serialization rebuild it, as
 * ISerializable DataSet types require.
 */
using System;
using System.Data;

namespace AlriDor.Data
{
    /// <summary>
    /// DataSet aplikace s tabulkami TDataTable.
    /// </summary>
    [Serializable]
    public class TDataSet : DataSet
    {
        public TDataSet()
        {
        }

        protected TDataSet(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
