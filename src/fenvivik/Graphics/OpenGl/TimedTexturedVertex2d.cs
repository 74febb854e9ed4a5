using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl
{
   //
   // Сводка:
   //     The vertex format for 2D vertices with texture coordinates the addition of a time
   //     dependent X parameter.
   public struct TimedTexturedVertex2d : IEquatable<TimedTexturedVertex2d>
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
      //     A time dependent parameter in seconds.
      public float Time;

      /// <summary>
      /// Offsets are read from the layout for the fields at places 0 to 3 of the declaration order,
      /// so the fields must keep the order of the attribute locations in Bind.
      /// </summary>
      private static readonly IntPtr positionOffset = Marshal.OffsetOf(typeof(TimedTexturedVertex2d), typeof(TimedTexturedVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[0].Name);

      private static readonly IntPtr colourOffset = Marshal.OffsetOf(typeof(TimedTexturedVertex2d), typeof(TimedTexturedVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[1].Name);

      private static readonly IntPtr texturePositionOffset = Marshal.OffsetOf(typeof(TimedTexturedVertex2d), typeof(TimedTexturedVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[2].Name);

      /// <summary>
      /// Time follows the texture coordinates in memory; its offset feeds location 3 in Bind.
      /// </summary>
      private static readonly IntPtr timeOffset = Marshal.OffsetOf(typeof(TimedTexturedVertex2d), typeof(TimedTexturedVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[3].Name);

      public static readonly int Stride = OpenTK.BlittableValueType.StrideOf<TimedTexturedVertex2d>(default(TimedTexturedVertex2d));

      /// <summary>
      /// Time takes part in equality, so two vertices at the same place but with different times
      /// differ.
      /// </summary>
      public bool Equals(TimedTexturedVertex2d other)
      {
         if (Position.Equals(other.Position) && TexturePosition.Equals(other.TexturePosition) && Colour.Equals(other.Colour))
         {
            return Time.Equals(other.Time);
         }

         return false;
      }

      /// <summary>
      /// Enables locations 0 to 3 only. Location 3 is a single float, which the shader reads as a
      /// float input.
      /// </summary>
      public static void Bind()
      {
         Vertex.EnableAttributes(4);
         GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, normalized: false, Stride, positionOffset);
         GL.VertexAttribPointer(1, 4, VertexAttribPointerType.UnsignedByte, normalized: true, Stride, colourOffset);
         GL.VertexAttribPointer(2, 2, VertexAttribPointerType.Float, normalized: false, Stride, texturePositionOffset);
         GL.VertexAttribPointer(3, 1, VertexAttribPointerType.Float, normalized: false, Stride, timeOffset);
      }
   }
}
