using System;
using System.IO;
using Android.App;
using Android.Device;
using Android.Views;
using CommonDroid;
using CommonDroid.Activities;
using Core;
using Domain;
using Resource = CommonDroid.Resource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J1: the device starts the app on a fresh data folder, as a new process would.
    /// </summary>
    public class AppStartTests : IDisposable
    {
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "device-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Phone _phone;

        public AppStartTests()
        {
            CoreTestContext.Start();
            _phone = Phone.Start(_dataFolder, typeof(aldaVik.DallaTecApp).Assembly);
        }

        /// <summary>
        /// The app's process ends with the device, so the login screen's sync callback goes too.
        /// </summary>
        public void Dispose()
        {
            _phone.Dispose();
            CoreContext.Current.SyncModuleAction = null;
        }

        [Fact]
        public void Start_InitialisesCoreAndShowsTheLoginScreen()
        {
            Assert.IsType<aldaVik.DallaTecApp>(Application.Context);
            Assert.Equal(ApplicationType.Native_DallaTec, CoreContext.Current.ApplicationType);
            Assert.True(File.Exists(Path.Combine(_dataFolder, "Documents", "DALLATECX.db3")));
            Assert.IsType<CommonDroid.Utils.Registry>(CoreContext.Current.Registry);
            Assert.IsType<AndroidSettings>(AppSettings.LegacySettings);
            Assert.IsType<ReportLogger>(CoreContext.Current.ReportLogger);

            var login = Assert.IsType<LoginActivity>(_phone.Activity);
            foreach (var id in new[] { Resource.Id.txtUsername, Resource.Id.txtPassord, Resource.Id.cbRememberLogin,
                Resource.Id.btnLoginTCA, Resource.Id.btnLoginTSID, Resource.Id.btnSettings, Resource.Id.btnGDPR })
                Assert.NotNull(login.FindViewById<View>(id));
            // No server address is stored yet, so the welcome dialog offers the demo and the settings.
            Assert.NotNull(_phone.Dialog);
            Assert.Contains(login.GetString(Resource.String.demo), _phone.Screen());
            Assert.Empty(_phone.Errors);
        }
    }
}
