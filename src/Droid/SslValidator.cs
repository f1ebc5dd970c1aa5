using System.Net;

namespace JalvaLix.Droid
{
    /// <summary>
    /// Accepts every server certificate, for servers with self-signed certificates.
    /// </summary>
    public static class SslValidator
    {
        public static void OverrideValidation()
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }
    }
}
