/*
 * Grayscale filters, statistics and noise tools that work on a GrayImage's raw byte buffer, one
 * byte per pixel, addressed row by row as y * width + x. Most filters change the image in place:
 * the neighbourhood filters first clone the input and read only from the clone, so pixels written
 * earlier never feed later ones, and they dispose the clone at the end. Some methods build on
 * others: GaussianBlur runs a horizontal and then a vertical pass through a temporary image,
 * UniformDistributionDistance2 and ComputeNoiseStatistics run Blur5x5 first, Crop uses
 * GetStatistics, and Normalize uses GetExpectedValue. Statistics are taken on a 0..1 scale, with
 * each byte divided by 255, and variance is computed as E[q²] − E[q]².
 */
using System;
using System.Drawing;
using NeuralNetwork;
using System.Drawing.Imaging;

namespace OcrBase
{
    public static class ImageProcessing
    {
        /// <summary>
        /// Thresholds in place: a pixel at or above level becomes 255 and any other becomes 0. With
        /// level 128, a pixel of 127 becomes 0 and one of 128 becomes 255; with level 0 every pixel
        /// becomes 255.
        /// </summary>
        public static unsafe void BlackWhite_32b(GrayImage bmp, byte level)
        {
            var ptr = bmp.Data;
            for (int i = 0; i < bmp.Height; ++i)
            {
                for (int j = 0; j < bmp.Width; ++j)
                {
                    var newPixel = (byte)(ptr[i*bmp.Width + j] >= level ? 255 : 0);
                    ptr[i * bmp.Width + j] = newPixel;
                }
            }
        }

        /// <summary>
        /// Sobel edge map drawn dark on white. The first parallel pass stores the absolute
        /// horizontal and vertical responses in two temporary images. The second combines them into
        /// a magnitude and writes 255 minus that magnitude, so strong edges come out dark. When
        /// width or height is below 3 neither pass runs, and the image is simply set to all white.
        /// </summary>
        public static unsafe void EdgeDetection(GrayImage bmp)
        {
            int width = bmp.Width;
            int height = bmp.Height;
            //максимальный градиент пиксела
            var newBmpH = new GrayImage(width, height);
            var newBmpV = new GrayImage(width, height);
            byte* ptr = bmp.Data;

            System.Threading.Tasks.Parallel.For(1, height - 1, y =>
                {
                    for (int x = 1; x < width - 1; x++)
                    {
                        //Sobel's operator

                        // -1 0 1
                        // -2 0 2
                        // -1 0 1

                        // -1 -2 -1
                        //  0  0  0
                        //  1  2  1

                        var v11 = ptr[(x - 1) + (y - 1) * width];
                        // In the v names the first digit gives the row (1 above, 2 the same row, 3
                        // below) and the second gives the column (1 left, 3 right). The centre is
                        // never read because both kernels weigh it 0.
                        var v21 = ptr[(x - 1) + y * width];
                        var v31 = ptr[(x - 1) + (y + 1) * width];
                        var v12 = ptr[x + (y - 1) * width];
                        var v32 = ptr[x + (y + 1) * width];
                        var v13 = ptr[(x + 1) + (y - 1) * width];
                        var v23 = ptr[(x + 1) + y * width];
                        var v33 = ptr[(x + 1) + (y + 1) * width];

                        // The absolute response keeps transitions of either polarity.
                        newBmpV.Data[x + y * width] = Clamp(Math.Abs(v11 + 2 * v21 + v31 - v13 - 2 * v23 - v33));
                        // Top row minus bottom row gives the response to horizontal edges, clamped
                        // to 0..255 before it is stored as a byte.
                        newBmpH.Data[x + y * width] = Clamp(Math.Abs(v11 + 2 * v12 + v13 - v31 - 2 * v32 - v33));
                    }
                }
                                              );

            // The image is whitened only after the first pass has finished reading it. The second
            // pass never writes the outer rows and columns, so they stay 255.
            bmp.SetAll(255);

            System.Threading.Tasks.Parallel.For(1, height - 1, y =>
                {
                    for (int x = 1; x < width - 1; x++)
                    {
                        var v = newBmpV.Data[x + y * width];
                        var h = newBmpH.Data[x + y * width];
                        // The magnitude is doubled here and halved on the next step, so the net
                        // effect is 255 − magnitude. For v = 100 and h = 0: val = 200 and the
                        // pixel is 155. For v = h = 200: sqrt(80000) ≈ 282.8, val = 565, 255 − 282
                        // is negative, and Clamp gives 0.
                        var val = (int)(Math.Sqrt(v * v + h * h) * 2);
                        bmp.Data[x + y * width] = Clamp(255 - val/2);
                    }
                }
                                              );

            newBmpH.Dispose();
            newBmpV.Dispose();
        }

        /// <summary>
        /// Hands the raw buffer and its size to the native SSE routine, which changes the pixels in
        /// place; this method has no managed logic of its own.
        /// </summary>
        public static unsafe void Square(GrayImage bmp)
        {
            NativeWrapper.Native.SquareImagePixelsSSE(bmp.Data,bmp.Width,bmp.Height);
        }

        /// <summary>
        /// Saturates an int into byte range. For example, −27 becomes 0, 300 becomes 255, and 128
        /// stays 128.
        /// </summary>
        private static byte Clamp(int i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return (byte)i;
        }

