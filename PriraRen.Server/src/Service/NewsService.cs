using Microsoft.EntityFrameworkCore;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Controllers;
using PriraRen.Server.Config;

namespace PriraRen.Server.Service;

/// <summary>
/// Service for managing news items
/// Handles CRUD operations for news with version history
/// </summary>
public class NewsService
{
    private readonly ILogger<NewsService> _logger;
    private readonly IApplicationDbContext _context;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly List<string> _adminUsers;

    public NewsService(
        ILogger<NewsService> logger,
        IApplicationDbContext context,
        IConfiguration configuration,
        IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _context = context;
        _httpClientFactory = httpClientFactory;
        _adminUsers = AdminUsersConfiguration.GetConfiguredAdminUsers(configuration).ToList();

        _logger.LogInformation("NewsService initialized with {AdminCount} configured admin users, UseNewsWebApi={UseNewsWebApi}",
            _adminUsers.Count, FzConfig.UseNewsWebApi);
    }

    /// <summary>
    /// Check if user is a news admin
    /// </summary>
    public bool IsNewsAdmin(string username)
    {
        return AdminUsersConfiguration.IsAdminUser(_adminUsers, username);
    }

    /// <summary>
    /// Get published news items for a platform
    /// Returns only active and published items ordered by creation date (newest first)
    /// If the desktop client is using the web API (for local testing), requests are proxied to the news web API
    /// </summary>
    /// <param name="platform">Target platform: "web", "desktop", or "all"</param>
    public async Task<List<NewsItem>> GetPublishedNewsAsync(string platform)
    {
        // A null platform falls back to "web"; the value is lower-cased so matching against stored
        // platform values ignores case, and items stored for "all" match every platform.
        var normalizedPlatform = platform?.ToLowerInvariant() ?? "web";

        // Check if we should proxy to the web API (for local testing)
        if (FzConfig.UseNewsWebApi && normalizedPlatform == "desktop")
        {
            _logger.LogDebug("Fetching published news from web API for desktop");
            return await FetchPublishedNewsFromWebApiAsync();
        }

        _logger.LogDebug("Fetching published news from local database for platform '{Platform}'", normalizedPlatform);

        var newsItems = await _context.NewsItems
            .AsNoTracking()
            .Where(n => n.IsPublished && n.IsActive)
            .Where(n => n.Platform == "all" || n.Platform == normalizedPlatform)
            .OrderByDescending(n => n.CreatedAt)
            .ToListAsync();

        _logger.LogDebug("Found {Count} published news items for platform '{Platform}'", newsItems.Count, normalizedPlatform);

        return newsItems;
    }

    /// <summary>
    /// Fetch published news from the news Web API
    /// Used for local testing when desktop should show live news data
    /// </summary>
    private async Task<List<NewsItem>> FetchPublishedNewsFromWebApiAsync()
    {
        try
        {
            // A fresh client from the factory per call, so setting Timeout below affects only this
            // request.
            var httpClient = _httpClientFactory.CreateClient();
            // The timeout surfaces as an exception, which the catch below turns into an empty
            // list.
            httpClient.Timeout = TimeSpan.FromSeconds(20);

            // Request desktop platform news from the dedicated news web API
            var url = $"{FzConfig.PriraRenWebNewsApi}published?platform=desktop";
            _logger.LogDebug("Sending GET request to {Url}", url);

            var response = await httpClient.GetAsync(url);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogWarning("Failed to fetch published news from web API. Status: {StatusCode}", response.StatusCode);
                // Every failure path returns an empty list rather than throwing, so callers cannot
                // tell "no news" from "service unreachable".
                return new List<NewsItem>();
            }

            var json = await response.Content.ReadAsStringAsync();

            if (string.IsNullOrWhiteSpace(json))
            {
                _logger.LogWarning("Web API returned empty response for published news");
                return new List<NewsItem>();
            }

            // Deserialize from camelCase JSON to NewsItemDto, then map to NewsItem
            var dtos = System.Text.Json.JsonSerializer.Deserialize<List<NewsItemDto>>(
                json,
                new System.Text.Json.JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

            // A JSON body of "null" deserializes to null and is treated like an empty list.
            var newsItems = dtos?.Select(MapFromDto).ToList() ?? new List<NewsItem>();

            _logger.LogDebug("Fetched {Count} published news items from web API", newsItems.Count);

            return newsItems;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error fetching published news from web API");
            // Catches all exceptions, including malformed JSON and network errors, so the desktop
            // news view degrades to empty instead of failing.
            return new List<NewsItem>(); // Graceful fallback
        }
    }

