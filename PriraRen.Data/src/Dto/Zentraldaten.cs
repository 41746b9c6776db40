/*
 * LizenzScope collects both kinds of licence, and Zentraldaten bundles it with a BenutzerScope.
 */
using PriraRen.Server.ContentModel;
using System.Collections.Generic;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

[ExportTsInterface]
public class LizenzScope
{
    public ICollection<Schullizenz> Schullizenzen { get; } = new List<Schullizenz>();

    public ICollection<Zeugniskopflizenz> Zeugniskopflizenzen { get; } = new List<Zeugniskopflizenz>();
}

public class Zentraldaten
{
    /// <summary>
    /// Because the properties are required, every object initializer must set both scopes, which
    /// overwrites the = new() values.
    /// </summary>
    public required BenutzerScope BenutzerScope { get; set; } = new();

    public required LizenzScope LizenzScope { get; set; } = new();
}
