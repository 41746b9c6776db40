namespace PriraRen.Server.Transfer.Export
{
    /// <summary>
    /// Outcome of a transfer export; Success comes first, so a new ExportResult means success.
    /// </summary>
    public enum ExportResultCode
    {
        Success,
        NoUser,
        NoCurrentZeugnissatz,
        NoPin,
        UploaderNull
    }
}
