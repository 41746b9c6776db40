namespace PriraRen.Server.Controllers
{
    /// <summary>
    /// A news entry as the clients and the web news API see it; Content is the tiptap JSON as text.
    /// </summary>
    public class NewsItemDto
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public string? CreatedBy { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public string? UpdatedBy { get; set; }
        public bool IsPublished { get; set; }
        public bool IsActive { get; set; }
    }

    /// <summary>
    /// An earlier state of a news entry.
    /// </summary>
    public class NewsItemHistoryDto
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public DateTime ArchivedAt { get; set; }
        public string ArchivedBy { get; set; } = string.Empty;
        public DateTime OriginalCreatedAt { get; set; }
        public string OriginalCreatedBy { get; set; } = string.Empty;
    }

    /// <summary>
    /// Body of POST api/news; Content is the tiptap JSON as text.
    /// </summary>
    public class CreateNewsRequest
    {
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public string Platform { get; set; } = string.Empty;
    }

    /// <summary>
    /// Body of PUT api/news/{id}; the same fields as a new entry.
    /// </summary>
    public class UpdateNewsRequest : CreateNewsRequest
    {
    }
}
