namespace AlriDor.Zpravy
{
    using System.Timers;

    /// <summary>
    /// Rozhraní pro služby implementující notifikace v AS
    /// </summary>
    public interface INotifImplementedToAS
    {
        /// <summary>
        /// Získání/nastavení readonly Timer
        /// </summary>
        Timer prepareTimer { get; set; }

        /// <summary>
        /// Získání/nastavení readwrite Timer
        /// </summary>
        Timer coreTimer { get; set; }

        /// <summary>
        /// Start hlavní metody služby
        /// </summary>
        void Start();

        /// <summary>
        /// Metoda pro přípravu rozhraní služby v AS (vkládání JavaScriptů, css souborů, ...)
        /// </summary>
        void Prepare();

        /// <summary>
        /// Hlavní metoda pro zpracování požadavků služby v AS.
        /// </summary>
        /// <returns>Null pokud se data nemusí generovat / znovu generovat, false pokud se vše vygenerovalo ok a true pokud generování selhalo.</returns>
        bool? Proccess();
    }
}
