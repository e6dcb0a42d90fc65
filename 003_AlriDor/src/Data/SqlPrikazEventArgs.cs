/*
 * Immutable event payload carrying the executed DbCommand, an arbitrary result object and a record
 * count, all set once through the constructor and exposed read-only.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace AlriDor.Data
{
    public class SqlPrikazEventArgs : EventArgs
    {
        private DbCommand _comm;
        private object _data;
        private long _pocZaznamu;

        public SqlPrikazEventArgs(DbCommand comm, object data, long pocZaznamu)
        {
            _comm = comm;
            _data = data;
            _pocZaznamu = pocZaznamu;
        }

        public long PocetZaznamu
        {
            get { return _pocZaznamu; }
        }

        public DbCommand DbCommand
        {
            get { return _comm; }
        }

        public object Data
        {
            get { return _data; }
        }
    }
}
