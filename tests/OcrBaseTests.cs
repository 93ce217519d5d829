/*
 * Tests OcrBase with small hand-built images: GrayImage loading, saving and cropping, the inputs
 * and targets a Character derives, the image filters, LetterGenerator's in-memory and on-disk
 * output, the stop callback of Learning.Learn and routing in NeuralNetworkTreeNode. The
 * constructor registers the same two character sets as MainForm before each test, and the
 * character tests use both tables.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using NeuralNetwork;
using NeuralNetwork.CWrapped;
using OcrBase;
using Xunit;

namespace Tests
{
    public unsafe class OcrBaseTests
    {
        public OcrBaseTests()
        {
            Character.Initialize(LetterGenerator.GetCharactersAll(), LetterGenerator.GetICharacters());
        }

        static GrayImage Image(int width, params byte[] pixels)
        {
            // Height is the pixel count over width; pixels fill the rows in order.
            var image = new GrayImage(width, pixels.Length / width);
            for (int i = 0; i < pixels.Length; i++)
                image.Data[i] = pixels[i];
            return image;
        }

        static byte[] Pixels(GrayImage image)
        {
            var pixels = new byte[image.Width * image.Height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = image.Data[i];
            return pixels;
        }

        [Fact]
        public void GrayImageLoadsSavesAndCrops()
        {
            // Width 5 pads the 24bpp rows; 127 and 254 are grey levels that truncation used to lose.
            var image = Image(5, 0, 23, 46, 57, 59, 92, 114, 118, 127, 184, 205, 223, 228, 254, 255);
            string bmp = Path.GetTempFileName();
            image.Save(bmp, ImageFormat.Bmp);
            // Saving and reading back must keep every grey level, row padding included.
            Assert.Equal(Pixels(image), Pixels(new GrayImage(bmp)));

            var argb = new Bitmap(2, 1, PixelFormat.Format32bppArgb);
            argb.SetPixel(0, 0, Color.FromArgb(200, 100, 50));
            argb.SetPixel(1, 0, Color.White);
            string png = Path.GetTempFileName();
            argb.Save(png, ImageFormat.Png);
            Assert.Equal(new byte[] { 124, 255 }, Pixels(new GrayImage(png)));

            // An 8bpp indexed bitmap is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => new GrayImage(new Bitmap(2, 2, PixelFormat.Format8bppIndexed)));

            // Rows of two: (255,255), (0,255), (255,255), (255,10), (255,255); only the outer rows
            // without a pixel below 128 go, so the white middle row stays.
            var rows = Image(2, 255, 255, 0, 255, 255, 255, 255, 10, 255, 255).CropHorizontalWhiteBorders(128);
            Assert.Equal(new byte[] { 0, 255, 255, 255, 255, 10 }, Pixels(rows));
        }

        [Fact]
        public void CharacterInputsAndTargets()
        {
            // 30x60, left half black: fitted into 15x18 it is 9 pixels wide from x = 3.
            var image = new GrayImage(30, 60);
            image.SetAll(255);
            for (int y = 0; y < 60; y++)
                for (int x = 0; x < 15; x++)
                    image.Data[x + y * 30] = 0;

            var character = new Character(image, 'l', Character.icharacterTable);
            float[] inputs = character.Inputs;
            Assert.Equal(336, inputs.Length);
            Assert.Equal(new float[] { 1, -1, -1, -1, -1, -1, 1 }, inputs.Skip(2).Take(7));
            // Borders: left ink at x = 0 (-1), right at x = 14, top at y = 0 for the left columns
            // only. 60 rows and 30 columns go into 16 bins each, split where a row straddles two.
            Assert.All(inputs.Skip(270).Take(16), v => Assert.Equal(-1, v, 4));
            // Right ink at x = 14 of 0..29 scales to 2 * 14 / 29 - 1, about -0.034.
            Assert.All(inputs.Skip(286).Take(16), v => Assert.Equal(2f * 14 / 29 - 1, v, 4));
            // 30 columns over 16 bins is 1.875 a bin, so bins 0 to 7 end exactly at x = 15 and
            // hold only inked columns.
            Assert.All(inputs.Skip(302).Take(8), v => Assert.Equal(-1, v, 4));
            Assert.All(inputs.Skip(310).Take(8), v => Assert.Equal(0, v, 4));
            // For this 30 x 60 image the last two inputs equal 30 / 60 and 60 / 60.
            Assert.Equal(new float[] { 0.5f, 1 }, inputs.Skip(334));
            Assert.Equal(new float[] { 0, 1, 0 }, character.ExpectedValue);

            var main = new Character(inputs, 'l', Character.characterTable);
            // The main table holds 10 digits and 26 letters in each case, 62 in all.
            Assert.Equal(62, main.ExpectedValue.Length);
            Assert.Equal(1, main.ExpectedValue[Array.IndexOf(LetterGenerator.GetCharactersAll(), 'l')]);
            // A character outside the table makes the constructor throw.
            Assert.Throws<IndexOutOfRangeException>(() => new Character(inputs, '#', Character.characterTable));
        }

        [Fact]
        public void FiltersGiveKnownResults()
        {
            var image = Image(3, 10, 128, 200);
            ImageProcessing.BlackWhite_32b(image, 128);
            // At threshold 128, 10 turns black and both 128 and 200 turn white.
            Assert.Equal(new byte[] { 0, 255, 255 }, Pixels(image));

            image = Image(3, 0, 128, 255);
            ImageProcessing.Square(image);
            // Square maps p to p * p / 255: 128 * 128 = 16384, and 16384 / 255 = 64 after
            // truncation.
            Assert.Equal(new byte[] { 0, 64, 255 }, Pixels(image));

            image = new GrayImage(5, 5);
            image.SetAll(100);
            ImageProcessing.Blur5x5(image);
            // A flat image stays flat under the blur.
            Assert.All(Pixels(image), p => Assert.Equal(100, p));

            image.SetAll(255);
            image.Data[12] = 0;
            // Index 12 is the centre (2, 2) of the 5 x 5 image; dilation by 1 must blacken the 3 x
            // 3 block around it, and index 6 is that block's corner (1, 1).
            ImageProcessing.Dilation(image, 1);
            Assert.Equal(9, Pixels(image).Count(p => p == 0));
            Assert.Equal(0, image.Data[6]);

            image = new GrayImage(4, 4);
            image.SetAll(255);
            NonLocalDenoising.Denoise(image);
            // A flat white image stays white.
            Assert.All(Pixels(image), p => Assert.Equal(255, p));
            image.Data[5] = 0;
            NonLocalDenoising.Denoise(image);
            // Index 5 is (1, 1); a lone black pixel must come out grey, neither 0 nor 255.
            Assert.InRange(image.Data[5], 1, 254);

            // Edges come out dark whichever way the brightness changes.
            image = Image(4, 0, 0, 255, 255, 0, 0, 255, 255, 0, 0, 255, 255);
            ImageProcessing.EdgeDetection(image);
            // Columns 0 and 1 are black and 2 and 3 white, so in row 1 the two columns on either
            // side of the edge turn dark.
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, Pixels(image).Skip(4).Take(4));

            // A pixel below its window's mean less one deviation turns black, in a dark area of a
            // bright image too; the others are doubled.
            image = new GrayImage(54, 27);
            for (int i = 0; i < 54 * 27; i++)
                image.Data[i] = (byte)(i % 54 < 27 ? 255 : 60);
            image.Data[40 + 13 * 54] = 20;
            ImageProcessing.Crop2(image);
            Assert.Equal(0, image.Data[40 + 13 * 54]);
            // Its neighbour, at 60, comes out as 120.
            Assert.Equal(120, image.Data[39 + 13 * 54]);

            // The flat block at x = 20 is the last one that fits, and the quietest.
            image = new GrayImage(45, 25);
            for (int i = 0; i < 45 * 25; i++)
                image.Data[i] = (byte)(i % 45 >= 20 ? 128 : (i % 45 + i / 45) % 2 * 255);
            double variance;
            Assert.False(ImageProcessing.DetermineIfImageIsNoised(image, out variance));
            Assert.Equal(0, variance, 4);

            // An image smaller than a block is taken whole.
            image = new GrayImage(20, 20);
            image.SetAll(128);
            Assert.False(ImageProcessing.DetermineIfImageIsNoised(image, out variance));
            Assert.Equal(0, variance, 4);
        }

        static void DeleteGeneratorTestFiles()
        {
            // Matches only files whose names hold the whole backslash path, as they are made where
            // a backslash is part of a file name.
            foreach (var file in Directory.GetFiles(".", "NeuralNetworkData*GeneratorTest*"))
                File.Delete(file);
        }

        [Fact]
        public void LetterGeneratorMakesCharactersAndFiles()
        {
            // sets.txt is appended to on each run, so earlier files are removed for sets.Single
            // below to hold.
            DeleteGeneratorTestFiles();
            Character[] characters;
            using (var generator = new LetterGenerator("Arial", 20, true, false, true))
            {
                // The path argument is not used by this method.
                characters = generator.GenerateNeuralNetworkInputData("unused", LetterGenerator.GetICharacters(), Character.icharacterTable);
                generator.GenerateImages("GeneratorTest", true, LetterGenerator.GetICharacters());
            }

            Assert.Equal(LetterGenerator.GetICharacters(), characters.Select(c => c.c));
            Assert.All(LetterGenerator.GetICharacters(), c => Assert.Contains(c, LetterGenerator.GetCharactersAll()));
            Assert.Equal(new float[] { 0, 0, 1 }, characters[2].ExpectedValue);
            Assert.Equal("Arial 20 antialiased", characters[0].Font);
            // Cropped to the glyph, the I is tall and thin.
            Assert.Equal(1f, characters[0].Inputs[335]);
            Assert.InRange(characters[0].Inputs[334], 0.01f, 0.3f);

            // Read back as btnLearnI reads them.
            const string data = @"NeuralNetworkData\GeneratorTest\";
            var sets = File.ReadAllLines(data + "sets.txt");
            var lines = File.ReadAllLines(data + sets.Single() + @"\characters.txt");
            Assert.Equal(3, lines.Length);
            foreach (var line in lines)
            {
                // parts[0] is the character and parts[1] its code, which names the .bmp file.
                var parts = line.Split(' ');
                var image = new GrayImage(data + sets[0] + @"\" + parts[1] + ".bmp");
                var read = new Character(image, parts[0][0], Character.icharacterTable);
                // An image saved and loaded again must give the same inputs as the one made in
                // memory.
                Assert.Equal(characters.Single(c => c.c == read.c).Inputs, read.Inputs);
            }
            DeleteGeneratorTestFiles();
        }

        [Fact]
        public void LearningStopsWhenDoneAndErrorFalls()
        {
            var characters = new[] { 20, 28 }.SelectMany(size =>
            {
                using (var generator = new LetterGenerator("Times New Roman", size, true, false, true))
                    return generator.GenerateNeuralNetworkInputData("unused", LetterGenerator.GetICharacters(), Character.icharacterTable);
            }).ToArray();

            using (var network = new CNeuronNetwork(NeuralNetworkTests.SaveToTemp(new NeuronNetwork(0.1f, 0.3f, 336, 20, 3))))
            {
                int before = Learning.CountError(network, characters, Character.icharacterTable);
                int cycles = 0;
                // Done at 2000 callback calls or when CountError reaches 0; the range check below
                // needs the second case.
                Learning.Learn(network, characters, (ref bool done) => done = ++cycles == 2000 || Learning.CountError(network, characters, Character.icharacterTable) == 0, Character.icharacterTable);

                Assert.InRange(cycles, 1, 1999);
                Assert.True(before > 0);

                int stoppedAt = cycles;
                Learning.Learn(network, characters, (ref bool done) => done = ++cycles > 0, Character.icharacterTable);
                // A callback that sets done on its first call must be called exactly once.
                Assert.Equal(stoppedAt + 1, cycles);
            }
        }

        [Fact]
        public void TreeRoutesBranchedIndexToChild()
        {
            var input = new float[] { 1, 0, 1, 0 };
            var parent = new NeuronNetwork(0.1f, 0.3f, 4, 3);
            var child = new NeuronNetwork(0.1f, 0.3f, 4, 2);
            var root = new NeuralNetworkTreeNode("root", parent, null, new CharactersTable("abc".ToCharArray()), null, false, null);

            parent.Process(input);
            int top = Array.IndexOf(parent.OutputValues, parent.OutputValues.Max());
            // With no children the root gives the letter at the parent's highest output.
            Assert.Equal("abc"[top], root.Process(input).RecognizedLetter);

            // A child with 5 inputs where the parent takes 4 is refused, and so is index 3, past
            // the parent's three outputs.
            Assert.Throws<ArgumentException>(() => root.AddChildNetwork("wide", top, new NeuronNetwork(0.1f, 0.3f, 5, 2), null, null, null, false, null));
            Assert.Throws<ArgumentException>(() => root.AddChildNetwork("past", 3, child, null, null, null, false, null));

            var tree = new NeuralNetworkTreeNode("root", parent, null, new CharactersTable("abc".ToCharArray()), null, false, null);
            tree.AddChildNetwork("child", top, child, null, new CharactersTable("yz".ToCharArray()), null, false, null);
            var result = tree.Process(input);
            // With a child on the top index, the result carries the child's highest output and its
            // letter from "yz".
            Assert.Equal(child.OutputValues.Max(), result.Probability);
            Assert.Equal("yz"[Array.IndexOf(child.OutputValues, result.Probability)], result.RecognizedLetter);
        }
    }
}
