/*
 * Turns a glyph image into a fixed-length float vector for a neural network and pairs it with a
 * one-hot target for its character. The image is shrunk to 15x18 gray pixels scaled to -1..1. It
 * is then passed through ImageProcessing.BlackWhite_32b, and the position of the first pixel equal
 * to 0 seen from each side is resampled into four blocks of 16. Two aspect-ratio values close the
 * 336-value vector. The static tables stay null until the static Initialize builds them, and each
 * instance's target length follows the table its constructor receives.
 */
namespace OcrBase {
    using System;
    using System.Linq;
    using System.Drawing.Imaging;
    using System.Drawing;
    using NativeWrapper;

    /// <summary>
    /// Jeden znak trenovaci sady
    /// </summary>
    public class Character {

        /// <summary>
        /// Feature vector fed to the network: 336 values when built from an image, or the array
        /// passed in as it stands.
        /// </summary>
        public float[] Inputs;
        public char c;
        /// <summary>
        /// One-hot target whose length equals the table's CharactersCount, with 1 at the
        /// character's index and 0 elsewhere.
        /// </summary>
        public float[] ExpectedValue;
        /// <summary>
        /// No constructor sets it; Learning.CountError prints it beside each misrecognised
        /// character.
        /// </summary>
        public string Font;
        /// <summary>
        /// Both tables are null until the static Initialize(char[], char[]) builds them.
        /// </summary>
        public static CharactersTable characterTable;
        public static CharactersTable icharacterTable;

        /// <summary>
        /// Initialize with image from disk
        /// </summary>
        public Character(string bmpPath, char c, CharactersTable charTable) {
            // The loaded image is needed only for feature extraction, so it is disposed in finally
            // even if Initialize throws.
            GrayImage bitmap = new GrayImage(bmpPath);
            try {
                Initialize(bitmap, c, charTable);
            }
            finally {
                bitmap.Dispose();
            }
        }

        /// <summary>
        /// bmp is not disposed here; the caller keeps ownership.
        /// </summary>
        public Character(GrayImage bmp, char c, CharactersTable charTable) {
            Initialize(bmp, c, charTable);
        }

        /// <summary>
        /// input becomes Inputs without a copy, so later changes to the array show in this
        /// character.
        /// </summary>
        public Character(float[] input, char c, CharactersTable charTable) {
            Initialize(input, c, charTable);
        }

        /// <summary>
        /// The target is built against charTable, so its length and index follow the table passed.
        /// </summary>
        private void Initialize(GrayImage bmp, char c, CharactersTable charTable) {
            Initialize(GetNeuralNetworkInput336(bmp), c, charTable);
        }

        private void Initialize(float[] inputData, char c, CharactersTable charTable) {
            // A character missing from charTable gives index -1, so the assignment below throws
            // IndexOutOfRangeException; a character listed twice in the table resolves to its
            // first position.
            this.ExpectedValue = new float[charTable.CharactersCount];
            this.c = c;
            this.Inputs = inputData;
            this.ExpectedValue[charTable.GetCharacterIndex(c)] = 1;
        }

        public static void Initialize(char[] characters, char[] icharacters) {
            Character.characterTable = new CharactersTable(characters);
            Character.icharacterTable = new CharactersTable(icharacters);
        }

        /// <summary>
        /// Public entry for feature extraction; returns 336 values: 15*18 pixels, then 64 border
        /// values, then 2 aspect values.
        /// </summary>
        public static float[] GetNeuralNetworkInput336(GrayImage gbmp) {
            return GetNeuralNetworkInput_336_WithAspectRatio_Borders64_15x18(gbmp);
        }

