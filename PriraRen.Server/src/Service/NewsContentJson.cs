/*
 * Turns stored news content into JSON text or a standalone JsonElement, substituting a document
 * with one empty paragraph when content is missing, and checks whether text is a JSON object whose
 * "type" is "doc".
 */
using System.Text.Json;

namespace PriraRen.Server.Service;

/// <summary>
/// Shared validation and normalization rules for the tiptap news content tree.
/// </summary>
internal static class NewsContentJson
{
    internal const string EmptyDocumentJson = "{\"type\":\"doc\",\"content\":[{\"type\":\"paragraph\"}]}";

    internal static string Normalize(JsonElement content)
    {
        return content.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
            ? EmptyDocumentJson
            : content.GetRawText();
    }

    /// <summary>
    /// Unlike IsValidDocument, malformed JSON throws JsonException here. Valid input comes back as
    /// the root's raw text, without surrounding whitespace.
    /// </summary>
    internal static string Normalize(string? serializedContent)
    {
        if (string.IsNullOrWhiteSpace(serializedContent))
        {
            return EmptyDocumentJson;
        }

        using var document = JsonDocument.Parse(serializedContent);
        return document.RootElement.GetRawText();
    }

    internal static bool IsValidDocument(string? serializedContent)
    {
        if (string.IsNullOrWhiteSpace(serializedContent))
        {
            return false;
        }

        try
        {
            using var document = JsonDocument.Parse(serializedContent);
            // Only the root is checked: any object whose "type" is the string "doc" passes,
            // whatever its content.
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("type", out var type)
                && type.ValueKind == JsonValueKind.String
                && type.GetString() == "doc";
        }
        catch (JsonException)
        {
            return false;
        }
    }

    /// <summary>
    /// Missing or invalid content yields the empty document instead of throwing. Clone lets the
    /// element outlive the JsonDocument disposed at the end of this method.
    /// </summary>
    internal static JsonElement Parse(string? contentJson)
    {
        if (contentJson is not null && IsValidDocument(contentJson))
        {
            using var json = JsonDocument.Parse(contentJson);
            return json.RootElement.Clone();
        }

        using var empty = JsonDocument.Parse(EmptyDocumentJson);
        return empty.RootElement.Clone();
    }
}
