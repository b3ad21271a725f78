using System.Collections.Generic;

namespace FenvaLin.ResourcesManagement
{
    /// <summary>
    /// Spreadsheets read by the sheet downloaders, kept until the static data takes them.
    /// </summary>
    public static class DownloadedSpreadsheetData
    {
        private static Dictionary<string, List<object>> spreadsheets = new Dictionary<string, List<object>>();
        private static List<string> allSpreadsheetsNames = new List<string>();

        public static bool SpreadsheetsLoaded { get; set; }

        public static List<string> AllSpreadsheetsNames
        {
            get
            {
                return allSpreadsheetsNames;
            }
        }

        public static void SaveSpreadsheet(string name, List<object> spreadsheet)
        {
            spreadsheets[name] = spreadsheet;
            if (!allSpreadsheetsNames.Contains(name))
            {
                allSpreadsheetsNames.Add(name);
            }
        }

        public static List<object> LoadSpreadsheet(string name)
        {
            List<object> spreadsheet;
            return spreadsheets.TryGetValue(name, out spreadsheet) ? spreadsheet : null;
        }

        public static void RemoveSpreadsheet(string name)
        {
            spreadsheets.Remove(name);
        }
    }
}
