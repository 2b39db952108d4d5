/*
 * Keeps one PageUndoStack per page id, created on first request by For, and forwards each stack's
 * Changed as AnyChanged. Export and Import move all stacks to and from an UndoHistoryStash.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using FenbeVan.Model;

namespace BeComponents.Services;

/// <summary>
/// Haelt pro Seite einen eigenen Rueckgaengig-/Wiederherstellen-Stapel.
/// </summary>
public sealed class UndoHistoryService
{
    private readonly Dictionary<string, PageUndoStack> _stacks = new();

    public event Action? AnyChanged;

    public PageUndoStack For(string pageId)
    {
        if (!_stacks.TryGetValue(pageId, out var stack))
        {
            _stacks[pageId] = stack = new PageUndoStack();
            // The forwarding handler is attached once, when the stack is created, so stacks
            // created during Import also forward their changes.
            stack.Changed += () => AnyChanged?.Invoke();
        }
        return stack;
    }

    public void ClearAll()
    {
        foreach (var s in _stacks.Values)
            s.Clear();
    }

    public UndoHistoryStash? Export()
    {
        var stash = new UndoHistoryStash();
        foreach (var (pageId, stack) in _stacks)
        {
            var dto = stack.Export();
            if (dto.Undo.Count > 0 || dto.Redo.Count > 0)
                stash.Pages[pageId] = dto;
        }
        // Pages with empty undo and redo stacks are skipped, and null is returned when no page
        // remains.
        return stash.Pages.Count > 0 ? stash : null;
    }

    public void Import(UndoHistoryStash stash)
    {
        foreach (var (pageId, dto) in stash.Pages)
            For(pageId).Import(dto);
        AnyChanged?.Invoke();
    }
}
