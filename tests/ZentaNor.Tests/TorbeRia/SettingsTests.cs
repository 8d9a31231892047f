/*
 * Checks two readers of the program's settings against the real registry. The registry settings
 * provider is built without its constructor and given a registry adapter by reflection. The host
 * settings provider is fed the host lists compiled into Settings as default values. The test class
 * itself serves as the host settings, so a test sets Host and ShowInternalHosts before it builds a
 * provider. The first test writes under the current-user and local-machine hives, reads back
 * through the provider and deletes its keys in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Microsoft.Win32;
using torbeRia.BusinessLogic;
using torbeRia.BusinessLogic.Infrastructure;
using torbeRia.BusinessLogic.Infrastructure.ConcreteClasses;
using torbeRia.BusinessLogic.Infrastructure.Interfaces;
using torbeRia.Properties;
using Xunit;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Models;

namespace ZentaNor.Tests.TorbeRia
{
    /// <summary>
    /// The program's settings in the registry (in files under Mono), and the hosts they list. Mono's
    /// ApplicationSettingsBase makes its provider inside Settings' constructor, before Settings.Default
    /// exists, which RegistrySettingsProvider's constructor reads (.NET makes it on first use): so
    /// Settings can't load under Mono, and the provider is driven here with the context and
    /// properties that Settings gives it. Writing back isn't tried: Mono's SettingsPropertyValue
    /// clears IsDirty when its serialized value is read, which SetPropertyValues does first.
    /// </summary>
    public class SettingsTests : IHostSettings
    {
        private const string MileVio = @"Software\ZentaNor\MileVio";
        private const string RenviDex = @"Software\VelveDex\ZentaNor";

        /// <summary>
        /// These members let the test pass itself as the host settings; Save is empty since no test
        /// stores anything.
        /// </summary>
        public string Host { get; set; }
        public bool ShowInternalHosts { get; set; }
        public void Save() { }

        private static void Set(RegistryKey hive, string path, string name, string value)
        {
            using (var key = hive.CreateSubKey(path))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Gives null when the key is missing as well as when the value is.
        /// </summary>
        private static object Get(RegistryKey hive, string path, string name)
        {
            using (var key = hive.OpenSubKey(path))
            {
                return key?.GetValue(name);
            }
        }

        /// <summary>
        /// The registry provider is handed user-scoped string settings of this shape.
        /// </summary>
        private static SettingsProperty Property(string name) =>
            new SettingsProperty(name) { PropertyType = typeof(string), Attributes = { [typeof(UserScopedSettingAttribute)] = new UserScopedSettingAttribute() } };

        /// <summary>
        /// Deserializes the XML in a Settings property's DefaultSettingValueAttribute into a
        /// HostInfoCollection, so the compiled-in host lists are had without creating Settings.
        /// </summary>
        private static HostInfoCollection Default(string name) => (HostInfoCollection)new XmlSerializer(typeof(HostInfoCollection)).Deserialize(new StringReader(
            typeof(Settings).GetProperty(name).GetCustomAttribute<DefaultSettingValueAttribute>().Value));

        [Fact]
        public void RegistrySettingsProvider_ReadsUserValues_KeepsMachineValuesReadOnly_AndCopiesRenviDexValuesToTheUserKey_AndReadsPastAnUnreadableMachineHive()
        {
            // GetUninitializedObject skips the constructor, which leaves the private
            // registryAdapter field null until it is set by reflection next.
            var provider = (RegistrySettingsProvider)FormatterServices.GetUninitializedObject(typeof(RegistrySettingsProvider));
            var registryAdapter = typeof(RegistrySettingsProvider).GetField("registryAdapter", BindingFlags.NonPublic | BindingFlags.Instance);
            registryAdapter.SetValue(provider, new RegistryAdapter());
            // The context carries the two registry paths the provider reads from.
            var context = new SettingsContext { ["mileVioApplicationRegistryPath"] = MileVio, ["renviDexApplicationRegistryPath"] = RenviDex };
            // One property per case: a user value, a machine value, a value found only under the
            // RenviDex path, and one found nowhere.
            var properties = new SettingsPropertyCollection { Property("LoginRepoID"), Property("ProxyHost"), Property("Host"), Property("ProxyPort") };
            try
            {
                Set(Registry.CurrentUser, MileVio, "LoginRepoID", "repo-user");
                Set(Registry.LocalMachine, MileVio, "ProxyHost", "proxy.machine");
                Set(Registry.CurrentUser, RenviDex, "Host", "host-two.example");

                var values = provider.GetPropertyValues(context, properties);

                // A value in the current-user key comes back writable.
                Assert.Equal("repo-user", values["LoginRepoID"].SerializedValue);
                Assert.False(values["LoginRepoID"].Property.IsReadOnly);
                // A value found only in the local-machine key comes back, and its property is
                // marked read-only.
                Assert.Equal("proxy.machine", values["ProxyHost"].SerializedValue);
                Assert.True(values["ProxyHost"].Property.IsReadOnly);
                // A value found only under the RenviDex path is returned and also written to the
                // user's MileVio key, as the last check here shows.
                Assert.Equal("host-two.example", values["Host"].SerializedValue);
                // With no value anywhere, the serialized value stays null.
                Assert.Null(values["ProxyPort"].SerializedValue);
                Assert.Equal("host-two.example", Get(Registry.CurrentUser, MileVio, "Host"));

                // From here on, the provider's machine-hive calls throw
                // UnauthorizedAccessException, yet the user value must still come through and stay
                // writable.
                registryAdapter.SetValue(provider, new MachineHiveDenied().GetTransparentProxy());
                var denied = provider.GetPropertyValues(context, new SettingsPropertyCollection { Property("LoginRepoID") })["LoginRepoID"];

                Assert.Equal("repo-user", denied.SerializedValue);
                Assert.False(denied.Property.IsReadOnly);
            }
            finally
            {
                // The false argument lets a missing tree pass without an exception, so cleanup
                // works however far the writes got.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\ZentaNor", false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\VelveDex", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\ZentaNor", false);
            }
        }

        /// <summary>The registry, where every read of the machine hive fails as access denied does.</summary>
        private class MachineHiveDenied : RealProxy
        {
            /// <summary>
            /// The proxy stands for IRegistryAdapter, so each call the provider makes on it arrives
            /// in Invoke as a message.
            /// </summary>
            public MachineHiveDenied() : base(typeof(IRegistryAdapter)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Each call's first argument is taken as the hive. Local-machine calls get a
                // message carrying the exception, which the proxy throws at the caller. The rest
                // are run on a new RegistryAdapter, and their return value is passed back.
                return (RegistryHive)call.Args[0] == RegistryHive.LocalMachine
                    ? new ReturnMessage(new UnauthorizedAccessException(), call)
                    : new ReturnMessage(call.MethodBase.Invoke(new RegistryAdapter(), call.Args), null, 0, null, call);
            }
        }

        [Fact]
        public void HostSettingsProvider_HidesInternalHostsUnlessShown_AndFallsBackToTheFirstHost()
        {
            // Both providers share the default host list, and Host names a host that shows up only
            // when internal hosts are shown.
            var hosts = Default(nameof(Settings.Hosts));
            Host = "host-seven.example";

            // Built while ShowInternalHosts is still false; this provider keeps its five hosts
            // after the flag is set below, so the flag counts when a provider is made.
            var hidden = new HostSettingsProvider(this, null, hosts, Default(nameof(Settings.RenviDexHosts)));
            ShowInternalHosts = true;
            var shown = new HostSettingsProvider(this, null, hosts, Default(nameof(Settings.RenviDexHosts)));

            // Three of the eight default hosts are internal. When they are hidden, the chosen host
            // isn't listed and the current settings fall back to the first host; when shown, the
            // chosen host is found.
            Assert.Equal(5, hidden.HostSettings.Count);
            Assert.Equal("host-one.example", hidden.GetCurrentSettings().Name);
            Assert.Equal(8, shown.HostSettings.Count);
            Assert.Equal("host-seven.example", shown.GetCurrentSettings().Name);
            Assert.Equal("CLIENT_ID_PLACEHOLDER", shown.GetCurrentSettings().ClientId);
            // The RenviDex list is searched by name: the chosen host is in it and not internal,
            // and an unknown name gives null.
            Assert.False(hidden.GetRenviDexSettingsByName("host-seven.example").IsInternal);
            Assert.Null(hidden.GetRenviDexSettingsByName("unknown.example"));
        }
    }
}
