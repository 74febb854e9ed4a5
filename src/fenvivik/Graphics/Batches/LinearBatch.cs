using System;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.Batches
{
   /// <summary>
   /// Vertices drawn in the order added with one primitive mode (lines, strips, fans, triangles).
   /// </summary>
   public class LinearBatch<T> : VertexBatch<T> where T : struct, IEquatable<T>
   {
      public LinearBatch(int vertexCount, int bufferCount, BeginMode mode)
         : base(vertexCount, bufferCount, mode)
      {
      }

      protected override void DrawVertices(BeginMode mode, int count)
      {
         GL.DrawArrays(mode, 0, count);
      }
   }
}
