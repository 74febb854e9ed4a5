using System.Collections.Generic;
using System.Text.RegularExpressions;
using fenvivik_common.Helpers;

/// <summary>
/// A chat text and the links found in it (web addresses), in order.
/// </summary>
internal sealed class LinkFormatterResult
{
    private static readonly Regex urlPattern = new Regex(@"(https?|fenvivik)://[^\s]+", RegexOptions.IgnoreCase);

    internal readonly string Text;
    internal readonly List<Link> Links = new List<Link>();

    internal LinkFormatterResult(string text)
    {
        Text = text ?? string.Empty;
        foreach (Match m in urlPattern.Matches(Text))
            Links.Add(new Link(m.Value, m.Index, m.Length));
    }
}
