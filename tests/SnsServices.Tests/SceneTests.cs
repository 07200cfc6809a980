/*
 * Drives the game's scenes through whole flows by stepping the engine loop until a condition
 * holds: the updating scene reaching the title, the result loader applying each match mode's
 * rules, and the result screen's buttons for restart, going home, sharing and the ad reward. Load
 * records how many scenes are already loaded, so Reached counts only scenes entered after that
 * call. ShowMatchResult seeds the shared match and personal state with fixed numbers before each
 * result is shown. Tests share the global game object, so the server, language, GM mode, ad state,
 * share failure and version they change are set back afterwards.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SnsSaving;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SnsServices.Tests.TestServers;

namespace SnsServices.Tests
{
	/// <summary>
	/// The scenes as the host example builds them, run frame by frame.
	/// </summary>
	public class SceneTests
	{
		private static GlobalScript Global { get { return Game.Global; } }
		/// <summary>
		/// Count of loaded scenes taken by the latest Load; Reached skips that many entries, so
		/// scenes from earlier loads or earlier tests never satisfy it.
		/// </summary>
		private int scenesBefore;

		public SceneTests()
		{
			// Every test reads and writes the shared global script, so construction fails at once
			// if it is missing.
			Assert.NotNull(Global);
		}

		private void Load(string scene)
		{
			EngineLoop.Reset();
			Scenes.Register();
			scenesBefore = SceneManager.loadedScenes.Count;
			SceneManager.LoadScene(scene);
			// Waiting for the count to grow, rather than for a name, returns as soon as the
			// requested scene is in, even if it goes on to load another.
			Game.Frames(() => SceneManager.loadedScenes.Count > scenesBefore);
		}

		private bool Reached(string scene)
		{
			return SceneManager.loadedScenes.Skip(scenesBefore).Contains(scene);
		}

		private static void RunFor(float seconds)
		{
			// Game time, not wall time: at the default 0.05 s per frame, RunFor(2) steps about 40
			// frames.
			var until = Time.time + seconds;
			Game.Frames(() => Time.time >= until);
		}

		private static GameObject Child(GameObject parent, string name)
		{
			// Single throws when no child or more than one child has the name, which fails the
			// test.
			return parent.transform.Cast<Transform>().Single(t => t.name == name).gameObject;
		}

		private static void WaitForMessage(string key)
		{
			// Only the text before the first '{' of the message template is compared, so a message
			// filled with values such as the maintenance start time still matches; the message UI
			// must also exist and be active.
			Game.Frames(() => Global.globalMessageUI != null && Global.globalMessageUI.gameObject.activeSelf && Global.globalMessageUI.messageText.text.StartsWith(Global.GetMessage(key).Split('{')[0]));
		}

		[Fact]
		public void UpdatingReachesTitleWithTheServerVersionAndTheGameDataUpdated()
		{
			// A stray file is planted and stage1.json removed, so the update must both delete
			// files the server doesn't list and fetch missing ones.
			var stale = Path.Combine(SnsSuport.GetGamedataPath(), "stale.txt");
			File.WriteAllText(stale, "old");
			File.Delete(Path.Combine(SnsSuport.GetGamedataPath(), "stage1.json"));
			Load("Updating");
			var updating = GameObject.Find("Updating").GetComponent<Updating>();
			Game.Frames(() => Reached("Title"));

			Assert.Equal("Version (1.0.0)", updating.versionText.text);
			Assert.StartsWith("Sec ", updating.timeText.text);
			Assert.True(File.Exists(Path.Combine(SnsSuport.GetGamedataPath(), "stage1.json")));
			Assert.False(File.Exists(stale));
			Assert.False(Global.IsServerAccess);
		}

		[Fact]
		public void UpdatingShowsAFailureAndRetriesUntilTheServerAnswers()
		{
			// Server index 1 is expected to fail the server time request; the finally block points
			// back at the test server for later tests.
			Global.snsSuport = new SnsSuport(1);
			try
			{
				Load("Updating");
				var updating = GameObject.Find("Updating").GetComponent<Updating>();
				WaitForMessage("CNS Failed Server Time");
				RunFor(2);
				// Two seconds on, the failure text is unchanged, so the message waits for a touch
				// rather than closing on a timer.
				Assert.Equal(Global.GetMessage("CNS Failed Server Time"), Global.globalMessageUI.messageText.text);
				Input.SimulateTouch();
				Game.Frames(() => updating.messageText.text == Global.GetMessage("CNS To Reconnecting"));
				Assert.False(Global.globalMessageUI.gameObject.activeSelf);
				// Only after the touch has started a reconnect is a working server restored, so
				// this retry is the one that reaches Title.
				Global.snsSuport = new SnsSuport(ServerIndex);
				Game.Frames(() => Reached("Title"));
			}
			finally
			{
				Global.snsSuport = new SnsSuport(ServerIndex);
			}
		}

		[Fact]
		public void UpdatingStaysInAMaintenanceUnlessInGMModeAndOpensTheStoreForAnOldVersion()
		{
			var window = NewId("inforce");
			// The window began an hour ago and ends two hours from now, so it is in force for the
			// whole test.
			var start = DateTime.UtcNow.AddHours(-1);
			InsertEntity("Maintenance", new { PartitionKey = "Maintenance", RowKey = window, Id = window, StartDate = start, EndDate = start.AddHours(3), Message = "in force" });
			try
			{
				Load("Updating");
				WaitForMessage("CNS Server Maintenance Now");
				// The start time appears converted to local time in the general short "g" format.
				Assert.Contains(start.ToLocalTime().ToString("g"), Global.globalMessageUI.messageText.text);
				Assert.True(Global.globalMessageUI.locked);
				Input.SimulateTouch();
				RunFor(5);
				// The message is locked: a touch doesn't dismiss it and five seconds later Title
				// still hasn't loaded.
				Assert.False(Reached("Title"));

				// In GM mode the same touch lets the scene continue past the maintenance.
				Infomation.IsGMMode = true;
				Load("Updating");
				WaitForMessage("CNS Server Maintenance Now");
				Input.SimulateTouch();
				Game.Frames(() => Reached("Title"));
			}
			finally
			{
				Infomation.IsGMMode = false;
				SnsSavingTests.DeleteEntity("Maintenance", "Maintenance", window);
			}

			// With a client version below the server's, the scene opens the store link and stays,
			// as the count of opened URLs and the missing Title show.
			Global.SetVersioning("0.9.1");
			var opened = Application.openedURLs.Count;
			Load("Updating");
			WaitForMessage("CNS Need VersionUp");
			Game.Frames(() => Application.openedURLs.Count > opened);
			RunFor(3);
			Assert.False(Reached("Title"));
			Global.SetVersioning("1.0.0");
		}

		/// <summary>
		/// Each inner array is one player's point, strike, spare, split, pink and gold totals in
		/// that order. Personal values are reset to score 1000, hiscore 150, ticket 10 and coin
		/// 5000 so every case starts from the same baseline.
		/// </summary>
		private GameObject ShowMatchResult(MissionInfo mission, params int[][] players)
		{
			Global.matchInfo.Reset(true);
			Global.matchInfo.playerNumber = players.Length;
			Global.matchInfo.resultScores = players.Select(p => new Score { totalPoint = p[0], totalStrikePins = p[1], totalSparePins = p[2], totalSplitPins = p[3], totalPinkPins = p[4], totalGoldPins = p[5] }).ToArray();
			Global.matchInfo.missionInfo = mission;
			Global.personalInfo.score = 1000;
			Global.personalInfo.hiscore = 150;
			Global.personalInfo.ticket = 10;
			Global.personalInfo.coin = 5000;
			Load("GameResultLoader");
			var loading = GameObject.Find("GlobalCommonUI").GetComponent<GlobalCommon>().loadingObject;
			var loadingShown = false;
			// The |= stands first in the && so it runs every frame and latches true once the
			// loading object has been seen active; the wait also needs GameResult reached and the
			// loader object gone.
			Game.Frames(() => (loadingShown |= loading.activeSelf) && Reached("GameResult") && GameObject.Find("GameResultLoader") == null);
			Assert.False(loading.activeSelf);
			return GameObject.Find("GameResult");
		}

		private static int[] Player(int point, int pink, int gold)
		{
			// Strike, spare and split are fixed at 50, 20 and 100 so cases differ only in point,
			// pink and gold.
			return new[] { point, 50, 20, 100, pink, gold };
		}

		[Fact]
		public void GameResultLoaderAppliesEachModesRulesSavesAndLoadsTheResult()
		{
			// Expected values after the loader runs from the baseline: in "single" ticket goes 10
			// + 12 pink pins = 22 and coin rises by 2000; "won" reaches 27, also adding the
			// opponent's 5 pink pins and 1000 coin; "lost" leaves ticket, coin and hiscore as they
			// were; a mission adds its 300 coins only when cleared and changes nothing else.
			var cases = new[]
			{
				(name: "single", mission: (MissionInfo)null, players: new[] { Player(180, 12, 2) }, score: 1350, hiscore: 180, ticket: 22, coin: 7000),
				(name: "won", mission: null, players: new[] { Player(180, 12, 2), Player(150, 5, 1) }, score: 1350, hiscore: 180, ticket: 27, coin: 8000),
				(name: "lost", mission: null, players: new[] { Player(100, 12, 2), Player(150, 5, 1) }, score: 1270, hiscore: 150, ticket: 10, coin: 5000),
				(name: "draw", mission: null, players: new[] { Player(150, 12, 2), Player(150, 5, 1) }, score: 1320, hiscore: 150, ticket: 22, coin: 7000),
				(name: "cleared", mission: new MissionInfo { cleared = true, coin = 300 }, players: new[] { Player(90, 12, 2) }, score: 1000, hiscore: 150, ticket: 10, coin: 5300),
				(name: "failed", mission: new MissionInfo { cleared = false, coin = 300 }, players: new[] { Player(90, 12, 2) }, score: 1000, hiscore: 150, ticket: 10, coin: 5000),
			};
			foreach (var c in cases)
			{
				ShowMatchResult(c.mission, c.players);
				var info = Global.personalInfo;
				// The failure text carries the case name and the actual tuple, since one loop
				// covers every mode.
				Assert.True((c.score, c.hiscore, c.ticket, c.coin) == (info.score, info.hiscore, info.ticket, info.coin), c.name + ": " + (info.score, info.hiscore, info.ticket, info.coin));
				// The saved JSON in PlayerPrefs must carry the same score, ticket and coin.
				var saved = JsonConvert.DeserializeObject<SnsSaveData>(PlayerPrefs.GetString("SaveData"));
				Assert.Equal((c.score, c.ticket, c.coin), (saved.Score, saved.Ticket, saved.Coin));
			}
		}

		private static string[] RowLabels()
		{
			// The "Point Item 8" row is left out of the label list.
			return GameObject.Find("/GameResult/Panel").transform.Cast<Transform>()
				.Where(row => row.name != "Point Item 8")
				.Select(row => Child(row.gameObject, "Label").GetComponent<UILabel>().text).ToArray();
		}

		private static string Total(int row, string label = "PointLabel")
		{
			return Child(GameObject.Find("/GameResult/Panel/Point Item " + row), label).GetComponent<UILabel>().text;
		}

		[Fact]
		public void GameResultPlacesRowsCountsDownAndReactsForEachMode()
		{
			Global.starReward = new StarReward();
			// This single int[] is the one player: point 180, spare 20, pink 12 and zero
			// elsewhere; the expected labels have no strike, split or gold rows.
			var result = ShowMatchResult(null, new[] { 180, 0, 20, 0, 12, 0 });
			Assert.Equal(new[] { "Score point", "Spare point", "Pink pin", "Total point", "Ticket", "Coin" }, RowLabels());
			Assert.Equal("", result.GetComponent<GameResult>().missionLabel.text);
			// Row 9 starts at the baseline 1000 with +200 pending; after 25 s the count-down has
			// moved it to 1200 with +0 left.
			Assert.Equal(("1000", "+200"), (Total(9), Total(9, "AddLabel")));
			RunFor(25);
			Assert.Equal(("1200", "+0", "22", "5000"), (Total(9), Total(9, "AddLabel"), Total(10), Total(11)));
			Assert.Equal(PlayerScript.AnimationState.Reaction, GameObject.Find("/Transfer Objects/Players/Player0").GetComponent<PlayerScript>().animationState);
			// The coin counter holds the 5000 coin total with its flag off, unlike the cleared
			// mission below.
			Assert.Equal((5000, false), (Global.starReward.counter.count[StarReward.CoinCounter], Global.starReward.counter.flag[StarReward.CoinCounter]));
			Assert.Equal("result/single//180", GoogleAnalytics.Client.hits.Last());
			Assert.True(Child(result, "Effect").activeSelf);

			Global.Language = SystemLanguage.Japanese;
			try
			{
				result = ShowMatchResult(null, Player(100, 12, 2), Player(150, 5, 1));
				// Row 5 is the loss penalty row in Japanese, and the mission label tells the
				// player they lost.
				Assert.Equal("敗北ペナルティーピンクピン", RowLabels()[5]);
				Assert.Equal("あなたの負け", result.GetComponent<GameResult>().missionLabel.text);
				RunFor(2);
				// A loss plays Reaction2 instead of Reaction, logs a "vs/lose" hit and leaves the
				// effect off.
				Assert.Equal(PlayerScript.AnimationState.Reaction2, GameObject.Find("/Transfer Objects/Players/Player0").GetComponent<PlayerScript>().animationState);
				Assert.Equal("result/vs/lose/100", GoogleAnalytics.Client.hits.Last());
				Assert.False(Child(result, "Effect").activeSelf);
			}
			finally
			{
				Global.Language = SystemLanguage.English;
			}

			// A cleared mission shows only two rows, both labelled Coin: row 0 with the 300 reward
			// and row 9 with the 5300 total.
			result = ShowMatchResult(new MissionInfo { cleared = true, coin = 300, description = "Strike out" }, Player(90, 12, 2));
			Assert.Equal(new[] { "Coin", "Coin" }, RowLabels());
			Assert.Equal("Mission cleared!", result.GetComponent<GameResult>().missionLabel.text);
			RunFor(25);
			Assert.Equal(("300", "5300"), (Total(0), Total(9)));
			Assert.Equal("Strike out", Child(GameObject.Find("/GameResult/Total"), "Label").GetComponent<UILabel>().text);
			Assert.Equal("result/mission/cleared/300", GoogleAnalytics.Client.hits.Last());
			// Here the coin counter reaches 5300 with its flag set.
			Assert.Equal((5300, true), (Global.starReward.counter.count[StarReward.CoinCounter], Global.starReward.counter.flag[StarReward.CoinCounter]));
		}

		private static void Click(string button)
		{
			GameObject.Find("GameResult").SendMessage("OnButtonClicked", button);
			// One 0.05 s frame lets the handler's immediate effects, such as a message or a scene
			// load, take place.
			EngineLoop.Frame(0.05f);
		}

		private static GlobalObjects Box { get { return SceneFlow.GetGlobalObjects(); } }

		private static void Answer(string button)
		{
			// Buttons on the global message box are answered the same way as result screen
			// buttons, followed by one frame.
			Box.gameObject.SendMessage("OnButtonClicked", button);
			EngineLoop.Frame(0.05f);
		}

		[Fact]
		public void RestartGoesToTheMatchAndAMissionRetryIsCheckedAndConfirmed()
		{
			// A plain match restarts straight into GameMatchLoader and keeps the transferred
			// player objects.
			ShowMatchResult(null, Player(180, 12, 2));
			Click("Restart Button");
			Game.Frames(() => Reached("GameMatchLoader"));
			Assert.NotNull(GameObject.Find("/Transfer Objects/Players/Player0"));

			// The mission retry needs 11 tickets while 10 are held, so only an OK message appears;
			// the ad offered then isn't ready either.
			var mission = new MissionInfo { cleared = true, coin = 300, ticket = 11 };
			ShowMatchResult(mission, Player(90, 12, 2));
			Click("Restart Button");
			Assert.Equal((GlobalObjects.MessageType.ConfirmOKMessage, Global.GetMessage("NotEnoughPinkPin")), (Box.CurrentMesage, Box.messageText));
			Answer("OK Button");
			Click("Ad Button");
			Assert.Equal(Global.GetMessage("AdNotReady"), Box.messageText);
			Answer("OK Button");
			RunFor(2);
			Assert.False(Reached("GameMatchLoader"));

			// With exactly 11 tickets a confirm appears; Cancel stays on the result, and OK loads
			// the match and resets the mission's cleared flag.
			Global.personalInfo.ticket = 11;
			Click("Restart Button");
			Assert.Equal((GlobalObjects.MessageType.ConfirmOKCancelMessage, Global.GetMessage("UsePinkPin")), (Box.CurrentMesage, Box.messageText));
			Answer("Cancel Button");
			RunFor(2);
			Assert.False(Reached("GameMatchLoader"));
			Click("Restart Button");
			Answer("OK Button");
			Game.Frames(() => Reached("GameMatchLoader"));
			Assert.False(mission.cleared);
		}

		[Fact]
		public void SelectCharactorAndTheBackKeyGoHomeAndClearTheMatch()
		{
			ShowMatchResult(null, Player(180, 12, 2));
			// Leaving for the home menu drops the transferred objects and the result scores.
			Click("Select Charactor Button");
			Game.Frames(() => Reached("HomeMenu"));
			Assert.Null(GameObject.Find("/Transfer Objects"));
			Assert.Null(Global.matchInfo.resultScores);

			ShowMatchResult(null, Player(180, 12, 2));
			// The Escape key takes the same route home.
			Input.SimulateKeyDown(KeyCode.Escape);
			Game.Frames(() => Reached("HomeMenu"));
			Assert.Null(GameObject.Find("/Transfer Objects"));
		}

		[Fact]
		public void SharesSendTheScreenshotAndAFailedShareShowsItsMessage()
		{
			ShowMatchResult(null, Player(180, 12, 2));
			// Only entries added by this test are compared, as the share list is static.
			var shared = UM_ShareUtility.shared.Count;
			foreach (var button in new[] { "SNN Button", "Twitter Button", "FB Button" })
			{
				Click(button);
			}
			// Each text begins with its channel and the 180 score, and ends with the screenshot
			// size tag.
			Assert.Equal(new[] { "media Bowling: I scored 180", "twitter: I scored 180", "facebook: I scored 180" },
				UM_ShareUtility.shared.Skip(shared).Select(text => text.Substring(0, text.IndexOf(" points"))));
			Assert.All(UM_ShareUtility.shared.Skip(shared), text => Assert.EndsWith("[1280x720]", text));

			// With a failure set, the share shows SsnFailed and adds nothing to the list.
			UM_ShareUtility.failure = new InvalidOperationException("no network");
			try
			{
				Click("Twitter Button");
				Assert.Equal(Global.GetMessage("SsnFailed"), Box.messageText);
				Assert.Equal(shared + 3, UM_ShareUtility.shared.Count);
			}
			finally
			{
				UM_ShareUtility.failure = null;
			}
		}

		[Fact]
		public void TheAdRewardIsPaidOnceAndSavedAndOtherEndingsOnlyTellSo()
		{
			var result = ShowMatchResult(null, Player(180, 12, 2));
			// When the ad isn't ready, the button only shows AdNotReady.
			Advertisement.ready = false;
			Click("Ad Button");
			Assert.Equal(Global.GetMessage("AdNotReady"), Box.messageText);
			Answer("OK Button");

			Advertisement.ready = true;
			try
			{
				foreach (var (ending, message) in new[] { (ShowResult.Skipped, "AdSkipped"), (ShowResult.Failed, "AdFailed") })
				{
					Advertisement.result = ending;
					Click("Ad Button");
					Assert.Equal(Global.GetMessage(message), Box.messageText);
					Answer("OK Button");
				}
				// Skipped and failed endings only show their messages; the ticket is still the 22
				// from the single-player result.
				Assert.Equal(22, Global.personalInfo.ticket);

				Advertisement.result = ShowResult.Finished;
				Click("Ad Button");
				Assert.Equal(string.Format(Global.GetMessage("AdFinished2"), 4), Box.messageText);
				Answer("OK Button");
				// A finished ad pays once: score 1350 to 1700, ticket 22 to 38, coin 7000 to 9000,
				// and the ticket is saved.
				Assert.Equal((1700, 38, 9000), (Global.personalInfo.score, Global.personalInfo.ticket, Global.personalInfo.coin));
				Assert.Equal(38, JsonConvert.DeserializeObject<SnsSaveData>(PlayerPrefs.GetString("SaveData")).Ticket);
				Assert.False(Child(result, "Ad Button").activeSelf);

				// After payment the button is hidden, and a further click only reports
				// AdAlreadyReward without paying.
				Click("Ad Button");
				Assert.Equal(Global.GetMessage("AdAlreadyReward"), Box.messageText);
				Assert.Equal(38, Global.personalInfo.ticket);
			}
			finally
			{
				// The ad statics are set back so later tests see an ad that isn't ready and a
				// finished default.
				Advertisement.ready = false;
				Advertisement.result = ShowResult.Finished;
			}
		}
	}
}
