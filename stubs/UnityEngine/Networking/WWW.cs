// Stand-in for Unity's UnityEngine.WWW: a real HTTP GET through HttpClient, sent only to local addresses that the GAME_HOST_MAP setting maps the URL's host to.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {
    /// <summary>
    /// GAME_HOST_MAP lists "host=address" pairs separated by commas, e.g.
    /// "scores.example.com=127.0.0.1:8080,other.example.com=http://localhost:9000". An address without a
    /// scheme is a plain HTTP server. A URL whose host is neither mapped nor a loopback address is not sent
    /// and finishes with an error, so no run reaches the internet.
    /// </summary>
    public class WWW : CustomYieldInstruction {
        static readonly HttpClient s_client = new HttpClient();

        readonly Task<string[]> _task;

        public WWW(string url) {
            _task = Fetch(url);
        }

        public bool isDone { get { return _task.IsCompleted; } }

        /// <summary>The response body once done; empty before that or on error.</summary>
        public string text { get { return isDone ? _task.Result[0] : ""; } }

        /// <summary>Null on success; the failure otherwise (set once done).</summary>
        public string error { get { return isDone ? _task.Result[1] : null; } }

        public override bool keepWaiting { get { return !isDone; } }

        static async Task<string[]> Fetch(string url) {
            Uri target;
            string failure = MapToLocal(url, out target);
            if (failure != null) return new string[] { "", failure };
            try {
                using (HttpResponseMessage response = await s_client.GetAsync(target).ConfigureAwait(false)) {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) return new string[] { body, (int)response.StatusCode + " " + response.ReasonPhrase };
                    return new string[] { body, null };
                }
            } catch (Exception e) {
                return new string[] { "", e.Message };
            }
        }

        static string MapToLocal(string url, out Uri target) {
            target = null;
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return "Malformed URL: " + url;
            Dictionary<string, string> map = ReadHostMap();
            string address;
            if (map.TryGetValue(uri.Host.ToLowerInvariant(), out address)) {
                UriBuilder builder = new UriBuilder(uri);
                Uri mapped;
                if (address.Contains("://") && Uri.TryCreate(address, UriKind.Absolute, out mapped)) {
                    builder.Scheme = mapped.Scheme;
                    builder.Host = mapped.Host;
                    builder.Port = mapped.Port;
                } else {
                    builder.Scheme = "http";
                    int colon = address.LastIndexOf(':');
                    int port;
                    if (colon > 0 && int.TryParse(address.Substring(colon + 1), out port)) {
                        builder.Host = address.Substring(0, colon);
                        builder.Port = port;
                    } else {
                        builder.Host = address;
                        builder.Port = -1;
                    }
                }
                target = builder.Uri;
                return null;
            }
            if (uri.IsLoopback) {
                target = uri;
                return null;
            }
            return "Host " + uri.Host + " is not mapped to a local address in GAME_HOST_MAP; request not sent";
        }

        static Dictionary<string, string> ReadHostMap() {
            Dictionary<string, string> map = new Dictionary<string, string>();
            string setting = Environment.GetEnvironmentVariable("GAME_HOST_MAP");
            if (string.IsNullOrEmpty(setting)) return map;
            foreach (string pair in setting.Split(',')) {
                int eq = pair.IndexOf('=');
                if (eq <= 0) continue;
                map[pair.Substring(0, eq).Trim().ToLowerInvariant()] = pair.Substring(eq + 1).Trim();
            }
            return map;
        }
    }
}
