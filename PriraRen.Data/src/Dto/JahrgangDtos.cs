/*
 * Transfer shapes for listing year groups: JahrgangListDto pairs the active scope's containers
 * with summary records for archived year groups. Every type here is exported as a TypeScript
 * interface.
 */
using System.Collections.Generic;
using PriraRen.Server.ContentModel;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

[ExportTsInterface]
public record JahrgangArchiveInfoDto(
    Guid JahrgangId,
    bool IsArchived,
    string ArchiveReason,
    DateTime? TemporaryUnlockUntil,
    string Schuljahr,
    string Klassenbezeichnung,
    string Rufname,
    string Kundennummer,
    string Bundesland,
    string Klassenleitung,
    DateTimeOffset? LastUpdate);

[ExportTsInterface]
public class JahrgangListDto
{
    public JahrgangScopeDto ActiveScope { get; init; } = new();
    /// <summary>
    /// Both properties are init-only, so they can be replaced only in an object initializer; they
    /// default to an empty scope and an empty list.
    /// </summary>
    public List<JahrgangArchiveInfoDto> ArchivedJahrgaenge { get; init; } = [];
}

[ExportTsInterface]
public class JahrgangScopeDto
{
    /// <summary>
    /// The lists are get-only and start empty, so callers fill them with Add instead of assigning
    /// new lists.
    /// </summary>
    public List<JahrgangContainer> Jahrgaenge { get; } = [];
    public List<ZeugnissatzContainer> Zeugnissaetze { get; } = [];
    public List<ZeugnisContainer> Zeugnisse { get; } = [];
    public List<SchuelerContainer> Schuelers { get; } = [];
}
