namespace PriraRen.Server.Transfer.ExportTextbausteine
{
    /// <summary>
    /// Outcome of a text-module export.
    /// </summary>
    public enum ExportTbResultCode
    {
        Success,
        Fail,
        NoData,
        FailUnknownUploadError,
        FailCreateFStream
    }
}
