/*
 * Holds an 8-bit grayscale image as width*height bytes in unmanaged memory, row-major with no row
 * padding, so pixel (x, y) is at Data[x + y*Width]. Images built from a file or Bitmap are
 * converted with luma weights. The size-only constructor allocates memory without clearing it, and
 * the pointer constructor wraps memory the caller supplies. Dispose or the finalizer frees the
 * buffer only for MemoryAllocation.Default, and the disposed flag prevents a second free. Cropping
 * and cloning copy pixels into new instances, which the caller must dispose.
 */
namespace OcrBase {
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Threading.Tasks;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using NativeWrapper;

    /// <summary>
    /// Grayscale image
    /// </summary>
    public unsafe partial class GrayImage : IDisposable {

        #region Constructors

        /// <summary>
        /// Loads the file and converts it to one byte per pixel in unmanaged memory; the pixel
        /// format must be 32bpp ARGB or 24bpp RGB or Convert throws, and the bitmap is disposed
        /// either way.
        /// </summary>
        public GrayImage(string path) {
            Bitmap bmp = new Bitmap(path);
            this.width = bmp.Width;
            this.height = bmp.Height;
            this.dpiX = (int)bmp.HorizontalResolution;
            this.dpiY = (int)bmp.VerticalResolution;
            this.data = (byte*)Marshal.AllocHGlobal(height * width);
            try {
                Convert(bmp, data);
            }
            finally {
                bmp.Dispose();
            }
            this.allocation = MemoryAllocation.Default;
        }

        /// <summary>
        /// bmp is only read and is not disposed; the caller keeps it.
        /// </summary>
        public GrayImage(Bitmap bmp) {
            this.width = bmp.Width;
            this.height = bmp.Height;
            this.dpiX = (int)bmp.HorizontalResolution;
            this.dpiY = (int)bmp.VerticalResolution;
            this.data = (byte*)Marshal.AllocHGlobal(height * width);
            Convert(bmp, data);
            this.allocation = MemoryAllocation.Default;
        }

        public GrayImage(int width, int height) {
            this.width = width;
            this.height = height;
            // AllocHGlobal does not clear memory, so pixels are undefined until SetAll, a copy or
            // CopyFromBitmap fills them; DpiX and DpiY stay 0.
            this.data = (byte*)Marshal.AllocHGlobal(height * width); 
            this.allocation = MemoryAllocation.Default;
        }

