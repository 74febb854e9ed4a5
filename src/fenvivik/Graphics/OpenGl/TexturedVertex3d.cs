/*
 * Describes the GPU layout of a vertex with a 3D position, a packed colour and a texture
 * coordinate. Bind is used while the vertex buffer is bound. It enables three attribute locations
 * through Vertex.EnableAttributes and points locations 0 to 2 at the field offsets within one
 * Stride.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl;

#pragma warning disable 1591

//
// Сводка:
//     The vertex format for textured 3D vertices.
public struct TexturedVertex3d : IEquatable<TexturedVertex3d>
{
   //
   // Сводка:
   //     The position of the vertex.
   public Vector3 Position;

   //
   // Сводка:
   //     The Microsoft.Xna.Framework.Graphics.Color of the vertex.
   public Color Colour;

   //
   // Сводка:
   //     The texture coordinates of the vertex.
   public Vector2 TexturePosition;

   /// <summary>
   /// Offsets are looked up by index in the reflected list of public instance fields, so index 0
   /// must be Position, 1 Colour and 2 TexturePosition.
   /// </summary>
   private static readonly IntPtr positionOffset = Marshal.OffsetOf(typeof(TexturedVertex3d), typeof(TexturedVertex3d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[0].Name);

   private static readonly IntPtr colourOffset = Marshal.OffsetOf(typeof(TexturedVertex3d), typeof(TexturedVertex3d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[1].Name);

   private static readonly IntPtr texturePositionOffset = Marshal.OffsetOf(typeof(TexturedVertex3d), typeof(TexturedVertex3d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[2].Name);

   /// <summary>
   /// Byte size of one vertex, which is the distance between consecutive vertices in the buffer.
   /// </summary>
   public static readonly int Stride = OpenTK.BlittableValueType.StrideOf<TexturedVertex3d>(default(TexturedVertex3d));

   public bool Equals(TexturedVertex3d other)
   {
      if (Position.Equals(other.Position) && TexturePosition.Equals(other.TexturePosition))
      {
         return Colour.Equals(other.Colour);
      }

      return false;
   }

   public static void Bind()
   {
      Vertex.EnableAttributes(3);
      // Position is three floats here, unlike the two-float 2D formats.
      GL.VertexAttribPointer(0, 3, VertexAttribPointerType.Float, normalized: false, Stride, positionOffset);
      // The colour's four bytes are normalised, so 255 reaches the shader as 1.0.
      GL.VertexAttribPointer(1, 4, VertexAttribPointerType.UnsignedByte, normalized: true, Stride, colourOffset);
      GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, normalized: false, Stride, texturePositionOffset);
   }
}
