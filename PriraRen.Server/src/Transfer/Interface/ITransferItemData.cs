namespace PriraRen.Server.Transfer.Interface
{
    /// <summary>
    /// The meta data of a transfer file (Transfer.xml).
    /// </summary>
    public interface ITransferItemData
    {
        Guid Guid { get; set; }
        string PasswordHash { get; set; }
        int DatabaseVersion { get; set; }
        string Kundennummer { get; set; }
        string ZeugnisInfo { get; set; }
        string? GetZeugnisInfo();
    }

    /// <summary>
    /// The meta data of one school year in a transfer or legacy archive.
    /// </summary>
    public interface IJahrgangItemData
    {
        string Title { get; set; }
        string Guid { get; set; }
        List<string> AlreadyImported { get; }
    }
}
