namespace AlriDor.Obecne
{
    using System.Web.UI.WebControls;
    using AlriDor.Pozadavky;
    using AlriDor.Prava;
    using AlriDor.Funkce;

    using AlriDor.Dochazka;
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
