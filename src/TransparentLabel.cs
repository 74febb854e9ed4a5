using System.Windows.Forms;
using System.Drawing;
using drawing = System.Drawing;

/// <summary>
/// Class that inherits from label to provide transparency support.
/// </summary>
internal sealed partial class TransparentLabel : Label
{
    // Fields
    private drawing::SolidBrush textBrush = new drawing::SolidBrush(drawing::Color.White);
    private drawing::StringFormat stringFormat = new drawing::StringFormat();

    /// <summary>
    /// Constructor.
    /// </summary>
    public TransparentLabel()
    {

    }

    /// <summary>
    /// Overriden OnPaint to draw a translucent background.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        //Make sure were not using the default BackColour, and check if its translucent.
        if (BackColor.A < 255)
        {
            //Get the Graphics we paint to
            Graphics graphics = e.Graphics;

            //draw the background (with transparency) to a bitmap
            drawing::Bitmap bitmap = new drawing::Bitmap(Size.Width, Size.Height, drawing::Imaging.PixelFormat.Format32bppArgb);
            // The bitmap and its Graphics are created on every paint.
            drawing::Graphics graphics2 = drawing::Graphics.FromImage(bitmap);
            graphics2.Clear(drawing::Color.Black);

            graphics2.DrawString(Text, Font, textBrush, new drawing::PointF(0, 0), stringFormat);

            ApplyColourMask(bitmap, this.ForeColor);

            //draw the bitmap to the parent Graphics
            graphics.DrawImageUnscaled(bitmap, new Point(0, 0));
            graphics2.Dispose();
            bitmap.Dispose();
        }
        else
        {
            base.OnPaint(e);
        }
    }

    /// <summary>
    /// Turns white-on-black text into the colour, with each pixel's brightness as its alpha.
    /// </summary>
    private static void ApplyColourMask(drawing::Bitmap bitmap, drawing::Color colour)
    {
        drawing::Rectangle area = new drawing::Rectangle(0, 0, bitmap.Width, bitmap.Height);
        drawing::Imaging.BitmapData data = bitmap.LockBits(area, drawing::Imaging.ImageLockMode.ReadWrite, drawing::Imaging.PixelFormat.Format32bppArgb);
        int[] pixels = new int[data.Stride / 4 * bitmap.Height];
        System.Runtime.InteropServices.Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
        for (int i = 0; i < pixels.Length; i++)
        {
            int brightness = (pixels[i] >> 16) & 0xFF;
            pixels[i] = drawing::Color.FromArgb(brightness * colour.A / 255, colour).ToArgb();
        }
        System.Runtime.InteropServices.Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
        bitmap.UnlockBits(data);
    }
}
