/*
 * Unmanaged synapse pointing at its target CNeuron and holding momentum values; Create sets the
 * target and zeroes both deltas.
 */
using System.Runtime.InteropServices;

namespace NeuralNetwork.CWrapped
{
    [StructLayout(LayoutKind.Sequential)]
    unsafe struct CSynapse
    {
        public CNeuron* Neuron;
        public float PreviousDelta;
        public float PreviousDelta2;

        public static void Create(CSynapse* p,CNeuron* neuron)
        {
            p->Neuron = neuron;
            p->PreviousDelta = 0;
            p->PreviousDelta2 = 0;
        }
    }
}
