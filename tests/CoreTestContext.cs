using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Core;
using Core.Common;
using Domain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Registry of the tests: the values in a dictionary instead of the platform's preferences.
    /// </summary>
    public class TestRegistry : AbstractRegistry
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        protected override string ReadFromRegistry(string key) => Values.TryGetValue(key, out var value) ? value : null;
        protected override void StoreToRegistry(string key, string value) => Values[key] = value;
        protected override void RemoveAllRegistry() => Values.Clear();
    }

    /// <summary>
    /// Starts Core as the app does, on a fresh database folder and an empty registry.
    /// </summary>
    public static class CoreTestContext
    {
        public static string DatabaseFolder { get; private set; }

        public static TestRegistry Start()
        {
            // The tests read numbers and dates as the invariant culture writes them, whatever the machine's.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            DatabaseFolder = Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DatabaseFolder);
            ConnectionManager.Current.ResetConnection();
            // AutoMapper takes one configuration a process, and Core configures it at each start.
            AutoMapper.Mapper.Reset();

            CoreContext.Current.Initialize(ApplicationType.Native_DallaTec, DatabaseFolder, "test-device");
            var registry = new TestRegistry();
            Injector.Register<AbstractRegistry>(() => registry, LifeStyles.Singleton);

            CoreContext.Current.CurrentUser = null;
            // As in a new process, no handler of an app started by an earlier test is left.
            CoreContext.Current.SyncModuleAction = null;
            typeof(CoreContext).GetField(nameof(CoreContext.OnSessionExpired), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(CoreContext.Current, null);
            AppSettings.LegacySettings = null;
            AppSettings.Instance.Refresh();
            return registry;
        }

        public static string DatabaseFile => Path.Combine(DatabaseFolder, "DALLATECX.db3");
    }
}
