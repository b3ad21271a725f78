/*
 * Stores byte files in the app's temporary cache directory and records each completed save (name,
 * date, size, version) in a FilesHistory index, which FileNeedUpdate consults to decide whether a
 * file must be written again. Awake creates that index, and its constructor loads the index file,
 * so every history-related call depends on Awake having run first. The streamed-save overload with
 * a completion flag appends chunks at a resumable offset and records the history entry only when
 * the download is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace FenvaLin.FileManagement
{
    public class FileManager : Singleton<FileManager>
    {
        private FilesHistory filesHistoryFile;

        /// <summary>
        /// Ends with a directory separator so callers can append a bare file name directly.
        /// </summary>
        public static string FilePath
        {
            get { return Application.temporaryCachePath + Path.DirectorySeparatorChar; }
        }

        #region MONOBEHAVIOUR METHODS

        /// <summary>
        /// Until this runs filesHistoryFile is null, so the history, save and update-check methods
        /// would throw.
        /// </summary>
        protected void Awake()
        {
            filesHistoryFile = new FilesHistory();
        }

        #endregion

        #region METHODS

        public void ClearFilesHistory()
        {
            filesHistoryFile.RemoveHistoryFile();
        }

        public void ReloadFilesHistory()
        {
            filesHistoryFile.LoadHistoryFile();
        }

        public bool HasAnyHistory()
        {
            return filesHistoryFile.HasAnyHistory();
        }

        /// <summary>
        /// The history entry is added and persisted before the bytes are written, and its size is
        /// the full array length.
        /// </summary>
        public void SaveFile(string fileName, DateTime? fileDate, byte[] bytes, uint fileVersion, bool iCloudBackup = true)
        {
            FileHistoryEntry _fileHistory = new FileHistoryEntry
            {
                fileName = fileName,
                fileCreationTime = fileDate,
                fileSize = bytes.LongLength,
                version = fileVersion
            };

            filesHistoryFile.AddFileEntry(_fileHistory);

            string _fileName = FilePath + fileName;

            File.WriteAllBytes(_fileName, bytes);
        }

        /// <summary>
        /// Returns the end position after writing, which the caller passes back as the next offset
        /// to resume. Example: offset 100 on a 150-byte file truncates it to 100, then chunks of 20
        /// and 30 bytes return 150. With a null list the given offset comes back unchanged.
        /// </summary>
        public long SaveStreamedFile(string fileName, DateTime? fileDate, List<byte[]> bytesList,
            long offset, bool isDownloadComplete, uint fileVersion)
        {
            Debug.LogError("Enable Device.SetNoBackupFlag when file is saved! - Apple Rejection 2016-07-01");

            var _fileStream = File.Open(FilePath + fileName, FileMode.OpenOrCreate);

            // Drops bytes beyond the offset left by an earlier attempt, so the file ends exactly
            // after the last chunk written here.
            if (offset < _fileStream.Length)
            {
                _fileStream.SetLength(offset);
            }

            _fileStream.Position = offset;

            if (bytesList != null)
            {
                foreach (byte[] bytes in bytesList)
                {
                    _fileStream.Write(bytes, 0, bytes.Length);
                    // Keeps each following chunk appended at the current end of the file.
                    _fileStream.Position = _fileStream.Length;
                }
            }

            offset = _fileStream.Position;

            _fileStream.Close();

            // Only a complete download gets an entry, with the final offset as its size, so a
            // partial file has no entry and FileNeedUpdate keeps returning true for it.
            if (isDownloadComplete)
            {
                FileHistoryEntry _fileHistory = new FileHistoryEntry
                {
                    fileName = fileName,
                    fileCreationTime = fileDate,
                    fileSize = offset,
                    version = fileVersion
                };

                filesHistoryFile.AddFileEntry(_fileHistory);
            }

            return offset;
        }

        /// <summary>
        /// Overwrites in place at the offset without truncating and without touching the history,
        /// so bytes past the written range remain.
        /// </summary>
        public void SaveStreamedFile(string fileName, DateTime? fileDate, byte[] bytes, long offset)
        {
            var _fileStream = File.Open(FilePath + fileName, FileMode.OpenOrCreate);

            _fileStream.Position = offset;
            _fileStream.Write(bytes, 0, bytes.Length);

            _fileStream.Close();
        }

        /// <summary>
        /// Returns null for a missing file after calling the restart helper, so callers must handle
        /// a null result.
        /// </summary>
        public byte[] LoadFile(string fileName)
        {
            if (FileExists(fileName))
            {
                byte[] _file = File.ReadAllBytes(FilePath + fileName);

                return _file;
            }
            else
            {
                Debug.LogError("[FileManager] File: " + fileName +
                               " does not exists! - Assuming game cache removed. Restarting loading without skipping cached files.");
                Helpers.RestartLoadingWithoughSkippingCachedFiles();

                return null;
            }
        }

        public bool DeleteFile(string filename)
        {
            if (FileExists(filename))
            {
                File.Delete(FilePath + filename);
                Debug.Log("File " + filename + " deleted!");

                return true;
            }
            else
            {
                Debug.Log("File " + filename + " does not exist!");
                return false;
            }
        }

        public bool FileExists(string fileName)
        {
            return File.Exists(FilePath + fileName);
        }

        /// <summary>
        /// Returns false only when the file exists, has an entry, both dates are set, the stored
        /// date is not older than the new one and the versions match. Example: stored 10:00 v3
        /// against new 09:00 v3 gives false; against new v4 it gives true.
        /// </summary>
        public bool FileNeedUpdate(string fileName, DateTime? newFileCreationTime, uint newFileVersion)
        {
            if (FileExists(fileName))
            {
                FileHistoryEntry _fileHistoryEntry = filesHistoryFile.GetFileEntry(fileName);

                if (_fileHistoryEntry != null)
                {
                    var _historyDate = _fileHistoryEntry.fileCreationTime;

                    if (_historyDate != null && newFileCreationTime != null)
                    {
                        if (_historyDate >= newFileCreationTime && _fileHistoryEntry.version == newFileVersion)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        #endregion
    }
}
