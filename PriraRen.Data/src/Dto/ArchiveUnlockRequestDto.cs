/*
 * Wraps one token string for an unlock call; TypeGen exports it to TypeScript.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

[ExportTsInterface]
public record ArchiveUnlockRequestDto(string Token);
