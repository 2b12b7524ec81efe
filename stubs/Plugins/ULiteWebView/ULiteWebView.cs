// Stand-in for the ULiteWebView plug-in: a web view over the game, whose device side is a page fetcher built on AULite4Platform.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

public class ULiteWebView
{
    static ULiteWebView instance;
    public static ULiteWebView Instance { get { return instance ?? (instance = new ULiteWebView()); } }

    readonly PageFetcher platform = new PageFetcher();
    readonly Dictionary<string, Action<string>> jsActions = new Dictionary<string, Action<string>>();

    public void Show(int top, int bottom, int left, int right) { platform.Show(top, bottom, left, right); }
    public void AddHeader(string key, string value) { platform.AddHeader(key, value); }
    public void LoadUrl(string url) { platform.LoadUrl(url); }
    public void Close() { platform.Close(); }
    public void CallJS(string funName, string msg) { platform.CallJS(funName, msg); }

    public void RegistJsInterfaceAction(string name, Action<string> action) { jsActions[name] = action; }
    public void UnregistJsInterfaceAction(string name) { jsActions.Remove(name); }

    /// <summary>The page side: the page's script calls the registered action `name` with msg (false when none is registered).</summary>
    public bool OnJsCall(string name, string msg)
    {
        Action<string> action;
        if (!jsActions.TryGetValue(name, out action)) return false;
        action(msg);
        return true;
    }

    /// <summary>What the device's view shows: margins (top, bottom, left, right) while shown, the page and the calls sent into it.</summary>
    public bool IsShown { get { return platform.Margins != null; } }
    public int[] Margins { get { return platform.Margins; } }
    public string Url { get { return platform.Url; } }
    public Dictionary<string, string> Headers { get { return platform.Headers; } }
    /// <summary>The running (or last) page load; wait on it before reading StatusCode/Body.</summary>
    public Task Loading { get { return platform.Loading; } }
    public int StatusCode { get { return platform.StatusCode; } }
    public string Body { get { return platform.Body; } }
    public string Error { get { return platform.Error; } }
    public List<KeyValuePair<string, string>> JsCalls { get { return platform.JsCalls; } }

    /// <summary>The device's web view: a real GET of the page with the headers given so far.</summary>
    class PageFetcher : AULite4Platform
    {
        static readonly HttpClient http = new HttpClient();
        public int[] Margins;
        public string Url, Body, Error;
        public int StatusCode;
        public Task Loading = Task.FromResult(0);
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        public readonly List<KeyValuePair<string, string>> JsCalls = new List<KeyValuePair<string, string>>();

        public override void Show(int top, int bottom, int left, int right) { Margins = new[] { top, bottom, left, right }; }
        public override void AddHeader(string key, string value) { Headers[key] = value; }

        public override void LoadUrl(string url)
        {
            Url = url; Body = Error = null; StatusCode = 0;
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            foreach (var h in Headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            Loading = Load(request);
        }

        async Task Load(HttpRequestMessage request)
        {
            string url = Url;
            try
            {
                using (var response = await http.SendAsync(request).ConfigureAwait(false))
                {
                    string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (Url != url) return; // closed or another page loaded meanwhile
                    StatusCode = (int)response.StatusCode; Body = body;
                }
            }
            catch (Exception e) { if (Url == url) Error = e.Message; }
        }

        public override void Close()
        {
            Margins = null; Url = Body = Error = null; StatusCode = 0;
            Headers.Clear(); JsCalls.Clear();
        }

        public override void CallJS(string funName, string msg) { JsCalls.Add(new KeyValuePair<string, string>(funName, msg)); }
    }
}
