// Stand-in for Encog's BasicNetwork (Encog.Neural.Networks): a feed-forward network kept in Encog's flat form
// (layers stored output-first, each bias neuron after its layer's neurons, weights grouped by target neuron),
// so that weight arrays and EG files written by Encog compute the same outputs here.
using System;
using System.Collections.Generic;
using Encog.Engine.Network.Activation;
using Encog.ML;
using Encog.ML.Data;
using Encog.ML.Data.Basic;

namespace Encog.Neural.Networks
{
    public class BasicNetwork : IMLEncodable
    {
        internal int InputCount;
        internal int OutputCount;
        internal int[] LayerCounts;
        internal int[] LayerFeedCounts;
        internal int[] LayerIndex;
        internal int[] WeightIndex;
        internal double[] Weights;
        internal double[] LayerOutput;
        internal IActivationFunction[] Activations;

        // The properties an EG file carries in its [BASIC:PARAMS] section.
        public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        // Builds the flat form from layers given input-first: neuron count, bias neuron, activation.
        internal void FinalizeStructure(IList<(int count, bool bias, IActivationFunction activation)> layers)
        {
            int n = layers.Count;
            LayerCounts = new int[n];
            LayerFeedCounts = new int[n];
            LayerIndex = new int[n];
            WeightIndex = new int[n];
            Activations = new IActivationFunction[n];
            double[] biasActivation = new double[n];
            int neurons = 0;
            for (int i = 0; i < n; i++)
            {
                var layer = layers[n - 1 - i];
                LayerFeedCounts[i] = layer.count;
                LayerCounts[i] = layer.count + (layer.bias ? 1 : 0);
                biasActivation[i] = layer.bias ? 1 : 0;
                Activations[i] = layer.activation;
                LayerIndex[i] = neurons;
                neurons += LayerCounts[i];
                if (i > 0)
                {
                    WeightIndex[i] = WeightIndex[i - 1] + LayerCounts[i] * LayerFeedCounts[i - 1];
                }
            }
            InputCount = LayerFeedCounts[n - 1];
            OutputCount = LayerFeedCounts[0];
            Weights = new double[WeightIndex[n - 1]];
            LayerOutput = new double[neurons];
            for (int i = 0; i < n; i++)
            {
                if (LayerCounts[i] > LayerFeedCounts[i])
                {
                    LayerOutput[LayerIndex[i] + LayerFeedCounts[i]] = biasActivation[i];
                }
            }
        }

        public void DecodeFromArray(double[] encoded)
        {
            Array.Copy(encoded, Weights, Weights.Length);
        }

        public void Compute(double[] input, double[] output)
        {
            Array.Copy(input, 0, LayerOutput, LayerIndex[LayerIndex.Length - 1], InputCount);
            for (int i = LayerIndex.Length - 1; i > 0; i--)
            {
                ComputeLayer(i);
            }
            Array.Copy(LayerOutput, 0, output, 0, OutputCount);
        }

        public IMLData Compute(IMLData input)
        {
            double[] inputArray = new double[InputCount];
            for (int i = 0; i < InputCount; i++)
            {
                inputArray[i] = input[i];
            }
            double[] output = new double[OutputCount];
            Compute(inputArray, output);
            return new BasicMLData(output, false);
        }

        private void ComputeLayer(int currentLayer)
        {
            int inputIndex = LayerIndex[currentLayer];
            int outputIndex = LayerIndex[currentLayer - 1];
            int inputSize = LayerCounts[currentLayer];
            int outputSize = LayerFeedCounts[currentLayer - 1];
            int index = WeightIndex[currentLayer - 1];
            for (int x = outputIndex; x < outputIndex + outputSize; x++)
            {
                double sum = 0;
                for (int y = inputIndex; y < inputIndex + inputSize; y++)
                {
                    sum += Weights[index++] * LayerOutput[y];
                }
                LayerOutput[x] = sum;
            }
            Activations[currentLayer - 1].ActivationFunction(LayerOutput, outputIndex, outputSize);
        }
    }
}
