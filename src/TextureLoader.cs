using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using fenvivik.Graphics;
using fenvivik.Graphics.Skinning;

/// <summary>
/// Loads images from the beatmap folder or the skin folder into textures, by name with or without
/// extension; a name no file has gives a blank placeholder of the built-in kind.
/// </summary>
internal static class TextureLoader
{
    private static readonly Dictionary<string, pTexture> cache = new Dictionary<string, pTexture>();
    private static readonly string[] extensions = { string.Empty, ".png", ".jpg", ".jpeg" };

    internal static pTexture Load(string name, SkinSource source = SkinSource.All, TextureAtlas atlas = null)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        // Where the beatmap's folder is searched, a texture is kept per folder, since one name (bg.png) is a different file in each.
        string key = name + "|" + (int)source + ((source & SkinSource.Beatmap) != 0 ? "|" + BeatmapManager.GetCurrent()?.folderName : null);
        lock (cache)
        {
            pTexture texture;
            if (cache.TryGetValue(key, out texture))
                return texture;
            SkinSource from;
            string path = FindFile(name, source, out from);
            texture = path != null ? FromFile(path, atlas) : null;
            if (texture == null)
            {
                texture = CreatePlaceholder();
                from = SkinSource.Fenvivik;
            }
            texture.Source = from;
            texture.AssetName = name;
            cache[key] = texture;
            return texture;
        }
    }

    /// <summary>
    /// The first name that a file has, or the placeholder of the first name.
    /// </summary>
    internal static pTexture Load(string[] names, SkinSource source)
    {
        foreach (string name in names)
        {
            SkinSource from;
            if (FindFile(name, source, out from) != null)
                return Load(name, source);
        }
        return Load(names[0], source);
    }

    /// <summary>
    /// Frames name-0, name-1, ... when animated and present; otherwise the single image.
    /// </summary>
    internal static pTexture[] LoadAnimation(string name, SkinSource source, bool animated)
    {
        List<pTexture> frames = new List<pTexture>();
        SkinSource from;
        if (animated)
            for (int i = 0; FindFile(name + "-" + i, source, out from) != null; i++)
                frames.Add(Load(name + "-" + i, source));
        if (frames.Count == 0)
            frames.Add(Load(name, source));
        return frames.ToArray();
    }

    internal static void Preload(string name)
    {
        Load(name, SkinSource.Beatmap);
    }

    /// <summary>
    /// Forgets every loaded texture so the next load reads the files again.
    /// </summary>
    internal static void Reload(bool dispose)
    {
        lock (cache)
        {
            if (dispose)
                foreach (pTexture t in cache.Values)
                    t.Dispose();
            cache.Clear();
        }
    }

    private static string FindFile(string name, SkinSource source, out SkinSource from)
    {
        from = SkinSource.None;
        if (Path.IsPathRooted(name))
        {
            from = SkinSource.Skin;
            return FindWithExtension(name);
        }
        string found = null;
        if ((source & SkinSource.Beatmap) != 0 && BeatmapManager.GetCurrent() != null)
        {
            found = FindWithExtension(Path.Combine(BeatmapManager.GetCurrent().GetFolderPath(), name));
            from = SkinSource.Beatmap;
        }
        if (found == null && (source & SkinSource.Skin) != 0 && Directory.Exists(SkinResources.SkinFolderPath))
        {
            found = FindWithExtension(Path.Combine(SkinResources.SkinFolderPath, name));
            from = SkinSource.Skin;
        }
        return found;
    }

    private static string FindWithExtension(string path)
    {
        foreach (string extension in extensions)
            if (File.Exists(path + extension))
                return path + extension;
        return null;
    }

    private static pTexture FromFile(string path, TextureAtlas atlas)
    {
        try
        {
            using (Bitmap bitmap = new Bitmap(path))
                return FromBitmap(bitmap, atlas);
        }
        catch (ArgumentException)
        {
            // Not an image System.Drawing can read.
            return null;
        }
    }

    /// <summary>
    /// Copies a bitmap's pixels, converted from BGRA to RGBA, into a texture.
    /// </summary>
    internal static pTexture FromBitmap(Bitmap bitmap, TextureAtlas atlas = null)
    {
        int width = bitmap.Width, height = bitmap.Height;
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        byte[] pixels = new byte[width * height * 4];
        for (int y = 0; y < height; y++)
            Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * width * 4, width * 4);
        bitmap.UnlockBits(data);
        for (int i = 0; i < pixels.Length; i += 4)
        {
            byte b = pixels[i];
            pixels[i] = pixels[i + 2];
            pixels[i + 2] = b;
        }
        pTexture texture = atlas != null ? atlas.Add(width, height) : new pTexture(new PixelTexture(width, height));
        texture.TextureGl.SetData(pixels);
        return texture;
    }

    /// <summary>
    /// Missing art: a plain translucent grey square, so the layout stays visible.
    /// </summary>
    private static pTexture CreatePlaceholder()
    {
        byte[] pixels = new byte[32 * 32 * 4];
        for (int i = 0; i < pixels.Length; i += 4)
        {
            pixels[i] = pixels[i + 1] = pixels[i + 2] = 160;
            pixels[i + 3] = 64;
        }
        PixelTexture texture = new PixelTexture(32, 32);
        texture.SetData(pixels);
        return new pTexture(texture);
    }
}
