/*
 * Newtonsoft JsonSerializer subclass that adds nothing and keeps the default settings.
 */
using Newtonsoft.Json;

namespace Common.Support.JsonConversion
{
    public class CustomJsonSerializer : JsonSerializer
    {
    }
}
