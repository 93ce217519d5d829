/*
 * Fixed-size array of neurons; the slots start null and are filled by the network.
 */
namespace NeuralNetwork
{
    public class NeuronLayer
    {
        Neuron[] neurons;

        public NeuronLayer(int neuronCount)
        {
            neurons = new Neuron[neuronCount];
        }

        public Neuron[] Neurons { get { return neurons; } }
        public int NeuronCount { get { return neurons.Length; } }

        public override string ToString()
        {
            return neurons.Length + " Neurons";
        }
    }
}
