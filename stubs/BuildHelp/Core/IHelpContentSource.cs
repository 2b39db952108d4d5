// Stand-in for BuildHelp.Core.IHelpContentSource of the help library BuildHelp (not in the repo, not
// served): the read HelpAnchor calls, which BeDoc.BeHelpContentSource implements.
namespace BuildHelp.Core;

/// <summary>Reads a help page by its path; null when there is no such page.</summary>
public interface IHelpContentSource
{
    Task<string?> ReadTextAsync(string relativePath, CancellationToken ct = default);
}
