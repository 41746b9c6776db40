/*
 * Stores, reads, lists and deletes per-user backup zip files in an S3 bucket. Each object key is
 * built from the configured prefix, the user key, a slash and the file name, so one user's backups
 * share a key prefix that listing depends on. Bucket name and prefix are read from
 * AutoBackupSettings at construction.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;

using Microsoft.Extensions.Options;

namespace PriraRen.Server.Backup;

/// <summary>
/// S3-based implementation of <see cref="IBackupStorageProvider"/>.
/// Used when no local backup directory is configured.
/// </summary>
public class S3BackupStorageProvider : IBackupStorageProvider
{
    private readonly IAmazonS3 _s3;
    private readonly AutoBackupSettings _settings;
    private readonly ILogger<S3BackupStorageProvider> _logger;

    public S3BackupStorageProvider(IAmazonS3 s3, IOptions<AutoBackupSettings> settings, ILogger<S3BackupStorageProvider> logger)
    {
        _s3 = s3;
        _settings = settings.Value;
        _logger = logger;
    }

    /// <summary>
    /// The prefix is joined without a separator, so it must carry its own trailing slash if one is
    /// wanted; for example, prefix "backups/", user "42" and file "a.zip" give "backups/42/a.zip".
    /// </summary>
    private string GetKey(string userKey, string fileName) => _settings.S3Prefix + userKey + "/" + fileName;

    public async Task SaveAsync(string userKey, string fileName, Stream content, CancellationToken ct = default)
    {
        string key = GetKey(userKey, fileName);
        using TransferUtility utility = new TransferUtility(_s3);

        // AutoCloseStream is false, so the caller keeps ownership of the content stream and must
        // dispose it after the upload.
        TransferUtilityUploadRequest uploadRequest = new TransferUtilityUploadRequest
        {
            BucketName = _settings.S3BucketName,
            Key = key,
            InputStream = content,
            ContentType = "application/zip",
            AutoCloseStream = false
        };

        await utility.UploadAsync(uploadRequest, ct);
        _logger.LogDebug("S3 Upload: {Key}", key);
    }

    public async Task<Stream> GetAsync(string userKey, string fileName, CancellationToken ct = default)
    {
        string key = GetKey(userKey, fileName);
        GetObjectResponse response = await _s3.GetObjectAsync(
            new GetObjectRequest { BucketName = _settings.S3BucketName, Key = key }, ct);
        // The returned stream reads the object body from S3, and the caller is responsible for
        // disposing it.
        return response.ResponseStream;
    }

    public async Task<IReadOnlyList<BackupFileInfo>> ListAsync(string userKey, CancellationToken ct = default)
    {
        // Matches the layout of GetKey, so cutting this prefix's length off each key leaves the
        // file name.
        string prefix = _settings.S3Prefix + userKey + "/";
        List<BackupFileInfo> result = new List<BackupFileInfo>();

        string? continuationToken = null;
        // Each request returns one page; the loop follows NextContinuationToken until the listing
        // is no longer truncated.
        do
        {
            ListObjectsV2Response listResponse = await _s3.ListObjectsV2Async(new ListObjectsV2Request
            {
                BucketName = _settings.S3BucketName,
                Prefix = prefix,
                ContinuationToken = continuationToken
            }, ct);

            if (listResponse.S3Objects != null)
            {
                foreach (S3Object obj in listResponse.S3Objects)
                {
                    // Objects nested deeper under the prefix keep their sub-path in the name, such
                    // as "old/a.zip".
                    string fileName = obj.Key.Substring(prefix.Length);
                    // Non-zip objects are skipped, and the check ignores case, so ".ZIP" also
                    // counts; a missing size becomes 0 and a missing modification time becomes the
                    // current UTC time.
                    if (fileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                        result.Add(new BackupFileInfo(fileName,
                            obj.Size ?? 0,
                            obj.LastModified is { } dt ? dt.ToUniversalTime() : DateTime.UtcNow));
                }
            }

            continuationToken = listResponse.IsTruncated == true ? listResponse.NextContinuationToken : null;
        }
        while (continuationToken != null);

        // The swapped arguments sort names in descending ordinal order, so "b.zip" comes before
        // "a.zip"; this is newest first only when names sort by time.
        result.Sort((a, b) => string.Compare(b.FileName, a.FileName, StringComparison.Ordinal));
        return result;
    }

    public async Task DeleteAsync(string userKey, string fileName, CancellationToken ct = default)
    {
        string key = GetKey(userKey, fileName);
        await _s3.DeleteObjectAsync(new DeleteObjectRequest { BucketName = _settings.S3BucketName, Key = key }, ct);
        _logger.LogDebug("S3 Delete: {Key}", key);
    }

    public async Task<bool> ExistsAsync(string userKey, string fileName, CancellationToken ct = default)
    {
        string key = GetKey(userKey, fileName);
        try
        {
            // Only metadata is requested, so the object body is not downloaded.
            await _s3.GetObjectMetadataAsync(new GetObjectMetadataRequest { BucketName = _settings.S3BucketName, Key = key }, ct);
            return true;
        }
        catch (AmazonS3Exception ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Only a 404 means the object is absent; any other S3 error propagates to the caller.
            return false;
        }
    }
}
