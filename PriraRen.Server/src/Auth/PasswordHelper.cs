using System.Security.Cryptography;
using System.Text;

namespace PriraRen.Server.Auth;

/// <summary>
/// Password hashes and the exchange with the password-recovery service. Only that service holds the
/// private key to <see cref="RecoveryPublicKey"/>: it decrypts what EncryptPassword wrote in order to
/// mail a password back, and it signs "email:passwordHash" (UTF-8, RSA PKCS#1 v1.5 with SHA-256,
/// Base64) once the address is confirmed.
/// </summary>
public static class PasswordHelper
{
    private const string RecoveryPublicKey = """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAoqOvmwiXBj8Rp+DzDDxn
        JDGHLxXv5a59jkqO2L8UL6g053k2ZO3LBFGWVG3oO7Mt7IqMnGF0GR7WCDmhvLRk
        COgDeDxTXeMcHcw9R/ICA+uiErSx6wkI/lklxxEcLK3k4auTdywtCnN22qQ8XwtZ
        hYZ5jW5m8P2DjNMm/I76m2w0yGj2a5yduSiGz/S7au6kJz2YG5D7Pz0Oy2SrfRrN
        pQBDPAV3y9xnVmcHf+GEEJruplzhlnNO1jGxWMigjI2tCJq78TlDf9CXJTvumFn+
        VlQGyEgZZj7+QLg/yVQAsmzqobOFwXDhRLeARVOyAQ6tcCSgjyDg52YmKxzLqu7X
        ZwIDAQAB
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// Login hash: unsalted SHA-256 in Base64, so that it can be compared in SQL and checked on other
    /// machines (transfer files).
    /// </summary>
    public static string ComputePasswordHash(string password)
    {
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
    }

    /// <summary>
    /// Hash the recovery service signs: SHA-512 in lower-case hex, distinct from the login hash.
    /// </summary>
    public static string ComputePasswordHashForRecovery(string password)
    {
        return Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(password)));
    }

    /// <summary>
    /// Encrypts the password for the recovery service (RSA-OAEP with SHA-256, Base64).
    /// </summary>
    public static string EncryptPassword(string password)
    {
        using var rsa = CreateRecoveryKey();
        return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password), RSAEncryptionPadding.OaepSHA256));
    }

    public static bool VerifySignatureForRecovery(string email, string passwordHash, string signature)
    {
        try
        {
            using var rsa = CreateRecoveryKey();
            return rsa.VerifyData(Encoding.UTF8.GetBytes(email + ":" + passwordHash),
                Convert.FromBase64String(signature.Trim()), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static RSA CreateRecoveryKey()
    {
        var rsa = RSA.Create();
        rsa.ImportFromPem(RecoveryPublicKey);
        return rsa;
    }
}
