/*
 * Tests the file-handling and auto-save services against a shared model state. Each test builds a
 * fresh ModelStateService, hands it to a service, and checks what the service left in that state.
 * The tests cover opening the example by path, listing and opening examples, refusing a file
 * stamped with a newer version, and an auto-save round trip. Be05Model.EngineVersion is static, so
 * a value one test sets carries into later tests.
 */
using AltaVex.Maui.Services;
using BeComponents.Services;
using FenbeVan.Model;

namespace App.Tests;

public class ServiceTests
{
    /// <summary>
    /// Each call gives a state with its own undo history, so no test sees another test's model or
    /// undo steps.
    /// </summary>
    static ModelStateService NewState() => new(new UndoHistoryService());

    [Fact]
    public async Task OpenByPath_LoadsModel_AndPutsItFirstInRecentFiles()
    {
        // Sets the static engine version to the app assembly's version, because the refusal test
        // leaves it at 26.0.0.0.
        Be05Model.EngineVersion = typeof(AltaVex.Maui.App).Assembly.GetName().Version!.ToString();
        var state = NewState();
        var files = new MauiFileHandlingService(state);

        // On success OpenByPathAsync returns the opened path. On refusal it returns null, as the
        // third test shows.
        Assert.Equal(TestHost.Example, await files.OpenByPathAsync(TestHost.Example));
        Assert.Equal(TestHost.Example, state.FilePath);
        Assert.NotNull(state.Model);
        Assert.Equal(TestHost.Example, (await files.GetRecentFilesAsync())[0]);
    }

    [Fact]
    public async Task Examples_AreListed_AndOneOpens()
    {
        var state = NewState();
        var files = new MauiFileHandlingService(state);

        var examples = await files.GetExamplesAsync();
        Assert.Equal(["Kontorbygning", "Parcelhus"], examples.Select(e => e.DisplayName));
        await files.OpenExampleAsync(examples[1]);
        Assert.Equal("Parcelhus, Søndervænget 4", state.Model!.Name);
    }

    [Fact]
    public async Task OpenByPath_RefusesFileFromNewerVersion()
    {
        Be05Model.EngineVersion = "26.0.0.0";
        var newer = Path.Combine(Path.GetTempPath(), $"newer-{Guid.NewGuid():N}.bex");
        // Read and written as Latin1 so every other byte of the copy stays as it was. Only the
        // version attribute is raised, to one major version above the engine's.
        File.WriteAllText(newer, File.ReadAllText(TestHost.Example, System.Text.Encoding.Latin1)
            .Replace("version=\"26.0.0.0\"", "version=\"27.0.0.0\""), System.Text.Encoding.Latin1);
        var state = NewState();

        Assert.Null(await new MauiFileHandlingService(state).OpenByPathAsync(newer));
        Assert.Null(state.Model);
    }

    [Fact]
    public async Task AutoSave_SavesModelAndReadsItBack()
    {
        var state = NewState();
        // The path given here is what the auto-save entry carries as its FilePath.
        state.SetModel(Be05Model.LoadFromFile(TestHost.Example), TestHost.Example);
        var autoSave = new MauiAutoSaveService(state);

        await autoSave.SaveNowAsync();
        var entry = await autoSave.TryReadAsync();

        Assert.Equal(TestHost.Example, entry!.FilePath);
        // The entry keeps the saved model as Base64. Decoding it and loading the bytes must give a
        // model with the same name.
        var restored = await Be05Model.LoadFromStreamAsync(new MemoryStream(Convert.FromBase64String(entry.Base64)));
        Assert.Equal(state.Model!.Name, restored.Name);
    }
}
