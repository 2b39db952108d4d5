using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using FenbeVan.Model;

namespace BeComponents.Services;

/// <summary>
/// A key plus its format arguments for the conflict message.
/// </summary>
public sealed record UndoConflict(string MessageKey, object[] Args);

/// <summary>
/// Eine rueckgaengig-/wiederherstellbare Stammdaten-Aktion, einheitlich ueber alle Seiten:
/// <see cref="PageId"/>, <see cref="FieldKey"/>, <see cref="OldValue"/>,
/// <see cref="NewValue"/> tragen Stapel, Konfliktpruefung und „letzte Aktion"-Meldung; bei
/// Einzelfeld-Aktionen ist Feld/Wert gleichzeitig die XField-Beschriftung bzw. der XField-Inhalt,
/// bei strukturellen Aktionen ein sprechendes Symbol/Icon- Kennung.
/// </summary>
public abstract record UndoEntry(string PageId, string FieldKey, string? OldValue, string? NewValue,
    DateTimeOffset Timestamp);

public sealed record FieldUndoEntry(
    string PageId, string FieldKey, string? OldValue, string? NewValue, DateTimeOffset Timestamp,
    string ElementUid, string ElementType, string XFieldName, string? XOldValue, string? XNewValue)
    : UndoEntry(PageId, FieldKey, OldValue, NewValue, Timestamp);

/// <summary>
/// Restores elements as a whole: element snapshots, parent field contents and referenced UIDs,
/// matching the tuple SimplePageOwnership.Capture returns.
/// </summary>
public sealed record StructuralUndoEntry(
    string PageId, string FieldKey, string? OldValue, string? NewValue, DateTimeOffset Timestamp,
    List<(string Type, string Xml)> ElementSnapshots,
    Dictionary<string, string> ParentRefSnapshots,
    List<string> ReferencedUids)
    : UndoEntry(PageId, FieldKey, OldValue, NewValue, Timestamp);
