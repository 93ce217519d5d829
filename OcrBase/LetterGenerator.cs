namespace OcrBase {
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Renders the characters of one set (font, size and variant) black on white, for learning.
    /// </summary>
    public class LetterGenerator : IDisposable {

        /// <summary>
        /// Relative to the working directory, as LearningForm reads it: folder\sets.txt lists the
        /// sets, and folder\set\characters.txt names each set's .bmp files.
        /// </summary>
        private const string DATA_PATH = @"NeuralNetworkData\";

        /// <summary>
        /// Pixels darker than this are ink when a glyph is cropped.
        /// </summary>
        private const byte INK_LEVEL = 128;

        private readonly Font font;
        private readonly Bitmap surface;
        private readonly Graphics graphics;
        private readonly PointF origin;
        private readonly bool crop;
        private readonly string setName;

        /// <summary>
        /// Size is in pixels; crop cuts each glyph to its ink, since the features use the glyph's
        /// aspect ratio.
        /// </summary>
        public LetterGenerator(string fontName, int size, bool antialiased, bool italic, bool crop) {
            font = new Font(fontName, size, italic ? FontStyle.Italic : FontStyle.Regular, GraphicsUnit.Pixel);
            surface = new Bitmap(2 * size, 2 * size, PixelFormat.Format24bppRgb);
            graphics = Graphics.FromImage(surface);
            graphics.TextRenderingHint = antialiased ? TextRenderingHint.AntiAlias : TextRenderingHint.SingleBitPerPixelGridFit;
            origin = new PointF(size / 2, size / 4);
            this.crop = crop;
            setName = fontName + " " + size + (antialiased ? " antialiased" : "") + (italic ? " italic" : "");
        }

        public static char[] GetCharactersAll() {
            return "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();
        }

        /// <summary>
        /// Look-alikes of I that the main network confuses and a second network tells apart.
        /// </summary>
        public static char[] GetICharacters() {
            return new[] { 'I', 'l', '1' };
        }

        /// <summary>
        /// Builds the characters in memory against table, each with Font set to this set's name;
        /// nothing is written under path.
        /// </summary>
        public Character[] GenerateNeuralNetworkInputData(string path, char[] characters, CharactersTable table) {
            var result = new Character[characters.Length];
            for (int i = 0; i < characters.Length; ++i) {
                GrayImage image = Render(characters[i]);
                result[i] = new Character(image, characters[i], table) { Font = setName };
                image.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Saves each glyph as folder\set\code.bmp; with writeList also the set's character list.
        /// </summary>
        public void GenerateImages(string folder, bool writeList, char[] characters) {
            foreach (char c in characters) {
                string file = CreateFolderOf(DATA_PATH + folder + @"\" + setName + @"\" + (int)c + ".bmp");
                GrayImage image = Render(c);
                image.Save(file, ImageFormat.Bmp);
                image.Dispose();
            }

            if (writeList)
                GenerateCharacterLists(folder, characters);
        }

        /// <summary>
        /// Writes the set's characters.txt, a "character code" line each, and appends the set to
        /// folder\sets.txt.
        /// </summary>
        public void GenerateCharacterLists(string folder, char[] characters) {
            string list = CreateFolderOf(DATA_PATH + folder + @"\" + setName + @"\characters.txt");
            File.WriteAllLines(list, characters.Select(c => c + " " + (int)c));
            File.AppendAllText(DATA_PATH + folder + @"\sets.txt", setName + Environment.NewLine);
        }

        /// <summary>
        /// Where a backslash is part of a file name, as under Mono, the folder is the working
        /// directory.
        /// </summary>
        private static string CreateFolderOf(string path) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            return path;
        }

        private unsafe GrayImage Render(char c) {
            graphics.Clear(Color.White);
            graphics.DrawString(c.ToString(), font, Brushes.Black, origin);
            GrayImage image = new GrayImage(surface);
            if (!crop)
                return image;

            int left = image.Width, top = image.Height, right = -1, bottom = -1;
            for (int y = 0; y < image.Height; ++y)
                for (int x = 0; x < image.Width; ++x)
                    if (image.Data[x + y * image.Width] < INK_LEVEL) {
                        left = Math.Min(left, x);
                        right = Math.Max(right, x);
                        top = Math.Min(top, y);
                        bottom = Math.Max(bottom, y);
                    }

            // A glyph that the font lacks draws nothing and is kept whole.
            if (right < 0)
                return image;

            GrayImage cropped = image.Clone(new Rectangle(left, top, right - left + 1, bottom - top + 1));
            image.Dispose();
            return cropped;
        }

        public void Dispose() {
            graphics.Dispose();
            surface.Dispose();
            font.Dispose();
        }
    }
}
