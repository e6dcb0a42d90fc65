/*
 * Employee page that only sets IdPrava and an empty HelpURL, then passes Page_Load to TPageZam.
 */
using System;
using ObveRia.Controls;


namespace ObveRia.Zamestnanec
{
    public partial class LekProhlRezZam : TPageZam
    {
        public LekProhlRezZam()
        {
            // Set in the constructor, so both values exist before any page event runs.
            IdPrava = 454;
            HelpURL = "";
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);
        }


    }
}
