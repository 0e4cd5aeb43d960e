using System;
using System.Collections.Generic;
using Core;
using Core.Extensions;
using Domain;
using Xunit;

namespace Tests
{
    public class CoreSettingsTests
    {
        private readonly TestRegistry _registry = CoreTestContext.Start();

        [Fact]
        public void Defaults_OnAnEmptyRegistry()
        {
            var settings = AppSettings.Instance;
            var start = DateTime.Now.AddMonths(-2);

            Assert.Equal(new DateTime(start.Year, start.Month, 1), settings.InitialSyncDate);
            Assert.Equal(AppSettings.DefaultDatabaseId, settings.DatabaseId);
            Assert.Equal(AuthType.TCA, settings.AuthType);
            Assert.Equal(ContactSyncType.Server, settings.ContactSyncType);
            Assert.True(settings.AppointmentSyncEnabled);
            Assert.True(settings.FirstLogin);
            Assert.True(settings.AnyModulesEnabled);
            Assert.False(settings.HasServerSettings());
        }

        [Fact]
        public void Save_IsReadBackWithItsOwnLists()
        {
            var settings = AppSettings.Instance;
            settings.ServerAddress = "cloud.example";
            settings.DatabaseId = "";
            settings.AppointmentSyncEnabled = false;
            settings.AppointmentEnabledResources = new List<int> { 3, 7 };
            settings.Save();
            settings.Refresh();

            var read = AppSettings.Instance;
            Assert.NotSame(settings, read);
            Assert.Equal("cloud.example", read.ServerAddress);
            Assert.Equal(AppSettings.DefaultDatabaseId, read.DatabaseId);
            Assert.True(read.AppointmentSyncEnabled);
            Assert.Equal(new List<int> { 3, 7 }, read.AppointmentEnabledResources);
        }

        [Fact]
        public void Reset_KeepsTheDatabaseIdOnlyWhenAsked()
        {
            var settings = AppSettings.Instance;
            settings.DatabaseId = "115";
            settings.ServerAddress = "cloud.example";

            settings.Reset(resetDatabaseId: false);
            Assert.Equal("115", settings.DatabaseId);
            Assert.Equal(string.Empty, settings.ServerAddress);

            settings.Reset();
            Assert.Equal(AppSettings.DefaultDatabaseId, settings.DatabaseId);
        }

        [Fact]
        public void HasServerSettings_NeedsAnAddressAndAChosenDatabase()
        {
            var settings = AppSettings.Instance;
            settings.ServerAddress = "cloud.example";
            Assert.True(settings.HasServerSettings());

            settings.DatabaseId = "-1";
            Assert.False(settings.HasServerSettings());
        }

        [Fact]
        public void Validate_StoresAnEditThatNeedsNoSync()
        {
            var edited = AppSettings.Instance.DeepClone();
            edited.RememberLogin = true;
            edited.ContactSyncEnabled = true;

            Assert.Equal(AppSettingsValidationError.None, AppSettings.Instance.Validate(edited));

            AppSettings.Instance.Refresh();
            Assert.True(AppSettings.Instance.RememberLogin);
            Assert.True(AppSettings.Instance.ContactSyncEnabled);
        }

        [Fact]
        public void Validate_RefusesAnInvalidAddressAndStoresNothing()
        {
            var edited = AppSettings.Instance.DeepClone();
            edited.ServerAddress = "not a server";
            edited.RememberLogin = true;

            Assert.Equal(AppSettingsValidationError.Address, AppSettings.Instance.Validate(edited));

            AppSettings.Instance.Refresh();
            Assert.False(AppSettings.Instance.RememberLogin);
        }

        [Fact]
        public void Validate_TellsWhichSyncAnEditNeeds()
        {
            AppSettings.Instance.AppointmentEnabledResources = new List<int> { 1 };
            AppSettings.Instance.Save();
            var edited = AppSettings.Instance.DeepClone();
            // As the settings screen edits it: the pending list holds the resources chosen.
            edited.AppointmentPendingResources = new List<int> { 1 };
            edited.ContactIndexKeys = "ROSSI";
            Assert.Equal(AppSettingsValidationError.IndexesRequired, AppSettings.Instance.Validate(edited));

            edited.AppointmentPendingResources = new List<int>();
            Assert.Equal(AppSettingsValidationError.AppointmentsSyncRequired, AppSettings.Instance.Validate(edited));
            edited.AppointmentPendingResources = new List<int> { 1, 4 };
            Assert.Equal(AppSettingsValidationError.AppointmentsSyncRequired, AppSettings.Instance.Validate(edited));

            edited.ContactSyncType = ContactSyncType.Native;
            Assert.Equal(AppSettingsValidationError.CompleteSyncRequired, AppSettings.Instance.Validate(edited));

            edited = AppSettings.Instance.DeepClone();
            edited.AppointmentPendingResources = new List<int> { 1 };
            edited.ContactSyncType = ContactSyncType.ServerReadOnly;
            Assert.Equal(AppSettingsValidationError.ContactsSyncRequired, AppSettings.Instance.Validate(edited));
        }

        [Theory]
        [InlineData(AppSettingsValidationError.AppointmentsSyncRequired)]
        [InlineData(AppSettingsValidationError.CompleteSyncRequired)]
        public void StoreFlag_SplitsTheChosenResourcesAndStoresTheFlag(AppSettingsValidationError flag)
        {
            AppSettings.Instance.AppointmentEnabledResources = new List<int> { 1, 2 };
            AppSettings.Instance.Save();
            var edited = AppSettings.Instance.DeepClone();
            edited.AppointmentPendingResources = new List<int> { 2, 3 };

            AppSettings.Instance.StoreFlag(flag, edited);

            Assert.Equal(new List<int> { 2 }, AppSettings.Instance.AppointmentEnabledResources);
            Assert.Equal(new List<int> { 3 }, AppSettings.Instance.AppointmentPendingResources);
            Assert.Equal(flag, _registry.Read(AppSettings.SettingsFlagKey, AppSettingsValidationError.None));
        }

        [Fact]
        public void Registry_ReadGivesTheDefaultForMissingOrForeignText()
        {
            _registry.Values["number"] = "not json";

            Assert.Equal(5, _registry.Read("number", 5));
            Assert.Equal(6, _registry.Read("missing", 6));
        }
    }
}
