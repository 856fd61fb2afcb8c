/*
 * Reads and writes per-user settings as values under a single key in HKEY_CURRENT_USER, addressed
 * either by an EnumKeyID name or by free key text. Writing stores every value as invariant-culture
 * text, and reading converts it back to the requested type with Convert.ChangeType, so the round
 * trip does not depend on the user's locale. Both directions run under one lock, log exceptions
 * and return false instead of throwing.
 */
using System;
using System.Globalization;
using Microsoft.Win32;

namespace MPI
{
    public partial class mdiMPI
    {
        #region class ClassRegistry ...
        /// <summary>
        /// Einstellungen unter HKEY_CURRENT_USER\Software\Galviren\MPI (Mono: Registry in Dateien)
        /// </summary>
        public static class ClassRegistry
        {
            #region Type Definations
            public enum EnumKeyID
            {
                Simulation,
                ReferenceFile,
                ReferenceFileEnabled,
            }
            #endregion

            #region Declarations
            private const string cnstrRegKey = @"Software\Galviren\MPI";
            private static readonly object m_lock = new object();
            #endregion

            #region Methodes
            /// <summary>
            /// The enum member's name is used as the value name, e.g. "ReferenceFileEnabled".
            /// </summary>
            public static bool GetRegData<T>(EnumKeyID enKeyID, ref T data)
            {
                return GetRegData<T>(enKeyID.ToString(), ref data);
            }

            /// <summary>
            /// Wert lesen; false, wenn der Eintrag fehlt oder nicht in T gewandelt werden kann (data bleibt dann unverändert)
            /// </summary>
            public static bool GetRegData<T>(string strKey, ref T data)
            {
                try
                {
                    lock (m_lock)
                    {
                        // The key is opened read-only; a missing key yields false just like a
                        // missing value.
                        using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(cnstrRegKey, false))
                        {
                            object obj = (regKey != null) ? regKey.GetValue(strKey) : null;
                            if (obj == null)
                            {
                                return false;
                            }
                            // A value that cannot be converted, e.g. "abc" read as int, throws
                            // here; the exception is caught, logged, and the method returns false.
                            data = (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLogFile.TraceException(string.Format("ClassRegistry.GetRegData({0})", strKey), ex);
                }
                return false;
            }

            public static bool SetRegData<T>(EnumKeyID enKeyID, T data)
            {
                return SetRegData<T>(enKeyID.ToString(), data);
            }

            /// <summary>
            /// Wert als Text schreiben (Zahlen invariant, damit GetRegData ihn in jeden Typ zurückwandeln kann)
            /// </summary>
            public static bool SetRegData<T>(string strKey, T data)
            {
                try
                {
                    lock (m_lock)
                    {
                        // CreateSubKey creates the key if it is missing, otherwise opens it for
                        // writing.
                        using (RegistryKey regKey = Registry.CurrentUser.CreateSubKey(cnstrRegKey))
                        {
                            // Null is stored as an empty string; e.g. true becomes "True" and 1.5
                            // becomes "1.5" whatever the current culture.
                            regKey.SetValue(strKey, Convert.ToString(data, CultureInfo.InvariantCulture) ?? "", RegistryValueKind.String);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClassLogFile.TraceException(string.Format("ClassRegistry.SetRegData({0})", strKey), ex);
                }
                return false;
            }
            #endregion
        }
        #endregion
    }
}
