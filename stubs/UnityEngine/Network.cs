// Stand-in for the Unity engine (UnityEngine): WWW and Ping, made for real against the host named by NET_HOST.
using System;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    // NET_HOST (host[:port], default 127.0.0.1) stands in for whatever host the game names.
    static class NetHost
    {
        internal static string Value
        {
            get
            {
                string value = Environment.GetEnvironmentVariable("NET_HOST");
                return string.IsNullOrEmpty(value) ? "127.0.0.1" : value;
            }
        }

        // Scheme becomes http and the host NET_HOST; path and query are kept.
        internal static string MapUrl(string url) => new Uri(new Uri("http://" + Value + "/"), new Uri(url).PathAndQuery).ToString();
    }

    // The request starts at once; the frame that first asks whether it is finished waits for the reply (at most the
    // 5 s time-out), so a reply takes one frame of game time whatever the speed of the frame loop.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        readonly Task request;
        byte[] data = new byte[0];
        string failure;

        public WWW(string url)
        {
            request = Task.Run(() => Fetch(url));
        }

        public override bool keepWaiting => !Finished;
        public string error => Finished ? failure : null;
        public byte[] bytes => Finished ? data : new byte[0];
        public string text => new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');

        // Releases the downloaded data.
        public void Dispose() => data = new byte[0];

        bool Finished
        {
            get
            {
                request.Wait(TimeSpan.FromSeconds(6));
                return request.IsCompleted;
            }
        }

        // file:// URLs are read from disk; a plain path is no URL and fails, as in the engine; anything else goes to
        // NET_HOST over http.
        async Task Fetch(string url)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) data = File.ReadAllBytes(new Uri(url).LocalPath);
                else if (!url.Contains("://")) failure = "<url> malformed";
                else
                {
                    string mapped = NetHost.MapUrl(url);
                    using HttpResponseMessage response = await client.GetAsync(mapped);
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                data = new byte[0];
                failure = e.GetBaseException().Message;
            }
        }
    }

    // Pings NET_HOST's host (whatever address the game names). As with an unanswered ping, a failed one never
    // becomes done: the game's own time-outs take over. The first poll waits for the reply (at most 2 s).
    public class Ping
    {
        readonly Task<bool> reply;

        public Ping(string address)
        {
            string host = new Uri("http://" + NetHost.Value).Host;
            reply = Task.Run(async () =>
            {
                try
                {
                    using var ping = new System.Net.NetworkInformation.Ping();
                    return (await ping.SendPingAsync(host, 2000)).Status == IPStatus.Success;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        public bool isDone
        {
            get
            {
                reply.Wait(TimeSpan.FromSeconds(3));
                return reply.IsCompleted && reply.Result;
            }
        }

        public void DestroyPing() { }
    }
}
