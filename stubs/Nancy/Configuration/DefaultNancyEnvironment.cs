// Stand-in for Nancy: only what this project calls. Kept only: no setting added here is read.
namespace Nancy.Configuration
{
    public class DefaultNancyEnvironment : INancyEnvironment
    {
        /// <summary>
        /// This stub discards the value, unlike Nancy, which stores it.
        /// </summary>
        public void AddValue<T>(T value)
        {
        }
    }
}
