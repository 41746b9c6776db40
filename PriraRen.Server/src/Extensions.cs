/*
 * Helpers for the server: a wrapper that forwards info and debug messages to an injected logger,
 * an extension that reads the signed-in user from the request's Items, and string helpers that
 * turn names into lower camel case.
 */
using PriraRen.Server.ContentModel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Text.RegularExpressions;

namespace PriraRen.Server
{
    public class StartupLogger
    {
        private readonly Microsoft.Extensions.Logging.ILogger _logger;
        public StartupLogger(Microsoft.Extensions.Logging.ILogger<StartupLogger> logger)
        {
            _logger = logger;
        }

        public void Info(string message)
        {
            _logger.LogInformation(message);
        }

        public void Debug(string message)
        {
            _logger.LogDebug(message);
        }
    }

    public static class HttpContextExtension
    {
        public static Benutzer GetBenutzer(this HttpContext context)
        {
            // Throws a plain Exception when the request has no "User" item or it is not a
            // Benutzer, so callers can use the result without a null check.
            return context.Items["User"] as Benutzer ?? throw new Exception("Benutzer ist nicht angemeldet.");
        }
    }

    public static class StringExtension
    {
        public static string CamelCase(this string s)
        {
            string s2 = s.Replace("_", "");
            // Underscores are removed first, so an empty input or one made only of underscores
            // returns the literal text "null".
            if (s2.Length == 0)
            {
                return "null";
            }

            // Lowers every run of capitals except a last capital that starts the next word.
            // "RLP_Sprachenportfolio" becomes "RLPSprachenportfolio", then "RlpSprachenportfolio",
            // and finally "rlpSprachenportfolio".
            s2 = Regex.Replace(s2, "([A-Z])([A-Z]+)($|[A-Z])", m => m.Groups[1].Value + m.Groups[2].Value.ToLower() + m.Groups[3].Value);

            return char.ToLower(s2[0]) + s2.Substring(1);
        }

        public static string LowerCaseFirstChar(this string s)
        {
            if (s.Length > 0)
            {
                return char.ToLower(s[0]) + s.Substring(1);
            }
            return s;
        }
    }
}
