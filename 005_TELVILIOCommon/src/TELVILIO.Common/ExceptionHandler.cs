/*
 * Web API exception-handler base that splits IExceptionHandler.HandleAsync into steps that can be
 * overridden. HandleAsync asks ShouldHandle, which returns true here, and if allowed calls
 * HandleAsyncCore. HandleAsyncCore runs the synchronous Handle and returns a completed task.
 * Handle is empty here, so a subclass must override it to set context.Result.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.ExceptionHandling;

namespace TELVILIO.Common.Handlers
{
    public class ExceptionHandler : IExceptionHandler
    {
        public virtual Task HandleAsync(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            if (!ShouldHandle(context))
            {
                return Task.FromResult(0);
            }
            return HandleAsyncCore(context, cancellationToken);
        }

        public virtual Task HandleAsyncCore(ExceptionHandlerContext context, CancellationToken cancellationToken)
        {
            Handle(context);
            return Task.FromResult(0);
        }

        public virtual void Handle(ExceptionHandlerContext context)
        {

        }

        public virtual bool ShouldHandle(ExceptionHandlerContext context)
        {
            return true;
        }
    }
}
