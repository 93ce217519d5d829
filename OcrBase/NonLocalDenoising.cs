/*
 * Denoises a grayscale image in place by non-local means. Each pixel becomes a weighted average of
 * all pixels, with weight exp(-distance * HR2), where distance is the summed squared difference
 * between small patches around the two pixels. Work happens on a float copy scaled to 0..1 with a
 * mirrored one-pixel border, so pixels already written back do not affect later ones. Every pixel
 * is compared with every other twice, so cost grows with the square of the pixel count.
 */
namespace OcrBase {
    using NativeWrapper;
    using System;
    using System.Runtime.InteropServices;

    public static unsafe class NonLocalDenoising {
        private const int OFFSET = 1;
        private const float HR2 = 1.23f;

        /// <summary>
        /// With OFFSET 1 the loops run i and j over -1..0, so the patch is 2x2: the pixel and its
        /// up, left and up-left neighbours.
        /// </summary>
        static float GetDifference(float* p1, float* p2, int stride) {
            float diff = 0;
            for (int i = -OFFSET; i < OFFSET; ++i) {
                for (int j = -OFFSET; j < OFFSET; ++j) {
                    float dif = p1[i * stride + j] - p2[i * stride + j];
                    diff += dif * dif;
                }
            }
            return diff;
        }

        public static void Denoise(GrayImage bmp) {
            int w = bmp.Width;
            int h = bmp.Height;
            byte* pixels = bmp.Data;

            // Padded by one pixel on every side so the patch reads at -1 stay inside the buffer.
            float* data = (float*)Marshal.AllocHGlobal((w + 2 * OFFSET) * (h + 2 * OFFSET) * sizeof(float));

            PrepareData(w, h, pixels, data);

            int stride = w + 2 * OFFSET;
            for (int k = OFFSET; k < h + OFFSET; ++k) {
                for (int l = OFFSET; l < w + OFFSET; ++l) {
                    float b = 0;
                    for (int m = OFFSET; m < h + OFFSET; ++m) {
                        for (int n = OFFSET; n < w + OFFSET; ++n) {
                            // b sums all the weights so that the weights in the second pass add up
                            // to 1.
                            b += (float)Math.Exp(-GetDifference(&data[k * stride + l], &data[m * stride + n], stride) * HR2);
                        }
                    }

                    float a = 0;
                    for (int i = OFFSET; i < h + OFFSET; ++i) {
                        for (int j = OFFSET; j < w + OFFSET; ++j) {
                            a += data[i * stride + j] * (float)Math.Exp(-GetDifference(&data[k * stride + l], &data[i * stride + j], stride) * HR2) / b;
                        }
                    }

                    // a is a weighted average of values in 0..1, so a*255 stays within a byte.
                    bmp.Data[(k - OFFSET) * w + l - OFFSET] = (byte)(a * 255);
                }
            }

            Marshal.FreeHGlobal((IntPtr)data);
        }
        
        static void PrepareData(int w, int h, byte* p, float* data) {
            for (int y = 0; y < h + 2 * OFFSET; ++y)
                for (int x = 0; x < w + 2 * OFFSET; ++x) {
                    *(data + y * (w + 2 * OFFSET) + x) = p[GetIndex(y - OFFSET, h) * w + GetIndex(x - OFFSET, w)] / 255.0f;
                }
        }

        /// <summary>
        /// Mirrors an out-of-range index back inside: with w = 5, -1 gives 0 and 5 gives 4.
        /// </summary>
        static int GetIndex(int x, int w) {
            if (x >= 0) {
                if (x < w)
                    return x;
                else
                    return 2 * w - x - 1;
            }
            else {
                return -x - 1;
            }
        }
    }
}
