using System;
using System.Security.Principal;
using Microsoft.Win32;
using AlriDor.Exceptions;

namespace AlriDor.Funkce {
    /// <summary>
    /// Reads typed settings from the application's machine-wide registry key, where a per-user key
    /// overrides the shared one.
    /// </summary>
    public class RegistryTK {
        private string is_RootUser;
        private string is_Root = @"HKEY_LOCAL_MACHINE\Software\KS Program\Personalistika\";


        public RegistryTK() {
            

            string user = Globals.User;
            // The per-user key is a sibling of the shared key, with the user name in parentheses,
            // and still under HKEY_LOCAL_MACHINE. For user "novak" it is ...\Personalistika
            // (novak)\.
            is_RootUser = @"HKEY_LOCAL_MACHINE\Software\KS Program\Personalistika (" + user + @")\";
        }
        /// <summary>
        /// Funkce čte z registru a vrací hodnoty v požadovaném datovém datovém typu
        /// </summary>
        /// <typeparam name="T">datový typ hodnoty (hledá se pod UserKey, pak pod RootKey)</typeparam>
        /// <param name="subkey">podklíč ("SQL", "UserConnectionLogin DEBUG" ....) - za HKEY_LOCAL_MACHINE\Software\KS Program\Personalistika\[SUBKEY]</param>
        /// <param name="item">hodnota, kerou požadujeme</param>
        /// <param name="defaultValue">defaultní hodnota, když se nic nenajde</param>
        /// <returns>Požadovanou hodnotu, nebo defaultní hodnotu</returns>
        public T getValue<T>(string subkey, string item, T defaultValue) {
            Type t = typeof(T);
            // This unwraps Nullable<T> so Convert.ChangeType gets a convertible target type. For
            // example, int? converts as int.
            t = Nullable.GetUnderlyingType(t) ?? t;

            object value = null;

            // pokus o načtení PSR hodnoty
            value = this.getPsrValue(subkey, item);

            if (value == null) { 
                // hledej pod UserKey
                try
                {
                    // Registry.GetValue returns null both when the key path is missing and when
                    // the value is missing. Both cases therefore fall through to the shared key.
                    value = Microsoft.Win32.Registry.GetValue(is_RootUser + subkey, item, null);
                }
                catch (Exception ex)
                {
                    // je potřeba zalogovat hodnotu, ale nesmí se vymýšlet výjimka (to se pro debugovací účely
                    // může udělat vlastní logikou z return hodnoty Registry.GetValue())
                    AlriDor.Diagnostics.BraneVio.WriteLine("Při čtení z registru " + is_RootUser + subkey + " - " + item
                            + " nastala chyba: " + ex.Message);
                }

                // pokud v uživatelském klíči nebyla hodnota nalezena, pokus o čtení z rootového klíče
                if (value == null) {
                    try {
                        // The shared key is read only when the per-user key produced nothing, so a
                        // per-user value always wins.
                        value = Microsoft.Win32.Registry.GetValue(is_Root + subkey, item, null);
                    }
                    catch (Exception ex)
                    {
                        // je potřeba zalogovat hodnotu, ale nesmí se vymýšlet výjimka (to se pro debugovací účely
                        // může udělat vlastní logikou z return hodnoty Registry.GetValue())
                        AlriDor.Diagnostics.BraneVio.WriteLine("Při čtení z registru " + is_Root + subkey + " - " + item + " nastala chyba: " + ex.Message);
                    }
                }
            }

            // pokud nebyla nalezena, vrať default
            if (value == null) {
                // A missing value is not an error; the caller's default comes back unchanged.
                return defaultValue;
            }

            // pokud byla nalezena, konvertuj jí na požadovaný typ a vraj
            try{
                // A value that exists but cannot be converted throws NoticeException instead of
                // returning the default.
                return (T)Convert.ChangeType(value, t);
            }catch (Exception ex) {
                throw new AlriDor.Exceptions.NoticeException("Problém při konverzi hodnoty "
                            + value.ToString() + " na typ" + t.FullName + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Metoda vrací String hodnotu vyhledanou v registru
        /// </summary>
        public String getValueString(string subkey, string item, string defaultValue) {
            return getValue<String>(subkey, item, defaultValue);
        }

        /// <summary>
        /// Funkce pro hodnotu registru z PSR, nyní vždy vrací null
        /// </summary>
        private string getPsrValue(string subkey, string item) {
            // Because this always returns null, the lookup always goes through the registry.
            return null;
        }
    }
}
