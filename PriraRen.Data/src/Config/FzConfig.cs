using System.Text;

namespace PriraRen.Server.Config
{
    /// <summary>
    /// Paths, names and the outside hosts' addresses. It is read before the host exists, so each value comes
    /// from the environment variable FzConfig__{Name} (lists comma-separated) or else from the default here;
    /// the defaults keep every folder under the user's local data folder and point every outside host at
    /// the stand-ins on this machine.
    /// </summary>
    public static class FzConfig
    {
        /// <summary>
        /// Base of the outside hosts' default addresses: the stand-ins of stubs/Services.
        /// </summary>
        private static string StubsUrl => Setting("ServicesUrl", "http://localhost:5080/");

        public const string BenutzerScopeFilename = "benutzer.json";
        public const string JahrgangScopeFilename = "jahrgang.json";

        private static string Setting(string name, string defaultValue)
        {
            var value = Environment.GetEnvironmentVariable("FzConfig__" + name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private static string Folder(string name, string defaultName)
        {
            var path = Setting(name, Path.Combine(BasePath, defaultName));
            Directory.CreateDirectory(path);
            return path;
        }

        private static string BasePath => Setting("BasePath",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "PriraRen"));

        public static string LogPath => Folder(nameof(LogPath), "Logs");
        public static string DataPath => Folder(nameof(DataPath), "Daten");
        public static string ConfigPath => Folder(nameof(ConfigPath), "Config");
        public static string AutosaveDataPath => Folder(nameof(AutosaveDataPath), "Autosicherungen");
        public static string NotfallsicherungPath => Folder(nameof(NotfallsicherungPath), "Notfallsicherungen");
        public static string DbName => Setting(nameof(DbName), "priraren.db");

        public static string DbProvider { get; set; } = Setting(nameof(DbProvider), "Sqlite");

        public static string DbConnectionString { get; set; } = Setting(nameof(DbConnectionString),
            "Host=localhost;Port=5432;Database=priraren;Username=priraren;Password=priraren");

        public static bool UseNewsWebApi => bool.Parse(Setting(nameof(UseNewsWebApi), "false"));

        public static string InfoUrl => Setting(nameof(InfoUrl), StubsUrl + "info");
        public static string SupportMail => Setting(nameof(SupportMail), "support@localhost");
        public static string InfoHotline => Setting(nameof(InfoHotline), "-");
        public static string Copyright => Setting(nameof(Copyright), "PriraRen");

        public static string PriraRenWebApi => Setting(nameof(PriraRenWebApi), "http://localhost:5003/api/");
        public static string PriraRenWebNewsApi => Setting(nameof(PriraRenWebNewsApi), "http://localhost:5003/api/news/");
        public static string RealmConverterUrl => Setting(nameof(RealmConverterUrl), StubsUrl + "realm/");
        public static string PasswordRecoveryServiceUrl => Setting(nameof(PasswordRecoveryServiceUrl), StubsUrl + "recovery/");
        public static string PasswordRecoveryServiceToken => Setting(nameof(PasswordRecoveryServiceToken), "priraren");

        /// <summary>{0} version, {1} customer number, {2} SHA-256 of the user name.</summary>
        public static string StatsUrl => Setting(nameof(StatsUrl), StubsUrl + "stats?version={0}&kundennummer={1}&benutzer={2}");

        public static string VersionInfoUrl => Setting(nameof(VersionInfoUrl), StubsUrl + "lizenz/versioninfo");

        /// <summary>{0} customer number, {1} content version.</summary>
        public static string LizenzDlUrl => Setting(nameof(LizenzDlUrl), StubsUrl + "lizenz/download?kundennummer={0}&version={1}");

        public static IEnumerable<string> AvalableBundeslaender => Setting(nameof(AvalableBundeslaender), "sl,he,rp,bw,ni").Split(',');

        /// <summary>{0} function, {1} customer number, {2} area key, {3} class level, {4} state short cut.</summary>
        public static string KoennensprofilDlUrl => Setting(nameof(KoennensprofilDlUrl),
            StubsUrl + "koennensprofil/{0}?kundennummer={1}&bereich={2}&klassenstufe={3}&bundesland={4}");

        public static IEnumerable<string> AllowedUrls => Setting(nameof(AllowedUrls), "localhost").Split(',');
        public static string KoennensprofilUploadUrl => Setting(nameof(KoennensprofilUploadUrl), StubsUrl + "koennensprofil/upload");

        /// <summary>{0} function, {1} customer number, {2} class level, {3} state short cut.</summary>
        public static string KoennensprofilCheckUrl => Setting(nameof(KoennensprofilCheckUrl),
            StubsUrl + "koennensprofil/check/{0}?kundennummer={1}&klassenstufe={2}&bundesland={3}");

        /// <summary>{0} customer number.</summary>
        public static string TextbausteinDlUrl => Setting(nameof(TextbausteinDlUrl), StubsUrl + "textbausteine/download?kundennummer={0}");

        /// <summary>{0} customer number.</summary>
        public static string TextbausteinInfoUrl => Setting(nameof(TextbausteinInfoUrl), StubsUrl + "textbausteine/info?kundennummer={0}");

        public static string TextbausteinUploadUrl => Setting(nameof(TextbausteinUploadUrl), StubsUrl + "textbausteine/upload");

        /// <summary>{0} customer number, {1} PIN.</summary>
        public static string TransferDownloadUrl => Setting(nameof(TransferDownloadUrl), StubsUrl + "transfer/download?kundennummer={0}&pin={1}");

        public static string TransferUploadUrl => Setting(nameof(TransferUploadUrl), StubsUrl + "transfer/upload");

        /// <summary>
        /// The content encryption key of a password: its UTF-8 bytes in Base64.
        /// </summary>
        public static string GetBase64String(string password)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(password));
        }
    }
}
