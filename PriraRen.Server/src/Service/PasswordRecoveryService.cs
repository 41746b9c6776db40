using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.SignalR;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Hubs;
using PriraRen.Server.Config;
using PriraRen.Server.Backup;
using PriraRen.Server.Auth;
using PriraRen.Data.ContentModel;

namespace PriraRen.Server.Service
{
    /// <summary>
    /// Koordiniert die Registrierung der Passwort-Wiederherstellung.
    /// </summary>
    public class PasswordRecoveryService
    {
        private readonly IApplicationDbContext _context;

        public PasswordRecoveryService(IHubContext<PasswordRecoveryHub> hubContext, IApplicationDbContext context)
        {
            _hubContext = hubContext;
            _context = context;
        }

        private readonly IHubContext<PasswordRecoveryHub> _hubContext;
        private static string token => FzConfig.PasswordRecoveryServiceToken;

        /// <summary>
        /// Fordert die Signatur der Aktivierungs-API zwecks PasswordRecovery an.
        /// </summary>
        /// <param name="email">Die E-Mail-Addresse des Besitzers der Activierungs-Signatur.</param>
        /// <param name="id">Die UserId zum Mitschicken des Ergebnisses im Callback (HttpResponse).</param>
        /// <param name="connectionId">Die SignalR ConnectionId zum Mitschicken des Ergibnisses im Callback (HttpResponse).</param>
        public void RequestSignatureFromActivation(string email, Guid id, string connectionId)
        {
            // This runs from download completion handlers and the delayed retry too, while the
            // request-scoped context is disposed or still in use by its request, so a fresh
            // context is created for this one read and disposed when the method ends.
            using var dbContext = ContentContextFactory.CreateDbContext(Microsoft.EntityFrameworkCore.QuerySplittingBehavior.SplitQuery);

            // read user
            Benutzer user = dbContext.Benutzers.First(b => b.Id == id);

            // api prepare request arguments
            var arg = "requestsignaturefromactivation?token=" + token;
            arg += "&email=" + System.Uri.EscapeDataString(email);

            // The stored recovery hash travels with the request so the returned signature can be
            // checked against e-mail and hash.
            DownloadCompleteArgs args = new DownloadCompleteArgs() {
                NotifyType = "SignatureFromActivationRequested",
                UserPassHash = user.PasswordRecoveryPasswordHash, 
                UserEmail = email, UserId = id, ConnectionId = connectionId 
            };

            // do post request
            DownloadStringAsync(GenerateUrl(arg), RequestSignatureFromActivationCompletedHandler, args);
        }

        /// <summary>
        /// Fordert die Signatur der Aktivierungs-API für Passwort-Wiederherstellung ohne Aktivierungs-Link an.
        /// </summary>
        /// <param name="email">Die E-Mail-Adresse des Accounts.</param>
        /// <param name="passwordHash">Der neue Password Hash.</param>
        /// <param name="oldPasswordHash">Der alte Password Hash.</param>
        /// <param name="oldSignature">Die alte Signatur.</param>
        /// <param name="password">Das neue Passwort im Klartext.</param>
        /// <param name="id">Die UserId zum Mitschicken des Ergebnisses im Callback (HttpResponse).</param>
        /// <param name="connectionId">Die SignalR ConnectionId zum Mitschicken des Ergibnisses im Callback (HttpResponse).</param>
        public void RequestSignatureWithoutActivation(
            string email, string passwordHash, string oldPasswordHash, string oldSignature,
            string password, Guid id, string connectionId
            )
        {
            // api prepare request arguments
            var arg = $"requestsignaturewithoutactivation?token={token}";
           
            arg += "&email=" + System.Uri.EscapeDataString(email);
            arg += "&passwordhash=" + System.Uri.EscapeDataString(passwordHash);
            arg += "&oldpasswordhash=" + System.Uri.EscapeDataString(oldPasswordHash);
            arg += "&oldsignature=" + System.Uri.EscapeDataString(oldSignature);

            DownloadCompleteArgs args = new DownloadCompleteArgs() {
                NotifyType = "SignatureWithoutActivationRequested", 
                UserPass = password, UserPassHash = passwordHash,
                UserEmail = email, UserId = id, ConnectionId = connectionId 
            };

            // do post request
            DownloadStringAsync(GenerateUrl(arg), RequestSignatureWithoutActivationCompletedHandler, args);
        }

