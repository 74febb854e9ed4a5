/// <summary>
/// Each path is the BuildInfo.GetWebUrl() prefix followed by a table entry. BuildInfo.GetWebUrl() is called
/// again for every field.
/// </summary>
static class LocalisedStrings
{
    /// <summary>
    /// Every field is computed once, when the class is first initialised, so a later change in what
    /// BuildInfo.GetWebUrl() returns does not reach them; since none is readonly, any of them can
    /// still be reassigned.
    /// </summary>
    public static string PathA = BuildInfo.GetWebUrl() + StringTable.Lookup(1402588806);
    public static string PathB = BuildInfo.GetWebUrl() + StringTable.Lookup(1402588833);
    /// <summary>
    /// Static field initialisers run in textual order, so PathB already holds its full value here;
    /// if this line moved above PathB, PathB would still be null, and string concatenation treats
    /// null as empty, leaving only the table suffix.
    /// </summary>
    public static string PathBChild = PathB + StringTable.Lookup(1402588756);
    public static string PathC = BuildInfo.GetWebUrl() + StringTable.Lookup(1402588739);
    public static string PathD = BuildInfo.GetWebUrl() + StringTable.Lookup(1402588697);
    public static string PathE = BuildInfo.GetWebUrl() + StringTable.Lookup(1402588678);
    public static string PathF = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589135);
    public static string PathG = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589180);
    public static string PathH = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589167);
    public static string PathI = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589154);
    /// <summary>
    /// Built from PathI in the same way, so it relies on PathI being declared above it.
    /// </summary>
    public static string PathIChild = PathI + StringTable.Lookup(1402589077);

    /// <summary>
    /// From here on the fields are internal, while the paths above are public.
    /// </summary>
    internal static string PathJ = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589069);
    internal static string PathK = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589109);
    internal static string PathL = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589093);
    internal static string PathM = BuildInfo.GetWebUrl() + StringTable.Lookup(1402589024);
    internal static string PathN = BuildInfo.GetWebUrl() + StringTable.Lookup(1402588984);

    internal static string PathO = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585298);
    internal static string PathP = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585327);
    internal static string PathQ = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585277);
    internal static string PathR = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585158);
    internal static string PathS = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585094);

    /// <summary>
    /// This path and PathTCopy start with BuildInfo.tertiaryLookupKey instead of the web URL and
    /// use the same table key, so both hold equal text.
    /// </summary>
    internal static string PathT = BuildInfo.tertiaryLookupKey + StringTable.Lookup(1402585552);
    internal static string PathTCopy = BuildInfo.tertiaryLookupKey + StringTable.Lookup(1402585552);
    internal static string PathU = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585541);
    internal static string PathV = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585498);
    internal static string PathW = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585481);
    internal static string PathX = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585509);
    internal static string PathY = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585425);
    internal static string PathZ = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585444);
    internal static string PathAA = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585394);
    internal static string PathAB = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585813);
    internal static string PathAC = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585797);
    internal static string PathAD = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585845);
    internal static string PathAE = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585829);
    internal static string PathAF = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585749);
    internal static string PathAG = BuildInfo.GetWebUrl() + StringTable.Lookup(1402585763);
}
