using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Deployment.Application;
using Serilog;
using torbeRia.BusinessLogic.Infrastructure;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;
using Microsoft.Win32;
using torbeRia.BusinessLogic.Infrastructure.ConcreteClasses;

namespace torbeRia.BusinessLogic
{
    /// <summary>
    /// Settings Provider
    /// It stores and retrieves setting values from the Windows Registry
    /// </summary>
    class RegistrySettingsProvider : SettingsProvider
    {
        private readonly IRegistryAdapter registryAdapter;
        private const string MILEVIO_APPLICATION_REGISTRY_PATH_KEY = "mileVioApplicationRegistryPath";
        private const string RENVIDEX_APPLICATION_REGISTRY_PATH_KEY = "renviDexApplicationRegistryPath";
        private const string MILEVIO_SETTINGS_REGISTRY_PATH =  @"Software\ZentaNor\MileVio";
        private const string RENVIDEX_SETTINGS_REGISTRY_PATH = @"Software\VelveDex\ZentaNor";

        /// <summary>
        /// The two registry paths go into the shared settings context so every load and save sees
        /// them. Without them, both lookups fall back to
        /// SOFTWARE\&lt;CompanyName&gt;\&lt;ProductName&gt;.
        /// </summary>
        public RegistrySettingsProvider()
        {
            Properties.Settings.Default.Context.Add(MILEVIO_APPLICATION_REGISTRY_PATH_KEY, MILEVIO_SETTINGS_REGISTRY_PATH);
            Properties.Settings.Default.Context.Add(RENVIDEX_APPLICATION_REGISTRY_PATH_KEY, RENVIDEX_SETTINGS_REGISTRY_PATH);
            registryAdapter = new RegistryAdapter();
        }

        #region Overriden Implementation of SettingsProvider

        public override void Initialize(string name, NameValueCollection config)
        {
            // The name argument is ignored, and the provider always registers under
            // ApplicationName.
            base.Initialize(ApplicationName, config);
        }
        /// <summary>
        /// Gets the values of the specified group of property settings.
        /// </summary>
        /// <param name="context">A <see cref="T:System.Configuration.SettingsContext"/> describing the current application usage.</param>
        /// <param name="settingsProperties">A <see cref="T:System.Configuration.SettingsPropertyCollection"/> containing the settings property group whose values are to be retrieved.</param>
        /// <returns>
        /// A <see cref="T:System.Configuration.SettingsPropertyValueCollection"/> containing the values of the specified settings property group.
        /// </returns>
        public override SettingsPropertyValueCollection GetPropertyValues(
                    SettingsContext context, SettingsPropertyCollection settingsProperties)
        {
            // Each setting is looked up under the mileVio path first and then under the renviDex
            // path. Within each path the machine hive wins over the user hive.
            string mileVioRegistryNodeBasePath = GetApplicationBaseRegistryPath(context, MILEVIO_APPLICATION_REGISTRY_PATH_KEY);
            string renviDexRegistryNodeBasePath = GetApplicationBaseRegistryPath(context, RENVIDEX_APPLICATION_REGISTRY_PATH_KEY);

             var mileVioSettingsPropertyValues = new SettingsPropertyValueCollection();

            foreach (SettingsProperty settingProperty in settingsProperties)
            {
                var mileVioSettingPropValue = new SettingsPropertyValue(settingProperty);

                bool isReadOnlySetting;
                var settingValueFromRegistry = GetPropertyValueFromRegistry(settingProperty, mileVioRegistryNodeBasePath, out isReadOnlySetting);

                if (settingValueFromRegistry == null)
                {
                    settingValueFromRegistry = GetPropertyValueFromRegistry(settingProperty, renviDexRegistryNodeBasePath, out isReadOnlySetting);
                    // A user-hive value found under the renviDex path is copied into the mileVio
                    // user key, so later loads find it without the fallback. Machine-wide values
                    // are not copied and stay read-only.
                    if (settingValueFromRegistry != null && isReadOnlySetting == false)
                    {
                        SetSettingToRegistry(mileVioRegistryNodeBasePath, mileVioSettingPropValue.Name, settingValueFromRegistry);
                    }
                }
                
                // IsReadOnly is set only when a value was found, so a setting absent everywhere
                // keeps its existing flag.
                if (settingValueFromRegistry != null)
                {
                    mileVioSettingPropValue.Property.IsReadOnly = isReadOnlySetting;
                }

                // A null serialized value lets the settings system use the property's default.
                mileVioSettingPropValue.SerializedValue = settingValueFromRegistry;
                // Freshly loaded values are marked clean, so saving straight after a load writes
                // nothing.
                mileVioSettingPropValue.IsDirty = false;
                mileVioSettingsPropertyValues.Add(mileVioSettingPropValue);
            }

            return mileVioSettingsPropertyValues;            
        }
        
