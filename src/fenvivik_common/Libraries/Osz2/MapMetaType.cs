/*
 * Metadata fields, stored by name in a map package's metadata entry.
 */
namespace fenvivik_common.Libraries.Osz2
{
    public enum MapMetaType
    {
        Title,
        Artist,
        Creator,
        Source,
        Tags,
        SetID,
        TitleUnicode,
        ArtistUnicode
    }
}
