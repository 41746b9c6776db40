/*
 * Exposes HTTP endpoints for password recovery, passing each request to PasswordRecoveryService
 * and answering with a Benutzer or a string. Registration takes a Base64 payload of UTF-8 JSON. It
 * checks the password in that payload against the stored hash before the recovery service is
 * called. Some endpoints take the user from HttpContext.Items["User"] behind RenvodorAuthorize.
 * Their "register" twins take the user id as a query string instead.
 */
using PriraRen.Server.Auth;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using PriraRen.Server.Service;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Text;

namespace PriraRen.Server.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class PasswordRecoveryController : ControllerBase
    {
        private readonly ILogger<PasswordRecoveryController> _logger;
        private readonly PasswordRecoveryService _recoveryService;
        private readonly BenutzerService _benutzerService;

        public PasswordRecoveryController(ILogger<PasswordRecoveryController> logger, PasswordRecoveryService recoveryService, BenutzerService benutzerService)
        {
            _logger = logger;
            _recoveryService = recoveryService;
            _benutzerService = benutzerService;
        }


        [HttpPost]
        [Route("registerrecovery")]
        public Benutzer RegisterRecovery(RecoveryContent content)
        {
            var input = content.Content;
            if (string.IsNullOrWhiteSpace(input))
                throw new ClientException("Es wurden keine Daten empfangen!");

            RecoveryData? data;

            try
            {
                // The input is decoded as Base64, then read as UTF-8 text, then parsed as JSON. A
                // bad Base64 string, bad UTF-8 text or bad JSON all go to the catch and become the
                // same ClientException.
                data = JsonConvert.DeserializeObject<RecoveryData>(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(input)));
            }
            catch
            {
                throw new ClientException("Fehler beim Konvertieren der gesendete Daten in RecoveryData-Objekt");
            }

            // A payload that decodes to the JSON literal null deserializes without error but
            // yields null, so it needs this separate check.
            if (data == null)
                throw new ClientException("Fehler beim Konvertieren der gesendete Daten in RecoveryData-Objekt");

            var user = _benutzerService.GetBenutzer(data.Guid);

            if (user != null)
            {
                // The sent password is hashed and compared with the stored PasswortHash, so a
                // recovery can only be registered by someone who knows the current password.
                if (PasswordHelper.ComputePasswordHash(data.Password) != user.PasswortHash)
                    throw new ClientException("Das angegebene Passwort ist nicht korrekt!");

                return _recoveryService.RegisterRecovery(data.Email, data.Password, user.Id, data.ConnectionId);
            }

            // Reached when no Benutzer is found for data.Guid.
            throw new ClientException("Benutzer konnte nicht ermittelt werden!");

        }

        [HttpGet]
        [Route("getrecoveryinfo")]
        [RenvodorAuthorize]
        public Benutzer? GetRecoveryInfo()
        {
            // With no Benutzer under "User", the endpoint returns null instead of an error.
            Benutzer? user = HttpContext.Items["User"] as Benutzer;
            if (user != null)
                return _recoveryService.GetRecoveryInfo(user.Id);
            return null;
        }

        [HttpGet]
        [Route("getrecoveryinforegister")]
        public Benutzer? GetRecoveryInfoRegister(string id)
        {
            // new Guid throws FormatException on a malformed id and ArgumentNullException on a
            // missing one; neither is caught here.
            return _recoveryService.GetRecoveryInfo(new Guid(id));
        }

        [HttpGet]
        [Route("waitforactivation")]
        [RenvodorAuthorize]
        public void WaitForActivation(string email, string connectionId)
        {
            Benutzer? user = HttpContext.Items["User"] as Benutzer;
            if (user != null)
                _recoveryService.RequestSignatureFromActivation(email, user.Id, connectionId);

        }

        [HttpGet]
        [Route("waitforactivationregister")]
        public void WaitForActivationRegister(string id, string email, string connectionId)
        {
            _recoveryService.RequestSignatureFromActivation(email, new Guid(id), connectionId);
        }

        [HttpGet]
        [Route("declinerecovery")]
        [RenvodorAuthorize]
        public Benutzer? DeclineRecovery()
        {
            Benutzer? user = HttpContext.Items["User"] as Benutzer;
            if (user != null)
                return _recoveryService.DeclineRecovery(user.Id);
            return null;
        }

        [HttpPost]
        [Route("recover")]
        public string Recover(RecoveryRequest content)
        {
            // Benutzername arrives Base64-encoded and is replaced in place with its decoded text
            // before use. Invalid Base64 throws FormatException, which is not caught here.
            content.Benutzername = Encoding.UTF8.GetString(Convert.FromBase64String(content.Benutzername));
            
            return _recoveryService.RequestPassword(content.Benutzername, content.ConnectionId);

        }
    }

    /// <summary>
    /// Shape of the decoded JSON that RegisterRecovery reads.
    /// </summary>
    public class RecoveryData
    {

        public Guid Guid { get; set; }

        public string ConnectionId { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

    }

    public class RecoveryRequest
    {
        public string Benutzername { get; set; } = string.Empty;

        public string ConnectionId { get; set; } = string.Empty;
    }

    public class RecoveryContent
    {
        public string Content { get; set; } = string.Empty;
    }
}
