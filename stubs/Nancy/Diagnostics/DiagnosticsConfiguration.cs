// Stand-in for Nancy: only what this project calls. Kept only: Nancy's diagnostics dashboard is not rebuilt.
using Nancy.Cryptography;

namespace Nancy.Diagnostics
{
    public class DiagnosticsConfiguration
    {
        /// <summary>
        /// This stub keeps none of these settings, unlike Nancy.
        /// </summary>
        public DiagnosticsConfiguration(bool enabled, string password, string path, string cookieName, int slidingTimeout, CryptographyConfiguration cryptographyConfiguration)
        {
        }
    }
}
