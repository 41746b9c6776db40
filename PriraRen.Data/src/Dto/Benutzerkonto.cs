/*
 * Groups user data into a user scope with three collections and a Jahrgang scope. Both scopes are
 * created with the object, so neither property starts null.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;
using PriraRen.Server.ContentModel;

namespace PriraRen.Server.Dto
{
    public class Benutzerkonto
    {
        public BenutzerScope BenutzerScope { get; set; } = new BenutzerScope();
        public JahrgangScopeDto JahrgangScope { get; set; } = new JahrgangScopeDto();

    }

    [ExportTsInterface]
    public class BenutzerScope
    {
        /// <summary>
        /// Get-only collections start empty, so callers fill them rather than replace them.
        /// </summary>
        public ICollection<Benutzer> Benutzers { get; } = [];

        public ICollection<BenutzerKPRaster> BenutzerKPRasters { get; } = [];

        public ICollection<BenutzerTextbaustein> BenutzerTextbausteine { get; } = [];
    }
}
