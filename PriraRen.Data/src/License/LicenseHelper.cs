/*
 * Signs and checks strings with RSA over a SHA-1 hash of their UTF-8 bytes, and turns images into
 * byte arrays and back. A Base64 signature from ComputeSignature passes IsSignatureValid for the
 * same string when that method gets the matching public key. Both methods take keys in the RSA XML
 * key string format.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PriraRen.Server.License;

public class LicenseHelper
{
    public static bool IsSignatureValid(string signatureString, string? signature, string pubKey)
    {
        // A missing signature counts as invalid before any key parsing or hashing.
        if (signature is null)
        {
            return false;
        }

        var rsa = new RSACryptoServiceProvider();
        var e = new UTF8Encoding();
        var sha1 = SHA1.Create("System.Security.Cryptography.SHA1Managed");
        if (sha1 is null)
        {
            throw new InvalidOperationException("Konnte SHA1Managed nicht erzeugen");
        }

        rsa.FromXmlString(pubKey);

        var hash = sha1.ComputeHash(e.GetBytes(signatureString));
        var oid = CryptoConfig.MapNameToOID("SHA1");
        // The result is false if the SHA1 OID cannot be resolved. A signature that is not valid
        // Base64 makes FromBase64String throw a FormatException rather than return false.
        return oid is not null && rsa.VerifyHash(hash, oid, Convert.FromBase64String(signature));
    }

    public static string ComputeSignature(string signatureString, string privKey)
    {
        var rsa = new RSACryptoServiceProvider();
        var e = new UTF8Encoding();
        var sha1 = SHA1.Create("System.Security.Cryptography.SHA1Managed");
        if (sha1 is null)
        {
            throw new InvalidOperationException("Konnte SHA1Managed nicht erzeugen");
        }

        rsa.FromXmlString(privKey);

        var hash = sha1.ComputeHash(e.GetBytes(signatureString));
        return Convert.ToBase64String(rsa.SignHash(hash, CryptoConfig.MapNameToOID("SHA1")!));
    }

    public static Image? Array2Image(byte[] array)
    {
        using var mStream = new MemoryStream(array);
        return Image.FromStream(mStream);
    }

    public static byte[] Image2Array(Image image)
    {
        using var mStream = new MemoryStream();
        // The bytes are PNG whatever format the image came from.
        image.Save(mStream, System.Drawing.Imaging.ImageFormat.Png);
        return mStream.ToArray();
    }
}
