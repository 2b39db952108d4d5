/*
 * Holds the undo and redo history in a JSON form for localStorage. Pages maps each page key to a
 * PageStackDto, which holds undo and redo lists of EntryDto. ToDto and FromDto convert between the
 * undo entry classes and the flat EntryDto, and Kind ("field" or "structural") tells them apart.
 * ToJson leaves out null properties. FromJson returns null for blank or malformed text, and
 * FromDto returns null for entries it cannot rebuild, so a loaded stash can come back smaller than
 * what was saved.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BeComponents.Services;

/// <summary>
/// JSON-payload til localStorage (UI-billede). Oldste → nyeste per stak.
/// </summary>
public sealed class UndoHistoryStash
{
    [JsonPropertyName("pages")]
    public Dictionary<string, PageStackDto> Pages { get; set; } = [];

    /// <summary>
    /// WhenWritingNull keeps the structural-only properties off field entries, and the field-only
    /// ones off structural entries. On reading, the missing properties stay null.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    public string ToJson()
        => JsonSerializer.Serialize(this, Json);

    /// <summary>
    /// Blank or whitespace input and JSON syntax or shape errors all give null; only JsonException
    /// is caught.
    /// </summary>
    public static UndoHistoryStash? FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            return JsonSerializer.Deserialize<UndoHistoryStash>(json, Json);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Structural snapshots are copied into a new list, dictionary and list, so the DTO shares no
    /// collections with the entry. Any other entry subtype throws NotSupportedException with its
    /// type name.
    /// </summary>
    public static EntryDto ToDto(UndoEntry e) => e switch
    {
        FieldUndoEntry f => new EntryDto
        {
            Kind = "field",
            PageId = f.PageId,
            FieldKey = f.FieldKey,
            OldValue = f.OldValue,
            NewValue = f.NewValue,
            Timestamp = f.Timestamp,
            ElementUid = f.ElementUid,
            ElementType = f.ElementType,
            XFieldName = f.XFieldName,
            XOldValue = f.XOldValue,
            XNewValue = f.XNewValue,
        },
        StructuralUndoEntry s => new EntryDto
        {
            Kind = "structural",
            PageId = s.PageId,
            FieldKey = s.FieldKey,
            OldValue = s.OldValue,
            NewValue = s.NewValue,
            Timestamp = s.Timestamp,
            Elements = s.ElementSnapshots
                .Select(x => new ElementDto { ElementType = x.Type, Xml = x.Xml })
                .ToList(),
            ParentRefs = new Dictionary<string, string>(s.ParentRefSnapshots),
            ReferencedUids = [..s.ReferencedUids],
        },
        _ => throw new NotSupportedException(e.GetType().Name),
    };

    /// <summary>
    /// A field DTO without uid or xField gives null, and so does any unrecognised kind. Otherwise
    /// missing strings become "" and missing collections become empty, so {"kind":"structural"}
    /// alone still yields an entry.
    /// </summary>
    public static UndoEntry? FromDto(EntryDto d) => d.Kind switch
    {
        "field" when d.ElementUid is not null && d.XFieldName is not null =>
            new FieldUndoEntry(
                d.PageId,
                d.FieldKey,
                d.OldValue,
                d.NewValue,
                d.Timestamp,
                d.ElementUid,
                d.ElementType ?? "",
                d.XFieldName,
                d.XOldValue ?? "",
                d.XNewValue ?? ""),
        "structural" =>
            new StructuralUndoEntry(
                d.PageId,
                d.FieldKey,
                d.OldValue,
                d.NewValue,
                d.Timestamp,
                (d.Elements ?? [])
                    .Select(x => (x.ElementType, x.Xml))
                    .ToList(),
                d.ParentRefs ?? new Dictionary<string, string>(),
                d.ReferencedUids ?? []),
        _ => null,
    };

    public sealed class PageStackDto
    {
        [JsonPropertyName("undo")]
        public List<EntryDto> Undo { get; set; } = [];

        [JsonPropertyName("redo")]
        public List<EntryDto> Redo { get; set; } = [];
    }

    public sealed class EntryDto
    {
        [JsonPropertyName("kind")]
        public string Kind { get; set; } = "field";

        [JsonPropertyName("pageId")]
        public string PageId { get; set; } = "";

        [JsonPropertyName("fieldKey")]
        public string FieldKey { get; set; } = "";

        [JsonPropertyName("oldValue")]
        public string OldValue { get; set; } = "";

        [JsonPropertyName("newValue")]
        public string NewValue { get; set; } = "";

        [JsonPropertyName("time")]
        public DateTimeOffset Timestamp { get; set; }

        [JsonPropertyName("uid")]
        public string? ElementUid { get; set; }

        [JsonPropertyName("type")]
        public string? ElementType { get; set; }

        [JsonPropertyName("xField")]
        public string? XFieldName { get; set; }

        [JsonPropertyName("xOld")]
        public string? XOldValue { get; set; }

        [JsonPropertyName("xNew")]
        public string? XNewValue { get; set; }

        [JsonPropertyName("elements")]
        public List<ElementDto>? Elements { get; set; }

        [JsonPropertyName("parentRefs")]
        public Dictionary<string, string>? ParentRefs { get; set; }

        [JsonPropertyName("refUids")]
        public List<string>? ReferencedUids { get; set; }
    }

    public sealed class ElementDto
    {
        [JsonPropertyName("type")]
        public string ElementType { get; set; } = "";

        [JsonPropertyName("xml")]
        public string Xml { get; set; } = "";
    }
}
