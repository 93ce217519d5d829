namespace OcrBase {
    using System.Drawing;
    using System.Drawing.Imaging;

    public unsafe partial class GrayImage {

        /// <summary>
        /// A new 24bpp RGB bitmap with R = G = B = the grey value; the caller disposes it.
        /// </summary>
        public Bitmap ToBitmap24bpp() {
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

            for (int y = 0; y < height; ++y) {
                // Rows are padded to the stride, as Convert reads them.
                byte* row = (byte*)bd.Scan0 + bd.Stride * y;
                for (int x = 0; x < width; ++x)
                    row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = data[x + y * width];
            }

            bmp.UnlockBits(bd);
            return bmp;
        }
    }
}
