/*
 * Holds a nullable version number, a Bereich string that defaults to empty, and a nullable item
 * count that defaults to zero.
 */
using PriraRen.Server.Config;
using PriraRen.Server.ContentModel;
using PriraRen.Server.Exceptions;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http.Json;

namespace PriraRen.Server.Koennensprofil;

internal class ServerBereichVersion
{
    public int? Version { get; set; }
    public string Bereich { get; set; } = string.Empty;
    public int? NumberOfItems { get; set; } = 0;
}
