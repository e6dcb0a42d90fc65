namespace AlriDor.Pozadavky
{
    using DORDEREN.Classes;
    using DORDEREN.Report;
    using static DORDEREN.Report.RptUtils;
    using DORDEREN.Interface;
    using System.Dynamic;
    using DORDEREN.Classes.Data;

    using static DORDEREN.Util;
    using static DORDEREN.Classes.DAL;
    using DORDEREN.PriveNor.Client;
    using DORDEREN.PriveNor.Client.Helpers;
    using DORDEREN.PriveNor.Msg.Custom;
    using AlriDor.Funkce;

    /// <summary>
    /// Zero marks an unset operation; Vydej and Vraceni take the implicit values 1 and 2.
    /// </summary>
    public enum DlouhodobeZapujceniVozidlaTypOperaceEnum
    {
        NespecifikovanoAsiChyba = 0,
        Vydej,
        Vraceni,
    }
}
