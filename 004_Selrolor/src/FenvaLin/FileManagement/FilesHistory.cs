/*
 * Keeps an in-memory dictionary of file entries keyed by file name and persists it to a binary
 * file in FileManager.FilePath. The constructor loads that file, and each AddFileEntry rewrites
 * the whole file from the dictionary. The format is a marker int, an entry count, then for each
 * entry its name, a has-date flag, the optional date, its size and its version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace FenvaLin.FileManagement
{
    public class FilesHistory
    {
        private const string historyFileName = "FilesHistory.dat";
        private const int historyFormatMarker = 0x46484631;
        private Dictionary<string, FileHistoryEntry> history;

        #region CONSTRUCTORS

        public FilesHistory()
        {
            LoadHistoryFile();
        }

        #endregion

        #region METHODS

        /// <summary>
        /// Clears the existing dictionary, then replaces it with the one read from disk, or with an
        /// empty one when the file is missing.
        /// </summary>
        public void LoadHistoryFile()
        {
            if (history != null)
                history.Clear();

            if (File.Exists(FileManager.FilePath + historyFileName))
            {
                FileStream file = File.Open(FileManager.FilePath + historyFileName, FileMode.Open);
                history = ReadHistory(new BinaryReader(file));
                file.Close();
            }
            else
            {
                history = new Dictionary<string, FileHistoryEntry>();
            }
        }

        /// <summary>
        /// Checks the file on disk rather than the dictionary, so it reports false after
        /// RemoveHistoryFile even while entries remain in memory.
        /// </summary>
        public bool HasAnyHistory()
        {
            return File.Exists(FileManager.FilePath + historyFileName);
        }

        public void SaveHistoryFile()
        {
            FileStream file = File.Create(FileManager.FilePath + historyFileName);

            WriteHistory(new BinaryWriter(file));
            file.Close();
        }

        /// <summary>
        /// Only the disk file goes; the dictionary keeps its entries, and the next AddFileEntry
        /// writes them all back.
        /// </summary>
        public void RemoveHistoryFile()
        {
            File.Delete(FileManager.FilePath + historyFileName);
        }

        /// <summary>
        /// An entry with the same name replaces the earlier one.
        /// </summary>
        public void AddFileEntry(FileHistoryEntry fileHistory)
        {
            history[fileHistory.fileName] = fileHistory;
            SaveHistoryFile();
        }

        public FileHistoryEntry GetFileEntry(string fileName)
        {
            if (history.ContainsKey(fileName))
            {
                return history[fileName];
            }

            return null;
        }

        private static Dictionary<string, FileHistoryEntry> ReadHistory(BinaryReader reader)
        {
            var result = new Dictionary<string, FileHistoryEntry>();

            // A file shorter than the 8-byte header or with a different marker gives an empty
            // history instead of an exception.
            if (reader.BaseStream.Length < 8 || reader.ReadInt32() != historyFormatMarker)
                return result;

            int count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                FileHistoryEntry entry = new FileHistoryEntry();
                entry.fileName = reader.ReadString();
                // The read order must match WriteHistory field for field; the date is read only
                // when its flag is true.
                entry.fileCreationTime = reader.ReadBoolean() ? DateTime.FromBinary(reader.ReadInt64()) : (DateTime?)null;
                entry.fileSize = reader.ReadInt64();
                entry.version = reader.ReadUInt32();
                result[entry.fileName] = entry;
            }

            return result;
        }

        private void WriteHistory(BinaryWriter writer)
        {
            writer.Write(historyFormatMarker);
            writer.Write(history.Count);

            foreach (FileHistoryEntry entry in history.Values)
            {
                writer.Write(entry.fileName);
                // ToBinary keeps the DateTime kind, which FromBinary restores on load.
                writer.Write(entry.fileCreationTime.HasValue);
                if (entry.fileCreationTime.HasValue)
                    writer.Write(entry.fileCreationTime.Value.ToBinary());
                writer.Write(entry.fileSize);
                writer.Write(entry.version);
            }

            writer.Flush();
        }

        #endregion
    }
}
