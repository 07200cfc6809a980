/*
 * Runs each client service once, feeding the ids obtained at login into every later service. Each
 * step prints what it got back. The run ends with the updater syncing a local folder.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using SnsUtilities;

// Logs a login id in (or registers it), then uses each service once against server index 0.
// Usage: dotnet run --project example -- LOGIN_ID [LOCAL_FOLDER]
public static class Program
{
	public static int Main(string[] args)
	{
		// Exit code 2 means no login id was given.
		if (args.Length < 1)
		{
			Console.WriteLine("usage: Example LOGIN_ID [LOCAL_FOLDER]");
			return 2;
		}
		const int serverIndex = 0;

		var login = new LoginUtilities(serverIndex, args[0]);
		// Only an SnsException with status EmptyException leads to registration. Any other failure
		// ends the program.
		try
		{
			login.Login();
			Console.WriteLine("logged in: " + args[0]);
		}
		catch (SnsException e) when (e.status == SnsException.Status.EmptyException)
		{
			login.Register();
			Console.WriteLine("registered: " + args[0]);
		}
		// The user, news and save services all need ids that exist only after login or
		// registration.
		var userin = new UserinUtilities(serverIndex, login.UserId, login.CommonId);
		try
		{
			userin.Login();
		}
		catch (SnsException e) when (e.status == SnsException.Status.EmptyException)
		{
			userin.Register();
		}
		userin.LastDate();
		Console.WriteLine("common id: {0}, last login: {1:u}, new day: {2}", login.CommonId, userin.userLastData.LastLogin, userin.userLastData.LoginDateup);

		var maintenance = new MaintenanceUtilities(serverIndex);
		maintenance.GetServerDate();
		maintenance.GetMaintenanceList();
		maintenance.DownloadCurrentVersionInfo();
		Console.WriteLine("server time: {0:u}", maintenance.serverDateTime);
		foreach (var window in maintenance.MaintenanceList)
		{
			Console.WriteLine("maintenance: {0:u} - {1:u} {2}", window.StartDate, window.EndDate, window.Message);
		}
		Console.WriteLine("current version: {0} ({1:u})", maintenance.CurrentVersion.Versioning, maintenance.CurrentVersion.ReleaseDate);

		var news = new NewsUtilities(serverIndex, login.CommonId);
		news.GetLatest();
		news.GetReadFlags();
		foreach (var item in news.latestNews)
		{
			// A news item counts as read when any flag carries its Id.
			var read = news.newsReadFlag.Exists(flag => flag.NewsId == item.Id);
			Console.WriteLine("news {0:u} {1}: {2}{3}", item.ModifiedDate, item.Subject, item.Body, read ? " (read)" : "");
		}
		// Only the item at index 0 is marked read.
		if (news.latestNews.Count > 0)
		{
			news.SetReadFlag(news.latestNews[0].Id);
			Console.WriteLine("read flag set: " + news.latestNews[0].Id);
		}

		var save = new SaveDataUtilities(serverIndex, login.CommonId);
		save.ExistSaveData();
		// An empty rid after ExistSaveData is reported as created; otherwise the save is reported
		// as replaced.
		var created = string.IsNullOrEmpty(save.resultRidDoc);
		save.SetSaveData(JsonConvert.SerializeObject(new { id = login.CommonId, savedAt = DateTime.UtcNow }));
		save.GetSaveData();
		Console.WriteLine("save {0}: {1}", created ? "created" : "replaced", save.resultSelearized);

		// Defaults to "gamedata" under the working directory and is created if missing.
		var folder = args.Length > 1 ? args[1] : "gamedata";
		Directory.CreateDirectory(folder);
		// Files that AlreadyLocalFile accepts are skipped; every other listed file is downloaded.
		var updater = new UpdaterUtilities(folder, serverIndex, true);
		updater.DownloadFileListInfo();
		updater.GetLocalFileListInfo();
		foreach (var file in updater.CurrentFileListInfo)
		{
			if (updater.AlreadyLocalFile(file))
			{
				Console.WriteLine("up to date: " + file.Name);
				continue;
			}
			updater.DownloadFile(file);
			Console.WriteLine("downloaded: " + file.Name);
		}
		updater.DeleteUnnecessityLocalFile();
		return 0;
	}
}
