using System;
using System.IO;
using Android.App;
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
        private readonly AppSession _session = new AppSession(login: false);

        public void Dispose() => _session.Dispose();

        [Fact]
        public void J1_StartInitialisesCoreAndShowsTheLoginScreen()
        {
            Assert.IsType<aldaVik.DallaTecApp>(Application.Context);
            Assert.Equal(ApplicationType.Native_DallaTec, CoreContext.Current.ApplicationType);
            Assert.True(File.Exists(Path.Combine(_session.Phone.DataFolder, "Documents", "DALLATECX.db3")));
            Assert.IsType<CommonDroid.Utils.Registry>(CoreContext.Current.Registry);
            Assert.IsType<AndroidSettings>(AppSettings.LegacySettings);
            Assert.IsType<ReportLogger>(CoreContext.Current.ReportLogger);

            var login = Assert.IsType<LoginActivity>(_session.Phone.Activity);
            foreach (var id in new[] { Resource.Id.txtUsername, Resource.Id.txtPassord, Resource.Id.cbRememberLogin,
                Resource.Id.btnLoginTCA, Resource.Id.btnLoginTSID, Resource.Id.btnSettings, Resource.Id.btnGDPR })
                Assert.NotNull(login.FindViewById<View>(id));
            // No server address is stored yet, so the welcome dialog offers the demo and the settings.
            Assert.NotNull(_session.Phone.Dialog);
            Assert.Contains(login.GetString(Resource.String.demo), _session.Phone.Screen());
            Assert.Empty(_session.Phone.Errors);
        }
    }
}
