/*
 * Gives data pages their shared wiring: it subscribes to model, settings, undo-stack, keyboard and
 * help events in OnInitialized and removes those subscriptions in Dispose. Each handler goes
 * through InvokeAsync, so the re-render or action runs on the component's dispatcher. Field edits
 * and structural actions are recorded into a per-page undo stack keyed by PageId, and that stack
 * is fetched lazily. Undo and Redo flush any pending edit, apply the stack to State.Model, and
 * then either rebuild the model from its document or simply re-render. Undo can first ask the user
 * to confirm a conflict in a dialog.
 */
using BeComponents.Services;
using BuildHelp.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using MudBlazor;

namespace BeComponents.Components;

/// <summary>
/// Fælles grundstamme for data-sider: <c>State</c>/<c>Dialogs</c>/<c>Settings</c>/<c>KbShortcuts</c>/
/// <c>HelpState</c>/<c>UndoLoc</c>-injection, ModelChanged-abonnement og undo/redo-driften.
/// </summary>
public abstract class BePageBase : ComponentBase, IDisposable
{
    /// <summary>Antal rækker, hvorover tabellen rendres virtualiseret.</summary>
    public const int VirtualizeThreshold = 200;
    
    /// <summary>Antal ekstra rækker uden for synsvinduet (over/under).</summary>
    public const int VirtualizeOverscan = 12;
    
    /// <summary>Estimeret rækkehøjde (px) til virtualiseret inspektør-grid.</summary>
    public const float GridItemSize = 46f;

    [Inject]
    protected ModelStateService State { get; set; } = default!;
    [Inject]
    protected IDialogService Dialogs { get; set; } = default!;
    [Inject]
    protected ISettingsService Settings { get; set; } = default!;
    [Inject]
    private UndoHistoryService UndoHistory { get; set; } = default!;
    [Inject]
    private KeyboardShortcutService KbShortcuts { get; set; } = default!;
    [Inject]
    private HelpState HelpState { get; set; } = default!;
    [Inject]
    private IStringLocalizer<BeLocalize.SharedResources> UndoLoc { get; set; } = default!;

    /// <summary>Om en tabel med <paramref name="count"/> rækker skal virtualiseres.</summary>
    public static bool ShouldVirtualize(int count) => count > VirtualizeThreshold;

    // Lazy: stakken hentes først, når den bruges, så PageId er tilgængelig.
    private PageUndoStack? _undoStackField;
    
    /// <summary>
    /// Injected services are assigned after the constructor runs, so the stack can only be resolved
    /// once the component is live. The first access caches it, and Dispose checks the backing field
    /// to unsubscribe only from a stack that was created.
    /// </summary>
    protected PageUndoStack _undoStack => _undoStackField ??= UndoHistory.For(PageId);

    /// <summary>
    /// Stabil sidenøgle for undo-historikken.
    /// </summary>
    protected abstract string PageId { get; }
    
    /// <summary>Element→side-placering til struktur-undoens tjek (null = intet tjek).</summary>
    protected abstract IPageOwnership? Ownership { get; }
    /// <summary>
    /// A single stored delegate is needed because Dispose must remove the same reference it added;
    /// a new lambda there would match nothing and leave the subscriptions in place.
    /// </summary>
    private readonly Action _onModelChanged;

    protected BePageBase()
    {
        // Model and settings events can fire outside this component's render context, so
        // StateHasChanged is marshalled through InvokeAsync.
        _onModelChanged = () => InvokeAsync(StateHasChanged);
    }

    protected override void OnInitialized()
    {
        // Model and settings changes share one handler because either one only needs a re-render.
        State.ModelChanged      += _onModelChanged;
        Settings.Changed        += _onModelChanged;
        // This is normally the first access to _undoStack, which creates the stack for PageId, so
        // the subscription attaches to that instance.
        _undoStack.Changed      += OnUndoStackChanged;
        KbShortcuts.UndoRequested += OnKbUndo;
        KbShortcuts.RedoRequested += OnKbRedo;
        HelpState.HighlightRequested += OnHelpHighlightRequested;
    }

    private void OnUndoStackChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Keyboard undo and redo run through InvokeAsync, so the async Undo and Redo, including any
    /// conflict dialog, execute on the dispatcher.
    /// </summary>
    private void OnKbUndo() => InvokeAsync(Undo);

    private void OnKbRedo() => InvokeAsync(Redo);

    private void OnHelpHighlightRequested(string anchorId) =>
        InvokeAsync(() =>
        {
            // The page re-renders only when the override reports that it revealed something; the
            // default returns false, which means no render.
            if (RevealForHelp(anchorId))
                StateHasChanged();
        });

