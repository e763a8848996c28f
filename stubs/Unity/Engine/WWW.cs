// Stand-in for the Unity engine, written for this project: WWW. file:// URLs and plain paths are read synchronously;
// http(s) goes through UnityHost.WebResponder if set, else System.Net.Http on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool done;
        byte[] data = Array.Empty<byte>();
        string err;
        Dictionary<string, string> headers = new Dictionary<string, string>();

        public string url { get; }
        public bool isDone => done;
        /// <summary>
        /// Progress jumps straight from 0 to 1 when the request finishes; Unity reports partial
        /// download progress in between.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public string error => done ? err : null;
        public byte[] bytes => done ? data : Array.Empty<byte>();
        public string text => done ? Encoding.UTF8.GetString(data) : "";
        public Dictionary<string, string> responseHeaders => headers;
        public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
        public override bool keepWaiting => !done;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            try
            {
                var responder = UnityHost.WebResponder;
                if (responder != null)
                {
                    var reply = responder(url);
                    if (reply != null) { Finish(reply, null); return; }
                }
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { Finish(File.ReadAllBytes(new Uri(url).LocalPath), null); return; }
                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                { Finish(File.ReadAllBytes(url), null); return; }
            }
            catch (Exception e) { Finish(null, e.Message); return; }
            HttpRequestMessage request;   // a URL with no host ("http:///...") is an error of this WWW, as in Unity
            try { request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url); } catch (Exception e) { Finish(null, e.Message); return; }
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null) foreach (var kv in headers) if (!request.Headers.TryAddWithoutValidation(kv.Key, kv.Value)) request.Content?.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
            Task.Run(async () =>
            {
                try
                {
                    using var resp = await http.SendAsync(request).ConfigureAwait(false);
                    var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    var h = new Dictionary<string, string>();
                    foreach (var kv in resp.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(",", kv.Value);
                    foreach (var kv in resp.Content.Headers) h[kv.Key.ToUpperInvariant()] = string.Join(",", kv.Value);
                    headers = h;
                    Finish(body, resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase);
                }
                catch (Exception e) { Finish(null, e.InnerException?.Message ?? e.Message); }
            });
        }
        void Finish(byte[] body, string error) { data = body ?? Array.Empty<byte>(); err = error; done = true; }

        public void LoadImageIntoTexture(Texture2D tex) { if (tex != null && done && data.Length > 0) tex.LoadImage(data); }
        /// <summary>
        /// Does nothing here, so a running request still completes; Unity's Dispose stops the
        /// request and frees its resources.
        /// </summary>
        public void Dispose() { }
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
    }
}
