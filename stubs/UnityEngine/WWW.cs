// Stand-in for WWW and WWWForm: real HTTP (GET, or a form POST as application/x-www-form-urlencoded), completing
// in the background; the game sees the result on the frames after it arrived.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value ?? ""));
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
    }

    public sealed class WWW : IDisposable
    {
        /// <summary>
        /// The 30-second timeout belongs only to this stub; Unity's WWW sets none of its own.
        /// </summary>
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<WWW> pending = new List<WWW>();
        internal static bool InFlight { get { lock (pending) return pending.Count > 0; } }
        // results are seen from the start of the frame after they arrived
        internal static void Frame() { lock (pending) pending.RemoveAll(w => w.done = w.arrived); }
        internal static void Reset() { lock (pending) pending.Clear(); }
        volatile bool arrived;
        bool done;
        byte[] body = new byte[0];
        string err;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        public WWW(string url, WWWForm form)
        {
            lock (pending) pending.Add(this);
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage r;
                    if (form == null) r = await http.GetAsync(url, cancel.Token);
                    else
                    {
                        var content = new ByteArrayContent(form.data);
                        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        r = await http.PostAsync(url, content, cancel.Token);
                    }
                    body = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { err = e.Message; }
                finally { arrived = true; }
            });
        }
        public bool isDone => done;
        public string error => done ? err : null;
        public string text => done ? Encoding.UTF8.GetString(body) : "";
        public void Dispose() => cancel.Cancel();
    }
}
