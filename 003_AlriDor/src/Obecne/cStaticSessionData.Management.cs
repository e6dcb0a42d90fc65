/*
 * Manages TStaticSessionData entries and the background timers held in Globals.Gvars. Session
 * entries are keyed by the prefix plus the session id. Methods taking a session_id add the prefix
 * themselves, while RemoveByWholeSessioId expects the full key and is also used to remove timers.
 * The item methods look up the session and delegate to it: SetItem throws StaticSessionException
 * when the session is missing, GetItem returns null, and RemoveItem does nothing. LoadTimer keeps
 * one timer per client kind, chosen by Globals.IsMobilClient and stored under separate keys;
 * RemoveTimer stops it and removes it.
 */
using System.Linq;

namespace AlriDor.Obecne
{
    public class TStaticSessionManagement
    {
        public void InitSessionData(string session_id)
        {
            // A new object replaces any existing entry for the id, discarding its stored items.
            TStaticSessionData s = new TStaticSessionData(session_id);
            s.SetToGlobals();
        }

        public void RemoveExpired()
        {
            // Expired keys are gathered into a list first, and each is then removed.
            System.Collections.Generic.List<string> ids = CollectExpiredSessionDataIds();
            ids.ForEach((aa) => { RemoveByWholeSessioId(aa); });
        }

        public void RemoveByWholeSessioId(string session_id)
        {
            object o;
            // An absent key is simply ignored.
            Globals.Gvars.TryRemove(session_id, out o);
        }

        public void RemoveSessionData(string session_id)
        {
            // Adds the prefix, so session_id here is the plain session id.
            string celykey = TStaticSessionData.StaticSessionKeyDataPrefix + session_id;
            this.RemoveByWholeSessioId(celykey);
        }

        public void RemoveSessionData()
        {
            string wholeSessionId = SessionInfo.GetSessionId();
            RemoveSessionData(wholeSessionId);
        }

        public void InitSessionData()
        {
            string wholeSessionId = SessionInfo.GetSessionId();
            InitSessionData(wholeSessionId);
        }

        public void SetItem(string session_id, string key, object o)
        {
            TStaticSessionData s = GetSessionData(session_id);
            if (s != null)
            {
                s.SetItem(key, o); 
            }
            else
            {
                throw new StaticSessionException("Neexistuje sessin s id " + session_id);
            }

        }

        /// <summary>
        /// Returns null both for a missing session and for a missing key.
        /// </summary>
        public object GetItem(string session_id, string key)
        {
            object o = null;
            TStaticSessionData s = GetSessionData(session_id);
            if (s != null)
            {
                o = s.GetItem(key);
            }

            return o;
        }

        public void RemoveItem(string session_id, string key)
        {
            TStaticSessionData s = GetSessionData(session_id);
            if (s != null)
            {
                s.RemoveItem(key); 
            }

        }

        public TStaticSessionData GetSessionData(string session_id)
        {

            TStaticSessionData data = null;
            string sessionIdCele = TStaticSessionData.StaticSessionKeyDataPrefix + session_id;
            // Uses the as cast, so an entry that is not a TStaticSessionData also yields null.
            if (Globals.Gvars.ContainsKey(sessionIdCele))  // zkusime precist 
            {
                data = Globals.Gvars[sessionIdCele] as TStaticSessionData;
                return data;

            }
            return data;
        }


        public System.Collections.Generic.List<string> CollectExpiredSessionDataIds()
        {
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            // Only keys carrying the session prefix are scanned, so the timer entries are never
            // collected.
            foreach (System.Collections.Generic.KeyValuePair<string, object> keyValue in Globals.Gvars.Where((aa) => aa.Key.StartsWith(TStaticSessionData.StaticSessionKeyDataPrefix)))
            {
                TStaticSessionData tssd = keyValue.Value as TStaticSessionData;
                if (tssd != null && tssd.Expired)
                {
                    result.Add(keyValue.Key);

                }

            }

            return result;

        }

        /// <summary>
        /// Creates and registers a timer only when none is found for the current client kind. The
        /// mobile variant is built with true, so its ticks do the expiry cleanup.
        /// </summary>
        public static void LoadTimer()
        {

            //po serverovem resetu je mozne, ze statics uz neexistuje

            TStaticSessionTimer _t = GetTimer();

            if (_t == null)
            {
                if (Globals.IsMobilClient())
                {
                    _t = new TStaticSessionTimer(true);
                    Globals.Gvars.TryAdd(TStaticSessionTimer.StaticSessionKeyTimerMobileCLient, _t);
                }
                else
                {
                    _t = new TStaticSessionTimer();
                    Globals.Gvars.TryAdd(TStaticSessionTimer.StaticSessionKeyTimer, _t);
                }

            }

        }

        public static void RemoveTimer()
        {
            TStaticSessionTimer _t = GetTimer();

            if (_t != null)
            {
                // The timer is suspended before its Gvars entry is removed.
                _t.StopTimer();
                TStaticSessionManagement sman = new TStaticSessionManagement();
                if (Globals.IsMobilClient())
                {
                    sman.RemoveByWholeSessioId(TStaticSessionTimer.StaticSessionKeyTimerMobileCLient);
                }
                else
                {
                    sman.RemoveByWholeSessioId(TStaticSessionTimer.StaticSessionKeyTimer);
                }

            }
        }

        public static TStaticSessionTimer GetTimer()
        {

            TStaticSessionTimer _t = null;
            // The key choice mirrors LoadTimer, so each client kind sees only its own timer.
            if (Globals.IsMobilClient())
            {
                if (Globals.Gvars.ContainsKey(TStaticSessionTimer.StaticSessionKeyTimerMobileCLient))  // zkusime precist
                {
                    _t = Globals.Gvars[TStaticSessionTimer.StaticSessionKeyTimerMobileCLient] as TStaticSessionTimer;

                }
                return _t;
            }
            else
            {
                if (Globals.Gvars.ContainsKey(TStaticSessionTimer.StaticSessionKeyTimer))  // zkusime precist
                {
                    _t = Globals.Gvars[TStaticSessionTimer.StaticSessionKeyTimer] as TStaticSessionTimer;

                }

            }

            return _t;

        }

        /// <summary>
        /// Recreates an empty entry when none exists for the id; otherwise it only extends the
        /// existing entry's lifetime.
        /// </summary>
        public void InitSessionOrRefreshLastUsed(string session_id)
        {
            TStaticSessionData data = GetSessionData(session_id);
            if (data == null)
            {
                /* not found - we should reinit the session */
                this.InitSessionData(session_id);
            }
            else
            {
                /* refresh expiration */
                data.SetLastUsed();
            }
        }

        /// <summary>
        /// Returns the public property names of TStaticSessionData, such as SessionId and Expired,
        /// not the keys stored through SetItem. A missing session gives an empty list.
        /// </summary>
        internal System.Collections.Generic.IList<string> GetAllKeys(string sessionId)
        {
            System.Collections.Generic.List<string> properties = new System.Collections.Generic.List<string>();
            TStaticSessionData data = GetSessionData(sessionId);

            if (data != null)
            {
                foreach (System.Reflection.PropertyInfo prop in data.GetType().GetProperties())
                {
                    properties.Add(prop.Name);
                }
            }
            return properties;
        }
    }
}
