/*
 * Exercises AppSettings against the dictionary-backed TestRegistry. The tests cover saving and
 * reading back, and Validate, which compares an edited copy with the stored settings. Validate
 * stores the edit when it needs no sync, refuses an invalid address, and otherwise tells which
 * sync the edit requires. StoreFlag then applies such an edit and records the flag in the
 * registry.
 */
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
        /// <summary>
        /// Start returns the registry it registers, so a test can read a stored key such as the
        /// settings flag without going through AppSettings.
        /// </summary>
        private readonly TestRegistry _registry = CoreTestContext.Start();

        [Fact]
        public void Save_IsReadBackWithItsOwnLists()
        {
            var settings = AppSettings.Instance;
            settings.ServerAddress = "cloud.example";
            settings.DatabaseId = "";
            settings.AppointmentSyncEnabled = false;
            settings.AppointmentEnabledResources = new List<int> { 3, 7 };
            settings.Save();
            // Refresh replaces Instance with a new read of the registry, which is why read is a
            // different object from settings.
            settings.Refresh();

            var read = AppSettings.Instance;
            Assert.NotSame(settings, read);
            Assert.Equal("cloud.example", read.ServerAddress);
            // An empty DatabaseId comes back as DefaultDatabaseId, and AppointmentSyncEnabled,
            // saved as false, is expected back as true, while the resource list keeps its values
            // and order.
            Assert.Equal(AppSettings.DefaultDatabaseId, read.DatabaseId);
            Assert.True(read.AppointmentSyncEnabled);
            Assert.Equal(new List<int> { 3, 7 }, read.AppointmentEnabledResources);
        }

        [Fact]
        public void Validate_StoresAnEditThatNeedsNoSync()
        {
            var edited = AppSettings.Instance.DeepClone();
            edited.RememberLogin = true;
            edited.ContactSyncEnabled = true;

            // Remember-login and enabling contact sync need no resync, so Validate answers None
            // and has already stored the edit, as the refresh shows.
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

            // The address error wins over the valid remember-login change in the same edit, and
            // that change is not stored either.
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
            // Each later step keeps the earlier changes. While the pending list equals the enabled
            // one, only the index keys differ, so indexes are required. Once the pending list
            // differs, by removing or adding a resource, an appointment sync is required instead.
            // Changing the contact type as well requires a complete sync. A fresh copy with only
            // the contact type changed requires a contacts sync.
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
        public void StoreFlag_SplitsTheChosenResourcesAndStoresTheFlag(AppSettingsValidationError flag)
        {
            AppSettings.Instance.AppointmentEnabledResources = new List<int> { 1, 2 };
            AppSettings.Instance.Save();
            var edited = AppSettings.Instance.DeepClone();
            edited.AppointmentPendingResources = new List<int> { 2, 3 };

            // With 1 and 2 enabled and 2 and 3 chosen, resource 2 stays enabled, 1 is dropped, and
            // 3 waits as pending for the next sync; the flag is written under SettingsFlagKey.
            AppSettings.Instance.StoreFlag(flag, edited);

            Assert.Equal(new List<int> { 2 }, AppSettings.Instance.AppointmentEnabledResources);
            Assert.Equal(new List<int> { 3 }, AppSettings.Instance.AppointmentPendingResources);
            Assert.Equal(flag, _registry.Read(AppSettings.SettingsFlagKey, AppSettingsValidationError.None));
        }
    }
}
