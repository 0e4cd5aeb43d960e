/*
 * Reports errors through the Mobile Center SDK. The constructor starts Analytics and Crashes with
 * the app id. Log turns an exception into an analytics event named after its message, with the
 * given pairs plus the stack trace as properties. Crash reports get two text attachments: the
 * device identifier and the user name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Repository;
using Core.Source.Common;
using Core.Utils;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Microsoft.Azure.Mobile.Crashes;

namespace CommonDroid
{
    public class ReportLogger : IReportLogger
    {
        private readonly string _appId;

        public ReportLogger(string appId)
        {
            _appId = appId;
            Register();
        }

        public void Log(Exception ex, params Pair<string, string>[] parameters)
        {
            // A null params array becomes an empty list, so the stack trace entry can still be
            // added.
            var parametersList = parameters?.ToList() ?? new List<Pair<string, string>>();
            parametersList.Add(new Pair<string, string>{First = "StackTrace", Second = ex.StackTrace});
            // ToDictionary throws ArgumentException on duplicate First keys, including a caller
            // pair that is itself named "StackTrace".
            Analytics.TrackEvent("Exception: " + ex.Message, parametersList?.ToDictionary(i => i.First, i => i.Second));
        }

        public void Register()
        {
            MobileCenter.Start(_appId, typeof(Analytics), typeof(Crashes));
            // Runs when a crash report is prepared. If the current user has no name, it blocks on
            // the repository's GetUserAsync, and it writes "-" when both sources give nothing.
            Crashes.GetErrorAttachments = report =>
            {
                var udid = Core.CoreContext.Current.DeviceIdentifier;
                var userName = Core.CoreContext.Current.CurrentUser?.Username;
                if (string.IsNullOrWhiteSpace(userName))
                    userName = RepoManager.ResourceRepo.GetUserAsync().Result?.Username;
                return new[] { ErrorAttachmentLog.AttachmentWithText("UDID: " + udid, string.Empty),
                    ErrorAttachmentLog.AttachmentWithText("User: " + (userName ?? "-"), string.Empty) };
            };
        }
    }
}
