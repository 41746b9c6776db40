// Stand-in for the maker's servers that the program calls: licence catalogue, password recovery, statistics,
// transfer, text modules, competence profiles and the legacy Realm converter. One small app on
// http://localhost:5080 (FzConfig's default, STUBS_URL sets another); what they store lies under STUBS_DATA
// (default: the folder stub-data beside the app). Each route is added with the job that calls it.
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(Environment.GetEnvironmentVariable("STUBS_URL") ?? "http://localhost:5080");
var app = builder.Build();
var dataPath = Environment.GetEnvironmentVariable("STUBS_DATA") ?? Path.Combine(AppContext.BaseDirectory, "stub-data");
Directory.CreateDirectory(dataPath);

app.MapGet("/", () => "PriraRen stand-in services");
app.MapLizenz(dataPath);
app.MapTextbaustein(dataPath);
app.MapTransfer(dataPath);
app.MapRealm(dataPath);
app.MapKoennensprofil(dataPath);
app.MapAccounts(dataPath);

app.Run();
