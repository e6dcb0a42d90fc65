/*
 * Keeps an in-process registry of logged-in sessions for the AS service and checks callers against
 * it. LogIn builds a session through MakeSeance, which accepts a caller only when the check string
 * it sends equals the MD5 hex digest that GetControllCheck derives from machine name, process id,
 * user name and connection name. The session is then stored in the static SeznamUzivatelu list,
 * and a credential made of the check string and a new Guid is returned. CheckAsCredential and
 * Disconnect later look that pair up in the same list: the first refreshes or expires the session
 * by inactivity, the second removes it.
 */
using AlriDor;
using AlriDor.AS.ASClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;

namespace AlriDor.AS.WCF
{
    /// <summary>
    /// All members are static, so the session list is shared by every call handled in this process.
    /// </summary>
    public class AsLoggerService
    {
        /// <summary>
        /// Seznam instancí jako připojených uživatelů
        /// Použití static z důvodu různého spouštění služby. To znamená, že nejsou po sobě jednotlivé voláni
        /// </summary>
        public static List<Seance> SeznamUzivatelu;

        /// <summary>
        /// The returned credential pairs the caller's own check string with the Guid chosen by
        /// MakeSeance; those two values together are the key that CheckAsCredential and Disconnect
        /// match on.
        /// </summary>
        public static AsCredential LogIn(string pMachineName, int pMachineProcId, string pUserName, string pDbConnectName, string pControllCheckFromUser, int pInstanceNumber)
        {
            Seance seance = MakeSeance(pMachineName, pMachineProcId, pUserName, pDbConnectName, pControllCheckFromUser, pInstanceNumber);

            SeznamUzivatelu.Add(seance);

            return new AsCredential(pControllCheckFromUser, seance.UserGuid);
        }
        private static Seance MakeSeance(string pMachineName, int pMachineProcId, string pUserName, string pDbConnectName, string pControllCheckFromUser, int pInstanceNumber)
        {
            // Only instance number 0 is accepted; any other value yields null.
            if (pInstanceNumber != 0)
                return null;

            // This is the id of the server process; the client's process id arrives separately in
            // pMachineProcId.
            int processId = System.Diagnostics.Process.GetCurrentProcess().Id;
            DateTime startSession = DateTime.Now;
            DateTime lastActivity = DateTime.Now;

            // The caller must send the digest of exactly these four values; a difference in any
            // one of them changes the hash, and the login is refused with null.
            string controllCheckSum = GetControllCheck(pMachineName, pMachineProcId, pUserName, pDbConnectName);
            // Pokud se aserver vrátím kontrolní součet, který mu dodal server, může se spojit
            if (pControllCheckFromUser != controllCheckSum)
                return null;

                Guid userGuid = Guid.NewGuid();

            // The list is created here, before LogIn adds to it.
            if (SeznamUzivatelu == null)
                SeznamUzivatelu = new List<Seance>();

            bool isGuidExist;
            do
            {
                isGuidExist = false;
                var g = userGuid;

                // A Guid only has to be unique among sessions with the same check string, because
                // every lookup matches both values.
                if (SeznamUzivatelu.Where(x => x.UserGuid == g && x.ControllCheckFromUser == pControllCheckFromUser).Count() != 0)
                {
                    isGuidExist = true;
                    userGuid = Guid.Empty;
                }
            } while (isGuidExist);

            return new Seance()
            {
                ProcessId = processId,
                MachineName = pMachineName,
                MachineProcId = pMachineProcId,
                UserName = pUserName,
                DbConnectName = pDbConnectName,
                StartSession = startSession,
                LastActivity = lastActivity,
                ControllCheckFromUser = pControllCheckFromUser,
                UserGuid = userGuid
            };
        }
        public static bool Disconnect(string pSmallCheckSum, Guid pUserGuid)
        {
            AsCredential asCredential = new AsCredential(pSmallCheckSum, pUserGuid);
            try
            {
                // If the list has never been created, Where throws, and the catch returns false.
                var usrs = SeznamUzivatelu.Where(x => x.ControllCheckFromUser == asCredential.SmallCheckSum && x.UserGuid == asCredential.UserGuid).ToList();

                switch (usrs.Count())
                {
                    // No matching session counts as already disconnected, so the call reports
                    // success.
                    case 0: return true;
                    case 1: return SeznamUzivatelu.Remove(usrs.FirstOrDefault());
                    // This exception is caught below, wrapped in AsServerException, and turned
                    // into a false result.
                    default: throw new AsCredentialException($"Při odpojení uživatele z AS, bylo nalezeno více shodných přihlašovacíh tokenů Hash={asCredential.SmallCheckSum} Guid={asCredential.UserGuid}");
                }
            }
            catch (Exception ex)
            {
                AsServerException as_ex = new AsServerException(ex);
                return false;
            }
        }
        public static string GetControllCheck(string pMachineName, int pMachineProcId, string pUserName, string pDbConnectName)
        {
            using (System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create())
            {
                // The fixed prefix and suffix wrap the concatenated values before ASCII encoding,
                // and the process id is appended as its decimal text.
                byte[] bytes = md5Hash.ComputeHash(System.Text.Encoding.ASCII.GetBytes("<CHECKSUM_PREFIX>" + pMachineName + pMachineProcId + pUserName + pDbConnectName + "<CHECKSUM_SUFFIX>"));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each of the 16 MD5 bytes becomes two uppercase hex digits, for example 10
                    // gives 0A, so the result is always 32 characters.
                    builder.Append(bytes[i].ToString("X2"));
                }

                return builder.ToString();
            }
        }
        public static bool CheckAsCredential(string pSmallCheckSum, Guid pUserGuid, long pTimeOffsetToDisconnect)
        {
            try
            {
                var usrs = SeznamUzivatelu.Where(x => x.ControllCheckFromUser == pSmallCheckSum && x.UserGuid == pUserGuid).ToList();
                switch (usrs.Count())
                {
                    case 0:
                        return false;   //pokud nedojde ke shodě nejsou přístupová práva k DB-AS
                    case 1:
                        Seance usr = usrs.FirstOrDefault();
                        if (usr == null)
                            return false;   //pokud nedojde ke shodě nejsou přístupová práva k DB-AS
                        // The offset is in seconds: with LastActivity at 10:00:00 and an offset of
                        // 300, a check at 10:05:01 drops the session and returns false, while one
                        // at 10:04:59 passes and slides the timestamp forward.
                        if (usr.LastActivity.AddSeconds(pTimeOffsetToDisconnect) < DateTime.Now)   //odpojit od AS, pokud vypršel čas
                        {
                            SeznamUzivatelu.Remove(usr);
                            return false;       //neexistuje spojení odpojen, nejsou práva pro AS
                        }
                        usr.LastActivity = DateTime.Now;    //bylo zjištěno, že uživatel je připojen. Posouvám čas posledního volaní.
                        return true;            //existuje spojení s AS
                    default:
                        // As in Disconnect, the catch below turns this exception into false.
                        throw new AsCredentialException();       //více než jedno spojení
                }
            }
            catch (Exception ex)
            {
                AsServerException as_ex = new AsServerException(ex);
                return false;     //něco se pokažilo nejsou přístupová práva pro AS
            }
        }
    }
}
