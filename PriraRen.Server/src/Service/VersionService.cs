/*
 * Collects version and contact details for clients: the server version comes from this assembly's
 * version number, or "N.A." when it has none, and the rest from FzConfig.
 */
namespace PriraRen.Server.Service
{
    public static class VersionService
    {
        public static Dto.RenvodorVersionInfo GetVersionInfo()
        {
            var result = new Dto.RenvodorVersionInfo();
            result.Copyright = PriraRen.Server.Config.FzConfig.Copyright;
            result.ServerVersion = typeof(VersionService).Assembly.GetName().Version?.ToString() ?? "N.A.";
            result.InfoUrl = PriraRen.Server.Config.FzConfig.InfoUrl;
            result.SupportMail = PriraRen.Server.Config.FzConfig.SupportMail;
            result.Hotline = PriraRen.Server.Config.FzConfig.InfoHotline;
            return result;
        }
    }
}
