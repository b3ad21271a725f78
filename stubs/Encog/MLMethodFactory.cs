// Stand-in for Encog's MLMethodFactory (Encog.ML.Factory): creates the "feedforward" method from an architecture string
// such as "4:B->SIGMOID->5:B->SIGMOID->1" (a count, ":B" for a bias neuron, "?" for the given input/output count;
// an activation name applies to the layers after it, the default being linear).
using System;
using System.Collections.Generic;
using Encog.Engine.Network.Activation;
using Encog.Neural.Networks;

namespace Encog.ML.Factory
{
    public class MLMethodFactory
    {
        public const string TypeFeedforward = "feedforward";

        public IMLMethod Create(string methodType, string architecture, int input, int output)
        {
            if (!string.Equals(methodType, TypeFeedforward, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Encog stand-in: unknown method type " + methodType);
            }
            var layers = new List<(int, bool, IActivationFunction)>();
            IActivationFunction activation = new ActivationLinear();
            bool inputDone = false;
            foreach (string rawPart in architecture.Split(new[] { "->" }, StringSplitOptions.None))
            {
                string part = rawPart.Trim().ToUpperInvariant();
                if (part == "SIGMOID") { activation = new ActivationSigmoid(); continue; }
                if (part == "TANH") { activation = new ActivationTANH(); continue; }
                if (part == "LINEAR") { activation = new ActivationLinear(); continue; }
                bool bias = part.EndsWith(":B");
                string count = bias ? part.Substring(0, part.Length - 2) : part;
                int neurons = count == "?" ? (inputDone ? output : input) : int.Parse(count);
                inputDone = true;
                layers.Add((neurons, bias, activation));
            }
            var network = new BasicNetwork();
            network.FinalizeStructure(layers);
            return network;
        }
    }
}
