using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Encog.Neural.Networks;
using Encog.Persist;

namespace FenvaLin.ResourcesManagement.Handlers
{
    /// <summary>
    /// Reads a neural network saved in Encog's EG format; its [BASIC:PARAMS] give the network "version"
    /// and the "inputs" it uses (1/0 for each input of the AI).
    /// </summary>
    public static class EgReader
    {
        public static BasicNetworkContainer LoadNeuralNetwork(string content)
        {
            BasicNetwork network;
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(content)))
            {
                network = (BasicNetwork)EncogDirectoryPersistence.LoadObject(stream);
            }

            List<bool> inputsList = network.Properties["inputs"].Split(',').Select(input => input.Trim() != "0").ToList();

            return new BasicNetworkContainer(network, inputsList, network.Properties["version"]);
        }
    }
}
