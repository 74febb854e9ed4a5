/*
 * Layout for a vertex that holds only a 2D position. Bind enables one attribute location, which
 * also switches off any higher locations that a wider format left on. It then points location 0 at
 * two floats per Stride.
 */
using System;
using Microsoft.Xna.Framework;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl
{
   //
   // Сводка:
   //     The vertex format for untextured 2D vertices.
   public struct UncolouredVertex2d : IEquatable<UncolouredVertex2d>
   {
      //
      // Сводка:
      //     The position of the vertex.
      public Vector2 Position;

      /// <summary>
      /// Position is the only public instance field, so index 0 finds it.
      /// </summary>
      private static readonly IntPtr positionOffset = System.Runtime.InteropServices.Marshal.OffsetOf(typeof(UncolouredVertex2d), typeof(UncolouredVertex2d).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)[0].Name);

      public static readonly int Stride = OpenTK.BlittableValueType.StrideOf<UncolouredVertex2d>(default(UncolouredVertex2d));

      public bool Equals(UncolouredVertex2d other)
      {
         return Position.Equals(other.Position);
      }

      public static void Bind()
      {
         Vertex.EnableAttributes(1);
         GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, normalized: false, Stride, positionOffset);
      }
   }
}