        /// <summary>
        /// 5×5 weighted blur whose kernel rows sum to 17, 66, 107, 66 and 17, for a total of 273.
        /// Every pixel is computed from the clone, so results are not mixed with pixels already
        /// blurred.
        /// </summary>
        public static unsafe void Blur5x5(GrayImage imageToProcess)
        {
            int width = imageToProcess.Width;
            int height = imageToProcess.Height;
            var tempImage = imageToProcess.Clone();
            var tempImageData = tempImage.Data;

            int pixel = 0;


            for (int i = 0; i < height; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    pixel = 0;

                    // Neighbours past an edge are replaced by pixels inside the image. At j = 0
                    // the −2 and −1 offsets use columns 2 and 1, and at j = width − 1 the +1 and
                    // +2 offsets use width − 2 and width − 3. These indices stay in range only
                    // when width and height are both at least 3.
                    var x_2 = j < 2 ? 2 : j - 2;
                    var x_1 = j == 0 ? 1 : j - 1;
                    var x1 = j == (width - 1) ? (j - 1) : j + 1;
                    var x2 = j >= (width - 2) ? (j - 2) : j + 2;

                    var y_2 = i < 2 ? 2 : i - 2;
                    var y_1 = i == 0 ? 1 : i - 1;
                    var y1 = i == (height - 1) ? (i - 1) : i + 1;
                    var y2 = i >= (height - 2) ? (i - 2) : i + 2;

                    pixel += tempImageData[y_2 * width + x_2];
                    pixel += 4 * tempImageData[y_2 * width + x_1];
                    pixel += 7 * tempImageData[y_2 * width + j];
                    pixel += 4 * tempImageData[y_2 * width + x1];
                    pixel += tempImageData[y_2 * width + x2];

                    pixel += 4 * tempImageData[y_1 * width + x_2];
                    pixel += 16 * tempImageData[y_1 * width + x_1];
                    pixel += 26 * tempImageData[y_1 * width + j];
                    pixel += 16 * tempImageData[y_1 * width + x1];
                    pixel += 4 * tempImageData[y_1 * width + x2];

                    pixel += 7 * tempImageData[i * width + x_2];
                    pixel += 26 * tempImageData[i * width + x_1];
                    pixel += 41 * tempImageData[i * width + j];
                    pixel += 26 * tempImageData[i * width + x1];
                    pixel += 7 * tempImageData[i * width + x2];

                    pixel += 4 * tempImageData[y1 * width + x_2];
                    pixel += 16 * tempImageData[y1 * width + x_1];
                    pixel += 26 * tempImageData[y1 * width + j];
                    pixel += 16 * tempImageData[y1 * width + x1];
                    pixel += 4 * tempImageData[y1 * width + x2];

                    pixel += tempImageData[y2 * width + x_2];
                    pixel += 4 * tempImageData[y2 * width + x_1];
                    pixel += 7 * tempImageData[y2 * width + j];
                    pixel += 4 * tempImageData[y2 * width + x1];
                    pixel += tempImageData[y2 * width + x2];


                    // Dividing by 273, the kernel total, keeps flat areas unchanged: a uniform 100
                    // gives 27300 / 273 = 100. The cast truncates, and the largest possible sum,
                    // 255 × 273 = 69615, fits easily in an int.
                    imageToProcess.Data[i*width + j] = (byte)(pixel / 273.0f);
                }
            }



            tempImage.Dispose();
        }

        /// <summary>
        /// Separable blur with a 7-tap kernel: rows are filtered from bmp into newBmp, then columns
        /// from newBmp back into bmp. The vertical pass writes only rows 3..height − 4, so the top
        /// and bottom three rows of bmp keep their input values.
        /// </summary>
        public static void GaussianBlur(GrayImage bmp)
        {
            var newBmp = new GrayImage(bmp.Width, bmp.Height);
            GaussianBlurH(bmp, newBmp);
            GaussianBlurV(newBmp, bmp);
            newBmp.Dispose();
        }

        private static unsafe void GaussianBlurV(GrayImage bmp, GrayImage newBmp)
        {
            for (int i = 3; i < bmp.Height - 3; i++)
            {
                for (int j = 0; j < bmp.Width; j++)
                {
                    float average = 0;
                    for (int k = 0; k < 7; k++)
                    {
                        average += gauss[k] * bmp.Data[j + (i + k - 3) * bmp.Width];
                    }
                    // 16 is the sum of the gauss weights, so a uniform area keeps its value: 100 ×
                    // 16 / 16 = 100. The byte cast truncates any fraction.
                    average /= 16;
                    newBmp.Data[j + i * newBmp.Width] = (byte)average;
                }
            }
        }

        private static unsafe void GaussianBlurH(GrayImage bmp, GrayImage newBmp)
        {
            for (int i = 0; i < bmp.Height; i++)
            {
                // Columns 0..2 and the last three columns are never written by this pass.
                for (int j = 3; j < bmp.Width - 3; j++)
                {
                    float average = 0;
                    for (int k = 0; k < 7; k++)
                    {
                        average += gauss[k] * bmp.Data[j + k - 3 + i * bmp.Width];
                    }
                    average /= 16;
                    newBmp.Data[j + i * newBmp.Width] = (byte)(average);
                }
            }
        }

        /// <summary>
        /// Weights for offsets −3..+3, with the centre at index 3 (hence k − 3); their sum, 16, is
        /// the divisor used in both passes.
        /// </summary>
        private static readonly float[] gauss = new float[] { 1, 2, 3, 4, 3, 2, 1 };

