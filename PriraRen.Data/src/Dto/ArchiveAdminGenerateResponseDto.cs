/*
 * Carries an unlock token and the moment it expires; TypeGen exports it to TypeScript.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

[ExportTsInterface]
public record ArchiveAdminGenerateResponseDto(string UnlockToken, DateTime ExpiresAt);
