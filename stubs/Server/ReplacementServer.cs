// Stand-in for the app's server: hosts the servlet URL the app posts to, on loopback, with ASP.NET
// Core from the SDK; with TLS it also answers as cloud.example, the demo login's server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>
    /// The replacement of the practice's server. Start it, point the app's server address at
    /// <see cref="BaseUrl"/>, and stop it with Dispose.
    /// </summary>
    public sealed class ReplacementServer : IDisposable
    {
        public const string ServletPath = "/WE/servlet/XamarinServlet";
        public const string DemoHost = "cloud.example";

        /// <summary>Json.NET's defaults as the app uses them: member names as written, any case on reading.</summary>
        internal static readonly JsonSerializerOptions Json = new()
        {
            PropertyNameCaseInsensitive = true,
            NumberHandling = JsonNumberHandling.AllowReadingFromString,
            Converters = { new WallClockConverter(null) },
        };

        private readonly WebApplication _app;
        private readonly Servlet _servlet;

        public Store Store { get; }

        /// <summary>The http address it listens on, with the port really bound, e.g. http://127.0.0.1:8085.</summary>
        public string BaseUrl { get; }

        /// <summary>The PEM file of the cloud.example certificate when listening with TLS, else null.</summary>
        public string CertificateFile { get; }

        private ReplacementServer(string urls, string dataFile, bool tls)
        {
            Store = Store.Load(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            _servlet = new Servlet(Store);
            X509Certificate2 certificate = null;
            if (tls)
            {
                certificate = CreateCertificate();
                CertificateFile = Path.Combine(Path.GetTempPath(), DemoHost + ".pem");
                File.WriteAllText(CertificateFile, certificate.ExportCertificatePem());
            }

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.Configure<FormOptions>(form => form.ValueLengthLimit = int.MaxValue);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var uri = new Uri(url);
                    kestrel.Listen(IPAddress.TryParse(uri.Host, out var address) ? address : IPAddress.Loopback, uri.Port);
                }
                if (certificate != null)
                {
                    kestrel.Listen(IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
                }
            });
            _app = builder.Build();
            _app.MapMethods(ServletPath, new[] { "GET", "POST" }, Answer);
            _app.StartAsync().GetAwaiter().GetResult();
            BaseUrl = _app.Urls.First(u => u.StartsWith("http:"));
        }

        /// <param name="urls">http addresses to listen on, separated by ';'; port 0 takes a free one.</param>
        /// <param name="dataFile">the data to load; by default data.json beside the server.</param>
        /// <param name="tls">also listen on https 443 as cloud.example.</param>
        public static ReplacementServer Start(string urls = "http://127.0.0.1:0", string dataFile = null, bool tls = false)
        {
            return new ReplacementServer(urls, dataFile, tls);
        }

        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }

        /// <summary>
        /// Reads the parameters from the query and the form, merged, with the username and token of
        /// a Basic Authorization header (the document download sends them so), and answers under
        /// one lock, so each request sees and leaves the store whole.
        /// </summary>
        private async Task Answer(HttpContext context)
        {
            var parameters = context.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString());
            if (AuthenticationHeaderValue.TryParse(context.Request.Headers.Authorization, out var authorization) && authorization.Scheme == "Basic")
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Parameter ?? "")).Split(':', 2);
                parameters["username"] = credentials[0];
                parameters["token"] = credentials.Length > 1 ? credentials[1] : "";
            }
            if (context.Request.HasFormContentType)
            {
                foreach (var field in await context.Request.ReadFormAsync())
                {
                    parameters[field.Key] = field.Value.ToString();
                }
            }

            object answer;
            string body;
            lock (Store)
            {
                try
                {
                    answer = _servlet.Answer(new Request(parameters));
                }
                catch (Exception exception)
                {
                    var fault = exception as Fault ?? new Fault(Fault.Error, exception.Message);
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    answer = new BadRequestResponseDto { Cause = "XS_" + fault.Cause, Message = fault.Message };
                }
                body = answer == null || answer is DocumentDownload ? "" : JsonSerializer.Serialize(answer, answer.GetType(), Json);
            }

            if (answer is DocumentDownload download)
            {
                new FileExtensionContentTypeProvider().TryGetContentType(download.Name, out var contentType);
                context.Response.ContentType = contentType ?? "application/octet-stream";
                context.Response.Headers.ContentDisposition = $"attachment; filename=\"{download.Name}\"";
                await context.Response.Body.WriteAsync(download.Content);
                return;
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(body);
        }

        private static X509Certificate2 CreateCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + DemoHost, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName(DemoHost);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        }
    }

    /// <summary>The raw bytes of a document the app downloads.</summary>
    internal record DocumentDownload(string Name, byte[] Content);

    /// <summary>A refusal, answered with HTTP 400 and the cause the app reads.</summary>
    internal class Fault : Exception
    {
        public const int WrongLogin = 1;
        public const int Error = 2;
        public const int LimitOfAccessReached = 4;
        public const int SessionExpired = 700;

        public int Cause { get; }

        public Fault(int cause, string message) : base(message)
        {
            Cause = cause;
        }
    }

    /// <summary>
    /// Dates as wall-clock time: an offset the app writes is dropped, and none is written back.
    /// With a day given, the data file's "+N HH:mm" means N days from that day at that time.
    /// </summary>
    internal class WallClockConverter : JsonConverter<DateTime>
    {
        private readonly DateTime? _today;

        public WallClockConverter(DateTime? today)
        {
            _today = today;
        }

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var text = reader.GetString();
            var relative = Regex.Match(text, @"^([+-]?\d+)(?: (\d\d:\d\d))?$");
            if (_today != null && relative.Success)
            {
                var time = relative.Groups[2].Success ? TimeSpan.Parse(relative.Groups[2].Value, CultureInfo.InvariantCulture) : TimeSpan.Zero;
                return _today.Value.AddDays(int.Parse(relative.Groups[1].Value, CultureInfo.InvariantCulture)) + time;
            }
            return DateTime.Parse(Regex.Replace(text, @"(Z|[+-]\d\d:\d\d)$", ""), CultureInfo.InvariantCulture);
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>One request's parameters, with the readers the actions need.</summary>
    internal class Request
    {
        private readonly Dictionary<string, string> _parameters;

        public Request(Dictionary<string, string> parameters)
        {
            _parameters = parameters;
        }

        public string this[string name] => _parameters.TryGetValue(name, out var value) ? value : null;

        public int Int(string name) => int.TryParse(this[name], out var value) ? value : 0;

        public DateTime? Date(string name) => this[name] == null ? null : DateTime.Parse(this[name], CultureInfo.InvariantCulture);

        public T Json<T>(string name) => string.IsNullOrEmpty(this[name]) ? default : JsonSerializer.Deserialize<T>(this[name], ReplacementServer.Json);
    }
}
