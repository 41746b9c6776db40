/*
 * Entry point for a user's manual backup and restore, both delegated to BackupService; before a
 * restore, AutoBackup stores the current state so a copy exists of the data about to be replaced.
 */
using PriraRen.Server.ContentModel;

using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace PriraRen.Server.Backup;

public class UserBackup
{
    private readonly IApplicationDbContext _context;
    private readonly AutoBackup _autoBackup;
    private readonly BackupService _backupService;
    private readonly ILogger<UserBackup> _logger;

    public UserBackup(IApplicationDbContext context, AutoBackup autoBackup, BackupService backupService, ILogger<UserBackup> logger)
    {
        _context = context;
        _autoBackup = autoBackup;
        _backupService = backupService;
        _logger = logger;
    }

    public Stream CreateBackup(Benutzer user)
    {
        return _backupService.CreateBackup(user);
    }

    public async Task Restore(IFormFile file, string password, Benutzer user)
    {
        // Safety-backup of current state before restore
        _autoBackup.Create(user);

        using Stream stream = file.OpenReadStream();
        // Runs only after AutoBackup.Create has returned, so if that call throws, the upload is
        // never read and nothing is restored.
        await _backupService.RestoreBackup(stream, password, user);
    }
}
