using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FenvaLin.ResourcesManagement.Handlers;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Downloads spreadsheets (JSON lists of rows, UTF-16 text) and reads each of them.
    /// </summary>
    public class BelviniaSheetDownloader : BelviniaFileDownloader
    {
        protected override void PostDownloading()
        {
            foreach (FileHandlerWithLocalContent fileHandler in fileHandlers)
            {
                if (!DownloadedSpreadsheetData.AllSpreadsheetsNames.Contains(fileHandler.Label))
                {
                    DownloadedSpreadsheetData.AllSpreadsheetsNames.Add(fileHandler.Label);
                }

                List<object> spreadsheet;
                try
                {
                    byte[] content = fileHandler.HasContent ? fileHandler.Content : fileHandler.LocalContent;
                    spreadsheet = Helpers.JSONUtility.DeserializeMany(Encoding.Unicode.GetString(content)).ToList();
                }
                catch (Exception ex)
                {
                    OnFail(new Exception("[SheetDownloader] Can't read spreadsheet: " + fileHandler.Label, ex));
                    return;
                }

                ReadSpreadsheet(fileHandler.Label, spreadsheet);
            }

            DownloadedSpreadsheetData.SpreadsheetsLoaded = true;

            base.PostDownloading();
        }

        protected virtual void ReadSpreadsheet(string spreadsheetLabel, List<object> spreadsheet)
        {
            DownloadedSpreadsheetData.SaveSpreadsheet(spreadsheetLabel, spreadsheet);
        }
    }
}
