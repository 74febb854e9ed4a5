/*
 * Wraps another exception as its inner exception, under a fixed string-table message.
 */
using System;

internal sealed class WrappedException : Exception
{
    #region Constructors (1)

    public WrappedException(Exception ex)
        : base(StringTable.Lookup(1402498603), ex)
    { }

    #endregion
}
