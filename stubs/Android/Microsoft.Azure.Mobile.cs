// Stand-in for the App Center SDK (Microsoft.Azure.Mobile): crash reporting and analytics that only record locally.
// Only the types and members the app calls; nothing is sent anywhere.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;

namespace Microsoft.Azure.Mobile
{
    public static class MobileCenter
    {
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.Azure.Mobile.Analytics
{
    public static class Analytics
    {
        /// <summary>Appends the event to analytics.log in the device's data folder.</summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var folder = Android.Device.Phone.Current?.DataFolder;
            if (folder == null)
                return;
            lock (typeof(Analytics))
                System.IO.File.AppendAllText(System.IO.Path.Combine(folder, "analytics.log"),
                    $"{DateTime.Now:s} {name} {string.Join(", ", properties ?? new Dictionary<string, string>())}\n");
        }
    }
}

namespace Microsoft.Azure.Mobile.Crashes
{
    public class ErrorReport { }

    public class ErrorAttachmentLog
    {
        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog();
    }

    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }
    }
}
