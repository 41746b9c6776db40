namespace PriraRen.Server.ContentModel;

/// <summary>
/// An earlier state of a news entry, kept when the entry is changed.
/// </summary>
public class NewsItemHistory
{
    public int Id { get; set; }
    public int NewsItemId { get; set; }
    public NewsItem NewsItem { get; set; } = null!;
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public DateTime ArchivedAt { get; set; }
    public string ArchivedBy { get; set; } = string.Empty;
    public DateTime OriginalCreatedAt { get; set; }
    public string OriginalCreatedBy { get; set; } = string.Empty;
}
