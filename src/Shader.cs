/*
 * Lists post-processing effect kinds and the contract for a renderable, disposable gradient that
 * draws path segments. Implementations hold a colour list, a width and three colours A, B and C.
 * Segments can be drawn as a gradient, plainly with a passes count, or in one colour with a passes
 * count.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

internal enum PostEffect
{
    Texture,
    Colour,
    CircularProgressBar,
    Bloom,
    BlurVertical,
    BlurHorizontal
}

internal interface IColourGradient : IRenderable, IDisposable
{
    void SetColours(List<Color> colours);
    Color GetColourA();
    void SetColourA(Color colour);
    Color GetColourB();
    void SetColourB(Color colour);
    Color GetColourC();
    void SetColourC(Color colour);
    void SetWidth(float width);
    void SetColours(List<Color> colours, Color colourA, Color colourB, Color colourC, float offset);
    void DrawSegmentsGradient(List<PathSegment> segments, PathSegment segment, float width, Color startColour, Color endColour, int count);
    void DrawSegments(List<PathSegment> segments, PathSegment segment, float width, int passes, int count);
    void DrawSegmentsColoured(List<PathSegment> segments, PathSegment segment, float width, int passes, Color colour, int count);
}
