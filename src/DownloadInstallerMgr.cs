/*
 * Downloads a single file to temp.apk under the writable path and reports progress through a
 * delegate, then checks its CRC32 against the expected value and deletes it on mismatch.
 * downloadRes only records the target and callback; start must follow it and launches the
 * coroutine on the lazily created singleton GameObject. isDownLoadFinished is false from start
 * until an end path of downFile sets it back to true.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Checksum;
using UnityEngine;
using UnityEngine.Networking;


/// <summary>
/// 仅用于android 下载安装包专用
/// </summary>
public class DownloadInstallerMgr : MonoBehaviour
{
	private ResCfgData resData;

	private DelegateInstallerDownload ProgressHandle { get; set; }
	public bool isDownLoadFinished { get; set; }
	private static DownloadInstallerMgr s_instance = null;

	private DownloadInstallerMgr()
	{
		isDownLoadFinished = true;
	}

	public static DownloadInstallerMgr Instance
	{
		get
		{
			// Creates a GameObject carrying this component on first access; Dispose destroys it,
			// and the next access makes a new one.
			return s_instance ?? (s_instance = new GameObject("DownloadInstallerMgr").AddComponent<DownloadInstallerMgr>());
		}
	}

	public static void Dispose()
	{
		if (s_instance != null)
		{
			Destroy(s_instance.gameObject);
		}

		s_instance = null;
	}

	public bool downloadRes(string url,string name,int size, long crc,
		DelegateInstallerDownload eventHandle)
	{
		resData = new ResCfgData();
		resData.urlPath = url;
		resData.name = name;
		resData.size = size;
		resData.crc = crc;
		ProgressHandle = eventHandle;
		return true;
	}

	public  void start()
	{
		isDownLoadFinished = false;
		Instance.StartCoroutine(downFile());
	} 

	private IEnumerator downFile()
	{
		string url = resData.urlPath + resData.name;
		string currentApkLocalFileName = FileUtils.Instance.WritablePath + "temp.apk";

		_l.l("currentApkLocalFileName:{1} ==> {0}", currentApkLocalFileName, url);
		
		//正规地删除文件
		if (File.Exists(currentApkLocalFileName))
		{
			File.Delete(currentApkLocalFileName);
		}

		// The timeout in seconds is one per 512 KiB plus 5, with a minimum of 30. A 50 MiB size
		// gives (52428800 >> 19) + 5 = 105, while 5 MiB gives 15, which is raised to 30.
		int autoDeay = (resData.size >> 19) + 5;
		if (autoDeay < 30)
		{
			autoDeay = 30;
		}

		using (UnityWebRequest uwr = new UnityWebRequest(url))
		{
			uwr.timeout = autoDeay;

			DownloadHandlerFile dh = new DownloadHandlerFile(currentApkLocalFileName);
			uwr.downloadHandler = dh;
			UnityWebRequestAsyncOperation op = uwr.SendWebRequest();
			int currentPro = 0;
			while (!op.isDone)
			{
				if (uwr.downloadProgress > 0)
				{
					// Progress is reported only when the whole percent changes, passed as a 0.00
					// to 1.00 fraction with the bytes received so far.
					int newPro = (int) (uwr.downloadProgress * 100);
					if (newPro != currentPro)
					{
						currentPro = newPro;

						ProgressHandle.Invoke(resData, DownloadEventType.DOWNLOAD,
							currentPro * 0.01f, (long) uwr.downloadedBytes);
					}
				}

				yield return new WaitForEndOfFrame();
				if (uwr.isNetworkError || uwr.isHttpError)
				{
					_l.e(uwr.error+",code:"+uwr.responseCode);
					ProgressHandle.Invoke(resData, DownloadEventType.DOWNLOAD_ERROR, uwr.responseCode, 0);
					isDownLoadFinished = true;
					yield break;
				}
			}

			if (uwr.isNetworkError || uwr.isHttpError)
			{
				_l.e(uwr.error+",1code:"+uwr.responseCode);
				ProgressHandle.Invoke(resData, DownloadEventType.DOWNLOAD_ERROR, uwr.responseCode, 0);
				isDownLoadFinished = true;
				yield break;
			}

			ProgressHandle.Invoke(resData, DownloadEventType.DOWNLOAD_FINISHED, 1, 0);
		}

		ProgressHandle.Invoke(resData, DownloadEventType.VERIFY_CRC, 0, 0);
		FileStream fs = File.OpenRead(currentApkLocalFileName);
		int BUFFER_SIZE = 1024 * 1024 * 1;
		byte[] data = new byte[BUFFER_SIZE];
		int readLen = 0;
		Crc32 crc = new Crc32();
		// Reads in 1 MiB chunks and stops at the first short read, which marks the end of the
		// file.
		do
		{
			readLen = fs.Read(data, 0, data.Length);
			crc.Update(new System.ArraySegment<byte>(data, 0, readLen));
		} while (readLen == data.Length);

		fs.Close();
		if (crc.Value != resData.crc)
		{
			_l.e("DownloadInstallerMgr client:[{0}] != server:[{1}]", crc.Value, resData.crc);
			ProgressHandle.Invoke(resData, DownloadEventType.CRC_ERROR, 0, 0);
			File.Delete(currentApkLocalFileName);
			isDownLoadFinished = true;
		}
		else
		{
			ProgressHandle.Invoke(resData, DownloadEventType.FINISHED, 0, 0);
			isDownLoadFinished = true;
		}
	}
}
