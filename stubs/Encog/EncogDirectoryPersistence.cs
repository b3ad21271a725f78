// Stand-in for Encog's EG persistence (Encog.Persist): reads a BasicNetwork from Encog's EG text format,
// as far as a feed-forward network needs: the [BASIC:PARAMS] properties, the flat arrays of [BASIC:NETWORK]
// and the activation class names of [BASIC:ACTIVATION] (sigmoid, tanh, linear). Large-array ("##") blocks are not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Encog.Engine.Network.Activation;
using Encog.Neural.Networks;

namespace Encog.Persist
{
    public static class EncogDirectoryPersistence
    {
        public static object LoadObject(Stream stream)
        {
            var network = new BasicNetwork();
            var values = new Dictionary<string, string>();
            var activations = new List<IActivationFunction>();
            string section = null;
            string line;
            var reader = new StreamReader(stream);
            string header = reader.ReadLine();
            if (header == null || !header.StartsWith("encog,BasicNetwork"))
            {
                throw new NotSupportedException("Encog stand-in: not an EG BasicNetwork: " + header);
            }
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                if (line.StartsWith("["))
                {
                    section = line;
                    continue;
                }
                if (section == "[BASIC:ACTIVATION]")
                {
                    string name = line.Split(',')[0].Trim('"');
                    name = name.Substring(name.LastIndexOf('.') + 1);
                    activations.Add(name == "ActivationSigmoid" ? new ActivationSigmoid()
                        : name == "ActivationTANH" ? new ActivationTANH()
                        : name == "ActivationLinear" ? (IActivationFunction)new ActivationLinear()
                        : throw new NotSupportedException("Encog stand-in: activation " + name));
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                if (section == "[BASIC:PARAMS]")
                {
                    network.Properties[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
                else if (section == "[BASIC:NETWORK]")
                {
                    values[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            }

            network.InputCount = int.Parse(values["inputCount"], CultureInfo.InvariantCulture);
            network.OutputCount = int.Parse(values["outputCount"], CultureInfo.InvariantCulture);
            network.LayerCounts = Ints(values["layerCounts"]);
            network.LayerFeedCounts = Ints(values["layerFeedCounts"]);
            network.LayerIndex = Ints(values["layerIndex"]);
            network.WeightIndex = Ints(values["weightIndex"]);
            network.Weights = Doubles(values["weights"]);
            network.LayerOutput = Doubles(values["output"]);
            network.Activations = activations.ToArray();
            return network;
        }

        private static int[] Ints(string csv)
        {
            return csv.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }

        private static double[] Doubles(string csv)
        {
            return csv.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
