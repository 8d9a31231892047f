/*
 * Wraps the Microsoft.Win32 registry behind IRegistryAdapter. Each method opens the hive's base
 * key in the process's default view, or in the 32-bit view with wow6432. It then opens or creates
 * the key under that base key and disposes both before returning. Reads give null, a default or an
 * empty array for missing keys and values, while SetKeyValue throws for them unless told to create
 * them.
 */
using System;
using System.ComponentModel;
using Microsoft.Win32;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;

namespace torbeRia.BusinessLogic.Infrastructure.ConcreteClasses
{
    /// <summary>The Windows registry (kept in files under Mono).</summary>
    public class RegistryAdapter : IRegistryAdapter
    {
        /// <summary>
        /// Creates baseRegistryPath, or baseRegistryPath\subKeyName when subKeyName is not empty,
        /// and reports whether a key came back.
        /// </summary>
        public bool CreateSubKey(RegistryHive registryHive, string baseRegistryPath, string subKeyName, bool wow6432 = false)
        {
            using (var baseKey = Open(registryHive, wow6432))
            using (var key = baseKey.CreateSubKey(Combine(baseRegistryPath, subKeyName)))
            {
                return key != null;
            }
        }

        /// <summary>Writes the value under the name <paramref name="subKeyName"/> of the key at <paramref name="baseRegistryPath"/>, which is made if missing.</summary>
        public void CreateSubKey<T>(RegistryHive registryHive, string baseRegistryPath, string subKeyName, T keyValue, bool wow6432 = false) =>
            SetKeyValue(registryHive, baseRegistryPath, subKeyName, keyValue, wow6432, true, true);

        /// <summary>
        /// Returns any stored kind as text, so a DWORD 5 gives "5"; a missing key or value gives
        /// null.
        /// </summary>
        public string GetValue(RegistryHive registryHive, string baseRegistryPath, string keyName, bool wow6432 = false) =>
            GetValue<object>(registryHive, baseRegistryPath, keyName, wow6432)?.ToString();

        /// <summary>
        /// The empty name addresses the key's unnamed default value.
        /// </summary>
        public string GetDefaultValue(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false) =>
            GetValue(registryHive, baseRegistryPath, string.Empty, wow6432);

        public T GetValue<T>(RegistryHive registryHive, string baseRegistryPath, string keyName, bool wow6432 = false)
        {
            using (var baseKey = Open(registryHive, wow6432))
            using (var key = baseKey.OpenSubKey(baseRegistryPath))
            {
                var value = key?.GetValue(keyName);
                // A missing value gives default(T), and a value already of type T is returned as
                // it is. Anything else goes through its text and T's TypeConverter, so a stored
                // string "8080" read as int gives 8080, and text the converter can't parse throws.
                return value == null ? default(T) : value is T typed ? typed : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(value.ToString());
            }
        }

        public string[] GetSubKeyNames(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false)
        {
            using (var baseKey = Open(registryHive, wow6432))
            using (var key = baseKey.OpenSubKey(baseRegistryPath))
            {
                // A missing key gives an empty array rather than null.
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }

        public string[] GetValueNames(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false)
        {
            using (var baseKey = Open(registryHive, wow6432))
            using (var key = baseKey.OpenSubKey(baseRegistryPath))
            {
                return key?.GetValueNames() ?? new string[0];
            }
        }

        public bool KeyExists(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false)
        {
            using (var baseKey = Open(registryHive, wow6432))
            using (var key = baseKey.OpenSubKey(baseRegistryPath))
            {
                return key != null;
            }
        }

        public void SetKeyValue<T>(RegistryHive registryHive, string baseRegistryPath, string subKeyName, T keyValue, bool wow6432 = false,
            bool createValueIfNotExists = false, bool createKeyIfNotExists = false)
        {
            using (var baseKey = Open(registryHive, wow6432))
            using (var key = createKeyIfNotExists ? baseKey.CreateSubKey(baseRegistryPath) : baseKey.OpenSubKey(baseRegistryPath, true))
            {
                if (key == null)
                {
                    throw new InvalidOperationException($"Registry key {baseRegistryPath} does not exist");
                }

                // Without createValueIfNotExists, only an existing value may be overwritten.
                if (!createValueIfNotExists && key.GetValue(subKeyName) == null)
                {
                    throw new InvalidOperationException($"Registry value {subKeyName} does not exist");
                }

                key.SetValue(subKeyName, keyValue);
            }
        }

        public void RemoveValue(RegistryHive registryHive, string registryPath, string valueName, bool wow6432 = false)
        {
            using (var baseKey = Open(registryHive, wow6432))
            using (var key = baseKey.OpenSubKey(registryPath, true))
            {
                // A missing key or value is skipped; passing false keeps DeleteValue from
                // throwing.
                key?.DeleteValue(valueName, false);
            }
        }

        public bool CanUpdateKey(RegistryHive registryHive, string registryPath, bool wow6432 = false)
        {
            // Returns true only when the key exists and opens for writing; access and security
            // denials give false, and other exceptions propagate.
            try
            {
                using (var baseKey = Open(registryHive, wow6432))
                using (var key = baseKey.OpenSubKey(registryPath, true))
                {
                    return key != null;
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                return false;
            }
        }

        private static RegistryKey Open(RegistryHive registryHive, bool wow6432) =>
            RegistryKey.OpenBaseKey(registryHive, wow6432 ? RegistryView.Registry32 : RegistryView.Default);

        /// <summary>
        /// An empty subKey leaves the base path unchanged, so no trailing backslash is added.
        /// </summary>
        private static string Combine(string basePath, string subKey) => string.IsNullOrEmpty(subKey) ? basePath : basePath + @"\" + subKey;
    }
}
