// Stand-in level host map (no outside library): points the addresses the code names (e.g. https://platform.example)
// at this machine. Entries come from the environment variable HOST_MAP ("host=baseUrl;host2=baseUrl2") and from Set().
// The HTTP stand-ins (BestHTTP, UnityWebRequest) call Resolve for every request.
using System;
using System.Collections.Concurrent;

namespace StubsNet
{
    public static class HostMap
    {
        static readonly ConcurrentDictionary<string, Uri> entries = Load();

        static ConcurrentDictionary<string, Uri> Load()
        {
            var map = new ConcurrentDictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
            var text = Environment.GetEnvironmentVariable("HOST_MAP");
            if (string.IsNullOrEmpty(text)) return map;
            foreach (var entry in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = entry.Split('=', 2);
                if (parts.Length == 2) map[parts[0].Trim()] = new Uri(parts[1].Trim());
            }
            return map;
        }

        public static void Set(string host, string baseUrl)
        {
            entries[host] = new Uri(baseUrl);
        }

        // The request's scheme, host and port are replaced by the entry's; path and query stay.
        public static Uri Resolve(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri || !entries.TryGetValue(uri.Host, out var target)) return uri;
            var builder = new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port };
            return builder.Uri;
        }
    }
}
