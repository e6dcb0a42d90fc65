using System.Web.UI;
using System.Web.UI.WebControls;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Command button of a grid row that posts back through the grid (IPostBackContainer), so that the grid
    /// raises the command without validation.
    /// </summary>
    internal class DataControlButton : Button
    {
        private readonly IPostBackContainer _container;

        public DataControlButton(IPostBackContainer container)
        {
            _container = container;
        }

        public override bool CausesValidation
        {
            get { return _container == null && base.CausesValidation; }
            set { base.CausesValidation = value; }
        }

        protected override PostBackOptions GetPostBackOptions()
        {
            return _container != null ? _container.GetPostBackOptions(this) : base.GetPostBackOptions();
        }
    }

    /// <summary>
    /// Command link of a grid row, posting back through the grid when it has one.
    /// </summary>
    internal class DataControlLinkButton : LinkButton
    {
        private readonly IPostBackContainer _container;

        public DataControlLinkButton(IPostBackContainer container)
        {
            _container = container;
        }

        public override bool CausesValidation
        {
            get { return _container == null && base.CausesValidation; }
            set { base.CausesValidation = value; }
        }

        protected override PostBackOptions GetPostBackOptions()
        {
            return _container != null ? _container.GetPostBackOptions(this) : base.GetPostBackOptions();
        }
    }

    /// <summary>
    /// Command image of a grid row, posting back through the grid.
    /// </summary>
    internal class DataControlImageButton : ImageButton
    {
        private readonly IPostBackContainer _container;

        public DataControlImageButton(IPostBackContainer container)
        {
            _container = container;
        }

        public override bool CausesValidation
        {
            get { return _container == null && base.CausesValidation; }
            set { base.CausesValidation = value; }
        }

        protected override PostBackOptions GetPostBackOptions()
        {
            return _container != null ? _container.GetPostBackOptions(this) : base.GetPostBackOptions();
        }
    }
}
