using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl;

#pragma warning disable 1591

//
// Сводка:
//     The vertex format for textured 2D vertices.
public struct TexturedVertex2d : IEquatable<TexturedVertex2d>
{
   //
   // Сводка:
   //     The position of the vertex.
   public Vector2 Position;

   //
   // Сводка:
   //     The Microsoft.Xna.Framework.Graphics.Color of the vertex.
   public Color Colour;

   //
   // Сводка:
   //     The texture coordinates of the vertex.
   public Vector2 TexturePosition;

   /// <summary>
   /// Each offset is found by the field's place in the declaration order, not by its name, so
   /// the fields must keep the order of the attribute locations in Bind.
   /// </summary>
   private static readonly IntPtr positionOffset = Marshal.OffsetOf(typeof(TexturedVertex2d), typeof(TexturedVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[0].Name);

   private static readonly IntPtr colourOffset = Marshal.OffsetOf(typeof(TexturedVertex2d), typeof(TexturedVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[1].Name);

   private static readonly IntPtr texturePositionOffset = Marshal.OffsetOf(typeof(TexturedVertex2d), typeof(TexturedVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[2].Name);

   /// <summary>
   /// One vertex in bytes. Every pointer below uses it to step from one vertex to the next.
   /// </summary>
   public static readonly int Stride = OpenTK.BlittableValueType.StrideOf<TexturedVertex2d>(default(TexturedVertex2d));

   public bool Equals(TexturedVertex2d other)
   {
      if (Position.Equals(other.Position) && TexturePosition.Equals(other.TexturePosition))
      {
         return Colour.Equals(other.Colour);
      }

      return false;
   }

   /// <summary>
   /// Location 0 is position, 1 is colour bytes scaled to 0..1, and 2 is texture coordinates. Any
   /// attributes above 2 are turned off.
   /// </summary>
   public static void Bind()
   {
      Vertex.EnableAttributes(3);
      GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, normalized: false, Stride, positionOffset);
      GL.VertexAttribPointer(1, 4, VertexAttribPointerType.UnsignedByte, normalized: true, Stride, colourOffset);
      GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, normalized: false, Stride, texturePositionOffset);
   }
}
