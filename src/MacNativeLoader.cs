/*
 * Declares P/Invoke entry points into libdl.dylib: dlopen, dlsym and dlclose for loading libraries
 * and finding symbols, plus older NS symbol calls. Two of the NS calls have string and IntPtr
 * overloads that bind the same native function.
 */
using System;
using System.Runtime.InteropServices;

internal sealed class MacNativeLoader
{
    [DllImport("libdl.dylib", EntryPoint = "NSIsSymbolNameDefined")]
    private static extern bool NSIsSymbolNameDefined(string symbolName);

    /// <summary>
    /// This overload takes a name already placed in unmanaged memory, rather than marshalling a
    /// managed string.
    /// </summary>
    [DllImport("libdl.dylib", EntryPoint = "NSIsSymbolNameDefined")]
    private static extern bool NSIsSymbolNameDefined(IntPtr symbolName);

    [DllImport("libdl.dylib", EntryPoint = "NSLookupAndBindSymbol")]
    private static extern IntPtr NSLookupAndBindSymbol(string symbolName);

    [DllImport("libdl.dylib", EntryPoint = "NSLookupAndBindSymbol")]
    private static extern IntPtr NSLookupAndBindSymbol(IntPtr symbolName);

    [DllImport("libdl.dylib", EntryPoint = "NSAddressOfSymbol")]
    private static extern IntPtr NSAddressOfSymbol(IntPtr symbol);

    /// <summary>
    /// flags are the dlopen mode bits and are passed through unchanged.
    /// </summary>
    [DllImport("libdl.dylib", EntryPoint = "dlopen")]
    private static extern IntPtr dlopen(string fileName, int flags);

    [DllImport("libdl.dylib", EntryPoint = "dlclose")]
    private static extern int dlclose(IntPtr handle);

    [DllImport("libdl.dylib", EntryPoint = "dlsym")]
    private static extern IntPtr dlsym(IntPtr handle, string symbolName);
}
