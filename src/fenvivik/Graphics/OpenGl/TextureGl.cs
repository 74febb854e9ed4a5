using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl
{
   /// <summary>
   /// Base for GL textures. It also owns the static upload queue and the pool of pixel buffers.
   /// </summary>
   public abstract class TextureGl : IDisposable
   {
      //
      // Сводка:
      //     Can be used to determine whether transparent areas of this texture are uniformly
      //     transparent in the entire bounding box. This can be used as a lazy way of sharing
      //     images that are accompanied by transparency while using SpriteSortMode.BackToFront
      //     for sprite sorting.
      public bool IsTransparent;

      //
      // Сводка:
      //     Texture Wrap (CLAMP or REPEAT)
      public TextureWrapMode WrapMode = TextureWrapMode.ClampToEdge;

      //
      // Сводка:
      //     True if the Texture is loaded.
      public abstract bool Loaded { get; }

      //
      // Сводка:
      //     The handle of the associated GL texture.
      public abstract int TextureId { get; }

      //
      // Сводка:
      //     The height of the loaded texture.
      public abstract int Height { get; set; }

      //
      // Сводка:
      //     The width of the loaded texture.
      public abstract int Width { get; set; }

      protected bool isDisposed;

      /// <summary>
      /// Filled from any thread and emptied by UploadQueued; every access is under a lock on this
      /// queue.
      /// </summary>
      private static Queue<TextureGl> uploadQueue = new Queue<TextureGl>();

      private static Stack<byte[]> bufferPool = new Stack<byte[]>();

      private static HashSet<byte[]> rentedBuffers = new HashSet<byte[]>();

      public abstract bool Bind();

      public abstract bool Upload();

      public abstract void SetData(byte[] data, int level = 0, PixelFormat format = PixelFormat.Rgba);

      ~TextureGl()
      {
         // Runs on the finalizer thread, so overrides must not make GL calls when isDisposing is
         // false.
         Dispose(isDisposing: false);
      }

      protected virtual void Dispose(bool isDisposing)
      {
         isDisposed = true;
      }

      //
      // Сводка:
      //     Release the texture.
      public void Dispose()
      {
         // A second Dispose does nothing, because the flag is set by the first one.
         if (!isDisposed)
         {
            GC.SuppressFinalize(this);
            Dispose(isDisposing: true);
         }
      }

      //
      // Сводка:
      //     Upload texture data from a non-managed memory location.
      //
      // Параметры:
      //   dataPointer:
      //     Data pointer should be obtained from a GCHandle of a managed object using pinning
      //     property.
      public void SetData(IntPtr dataPointer, int level = 0, PixelFormat format = default)
      {
         // The default value of PixelFormat is treated as "not given" and is replaced by Rgba.
         if (format == default(PixelFormat))
         {
            format = PixelFormat.Rgba;
         }

         if (dataPointer != IntPtr.Zero)
         {
            using MemoryStream memoryStream = new MemoryStream(Width * Height * 4);
            byte[] buffer = new byte[4096];
            int count;
            int offset = 0;
            int total = Width * Height * 4;
            while ((count = Math.Min(buffer.Length, total - offset)) > 0)
            {
               Marshal.Copy(IntPtr.Add(dataPointer, offset), buffer, 0, count);
               memoryStream.Write(buffer, 0, count);
               offset += count;
            }

            SetData(memoryStream.ToArray(), level, format);
         }
         else
         {
            // A null pointer is passed on as zero bytes rather than skipped, so the overload that
            // takes an array still runs.
            SetData(new byte[0], level, format);
         }
      }

      //
      // Сводка:
      //     Gets the smallest power of 2 not less than size and <= MaxTextureSize,
      //     or size itself on GL 2 and above.
      internal static int GetPowerOfTwoSize(int size)
      {
         // From GL 2 on, any size is used as it is. Below that, sizes round up to a power of two,
         // for example 300 becomes 512.
         if (FenvivikGlControl.GlVersion.Major >= 2)
         {
            return size;
         }

         int result = 1;
         // Stops at MaxTextureSize, so a size larger than the limit returns the limit, not a value
         // at or above the size.
         while (result < size && result * 2 <= FenvivikGlControl.MaxTextureSize)
         {
            result *= 2;
         }

         return result;
      }

      internal void QueueUpload()
      {
         // A disposed texture is never queued; one disposed after it was queued is still uploaded.
         if (isDisposed)
         {
            return;
         }

         lock (uploadQueue)
         {
            uploadQueue.Enqueue(this);
         }
      }

      internal static void UploadQueued()
      {
         lock (uploadQueue)
         {
            while (uploadQueue.Count > 0)
            {
               // The queue stops at the first Upload that returns true, which spreads uploads over
               // several calls. The rest wait for the next call.
               if (uploadQueue.Dequeue().Upload())
               {
                  break;
               }
            }
         }
      }

      private static byte[] RentBufferUnlocked(long size)
      {
         byte[] buffer = null;
         if (bufferPool.Count > 0)
         {
            buffer = bufferPool.Pop();
         }

         // A pooled buffer that is too small is dropped and a new one is made. Callers may receive
         // a buffer longer than they asked for.
         if (buffer == null || buffer.Length < size)
         {
            try
            {
               buffer = new byte[size];
            }
            catch (OutOfMemoryException)
            {
               // On failure, memory is reclaimed once and the allocation is tried again. A second
               // failure is passed to the caller.
               GC.Collect();
               GC.WaitForPendingFinalizers();
               buffer = new byte[size];
            }
         }

         // At most 10 buffers are tracked. A buffer rented beyond that is not put back in the pool
         // when returned.
         if (rentedBuffers.Count < 10)
         {
            rentedBuffers.Add(buffer);
         }

         return buffer;
      }

      private static void ReturnBufferUnlocked(byte[] buffer)
      {
         // Only tracked buffers go back to the pool, so returning the same buffer twice, or a
         // foreign one, adds nothing.
         if (rentedBuffers.Remove(buffer))
         {
            bufferPool.Push(buffer);
         }
      }

      /// <summary>
      /// Both pool collections are guarded by the bufferPool lock, which is why the Unlocked
      /// versions stay private.
      /// </summary>
      internal static byte[] RentBuffer(int size)
      {
         lock (bufferPool)
         {
            return RentBufferUnlocked(size);
         }
      }

      internal static void ReturnBuffer(byte[] buffer)
      {
         lock (bufferPool)
         {
            ReturnBufferUnlocked(buffer);
         }
      }

      public abstract void Draw(Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Vector2 origin, Microsoft.Xna.Framework.Graphics.Color colour, Microsoft.Xna.Framework.Vector2 scale, float rotation, Microsoft.Xna.Framework.Rectangle? sourceRectangle, fenvivik.Graphics.Batches.VertexBatch<TexturedVertex2d> batch = null);

      /// <summary>
      /// The batch of the sprite manager drawing now, used when a draw names none.
      /// </summary>
      internal static fenvivik.Graphics.Batches.VertexBatch<TexturedVertex2d> DefaultBatch
      {
         get { return (SpriteManager2.Latest ?? SpriteManager2.Instances[0]).GetBatch(); }
      }
   }
}
