// Stand-in for the password-recovery / account-activation mail service (FzConfig.PasswordRecoveryServiceUrl) and the
// login statistics host (FzConfig.StatsUrl). The recovery service keeps e-mail -> recovery hash (and whether the
// address is confirmed) in <STUBS_DATA>/recovery/accounts.json, writes each mail it would send as a text file into
// <STUBS_DATA>/recovery/mails (the activation mail carries the link /recovery/activate that confirms the address),
// signs "email:hash" with recovery-private-key.pem (RSA PKCS#1 v1.5, SHA-256, Base64) once the address is confirmed,
// and decrypts passwordCrypt (RSA-OAEP SHA-256) for the password mail. Statistics calls are appended to
// <STUBS_DATA>/stats.log.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

static class AccountsStubs
{
    record Konto(string Hash, bool Aktiviert, string Code);

    public static void MapAccounts(this WebApplication app, string dataPath)
    {
        var folder = Directory.CreateDirectory(Path.Combine(dataPath, "recovery")).FullName;
        var mails = Directory.CreateDirectory(Path.Combine(folder, "mails")).FullName;
        var store = Path.Combine(folder, "accounts.json");
        var gate = new object();
        var rsa = RSA.Create();
        rsa.ImportFromPem(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "recovery-private-key.pem")));

        Dictionary<string, Konto> Load() => File.Exists(store)
            ? JsonSerializer.Deserialize<Dictionary<string, Konto>>(File.ReadAllText(store))! : new();
        void Save(Dictionary<string, Konto> konten) => File.WriteAllText(store, JsonSerializer.Serialize(konten));
        string Sign(string email, string hash) =>
            Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(email + ":" + hash), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        bool Verify(string email, string hash, string signature)
        {
            try { return rsa.VerifyData(Encoding.UTF8.GetBytes(email + ":" + hash), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1); }
            catch (FormatException) { return false; }
        }
        void Mail(string to, string subject, string body) => File.WriteAllText(
            Path.Combine(mails, $"{DateTime.UtcNow:yyyyMMddHHmmssfffffff}-{Path.GetFileName(to)}.txt"),
            $"To: {to}\nSubject: {subject}\n\n{body}\n");

        var recovery = app.MapGroup("/recovery").AddEndpointFilter(async (context, next) =>
            string.IsNullOrEmpty(context.HttpContext.Request.Query["token"]) && context.HttpContext.Request.Path != "/recovery/activate"
                ? Results.Text("token fehlt", statusCode: StatusCodes.Status401Unauthorized) : await next(context));

        recovery.MapGet("/requestactivationemail", (HttpRequest request, string email, string passwordhash) =>
        {
            var code = Guid.NewGuid().ToString("N");
            lock (gate)
            {
                var konten = Load();
                konten[email.ToLowerInvariant()] = new Konto(passwordhash, false, code);
                Save(konten);
            }
            var link = $"{request.Scheme}://{request.Host}/recovery/activate?email={Uri.EscapeDataString(email)}&code={code}";
            Mail(email, "E-Mail-Adresse bestätigen", "Bitte bestätigen Sie Ihre E-Mail-Adresse: " + link);
            return Results.Text("Aktivierungs-E-Mail an " + email + " gesendet");
        });

        recovery.MapGet("/activate", (string email, string code) =>
        {
            lock (gate)
            {
                var konten = Load();
                if (!konten.TryGetValue(email.ToLowerInvariant(), out var konto) || konto.Code != code)
                    return Results.Text("Unbekannter Link", statusCode: StatusCodes.Status404NotFound);
                konten[email.ToLowerInvariant()] = konto with { Aktiviert = true };
                Save(konten);
            }
            return Results.Text("E-Mail-Adresse bestätigt");
        });

        // Empty until the address is confirmed, then the signature of the stored hash.
        recovery.MapGet("/requestsignaturefromactivation", (string email) =>
        {
            Konto? konto;
            lock (gate) Load().TryGetValue(email.ToLowerInvariant(), out konto);
            return Results.Text(konto is { Aktiviert: true } ? Sign(email, konto.Hash) : "");
        });

        recovery.MapGet("/requestsignaturewithoutactivation", (string email, string passwordhash, string oldpasswordhash, string oldsignature) =>
        {
            if (!Verify(email, oldpasswordhash, oldsignature))
                return Results.Text("Die alte Signatur ist ungültig", statusCode: StatusCodes.Status400BadRequest);
            lock (gate)
            {
                var konten = Load();
                konten[email.ToLowerInvariant()] = new Konto(passwordhash, true, "");
                Save(konten);
            }
            return Results.Text(Sign(email, passwordhash));
        });

        // Empty body on success; any text is the error.
        recovery.MapGet("/requestpassword", (string email, string passwordCrypt, string signature) =>
        {
            Konto? konto;
            lock (gate) Load().TryGetValue(email.ToLowerInvariant(), out konto);
            if (konto == null || !Verify(email, konto.Hash, signature))
                return Results.Text("Die Signatur für " + email + " ist ungültig");
            string password;
            try { password = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(passwordCrypt), RSAEncryptionPadding.OaepSHA256)); }
            catch (Exception e) when (e is FormatException or CryptographicException) { return Results.Text("Das Passwort kann nicht entschlüsselt werden"); }
            Mail(email, "Ihr Passwort", "Ihr Passwort lautet: " + password);
            return Results.Text("");
        });

        app.MapGet("/stats", (string? version, string? kundennummer, string? benutzer) =>
        {
            lock (gate)
                File.AppendAllText(Path.Combine(dataPath, "stats.log"), $"{DateTime.UtcNow:O} {version} {kundennummer} {benutzer}\n");
            return Results.Text("OK");
        });
    }
}
