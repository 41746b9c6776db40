/*
 * Reads the admin user names from the AdminUsers configuration section and answers whether a given
 * username is one of them. The configured names and the checked username go through the same
 * normalization, so matching ignores surrounding whitespace, letter case and one rewritten
 * mail-domain suffix.
 */
using Microsoft.Extensions.Configuration;

namespace PriraRen.Server.Service;

internal static class AdminUsersConfiguration
{
    private const string AdminUsersSectionName = "AdminUsers";

    public static string[] GetConfiguredAdminUsers(IConfiguration configuration)
    {
        // A missing section gives an empty array. Blank entries are dropped, names differing only
        // in case collapse to one, and Cast only drops the nullable type.
        return configuration.GetSection(AdminUsersSectionName).Get<string[]>()?
            .Select(NormalizeAdminUsername)
            .Where(username => !string.IsNullOrWhiteSpace(username))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Cast<string>()
            .ToArray() ?? [];
    }

    public static bool IsAdminUser(IEnumerable<string> adminUsers, string? username)
    {
        // Only the candidate is normalized here, so the list passed in is expected to be
        // normalized already, as GetConfiguredAdminUsers does.
        var normalizedUsername = NormalizeAdminUsername(username);
        return !string.IsNullOrWhiteSpace(normalizedUsername) &&
               adminUsers.Any(adminUser => string.Equals(adminUser, normalizedUsername, StringComparison.OrdinalIgnoreCase));
    }

    public static string? NormalizeAdminUsername(string? username)
    {
        if (string.IsNullOrWhiteSpace(username))
        {
            return null;
        }

        // Trims the name and rewrites the first domain suffix to the second, ignoring case.
        return username.Trim().Replace("@vendor-typo.example", "@vendor.example", StringComparison.OrdinalIgnoreCase);
    }
}
