// Stand-in for Nancy: only what this project calls.
using System.IO;
using System.Text;
using Nancy.Configuration;
using Newtonsoft.Json;

namespace Nancy.Responses
{
    public class DefaultJsonSerializer
    {
        /// <summary>
        /// The environment is ignored, whereas Nancy reads JSON settings such as camel casing from
        /// it.
        /// </summary>
        public DefaultJsonSerializer(INancyEnvironment environment)
        {
        }

        public void Serialize<TModel>(TModel model, Stream outputStream)
        {
            using (var writer = new StreamWriter(outputStream, new UTF8Encoding(false), 1024, true))
            {
                JsonSerializer.CreateDefault().Serialize(writer, model);
            }
        }
    }
}
