internal sealed class aaw
{
}
