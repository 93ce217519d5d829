/*
 * Tests the managed NeuronNetwork and the wrapped CNeuronNetwork on four small patterns, mostly by
 * saving a managed network and loading the file as a wrapped one. Weights reads every weight back
 * through SaveToFile, so weight comparisons also exercise the shared file layout, and
 * FloatComparer allows a 1e-5 difference where results of the two networks are compared. Parallel
 * test runs are switched off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NeuralNetwork;
using NeuralNetwork.CWrapped;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class NeuralNetworkTests
    {
        /// <summary>
        /// The first input value alone decides the target: 1 gives {1, 0}, 0 gives {0, 1}.
        /// </summary>
        static readonly float[][] Inputs = { new float[] { 1, 0, 0, 1 }, new float[] { 0, 1, 1, 0 }, new float[] { 1, 1, 0, 0 }, new float[] { 0, 0, 1, 1 } };
        static readonly float[][] Targets = { new float[] { 1, 0 }, new float[] { 0, 1 }, new float[] { 1, 0 }, new float[] { 0, 1 } };

        internal static string SaveToTemp(INeuronNetwork network)
        {
            // GetTempFileName creates the file; SaveToFile then overwrites it.
            string path = Path.GetTempFileName();
            network.SaveToFile(path);
            return path;
        }

        /// <summary>
        /// Reads every weight back from the file layout that both networks write.
        /// </summary>
        static List<float> Weights(INeuronNetwork network)
        {
            var weights = new List<float>();
            using (var reader = new BinaryReader(File.OpenRead(SaveToTemp(network))))
            {
                reader.ReadSingle();
                int layers = reader.ReadInt32();
                for (int l = layers - 1; l >= 0; l--)
                {
                    int neurons = reader.ReadInt32();
                    // The condition skips the first layer read, the output one, whose neurons
                    // write no synapse count.
                    for (int n = 0; l < layers - 1 && n < neurons; n++)
                        for (int s = reader.ReadInt32(); s > 0; s--)
                            weights.Add(reader.ReadSingle());
                }
            }
            return weights;
        }

        static float[] Outputs(INeuronNetwork network, float[] input)
        {
            network.Process(input);
            // ToArray takes a copy, so a later Process call cannot change the values being
            // compared.
            return network.OutputValues.ToArray();
        }

        static float SquaredError(INeuronNetwork network)
        {
            float sum = 0;
            for (int i = 0; i < Inputs.Length; i++)
                sum += Outputs(network, Inputs[i]).Zip(Targets[i], (o, t) => (o - t) * (o - t)).Sum();
            return sum;
        }

        static void LearnAll(INeuronNetwork network, int cycles)
        {
            for (int c = 0; c < cycles; c++)
                for (int i = 0; i < Inputs.Length; i++)
                    network.Learn(Inputs[i], Targets[i]);
        }

        [Fact]
        public void ManagedNetworkLearnsPatterns()
        {
            var network = new NeuronNetwork(0.5f, 0.3f, 4, 5, 2);
            float before = SquaredError(network);
            LearnAll(network, 300);
            // 300 passes over four patterns are 1200 Learn calls, and the error must fall below a
            // quarter.
            Assert.True(SquaredError(network) < before / 4);
            // SquaredError's last Process was Inputs[3], whose target is {0, 1}, so output 1 must
            // exceed 0.5.
            Assert.InRange(network.OutputValues[1], 0.5f, 1f);
        }

        [Fact]
        public void ManagedNetworkSavesLoadsAndClones()
        {
            var network = new NeuronNetwork(0.2f, 0.3f, 4, 3, 2) { Info = new NeuralNetworkInfo { Description = "test", LastLearningError = 7 } };
            var loaded = new NeuronNetwork(SaveToTemp(network));
            var clone = network.Clone();

            // A loaded file and a clone must give the same outputs as the network they came from.
            Assert.Equal(Outputs(network, Inputs[0]), Outputs(loaded, Inputs[0]));
            Assert.Equal(Outputs(network, Inputs[1]), Outputs(clone, Inputs[1]));
            Assert.Equal(0.2f, loaded.LearningStep);
            Assert.Equal("test", loaded.Info.Description);
            Assert.Equal(7, clone.Info.LastLearningError);
        }

        [Fact]
        public void NetworksRefuseWrongLengths()
        {
            var managed = new NeuronNetwork(0.1f, 0.3f, 4, 2);
            // A file from a network with no hidden layer, 4 inputs and 2 outputs.
            var wrapped = new CNeuronNetwork(SaveToTemp(managed));
            foreach (INeuronNetwork network in new INeuronNetwork[] { managed, wrapped })
            {
                Assert.Throws<ArgumentException>(() => network.Process(1, 2, 3));
                Assert.Throws<ArgumentException>(() => network.Learn(Inputs[0], new float[3]));
                // The expected length matches here, so the throw comes from Process, on the 5
                // inputs.
                Assert.Throws<ArgumentException>(() => network.Learn(new float[5], Targets[0]));
            }
            wrapped.Dispose();
        }

        [Fact]
        public void WrappedNetworkAgreesWithManagedOne()
        {
            var managed = new NeuronNetwork(0.5f, 0.5f, 4, 6, 5, 2);
            using (var wrapped = new CNeuronNetwork(SaveToTemp(managed)))
            {
                // OutputLayerSize reads the last layer's count from the loaded file.
                Assert.Equal(2, wrapped.OutputLayerSize);
                Assert.Equal(Outputs(managed, Inputs[2]), Outputs(wrapped, Inputs[2]), new FloatComparer());

                float before = SquaredError(wrapped);
                LearnAll(managed, 50);
                LearnAll(wrapped, 50);
                // Fifty passes each must leave matching weights, so both Learn implementations
                // take the same steps.
                Assert.Equal(Weights(managed), Weights(wrapped), new FloatComparer());
                Assert.Equal(Outputs(managed, Inputs[3]), Outputs(wrapped, Inputs[3]), new FloatComparer());
                Assert.True(SquaredError(wrapped) < before);
            }
        }

        [Fact]
        public void WrappedNetworkSavesLoadsAndClones()
        {
            var managed = new NeuronNetwork(0.3f, 0.5f, 4, 3, 2) { Info = new NeuralNetworkInfo { RecognizedLetters = "ab" } };
            using (var wrapped = new CNeuronNetwork(SaveToTemp(managed)))
            {
                LearnAll(wrapped, 5);
                var clone = wrapped.Clone();
                var loaded = new CNeuronNetwork(SaveToTemp(wrapped));

                Assert.Equal(Outputs(wrapped, Inputs[0]), Outputs(clone, Inputs[0]));
                Assert.Equal(Outputs(wrapped, Inputs[1]), Outputs(loaded, Inputs[1]));
                Assert.Equal("ab", clone.Info.RecognizedLetters);
                Assert.Equal(0.3f, loaded.LearningStep);

                LearnAll(clone, 5);
                // Learning only the clone must move its weights away from its source's.
                Assert.NotEqual(Weights(wrapped), Weights(clone));
                clone.Dispose();
                loaded.Dispose();
            }
        }

        [Fact]
        public void BoomChangesEveryWeight()
        {
            var managed = new NeuronNetwork(0.1f, 0.3f, 4, 3, 2);
            var wrapped = new CNeuronNetwork(SaveToTemp(managed));
            foreach (INeuronNetwork network in new INeuronNetwork[] { managed, wrapped })
            {
                var before = Weights(network);
                network.BOOM();
                var after = Weights(network);
                Assert.Equal(before.Count, after.Count);
                // BOOM must change each weight while keeping their count.
                Assert.All(before.Zip(after, (b, a) => b != a), Assert.True);
            }
            wrapped.Dispose();
        }

        class FloatComparer : IEqualityComparer<float>
        {
            public bool Equals(float x, float y) { return Math.Abs(x - y) < 1e-5f; }
            /// <summary>
            /// A constant hash sends every pair to Equals, so values within tolerance are never
            /// kept apart by their hashes.
            /// </summary>
            public int GetHashCode(float f) { return 0; }
        }
    }
}