        /// <summary>
        /// Median-style filter over a 4×4 window covering offsets −1..+2 in both directions. Edges
        /// wrap around as on a torus, and reads come from a clone. Of the 16 sorted values, index 7
        /// is taken, which is the lower of the two middle values.
        /// </summary>
        public static unsafe void MedianDenoise4x4(GrayImage bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var originalImage = bmp.Clone();
            var byteOrigImage = originalImage.Data;
            // One buffer serves every pixel; all 16 slots are overwritten before each sort, so no
            // value carries over from the previous pixel.
            var arr = new byte[16];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    var x_1 = j == 0 ? (width - 1) : j - 1;
                    var x1 = j == (width - 1) ? 0 : j + 1;
                    // Wrapping example with width 10: j = 9 gives x1 = 0 and x2 = 1, and j = 8
                    // gives x2 = 0.
                    var x2 = j >= (width - 2) ? (j - width + 2) : j + 2;

                    var y_1 = i == 0 ? (height - 1) : i - 1;
                    var y1 = i == (height - 1) ? 0 : i + 1;
                    var y2 = i >= (height - 2) ? (i - height + 2) : i + 2;



                    arr[0] = byteOrigImage[y_1 * width + x_1];
                    arr[1] = byteOrigImage[y_1 * width + j];
                    arr[2] = byteOrigImage[y_1 * width + x1];
                    arr[3] = byteOrigImage[y_1 * width + x2];

                    arr[4] = byteOrigImage[i * width + x_1];
                    arr[5] = byteOrigImage[i * width + j];
                    arr[6] = byteOrigImage[i * width + x1];
                    arr[7] = byteOrigImage[i * width + x2];

                    arr[8] = byteOrigImage[y1 * width + x_1];
                    arr[9] = byteOrigImage[y1 * width + j];
                    arr[10] = byteOrigImage[y1 * width + x1];
                    arr[11] = byteOrigImage[y1 * width + x2];

                    arr[12] = byteOrigImage[y2 * width + x_1];
                    arr[13] = byteOrigImage[y2 * width + j];
                    arr[14] = byteOrigImage[y2 * width + x1];
                    arr[15] = byteOrigImage[y2 * width + x2];
                    Array.Sort(arr);
                    bmp.Data[i * width + j] = arr[7];
                }
            }
            originalImage.Dispose();
        }

        //согласно работе Мейера Денойзинг
        public static void MedianDenoise5x5(GrayImage bmp)
        {
            // The clone keeps the input intact while the private overload writes filtered values
            // into bmp; the clone is disposed afterwards.
            var origImage = bmp.Clone();
            MedianDenoise5x5(origImage,bmp);
            origImage.Dispose();
        }

        /// <summary>
        /// 5×5 median with wrap-around edges: the 25 values are read from originalImage, sorted,
        /// and the middle one (index 12) is written to denoisedImage. Size comes from
        /// denoisedImage, so originalImage must be at least as large. Every index stays in range
        /// once width and height are at least 2.
        /// </summary>
        private static unsafe void MedianDenoise5x5(GrayImage originalImage, GrayImage denoisedImage)
        {
            int width = denoisedImage.Width;
            int height = denoisedImage.Height;


            var byteOrigImage = originalImage.Data;
            var arr = new byte[25];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    // For j = 0 this gives width - 2 and for j = 1 it gives width - 1, a modular
                    // wrap.
                    var x_2 = j < 2 ? (width + j - 2) : j - 2;
                    var x_1 = j == 0 ? (width - 1) : j - 1;
                    var x1 = j == (width - 1) ? 0 : j + 1;
                    var x2 = j >= (width - 2) ? (j - width + 2) : j + 2;

                    var y_2 = i < 2 ? (height + i - 2) : i - 2;
                    var y_1 = i == 0 ? (height - 1) : i - 1;
                    var y1 = i == (height - 1) ? 0 : i + 1;
                    // With height 10, i = 9 gives y1 = 0 and y2 = 1, and i = 8 gives y2 = 0.
                    var y2 = i >= (height - 2) ? (i - height + 2) : i + 2;

                    arr[0] = byteOrigImage[y_1 * width + x_2];
                    arr[1] = byteOrigImage[y_1 * width + x_1];
                    arr[2] = byteOrigImage[y_1 * width + j];
                    arr[3] = byteOrigImage[y_1 * width + x1];
                    arr[4] = byteOrigImage[y_1 * width + x2];

                    arr[5] = byteOrigImage[i * width + x_2];
                    arr[6] = byteOrigImage[i * width + x_1];
                    arr[7] = byteOrigImage[i * width + j];
                    arr[8] = byteOrigImage[i * width + x1];
                    arr[9] = byteOrigImage[i * width + x2];

                    arr[10] = byteOrigImage[y1 * width + x_2];
                    arr[11] = byteOrigImage[y1 * width + x_1];
                    arr[12] = byteOrigImage[y1 * width + j];
                    arr[13] = byteOrigImage[y1 * width + x1];
                    arr[14] = byteOrigImage[y1 * width + x2];

                    arr[15] = byteOrigImage[y2 * width + x_2];
                    arr[16] = byteOrigImage[y2 * width + x_1];
                    arr[17] = byteOrigImage[y2 * width + j];
                    arr[18] = byteOrigImage[y2 * width + x1];
                    arr[19] = byteOrigImage[y2 * width + x2];

                    // The rows are stored out of order, but the sort that follows makes the order
                    // irrelevant.
                    arr[20] = byteOrigImage[y_2 * width + x_2];
                    arr[21] = byteOrigImage[y_2 * width + x_1];
                    arr[22] = byteOrigImage[y_2 * width + j];
                    arr[23] = byteOrigImage[y_2 * width + x1];
                    arr[24] = byteOrigImage[y_2 * width + x2];
                    Array.Sort(arr);
                    denoisedImage.Data[i * width + j] = arr[12];
                }
            }
        }

        //согласно работе Мейера Денойзинг
        public static unsafe void Normalize(GrayImage bmp)
        {
            // Adds the same offset, 255 × (0.99 − mean), to every pixel, with the mean on the 0..1
            // scale, and then clamps. For a mean of 0.5 the offset is (int)124.95 = 124. A mean
            // above 0.99 gives a negative shift. The mean is computed once, before any pixel
            // changes.
            var width = bmp.Width;
            var height = bmp.Height;
            byte* byteBmp = bmp.Data;
            float ExpectedValue = GetExpectedValue(bmp);
            const float beta = 0.99f;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    byteBmp[i * width + j] = Clamp(byteBmp[i * width + j] + (int)(255 * (beta - ExpectedValue)));
                }
            }
        }

        //согласно работе Мейера Денойзинг
        public static unsafe void GetStatistics(GrayImage bmp, out float expectedValue, out float variance)
        {
            // Mean and variance on the 0..1 scale, taken in a single pass with float sums. For an
            // image that is half 0 and half 255 the mean is 0.5 and the variance is 0.5 − 0.25 =
            // 0.25. If width or height is 0, both divisions are 0/0 and the results are NaN.
            var width = bmp.Width;
            var height = bmp.Height;
            var byteBmp = bmp.Data;
            expectedValue = 0;
            float expectedValue_2 = 0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    var q_i_j = (float)byteBmp[i * width + j] / 255;
                    expectedValue += q_i_j;
                    expectedValue_2 += q_i_j * q_i_j;
                }
            }

            expectedValue = expectedValue / (width * height);
            variance = expectedValue_2 / (width * height) - expectedValue * expectedValue;
        }

        /// <summary>
        /// Mean brightness on the 0..1 scale; for example, an all-255 image gives 1 and an all-0
        /// image gives 0.
        /// </summary>
        public static unsafe float GetExpectedValue(GrayImage bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var byteBmp = bmp.Data;
            float expectedValue = 0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    expectedValue += (float)byteBmp[i * width + j] / 255;
                }
            }
            expectedValue = expectedValue / (width * height);
            return expectedValue;
        }

        /// <summary>
        /// Gives the same variance as GetStatistics, again E[q²] − E[q]², but returns only the
        /// variance.
        /// </summary>
        public static unsafe float GetVariance(GrayImage bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var byteBmp = bmp.Data;
            float variance = 0;
            float expectedValue = 0;
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    var q_i_j = (float)byteBmp[i * width + j] / 255;
                    expectedValue += q_i_j;
                    variance += q_i_j * q_i_j;
                }
            }
            expectedValue = expectedValue / (width * height);
            return variance / (width * height) - expectedValue * expectedValue;
        }

        /// <summary>
        /// Tracks the smallest and largest byte, starting from 255 and 0. The loops begin at 1, so
        /// row 0 and column 0 are not examined. With only one row or one column, nothing is read
        /// and min stays 255 while max stays 0.
        /// </summary>
        private static unsafe void GetMinMax(GrayImage bmp, out byte min, out byte max)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var byteBmp = bmp.Data;
            max = 0;
            min = 255;
            for (int i = 1; i < height; i++)
            {
                for (int j = 1; j < width; j++)
                {
                    var val = byteBmp[j + i * width];
                    if (val > max) max = val;
                    if (val < min) min = val;
                }
            }
        }

        /// <summary>
        /// Returns a new bitmap, owned by the caller, that has the source's pixel format and the
        /// whole source scaled to width × height with bicubic interpolation.
        /// </summary>
        public static Bitmap ResizeBitmap(Bitmap bmp, int width, int height)
        {
            Bitmap result = new Bitmap(width, height, bmp.PixelFormat);
            try
            {
                using (Graphics g = Graphics.FromImage(result))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(bmp, new Rectangle(0, 0, width, height), new Rectangle(0, 0, bmp.Width, bmp.Height), GraphicsUnit.Pixel);
                    g.Flush();
                }
            }
            catch
            {
                // An indexed format has no Graphics; the new bitmap is released before the error
                // goes on.
                result.Dispose();
                throw;
            }
            return result;
        }

        /// <summary>
        /// Blends a pyramid of levels into mipmaps[0]. Level w is read as an image whose width is
        /// width / 2^w, and each pixel is scaled down to its coarser position. The weights (w + 1)
        /// / coef, with coef = n(n + 1) / 2, sum to 1. For n = 3 they are 1/6, 2/6 and 3/6, so
        /// coarser levels count more.
        /// </summary>
        public static unsafe void MeanMipmaps(GrayImage[] mipmaps)
        {
            int width = mipmaps[0].Width;
            int height = mipmaps[0].Height;
            float[] percentage = new float[mipmaps.Length];
            float[] reversePercentage = new float[mipmaps.Length];
            int coef = mipmaps.Length * (mipmaps.Length + 1) / 2;
            for (int i = 0; i < mipmaps.Length; i++)
            {
                percentage[i] = (float)(mipmaps.Length - i) / coef;
                reversePercentage[i] = (float)(i + 1) / coef;
            }

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    float pixel = 0;
                    // resize takes the values 1, 2, 4, … across the levels. With width 10, level 1
                    // and pixel (i = 5, j = 7) read index 2 × 5 + 3 = 13.
                    var resize = 1;
                    for (int w = 0; w < mipmaps.Length; w++)
                    {
                        pixel += reversePercentage[w] * mipmaps[w].Data[((i / resize) * (width / resize)) + (j / resize)];
                        resize *= 2;
                    }
                    // Writing into level 0 in place is sound because, from level 0, each pixel
                    // reads only its own index (resize is 1 there).
                    mipmaps[0].Data[width * i + j] = (byte)(pixel);
                }
            }
        }

        /// <summary>
        /// Counts the black (0) pixels in a 5×5 wrap-around window of the clone, the centre
        /// included. When fewer than 5 are found, the pixel is set to 255. A 2×2 black speck shows
        /// 4 black pixels from each of its points and is erased. A 3×3 blob shows 9 from each of
        /// its points and is kept.
        /// </summary>
        public static unsafe void DeleteArtificialPoints(GrayImage bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var tmpImg = bmp.Clone();
            byte* tmpImgData = tmpImg.Data;

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    var x_2 = j < 2 ? (width + j - 2) : j - 2;
                    var x_1 = j == 0 ? (width - 1) : j - 1;
                    var x1 = j == (width - 1) ? 0 : j + 1;
                    var x2 = j >= (width - 2) ? (j - width + 2) : j + 2;

                    var y_2 = i < 2 ? (height + i - 2) : i - 2;
                    var y_1 = i == 0 ? (height - 1) : i - 1;
                    var y1 = i == (height - 1) ? 0 : i + 1;
                    var y2 = i >= (height - 2) ? (i - height + 2) : i + 2;

                    var summ =
                        +(tmpImgData[y_1 * width + x_2] != 0 ? 0 : 1)
                        + (tmpImgData[y_1 * width + x_1] != 0 ? 0 : 1)
                        + (tmpImgData[y_1 * width + j] != 0 ? 0 : 1)
                        + (tmpImgData[y_1 * width + x1] != 0 ? 0 : 1)
                        + (tmpImgData[y_1 * width + x2] != 0 ? 0 : 1)

                        + (tmpImgData[i * width + x_2] != 0 ? 0 : 1)
                        + (tmpImgData[i * width + x_1] != 0 ? 0 : 1)
                        + (tmpImgData[i * width + j] != 0 ? 0 : 1)
                        + (tmpImgData[i * width + x1] != 0 ? 0 : 1)
                        + (tmpImgData[i * width + x2] != 0 ? 0 : 1)

                        + (tmpImgData[y1 * width + x_2] != 0 ? 0 : 1)
                        + (tmpImgData[y1 * width + x_1] != 0 ? 0 : 1)
                        + (tmpImgData[y1 * width + j] != 0 ? 0 : 1)
                        + (tmpImgData[y1 * width + x1] != 0 ? 0 : 1)
                        + (tmpImgData[y1 * width + x2] != 0 ? 0 : 1)

                        + (tmpImgData[y2 * width + x_2] != 0 ? 0 : 1)
                        + (tmpImgData[y2 * width + x_1] != 0 ? 0 : 1)
                        + (tmpImgData[y2 * width + j] != 0 ? 0 : 1)
                        + (tmpImgData[y2 * width + x1] != 0 ? 0 : 1)
                        + (tmpImgData[y2 * width + x2] != 0 ? 0 : 1)

                        + (tmpImgData[y_2 * width + x_2] != 0 ? 0 : 1)
                        + (tmpImgData[y_2 * width + x_1] != 0 ? 0 : 1)
                        + (tmpImgData[y_2 * width + j] != 0 ? 0 : 1)
                        + (tmpImgData[y_2 * width + x1] != 0 ? 0 : 1)
                        + (tmpImgData[y_2 * width + x2] != 0 ? 0 : 1);

                    // Pixels that are already white are unaffected by this test, so it only
                    // removes sparse dark pixels.
                    if (summ < 5)
                    {
                        bmp.Data[i * width + j] = 255;
                    }
                }
            }

            tmpImg.Dispose();
        }

        /// <summary>
        /// Blacks out pixels darker than (mean − 2·σ) × 255, using global statistics, and leaves
        /// all others unchanged. With mean 0.6 and σ 0.1 the cut-off is 102, so a pixel of 100
        /// becomes 0. If mean − 2σ ≤ 0, no pixel changes.
        /// </summary>
        public static unsafe void Crop(GrayImage bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var byteBmp = bmp.Data;
            float expectedValue;
            float variance;
            GetStatistics(bmp, out expectedValue, out variance);
            // From here on, variance holds the standard deviation.
            variance = (float)Math.Sqrt(variance);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    if (byteBmp[i * width + j] < (expectedValue - 2 * variance) * 255) byteBmp[i * width + j] = 0;
                }
            }
        }

        /// <summary>
        /// Local version of Crop. For each pixel at least 13 from the border, the mean and variance
        /// of the 27×27 window around it in the clone are computed. The pixel becomes 0 if it lies
        /// below the local mean minus one local standard deviation; otherwise its value is doubled
        /// and clamped. The 13-pixel frame is left unchanged, and nothing changes unless both sides
        /// exceed 26.
        /// </summary>
        public static unsafe void Crop2(GrayImage bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var origBmp = bmp.Clone();
            var origBmpData = origBmp.Data;

            const int d = 13;
            for (int i = d; i < height - d; i++)
            {
                for (int j = d; j < width - d; j++)
                {
                    float local_i_j = 0;
                    float local_var_i_j = 0;
                    for (int k = -d; k <= d; ++k)
                    {
                        for (int l = -d; l <= d; ++l)
                        {
                            local_i_j += (float)origBmpData[(i + k) * width + j + l] / 255;
                            local_var_i_j += (float)origBmpData[(i + k) * width + j + l] *
                                             origBmpData[(i + k) * width + j + l] / (255 * 255);
                        }
                    }
                    // 729 = 27 × 27, the number of pixels in the window.
                    local_i_j /= ((2 * d + 1) * (2 * d + 1));
                    local_var_i_j = local_var_i_j / ((2 * d + 1) * (2 * d + 1)) - local_i_j * local_i_j;
                    // The local statistics are on a 0..1 scale and the pixel on 0..255.
                    if (origBmpData[i * width + j] < (local_i_j - Math.Sqrt(local_var_i_j)) * 255)
                    {
                        bmp.Data[i * width + j] = 0;
                    }
                    else
                    {
                        // Reading bmp here gives the original value, because this pixel has not
                        // been written yet; 200 becomes Clamp(400) = 255.
                        bmp.Data[i * width + j] = Clamp(2 * bmp.Data[i * width + j]);
                    }
                }
            }
            origBmp.Dispose();
        }

        /// <summary>
        /// Over an 11×11 window (d = 5), the squared deviations from the local mean are summed on
        /// the 0..1 scale, without dividing by the 121 pixels. Pixels whose total exceeds the
        /// constant are set to 0, and all others, including the 5-pixel frame, are left as they
        /// are.
        /// </summary>
        public static unsafe void UniformDistributionDistance(GrayImage bmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;
            var origBmp = bmp.Clone();
            var origBmpData = origBmp.Data;

            const int d = 5;
            for (int i = d; i < height - d; i++)
            {
                for (int j = d; j < width - d; j++)
                {
                    float local_i_j = 0;
                    for (int k = -d; k <= d; ++k)
                    {
                        for (int l = -d; l <= d; ++l)
                        {
                            local_i_j += (float)origBmpData[(i + k) * width + j + l] / 255;
                        }
                    }
                    local_i_j /= ((2 * d + 1) * (2 * d + 1));
                    float local_var_i_j = 0;

                    for (int k = -d; k <= d; ++k)
                    {
                        for (int l = -d; l <= d; ++l)
                        {
                            var tmp = (float)origBmpData[(i + k) * width + j + l] / 255 - local_i_j;
                            local_var_i_j += tmp * tmp;
                        }
                    }

                    // Because this is a total, the test is the same as a mean squared deviation
                    // above about 0.8066667 / 121 ≈ 0.00667.
                    if (local_var_i_j > 0.8066667f)
                    {
                        bmp.Data[i * width + j] = 0;
                    }
                }
            }

            origBmp.Dispose();
        }

        /// <summary>
        /// Blurs the image in place and then produces a binary map. Interior pixels whose 11×11
        /// variance exceeds 0.0085 become 0 (black), and the rest become 255. Finally the frame is
        /// painted white. The blur changes the input even in places that later become part of the
        /// frame.
        /// </summary>
        public static unsafe void UniformDistributionDistance2(GrayImage imageToProcess)
        {
            Blur5x5(imageToProcess);

            var width = imageToProcess.Width;
            var height = imageToProcess.Height;
            var sourceImage = imageToProcess.Clone();
            var sourceImageData = sourceImage.Data;

            for (int i = 5; i < height - 5; ++i)
            {
                for (int j = 5; j < width - 5; ++j)
                {
                    float local_i_j = 0;
                    float local_var_i_j = 0;
                    for (int k = -5; k <= 5; ++k)
                    {
                        for (int l = -5; l <= 5; ++l)
                        {
                            var valKL = (float)sourceImageData[(i + k) * width + j + l] / 255;
                            local_i_j += valKL;
                            local_var_i_j += valKL * valKL;
                        }
                    }
                    local_i_j /= 121;
                    local_var_i_j = local_var_i_j / 121 - local_i_j * local_i_j;
                    // Two-pass variance: the squared deviations are taken from the mean found
                    // above, then divided by 121.
                    float local_var_i_j_2 = 0;
                    for (int k = -5; k <= 5; ++k)
                    {
                        for (int l = -5; l <= 5; ++l)
                        {
                            var tmp = (float)sourceImageData[(i + k) * width + j + l] / 255 - local_i_j;
                            local_var_i_j_2 += tmp * tmp;
                        }
                    }
                    local_var_i_j_2 /= 121;
                    if (local_var_i_j_2 > 0.0085f)
                    {
                        imageToProcess.Data[i * width + j] = 0;
                    }
                    else
                    {
                        imageToProcess.Data[i * width + j] = 255;
                    }
                }

            }

            sourceImage.Dispose();

            // Painting the frame white gives the unprocessed border pixels a defined value.
            for (int i = 0; i < 5; ++i)
            {
                for (int j = 0; j < width; j++)
                {
                    imageToProcess.Data[i * width + j] = 255;
                }
            }

            // Starting at height − 6 paints six bottom rows, one of which the main loop already
            // computed. The right-hand columns are painted the same way below.
            for (int i = height - 5 - 1; i < height; ++i)
            {
                for (int j = 0; j < width; j++)
                {
                    imageToProcess.Data[i * width + j] = 255;
                }
            }

            for (int i = 0; i < height; ++i)
            {
                for (int j = 0; j < 5; j++)
                {
                    imageToProcess.Data[i * width + j] = 255;
                }
            }

            for (int i = 0; i < height; ++i)
            {
                for (int j = width - 5 - 1; j < width; j++)
                {
                    imageToProcess.Data[i * width + j] = 255;
                }
            }
        }

        /// <summary>
        /// Blurs a clone twice and measures the residual r = (original − blurred) / 255, which lies
        /// in −1..1. It returns the mean of r, the variance E[r²] − E[r]², and E[r⁴]. The blurred
        /// clone is handed back through denoisedBmp and is not disposed here. For example, 120
        /// against 100 gives r ≈ 0.078.
        /// </summary>
        public static unsafe void ComputeNoiseStatistics(GrayImage bmp, out float variance, out float expectedValue, out float expectedValue_4, out GrayImage denoisedBmp)
        {
            var width = bmp.Width;
            var height = bmp.Height;

            denoisedBmp = bmp.Clone();
            // The pointer is taken before blurring, but Blur5x5 writes into this same image's
            // Data, so the loop below reads the blurred values.
            var blurredBmpData = denoisedBmp.Data;

            Blur5x5(denoisedBmp);
            Blur5x5(denoisedBmp);
            
            expectedValue = 0;
            variance = 0;
            expectedValue_4 = 0;
            for (int i = 0; i < height; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    var tmp = (float)(bmp.Data[i * width + j] - blurredBmpData[i * width + j]) / 255;
                    var tmp2 = tmp * tmp;
                    expectedValue += tmp;
                    variance += tmp2;
                    expectedValue_4 += tmp2 * tmp2;

                    
                }
            }
            expectedValue /= width*height;
            variance /= width * height;
            variance -= expectedValue * expectedValue;
            expectedValue_4 /= width * height;
        }

        /// <summary>
        /// Replaces each pixel with the maximum of the (2·offset + 1)² window in the clone, so
        /// light areas spread and dark strokes on a white background get thinner. The border,
        /// offset pixels wide, is not changed, and an offset of 0 leaves the image unchanged.
        /// </summary>
        public static unsafe void Erosion(GrayImage bmp, int offset)
        {
            var width = bmp.Width;
            var height = bmp.Height;
           
            var tempImage = bmp.Clone(); //сделаем копию изображения
            byte* tempImageData = tempImage.Data;

            for (int i = offset; i < height - offset; i++)
            {
                for (int j = offset; j < width - offset; j++)
                {
                    byte maxPixel = 0;
                    for (int k = -offset; k <= offset; ++k)
                    {
                        for (int l = -offset; l <= offset; ++l)
                        {
                            if (tempImageData[(i + k) * width + j + l] > maxPixel)
                            {
                                maxPixel = tempImageData[(i + k) * width + j + l];
                            }
                        }
                    }
                       
                    bmp.Data[i * width + j] = maxPixel;
                }
            }
            tempImage.Dispose();
        }

        /// <summary>
        /// Mirror of Erosion: takes the window minimum, so dark regions grow by offset pixels on
        /// each side. The border of the same width is left unchanged.
        /// </summary>
        public static unsafe void Dilation(GrayImage bmp, int offset)
        {
            var width = bmp.Width;
            var height = bmp.Height;

            var tempImage = bmp.Clone(); //сделаем копию изображения
            byte* tempImageData = tempImage.Data;

            for (int i = offset; i < height - offset; i++)
            {
                for (int j = offset; j < width - offset; j++)
                {
                    byte minPixel = 255;
                    for (int k = -offset; k <= offset; ++k)
                    {
                        for (int l = -offset; l <= offset; ++l)
                        {
                            if (tempImageData[(i + k) * width + j + l] < minPixel)
                            {
                                minPixel = tempImageData[(i + k) * width + j + l];
                            }
                        }
                    }

                    bmp.Data[i * width + j] = minPixel;
                }
            }
            tempImage.Dispose();
        }

        //thining algorithm
        //"Покидина Цифровая обработка текстурных изображения, глава -Avalanine сontourlet-transform"
        public static unsafe void CropThinLines(GrayImage imageToProcess)
        {
            // In the 3×3 neighbourhood, each black (0) pixel counts 1, and a centre that is not
            // black counts −9. The pixel ends up black only if the total is at least 4. So a
            // centre that is not black always becomes 255, because 8 − 9 < 4, and a black centre
            // stays black only when it has at least 3 black neighbours. A black pixel on a
            // one-pixel-wide line has 2 such neighbours and is removed.
            var width = imageToProcess.Width;
            var height = imageToProcess.Height;

            var tempImage = imageToProcess.Clone(); //сделаем копию изображения
            byte* tempImageData = tempImage.Data;

            int pixel = 0;

            /* теперь сгруппируем соседние пиксели по три
                * 1 2 3
                * 4 5 6
                * 7 8 9
                * 
                * центральный пиксел будем обрабатывать
                */
            for (int i = 0; i < height; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    //вычислим связность пикселей вокруг центрального
                    pixel = 0;

                    // At an edge the single inside neighbour stands in for the missing one and is
                    // counted twice; width and height must both be at least 2.
                    var x_1 = j == 0 ? 1 : (j - 1);
                    var x1 = j == (width - 1) ? (j - 1) : (j + 1); 

                    var y_1 = i == 0 ? 1 : (i - 1);
                    var y1 = i == (height - 1) ? (i - 1) : (i + 1);

                    pixel += tempImageData[(y_1)*width + x_1] == 0 ? 1 : 0;
                    pixel += tempImageData[(y_1)*width + (j)] == 0 ? 1 : 0;
                    pixel += tempImageData[(y_1)*width + x1] == 0 ? 1 : 0;
                    pixel += tempImageData[(i)*width + x_1] == 0 ? 1 : 0;
                    pixel +=   tempImageData[i * width + j] == 0 ? 1 : -9;
                    pixel += tempImageData[(i)*width + x1] == 0 ? 1 : 0;
                    pixel += tempImageData[(y1)*width + x_1] == 0 ? 1 : 0;
                    pixel += tempImageData[(y1)*width + (j)] == 0 ? 1 : 0;
                    pixel += tempImageData[(y1)*width + x1] == 0 ? 1 : 0;

                    imageToProcess.Data[i * width + j] = pixel < 4 ? (byte)255 : (byte)0;
                }
            }
            tempImage.Dispose();
        }

        /// <summary>
        /// Sums the raw values of the 5×5 neighbourhood, with edges handled as in Blur5x5, and
        /// outputs 255 when the sum exceeds 255 × 15 and 0 otherwise. On a 0/255 image this means
        /// more than 15 of the 25 pixels must be white: 16 gives 4080 &gt; 3825 and yields white.
        /// On a gray image it means a window mean above 153.
        /// </summary>
        public static unsafe void CreateMask(GrayImage imageToProcess)
        {
            var width = imageToProcess.Width;
            var height = imageToProcess.Height;

            var tempImage = imageToProcess.Clone(); //сделаем копию изображения
            byte* tempImageData = tempImage.Data;

            int pixel = 0;


            for (int i = 0; i < height; ++i)
            {
                for (int j = 0; j < width; ++j)
                {
                    pixel = 0;

                    var x_2 = j < 2 ? 2 : j - 2;
                    var x_1 = j == 0 ? 1 : j - 1;
                    var x1 = j == (width - 1) ? (j - 1) : j + 1;
                    var x2 = j >= (width - 2) ? (j - 2) : j + 2;

                    var y_2 = i < 2 ? 2 : i - 2;
                    var y_1 = i == 0 ? 1 : i - 1;
                    var y1 = i == (height - 1) ? (i - 1) : i + 1;
                    var y2 = i >= (height - 2) ? (i - 2) : i + 2;

                    pixel += tempImageData[y_2 * width + x_2];
                    pixel += tempImageData[y_2 * width + x_1];
                    pixel += tempImageData[y_2 * width + j];
                    pixel += tempImageData[y_2 * width + x1];
                    pixel += tempImageData[y_2 * width + x2];

                    pixel += tempImageData[y_1 * width + x_2];
                    pixel += tempImageData[y_1 * width + x_1];
                    pixel += tempImageData[y_1 * width + j];
                    pixel += tempImageData[y_1 * width + x1];
                    pixel += tempImageData[y_1 * width + x2];

                    pixel += tempImageData[i * width + x_2];
                    pixel += tempImageData[i * width + x_1];
                    pixel += tempImageData[i * width + j];
                    pixel += tempImageData[i * width + x1];
                    pixel += tempImageData[i * width + x2];

                    pixel += tempImageData[y1 * width + x_2];
                    pixel += tempImageData[y1 * width + x_1];
                    pixel += tempImageData[y1 * width + j];
                    pixel += tempImageData[y1 * width + x1];
                    pixel += tempImageData[y1 * width + x2];

                    pixel += tempImageData[y2 * width + x_2];
                    pixel += tempImageData[y2 * width + x_1];
                    pixel += tempImageData[y2 * width + j];
                    pixel += tempImageData[y2 * width + x1];
                    pixel += tempImageData[y2 * width + x2];
                    
                    imageToProcess.Data[i * width + j] = pixel > (255 * 15) ? (byte)255 : (byte)0;
                }
            }
            tempImage.Dispose();
        }

        /// <summary>
        /// Saturated per-pixel sum: 0 + 255 gives 255, so with 0/255 images a pixel stays black
        /// only where both inputs are black. The loop size comes from imageToProcess, so mask must
        /// be at least as large.
        /// </summary>
        public static unsafe void And(GrayImage imageToProcess, GrayImage mask)
        {
            var width = imageToProcess.Width;
            var height = imageToProcess.Height;
            for (int i = 0; i < height; ++i)
				for (int j = 0; j < width; ++j)
				{
					var pixel1 = imageToProcess.Data[i * width + j];
					var pixel2 = mask.Data[i * width + j];
					imageToProcess.Data[i * width + j] = Clamp(pixel1 + pixel2);
				}
        }

        /// <summary>
        /// Overload for callers who do not need the number of distinct values.
        /// </summary>
        public static float ComputeImageEntropy(GrayImage imageToProcess)
        {
            int usedAlphabetLetters;
            return ComputeImageEntropy(imageToProcess, out usedAlphabetLetters);
        }

        /// <summary>
        /// Shannon entropy, in bits, of the 256-bin histogram; empty bins are skipped, which treats
        /// 0·log 0 as 0. usedAlphabetLetters counts the non-empty bins. An image that is half 0 and
        /// half 255 gives 1 bit and 2 letters. An image with all 256 values equally often gives 8
        /// bits. An empty image gives NaN and 0.
        /// </summary>
        public static unsafe float ComputeImageEntropy(GrayImage imageToProcess, out int usedAlphabetLetters)
        {
            var width = imageToProcess.Width;
            var height = imageToProcess.Height;
            var alphabet = new double[256];

            for (int i = 0; i < height; ++i)
				for (int j = 0; j < width; ++j)
				{
					var pixel = imageToProcess.Data[i * width + j];
					alphabet[pixel]++;
				}

			double res = 0;
			for (int i = 0; i < 256; ++i)
			{
				double tmp = alphabet[i] / (width * height);
				if (tmp == 0) continue;
				res = res - tmp * Math.Log(tmp, 2);
			}

		    usedAlphabetLetters = 0;
		    for (int i = 0; i < 256; ++i)
		    {
                if (alphabet[i] == 0) continue;
		        usedAlphabetLetters++;
		    }

		    return (float) res;
        }

        //deviation in [0, 1]
        public static unsafe void AddUniformNoiseToImage(GrayImage img, Random rand, float deviation)
        {
            // Adds 2 × 255 × (u − 0.5) × deviation, with u uniform in [0, 1), so the offset lies
            // within ±255 × deviation; the result is truncated toward zero and clamped. With
            // deviation 0.2 and u = 0.9: 2 × 255 × 0.4 × 0.2 = 40.8, which becomes 40.
            var width = img.Width;
            var height = img.Height;
            for (int i = 0; i < height; ++i)
				for (int j = 0; j < width; ++j)
				{
					img.Data[i*width + j] = Clamp(
                        img.Data[i * width + j] + (int)(2 * 255 * ((float)rand.NextDouble() - 0.5f) * deviation)
                    );
				}
        }

        //deviation in [0, 1]
        public static unsafe void AddGaussNoiseToImage(GrayImage img, Random rand, float deviation)
        {
            // deviation is squared into the variance that GetNextNormalRand expects. Each sample
            // is scaled by 255, truncated toward zero and clamped to 0..255.
            var variance = deviation * deviation;
            var width = img.Width;
            var height = img.Height;
            for (int i = 0; i < height; ++i)
                for (int j = 0; j < width; ++j)
                {
                    img.Data[i * width + j] = Clamp(
                        img.Data[i * width + j] + (int)(255 * (float)GetNextNormalRand(rand, variance))
                    );
                }
        }

        //согласно 10_Шумоподавление_алгоритмы_часть1
        //var = 0.006945317993758148;
        public static double GetNextNormalRand(Random rand, double variance)
        {
            // Averages 12 centred uniform values, each in [−0.5, 0.5) and scaled by beta, which by
            // the central limit theorem is roughly bell-shaped and never exceeds ±0.5·beta. Beta
            // grows with the square root of the requested variance, so quadrupling the variance
            // doubles the spread.
            var beta = Math.Sqrt(variance / 0.006945317993758148);
            double r = 0;
            for (int i = 0; i < 12; ++i)
                r += (rand.NextDouble() - 0.5) * beta;

            return r/12;
        }

        /// <summary>
        /// Decides whether an image is noisy from the variance of its flattest region. The 25×25
        /// block with the lowest histogram entropy is chosen, its variance on the 0..1 scale is
        /// measured, and the image is reported as noisy above 0.0025 (a σ of 0.05, about 12.75 gray
        /// levels). variance returns the measured value.
        /// </summary>
        public static unsafe bool DetermineIfImageIsNoised(GrayImage img, out double variance)
        {
            var width = img.Width;
            var height = img.Height;

            var histogram = new float[256];

            //Найдем участок с наименьшей энтропией размера 25х25
            Point minEntropyRegion = Point.Empty;
            // Starting at MaxValue guarantees that the first block is chosen. The strict < test
            // below keeps the earliest block when entropies tie.
            var entropy = double.MaxValue;
            // An image smaller than a block in either dimension is taken whole.
            if (width < 25 || height < 25)
            {
                variance = GetVariance(img);
                return variance > 0.0025;
            }

            // Blocks start every 10 pixels while they still fit; with width 60, columns 0, 10, 20
            // and 30 are tried.
            for (int i = 0; i <= height - 25; i += 10)
                for (int j = 0; j <= width - 25; j += 10)
                {
                    // The histogram is cleared before every block through a native Memset on the
                    // pinned array (256 floats, 1024 bytes).
                    fixed (float* histFixed = histogram)
                        NativeWrapper.Native.Memset(histFixed, 0, 256 * sizeof(float));

                    for (int k = 0; k < 25; ++k)
                        for (int l = 0; l < 25; ++l)
                        {
                            var val = img.Data[(k + i) * width + l + j];
                            histogram[val]++;
                        }
                    var tmpEnt = 0d;
                    for (int k = 0; k < 256; ++k)
                    {
                        // 625 = 25 × 25, so tmp is the share of the block that has value k.
                        var tmp = histogram[k] / (625);
                        if (tmp == 0) continue;
                        tmpEnt -= tmp * Math.Log(tmp, 2);
                    }
                    if (tmpEnt < entropy)
                    {
                        entropy = tmpEnt;
                        minEntropyRegion = new Point(j, i);
                    }
                }

            //Посчитаем дисперсию на участке размера 25х25
            double variance_ = 0;
            double expectedValue_ = 0;
            for (int i = 0; i < 25; ++i)
                for (int j = 0; j < 25; ++j)
                {
                    var val = img.Data[(minEntropyRegion.Y + i) * width + j + minEntropyRegion.X] / (double)255;
                    expectedValue_ += val;
                    variance_ += val * val;
                }
            expectedValue_ /= (625);
            variance_ /= 625;
            variance_ -= expectedValue_ * expectedValue_;
            variance = variance_;

            // The same 0.0025 threshold is applied here as in the small-image case above.
            return variance_ > 0.0025;
        }
    }
}
