using System;

namespace Core.Utils
{
    public static class Logger
    {
        /// <summary>
        /// Hands the exception to the app's report logger; before the app registers one it is
        /// dropped.
        /// </summary>
        public static void Log(Exception exception)
        {
            try
            {
                CoreContext.Current.ReportLogger.Log(exception);
            }
            catch (SimpleInjector.ActivationException)
            {
            }
        }
    }
}
