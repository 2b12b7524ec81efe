/*
 * Downloads a queue of files one after another into the writable path, checks each against its
 * CRC32 and unpacks .zip files on a background thread. ready clears the queue, addResFile appends
 * entries, and download starts a coroutine at index 0. Each successful file is deleted, the index
 * advances, and the coroutine runs the next file as a nested coroutine. A download, CRC or unzip
 * error is reported through the delegate and ends the chain without moving on. The unzip thread
 * and the coroutine share currentResLocalFileName, isUnzipDone and unzipError.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Networking;

public class DownloadMgr : MonoBehaviour
{
	/// <summary>
	/// Index into resFiles of the file in progress; it is also passed to every progress callback.
	/// </summary>
	private int downIndex;

	private List<ResCfgData> resFiles = new List<ResCfgData>();

	private String currentResLocalFileName = "";
	private bool isUnzipDone;
	private bool unzipError;

	private DelegateDownload ProgressHandle { get; set; }

	private static DownloadMgr s_instance = null;

	private DownloadMgr()
	{
	}

	public static DownloadMgr Instance
	{
		get
		{
			return s_instance ?? (s_instance = new GameObject("DownloadMgr").AddComponent<DownloadMgr>());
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

	public void ready()
	{
		resFiles.Clear();
	}

	public void addResFile(string url, string name, int size, long crc,int isCfg)
	{
		ResCfgData resData = new ResCfgData();
		resData.urlPath = url;
		resData.name = name;
		resData.size = size;
		resData.crc = crc;
		resData.isCfg = isCfg;
		resFiles.Add(resData);
	}

	public bool download(DelegateDownload progressHandle)
	{
		_l.time("download", "begin");
		ProgressHandle = progressHandle;
		if (resFiles.Count > 0)
		{
			downIndex = 0;
			Instance.StartCoroutine(downFile());
			return true;
		}

		_l.time("download", "finished");
		// With an empty queue, FINISHED fires at once with null data and the method returns false.
		ProgressHandle.Invoke(null, downIndex, DownloadEventType.FINISHED, 0);
		return false;
	}

	private IEnumerator downFile()
	{
		ResCfgData resData = resFiles[downIndex];
		ProgressHandle.Invoke(resData, downIndex, DownloadEventType.DOWNLOAD, 0);
		string url = resData.urlPath + resData.name;
		currentResLocalFileName = FileUtils.Instance.WritablePath + resData.name;

		_l.l("currentResLocalFileName:{1} ==> {0}", currentResLocalFileName, url);
		
		//正规地删除文件
		if (File.Exists(currentResLocalFileName))
		{
			File.Delete(currentResLocalFileName);
		}

		// The timeout is 100 seconds per whole MiB, with a minimum of 10. For 3 MiB, 3145728 >> 20
		// = 3 gives 300, and anything under 1 MiB gives 0, which is raised to 10.
		int autoDeay = (resData.size >> 20) * 100;
		if (autoDeay < 10)
		{
			autoDeay = 10;
		}

		using (UnityWebRequest uwr = new UnityWebRequest(url))
		{
			uwr.timeout = autoDeay;

			DownloadHandlerFile dh = new DownloadHandlerFile(currentResLocalFileName);
			uwr.downloadHandler = dh;
			UnityWebRequestAsyncOperation op = uwr.SendWebRequest();
			int currentPro = 0;
			while (!op.isDone)
			{
				if (uwr.downloadProgress > 0)
				{
					// Progress is tracked per mille, and the delegate fires only when that integer
					// changes, passing it back as a 0.000 to 1.000 fraction.
					int newPro = (int) (uwr.downloadProgress * 1000);
					if (newPro != currentPro)
					{
						currentPro = newPro;

						ProgressHandle.Invoke(resData, downIndex, DownloadEventType.DOWNLOAD,
							currentPro * 0.001f);
					}
				}

				yield return new WaitForEndOfFrame();
				if (uwr.isNetworkError || uwr.isHttpError)
				{
					_l.e(uwr.error+",code:"+uwr.responseCode);
					ProgressHandle.Invoke(resData, downIndex, DownloadEventType.DOWNLOAD_ERROR, uwr.responseCode);
					yield break;
				}
			}

			if (uwr.isNetworkError || uwr.isHttpError)
			{
				_l.e(uwr.error+",1code:"+uwr.responseCode);
				ProgressHandle.Invoke(resData, downIndex, DownloadEventType.DOWNLOAD_ERROR, uwr.responseCode);
				yield break;
			}

			ProgressHandle.Invoke(resData, downIndex, DownloadEventType.DOWNLOAD_FINISHED, 1);
		}

		ProgressHandle.Invoke(resData, downIndex, DownloadEventType.VERIFY_CRC, 0);
		FileStream fs = File.OpenRead(currentResLocalFileName);
		const int BUFFER_SIZE = 1024 * 1024 * 1;
		byte[] data = new byte[BUFFER_SIZE];
		int readLen = 0;
		Crc32 crc = new Crc32();
		do
		{
			readLen = fs.Read(data, 0, data.Length);
			crc.Update(new ArraySegment<byte>(data, 0, readLen));
		} while (readLen == data.Length);

		fs.Close();
		if (crc.Value != resData.crc)
		{
			_l.e("DownloadMgr client:[{0}] != server:[{1}]", crc.Value, resData.crc);
			ProgressHandle.Invoke(resData, downIndex, DownloadEventType.CRC_ERROR, 0);
			File.Delete(currentResLocalFileName);
		}
		else
		{
			if (currentResLocalFileName.EndsWith(".zip"))
			{
				ProgressHandle.Invoke(resData, downIndex, DownloadEventType.UNZIP, 0);
				// Unzipping runs off the main thread, and the coroutine polls isUnzipDone once per
				// frame so frames keep running meanwhile.
				Thread threadUF = new Thread(ThreadUnzipFiles);
				isUnzipDone = false;
				threadUF.Start();
				while (!isUnzipDone)
				{
					yield return new WaitForEndOfFrame();
				}

				threadUF.Abort();
			}
			else
			{
				// Non-zip files skip extraction, and clearing the flag here stops a previous
				// archive's failure from being reported for this file.
				unzipError = false;
			}

			if (unzipError)
			{
				ProgressHandle.Invoke(resData, downIndex, DownloadEventType.UNZIP_ERROR, downIndex);
			}
			else
			{
				ProgressHandle.Invoke(resData, downIndex, DownloadEventType.SINGLE_HANDLED, downIndex);
				//正规地删除文件
				File.Delete(currentResLocalFileName);

				// Only reached on success, after the downloaded file (the archive itself for .zip)
				// has been deleted.
				downIndex++;
				if (downIndex < resFiles.Count)
				{
					// Runs the next file inside this coroutine, so the chain continues frame by
					// frame until the last index triggers FINISHED.
					yield return downFile();
				}
				else
				{
					_l.time("download", "finished");
					ProgressHandle.Invoke(resData, downIndex, DownloadEventType.FINISHED, 0);
				}
			}
		}
	}

	/// <summary>
	/// Extracts every entry of the current archive into the writable path; if the archive is
	/// missing it just signals done without changing unzipError.
	/// </summary>
	private void ThreadUnzipFiles()
	{
		isUnzipDone = false;
        String zipFilePath = currentResLocalFileName;
        String unZipDir = FileUtils.Instance.WritablePath;

        if (!File.Exists(zipFilePath))
        {
            isUnzipDone = true;
            return;
        }

        if (!Directory.Exists(unZipDir))
        {
            Directory.CreateDirectory(unZipDir);
        }

        ZipInputStream zipInputStream = null;
        ZipEntry ent = null;
        string fileName;
        FileStream fs = null;
        try
        {
            unzipError = false;
            zipInputStream = new ZipInputStream(File.OpenRead(zipFilePath));
            while ((ent = zipInputStream.GetNextEntry()) != null)
            {
                if (ent.Name != string.Empty)
                {
                    fileName = unZipDir + ent.Name;
                    // Entry names are joined onto the target directory, so names containing .. or
                    // absolute paths could resolve elsewhere; such entries are logged and skipped.
                    if (!IsInsideDir(fileName, unZipDir))
                    {
                        _l.e("ThreadUnzipFiles skip entry outside target dir:{0}", ent.Name);
                        continue;
                    }
                    _l.l("ThreadUnzipFiles:{0}", fileName);
                    // Names ending in a separator are directory entries and have no data to copy.
                    if (fileName.EndsWith("/") || fileName.EndsWith("\\"))
                    {
                        Directory.CreateDirectory(fileName);
                        continue;
                    }

                    string fileDir = Path.GetDirectoryName(fileName);
                    FileUtils.Instance.CreateDic(fileDir);

                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    
                    fs = File.Create(fileName);


                    int size = 1024 * 2;
                    byte[] data = new byte[size];
                    while (true)
                    {
                        size = zipInputStream.Read(data, 0, data.Length);
                        if (size <= 0)
                        {
                            break;
                        }
                        fs.Write(data, 0, size);
                    }

                    fs.Close();
                }
            }
        }
        catch (Exception ex)
        {
            // An exception stops extraction of the remaining entries and marks unzipError; files
            // already written stay on disk.
            _l.e(ex);
            unzipError = true;
        }
        finally
        {
            if (fs != null)
            {
                fs.Close();
                fs = null;
            }
            if (ent != null)
            {
                ent = null;
            }
            if (zipInputStream != null)
            {
                zipInputStream.Close();
                zipInputStream = null;
            }
            GC.Collect();
            GC.Collect(1);
        }
    
        // This is set last, after the streams are closed in finally, so the polling coroutine only
        // proceeds once the archive is released.
        isUnzipDone = true;
	}

	/// <summary>
	/// Resolves both paths to absolute form and requires the target to start with the root plus a
	/// separator, so a root named out does not accept outer/x. The comparison is ordinal and
	/// therefore case-sensitive, and an empty dir means the current directory.
	/// </summary>
	private static bool IsInsideDir(string path, string dir)
	{
		string root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
		if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
		    !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
		{
			root += Path.DirectorySeparatorChar;
		}

		string fullPath = Path.GetFullPath(path);
		return fullPath.StartsWith(root, StringComparison.Ordinal);
	}
}
