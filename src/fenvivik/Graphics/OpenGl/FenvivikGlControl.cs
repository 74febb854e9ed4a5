/*
 * Holds the GL context control and the static render state that the rest of the renderer reads and
 * changes. InitialiseGlState runs once a context exists. It records profile flags, versions,
 * extension support and the maximum texture size, sets fixed state and fetches the four shared
 * shaders. The Set and Bind methods remember the last value sent to GL and return early when asked
 * for the same one, so GL state changed any other way must be followed by ResetGlState.
 * SetViewport, SetProjection and SetScissor work together: a scissor rectangle equal to the
 * viewport means scissoring is off.
 */
using System;
using System.Drawing;
using System.Threading;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using fenvivik.Framework.GLControl;
using ErrorCode = OpenTK.Graphics.ES20.ErrorCode;

namespace fenvivik.Graphics.OpenGl;
#pragma warning disable 1591, 8625

public class FenvivikGlControl : GLControl
{
   /// <summary>
   /// Filled on first use by HasExtension from the driver's extension string, then reused by later
   /// lookups.
   /// </summary>
   private static string extensions;

   internal static int MaxTextureSize;

   internal static Version GlVersion;

   internal static Version ShadingLanguageVersion;

   internal static bool SupportsBaseExtension;

   internal static bool SupportsAltExtension;

   internal static Matrix4 Projection;

   internal static ResourceGuard Texture2dShader;

   internal static ResourceGuard Texture3dShader;

   internal static ResourceGuard ColourShader;

   internal static ResourceGuard ParticleShader;

   /// <summary>
   /// Set when the context flags include any Angle flag; it also picks which word of the version
   /// strings is parsed.
   /// </summary>
   internal static bool IsCoreProfile;

   internal static bool IsForwardCompatible;

   /// <summary>
   /// Last scissor rectangle sent; it equals ViewportRect whenever the scissor test is off.
   /// </summary>
   internal static Rectangle ScissorRect;

   internal static Rectangle ViewportRect;

   internal static Rectangle OrthoRect;

   /// <summary>
   /// Last blend factors sent; both are Zero after ResetGlState, so the next SetBlendFunction with
   /// other factors reaches GL.
   /// </summary>
   private static BlendingFactorSrc lastSourceBlend;

   private static BlendingFactorDest lastDestinationBlend;

   public FenvivikGlControl(GraphicsMode mode, int major, int minor, GraphicsContextFlags flags)
    : base(mode, major, minor, flags)
   {

   }

   /// <summary>
   /// As an AutoResetEvent it releases a single waiting thread per handle creation, then resets.
   /// </summary>
   internal static AutoResetEvent HandleCreatedSignal = new AutoResetEvent(false);

   /// <summary>
   /// Last buffer bound per target: slot 0 for ArrayBuffer, slot 1 for ElementArrayBuffer.
   /// </summary>
   private static int[] boundBuffers = new int[2];

   /// <summary>
   /// -1 means no texture is known to be bound, so any id differs and gets bound.
   /// </summary>
   private static int boundTexture = -1;

   /// <summary>
   /// Needs the context current; GetPowerOfTwoSize later reads the GlVersion and MaxTextureSize set
   /// here.
   /// </summary>
   internal void InitialiseGlState()
   {
      GraphicsContextFlags angleFlags = (GraphicsContextFlags.Angle | GraphicsContextFlags.AngleD3D9 | GraphicsContextFlags.AngleD3D11 | GraphicsContextFlags.AngleOpenGL)
         & ~(GraphicsContextFlags.Debug | GraphicsContextFlags.ForwardCompatible | GraphicsContextFlags.Embedded | GraphicsContextFlags.Offscreen);
      IsCoreProfile = (GraphicsContextFlags & angleFlags) != GraphicsContextFlags.Default;
      // Only a core profile can be forward compatible, and only while the EnableHitCircleNumbers
      // setting is off.
      IsForwardCompatible = IsCoreProfile && (!(bool)ConfigBindings.EnableHitCircleNumbers);
      SupportsBaseExtension = IsCoreProfile || HasExtension(StringTable.Lookup(1402558917));
      SupportsAltExtension = IsCoreProfile || HasExtension(StringTable.Lookup(1402558949));
      string text = GL.GetString(StringName.Version);
      // The version number is the first word of the string, or the third word on a core profile.
      GlVersion = new Version(text.Split(' ')[IsCoreProfile ? 2 : 0]);
      text = GL.GetString(StringName.ShadingLanguageVersion);
      if (!string.IsNullOrEmpty(text))
      {
         ShadingLanguageVersion = new Version(text.Split(' ')[IsCoreProfile ? 4 : 0]);
      }
      else
      {
         // An empty shading language string gives version 0.0.
         ShadingLanguageVersion = new Version();
      }

      // Depth and stencil tests stay off and blending stays on for all drawing that follows.
      GL.Disable(EnableCap.DepthTest);
      GL.Disable(EnableCap.StencilTest);
      GL.Enable(EnableCap.Blend);
      MaxTextureSize = GL.GetInteger(GetPName.MaxTextureSize);
      Texture2dShader = TextureCache.GetShader(RenderResourceKind.Texture2D, PostEffect.Texture, false);
      Texture3dShader = TextureCache.GetShader(RenderResourceKind.Texture3D, PostEffect.Texture, false);
      ColourShader = TextureCache.GetShader(RenderResourceKind.Colour, PostEffect.Colour, false);
      ParticleShader = TextureCache.GetShader(RenderResourceKind.Particle, PostEffect.Texture, false);
      fenvivik_common.Helpers.Logger.Log($"{StringTable.Lookup(1402558854)}{GL.GetString(StringName.Version)}" +
         $"{StringTable.Lookup(1402558843)}{GL.GetString(StringName.Renderer)}" +
         $"{StringTable.Lookup(1402558782)}{GL.GetString(StringName.ShadingLanguageVersion)}" +
         $"{StringTable.Lookup(1402559169)}{GL.GetString(StringName.Vendor)}" +
         $"{StringTable.Lookup(1402559108)}{GL.GetString(StringName.Extensions)}" +
         $"{StringTable.Lookup(1402559047)}{GraphicsMode}",
         fenvivik_common.Helpers.LoggingTarget.Runtime, fenvivik_common.Helpers.LogLevel.Important);
   }

