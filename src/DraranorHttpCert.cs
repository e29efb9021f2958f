using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

/// <summary>
/// The certificate policy for the game's web requests, installed once before the first request:
/// TLS 1.2 or later, and only a server certificate whose chain and name check out is accepted.
/// </summary>
public static class DraranorHttpCert
{
    static bool installed = false;

    public static void Init()
    {
        if (installed)
        {
            return;
        }
        installed = true;

        // The game's requests are HttpWebRequests (DraranorHttp), which still read these settings.
#pragma warning disable SYSLIB0014
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
        ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
#pragma warning restore SYSLIB0014
    }

    static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
        return errors == SslPolicyErrors.None;
    }
}
