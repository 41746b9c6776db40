/*
 * Reports whether an unlock succeeded, with a message and an end of validity that stays null
 * unless given.
 */
using System.ComponentModel.DataAnnotations;
using TypeGen.Core.TypeAnnotations;

namespace PriraRen.Server.Dto;

[ExportTsInterface]
public record ArchiveUnlockResponseDto(bool Success, string Message, DateTime? ValidUntil = null);
