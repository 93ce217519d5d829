/* Forward pass of CNeuronNetwork. The structs mirror CNeuronLayer, CNeuron and CSynapse field for field. */
#include <math.h>

typedef struct CNeuron CNeuron;

typedef struct {
    CNeuron* Neuron;
    float PreviousDelta;
    float PreviousDelta2;
} CSynapse;

struct CNeuron {
    CSynapse* _synapsisOut;
    int synapsesCount;
    float _signalInput;
    float error;
};

typedef struct {
    CNeuron* neurons;
    int count;
} CNeuronLayer;

/* Same rule as NeuronNetwork.Process: layer 0 takes input[i], a later neuron the weighted sum of the
   previous layer's outputs, read from synapseWeights[l - 1][neuron + synapse * previousCount]. */
void ProcessSSE(const float* input, CNeuronLayer* layers, int layersCount, float** synapseWeights, float** signalOutputs)
{
    for (int l = 0; l < layersCount; l++) {
        for (int i = 0; i < layers[l].count; i++) {
            float sum = 0;
            if (l == 0)
                sum = input[i];
            else {
                int previousCount = layers[l - 1].count;
                const float* weights = synapseWeights[l - 1] + i * previousCount;
                for (int p = 0; p < previousCount; p++)
                    sum += signalOutputs[l - 1][p] * weights[p];
            }

            layers[l].neurons[i]._signalInput = sum;
            float sig = sum + -0.5f;
            signalOutputs[l][i] = (float)(1 / (1 + exp(-4.0f * sig)));
        }
    }
}