        /// <summary>
        /// Constructs image form data in memory.
        /// </summary>
        /// <param name="data"> Pointer to 8-bit grayscale image data </param>
        /// <param name="width"> Image width </param>
        /// <param name="height"> Image height </param>
        /// <param name="allocationType"> Memory allocation type used by data. Deafult - Allocated on heap and freed when object is disposed. </param>
        public GrayImage(byte* data, int width, int height, MemoryAllocation allocationType) {
            // No copy is made. With Default, Dispose frees the buffer with FreeHGlobal, so it must
            // come from AllocHGlobal; with Stack it is never freed here and must outlive this
            // object.
            this.width = width;
            this.height = height;
            this.data = data;
            this.allocation = allocationType;
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization.
        /// </summary>
        ~GrayImage() {
            if (!disposed) {
                Dispose(false);
            }
        }
            
        public void Dispose() {
            if (!disposed) {
                Dispose(true);
            }
        }

        #endregion


        #region Public Members

        /// <summary>
        /// Raw pointer into the buffer; it becomes invalid once the image is disposed.
        /// </summary>
        public byte* Data { get { return data; } }

        public int Width { get { return width; } }

        public int Height { get { return height; } }

        public int DpiX { get { return dpiX; } }

        public int DpiY { get { return dpiY; } }


        public void SetAll( byte value) {
            Native.Memset(data, value, width * height);
        }

        /// <summary>
        /// Convert writes bmp.Width*bmp.Height bytes laid out by bmp.Width, so bmp must have this
        /// image's size.
        /// </summary>
        public void CopyFromBitmap(Bitmap bmp) {
            Convert(bmp, data);
        }

        public void Save(string path, ImageFormat format) { 
            using (Bitmap bmp24bppRGB = ToBitmap24bpp())
                bmp24bppRGB.Save(path, format);
        }
       
        /// <summary>
        /// Deep copy of the pixels; the clone's DpiX and DpiY are 0.
        /// </summary>
        public GrayImage Clone() {
            GrayImage clone = new GrayImage(width, height);
            Native.Memcpy(clone.data, data, width * height);            
            return clone;
        }

        /// <summary>
        /// rect must lie within the image, because pixels are read through the raw pointer with no
        /// range check.
        /// </summary>
        public GrayImage Clone(Rectangle rect) {
            GrayImage clone = new GrayImage(rect.Width, rect.Height);
            for (int y = rect.Y; y < rect.Y + rect.Height; ++y) {
                for (int x = rect.X; x < rect.X + rect.Width; ++x) {
                    clone.data[x - rect.X + (y - rect.Y) * rect.Width] = data[x + y * width];
                }
            }

            return clone;
        }

        /// <summary>
        /// Gives the same pixels as Clone(rect) but loops in target coordinates; r has the same
        /// precondition.
        /// </summary>
        public GrayImage GetSubBitmap(Rectangle r) {
            GrayImage result = new GrayImage(r.Width, r.Height);
            byte* s1 = Data;
            byte* s2 = result.Data;

            for (int y = 0; y < r.Height; ++y) {
                for (int x = 0; x < r.Width; ++x) {
                    s2[x + y * result.Width] = s1[x + r.X + (y + r.Y) * Width];
                }
            }

            return result;
        }
     
        /// <summary>
        /// Returns new cropped image
        /// </summary>
        /// <param name="sensitivity">Pixels brighter than sensitivity are considered as white.</param>
        /// <returns></returns>
        public GrayImage CropHorizontalWhiteBorders(byte sensitivity) {

            byte* s1 = Data;

            // top is the first kept row, bottom is one past the last kept row; on an all-white
            // image both stay 0 and the result has height 0.
            int top = 0, bottom = 0;
            bool was_white = true;
            for (int y = 0; y < this.Height; ++y) {
                bool is_white = true;
                for (int x = 0; x < Width; ++x) {
                    // A row counts as white only when every pixel is at least sensitivity; with
                    // 200, a single pixel of 199 makes the row non-white.
                    if (s1[x + y * this.Width] < sensitivity) {
                        is_white = false;
                        break;
                    }
                }

                // Only the first non-white row sets top; later ones just push bottom down, so white
                // rows inside the text are kept.
                if (was_white && is_white == false) {
                    top = y;
                    bottom = y + 1;
                    was_white = false;
                }
                else if(is_white == false){
                    bottom = y + 1;
                }
            }

            // Only rows are trimmed; the full width is kept.
            GrayImage result = new GrayImage(this.Width, bottom - top);
            byte* s2 = result.Data;
            for (int y = 0; y < result.Height; ++y) {
                for (int x = 0; x < Width; ++x) {
                    s2[x + y * result.Width] = s1[x + (y + top) * Width];
                }
            }

            return result;
        }

        /// <summary>
        /// Tells Dispose whether it owns data: only Default is freed.
        /// </summary>
        public enum MemoryAllocation:byte {
            Default = 0,  //heap
            Stack = 1,
        }
        #endregion      
   

        #region Private Members

        private byte* data;
        private bool disposed = false;
        private int dpiX;
        private int dpiY;

        private int width;
        private int height;

        private MemoryAllocation allocation;

        /// <summary>
        /// Field order matches the byte order of 32bpp ARGB pixels in memory, blue first.
        /// </summary>
        struct RGBA {
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        }

        /// <summary>
        /// Three-byte pixel of 24bpp RGB, also blue first.
        /// </summary>
        struct RGB {
            public byte B;
            public byte G;
            public byte R;
        }

        /// <summary>
        /// Gray = .299 R + .587 G + .114 B, so pure red 255 gives 76. Rows are independent, so
        /// Parallel.For converts them concurrently, each iteration writing only its own row.
        /// </summary>
        private static void Convert(Bitmap bmp, byte* data) {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);

            unsafe {
                if (bmp.PixelFormat == PixelFormat.Format32bppArgb) {
                    // 32bpp rows have no padding (stride is 4*width), so pixels are indexed as one
                    // continuous array.
                    RGBA* p = (RGBA*)bd.Scan0;
                    int w = bmp.Width;

                    int h = bmp.Height;
                    Parallel.For(0, h, y => {
                        for (int x = 0; x < w; ++x) {
                            data[x + w * y] = (byte)(
                                .114f * p[x + w * y].B +
                                .587f * p[x + w * y].G +
                                .299f * p[x + w * y].R);
                        }
                    });
                }
                else if (bmp.PixelFormat == PixelFormat.Format24bppRgb) {
                    byte* scan0 = (byte*)bd.Scan0;
                    // 24bpp rows are padded to a multiple of 4 bytes, so each row starts at scan0
                    // + stride*y.
                    int stride = bd.Stride;
                    int w = bmp.Width;

                    int h = bmp.Height;
                    Parallel.For(0, h, y => {
                        RGB* row = (RGB*)(scan0 + stride * y);
                        for (int x = 0; x < w; ++x) {
                            data[x + w * y] = (byte)(
                                .114f * row[x].B +
                                .587f * row[x].G +
                                .299f * row[x].R);
                        }
                    });
                }
                else {
                    // Unlocks before throwing so the bitmap is not left locked.
                    bmp.UnlockBits(bd);
                    throw new ArgumentException("Unsupported image format.");
                }
            }

            bmp.UnlockBits(bd);
        }

        /// <summary>
        /// Both Dispose and the finalizer come here; setting disposed stops a second FreeHGlobal of
        /// the same pointer.
        /// </summary>
        private void Dispose(bool disposing) {
            if (allocation == MemoryAllocation.Default)
                Marshal.FreeHGlobal((IntPtr)data);
            GC.SuppressFinalize(this);
            disposed = true;
        }
        #endregion

    }
}
