using System;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.OpenGl;

namespace fenvivik.Graphics.Batches
{
   /// <summary>
   /// Four vertices a quad, drawn as two triangles each through a shared index buffer.
   /// </summary>
   public class QuadBatch<T> : VertexBatch<T> where T : struct, IEquatable<T>
   {
      public QuadBatch(int quadCount, int bufferCount)
         : base(quadCount * 4, bufferCount, BeginMode.Triangles)
      {
      }

      protected override void DrawVertices(BeginMode mode, int count)
      {
         QuadIndices.Bind(count / 4);
         GL.DrawElements(mode, count / 4 * 6, DrawElementsType.UnsignedShort, IntPtr.Zero);
      }
   }

   /// <summary>
   /// One element buffer for every quad drawing path, grown to the largest quad count asked for.
   /// </summary>
   internal static class QuadIndices
   {
      private static int buffer;

      private static int capacity;

      internal static void Bind(int quads)
      {
         if (buffer == 0)
            GL.GenBuffers(1, out buffer);
         FenvivikGlControl.BindBufferIfChanged(BufferTarget.ElementArrayBuffer, buffer);
         if (quads <= capacity)
            return;
         // The corners come in the order bottom-left, bottom-right, top-right, top-left.
         capacity = Math.Max(quads, 1024);
         ushort[] indices = new ushort[capacity * 6];
         for (int i = 0, v = 0; i < indices.Length; i += 6, v += 4)
         {
            indices[i] = (ushort)v;
            indices[i + 1] = (ushort)(v + 1);
            indices[i + 2] = (ushort)(v + 2);
            indices[i + 3] = (ushort)(v + 2);
            indices[i + 4] = (ushort)(v + 3);
            indices[i + 5] = (ushort)v;
         }

         GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr)(indices.Length * sizeof(ushort)), indices, BufferUsageHint.StaticDraw);
      }
   }
}
