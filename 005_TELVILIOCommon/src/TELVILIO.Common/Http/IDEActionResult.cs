/*
 * Wraps a value and an HTTP status as a Web API action result; when run, it builds the response
 * through the request's content negotiation.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace TELVILIO.Common.Http
{
    public class IDEActionResult<T> : IHttpActionResult
    {
        private readonly HttpRequestMessage request;
        private readonly T value;
        private readonly HttpStatusCode statusCode;

        public IDEActionResult(HttpRequestMessage request, T value, HttpStatusCode statusCode)
        {
            this.request = request;
            this.value = value;
            this.statusCode = statusCode;
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Building the response is synchronous, so the result is wrapped in a finished task
            // and the cancellation token is not checked.
            return Task.FromResult(request.CreateResponse(statusCode, value));
        }
    }
}
