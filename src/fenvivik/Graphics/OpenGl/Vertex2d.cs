/*
 * Layout for an untextured 2D vertex with a position and a packed colour. Bind enables two
 * attribute locations. It points location 0 at two floats and location 1 at four unsigned bytes
 * normalised to 0..1, both within one Stride.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl
{
   //
   // Сводка:
   //     The vertex format for 2D vertices.
   public struct Vertex2d : IEquatable<Vertex2d>
   {
      //
      // Сводка:
      //     The position of the vertex.
      public Vector2 Position;

      //
      // Сводка:
      //     The Microsoft.Xna.Framework.Graphics.Color of the vertex.
      public Color Colour;

      /// <summary>
      /// Offsets are found by index, so Position must stay the first reflected public instance
      /// field and Colour the second.
      /// </summary>
      private static readonly IntPtr positionOffset = System.Runtime.InteropServices.Marshal.OffsetOf(typeof(Vertex2d), typeof(Vertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[0].Name);

      private static readonly IntPtr colourOffset = System.Runtime.InteropServices.Marshal.OffsetOf(typeof(Vertex2d), typeof(Vertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[1].Name);

      public static readonly int Stride = OpenTK.BlittableValueType.StrideOf<Vertex2d>(default(Vertex2d));

      /// <summary>
      /// Two vertices are equal only when both position and colour match.
      /// </summary>
      public bool Equals(Vertex2d other)
      {
         if (Position.Equals(other.Position))
         {
            return Colour.Equals(other.Colour);
         }

         return false;
      }

      public static void Bind()
      {
         Vertex.EnableAttributes(2);
         GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, normalized: false, Stride, positionOffset);
         GL.VertexAttribPointer(1, 4, VertexAttribPointerType.UnsignedByte, normalized: true, Stride, colourOffset);
      }
   }
}
