/*
 * A sprite whose texture is a snapshot of a WinForms WebBrowser page. The browser is sized to the
 * sprite, with scroll bars off and script errors suppressed. Navigate marks a load in progress;
 * when progress reports it done, the page is drawn into a reused bitmap and uploaded as a new
 * texture, which replaces and frees the old one before onLoaded runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.Graphics;
using fenvivik_common.Helpers;

internal sealed partial class WebBrowserSprite : Sprite
{
    private System.Windows.Forms.WebBrowser browser;
    private pTexture texture;
    private System.Drawing.Bitmap bitmap;
    private VoidDelegate onLoaded;
    private bool isLoading;

    internal WebBrowserSprite(string url, Vector2 position, Vector2 size, float depth, Color colour)
        : base((pTexture)null, SpriteType.Standard, Anchor.TopLeft, Origin2.Default, position, depth, true, colour, null)
    {
        Additive = false;
        IsSelected = true;
        browser = new System.Windows.Forms.WebBrowser();
        browser.ScriptErrorsSuppressed = true;
        browser.ScrollBarsEnabled = false;
        browser.Width = (int)size.X;
        browser.Height = (int)size.Y;
        TextureWidth = (int)size.X;
        TextureHeight = (int)size.Y;
        DisplayWidth = TextureWidth;
        DisplayHeight = TextureHeight;
        // Marked manual, so SpriteManager2.Reset leaves this texture alone and the sprite's own
        // Dispose frees it.
        ManualTexture = true;
        browser.ProgressChanged += new System.Windows.Forms.WebBrowserProgressChangedEventHandler(OnProgressChanged);
        Navigate(url);
    }

    public override void Dispose()
    {
        // IsSelected is set in the constructor; the browser, texture and bitmap are freed only
        // while it is true.
        if (IsSelected)
        {
            if (browser != null)
                browser.Dispose();
            if (texture != null)
                texture.Dispose();
            if (bitmap != null)
                bitmap.Dispose();
        }
        base.Dispose();
    }

    internal void Navigate(string url)
    {
        isLoading = true;
        browser.Navigate(url);
    }

    /// <summary>
    /// Once the page has loaded, it is drawn into the bitmap and uploaded as this sprite's texture.
    /// </summary>
    private void OnProgressChanged(object sender, System.Windows.Forms.WebBrowserProgressChangedEventArgs e)
    {
        // Goes on when progress is -1 or has reached a non-zero maximum: 50 of 100 returns, while
        // 100 of 100 or -1 proceeds. isLoading lets one snapshot through per Navigate.
        if (!isLoading || (e.CurrentProgress != -1 && (e.MaximumProgress == 0 || e.CurrentProgress < e.MaximumProgress)))
            return;
        isLoading = false;
        // Made once at the browser's size and reused after that.
        if (bitmap == null)
            bitmap = new System.Drawing.Bitmap(browser.Width, browser.Height);
        browser.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height));
        pTexture old = texture;
        texture = TextureLoader.FromBitmap(bitmap);
        SetTexture(texture);
        // The old texture is freed only after the sprite holds the new one.
        if (old != null)
            old.Dispose();
        if (onLoaded != null)
            onLoaded();
    }
}
