/*
 * Unmanaged, sequential-layout neuron: Create fills a caller-allocated struct with a synapse
 * pointer and zeroed signal and error. Dispose releases that synapse array with FreeHGlobal, so it
 * must come from AllocHGlobal.
 */
using System;
using System.Runtime.InteropServices;

namespace NeuralNetwork.CWrapped
{
    [StructLayout(LayoutKind.Sequential)]
    unsafe struct CNeuron : IDisposable
    {
        public const float _theta = -0.5f;

        public CSynapse* _synapsisOut;
        public int synapsesCount;

        public float _signalInput;
        public float error;

        public static unsafe void Create(CNeuron* p, CSynapse* synapses, int synapsesCount)
        {
            p->_synapsisOut = synapses;
            p->_signalInput = 0;
            p->error = 0;
            p->synapsesCount = synapsesCount;
        }

        public unsafe void Dispose()
        {
            Marshal.FreeHGlobal(new IntPtr(_synapsisOut));
        }
    }
}
