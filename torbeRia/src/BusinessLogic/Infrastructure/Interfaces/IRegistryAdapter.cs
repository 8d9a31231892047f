/*
 * Declares a contract for creating, reading, updating and removing Windows registry keys and
 * values, each call addressed by a RegistryHive and a base path. Every member also takes an
 * optional wow6432 flag that defaults to false.
 */
using Microsoft.Win32;

namespace torbeRia.BusinessLogic.Infrastructure.Interfaces
{
    public interface IRegistryAdapter
    {
        bool CreateSubKey(RegistryHive registryHive, string baseRegistryPath, string subKeyName, bool wow6432 = false);
        /// <summary>
        /// Unlike the overload above, this one also takes a value of any type and returns no
        /// success flag.
        /// </summary>
        void CreateSubKey<T>(RegistryHive registryHive, string baseRegistryPath, string subKeyName, T keyValue, bool wow6432 = false);
        string GetValue(RegistryHive registryHive, string baseRegistryPath, string keyName, bool wow6432 = false);
        string GetDefaultValue(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false);
        T GetValue<T>(RegistryHive registryHive, string baseRegistryPath, string keyName, bool wow6432 = false);
        string[] GetSubKeyNames(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false);
        string[] GetValueNames(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false);
        bool KeyExists(RegistryHive registryHive, string baseRegistryPath, bool wow6432 = false);
        /// <summary>
        /// Both creation flags default to false, so callers must opt in to creating a missing value
        /// or key.
        /// </summary>
        void SetKeyValue<T>(RegistryHive registryHive, string baseRegistryPath, string subKeyName, T keyValue, bool wow6432 = false, bool createValueIfNotExists = false, bool createKeyIfNotExists = false);
        void RemoveValue(RegistryHive registryHive, string registryPath, string valueName, bool wow6432 = false);
        bool CanUpdateKey(RegistryHive registryHive, string registryPath, bool wow6432 = false);
    }
}
