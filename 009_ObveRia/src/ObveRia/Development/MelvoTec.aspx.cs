/*
 * Page whose load step only forwards to the TPrePage base OnLoad.
 */
using AlriDor;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.WebControls;
using System;

namespace ObveRia.Development
{
    public partial class MelvoTec : TPrePage
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
    }
}
