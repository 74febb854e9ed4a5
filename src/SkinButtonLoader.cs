/*
 * Prepares, for a fixed list of names, a hidden image and a paused looping video from the skin
 * folder where either exists, and cross-fades between them in SwitchTo. The constructor also adds
 * a downloadable button sprite whose source comes from config. It uses that button as the first
 * name's image when the skin has none, and shows the first name. Once the download finishes, the
 * button fades in only if it is still the active image.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;

internal sealed partial class SkinButtonLoader
{
    private StartupScreen screen;
    private VideoSprite activeVideo;
    private VideoSprite previousVideo;
    private VideoSprite nextVideo;
    private Sprite activeSprite;
    private Sprite previousSprite;

    private readonly string[] names = new string[]
    {
        StringTable.Lookup(1402534239),
        StringTable.Lookup(1402534222),
        StringTable.Lookup(1402534264),
        StringTable.Lookup(1402534242),
        StringTable.Lookup(1402534151)
    };

    private Dictionary<string, VideoSprite> videos = new Dictionary<string, VideoSprite>();
    private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    internal SkinButtonLoader(StartupScreen screen, SpriteManager2 spriteManager, float depth)
    {
        this.screen = screen;

        DownloadSprite button = new DownloadSprite(StartupScreen.Config.GetValue<string>(StringTable.Lookup(1402534239), StringTable.Lookup(1402534188)), null, 0, Vector2.Zero, 0.1f)
        {
            IsStatic = true,
            Opacity = 0f
        };
        // The lambda captures button so the callback can compare it with the active image.
        button.SetLoadedCallback(() => OnButtonLoaded(button));
        spriteManager.Add(button);

        foreach (string name in names)
        {
            pTexture texture = TextureLoader.Load(Path.Combine(StartupScreen.GetSkinFolder(), name), SkinSource.All, null);
            // Textures whose source is SkinSource.Fenvivik are skipped, so only other sources give
            // an image.
            if (texture != null && texture.Source != SkinSource.Fenvivik)
            {
                Sprite sprite = new Sprite(texture, SpriteType.TopLeft, Anchor.TopLeft, Origin2.Game, Vector2.Zero, depth, true, Color.White, null) { Opacity = 0f };
                sprite.SetVisibleState(false, true);
                sprites.Add(name, sprite);
                spriteManager.Add(sprite);
            }

            VideoSprite video = new VideoSprite(Path.Combine(StartupScreen.GetSkinFolder(), name), SkinSource.Skin, Origin2.Game, 0);
            if (video.GetVideo() != null)
            {
                video.Field = SpriteType.TopLeft;
                video.Origin = Anchor.TopLeft;
                // Videos sit 0.0001 above their image while each name steps 0.00001: from 0.5, the
                // first pair is at 0.5 and 0.5001, the second at 0.50001 and 0.50011.
                video.Depth = depth + 0.0001f;
                video.Opacity = 0f;
                video.IsLooping = true;
                video.SetVisibleState(false, true);
                video.Pause();
                // Dictionary.Add throws on a repeated key, so the names must all differ.
                videos.Add(name, video);
                spriteManager.Add(video);
            }

            depth += 1e-05f;
        }

        if (!sprites.ContainsKey(names[0]))
            sprites.Add(names[0], button);

        SwitchTo(StringTable.Lookup(1402534239));
    }

    /// <summary>
    /// Fades the named image (and its video) in and the one shown before out; a name the skin has
    /// no image or video for keeps the one shown.
    /// </summary>
    internal void SwitchTo(string name)
    {
        Sprite sprite;
        VideoSprite video;
        sprites.TryGetValue(name, out sprite);
        videos.TryGetValue(name, out video);
        // Returns when the name has nothing, or when it maps to what is already active.
        if (sprite == null && video == null || sprite == activeSprite && video == activeVideo)
            return;

        previousSprite = activeSprite;
        previousVideo = activeVideo;
        previousSprite?.FadeOut(200);
        if (previousVideo != null)
        {
            previousVideo.FadeOut(200);
            previousVideo.Pause();
        }

        // A name with only a video still fades the previous image out and leaves no active image.
        activeSprite = sprite;
        activeVideo = nextVideo = video;
        activeSprite?.FadeIn(200);
        activeVideo?.FadeIn(200);
    }

    private void OnButtonLoaded(DownloadSprite button)
    {
        // The downloaded button shows at once when it is the current image.
        if (activeSprite == button)
            button.FadeIn(200);
    }
}
