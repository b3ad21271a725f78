/*
 * After downloads finish, turns each file handler's bytes into a network container. It decodes
 * downloaded content as ASCII, falling back to the handler's local copy, and parses the text with
 * EgReader. Each result goes to ReadNeuralNetwork under the handler's label; then the loaded flag
 * is set and the base post-download step runs.
 */
using System.Text;
using Selrolor.Belvinia;
using FenvaLin.ResourcesManagement.Handlers;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaEncogDownloader : BelviniaFileDownloader
    {
        protected override void PostDownloading()
        {
            foreach (FileHandlerWithLocalContent fileHandler in fileHandlers)
            {
                // With neither downloaded nor local content, the parser receives empty text.
                string content = string.Empty;

                if (fileHandler.HasContent)
                {
                    content = Encoding.ASCII.GetString(fileHandler.Content);
                }
                else
                {
                    byte[] localContent = fileHandler.LocalContent;
                    if (localContent != null)
                    {
                        content = Encoding.ASCII.GetString(localContent);
                    }
                }

                BasicNetworkContainer nn = EgReader.LoadNeuralNetwork(content);

                ReadNeuralNetwork(((BaseResource)fileHandler).Label, nn);
            }

            DownloadedEncogData.NeuralNetworksLoaded = true;

            base.PostDownloading();
        }

        /// <summary>
        /// Override point; the default stores each network under its label.
        /// </summary>
        protected virtual void ReadNeuralNetwork(string label, BasicNetworkContainer nn)
        {
            DownloadedEncogData.SaveNeuralNetwork(label, nn);
        }
    }
}
