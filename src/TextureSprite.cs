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

        // Stores the file name relative to the current beatmap folder by stripping the folder path
        // plus separator; a path outside that folder stays unchanged.
        this.FileName = GeneralHelper.PathSanitise(filename).Replace(BeatmapManager.GetCurrent().GetFolderPath() + Path.DirectorySeparatorChar, string.Empty);
    }

    internal TextureSprite(string filename, Vector2 textCoords, Anchor textAlign, LayerType layer)
        : this(filename, textCoords, textAlign, layer, false)
    {
    }

    /// <summary>
    /// Depth comes from the layer group, so Group must be set before GetDepth is called.
    /// </summary>
    internal TextureSprite(string filename, Vector2 textCoords, Anchor textAlign, LayerType layer, bool dynamicAudioLoad)
    {
        this.textCoords = textCoords;
        this.textAlign = textAlign;
        this.dynamicAudioLoad = dynamicAudioLoad;
        Group = layer;

        MediaType = StoryboardLayerType.Sprite;
        depth = Overlay.GetDepth(Group);

        FileName = GeneralHelper.PathSanitise(filename).Replace(BeatmapManager.GetCurrent().GetFolderPath() + Path.DirectorySeparatorChar, string.Empty);
        // The texture is preloaded by its relative name before the sprite exists, and the sprite
        // is created without a texture and filled in through OnLoad.
        TextureLoader.Preload(FileName);

        Sprite = new Sprite(null, SpriteType.Storyboard, textAlign, Origin2.Audio, textCoords, depth, false, Color.White, null);
        Sprite.OnLoad += OnLoad;
    }

    /// <summary>
    /// Moves the sprite's whole animation so it starts at time.
    /// </summary>
    internal override void SetStartTime(int time)
    {
        int delta = time - Time;
        foreach (Transformation t in Sprite.Transformations)
        {
            t.StartTime += delta;
            t.EndTime += delta;
        }
        Time = time;
    }

    /// <summary>
    /// The transformations that end last are made to end at time.
    /// </summary>
    internal override void SetEndTime(int time)
    {
        int end = int.MinValue;
        foreach (Transformation t in Sprite.Transformations)
            end = System.Math.Max(end, t.EndTime);
        foreach (Transformation t in Sprite.Transformations)
            if (t.EndTime == end)
                t.EndTime = System.Math.Max(t.StartTime, time);
    }

    private void OnLoad()
    {
        Sprite.SetTexture(TextureLoader.Load(FileName, fenvivik.Graphics.Skinning.SkinSource.Beatmap));
    }
}
