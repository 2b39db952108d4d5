using MudBlazor;

namespace BeComponents.Components;

/// <summary>
/// Standard-base for talfelter. Sætter <see cref="MudNumericField{T}.Converter"/> til en
/// konverter, der følger feltets <c>Format</c>, så visning og indtastning bruger samme format.
/// </summary>
public class BeNumericField<T> : MudNumericField<T>
{
    public BeNumericField()
    {
        // Format is read through a delegate on each conversion, so a Format set after construction
        // still applies.
        Converter = new Services.BeNumberConverter<T>
        {
            Format = () => Format,
        };
    }
}
