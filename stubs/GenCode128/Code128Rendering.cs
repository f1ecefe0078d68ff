// Stand-in for the GenCode128 library: ZXing.Net encodes the Code 128 symbol, this class only draws its bars.
using System.Drawing;
using ZXing.OneD;

namespace GenCode128
{
    public static class Code128Rendering
    {
        // Modules of white kept on each side when a quiet zone is asked for.
        private const int QuietZoneModules = 10;
        private const int BarHeight = 50;

        public static Bitmap MakeBarcodeImage(string InputData, int BarWeight, bool AddQuietZone)
        {
            bool[] modules = new Code128Writer().encode(InputData);
            int quiet = AddQuietZone ? QuietZoneModules : 0;
            Bitmap image = new Bitmap((modules.Length + 2 * quiet) * BarWeight, BarHeight);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.White);
                for (int i = 0; i < modules.Length; i++)
                {
                    if (modules[i])
                    {
                        graphics.FillRectangle(Brushes.Black, (quiet + i) * BarWeight, 0, BarWeight, BarHeight);
                    }
                }
            }
            return image;
        }
    }
}
