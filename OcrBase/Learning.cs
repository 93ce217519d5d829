/*
 * Trains a network by repeated passes over the sample set and counts the samples it misclassifies.
 * Learn feeds each character's Inputs and one-hot ExpectedValue to network.Learn and updates a
 * percent progress value. After every full pass it calls cycleDone, which sets its ref flag to
 * stop. CountError runs each sample through network.Process and compares the index of the largest
 * output with the character's position in defaultTable.
 */
namespace OcrBase {
    using System;

    using NeuralNetwork;
    using NativeWrapper;
    using System.Windows.Forms;

    public static class Learning {

        /// <summary>
        /// The callback sets done to true to end training after the current pass.
        /// </summary>
        public delegate void LearningMessage(ref bool done);

        public static void Learn(INeuronNetwork network, Character[] characters, LearningMessage cycleDone, CharactersTable defaultTable, ref int progress) {

            // defaultTable is used only for this initial error count.
            NeuralNetwork.Diagnostics.WriteLine("Error = " + CountError(network, characters, defaultTable));

            bool done = false;
            int cycle;
            while (!done) {
                cycle = 0;
                foreach (var ch in characters) {
                    network.Learn(ch.Inputs, ch.ExpectedValue);
                    // Pumps Windows Forms messages every 100 samples (at samples 0, 100, 200 and
                    // so on) so a UI thread stays responsive during long passes.
                    if (cycle++ % 100 == 0) {
                        Application.DoEvents();
                    }
                    // Percent of the current pass done, e.g. 125 of 250 samples gives 50; it is
                    // written through ref, so the caller's variable changes during the call.
                    progress = (int)(100f * cycle / characters.Length);
                }
                // If cycleDone never sets done, passes repeat without end.
                cycleDone(ref done);
            }
        }

        public static void Learn(INeuronNetwork network, Character[] characters, LearningMessage cycleDone, CharactersTable defaultTable) {
            int progress = 0;
            Learn(network, characters, cycleDone, defaultTable, ref progress);  
        }

        public static int CountError(INeuronNetwork network, Character[] characters, CharactersTable defaultTable) {

            int count = 0;
            for (int a = 0; a < characters.Length; ++a) {
                int expectedIndex = defaultTable.GetCharacterIndex(characters[a].c);

                network.Process(characters[a].Inputs);

                // Argmax over the outputs; ties go to the lowest index.
                float maxOutput = network.OutputValues[0];
                int recognizedIndex = 0;
                for (int i = 1; i < network.OutputLayerSize; ++i) {
                    if (network.OutputValues[i] > maxOutput) {
                        maxOutput = network.OutputValues[i];
                        recognizedIndex = i;
                    }
                }

                if (recognizedIndex != expectedIndex) {
                    count++;
                    Console.WriteLine(defaultTable.GetCharacter(expectedIndex) + " " + defaultTable.GetCharacter(recognizedIndex) + "  -  " + characters[a].Font);
                }
            }
            return count;
        }
    }
}
