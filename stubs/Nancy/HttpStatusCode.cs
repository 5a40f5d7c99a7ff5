// Stand-in for Nancy: only what this project calls.
namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        BadRequest = 400,
        NotFound = 404,
        ExpectationFailed = 417,
        InternalServerError = 500
    }
}
