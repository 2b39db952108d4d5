// Stand-in for BuildHelp.Core.IHelpContentSource of the help library BuildHelp (not in the repo, not
// served): the two reads BeDoc.BeHelpContentSource implements.
namespace BuildHelp.Core;

/// <summary>Reads a help page by its path; null when there is no such page.</summary>
public interface IHelpContentSource
{
    Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default);

    Task<byte[]?> ReadBytesAsync(string relativePath, CancellationToken ct = default);
}
