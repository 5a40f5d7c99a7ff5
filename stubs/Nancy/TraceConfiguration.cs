// Stand-in for Nancy: only what this project calls. Kept only: error traces are not rendered.
namespace Nancy
{
    public class TraceConfiguration
    {
        /// <summary>
        /// This stub keeps neither flag, unlike Nancy.
        /// </summary>
        public TraceConfiguration(bool enabled, bool displayErrorTraces)
        {
        }
    }
}
