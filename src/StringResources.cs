using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode]
internal sealed class StringResources
{
    private static ResourceManager ResMgr;
    private static CultureInfo resourceCulture;

    internal StringResources() { }

    // Blank placeholders stand in for the hidden images.
    private static System.Drawing.Bitmap Blank(int width, int height) => new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

    internal static System.Drawing.Bitmap GetSplashBitmap() => Blank(400, 300);
    internal static System.Drawing.Bitmap GetBackground1() => Blank(550, 650);
    internal static System.Drawing.Bitmap GetBackground2() => Blank(550, 650);
    internal static System.Drawing.Bitmap GetBackground3() => Blank(550, 650);
    internal static System.Drawing.Bitmap GetBackground4() => Blank(550, 650);
    internal static System.Drawing.Bitmap GetLogo() => Blank(255, 255);
    internal static System.Drawing.Bitmap ArrowDown() => Blank(16, 16);
    internal static System.Drawing.Bitmap ArrowRight() => Blank(16, 16);
}
