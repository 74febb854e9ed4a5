using System;
using fenvivik.Graphics.OpenGl;
using fenvivik.Graphics.Skinning;

namespace fenvivik.Graphics
{
    /// <summary>
    /// A loaded image: its GL texture, where it came from and the name it was asked for.
    /// </summary>
    public class pTexture : IDisposable
    {
        internal TextureGl TextureGl;
        internal TextureAtlas Atlas;
        public SkinSource Source;
        public string AssetName;

        internal pTexture(TextureGl textureGl, TextureAtlas atlas = null)
        {
            TextureGl = textureGl;
            Atlas = atlas;
        }

        public int Width
        {
            get { return TextureGl != null ? TextureGl.Width : 0; }
        }

        public int Height
        {
            get { return TextureGl != null ? TextureGl.Height : 0; }
        }

        public float DisplayWidth
        {
            get { return Width; }
        }

        public float DisplayHeight
        {
            get { return Height; }
        }

        public void Dispose()
        {
            if (TextureGl != null)
                TextureGl.Dispose();
        }
    }
}