   internal static bool HasExtension(string name)
   {
      try
      {
         if (string.IsNullOrEmpty(extensions))
         {
            extensions = GL.GetString(StringName.Extensions);
         }

         // This is a plain substring match, so a name that is the prefix of a longer extension
         // name also matches.
         return extensions.Contains(name);
      }
      catch
      {
      }

      // An exception is swallowed and reported as unsupported; an empty or failed query leaves the
      // cache empty, so the next call asks GL again.
      return false;
   }

   /// <summary>
   /// Null means the whole viewport, which turns the test off. A negative size is mirrored: X 100
   /// with Width -30 becomes X 70 with Width 30.
   /// </summary>
   internal static void SetScissor(Rectangle? rectangle)
   {
      Rectangle? requested;
      Rectangle scissor;
      bool enable;
      requested = rectangle;
      scissor = (requested.HasValue ? requested.GetValueOrDefault() : ViewportRect);
      if (scissor.Width < 0)
      {
         scissor.X += scissor.Width;
         scissor.Width = -scissor.Width;
      }

      if (scissor.Height < 0)
      {
         scissor.Y += scissor.Height;
         scissor.Height = -scissor.Height;
      }

      // Nothing is sent when the normalised rectangle equals the cached one.
      if (ScissorRect == scissor)
      {
         return;
      }

      // Whether the test is on is inferred from the cache rather than queried from GL.
      bool wasEnabled = ScissorRect != ViewportRect;
      enable = scissor != ViewportRect;
      ScissorRect = scissor;
      if (wasEnabled != enable)
      {
         if (enable)
         {
            GL.Enable(EnableCap.ScissorTest);
         }
         else
         {
            GL.Disable(EnableCap.ScissorTest);
            // Disabling needs no GL.Scissor call, because the rectangle is unused while the test
            // is off.
            return;
         }
      }

      if (!enable)
      {
         return;
      }

      // Reached when the test is on, whether it was just enabled or was already on and has a new
      // rectangle.
      GL.Scissor(ScissorRect.X, ScissorRect.Y, ScissorRect.Width, ScissorRect.Height);
   }

   /// <summary>
   /// A given rectangle is normalised the same way as in SetScissor and leaves the projection
   /// alone. Null computes a game-sized rectangle and resets the projection. In both cases the
   /// scissor then falls back to the new viewport.
   /// </summary>
   internal static void SetViewport(Rectangle? viewport)
   {
      if (viewport.HasValue)
      {
         ViewportRect = viewport.Value;
         if (ViewportRect.Width < 0)
         {
            ViewportRect.X += ViewportRect.Width;
            ViewportRect.Width = -ViewportRect.Width;
         }

         if (ViewportRect.Height < 0)
         {
            ViewportRect.Y += ViewportRect.Height;
            ViewportRect.Height = -ViewportRect.Height;
         }

         GL.Viewport(ViewportRect.Left, ViewportRect.Top, ViewportRect.Width, ViewportRect.Height);
      }
      else
      {
         Vector2 vector = new Vector2(0f, GameBase.ViewportOffsetY);
         if ((bool)ConfigBindings.EnableComboColors)
         {
            // This is the gap left on each side of the game area, with the bottom offset taken off
            // the height first.
            Vector2 vector2 = new Vector2((GameBase.ClientSize.Width - GameBase.GameSize.Width) / 2f, (GameBase.ClientSize.Height - GameBase.GameSize.Height - GameBase.GetBottomOffset()) / 2f);
            // With EnableComboColors on, the gap is scaled by (100 + ComboColorCount)/100 in X and
            // by (100 - StoryboardDetail)/100 in Y. Example: client width 1000, game width 800 and
            // ComboColorCount 0 give an X offset of 100.
            vector += vector2 * new Vector2(100 + (int)ConfigBindings.ComboColorCount, 100 - (int)ConfigBindings.StoryboardDetail) / 100f;
         }

         ViewportRect = new Rectangle((int)vector.X, (int)vector.Y, GameBase.GameSize.Width, GameBase.GameSize.Height);
         GL.Viewport(ViewportRect.Left, ViewportRect.Top, ViewportRect.Width, ViewportRect.Height);
         SetProjection(null);
      }

      // Passing the viewport turns scissoring off. If the viewport moved, the old cached rectangle
      // no longer equals it, so GL.Disable is sent.
      SetScissor(ViewportRect);
   }

