/*
 * Bundles a float score, a character and an integer position as one value.
 */
using System;

namespace OcrBase {
    public struct NeuralNetworkTreeResult
    {
        public float Probability;
        public Char RecognizedLetter;
        public Int32 HorizontalPosition;
    }
}
