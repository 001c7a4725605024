/*
 * Supplies the marker type that init-only setters and records need on frameworks lacking it.
 */
#nullable enable


namespace System.Runtime.CompilerServices;

internal sealed class IsExternalInit
{
}
