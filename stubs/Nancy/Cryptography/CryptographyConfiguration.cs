// Stand-in for Nancy: only what this project calls. Kept only, for the diagnostics configuration.
namespace Nancy.Cryptography
{
    public class CryptographyConfiguration
    {
        public static CryptographyConfiguration Default { get; } = new CryptographyConfiguration();
        public static CryptographyConfiguration NoEncryption { get; } = new CryptographyConfiguration();
    }
}
