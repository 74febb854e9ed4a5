using System;
using OpenTK.Graphics.ES20;
using fenvivik.Graphics.OpenGl;

namespace fenvivik.Graphics.Batches
{
   /// <summary>
   /// Vertices gathered on the CPU and sent to GL in one draw call; a full batch draws itself before
   /// taking more. The GL buffers are used in turn so a buffer is not rewritten while GL reads it.
   /// </summary>
   public abstract class VertexBatch<T> : IDisposable where T : struct, IEquatable<T>
   {
      // Every vertex struct has a static Bind that points the attribute locations at its fields.
      private static readonly Action bindAttributes = (Action)Delegate.CreateDelegate(typeof(Action), typeof(T).GetMethod(nameof(Vertex2d.Bind)));

      private static readonly int stride = OpenTK.BlittableValueType.StrideOf<T>(default(T));

      protected readonly T[] Vertices;

      protected int Count;

      private readonly int[] buffers;

      private int currentBuffer;

      private readonly BeginMode mode;

      protected VertexBatch(int vertexCount, int bufferCount, BeginMode mode)
      {
         Vertices = new T[vertexCount];
         buffers = new int[Math.Max(1, bufferCount)];
         this.mode = mode;
      }

      public void Add(T vertex)
      {
         if (Count == Vertices.Length)
            Draw();
         Vertices[Count++] = vertex;
      }

      /// <summary>
      /// Draws what was added since the last draw and returns the number of vertices drawn.
      /// </summary>
      public int Draw()
      {
         if (Count == 0)
            return 0;
         if (buffers[currentBuffer] == 0)
         {
            GL.GenBuffers(1, out buffers[currentBuffer]);
            FenvivikGlControl.BindBufferIfChanged(BufferTarget.ArrayBuffer, buffers[currentBuffer]);
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(Vertices.Length * stride), IntPtr.Zero, BufferUsageHint.StreamDraw);
         }
         else
            FenvivikGlControl.BindBufferIfChanged(BufferTarget.ArrayBuffer, buffers[currentBuffer]);
         GL.BufferSubData(BufferTarget.ArrayBuffer, IntPtr.Zero, (IntPtr)(Count * stride), Vertices);
         bindAttributes();
         DrawVertices(mode, Count);
         int drawn = Count;
         Count = 0;
         currentBuffer = (currentBuffer + 1) % buffers.Length;
         return drawn;
      }

      protected abstract void DrawVertices(BeginMode mode, int count);

      public void Dispose()
      {
         for (int i = 0; i < buffers.Length; i++)
         {
            if (buffers[i] != 0)
               GL.DeleteBuffers(1, ref buffers[i]);
            buffers[i] = 0;
         }
      }
   }
}
