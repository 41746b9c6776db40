namespace PriraRen.Server.ContentModel;

/// <summary>
/// A news entry shown to the clients of one platform ("web", "desktop" or "all"); Content is JSON text.
/// </summary>
public class NewsItem
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public string CreatedBy { get; set; } = string.Empty;
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
    public bool IsPublished { get; set; }
    public bool IsActive { get; set; }

    public ICollection<NewsItemHistory> History { get; set; } = new List<NewsItemHistory>();
}
