/*
 * Builds a loading overlay on its host: a half-transparent black background, a spinner and a text
 * label, all on the overlay layer. The spinner turns through 2π every 1500 ms from the moment of
 * creation, looping, and fades in over 2000 ms. After the three sprites are added, every host item
 * is made unclickable and the host's scale is set to 0.
 */
using fenvivik.Graphics.Skinning;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal sealed class LoadingOverlay : ComponentHost
{
    private Sprite spinner;
    private TextSprite label;
    private Sprite background;
    private bool isShown;
    private string message;

    public LoadingOverlay() : base(false)
    {
        background = new Sprite(TextureLoader.Load(StringTable.Lookup(1402558541), SkinSource.Fenvivik, null), SpriteType.Overlay, Anchor.Centre, Origin2.Default, new Vector2(0f, 0f), 0.8f, true, new Color((byte)0, (byte)0, (byte)0, (byte)128), null);
        host.Add(background);

        spinner = new Sprite(TextureLoader.Load(StringTable.Lookup(1402540403), SkinSource.Fenvivik, null), SpriteType.Overlay, Anchor.Centre, Origin2.Default, new Vector2(-100f, 11f), 1f, true, Color.White, null);
        Transformation rotation = new Transformation(TransformType.Rotation, 0f, 6.2831855f, fenvivik.GameBase.Time, fenvivik.GameBase.Time + 1500, EasingType.None);
        rotation.IsLooped = true;
        spinner.Transformations.Add(rotation);
        spinner.FadeIn(2000);
        host.Add(spinner);

        label = new TextSprite(StringTable.Lookup(1402540319), 8f, new Vector2(-88f, 18f), 1f, true, Color.White);
        label.isDefaultSized = false;
        label.isCentered = false;
        label.Field = SpriteType.Overlay;
        host.Add(label);

        // The unclickable delegate is created on first use, kept in a static field and reused by
        // every later overlay.
        host.Items.ForEach(LoadingOverlayCache.cachedAction ?? (LoadingOverlayCache.cachedAction = new System.Action<Drawable2>(LoadingOverlayCache.Shared.MakeUnclickable)));
        host.Scale = 0f;
    }

    [System.Serializable]
    private sealed partial class LoadingOverlayCache
    {
        public static System.Action<Drawable2> cachedAction;
        public static readonly LoadingOverlayCache Shared = new LoadingOverlayCache();

        // The overlay only shows progress; clicks pass through to the screen below.
        internal void MakeUnclickable(Drawable2 d)
        {
            d.IsClickable = false;
        }
    }
}
