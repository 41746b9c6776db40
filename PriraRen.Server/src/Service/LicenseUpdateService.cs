/*
 * Compares every school license stored in the database with the latest content versions reported
 * by the license service, and starts a download for each license whose stored version differs. It
 * returns the customer numbers it downloaded, and passes the connection id on to every download.
 */
using PriraRen.Server.ContentModel;
using PriraRen.Server.License;
using PriraRen.Server.Lizenz;
using Microsoft.Extensions.Logging;

namespace PriraRen.Server.Service;

public class LicenseUpdateService
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<LicenseUpdateService> _logger;
    private readonly LizenzService _licenseService;
    
    public LicenseUpdateService(
        IApplicationDbContext context,
        ILogger<LicenseUpdateService> logger,
        LizenzService licenseService)
    {
        _context = context;
        _logger = logger;
        _licenseService = licenseService;
    }

    public async Task<List<string>> CheckForUpdates(string connectionId)
    {
        var updatedLicenses = new List<string>();
        var licenses = await _licenseService.GetLicenseVersionInfos();
        // When the service reports no versions at all, no license is compared and an empty list is
        // returned.
        if (licenses.Any())
        {
            // Each download is awaited in turn, so a failing one ends this request, not the process.
            foreach (var s in _context.Schullizenzen.ToList())
            {
                // Customer numbers match case-insensitively. A stored license with no reported
                // entry gets null here, so it counts as differing unless its own ContentVersion is
                // also null.
                var currentVersion = licenses.FirstOrDefault(l => l.Kundennummer.ToLower() == s.Kundennummer.ToLower());
                if (currentVersion?.LatestContentVersion != s.ContentVersion)
                {
                    _logger.LogInformation($"version weicht ab! bestehende version für {s.Kundennummer}: {s.ContentVersion} neu: {currentVersion?.LatestContentVersion}");

                    updatedLicenses.Add(s.Kundennummer);

                    await _licenseService.DownloadLicense(s.Kundennummer, connectionId);
                }
            }
        }

        return updatedLicenses;
    }
}
