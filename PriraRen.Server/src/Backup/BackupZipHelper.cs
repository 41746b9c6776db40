/*
 * Builds zip archives from files on disk, copying each file in chunks instead of loading it whole.
 * Source files are opened with FileShare.ReadWrite, so files that another process still has open
 * for writing can be read.
 */
using System.IO.Compression;

namespace PriraRen.Server.Backup;

public static class BackupZipHelper
{
    public static void SafelyCreateZipFromDirectory(string sourceDirectoryName, string zipFilePath)
    {
        using FileStream outputFileStream = new FileStream(zipFilePath, FileMode.Create);
        using ZipArchive archive = new ZipArchive(outputFileStream, ZipArchiveMode.Create);
        // Only top-level files are added and subdirectories are skipped; each entry is named by
        // file name alone.
        foreach (string file in Directory.GetFiles(sourceDirectoryName))
        {
            string entryName = Path.GetFileName(file);
            ZipArchiveEntry entry = archive.CreateEntry(entryName);
            entry.LastWriteTime = File.GetLastWriteTime(file);

            using FileStream fileInputStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using Stream entryStream = entry.Open();
            fileInputStream.CopyTo(entryStream, bufferSize: 81920); // inkrementelles Lesen
        }
    }

    /// <summary>
    /// Adds one file to an archive that the caller owns and disposes; ZipArchive allows duplicate
    /// names, so adding a file twice gives two entries.
    /// </summary>
    public static void SafelyCreateZipEntry(string file, ZipArchive archive)
    {
        string entryName = Path.GetFileName(file);
        var entry = archive.CreateEntry(entryName);
        entry.LastWriteTime = File.GetLastWriteTime(file);

        using FileStream fileInputStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        using Stream entryStream = entry.Open();
        fileInputStream.CopyTo(entryStream, bufferSize: 81920); // inkrementelles Lesen
    }
}
