/*
 * Managed link from one neuron to a next-layer neuron, carrying the weight and the last delta used
 * for momentum.
 */
namespace NeuralNetwork
{
    public class SynapseOut
    {
        public Neuron Neuron;
        public float PreviousDelta;
        public float PreviousDelta2;
        public float Weight;

        public SynapseOut(Neuron neuron, float weight)
        {
            this.Neuron = neuron;
            Weight = weight;
        }

        public override string ToString()
        {
            return Weight.ToString();
        }
    }
}
