using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace AlriDor.Data
{
    /// <summary>
    /// Údaje uzlu stromu: název sloupce nebo vlastnosti a jeho hodnota.
    /// </summary>
    [Serializable]
    public class NVNodeData : Dictionary<string, object>
    {
        public NVNodeData()
        {
        }

        protected NVNodeData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Potomci uzlu; přidaný uzel dostane tento uzel za rodiče.
    /// </summary>
    [Serializable]
    public class NVNodeList : List<NVNode>
    {
        [NonSerialized]
        private readonly NVNode _owner;

        public NVNodeList()
        {
        }

        public NVNodeList(NVNode owner)
        {
            _owner = owner;
        }

        public new void Add(NVNode node)
        {
            if (_owner != null && node != null)
                node.Parent = _owner;
            base.Add(node);
        }

        public new void AddRange(IEnumerable<NVNode> nodes)
        {
            foreach (NVNode node in nodes)
                Add(node);
        }
    }

    /// <summary>
    /// Uzel stromu s údaji (Data), potomky a rodičem.
    /// </summary>
    [Serializable]
    public class NVNode : ISerializable
    {
        private NVNodeList _children;

        public NVNode() : this(new NVNodeData())
        {
        }

        public NVNode(NVNodeData data)
        {
            Data = data ?? new NVNodeData();
            _children = new NVNodeList(this);
        }

        /// <summary>
        /// Uzel s údaji řádku (sloupec = klíč).
        /// </summary>
        public NVNode(DataRow row) : this()
        {
            foreach (DataColumn col in row.Table.Columns)
                Data[col.ColumnName] = row[col];
        }

        protected NVNode(SerializationInfo info, StreamingContext context) : this((NVNodeData)info.GetValue("Data", typeof(NVNodeData)))
        {
            Children.AddRange((List<NVNode>)info.GetValue("Children", typeof(List<NVNode>)));
        }

        public NVNodeData Data { get; set; }

        public NVNode Parent { get; set; }

        public NVNodeList Children
        {
            get { return _children; }
            set
            {
                _children = new NVNodeList(this);
                if (value != null)
                    _children.AddRange(value);
            }
        }

        /// <summary>
        /// Všichni potomci do libovolné hloubky (do hloubky, v pořadí stromu).
        /// </summary>
        public NVNodeList AllChildren
        {
            get
            {
                NVNodeList all = new NVNodeList();
                foreach (NVNode child in Children)
                {
                    all.Add(child);
                    all.AddRange(child.AllChildren);
                }
                return all;
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Data", Data);
            info.AddValue("Children", new List<NVNode>(Children));
        }
    }

    /// <summary>
    /// Strom uzlů sestavený z tabulky podle sloupce ID a sloupce ID nadřízeného.
    /// </summary>
    [Serializable]
    public class NVTree : ISerializable
    {
        public NVTree()
        {
            Nodes = new NVNodeList();
        }

        protected NVTree(SerializationInfo info, StreamingContext context) : this()
        {
            Nodes.AddRange((List<NVNode>)info.GetValue("Nodes", typeof(List<NVNode>)));
        }

        /// <summary>
        /// Kořenové uzly.
        /// </summary>
        public NVNodeList Nodes { get; private set; }

        /// <summary>
        /// Přidá kořeny vybrané podmínkou (DataTable.Select) a pod ně rekurzivně řádky, jejichž
        /// nadřízený je ID uzlu. Prázdná podmínka = řádky, jejichž nadřízený v tabulce není.
        /// </summary>
        public void Fill(DataTable table, string idColumn, string parentColumn, string rootFilter)
        {
            DataRow[] roots;
            if (string.IsNullOrEmpty(rootFilter))
            {
                HashSet<object> ids = new HashSet<object>();
                foreach (DataRow row in table.Rows)
                    ids.Add(row[idColumn]);
                roots = Array.FindAll(table.Select(), r => r[parentColumn] == DBNull.Value || !ids.Contains(r[parentColumn]));
            }
            else
            {
                roots = table.Select(rootFilter);
            }
            Dictionary<object, List<DataRow>> children = new Dictionary<object, List<DataRow>>();
            foreach (DataRow row in table.Rows)
            {
                object parent = row[parentColumn];
                if (parent == DBNull.Value)
                    continue;
                if (!children.ContainsKey(parent))
                    children[parent] = new List<DataRow>();
                children[parent].Add(row);
            }
            foreach (DataRow root in roots)
                Nodes.Add(_node(root, idColumn, children));
        }

        private static NVNode _node(DataRow row, string idColumn, Dictionary<object, List<DataRow>> children)
        {
            NVNode node = new NVNode(row);
            List<DataRow> rows;
            if (children.TryGetValue(row[idColumn], out rows))
            {
                foreach (DataRow child in rows)
                    node.Children.Add(_node(child, idColumn, children));
            }
            return node;
        }

        public static NVTree TableToHierarchy(DataTable table, string idColumn, string parentColumn, string rootFilter)
        {
            NVTree tree = new NVTree();
            tree.Fill(table, idColumn, parentColumn, rootFilter);
            return tree;
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Nodes", new List<NVNode>(Nodes));
        }
    }
}
