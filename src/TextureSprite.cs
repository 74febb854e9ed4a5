/*
 * A storyboard sprite item on the timeline whose file name is stored relative to the current
 * beatmap's folder. One constructor wraps an existing sprite. The other builds a sprite for a
 * layer at the given coordinates and layer depth, and preloads the file. It attaches the beatmap's
 * texture when the sprite raises OnLoad. Changing the start or end time moves the sprite.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik_common.Helpers;

internal sealed partial class TextureSprite : TimelineItem
{
    private readonly Vector2 textCoords;
    private readonly Anchor textAlign;
    private readonly bool dynamicAudioLoad;
    private int textureWidth;
    private int textureSpan;
    private float depth;

    internal TextureSprite(Sprite sprite, string filename, int thumbY, int thumbWidth)
    {
        Sprite = sprite;
        this.textureWidth = thumbWidth;
        this.textureSpan = thumbY;
        MediaType = StoryboardLayerType.Sprite;

        // The beatmap folder path plus a separator is removed from the sanitised name, for example
        // turning the full path to sb/a.png into sb/a.png.
        this.FileName = GeneralHelper.PathSanitise(filename).Replace(BeatmapManager.GetCurrent().GetFolderPath() + Path.DirectorySeparatorChar, string.Empty);
    }

    internal TextureSprite(string filename, Vector2 textCoords, Anchor textAlign, LayerType layer)
        : this(filename, textCoords, textAlign, layer, false)
    {
    }

    internal TextureSprite(string filename, Vector2 textCoords, Anchor textAlign, LayerType layer, bool dynamicAudioLoad)
    {
        this.textCoords = textCoords;
        this.textAlign = textAlign;
        this.dynamicAudioLoad = dynamicAudioLoad;
        Group = layer;

        MediaType = StoryboardLayerType.Sprite;
        // Depth comes from the layer, so all sprites on one layer share it.
        depth = Overlay.GetDepth(Group);

        FileName = GeneralHelper.PathSanitise(filename);
        if (BeatmapManager.GetCurrent() != null)
            FileName = FileName.Replace(BeatmapManager.GetCurrent().GetFolderPath() + Path.DirectorySeparatorChar, string.Empty);
        // Preloaded here; the texture is attached later, in OnLoad.
        TextureLoader.Preload(FileName);

        // The sprite starts with no texture, and OnLoad supplies one.
        Sprite = new Sprite(null, SpriteType.Storyboard, textAlign, Origin2.Audio, textCoords, depth, false, Color.White, null);
        Sprite.OnLoad += OnLoad;
    }

    internal override void SetStartTime(int time) => MoveSpriteStart(time);

    internal override void SetEndTime(int time) => MoveSpriteEnd(time);

    private void OnLoad()
    {
        // The texture is looked up from the beatmap's own files, not the skin.
        Sprite.SetTexture(TextureLoader.Load(FileName, fenvivik.Graphics.Skinning.SkinSource.Beatmap));
    }
}
