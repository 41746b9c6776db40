namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// Audit fields that ContentContext stamps on save.
    /// </summary>
    public interface IMetadata
    {
        DateTimeOffset Created { get; set; }
        DateTimeOffset LastUpdate { get; set; }
        int UpdateCount { get; set; }
    }
}
