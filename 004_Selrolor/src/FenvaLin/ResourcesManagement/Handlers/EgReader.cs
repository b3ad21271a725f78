using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Encog.ML;
using Encog.ML.Factory;
using Encog.Neural.Networks;

namespace FenvaLin.ResourcesManagement.Handlers
{
    /// <summary>
    /// Reads a neural network file: "key=value" lines (section lines in brackets are skipped) giving
    /// the version, the used inputs, the feed-forward architecture and the weights.
    /// </summary>
    public static class EgReader
    {
        public static BasicNetworkContainer LoadNeuralNetwork(string content)
        {
            var values = new Dictionary<string, string>();
            using (var reader = new StringReader(content))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int separator = line.IndexOf('=');
                    if (separator > 0 && !line.StartsWith("["))
                    {
                        values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                    }
                }
            }

            List<bool> inputsList = values["inputs"].Split(',').Select(input => input.Trim() != "0").ToList();
            double[] weights = values["weights"].Split(',').Select(weight => double.Parse(weight, CultureInfo.InvariantCulture)).ToArray();

            IMLMethod method = new MLMethodFactory().Create("feedforward", values["architecture"], 0, 0);
            ((IMLEncodable)method).DecodeFromArray(weights);

            return new BasicNetworkContainer((BasicNetwork)method, inputsList, values["version"]);
        }
    }
}
