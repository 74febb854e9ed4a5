/*
 * Exception subclass that has only a parameterless constructor and carries no extra data.
 */
using System;

internal sealed class SkinException : Exception
{
    public SkinException()
    {
    }
}
