using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace AlriDor.Data
{
    /// <summary>
    /// Hodnoty uzlu stromu podle názvu (sloupce řádku, title, strediska...); názvy bez ohledu na velikost písmen.
    /// </summary>
    [Serializable]
    public class NVNodeData : Dictionary<string, object>
    {
        public NVNodeData() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected NVNodeData(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Potomci uzlu: přidaný uzel dostane uzel seznamu za rodiče (kořeny stromu rodiče nemají).
    /// </summary>
    [Serializable]
    public class NVNodeList : List<NVNode>
    {
        [NonSerialized]
        internal NVNode Owner;

        public NVNodeList()
        {
        }

        public NVNodeList(IEnumerable<NVNode> nodes)
        {
            AddRange(nodes);
        }

        public new void Add(NVNode node)
        {
            base.Add(node);
            if (Owner != null)
            {
                node.SetParent(Owner);
            }
        }

        public new void AddRange(IEnumerable<NVNode> nodes)
        {
            foreach (NVNode node in nodes.ToList())
            {
                Add(node);
            }
        }
    }

    /// <summary>
    /// Uzel stromu: data, potomci a rodič. Výčet uzlu projde uzel a všechny jeho potomky (do hloubky).
    /// </summary>
    [Serializable]
    public class NVNode : IEnumerable<NVNode>, ISerializable
    {
        private NVNode _parent;
        private NVNodeList _children;

        public NVNode() : this(new NVNodeData())
        {
        }

        public NVNode(NVNodeData data)
        {
            Data = data;
            Children = new NVNodeList();
        }

        /// <summary>Uzel s hodnotami sloupců řádku.</summary>
        public NVNode(DataRow row) : this()
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                Data[column.ColumnName] = row[column];
            }
        }

        protected NVNode(SerializationInfo info, StreamingContext context)
        {
            Data = (NVNodeData)info.GetValue("Data", typeof(NVNodeData));
            Children = new NVNodeList((NVNode[])info.GetValue("Children", typeof(NVNode[])));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Data", Data);
            info.AddValue("Children", Children.ToArray());
        }

        public NVNodeData Data { get; set; }

        /// <summary>Potomci; nastavený seznam převezme uzel za rodiče všech svých uzlů.</summary>
        public NVNodeList Children
        {
            get { return _children; }
            set
            {
                _children = value ?? new NVNodeList();
                _children.Owner = this;
                foreach (NVNode child in _children)
                {
                    child._parent = this;
                }
            }
        }

        /// <summary>Rodič; nastavením se uzel zařadí mezi potomky nového rodiče a vyřadí z potomků starého.</summary>
        public NVNode Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                {
                    return;
                }
                _parent?._children.Remove(this);
                _parent = null;
                if (value != null)
                {
                    value.Children.Add(this);
                }
            }
        }

        internal void SetParent(NVNode parent)
        {
            if (_parent != null && _parent != parent)
            {
                _parent._children.Remove(this);
            }
            _parent = parent;
        }

        /// <summary>Všichni potomci do libovolné hloubky (bez uzlu samotného).</summary>
        public List<NVNode> AllChildren
        {
            get { return this.Skip(1).ToList(); }
        }

        /// <summary>Uzly podstromu (uzel a jeho potomci), které splní podmínku.</summary>
        public List<NVNode> FindAll(Predicate<NVNode> match)
        {
            return this.Where(x => match(x)).ToList();
        }

        public IEnumerator<NVNode> GetEnumerator()
        {
            yield return this;
            foreach (NVNode child in Children.ToList())
            {
                foreach (NVNode node in child)
                {
                    yield return node;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Strom (les) uzlů: kořeny v Nodes; výčet stromu projde kořeny. Plní se z tabulky s id a id nadřízeného.
    /// </summary>
    [Serializable]
    public class NVTree : IEnumerable<NVNode>, ISerializable
    {
        public NVTree()
        {
            Nodes = new NVNodeList();
        }

        protected NVTree(SerializationInfo info, StreamingContext context)
        {
            Nodes = new NVNodeList((NVNode[])info.GetValue("Nodes", typeof(NVNode[])));
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Nodes", Nodes.ToArray());
        }

        public NVNodeList Nodes { get; set; }

        /// <summary>
        /// Přidá kořeny z řádků tabulky, které splní rootFilter (výraz DataTable.Select), s jejich
        /// potomky (řádky, jejichž parentColumn je idColumn rodiče). Prázdný rootFilter: kořeny
        /// jsou řádky bez nadřízeného nebo s nadřízeným, který v tabulce není.
        /// </summary>
        public void Fill(DataTable table, string idColumn, string parentColumn, string rootFilter)
        {
            List<DataRow> rows = table.Rows.Cast<DataRow>().ToList();
            IEnumerable<DataRow> roots = string.IsNullOrEmpty(rootFilter)
                ? rows.Where(r => r.IsNull(parentColumn) || !rows.Any(p => p[idColumn].Equals(r[parentColumn])))
                : table.Select(rootFilter);

            foreach (DataRow root in roots)
            {
                Nodes.Add(Branch(rows, root, idColumn, parentColumn));
            }
        }

        private static NVNode Branch(List<DataRow> rows, DataRow row, string idColumn, string parentColumn)
        {
            NVNode node = new NVNode(row);
            foreach (DataRow child in rows.Where(r => r != row && !r.IsNull(parentColumn) && r[parentColumn].Equals(row[idColumn])))
            {
                node.Children.Add(Branch(rows, child, idColumn, parentColumn));
            }
            return node;
        }

        public static NVTree TableToHierarchy(DataTable table, string idColumn, string parentColumn, string rootFilter)
        {
            NVTree tree = new NVTree();
            tree.Fill(table, idColumn, parentColumn, rootFilter);
            return tree;
        }

        public IEnumerator<NVNode> GetEnumerator()
        {
            return Nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
