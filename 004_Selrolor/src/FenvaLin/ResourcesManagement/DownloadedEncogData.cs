using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement
{
    /// <summary>
    /// Neural networks read by the Encog downloader, kept until the AI static data takes them.
    /// </summary>
    public static class DownloadedEncogData
    {
        private static Dictionary<string, BasicNetworkContainer> neuralNetworks = new Dictionary<string, BasicNetworkContainer>();

        public static bool NeuralNetworksLoaded { get; set; }

        public static void SaveNeuralNetwork(string name, BasicNetworkContainer neuralNetwork)
        {
            neuralNetworks[name] = neuralNetwork;
        }

        public static BasicNetworkContainer LoadNeuralNetwork(string name)
        {
            BasicNetworkContainer neuralNetwork;
            return neuralNetworks.TryGetValue(name, out neuralNetwork) ? neuralNetwork : null;
        }

        public static void RemoveNeuralNetwork(string name)
        {
            neuralNetworks.Remove(name);
        }
    }
}
