/*
 * Network whose layers, neurons and synapses live in unmanaged memory, while per-layer weights and
 * outputs sit in separate float buffers handed to the NativeLibrary.dll forward-pass routines
 * ProcessSSE and Process2. Learn back-propagates one neuron against those buffers, and BOOM
 * jitters the weights. The public Dispose and the finalizer both go through Dispose(bool), and the
 * disposed flag keeps Dispose() from releasing twice.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using NativeWrapper;

namespace NeuralNetwork.CWrapped
{
    public unsafe partial class CNeuronNetwork : INeuronNetwork
    {
        const bool SSE_ALIGNED = true;
        static Random rand = new Random();
        float LEARN_STEP;
        CNeuronLayer* layers;
        int layersCount;

        /// <summary>
        /// Indexed by layer; the weight from neuron i to next-layer neuron s is at i + s * layer
        /// count, so each target's incoming weights are contiguous. With 3 neurons, i = 1 and s = 2
        /// give index 7.
        /// </summary>
        float*[] synapseWeights;
        /// <summary>
        /// One output buffer per layer, released as aligned memory in Dispose.
        /// </summary>
        float*[] signalOutputs;

        float[] outputs;
        bool disposed;

        NeuralNetworkInfo info;

        [DllImport("NativeLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        static extern unsafe void ProcessSSE(float* input, CNeuronLayer* layers, int layersCount, float** synapseWeights, float** signalOutputs);

        [DllImport("NativeLibrary.dll", CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity]
        static extern unsafe void Process2(float* input, CNeuronLayer* layers, int layersCount, float** synapseWeights, float** signalOutputs);

        public System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

        public CNeuronNetwork(string path)
        {
            LoadFromFile(path);
        }

        ~CNeuronNetwork()
        {
            Dispose(false);
        }

        public float[] OutputValues { get { return outputs; } }
        public int InputLayerSize { get { return layers->count; } }

        public float LearningStep
        {
            get { return LEARN_STEP; }
            set { LEARN_STEP = value; }
        }

        internal CNeuronLayer* NeuronLayers { get { return layers; } }

        /// <summary>
        /// Same update as the managed Learn(Neuron), but reads weights from the flat layer buffer.
        /// Next-layer errors must already be set, so layers have to be visited from last to first.
        /// </summary>
        void Learn(CNeuron* n, float* synapsesW, float signalOutput, int neuronIndex, int layerNeuronCount)
        {
            float sum = 0;
            for (int s = 0; s < n->synapsesCount; s++)
            {
                CSynapse* syn = &n->_synapsisOut[s];
                // The sum uses the weight before this step's update.
                sum += synapsesW[neuronIndex + s * layerNeuronCount] * syn->Neuron->error;

                float delta = syn->Neuron->error * signalOutput;
                // Momentum adds half the learning step times the delta stored by the previous
                // call.
                synapsesW[neuronIndex + s * layerNeuronCount] += LEARN_STEP * delta
                    + LEARN_STEP / 2 * syn->PreviousDelta;
                syn->PreviousDelta = delta;
            }

            n->error = (signalOutput * (1 - signalOutput)) * sum;
        }

        /// <summary>
        /// Adds a value in [-0.01, 0.01) to each weight of every neuron that has synapses, using
        /// the shared static Random.
        /// </summary>
        public unsafe void BOOM()
        {
            for (int l = 0; l < layersCount; l++)
            {
                CNeuronLayer* layer = layers + l;

                for (int i = 0; i < layer->count; i++)
                {
                    CNeuron* n = layer->neurons + i;

                    if (n->_synapsisOut != null)
                        for (int s = 0; s < n->synapsesCount; s++)
                            synapseWeights[l][i + s * layer->count] += 0.01f * (2 * (float)rand.NextDouble() - 1);
                }
            }
        }

        /// <summary>
        /// Aligned and unaligned blocks come from different allocators, so FreeSynapseMemory must
        /// be called with the same flag.
        /// </summary>
        static unsafe float* AllocateSynapseMemory(int synapsesCount, bool aligned)
        {
            if (aligned)
                return (float*)Native.AllocateAligned(synapsesCount * sizeof(float));
            else
                return (float*)Marshal.AllocHGlobal(synapsesCount * sizeof(float));
        }

        internal static unsafe void FreeSynapseMemory(float* pointer, bool aligned)
        {
            if (aligned)
                Native.FreeAligned(pointer);
            else
                Marshal.FreeHGlobal(new IntPtr(pointer));
        }

        public void Dispose()
        {
            if (!disposed)
            {
                Dispose(true);

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Frees output buffers for all layers, then weight buffers for all but the last layer,
        /// which has no outgoing weights, then neuron and layer arrays. The disposing flag is not
        /// consulted, since everything released here is unmanaged.
        /// </summary>
        public unsafe void Dispose(bool disposing)
        {
            for (int i = 0; i < layersCount; i++)
                FreeSynapseMemory(signalOutputs[i], true);

            for (int i = layersCount - 2; i >= 0; i--)
                FreeSynapseMemory(synapseWeights[i], SSE_ALIGNED);

            // Each neuron's synapse array, then each layer's neuron array; the last layer's
            // neurons have no synapses, and freeing null does nothing.
            for (int i = 0; i < layersCount; i++)
            {
                for (int n = 0; n < layers[i].count; n++)
                    layers[i].neurons[n].Dispose();

                layers[i].Dispose();
            }

            Marshal.FreeHGlobal(new IntPtr(layers));

            disposed = true;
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
