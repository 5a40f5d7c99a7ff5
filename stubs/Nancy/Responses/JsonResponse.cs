// Stand-in for Nancy: only what this project calls.
using Nancy.Configuration;

namespace Nancy.Responses
{
    public class JsonResponse<TModel> : Response
    {
        public JsonResponse(TModel model, DefaultJsonSerializer serializer, INancyEnvironment environment)
        {
            ContentType = "application/json; charset=utf-8";
            Contents = stream => serializer.Serialize(model, stream);
        }
    }
}
