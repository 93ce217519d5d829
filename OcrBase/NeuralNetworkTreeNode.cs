/*
 * Arranges networks as a tree for classification in stages. Process runs the node's network and
 * takes the output with the highest value. If that index is registered in branchingDictionary, the
 * same input vector goes to the mapped child; otherwise the node returns that value and, when a
 * table is set, the matching character. Because one input vector travels down the tree,
 * AddChildNetwork requires every child to have the parent's input layer size. Dispose releases
 * this network and then each child recursively.
 */
namespace OcrBase {
    using System;
    using System.Collections.Generic;

    using NeuralNetwork;
    using NativeWrapper;
    using System.Drawing.Imaging;
    using System.Diagnostics;

    /// <summary>
    /// Hierarchical structure of neural networks.
    /// </summary>
    public class NeuralNetworkTreeNode:IDisposable {
        public INeuronNetwork Network { get; private set; }

        public IEnumerable<NeuralNetworkTreeNode> ChildNetworks {
            get { return childNetworks; }
        }

        public CharactersTable RecognizingCharactersTable { get; private set; }
        public char[] InputCharacters { get; private set; }
        public string FilePath { set; get; }

        private List<NeuralNetworkTreeNode> childNetworks = new List<NeuralNetworkTreeNode>();
        /// <summary>
        /// Maps an output index of this network to a position in childNetworks.
        /// </summary>
        private Dictionary<int, int> branchingDictionary = new Dictionary<int, int>();


        public NeuralNetworkTreeNode(string name, INeuronNetwork network, char[] inputLetters, CharactersTable recognizingCharacterTable, string transformSettingsPath, bool transformSettingsIsFontDependant, string filePath) {
            this.Network = network;
            this.RecognizingCharactersTable = recognizingCharacterTable;
            this.name = name;
            this.transformSettingsPath = transformSettingsPath;
            this.transformSettingsIsFontDependant = transformSettingsIsFontDependant;
            this.InputCharacters = inputLetters;

            this.FilePath = filePath;
        }

        public NeuralNetworkTreeResult Process(float[] input) {
            Network.Process(input);

            //find index of maximum probability
            float maxProbability;
            int indexWithMaxProbability = GetIndexWithMaxProbability(Network, out maxProbability);

            if (!this.branchingDictionary.ContainsKey(indexWithMaxProbability)) {
                // Probability is the raw highest output value; RecognizedLetter is not set when no
                // table is present.
                NeuralNetworkTreeResult result = new NeuralNetworkTreeResult() { Probability = maxProbability };
                if (RecognizingCharactersTable != null)
                    result.RecognizedLetter = RecognizingCharactersTable.GetCharacter(indexWithMaxProbability);
                
                return result;
            }
            else {
                // Example: if output 3 is highest and 3 maps to 0, the first child classifies the
                // input and its result is returned unchanged.
                return childNetworks[branchingDictionary[indexWithMaxProbability]].Process(input);
            }
        }

        private static int GetIndexWithMaxProbability(INeuronNetwork network, out float probability) {
            int indexWithMaxProbability = 0;
            probability = network.OutputValues[0];
            // Ties keep the lowest index.
            for (int i = 1; i < network.OutputLayerSize; ++i) {
                if (network.OutputValues[i] > probability) {
                    probability = network.OutputValues[i];
                    indexWithMaxProbability = i;
                }
            }
            return indexWithMaxProbability;
        }


        public NeuralNetworkTreeNode AddChildNetwork(string name, int? branchingTableIndex, INeuronNetwork network, char[] recognizingLetters, CharactersTable characterTable, string transformSettingsPath, bool transformSettingsIsFontDependant, string filePath) {
            if (network.InputLayerSize != this.Network.InputLayerSize)
                throw new ArgumentException("Input layer size of new child neural network and top neural network does not match.");

            var childNetwork = new NeuralNetworkTreeNode(name, network, recognizingLetters, characterTable, transformSettingsPath, transformSettingsIsFontDependant, filePath);
            childNetworks.Add(childNetwork);

            // Without an index the child is listed in ChildNetworks, but Process never reaches it.
            if (branchingTableIndex != null) {
                if (branchingTableIndex >= RecognizingCharactersTable.CharactersCount)
                    throw new ArgumentException("Cannot create more child networks then number of recognized letters.");

                // Dictionary.Add throws ArgumentException if the same index is already mapped.
                branchingDictionary.Add(branchingTableIndex.Value, childNetworks.Count - 1);
            }

            return childNetwork;
        }

        private string name;

        public string Name {
            get {
                return name;
            }
        }

        private string transformSettingsPath;

        public string TransformSettingsPath {
            get {
                return transformSettingsPath;
            }
        }

        private bool transformSettingsIsFontDependant;

        public bool TransformSettingsIsFontDependant {
            get {
                return transformSettingsIsFontDependant;
            }
        }

        public override string ToString() {
            return name;
        }

        public void Dispose() {
            Network.Dispose();
            foreach (var n in childNetworks)
                n.Dispose();
        }
    }
}
