using System.Security.Cryptography.X509Certificates;

namespace Ixledex.CashRegisterComm
{
    public static class CertificateHelper
    {
        /// <summary>
        /// True when certificate chains up to issuer; the issuer need not be trusted by the
        /// machine. A certificate is not its own issuer here.
        /// </summary>
        public static bool ValidateByIssuer(X509Certificate2 issuer, X509Certificate2 certificate)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                chain.ChainPolicy.ExtraStore.Add(issuer);
                // Build succeeds for a chain to any root, so its last element must be the issuer.
                if (!chain.Build(certificate) || chain.ChainElements.Count < 2)
                    return false;
                return chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint == issuer.Thumbprint;
            }
        }
    }
}
