using System;
using Microsoft.Win32;

namespace SolraBex.Startup
{
    /// <summary>
    /// This static class is a utility class for interacting with the registry.  It will provide
    /// tools to abstract away the details of interacting with the registry, since most of those details
    /// are generic
    /// </summary>
    public static class RegistryUtil
    {
        /// <summary>
        /// Gets a value in the registry specified by the name parameter, located within the registry key
        /// passed in.  Registry key and value will be disposed of within this method
        /// </summary>
        /// <param name="rootKey">Registry key passed in that is the root node of the registry branch of which the key to get resides in</param>
        /// <param name="keyPath">Subkey of the rootKey parameter.  Contains the key to be retrieved</param>
        /// <param name="name">Name of the registry key to be retrieved </param>
        /// <returns>Value of the Registry Key passed in</returns>
        public static Object GetValue(RegistryKey rootKey, String keyPath, String name)
        {
            RegistryKey regKey = null;
            Object regValue = null;

            try
            {
                // A null key or path returns null without touching the registry.
                if (rootKey != null && keyPath != null)
                {
                    regKey = rootKey.OpenSubKey(keyPath);
                    if (regKey != null)
                        regValue = regKey.GetValue(name);
                }
            }
            catch { return null; }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }

            return regValue;
        }

        /// <summary>
        /// Returns defaultValue when the value is missing, unreadable or of another type, because a
        /// failed cast is caught. For example, a DWORD read as string gives the default.
        /// </summary>
        public static T GetValueEx<T>(RegistryKey rootKey, String keyPath, String name, T defaultValue)
        {
            T temp = defaultValue;
            try
            {
                Object regValue = GetValue(rootKey, keyPath, name);
                // The cast is an unboxing cast, so it must match exactly; a REG_DWORD boxes an
                // int, so asking for long gives the default.
                if (regValue != null)
                    temp = (T)regValue;
            }
            catch
            {
            }
            return temp;
        }
    }
}