        /// <summary>
        /// Verwirft die Anfrage auf Nutzveränderung zwecks Passwort-Wiederherstellung.
        /// </summary>
        /// <param name="id">Die Id des Benutzers.</param>
        public Benutzer DeclineRecovery(Guid id)
        {
            // read user
            var user = _context.Benutzers.First(b => b.Id == id);
            // Revoking also empties the signature. The state is then no longer
            // RecoveryRequestCompleted, so RequestPassword refuses this user.
            user.PasswordRecoveryRegistrationState = PasswordRecoveryRegistrationState.Revoked;
            user.PasswordRecoverySignature = string.Empty;

            _context.Update(user);
            _context.SaveChanges();

            return user;
        }

        /// <summary>
        /// Registriert die Absicht der Änderung von Nutzungsmerkmalen (E-Mail/Passwort).
        /// </summary>
        /// <param name="email">Die mit passwordHash verwendete E-Mail-Addresse.</param>
        /// <param name="password">Das im Klartext übergebene, zu hashende Passwort.</param>
        /// <param name="id">Die UserId zum Mitschicken des Ergebnisses im Callback (HttpResponse).</param>
        /// <param name="connectionId">Die SignalR ConnectionId zum Mitschicken des Ergibnisses im Callback (HttpResponse).</param>
        public Benutzer RegisterRecovery(string email, string password, Guid id, string connectionId)
        {
            // The hash is computed from the plaintext password. It is kept only until the
            // signature has been verified.
            var passwordHash = PasswordHelper.ComputePasswordHashForRecovery(password);

            // read user
            var user = _context.Benutzers.First(b => b.Id == id);
            // The Registering state is saved before the request is sent. The retry loop in the
            // signature handler depends on reading this state.
            user.PasswordRecoveryRegistrationState = PasswordRecoveryRegistrationState.Registering;
            user.PasswordRecoveryEmail = email;
            user.PasswordRecoveryPasswordHash = passwordHash;

            _context.Update(user);
            _context.SaveChanges();

            // api prepare request arguments
            var arg = $"requestactivationemail?emailAddressVerification=1&token={token}";
            arg += "&email=" + System.Uri.EscapeDataString(email);
            arg += "&passwordhash=" + System.Uri.EscapeDataString(passwordHash);

            DownloadCompleteArgs args = new DownloadCompleteArgs() { 
                NotifyType = "RecoveryRequestRegistered", 
                UserPass = password, 
                UserPassHash = passwordHash, 
                UserEmail = email, UserId = id, ConnectionId = connectionId 
            };

            // do post request
            DownloadStringAsync(GenerateUrl(arg), RequestActivationEmailCompletedHandler, args);
            return user;
        }

        /// <summary>
        /// Liest den Benutzer mit seinen Wiederherstellungs-Informationen.
        /// </summary>
        /// <param name="id">Die Id des Benutzers.</param>
        public Benutzer GetRecoveryInfo(Guid id)
        {
            // read user
            return _context.Benutzers.First(b => b.Id == id);
        }

        /// <summary>
        /// Fordert das Passwort des Benutzers beim Wiederherstellungs-Service an.
        /// </summary>
        /// <param name="benutzername">Der Benutzername des Accounts.</param>
        /// <param name="connectionId">Die SignalR ConnectionId zum Mitschicken des Ergibnisses im Callback (HttpResponse).</param>
        public string RequestPassword(string benutzername, string connectionId)
        {
            // The user name is compared case-insensitively by lowering both sides, and the first
            // match is used.
            Benutzer? user = _context.Benutzers.FirstOrDefault(b => b.Benutzername.ToLower() == benutzername.ToLower());

            if (user == null)
            {
                // These fixed strings signal failure. On success the method returns the recovery
                // e-mail instead.
                return "USER_NOT_FOUND_IN_DATABASE";
            }
            else if (user.PasswordRecoveryRegistrationState != PasswordRecoveryRegistrationState.RecoveryRequestCompleted)
            {
                // A password can only be requested once a verified signature has been stored.
                return "PASSWORDRECOVERY_NOT_FINISHED";
            }

            string email = user.PasswordRecoveryEmail;
            string passwordCrypt = user.Passwort;
            string signature = user.PasswordRecoverySignature;

            // api prepare request arguments
            var arg = $"requestpassword?token={token}";
            arg += $"&email={System.Uri.EscapeDataString(email)}";
            arg += $"&passwordCrypt={System.Uri.EscapeDataString(passwordCrypt)}";
            arg += $"&signature={System.Uri.EscapeDataString(signature)}";

            DownloadCompleteArgs args = new DownloadCompleteArgs() {
                NotifyType = "PasswordRequested", UserPassCrypt = passwordCrypt,
                UserEmail = email, ConnectionId = connectionId 
            };

            // do post request
            DownloadStringAsync(GenerateUrl(arg), RequestPasswordCompletedHandler, args);
            return email;
        }

