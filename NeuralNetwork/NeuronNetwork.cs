/*
 * Managed feed-forward network of fully connected sigmoid layers trained by back-propagation with
 * a momentum term. The public constructor draws random weights, the path constructor reads them
 * from a file written by SaveToFile, and Clone copies them through the private size-only
 * constructor. Process resets every neuron, pushes signals forward layer by layer and copies the
 * last layer into OutputValues. Learn calls Process and then reads the signals left on the Neuron
 * objects to set errors and update weights from the back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace NeuralNetwork
{
    public class NeuronNetwork : INeuronNetwork
    {
        /// <summary>
        /// Shared by the constructor's weight draw and BOOM.
        /// </summary>
        static Random rand = new Random();

        float LEARN_STEP;

        NeuronLayer[] layers;
        float[] outputs;

        NeuralNetworkInfo info;

        /// <summary>
        /// Started and stopped around each Process call and never reset here, so Elapsed adds up
        /// over all passes.
        /// </summary>
        public System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// layerSizes lists neuron counts from input to output. Weights fall in [-randomization,
        /// randomization): randomization 0.5 with NextDouble 0.75 gives (1.5 - 1) * 0.5 = 0.25.
        /// </summary>
        public NeuronNetwork(float learningStep, float randomization, params int[] layerSizes)
        {
            LEARN_STEP = learningStep;

            layers = new NeuronLayer[layerSizes.Length];

            for (int i = 0; i < layers.Length; i++)
                layers[i] = new NeuronLayer(layerSizes[i]);

            outputs = new float[layerSizes[layerSizes.Length - 1]];

            // Layers are built last to first so each synapse can point at a next-layer neuron that
            // already exists.
            for (int i = layers.Length - 1; i >= 0; i--)
                for (int c = 0; c < layers[i].NeuronCount; c++)
                {
                    if (i < layers.Length - 1)
                    {
                        NeuronLayer layerp = layers[i + 1];
                        SynapseOut[] synapses = new SynapseOut[layerp.NeuronCount];

                        for (int cp = 0; cp < layerp.NeuronCount; cp++)
                            synapses[cp] = new SynapseOut(layerp.Neurons[cp], ((float)rand.NextDouble() * 2 - 1) * randomization);

                        layers[i].Neurons[c] = new Neuron(synapses);

                    }
                    else
                        layers[i].Neurons[c] = new Neuron(null);

                }
        }

        /// <summary>
        /// Creates layers of matching sizes with empty neuron slots, plus the output buffer; Clone
        /// fills in the neurons.
        /// </summary>
        NeuronNetwork(float learningStep, float randomization, NeuronLayer[] layerSizes)
        {
            LEARN_STEP = learningStep;

            layers = new NeuronLayer[layerSizes.Length];

            for (int i = 0; i < layers.Length; i++)
                layers[i] = new NeuronLayer(layerSizes[i].NeuronCount);

            outputs = new float[layerSizes[layerSizes.Length - 1].NeuronCount];
        }

        public NeuronNetwork(string path)
        {
            LoadFromFile(path);
        }

        public void Process(params float[] input)
        {
            watch.Start();

            if (input.Length != layers[0].NeuronCount) throw new ArgumentException("Number of values in input has to be same as number of neurons in first neuron layer.");
            // Inputs are accumulated with +=, so values from the previous pass must be cleared
            // first.
            Reset();

            for (int i = 0; i < layers.Length; i++)
            {
                NeuronLayer layer = layers[i];

                for (int c = 0; c < layer.NeuronCount; c++)
                {
                    Neuron n = layer.Neurons[c];

                    if (i == 0) n._signalInput = input[c];

                    // With theta at -0.5, an input of 0.5 gives Signal(0) = 0.5. Only earlier
                    // layers feed layer i, so all of its input has been added before it is
                    // visited.
                    n._signalOutput = Neuron.Signal(n._signalInput + Neuron._theta);

                    if (n._synapsisOut != null)
                    {
                        for (int p = 0; p < n._synapsisOut.Length; p++)
                            n._synapsisOut[p].Neuron._signalInput += n._signalOutput * n._synapsisOut[p].Weight;
                    }
                }
            }

            NeuronLayer outL = layers[layers.Length - 1];

            for (int i = 0; i < outL.NeuronCount; i++)
                outputs[i] = outL.Neurons[i]._signalOutput;
            watch.Stop();
        }

        /// <summary>
        /// Same pass as Process(float[]). No length comes with the pointer, so the caller must
        /// supply at least InputLayerSize floats.
        /// </summary>
        public unsafe void Process(float* input)
        {
            watch.Start();

            Reset();

            for (int i = 0; i < layers.Length; i++)
            {
                NeuronLayer layer = layers[i];

                for (int c = 0; c < layer.NeuronCount; c++)
                {
                    Neuron n = layer.Neurons[c];

                    if (i == 0) n._signalInput = input[c];

                    n._signalOutput = Neuron.Signal(n._signalInput + Neuron._theta);

                    if (n._synapsisOut != null)
                    {
                        for (int p = 0; p < n._synapsisOut.Length; p++)
                            n._synapsisOut[p].Neuron._signalInput += n._signalOutput * n._synapsisOut[p].Weight;
                    }
                }
            }

            NeuronLayer outL = layers[layers.Length - 1];

            for (int i = 0; i < outL.NeuronCount; i++)
                outputs[i] = outL.Neurons[i]._signalOutput;
            watch.Stop();
        }

        /// <summary>
        /// Also zeroes error, so training starts each sample from clean errors.
        /// </summary>
        public void Reset()
        {
            foreach (NeuronLayer layer in layers)
                foreach (Neuron n in layer.Neurons)
                    n._signalInput = n._signalOutput = n.error = 0;
        }

        public float[] OutputValues { get { return outputs; } }
        public int InputLayerSize { get { return layers[0].NeuronCount; } }
        public int OutputLayerSize { get { return layers[layers.Length - 1].NeuronCount; } }

        public float LearningStep
        {
            get { return LEARN_STEP; }
            set { LEARN_STEP = value; }
        }

        /// <summary>
        /// Exposes the layer array, input first.
        /// </summary>
        public IEnumerable<NeuronLayer> NeuronLayers { get { return layers; } }

        /// <summary>
        /// Sets each output error to a(1 - a)(expected - a): actual 0.8 with expected 1 gives 0.8 *
        /// 0.2 * 0.2 = 0.032. It then walks from the last hidden layer back to the input, so every
        /// Learn(Neuron) call finds next-layer errors already set.
        /// </summary>
        public void Learn(float[] input, float[] expectedOutput)
        {
            if (outputs.Length != expectedOutput.Length) throw new ArgumentException("Number of neurons in last layer has to be same as number of values in expected output.");

            Process(input);

            //error in output layer
            for (int i = 0; i < layers[layers.Length - 1].NeuronCount; i++)
            {
                float actual = outputs[i];
                layers[layers.Length - 1].Neurons[i].error = (actual * (1 - actual))
                    * (expectedOutput[i] - actual);
            }



            for (int i = layers.Length - 2; i >= 0; i--)
            {
                for (int c = 0; c < layers[i].NeuronCount; c++)
                    Learn(layers[i].Neurons[c]);
            }
        }

        /// <summary>
        /// Pointer form with no length checks; expectedOutput must address OutputLayerSize floats.
        /// </summary>
        public unsafe void Learn(float* input, float* expectedOutput)
        {
            Process(input);

            //error in output layer
            for (int i = 0; i < layers[layers.Length - 1].NeuronCount; i++)
            {
                float actual = outputs[i];
                layers[layers.Length - 1].Neurons[i].error = (actual * (1 - actual))
                    * (*(expectedOutput + i) - actual);
            }



            for (int i = layers.Length - 2; i >= 0; i--)
            {
                for (int c = 0; c < layers[i].NeuronCount; c++)
                    Learn(layers[i].Neurons[c]);
            }
        }

        /// <summary>
        /// Error is o(1 - o) times the weighted sum of next-layer errors, using each weight before
        /// its update. A weight moves by step * nextError * o + step/2 * previousDelta: step 0.1,
        /// error 0.032, o 0.5 and previous delta 0.02 give 0.0016 + 0.001 = 0.0026. Needs non-null
        /// synapses, so callers skip the output layer.
        /// </summary>
        void Learn(Neuron n)
        {
            float sum = 0;
            for (int s = 0; s < n._synapsisOut.Length; s++)
            {
                SynapseOut syn = n._synapsisOut[s];
                sum += syn.Weight * syn.Neuron.error;

                float delta = syn.Neuron.error * n._signalOutput;
                syn.Weight += LEARN_STEP * delta
                    + LEARN_STEP / 2 * syn.PreviousDelta;
                // Kept for the momentum term of the next call.
                syn.PreviousDelta = delta;
            }

            n.error = (n._signalOutput * (1 - n._signalOutput)) * sum;
        }

        /// <summary>
        /// Layout: learning step (float) and layer count (int), then layers from output to input.
        /// Each layer writes its neuron count, and each neuron with synapses writes a synapse count
        /// and that many float weights, so the output layer writes only its count. Info follows on
        /// the same stream when set.
        /// </summary>
        public void SaveToFile(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            BinaryWriter writer = new BinaryWriter(fs);

            writer.Write(LEARN_STEP);

            writer.Write(layers.Length);

            foreach (NeuronLayer layer in layers.Reverse())
            {
                writer.Write(layer.Neurons.Length);

                foreach (Neuron neuron in layer.Neurons)
                    if (neuron._synapsisOut != null)
                    {
                        writer.Write(neuron._synapsisOut.Length);

                        foreach (SynapseOut synapse in neuron._synapsisOut)
                            writer.Write(synapse.Weight);
                    }
            }

            if (info != null)
                info.Serialize(fs);

            writer.Close();
            fs.Close();
        }

        /// <summary>
        /// Reads the layout SaveToFile writes, last layer first, so synapses can link to the
        /// already-built next layer. A stored synapse count larger than the next layer's size makes
        /// lp.Neurons[s] throw. The finally closes the reader and the file even when reading fails.
        /// </summary>
        void LoadFromFile(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fs);

            try
            {
                LEARN_STEP = reader.ReadSingle();

                layers = new NeuronLayer[reader.ReadInt32()];

                for (int l = layers.Length - 1; l >= 0; l--)
                {
                    layers[l] = new NeuronLayer(reader.ReadInt32());
                    NeuronLayer layer = layers[l];

                    for (int n = 0; n < layer.NeuronCount; n++)
                    {
                        if (l < layers.Length - 1)
                        {
                            NeuronLayer lp = layers[l + 1];
                            SynapseOut[] synapses = new SynapseOut[reader.ReadInt32()];
                            layer.Neurons[n] = new Neuron(synapses);

                            for (int s = 0; s < synapses.Length; s++)
                                synapses[s] = new SynapseOut(lp.Neurons[s], reader.ReadSingle());
                        }
                        else
                        {
                            layers[l].Neurons[n] = new Neuron(null);
                        }
                    }
                }

                // Reads whatever follows the weights; an empty remainder gives a default info.
                info = NeuralNetworkInfo.Deserialize(fs);

                outputs = new float[layers[layers.Length - 1].NeuronCount];
            }
            finally
            {
                reader.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Copies sizes and weights into new neurons linked only within the clone. PreviousDelta
        /// starts at zero rather than being copied, and info is copied memberwise.
        /// </summary>
        public INeuronNetwork Clone()
        {
            NeuronNetwork clone = new NeuronNetwork(LEARN_STEP, 0, layers);

            for (int i = layers.Length - 1; i >= 0; i--)
                for (int c = 0; c < layers[i].NeuronCount; c++)
                {
                    if (i < layers.Length - 1)
                    {
                        NeuronLayer layerp = clone.layers[i + 1];
                        SynapseOut[] synapses = new SynapseOut[layerp.NeuronCount];

                        for (int cp = 0; cp < layerp.NeuronCount; cp++)
                            synapses[cp] = new SynapseOut(layerp.Neurons[cp], layers[i].Neurons[c]._synapsisOut[cp].Weight);

                        clone.layers[i].Neurons[c] = new Neuron(synapses);
                    }
                    else
                        clone.layers[i].Neurons[c] = new Neuron(null);

                }

            clone.info = info != null ? info.Clone() : null;

            return clone;
        }

        /// <summary>
        /// Adds a random amount in [-3 * step, 3 * step) to every weight; with step 0.1, each
        /// weight moves by up to 0.3.
        /// </summary>
        public void BOOM()
        {
            foreach (NeuronLayer l in layers)
                foreach (Neuron n in l.Neurons)
                    if (n._synapsisOut != null)
                        foreach (SynapseOut s in n._synapsisOut)
                            s.Weight += 3 * LEARN_STEP * (((float)rand.NextDouble() * 2 - 1));
        }

        /// <summary>
        /// Formats sizes as "(3, 5, 2)"; shortening the builder by two cuts the trailing ", ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(32);
            sb.Append('(');
            for (int i = 0; i < layers.Length; i++)
            {
                sb.Append(layers[i].NeuronCount);
                sb.Append(", ");
            }

            sb.Length -= 2;
            sb.Append(')');

            return sb.ToString();
        }

        /// <summary>
        /// Nothing to release, since every object here is managed.
        /// </summary>
        public void Dispose()
        {
        }


        public NeuralNetworkInfo Info
        {
            get
            {
                return info;
            }
            set
            {
                info = value;
            }
        }
    }
}
