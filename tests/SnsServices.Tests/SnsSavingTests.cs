/*
 * Provides the frame helpers the scene and saving tests use, then runs SnsSuport's coroutines end
 * to end against the test server: login and register, user calls, save data, server time, version
 * and maintenance. Game.Run wraps a coroutine in a Runner so its end shows as a flag, and
 * Game.Frames steps the engine until a condition holds or a wall-clock deadline passes. After each
 * run the outcome is read from SnsSuport's FinishFlag and exception. The SaveData round trip and
 * GlobalCommon's loading and message wiring are checked without the server.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using FenmeRa;
using Newtonsoft.Json;
using SnsSaving;
using SnsUtilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static SnsServices.Tests.TestServers;

namespace SnsServices.Tests
{
	/// <summary>
	/// Hosts a wrapped coroutine; done turns true only after the inner routine, with any coroutines
	/// it yields to, has finished.
	/// </summary>
	public class Runner : MonoBehaviour
	{
		public bool done;
		public IEnumerator Then(IEnumerator routine)
		{
			yield return StartCoroutine(routine);
			done = true;
		}
	}

	/// <summary>
	/// Runs the game's scripts on the Unity stand-in, frame by frame, as the engine would.
	/// </summary>
	public static class Game
	{
		static Game()
		{
			// Each test process saves under a fresh temp folder, so no saved or game data from
			// earlier runs is read.
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), NewId("persistent"));
		}

		/// <summary>
		/// deltaTime is game time per frame and seconds is a wall-clock limit, after which the test
		/// fails with "timed out"; the 1 ms sleep gives non-frame work time to progress between
		/// frames.
		/// </summary>
		public static void Frames(Func<bool> until, float deltaTime = 0.05f, int seconds = 30)
		{
			var deadline = DateTime.UtcNow.AddSeconds(seconds);
			while (!until())
			{
				Assert.True(DateTime.UtcNow < deadline, "timed out");
				EngineLoop.Frame(deltaTime);
				System.Threading.Thread.Sleep(1);
			}
		}

		/// <summary>Starts a coroutine on a MonoBehaviour and runs frames until it ends.</summary>
		public static void Run(IEnumerator routine)
		{
			var runner = new GameObject("Runner").AddComponent<Runner>();
			runner.StartCoroutine(runner.Then(routine));
			Frames(() => runner.done);
			// The runner object is destroyed so it doesn't linger into later scenes.
			UnityEngine.Object.Destroy(runner.gameObject);
		}

		public static GlobalScript Global { get { return GlobalScript.Instance; } }
	}

	public class SnsSavingTests
	{
		private static SnsException.Status? Status(SnsSuport sns)
		{
			// Null when there is no exception or it isn't an SnsException.
			return (sns.exception as SnsException)?.status;
		}

		internal static void DeleteEntity(string table, string partitionKey, string rowKey)
		{
			// The delete is signed with the storage key and addresses one entity by its
			// PartitionKey and RowKey.
			var rest = new StorageRESTUtilities(KeyPointLists.Storage.GetStorageAccountName(ServerIndex), KeyPointLists.Storage.GetStorageKey(ServerIndex),
				"", KeyPointLists.Storage.GetTableEndPoint(ServerIndex), "", true);
			var resource = string.Format("{0}(PartitionKey='{1}',RowKey='{2}')", table, partitionKey, rowKey);
			// RFC 1123 date; the same string goes into x-ms-date and into the signature, which
			// must agree.
			var date = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
			var request = (HttpWebRequest)WebRequest.Create(rest.TableEndPoint + resource);
			request.Method = "DELETE";
			request.Headers.Add("x-ms-date", date);
			request.Headers.Add("x-ms-version", StorageRESTUtilities.MSVersion);
			// If-Match "*" deletes the entity whatever version is stored.
			request.Headers.Add("If-Match", "*");
			request.Headers.Add("Authorization", rest.CreateAuthorizationHeader("DELETE", resource, date));
			// 204 No Content is required, so deleting a missing entity fails the test.
			Assert.Equal(HttpStatusCode.NoContent, Send(request).status);
		}

		[Fact]
		public void SnsSuportLogsInRegistersUsesTheUserAndSavesAsTheGameDoes()
		{
			var firstRun = new SnsSuport(ServerIndex);
			Game.Run(firstRun.ServerLoginRegister(NewId("first")));
			Assert.True(firstRun.FinishFlag);

			var sns = Game.Global.snsSuport;
			var loginId = NewId("game");
			// An unknown login id ends with EmptyException and no finish; registering that id then
			// succeeds.
			Game.Run(sns.ServerLogin(loginId));
			Assert.False(sns.FinishFlag);
			Assert.Equal(SnsException.Status.EmptyException, Status(sns));
			Game.Run(sns.ServerLoginRegister(loginId));
			Assert.True(sns.FinishFlag);

			// User registration after login is what sets loginedFlag.
			Game.Run(sns.ServerUserinRegister());
			Assert.True(sns.FinishFlag && sns.loginedFlag);
			Game.Run(sns.ServerUserin());
			Assert.True(sns.FinishFlag);
			Game.Run(sns.ServerUserinAddMoney(500, 500, "test"));
			Assert.True(sns.FinishFlag);
			Game.Run(sns.ServerUserinAddPolicy(true));
			Assert.True(sns.FinishFlag && sns.userinUtilities.userInfoData.Policy);
			Game.Run(sns.ServerUserinLastDate());
			Assert.True(sns.FinishFlag);

			// With savedataUtilities cleared, ExistSaveData sets them up again for the current
			// login; the fresh common id has no save yet, so snsSaveData stays null.
			sns.savedataUtilities = null;
			Game.Run(sns.ExistSaveData());
			Assert.True(sns.FinishFlag);
			Assert.Null(sns.snsSaveData);
			// Saving stamps the data's id with the login's CommonId and stores the language in
			// PlayerPrefs under "BintLanguage".
			Game.Run(sns.SetSaveData(new SnsSaveData { Coin = 5, Language = (int)SystemLanguage.Japanese }));
			Assert.True(sns.FinishFlag);
			Assert.Equal(sns.loginUtilities.CommonId, sns.snsSaveData.id);
			Assert.Equal((int)SystemLanguage.Japanese, PlayerPrefs.GetInt("BintLanguage"));
			var rid = sns.savedataUtilities.resultRidDoc;
			Game.Run(sns.SetSaveData(new SnsSaveData { Coin = 6 }));
			// A second save replaces the same document, so its rid stays the same.
			Assert.Equal(rid, sns.savedataUtilities.resultRidDoc);

			Game.Run(sns.ExistSaveData());
			Assert.Equal(6, sns.snsSaveData.Coin);
			Game.Run(sns.GetSaveData());
			Assert.True(sns.FinishFlag);
			Assert.Equal(6, sns.snsSaveData.Coin);
			Assert.EndsWith("gamedata", SnsSuport.GetGamedataPath());
		}

		[Fact]
		public void SnsSuportReadsServerTimeVersionAndEndsInAMaintenanceInForce()
		{
			var sns = Game.Global.snsSuport;
			Game.Run(sns.GetServerDate());
			Assert.True(sns.FinishFlag);
			Game.Run(sns.GetVersioning());
			Assert.True(sns.FinishFlag);
			Assert.Equal("1.0.0", sns.CurrentVersion.Versioning);

			var ended = NewId("ended");
			var later = NewId("later");
			// One window has ended and one starts tomorrow; neither is in force, so no exception,
			// and only the one not yet ended is listed.
			InsertEntity("Maintenance", new { PartitionKey = "Maintenance", RowKey = ended, Id = ended, StartDate = DateTime.UtcNow.AddHours(-2), EndDate = DateTime.UtcNow.AddHours(-1), Message = "ended" });
			InsertEntity("Maintenance", new { PartitionKey = "Maintenance", RowKey = later, Id = later, StartDate = DateTime.UtcNow.AddDays(1), EndDate = DateTime.UtcNow.AddDays(2), Message = "later" });
			Game.Run(sns.GetMaintenance());
			Assert.True(sns.FinishFlag);
			Assert.Null(sns.exception);
			Assert.Contains(sns.MaintenanceList, item => item.Id == later);
			Assert.DoesNotContain(sns.MaintenanceList, item => item.Id == ended);
			// The local-to-server offset must be within a minute, as both clocks are close.
			Assert.InRange(sns.LocalToServerTimeSpan.TotalSeconds, -60, 60);

			var now = NewId("now");
			var start = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// A start long past and an end an hour ahead put this window in force; the finally
			// block deletes it so later tests aren't in maintenance.
			InsertEntity("Maintenance", new { PartitionKey = "Maintenance", RowKey = now, Id = now, StartDate = start, EndDate = DateTime.UtcNow.AddHours(1), Message = "now" });
			try
			{
				Game.Run(sns.GetMaintenance());
				Assert.False(sns.FinishFlag);
				Assert.Equal(SnsException.Status.MaintenanceException, Status(sns));
				Assert.Equal("now", sns.exception.Message);
				Assert.Equal(start, sns.maintenanceStartTime);
			}
			finally
			{
				DeleteEntity("Maintenance", "Maintenance", now);
			}
		}

		[Fact]
		public void UserCallsBeforeLoginEndInStartError()
		{
			// A new SnsSuport that never logged in ends each user and save call with StartError
			// and no finish.
			var sns = new SnsSuport(ServerIndex);
			Game.Run(sns.ServerUserin());
			Assert.Equal(SnsException.Status.StartError, Status(sns));
			Game.Run(sns.ServerUserinAddMoney(1, 1, "test"));
			Assert.Equal(SnsException.Status.StartError, Status(sns));
			Game.Run(sns.ExistSaveData());
			Assert.Equal(SnsException.Status.StartError, Status(sns));
			Assert.False(sns.FinishFlag);
		}

		[Fact]
		public void SaveDataConvertsTheGameStateAndReflectsItBack()
		{
			var global = Game.Global;
			global.personalInfo = new PersonalInfo { coin = 70, ticket = 8, score = 900, hiscore = 250, clearedMissions = "1,2", reward = "r" };
			global.personalInfo.gearsList.Add(new GearsInfo { itemInfo = new GoodsInfo { id = 2 }, inUse = true, number = 3 });
			global.personalInfo.charactorsInfo = new[] { new CharactorInfo2 { prefabName = "pl001", power = 120, ballMass = 6.5f, unlock = true } };
			global.starReward.counter.count[(int)StarReward.Reward.Strike] = 12;
			global.starReward.counter.flag[(int)StarReward.Reward.Strike] = true;
			global.Language = SystemLanguage.Japanese;
			global.IsMusic = false;
			global.SelectionCharactorIndex = 2;

			// State goes to the server form and through JSON, the locals are reset, and the JSON
			// is reflected back.
			var json = JsonConvert.SerializeObject(SnsSaveData.ConvertLocalToServer());
			global.personalInfo = new PersonalInfo();
			global.starReward = new StarReward();
			global.Language = SystemLanguage.English;
			global.IsMusic = true;
			global.SelectionCharactorIndex = 0;
			JsonConvert.DeserializeObject<SnsSaveData>(json).ReflectToLocal();

			Assert.Equal((70, 8, 900, 250, "1,2", "r"), (global.personalInfo.coin, global.personalInfo.ticket, global.personalInfo.score, global.personalInfo.hiscore, global.personalInfo.clearedMissions, global.personalInfo.reward));
			var gear = (GearsInfo)global.personalInfo.gearsList.Cast<object>().Single();
			// Only the gear id 2 was set, yet it comes back named "Spin ball", so reflecting
			// resolves items by id.
			Assert.Equal(("Spin ball", true, 3), (gear.itemInfo.name, gear.inUse, gear.number));
			Assert.Equal(("pl001", 120, 6.5f, true), (global.personalInfo.charactorsInfo[0].prefabName, global.personalInfo.charactorsInfo[0].power, global.personalInfo.charactorsInfo[0].ballMass, global.personalInfo.charactorsInfo[0].unlock));
			Assert.Equal(12, global.starReward.counter.count[(int)StarReward.Reward.Strike]);
			// The counter count survives the round trip but its flag comes back false.
			Assert.False(global.starReward.counter.flag[(int)StarReward.Reward.Strike]);
			Assert.Equal((SystemLanguage.Japanese, false, 2), (global.Language, global.IsMusic, global.SelectionCharactorIndex));

			// A null GearsList gives one default gear, id 1.
			new SnsSaveData { GearsList = null }.ReflectToLocal();
			var defaultGear = (GearsInfo)global.personalInfo.gearsList.Cast<object>().Single();
			Assert.Equal(1, defaultGear.itemInfo.id);
			global.Language = SystemLanguage.English;
		}

		[Fact]
		public void GlobalCommonShowsAndHidesLoadingByItsNameAndHoldsTheMessageUI()
		{
			EngineLoop.Reset();
			// With no GlobalCommonUI in the scene, ShowLoading does nothing and no message UI gets
			// registered.
			GlobalCommon.ShowLoading();
			Assert.Null(Game.Global.globalMessageUI);

			var common = new GameObject("GlobalCommonUI").AddComponent<GlobalCommon>();
			var message = new GameObject("Message");
			message.transform.parent = common.transform;
			common.globalMessageUI = message.AddComponent<GlobalMessageUI>();
			common.globalMessageUI.messageText = message.AddComponent<Text>();
			common.loadingObject = new GameObject("Loading");
			common.loadingObject.transform.parent = common.transform;
			common.loadingObject.SetActive(false);
			// Running Awake on the new component hides the message object and registers its
			// message UI with the global script.
			EngineLoop.AwakeNew();

			Assert.False(message.activeSelf);
			GlobalCommon.ShowLoading();
			Assert.True(common.loadingObject.activeSelf);
			GlobalCommon.HideLoading();
			Assert.False(common.loadingObject.activeSelf);
			Assert.Same(common.globalMessageUI, Game.Global.globalMessageUI);
			EngineLoop.Reset();
		}
	}
}
