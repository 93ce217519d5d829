/*
 * Trains two networks passed in by the caller: network on characters labelled by
 * Character.characterTable, and inetwork on the i subset labelled by Character.icharacterTable.
 * Each learn handler fills the characters field, either from bitmap sets listed in a sets.txt on
 * disk or by rendering fonts in memory. It then calls Learning.Learn with CycleDone or iCycleDone
 * as the per-cycle callback. Those callbacks share stopLearning, cycleDone and saveIndex, so the
 * Stop button ends whichever run is active and saved file numbers keep rising across runs.
 * WriteLine pumps the message queue, which lets clicks be handled while a learn handler is still
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using NeuralNetwork.CWrapped;
using OcrBase;

namespace OcrDocument
{
    public partial class LearningForm : Form
    {
        /// <summary>
        /// Relative to the working directory; the trailing backslash lets set folder and file names
        /// be appended directly, as in DATA_PATH + "sets.txt".
        /// </summary>
        private const string DATA_PATH = @"NeuralNetworkData\Characters\";
        private const string iDATA_PATH = @"NeuralNetworkData\iCharacters\";

        /// <summary>
        /// Used with characterTable and saved as networkN.net, while inetwork is used with
        /// icharacterTable and saved as inetworkN.net; both are handed in through the constructor.
        /// </summary>
        private readonly CNeuronNetwork network;
        private readonly CNeuronNetwork inetwork;

        /// <summary>
        /// Training set of the current run. CountError in both callbacks reads it, so each handler
        /// assigns it before calling Learn.
        /// </summary>
        private Character[] characters;
        /// <summary>
        /// Set by btnStop_Click, then read and cleared by the next cycle callback.
        /// </summary>
        private bool stopLearning;
        /// <summary>
        /// cycleDone counts finished cycles and saveIndex numbers saved files; neither is reset, so
        /// a second run continues from, say, network3.net rather than network0.net.
        /// </summary>
        private int cycleDone, saveIndex;

        public LearningForm(CNeuronNetwork network, CNeuronNetwork inetwork)
        {
            InitializeComponent();
            this.network = network;
            this.inetwork = inetwork;
        }

        //Odaberi putanju
        private void btnPath_Click(object sender, EventArgs e)
        {
            var dlg = new FolderBrowserDialog();

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The chosen folder is read later by the cycle callbacks when they build save file
                // names.
                txtPath.Text = dlg.SelectedPath;
            }

            dlg.Dispose();
        }

        //HAJDE UČI
        private void btnLearn_Click(object sender, EventArgs e)
        {
            //Učitaj set slova
            WriteLine("Loading characters...");
            // Each line of sets.txt names a set folder under DATA_PATH that holds a characters.txt
            // and the bitmaps it lists.
            var sets = System.IO.File.ReadAllLines(DATA_PATH + @"sets.txt");
            var charList = new List<Character>();

            for (var i = 0; i < sets.Length; i++)
            {
                // Opened outside the try, so a missing characters.txt throws before the finally
                // runs; once it is open, the finally closes it even when a bitmap fails to load.
                var reader = new System.IO.StreamReader(DATA_PATH + sets[i] + @"\characters.txt");
                var set = sets[i];
                string line;

                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Lines have the form "label file": the first char of the first token is
                        // the label, and the second token is the bitmap name without .bmp, so "A
                        // A_01" loads A_01.bmp as 'A'. An empty line or one without a space
                        // throws.
                        var lineParts = line.Split(' ');

                        var image = new GrayImage(DATA_PATH + set + @"\" + lineParts[1] + @".bmp");
                        // Font records the set folder name; the image is disposed right after the
                        // Character is built from it.
                        charList.Add(new Character(image, lineParts[0][0], Character.characterTable) { Font = set });
                        image.Dispose();
                    }
                }
                finally
                {
                    reader.Close();
                }
            }

            //Učenje
            WriteLine("Starting learning...");
            // Assigned before Learn because CycleDone measures the error on this array after every
            // cycle.
            characters = charList.ToArray();
            charList = null;    //Move slava
            // Called directly from the click handler, so this handler does not return until Learn
            // does.
            Learning.Learn(network, characters, CycleDone, Character.characterTable);
        }

        //Fukcija koja se zove nakon svakog ciklusa učenja
        private void CycleDone(ref bool done)
        {
            // The flag is cleared once a cycle has taken it, so a Stop click ends one run only.
            done = stopLearning;
            stopLearning = false;

            // Computed every cycle, unlike iCycleDone, which computes the error only when it
            // saves.
            var error = Learning.CountError(network, characters, Character.characterTable);

            // Written every cycle with the index the next save will use, whether or not a save
            // follows.
            WriteLine(string.Format("Saving network{0}.net with error {1}", saveIndex, error));
            cycleDone++;
            // numFreq.Value is the divisor and must be nonzero. With numFreq = 3, cycles 3, 6 and
            // 9 write network0.net, network1.net and network2.net into the txtPath folder.
            if (cycleDone % numFreq.Value == 0)
            {
                network.SaveToFile(txtPath.Text + @"\network" + saveIndex + ".net");
                saveIndex++;
            }
        }
        
        //Fukcija koja se zove nakon svakog ciklusa učenja
        private void iCycleDone(ref bool done)
        {
            done = stopLearning;
            stopLearning = false;

            // The pre-increment gives the same schedule as CycleDone: with numFreq = 2, cycles 2
            // and 4 save inetwork0.net and inetwork1.net.
            if (++cycleDone % numFreq.Value == 0)
            {
                // The error is measured against the i table and reported only for cycles that
                // save.
                var error = Learning.CountError(inetwork, characters, Character.icharacterTable);
                inetwork.SaveToFile(txtPath.Text + @"\inetwork" + saveIndex + ".net");
                WriteLine(string.Format("Saving inetwork{0}.net with error {1}", saveIndex, error));
                saveIndex++;
            }
        }

        private void btnBoom_Click(object sender, EventArgs e)
        {
            // Acts on network only; inetwork is left unchanged.
            network.BOOM();
            WriteLine("BOOM");
        }

        //Spremi ne čekajući kraj ciklusa
        private void btnSaveNetwork_Click(object sender, EventArgs e)
        {
            // Fixed names relative to the working directory, matching Program.NetworkPath and
            // Program.INetworkPath; each click overwrites the previous files and ignores txtPath.
            network.SaveToFile("network.net");
            inetwork.SaveToFile("inetwork.net");
            WriteLine("Manual save.");
        }

        //Promjena stopinca učenja
        private void numLearnStep_ValueChanged(object sender, EventArgs e)
        {
            // Both networks share one step. The designer attaches this handler after it sets the
            // initial 0.1, so the networks keep their own step until the control is changed.
            network.LearningStep = (float)numLearnStep.Value;
            inetwork.LearningStep = (float)numLearnStep.Value;
        }

        //prozoriči korisniku da je nešto napravljeno (learning w/e)
        private void WriteLine(string s)
        {
            // Appending to Text rebuilds the whole log string on every call.
            textBox1.Text += s + Environment.NewLine;
            // Pumps pending messages so the text repaints and clicks such as Stop are processed
            // while the calling handler keeps running.
            Application.DoEvents();

            // Moving the caret to the end and scrolling keeps the newest line visible.
            textBox1.SelectionStart = textBox1.Text.Length;
            textBox1.ScrollToCaret();
        }

        //De onda prestani učit
        private void btnStop_Click(object sender, EventArgs e)
        {
            // Takes effect only at the next cycle callback, and only once WriteLine or another
            // DoEvents call lets this click be processed.
            stopLearning = true;
        }

        //Generiraj liste slova za slova
        private void btnGenerateCharacterLists_Click(object sender, EventArgs e)
        {
            // Only the i sets.txt is generated here, so only it is removed before the sets are
            // appended to it; a run that fails leaves no i sets list behind.
            if (System.IO.File.Exists(iDATA_PATH + @"sets.txt"))
            {
                System.IO.File.Delete(iDATA_PATH + @"sets.txt");
            }

            var fonts = new[] 
            {
                "Palatino Linotype", "Pescadero", "Raavi", "Rod", 
                "Trebuchet", "Tunga", "Vani", "Vrinda"
            };
            
            // i runs 20, 28 and 36, so each of the 8 fonts is generated at three sizes, once plain
            // and once antialiased: 48 generator runs.
            for (var i = 20; i < 40; i += 8)
            {
                //Za svaki font
                LetterGenerator g;

                foreach (var font in fonts)
                {
                    //Bez
                    WriteLine(@"Generating " + font + " i character list (" + i + ")...");
                    // Each generator is disposed before the next one is created, so only one is
                    // alive at a time.
                    g = new LetterGenerator(font, i, false, false, true);
                    g.GenerateCharacterLists(@"iCharacters", LetterGenerator.GetICharacters());
                    g.Dispose();

                    WriteLine(@"Generating " + font + " i character list (antialiased) (" + i + ")...");
                    g = new LetterGenerator(font, i, true, false, true);
                    g.GenerateCharacterLists(@"iCharacters", LetterGenerator.GetICharacters());
                    g.Dispose();
                }
            }
        }

        //Generiraj slik aka slova
        private void btnGenerateCharacterImages_Click(object sender, EventArgs e)
        {      
            // Deletes the same i sets.txt as btnGenerateCharacterLists_Click does.
            if (System.IO.File.Exists(iDATA_PATH + @"sets.txt"))
            {
                System.IO.File.Delete(iDATA_PATH + @"sets.txt");
            }

            var fonts = new[] 
            {
                "xxxCastle T OT"
            };
            
            // Same size schedule of 20, 28 and 36 with one font, so six GenerateImages runs.
            for (var i = 20; i < 40; i += 8)
            {
                //Za svaki font
                LetterGenerator g;

                foreach (var font in fonts)
                {
                    //Bez
                    WriteLine(@"Generating " + font + " i letters (" + i + ")...");
                    g = new LetterGenerator(font, i, false, false, true);
                    g.GenerateImages(@"iCharacters", true, LetterGenerator.GetICharacters());
                    g.Dispose();

                    WriteLine(@"Generating " + font + " i letters (antialiased) (" + i + ")...");
                    g = new LetterGenerator(font, i, true, false, true);
                    g.GenerateImages(@"iCharacters", true, LetterGenerator.GetICharacters());
                    g.Dispose();
                }
            }
        }

        private void btnLearnI_Click(object sender, EventArgs e)
        {
            //Učitaj set slova
            WriteLine("Loading I characters...");
            var sets = System.IO.File.ReadAllLines(iDATA_PATH + @"sets.txt");
            var charList = new List<Character>();
            // Used as a filter: only lines whose label is among these characters are loaded, so
            // the i sets may hold other characters too.
            var icharacters = LetterGenerator.GetICharacters();

            for (var i = 0; i < sets.Length; i++)
            {
                var reader = new System.IO.StreamReader(iDATA_PATH + sets[i] + @"\characters.txt");
                var set = sets[i];
                string line;

                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        var lineParts = line.Split(' ');

                        if (icharacters.Contains(lineParts[0][0]))
                        {
                            var image = new GrayImage(iDATA_PATH + set + @"\" + lineParts[1] + @".bmp");
                            // Unlike btnLearn_Click, Font is not set on these characters.
                            charList.Add(new Character(image, lineParts[0][0], Character.icharacterTable));
                            image.Dispose();
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }
            }

            //Učenje
            WriteLine("Starting learning I characters...");
            // Replaces the shared training set, which iCycleDone reads when it measures error.
            characters = charList.ToArray();
            charList = null;    //Move slava
            Learning.Learn(inetwork, characters, iCycleDone, Character.icharacterTable);
        }

        //HAJDEDE UČiMO
        private void btnLearnInMemory_Click(object sender, EventArgs e)
        {
            WriteLine("Loading characters...");
            var characterList = new List<Character>();

            var fonts = new[]
            {
                "Arial", "Times New Roman"
            };

            // The lambda fills characterList, which is read as soon as ShowDialog returns, so the
            // generation must be complete by then.
            var pbf = new ProgressBarForm("Generating letters", "Initializing...", (setProgress, setStatus) =>
            {
                for (var i = 0; i < fonts.Length; i++)
                {
                    // size 0, 1 and 2 map to point sizes 20, 28 and 36; each runs the four flag
                    // combinations below, so two fonts give 24 generator runs.
                    for (var size = 0; size < 3; size++)
                    {
                        setStatus(string.Format("{0} - size {1}...", fonts[i], 20 + 8*size));
                        // Integer percent. With 2 fonts, i = 1 and size = 1 give 400 / 6 = 66.
                        setProgress(100*(i*3+size)/(3*fonts.Length));

                        LetterGenerator g;

                        g = new LetterGenerator(fonts[i], 20 + 8*size, false, false, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(DATA_PATH, LetterGenerator.GetCharactersAll(), Character.characterTable));
                        g.Dispose();

                        //Normalno antialiaseano
                        g = new LetterGenerator(fonts[i], 20 + 8*size, true, false, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(DATA_PATH, LetterGenerator.GetCharactersAll(), Character.characterTable));
                        g.Dispose();

                        //Italic
                        g = new LetterGenerator(fonts[i], 20 + 8*size, false, true, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(DATA_PATH, LetterGenerator.GetCharactersAll(), Character.characterTable));
                        g.Dispose();

                        //Italic antialiaseano 
                        g = new LetterGenerator(fonts[i], 20 + 8*size, true, true, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(DATA_PATH, LetterGenerator.GetCharactersAll(), Character.characterTable));
                        g.Dispose();
                    }
                }
            });
            pbf.ShowDialog();
            //Učenje
            WriteLine("Starting learning...");
            characters = characterList.ToArray();
            characterList = null;    //Move slava

            // The polling thread only reads progressBarValue, which Learn writes through the ref
            // argument. The flag is set before Start so the loop does not exit at once.
            var th = new System.Threading.Thread(StartProgressBarUpdating);
            progressBarUpdating = true;
            th.Start();
            Learning.Learn(network, characters, CycleDone, Character.characterTable, ref progressBarValue);
            // Clearing the flag ends the polling loop after its current sleep, so Join waits up to
            // about 1.5 s.
            progressBarUpdating = false;
            progressBarValue = 100;
            th.Join();
        }

        private void SetProgress()
        {
            if (progressBar1.InvokeRequired)
            {
                // BeginInvoke does not wait for the UI thread, which may be in Join. Because Learn
                // occupies that thread, the bar moves only when messages are pumped.
                progressBar1.BeginInvoke(new SetProgressHandler(SetProgress));
                Application.DoEvents();
            }
            else
            {
                // ProgressBar.Value must stay within Minimum and Maximum, 0 to 100 by default, or
                // the setter throws.
                progressBar1.Value = progressBarValue;
            }
        }
        /// <summary>
        /// Parameterless delegate matching SetProgress, so it can be queued with BeginInvoke.
        /// </summary>
        private delegate void SetProgressHandler();

        /// <summary>
        /// Shared between the UI thread and the polling thread: the flag controls the loop, and the
        /// value is the percentage to display.
        /// </summary>
        private bool progressBarUpdating = false;
        private int progressBarValue = 0;

        private void StartProgressBarUpdating()
        {
            // Updates the bar about every 1.5 s until progressBarUpdating is cleared.
            while(progressBarUpdating)
            {
                SetProgress();
                System.Threading.Thread.Sleep(1500);
            }
        }

        private void btnILearnInMemory_Click(object sender, EventArgs e)
        {
            //Učitaj set slova
            WriteLine("Loading I characters...");
            var characterList = new List<Character>();

            // 44 font names; each gets three sizes and four flag combinations, 528 generator runs
            // in total, with progress 100*(i*3+size)/132.
            var fonts = new[]
                {
                    "Arial", "Arial Black", "Calibri", "Cambria", 
                    "Candara", "Constantia", "Courier New", "Ebrima", 
                    "Estrangelo Edessa", "Euphemia", "Garamond", "Gautami", 
                    "Georgia", "Gisha", "Iskoola Pota", "Kalinga", 
                    "Kartika", "Khmer UI", "Kokila", "Lao UI", 
                    "Latha", "Lucida Console", "Lucida Sans Unicode", "Mangal", 
                    "Microsoft Sans Serif", "Microsoft Tai Le", "Microsoft YaHei", "Microsoft Yi Baiti", 
                    "Miramonte", "Mongolian Baiti", "Nina", "NSimSun", 
                    "Nyala", "Palatino Linotype", "Pescadero", "Raavi", 
                    "Rod", "Tahoma", "Times New Roman", "Trebuchet", 
                    "Tunga", "Vani", "Vrinda", "Verdana"
                };

            var pbf = new ProgressBarForm("Generating letters", "Initializing...", (setProgress, setStatus) =>
            {
                for (var i = 0; i < fonts.Length; i++)
                {
                    for (var size = 0; size < 3; size++)
                    {
                        setStatus(string.Format("{0} - size {1}...", fonts[i], 20 + 8 * size));
                        setProgress(100 * (i * 3 + size) / (3 * fonts.Length));

                        LetterGenerator g;

                        g = new LetterGenerator(fonts[i], 20 + 8 * size, false, false, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(iDATA_PATH, LetterGenerator.GetICharacters(), Character.icharacterTable));
                        g.Dispose();

                        //Normalno antialiaseano
                        g = new LetterGenerator(fonts[i], 20 + 8 * size, true, false, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(iDATA_PATH, LetterGenerator.GetICharacters(), Character.icharacterTable));
                        g.Dispose();

                        //Italic
                        g = new LetterGenerator(fonts[i], 20 + 8 * size, false, true, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(iDATA_PATH, LetterGenerator.GetICharacters(), Character.icharacterTable));
                        g.Dispose();

                        //Italic antialiaseano 
                        g = new LetterGenerator(fonts[i], 20 + 8 * size, true, true, true);
                        characterList.AddRange(g.GenerateNeuralNetworkInputData(iDATA_PATH, LetterGenerator.GetICharacters(), Character.icharacterTable));
                        g.Dispose();
                    }
                }
            });

            pbf.ShowDialog();

            //Učenje
            WriteLine("Starting I learning...");
            characters = characterList.ToArray();
            characterList = null;    //Move slava
            // No progress thread is started here, so progressBar1 is not updated during this run.
            Learning.Learn(inetwork, characters, iCycleDone, Character.icharacterTable);
        }
    }
}
