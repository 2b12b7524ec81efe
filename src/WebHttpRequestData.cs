/*
 * Collects an action name and key-value data and serializes them as signed JSON for an HTTP
 * request.
 */
using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// http 通讯数据格式
/// </summary>
public class WebHttpRequestData
{
    public string Action { get; set; }

    public string Token { get; set; }

    public Dictionary<string, object> Data { get; set; }

    public WebHttpRequestData()
    {
        Data = new Dictionary<string, object>();
    }

    public void Add(string key, object val)
    {
        // Uses indexer assignment, so a repeated key overwrites instead of throwing.
        Data[key] = val;
    }

    /// <summary>
    /// http 请求
    /// </summary>
    /// <returns></returns>
    public string Request()
    {
        Dictionary<string, object> rd = new Dictionary<string, object>();
        rd.Add("action", Action);
        rd.Add("data", Data);
        rd.Add("sign", "000000000000000");
        // The sign field is first a fixed zero string; the CRC32 of the JSON plus a fixed suffix
        // then replaces it with decimal digits.
        String reqstr = JsonMapper.ToJson(rd);
        // 替换CRC32值
        string crc = "" + CrcUtil.Crc32(reqstr + "SIGN_SALT_PLACEHOLDER");
        return reqstr.Replace("000000000000000", crc);
    }
}
