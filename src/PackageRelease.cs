/*
 * At startup, checks the resources a packaged build keeps in the writable folder. It clears
 * downloaded hot-update files when the build stamp shipped in streaming assets differs from the
 * one last saved in PlayerPrefs, and it verifies the files listed in a CRC manifest. Both
 * coroutines do their work only when the resource mode equals the VirtualSystem run mode.
 * ReleaseScript waits, runs CheckFileCrc and reports 1 or 100 through its callback, while
 * DelAllFile wipes PlayerPrefs and the writable folder.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using UnityEngine;
using LitJson;
using System.Collections.Generic;
using System;
using UnityEngine.Networking;

/// <summary>
/// 初始化出包文件
/// </summary>
public class PackageRelease
{
    /// <summary>
    /// 删除出包内的热更文件
    /// </summary>
    /// <returns></returns>
    public IEnumerator DelDownloadResInNewPacket()
    {
        _l.l("=======================current run mode:{0}======================", GameMgr.RunModeData.ResourceMode);
        // Outside VirtualSystem mode it returns at once, so no stamp is read or stored.
        if (GameMgr.RunModeData.ResourceMode != ResourceRunMode.VirtualSystem.ToString())
            yield break;
        var fileData = "";
        // On a first launch this is empty, so any non-empty res.txt counts as a new package.
        ticks = PlayerPrefs.GetString("resTicks", "");
        var targetPath = new System.Uri(Path.Combine(Application.streamingAssetsPath, "res.txt"));
        var isNewPacket = false;
        // 1 means loaded and 4 means the load failed; if neither callback runs it stays 0, which
        // the final else branch treats like a failure.
        int finishedStatus = 0;
        yield return FileUtils.Instance.onloadData(targetPath.AbsoluteUri, (txt) =>
          {
              fileData = txt;
              // For example, stored "A" and read "B" marks a new package, and so does an empty
              // res.txt.
              if (fileData != ticks || fileData == "")
              {
                  isNewPacket = true;
              }
              finishedStatus = 1;
          }, () =>
          {
              finishedStatus = 4;
          });
        if(isNewPacket)
        {
            var delSuccess = AppMgr.DelCfgFile();
            // On failure everything is wiped and the new stamp is never saved.
            if (!delSuccess)
            {
                AppMgr.DelAllFile();
                yield break;
            }
            _l.time("DelDownloadInPacket", "=========begin=========");
            // The failure callback flips delSuccess so the check after the yield can fall back to
            // a full wipe.
            yield return AppMgr.DelDownloadInPacket(() => { delSuccess = false; });
            _l.time("DelDownloadInPacket", "=========end=========");
            if (!delSuccess)
            {
                AppMgr.DelAllFile();
                yield break;
            }
        }

        // The stamp is stored only after the deletions finish, so a run that stops earlier
        // compares against the old stamp again next launch.
        if (finishedStatus == 1)
        {
            GameMgr.Instance.BuildTicks = fileData;
            PlayerPrefs.SetString("resTicks", fileData);
        }
        else
        {
            // Clearing the stored stamp makes any non-empty res.txt read on a later launch count
            // as new.
            _l.e("读取游戏打包时间异常");
            GameMgr.Instance.BuildTicks = "";
            AppMgr.DelAllFile();
            PlayerPrefs.SetString("resTicks", "");
        }
    }

    private string ticks = "";

    public int ReleaseScriptCount { get; set; }

    public PackageRelease()
    {
        ReleaseScriptCount = 0;
    }

    /// <summary>
    /// 校验出包文件
    /// </summary>
    /// <returns></returns>
    public IEnumerator ReleaseScript(Action<string> msgAction, Action<double> unzipPro, Action<int> finishedAction, float waitTime)
    {
        // Optional delay before the check starts.
        if (waitTime > 0f)
        {
            yield return new WaitForSeconds(waitTime);
        }
        _l.l("=======================current run mode:{0}======================", GameMgr.RunModeData.ResourceMode);
        if (GameMgr.RunModeData.ResourceMode == ResourceRunMode.VirtualSystem.ToString())
        {
            // 1 reports success, and 100 reports a CRC mismatch after AppMgr.DelAllFile has run.
            var finishedCode = 1;
            msgAction("校验文件中。。。");
            // Lets the message show before the check begins.
            yield return new WaitForEndOfFrame();
            var checkRetIsFail = false;
            // The callback receives true only on a mismatch; a missing manifest yields false.
            yield return CheckFileCrc(msgAction, "db_crc.txt", (ret) => {
                if (ret == true)
                {
                    checkRetIsFail = true;
                }
                _l.l("checkDbFileCrc 方法执行完");
            });
            _l.l("checkDbFileCrc 方法之后");
            if (checkRetIsFail)
            {
                finishedCode = 100;
                AppMgr.DelAllFile();
            }
            finishedAction(finishedCode);
        }
        else
        {
            _l.l("==========================不是打包模式不进行文件校验=====================================");
            finishedAction(1);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// 删除运行时所有资源
    /// </summary>
    /// <returns></returns>
    public bool DelAllFile()
    {
        // Clears the folder contents first and deletes the folder itself only if something
        // remains. On any exception it clears PlayerPrefs again, tries a recursive delete while
        // ignoring errors, and returns false.
        try
        {
            PlayerPrefs.DeleteAll();
            FileUtils.Instance.DeleteDic(FileUtils.Instance.WritablePath);
            if (!FileUtils.Instance.isEmptyDic(FileUtils.Instance.WritablePath))
            {
                Directory.Delete(FileUtils.Instance.WritablePath, true);
            }
            return true;
        }
        catch (Exception)
        {
            PlayerPrefs.DeleteAll();
            try { Directory.Delete(FileUtils.Instance.WritablePath, true); } catch (Exception) { }
            return false;
        }
    }
    
    private IEnumerator CheckFileCrc(Action<string> msgAction, String fileName, Action<bool> retBack)
    {
        // Plain concatenation, so WritablePath must already end with a separator.
        var filePath = FileUtils.Instance.WritablePath + fileName;
        if (FileUtils.Instance.ExistFile(filePath))
        {
            var dataString = FileUtils.Instance.GetStringFromFile(filePath);
            _l.l("验证文件：" + filePath);
            _l.l("验证文件内容：" + dataString);
            // The manifest is a JSON object mapping paths relative to the writable folder to their
            // CRC values.
            var dic = JsonMapper.ToObject<Dictionary<string, object>>(dataString);
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            var index = 0;
            var all = dic.Count;
            var msg = "";
            foreach (var keyPair in dic)
            {
                index++;
                var crc = CrcUtil.Crc32File(FileUtils.Instance.WritablePath + keyPair.Key);
                var curValue = _c.ToLong(keyPair.Value.ToString());
                _l.l("file: {0},crc:{1},calCrc:{2}", FileUtils.Instance.WritablePath + keyPair.Key, keyPair.Value, crc);
                // The first mismatch ends the check; retBack(true) is then the only callback, and
                // the manifest is kept.
                if (curValue != crc)
                {
                    _l.l("文件校验不一致，" + FileUtils.Instance.WritablePath + keyPair.Key);
                    retBack(true);
                    yield break;
                }
                // Once more than 30 ms have passed since the last yield, it reports progress such
                // as "(40/120)" and waits a frame, so a long manifest does not stall one frame.
                if (sw.ElapsedMilliseconds > 30)
                {
                    msg = "校验资源文件中(" + index + "/" + all + ")";
                    _l.l(msg);
                    msgAction(msg);
                    yield return new WaitForEndOfFrame();
                    sw.Reset();
                    sw.Start();
                }
            }
            _l.l("删除文件：" + filePath);
            // The manifest is deleted only after a full pass, so later launches skip the check
            // until a new one appears.
            FileUtils.Instance.DelFile(filePath);
            msg = "校验资源文件中(" + index + "/" + all + ")";
            _l.l(msg);
            msgAction(msg);
        }
        else
        {
            _l.l("未发现校验文件：" + filePath);
        }

        // Also reached when no manifest exists.
        retBack(false);
        yield return new WaitForEndOfFrame();
    }
}
