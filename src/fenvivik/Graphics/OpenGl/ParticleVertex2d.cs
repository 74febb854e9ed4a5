using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl
{
   //
   // Сводка:
   //     The vertex format for 2D vertices with texture coordinates the addition of a time dependent X parameter.
   public struct ParticleVertex2d : IEquatable<ParticleVertex2d>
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

      //
      // Сводка:
      //     The time left for the particle to exist (End- Start time)
      public float Time;

      //
      // Сводка:
      //     The direction of the particle.
      public Vector2 Direction;

      /// <summary>
      /// Each offset is that of the field at its place in the declaration order, so the fields must
      /// stay in the order of the attribute locations in Bind; reordering them swaps the inputs.
      /// </summary>
      private static readonly IntPtr positionOffset = Marshal.OffsetOf(typeof(ParticleVertex2d), typeof(ParticleVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[0].Name);

      private static readonly IntPtr colourOffset = Marshal.OffsetOf(typeof(ParticleVertex2d), typeof(ParticleVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[1].Name);

      private static readonly IntPtr texturePositionOffset = Marshal.OffsetOf(typeof(ParticleVertex2d), typeof(ParticleVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[2].Name);

      private static readonly IntPtr timeOffset = Marshal.OffsetOf(typeof(ParticleVertex2d), typeof(ParticleVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[3].Name);

      private static readonly IntPtr directionOffset = Marshal.OffsetOf(typeof(ParticleVertex2d), typeof(ParticleVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[4].Name);

      /// <summary>
      /// The byte size of one vertex, used as the stride for every attribute pointer below.
      /// </summary>
      public static readonly int Stride = OpenTK.BlittableValueType.StrideOf<ParticleVertex2d>(default(ParticleVertex2d));

      /// <summary>
      /// Compares every field, including Time and Direction, so particles that differ only in
      /// lifetime are not equal.
      /// </summary>
      public bool Equals(ParticleVertex2d other)
      {
         if (Position.Equals(other.Position) && TexturePosition.Equals(other.TexturePosition) && Colour.Equals(other.Colour) && Time.Equals(other.Time))
         {
            return Direction.Equals(other.Direction);
         }

         return false;
      }

      /// <summary>
      /// Attribute locations 0 to 4 must match the shader inputs in this order. The colour is four
      /// bytes scaled to the 0..1 range.
      /// </summary>
      public static void Bind()
      {
         Vertex.EnableAttributes(5);
         GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, normalized: false, Stride, positionOffset);
         GL.VertexAttribPointer(1, 4, VertexAttribPointerType.UnsignedByte, normalized: true, Stride, colourOffset);
         GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, normalized: false, Stride, texturePositionOffset);
         GL.VertexAttribPointer(3, 1, VertexAttribPointerType.Float, normalized: false, Stride, timeOffset);
         GL.VertexAttribPointer(4, 2, VertexAttribPointerType.Float, normalized: false, Stride, directionOffset);
      }
   }
}