        /// <summary>
        /// Writes go only to the mileVio path in the current-user hive.
        /// </summary>
        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection propertyValues)
        {
            string settingBaseRegistryPath = GetApplicationBaseRegistryPath(context, MILEVIO_APPLICATION_REGISTRY_PATH_KEY);

            foreach (SettingsPropertyValue propertyValue in propertyValues)
            {
                // True only for a non-null, user-scoped value with no machine-wide value under the
                // same path. A user copy therefore never shadows a machine setting.
                bool isWritableUserSetting = propertyValue.SerializedValue != null && !IsAppScoped(propertyValue.Property) && GetSettingFromRegistry(RegistryHive.LocalMachine, settingBaseRegistryPath, propertyValue.Name) == null;
                // Unchanged settings are skipped as well.
                if (!propertyValue.IsDirty || !isWritableUserSetting)
                {
                    continue;
                }

                SetSettingToRegistry(settingBaseRegistryPath, propertyValue.Name, propertyValue.SerializedValue.ToString());
            }            
        }

        public override string ApplicationName
        {
            get
            {
                // Under ClickOnce the deployment's full name is used, otherwise the AppDomain's
                // friendly name. Assignments to the setter are ignored.
                return ApplicationDeployment.IsNetworkDeployed
                    ? ApplicationDeployment.CurrentDeployment.UpdatedApplicationFullName
                    : AppDomain.CurrentDomain.FriendlyName;
            }
            set
            {
            }
        }

        #endregion

        #region Implementation

        private static bool IsAppScoped(SettingsProperty settingsProperty)
        {
            return settingsProperty.Attributes[typeof(ApplicationScopedSettingAttribute)] != null;
        }

        public string CompanyName
        {
            get
            {
                var companyAssemblyAttribute = (AssemblyCompanyAttribute)GetCustomAttributeFromExecutingAssembly(typeof(AssemblyCompanyAttribute));
                // if a company is specified, return it; otherwise return the default
                return companyAssemblyAttribute != null ? companyAssemblyAttribute.Company : "Acme";
            }
        }

        public string ProductName
        {
            get
            {
                var productAssemblyAttribute = (AssemblyProductAttribute)GetCustomAttributeFromExecutingAssembly(typeof(AssemblyProductAttribute));
                // if a product is specified, return it; otherwise return the default
                return productAssemblyAttribute != null ? productAssemblyAttribute.Product : "Foobar";
            }
        }

        private Attribute GetCustomAttributeFromExecutingAssembly(Type attributeType)
        {
            return Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), attributeType);
        }

        private string GetApplicationBaseRegistryPath(SettingsContext context, string applicationRegistryPathKey)
        {
            string settingsBaseRegistryPath = null;
            if (context.Contains(applicationRegistryPathKey))
            {
                settingsBaseRegistryPath = context[applicationRegistryPathKey] as string;
            }

            // A missing or non-string context entry falls back to
            // SOFTWARE\<CompanyName>\<ProductName>.
            return settingsBaseRegistryPath ?? (@"SOFTWARE\" + CompanyName + @"\" + ProductName);
        }

        /// <summary>
        /// The machine hive is read first, and a value there is reported read-only. The user hive
        /// is read only when the machine value is null.
        /// </summary>
        private string GetPropertyValueFromRegistry(SettingsProperty settingProperty, string settingBaseRegistryPath, out bool isReadOnly)
        {
            isReadOnly = false;
            
            var settingKeyName = settingProperty.Name;
            var settingValue = GetSettingFromRegistry(RegistryHive.LocalMachine, settingBaseRegistryPath, settingKeyName);
            if (settingValue != null)
            {
                isReadOnly = true;
            }
            else
            {
                settingValue = GetSettingFromRegistry(RegistryHive.CurrentUser, settingBaseRegistryPath, settingKeyName);
            }

            return settingValue;
        }

        private void SetSettingToRegistry(string settingBaseRegistryPath, string keyName, string keyValue)
        {
            // Writes always target the current-user hive.
            registryAdapter.CreateSubKey(RegistryHive.CurrentUser, settingBaseRegistryPath, keyName, keyValue, false);
        }

        private string GetSettingFromRegistry(RegistryHive registryHive, string settingBaseRegistryPath, string settingName)
        {
            try
            {
                return registryAdapter.GetValue(registryHive, settingBaseRegistryPath, settingName, false); 
            }
            catch
            {
                // A failed read counts as no value, so callers fall back as for a missing one.
                return null;
            }
        }

        #endregion
    }
}
