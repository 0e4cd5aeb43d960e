/*
 * Registers the Android application class with its label and theme, and gives CommonApp this app's
 * application type and reporting-system id, leaving startup in OnCreate to the base class.
 */
using System;
using Android.App;
using Android.Runtime;
using CommonDroid;
using Domain;

namespace aldaVik
{
    [Application(Label = "@string/app_name", Theme = "@style/AppTheme")]
    public class DallaTecApp : CommonApp
    {
        #region Properties

        protected override ApplicationType ApplicationType => ApplicationType.Native_DallaTec;

		protected override string ReportingSystemAppId => "00000000-0000-0000-0000-000000000000";

        #endregion

        protected DallaTecApp(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }
    }
}
