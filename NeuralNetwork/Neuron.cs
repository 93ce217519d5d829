/*
 * Managed neuron holding summed input, output, back-propagated error and outgoing synapses, which
 * are null in the output layer.
 */
using System;

namespace NeuralNetwork
{
    public class Neuron
    {
        public const float _theta = -0.5f;
        const float SIGNAL_CONST = 4;

        public SynapseOut[] _synapsisOut;

        public float _signalInput, _signalOutput;

        public float error;

        public Neuron(SynapseOut[] synapsisOut)
        {
            _synapsisOut = synapsisOut;
        }

        /// <summary>
        /// Logistic curve steepened by SIGNAL_CONST: Signal(0.5) = 1 / (1 + e^-2) ≈ 0.88.
        /// </summary>
        public static float Signal(float sig)
        {
            return (float)(1 / (1 + Math.Exp(-SIGNAL_CONST * sig)));
        }

        public override string ToString()
        {
            return "Input=" + _signalInput + " Output: " + _signalOutput + " Theta: " + _theta;
        }
    }
}
