/*
 * Reads, edits and deletes user records through the database context, and runs a two-step change
 * of a user's email address. Methods that need proof of identity hash the given password with
 * PasswordHelper and compare it with the stored hash before changing anything. A requested address
 * is first kept as a pending address with a seven-day expiry. A recovery link for it is registered
 * through PasswordRecoveryService, and the old username becomes the recovery address meanwhile.
 * Cancelling or resending finds the pending change by password hash plus either the pending
 * address or the username.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.Backup;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace PriraRen.Server.Service
{
    public class BenutzerService
    {
        private readonly Microsoft.Extensions.Logging.ILogger<BenutzerService> _logger;
        private readonly IApplicationDbContext _context;
        private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
        private readonly PasswordRecoveryService _passwordRecoveryService;

        public BenutzerService(Microsoft.Extensions.Logging.ILogger<BenutzerService> logger, IApplicationDbContext context,
                    Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor, PasswordRecoveryService passwordRecoveryService)
        {
            _logger = logger;
            _context = context;
            _httpContextAccessor = httpContextAccessor;
            _passwordRecoveryService = passwordRecoveryService;
        }


        /// <summary>
        /// Find looks the primary key up and returns null when no user has that id.
        /// </summary>
        public Benutzer? GetBenutzer(Guid id)
        {
            return _context.Find<Benutzer>(id);
        }

        /// <summary>
        /// Name, first name, email and signature are overwritten with the given values, nulls
        /// included, and a null settings value is stored as an empty string.
        /// </summary>
        public Benutzer? UpdateBenutzer(Guid id, string? name, string? vorname, string? email, string? unterschrift, string? kundennummer, string? settings)
        {
            // First throws InvalidOperationException when no user has this id.
            var benutzer = _context.Benutzers.First(b => b.Id == id);
            if (benutzer != null)
            {
                benutzer.Name = name;
                benutzer.Vorname = vorname;
                benutzer.Email = email;
                benutzer.Unterschrift = unterschrift;
                benutzer.Settings = settings ?? string.Empty;

                _context.Update(benutzer);
                _context.SaveChanges();
            }
            return benutzer;
        }

        /// <summary>
        /// Only the settings change; null is stored as an empty string.
        /// </summary>
        public Benutzer? UpdateBenutzerSettings(Guid id, string? settings)
        {
            var benutzer = _context.Benutzers.First(b => b.Id == id);
            if (benutzer != null)
            {
                benutzer.Settings = settings ?? string.Empty;
                _context.Update(benutzer);
                _context.SaveChanges();
            }
            return benutzer;
        }

        public void SaveLastOpenedJahrgang(JahrgangContainer jahrgang)
        {
            // The current user comes from the request's "User" item; without a request or without
            // that item the call does nothing.
            var user = _httpContextAccessor.HttpContext?.Items["User"] as Benutzer;
            if (user != null)
            {
                // The user is loaded again through this context so that the change is tracked and
                // saved by SaveChanges below.
                var benutzer = _context.Benutzers.First(b => b.Id == user.Id);
                benutzer.ActiveJahrgang = jahrgang;
                // A null Jahrgang clears the active one but keeps the stored customer number; the
                // number is copied only from a Jahrgang that has content.
                if (jahrgang?.Content != null)
                {
                    benutzer.Kundennummer = jahrgang?.Kundennummer;
                }
                _context.SaveChanges();
            }
        }

        public void DeleteUser(Guid idUser)
        {
            // First throws when the id is unknown, so nothing is removed or saved then.
            var benutzer = _context.Benutzers.First(b => b.Id == idUser);
            _context.Remove(benutzer);
            _context.SaveChanges();
        }

        public void DeleteOwnUser(Benutzer benutzer, string password)
        {
            //Versuche, das Passwort zu hashen
            var hash = PasswordHelper.ComputePasswordHash(password);
            // A wrong password throws PasswordException before the transaction starts, so nothing
            // is changed.
            if (hash != benutzer.PasswortHash)
            {
                throw new PasswordException();
            }

            //Transaktion starten, damit der Benutzer gelöscht werden kann
            _context.Database.BeginTransaction();

            //Benutzer löschen
            _context.Remove(benutzer);
            // SaveChanges runs inside the open transaction, so the removal is only kept once
            // CommitTransaction runs after the backup folder is handled; an exception from the
            // directory delete means the commit is not reached.
            _context.SaveChanges();

            // The per-user backup folder is removed only when the server is not running under the
            // Electron host.
            if (!ElectronService.Instance.IsElectronActive)
            {
                //Backup-Ordner löschen
                var backupDir = AutoBackup.GetUserBackupDir(benutzer);
                if (Directory.Exists(backupDir))
                    Directory.Delete(backupDir, recursive: true);
            }

            //Transaktion beenden, damit der Benutzer gelöscht wird
            _context.Database.CommitTransaction();
        }

        /// <summary>
        /// Benutzername and Email stay unchanged here; only the pending address, its expiry and the
        /// recovery address are set, and the updated record is returned.
        /// </summary>
        public Benutzer UpdateEmail(string email, string currentPassword, Benutzer benutzer)
        {
            var hash = PasswordHelper.ComputePasswordHash(currentPassword);
            if (hash != benutzer.PasswortHash)
            {
                throw new PasswordException();
            }
            if (_context.Benutzers.Any(b => b.Id != benutzer.Id && (b.Benutzername.ToLower() == email.ToLower()
                || (b.PendingEmail != null && b.PendingEmail.ToLower() == email.ToLower() && b.PendingEmailExpiresAt > DateTime.UtcNow))))
            {
                throw new ClientException("Mit dieser E-Mailadresse ist bereits ein Benutzer registriert!");
            }

            var currentUser = _context.Benutzers.First(b => b.Id == benutzer.Id)!;
            //vorerst die neue e-Mail auf pending setzen
            currentUser.PendingEmail = email;
            // Seven days from now in UTC; ResendEmailChangeConfirmation renews the same window.
            currentUser.PendingEmailExpiresAt = DateTime.UtcNow.AddDays(7);
            //den Aktualisierungslink an die neue e-Mail senden
            _passwordRecoveryService.RegisterRecovery(email, currentPassword, benutzer.Id, string.Empty);
            //als Sicherung soll auch die alte e-Mail das Passwortreset senden dürfen bis zur Bestätigung der neuen
            currentUser.PasswordRecoveryEmail = benutzer.Benutzername;

            // One SaveChanges stores the pending address, its expiry and the recovery address
            // together.
            _context.SaveChanges();

            return currentUser;
        }

        /// <summary>
        /// Looks for an unexpired pending change whose password hash matches and whose pending
        /// address or username equals the given name, ignoring case. It clears the pending address
        /// and expiry, keeps username and recovery address, and returns true; with no match it
        /// throws ClientException.
        /// </summary>
        public bool CancelEmailChange(string username, string password)
        {
            var passwordHash = PasswordHelper.ComputePasswordHash(password);
            var rec = _context.Benutzers
                .Where(b => b.PendingEmail != null
                    && b.PendingEmailExpiresAt > DateTime.UtcNow
                    && b.PasswortHash == passwordHash
                    && (b.PendingEmail.ToLower() == username.ToLower() || b.Benutzername.ToLower() == username.ToLower()))
                .FirstOrDefault();
            if (rec == null)
            {
                throw new ClientException("Kein ausstehender E-Mail-Wechsel für diesen Benutzer gefunden.");
            }

            rec.PendingEmail = null;
            rec.PendingEmailExpiresAt = null;
            _context.SaveChanges();
            return true;
        }

        public bool ResendEmailChangeConfirmation(string username, string password)
        {
            var passwordHash = PasswordHelper.ComputePasswordHash(password);
            var rec = _context.Benutzers
                .Where(b => b.PendingEmail != null
                    && b.PendingEmailExpiresAt > DateTime.UtcNow
                    && b.PasswortHash == passwordHash
                    && (b.PendingEmail.ToLower() == username.ToLower() || b.Benutzername.ToLower() == username.ToLower()))
                .FirstOrDefault();
            if (rec == null)
            {
                throw new ClientException("Kein ausstehender E-Mail-Wechsel für diesen Benutzer gefunden.");
            }

            // The expiry is renewed and saved first; the recovery link is then registered again
            // for the pending address.
            rec.PendingEmailExpiresAt = DateTime.UtcNow.AddDays(7);
            _context.SaveChanges();

            _passwordRecoveryService.RegisterRecovery(rec.PendingEmail!, password, rec.Id, string.Empty);
            //als Sicherung soll auch die alte e-Mail das Passwortreset senden dürfen bis zur Bestätigung der neuen
            rec.PasswordRecoveryEmail = rec.Benutzername;
            // A second save stores the recovery address set after the registration.
            _context.SaveChanges();

            return true;
        }
        /// <summary>
        /// LastAction, set to local time, drives the active-user counts in
        /// InstanceStatisticsService. The user must be tracked by this context for the change to be
        /// saved, and SaveChanges also stores any other pending changes in the context.
        /// </summary>
        public void UpdateLastAction(Benutzer benutzer)
        {
            benutzer.LastAction = DateTimeOffset.Now;
            _context.SaveChanges();
        }
    }
}
