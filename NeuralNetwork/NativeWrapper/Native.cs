using System;
using System.Runtime.InteropServices;

namespace NativeWrapper
{
    /// <summary>
    /// Memory and image helpers over raw buffers, with only the members that the networks and the
    /// images call.
    /// </summary>
    public static unsafe class Native
    {
        const int ALIGNMENT = 16;

        /// <summary>
        /// The block that AllocHGlobal returned is kept just before the aligned pointer, so only
        /// FreeAligned may free it.
        /// </summary>
        public static void* AllocateAligned(int bytes)
        {
            IntPtr block = Marshal.AllocHGlobal(bytes + ALIGNMENT + IntPtr.Size);
            long aligned = ((long)block + IntPtr.Size + ALIGNMENT - 1) & ~(long)(ALIGNMENT - 1);
            ((IntPtr*)aligned)[-1] = block;
            return (void*)aligned;
        }

        public static void FreeAligned(void* pointer)
        {
            Marshal.FreeHGlobal(((IntPtr*)pointer)[-1]);
        }

        public static void Memset(void* pointer, byte value, int count)
        {
            byte* p = (byte*)pointer;
            for (int i = 0; i < count; i++)
                p[i] = value;
        }

        public static void Memcpy(void* destination, void* source, int count)
        {
            Buffer.MemoryCopy(source, destination, count, count);
        }

        /// <summary>
        /// Fits the source into width x height with its aspect ratio kept and centres it, as
        /// Character.MakeSmall does; pixels outside the fitted place are not written.
        /// </summary>
        public static void ResizeImage(byte* source, int sourceWidth, int sourceHeight, int width, int height, byte* target)
        {
            float ratio = Math.Min((float)width / sourceWidth, (float)height / sourceHeight);
            int placeWidth = (int)(sourceWidth * ratio);
            int placeHeight = (int)(sourceHeight * ratio);
            int placeX = (width - placeWidth) / 2;
            int placeY = (height - placeHeight) / 2;

            for (int y = placeY; y < placeY + placeHeight; ++y)
                for (int x = placeX; x < placeX + placeWidth; ++x)
                {
                    int xx = (int)((float)sourceWidth * (x - placeX) / placeWidth);
                    int yy = (int)((float)sourceHeight * (y - placeY) / placeHeight);
                    target[x + y * width] = source[xx + yy * sourceWidth];
                }
        }

        /// <summary>
        /// Each pixel p becomes p * p / 255, which darkens the greys and keeps 0 and 255.
        /// </summary>
        public static void SquareImagePixelsSSE(byte* data, int width, int height)
        {
            for (int i = 0; i < width * height; i++)
                data[i] = (byte)(data[i] * data[i] / 255);
        }
    }
}