        /// <summary>
        /// Layout: 14*18 = 252 pixel values at 0..251, slots 252 and 253 left at 0, and aspect
        /// values at 254 and 255.
        /// </summary>
        private unsafe static float[] GetNeuralNetworkInput_256_WithAspectRatio_14x18(GrayImage gbmp) {

            byte* stackmem = stackalloc byte[14 * 18];
            MakeSmall(gbmp, 14, 18, stackmem);

            float[] result = new float[256];
            // Maps each byte 0..255 linearly to -1..1: 0 gives -1, 255 gives 1, and 128 gives
            // about 0.004.
            for (int y = 0; y < 18; ++y)
                for (int x = 0; x < 14; ++x)
                    result[x + (14 * y)] = stackmem[x + y * 14] / 127.5f - 1.0f;

            // Each side is divided by the longer side of the original image, e.g. 10x20 gives 0.5
            // and 1.0, so the network still sees the proportions that resizing hides.
            float size = Math.Max(gbmp.Width, gbmp.Height);
            result[result.Length - 2] = gbmp.Width / size;
            result[result.Length - 1] = gbmp.Height / size;
            return result;
        }

        /// <summary>
        /// Same as the 256 layout but 15 pixels wide: 270 pixel values followed directly by the two
        /// aspect values, 272 in all.
        /// </summary>
        private unsafe static float[] GetNeuralNetworkInput_272_WithAspectRatio_15x18(GrayImage gbmp) {

            byte* stackmem = stackalloc byte[15 * 18];
            MakeSmall(gbmp, 15, 18, stackmem);

            float[] result = new float[15 * 18 + 2];
            for (int y = 0; y < 18; ++y)
                for (int x = 0; x < 15; ++x)
                    result[x + (15 * y)] = stackmem[x + y * 15] / 127.5f - 1.0f;

            float size = Math.Max(gbmp.Width, gbmp.Height);
            result[result.Length - 2] = gbmp.Width / size;
            result[result.Length - 1] = gbmp.Height / size;
            return result;
        }

        //nova metoda, pouziva se
        private unsafe static float[] GetNeuralNetworkInput_336_WithAspectRatio_Borders64_15x18(GrayImage gbmp) {
            
            byte* stackmem = stackalloc byte[15 * 18];
            MakeSmall(gbmp, 15, 18, stackmem);

            // Layout: 270 gray pixels at 0..269, 64 border values at 270..333, and aspect values
            // at 334 and 335.
            float[] result = new float[15 * 18 + 64 + 2];
            for (int y = 0; y < 18; ++y)
                for (int x = 0; x < 15; ++x)
                    result[x + (15 * y)] = stackmem[x + y * 15] / 127.5f - 1.0f;
            // MakeSmall has already read gbmp, so the gray pixels above come from the image as it
            // was before BlackWhite_32b; GetBorders then scans gbmp for pixels equal to 0.
            ImageProcessing.BlackWhite_32b(gbmp, 128);
            // fixed pins the managed array so the pointer given to GetBorders, offset by 270
            // floats, stays valid while it writes.
            fixed (float* presult = result) {
                GetBorders(gbmp, presult + 15 * 18);
            }

            float size = Math.Max(gbmp.Width, gbmp.Height);
            result[result.Length - 2] = gbmp.Width / size;
            result[result.Length - 1] = gbmp.Height / size;

            return result;
        }