        /// <summary>
        /// Komposit der Asynchronnen Downloadadresse.
        /// </summary>
        /// <param name="url">Die URL des Downloads.</param>
        /// <returns>Die Download-URL</returns>
        private string GenerateUrl(string url)
        {
            // The path is appended directly to the configured base address, so that address must
            // already end with the separator before the method name.
            return $"{FzConfig.PasswordRecoveryServiceUrl}{url}";
        }

        /// <summary>
        /// Startet den asynchronen Download.
        /// </summary>
        /// <param name="url">Die URL des Downloads.</param>
        /// <param name="handler">Der eigentliche Handler zum Prozessieren des Downloadergebnisses.</param>
        /// <param name="args">Die Parameter zum Verarbeiten des originalen Requests.</param>
        private void DownloadStringAsync(string url, DownloadStringCompletedEventHandler handler, DownloadCompleteArgs args)
        {
            try
            {
                // The WebClient is disposed right after the asynchronous download starts. These
                // catches only see errors raised while starting it; later failures arrive through
                // e.Error in the handler.
                using (WebClient myWebClient = new WebClient())
                {
                    myWebClient.DownloadStringCompleted += handler;

                    myWebClient.DownloadStringAsync(new Uri(url), args);
                }
            }
            catch (WebException error)
            {
                if (args != null && !string.IsNullOrEmpty(args.ConnectionId))
                {
                    _hubContext.Clients.Client(args.ConnectionId).SendAsync(args.NotifyType, error.Message, false);
                }
                else
                {
                    // Without a connection id the error is broadcast to every connected client.
                    _hubContext.Clients.All.SendAsync(args.NotifyType, error.Message, false);
                }
            }
            catch (HttpRequestException error)
            {
                if (args != null && !string.IsNullOrEmpty(args.ConnectionId))
                {
                    _hubContext.Clients.Client(args.ConnectionId).SendAsync(args.NotifyType, error.Message, false);
                }
                else
                {
                    _hubContext.Clients.All.SendAsync(args.NotifyType, error.Message, false);
                }
            }
        }

        /// <summary>
        /// Der Handler für die Anforderung der Aktivierungs-Email im Falle des Erfolgs.
        /// </summary>
        /// <param name="sender">Der auslösende Service-Aufruf der die Anforderung bearbeitet hatt.</param>
        /// <param name="e">Anforderung Erfolg oder Mißerfolg.</param>
        private void RequestActivationEmailCompletedHandler(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.UserState != null)
            {
                DownloadCompleteArgs args = (DownloadCompleteArgs)e.UserState;

                // The caller is notified of the activation e-mail result and the chain then moves
                // on to the signature request. The next step runs whether or not this one failed.
                Notify(args.NotifyType, e);

                // recursive invoke for next service
                RequestSignatureFromActivation(args.UserEmail, args.UserId, args.ConnectionId);
            }
        }

