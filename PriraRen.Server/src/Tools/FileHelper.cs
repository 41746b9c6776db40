/*
 * Formats byte counts for display and opens a URL with the platform's default handler.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace PriraRen.Server.Tools;

public static class FileHelper
{
    public static string FormatFileSize(this long fileSize)
    {
        var suffixes = new[] { "bytes", "KB", "MB", "GB" };
        long pos = 0;

        // Divides by 1024 while the value is above 1024, using integer division, with GB as the
        // largest unit. For example, 1536 gives 1 KB, 1024 stays 1024 bytes, and 5 TB shows as
        // 5120 GB.
        while (fileSize > 1024 && pos < suffixes.Length - 1)
        {
            fileSize /= 1024;
            pos++;
        }

        return $"{fileSize} {suffixes[pos]}";
    }

    public static void OpenUrl(string url)
    {
        try
        {
            // If starting the URL directly throws, the catch hands it to the platform's opener,
            // and on other systems it rethrows the original exception.
            Process.Start(url);
        }
        catch
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The shell opens the URL itself, without cmd, so the query string stays as it is.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                Process.Start("xdg-open", url);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                Process.Start("open", url);
            }
            else
            {
                throw;
            }
        }
    }
}
