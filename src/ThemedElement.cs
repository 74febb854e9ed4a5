/*
 * Keeps a DisplayMode for an editor element and, when built from a BindableInt setting, can write
 * mode changes back to it.
 */
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Helpers;

internal sealed partial class ThemedElement
{
    private EditorMode2 config;
    private DisplayMode currentMode;
    protected BindableInt displayMode;

    /// <summary>
    /// Without a setting the mode is read from ConfigBindings.ScreenOffsetY; either way the int
    /// value is cast to DisplayMode.
    /// </summary>
    internal ThemedElement(EditorMode2 editorMode, BindableInt displaySetting = null)
        : this(editorMode, (DisplayMode)(displaySetting != null ? displaySetting.Value : ConfigBindings.ScreenOffsetY.Value))
    {
        // Set after the chained constructor has run, so that constructor's UpdateDisplayMode call
        // never writes to the setting.
        this.displayMode = displaySetting;
    }

    protected Color innerColor = new Color(255, 255, 255, 25);
    protected Color outerColor = new Color(255, 255, 255, 75);
    internal bool isEnabled = true;

    internal ThemedElement(EditorMode2 editorMode, DisplayMode mode)
    {
        config = editorMode;

        UpdateDisplayMode(mode, false);
    }

    // Keeps the mode, and writes it back to its setting when asked.
    internal void UpdateDisplayMode(DisplayMode mode, bool save)
    {
        currentMode = mode;
        if (save && displayMode != null)
            displayMode.Value = (int)mode;
    }
}
