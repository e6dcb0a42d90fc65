using Microsoft.Win32;

namespace AlriDor.Obecne {
    public class FrameworkInfo {
        /// <summary>
        /// Vraci nejakutalizovanej verzi NET frameworku, ktera je povolena ve framework enforcment k dolozeni
        /// </summary>
        public static string ActualSupportedFramework {
            get {
                return "4.8";
            }
        }

        /// <summary>
        /// Maps a release key to a version label, checking thresholds from highest to lowest so the
        /// first match wins. For example, 461808 yields "4.7.2". With no argument the key is read
        /// from the registry.
        /// </summary>
        public static string GetFrameWorkVersion(int? releaseKey = null) {
            releaseKey = releaseKey ?? GetFrameWorkReleaseKey();
            // The two bracketed labels go through ReadGlobalResource.ZmenaTextu, while plain
            // version numbers are returned as they are.
            if (releaseKey >= 533320) {
                return ReadGlobalResource.ZmenaTextu("[%4.8.1 nebo novější%]");
            }
            if (releaseKey >= 528040) {
                return ("4.8");
            }
            if (releaseKey >= 461808) {
                return ("4.7.2");
            }
            if (releaseKey >= 461308) {
                return ("4.7.1");
            }
            if (releaseKey >= 460798) {
                return ("4.7");
            }
            if (releaseKey >= 394802) {
                return ("4.6.2");
            }
            if (releaseKey >= 394254) {
                return ("4.6.1");
            }
            if (releaseKey >= 393295) {
                return ("4.6");
            }
            if (releaseKey >= 379893) {
                return ("4.5.2");
            }
            if (releaseKey >= 378675) {
                return ("4.5.1");
            }
            if (releaseKey >= 378389) {
                return ("4.5");
            }
            // Reached both when the key is below 378389 and when the registry has no key, because
            // a null int? compares false against every threshold.
            return ReadGlobalResource.ZmenaTextu("[%Nenalezen .NET Framework 4.5 nebo novější%]");
        }

        /// <summary>
        /// Zjistuje zda verze NetFramework je podporovana a zda lze aplikaci vyuzivat. Je volana ve framework enforcment
        /// </summary>
        /// <param name="releaseKey">Vstupni parametr predstavujici cislo rekvizity, ktera je podporovana</param>
        /// <returns>Pokud je podporovana, vraci true</returns>
        public static bool IsFrameworkSupported(ref int? releaseKey) {
            releaseKey = releaseKey ?? GetFrameWorkReleaseKey();
            // This threshold must match the "4.8" branch in GetFrameWorkVersion and the
            // ActualSupportedFramework value.
            if (releaseKey >= 528040) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Funkce zjisti klic releasu z registru
        /// </summary>
        public static int? GetFrameWorkReleaseKey() {
            // Reads the 32-bit registry view explicitly, so the result does not depend on the
            // bitness of the process.
            RegistryKey rk32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\");        
            if (rk32 != null) {
                var releaseKey = rk32.GetValue("Release");
                if (releaseKey != null) {
                    // This cast throws if the Release value is stored as something other than a
                    // DWORD.
                    return (int)releaseKey;
                }
            }            
            return null;
        }
    }
}
