/*
 * Contract implemented by both NeuronNetwork and CNeuronNetwork: forward pass, reset, training,
 * saving, cloning, attached info, BOOM and disposal.
 */
using System;
using System.Diagnostics;

namespace NeuralNetwork
{
    public interface INeuronNetwork : IDisposable
    {
        void Process(params float[] input);
        void Reset();

        float[] OutputValues { get; }
        int InputLayerSize { get; }
        int OutputLayerSize { get; }

        float LearningStep
        {
            get;
            set;
        }

        void Learn(float[] inputVector, float[] expectedOutput);
        void SaveToFile(string path);
        INeuronNetwork Clone();
        NeuralNetworkInfo Info { get; set; }
        void BOOM();
    }
}
