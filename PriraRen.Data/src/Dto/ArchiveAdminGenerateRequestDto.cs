/*
 * Carries a request code and a validity span in days, which defaults to 14; TypeGen exports it to
 * TypeScript.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

[ExportTsInterface]
public record ArchiveAdminGenerateRequestDto(string RequestCode, int ValidDays = 14);
