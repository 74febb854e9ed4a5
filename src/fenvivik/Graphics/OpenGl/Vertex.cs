/*
 * Keeps attribute locations 0 to n-1 enabled and changes only the difference from the last call:
 * going from 5 to 2 disables 4, then 3. The count is correct only while attribute arrays change
 * nowhere else.
 */
using OpenTK.Graphics.ES20;

namespace fenvivik.Graphics.OpenGl;

#pragma warning disable 1591

public static class Vertex
{
   private static int enabledAttributes;

   public static void EnableAttributes(int amount)
   {
      if (amount == enabledAttributes)
      {
         return;
      }

      if (amount > enabledAttributes)
      {
         for (int i = enabledAttributes; i < amount; i++)
         {
            GL.EnableVertexAttribArray(i);
         }
      }
      else
      {
         for (int i = enabledAttributes - 1; i >= amount; i--)
         {
            GL.DisableVertexAttribArray(i);
         }
      }

      enabledAttributes = amount;
   }
}
