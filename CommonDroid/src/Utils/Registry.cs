/*
 * Stores AbstractRegistry string values in Android shared preferences. It uses a named private
 * preferences file, or the app's default preferences when no name is given.
 */
using Android.Content;
using Android.Preferences;
using Core.Common;
using Core.Utils;
using Domain;

namespace CommonDroid.Utils
{
    public class Registry : AbstractRegistry
    {
        private Context _context;
	    public string RegistryName { get; private set; }

		private ISharedPreferences Manager
		{
			get
			{
				// The preferences are looked up on every access, so with a null context every read
				// and write fails with this exception.
				if (_context == null) throw new System.Exception("Init Context first");

			    return string.IsNullOrEmpty(RegistryName) 
					? PreferenceManager.GetDefaultSharedPreferences(_context) 
					: _context.GetSharedPreferences(RegistryName, FileCreationMode.Private);
			}
		}


        public Registry(Context context,
			string registryName = null)
		{
			_context = context;
			RegistryName = registryName;
		}

		protected override string ReadFromRegistry(string key)
		{
			// Returns null when the key has never been stored.
			return Manager.GetString(key, null);
		}

		protected override void StoreToRegistry(string key, string value)
		{
			var editor = Manager.Edit();
			editor.PutString(key, value);
			// Commit writes synchronously before returning.
			editor.Commit();
		}

		protected override void RemoveAllRegistry()
        {
            // Clears every key in the selected preferences file, not only the keys this class
            // wrote.
            Manager.Edit().Clear().Commit();
        }
    }
}
