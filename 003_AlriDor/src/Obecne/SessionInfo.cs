/*
 * Stores per-session values in the ASP.NET session when Globals.IsWebApp() is true, and otherwise
 * in static storage. Outside a web app, keys listed in GlobalsKeySessions.ItemsPerUser are kept
 * per caller in TStaticSessionManagement under the id taken from the KSUserName request header.
 * Other keys, and per-user keys that arrive without that header, go to the process-wide store
 * reached through Globals.GetStaticVar, SetStaticVar and RemoveStaticVar. GetSessionIdForPerUser
 * is the one switch between the two static stores, so moving a key into or out of ItemsPerUser
 * changes where GetVariable, SetVariable and RemoveVariable look.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;

using AlriDor.Funkce;
using AlriDor.Extensions;
using System.ServiceModel.Web;

namespace AlriDor.Obecne
{
    [AuthorAttribute("PH", "2009-10-08")]
    public class SessionInfo
    {
        /// <summary>
        /// Vrací hodnotu proměnné session
        /// </summary>
        public static object GetVariable(String key)
        {
            if (Globals.IsWebApp())
            {
                // With no session available, reads give null and SetVariable below stores nothing.
                if (System.Web.HttpContext.Current.Session != null)
                {
                    if (System.Web.HttpContext.Current.Session[key] != null)
                    {
                        return System.Web.HttpContext.Current.Session[key];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
               var sessionKey = SessionInfo.GetSessionIdForPerUser(key);
               // A null id means either a shared key or a per-user key without a KSUserName
               // header, and both cases read the shared static store.
               if (string.IsNullOrEmpty(sessionKey))
               {
                   return Globals.GetStaticVar(key);
               }
               else
               {
                   var staticSessionManagement = new TStaticSessionManagement();
                    return staticSessionManagement.GetItem(sessionKey, key);
               }
               }
        }

        public static void SetVariable(String key, Object value)
        {
            if (Globals.IsWebApp())
            {
                if (System.Web.HttpContext.Current.Session != null)
                {
                    System.Web.HttpContext.Current.Session[key] = value;
                }
            }
            else
            {
                var sessionKey = SessionInfo.GetSessionIdForPerUser(key);
                if (string.IsNullOrEmpty(sessionKey))
                {
                    Globals.SetStaticVar(key, value);
                }
                else
                {
                    var staticSessionManagement = new TStaticSessionManagement();
                    staticSessionManagement.SetItem(sessionKey, key, value);
                }
            }
        }

        public static void RemoveVariable(string key)
        {
            if (Globals.IsWebApp())
            {
                HttpContext.Current.Session.Remove(key);
            }
            else
            {
                var sessionKey = SessionInfo.GetSessionIdForPerUser(key);
                if (string.IsNullOrEmpty(sessionKey))
                {
                    Globals.RemoveStaticVar(key);
                }
                else
                {
                    var staticSessionManagement = new TStaticSessionManagement();
                    staticSessionManagement.RemoveItem(sessionKey, key);
                }
            }
        }

        /// <summary>
        /// vrací SessionId, je-li v rámci web service používáno KSUserName
        /// </summary>
        /// <returns></returns>
        public static String GetSessionId()
        {
            string result = null;
            if (Globals.IsWebApp())
            {
                return HttpContext.Current?.Session?.SessionID;
            }
            else
            {
                WebOperationContext context = WebOperationContext.Current;
                if (context != null)
                {
                    // In a WCF web context the caller identifies itself by the KSUserName header;
                    // without a current context, result stays null.
                    result = context.IncomingRequest.Headers.Get("KSUserName");
                }
                // A header that SafeTrim reduces to an empty string is treated like a missing one.
                if (result.SafeTrim() == "")
                {
                    result = null;
                }
                return result;
            }
        }

        public static string GetSessionIdForPerUser(string key)
        {
            string result = null;
            // Only keys registered in ItemsPerUser get an id; other keys get null even when a
            // header is present.
            if (GlobalsKeySessions.ItemsPerUser.ToList().Exists(aa => aa.Key == key))
            {
                result = GetSessionId();
            }


            return result;
          
        }

        public static void RemoveAllStaticVariablesForUser()
        {
            var staticSessionManagement = new TStaticSessionManagement();
            // Clears the per-user static data through TStaticSessionManagement whether or not the
            // application runs as a web app.
            staticSessionManagement.RemoveSessionData();
        }

        internal static void RemoveVariableStartsWith(string prefix)
        {
            if (Globals.IsWebApp())
            {
                var session = HttpContext.Current?.Session;
                if (session == null)
                    return;

                // Důležité: iterujeme odzadu a removuj až podle nalezeného klíče
                for (int i = session.Keys.Count - 1; i >= 0; i--)
                {
                    // Walking from the last index down keeps the indexes still to be visited valid
                    // while entries are removed behind them.
                    var key = session.Keys[i];
                    // The comparison is ordinal, so the prefix must match case and characters
                    // exactly; empty keys are skipped.
                    if (!string.IsNullOrEmpty(key) && key.StartsWith(prefix, StringComparison.Ordinal))
                    {
                        session.Remove(key);
                    }
                }
            }
            else
            {
                // čistíme static gvars
                foreach (var key in Globals.Gvars.Keys.Where(k => !string.IsNullOrEmpty(k) && k.StartsWith(prefix, StringComparison.Ordinal))?.ToList())
                {
                    // ToList above copies the matching keys before any removal, so Gvars is not
                    // changed while it is being enumerated.
                    Globals.RemoveStaticVar(key);
                }

                // zároveň čistíme i per-user úložiště, pokud je aktivní
                string sessionKey = GetSessionId();
                // Per-user entries are cleared under the current header id whether or not the keys
                // are listed in ItemsPerUser.
                if (!string.IsNullOrEmpty(sessionKey))
                {
                    var staticSessionManagement = new TStaticSessionManagement();
                    foreach (var key in staticSessionManagement.GetAllKeys(sessionKey).Where(k => !string.IsNullOrEmpty(k) && k.StartsWith(prefix, StringComparison.Ordinal)).ToList())
                    {
                        staticSessionManagement.RemoveItem(sessionKey, key);
                    }
                }
            }
        }
    }
}
