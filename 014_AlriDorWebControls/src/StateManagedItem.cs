/*
 * Base for items that are not controls but keep view state in their own StateBag. The public Load,
 * Save and Track methods pass straight to that bag. The explicit IStateManager members forward to
 * the public ones, so both entry points behave the same. Subclasses read and write values through
 * the protected ViewState.
 */
using System.ComponentModel;
using System.Web.UI;

namespace AlriDor.WebControls
{
    public abstract class StateManagedItem : IStateManagedItem, IStateManager
    {
        #region === Fields ===

        private StateBag viewState;
        /// <summary>
        /// Set to true by TrackViewState and never reset.
        /// </summary>
        private bool trackingViewState = false;

        #endregion

        #region === Constructors ===
        public StateManagedItem()
        {
            this.viewState = new StateBag();
        }
        #endregion

        #region === Properties ===

        protected StateBag ViewState
        {
            get
            {
                return this.viewState;
            }
        }

        [Browsable(false)]
        public bool IsTrackingViewState
        {
            get
            {
                return this.trackingViewState;
            }
        }

        #endregion

        #region === Methods ===
        public void LoadViewState(object state)
        {
            ((IStateManager)ViewState).LoadViewState(state);
        }

        public object SaveViewState()
        {
            return ((IStateManager)ViewState).SaveViewState();
        }

        public void TrackViewState()
        {
            // The flag is set before the bag starts tracking. From then on, values written to
            // ViewState are marked dirty and included in SaveViewState.
            this.trackingViewState = true;
            ((IStateManager)ViewState).TrackViewState();
        }
        #endregion

        #region === IStateManager Members ===

        [Browsable(false)]
        bool IStateManager.IsTrackingViewState
        {
            get
            {
                return IsTrackingViewState;
            }
        }

        void IStateManager.LoadViewState(object state)
        {
            LoadViewState(state);
        }

        object IStateManager.SaveViewState()
        {
            return SaveViewState();
        }

        void IStateManager.TrackViewState()
        {
            TrackViewState();
        }
        #endregion

        public void SetDirty()
        {
            // Marks every entry now in the bag as dirty, including ones set before tracking began,
            // so SaveViewState includes them.
            viewState.SetDirty(true);
        }
    }
}
