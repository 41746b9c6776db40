namespace PriraRen.Server.Transfer.Interface
{
    /// <summary>
    /// Marks the meta data of a transfer file (Transfer.xml).
    /// </summary>
    public interface ITransferItemData
    {
    }

    /// <summary>
    /// Marks the meta data of one school year in a transfer or legacy archive.
    /// </summary>
    public interface IJahrgangItemData
    {
    }
}
