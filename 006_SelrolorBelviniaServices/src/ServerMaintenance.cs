using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Selrolor.Belvinia.Services
{
    //
    // The platform's planned maintenance window for a game (GET /maintenance/{gameId}, no session):
    // {"start_time": iso, "end_time": iso}, or {} when none is planned.
    // The last answer is kept in the cache folder, so Info is known before the first request ends.
    //
    public class ServerMaintenance : PlatformRequestFactory
    {
        private const string serviceUrl = "/maintenance";
        private const string cacheFileName = "server_maintenance.json";

        private readonly string gameId;
        private readonly string cacheFile;

        public MaintenanceInfo Info { get; private set; }
        public Exception Error { get; private set; }

        public ServerMaintenance(string gameId, string cachePath)
        {
            this.gameId = gameId;
            cacheFile = string.IsNullOrEmpty(cachePath) ? null : cachePath + cacheFileName;

            if (cacheFile != null && File.Exists(cacheFile))
            {
                try
                {
                    Info = MaintenanceInfo.FromDictionary(serializer.DeserializeSingle(File.ReadAllText(cacheFile)));
                }
                catch (Exception)
                {
                    Info = null;
                }
            }
        }

        public IEnumerator GetInfo()
        {
            var url = new UrlBuilder(serviceUrl)
                .WithUrlParameters(gameId)
                .BuildFullUrl();

            string text = null;
            var request = PrepareGetSingleValueRequest(url, body => { text = body; return MaintenanceInfo.FromDictionary(serializer.DeserializeSingle(body)); }, false);
            yield return request.Send();

            Error = request.Error;
            if (request.IsSuccessful)
            {
                Info = request.Result;
                if (cacheFile != null)
                {
                    File.WriteAllText(cacheFile, text);
                }
            }
        }
    }

    public class MaintenanceInfo
    {
        public DateTime StartTime { get; private set; }
        public DateTime EndTime { get; private set; }

        public bool IsMaintenanceInProgress(DateTime now)
        {
            return StartTime <= now && now < EndTime;
        }

        // null when no maintenance is planned; ArgumentException when the window is malformed
        public static MaintenanceInfo FromDictionary(IDictionary<string, object> dict)
        {
            object start, end;
            if (!dict.TryGetValue("start_time", out start) || start == null)
            {
                return null;
            }
            if (!dict.TryGetValue("end_time", out end) || !(start is string) || !(end is string))
            {
                throw new ArgumentException("Malformed maintenance info");
            }

            return new MaintenanceInfo
            {
                StartTime = Utils.Utils.FromISODateTimeFormat((string)start),
                EndTime = Utils.Utils.FromISODateTimeFormat((string)end),
            };
        }
    }
}
