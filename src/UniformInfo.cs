/*
 * Describes one shader uniform: its name, its .NET and GL types, its value and its location.
 */
using System;
using OpenTK.Graphics.ES20;

internal sealed class UniformInfo
{
    internal string Name;
    internal Type Type;
    internal object Value;
    internal int Location;
    internal ActiveUniformType UniformType;
}
