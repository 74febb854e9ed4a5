using fenvivik.GameModes.Play;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using fenvivik.GameplayElements.Events;
using fenvivik.Graphics.Sprites;
using fenvivik.Helpers;

/// <summary>
/// Seven storyboard element kinds with values 0 to 6; with no access modifier, the enum is
/// internal.
/// </summary>
enum StoryboardLayerType
{
    Background,
    Video,
    Break,
    Colour,
    Sprite,
    Sample,
    Animation,
}
