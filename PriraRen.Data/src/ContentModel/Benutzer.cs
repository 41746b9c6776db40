/*
 * Entity for one user account, holding login data, password-recovery state, the active year group,
 * owned collections and profile fields. TypeGen exports it as a TypeScript interface without its
 * base class. Attributes on each property decide whether it becomes an EF Core column, appears in
 * JSON or shows up in the generated TypeScript. The recovery state is stored as a string column
 * and exposed as an enum through an unmapped wrapper property that reads and writes that string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using PriraRen.Server.Mapping;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.ContentModel;

[ExportTsInterface]
[TsIgnoreBase]
public class Benutzer : Metadata
{
    [Key, JsonIgnoreForBackup]
    public Guid Id { get; set; }

    public string Benutzername { get; set; } = string.Empty;

    [JsonIgnoreForGui]
    public string Passwort { get; set; } = string.Empty;

    [JsonIgnoreForGui]
    public string PasswortHash { get; set; } = string.Empty;

    public string? Kundennummer { get; set; }

    [TsIgnore, JsonIgnore]
    public RefreshToken? RefreshToken { get; set; }

    [TsIgnore, JsonIgnoreForGui]
    public string PasswordRecoveryRegistrationStateWert { get; set; } = PasswordRecoveryRegistrationState.NotConfigured.ToString();

    /// <summary>
    /// NotMapped keeps EF Core from creating a column for the wrapper, and StringEnumConverter
    /// writes the member name into JSON instead of its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [NotMapped]
    public PasswordRecoveryRegistrationState PasswordRecoveryRegistrationState
    {
        // Enum.Parse is case-sensitive here and throws ArgumentException for empty text or any
        // name that is not a member, so anything written directly to the string column must be an
        // exact enum name such as "NotConfigured".
        get { return Enum.Parse<PasswordRecoveryRegistrationState>(PasswordRecoveryRegistrationStateWert); }
        set { PasswordRecoveryRegistrationStateWert = value.ToString(); }
    }

    /// <summary>
    /// ActiveJahrgangId and ActiveJahrgang form a nullable foreign key and its navigation; only the
    /// id reaches JSON, because the navigation is ignored.
    /// </summary>
    [TsOptional]
    public Guid? ActiveJahrgangId { get; set; }

    [JsonIgnore]
    public JahrgangContainer? ActiveJahrgang { get; set; }

    [TsIgnore, JsonIgnore]
    public ICollection<JahrgangContainer> Jahrgaenge { get; } = new HashSet<JahrgangContainer>();

    [TsIgnore, JsonIgnore]
    public ICollection<BenutzerTextbaustein> BenutzerTextbausteins { get; } = new HashSet<BenutzerTextbaustein>();

    [TsIgnore, JsonIgnore]
    public ICollection<BenutzerKPRaster> BenutzerKPRasters { get; } = new HashSet<BenutzerKPRaster>();

    [TsIgnore, JsonIgnore]
    public ICollection<TransferFile> TransferFiles { get; } = new HashSet<TransferFile>();

    public string ConnectionId { get; set; } = string.Empty;

    public bool AccountActivated { get; set; }
    public bool IsLegacyAccount { get; set; }

    [TsOptional]
    public string? Email { get; set; }

    [TsOptional]
    public string? Vorname { get; set; }

    [TsOptional]
    public string? Name { get; set; }

    [TsOptional]
    public string? Unterschrift { get; set; }

    public bool IsConvertedToSqlite { get; set; }

    /// <summary>Ausstehende neue E-Mail-Adresse (noch nicht bestätigt).</summary>
    [TsOptional]
    public string? PendingEmail { get; set; }

    /// <summary>Ablaufdatum des Bestätigungslinks für die ausstehende E-Mail-Adresse.</summary>
    public DateTime? PendingEmailExpiresAt { get; set; }

    public string PasswordRecoveryEmail { get; set; } = string.Empty;

    [JsonIgnoreForGui]
    public string PasswordRecoverySignature { get; set; } = string.Empty;

    [JsonIgnoreForGui]
    public string PasswordRecoveryOldPasswordHash { get; set; } = string.Empty;

    [JsonIgnoreForGui]
    public string PasswordRecoveryPasswordHash { get; set; } = string.Empty;

    /// <summary>
    /// Token is not mapped to a column, so it is empty on every instance loaded from the database
    /// until code sets it again.
    /// </summary>
    [NotMapped, JsonIgnoreForBackup]
    public string Token { get; set; } = string.Empty;

    /// <summary>
    /// New instances start with the current local time; EF Core assigns stored values after
    /// construction, so loaded entities keep their persisted timestamps.
    /// </summary>
    public DateTimeOffset LastLogin { get; set; } = DateTimeOffset.Now;

    public DateTimeOffset LastAction { get; set; } = DateTimeOffset.Now;

    public string RealmFileName { get; set; } = string.Empty;

    /// <summary>
    /// This is neither mapped, serialized to JSON nor exported by TypeGen, so the value exists only
    /// in memory on this instance and is gone once the entity is reloaded.
    /// </summary>
    [TsIgnore, NotMapped, JsonIgnore]
    public string EncryptionKey { get; set; } = string.Empty;

    public string TempLastMongoJahrgangId { get; set; } = string.Empty;

    public bool HasConfirmedDisclaimer { get; set; }

    public string Settings { get; set; } = string.Empty;

    /// <summary>
    /// JsonConstructor makes Json.NET use this parameterless constructor when deserializing.
    /// </summary>
    [JsonConstructor]
    public Benutzer() { }
    public Benutzer(Schullizenz schullizenz) { }
}
