/*
 * Marker attribute with no members, applicable at most once per class, struct, interface, enum or
 * delegate, and not inherited.
 */
namespace Microsoft.CodeAnalysis;

#pragma warning disable CS9270

[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Delegate | System.AttributeTargets.Enum | System.AttributeTargets.Interface | System.AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
internal sealed class EmbeddedAttribute : System.Attribute
{
}
