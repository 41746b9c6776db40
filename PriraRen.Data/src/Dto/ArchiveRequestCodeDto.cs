/*
 * Wraps a single request code string; TypeGen exports it to TypeScript.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

[ExportTsInterface]
public record ArchiveRequestCodeDto(string RequestCode);
