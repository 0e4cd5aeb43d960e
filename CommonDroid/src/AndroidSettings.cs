/*
 * Exposes app settings read from the default Android shared preferences, where each key is the
 * text of a string resource resolved through ApplicationUtils.Context. GetInstance hands out one
 * lazily created instance. Each property getter calls one of two private readers, which open the
 * preferences on first use and reuse them afterwards. Booleans fall back to a per-setting default
 * and strings to an empty string, while the two date properties parse stored strings and return
 * DateTime.MinValue when nothing is stored.
 */
using System;
using Android.Content;
using Android.Preferences;
using static Core.AppSettings;
using CommonDroid.Utils;

namespace CommonDroid
{
	public sealed class AndroidSettings : ISettings
	{
	    private ISharedPreferences _sharedPreferences;

	    private static AndroidSettings _this;

		#region Methods

        public static AndroidSettings GetInstance()
        {
            if (_this == null)
            {
                _this = new AndroidSettings();
            }

            return _this;
        }

	    #endregion

	    #region Properties

	    public bool UseMobileNetwork => GetBoolSettingById(Resource.String.setting_mobiledata, true);
        public bool RememberLogin => GetBoolSettingById(Resource.String.setting_remember_me, false);
        public bool Synchronize => GetBoolSettingById(Resource.String.setting_synchronize, true);

		public string ServerAddress => GetStringSettingById(Resource.String.setting_server_address);
		public string DatabaseId => GetStringSettingById(Resource.String.setting_database_id);

	    public DateTime FromSyncDate
	    {
	        get
	        {
	            try
	            {
	                // Any failure to convert gives DateTime.MinValue, including the empty string
	                // that a missing key yields.
	                return Convert.ToDateTime(GetStringSettingById(Resource.String.setting_from_sync_date));
	            }
	            catch (Exception)
	            {
	                return DateTime.MinValue;
	            }
	        }
	    }
	    public DateTime LastSyncDate
	    {
	        get
	        {
	            var date = GetStringSettingById(Resource.String.setting_last_sync_date);

	            // Only a missing or empty value maps to MinValue; a non-empty value that fails to
	            // parse makes Convert.ToDateTime throw to the caller.
	            if (!string.IsNullOrEmpty(date))
	            {
	                return Convert.ToDateTime(date);
	            }

	            return DateTime.MinValue;
	        }
	    }

	    #endregion

        private bool GetBoolSettingById(int id, bool defaultValue)
		{
			if (this._sharedPreferences == null)
			{
				this._sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(ApplicationUtils.Context);
			}

			// The key is the resource's resolved text, not the integer id itself.
			return _sharedPreferences.GetBoolean(ApplicationUtils.Context.GetString(id), defaultValue);
		}
		private string GetStringSettingById(int id)
        {
            if (this._sharedPreferences == null)
            {
                this._sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(ApplicationUtils.Context);
            }

            return _sharedPreferences.GetString(ApplicationUtils.Context.GetString(id), string.Empty);
        }

        public ISettings ReadSettings()
		{
			return null;
		}
	}
}
