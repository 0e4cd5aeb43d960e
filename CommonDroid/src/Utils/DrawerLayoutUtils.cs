/*
 * Small helpers that open, close, toggle and lock a DrawerLayout's drawer on a given gravity side,
 * mostly as extension methods over the layout's own calls.
 */
using Android.Support.V4.Widget;

namespace CommonDroid.Utils
{
    public static class DrawerLayoutUtils
	{
		public static void CloseIfOpen(DrawerLayout drawerLayout, int gravity)
		{
			// Closes only when open, so calling this on a closed drawer does nothing.
			if (drawerLayout.IsDrawerOpen(gravity))
				drawerLayout.CloseDrawer(gravity);
		}

		public static bool IsOpen(this DrawerLayout drawerLayout, int gravity)
		{
			return drawerLayout.IsDrawerOpen(gravity);
		}

		public static void Close(this DrawerLayout drawerLayout, int gravity)
		{
			drawerLayout.CloseDrawer(gravity);
		}

		public static void Open(this DrawerLayout drawerLayout, int gravity)
		{
			drawerLayout.OpenDrawer(gravity);
		}

		public static void Toggle(this DrawerLayout drawerLayout, int gravity)
		{
		    // Checks the state first, so one call opens a closed drawer and closes an open one.
		    if (!IsOpen(drawerLayout, gravity))
		        Open(drawerLayout, gravity);
		    else
				Close(drawerLayout, gravity);
		}

		public static void Lock(DrawerLayout drawerLayout)
		{
			// Locked closed means the drawer is closed and user swipes cannot open it until UnLock
			// is called.
			drawerLayout.SetDrawerLockMode(DrawerLayout.LockModeLockedClosed);
		}

		public static void UnLock(DrawerLayout drawerLayout)
		{
			drawerLayout.SetDrawerLockMode(DrawerLayout.LockModeUnlocked);
		}
	}
}
