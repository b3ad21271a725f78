using FenvaLin.FileManagement;
using Selrolor.Belvinia.Entities;

namespace FenvaLin.ResourcesManagement.Handlers
{
    /// <summary>
    /// File resource with the content downloaded in this run, or else the copy cached by the FileManager.
    /// </summary>
    public class FileHandlerWithLocalContent : FileHandler
    {
        public byte[] Content { get; set; }

        public bool HasContent
        {
            get
            {
                return Content != null;
            }
        }

        public byte[] LocalContent
        {
            get
            {
                return FileManager.Instance.LoadFile(Label);
            }
        }

        public FileHandlerWithLocalContent(FileHandler fileHandler, string label)
        {
            Id = fileHandler.Id;
            Label = label;
            Path = fileHandler.Path;
            Mimetype = fileHandler.Mimetype;
            Version = fileHandler.Version;
            Created = fileHandler.Created;
            Updated = fileHandler.Updated;
            Properties = fileHandler.Properties;
        }
    }
}
