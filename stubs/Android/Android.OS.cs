// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.OS.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        public Bundle() { }
        public void PutString(string key, string value) { }
        public void PutInt(string key, int value) { }
        public void PutBoolean(string key, bool value) { }
        public string GetString(string key) => null;
        public int GetInt(string key) => 0;
        public int GetInt(string key, int defaultValue) => 0;
        public bool GetBoolean(string key) => false;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler(Looper looper) { }
        public bool PostDelayed(Action action, long delayMillis) => true;
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper => null;
    }

    public enum BuildVersionCodes { JellyBeanMr1 = 17 }

    public class Environment : Java.Lang.Object
    {
        public static string DirectoryDownloads => "Download";
    }
}
