/*
 * Serializable record of one file's name, size, version number and optional creation time.
 */
namespace FenvaLin.FileManagement
{
	using System;

    [Serializable()]
    public class FileHistoryEntry {

		public FileHistoryEntry()
		{
		}
			
		public System.Nullable<DateTime> fileCreationTime;
        public string fileName;
        public long fileSize;
        public uint version;
	}
}
