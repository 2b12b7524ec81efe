/*
 * Static helpers for form-posted HTTP requests. AsyncSend posts the payload through one shared
 * HttpClient and hands the response body to its callback, or an empty string on HTTP failure or
 * timeout. SendNet runs as a coroutine on GameMgr, polling for that body for up to 100 steps of
 * 0.03 s before parsing it into a WebHttpResponseData. SendHttpNet takes a JSON string and lifts
 * its "action" field into the request's Action, with the remaining fields as Data. It then reports
 * 1 with the data as JSON, or 0 with the message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using LitJson;
using UnityEngine;

public class WebHttpSender
{
    public static string SERVER_URL = "http://localhost:8003/interface";

    public const string KYE = "SIGN_KEY_PLACEHOLDER";
    public const string DEFAULT_MD5 = "000000000000000";

    /// <summary>
    /// Shared by every request. The 3000 ms timeout matches SendNet's polling window of 100 × 0.03
    /// s.
    /// </summary>
    private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromMilliseconds(3000) };

    public static void SendNet(WebHttpRequestData requestData, Action<WebHttpResponseData> responseCallback)
    {
        string reqStr = requestData.Request();
        GameMgr.Instance.StartCoroutine(SendNet(reqStr, responseCallback));
    }

    public static IEnumerator SendHttpNet(string sendData, Action<int, string> responseCallback)
    {
        Dictionary<string, object> reqJson = JsonMapper.ToObject<Dictionary<string, object>>(sendData);
        WebHttpRequestData requestData = new WebHttpRequestData();
        // The JSON must contain an action key. It is removed so that it is not also sent inside
        // Data.
        string action = _c.ToStr(reqJson["action"]);
        reqJson.Remove("action");
        requestData.Action = action;
        requestData.Data = reqJson;
        AsyncSend(requestData.Request(), delegate(string receiveData)
        {
            WebHttpResponseData responseData = new WebHttpResponseData(receiveData);
            responseData.parse();
            if (responseData.Ret == 1)
            {
                string retStr = JsonMapper.ToJson(responseData.Data);
                responseCallback(1, retStr);
            }
            else
            {
                responseCallback(0, responseData.Msg);
            }
        });
        // The coroutine ends after one frame; the response is delivered later through the
        // AsyncSend callback, independently of the coroutine.
        yield return new WaitForEndOfFrame();
    }
    
    public static IEnumerator SendNet(string sendData, Action<WebHttpResponseData> responseCallback)
    {
        string receiveData = "";

        WebHttpSender.AsyncSend(sendData, data => { receiveData = data; });

        int count = 0;
        // An empty string means no answer yet. AsyncSend also reports an empty string on failure,
        // so a failed request keeps polling until the 100-step limit. It then reaches the callback
        // as a response with Ret 0.
        while (_v.isEmpty(receiveData) && count < 100)
        {
            count++;
            yield return new WaitForSeconds(0.03f);
        }

        WebHttpResponseData responseData = new WebHttpResponseData(receiveData);
        responseData.parse();
        responseCallback(responseData);
        yield return new WaitForEndOfFrame();
    }

    private static async void AsyncSend(string data, Action<string> callback)
    {
        _l.l("send data:" + data);
        try
        {
            // The body is the literal text "data=" followed by the payload, sent as a
            // StringContent.
            using (var stringContent = new StringContent("data=" + data))
            {
                var response = await _httpClient.PostAsync(WebHttpSender.SERVER_URL, stringContent);
                // A non-success status throws HttpRequestException and, like a timeout's
                // TaskCanceledException, is logged before the callback receives an empty string.
                response.EnsureSuccessStatusCode();
                var buf = await response.Content.ReadAsStringAsync();
                _l.l("receive data:" + buf);
                callback(buf);
                return;
            }
        }
        catch (Exception e) when (e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException)
        {
            _l.e(e);
        }

        callback("");
    }
}
