/*
 * Reads a sheet of start-up file entries and sorts each row's file name by its Type column into
 * spreadsheet, Encog and asset bundle lists. Each list is then handed to its own downloader.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    public class BelviniaStartFilesSheetDownloader : BelviniaSheetDownloader
    {
        private enum FileType
        {
            Spreadsheet,
            Encog,
            AssetBundle,
        }
        
        [Header("Start Files Setting")]
        [SerializeField]
        protected BelviniaFileDownloader StaticDataDownloader;
        [SerializeField]
        protected BelviniaFileDownloader EncogDataDownloader;
        [SerializeField]
        protected BelviniaFileDownloader AssetBundleDownloader;

        protected override void ReadSpreadsheet(string spreadsheetLabel, List<object> spreadsheet)
        {
            // A null sheet leaves all three downloaders untouched.
            if (spreadsheet != null)
            {
                var spreadFileNames = new List<string>();
                var encogFileNames = new List<string>();
                var assetFileNames = new List<string>();
                foreach (var data in spreadsheet)
                {
                    // Each row must be a dictionary with "Type" and "FileName" entries. Type is
                    // compared by exact, case-sensitive equality with the enum member's name. Rows
                    // with any other Type are skipped.
                    var item = data as Dictionary<string, object>;
                    var typeString = item["Type"] as string;
                    if (typeString.Equals(FileType.Spreadsheet.ToString()))
                    {
                        spreadFileNames.Add(item["FileName"] as string);
                    }
                    else if (typeString.Equals(FileType.Encog.ToString()))
                    {
                        encogFileNames.Add(item["FileName"] as string);
                    }
                    else if (typeString.Equals(FileType.AssetBundle.ToString()))
                    {
                        assetFileNames.Add(item["FileName"] as string);
                    }
                }
                // Every downloader gets its list, even if that list is empty.
                StaticDataDownloader.SetFilesToDownload(spreadFileNames);
                EncogDataDownloader.SetFilesToDownload(encogFileNames);
                AssetBundleDownloader.SetFilesToDownload(assetFileNames);
            }
        }
    }
}
