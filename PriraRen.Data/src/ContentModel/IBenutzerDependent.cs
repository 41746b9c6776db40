namespace PriraRen.Server.ContentModel
{
    /// <summary>
    /// Rows owned by one user; ContentContext stamps the owner on save.
    /// </summary>
    public interface IBenutzerDependent
    {
        Guid BesitzerId { get; set; }
    }
}
