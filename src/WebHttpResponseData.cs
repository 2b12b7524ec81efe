/*
 * Wraps the JSON body of an HTTP response. The constructor parses the text with LitJson and keeps
 * the raw string; empty or unparsable input leaves Data unset and Ret 0. parse reads ret and, when
 * it is non-zero, checks a signature. To do this it replaces the sign value inside the raw text
 * with DEFAULT_MD5, appends KYE, takes the CRC32 and compares the result as a string. On a match,
 * Data is narrowed to its "data" member, which the Get helpers then read.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class WebHttpResponseData
{
    public int Ret { get; set; }
    public string Code { get; set; }
    public string Msg { get; set; }
    private string rawData = "";
    public JsonData Data { get; private set; }

    public WebHttpResponseData(string data)
    {
        try
        {
            if (_v.isNotEmpty(data))
            {
                this.Data = JsonMapper.ToObject(data);
                this.rawData = data;
            }
            else
            {
                this.Ret = 0;
            }
        }
        catch (Exception e)
        {
            _l.e("response data:" + data);
            _l.e(e);
            this.Ret = 0;
        }
    }

    /// <summary>
    /// The lookup helpers use Data as set by the constructor, or by parse after a successful check.
    /// </summary>
    public bool ContainsKey(string key)
    {
        return this.Data.ContainsKey(key);
    }

    public JsonData Get(string key)
    {
        if (!this.Data.ContainsKey(key))
        {
            _l.w("Get can't find key:{0}", key);
            return null;
        }

        return this.Data[key];
    }

    public string GetS(string key)
    {
        if (!this.Data.ContainsKey(key))
        {
            _l.w("GetS can't find key:{0}", key);
            return "";
        }

        return _c.ToStr(this.Data[key]);
    }

    public int GetI(string key)
    {
        if (!this.Data.ContainsKey(key))
        {
            _l.w("GetI can't find key:{0}", key);
            // A missing key yields -1, GetS yields an empty string, and Get and GetList yield
            // null.
            return -1;
        }

        return _c.ToInt(this.Data[key]);
    }

    public List<JsonData> GetList(string key)
    {
        if (!this.Data.ContainsKey(key))
        {
            _l.w("GetList can't find key:{0}", key);
            return null;
        }
        JsonData jsonArr = this.Data[key];
        if (jsonArr.IsArray)
        {
            List<JsonData> array = new List<JsonData>();
            for (int i = 0; i < jsonArr.Count; i++)
            {
                array.Add(jsonArr[i]);
            }
            return array;
        }

        // A present key whose value is not an array also yields null.
        return null;
    }

    public bool parse()
    {
        if (_v.isEmpty(this.rawData))
        {
            // Returns true when there is no raw text, which happens for empty or unparsable input
            // or after an earlier successful parse. Ret stays as set before, for example 0 for an
            // empty body, so callers check Ret rather than this result.
            return true;
        }

        this.Ret = (int)this.Data["ret"];
        if (this.Ret == 0)
        {
            this.Msg = (string)this.Data["msg"];
            if (this.Data.ContainsKey("code"))
            {
                this.Code = (string)this.Data["code"];
            }

            // A ret of 0 is a server-side failure; Msg and the optional Code carry the reason.
            return false;
        }

        var sign = (string)this.Data["sign"];
        var origin_sign = CrcUtil.Crc32(this.rawData.Replace(sign, WebHttpSender.DEFAULT_MD5) + WebHttpSender.KYE) + "";
        if (sign != origin_sign)
        {
            this.Ret = 0;
            this.Msg = "crc error.";
            return false;
        }

        this.Data = this.Data["data"];
        // Clearing rawData makes a second parse call return true without re-reading the
        // now-narrowed Data.
        this.rawData = "";
        return true;
    }
}
