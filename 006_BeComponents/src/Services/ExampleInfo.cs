/*
 * Pairs a display name with its file name for one example.
 */
namespace BeComponents.Services;

public record ExampleInfo(string DisplayName, string FileName);
