/*
 * Wraps a System.Threading.Timer that fires immediately on creation and then every _perioda
 * milliseconds on a thread-pool thread. In mobile-app mode each tick removes expired static
 * session data and, when a database name is set, clears the cached static vars carrying its
 * prefix. Otherwise each tick calls UpravaZtracenychRezervaciPrepare.
 * TStaticSessionManagement.LoadTimer creates the instances and stores them in Globals.Gvars.
 */
namespace AlriDor.Obecne
{
    public class TStaticSessionTimer
    {
        private System.Threading.Timer _timer;
        private bool _running;
        private bool _isMobileApp;

        public const string StaticSessionKeyTimer = "st_session_timer";

        public const string StaticSessionKeyTimerMobileCLient = "st_session_timer_mobile_app";

        /// <summary>
        /// Both branches read the same setting but default to 30000 or 0, chosen by
        /// Globals.IsMobilClient rather than _isMobileApp. A period of 0 makes the timer fire only
        /// once.
        /// </summary>
        private int _perioda
        {
            get
            {
                if (Globals.IsMobilClient())
                {
                    return Funkce.AppConfiguration.GetAppSetting<int>("StaticSessionTimerPeriod", 30000);
                }
                else
                {
                    return Funkce.AppConfiguration.GetAppSetting<int>("StaticSessionTimerPeriod", 0);
                }
            }
        }

        public bool Running
        {
            get
            {
                return _running;
            }
        }

        public TStaticSessionTimer(bool isMobileApp = false)
        {
            _isMobileApp = isMobileApp;

            StartTimer();
        }

        public void StartTimer()
        {
            // A due time of 0 runs the first tick at once; the instance itself is passed as the
            // callback state.
            _timer = new System.Threading.Timer(timer_Elapsed, this, 0, _perioda);
            _running = true;
        }

        public void StopTimer()
        {
            if (_timer != null)
            {
                // Change(-1, -1) suspends the timer without disposing it; StartTimer later creates
                // a fresh timer.
                _timer.Change(-1, -1);

            }

            _running = false;

        }

        private static void timer_Elapsed(object state)
        {
            // The state object is the instance passed at timer creation.
            if (((TStaticSessionTimer)state)._isMobileApp)
            {
                TStaticSessionManagement m = new TStaticSessionManagement();
                m.RemoveExpired();
                if (!string.IsNullOrEmpty(Globals.DBName))
                {
                    Globals.ClearStaticVarsWithPrefix(Parametry.getCachePrefix());
                }

            }
            else
            {
                Pozadavky.Pozadavekodmenysl.UpravaZtracenychRezervaciPrepare();
            }
        }
    }
}