    /// <summary>
    /// Fjerner/skjuler det der forhindrer <paramref name="anchorId"/>s fremvisning
    /// (fx viewmode-filter): <c>true</c> = pagen render på ny efter evt. state-ændring,
    /// <c>false</c> = intet forhindrede det. Default: ingen reveal-adfærd.
    /// </summary>
    protected virtual bool RevealForHelp(string anchorId) => false;

    /// <summary>
    /// Removes the same handlers that OnInitialized added. Dispose is virtual, so an override that
    /// does not call this one leaves them attached.
    /// </summary>
    public virtual void Dispose()
    {
        State.ModelChanged      -= _onModelChanged;
        Settings.Changed        -= _onModelChanged;
        KbShortcuts.UndoRequested -= OnKbUndo;
        KbShortcuts.RedoRequested -= OnKbRedo;
        HelpState.HighlightRequested -= OnHelpHighlightRequested;
        if (_undoStackField is not null)
            _undoStackField.Changed -= OnUndoStackChanged;
    }
    
    /// <summary>Afslutter en igangværende registrering i undo-stakken.</summary>
    protected void FlushEdit() => _undoStack.FlushPending();
    
    /// <summary>
    /// Adds PageId to the field change, so each recorded entry carries the page it belongs to; all
    /// other arguments are passed through unchanged.
    /// </summary>
    protected void RecordField(
        string fieldKey,
        string displayOld,
        string displayNew,
        string uid,
        string elementType,
        string xFieldName,
        string xOldValue,
        string xNewValue)
        => _undoStack.RecordField(
            PageId,
            fieldKey,
            displayOld,
            displayNew,
            uid,
            elementType,
            xFieldName,
            xOldValue,
            xNewValue);

    protected void RecordStructural(string actionKey)
    {
        // With no model loaded there is nothing to hand the stack, so the structural action is
        // silently not recorded.
        if (State.Model is null)
            return;

        _undoStack.RecordStructural(PageId, actionKey, State.Model, Ownership);
    }

    /// <summary>
    /// The order is: flush, check CanUndo, prepare, confirm and apply. Flushing first completes an
    /// edit still being recorded, so that edit is counted and undone.
    /// </summary>
    protected async Task Undo()
    {
        if (State.Model is null)
            return;

        _undoStack.FlushPending();
        if (!_undoStack.CanUndo)
            return;

        // The third tuple value is discarded. The dialog appears only when a conflict is flagged
        // and a reason is given; a conflict without a reason proceeds straight to the undo.
        var (conflict, reason, _) = _undoStack.PrepareUndo(State.Model);
        if (conflict && reason is not null)
        {
            // Annulleret = ingen undo.
            if (!await ShowConflictDialog(reason))
                return;
        }

        // When the apply returns true, the model is rebuilt from the document and replaced in
        // State. When it returns false, the page only re-renders.
        if (_undoStack.ApplyUndo(State.Model, Ownership))
            RebuildModel();
        else
            await InvokeAsync(StateHasChanged);
    }

    protected async Task Redo()
    {
        if (State.Model is null)
            return;

        _undoStack.FlushPending();
        if (!_undoStack.CanRedo)
            return;

        // Redo follows the same steps as Undo but has no conflict check before applying.
        if (_undoStack.ApplyRedo(State.Model, Ownership))
            RebuildModel();
        else
            await InvokeAsync(StateHasChanged);
    }

    /// <summary>Genopbygger modellen fra dokumentet efter en undo/redo.</summary>
    protected void RebuildModel()
    {
        // The null-forgiving operator relies on Undo and Redo checking State.Model before they get
        // here. The current FilePath is passed back, so the rebuilt model keeps its file
        // association.
        var rebuilt = FenbeVan.Model.Be05Model.FromDocument(State.Model!.Document);
        State.SetModel(rebuilt, State.FilePath);
    }

    private async Task<bool> ShowConflictDialog(UndoConflict reason)
    {
        var dlgParams = new DialogParameters<UndoConflictDialog>();
        // The conflict's message key and arguments are localized together into the dialog's Reason
        // text.
        dlgParams.Add(d => d.Reason, UndoLoc[reason.MessageKey, reason.Args].Value);
        var dlgRef = await Dialogs.ShowAsync<UndoConflictDialog>(
            UndoLoc["DLG_UNDO_CONFLICT_TITLE"], dlgParams);
        var dlgRes = await dlgRef.Result;
        // A missing result and a cancelled dialog both count as declining, and in that case Undo
        // returns without applying.
        return dlgRes is not null && !dlgRes.Canceled;
    }
}
