/*
 * Buffers labelled text blocks in memory and raises Changed after each append or clear.
 */
using System.Text;

namespace BeComponents.Services;

public sealed class SoapDebugLog
{
    private readonly StringBuilder _sb = new();
    private const int MaxLength = 30_000;

    public string Text => _sb.ToString();
    public event Action? Changed;

    internal void Append(string label, string content)
    {
        // The length is checked before appending, so the whole log is dropped once it has passed
        // 30,000 characters.
        if (_sb.Length > MaxLength) _sb.Clear();
        _sb.AppendLine(label);
        _sb.AppendLine(content);
        _sb.AppendLine();
        Changed?.Invoke();
    }

    public void Clear()
    {
        _sb.Clear();
        Changed?.Invoke();
    }
}
