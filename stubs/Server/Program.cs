// Stand-in for the app's server: its command line. Options: --urls <http addresses> (default
// http://127.0.0.1:8085), --tls (also https on 443 as cloud.example).
using System;
using Server;

var urls = "http://127.0.0.1:8085";
var tls = false;
for (var i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--urls": urls = args[++i]; break;
        case "--tls": tls = true; break;
    }
}

using var server = ReplacementServer.Start(urls, tls: tls);
Console.WriteLine($"Server listening on {server.BaseUrl}{ReplacementServer.ServletPath}");
if (server.CertificateFile != null)
{
    Console.WriteLine($"Also https://{ReplacementServer.DemoHost}; its certificate, for SSL_CERT_FILE: {server.CertificateFile}");
}
await server.WaitForShutdownAsync();
