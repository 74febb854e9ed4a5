using System;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.Batches;

namespace fenvivik.Graphics.OpenGl.Buffers
{
   /// <summary>
   /// A fixed number of quads kept in one GL buffer; Vertices are edited in place and sent again by
   /// Update before they are drawn.
   /// </summary>
   public class QuadVertexBuffer<T> : IDisposable where T : struct, IEquatable<T>
   {
      private static readonly Action bindAttributes = (Action)Delegate.CreateDelegate(typeof(Action), typeof(T).GetMethod(nameof(Vertex2d.Bind)));

      private static readonly int stride = OpenTK.BlittableValueType.StrideOf<T>(default(T));

      public readonly T[] Vertices;

      private readonly BufferUsageHint usage;

      private int buffer;

      public QuadVertexBuffer(int quadCount, BufferUsageHint usage)
      {
         Vertices = new T[quadCount * 4];
         this.usage = usage;
      }

      public void Update()
      {
         if (buffer == 0)
            GL.GenBuffers(1, out buffer);
         FenvivikGlControl.BindBufferIfChanged(BufferTarget.ArrayBuffer, buffer);
         GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(Vertices.Length * stride), Vertices, usage);
      }

      /// <summary>
      /// Draws count quads from the given first quad.
      /// </summary>
      public void Draw(int first, int count)
      {
         if (buffer == 0)
            Update();
         FenvivikGlControl.BindBufferIfChanged(BufferTarget.ArrayBuffer, buffer);
         bindAttributes();
         QuadIndices.Bind(first + count);
         GL.DrawElements(BeginMode.Triangles, count * 6, DrawElementsType.UnsignedShort, (IntPtr)(first * 6 * sizeof(ushort)));
      }

      public void Dispose()
      {
         if (buffer != 0)
            GL.DeleteBuffers(1, ref buffer);
         buffer = 0;
      }
   }
}
