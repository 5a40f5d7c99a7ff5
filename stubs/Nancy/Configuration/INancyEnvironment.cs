// Stand-in for Nancy: only what this project calls.
namespace Nancy.Configuration
{
    public interface INancyEnvironment
    {
        void AddValue<T>(T value);
    }
}