        /// <summary>
        /// Vytvori obrazek s pozadavanou velikosti. Zachova pomer stran puvodniho obrazku. 
        /// </summary>
        public unsafe static GrayImage MakeSmall(GrayImage b, int width, int height) {
            // Starts all white (255), so the area outside the scaled copy stays background.
            GrayImage result = new GrayImage(width, height);
            result.SetAll(255);

            // One scale for both axes keeps the aspect ratio, and the smaller ratio makes the copy
            // fit. Example: a 30x60 source into 15x18 gives ratio min(0.5, 0.3) = 0.3, a 9x18 copy
            // placed at X = 3, Y = 0.
            float ratio = Math.Min((float)width / b.Width, (float)height / b.Height);
            Rectangle smallBmpPlace = new Rectangle(0, 0, (int)(b.Width * ratio), (int)(b.Height * ratio));
            smallBmpPlace.X = (width - smallBmpPlace.Width) / 2;
            smallBmpPlace.Y = (height - smallBmpPlace.Height) / 2;

            byte* source = b.Data;
            byte* target = result.Data;

            for (int y = smallBmpPlace.Y; y < smallBmpPlace.Y + smallBmpPlace.Height; ++y)
                for (int x = smallBmpPlace.X; x < smallBmpPlace.X + smallBmpPlace.Width; ++x) {
                    // Nearest-neighbour sampling maps each target pixel back by proportion; in the
                    // 30x60 case x = 3 reads source column 0 and x = 11 reads column 30*8/9 = 26.
                    int xx = (int)((float)b.Width * (x - smallBmpPlace.X) / smallBmpPlace.Width);
                    int yy = (int)((float)b.Height * (y - smallBmpPlace.Y) / smallBmpPlace.Height);
                    target[x + y * width] = source[xx + yy * b.Width];
                }
            return result;
        }
       
        private unsafe static void MakeSmall(GrayImage b, int width, int height, byte* stackMem) {
            // stackMem must hold width*height bytes; it is filled white before the native resize
            // writes into it.
            Native.Memset(stackMem, 255, width * height);

            Native.ResizeImage(b.Data, b.Width, b.Height, width, height, stackMem);
        }



        #region Metody na analizu obrazu


        public override string ToString() {
            return c.ToString();
        }