   /// <summary>
   /// Null gives a projection over the game area starting at the origin.
   /// </summary>
   internal static void SetProjection(Rectangle? ortho)
   {
      Rectangle? requested = ortho;
      OrthoRect = (requested.HasValue ? requested.GetValueOrDefault() : new Rectangle(0, 0, GameBase.GameSize.Width, GameBase.GameSize.Height));
      // Bottom and top are passed so that Y grows downward: OrthoRect.Top maps to the top of clip
      // space.
      Projection = Matrix4.CreateOrthographicOffCenter(OrthoRect.Left, OrthoRect.Right, OrthoRect.Bottom, OrthoRect.Top, -1f, 1f);
      ResourceGuard.SetUniform(StringTable.Lookup(1402558986), Projection);
   }

   internal static Microsoft.Xna.Framework.Rectangle GetFlippedViewport()
   {
      // Example: game height 600 and viewport height 400 give Y 200; the viewport's own X and Y
      // are not used.
      return new Microsoft.Xna.Framework.Rectangle(0, GameBase.GameSize.Height - ViewportRect.Height, ViewportRect.Width, ViewportRect.Height);
   }

   /// <summary>
   /// Drops the cached state so that the next calls reach GL again, for example after the context
   /// was replaced. Buffer bindings are cleared as well.
   /// </summary>
   internal static void ResetGlState()
   {
      boundTexture = -1;
      boundBuffers[0] = -1;
      boundBuffers[1] = -1;
      lastSourceBlend = BlendingFactorSrc.Zero;
      lastDestinationBlend = BlendingFactorDest.Zero;
      // The test is switched off and the cache set to the viewport, so the next SetScissor with a
      // smaller rectangle enables it again.
      GL.Disable(EnableCap.ScissorTest);
      ScissorRect = ViewportRect;
   }

   internal static bool BindBufferIfChanged(BufferTarget target, int buffer)
   {
      // ElementArrayBuffer follows ArrayBuffer in the enum, so they map to slots 0 and 1; only
      // these two targets fit the cache.
      int index = target - BufferTarget.ArrayBuffer;
      if (boundBuffers[index] == buffer)
      {
         return false;
      }

      boundBuffers[index] = buffer;
      GL.BindBuffer(target, buffer);
      return true;
   }

   internal static void BindTextureIfChanged(int textureId)
   {
      if (boundTexture != textureId)
      {
         // The pending batch is drawn first, so vertices queued before the switch use the texture
         // they were queued with.
         if (SpriteManager2.Latest != null)
         {
            SpriteManager2.Latest.GetBatch().Draw();
         }

         GL.BindTexture(TextureTarget.Texture2D, textureId);

         boundTexture = textureId;
      }
   }

   internal static void SetBlendFunction(BlendingFactorSrc source, BlendingFactorDest destination)
   {
      // While DebugDrawBorders is on, requests are ignored and the cached factors stay unchanged.
      if ((bool)ConfigBindings.DebugDrawBorders || (lastSourceBlend == source && lastDestinationBlend == destination))
      {
         return;
      }

      GL.BlendFunc(source, destination);
      lastSourceBlend = source;
      lastDestinationBlend = destination;
   }

   protected override void OnHandleCreated(EventArgs e)
   {
      base.OnHandleCreated(e);
      HandleCreatedSignal.Set();
   }

   /// <summary>
   /// With EnableSimpleUi on, each swap also waits for GL to finish, and that wait is timed under
   /// the Draw stage.
   /// </summary>
   public override void SwapBuffers()
   {
      base.SwapBuffers();
      if ((bool)ConfigBindings.EnableSimpleUi)
      {
         ErrorLog.Current().Timings().Begin(LoopStage.Draw);
         Flush();
         ErrorLog.Current().Timings().End(LoopStage.Draw);
      }
   }

   /// <summary>
   /// Flush submits pending commands; Finish blocks until they have completed.
   /// </summary>
   public void Flush()
   {
      GL.Flush();
      GL.Finish();
   }
}
