using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Helpers.Debugger
{
    /// <summary>
    /// The IL opcodes by their value, for reading method bodies while tracking callers.
    /// </summary>
    internal static class DGlobals
    {
        internal static readonly Dictionary<short, OpCode> OpCodesByValue = new Dictionary<short, OpCode>();

        internal static void LoadOpCodes()
        {
            lock (OpCodesByValue)
                foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (field.GetValue(null) is OpCode code)
                        OpCodesByValue[code.Value] = code;
        }
    }
}
