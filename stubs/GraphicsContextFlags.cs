// Stand-in for the GraphicsContextFlags members that OpenTK 2.0.0 lacks (Offscreen and the ANGLE flags of later OpenTK releases), with the values those releases give them.
namespace OpenTK.Graphics
{
    public static class GraphicsContextFlagsExtensions
    {
        extension(GraphicsContextFlags)
        {
            public static GraphicsContextFlags Offscreen => (GraphicsContextFlags)0x08;
            public static GraphicsContextFlags Angle => GraphicsContextFlags.Embedded | (GraphicsContextFlags)0x10;
            public static GraphicsContextFlags AngleD3D9 => GraphicsContextFlags.Angle | (GraphicsContextFlags)0x20;
            public static GraphicsContextFlags AngleD3D11 => GraphicsContextFlags.Angle | (GraphicsContextFlags)0x40;
            public static GraphicsContextFlags AngleOpenGL => GraphicsContextFlags.Angle | (GraphicsContextFlags)0x80;
        }
    }
}
