/*
 * OWIN middleware that currently just passes each request to the next component; the two helpers
 * read a request or response body into a string.
 */
using Microsoft.Owin;
using System;
using System.IO;
using System.Threading.Tasks;
using TELVILIO.Common.Handlers;
using Hangfire.Storage;

namespace TELVILIO.API.Custom
{
    public class LoggingMiddleware : Microsoft.Owin.OwinMiddleware
    {
        public LoggingMiddleware(OwinMiddleware next) : base(next)
        {
        }

        public override async Task Invoke(IOwinContext context)
        {
            await Next.Invoke(context);
        }
        private async Task<string> ReadBodyFromRequest(IOwinRequest request)
        {
            string content = await new StreamReader(request.Body).ReadToEndAsync();
            // The request stream is rewound after reading so that later components can read the
            // body again; this needs a seekable stream.
            request.Body.Position = 0L; // Reset the stream for other components
            return content;
        }
        /// <summary>
        /// Any failure while reading the response stream, for example on a stream that cannot be
        /// read, yields null instead of throwing.
        /// </summary>
        private async Task<string> ReadBodyFromResponse(IOwinResponse response)
        {
            try
            {
                string content = await new StreamReader(response.Body).ReadToEndAsync();
                return content;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
