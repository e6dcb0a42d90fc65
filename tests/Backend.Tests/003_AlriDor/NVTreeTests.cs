using System.Data;
using System.Linq;
using AlriDor.Data;
using Xunit;

namespace Backend.Tests.AlriDorCore
{
    /// <summary>
    /// The attribute tree of a job position (PopisPM) and the catalogue trees (Dilci) are built
    /// from rows with an id and the id of the superior row.
    /// </summary>
    public class NVTreeTests
    {
        private static DataTable Rows()
        {
            var t = new DataTable();
            t.Columns.Add("id", typeof(int));
            t.Columns.Add("id_nadrizeneho", typeof(int));
            t.Rows.Add(1, null);
            t.Rows.Add(2, 1);
            t.Rows.Add(3, 2);
            t.Rows.Add(4, 99);
            return t;
        }

        [Fact]
        public void RowsWithoutSuperiorInTableAreRoots()
        {
            NVTree tree = NVTree.TableToHierarchy(Rows(), "id", "id_nadrizeneho", "");

            Assert.Equal(new object[] { 1, 4 }, tree.Nodes.Select(n => n.Data["id"]).ToArray());
            NVNode first = tree.Nodes[0];
            Assert.Equal(new object[] { 2, 3 }, first.AllChildren.Select(n => n.Data["id"]).ToArray());
            Assert.Same(first, first.Children[0].Parent);
        }

        [Fact]
        public void RootFilterChoosesRoots()
        {
            var tree = new NVTree();
            tree.Fill(Rows(), "id", "id_nadrizeneho", "id = 2");

            Assert.Single(tree.Nodes);
            Assert.Equal(3, tree.Nodes[0].Children[0].Data["id"]);
        }
    }
}
