/*
 * Keeps a local folder in step with a remote blob listing under the fixed gamedata prefix.
 * GetLocalFileListInfo fills LocalFileListInfo from the folder, and DownloadFileListInfo fills
 * CurrentFileListInfo from the server's XML listing. AlreadyLocalFile and
 * DeleteUnnecessityLocalFile compare the two lists by case-insensitive name, and DownloadFile
 * fetches one blob, checks its MD5 and writes it to disk. Each step can also run on a background
 * thread through its *Start method. The matching *Sync wrapper stores any exception and the
 * boolean result in fields that callers read after IsRunning turns false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading;

namespace SnsUtilities
{
	/// <summary>
	/// アップデートList.用クラス
	/// </summary>
	public class UpdaterUtilities
	{
		#region 構造体宣言
		/// <summary>
		/// Describes one file, either from the folder or from the listing. Local entries carry an
		/// empty Md5 and a full local Path; remote entries carry the server's base64 MD5 and a
		/// gamedata/name Path.
		/// </summary>
		public class FileListInfo
		{
			public string Name { get; set; }
			public string Path { get; set; }
			/// <summary>
			/// Held in UTC on both sides, so local and remote times can be compared directly.
			/// </summary>
			public DateTime LastModified { get; set; }
			public string Md5 { get; set; }
		}
		#endregion

		#region id変数宣言
		/// <summary>
		/// サーバーのindex
		/// </summary>
		private readonly int ServerIndex = 0;
		/// <summary>
		/// DLするList
		/// </summary>
		public FileListInfo[] CurrentFileListInfo { get; set; }
		/// <summary>
		/// ロカールのList
		/// </summary>
		public FileListInfo[] LocalFileListInfo { get; set; }
		/// <summary>
		/// Builds the list and get requests sent to the server picked by ServerIndex.
		/// </summary>
		private readonly FenmeRa.StorageBlobUtilities blobUtilities = null;
		/// <summary>
		/// 保存するパス
		/// </summary>
		private readonly string DownloadPath = "";
		/// <summary>
		/// 使うか
		/// </summary>
		private readonly bool EnableLastModify = true;
		/// <summary>
		/// blobの保存先
		/// </summary>
		private const string BlobPath = "gamedata";
		#region 非同期実行用
		/// <summary>
		/// thread用
		/// </summary>
		private Thread currentThread = null;
		/// <summary>
		/// sync用
		/// </summary>
		private bool RunningFlag { get; set; }
		/// <summary>
		/// sync用
		/// </summary>
		public bool IsRunning
		{
			// True once a thread exists and has not stopped, which includes a thread that was
			// created but not yet started. A new instance with no thread reports false.
			get
			{
				if (currentThread == null)
				{
					return false;
				}
				if (currentThread.ThreadState != ThreadState.Stopped)
				{
					return true;
				}
				if (RunningFlag)
				{
					return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Set by the *Sync wrappers. The worker clears it when it begins and stores whatever the
		/// step threw, so until the worker clears it, it still holds the previous run's outcome;
		/// read IsSuccess and IsFailed only after IsRunning is false.
		/// </summary>
		public Exception exception = null;
		public bool IsSuccess
		{
			get
			{
				return exception==null;
			}
		}
		public bool IsFailed
		{
			get
			{
				return exception != null;
			}
		}
		/// <summary>
		/// Result of the last AlreadyLocalFileSync run; it keeps its old value when that run
		/// throws.
		/// </summary>
		private bool resultFlag;
		public bool ResultFlag
		{
			get
			{
				return resultFlag;
			}
		}
		/// <summary>
		/// Stage marker during a download: 0 to 1 while bytes arrive, 2 after the hash check and 3
		/// after the file is written.
		/// </summary>
		private float progressValue;
		public float ProgressValue
		{
			get
			{
				return progressValue;
			}
		}
		#endregion
		#endregion

		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="targetPath">保存先</param>
		/// <param name="targetServerIndex"></param>
		public UpdaterUtilities(string targetPath, int targetServerIndex, bool enableLastModify)
		{
			// Any failure while building the request helper is rethrown as ProccessException,
			// keeping only the message.
			try
			{
				//変数設定
				DownloadPath = targetPath;
				ServerIndex = targetServerIndex;
				EnableLastModify = enableLastModify;
				//グループのEntity構築
				blobUtilities = new FenmeRa.StorageBlobUtilities(ServerIndex);
			}
			catch(Exception e)
			{
				throw new SnsException(SnsException.Status.ProccessException, e.Message);
			}
		}
		#endregion

		#region 実行関数
		/// <summary>
		/// 保存先フォルダ内のパスを取得する
		/// </summary>
		private string GetLocalFilePath(string name)
		{
			// Resolves both the base folder and the combined path to absolute form and rejects
			// names that land outside the folder. Only the unresolved combined path is returned.
			string combined = Path.Combine(DownloadPath, name);
			string baseFull = Path.GetFullPath(string.IsNullOrEmpty(DownloadPath) ? "." : DownloadPath);
			// The trailing separator stops a sibling folder such as data2 from passing the prefix
			// test for data.
			if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				baseFull += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(combined);
			// For example, with DownloadPath data the name ../x resolves outside data/ and throws
			// ArgException; the comparison ignores case.
			if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
			{
				throw new SnsException(SnsException.Status.ArgException, "");
			}
			return combined;
		}
		/// <summary>
		/// 指定したファイルをダウンロードする
		/// </summary>
		/// <param name="targetFile"></param>
		public void DownloadFile(FileListInfo targetFile)
		{
			// Reset first so a caller polling progress does not see the previous file's value of
			// 3.
			progressValue = 0;
			if (targetFile == null)
			{
				throw new SnsException(SnsException.Status.ArgException,"");
			}
			//ここからダウンロード開始
			string contentMd5;
			MemoryStream writeStream;
			try
			{
				//リクエストの送信
				using HttpWebResponse response = (HttpWebResponse)blobUtilities.BuildGetBlobRequest(BlobPath + "/" + targetFile.Name, null).GetResponse();
				//ファイルハッシュ値取得
				contentMd5 = response.GetResponseHeader("Content-MD5");
				//メモリに読み込み　本当はAsyncとか使うといいんだろうけど面倒
				Stream readStream = response.GetResponseStream();
				// The buffer holds the whole declared body, so one Read may return everything;
				// shorter reads just repeat the loop.
				Byte[] readBytes = new Byte[response.ContentLength];
				writeStream = new MemoryStream();
				while (true)
				{
					int rlen = readStream.Read(readBytes, 0, (int)response.ContentLength);
					if (rlen == 0)
					{
						break;
					}
					writeStream.Write(readBytes, 0, rlen);
					// Fraction of bytes received so far; for example, 512 of 2048 bytes gives
					// 0.25.
					progressValue = (float)writeStream.Length / response.ContentLength;
				}
				progressValue = 1.0f;
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.DownloadException, e.Message);
			}
			//hashの確認
			//hashが違う場合は失敗
			try
			{
				// A reply with no Content-MD5 counts as failed rather than being saved unchecked.
				// This and the mismatch below are caught and rethrown as DownloadException with
				// the same message.
				if (string.IsNullOrEmpty(contentMd5))
				{
					throw new SnsException(SnsException.Status.DownloadException,"md5 is empty error");
				}
				//データをMD5で計算し世
				using (MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider())
				{
					// Content-MD5 carries the base64 of the raw digest, so the local hash is
					// encoded the same way before the string comparison.
					string md5 = Convert.ToBase64String(md5Provider.ComputeHash(writeStream.ToArray()));
					if (contentMd5 != md5)
					{
						throw new SnsException(SnsException.Status.DownloadException, "md5 error");
					}
				}
				progressValue = 2.0f;
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.DownloadException, e.Message);
			}
			//一時保存場所に保存する
			try
			{
				//ファイルとして保存する
				string localPath = GetLocalFilePath(targetFile.Name);
				using FileStream outputStream = 
					new FileStream(localPath, FileMode.Create);
				// The stream was opened with FileMode.Create, so an existing file of the same name
				// is overwritten.
				outputStream.Write(writeStream.ToArray(), 0, (int)writeStream.Length);
				outputStream.Close();
				//最終更新日時を設定する
				if (EnableLastModify)
				{
					// Stamps the file with the server's time so that a later AlreadyLocalFile call
					// can accept it on time alone, without rehashing.
					File.SetLastWriteTime(localPath, targetFile.LastModified.ToLocalTime());
				}
				progressValue = 3.0f;
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.LocalAccessException, e.Message);
			}
		}
		/// <summary>
		/// 指定したファイルがローカルに存在するか
		/// </summary>
		/// <param name="targetFile"></param>
		/// <returns></returns>
		public bool AlreadyLocalFile(FileListInfo targetFile)
		{
			if (targetFile == null)
			{
				throw new SnsException(SnsException.Status.ArgException, "");
			}
			// Needs GetLocalFileListInfo to have run first; a null LocalFileListInfo throws here
			// without being wrapped.
			foreach (FileListInfo localFile in LocalFileListInfo)
			{
				if (localFile.Name.ToLower().CompareTo(targetFile.Name.ToLower()) == 0)
				{
					//LastModifiedについて、同じかすでにあるファイル　もしくは　md5が一致した場合　同じ
					if (EnableLastModify && localFile.LastModified + new TimeSpan(0, 0, 5) >= targetFile.LastModified)
					{
						// Reached when the local copy is at most 5 seconds older than the remote
						// one. Local 12:00:00 against remote 12:00:04 gives 12:00:05 >= 12:00:04,
						// so it returns true; remote 12:00:06 falls through to the hash check.
						return true;
					}
					//更新日時すら過去の場合は問題あり
					if (string.IsNullOrEmpty(targetFile.Md5))
					{
						// With no remote hash there is nothing else to compare, so a stale
						// timestamp means the file is out of date.
						return false;
					}
					//一致しているファイルがある場合
					try
					{
						//ストリーム保存用
						MemoryStream writeStream = new MemoryStream();
						//保存空間を作成
						string localPath = GetLocalFilePath(targetFile.Name);
						// Reads the whole file into memory for hashing. Any open or read failure,
						// such as a missing file, ends in the catch below and returns false.
						using (FileStream fileStream = new FileStream(localPath, FileMode.Open))
						{
							Byte[] readBytes = new Byte[fileStream.Length];
							while (true)
							{
								int rlen = fileStream.Read(readBytes, 0, (int)fileStream.Length);
								if (rlen == 0)
								{
									break;
								}
								writeStream.Write(readBytes, 0, rlen);
							}
						}
						using (MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider())
						{
							string md5 = Convert.ToBase64String(md5Provider.ComputeHash(writeStream.ToArray()));
							if (targetFile.Md5 == md5)
							{
								if (EnableLastModify)
								{
									// Refreshes the timestamp after a hash match so the next check
									// passes on time alone.
									File.SetLastWriteTime(localPath, targetFile.LastModified.ToLocalTime());
								}
								return true;
							}
						}
						return false;
					}
					catch //開けない場合は落ちてる、位置が違うなど
					{
						return false;
					}
				}
			}
			// No local file has that name.
			return false;
		}
		/// <summary>
		/// ローカルのListを確認する
		/// </summary>
		public void GetLocalFileListInfo()
		{
			//変数確認
			if (string.IsNullOrEmpty(DownloadPath))
			{
				// Throws ArgException with no message when no folder was given.
				throw new SnsException(SnsException.Status.ArgException);
			}
			// Cleared first so that a failed scan leaves null rather than a stale list.
			LocalFileListInfo = null;
			try
			{
				//ダウンロードフォルダから取得
				string[] fileArray = Directory.GetFiles(DownloadPath);
				List<FileListInfo> infos = new List<FileListInfo>();
				// Only files directly in the folder are listed; subfolders are not scanned.
				foreach (string file in fileArray)
				{
					FileListInfo info = new FileListInfo();
					info.Path = file;
					info.LastModified = File.GetLastWriteTime(file);
					//時間は絶対UTC
					if (info.LastModified.Kind == DateTimeKind.Local)
					{
						// GetLastWriteTime returns local time; converting it to UTC matches the
						// UTC times parsed from the server listing.
						info.LastModified = info.LastModified.ToUniversalTime();
					}
					info.Name = Path.GetFileName(file);
					// Local entries have no hash, because AlreadyLocalFile compares against the
					// target's Md5 and never reads this one.
					info.Md5 = "";
					infos.Add(info);
				}
				LocalFileListInfo = infos.ToArray();
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.LocalAccessException, e.Message);
			}
		}
		/// <summary>
		/// Blobのリストを取得する
		/// </summary>
		public void DownloadFileListInfo()
		{
			XmlDocument document;
			try
			{
				//リストの取得
				using WebResponse response = blobUtilities.BuildListBlobRequest(BlobPath, "","").GetResponse();
				document = new XmlDocument();
				document.Load(response.GetResponseStream());
				response.Close();
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.DownloadException, e.Message);
			}
			try
			{
				// Each Blob element must have Name, Last-Modified and Content-MD5 children. A
				// missing one throws, the whole listing fails as ProccessException, and
				// CurrentFileListInfo is left unchanged.
				XmlNodeList nodeList = document.DocumentElement.GetElementsByTagName("Blob");
				List<FileListInfo> infos = new List<FileListInfo>(nodeList.Count);
				foreach (XmlElement element in nodeList)
				{
					//すでにDateTimeパースでは解決しないためこの形でパースする
					string[] formats = { "ddd, d MMM yyyy HH':'mm':'ss zzz", "r" };
					// Accepts either a numeric offset or the RFC 1123 pattern "r", parsed with the
					// invariant culture; AdjustToUniversal returns the time in UTC.
					DateTime lastModified = DateTime.ParseExact(element.GetElementsByTagName("Last-Modified").Item(0).InnerText,
					   formats,
					   DateTimeFormatInfo.InvariantInfo,
					   DateTimeStyles.AdjustToUniversal);
					FileListInfo info = new FileListInfo();
					info.Name = element.GetElementsByTagName("Name").Item(0).InnerText;
					info.LastModified = lastModified;
					// This Path is the remote blob path, not a local one.
					info.Path = BlobPath + "/" + info.Name;
					info.Md5 = element.GetElementsByTagName("Content-MD5").Item(0).InnerText;
					infos.Add(info);
				}
				CurrentFileListInfo = infos.ToArray();
			}
			catch (Exception e)
			{
				throw new SnsException(SnsException.Status.ProccessException, e.Message);
			}
		}
		/// <summary>
		/// ローカルから不要なファイルの削除
		/// </summary>
		public void DeleteUnnecessityLocalFile()
		{
			// Needs both lists loaded. Any local file whose name matches no listed blob, compared
			// case-insensitively, is deleted, so an empty listing deletes every local file. The
			// first failed delete stops the loop, and deletions made before it stay done.
			foreach (FileListInfo localFile in LocalFileListInfo)
			{
				//確認用
				bool flag = false;
				foreach (FileListInfo currentFile in CurrentFileListInfo)
				{
					//あったら確認
					if (localFile.Name.ToLower().CompareTo(currentFile.Name.ToLower()) == 0)
					{
						flag = true;
						break;
					}
				}
				//見つからないファイルは消す
				if (!flag)
				{
					try
					{
						File.Delete(localFile.Path);
					}
					catch (Exception e)
					{
						throw new SnsException(SnsException.Status.ProccessException, e.Message);
					}
				}
			}
		}
		#endregion
		#region 非同期実行処理

		public bool DownloadFileStart(FileListInfo targetFile)
		{
			// Only one step runs at a time per instance; a false return means nothing was started.
			if (IsRunning)
			{
				return false;
			}
			RunningFlag = false;
			currentThread = new Thread(DownloadFileSync);
			if (currentThread == null)
				return false;
			// targetFile reaches DownloadFileSync as an object through the thread's start
			// parameter.
			currentThread.Start(targetFile);
			return true;
		}
		public bool AlreadyLocalFileStart(FileListInfo targetFile)
		{
			if (IsRunning)
			{
				return false;
			}
			RunningFlag = false;
			currentThread = new Thread(AlreadyLocalFileSync);
			if (currentThread == null)
				return false;
			currentThread.Start(targetFile);
			return true;
		}
		public bool GetLocalFileListInfoStart()
		{
			if (IsRunning)
			{
				return false;
			}
			RunningFlag = false;
			currentThread = new Thread(GetLocalFileListInfoSync);
			if (currentThread == null)
				return false;
			currentThread.Start();
			return true;
		}
		public bool DownloadFileListInfoStart()
		{
			if (IsRunning)
			{
				return false;
			}
			RunningFlag = false;
			currentThread = new Thread(DownloadFileListInfoSync);
			if (currentThread == null)
				return false;
			currentThread.Start();
			return true;
		}
		public bool DeleteUnnecessityLocalFileStart()
		{
			if (IsRunning)
			{
				return false;
			}
			RunningFlag = false;
			currentThread = new Thread(DeleteUnnecessityLocalFileSync);
			if (currentThread == null)
				return false;
			currentThread.Start();
			return true;
		}

		/// <summary>
		/// Runs on the worker thread, so exceptions are kept in the exception field instead of
		/// escaping the thread.
		/// </summary>
		public void DownloadFileSync(object targetFile)
		{
			//初期化
			exception = null;
			//実行
			try
			{
				DownloadFile(targetFile as FileListInfo);
			}
			catch (Exception e)
			{
				exception = e;
			}
			//終了報告
			RunningFlag = false;
		}
		public void AlreadyLocalFileSync(object targetFile)
		{
			//初期化
			exception = null;
			//実行
			try
			{
				// resultFlag keeps its previous value if AlreadyLocalFile throws.
				resultFlag = AlreadyLocalFile(targetFile as FileListInfo);
			}
			catch (Exception e)
			{
				exception = e;
			}
			//終了報告
			RunningFlag = false;
		}
		public void GetLocalFileListInfoSync()
		{
			//初期化
			exception = null;
			//実行
			try
			{
				GetLocalFileListInfo();
			}
			catch (Exception e)
			{
				exception = e;
			}
			//終了報告
			RunningFlag = false;
		}
		public void DownloadFileListInfoSync()
		{
			//初期化
			exception = null;
			//実行
			try
			{
				DownloadFileListInfo();
			}
			catch (Exception e)
			{
				exception = e;
			}
			//終了報告
			RunningFlag = false;
		}
		public void DeleteUnnecessityLocalFileSync()
		{
			//初期化
			exception = null;
			//実行
			try
			{
				DeleteUnnecessityLocalFile();
			}
			catch (Exception e)
			{
				exception = e;
			}
			//終了報告
			RunningFlag = false;
		}
		#endregion
	}
}
