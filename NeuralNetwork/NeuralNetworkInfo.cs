/*
 * Metadata kept with a network: recognized letters, a description and the last learning error. It
 * offers a shallow Clone and BinaryFormatter reading and writing on a stream shared with the
 * weights.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace NeuralNetwork
{
    [Serializable]
    public class NeuralNetworkInfo
    {
        public string RecognizedLetters { get; set; }
        public string Description { get; set; }
        public int LastLearningError { get; set; }

        public NeuralNetworkInfo Clone()
        {
            return MemberwiseClone() as NeuralNetworkInfo;
        }

        public void Serialize(Stream stream)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(stream, this);
        }

        static public NeuralNetworkInfo Deserialize(Stream stream)
        {
            // A stream already at its end, as with a network saved without info, yields a default
            // info.
            if (stream.Position >= stream.Length)
                return new NeuralNetworkInfo();

            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new InfoBinder();
            return bf.Deserialize(stream) as NeuralNetworkInfo;
        }

        /// <summary>
        /// Lets the formatter bind only the NeuralNetworkInfo type name; any other type in the
        /// stream throws SerializationException.
        /// </summary>
        sealed class InfoBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(NeuralNetworkInfo).FullName)
                    return typeof(NeuralNetworkInfo);

                throw new SerializationException("Unexpected type in network info: " + typeName);
            }
        }
    }
}
