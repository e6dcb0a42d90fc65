using AlriDor.Exceptions;
using AlriDor.Obecne;
using System;
using System.Collections.Generic;
using System.Configuration;

namespace AlriDor.Funkce
{
    public class AppConfiguration
    {
        public static TestSettings TestSetting
        {
            get
            {
                // The settings are cached in the session. Outside a test application they are
                // always empty, so AppSettings overrides apply only to test applications.
                var setting = SessionInfo.GetVariable("TestSettings") as TestSettings;
                if (setting == null)
                {
                    if (Globals.IsTestApp)
                    {
                        setting = TestSettings.ReadFromJsomFile() ?? new TestSettings();
                    }
                    else
                    {
                        setting = new TestSettings();
                    }
                    SessionInfo.SetVariable("TestSettings", setting);
                }
                return setting;
            }
        }

        /// <summary>
        /// Převést konfigurační text na typ <typeparamref name="T"/> podle konvence pro boolean.
        /// Syntaxe "ANO" se převádí na true a "NE" na false, jinak se použije implicitní konvertor na typ <typeparamref name="T"/> 
        /// Při chybě hlásí výjimku <see cref="NoticeException"/>.
        /// </summary>
        /// <typeparam name="T">Typ, na který se text konvertuje.</typeparam>
        /// <param name="key">Kód konfigurační proměnné. Slouží pro chybové hlášky.</param>
        /// <param name="value">Konfigurační text.</param>
        private static T Conversion<T>(string key, string value)
        {
            // The "ano"/"ne" match ignores case and surrounding spaces, but other values are
            // converted untrimmed.
            switch (value.ToLower().Trim())
            {
                case "ano":
                    value = "true";
                    break;

                case "ne":
                    value = "false";
                    break;
            }
            try
            {
                // The enum check uses the direct base type, which is the case for every enum but
                // not for Nullable<enum>.
                if (typeof(T).BaseType == typeof(Enum))
                {
                    return ((T)Enum.Parse(typeof(T), value));
                }
                else
                {
                    // ChangeType uses the current culture, so "1.5" as a decimal depends on the
                    // locale.
                    return ((T)Convert.ChangeType(value, typeof(T)));
                }
            }
            catch (Exception ex)
            {
                throw new NoticeException("Problém při čtení konfiguračního parametru '" + key + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Převezme hodnotu konfiguračního parametru.
        /// Pokud požadovaný parametr nebude přítomný nebo nebude mít vyplněnu hodnotu, tak hlásí výjimku <see cref="NoticeException"/>.
        /// Na plnění typu <typeparamref name="T"/> viz <see cref="Conversion{T}"/>.
        /// </summary>
        public static T GetRequiredAppSetting<T>(string key)
        {
            string value = ConfigurationManager.AppSettings[key];

            // A test override takes priority even when it is null or empty.
            if (TestSetting.AppSettings.ContainsKey(key))
            {
                value = TestSetting.AppSettings[key];
            }

            if (value == null)
            {
                throw new NoticeException("Problém v konfiguračním souboru. Požadovaný konfigurační parametr " + key + " nebyl nalezen.");
            }

            if (value == "")
            {
                throw new NoticeException("Problém v konfiguračním souboru. Požadovaný konfigurační parametr " + key + " nemá vyplněnu hodnotu.");
            }

            return Conversion<T>(key, value);
        }

        /// <summary>
        /// Převezme hodnotu konfiguračního parametru.
        /// Pokud přítomný není nebo má prázdnou hodnotu, vrací návratovou hodnotu <paramref name="empty"/>.
        /// Na plnění typu <typeparamref name="T"/> viz <see cref="Conversion{T}"/>.
        /// </summary>
        /// <param name="empty">Hodnota vracejná, pokud konfigurační parametr chybí v configu.</param>
        public static T GetAppSetting<T>(string key, T empty = default)
        {
            string value = ConfigurationManager.AppSettings[key];

            if (TestSetting.AppSettings.ContainsKey(key))
            {
                value = TestSetting.AppSettings[key];
            }

            // Empty and missing values both return the default value; a value that fails to
            // convert still throws.
            if (string.IsNullOrEmpty(value))
            {
                return empty;
            }

            return Conversion<T>(key, value);
        }

        /// <summary>
        /// Načte hodnotu konfiguračního parametru. Vstupem je string, který obsahuje další konfigurační položky
        /// oddělené zvoleným znakem. Každý prvek se převede na typ <typeparamref name="T"/> podle konvence pro boolean.
        /// Syntaxe "ANO" se převádí na true a "NE" na false, jinak se použije implicitní konvertor na typ <typeparamref name="T"/>.
        /// Pokud chybí požadovaný konfugurační parametr, tak se vrací prázdný List.
        /// </summary>
        /// <param name="key">Požadovaný konfigurační klíč</param>
        /// <param name="separator">Oddělovací znak pro konfigurační string. Implicitní je středník ';'</param>
        public static List<T> GetAppSettingList<T>(string key, string separator = ";")
        {
            List<T> result = new List<T>();

            string stringList = System.Configuration.ConfigurationManager.AppSettings[key];

            if (TestSetting.AppSettings.ContainsKey(key))
            {
                stringList = TestSetting.AppSettings[key];
            }

            if (string.IsNullOrEmpty(stringList))
            {
                return result;
            }
            // Empty items are kept, so "a;;b" gives three items and the empty one fails to convert
            // for numeric types.
            string[] items = stringList.Split(new string[] { separator }, StringSplitOptions.None);
            foreach (string item in items)
            {
                T t = Conversion<T>(key, item);
                result.Add(t);
            }
            return result;
        }
    }
}
