namespace fenvivik_common.Helpers
{
    /// <summary>
    /// A link inside a text: where it starts, how many characters it covers and where it goes.
    /// </summary>
    public sealed class Link
    {
        public string Url;
        public int Index;
        public int Length;

        public Link(string url, int index, int length)
        {
            Url = url;
            Index = index;
            Length = length;
        }
    }
}
