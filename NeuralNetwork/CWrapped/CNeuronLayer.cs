/*
 * Unmanaged layer: Create allocates room for neuronCount CNeuron structs with AllocHGlobal but
 * leaves them uninitialized. Dispose frees only that array, not each neuron's synapses.
 */
using System;
using System.Runtime.InteropServices;

namespace NeuralNetwork.CWrapped
{
    [StructLayout(LayoutKind.Sequential)]
    unsafe struct CNeuronLayer : IDisposable
    {
        public CNeuron* neurons;
        public int count;

        public static unsafe void Create(CNeuronLayer* p, int neuronCount)
        {
            p->neurons = (CNeuron*)Marshal.AllocHGlobal(neuronCount * sizeof(CNeuron));
            p->count = neuronCount;
        }

        public override string ToString()
        {
            return count + " Neurons";
        }



        public unsafe void Dispose()
        {
            Marshal.FreeHGlobal(new IntPtr(neurons));
        }
    }
}
