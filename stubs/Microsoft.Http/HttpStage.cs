// Stand-in for Microsoft.Http.HttpStage (WCF REST Starter Kit, not served on NuGet): a step that
// HttpClient runs before a request is sent and after its response arrives.
namespace Microsoft.Http
{
    public abstract class HttpStage
    {
        /// <summary>
        /// Sees the request before it is sent; a response set here is used instead of sending it.
        /// The state is handed back to ProcessResponse.
        /// </summary>
        protected internal abstract void ProcessRequestAndTryGetResponse(HttpRequestMessage request, out HttpResponseMessage response, out object state);

        protected internal abstract void ProcessResponse(HttpResponseMessage response, object state);
    }
}
