/*
 * Maps exceptions thrown by MVC actions to HTTP responses, checking types in order: a
 * ClientException becomes a 400 with a ClientExceptionDto body, an InvalidTokenException becomes a
 * 410, and anything else becomes a 500. Assigning context.Result replaces the response the action
 * would have produced.
 */
using PriraRen.Server.Exceptions;
using PriraRen.Server.Dto;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;

namespace PriraRen.Server
{
    public class ExceptionFilter : IExceptionFilter
  {
    /// <summary>
    /// Written to only in the 500 branch, so client and token errors leave no log entry.
    /// </summary>
    private readonly ILogger<ExceptionFilter> _logger;

    public ExceptionFilter(IWebHostEnvironment hostingEnvironment,
        IModelMetadataProvider modelMetadataProvider, ILogger<ExceptionFilter> logger)
        {
            _logger = logger;
        }

        public void OnException(ExceptionContext context)
        {
            // Expected client errors become a 400 carrying message, type and dismissable flag, and
            // are not logged.
            if (context.Exception is ClientException clientException)
            {
                // If one exception type derives from the other, only the first matching branch
                // runs.
                context.Result = new BadRequestObjectResult(new ClientExceptionDto
                {
                    Message = clientException.Message,
                    Type = clientException.Type,
                    Dismissable = clientException.Dismissable
                });
            }
            else if (context.Exception is InvalidTokenException)
            {
                // Token failures answer 410 Gone with the exception's ToString text, stack trace
                // included, and are not logged.
                context.Result = new ContentResult
                {
                    Content = context.Exception.ToString(),
                    StatusCode = StatusCodes.Status410Gone
                };
            }
            else
            {
                // Every other exception answers 500 with the full exception text and is logged as
                // an error.
                context.Result = new ContentResult
                {
                    Content = context.Exception.ToString(),
                    StatusCode = StatusCodes.Status500InternalServerError
                };
                _logger.LogError(context.Exception, "Exception");
            }
        }
    }
}
