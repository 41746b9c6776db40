namespace PriraRen.Server.Transfer.ImportTextbausteine
{
    /// <summary>
    /// Outcome of a text-module import.
    /// </summary>
    public enum ImportTbResultCode
    {
        Success,
        Fail,
        NoData
    }
}
