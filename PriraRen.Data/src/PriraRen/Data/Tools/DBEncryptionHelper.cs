/*
 * Encrypts and decrypts stored values with the current user's EncryptionKey, which comes from a
 * static IUserAccessor. EncryptionServiceConfigure must be called before any other method. Objects
 * are serialized to JSON with Newtonsoft before encryption and deserialized after decryption.
 * StringEncryptionHelper does the ciphering, and every write uses format version 1.
 */
using PriraRen.Server.ContentModel;
using Newtonsoft.Json;
namespace PriraRen.Data.Tools;

public static class DBEncryptionHelper
{
    /// <summary>
    /// A single accessor is shared by every caller in the process; calling
    /// EncryptionServiceConfigure again replaces it for all of them.
    /// </summary>
    private static IUserAccessor? _userAccessor;

    public static void EncryptionServiceConfigure(IUserAccessor userAccessor)
    {
        _userAccessor = userAccessor;
    }

    public static byte[] EncryptAndSerialize(object v)
    {
        if (_userAccessor == null)
            throw new InvalidOperationException("ContextAccessor nicht initialisiert");
        var user = _userAccessor.GetUser();
        if (user == null)
            throw new InvalidOperationException("Benutzer nicht initialisiert");
        // This null check comes after the accessor and user checks, so even a null value needs a
        // configured user.
        if (v == null) return null!;
        return StringEncryptionHelper.Encrypt(JsonConvert.SerializeObject(v), user.EncryptionKey, 1);
    }

    public static T DecryptAndDeserialize<T>(byte[] v)
    {
        // Null bytes give a new default-constructed T before any user check, so this path works
        // unconfigured; Activator throws if T has no parameterless constructor.
        if (v == null) return Activator.CreateInstance<T>();
        if (_userAccessor == null)
            throw new InvalidOperationException("ContextAccessor nicht initialisiert");

        var user = _userAccessor.GetUser();
        if (user == null)
            throw new InvalidOperationException("Benutzer nicht initialisiert");

        return JsonConvert.DeserializeObject<T>(StringEncryptionHelper.Decrypt(v, user.EncryptionKey))!;


    }

    public static byte[] Encrypt(string v)
    {
        if (_userAccessor == null)
            throw new InvalidOperationException("ContextAccessor nicht initialisiert");

        var user = _userAccessor.GetUser();
        if (user == null)
            throw new InvalidOperationException("Benutzer nicht initialisiert");

        return StringEncryptionHelper.Encrypt(v, user.EncryptionKey, 1);

    }

    public static string Decrypt(byte[] v)
    {

        if (_userAccessor == null)
            throw new InvalidOperationException("ContextAccessor nicht initialisiert");

        var user = _userAccessor.GetUser();
        if (user == null)
            throw new InvalidOperationException("Benutzer nicht initialisiert");
        return StringEncryptionHelper.Decrypt(v, user.EncryptionKey);

    }
}