        /// <summary>
        /// For each row, finds the column of the first pixel equal to 0 from the left and maps it
        /// to -1..1 by 2x/(Width-1)-1; with Width 15, x = 0 gives -1, 7 gives 0 and 14 gives 1. A
        /// row with no 0 pixel keeps the default 0, and Width &lt;= 1 gives 0 so the division has a
        /// nonzero divisor.
        /// </summary>
        unsafe private static float[] GetImageBorderLeft(GrayImage gbmp) {
            float[] result = new float[gbmp.Height];
            for (int y = 0; y < gbmp.Height; ++y) {
                if (gbmp.Width <= 1)
                    result[y] = 0.0f;
                else {
                    for (int x = 0; x < gbmp.Width; ++x) {
                        if (gbmp.Data[x + y * gbmp.Width] == 0) {
                            result[y] = 2.0f * x / (gbmp.Width - 1) - 1.0f;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scans each row from the right edge, but the position is still measured from the left, so
        /// a hit in the last column gives 1.
        /// </summary>
        unsafe private static float[] GetImageBorderRight(GrayImage gbmp) {
            float[] result = new float[gbmp.Height];
            for (int y = 0; y < gbmp.Height; ++y) {
                if (gbmp.Width <= 1)
                    result[y] = 0.0f;
                else {
                    for (int x = gbmp.Width - 1; x >= 0; --x) {
                        if (gbmp.Data[x + y * gbmp.Width] == 0) {
                            result[y] = 2.0f * x / (gbmp.Width - 1) - 1.0f;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Works per column rather than per row: the first 0 pixel from the top, mapped to -1..1
        /// over Height, giving Width values.
        /// </summary>
        unsafe private static float[] GetImageBorderTop(GrayImage gbmp) {
            float[] result = new float[gbmp.Width];
            for (int x = 0; x < gbmp.Width; ++x) {
                if (gbmp.Height <= 1)
                    result[x] = 0.0f;
                else {
                    for (int y = 0; y < gbmp.Height; ++y) {
                        if (gbmp.Data[x + y * gbmp.Width] == 0) {
                            result[x] = 2.0f * y / (gbmp.Height - 1) - 1.0f;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Scans each column from the bottom; as with the top scan, a column without a 0 pixel
        /// stays 0.
        /// </summary>
        unsafe private static float[] GetImageBorderBottom(GrayImage gbmp) {
            float[] result = new float[gbmp.Width];
            for (int x = 0; x < gbmp.Width; ++x) {
                if (gbmp.Height <= 1)
                    result[x] = 0.0f;
                else {
                    for (int y = gbmp.Height - 1; y >= 0; --y) {
                        if (gbmp.Data[x + y * gbmp.Width] == 0) {
                            result[x] = 2.0f * y / (gbmp.Height - 1) - 1.0f;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// metoda naplni pole result 64 prvky. vstupni obrazek musi byt cernobily a 'tmava' barva je vzorek kreslici
        /// </summary>
        private unsafe static void GetBorders(GrayImage giBlackWhite, float* result64) {

            // Left and right profiles hold one value per row and top and bottom one per column, so
            // each is resampled to 16 values; the blocks land at offsets 0, 16, 32 and 48.
            float[] left = GetImageBorderLeft(giBlackWhite);
            Interpolate(left, result64, 16);

            float[] right = GetImageBorderRight(giBlackWhite);
            Interpolate(right, result64 + 16, 16);

            float[] top = GetImageBorderTop(giBlackWhite);
            Interpolate(top, result64 + 16 * 2, 16);

            float[] bottom = GetImageBorderBottom(giBlackWhite);
            Interpolate(bottom, result64 + 16 * 3, 16);
        }

        unsafe private static void Interpolate(float[] data, float* result, int newSize) {

            float[] res = null;
            // Longer inputs are averaged down and shorter ones repeated up; equal length goes to
            // Downsample, where vh is 1 and each value passes through unchanged.
            if (newSize > data.Length) {
                res = Oversample(data, newSize);
            }
            else {
                res = Downsample(data, newSize);
            }

            // result must have room for newSize floats.
            for (int i = 0; i < newSize; ++i)
                *(result + i) = res[i];
        }

        /// <summary>
        /// Box averaging: output bin k covers the input span [k*vh, (k+1)*vh). A sample cut by a
        /// bin edge is split between both bins by fraction, and the sums are divided by vh.
        /// </summary>
        private static float[] Downsample(float[] data, int newSize) {

            float[] res = new float[newSize];

            float vh = ((float)data.Length) / (float)newSize;
            // samplesLeft counts samples up to the one that straddles the bin end, and fraction is
            // that sample's share in the current bin. Example: 40 values into 16 gives vh = 2.5,
            // samplesLeft 3, fraction 0.5; bin 0 gets d0, d1 and 0.5*d2, bin 1 gets 0.5*d2, d3 and
            // d4, and bin 0 ends as (d0 + d1 + 0.5*d2) / 2.5.
            int samplesLeft = (int)vh + 1;
            float fraction = vh + 1 - samplesLeft;

            for (int i = 0; i < data.Length; ++i) {
                int bin = (int)(i / vh);
                samplesLeft--;
                // A bin that starts on a sample boundary has (int)vh whole samples, then one that
                // straddles its end.
                if (samplesLeft == 0 && fraction == 0) {
                    samplesLeft = (int)vh;
                    fraction = vh - (int)vh;
                }

                if (samplesLeft >= 1) {
                    res[bin] += data[i];
                }
                else {
                    res[bin] += fraction * data[i];
                    // Keeps the split from writing past the last bin.
                    if (bin < res.Length - 1) {
                        res[bin + 1] += (1 - fraction) * data[i];
                    }

                    // The next bin ends at (bin + 2) * vh: the sample there straddles it.
                    float edge = (bin + 2) * vh;
                    samplesLeft = (int)edge - i;
                    fraction = edge - (int)edge;
                }
            }

            for (int i = 0; i < newSize; ++i)
                res[i] /= vh;

            return res;
        }

        private static float[] Oversample(float[] data, int newSize) {
            float[] res = new float[newSize];
            // Output i takes input floor(i*f); 10 values into 16 gives f = 0.625, so i = 15 reads
            // index 9 and some values repeat.
            float f = ((float)data.Length) / newSize;
            for (int i = 0; i < newSize; ++i) {
                int ind = (int)(i * f);
                res[i] = data[ind];
            }
            return res;
        }
        #endregion
    }
}