    /// <summary>
    /// Map NewsItemDto to NewsItem entity
    /// Used when fetching from web API (which returns DTOs)
    /// </summary>
    private static NewsItem MapFromDto(NewsItemDto dto)
    {
        // Content is normalized here because remote data bypasses the local create and update
        // paths; a missing CreatedBy becomes an empty string.
        return new NewsItem
        {
            Id = dto.Id,
            Title = dto.Title,
            Content = NewsContentJson.Normalize(dto.Content),
            Platform = dto.Platform,
            Version = dto.Version,
            CreatedAt = dto.CreatedAt,
            CreatedBy = dto.CreatedBy ?? string.Empty,
            UpdatedAt = dto.UpdatedAt,
            UpdatedBy = dto.UpdatedBy,
            IsPublished = dto.IsPublished,
            IsActive = dto.IsActive
        };
    }

    /// <summary>
    /// Get all news items (published and unpublished, active and inactive) for admin management
    /// </summary>
    public async Task<List<NewsItem>> GetAllNewsAsync()
    {
        var newsItems = await _context.NewsItems
            .AsNoTracking()
            .OrderByDescending(n => n.CreatedAt)
            .ToListAsync();

        _logger.LogDebug("Fetched all {Count} news items from database", newsItems.Count);
        return newsItems;
    }

    /// <summary>
    /// Get news item by ID
    /// </summary>
    public async Task<NewsItem?> GetNewsByIdAsync(int id)
    {
        var newsItem = await _context.NewsItems
            .AsNoTracking()
            .FirstOrDefaultAsync(n => n.Id == id);

        if (newsItem == null)
        {
            _logger.LogDebug("News item {Id} not found", id);
        }

        return newsItem;
    }

    /// <summary>
    /// Get news item by ID with full history
    /// </summary>
    public async Task<NewsItem?> GetNewsWithHistoryAsync(int id)
    {
        // The filtered Include returns the history newest first, matching GetNewsHistoryAsync.
        var newsItem = await _context.NewsItems
            .AsNoTracking()
            .Include(n => n.History.OrderByDescending(h => h.ArchivedAt))
            .FirstOrDefaultAsync(n => n.Id == id);

        if (newsItem == null)
        {
            _logger.LogDebug("News item {Id} with history not found", id);
        }
        else
        {
            _logger.LogDebug("Fetched news item {Id} with {HistoryCount} history entries", id, newsItem.History?.Count ?? 0);
        }

        return newsItem;
    }

    /// <summary>
    /// Create new news item
    /// </summary>
    public async Task<NewsItem> CreateNewsAsync(string title, string contentJson, string platform, string createdBy)
    {
        // The version is a UTC timestamp at one-second resolution, e.g. 14:05:09 on 3 March 2025
        // gives "2025-03-03-140509"; two saves within the same second get the same version.
        var version = DateTime.UtcNow.ToString("yyyy-MM-dd-HHmmss");

        // New items start active but unpublished, so they stay invisible to GetPublishedNewsAsync
        // until PublishNewsAsync is called.
        var newsItem = new NewsItem
        {
            Title = title,
            Content = contentJson,
            Platform = platform,
            Version = version,
            CreatedAt = DateTime.UtcNow,
            CreatedBy = createdBy,
            IsActive = true,
            IsPublished = false // Must be explicitly published
        };

        _context.Add(newsItem);
        await _context.SaveChangesAsync();

        _logger.LogInformation("News item created by {CreatedBy}: {Title} (ID: {Id})", createdBy, title, newsItem.Id);
        return newsItem;
    }

    /// <summary>
    /// Update news item and create history snapshot
    /// </summary>
    public async Task<NewsItem?> UpdateNewsAsync(int id, string title, string contentJson, string platform, string updatedBy)
    {
        // Loaded with tracking, unlike the read methods, because the entity is modified and saved
        // below.
        var newsItem = await _context.NewsItems
            .FirstOrDefaultAsync(n => n.Id == id);

        if (newsItem == null)
        {
            _logger.LogWarning("Cannot update news item {Id}: not found", id);
            return null;
        }

        // Create history entry with old values
        var history = new NewsItemHistory
        {
            NewsItemId = newsItem.Id,
            Title = newsItem.Title,
            Content = newsItem.Content,
            Platform = newsItem.Platform,
            Version = newsItem.Version,
            ArchivedAt = DateTime.UtcNow,
            ArchivedBy = updatedBy,
            OriginalCreatedAt = newsItem.CreatedAt,
            OriginalCreatedBy = newsItem.CreatedBy
        };

        // The history row and the changed item are saved in one SaveChangesAsync call, so both are
        // stored or neither is.
        _context.Add(history);

        // Update news item with new values
        newsItem.Title = title;
        newsItem.Content = contentJson;
        newsItem.Platform = platform;
        // Only content edits get a new version; publish, unpublish and deactivate change UpdatedAt
        // and UpdatedBy but keep the version and write no history.
        newsItem.Version = DateTime.UtcNow.ToString("yyyy-MM-dd-HHmmss");
        newsItem.UpdatedAt = DateTime.UtcNow;
        newsItem.UpdatedBy = updatedBy;

        _context.Update(newsItem);
        await _context.SaveChangesAsync();

        _logger.LogInformation("News item updated by {UpdatedBy}: {Title} (ID: {Id})", updatedBy, title, id);
        return newsItem;
    }

