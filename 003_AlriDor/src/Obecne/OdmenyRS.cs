namespace AlriDor.Obecne
{
    using DORDEREN.Classes;
    using DORDEREN.Interface;
    using DORDEREN.Report;
    using DORDEREN.PriveNor.Client.SaveHelpers;
    using DORDEREN.PriveNor.Client.Helpers;
    using DORDEREN.PriveNor.Msg;
    using DORDEREN.PriveNor.Msg.Custom;
    using System.Web.UI.WebControls;
    using AlriDor.Pozadavky;
    using AlriDor.Prava;
    using AlriDor.Funkce;
    using AlriDor.Section;

    using AlriDor.PriveNor.Msg;
    using AlriDor.Dochazka;
    using DORDEREN.Classes.Security;
    using DORDEREN.Session;
    using DORDEREN.Classes.Data;
    using Section.K1_2;
    using AlriDor.Odmenysl.AS;
    using AlriDor.AS.Engine;
    using AlriDor.AS;
    using static DORDEREN.Classes.DAL;
    using static DORDEREN.Util;
    #region action event args
    /// <summary>
    /// This delegate defines the function signature of the event
    /// handler function that may be called when workflow process action
    /// has been processed.
    /// </summary>
    public delegate void ASUlohaCompleted(object sender, ASUlohaArgs args);

    /// <summary>
    /// This delegate defines the function signature of the event
    /// handler function that may be called when workflow proces action
    /// is running.
    /// </summary>
    public delegate void ASUlohaRunning(object sender, ASUlohaArgs args);

    /// <summary>
    /// This delegate defines the function signature of the event
    /// handler function that may be called when workflow proccess
    /// action has been started.
    /// </summary>
    public delegate void ASUlohaStarted(object sender, ASUlohaArgs args);

    /// <summary>
    /// This delegate defines the function signature of the event
    /// handler function that may be called when there is a exception
    /// in the process, which is not covered by the standard exception
    /// handling
    /// </summary>
    public delegate void ASUlohaException(object sender, ASUlohaExceptionArgs args);
    #endregion
}
