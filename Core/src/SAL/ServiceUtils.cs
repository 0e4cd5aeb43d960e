/*
 * Sends form-encoded POST requests and shares one session cookie across them: the first cookie the
 * server sets is stored in SessionCookie and added to each later request. The generic PostAsync
 * deserializes JSON replies and turns bad-request replies into BadRequestException. The boolean
 * overload ignores the reply. Both send the current culture's two-letter language as
 * Accept-Language.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System;
using System.Globalization;
using Core.SAL.DTO;

namespace Core.SAL
{
	public static class ServiceUtils
	{
		/// <summary>
		/// Carries the server's bad-request body. ToString gives "Cause: Message", or an empty
		/// string when no body was parsed.
		/// </summary>
		public class BadRequestException : Exception
		{
			public BadRequestResponseDto BadRequestResponse { get; private set; }

			public BadRequestException(BadRequestResponseDto badRequestResponse)
			{
				BadRequestResponse = badRequestResponse;
			}

			public override string ToString()
			{
				if (BadRequestResponse == null)
				{
					return string.Empty;
				}
				return string.Format("{0}: {1}", BadRequestResponse.Cause, BadRequestResponse.Message);
			}
		}

		public static Cookie SessionCookie { get; set; }

		/// <summary>
		/// Returns default(T) when the body is empty or the status is neither OK nor BadRequest.
		/// The timeout is in seconds. Network failures and timeouts surface as exceptions from
		/// HttpClient.
		/// </summary>
		public async static Task<T> PostAsync<T>(string serverUrl, List<KeyValuePair<string, string>> parameters, int timeout = 20)			
		{
			T postResult = default(T);

            var httpClientHandler = new HttpClientHandler();
		    using (var httpClient = new HttpClient(httpClientHandler))
		    {

		        // Each call creates a new handler with an empty container, so the stored cookie
		        // has to be added on every request.
		        var cookieContainer = httpClientHandler.CookieContainer;
		        var uri = new Uri(serverUrl);

		        httpClient.Timeout = TimeSpan.FromSeconds(timeout);

		        // Add session cookie
		        if (SessionCookie != null)
		        {
		            cookieContainer.Add(uri, SessionCookie);
		        }

		        AddLanguageHeader(httpClient);
		        var content = new FormUrlEncodedContent(parameters);
		        var result = await httpClient.PostAsync(serverUrl, content);
		        if (result != null)
		        {
		            var responseBody = await result.Content.ReadAsStringAsync();

		            // Save session cookie, if any
		            if (SessionCookie == null)
		            {
		                // A cookie is taken only while none is stored, so the first cookie seen
		                // stays in use until SessionCookie is set back to null.
		                SessionCookie = cookieContainer.GetCookies(new Uri(serverUrl)).Cast<Cookie>().FirstOrDefault();
		            }

		            if (!string.IsNullOrEmpty(responseBody))
		            {
		                if (result.StatusCode == HttpStatusCode.OK)
		                {
		                    postResult = JsonConvert.DeserializeObject<T>(responseBody);
		                }
		                else if (result.StatusCode == HttpStatusCode.BadRequest)
		                {
		                    var badRequest = JsonConvert.DeserializeObject<BadRequestResponseDto>(responseBody);
		                    // When Parse() returns 700, the remember-login setting is turned off
		                    // and saved, and the session-expired event is dispatched before the
		                    // exception is thrown.
		                    if (badRequest.Parse() == 700)
		                    {
		                        AppSettings.Instance.RememberLogin = false;
								AppSettings.Instance.Save();
		                        CoreContext.Current.DispatchSessionExpired();
		                    }
		                    throw new BadRequestException(badRequest);
		                }
		            }
		        }
            }

			return postResult;
		}

		/// <summary>
		/// Returns true once the request completes, whatever the status code or body; only
		/// exceptions signal failure. The timeout is fixed at 20 seconds.
		/// </summary>
		public async static Task<bool> PostAsync(string serverUrl, List<KeyValuePair<string, string>> parameters)
		{
			var postResult = false;

            var httpClientHandler = new HttpClientHandler();
		    using (var httpClient = new HttpClient(httpClientHandler))
		    {

		        var cookieContainer = httpClientHandler.CookieContainer;
		        var uri = new Uri(serverUrl);

		        httpClient.Timeout = TimeSpan.FromSeconds(20);

		        // Add session cookie
		        if (SessionCookie != null)
		        {
		            cookieContainer.Add(uri, SessionCookie);
		        }

		        var content = new FormUrlEncodedContent(parameters);
		        AddLanguageHeader(httpClient);
		        await httpClient.PostAsync(serverUrl, content);

		        // Save session cookie, if any
		        if (SessionCookie == null)
		        {
		            SessionCookie = cookieContainer.GetCookies(new Uri(serverUrl)).Cast<Cookie>().FirstOrDefault();
		        }

		        postResult = true;
            }

			return postResult;
		}

		/// <summary>
		/// Appends URL-escaped key=value pairs joined by "&amp;". For example, "svc" with (a, 1)
		/// and (b, "x y") gives "svc?a=1&amp;b=x%20y". With no parameters, the URL is returned
		/// unchanged.
		/// </summary>
		public static string ComputeParameterString(string serverUrl, List<KeyValuePair<string, string>> parameters)
		{
			var sb = new StringBuilder();
			if (parameters == null || parameters.Count == 0)
			{
				return serverUrl;
			}

			sb.Append(serverUrl);

			// "?" is added only when the URL does not already contain one.
			if (!serverUrl.Contains("?"))
			{
				sb.Append("?");
			}
			bool firstIt = true;
			foreach (var param in parameters)
			{
				if (!firstIt)
					sb.Append("&");
				// Uri.EscapeDataString throws on a null key or value.
				sb.AppendFormat("{0}={1}", Uri.EscapeDataString(param.Key), Uri.EscapeDataString(param.Value));
				firstIt = false;
			}
			return sb.ToString();
		}

		static void AddAuthorizationHeader(HttpClient httpClient)
		{
			var byteArray = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", CoreContext.Current.CurrentUser.Username, CoreContext.Current.CurrentUser.Password));
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
		}

		private static void AddLanguageHeader(HttpClient httpClient)
		{
			httpClient.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(CultureInfo.CurrentCulture.TwoLetterISOLanguageName));
		}
	}
}
