/*
 * Exposes a REST API for news items. One endpoint is open and lists published items for a
 * platform. Every other endpoint carries RenvodorAuthorize. Apart from the isAdmin check, each one
 * rejects any user that NewsService.IsNewsAdmin does not accept; that user is read from
 * HttpContext.Items["User"]. Every action hands storage and state changes to NewsService, then
 * maps the returned NewsItem entities through MapToDto or MapToDtoWithHistory. As a result,
 * content passes through NewsContentJson.Normalize both when it is written and when it is
 * returned. Missing items become 404, failed admin checks become Forbid, and the outcomes are
 * logged with the acting user's name.
 */
using System.Text.Json;
using PriraRen.Data;
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;

namespace PriraRen.Server.Controllers
{
    /// <summary>
    /// The [controller] token resolves to News, so every route below starts with api/News.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class NewsController : ControllerBase
    {
        /// <summary>
        /// Used only in log messages, to fill the user slot when no user could be resolved.
        /// </summary>
        private const string UnknownUser = "unknown";
        private readonly ILogger<NewsController> _logger;
        private readonly NewsService _newsService;

        /// <summary>
        /// Both dependencies come from dependency injection; the controller keeps no state of its
        /// own between requests.
        /// </summary>
        public NewsController(ILogger<NewsController> logger, NewsService newsService)
        {
            _logger = logger;
            _newsService = newsService;
        }

        /// <summary>
        /// This is the only action with no authorization attribute and no admin check. The platform
        /// defaults to "web" when the query omits it, so GET api/News/published behaves like GET
        /// api/News/published?platform=web.
        /// </summary>
        [HttpGet("published")]
        public async Task<ActionResult<List<NewsItemDto>>> GetPublishedNews([FromQuery] string platform = "web")
        {
            _logger.LogInformation("Fetching published news for platform '{Platform}'", platform);
            var news = await _newsService.GetPublishedNewsAsync(platform);
            _logger.LogInformation("Returning {Count} published news items for platform '{Platform}'", news.Count, platform);
            // Each item goes through MapToDto, so the returned content is normalized even though
            // the service returns entities.
            return Ok(news.Select(MapToDto).ToList());
        }

        [HttpGet("isAdmin")]
        [RenvodorAuthorize]
        public ActionResult<bool> IsAdmin()
        {
            // If the Items entry is missing, or holds something other than a Benutzer, the as cast
            // yields null.
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null)
            {
                _logger.LogWarning("IsAdmin check failed: no authenticated user");
                // Answers 200 with false instead of an error status, so a missing user looks the
                // same to the caller as a non-admin.
                return Ok(false);
            }
            var isAdmin = _newsService.IsNewsAdmin(user.Benutzername);
            _logger.LogDebug("IsAdmin check for user '{User}': {IsAdmin}", user.Benutzername, isAdmin);
            return Ok(isAdmin);
        }

        [HttpGet("all")]
        [RenvodorAuthorize]
        public async Task<ActionResult<List<NewsItemDto>>> GetAllNews()
        {
            var user = HttpContext.Items["User"] as Benutzer;
            // The null test comes first, so IsNewsAdmin is never called with a missing user. The
            // same guard is repeated in every admin action below, so a change to the admin rule
            // has to be made in each copy.
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized access to GetAllNews by user '{User}'", user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            var news = await _newsService.GetAllNewsAsync();
            _logger.LogInformation("Admin '{User}' fetched all news ({Count} items)", user.Benutzername, news.Count);
            return Ok(news.Select(MapToDto).ToList());
        }

