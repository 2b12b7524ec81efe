using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 动态资源下载临时数据 =》 json
/// </summary>
public class ResFileTempData
{
	/// <summary>
    /// ab名
    /// </summary>
    public string Name {get;set;}
    /// <summary>
    /// 文件名
    /// </summary>
    public string FileName {get;set;}
    /// <summary>
    /// 文件大小
    /// </summary>
    public int FileSize {get;set;}
    /// <summary>
    /// 文件路径
    /// </summary>
    public string FilePath {get;set;}
    /// <summary>
    /// 文件校验
    /// </summary>
    public string FileCrc {get;set;}
    /// <summary>
    /// 发行版本号
    /// </summary>
    public int IssueVer {get;set;}
}

/// <summary>
/// 动态资源下载临时数据  crc 表
/// </summary>
public class ResCrcTempData
{
    /// <summary>
    /// 坏境
    /// </summary>
    public string domain {get;set;}
    /// <summary>
    /// 所有AB数据
    /// </summary>
    public List<ResFileTempData> data {get;set;}
}

/// <summary>
/// 动态资源数据
/// </summary>
public class DynamicResData
{
	/// <summary>
    /// ab名
    /// </summary>
    public string Name {get;set;}
    /// <summary>
    /// 文件名
    /// </summary>
    public string ResName {get;set;}
    /// <summary>
    /// 文件大小
    /// </summary>
    public int Size {get;set;}
    /// <summary>
    /// 文件路径
    /// </summary>
    public string Path {get;set;} = "";
    /// <summary>
    /// 文件校验
    /// </summary>
    public string Crc {get;set;}
}

/// <summary>
/// 动态资源数据 （老数据，兼容之前的版本号）
/// </summary>
public class DynamicResOldData
{
	/// <summary>
    /// ab名
    /// </summary>
    public string Name {get;set;}
    /// <summary>
    /// 文件名
    /// </summary>
    public string ResName {get;set;}
    /// <summary>
    /// 文件版本号
    /// </summary>
    public int Version {get;set;}
    /// <summary>
    /// 文件校验
    /// </summary>
    public string Crc {get;set;}
    /// <summary>
    /// 文件路径
    /// </summary>
    public string Path {get;set;}
    /// <summary>
    /// 域名
    /// </summary>
    public string Domain {get;set;}
    /// <summary>
    /// 是否已下载
    /// </summary>
    public bool Downloaded {get;set;}
}
