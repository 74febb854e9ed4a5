/*
 * Delegate signatures for reading from a SerializationReader and writing to a SerializationWriter;
 * the static class only nests them and holds no state.
 */
using fenvivik.Graphics.Sprites;
using fenvivik.GameModes.Play;
using fenvivik.GameplayElements.HitObjects;
using fenvivik_common.Libraries.OggVorbis;
using fenvivik.GameplayElements;
using fenvivik.GameplayElements.HitObjects.Fenvivik;
using fenvivik.GameModes.Edit;
using fenvivik.Graphics.Notifications;
using System.IO.Compression;
using fenvivik.GameplayElements.Beatmaps;
using fenvivik.Helpers;
using fenvivik.Audio;
using fenvivik.GameplayElements.HitObjects.Fenvivik.Shapes;
using fenvivik_common.Helpers;
using Microsoft.Xna.Framework;
using fenvivik.Graphics;

internal static class SerializationDelegates
{
    /// <summary>
    /// The handler returns nothing, so it must store whatever it reads itself.
    /// </summary>
    public delegate void ReadHandler(fenvivik_common.Helpers.SerializationReader sr);
    public delegate void WriteHandler(fenvivik_common.Helpers.SerializationWriter sw);
}
