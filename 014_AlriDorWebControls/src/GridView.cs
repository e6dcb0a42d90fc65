/*
 * Lets grids placed inside a TGridViewNestedContainer report their bound data to that container.
 * Each TGridViewNested finds its container by walking up the control tree. Once the container's
 * PreRender has run and set Nacteno, each later PerformDataBinding on a nested grid records the
 * grid, its data and its row count in the container's list, then binds normally. AddNestedToStr
 * keeps one entry per grid and replaces it on rebinding. Nacteno and the list start fresh in each
 * OnInit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using AlriDor.Obecne;

namespace AlriDor.WebControls
{
    public class TGridViewNestedContainer : TGridView
    {
        /// <summary>
        /// Holds one entry per nested grid that bound after Nacteno was set. It is created in
        /// OnInit, so it is null before then.
        /// </summary>
        List<StrTGridViewNested> _nested;
        bool _zpracovani;
        bool _nacteno;

        public bool Nacteno
        {
            get { return _nacteno; }
        }

        public List<StrTGridViewNested> NestedGridView
        {
            get { return _nested; }
        }

        protected override void OnInit(EventArgs e)
        {
            _nested = new List<StrTGridViewNested>();
            _zpracovani = false;
            _nacteno = false;

            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            for (int i = 0; i < _nested.Count; i++)
            {
                StrTGridViewNested npr = _nested[i];
            }
            // Nacteno is set only after the base PreRender, so nested grids that bind earlier in
            // the page cycle are not recorded.
            _nacteno = true;
        }

        /// <summary>
        /// These empty overrides do not call the base implementations.
        /// </summary>
        protected override void OnDataBinding(EventArgs e)
        {
        }
        protected override void OnEndDataBound(EventArgs e)
        {
        }

        /// <summary>
        /// Returns early while _zpracovani is set. Data must be a DataView, because the row count
        /// is read from its Table; any other IEnumerable throws InvalidCastException. A grid
        /// already in the list has its entry replaced, so rebinding grid G from a 3-row table to a
        /// 5-row table leaves one entry with RowCount 5. Otherwise a new entry is appended.
        /// </summary>
        public virtual void AddNestedToStr(TGridViewNested grid, IEnumerable data)
        {
            if (_zpracovani) return;

            StrTGridViewNested nprvek = new StrTGridViewNested();
            bool pridani = false;
            for (int i = 0; i < _nested.Count; i++)
            {
                if (_nested[i].Grid == grid)
                {
                    pridani = true;
                    nprvek.Grid = grid;
                    nprvek.Data = data;
                    nprvek.RowCount = ((DataView)data).Table.Rows.Count;
                    _nested[i] = nprvek;
                    break;
                }
            }
            if (!pridani)
            {
                nprvek.Grid = grid;
                nprvek.Data = data;
                nprvek.RowCount = ((DataView)data).Table.Rows.Count;
                _nested.Add(nprvek);
            }
        }
    }

    public class TGridViewNested : TGridView
    {
        private TGridViewNestedContainer _parent;

        public TGridViewNested()
        {
            _parent = null;
        }

        protected override void OnDataBinding(EventArgs e)
        {
            base.OnDataBinding(e);
        }

        protected override void OnDataBound(EventArgs e)
        {
            base.OnDataBound(e);
        }

        /// <summary>
        /// Throws NullReferenceException if no TGridViewNestedContainer is among the ancestors.
        /// Recording happens before the base binding, and only after the container has passed
        /// PreRender.
        /// </summary>
        protected override void PerformDataBinding(System.Collections.IEnumerable data)
        {
            if (NestedParent.Nacteno)
            {
                NestedParent.AddNestedToStr(this, data);
                int d = ((DataView)data).Table.Rows.Count;
                int c = NestedParent.Rows.Count;
            }
            base.PerformDataBinding(data);

        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        /// <summary>
        /// Resolves the container lazily. A null result is not remembered, so the walk repeats on
        /// each access until a container is found.
        /// </summary>
        protected TGridViewNestedContainer NestedParent
        {
            get
            {
                if (_parent == null)
                    _parent = GetParentTGridView();
                return _parent;
            }
        }

        /// <summary>
        /// Returns the nearest ancestor that is a TGridViewNestedContainer, or null when the walk
        /// reaches the top.
        /// </summary>
        protected virtual TGridViewNestedContainer GetParentTGridView()
        {
            Control p = Parent;
            TGridViewNestedContainer grid = null;
            while (p != null)
            {
                if (p is TGridViewNestedContainer)
                {
                    grid = (TGridViewNestedContainer)p;
                    break;
                }
                p = p.Parent;
            }
            return grid;
        }
    }

}
