/*
 * Keeps per-session key/value data in the process-wide Globals.Gvars dictionary, under the prefix
 * plus the session id, with a sliding expiry. Values sit in a ConcurrentDictionary. SetItem and a
 * successful RemoveItem raise StaticSessionDataChangedEvent, and the constructor subscribes the
 * instance's own handler, which refreshes the last-used time. Writes, removals and successful
 * reads therefore all extend the lifetime. Expired compares the last use plus the configured
 * minutes with the current time; TStaticSessionManagement removes expired entries from Gvars.
 */
namespace AlriDor.Obecne
{
    public class TStaticSessionData
    {
        private System.DateTime _lastUsed;
        private string _session_id;

        /// <summary>
        /// Key prefix shared with TStaticSessionManagement, which adds it to plain session ids and
        /// scans Gvars for it. The timer keys do not start with it.
        /// </summary>
        public const string StaticSessionKeyDataPrefix = "st_session_it_";

        public event SessionDataChanged StaticSessionDataChangedEvent;


        public string SessionIdCele
        {
            get
            {
                return StaticSessionKeyDataPrefix + _session_id;
            }
        }

        public int MaxDurationInMinutes
        {
            get
            {
                // Read on every Expiration check, with a default of 30 minutes.
                return Funkce.AppConfiguration.GetAppSetting<int>("StaticSessionDurationInMinutes", 30);
            }

        }

        public string SessionId
        {
            get
            {
                return _session_id;
            }
        }

        protected virtual void OnStaticSessionDataChanged(TStaticSessionDataChangedArgs e)
        {
            StaticSessionDataChangedEvent?.Invoke(this, e); 
        }
        protected void OnStaticSessionDataChangedEvent(object sender, TStaticSessionDataChangedArgs args)
        {
            // The cast relies on the sender being a TStaticSessionData, as
            // OnStaticSessionDataChanged passes this.
            TStaticSessionData tssd = (TStaticSessionData)sender;
            tssd.SetLastUsed();
        }
        private System.Collections.Concurrent.ConcurrentDictionary<string, object> _key_value = new System.Collections.Concurrent.ConcurrentDictionary<string, object>();
        public TStaticSessionData(string session_id)
        {
            _lastUsed = System.DateTime.Now;
            _session_id = session_id;
            // This self-subscription makes every raised change refresh the last-used time.
            StaticSessionDataChangedEvent += OnStaticSessionDataChangedEvent;
        }

        public void SetToGlobals()  //metoda ukladania
        {
            try
            {
                // Both factories return this, so registering again under the same id replaces the
                // earlier object and all its items.
                Globals.Gvars.AddOrUpdate(SessionIdCele, new System.Func<string, object>((key) => { return this; }), (key, currentValue) => { return this; });
            }
            catch (System.Exception e)
            {
                throw new System.Exception("Při ukládání TStaticSessin do Globals došlo k chybě" , e);
            }
        }

        public System.DateTime Expiration
        {
            // For example, a last use at 10:00 with 30 minutes gives 10:30. Expired turns true at
            // 10:30 itself, because the test is <=.
            get { return _lastUsed.AddMinutes(MaxDurationInMinutes); }
        }

        public bool Expired
        {
            get { return Expiration <= System.DateTime.Now; }
        }

        public System.DateTime LastUsed
        {
            get
            {
                return _lastUsed;
            }
        }

        public void SetLastUsed()
        {
            _lastUsed = System.DateTime.Now;
        }

        public void SetItem(string key, object o)
        {
            // Adds or overwrites the value. The event follows the store and, through the
            // self-subscription, extends the lifetime.
            _key_value.AddOrUpdate(key, new System.Func<string, object>((key2) => { return o; }), (key2, currentValue2) => { return o; });
            TStaticSessionDataChangedArgs e = new TStaticSessionDataChangedArgs(SessionId, key, o, TStaticSessionDataChangedType.Updating);
            OnStaticSessionDataChanged(e);
        }

        public void RemoveItem(string key)
        {
            object o2;

            // A missing key raises no event and leaves the last-used time unchanged.
            if (_key_value.TryRemove(key, out o2))
            {
                TStaticSessionDataChangedArgs e = new TStaticSessionDataChangedArgs(SessionId, key, o2, TStaticSessionDataChangedType.Removing);
                OnStaticSessionDataChanged(e);
            }

        }

        public object GetItem(string key)
        {
            object o3 = null;
            // Only a hit refreshes the last-used time; a stored null is returned just like a miss.
            if (_key_value.TryGetValue(key, out o3))
            {
                this.SetLastUsed();

            }
            return o3;
        }

        public delegate void SessionDataChanged(object sender, TStaticSessionDataChangedArgs args);

    }
}
