/*
 * Writes per-user backup archives produced by BackupService into a local staging folder, copies
 * them to a storage provider, lists them and restores them. Every path identifies a user by the
 * cleaned user name from GetCleanFileName, which names both the local folder under
 * AutosaveDataPath and the storage prefix. Staging in StageLocally is synchronous. The upload
 * happens either inline in CreateNowAsync or later through the dispatcher queue, which receives
 * only the user id, the key and the trigger. Both the local folder and the remote storage are
 * trimmed to the MaxBackupCount newest archives. This relies on the timestamp prefix of the file
 * names sorting chronologically as plain text. Restore and GetList read from the storage provider,
 * not from the local folder.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Service;
using PriraRen.Server.Tools;
using Microsoft.Extensions.Options;
using System.Globalization;
using System.IO;

namespace PriraRen.Server.Backup
{
    public class AutoBackup
    {
        private readonly BackupService _backupService;
        private readonly IBackupStorageProvider _storageProvider;
        private readonly AutoBackupSettings _settings;
        private readonly ILogger<AutoBackup> _logger;
        /// <summary>
        /// Taken from the ElectronService singleton rather than injected. Its IsElectronActive flag
        /// decides whether the write probe runs and whether an access failure falls back to the
        /// emergency folder.
        /// </summary>
        private readonly ElectronService _electronService;
        private readonly IAutoBackupDispatcher _dispatcher;

        public AutoBackup(BackupService backupService,
            IBackupStorageProvider storageProvider,
            IOptions<AutoBackupSettings> settings,
            ILogger<AutoBackup> logger,
            IAutoBackupDispatcher dispatcher)
        {
            _backupService = backupService;
            _storageProvider = storageProvider;
            // The settings value captured here is used for every later call, including every
            // MaxBackupCount rotation.
            _settings = settings.Value;
            _logger = logger;
            _electronService = ElectronService.Instance;
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Prüft Schreibzugriff auf lokalen AutoSave-Ordner (relevant: Elektron-Modus).
        /// </summary>
        /// <returns>True: Schreibzugriff vorhanden</returns>
        public bool CheckWriteAccess()
        {
            // Outside Electron mode no probe is made and the method always returns true.
            if (_electronService.IsElectronActive)
            {
                var testFile = Path.Combine(Config.FzConfig.AutosaveDataPath, "__kann_entfernt_werden.txt");
                var result = false;
                try
                {
                    // Creating the folder is part of the probe, so a missing folder that cannot be
                    // created also yields false.
                    if (!Directory.Exists(Config.FzConfig.AutosaveDataPath))
                    {
                        Directory.CreateDirectory(Config.FzConfig.AutosaveDataPath);
                    }
                    File.WriteAllText(testFile, "Testdatei_-_kann_entfernt_werden");
                    result = true;
                    _logger.LogDebug("Schreibzugriff auf {Path} möglich", Config.FzConfig.AutosaveDataPath);
                }
                catch
                {
                    result = false;
                    _logger.LogDebug("Schreibzugriff auf {Path} nicht erlaubt", Config.FzConfig.AutosaveDataPath);
                }

                // The probe file is deleted only after a successful write. A failing delete is
                // ignored and does not change the result.
                if (result) 
                {
                    try
                    {
                        File.Delete(testFile);
                    }
                    catch { }
                }

                return result;
            }
            return true;
        }

        /// <summary>
        /// Erstellt synchron eine Zwischenstufe auf dem lokalen Datenträger; ohne Schreibrecht im Electron-Modus wird eine Notfallsicherung angelegt
        /// </summary>
        /// <param name="benutzer"></param>
        /// <returns>Zieldateiname in dem das Staging geschrieben wird</returns>
        public string Create(Benutzer benutzer)
        {
            var userFolderCleaned = GetCleanFileName(benutzer);
            // The name starts with a timestamp down to milliseconds, so names sort chronologically
            // as strings. Two calls for the same user within the same millisecond get the same
            // name, and FileMode.Create makes the second overwrite the first.
            var backupFileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "_" + userFolderCleaned + ".zip";
            try
            {
                StageLocally(userFolderCleaned, backupFileName, benutzer);
            }
            catch (UnauthorizedAccessException)
            {
                // Only UnauthorizedAccessException is handled here; any other staging error
                // reaches the caller. In Electron mode the archive goes to a per-user folder under
                // NotfallsicherungPath instead, and a failure there is only logged.
                if (_electronService.IsElectronActive)
                {
                    try
                    {
                        var backupDir = Path.Combine(Config.FzConfig.NotfallsicherungPath, userFolderCleaned);
                        var backupPath = Path.Combine(backupDir, backupFileName);
                        CreateBackupToLocalFallback(backupDir, backupPath, benutzer);
                    }
                    catch (Exception fex)
                    {
                        _logger.LogError(fex, "Notfallsicherung fehlgeschlagen");
                    }
                }
                else
                {
                    throw;
                }
            }
            // The same file name is returned in three cases: the archive landed in the staging
            // folder, it landed in the emergency folder, or it was written nowhere because the
            // fallback also failed.
            return backupFileName;
        }

        /// <summary>
        /// Queuet asynchron einen Backup-Auftrag (ohne auf die Ausführung zu warten).
        /// </summary>
        /// <param name="benutzer"></param>
        /// <param name="trigger">Auslöser</param>
        public void Enqueue(Benutzer benutzer, AutoBackupTrigger trigger)
        {
            var userFolderCleaned = GetCleanFileName(benutzer);
            var request = new AutoBackupRequest(benutzer.Id, userFolderCleaned, trigger);
            _dispatcher.Enqueue(request);
        }

        /// <summary>
        /// Für höchste Ausfallsicherheit bei Löschung, die Daten werden umgehend gesichert.
        /// </summary>
        /// <param name="benutzer"></param>
        /// <param name="ct"></param>
        /// <returns>Dateiname</returns>
        public Task<string> CreateAndWaitAsync(Benutzer benutzer, CancellationToken ct = default)
        {
            var userFolderCleaned = GetCleanFileName(benutzer);
            var backupFileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "_" + userFolderCleaned + ".zip";
            // Staging runs synchronously before the request is queued, so the archive is on disk
            // by the time the caller sees the task. The upload itself is left to the dispatcher.
            StageLocally(userFolderCleaned, backupFileName, benutzer);

            _dispatcher.Enqueue(new AutoBackupRequest(benutzer.Id, userFolderCleaned, AutoBackupTrigger.BeforeDelete));

            // The returned task is already completed; nothing here waits for the upload.
            return Task.FromResult(backupFileName);
        }

        /// <summary>Erstellt Zwischenspeicherdatei und rotiert lokale Staging-Dateien.</summary>
        internal void StageLocally(string userKey, string fileName, Benutzer user)
        {
            var targetDir = Path.Combine(Config.FzConfig.AutosaveDataPath, userKey);
            if (!Directory.Exists(targetDir))
            {
                Directory.CreateDirectory(targetDir);
            }
            var backupfiles = Directory.GetFiles(targetDir, "*.zip");
            // Rotation happens before writing. Sorting names in descending order puts the newest
            // first, and Skip(MaxBackupCount - 1) deletes everything older. Example: with
            // MaxBackupCount 5 and 7 archives, Skip(4) deletes the 3 oldest, and the new archive
            // brings the count back to 5. Delete failures are ignored, so the folder can hold more
            // than that.
            foreach (var file in backupfiles.OrderByDescending(f => f).Skip(_settings.MaxBackupCount - 1))
            {
                try { File.Delete(file); } catch { }
            }

            var backupPath = Path.Combine(targetDir, fileName);
            using (var backupStream = _backupService.CreateBackup(user))
            using (var fileStream = new FileStream(backupPath, FileMode.Create))
            {
                // Rewinds the backup stream before copying, so the whole archive is written
                // wherever CreateBackup left the stream's position.
                backupStream.Seek(0, SeekOrigin.Begin);
                backupStream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Erstellen und sofort nach S3 hochladen.
        /// </summary>
        internal async Task<string> CreateNowAsync(Benutzer benutzer, CancellationToken ct = default)
        {
            var userKey = GetCleanFileName(benutzer);
            var fileName = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + "_" + userKey + ".zip";
            StageLocally(userKey, fileName, benutzer);
            // Uploads every staged archive of this user that is still missing from storage, not
            // only the one just created.
            await UploadStagedFilesToS3Async(userKey, ct);
            return fileName;
        }

        internal async Task UploadStagedFilesToS3Async(string userKey, CancellationToken ct = default)
        {
            var localDir = Path.Combine(Config.FzConfig.AutosaveDataPath, userKey);
            if (!Directory.Exists(localDir))
            {
                return;
            }

            // Only the newest MaxBackupCount local archives are considered; older leftovers in the
            // folder are never uploaded.
            var localFiles = Directory.GetFiles(localDir, "*.zip")
                .OrderByDescending(f => f)
                .Take(_settings.MaxBackupCount)
                .ToList();

            foreach (var filePath in localFiles)
            {
                // Cancellation stops further uploads but does not skip the remote trimming below.
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                var fileName = Path.GetFileName(filePath);
                try
                {
                    // An archive already present under the same name is skipped, so repeated runs
                    // upload only new files.
                    if (await _storageProvider.ExistsAsync(userKey, fileName, ct))
                    {
                        continue;
                    }
                    using var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
                    await _storageProvider.SaveAsync(userKey, fileName, fs, ct);
                    _logger.LogDebug("S3-Upload abgeschlossen: {UserKey}/{FileName}", userKey, fileName);
                }
                catch (Exception ex)
                {
                    // A failed upload is logged and the loop continues with the next file; the
                    // exception is not rethrown.
                    _logger.LogWarning(ex, "S3-Upload fehlgeschlagen: {UserKey}/{FileName}", userKey, fileName);
                }
            }

            // Remote trimming keeps the first MaxBackupCount entries in the order ListAsync
            // returns them and deletes the rest. Errors here are not caught and reach the caller.
            var s3Files = await _storageProvider.ListAsync(userKey, ct);
            foreach (var file in s3Files.Skip(_settings.MaxBackupCount))
            {
                await _storageProvider.DeleteAsync(userKey, file.FileName, ct);
            }
        }

        /// <summary>
        /// Emergency counterpart of StageLocally with the same rotation and copy. It counts every
        /// file in the folder, not just .zip files, and a failing delete throws and aborts the
        /// backup, which Create then logs.
        /// </summary>
        private void CreateBackupToLocalFallback(string backupDir, string backupPath, Benutzer user)
        {
            if (!Directory.Exists(backupDir))
            {
                Directory.CreateDirectory(backupDir);
            }

            var backups = Directory.GetFiles(backupDir);
            backups.OrderByDescending(s => s).Skip(_settings.MaxBackupCount - 1).ToList().ForEach(file => File.Delete(file));

            using (var backupStream = _backupService.CreateBackup(user))
            using (var fileStream = new FileStream(backupPath, FileMode.Create))
            {
                backupStream.Seek(0, SeekOrigin.Begin);
                backupStream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Stellt eine Backup-Datei wieder her, die sich im angegebenen Backup-Verzeichnis befindet
        /// </summary>
        /// <param name="fileName">Backupdateiname</param>
        /// <param name="password">Passwort ggf. um die Sicherung zu entschlüsseln</param>
        /// <param name="throwsCryptographicException">Ausnahmefehler bei falschem Passwort werfen</param>
        /// <returns></returns>
        public async Task Restore(string fileName, string password, bool throwsCryptographicException, Benutzer user)
        {
            var userKey = GetCleanFileName(user);
            // When this flag is false, the current data are first staged and queued as a
            // BeforeDelete backup before the restore replaces them.
            if (!throwsCryptographicException)
            {
                // Keine Notfallsicherung wenn falsches Passwort
                await this.CreateAndWaitAsync(user);
            }
            // The archive is read from the storage provider, not from the local staging folder.
            // The stream is disposed in the finally block even when RestoreBackup throws.
            var stream = await _storageProvider.GetAsync(userKey, fileName);
            try
            {
                await _backupService.RestoreBackup(stream, password, user);
            }
            finally
            {
                await stream.DisposeAsync();
            }
        }

        /// <summary>
        /// Gibt eine Liste aller vorhandenen Backups zurück
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<BackupDto>> GetList(Benutzer benutzer)
        {
            var userFolderCleaned = GetCleanFileName(benutzer);
            const string format = "yyyy-MM-dd";
            var culture = new CultureInfo("de-DE");
            const string formatDisplay = "dd.MM.yyyy";

            var backups = await _storageProvider.ListAsync(userFolderCleaned);
            var backupList = new List<BackupDto>();
            foreach (var backup in backups)
            {
                // Any entry whose name does not fit the expected pattern, such as an unparseable
                // date or a time part shorter than 8 characters, throws inside this try and is
                // silently left out of the list.
                try
                {
                    // Names have the form date_time_userkey.zip, and only the first two parts are
                    // read, so underscores inside the user key do not matter. Example: the time
                    // part 14-07-09-123 becomes Time 14:07:09 from its first 8 characters.
                    var parts = backup.FileName.Split("_");
                    backupList.Add(new BackupDto()
                    {
                        BenutzerName = benutzer.Benutzername,
                        Date = DateTime.ParseExact(parts.First(), format, culture).ToString(formatDisplay),
                        Time = parts.Skip(1).First()[..8].Replace("-", ":"),
                        FullFilename = backup.FileName,
                        Filename = backup.FileName,
                        Filesize = FileHelper.FormatFileSize(backup.Size)
                    });
                }
                catch { }
            }
            return backupList;
        }

        /// <summary>
        /// Bereinigt die Bezeichnung für verwendung als Dateiname
        /// </summary>
        /// <param name="benutzer"></param>
        /// <returns></returns>
        public static string GetCleanFileName(Benutzer benutzer)
        {
            // Removes every character that Path.GetInvalidFileNameChars reports for the current
            // platform, then turns spaces into underscores, so "A B" becomes "A_B". Names that
            // differ only in removed characters, or in a space versus an underscore, map to the
            // same key and share one folder and storage prefix.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            string resultNoInvalids = new string(benutzer.Benutzername
                .Where(m => !invalidChars.Contains(m)).ToArray());
            return resultNoInvalids.Replace(' ', '_');
        }

        /// <summary>
        /// Bereinigt die Bezeichnung für verwendung als Dateipfad
        /// </summary>
        /// <param name="benutzer"></param>
        /// <returns></returns>
        public static string GetUserBackupDir(Benutzer benutzer)
        {
            // This is the same folder that StageLocally and UploadStagedFilesToS3Async use for
            // this user.
            return Path.Combine(Config.FzConfig.AutosaveDataPath, GetCleanFileName(benutzer));
        }
    }
}
