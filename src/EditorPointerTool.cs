/// <summary>
/// The editor's pointer tool outside the playfield: nothing, or scrubbing the progress bar.
/// </summary>
internal enum EditorPointerTool
{
    None,
    Scrub
}
