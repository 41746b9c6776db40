/*
 * Lets a client open an external web link and read the configured data path. Requests are checked
 * and turned into status results instead of thrown errors.
 */
using PriraRen.Server.Config;
using PriraRen.Server.Tools;
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SystemController : ControllerBase
    {
        public sealed record OpenExternalUrlRequest(string Url, string ErrorMessage);

        private const string DefaultOpenExternalUrlErrorMessage = "Externer Link konnte nicht geöffnet werden.";

        private static IActionResult TryOpenUrl(string url, string errorMessage)
        {
            try
            {
                var trimmed = url.Trim();
                if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri)
                    || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
                {
                    return new BadRequestObjectResult("Ungültige URL.");
                }

                // OriginalString keeps the trimmed text as sent instead of Uri's normalised form.
                FileHelper.OpenUrl(uri.OriginalString);
                return new OkResult();
            }
            catch (Exception)
            {
                return new ObjectResult(errorMessage) { StatusCode = StatusCodes.Status500InternalServerError };
            }
        }

        [HttpPost]
        [Route("openExternalUrl")]
        public Task<IActionResult> OpenExternalUrl([FromBody] OpenExternalUrlRequest? request)
        {
            var url = request?.Url;
            var errorMessage = request?.ErrorMessage;

            // A null body, a missing Url or a blank Url all lead to 400 here.
            if (string.IsNullOrWhiteSpace(url))
            {
                return Task.FromResult<IActionResult>(BadRequest("URL fehlt."));
            }

            // A blank ErrorMessage falls back to the default German text.
            return Task.FromResult(TryOpenUrl(url, string.IsNullOrWhiteSpace(errorMessage) ? DefaultOpenExternalUrlErrorMessage : errorMessage));
        }

        [HttpGet]
        [Route("getDataPath")]
        public Task<string> GetDataPath()
        {
            return Task.FromResult(FzConfig.DataPath);
        }
    }
}