    /// <summary>
    /// Publish news item (make it visible to users)
    /// </summary>
    public async Task<bool> PublishNewsAsync(int id, string publishedBy)
    {
        var newsItem = await _context.NewsItems
            .FirstOrDefaultAsync(n => n.Id == id);

        if (newsItem == null)
        {
            _logger.LogWarning("Cannot publish news item {Id}: not found", id);
            return false;
        }

        // Publishing does not touch IsActive, so a deactivated item stays hidden even when
        // published.
        newsItem.IsPublished = true;
        newsItem.UpdatedAt = DateTime.UtcNow;
        newsItem.UpdatedBy = publishedBy;

        _context.Update(newsItem);
        await _context.SaveChangesAsync();

        _logger.LogInformation("News item published by {PublishedBy}: {Title} (ID: {Id})", publishedBy, newsItem.Title, id);
        return true;
    }

    /// <summary>
    /// Unpublish news item (hide it from users)
    /// </summary>
    public async Task<bool> UnpublishNewsAsync(int id, string unpublishedBy)
    {
        var newsItem = await _context.NewsItems
            .FirstOrDefaultAsync(n => n.Id == id);

        if (newsItem == null)
        {
            _logger.LogWarning("Cannot unpublish news item {Id}: not found", id);
            return false;
        }

        newsItem.IsPublished = false;
        newsItem.UpdatedAt = DateTime.UtcNow;
        newsItem.UpdatedBy = unpublishedBy;

        _context.Update(newsItem);
        await _context.SaveChangesAsync();

        _logger.LogInformation("News item unpublished by {UnpublishedBy}: {Title} (ID: {Id})", unpublishedBy, newsItem.Title, id);
        return true;
    }

    /// <summary>
    /// Deactivate news item (soft delete - keeps history)
    /// </summary>
    public async Task<bool> DeactivateNewsAsync(int id, string deactivatedBy)
    {
        var newsItem = await _context.NewsItems
            .FirstOrDefaultAsync(n => n.Id == id);

        if (newsItem == null)
        {
            _logger.LogWarning("Cannot deactivate news item {Id}: not found", id);
            return false;
        }

        // The row and its history stay in the database; GetPublishedNewsAsync filters it out,
        // while GetAllNewsAsync still lists it.
        newsItem.IsActive = false;
        newsItem.UpdatedAt = DateTime.UtcNow;
        newsItem.UpdatedBy = deactivatedBy;

        _context.Update(newsItem);
        await _context.SaveChangesAsync();

        _logger.LogInformation("News item deactivated by {DeactivatedBy}: {Title} (ID: {Id})", deactivatedBy, newsItem.Title, id);
        return true;
    }

    /// <summary>
    /// Permanently delete news item from database (including history)
    /// </summary>
    public async Task<bool> DeleteNewsAsync(int id)
    {
        // History is loaded with the item so the tracked history rows are removed along with it
        // and the count can be logged afterwards.
        var newsItem = await _context.NewsItems
            .Include(n => n.History)
            .FirstOrDefaultAsync(n => n.Id == id);

        if (newsItem == null)
        {
            _logger.LogWarning("Cannot delete news item {Id}: not found", id);
            return false;
        }

        _context.Remove(newsItem);
        await _context.SaveChangesAsync();

        // Title and history count are read from the entity after deletion; they remain available
        // in memory after SaveChangesAsync.
        _logger.LogInformation("News item permanently deleted: '{Title}' (ID: {Id}, had {HistoryCount} history entries)",
            newsItem.Title, id, newsItem.History?.Count ?? 0);
        return true;
    }

    /// <summary>
    /// Get version history for a news item
    /// </summary>
    public async Task<List<NewsItemHistory>> GetNewsHistoryAsync(int newsItemId)
    {
        var history = await _context.NewsItemHistories
            .AsNoTracking()
            .Where(h => h.NewsItemId == newsItemId)
            .OrderByDescending(h => h.ArchivedAt)
            .ToListAsync();

        _logger.LogDebug("Fetched {Count} history entries for news item {NewsItemId}", history.Count, newsItemId);
        return history;
    }
}