        /// <summary>
        /// Literal routes such as published, all and isAdmin take precedence over this {id}
        /// template. CreateNews also names this action when it builds its Location header.
        /// </summary>
        [HttpGet("{id}")]
        [RenvodorAuthorize]
        public async Task<ActionResult<NewsItemDto>> GetNewsById(int id)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized access to GetNewsById({Id}) by user '{User}'", id, user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            var news = await _newsService.GetNewsByIdAsync(id);
            if (news == null)
            {
                _logger.LogWarning("News item {Id} not found (requested by '{User}')", id, user.Benutzername);
                return NotFound();
            }
            return Ok(MapToDto(news));
        }

        [HttpGet("{id}/history")]
        [RenvodorAuthorize]
        public async Task<ActionResult<NewsItemWithHistoryDto>> GetNewsWithHistory(int id)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized access to GetNewsWithHistory({Id}) by user '{User}'", id, user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            var news = await _newsService.GetNewsWithHistoryAsync(id);
            if (news == null)
            {
                _logger.LogWarning("News item {Id} with history not found (requested by '{User}')", id, user.Benutzername);
                return NotFound();
            }
            // If History is null, the log reports 0 entries.
            _logger.LogInformation("Admin '{User}' fetched news {Id} with {HistoryCount} history entries", user.Benutzername, id, news.History?.Count ?? 0);
            return Ok(MapToDtoWithHistory(news));
        }

        [HttpPost]
        [RenvodorAuthorize]
        public async Task<ActionResult<NewsItemDto>> CreateNews([FromBody] CreateNewsRequest request)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized attempt to create news by user '{User}'", user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            _logger.LogInformation("Admin '{User}' creating news: '{Title}' (platform: {Platform})", user.Benutzername, request.Title, request.Platform);
            // Content is normalized before it reaches the service, and the acting user's name is
            // passed as the creator.
            var news = await _newsService.CreateNewsAsync(request.Title, NewsContentJson.Normalize(request.Content), request.Platform, user.Benutzername);
            _logger.LogInformation("News item created with ID {Id} by '{User}'", news.Id, user.Benutzername);
            // Answers 201 with a Location header built from the GetNewsById route. For example, a
            // new id of 7 gives a location ending in api/News/7.
            return CreatedAtAction(nameof(GetNewsById), new { id = news.Id }, MapToDto(news));
        }

        [HttpPut("{id}")]
        [RenvodorAuthorize]
        public async Task<ActionResult<NewsItemDto>> UpdateNews(int id, [FromBody] UpdateNewsRequest request)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized attempt to update news {Id} by user '{User}'", id, user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            _logger.LogInformation("Admin '{User}' updating news {Id}: '{Title}' (platform: {Platform})", user.Benutzername, id, request.Title, request.Platform);
            // The service returns null when no item has this id, which becomes a 404 below.
            var news = await _newsService.UpdateNewsAsync(id, request.Title, NewsContentJson.Normalize(request.Content), request.Platform, user.Benutzername);
            if (news == null)
            {
                _logger.LogWarning("Update failed: news item {Id} not found", id);
                return NotFound();
            }
            return Ok(MapToDto(news));
        }

        [HttpPost("{id}/publish")]
        [RenvodorAuthorize]
        public async Task<ActionResult> PublishNews(int id)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized attempt to publish news {Id} by user '{User}'", id, user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            // The service reports a missing item as false. The acting user's name is passed along
            // with the id.
            var success = await _newsService.PublishNewsAsync(id, user.Benutzername);
            if (!success)
            {
                _logger.LogWarning("Publish failed: news item {Id} not found", id);
                return NotFound();
            }
            _logger.LogInformation("News item {Id} published by '{User}'", id, user.Benutzername);
            return Ok();
        }

        [HttpPost("{id}/unpublish")]
        [RenvodorAuthorize]
        public async Task<ActionResult> UnpublishNews(int id)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized attempt to unpublish news {Id} by user '{User}'", id, user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            var success = await _newsService.UnpublishNewsAsync(id, user.Benutzername);
            if (!success)
            {
                _logger.LogWarning("Unpublish failed: news item {Id} not found", id);
                return NotFound();
            }
            _logger.LogInformation("News item {Id} unpublished by '{User}'", id, user.Benutzername);
            return Ok();
        }

        [HttpPost("{id}/deactivate")]
        [RenvodorAuthorize]
        public async Task<ActionResult> DeactivateNews(int id)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized attempt to deactivate news {Id} by user '{User}'", id, user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            // Deactivation is a separate service call from unpublish and delete; the controller
            // only turns a false result into 404.
            var success = await _newsService.DeactivateNewsAsync(id, user.Benutzername);
            if (!success)
            {
                _logger.LogWarning("Deactivate failed: news item {Id} not found", id);
                return NotFound();
            }
            _logger.LogInformation("News item {Id} deactivated by '{User}'", id, user.Benutzername);
            return Ok();
        }

        [HttpDelete("{id}")]
        [RenvodorAuthorize]
        public async Task<ActionResult> DeleteNews(int id)
        {
            var user = HttpContext.Items["User"] as Benutzer;
            if (user == null || !_newsService.IsNewsAdmin(user.Benutzername))
            {
                _logger.LogWarning("Unauthorized attempt to delete news {Id} by user '{User}'", id, user?.Benutzername ?? UnknownUser);
                return Forbid();
            }
            // Logged before the service call, so the attempt is recorded even if the call throws.
            _logger.LogInformation("Admin '{User}' permanently deleting news {Id}", user.Benutzername, id);
            // Unlike the publish, unpublish, deactivate and update calls, this one passes no user
            // name to the service.
            var success = await _newsService.DeleteNewsAsync(id);
            if (!success)
            {
                _logger.LogWarning("Delete failed: news item {Id} not found", id);
                return NotFound();
            }
            _logger.LogInformation("News item {Id} permanently deleted by '{User}'", id, user.Benutzername);
            return Ok();
        }

        /// <summary>
        /// Copies every entity field one to one except Content. Content is normalized on the way
        /// out, so clients receive the form Normalize produces, whatever form was stored.
        /// </summary>
        private static NewsItemDto MapToDto(NewsItem news)
        {
            return new NewsItemDto
            {
                Id = news.Id,
                Title = news.Title,
                Content = NewsContentJson.Normalize(news.Content),
                Platform = news.Platform,
                Version = news.Version,
                CreatedAt = news.CreatedAt,
                UpdatedAt = news.UpdatedAt,
                CreatedBy = news.CreatedBy,
                UpdatedBy = news.UpdatedBy,
                IsActive = news.IsActive,
                IsPublished = news.IsPublished
            };
        }

        /// <summary>
        /// Uses the same field mapping as MapToDto and adds the History collection. Each history
        /// entry's content is normalized the same way, and entries keep the order in which the
        /// entity holds them.
        /// </summary>
        private static NewsItemWithHistoryDto MapToDtoWithHistory(NewsItem news)
        {
            return new NewsItemWithHistoryDto
            {
                Id = news.Id,
                Title = news.Title,
                Content = NewsContentJson.Normalize(news.Content),
                Platform = news.Platform,
                Version = news.Version,
                CreatedAt = news.CreatedAt,
                UpdatedAt = news.UpdatedAt,
                CreatedBy = news.CreatedBy,
                UpdatedBy = news.UpdatedBy,
                IsActive = news.IsActive,
                IsPublished = news.IsPublished,
                History = news.History.Select(h => new NewsItemHistoryDto
                {
                    Id = h.Id,
                    Title = h.Title,
                    Content = NewsContentJson.Normalize(h.Content),
                    Platform = h.Platform,
                    Version = h.Version,
                    ArchivedAt = h.ArchivedAt,
                    ArchivedBy = h.ArchivedBy,
                    OriginalCreatedAt = h.OriginalCreatedAt,
                    OriginalCreatedBy = h.OriginalCreatedBy
                }).ToList()
            };
        }
    }

    /// <summary>
    /// Adds archived versions to the normal DTO. History starts as an empty list, so a fresh
    /// instance serializes with an empty array instead of null.
    /// </summary>
    public class NewsItemWithHistoryDto : NewsItemDto
    {
        public List<NewsItemHistoryDto> History { get; set; } = new();
    }
}