        /// <summary>
        /// Der Handler für die Anforderung Passwortes für eine bestimmte E-Mail-Addresse.
        /// </summary>
        /// <param name="sender">Der auslösende Service-Aufruf der die Anforderung bearbeitet hatt.</param>
        /// <param name="e">Anforderung Erfolg oder Mißerfolg.</param>
        private void RequestPasswordCompletedHandler(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                // For this call an empty body counts as success and any returned text counts as an
                // error. A failed download throws on e.Result and is reported by the catch.
                if (string.IsNullOrEmpty(e.Result))
                {
                    Notify("PasswordRequested", e);
                }
                else
                {
                    Notify("PasswordRequestError", e);
                }
            }
            catch (Exception exc)
            {
                if (e.UserState != null)
                {
                    DownloadCompleteArgs args = (DownloadCompleteArgs)e.UserState;
                    Notify("PasswordRequestError", exc.Message, false, args.ConnectionId);
                }
            }
        }

        /// <summary>
        /// Der Handler für die Anforderung der Signatur zwecks Wiederherstellung Emailadresse.
        /// </summary>
        /// <param name="sender">Der auslösende Service-Aufruf der die Anforderung bearbeitet hatt.</param>
        /// <param name="e">Anforderung Erfolg oder Mißerfolg.</param>
        private void RequestSignatureWithoutActivationCompletedHandler(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.UserState != null)
            {
                DownloadCompleteArgs args = (DownloadCompleteArgs)e.UserState;

                // e.Error is checked first, so e.Result is read only for a successful download.
                if (e.Error == null && !string.IsNullOrEmpty(e.Result))
                {
                    // validate signature
                    bool verified = PasswordHelper.VerifySignatureForRecovery(
                        args.UserEmail, args.UserPassHash, e.Result
                        );

                    if (verified)
                    {
                        using var dbContext = ContentContextFactory.CreateDbContext();

                        //// read user (again)
                        var user = dbContext.Benutzers.First(b => b.Id == args.UserId);
                        user.PasswordRecoveryRegistrationState = PasswordRecoveryRegistrationState.RecoveryRequestCompleted;
                        user.PasswordRecoverySignature = e.Result;
                        // The temporary hash is discarded once the verified signature is stored.
                        user.PasswordRecoveryPasswordHash = string.Empty;
                        user.AccountActivated = true;

                        dbContext.Update(user);
                        dbContext.SaveChanges();

                        Notify("PasswordChangeSignatureRequested", "", true, args.ConnectionId);
                    }
                    else
                    {
                        Notify("PasswordChangeSignatureRequested", "Fehler bei der Validierung ...", false, args.ConnectionId);
                    }
                }
                else
                {
                    // Access Error Response
                    HttpWebResponse? response = (e.Error as WebException)?.Response as HttpWebResponse;

                    // An HTTP error response is read and sent to the client; other failures, and an
                    // empty successful result, are sent with their message.
                    if (response != null)
                    {
                        Stream stream = response.GetResponseStream();

                        using StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8);
                        string errorResult = reader.ReadToEnd();

                        Notify("PasswordChangeSignatureRequested", "Fehler bei der Validierung ... " + errorResult, false, args.ConnectionId);
                    }
                    else
                    {
                        Notify("PasswordChangeSignatureRequested", "Fehler bei der Validierung ... " + e.Error?.Message, false, args.ConnectionId);
                    }
                }
            }
        }

        /// <summary>
        /// Der Handler für die Anforderung der Signatur zwecks Wiederherstellung Emailadresse.
        /// </summary>
        /// <param name="sender">Der auslösende Service-Aufruf der die Anforderung bearbeitet hatt.</param>
        /// <param name="e">Anforderung Erfolg oder Mißerfolg.</param>
        private void RequestSignatureFromActivationCompletedHandler(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.UserState != null)
            {
                DownloadCompleteArgs args = (DownloadCompleteArgs)e.UserState;

                try
                {
                    // Reading e.Result throws when the download failed. A failed call therefore
                    // goes to the catch below and is reported as a server error instead of being
                    // retried.
                    if (!string.IsNullOrEmpty(e.Result))
                    {
                        // validate signature
                        bool verified = PasswordHelper.VerifySignatureForRecovery(
                            args.UserEmail, args.UserPassHash, e.Result
                            );

                        if (verified)
                        {
                            using var dbContext = ContentContextFactory.CreateDbContext();

                            //// read user (again)
                            var user = dbContext.Benutzers.First(b => b.Id == args.UserId);
                            user.PasswordRecoveryRegistrationState = PasswordRecoveryRegistrationState.RecoveryRequestCompleted;
                            user.PasswordRecoverySignature = e.Result;
                            // The temporary recovery hash is needed only to verify the signature.
                            // After success the signature replaces it as the stored proof.
                            user.PasswordRecoveryPasswordHash = string.Empty;
                            user.AccountActivated = true;

                            // name and directory handling if email change process
                            if (user.PendingEmail != null)
                            {
                                // store the old directory path before clearing PendingEmail
                                string oldBackupDir = AutoBackup.GetUserBackupDir(user);

                                // finalize email change
                                user.Benutzername = user.PendingEmail;
                                // The old backup path was read before this point. GetUserBackupDir
                                // is computed from the user, so it has to run before the name
                                // fields are overwritten.
                                user.Email = user.PendingEmail;
                                user.IsLegacyAccount = false;
                                user.PasswordRecoveryEmail = user.PendingEmail;
                                // Clearing PendingEmail and its expiry marks the e-mail change as
                                // finished. A later signature completion then skips this block.
                                user.PendingEmail = null;
                                user.PendingEmailExpiresAt = null;

                                // rename backup directory if active (based on old name)
                                string newBackupDir = AutoBackup.GetUserBackupDir(user);

                                // The backup folder is moved only if the old folder exists and the
                                // name actually changes. When the e-mail change leaves the folder
                                // name unchanged, nothing is moved.
                                if (System.IO.Directory.Exists(oldBackupDir) && oldBackupDir != newBackupDir)
                                {
                                    // A folder already at the target name is first moved aside
                                    // with a suffix in the form ddMMyyyy-HHmm, for example
                                    // "_copy_" plus the timestamp. The suffix resolves only to the
                                    // minute, so a second collision in the same minute makes
                                    // Directory.Move throw, and the catch below reports it.
                                    if (System.IO.Directory.Exists(newBackupDir))
                                    {
                                        // backup dir exists, we rename with suffix
                                        string newBackupDirCopy = $"{newBackupDir}_copy_{DateTime.Now.ToString("ddMMyyyy-HHmm")}";
                                        System.IO.Directory.Move(newBackupDir, newBackupDirCopy);
                                    }
                                    // This must run after any existing target has been moved
                                    // aside, because Directory.Move fails when the destination
                                    // exists.
                                    System.IO.Directory.Move(oldBackupDir, newBackupDir);
                                }
                            }

                            // The folder moves above run before the save. If a move throws, the
                            // database changes are not saved.
                            dbContext.Update(user);
                            dbContext.SaveChanges();

                            Notify("RecoveryRequestCompleted", "", true, args.ConnectionId);
                        }
                        else
                        {
                            Notify("RecoveryRequestCompleted", "Fehler bei der Validierung ...", false, args.ConnectionId);
                        }
                    }
                    else
                    {
                        // Broadcast-Nachrichten und Offlinezustand nicht als Fehler behandeln.
                        Task.Run(() =>
                        {
                            // After first registration (login error callbacks after network outage) 
                            // the result is ignored because the new registration does not complete.
                            // The following comparison avoids these notifications after the first.

                            // wait and retry ... hoping the war is over (return to first registration)
                            System.Threading.Tasks.Task.Delay(5000).Wait();

                            // user must exisit born in first registration
                            using (var dbContext = ContentContextFactory.CreateDbContext())
                            {
                                // is it still waiting for activation (after first registration)?
                                var user = dbContext.Benutzers.First(b => b.Id == args.UserId);
                                // Retries continue only while the user is still in Registering.
                                // Any other state means the registration was completed, revoked or
                                // replaced, and the loop stops here.
                                if (user.PasswordRecoveryRegistrationState != PasswordRecoveryRegistrationState.Registering)
                                {
                                    // if not it must be ignored because johnny is allready back home ...
                                    return;
                                }
                            }

                            // Each empty answer waits 5 seconds and sends the same request again.
                            // The loop ends only when a non-empty result arrives or the state
                            // leaves Registering.
                            RequestSignatureFromActivation(args.UserEmail, args.UserId, args.ConnectionId);
                        });


                    }
                }
                catch (Exception)
                {
                    // most probably service offline or network communication problems
                    Notify("RecoveryRequestCompleted", "Fehler bei der Validierung ... (Serverfehler!)", false, args.ConnectionId);
                }
            }
        }

        /// <summary>
        /// (Hilfsprozedur) Benachrichtigt den verbundenen Hubteilnehmer in Asynchrone Weise.
        /// </summary>
        /// <param name="type">Der SignalR-Methodenaufruf im Client.</param>
        /// <param name="e">Der Zustand und das in den Tunnel eingelegte Objekt (Ticket).</param>
        private void Notify(string type, DownloadStringCompletedEventArgs e)
        {
            // Without a connection id nothing is sent, whether the download succeeded or failed.
            if (e.Error != null)
            {

                if (e.UserState != null)
                {
                    DownloadCompleteArgs args = (DownloadCompleteArgs)e.UserState;

                    if (!string.IsNullOrEmpty(args.ConnectionId))
                    {
                        _hubContext.Clients.Client(args.ConnectionId).SendAsync(type, e.Error.Message, false);
                    }
                }
            }
            else
            {
                var result = e.Result;

                if (e.UserState != null)
                {
                    DownloadCompleteArgs args = (DownloadCompleteArgs)e.UserState;

                    if (!string.IsNullOrEmpty(args.ConnectionId))
                    {
                        _hubContext.Clients.Client(args.ConnectionId).SendAsync(type, result, true);
                    }
                }
            }
        }

        private void Notify(string type, string message, bool result, string connectionId)
        {
            _hubContext.Clients.Client(connectionId).SendAsync(type, message, result);
        }
    }

    /// <summary>
    /// Temporäre Datenkopplung an asynchrone Download-Services.
    /// </summary>
    public class DownloadCompleteArgs
    {
        /// <summary>
        /// This object is passed through UserState and cast back in every handler, so each handler
        /// expects this type there.
        /// </summary>
        public Guid UserId { get; set; }
        public string NotifyType { get; set; } = string.Empty; 
        public string UserPass { get; set; } = string.Empty; 
        public string UserEmail { get; set; } = string.Empty;
        public string UserPassCrypt { get; set; } = string.Empty;
        public string UserPassHash { get; set; } = string.Empty;
        public string ConnectionId { get; set; } = string.Empty;
    }
}
