/*
 * Wraps a storyboard animation as a timeline item, either around a sprite passed in or around an
 * animated sprite it builds itself from one texture file per frame index. The second constructor
 * works out the frame delay, derives and preloads every frame file name, and hooks
 * OnDrawableChanged to both the sprite's drawable-changed handler and its OnLoad event. The frames
 * themselves are attached only through that handler, so they load once the sprite first needs
 * them. Start and end times are passed on to the sprite moves.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik_common.Helpers;

internal sealed partial class AnimatedSprite : TimelineItem
{
	private readonly Vector2 sliderTickPointBase;
	private readonly Anchor anchor;
	private int resultIndex;
	private readonly bool sliderReverses;
	private int timesHeld;
	internal AnimatedSprite2 Sprite2;
	internal double Scale;
	private int judgequeueOffset;
	private float scaledsize;
	private string[] sliderSkinArray;

	internal AnimatedSprite(Sprite sprite,
		string spriteTexture, int spriteLevel, int judgequeueThreshold)
	{
		Sprite = sprite;
		Sprite2 = sprite as AnimatedSprite2;

		judgequeueOffset = 0;
		judgequeueOffset = spriteLevel;

		MediaType = StoryboardLayerType.Animation;

		timesHeld = judgequeueThreshold;
		// Removing the current beatmap folder path plus separator turns a file inside that folder
		// into a path relative to it.
		FileName = spriteTexture.Replace(BeatmapManager.GetCurrent().GetFolderPath() + Path.DirectorySeparatorChar, string.Empty);
	}

    internal AnimatedSprite(string spriteTextureName, Vector2 spriteTextureOrigin, Anchor origin, LayerType layer, int length, double pixelLength, bool reversed, AnimationFrames animation)
    {
        sliderTickPointBase = spriteTextureOrigin;
        anchor = origin;
        resultIndex = length;
        sliderReverses = reversed;
        // Scale is never below 1; a pixelLength of 0.5 gives 1, while 40 gives 40.
        Scale = Math.Max(1, pixelLength);
        Group = layer;

        scaledsize = Overlay.GetDepth(Group);

        Sprite2 = new AnimatedSprite2((pTexture[])null, SpriteType.Storyboard, origin, Origin2.Audio, spriteTextureOrigin, scaledsize, false, Color.White, null);

        Sprite2.Animation = animation;

        if (BeatmapManager.GetCurrent() != null && BeatmapManager.GetCurrent().formatVersion < 6)
        {
            // For beatmaps with formatVersion below 6 the delay is rebuilt from the given value:
            // pixelLength 100 gives Math.Round(1.5) = 2, then 2 * 1.186 * 1000 / 60 ≈ 39.53. With
            // no current beatmap, or a newer format, pixelLength is used unchanged.
            Sprite2.SetFrameDelay(System.Math.Round(0.015 * pixelLength) * 1.186 * 1000 / 60);
        }
        else
        {
            Sprite2.SetFrameDelay(pixelLength);
        }

        Sprite = Sprite2;

        MediaType = StoryboardLayerType.Animation;

        FileName = GeneralHelper.PathSanitise(spriteTextureName);
        if (BeatmapManager.GetCurrent() != null)
            FileName = FileName.Replace(BeatmapManager.GetCurrent().GetFolderPath() + Path.DirectorySeparatorChar, string.Empty);

        sliderSkinArray = new string[resultIndex];
        for (int i = 0; i < resultIndex; i++)
        {
            // Each frame name puts the frame index in front of the looked-up text inside FileName,
            // and the name is preloaded. A length of 0 leaves the array empty.
            string tmp = FileName.Replace(StringTable.Lookup(1402489357), i + StringTable.Lookup(1402489357));
            TextureLoader.Preload(tmp);
            sliderSkinArray[i] = tmp;
        }
        Sprite2.SetDrawableChangedHandler(new EventHandler(OnDrawableChanged));
        Sprite2.OnLoad += () => OnDrawableChanged(Sprite2, EventArgs.Empty);
    }

    internal override void SetStartTime(int time) => MoveSpriteStart(time);

    internal override void SetEndTime(int time) => MoveSpriteEnd(time);

    /// <summary>
    /// The frames are loaded by their names the first time the animation is drawn.
    /// </summary>
    private void OnDrawableChanged(object sender, EventArgs e)
    {
        // Nothing happens when frames are already set, or when the item came from the first
        // constructor, whose name array stays null. Names are loaded from the beatmap skin source
        // in frame order.
        if (Sprite2.Frames == null && sliderSkinArray != null)
            Sprite2.SetFrames(Array.ConvertAll(sliderSkinArray, name => TextureLoader.Load(name, fenvivik.Graphics.Skinning.SkinSource.Beatmap)));
    }
}
