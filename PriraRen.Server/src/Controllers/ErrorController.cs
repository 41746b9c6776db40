/*
 * Receives client error reports posted to api/Error/send and writes each one to the server log.
 * ErrorObject defines the request body and is also exported as a TypeScript interface, in which
 * the stack is optional.
 */
using Microsoft.AspNetCore.Mvc;
using TypeGen.Core.TypeAnnotations;
using Microsoft.Extensions.Logging;

namespace PriraRen.Server.Controllers {
    [ExportTsInterface]
    public class ErrorObject {
        /// <summary>
        /// Both properties default to empty strings, so a report sent without a stack logs an empty
        /// stack text.
        /// </summary>
        public string Message { get; set; } = string.Empty;
        [TsOptional]
        public string Stack { get; set; } = string.Empty;
    }

    [Route("api/[controller]")]
    [ApiController]
    public class ErrorController: ControllerBase {
        private readonly ILogger<ErrorController> _logger;

        public ErrorController(ILogger<ErrorController> logger) {
            _logger = logger;
        }
            
        [HttpPost]
        [Route("send")]
        public void Send([FromBody] ErrorObject error) {
            // Each report is written at error level as one line, with the message first and the
            // stack after it.
            _logger.LogError("message: " + error.Message + ", stack: " + error.Stack);
        }
    }
}
