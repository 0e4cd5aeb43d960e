using System;
using System.IO;
using System.Reflection;
using Android.Device;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// What a job's test starts with: the replacement server hosted in the test process and the app
    /// started on a device with a fresh data folder, optionally set up for that server and logged in
    /// as a user does it.
    /// </summary>
    public class AppSession : IDisposable
    {
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "device-tests-" + Guid.NewGuid().ToString("N"));

        public ReplacementServer Server { get; }
        public Phone Phone { get; }

        /// <param name="change">Changes the server's data before the app first calls it.</param>
        public AppSession(bool login = true, string username = "Avvocato", string password = "DEFAULT_PASSWORD", Action<Store> change = null)
        {
            Server = ReplacementServer.Start();
            lock (Server.Store)
                change?.Invoke(Server.Store);
            CoreTestContext.Start();
            // As in a new process, no network dialog of an app started by an earlier test is still marked shown,
            // and Core may configure AutoMapper again.
            typeof(CommonDroid.Utils.UIUtils).GetField("displayingNetworkRequiredDialog", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            AutoMapper.Mapper.Reset();
            Phone = Phone.Start(_dataFolder, typeof(aldaVik.DallaTecApp).Assembly);
            if (login)
            {
                SetServerAddress();
                LogIn(username, password);
                Assert.IsType<CommonDroid.Activities.MainActivity>(Phone.Activity);
            }
        }

        /// <summary>
        /// From the welcome dialog: the settings, the server's address, save.
        /// </summary>
        public string SetServerAddress()
        {
            return Run("button negative", "tap pref_server_address", "type - " + Server.BaseUrl, "button positive",
                "menu saveOption");
        }

        public string LogIn(string username, string password)
        {
            return Run("type txtUsername " + username, "type txtPassord " + password, "tap btnLoginTCA");
        }

        /// <summary>
        /// Runs the commands in order and returns the last screen; a command the screen can't take
        /// or an error the app leaves uncaught fails the test.
        /// </summary>
        public string Run(params string[] commands)
        {
            var screen = Phone.Screen();
            foreach (var command in commands)
            {
                screen = Phone.Run(command);
                if (Phone.Errors.Count > 0)
                    Assert.Fail($"'{command}' crashed the app: {Phone.Errors[0]}\n{screen}");
            }
            return screen;
        }

        public void Dispose()
        {
            Phone.Dispose();
            Server.Dispose();
            try { Directory.Delete(_dataFolder, true); } catch (IOException) { }
        }
    }
}
