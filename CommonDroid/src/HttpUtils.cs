/*
 * Installs a process-wide certificate check through ServicePointManager, for the connections that
 * consult it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Net;
using Javax.Net.Ssl;
using Java.Security;
using Org.Apache.Http.Conn.Scheme;
using Org.Apache.Http.Impl.Client;

namespace CommonDroid
{
	public static class HttpUtils
	{
		public static void AcceptValidCertificatesOnly()
		{
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
		}

        private static Boolean ValidateServerCertificate(object sender, X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
          // A certificate is accepted only when the platform reported no SSL policy error; a
          // chain, name or missing-certificate error rejects the connection.
          return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

	}
}
