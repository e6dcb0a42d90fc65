/*
 * Exposes eight static methods, marked with PBProxyMethod, that read or write one string value
 * directly on a root registry hive: current user, local machine, classes root or users. Each
 * method opens its hive through Microsoft.Win32.Registry and treats the key argument as a value
 * name on the hive itself, not as a subkey path. Any exception leaves through the catch block to
 * the caller, and no state is kept between calls.
 */
using Microsoft.Win32;
using System;

namespace AlriDor.Funkce
{
    class Registry
    {
        /// <summary>
        /// A Set method returns 1 only when SetValue succeeds; any failure, such as lacking rights
        /// to write the hive, reaches the caller as an exception rather than as another return
        /// code.
        /// </summary>
        [AlriDor.Obecne.PBProxyMethod]
        public static Int32 CurrentUser_Set(String key, String value)
        {
            try
            {
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.CurrentUser;
                // Passing a string to SetValue stores it as a REG_SZ value named by key and
                // overwrites any existing value of that name, e.g. key "Lang" with value "cs"
                // leaves Lang=cs at the hive root.
                RegKey.SetValue(key, value);
            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return 1;

        }

        /// <summary>
        /// A Get method returns the stored value through ToString, so a DWORD 5 comes back as "5"
        /// and a multi-string value comes back as its type name, not its items.
        /// </summary>
        [AlriDor.Obecne.PBProxyMethod]
        public static String CurrentUser_Get(String key)
        {
            String l_return;
            l_return = null;

            try
            {
                object l_val;
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.CurrentUser;
                // GetValue yields null when no value of that name exists; the ToString call below
                // then throws NullReferenceException, which the catch passes on, so callers get an
                // exception, not a null result.
                l_val = RegKey.GetValue(key);

                l_return = l_val.ToString();
            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return l_return;

        }

        [AlriDor.Obecne.PBProxyMethod]
        public static Int32 LocalMachine_Set(String key, String value)
        {
            try
            {
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.LocalMachine;
                // Writing at the local machine hive root generally needs elevated rights; without
                // them SetValue throws and 1 is not returned.
                RegKey.SetValue(key, value);
            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return 1;

        }

        [AlriDor.Obecne.PBProxyMethod]
        public static String LocalMachine_Get(String key)
        {
            String l_return;
            l_return = null;

            try
            {
                object l_val;
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.LocalMachine;
                l_val = RegKey.GetValue(key);
                l_return = l_val.ToString();
            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return l_return;

        }

        [AlriDor.Obecne.PBProxyMethod]
        public static Int32 ClassesRoot_Set(String key, String value)
        {
            try
            {
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.ClassesRoot;
                RegKey.SetValue(key, value);

            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return 1;

        }

        [AlriDor.Obecne.PBProxyMethod]
        public static String ClassesRoot_Get(String key)
        {
            String l_return;
            l_return = null;

            try
            {

                object l_val;
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.ClassesRoot;
                l_val = RegKey.GetValue(key);
                l_return = l_val.ToString();
            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return l_return;

        }

        [AlriDor.Obecne.PBProxyMethod]
        public static Int32 Users_Set(String key, String value)
        {
            try
            {
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.Users;
                RegKey.SetValue(key, value);
            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return 1;

        }

        [AlriDor.Obecne.PBProxyMethod]
        public static String Users_Get(String key)
        {
            String l_return;
            l_return = null;

            try
            {

                object l_val;
                RegistryKey RegKey;
                RegKey = (RegistryKey)Microsoft.Win32.Registry.Users;
                l_val = RegKey.GetValue(key);
                l_return = l_val.ToString();
            }
            catch (Exception pbe)
            {
                throw (pbe);            // catch blok pro presměrování na globalni catch
            }

            return l_return;

        }

    }
}
