namespace torbeRia.Properties
{
    /// <summary>
    /// Class overriding the Settings class, where mileVio changes its configuration.
    /// </summary>
    [global::System.Configuration.SettingsProviderAttribute(typeof(torbeRia.BusinessLogic.RegistrySettingsProvider))]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase, global::ZentaNor.Login.Contracts.Interfaces.IHostSettings, global::ZentaNor.Login.Contracts.Interfaces.IBaseSettings, global::ZentaNor.Login.Contracts.Interfaces.IProxySettings, global::ZentaNor.Login.Contracts.Interfaces.ILoginSettings
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("host-one.example")]
        public string Host
        {
            get
            {
                return ((string)(this["Host"]));
            }
            set
            {
                this["Host"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8080")]
        public int ProxyPort
        {
            get
            {
                return ((int)(this["ProxyPort"]));
            }
            set
            {
                this["ProxyPort"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ProxyHost
        {
            get
            {
                return ((string)(this["ProxyHost"]));
            }
            set
            {
                this["ProxyHost"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Automatic")]
        public global::ZentaNor.Login.Contracts.Enums.ProxyOptions ProxyOption
        {
            get
            {
                return ((global::ZentaNor.Login.Contracts.Enums.ProxyOptions)(this["ProxyOption"]));
            }
            set
            {
                this["ProxyOption"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoginRepoID
        {
            get
            {
                return ((string)(this["LoginRepoID"]));
            }
            set
            {
                this["LoginRepoID"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool StoreRefreshToken
        {
            get
            {
                return ((bool)(this["StoreRefreshToken"]));
            }
            set
            {
                this["StoreRefreshToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowInternalHosts
        {
            get
            {
                return ((bool)(this["ShowInternalHosts"]));
            }
            set
            {
                this["ShowInternalHosts"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LowMemoryUsageMode
        {
            get
            {
                return ((bool)(this["LowMemoryUsageMode"]));
            }
            set
            {
                this["LowMemoryUsageMode"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DefaultBrowser")]
        public global::ZentaNor.Login.Contracts.Enums.AuthorizationMethod AuthorizationMethod
        {
            get
            {
                return ((global::ZentaNor.Login.Contracts.Enums.AuthorizationMethod)(this["AuthorizationMethod"]));
            }
            set
            {
                this["AuthorizationMethod"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfHostInfo xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <HostInfo>\r\n    <OrderNumber>0</OrderNumber>\r\n    <Name>host-one.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>1</OrderNumber>\r\n    <Name>host-two.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>2</OrderNumber>\r\n    <Name>host-three.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>3</OrderNumber>\r\n    <Name>host-four.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>4</OrderNumber>\r\n    <Name>host-five.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>5</OrderNumber>\r\n    <Name>host-six.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>6</OrderNumber>\r\n    <Name>host-seven.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>7</OrderNumber>\r\n    <Name>host-eight.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n</ArrayOfHostInfo>")]
        public global::ZentaNor.Login.Contracts.Models.HostInfoCollection RenviDexHosts
        {
            get
            {
                return ((global::ZentaNor.Login.Contracts.Models.HostInfoCollection)(this["RenviDexHosts"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfHostInfo xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <HostInfo>\r\n    <OrderNumber>0</OrderNumber>\r\n    <Name>host-one.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>1</OrderNumber>\r\n    <Name>host-two.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>2</OrderNumber>\r\n    <Name>host-three.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>3</OrderNumber>\r\n    <Name>host-four.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>4</OrderNumber>\r\n    <Name>host-five.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>false</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>5</OrderNumber>\r\n    <Name>host-six.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>true</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>6</OrderNumber>\r\n    <Name>host-seven.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>true</IsInternal>\r\n  </HostInfo>\r\n  <HostInfo>\r\n    <OrderNumber>7</OrderNumber>\r\n    <Name>host-eight.example</Name>\r\n    <ClientId>CLIENT_ID_PLACEHOLDER</ClientId>\r\n    <ClientSecret>CLIENT_SECRET_PLACEHOLDER</ClientSecret>\r\n    <IsInternal>true</IsInternal>\r\n  </HostInfo>\r\n</ArrayOfHostInfo>")]
        public global::ZentaNor.Login.Contracts.Models.HostInfoCollection Hosts
        {
            get
            {
                return ((global::ZentaNor.Login.Contracts.Models.HostInfoCollection)(this["Hosts"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OpenBrowserAutomatically
        {
            get
            {
                return ((bool)(this["OpenBrowserAutomatically"]));
            }
            set
            {
                this["OpenBrowserAutomatically"] = value;
            }
        }

        /// <summary>
        /// Needed by IBaseSettings interface, but not used.
        /// </summary>
        [global::System.ObsoleteAttribute]
        [global::System.ComponentModel.Browsable(false)]
        public object FakeProperty { get; private set; }

        void global::ZentaNor.Login.Contracts.Interfaces.IProxySettings.Reload()
        {
            this.Reload();
        }

        void global::ZentaNor.Login.Contracts.Interfaces.IBaseSettings.Reload()
        {
            this.Reload();
        }

        /// <summary>
        /// IProxySettings interface implementation
        /// </summary>
        public ZentaNor.Login.Contracts.Enums.ProxyOptions ProxyOptionSetting
        {
            get
            { return global::System.Enum.IsDefined(typeof(ZentaNor.Login.Contracts.Enums.ProxyOptions), ProxyOption) ? ProxyOption : ZentaNor.Login.Contracts.Enums.ProxyOptions.Automatic; }
            set
            { ProxyOption = value; }
        }

        public bool IsReadOnlySettings(string settingName)
        {
            this.FakeProperty = this[settingName];
            return (Properties[settingName]?.IsReadOnly) == true;
        }

        public object GetDefaultValue(string settingName)
        {
            return Properties[settingName]?.DefaultValue;
        }
    }
}
