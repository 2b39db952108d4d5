/*
 * Serves help text and bytes from resources embedded in this assembly, chosen by a language code
 * that is read anew on each call. Both readers go through Open, which tries the current language
 * and then the fallback, and they return null when neither resource exists.
 */
using BuildHelp.Core;

namespace BeDoc;

public sealed class BeHelpContentSource(Func<string> language) : IHelpContentSource
{
    public const string FallbackLanguage = "da";

    /// <summary>
    /// With no argument, the source is pinned to the fallback language.
    /// </summary>
    public BeHelpContentSource() : this(static () => FallbackLanguage) { }

    public BeHelpContentSource(string language) : this(() => language) { }

    // language is a Func so a live source can hand back the current culture per call. The
    // method is synchronous underneath; the result is wrapped with Task.FromResult.
    public Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default)
    {
        using var stream = Open(relativePath);
        if (stream is null) return Task.FromResult<string?>(null);
        using var reader = new StreamReader(stream);
        return Task.FromResult<string?>(reader.ReadToEnd());
    }

    public Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default)
    {
        using var stream = Open(relativePath);
        if (stream is null) return Task.FromResult<byte[]?>(null);
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return Task.FromResult<byte[]?>(buffer.ToArray());
    }

    private Stream? Open(string relativePath)
    {
        string lang = language();
        var stream = OpenExact(lang, relativePath);
        // Skipping the retry when lang already equals the fallback avoids a second identical
        // lookup.
        if (stream is null && lang != FallbackLanguage)
            stream = OpenExact(FallbackLanguage, relativePath);
        return stream;
    }

    /// <summary>
    /// Slashes become dots to match manifest resource names, so "topics/intro.md" in "en" resolves
    /// to BeDoc.Help.en.topics.intro.md.
    /// </summary>
    private static Stream? OpenExact(string lang, string relativePath) =>
        typeof(BeHelpContentSource).Assembly
            .GetManifestResourceStream($"BeDoc.Help.{lang}.{relativePath.Replace('/', '.')}");
}
