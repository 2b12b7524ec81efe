/*
 * Plain data records for the resource system. ResDataRef ties an asset bundle name and file to its
 * prefab names. ResCompareFile describes one bundle file's owner, platform, type, size and
 * checksums, for comparing resource lists.
 */
using System.Collections.Generic;
using System;

/**
 * 资源依赖关系
 */
public class ResDataRef
{
    public int type = 1;
    public string abName;
    public string abFileName;
    public List<string> prefabs;
}

/// <summary>
/// 资源比对表
/// </summary>
public class ResCompareFile
{
    public string resOwne;                      // 资源所属 
    public string name;                         // 原始名字 
    public string resPlatform;                  // 平台类型
    public string fileName;                     // AB文件名 
    public string resType;                      // 资源类型
    public long fileSize;                       // 文件大小
    public string fileHash;                     // 文件HASH码
    public string fileMd5;                      // 文件MD5码
    public string fileCrc;                      // 文件CRC32码
    /// <summary>
    /// Set when the object is constructed, as month-day and time with no year.
    /// </summary>
    public string addTime = DateTime.Now.ToString("MM-dd HH:mm:ss");    // 新增时间
}
