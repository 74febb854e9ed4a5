/*
 * Delegate shapes for callbacks that take nothing, one bool or one string, or that return a bool.
 */
namespace fenvivik_common.Helpers
{
    public delegate void VoidDelegate();
    public delegate void BoolDelegate(bool value);
    public delegate bool BoolReturnDelegate();
    public delegate void StringDelegate(string value);
}
