using AlriDor.AS.ASClasses;
using AlriDor.Zpravy;
using System;
using System.Collections.Generic;

namespace ASServer
{
    class N002_HodnoceniZamestnancu : Notif_hodnoceni, INotifImplementedToAS
    {
        
        public Objects.ENotifikaceInfoKod kodTypu = Objects.ENotifikaceInfoKod.N002HodnoceniZamestnancu;
        public N002_HodnoceniZamestnancu()
        {
            //Vytvoření časovačů
            prepareTimer = new System.Timers.Timer();
            coreTimer = new System.Timers.Timer();

            prepareTimer.Elapsed += new System.Timers.ElapsedEventHandler(PrepareTimer_Elapsed);
            coreTimer.Elapsed += new System.Timers.ElapsedEventHandler(CoreTimer_Elapsed);
        }
        /// <summary>
        /// The timer is stopped during the pass so that passes never overlap. There is no
        /// try/finally, so an exception from Proccess leaves the timer stopped.
        /// </summary>
        private void CoreTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            //Zastavení behu časovače, zpomalíme spotřebu prostředků
            coreTimer.Stop();
            //Samotné zpracování
            Proccess();
            //- Spuštění časovače teď - začíná se toto metodou TimerToNextRunStart() (podle vypočtených hodnot v této metodě nastaveno kdy se má začít)
            coreTimer.Start();
        }

        private void PrepareTimer_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            return;
        }

        public void Start()
        {
            if (Objects.GetPrioritaNotifikaceSKodem(Objects.ENotifikaceInfoKod.N002HodnoceniZamestnancu) > 0)
            {
                StartHodnoceniProcess();
            }
        }

        public void Prepare()
        {
        }

        /// <summary>
        /// Maker staru MMLSendMaker pro fronty z tabulky Zpravy
        /// </summary>
        /// <returns></returns>
        public bool? Proccess()
        {
            Objects.Init();
            List<int> iDs = Maker.GetZpravyIds(kodTypu, DateTime.Now, true);
            foreach (Zprava zprava in Notif.GetZpravy(iDs))
            {
                Maker.SendZpravy(zprava, null, null);
            }
            return null;
        }

        /// <summary>
        /// Pomålý časovač pro převod testu
        /// </summary>
        public System.Timers.Timer prepareTimer
        {
            get;
            set;
        }

        /// <summary>
        /// Hlavní časovač apliakce pro zpracování testu
        /// </summary>
        public System.Timers.Timer coreTimer { get; set; }

        /// <summary>
        /// Adds a second Elapsed handler on top of the one from the constructor. After Start, each
        /// tick calls CoreTimer_Elapsed twice.
        /// </summary>
        void StartHodnoceniProcess()
        {
            //Inicializace časovače
            //- PRVNÍ SPUŠTĚNÍ START
            coreTimer.Elapsed += new System.Timers.ElapsedEventHandler(CoreTimer_Elapsed);
        }
    }
}
