/*
 * Report page that relies entirely on the inherited TSestavaPredek page-load behaviour.
 */
using System;

namespace ObveRia.Dochazka;

public partial class ZmenyPoZpracovani : TSestavaPredek
{
    protected override void Page_Load(object sender, EventArgs e)
    {
        base.Page_Load(sender, e);        
    }
}
