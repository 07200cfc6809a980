/*
 * Exercises the server utility classes directly, without frames: login, user, maintenance and
 * version, news, save data and the game data updater. The Start methods return true when work
 * begins; Wait polls IsRunning, after which IsSuccess, exception and the result fields are read,
 * while the plain methods run in line and throw SnsException with a status. Tests take fresh ids
 * from NewId so rows, blobs and folders they create don't collide with earlier runs, and some
 * write storage entities or blobs directly to set up a case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using FenmeRa;
using Newtonsoft.Json;
using SnsUtilities;
using Xunit;
using static SnsServices.Tests.TestServers;

namespace SnsServices.Tests
{
	public class SnsUtilitiesTests
	{
		private static void Wait(Func<bool> isRunning)
		{
			// Polls every 10 ms and fails with "still running" after 30 wall-clock seconds.
			var until = DateTime.UtcNow.AddSeconds(30);
			while (isRunning())
			{
				Assert.True(DateTime.UtcNow < until, "still running");
				Thread.Sleep(10);
			}
		}

		private static SnsException.Status StatusOf(Action action)
		{
			// Assert.Throws needs exactly SnsException, not a derived type.
			return Assert.Throws<SnsException>(action).status;
		}

		private static LoginUtilities Registered()
		{
			// Registered in line so user-level tests start with real login ids.
			var login = new LoginUtilities(ServerIndex, NewId("login"));
			login.Register();
			return login;
		}

		[Fact]
		public void LoginOfUnknownIdIsEmptyThenRegisterWorksAndConflictsOnce()
		{
			var loginId = NewId("login");
			var login = new LoginUtilities(ServerIndex, loginId);
			// For an unknown id the start succeeds and the run ends with EmptyException.
			Assert.True(login.LoginStart());
			Wait(() => login.IsRunning);
			Assert.Equal(SnsException.Status.EmptyException, ((SnsException)login.exception).status);

			Assert.True(login.RegisterStart());
			Wait(() => login.IsRunning);
			Assert.True(login.IsSuccess);
			Assert.False(string.IsNullOrEmpty(login.CommonId));

			var again = new LoginUtilities(ServerIndex, loginId);
			// A second registration of the same id gives ConflictException, and an in-line Login
			// on a new object returns the same three ids.
			Assert.Equal(SnsException.Status.ConflictException, StatusOf(again.Register));
			again.Login();
			Assert.Equal((login.CommonId, login.UserId, login.ContactId), (again.CommonId, again.UserId, again.ContactId));
		}

		[Fact]
		public void UserRegistersThenLogsInAddsMoneyAgreesPolicyAndReadsLastDate()
		{
			var login = Registered();
			var userin = new UserinUtilities(ServerIndex, login.UserId, login.CommonId);
			// The user record doesn't exist until Register, so Login reports it empty.
			Assert.Equal(SnsException.Status.EmptyException, StatusOf(userin.Login));
			Assert.True(userin.RegisterStart());
			Wait(() => userin.IsRunning);
			Assert.True(userin.IsSuccess);
			Assert.Equal(SnsException.Status.ConflictException, StatusOf(userin.Register));

			userin.Login();
			Assert.Equal(login.UserId, userin.userInfoData.Id);
			Assert.True(userin.AddMoneyStart(300, 300, "bonus"));
			Wait(() => userin.IsRunning);
			Assert.True(userin.IsSuccess);
			// After adding 300 the money result and the user info show the same amount.
			Assert.Equal(userin.userMoneyData.Money, userin.userInfoData.Money);
			Assert.True(userin.AddPolicyStart(true));
			Wait(() => userin.IsRunning);
			Assert.True(userin.userInfoData.Policy);
			Assert.True(userin.LastDateStart());
			Wait(() => userin.IsRunning);
			Assert.Equal(login.UserId, userin.userLastData.Id);
			Assert.False(userin.userLastData.LoginDateup);

			var stranger = new UserinUtilities(ServerIndex, "no-such-user", login.CommonId);
			// The same missing user gives EmptyException on Login but NetworkException on
			// LastDate.
			Assert.Equal(SnsException.Status.EmptyException, StatusOf(stranger.Login));
			Assert.Equal(SnsException.Status.NetworkException, StatusOf(stranger.LastDate));
		}

		[Fact]
		public void MaintenanceReadsServerDateWindowsAndNewestVersion()
		{
			var partition = NewId("Release");
			InsertEntity("Version", new { PartitionKey = partition, RowKey = "a", Versioning = "1.1.0", ReleaseDate = "2021-01-01T00:00:00Z" });
			InsertEntity("Version", new { PartitionKey = partition, RowKey = "b", Versioning = "1.2.0", ReleaseDate = "2022-01-01T00:00:00Z" });
			// Rows are inserted out of order in their own partition; the newest by ReleaseDate is
			// row "b", so neither insertion order nor the last row key decides.
			InsertEntity("Version", new { PartitionKey = partition, RowKey = "c", Versioning = "1.0.0", ReleaseDate = "2020-01-01T00:00:00Z" });
			var windowId = NewId("window");
			// The window is written with a +09:00 offset, so it reads back nine hours earlier in
			// UTC, on the previous day.
			InsertEntity("Maintenance", new { PartitionKey = "Maintenance", RowKey = windowId, Id = windowId, StartDate = "2030-01-01T00:00:00+09:00", EndDate = "2030-01-02T00:00:00+09:00", Message = "later" });

			var maintenance = new MaintenanceUtilities(ServerIndex);
			Assert.True(maintenance.DownloadCurrentVersionInfoStart(partition));
			Wait(() => maintenance.IsRunning);
			Assert.Equal("1.2.0", maintenance.CurrentVersion.Versioning);

			Assert.True(maintenance.GetMaintenanceListStart());
			Wait(() => maintenance.IsRunning);
			Assert.True(maintenance.IsSuccess);
			Assert.InRange(maintenance.serverDateTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
			var window = maintenance.MaintenanceList.Single(item => item.Id == windowId);
			Assert.Equal(new DateTime(2029, 12, 31, 15, 0, 0, DateTimeKind.Utc), window.StartDate);

			// An empty partition has no version to pick and gives ProccessException.
			Assert.Equal(SnsException.Status.ProccessException, StatusOf(() => maintenance.DownloadCurrentVersionInfo(NewId("Empty"))));
		}

		[Fact]
		public void NewsNewestFirstSinceADateAndReadFlagsSetOnce()
		{
			var older = NewId("news");
			var newer = NewId("news");
			var hidden = NewId("news");
			var newerDate = DateTime.UtcNow.AddDays(1);
			// The explicit odata type stores ModifiedDate as a date rather than a string, so
			// ordering and filtering compare instants.
			void News(string id, string modified, bool disclosure) => InsertEntity("News", new Dictionary<string, object> { { "PartitionKey", "News" }, { "RowKey", id }, { "Id", id },
				{ "ModifiedDate", modified }, { "ModifiedDate@odata.type", "Edm.DateTime" }, { "Disclosure", disclosure }, { "Subject", id } });
			// Older is two hours before newer but written with a +09:00 offset, so its text alone
			// would mislead.
			News(older, new DateTimeOffset(newerDate.AddHours(-2)).ToOffset(TimeSpan.FromHours(9)).ToString("O"), true);
			News(newer, newerDate.ToString("O"), true);
			// A row with Disclosure false is never returned.
			News(hidden, newerDate.ToString("O"), false);

			var commonId = NewId("common");
			var news = new NewsUtilities(ServerIndex, commonId);
			Assert.True(news.GetLatestStart());
			Wait(() => news.IsRunning);
			var ids = news.latestNews.Select(item => item.Id).ToList();
			Assert.True(ids.IndexOf(newer) < ids.IndexOf(older) && ids.IndexOf(newer) >= 0);
			Assert.DoesNotContain(hidden, ids);
			Assert.Equal(news.latestNews.OrderByDescending(item => item.ModifiedDate).Select(item => item.Id), ids);
			// Filtering from one hour before newer, in local time, keeps newer and drops older.
			news.GetLatest(newerDate.AddHours(-1).ToLocalTime());
			Assert.Contains(newer, news.latestNews.Select(item => item.Id));
			Assert.DoesNotContain(older, news.latestNews.Select(item => item.Id));

			// A read flag under another partition is not returned for this common id.
			InsertEntity("NewsReadFlag", new { PartitionKey = NewId("other"), RowKey = "x", NewsId = newer });
			Assert.True(news.GetReadFlagsStart());
			Wait(() => news.IsRunning);
			Assert.Empty(news.newsReadFlag);
			Assert.True(news.SetReadFlagStart(newer));
			Wait(() => news.IsRunning);
			Assert.True(news.IsSuccess);
			// Setting the same flag again doesn't throw, and the fresh reader below finds exactly
			// one flag.
			news.SetReadFlag(newer);
			Assert.Equal(SnsException.Status.ArgException, StatusOf(() => news.SetReadFlag("")));

			var reread = new NewsUtilities(ServerIndex, commonId);
			reread.GetReadFlags();
			Assert.Equal(new[] { newer }, reread.newsReadFlag.Select(flag => flag.NewsId));
		}

		[Fact]
		public void SaveDataIsCreatedOnceThenReplacedAndReadByRid()
		{
			var commonId = NewId("common");
			var save = new SaveDataUtilities(ServerIndex, commonId);
			Assert.True(save.ExistSaveDataStart());
			Wait(() => save.IsRunning);
			// With no save document yet, the rid is empty.
			Assert.Equal("", save.resultRidDoc);

			Assert.True(save.SetSaveDataStart(JsonConvert.SerializeObject(new { id = commonId, Coin = 1 })));
			Wait(() => save.IsRunning);
			Assert.True(save.IsSuccess);
			var rid = save.resultRidDoc;
			Assert.False(string.IsNullOrEmpty(rid));

			var reader = new SaveDataUtilities(ServerIndex, commonId);
			reader.ExistSaveData();
			// A separate reader finds the same document by common id.
			Assert.Equal(rid, reader.resultRidDoc);
			Assert.Contains("\"Coin\":1", reader.resultSelearized);

			save.SetSaveData(JsonConvert.SerializeObject(new { id = commonId, Coin = 2 }));
			// Replacing the data keeps the rid, and reads by rid see the new Coin value.
			Assert.Equal(rid, save.resultRidDoc);
			Assert.True(reader.GetSaveDataStart());
			Wait(() => reader.IsRunning);
			Assert.Contains("\"Coin\":2", reader.resultSelearized);
			reader.ExistSaveData();
			Assert.Equal(rid, reader.resultRidDoc);

			// An empty payload gives ArgException and leaves the earlier result untouched.
			Assert.Equal(SnsException.Status.ArgException, StatusOf(() => save.SetSaveData("")));
			Assert.Contains("\"Coin\":2", save.resultSelearized);
		}

		private static string NewFolder()
		{
			var folder = Path.Combine(Path.GetTempPath(), NewId("updater"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		[Fact]
		public void UpdaterDownloadsWhatIsNewKeepsWhatIsCurrentAndDeletesTheRest()
		{
			var name = NewId("upd") + ".txt";
			// The blob is listed under gamedata on the server, while stray.txt exists only
			// locally.
			PutBlob("gamedata/" + name, "pins");
			var folder = NewFolder();
			File.WriteAllText(Path.Combine(folder, "stray.txt"), "old");

			var updater = new UpdaterUtilities(folder, ServerIndex, true);
			Assert.True(updater.DownloadFileListInfoStart());
			Wait(() => updater.IsRunning);
			Assert.True(updater.GetLocalFileListInfoStart());
			Wait(() => updater.IsRunning);
			var file = updater.CurrentFileListInfo.Single(info => info.Name == name);
			Assert.True(updater.AlreadyLocalFileStart(file));
			Wait(() => updater.IsRunning);
			// Listed remotely but not yet on disk, so it isn't already local.
			Assert.False(updater.ResultFlag);

			Assert.True(updater.DownloadFileStart(file));
			Wait(() => updater.IsRunning);
			Assert.True(updater.IsSuccess);
			Assert.Equal(3.0f, updater.ProgressValue);
			Assert.Equal("pins", File.ReadAllText(Path.Combine(folder, name)));

			// Deletes local files the remote list doesn't name, such as stray.txt.
			Assert.True(updater.DeleteUnnecessityLocalFileStart());
			Wait(() => updater.IsRunning);
			Assert.False(File.Exists(Path.Combine(folder, "stray.txt")));
			updater.GetLocalFileListInfo();
			Assert.True(updater.AlreadyLocalFile(file));
			// A null file gives ArgException.
			Assert.Equal(SnsException.Status.ArgException, StatusOf(() => updater.DownloadFile(null)));
		}

		[Fact]
		public void UpdaterKeepsAFileWhoseMd5MatchesAndRefusesAMismatchedDownload()
		{
			var name = NewId("md5") + ".txt";
			PutBlob("gamedata/" + name, "strike");
			var folder = NewFolder();
			var updater = new UpdaterUtilities(folder, ServerIndex, true);
			updater.DownloadFileListInfo();
			var file = updater.CurrentFileListInfo.Single(info => info.Name == name);

			var local = Path.Combine(folder, name);
			File.WriteAllText(local, "spare");
			// Different content with an older write time: not current.
			File.SetLastWriteTimeUtc(local, file.LastModified.AddDays(-1));
			updater.GetLocalFileListInfo();
			Assert.False(updater.AlreadyLocalFile(file));
			File.WriteAllText(local, "strike");
			File.SetLastWriteTimeUtc(local, file.LastModified.AddDays(-1));
			updater.GetLocalFileListInfo();
			// Same content with an older write time counts as current by MD5, and the check sets
			// the file's write time to the blob's LastModified.
			Assert.True(updater.AlreadyLocalFile(file));
			Assert.Equal(file.LastModified, File.GetLastWriteTimeUtc(local));

			var bad = NewId("bad") + ".txt";
			PutBlob("gamedata/" + bad, "gutter");
			try
			{
				// The stored MD5 is replaced so it no longer matches the content; the download is
				// refused and no file is left behind.
				SetBlobMd5("gamedata/" + bad, Convert.ToBase64String(new byte[16]));
				updater.DownloadFileListInfo();
				var badFile = updater.CurrentFileListInfo.Single(info => info.Name == bad);
				Assert.Equal(SnsException.Status.DownloadException, StatusOf(() => updater.DownloadFile(badFile)));
				Assert.False(File.Exists(Path.Combine(folder, bad)));
			}
			finally
			{
				// The bad blob is deleted even if an assertion failed.
				Send(new StorageBlobUtilities(ServerIndex).BuildDeleteBlobRequest("gamedata/" + bad));
			}
		}

		private static void SetBlobMd5(string path, string md5)
		{
			var rest = new StorageRESTUtilities(KeyPointLists.Storage.GetStorageAccountName(ServerIndex), KeyPointLists.Storage.GetStorageKey(ServerIndex),
				KeyPointLists.Storage.GetBlobEndPoint(ServerIndex), "", "", false);
			var date = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			// The signed header block lists the x-ms headers in sorted order, newline separated,
			// and must match the headers sent or the signature is rejected.
			var headers = "x-ms-blob-content-md5:" + md5 + "\nx-ms-date:" + date + "\nx-ms-version:" + StorageRESTUtilities.MSVersion;
			var request = (HttpWebRequest)WebRequest.Create(rest.BlobEndPoint + path + "?comp=properties");
			request.Method = "PUT";
			request.ContentLength = 0;
			request.Headers.Add("x-ms-date", date);
			request.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			request.Headers.Add("x-ms-blob-content-md5", md5);
			// "comp=properties" sets the blob's properties; the query goes into the signed
			// resource as "\ncomp:properties", and the "0" matches the empty body's length.
			request.Headers.Add("Authorization", rest.CreateAuthorizationHeader("PUT", path + "\ncomp:properties", date, headers, "0"));
			Assert.Equal(HttpStatusCode.OK, Send(request).status);
		}
	}
}
