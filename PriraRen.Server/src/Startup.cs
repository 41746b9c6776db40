/*
 * Configures the web host in one of two shapes, chosen at startup from configuration and
 * environment. The first is a database-free maintenance minimal mode that registers only a few
 * services and answers every request from the backend itself. The second is the full application:
 * an EF Core context for Pgsql or Sqlite, domain and backup services, SignalR hubs, controllers
 * and the Angular SPA. ConfigureServices writes the database provider into the static FzConfig and
 * registers services. Configure then builds the pipeline in a fixed order: forwarded headers,
 * exception handling, security and cache headers, compression, and then either the maintenance
 * endpoints or the authenticated backend plus SPA. In full mode, Configure also migrates the
 * database and may convert an existing zentral.realm file through a remote converter, stopping the
 * host if that fails.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.RateLimiting;
using Amazon.S3;
using PriraRen.Data.Tools;
using PriraRen.PgsqlMigrations;
using PriraRen.SqliteMigrations;
using PriraRen.Server.Auth;
using PriraRen.Server.Backup;
using PriraRen.Server.Backup.Drivers;
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Dto;
using PriraRen.Server.Hubs;
using PriraRen.Server.Infrastructure;
using PriraRen.Server.Jobs;
using PriraRen.Server.Koennensprofil;
using PriraRen.Server.Lizenz;
using PriraRen.Server.Mapping;
using PriraRen.Server.Reports;
using PriraRen.Server.Service;
using PriraRen.Server.Transfer.Export;
using PriraRen.Server.Transfer.ExportTextbausteine;
using PriraRen.Server.Transfer.Import;
using PriraRen.Server.Transfer.ImportTextbausteine;
using PriraRen.Server.Transfer.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Http.Timeouts;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;
using Newtonsoft.Json.Serialization;

namespace PriraRen.Server
{
    /// <summary>
    /// Keeps only the injected configuration as instance state; everything else it reads or writes
    /// is static (FzConfig, ElectronService.Instance). The runtime calls ConfigureServices before
    /// Configure, so FzConfig.DbProvider and DbConnectionString are already set when Configure
    /// migrates the database.
    /// </summary>
    public class Startup
    {
        private const string CACHE_CONTROL_HEADER = "Cache-Control";
        /// <summary>
        /// Relative path with forward slashes; LogSpaRootPath converts them to the platform
        /// separator before checking the directory, while AddSpaStaticFiles receives the value
        /// unchanged.
        /// </summary>
        private const string CLIENT_APP_BROWSER = "ClientApp/browser";
        /// <summary>
        /// Only the enabled flag's environment variable is read by IsMaintenanceMinimalModeEnabled,
        /// where it is ORed with the configuration key of the same meaning.
        /// </summary>
        private const string MaintenanceMinimalModeEnabledEnvVar = "FZE_MAINTENANCE_MINIMAL_MODE";
        private const string MaintenanceMinimalModeMessageEnvVar = "FZE_MAINTENANCE_MESSAGE";
        private const string MaintenanceMinimalModeRetryAfterSecondsEnvVar = "FZE_MAINTENANCE_RETRY_AFTER_SECONDS";
        private const string MaintenanceMinimalModeEnabledKey = "MaintenanceMinimalModeEnabled";
        private const string MaintenanceMinimalModeMessageKey = "MaintenanceMinimalModeMessage";
        private const string MaintenanceMinimalModeRetryAfterSecondsKey = "MaintenanceMinimalModeRetryAfterSeconds";
        private const string DefaultMinimalModeMessage = "Wartungsarbeiten laufen. Bitte haben Sie ein paar Minuten Geduld.";

        /// <summary>
        /// The environment parameter is not kept; Configuration is stored so ConfigureServices and
        /// Configure read the maintenance flag, UseSpaProxy and the AutoBackup section from the
        /// same source.
        /// </summary>
        public Startup(IConfiguration configuration, IWebHostEnvironment env)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Registered first so the temporary provider built a few lines below can resolve
            // StartupLogger. The factory has a side effect: it hands the logger factory to the
            // ElectronService singleton, which happens whenever a provider first resolves
            // StartupLogger.
            services.AddSingleton(provider =>
            {
                var loggerFactory = provider.GetService<ILoggerFactory>();
                ElectronService.Instance.SetLogger(loggerFactory);
                var typedLogger = provider.GetRequiredService<ILogger<StartupLogger>>();
                return new StartupLogger(typedLogger);
            });

            if (services == null)
            {
                throw new InvalidOperationException("Konnte LoggerService nicht erzeugen");
            }

            // Builds a separate provider only to get a logger during registration. Singletons
            // created through it, including this StartupLogger, belong to this provider and not to
            // the one the host builds later from the same collection.
            var logger = services.BuildServiceProvider().GetRequiredService<StartupLogger>();

            logger.Debug("Startup.ConfigureServices called");

            // Both values may be null. A DbProvider from configuration is honoured only in
            // Development, while a non-empty DbConnectionString from configuration overrides
            // FzConfig in every environment.
            var configProvider = Configuration.GetValue<string>("DbProvider");
            var configDbConStr = Configuration.GetValue<string>("DbConnectionString");

            // Reads the raw environment variable, not IWebHostEnvironment. Development keeps
            // FzConfig's current provider unless configuration names one, Docker forces Pgsql, and
            // any other value, including an unset variable, forces Sqlite. Example:
            // ASPNETCORE_ENVIRONMENT=Production with DbProvider=Pgsql in configuration still ends
            // up as Sqlite.
            switch (Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"))
            {
                case "Development":
                    if (!string.IsNullOrEmpty(configProvider))
                    {
                        FzConfig.DbProvider = configProvider;
                        logger.Debug("DbProvider: " + configProvider);
                    }
                    break;
                case "Docker":
                    FzConfig.DbProvider = "Pgsql";
                    break;
                default:
                    FzConfig.DbProvider = "Sqlite";
                    break;
            }

            // A missing or empty value leaves FzConfig.DbConnectionString unchanged. Only the
            // Pgsql branch below consumes it, since Sqlite builds its own Data Source from
            // DataPath and DbName.
            if (!string.IsNullOrEmpty(configDbConStr))
            {
                FzConfig.DbConnectionString = configDbConStr;
                logger.Debug("DbConnectionString: " + configDbConStr);
            }

            logger.Debug("DatenVerzeichnis (real): " + FzConfig.DataPath);
            logger.Debug("AutosicherungenVerzeichnis (real): " + FzConfig.AutosaveDataPath);

            services.AddHttpClient();
            // Controllers get no implicit [Required] on non-nullable reference properties, so
            // model validation only rejects missing values that carry explicit attributes.
            // ExceptionFilter is added globally and wraps every controller action.
            services.AddControllers(options =>
                {
                    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true;
                    options.Filters.Add<ExceptionFilter>();
                })
                .AddNewtonsoftJson(options =>
                {
                    // Controller JSON uses Newtonsoft: DateTime values are converted to UTC on
                    // serialization, reference loops are skipped instead of throwing, and names
                    // are camelCased through TransferJsonContractResolver.
                    options.SerializerSettings.DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc;
                    options.SerializerSettings.ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore;
                    options.SerializerSettings.ContractResolver = new TransferJsonContractResolver
                    {
                        NamingStrategy =
                            new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
                    };
                });

            // SignalR payloads go through System.Text.Json with its own camelCase policy,
            // independent of the Newtonsoft settings above, so Newtonsoft-specific attributes on a
            // type do not affect how hubs serialize it.
            services.AddSignalR().AddJsonProtocol(options =>
            {
                options.PayloadSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            });

            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "priraren-evo", Version = "v1" });

                // The XML documentation file is looked up next to the running assembly under the
                // assembly's name. Controller-level XML comments are excluded from the Swagger
                // document; only member comments are used.
                var xmlFilename = Assembly.GetExecutingAssembly().GetName().Name + ".xml";
                var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFilename);
                c.IncludeXmlComments(xmlPath, includeControllerXmlComments: false);

                // Declared as an API key in the Authorization header, so the Swagger UI sends
                // whatever is typed, and the user must include the 'Bearer ' prefix. The
                // requirement below attaches this scheme to every operation.
                c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
                {
                    Description = @"JWT Authorization header using the Bearer scheme. \r\n\r\n
                        Enter 'Bearer' [space] and then your token in the text input below.
                        \r\n\r\nExample: 'Bearer 12345abcdef'",
                    Name = "Authorization",
                    In = ParameterLocation.Header,
                    Type = SecuritySchemeType.ApiKey,
                    Scheme = "Bearer",
                });

                c.AddSecurityRequirement(_ => new OpenApiSecurityRequirement
                {
                    {
                        new OpenApiSecuritySchemeReference("Bearer"),
                        []
                    }
                });
            });

            // Makes Swagger derive schemas from the Newtonsoft contract resolver and settings
            // configured above instead of System.Text.Json.
            services.AddSwaggerGenNewtonsoftSupport();

            // Decided once here; Configure runs the same check again. Both must agree, because the
            // minimal pipeline may only resolve services registered in this branch.
            if (IsMaintenanceMinimalModeEnabled())
            {
                logger.Debug("Database-free maintenance minimal mode is enabled. Skipping DbContext, hosted services and domain service registrations.");

                // Registers only what the minimal pipeline uses: MaintenanceModeService for the
                // status endpoints and health checks for /hc. It also adds HSTS, forwarded-header,
                // timeout and compression settings, a 30-second default timeout, and a
                // RenvodorPolicy that accepts any origin, method and header.
                services.AddSingleton<MaintenanceModeService>();
                services.AddHealthChecks();
                services.AddHsts(options =>
                {
                    options.MaxAge = TimeSpan.FromDays(365);
                    options.IncludeSubDomains = true;
                    options.Preload = true;
                });
                services.AddCors(options =>
                {
                    options.AddPolicy("RenvodorPolicy", builder =>
                    {
                        builder
                            .AllowAnyOrigin()
                            .AllowAnyMethod()
                            .AllowAnyHeader();
                    });
                });
                services.Configure<ForwardedHeadersOptions>(options =>
                {
                    options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
                    options.KnownIPNetworks.Clear();
                    options.KnownProxies.Clear();
                });
                services.AddRequestTimeouts(options =>
                {
                    options.DefaultPolicy = new RequestTimeoutPolicy
                    {
                        Timeout = TimeSpan.FromSeconds(30)
                    };
                });
                services.AddResponseCompression(options =>
                {
                    options.EnableForHttps = true;
                    options.Providers.Add<BrotliCompressionProvider>();
                    options.Providers.Add<GzipCompressionProvider>();
                    options.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(new[]
                    {
                        "application/json",
                        "text/html",
                        "text/plain"
                    });
                });
                services.Configure<BrotliCompressionProviderOptions>(options =>
                {
                    options.Level = CompressionLevel.Optimal;
                });
                services.Configure<GzipCompressionProviderOptions>(options =>
                {
                    options.Level = CompressionLevel.SmallestSize;
                });
                // Returning here skips the DbContext, all domain and backup services, hosted
                // workers, rate limiting, form and Kestrel limits, and SPA static files, so
                // nothing in the minimal pipeline may depend on them.
                return;
            }

            // The Sqlite file is always DataPath/DbName. The provider switch compares names
            // exactly and case-sensitively, so any value other than Pgsql or Sqlite throws during
            // startup.
            string dbCompletePath = Path.Combine(FzConfig.DataPath, FzConfig.DbName);
            string dbProvider = FzConfig.DbProvider;
            string conStr = FzConfig.DbConnectionString;
            switch (dbProvider)
            {
                case "Pgsql":
                    // Context and options are scoped, and IApplicationDbContext forwards to the
                    // same scoped PgContext, so both resolve to one instance within a request or
                    // scope.
                    services.AddDbContext<PgContext>(options =>
                        {
                            options.UseNpgsql(conStr, x => x.MigrationsAssembly("PriraRen.PgsqlMigrations"));
                        },
                        ServiceLifetime.Scoped, ServiceLifetime.Scoped);
                    services.AddScoped<IApplicationDbContext>(provider =>
                        provider.GetService<PgContext>()!);
                    break;
                case "Sqlite":
                    // Sqlite splits queries with includes into several SQL statements and enables
                    // detailed errors. Each provider takes its migrations from its own assembly,
                    // so a model change needs a migration in both.
                    services.AddDbContext<SqliteContext>(options =>
                        {
                            options.UseSqlite($"Data Source={dbCompletePath}"
                                , o => o.UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery)
                                    .MigrationsAssembly("PriraRen.SqliteMigrations")
                            ).EnableDetailedErrors(true);
                        },
                        ServiceLifetime.Scoped, ServiceLifetime.Scoped);
                    services.AddScoped<IApplicationDbContext>(provider =>
                        provider.GetService<SqliteContext>()!);
                    break;
                default:
                    throw new Exception("Unsupported provider: " + dbProvider);
            }
            
            // Registered as transient, so every resolution, including each constructor injection,
            // gets a fresh instance; these classes cannot keep state between uses through DI.
            services.AddTransient<JahrgangService>();
            services.AddTransient<ArchiveService>();
            services.AddTransient<SchuelerService>();
            services.AddTransient<AuthService>();
            services.AddTransient<LizenzService>();
            services.AddTransient<PriraRen.Server.Lizenz.LicenseRestrictionService>();
            services.AddTransient<ImportService>();
            services.AddTransient<ExportService>();
            services.AddTransient<ImportTextbausteineService>();
            services.AddTransient<TextbausteinService>();
            services.AddTransient<ExportTextbausteineService>();
            services.AddTransient<BenutzerService>();
            services.AddTransient<LicenseUpdateService>();
            services.AddTransient<NewsService>();
            // A singleton in both modes, so whatever MaintenanceModeService holds lives for the
            // whole process and is shared by all requests.
            services.AddSingleton<MaintenanceModeService>();

            // Three implementations share one interface. Consumers asking for
            // IEnumerable<IRestoreDriver> receive all three in this order, while a plain
            // IRestoreDriver resolves to the last one registered, XmlRestoreDriver.
            services.AddTransient<IRestoreDriver, ScopeRestoreDriver>();
            services.AddTransient<IRestoreDriver, RealmRestoreDriver>();
            services.AddTransient<IRestoreDriver, XmlRestoreDriver>();
            services.AddTransient<BackupService>();
            services.AddTransient<AutoBackup>();
            services.AddTransient<UserBackup>();

            // AutoBackup-Dispatcher + Hosted Service
            services.AddSingleton<AutoBackupDispatcher>();
            // Forwards the interface to the concrete singleton so both resolve to one dispatcher.
            // Registering the interface against the type directly would create a second,
            // independent instance.
            services.AddSingleton<IAutoBackupDispatcher>(sp => sp.GetRequiredService<AutoBackupDispatcher>());
            services.AddHostedService<AutoBackupWorkerService>();
            // Binds the AutoBackup section and validates its data annotations when the host
            // starts, so invalid settings stop startup instead of failing on first use.
            services.AddOptions<AutoBackupSettings>()
                .BindConfiguration("AutoBackup")
                .ValidateDataAnnotations()
                .ValidateOnStart();

            // S3-Konfiguration und Storage-Provider registrieren
            var backupSection = Configuration.GetSection("AutoBackup");
            // Read straight from configuration because the storage type must be known now, before
            // any options object exists. Matching ignores case, so "s3" selects S3; a missing
            // value or one that names no enum member falls back to Local.
            var storageProvider = Enum.TryParse<BackupStorageProviderType>(
                backupSection["StorageProvider"],
                ignoreCase: true,
                out var providerType)
                ? providerType
                : BackupStorageProviderType.Local;

            if (storageProvider == BackupStorageProviderType.S3)
            {
                // The S3 client is created on first resolution from the validated
                // AutoBackupSettings. Path-style addressing places the bucket name in the URL path
                // instead of the host name.
                services.AddSingleton<IAmazonS3>(sp =>
                {
                    var settings = sp.GetRequiredService<IOptions<AutoBackupSettings>>().Value;
                    var s3Config = new AmazonS3Config
                    {
                        ServiceURL = settings.S3Endpoint,
                        ForcePathStyle = true
                    };
                    return new AmazonS3Client(settings.S3AccessKey, settings.S3SecretKey, s3Config);
                });
                services.AddSingleton<IBackupStorageProvider, S3BackupStorageProvider>();
                logger.Info("AutoBackup-Storage: S3");
            }
            else
            {
                services.AddSingleton<IBackupStorageProvider, LocalBackupStorageProvider>();
                logger.Info("AutoBackup-Storage: Local");
            }

            services.AddTransient<ReportsService>();
            services.AddTransient<KoennensprofilService>();
            services.AddTransient<InstanceStatisticsService>();
            services.AddTransient<JwtUtils>();
            services.AddSingleton<JwtSecretService>();
            // Sign-in is RenvodorJwtMiddleware; this scheme only gives Forbid() in the controllers its 403.
            services.AddAuthentication().AddBearerToken();
            services.AddTransient<PasswordRecoveryService>();
            services.AddTransient<XmlConverter>();
            services.AddTransient<VorgegebeneVerbalbeurteilungenService>();
            // These hosted services exist only in full mode and start with the host in
            // registration order.
            services.AddHostedService<DeleteUnactivatedAccountsAction>();
            services.AddHostedService<MaintenanceModeActivationWorker>();
            services.AddHostedService<SaveDailyActiveUsersHistory>();
            services.AddHostedService<SaveCurrentUsersHistoryAction>();
            services.AddHostedService<ClearExpiredPendingEmailsAction>();

            // In production, the Angular files will be served from this directory
            services.AddSpaStaticFiles(configuration => { configuration.RootPath = ResolveClientAppRootPath(); });

            // Add health checks - einfacher approach
            services.AddHealthChecks();

            // Konfiguriere Form-Optionen für largeFile-Parameter
            services.Configure<FormOptions>(o =>
            {
                // The form reader caps neither single values nor multipart bodies, and buffers up
                // to int.MaxValue bytes in memory. The effective size cap for uploads is therefore
                // Kestrel's MaxRequestBodySize below.
                o.ValueLengthLimit = int.MaxValue;
                o.MultipartBodyLengthLimit = int.MaxValue;
                o.MemoryBufferThreshold = int.MaxValue;
            });

            // Performance-Optimierungen für hunderte/tausende User
            services.Configure<KestrelServerOptions>(options =>
            {
                // Request Body Limits für große Uploads (z.B. Backups, 100MB)
                options.Limits.MaxRequestBodySize = 104857600;

                // Connection Limits für viele User
                options.Limits.MaxConcurrentConnections = 5000;
                // Upgraded connections, such as SignalR WebSockets, are counted against this
                // separate limit in addition to the general connection limit.
                options.Limits.MaxConcurrentUpgradedConnections = 3000;

                // Timeouts optimiert
                options.Limits.MinRequestBodyDataRate = new MinDataRate(
                    bytesPerSecond: 100,
                    gracePeriod: TimeSpan.FromSeconds(10));
                // A connection whose throughput stays below 100 bytes per second in either
                // direction after the 10-second grace period is closed.
                options.Limits.MinResponseDataRate = new MinDataRate(
                    bytesPerSecond: 100,
                    gracePeriod: TimeSpan.FromSeconds(10));

                // Request Headers Timeout
                options.Limits.KeepAliveTimeout = TimeSpan.FromMinutes(2);
                // All request headers must arrive within 30 seconds; idle keep-alive connections
                // are closed after two minutes.
                options.Limits.RequestHeadersTimeout = TimeSpan.FromSeconds(30);

                // Max Request Headers Size (32KB)
                options.Limits.MaxRequestHeadersTotalSize = 32768;

                // Max Request Line Size
                options.Limits.MaxRequestLineSize = 8192;
            });

            // Performance Optimization: HSTS Configuration
            services.AddHsts(options =>
            {
                // Same values as in minimal mode. The header is only emitted where UseHsts runs,
                // which ConfigureInfrastructure does only for the Docker environment.
                options.MaxAge = TimeSpan.FromDays(365);
                options.IncludeSubDomains = true;
                options.Preload = true;
            });

            // CORS-Konfiguration für Mobile-App-Zugriff
            // Security: Whitelist-basierter Ansatz - nur konfigurierte Origins erlaubt
            // In Production: ASPNETCORE_URLS und CORS_ALLOWED_ORIGINS setzen
            string[] additionalOrigins = Environment.GetEnvironmentVariable("CORS_ALLOWED_ORIGINS")?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                ?? Array.Empty<string>();

            services.AddCors(options =>
            {
                options.AddPolicy("RenvodorPolicy", builder =>
                {
                    builder.SetIsOriginAllowed(origin =>
                    {
                        if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri))
                            return false;
                        // Erlaubt localhost (für Entwicklung und Electron)
                        if (uri.Host == "localhost" || uri.Host == "127.0.0.1")
                            return true;
                        // Erlaubt die Produktiv-Domains
                        if (uri.Host == "report-app.example" || uri.Host == "web.report-app.example")
                            return true;
                        // Erlaubt zusätzliche Origins aus Umgebungsvariable (z.B. für lokale Entwicklung mit anderen Ports)
                        return additionalOrigins.Contains(uri.Host, StringComparer.OrdinalIgnoreCase);
                    })
                    .AllowAnyMethod()
                    .AllowAnyHeader()
                    .AllowCredentials();
                });
            });

            // Performance Optimization: Forwarded Headers für Reverse Proxy (nginx, etc.)
            services.Configure<ForwardedHeadersOptions>(options =>
            {
                // Trust X-Forwarded-For und X-Forwarded-Proto von Proxy-Servern
                options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;

                // Erlaubt alle Proxy-Netzwerke (anpassen in Production für spezifische IPs)
                options.KnownIPNetworks.Clear();
                options.KnownProxies.Clear();
            });

            // Performance Optimization: Request Timeouts Configuration
            // Kürzere Timeouts für API-Calls, längere für File-Uploads/LongRunning-Operations
            services.AddRequestTimeouts(options =>
            {
                // Default Timeout für normale API-Calls (2 Minuten)
                options.DefaultPolicy = new RequestTimeoutPolicy
                {
                    Timeout = TimeSpan.FromMinutes(2)
                };

                // Policy für lange Operationen (Export/Import, File-Upload) - 10 Minuten
                // Verwendung: [RequestTimeout("LongRunning")] auf Controller-Action
                options.AddPolicy("LongRunning", new RequestTimeoutPolicy
                {
                    Timeout = TimeSpan.FromMinutes(10)
                });
            });

            // Rate Limiting Konfiguration
            // Kann via Umgebungsvariable DISABLE_RATE_LIMITING=true deaktiviert werden
            bool disableRateLimiting = Environment.GetEnvironmentVariable("DISABLE_RATE_LIMITING")?.ToLower() == "true";

            services.AddRateLimiter(options =>
            {
                options.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, string>(context =>
                {
                    // The flag is captured when ConfigureServices runs, so changing
                    // DISABLE_RATE_LIMITING needs a restart. When it is set, every request lands
                    // in one unlimited "disabled" partition.
                    if (disableRateLimiting)
                    {
                        return RateLimitPartition.GetNoLimiter("disabled");
                    }

                    // A null path counts as empty and, lacking both prefixes, is never limited.
                    // Only paths under /api and /signalr_ reach the per-IP limiter below.
                    var path = context.Request.Path.Value ?? "";

                    // Statische Dateien und SPA-Routes ausschließen
                    if (!path.StartsWith("/api", StringComparison.OrdinalIgnoreCase) &&
                        !path.StartsWith("/signalr_", StringComparison.OrdinalIgnoreCase))
                    {
                        return RateLimitPartition.GetNoLimiter("no-limit");
                    }

                    // Rate-Limit-Key: Client-IP
                    var partitionKey = context.Connection.RemoteIpAddress?.ToString() ?? "anonymous";

                    // Because UseForwardedHeaders runs first, the address is the client from
                    // X-Forwarded-For when a proxy sends it; requests without an address share one
                    // "anonymous" bucket. Each address gets 500 permits per fixed minute, and 50
                    // more requests wait in arrival order for the next window. Example: the 551st
                    // request within one window is rejected.
                    return RateLimitPartition.GetFixedWindowLimiter(
                        partitionKey: partitionKey,
                        factory: _ => new FixedWindowRateLimiterOptions
                        {
                            PermitLimit = 500,          // pro IP (gemeinsamer Bucket)
                            Window = TimeSpan.FromMinutes(1),
                            QueueProcessingOrder = QueueProcessingOrder.OldestFirst,
                            QueueLimit = 50
                        });
                });
                // Rejections always report Retry-After 60, the window length, regardless of how
                // much of the current window is left.
                options.OnRejected = async (context, cancellationToken) =>
                {
                    context.HttpContext.Response.StatusCode = StatusCodes.Status429TooManyRequests;
                    context.HttpContext.Response.Headers.RetryAfter = "60";
                    await context.HttpContext.Response.WriteAsync("Zu viele Anfragen. Bitte versuchen Sie es in einer Minute erneut.", cancellationToken);
                };
            });

            // HttpContext-Accessor für benutzerabhängigen LizenzService
            services.AddHttpContextAccessor();
            // Scans the assembly containing Startup for AutoMapper profiles; the empty delegate
            // adds no configuration beyond them.
            services.AddAutoMapper(cfg => { }, typeof(Startup));

            // Response Compression für reduzierte Netzwerk-Last bei vielen Timing-Abfragen
            // Komprimiert große JSON-Responses (z.B. Schüler-Listen) von ~100KB auf ~10-20KB
            services.AddResponseCompression(options =>
            {
                // HTTPS-Komprimierung aktivieren (wichtig für Performance bei vielen Usern)
                options.EnableForHttps = true;

                // Providers in Priorität-Reihenfolge
                options.Providers.Add<BrotliCompressionProvider>(); // Beste Kompression
                // Brotli is preferred when the client accepts both encodings. The MIME list
                // extends the framework defaults, so in full mode scripts, styles, SVG, XML, WASM
                // and fonts are compressed as well, unlike the shorter list used in minimal mode.
                options.Providers.Add<GzipCompressionProvider>();  // Fallback

                // Welche MIME-Types komprimieren
                options.MimeTypes = ResponseCompressionDefaults.MimeTypes.Concat(new[]
                {
                    "application/json",
                    "application/javascript",
                    "text/javascript",
                    "text/css",
                    "text/html",
                    "text/plain",
                    "image/svg+xml",
                    "application/xml",
                    "application/wasm",
                    "font/woff",
                    "font/woff2"
                });
            });

            // Brotli-Level: Optimiert für beste Kompression
            services.Configure<BrotliCompressionProviderOptions>(options =>
            {
                options.Level = CompressionLevel.Optimal; // Beste Kompression bei moderatem CPU-Aufwand
            });

            // Gzip-Level: Fallback für ältere Browser
            services.Configure<GzipCompressionProviderOptions>(options =>
            {
                options.Level = CompressionLevel.SmallestSize; // Kleinste Ausgabegröße
            });
        }

        private bool IsMaintenanceMinimalModeEnabled()
        {
            // The environment value must parse with bool.TryParse. Example:
            // FZE_MAINTENANCE_MINIMAL_MODE=TRUE enables the mode, while the value 1 fails to parse
            // and leaves it off unless the configuration key is true.
            var configuredValue = Configuration.GetValue<bool>(MaintenanceMinimalModeEnabledKey);
            var envValue = Environment.GetEnvironmentVariable(MaintenanceMinimalModeEnabledEnvVar);

            // Off under Electron, as in MaintenanceModeService.IsMaintenanceMinimalModeEnabled.
            return !ElectronService.Instance.IsElectronActive && (configuredValue || (bool.TryParse(envValue, out var parsed) && parsed));
        }

        /// <summary>
        /// Liefert die Backend-Meldung im DB-freien Minimalmodus mit einem
        /// vernünftigen Fallback.
        /// </summary>
        private string GetMaintenanceMinimalModeMessage()
        {
            return Environment.GetEnvironmentVariable(MaintenanceMinimalModeMessageEnvVar)
                ?? Configuration.GetValue<string>(MaintenanceMinimalModeMessageKey)
                ?? DefaultMinimalModeMessage;
        }

        /// <summary>
        /// Liest optional die von außen vorgesehene Retry-Dauer im DB-freien Minimalmodus.
        /// </summary>
        private int? GetMaintenanceMinimalModeRetryAfterSeconds()
        {
            var envValue = Environment.GetEnvironmentVariable(MaintenanceMinimalModeRetryAfterSecondsEnvVar);
            if (int.TryParse(envValue, out var parsedEnvValue))
            {
                return parsedEnvValue;
            }

            return Configuration.GetValue<int?>(MaintenanceMinimalModeRetryAfterSecondsKey);
        }

        /// <summary>
        /// Baut den statischen Backend-Status einer Wartung.
        /// </summary>
        private MaintenanceModeStatusDto CreateMinimalModeStatus()
        {
            var message = GetMaintenanceMinimalModeMessage();

            return new MaintenanceModeStatusDto
            {
                IsEnabled = true,
                Phase = MaintenanceModePhase.Active,
                Message = message,
                ActivateAtUtc = null
            };
        }

        /// <summary>
        /// Baut die JSON-Antwort für API-Aufrufe im DB-freien Wartungsmodus.
        /// </summary>
        private MaintenanceModeErrorDto CreateMinimalModeErrorDto()
        {
            var status = CreateMinimalModeStatus();

            return new MaintenanceModeErrorDto
            {
                Code = "maintenance_mode",
                IsEnabled = status.IsEnabled,
                Phase = status.Phase,
                Message = status.Message,
                ActivateAtUtc = status.ActivateAtUtc,
                RetryAfterSeconds = GetMaintenanceMinimalModeRetryAfterSeconds()
            };
        }

        private static bool IsBrowserRequest(HttpRequest request)
        {
            var acceptHeader = request.Headers.Accept.ToString();
            return acceptHeader.Contains("text/html", StringComparison.OrdinalIgnoreCase)
                || acceptHeader.Contains("*/*", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Im DB-freien Minimalmodus wird die HTML-Wartungsseite vom Backend selbst ausgeliefert,
        /// weil die SPA ohne API-Antworten nicht zuverlässig getriggert werden kann.
        /// </summary>
        private static string BuildMinimalMaintenanceHtml(MaintenanceModeStatusDto status)
        {
            // The message is HTML-encoded before it is inserted, so markup in the configured text
            // is shown as text rather than interpreted.
            var encodedMessage = WebUtility.HtmlEncode(status.Message);

            // The $$ raw string keeps single braces in the CSS literal; only the double-brace hole
            // holding the encoded message is interpolated.
            return $$"""
                <!DOCTYPE html>
                <html lang="de">
                <head>
                    <meta charset="utf-8">
                    <meta name="viewport" content="width=device-width, initial-scale=1">
                    <title>PriraRen Evo Wartung</title>
                    <style>
                        :root {
                            color-scheme: light;
                            --bg: #f4efe6;
                            --panel: rgba(255, 252, 247, 0.92);
                            --line: #d7c3a7;
                            --text: #2f2418;
                            --muted: #6f6152;
                            --accent: #9c5c2b;
                        }
                        * { box-sizing: border-box; }
                        body {
                            margin: 0;
                            min-height: 100vh;
                            font-family: Georgia, "Times New Roman", serif;
                            background:
                                radial-gradient(circle at top, rgba(156, 92, 43, 0.14), transparent 38%),
                                linear-gradient(160deg, #f7f2ea 0%, var(--bg) 52%, #efe3d1 100%);
                            color: var(--text);
                            display: grid;
                            place-items: center;
                            padding: 2rem;
                        }
                        main {
                            width: min(100%, 42rem);
                            background: var(--panel);
                            border: 1px solid var(--line);
                            border-radius: 1.5rem;
                            box-shadow: 0 2rem 5rem rgba(70, 45, 24, 0.12);
                            padding: 2.5rem;
                            backdrop-filter: blur(8px);
                        }
                        .eyebrow {
                            margin: 0 0 0.75rem;
                            font-size: 0.8rem;
                            letter-spacing: 0.14em;
                            text-transform: uppercase;
                            color: var(--accent);
                            font-weight: 700;
                        }
                        h1 {
                            margin: 0;
                            font-size: clamp(2rem, 5vw, 3rem);
                            line-height: 1.1;
                        }
                        p {
                            margin: 1rem 0 0;
                            font-size: 1.05rem;
                            line-height: 1.7;
                            color: var(--muted);
                        }
                        .status {
                            margin-top: 2rem;
                            display: inline-flex;
                            align-items: center;
                            gap: 0.6rem;
                            padding: 0.75rem 1rem;
                            border-radius: 999px;
                            border: 1px solid rgba(156, 92, 43, 0.2);
                            background: rgba(156, 92, 43, 0.08);
                            color: var(--text);
                            font-weight: 600;
                        }
                        .dot {
                            width: 0.75rem;
                            height: 0.75rem;
                            border-radius: 50%;
                            background: var(--accent);
                            box-shadow: 0 0 0 0.35rem rgba(156, 92, 43, 0.16);
                        }
                    </style>
                </head>
                <body>
                    <main>
                        <div class="eyebrow">PriraRen Evo</div>
                        <h1>Wartungsmodus aktiv</h1>
                        <p>{{encodedMessage}}</p>
                        <div class="status" aria-live="polite">
                            <span class="dot" aria-hidden="true"></span>
                            <span>Status: Dienst verfügbar, Fachbetrieb vorübergehend pausiert</span>
                        </div>
                    </main>
                </body>
                </html>
                """;
        }

        /// <summary>
        /// Liefert den Pfad des Angular-Browser-Builds.
        /// </summary>
        private static string ResolveClientAppRootPath()
        {
            // Relative to the content root. LogSpaRootPath checks the same value against the
            // application base directory, which can differ from the content root.
            return CLIENT_APP_BROWSER;
        }

        /// <summary>
        /// Verhindert Cache-Probleme bei dynamischem HTML und SPA-Routing.
        /// </summary>
        private static void ApplyNoCacheHeaders(HttpResponse response)
        {
            response.Headers.Append(CACHE_CONTROL_HEADER, "no-store, no-cache, must-revalidate, max-age=0");
            response.Headers.Append("Pragma", "no-cache");
            response.Headers.Append("Expires", "0");
        }

        /// <summary>
        /// Service-Worker- und PWA-Steuerdateien müssen versionsnah ausgeliefert werden, um Installationsprobleme zu vermeiden.
        /// </summary>
        private static bool IsPwaControlFileRequest(string path)
        {
            // Matches by path suffix, so these files are caught in any subdirectory;
            // ApplyCacheHeaders gives them the same no-cache headers as index.html.
            return path.EndsWith("/manifest.json", StringComparison.OrdinalIgnoreCase)
                || path.EndsWith("/ngsw.json", StringComparison.OrdinalIgnoreCase)
                || path.EndsWith("/ngsw-worker.js", StringComparison.OrdinalIgnoreCase);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory,
            IHostApplicationLifetime lifetime, ILogger<Startup> logger)
        {
            logger.LogDebug("Configure called");
            logger.LogDebug("Environment: {EnvironmentName}", env.EnvironmentName);

            // Evaluated again because Configure receives no state from ConfigureServices; the
            // result decides which pipeline is built below.
            var isMaintenanceMinimalModeEnabled = IsMaintenanceMinimalModeEnabled();

            // Order matters: culture, logging and database migration finish before any middleware
            // is added, then forwarded headers and exception handling come first, and the security
            // and cache header middlewares wrap everything registered after them, including the
            // maintenance endpoints.
            InitializeApplication(app, loggerFactory, logger, lifetime, isMaintenanceMinimalModeEnabled);
            ConfigureInfrastructure(app, env);
            ConfigureSecurityAndCaching(app);

            // In minimal mode neither the backend nor the SPA is added and UseStatusCodePages is
            // skipped, since the fallback endpoint writes a body for every unmatched request.
            if (isMaintenanceMinimalModeEnabled)
            {
                ConfigureMaintenanceMinimalMode(app);
                RegisterLifetimeCallbacks(app, lifetime, logger);
                return;
            }

            ConfigureBackend(app);
            ConfigureSpa(app, logger);
            app.UseStatusCodePages();
            RegisterLifetimeCallbacks(app, lifetime, logger);
        }

        private static void InitializeApplication(IApplicationBuilder app, ILoggerFactory loggerFactory,
            ILogger<Startup> logger, IHostApplicationLifetime lifetime, bool isMaintenanceMinimalModeEnabled)
        {
            // The SPA directory is only checked in full mode, because minimal mode serves no
            // static files.
            if (!isMaintenanceMinimalModeEnabled)
            {
                LogSpaRootPath(logger);
            }

            // Culture and log4net are set up in both modes. Minimal mode returns right after,
            // before the encryption and content helpers receive the user accessor and before any
            // database access.
            ConfigureCulture();
            loggerFactory.AddLog4Net();

            if (isMaintenanceMinimalModeEnabled)
            {
                logger.LogWarning("Starting in database-free maintenance minimal mode.");
                return;
            }

            // Zugriff auf den aktuellen Benutzer für Verschlüsselung und Besitzer der Datensätze setzen
            var userAccessor = new UserAccessor(app.ApplicationServices.GetRequiredService<IHttpContextAccessor>());
            // Both static helpers receive the same accessor, and they get it before the migration
            // below and before any request is served.
            DBEncryptionHelper.EncryptionServiceConfigure(userAccessor);
            ContentContext.Configure(userAccessor);

            // The context lives in its own scope, which is disposed when InitializeApplication
            // returns, so it exists only for migration and the optional realm conversion. If no
            // IApplicationDbContext is registered, GetService returns null, which TryDbMigration
            // handles.
            using var migrationScope = app.ApplicationServices.CreateScope();
            var applicationDbContext = migrationScope.ServiceProvider.GetService<IApplicationDbContext>();
            TryDbMigration(applicationDbContext, logger, lifetime);
        }

        private static void ConfigureInfrastructure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Performance Optimization: Forwarded Headers Middleware (für Reverse Proxy Support)
            // Muss FRÜH in der Pipeline sein, vor allen anderen Middlewares die auf Scheme/Host/RemoteIP zugreifen
            app.UseForwardedHeaders();

            // Outside Development, an unhandled exception is logged with method and path and
            // answered with a fixed problem+json body that never contains the exception text. In
            // Development no handler is installed here.
            if (env.IsDevelopment() is false)
            {
                app.UseExceptionHandler(errorApp =>
                {
                    errorApp.Run(async context =>
                    {
                        var feature = context.Features.Get<IExceptionHandlerFeature>();
                        var errorLogger = context.RequestServices.GetRequiredService<ILogger<Startup>>();

                        if (feature?.Error != null)
                        {
                            errorLogger.LogError(feature.Error, "Unbehandelte Exception bei {Method} {Path}",
                                context.Request.Method, context.Request.Path);
                        }

                        context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                        context.Response.ContentType = "application/problem+json";

                        await context.Response.WriteAsJsonAsync(new
                        {
                            type = "https://tools.ietf.org/html/rfc7807",
                            title = "Internal Server Error",
                            status = StatusCodes.Status500InternalServerError,
                            detail = "Ein unerwarteter Fehler ist aufgetreten.",
                            debug_mode_enabled = true,
                        });
                    });
                });
            }

            // HSTS is only sent when the environment name is exactly Docker, using the options
            // registered in ConfigureServices.
            if (env.EnvironmentName == "Docker")
            {
                app.UseHsts();
            }
        }

        private static void ConfigureSecurityAndCaching(IApplicationBuilder app)
        {
            // Baseline-Security-Header für ALLE Responses - inkl. SPA-Bundles, API-Calls, Assets.
            app.Use(async (context, next) =>
            {
                // Headers go into OnStarting because they can only be changed before the response
                // starts. Registering the callback this early covers responses from every later
                // middleware, including errors and static files.
                context.Response.OnStarting(() =>
                {
                    ApplySecurityHeaders(context.Response);
                    return Task.CompletedTask;
                });

                await next();
            });

            // Performance Optimization: Response Compression Middleware
            // MUSS vor StaticFiles aktiviert werden damit Compression erkannt wird
            app.UseResponseCompression();

            // The cache policy depends only on the request path and is set before later middleware
            // runs; paths that match no rule, such as API calls, get no Cache-Control from here.
            app.Use(async (context, next) =>
            {
                ApplyCacheHeaders(context.Request.Path.Value ?? string.Empty, context.Response);
                await next();
            });
        }

        private void ConfigureMaintenanceMinimalMode(IApplicationBuilder app)
        {
            // Resolved once from the root provider and captured by every endpoint below; it is the
            // singleton registered in the minimal branch of ConfigureServices.
            var startupMaintenanceModeService = app.ApplicationServices.GetRequiredService<MaintenanceModeService>();

            // Only routing, CORS, timeouts and /hc are active here. No JWT middleware, rate
            // limiter, authorization or controllers take part in this mode.
            app.UseRouting();
            app.UseCors("RenvodorPolicy");
            app.UseRequestTimeouts();
            app.UseHealthChecks("/hc");

            app.UseEndpoints(endpoints =>
            {
                // Answers from the service without a database, and isAdmin always returns false,
                // so clients can read the maintenance state even though no data layer exists.
                endpoints.MapGet("/api/maintenance/status", async context =>
                {
                    context.Response.ContentType = "application/json";
                    var status = await startupMaintenanceModeService.GetStatusAsync(context.RequestAborted);
                    await context.Response.WriteAsync(JsonSerializer.Serialize(status));
                });

                endpoints.MapGet("/api/maintenance/isAdmin", async context =>
                {
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(JsonSerializer.Serialize(false));
                });

                // Schedule, disable and emergency-disable all answer 409 Conflict with the same
                // message. The mode itself cannot change at runtime, because the pipeline is
                // chosen once at startup.
                endpoints.MapPost("/api/maintenance/schedule", async context =>
                {
                    context.Response.StatusCode = StatusCodes.Status409Conflict;
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(
                        JsonSerializer.Serialize(new { message = MaintenanceModeService.GetMinimalModeUnavailableMessage() }));
                });

                endpoints.MapPost("/api/maintenance/disable", async context =>
                {
                    context.Response.StatusCode = StatusCodes.Status409Conflict;
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(
                        JsonSerializer.Serialize(new { message = MaintenanceModeService.GetMinimalModeUnavailableMessage() }));
                });

                endpoints.MapPost("/api/maintenance/emergency-disable", async context =>
                {
                    context.Response.StatusCode = StatusCodes.Status409Conflict;
                    context.Response.ContentType = "application/json";
                    await context.Response.WriteAsync(
                        JsonSerializer.Serialize(new { message = MaintenanceModeService.GetMinimalModeUnavailableMessage() }));
                });

                // Handles every unmatched request in one of three ways. /api paths get 503 with
                // the JSON error, plus Retry-After when the service supplies seconds; other
                // non-browser requests get 503 JSON without that header; browser requests get 200
                // with the HTML page. Example: GET /index.html with Accept text/html returns the
                // maintenance page, not the SPA.
                endpoints.MapFallback(async context =>
                {
                    var status = await startupMaintenanceModeService.GetStatusAsync(context.RequestAborted);
                    var path = context.Request.Path.Value ?? string.Empty;

                    if (path.StartsWith("/api", StringComparison.OrdinalIgnoreCase))
                    {
                        var apiError = await startupMaintenanceModeService.CreateErrorDtoAsync(context.RequestAborted);

                        context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                        context.Response.ContentType = "application/json";
                        if (apiError.RetryAfterSeconds.HasValue)
                        {
                            context.Response.Headers.RetryAfter = apiError.RetryAfterSeconds.Value.ToString();
                        }

                        await context.Response.WriteAsync(JsonSerializer.Serialize(apiError));
                        return;
                    }

                    if (!IsBrowserRequest(context.Request))
                    {
                        context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                        context.Response.ContentType = "application/json";
                        await context.Response.WriteAsync(
                            JsonSerializer.Serialize(await startupMaintenanceModeService.CreateErrorDtoAsync(context.RequestAborted)));
                        return;
                    }

                    context.Response.StatusCode = StatusCodes.Status200OK;
                    context.Response.ContentType = "text/html; charset=utf-8";
                    await context.Response.WriteAsync(BuildMinimalMaintenanceHtml(status));
                });
            });
        }

        private static void ConfigureBackend(IApplicationBuilder app)
        {
            // Swagger nur bei Debugger - in Production ist das nur unnütze Attack Surface.
            if (Debugger.IsAttached)
            {
                app.UseSwagger();
                app.UseSwaggerUI(c => { c.SwaggerEndpoint("/swagger/v1/swagger.json", "webapi v1"); });
            }

            // These three run before routing, in this order, so RenvodorJwtMiddleware sees each
            // request before RenvodorActivityMiddleware and MaintenanceModeMiddleware. All three
            // also come before CORS and the rate limiter, so a request any of them ends early is
            // never counted against the limit.
            app.UseMiddleware<RenvodorJwtMiddleware>();
            app.UseMiddleware<RenvodorActivityMiddleware>();
            app.UseMiddleware<MaintenanceModeMiddleware>();

            // Routing Middleware (muss vor CORS)
            app.UseRouting();

            // CORS Middleware (nach UseRouting)
            app.UseCors("RenvodorPolicy");

            // Rate Limiting Middleware (nach UseRouting, vor UseAuthorization)
            app.UseRateLimiter();

            // Performance Optimization: Request Timeouts Middleware
            // Globaler Default-Timeout (2min); spezielle Endpoints verwenden [RequestTimeout("LongRunning")] für 10min
            app.UseRequestTimeouts();

            // Sits between UseRouting and UseEndpoints, where endpoint authorization metadata is
            // available.
            app.UseAuthorization();

            // Health Checks Middleware
            app.UseHealthChecks("/hc");

            app.UseEndpoints(endpoints =>
            {
                // Hub paths keep the /signalr_ prefix that the rate limiter and IsBackendRoute
                // test for; a new hub without it would be neither rate limited nor excluded from
                // the SPA fallback.
                endpoints.MapHub<NotificationsHub>("/signalr_notifications");
                endpoints.MapHub<PasswordRecoveryHub>("/signalr_passwordrecovery");
                endpoints.MapHub<DownloadHub>("/signalr_download");
                endpoints.MapHub<UpdateHub>("/signalr_update");
                endpoints.MapControllers();
            });
        }

        private void ConfigureSpa(IApplicationBuilder app, ILogger<Startup> logger)
        {
            // Expliziter ENV-Override aktiviert den Angular-Proxy auch im Debugger/Release-Build.
            // Ohne ENV muss der Debugger angehängt sein, sonst im Release nicht aktiv.
            string spaProxyUrl = Environment.GetEnvironmentVariable("SPA_PROXY_URL");
            // When the proxy is enabled through the debugger and UseSpaProxy alone, spaProxyUrl is
            // null and ConfigureSpaDevProxy falls back to its default dev server URL.
            bool useSpaProxy = !string.IsNullOrEmpty(spaProxyUrl) || (Debugger.IsAttached && Configuration.GetValue<bool>("UseSpaProxy"));
            if (useSpaProxy)
            {
                ConfigureSpaDevProxy(app, logger, spaProxyUrl);
            }
            else
            {
                ConfigureSpaStaticFiles(app);
            }
        }

        /// <summary>
        /// Both callbacks are registered in either mode. On stop, and only under Electron, a fresh
        /// scope clears every stored refresh token and saves once; in minimal mode no
        /// IApplicationDbContext is registered, GetService returns null and the null-conditional
        /// calls do nothing.
        /// </summary>
        private static void RegisterLifetimeCallbacks(IApplicationBuilder app,
            IHostApplicationLifetime lifetime, ILogger<Startup> logger)
        {
            lifetime.ApplicationStarted.Register(() =>
            {
                logger.LogDebug("ApplicationStarted.Register() aufgerufen");
                ElectronService.Instance.SetHostApplicationLifetime(lifetime);
            });

            lifetime.ApplicationStopped.Register(() =>
            {
                if (!ElectronService.Instance.IsElectronActive)
                {
                    return;
                }

                using var applicationScope = app.ApplicationServices.CreateScope();
                var serviceProvider = applicationScope.ServiceProvider;

                var applicationDbContext = serviceProvider.GetService<IApplicationDbContext>();
                // Loads all users that hold a refresh token, sets each token to null, and writes
                // the changes with the following SaveChanges, so no user row keeps a refresh token
                // after the desktop app stops.
                applicationDbContext?.Benutzers.Where(b => b.RefreshToken != null).ToList().ForEach(b => b.RefreshToken = null);
                applicationDbContext?.SaveChanges();
            });
        }

        private static void LogSpaRootPath(ILogger<Startup> logger)
        {
            var rootPath = ResolveClientAppRootPath();
            // Converts forward slashes to the platform separator before combining. A missing
            // directory is only logged as an error; startup continues.
            var absolutePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootPath.Replace('/', Path.DirectorySeparatorChar));
            if (!Directory.Exists(absolutePath))
            {
                logger.LogError("SPA-Ausgabeverzeichnis nicht gefunden: {ClientAppPath}", absolutePath);
                return;
            }

            logger.LogInformation("SPA RootPath: {ClientAppRootPath}", rootPath);
        }

        private static void ConfigureCulture()
        {
            // de-DE without user overrides, then the short date pattern is pinned to dd.MM.yyyy
            // and the long time to 24 hours, so one minute past one in the afternoon prints as
            // 13:01:00. This only changes the culture of the thread running Configure.
            var newCulture = new System.Globalization.CultureInfo("de-DE", false);
            newCulture.DateTimeFormat.ShortDatePattern = "dd.MM.yyyy";
            newCulture.DateTimeFormat.LongTimePattern = "HH:mm:ss"; // 24 Stunden Zeitformat
            System.Threading.Thread.CurrentThread.CurrentCulture = newCulture;
        }

        private static void ApplyCacheHeaders(string path, HttpResponse response)
        {
            // The first matching rule wins. Root, index.html and PWA control files get no-cache;
            // hashed bundles get a one-year immutable lifetime; other assets get a shorter public
            // lifetime; anything else gets no Cache-Control. Example: /main.3f2a9c1b.js is
            // immutable, /assets/logo.png gets the shorter lifetime, /api/x gets nothing.
            if (path == "/" ||
                path.EndsWith("/index.html", StringComparison.OrdinalIgnoreCase) ||
                IsPwaControlFileRequest(path))
            {
                ApplyNoCacheHeaders(response);
                return;
            }

            // Fingerprinted bundles can be cached aggressively.
            if (IsHashedBundleRequest(path))
            {
                // Aggressives Caching für 1 Jahr - content hash im Filename garantiert Frische
                response.Headers.Append(CACHE_CONTROL_HEADER, "public, max-age=31536000, immutable");
                return;
            }

            // Other static assets (images, fonts) can be cached moderately long.
            if (IsStaticAssetRequest(path))
            {
                response.Headers.Append(CACHE_CONTROL_HEADER, "public, max-age=604800");
            }
        }

        private static void ConfigureSpaDevProxy(
            IApplicationBuilder app,
            ILogger<Startup> logger,
            string spaProxyUrl)
        {
            // Fallback to default dev server port if not set
            string proxyUrl = spaProxyUrl ?? "http://localhost:4200";
            logger.LogInformation("SPA Proxy aktiv: {SpaProxyUrl}", proxyUrl);

            // Nur nicht-API-Routen an den Proxy weiterleiten
            app.MapWhen(context =>
                    !IsBackendRoute(context.Request.Path.Value), builder =>
                builder.UseSpa(spa => { spa.UseProxyToSpaDevelopmentServer(proxyUrl); }));
        }

        private static void ConfigureSpaStaticFiles(IApplicationBuilder app)
        {
            // Production: Serve SPA static files
            var staticFileOptions = CreateSpaStaticFileOptions();
            // Files that exist under the SPA root are served first with the options below; only
            // requests that match no file reach the default-page branch.
            app.UseSpaStaticFiles(staticFileOptions);

            // Nur SPA-Default-Pages bedienen (keine API-/SignalR-Routen)
            app.MapWhen(context =>
                    ShouldServeSpaDefaultPage(context.Request.Path.Value), builder => builder.UseSpa(spa =>
                {
                    spa.Options.DefaultPageStaticFileOptions = staticFileOptions;
                }));
        }

        private static StaticFileOptions CreateSpaStaticFileOptions()
        {
            var provider = new FileExtensionContentTypeProvider();
            // Neither extension is in the default map, and the static file middleware does not
            // serve unknown types, so without these entries .aff and .dic files would not be
            // delivered.
            provider.Mappings[".aff"] = "text/plain";
            provider.Mappings[".dic"] = "text/plain";

            return new StaticFileOptions
            {
                ContentTypeProvider = provider,
                OnPrepareResponse = ctx => { ApplySecurityHeaders(ctx.Context.Response); }
            };
        }

        private static bool ShouldServeSpaDefaultPage(string? path)
        {
            var pathValue = path ?? string.Empty;
            if (IsBackendRoute(pathValue))
            {
                return false;
            }

            // Example: /klassen/5 ends in "5" and gets index.html; /klassen/bericht.pdf contains a
            // dot and does not; "/" splits into an empty last segment and gets index.html, as does
            // a null path.
            var lastSegment = pathValue.Split('/').LastOrDefault() ?? string.Empty;
            return !lastSegment.Contains('.');
        }

        private static bool IsHashedBundleRequest(string path)
        {
            // Requires a dot, 8 to 20 hex characters in either case, another dot and js, css, woff
            // or woff2 at the very end. Example: /styles.a1b2c3d4.css matches, while /styles.css
            // and /chunk-A1B2C3D4.js do not, the latter because the hash follows a hyphen.
            return System.Text.RegularExpressions.Regex.IsMatch(path,
                @"\.[a-f0-9]{8,20}\.(js|css|woff2?)$",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private static bool IsStaticAssetRequest(string path)
        {
            // Anything under /assets counts regardless of extension, as does any path ending in
            // one of the listed image or font extensions.
            return path.StartsWith("/assets", StringComparison.OrdinalIgnoreCase) ||
                   System.Text.RegularExpressions.Regex.IsMatch(path, @"\.(png|jpg|jpeg|gif|ico|svg|woff2?|ttf|eot)$",
                       System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        private static bool IsBackendRoute(string? path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Plain prefix checks, so paths such as /hcx or /apiary also count as backend routes
            // and are never given the SPA page or proxied.
            return path.StartsWith("/api", StringComparison.OrdinalIgnoreCase) ||
                   path.StartsWith("/signalr_", StringComparison.OrdinalIgnoreCase) ||
                   path.StartsWith("/swagger", StringComparison.OrdinalIgnoreCase) ||
                   path.StartsWith("/hc", StringComparison.OrdinalIgnoreCase);
        }

        private static void ApplySecurityHeaders(HttpResponse response)
        {
            // Assigned by indexer, so repeated calls on one response replace the values rather
            // than duplicating them.
            response.Headers["X-Content-Type-Options"] = "nosniff";
            response.Headers["X-Frame-Options"] = "SAMEORIGIN";
            response.Headers["X-XSS-Protection"] = "1; mode=block";
            response.Headers["Referrer-Policy"] = "strict-origin-when-cross-origin";
            response.Headers["Permissions-Policy"] = "accelerometer=(), camera=(), geolocation=(), gyroscope=(), magnetometer=(), microphone=(), payment=(), usb=()";
            // Allows scripts and styles from the same origin plus inline code; images and fonts
            // also from data: URIs; connections to the same origin, any wss: endpoint and blob:.
            // Plugins are blocked, and forms and base URLs are limited to the same origin.
            response.Headers["Content-Security-Policy"] =
                "default-src 'self'; " +
                "script-src 'self' 'unsafe-inline'; " +
                "style-src 'self' 'unsafe-inline'; " +
                "img-src 'self' data: blob:; " +
                "font-src 'self' data:; " +
                "connect-src 'self' wss: blob:; " +
                "worker-src 'self' blob:; " +
                "frame-src 'self' blob:; " +
                "object-src 'none'; " +
                "base-uri 'self'; " +
                "form-action 'self';";
        }

        /// <summary>
        /// Runs synchronously during Configure. After migration, the realm conversion is only
        /// attempted when the applied migrations match the defined list exactly. Migration errors
        /// are logged and rethrown to the outer catch, which, like a conversion error, ends in
        /// ShowMessageAndQuit.
        /// </summary>
        private static void TryDbMigration(IApplicationDbContext? context, ILogger<Startup> logger,
            IHostApplicationLifetime lifetime)
        {
            if (context is null)
            {
                logger.LogWarning("Skipping database initialization because maintenance minimal mode is active.");
                return;
            }

            try
            {
                // The data directory is only created under Electron; elsewhere it must already
                // exist for the realm check and the Sqlite file.
                if (!Directory.Exists(FzConfig.DataPath) && ElectronService.Instance.IsElectronActive)
                {
                    Directory.CreateDirectory(FzConfig.DataPath);
                }

                var zentralRealmPath = Path.Combine(FzConfig.DataPath, "zentral.realm");

                // Migrations
                IEnumerable<string> migrationsNeeded;
                try
                {
                    // Migrate runs only when more migrations are defined than applied. If the
                    // counts are equal but the lists differ, or more are applied, nothing is
                    // migrated and the check below returns. Example: 12 defined and 10 applied
                    // runs Migrate, while 10 defined and 12 applied only logs the error.
                    migrationsNeeded = context.Database.GetMigrations();
                    var migrationsApplied = context.Database.GetAppliedMigrations();
                    if (!migrationsNeeded.SequenceEqual(migrationsApplied))
                    {
                        if (migrationsNeeded.Count() > migrationsApplied.Count())
                        {
                            context.Database.Migrate();
                            migrationsNeeded = context.Database.GetMigrations();
                            migrationsApplied = context.Database.GetAppliedMigrations();
                        }
                    }

                    if (!migrationsNeeded.SequenceEqual(migrationsApplied))
                    {
                        logger.LogError("Datenbank nicht auf dem aktuellen Stand!");
                        // A mismatch is logged and ends initialization without stopping the host;
                        // only exceptions reach ShowMessageAndQuit.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Fehler bei der Migration der Datenbank");
                    throw;
                }


                // Conversion is attempted only while zentral.realm exists and the Benutzers table
                // is empty, so a start after a successful conversion skips it even if deleting the
                // file failed.
                if (File.Exists(zentralRealmPath))
                {
                    if (context.Benutzers.Any())
                    {
                        logger.LogWarning(
                            "Es wurden bereits Bnutzer in der SQLite-Datenbank gefunden. Eine erneute Migration wird nicht durchgeführt!");
                    }
                    else
                    {
                        try
                        {
                            //Konvertierung der Datenbank auf dem Konvertierungsservice
                            ConvertZentralDb(context, zentralRealmPath);
                            //Alte Datenbankdateien löschen
                            try
                            {
                                // Deletion errors are ignored so that a completed conversion still
                                // lets the host start; the empty-table check above keeps the data
                                // from being imported twice.
                                File.Delete(zentralRealmPath);
                                File.Delete(zentralRealmPath + ".lock");
                                Directory.Delete(zentralRealmPath + ".management");
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                        catch (Exception ex)
                        {
                            var msg =
                                "Fehler bei Konvertierung der Datenbank. Starten Sie die Anwendung in wenigen Minuten erneut für einen weiteren Versuch. Besteht das Problem weiterhin, wenden Sie sich bitte an den PriraRen Evo Support unter support@vendor.example";
                            // A conversion error stops the application with a retry hint. The
                            // realm file stays in place, because deletion only runs after
                            // ConvertZentralDb returns.
                            ShowMessageAndQuit(logger, lifetime, ex, msg);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var msg =
                    "Fehler bei Initialisierung der Datenbank. Wenden Sie sich bitte an den PriraRen Evo Support unter support@vendor.example";
                ShowMessageAndQuit(logger, lifetime, ex, msg);
            }
        }

        private static void ConvertZentralDb(IApplicationDbContext context, string zentralRealmPath)
        {
            // Uploads the file as the multipart field "file" to the converter, blocks until the
            // reply arrives, and reads the body as a JSON string whose content is itself the
            // Zentraldaten JSON, which is why it is deserialized twice.
            using var file = File.OpenRead(zentralRealmPath);
            //Datenbank an Konvertierungsserver senden
            using var formFile = new MultipartFormDataContent();
            var filedata = new StreamContent(file);
            filedata.Headers.Add("Content-Type", "application/octet-stream");
            filedata.Headers.Add("Content-Disposition", "form-data; name=\"file\"; filename=\"benutzer.realm\"");
            formFile.Add(filedata, "file", "zentral.realm");
            var t = Task.Run(() => HttpService.Instance.HttpClient.PostAsync(
                $"{FzConfig.RealmConverterUrl}migrate-zentraldb", formFile));
            t.Wait();
            // A body that is not a JSON string makes deserialization throw, which TryDbMigration
            // reports as a conversion failure.
            var rawJson = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(t.Result.Content.ReadAsStringAsync().Result);
            var scopeDataMongo =
                Newtonsoft.Json.JsonConvert.DeserializeObject<Zentraldaten>(rawJson,
                    new Newtonsoft.Json.JsonSerializerSettings { ContractResolver = new BackupJsonContractResolver() });

            //Migration der Benutzer
            BenutzerMapper.AddFromScope(context, scopeDataMongo.BenutzerScope);

            //Migration der Lizenzen
            LizenzMapper.AddFromScope(context, scopeDataMongo.LizenzScope);

            context.SaveChanges();
        }

        /// <summary>
        /// Logs first. Under Electron it shows a message box, ends the Electron processes and
        /// requests shutdown. Otherwise it waits one second, checks for Electron once more with the
        /// same steps, and finally only requests shutdown.
        /// </summary>
        private static void ShowMessageAndQuit(ILogger<Startup> logger, IHostApplicationLifetime lifetime, Exception ex,
            string msg)
        {
            logger.LogError(ex, msg);


            if (ElectronService.Instance.IsElectronActive)
            {
                ElectronService.Instance.ShowErrorMessageBox("Fehler", msg);

                // Prüfung ob andere Prozesse oder sogar der Mainprozess vom Electronstart fehlschlugen
                ElectronService.KillPriraRenElectronProcesses();
                lifetime.StopApplication();

                return;
            }

            Thread.Sleep(1000);
            //Prüfung, ob Electron noch aktiv ist
            if (ElectronService.Instance.IsElectronActive)
            {
                ElectronService.Instance.ShowErrorMessageBox("Fehler", msg);

                // Prüfung ob andere Prozesse oder sogar der Mainprozess vom Electronstart fehlschlugen
                ElectronService.KillPriraRenElectronProcesses();
                lifetime.StopApplication();

                return;
            }

            logger.LogDebug("leise sterben - kein Electron zu finden");
            lifetime.StopApplication();
        }
      
        private static void CleanupFiles(string sPath, int? iDayDelAge, bool root, ILogger<Startup> logger)
        {
            if (iDayDelAge != 0)
            {
                foreach (string file in Directory.GetFiles(sPath))
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (iDayDelAge != null && (fileInfo.LastWriteTime >= DateTime.Now.AddDays((int)iDayDelAge * (-1))))
                    {
                        continue;
                    }
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Electron-App-Path konnte nicht komplett gelöscht werden.");
                    }
                }
                foreach (string dir in Directory.GetDirectories(sPath))
                {
                    CleanupFiles(dir, iDayDelAge, false, logger);
                }

                if (Directory.GetFiles(sPath).Length == 0 && Directory.GetDirectories(sPath).Length == 0 && root == false)
                {
                    try
                    {

                        Directory.Delete(sPath);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Electron-App-Path konnte nicht komplett gelöscht werden.");
                    }

                }
            }
        }
    }
}
