/// <summary>
/// Chooses between a binding's current value and its default value.
/// </summary>
internal enum BindingVariant
{
    Current,
    Default
}
