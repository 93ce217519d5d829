/*
 * Runs a layered neuron network whose layers, neurons, synapses, signal outputs and weights live
 * in unmanaged memory. AllocateLayers sizes the arrays and CreateLayer fills one layer, which
 * needs layer l + 1 to exist already, so LoadFromFile and Clone build the layers from last to
 * first. Process pins the input and the pointer arrays for ProcessSSE and copies the last layer's
 * signals into outputs; Learn runs Process, sets the output errors and walks the layers backward.
 * SaveToFile and LoadFromFile share one layout, last layer first, with info after the weights.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using NativeWrapper;

namespace NeuralNetwork.CWrapped
{
    public unsafe partial class CNeuronNetwork
    {
        /// <summary>
        /// Leaves the network empty; Clone fills it in.
        /// </summary>
        CNeuronNetwork()
        {
        }

        /// <summary>
        /// Size of the last layer; it can be read only after that layer's CreateLayer call.
        /// </summary>
        public int OutputLayerSize { get { return layers[layersCount - 1].count; } }

        void AllocateLayers(int count)
        {
            layersCount = count;
            // The layer structs are not initialised here; each stays unusable until CreateLayer
            // writes it.
            layers = (CNeuronLayer*)Marshal.AllocHGlobal(count * sizeof(CNeuronLayer));
            synapseWeights = new float*[count];
            signalOutputs = new float*[count];
        }

        /// <summary>
        /// Builds layer l with its outputs, its weights and the synapses to layer l + 1, which must
        /// already exist; the weights are left for the caller to fill.
        /// </summary>
        void CreateLayer(int l, int neuronCount)
        {
            CNeuronLayer.Create(layers + l, neuronCount);
            signalOutputs[l] = AllocateSynapseMemory(neuronCount, true);

            // The output layer gets no synapses and no weights; its neurons' null synapse pointer
            // is what SaveToFile tests to skip them.
            if (l == layersCount - 1)
            {
                outputs = new float[neuronCount];
                for (int i = 0; i < neuronCount; i++)
                    CNeuron.Create(layers[l].neurons + i, null, 0);
                return;
            }

            CNeuronLayer* next = layers + l + 1;
            // One matrix per layer, indexed source + target * neuronCount: with 3 neurons feeding
            // 2, the weight from neuron 1 to target 1 sits at 1 + 1 * 3 = 4, as SaveToFile and
            // LoadFromFile index it.
            synapseWeights[l] = AllocateSynapseMemory(neuronCount * next->count, SSE_ALIGNED);

            for (int i = 0; i < neuronCount; i++)
            {
                // Each neuron owns its own synapse array, one synapse per neuron of the next
                // layer.
                CSynapse* synapses = (CSynapse*)Marshal.AllocHGlobal(next->count * sizeof(CSynapse));
                for (int s = 0; s < next->count; s++)
                    CSynapse.Create(synapses + s, next->neurons + s);

                CNeuron.Create(layers[l].neurons + i, synapses, next->count);
            }
        }

        public void Process(params float[] input)
        {
            // layers->count is the first layer's size.
            if (input.Length != layers->count) throw new ArgumentException("Number of values in input has to be same as number of neurons in first neuron layer.");

            watch.Start();

            // Pinning keeps the managed arrays from moving while the native pass uses their
            // addresses.
            fixed (float* pinput = input)
            fixed (float** weights = synapseWeights)
            fixed (float** signals = signalOutputs)
                ProcessSSE(pinput, layers, layersCount, weights, signals);

            float* last = signalOutputs[layersCount - 1];
            for (int i = 0; i < outputs.Length; i++)
                outputs[i] = last[i];
            watch.Stop();
        }

        public void Reset()
        {
            // Clears each neuron's signal input and error and each layer's signal outputs; the
            // weights are kept.
            for (int l = 0; l < layersCount; l++)
            {
                for (int i = 0; i < layers[l].count; i++)
                    layers[l].neurons[i]._signalInput = layers[l].neurons[i].error = 0;

                Native.Memset(signalOutputs[l], 0, layers[l].count * sizeof(float));
            }
        }

        /// <summary>
        /// The output error uses the sigmoid derivative out*(1-out), as NeuronNetwork.Learn does.
        /// </summary>
        public void Learn(float[] inputVector, float[] expectedOutput)
        {
            if (outputs.Length != expectedOutput.Length) throw new ArgumentException("Number of neurons in last layer has to be same as number of values in expected output.");

            Process(inputVector);

            CNeuronLayer* outL = layers + layersCount - 1;
            for (int i = 0; i < outL->count; i++)
            {
                float actual = outputs[i];
                // Sigmoid derivative times the difference: actual 0.8 and expected 1 give 0.8 *
                // 0.2 * 0.2 = 0.032.
                outL->neurons[i].error = (actual * (1 - actual)) * (expectedOutput[i] - actual);
            }

            // Starts at the last layer with weights, once every output error is set, and passes
            // each neuron its layer's weight matrix, its own output, its index c and the layer
            // size, which locate its weights at c + s * count.
            for (int l = layersCount - 2; l >= 0; l--)
                for (int c = 0; c < layers[l].count; c++)
                    Learn(layers[l].neurons + c, synapseWeights[l], signalOutputs[l][c], c, layers[l].count);
        }

        /// <summary>
        /// Same layout as NeuronNetwork.SaveToFile, so a file written by either network loads in
        /// the other.
        /// </summary>
        public void SaveToFile(string path)
        {
            // FileMode.Create replaces any existing file.
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            BinaryWriter writer = new BinaryWriter(fs);

            // Header: the learning step as a float, then the layer count; each layer then gives
            // its size and, for neurons with synapses, a count followed by the weights.
            writer.Write(LEARN_STEP);
            writer.Write(layersCount);

            for (int l = layersCount - 1; l >= 0; l--)
            {
                CNeuronLayer* layer = layers + l;
                writer.Write(layer->count);

                for (int i = 0; i < layer->count; i++)
                {
                    CNeuron* n = layer->neurons + i;
                    // Output neurons have no synapses, so the last layer contributes only its
                    // size.
                    if (n->_synapsisOut != null)
                    {
                        writer.Write(n->synapsesCount);

                        for (int s = 0; s < n->synapsesCount; s++)
                            writer.Write(synapseWeights[l][i + s * layer->count]);
                    }
                }
            }

            if (info != null)
                info.Serialize(fs);

            writer.Close();
            fs.Close();
        }

        void LoadFromFile(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fs);

            try
            {
                // Reads in SaveToFile's order; AllocateLayers has to run before any CreateLayer.
                LEARN_STEP = reader.ReadSingle();
                AllocateLayers(reader.ReadInt32());

                // Layers come last-first, so layer l + 1 exists when the synapses of layer l are
                // made.
                for (int l = layersCount - 1; l >= 0; l--)
                {
                    int count = reader.ReadInt32();
                    CreateLayer(l, count);

                    // The output layer has no weights in the file.
                    if (l < layersCount - 1)
                        for (int i = 0; i < count; i++)
                        {
                            // Each neuron's synapse count equals the next layer's size.
                            int synapsesCount = reader.ReadInt32();

                            for (int s = 0; s < synapsesCount; s++)
                                synapseWeights[l][i + s * count] = reader.ReadSingle();
                        }
                }

                // Info is read from the rest of the stream after the last weight.
                info = NeuralNetworkInfo.Deserialize(fs);
            }
            finally
            {
                reader.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Deep copy: weights and info are copied, but momentum state and signals start fresh.
        /// </summary>
        public INeuronNetwork Clone()
        {
            // The private constructor leaves every field at its default, so the layers, weights
            // and signals below are all allocated afresh for the clone.
            CNeuronNetwork clone = new CNeuronNetwork();
            clone.LEARN_STEP = LEARN_STEP;
            clone.AllocateLayers(layersCount);

            for (int l = layersCount - 1; l >= 0; l--)
            {
                clone.CreateLayer(l, layers[l].count);

                if (l < layersCount - 1)
                    Native.Memcpy(clone.synapseWeights[l], synapseWeights[l], layers[l].count * layers[l + 1].count * sizeof(float));
            }

            clone.info = info != null ? info.Clone() : null;

            return clone;
        }
    }
}
